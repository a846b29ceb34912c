using UnityEngine;

namespace PadAssist;

internal sealed partial class Marks
{
    /// <summary>Whether the local player's HUD stands, its inventory and objectives with it; a new
    /// HUD has its lines read again and the old marks put away.</summary>
    private bool Ready()
    {
        PlayerGuiLayer hud = GuiManager.PlayerLayer;
        PUI_Inventory inv = !Gone(hud) ? hud.Inventory : null;
        PUI_GameObjectives objectives = !Gone(hud) ? hud.Objectives : null;
        if (Gone(inv) || Gone(objectives))
        {
            return false;
        }
        _objectives = objectives;
        if (Gone(_inv) || _inv.Pointer != inv.Pointer)
        {
            // The old marks stood on the old HUD; new ones are made on this one.
            foreach (Mark m in Every())
            {
                PutAway(m);
            }
            _slots.Clear();
            System.Array.Clear(_line, 0, _line.Length);
            System.Array.Clear(_rest, 0, _rest.Length);
            _light = null;
            _inv = inv;
            _root = hud.transform;
            foreach (var line in inv.m_inventorySlots)
            {
                _slots.Add(new Slot { Item = line.Value, Is = line.Key });
            }
            // Said again for the new HUD.
            _said = false;
        }
        // A HUD moved to another layer takes its marks with it.
        int layer = _root.gameObject.layer;
        if (layer != _layer)
        {
            _layer = layer;
            foreach (Mark m in Every())
            {
                Relayer(m, layer);
            }
        }
        return true;
    }

    private IEnumerable<Mark> Every() =>
        _slots.SelectMany(s => new[] { s.Small, s.InHand }).Concat(_line).Concat(_rest).Append(_light);

    private static void PutAway(Mark m)
    {
        if (m != null && !Gone(m.Root))
        {
            Object.Destroy(m.Root);
        }
    }

    /// <summary>What the buttons do with the item in hand, a row each, right of the line in
    /// hand; all hidden with nothing in hand.</summary>
    private void Line(Player.PlayerAgent agent, PUI_InventoryItem inHand)
    {
        TMPro.TextMeshPro name = !Gone(inHand) && !Gone(inHand.m_selected_archetypeName) ? inHand.m_selected_archetypeName : null;
        List<(Buttons.Act act, string says)> rows = name != null ? InHand.Rows(InHand.Of(agent)) : new List<(Buttons.Act, string)>();
        List<string> says = new List<string>();
        int shown = 0;
        for (int i = 0; i < _line.Length; i++)
        {
            InControl.InputControlType c = i < rows.Count ? Buttons.Of(_n, rows[i].act) : InControl.InputControlType.None;
            if (c == InControl.InputControlType.None)
            {
                Show(_line[i], false);
                continue;
            }
            Mark m = _line[i];
            if (m == null || Gone(m.Root))
            {
                m = _line[i] = Make(name, "in hand button", LineSize);
            }
            // Kept beside whichever line is in hand now.
            if (m.Root.transform.parent != name.transform.parent)
            {
                m.Root.transform.SetParent(name.transform.parent, false);
            }
            bool lit = rows[i].act == Buttons.Act.Reload && InHand.NeedsReload(agent);
            Write(m, c, rows[i].says, LineIcon, lit ? Lit : Grey);
            Put(m, LineRight, LineMid - shown * LineGap);
            shown++;
            Show(m, true);
            says.Add(m.Key);
        }
        _lineSays = string.Join(", ", says);
    }
}
