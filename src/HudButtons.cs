using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;

namespace PadAssist;

/// <summary>
/// Gamepad button marks on each playing player's HUD while in a level; hidden for players who
/// are not there.
/// </summary>
internal static class HudButtons
{
    /// <summary>
    /// Indexed by player number 1 to 4; index 0 stays unused.
    /// </summary>
    private static readonly Marks[] All = new Marks[5];
    private static readonly bool[] Here = new bool[5];

    public static void Update()
    {
        bool playing = GameStateManager.CurrentStateName == eGameStateName.InLevel;
        // Cleared every call, so a player missing from this call's list gets hidden by the loop
        // below.
        Array.Clear(Here, 0, Here.Length);

        if (playing)
        {
            foreach (int n in Players.Now.Numbers)
            {
                // Other numbers would fall outside the five-entry arrays.
                if (n is < 1 or > 4)
                {
                    continue;
                }
                Here[n] = true;
                (All[n] ??= new Marks(n)).Step();
            }
        }

        // Out of a level nobody is marked Here, so every existing set of marks is hidden.
        for (int n = 1; n <= 4; n++)
        {
            if (!Here[n] && All[n] != null)
            {
                All[n].Hide();
            }
        }
    }

    /// <summary>What shows and where, for the log.</summary>
    public static string Describe()
    {
        List<string> parts = new List<string>();
        for (int n = 1; n <= 4; n++)
        {
            if (All[n] != null)
            {
                parts.Add(All[n].Describe());
            }
        }
        return parts.Count > 0 ? string.Join("; ", parts) : "no buttons on any HUD yet";
    }
}

/// <summary>One player's marks: beside each inventory line the button that takes it, one beside
/// the flashlight icon, and under the objectives the buttons for the other actions.</summary>
internal sealed partial class Marks
{
    private static readonly Color Grey = new Color(0.72f, 0.72f, 0.72f, 0.85f);
    private static readonly Color Lit = new Color(1f, 0.50f, 0f, 1f);

    // Between a button's mark and the name it stands in front of.
    private const float Gap = 9f;

    // Between the icon and the words after it.
    private const float InText = 5f;

    private const float LineSize = 18f;
    private const float LineIcon = 23f;
    private const float LineGap = 20f;
    private const float LineRight = 125f;
    private const float LineMid = -58f;
    private const float RestSize = 17f;
    private const float RestIcon = 21f;
    private const float RestGap = 22f;    // between one button under the objectives and the next
    private const float RestBelow = 12f;

    // What goes under the objectives, in this order.
    private static readonly (Buttons.Act act, string says)[] Rest =
    {
        (Buttons.Act.Map, "Map"),
        (Buttons.Act.Comms, "Talk"),
        (Buttons.Act.Ping, "Ping"),
        (Buttons.Act.Run, "Sprint"),
        (Buttons.Act.Jump, "Jump"),
        (Buttons.Act.Crouch, "Crouch"),
    };

    /// <summary>One button's mark: the icon, then the words; Icon and Text stand right of
    /// Root.</summary>
    private sealed class Mark
    {
        public GameObject Root;
        public SpriteRenderer Icon;
        public TextMeshPro Text;
        public float Size;        // how tall the words are
        public float Width;       // the icon, and the words if there are any
        public string Key;        // what is written and in which colour
        public string Beside;     // the name the mark stands beside, where there is one
        public Vector2 At;        // where the mark stands in its parent
    }

    /// <summary>One inventory line and the slot it stands for; <see cref="Small"/> and
    /// <see cref="InHand"/> are the marks beside its two names.</summary>
    private sealed class Slot
    {
        public PUI_InventoryItem Item;
        public Player.InventorySlot Is;
        public Mark Small;
        public Mark InHand;
    }

    private readonly int _n;
    private Transform _root;
    private PUI_Inventory _inv;
    private PUI_GameObjectives _objectives;
    private Mark _light;           // the flashlight button's mark
    private readonly List<Slot> _slots = new List<Slot>();
    private readonly Mark[] _line = new Mark[3];
    private readonly Mark[] _rest = new Mark[Rest.Length];
    /// <summary>
    /// Below zero, Make takes the layer of the text's parent instead.
    /// </summary>
    private int _layer = -1;       // the layer the marks take; none until set
    private string _lineSays = ""; // what the in-hand line says
    private int _errors;
    /// <summary>
    /// The time before which Step does nothing. Zero lets the next Step redraw at once.
    /// </summary>
    private float _lookAt;
    private bool _shown;
    private bool _said;
    private float _restAt;         // the height the marks under the objectives stand at, for the log

    public Marks(int n) => _n = n;

    /// <summary>Null, freed on the native side, collected, or destroyed.</summary>
    private static bool Gone(UnityEngine.Object o) =>
        (object)o == null || o.Pointer == IntPtr.Zero || o.WasCollected || o == null;

    /// <summary>What shows and where.</summary>
    public string Describe()
    {
        if (!_shown)
        {
            return $"player {_n}: nothing shown";
        }

        List<string> lines = new List<string>();
        foreach (Slot s in _slots)
        {
            if (Gone(s.Item))
            {
                continue;
            }
            Mark m = s.Item.CurrentState == ePUI_InventortyItemState.InHand ? s.InHand : s.Small;
            if (m != null && !Gone(m.Root) && m.Root.activeInHierarchy)
            {
                lines.Add($"{s.Is} {m.Key} at {m.At.x:0},{m.At.y:0}");
            }
        }
        string light = _light != null && !Gone(_light.Root) && _light.Root.activeInHierarchy ? ", flashlight " + _light.Key : "";
        List<string> rest = new List<string>();
        foreach (Mark m in _rest)
        {
            if (m != null && !Gone(m.Root) && m.Root.activeInHierarchy)
            {
                rest.Add(m.Key);
            }
        }
        return $"player {_n}: {(lines.Count == 0 ? "no slot marked" : string.Join(", ", lines))}; in hand: {(_lineSays.Length > 0 ? _lineSays : "nothing")}{light}; under the objectives{(rest.Count > 0 ? $" (at {_restAt:0}): {string.Join(", ", rest)}" : ": nothing")}";
    }

    public void Hide()
    {
        // Reset even when already hidden, so marks that come back are drawn on the first Step
        // rather than after the leftover wait.
        _lookAt = 0f;
        // Already hidden: nothing to write, so calling this every frame costs little.
        if (!_shown)
        {
            return;
        }
        _shown = false;
        foreach (Slot s in _slots)
        {
            Show(s.Small, false);
            Show(s.InHand, false);
        }
        foreach (Mark l in _line)
        {
            Show(l, false);
        }
        foreach (Mark r in _rest)
        {
            Show(r, false);
        }
        Show(_light, false);
    }

    /// <summary>Whether a mark shows; written only when it changes.</summary>
    private static void Show(Mark m, bool on)
    {
        if (m == null || Gone(m.Root))
        {
            return;
        }
        if (m.Root.activeSelf != on)
        {
            m.Root.SetActive(on);
        }
    }

    // ===== the marks =====

    /// <summary>Shows, places and updates this player's marks, at most ten times a second, while
    /// the pad is in use and the HUD is ready; hides them otherwise.</summary>
    public void Step()
    {
        try
        {
            Players players = Players.Now;
            InControl.InputDevice dev = players.PadOf(_n);
            Player.PlayerAgent agent = players.AgentOf(_n);
            // Player 1's marks show only when the pad was used last, unless more than one
            // player plays.
            bool padShows = dev != null && (_n != 1 || players.Numbers.Count > 1 || Reads.PadUsedLast());
            if (!Settings.HudButtonsOf(_n) || !Buttons.Wanted || !padShows || agent == null || !Ready())
            {
                Hide();
                return;
            }

            // Unscaled time, so the throttle keeps running when the time scale is zero.
            float now = Time.unscaledTime;
            if (now < _lookAt)
            {
                return;
            }
            // 0.1 seconds between redraws, so at most ten a second.
            _lookAt = now + 0.1f;
            // Set before drawing, so that if drawing throws, the Hide in the catch really hides
            // what was half drawn.
            _shown = true;

            PUI_InventoryItem inHand = null;
            foreach (Slot slot in _slots)
            {
                if (Gone(slot.Item))
                {
                    continue;
                }
                // this line's button; none when nothing takes the slot out.
                InControl.InputControlType takesOut = Buttons.TakesOut(_n, agent, slot.Is);
                // Each of the line's two names gets its own mark with the same button.
                Before(ref slot.Small, slot.Item.m_slim_archetypeName, takesOut);
                Before(ref slot.InHand, slot.Item.m_selected_archetypeName, takesOut);
                // Only a line that is both in hand and active counts; the last such line wins.
                if (slot.Item.CurrentState == ePUI_InventortyItemState.InHand
                    && slot.Item.gameObject.activeInHierarchy)
                {
                    inHand = slot.Item;
                }
            }

            Line(agent, inHand);
            Light();
            Under();

            // Logged once for each player's marks.
            if (!_said)
            {
                _said = true;
                Plugin.L.LogInfo($"hud buttons: player {_n}'s buttons stand in the game's inventory list ({_slots.Count} lines; {Describe()})");
            }
        }
        catch (Exception e)
        {
            // Only the first five failures are logged; every failure still hides the marks.
            if (_errors++ < 5)
            {
                Plugin.L.LogError($"hud buttons: player {_n}'s: {e}");
            }
            Hide();
        }
    }

    /// <summary>Puts a mark, and all under it, into the given layer.</summary>
    private static void Relayer(Mark m, int layer)
    {
        if (m != null && !Gone(m.Root))
        {
            Sprites.Layer(m.Root, layer);
        }
    }

    /// <summary>A mark's root, its icon and its words, beside the given text and drawn in its
    /// layer and sorting.</summary>
    private Mark Make(TextMeshPro like, string name, float size)
    {
        Transform at = like.transform.parent;
        int layer = _layer >= 0 ? _layer : at.gameObject.layer;
        MeshRenderer rend = like.GetComponent<MeshRenderer>();
        // The mark copies the text's sorting layer and order so it draws with it; zero when there
        // is no MeshRenderer.
        int sortLayer = rend != null ? rend.sortingLayerID : 0;
        int order = rend != null ? rend.sortingOrder : 0;

        Mark m = new Mark { Size = size };
        m.Root = new GameObject("PadAssist " + name);
        m.Root.layer = layer;
        m.Root.transform.SetParent(at, false);
        m.Icon = Sprites.Renderer(m.Root.transform, "icon", Sprites.Icon(Drawing.Icon.DAll), Grey, layer, sortLayer, order);
        m.Text = Sprites.Text(like, m.Root.transform, "text", 0f, 0f, 400f, size * 1.4f, size,
            TextAlignmentOptions.MidlineLeft, layer, sortLayer, order);
        m.Text.enableWordWrapping = false;   // the words keep to one line
        return m;
    }

    /// <summary>Writes a mark - the button's icon, and where there are words the words after it -
    /// and keeps its width; <c>false</c> when nothing needed changing.</summary>
    private bool Write(Mark m, InControl.InputControlType c, string says, float icon, Color colour)
    {
        string word = Printed(c);
        // With no words the text is the printed word alone, which is empty for a d-pad direction.
        // Otherwise the words follow it, e.g. "A" and "Map" give "A Map".
        string want = says == null ? word : word.Length > 0 ? word + " " + says : says;
        // The key uses Buttons.Short rather than Printed, so the four d-pad directions still
        // differ. Colour is part of the key, so a colour change forces a rewrite.
        string key = Buttons.Short(_n, c) + (says != null ? " " + says : "") + (colour == Lit ? " (lit)" : "");
        // Unchanged key: nothing is rewritten and the caller is told so.
        if (key == m.Key)
        {
            return false;
        }
        m.Key = key;

        m.Icon.sprite = Sprites.Icon(Sprites.IconOf(c));
        m.Icon.color = colour;
        // An icon size of 23 gives a scale of 0.575.
        float scale = icon / Sprites.IconSize;
        m.Icon.transform.localScale = new Vector3(scale, scale, 1f);
        // Centred half its size to the right, so its left edge sits at the root's origin.
        m.Icon.transform.localPosition = new Vector3(icon * 0.5f, 0f, 0f);
        m.Text.text = want;
        m.Text.color = colour;
        float w = 0f;
        if (want.Length > 0)
        {
            // the measured width, or an estimate when measuring fails.
            try { w = m.Text.GetPreferredValues(want).x; } catch { w = want.Length * m.Size * 0.6f; }
        }
        float h = m.Size * 1.4f;
        m.Text.rectTransform.sizeDelta = new Vector2(w + RestBelow, h);
        m.Text.rectTransform.localPosition = new Vector3(icon + InText, h * 0.5f, 0f);
        m.Text.gameObject.SetActive(want.Length > 0);
        // E.g. an icon of 21 and words 40 wide give 21 + 5 + 40 = 66; with no words, just the
        // icon.
        m.Width = icon + (want.Length > 0 ? InText + w : 0f);
        return true;
    }

    /// <summary>The word printed for a button; the d-pad's directions print none.</summary>
    private string Printed(InControl.InputControlType c)
    {
        c = Buttons.Plain(c);
        return c is InControl.InputControlType.DPadUp or InControl.InputControlType.DPadDown
            or InControl.InputControlType.DPadLeft or InControl.InputControlType.DPadRight
            ? ""
            : Buttons.Short(_n, c);
    }

    /// <summary>Puts a mark so that it ends at <paramref name="right"/>, at the height
    /// <paramref name="mid"/>.</summary>
    private static void Put(Mark m, float right, float mid)
    {
        // At.x = right - Width, so the mark ends exactly at right.
        m.At = new Vector2(right - m.Width, mid);
        m.Root.transform.localPosition = new Vector3(m.At.x, m.At.y, 0f);
    }

    /// <summary>The button's mark, just left of a line's name; hidden when the line has no
    /// button or no name.</summary>
    private void Before(ref Mark m, TextMeshPro name, InControl.InputControlType c)
    {
        // The mark is left as it was.
        if (Gone(name))
        {
            return;
        }
        // No button means no mark, whatever the name says.
        string word = c == InControl.InputControlType.None ? "" : name.text ?? "";
        if (word.Length == 0)
        {
            Show(m, false);
            return;
        }
        // sized from the name's own font size.
        if (m == null || Gone(m.Root))
        {
            m = Make(name, "button", name.fontSize);
        }
        // placed again only when the button or the name has changed.
        if (Write(m, c, null, name.fontSize, Grey) || word != m.Beside)
        {
            m.Beside = word;
            // the name's width, and the right and top edges of its rect.
            float w;
            // The estimate strips markup tags so they do not count toward the width.
            try { w = name.preferredWidth; } catch { w = Plain(word).Length * name.fontSize * 0.6f; }
            RectTransform rect = name.rectTransform;
            // The rect's right edge: position 100, pivot 0.5 and width 200 give 200. The next line
            // gives its top edge in the same way.
            float right = rect.localPosition.x + (1f - rect.pivot.x) * rect.sizeDelta.x;
            float top = rect.localPosition.y + (1f - rect.pivot.y) * rect.sizeDelta.y;
            // The name is taken to end at the rect's right edge, so it starts at right - w. The
            // mark ends Gap before that, at the rect's vertical middle.
            Put(m, right - w - Gap, top - rect.sizeDelta.y * 0.5f);
        }
        Show(m, true);
    }

    /// <summary>The text without its markup tags.</summary>
    private static string Plain(string s) => System.Text.RegularExpressions.Regex.Replace(s, "<[^>]*>", "");

    /// <summary>The flashlight button's mark, just left of the first active sprite in the
    /// inventory's icon display.</summary>
    private void Light()
    {
        PUI_InventoryIconDisplay icons = _inv.m_iconDisplay;
        InControl.InputControlType c = Buttons.Of(_n, Buttons.Act.Flashlight);
        TextMeshPro name = null;
        // The first live line's short name serves as the font and layer model.
        foreach (Slot s in _slots)
        {
            if (!Gone(s.Item) && !Gone(s.Item.m_slim_archetypeName))
            {
                name = s.Item.m_slim_archetypeName;
                break;
            }
        }
        if (Gone(icons) || c == InControl.InputControlType.None || name == null)
        {
            Show(_light, false);
            return;
        }

        SpriteRenderer torch = null;
        // Only active sprites; the mark lives under this display too, so its own icon must be
        // skipped.
        foreach (SpriteRenderer r in icons.GetComponentsInChildren<SpriteRenderer>(false))
        {
            if (r == null)
            {
                continue;
            }
            // not this mod's own mark.
            if (_light == null || Gone(_light.Root) || !r.transform.IsChildOf(_light.Root.transform))
            {
                torch = r;
                break;
            }
        }
        if (torch == null)
        {
            Show(_light, false);
            return;
        }

        if (_light == null || Gone(_light.Root))
        {
            _light = Make(name, "flashlight button", LineSize);
            // Moved under the icon display so its position is in the same space as the sprite.
            _light.Root.transform.SetParent(icons.transform, false);
        }
        // Placed every call whatever Write returns, since the sprite can move without the button
        // changing.
        Write(_light, c, null, LineIcon, Grey);

        // where the sprite is, in the icon display's own space.
        Vector3 at = icons.transform.InverseTransformPoint(torch.bounds.center);
        // The half width is converted as a vector, so the display's scale is taken into account.
        float half = icons.transform.InverseTransformVector(new Vector3(torch.bounds.extents.x, 0f, 0f)).magnitude;
        Put(_light, at.x - half - Gap, at.y);
        Show(_light, true);
    }

    /// <summary>The buttons for the other actions, each with its name, in a row under the
    /// objectives list.</summary>
    private void Under()
    {
        TextMeshPro names = !Gone(_objectives) ? _objectives.m_pressBtn_Text : null;
        Transform list = !Gone(_objectives) ? _objectives.m_progressionObjectivesParent : null;
        if (Gone(names) || Gone(list) || !list.gameObject.activeInHierarchy)
        {
            foreach (Mark r in _rest)
            {
                Show(r, false);
            }
            return;
        }

        // how far the list reaches below its origin: the lowest of the active objectives, and
        // the items list under its header where that shows.
        float bottom = 0f;
        for (int i = 0; i < list.childCount; i++)
        {
            Transform child = list.GetChild(i);
            if (!child.gameObject.activeSelf || child.GetComponent<PUI_ProgressionObjective>() == null)
            {
                continue;
            }
            RectTransform rt = child.TryCast<RectTransform>();
            // Bottom edge = y - height * pivot.y; y -40, height 30 and pivot 1 give -70.
            bottom = Mathf.Min(bottom, child.localPosition.y - (rt != null ? rt.sizeDelta.y * rt.pivot.y : 0f));
        }
        try
        {
            GameObject header = _objectives.m_itemsHeader;
            TextMeshPro items = _objectives.m_items;
            if (!Gone(header) && header.activeInHierarchy && !Gone(items))
            {
                // The items text counts as at least LineGap tall. If reading it fails, the
                // objectives alone decide.
                bottom = Mathf.Min(bottom, list.InverseTransformPoint(items.transform.position).y - Mathf.Max(LineGap, items.preferredHeight));
            }
        }
        catch (Exception) { }
        float right = list.localPosition.x;
        // E.g. list y 100 and bottom -70 give 100 - 70 - 12 - 8.5 = 9.5.
        float mid = list.localPosition.y + bottom - RestBelow - RestSize * 0.5f;
        _restAt = mid;
        for (int i = 0; i < Rest.Length; i++)
        {
            // hidden where the action has no button.
            InControl.InputControlType c = Buttons.Of(_n, Rest[i].act);
            // An action with no button takes no room in the row.
            if (c == InControl.InputControlType.None)
            {
                Show(_rest[i], false);
                continue;
            }
            Mark m = _rest[i];
            if (m == null || Gone(m.Root))
            {
                m = _rest[i] = Make(names, "button", RestSize);
            }
            Write(m, c, Rest[i].says, RestIcon, Grey);
            // Put takes the right edge, so right moves past the mark first. With right 0 and width
            // 60 the mark spans 0 to 60, and the next one starts at 82.
            right += m.Width;
            Put(m, right, mid);
            right += RestGap;
            Show(m, true);
        }
    }
}
