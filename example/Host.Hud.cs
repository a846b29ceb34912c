// The local player's HUD as the game lays it out (inventory lines, the flashlight's icon, the objectives) and its
// communication menu; `show hud` and `show comms` read them back as a player sees them.
using System.Collections.Generic;
using System.Linq;
using Player;
using TMPro;
using UnityEngine;

namespace Example;

public partial class Host
{
    static readonly Color Orange = new(1f, 0.5f, 0f, 1f);
    // What the game itself put on its HUD; anything else there is the plug-in's.
    static readonly HashSet<GameObject> Own = new();

    partial void LevelHud()
    {
        var agent = PlayerManager.GetLocalPlayerAgent();
        if (GuiManager.PlayerLayer != null) Object.Destroy(GuiManager.PlayerLayer.gameObject);
        Own.Clear();
        var hud = Made("player HUD", null).AddComponent<PlayerGuiLayer>();
        hud.gameObject.layer = 5;
        GuiManager.PlayerLayer = hud;

        // One line a slot, each with its slim name and its name in hand, in groups the state shows one of.
        var inv = hud.Inventory = Made("inventory", hud.transform, 700, -300).AddComponent<PUI_Inventory>();
        PlayerBackpackManager.TryGetBackpack(agent.Owner, out var pack);
        int i = 0;
        foreach (var slot in new[] { InventorySlot.GearStandard, InventorySlot.GearSpecial, InventorySlot.GearMelee,
                     InventorySlot.GearClass, InventorySlot.ResourcePack, InventorySlot.Consumable })
        {
            var it = pack != null && pack.TryGetBackpackItem(slot, out var b) ? b.Instance as ItemEquippable : null;
            string called = it?.ArchetypeData?.name ?? slot.ToString();
            var line = Made(slot.ToString(), inv.transform, 0, -60 * i++).AddComponent<PUI_InventoryItem>();
            line.m_slim_archetypeName = Text(Made("slim", line.transform), "name", called, 20);
            line.m_selected_archetypeName = Text(Made("selected", line.transform), "name", called, 26);
            inv.m_inventorySlots[slot] = line;
        }
        Wielded(agent.Inventory.WieldedSlot);
        agent.Inventory.OnWielded += Wielded;

        inv.m_iconDisplay = Made("icons", hud.transform, 420, -250).AddComponent<PUI_InventoryIconDisplay>();
        var tex = new Texture2D(32, 32, TextureFormat.RGBA32, false);
        Made("flashlight", inv.m_iconDisplay.transform).AddComponent<SpriteRenderer>().sprite =
            Sprite.Create(tex, new Rect(0, 0, 32, 32), new Vector2(0.5f, 0.5f), 1f, 0, SpriteMeshType.FullRect, Vector4.zero);

        // The objectives: the map prompt, the list with one objective, the items under their header.
        var obj = hud.Objectives = Made("objectives", hud.transform, -700, 350).AddComponent<PUI_GameObjectives>();
        obj.m_pressBtn_Text = Text(obj.gameObject, "press", "PRESS MAP FOR THE OBJECTIVES", 18);
        obj.m_pressBtn_Text.transform.localPosition = new Vector3(0, 40, 0);
        obj.m_progressionObjectivesParent = Made("list", obj.transform).transform;
        var one = new GameObject("objective", typeof(RectTransform));
        Own.Add(one);
        one.transform.SetParent(obj.m_progressionObjectivesParent, false);
        one.AddComponent<PUI_ProgressionObjective>();
        ((RectTransform)one.transform).pivot = new Vector2(0, 1);
        ((RectTransform)one.transform).sizeDelta = new Vector2(400, 50);
        obj.m_itemsHeader = Made("items", obj.m_progressionObjectivesParent, 0, -60);
        obj.m_items = Text(obj.m_itemsHeader, "items", "KEY CARD", 18);

        // The communication menu, shut: categories with lines, one category empty, one line at the top.
        Localization.Text.Texts.TryAdd(1467, "COMMUNICATION");
        var menu = hud.CommunicationMenu = Made("communication menu", hud.transform, 0, 100).AddComponent<PUI_CommunicationMenu>();
        menu.m_title = Text(menu.gameObject, "title", "", 24);
        menu.m_menu = new CommunicationMenu { m_controller = new CommunicationController { m_root = Category("", Category("Orders",
            Line("Follow me"), Line("Hold this position"), Line("Go ahead")), Category("Answers", Line("Yes"), Line("No"), Line("Thanks")),
            Category("Resources"), Line("Need help")) } };
        menu.gameObject.SetActive(false);
        PUI_CommunicationMenu.OnSay = s => Say("says " + s);
    }

    // The game's HUD answering a wield: that slot's line in hand, the others not.
    static void Wielded(InventorySlot slot)
    {
        var inv = GuiManager.PlayerLayer?.Inventory;
        if (inv == null) return;
        foreach (var (s, line) in inv.m_inventorySlots)
        {
            line.CurrentState = s == slot ? ePUI_InventortyItemState.InHand : ePUI_InventortyItemState.Deselected;
            line.m_slim_archetypeName.transform.parent.gameObject.SetActive(s != slot);
            line.m_selected_archetypeName.transform.parent.gameObject.SetActive(s == slot);
        }
    }

    static CommunicationNode Line(string text) => new() { m_text = text };
    static CommunicationNode Category(string text, params CommunicationNode[] lines) => new() { m_text = text, m_children = lines.ToList() };

    static GameObject Made(string name, Transform parent, float x = 0, float y = 0)
    {
        var go = Child(parent, name, x, y);
        Own.Add(go);
        go.layer = 5;
        return go;
    }

    // A right-aligned text: its rect ends where the text ends.
    static TextMeshPro Text(GameObject parent, string name, string text, float size)
    {
        var t = Made(name, parent.transform).AddComponent<TextMeshPro>();
        t.text = text;
        t.fontSize = size;
        t.rectTransform.pivot = new Vector2(1, 0.5f);
        t.rectTransform.sizeDelta = new Vector2(260, size * 1.4f);
        return t;
    }

    partial void HudCommand(string[] w, ref bool done)
    {
        if (w.Length != 2 || w[0] != "show" || w[1] is not ("hud" or "comms")) return;
        done = true;
        var hud = GuiManager.PlayerLayer;
        if (hud == null) Say("no HUD: no level");
        else if (w[1] == "comms") ShowComms(hud.CommunicationMenu);
        else
        {
            foreach (var (slot, line) in hud.Inventory.m_inventorySlots)
            {
                bool inHand = line.CurrentState == ePUI_InventortyItemState.InHand;
                var name = inHand ? line.m_selected_archetypeName : line.m_slim_archetypeName;
                var marks = Marks(name.transform.parent);
                var before = marks.Where(m => Mathf.Abs(m.transform.localPosition.y) < 1 && m.transform.localPosition.x < 0);
                var below = marks.Except(before).OrderByDescending(m => m.transform.localPosition.y);
                Say($"hud {slot}{(inHand ? " (in hand)" : "")}: {Words(before)} {name.text}{(below.Any() ? "; below: " + Words(below) : "")}");
            }
            Say($"hud flashlight: {Words(Marks(hud.Inventory.m_iconDisplay.transform))}");
            Say($"hud under the objectives: {Words(Marks(hud.Objectives.transform).OrderBy(m => m.transform.localPosition.x))}");
        }
    }

    // What the plug-in put under a part of the HUD and shows.
    static List<GameObject> Marks(Transform under) => Enumerable.Range(0, under.childCount).Select(under.GetChild)
        .Select(t => t.gameObject).Where(g => !Own.Contains(g) && g.activeInHierarchy).ToList();

    // A mark as seen: its words, or just its icon; "lit" in the warning colour.
    static string Words(IEnumerable<GameObject> marks)
    {
        var all = marks.Select(m =>
        {
            var t = m.GetComponentInChildren<TextMeshPro>();
            var icon = m.GetComponentInChildren<SpriteRenderer>();
            var pad = IconOf(icon);
            // a D-pad mark is its icon before any words; the other buttons' marks say their names
            var words = t != null && t.text.Length > 0 ? (pad.StartsWith("(D") ? pad + " " : "") + t.text : pad;
            return words + (icon != null && icon.color == Orange ? " (lit)" : "");
        }).ToList();
        return all.Count > 0 ? string.Join(" | ", all) : "nothing";
    }

    // The icon a mark shows, by its cell on the plug-in's icon sheet (a D-pad button has no words).
    static string IconOf(SpriteRenderer r)
    {
        var s = r != null ? r.sprite : null;
        if (s == null) return "(icon)";
        var cell = ((int)s.rect.x, s.texture.height - (int)s.rect.y - (int)s.rect.height);
        return System.Enum.GetValues<PadAssist.Drawing.Icon>().Where(i => PadAssist.Drawing.Cell(i) == cell).Select(i => "(" + i + ")").FirstOrDefault() ?? "(icon)";
    }

    static void ShowComms(PUI_CommunicationMenu menu)
    {
        if (menu == null || !menu.m_active) { Say("comms closed"); return; }
        var lines = menu.m_buttons.Take(menu.m_lastActiveButtonIndex + 1).Select((b, i) =>
            (i == menu.m_highlightedButtonIndex ? "*" : "") + b.m_lineText.text + (b.m_node.IsLastNode ? "" : " >"));
        Say($"comms open, title '{menu.m_title.text}': {string.Join(" | ", lines)}");
    }
}
