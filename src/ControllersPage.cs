using System;
using System.Collections.Generic;
using System.Text;
using BepInEx.Logging;
using CellMenu;
using HarmonyLib;
using InControl;
using VelbeTec;
using Il2CppInterop.Runtime;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace PadAssist;

/// <summary>
/// Controllers, from the settings: a tab for the buttons and sticks of each controller,
/// one per player, on the same paper as the others. The diagram is drawn on it: the
/// game's pad picture with the name for each button pinned on its end of the line,
/// the player's layout, button names and HUD badges, and the sprint toggle for every player.
/// </summary>
public static class ControllersPage
{
    public const string Name = "CONTROLLERS";

    private const CellMenu.eSettingsSubMenuId TabId = (CellMenu.eSettingsSubMenuId)98205;
    /// <summary>
    /// The text id passed to CreateSubmenu. Named writes Name over it afterwards.
    /// </summary>
    private const uint GameText = 68;
    /// <summary>
    /// Taken off the rows' z in Build to bring the drawing forward.
    /// </summary>
    private const float Nearer = 3f;
    /// <summary>
    /// 0xRRGGBB. This gives red 1.0, green 209/255 ≈ 0.82 and blue 102/255 = 0.4 in Colour. It is
    /// the accent when a player has no colour.
    /// </summary>
    private const uint Yellow = 0xFFD166;
    // the actions a button can be given
    private const int Choosable = Buttons.Acts;

    private static readonly Dictionary<string, Made> Pieces = new();
    private static readonly List<Made> Hits = new();
    private static readonly Drawing.Spot[] AllSpots = (Drawing.Spot[])Enum.GetValues(typeof(Drawing.Spot));
    private static CM_PageSettings _settings;
    private static CM_Item _tab;
    private static CM_ScrollWindow _window;
    private static GameObject _root;
    private static TextMeshPro _template;
    /// <summary>
    /// The game's font measuring a text such as "RT+A" at a given size, so the layout
    /// of the page places the texts the way the game lays them out.
    /// </summary>
    private static TextMeshPro _measure;
    private static int _layer;
    private static int _sorting;
    private static int _order;
    /// <summary>
    /// 1-based, from 1 to 4.
    /// </summary>
    private static int _shown = 1;
    private static InputControlType _choosing = InputControlType.None;
    /// <summary>The button that was pressed last, lit on the diagram.</summary>
    private static Drawing.Spot? _pressed;
    private static string _hover;
    private static bool _dirty = true;
    // an error may happen each refresh, so the log must not fill with them
    private static int _errors;
    /// <summary>
    /// Time.unscaledTime of the next timed redraw, so the page keeps redrawing while the game is
    /// paused.
    /// </summary>
    private static float _drawAt;

    /// <summary>
    /// Makes the tab after the one the game makes for GAMEPAD MAPPING, with the same
    /// call the game makes it with, and finds the button and window that were not there before.
    /// </summary>
    private static void Make(CM_PageSettings page)
    {
        // A second settings page starts from nothing: pieces, hits and every choice of the old
        // page are dropped before anything is made.
        Forget();

        // Every item's native pointer is noted before the game adds its sub-menu, so the new tab
        // button can be told apart afterwards as the one item that was not there before.
        HashSet<nint> before = new();
        foreach (CM_Item item in page.GetComponentsInChildren<CM_Item>(true))
        {
            before.Add(item.Pointer);
        }

        page.CreateSubmenu(GameText, TabId, new Il2CppSystem.Collections.Generic.List<iSettingsFieldData>(), true, false);
        var windows = page.m_allSettingsWindows;
        // CreateSubmenu is taken to append its window to m_allSettingsWindows, so the last entry
        // is read as the new one; null when the list is empty.
        _window = windows != null && windows.Count > 0 ? windows[windows.Count - 1] : null;

        foreach (CM_Item item in page.GetComponentsInChildren<CM_Item>(true))
        {
            // The new tab button is the first new item that is neither a scroll window nor inside
            // the new window, since the window brings its own items too.
            if (!before.Contains(item.Pointer) && item.TryCast<CM_ScrollWindow>() == null)
            {
                if (_window == null || !item.transform.IsChildOf(_window.transform))
                {
                    _tab = item;
                    break;
                }
            }
        }

        if (_window == null || _tab == null)
        {
            Plugin.L.LogError($"controllers: the game's new tab not found (window {_window != null}, button {_tab != null})");
            return;
        }

        _settings = page;
        Named();
        ModsTab.Tint(_tab);
        Build();
        Plugin.L.LogInfo($"controllers: the tab {Name} made in the settings after GAMEPAD MAPPING ({_tab.name}, {_window.name})");
    }

    /// <summary>
    /// Keeps the names the game sets; runs from <see cref="Texts"/> after each time
    /// the game rereads its texts, which sets the tab's and the page's too.
    /// </summary>
    private static void Named()
    {
        try
        {
            if (_tab != null && !_tab.WasCollected)
            {
                _tab.SetText(Name);
            }
            if (_window != null && !_window.WasCollected)
            {
                _window.SetText(Name);
            }
        }
        catch (Exception e)
        {
            // One count, shared with Update and Clicked, caps these logs at ten for the whole
            // session.
            if (_errors++ < 10)
            {
                Plugin.L.LogError($"controllers: the tab's name: {e.Message}");
            }
        }
    }

    private static void Forget()
    {
        Pieces.Clear();
        Hits.Clear();
        _root = null;
        _measure = null;
        _tab = null;
        _window = null;
        _settings = null;
        _choosing = InputControlType.None;
        _pressed = null;
        _hover = null;
        _dirty = true;
    }

    /// <summary>
    /// Lays the drawing out on the game's paper, under the page's own rows: the same
    /// place, the same sorting and the same scale the other tabs are drawn with.
    /// </summary>
    private static void Build()
    {
        Transform parent = _window.transform;
        _layer = _window.gameObject.layer;
        SpriteRenderer paper = _window.m_background;
        // Without a background, layer 0 and order 10 are used. The pieces go from _order + 1 up.
        _sorting = paper != null ? paper.sortingLayerID : 0;
        _order = (paper != null ? paper.sortingOrder : 0) + 10;

        // The first settings row's title gives the font and style for every text on the page. The
        // tab's own text is the fallback.
        foreach (CM_SettingsItem item in _settings.GetComponentsInChildren<CM_SettingsItem>(true))
        {
            if (item != null && item.m_title != null)
            {
                _template = item.m_title;
                break;
            }
        }
        _template ??= _tab.GetComponentInChildren<TextMeshPro>(true);

        _root = new GameObject("PadAssist controllers page");
        _root.layer = _layer;
        _root.transform.SetParent(parent, false);

        // A window without a RectTransform is taken as 1020 x 900. The page is laid out 1020 wide,
        // so a 1530 wide window gives a scale of 1.5.
        Rect window = _window.GetComponent<RectTransform>()?.rect ?? new Rect(0f, -ControllersView.Height, ControllersView.Width, ControllersView.Height);
        float scale = window.width > 1f ? window.width / ControllersView.Width : 1f;

        // the drawing sits a little in front of the page's content
        var container = _window.m_contentContainer;
        float depth = container != null ? parent.InverseTransformPoint(container.transform.position).z : 0f;
        // The origin is the window's top-left corner, at the rows' depth brought forward by
        // Nearer.
        _root.transform.localPosition = new Vector3(window.xMin, window.yMax, depth - Nearer);
        _root.transform.localRotation = Quaternion.identity;
        _root.transform.localScale = new Vector3(scale, scale, 1f);

        // a text in the game's font, only for measuring what the layout asks
        if (_template != null)
        {
            // 4000 wide with no wrapping, so the preferred width is always a single line.
            _measure = Sprites.Text(_template, _root.transform, "measure", 0f, 0f, 4000f, 100f, 20f,
                TextAlignmentOptions.TopLeft, _layer, _sorting, _order);
            _measure.enableWordWrapping = false;
        }

        _dirty = true;
        Plugin.L.LogInfo($"controllers: the page in the window's {window.width:0} x {window.height:0} "
            + $"(scale {scale:0.###}, rows at z {depth:0.##}), "
            + $"sorting layer {_sorting} from order {_order}, the text like '{_template?.name}'");
    }

    // ----------------------------------------------------------------- the page

    public static void Update()
    {
        if (_root == null)
        {
            return;
        }
        // The game destroyed the page. Forgetting it stops updates until a new page is made.
        if (_root.WasCollected || _window == null || _window.WasCollected)
        {
            Forget();
            return;
        }

        // while the tab is closed, nothing is chosen, pressed or pointed at
        if (!_root.activeInHierarchy)
        {
            // Only a change marks the page dirty, so a closed tab costs nothing each frame.
            if (_choosing != InputControlType.None || _pressed != null || _hover != null)
            {
                _choosing = InputControlType.None;
                _pressed = null;
                _hover = null;
                _dirty = true;
            }
            return;
        }

        try
        {
            string hover = Hovered();
            if (hover != _hover)
            {
                _hover = hover;
                _dirty = true;
            }
            Presses();

            // drawn again when something changed, and twice a second anyway
            float now = Time.unscaledTime;
            // The timed redraw picks up changes made elsewhere, such as a new pad or a preset
            // changed outside the page.
            if (_dirty || now >= _drawAt)
            {
                _dirty = false;
                _drawAt = now + 0.5f;
                Apply(ControllersView.Draw(Model()));
            }
        }
        catch (Exception e)
        {
            if (_errors++ < 10)
            {
                Plugin.L.LogError($"controllers: {e}");
            }
        }
    }

    /// <summary>The described place the game says the pointer is on.</summary>
    private static string Hovered()
    {
        // The first hovered place in creation order wins.
        foreach (Made made in Hits)
        {
            if (made.Go != null && !made.Go.WasCollected && made.Go.activeInHierarchy && made.Item.m_isHovering)
            {
                return made.Does;
            }
        }
        return null;
    }

    /// <summary>Buttons pressed on the shown player's controller: B stops choosing, any other is lit.</summary>
    private static void Presses()
    {
        // Without a pad for the shown player, presses are not read at all.
        InputDevice pad = Players.Now.PadOf(_shown);
        if (pad == null)
        {
            return;
        }
        // While choosing, B only cancels. The early return keeps that press from also lighting
        // East.
        if (_choosing != InputControlType.None && pad.Action2.WasPressed)
        {
            _choosing = InputControlType.None;
            _dirty = true;
            return;
        }
        foreach (var control in Buttons.Controls)
        {
            InputControl input = pad.GetControl(control);
            if (input != null && input.WasPressed && SpotOf(control) is Drawing.Spot spot)
            {
                _pressed = spot;
                _dirty = true;
            }
        }
        InputControl start = pad.GetControl(InputControlType.Start);
        if (start != null && start.WasPressed)
        {
            _pressed = Drawing.Spot.Start;
            _dirty = true;
        }
    }

    /// <summary>The controller's control for a spot on the diagram.</summary>
    private static InputControlType ControlOf(Drawing.Spot s) => s switch
    {
        Drawing.Spot.LT => InputControlType.LeftTrigger,
        Drawing.Spot.RT => InputControlType.RightTrigger,
        Drawing.Spot.LB => InputControlType.LeftBumper,
        Drawing.Spot.RB => InputControlType.RightBumper,
        Drawing.Spot.LStick => InputControlType.LeftStickButton,
        Drawing.Spot.RStick => InputControlType.RightStickButton,
        Drawing.Spot.DUp => InputControlType.DPadUp,
        Drawing.Spot.DDown => InputControlType.DPadDown,
        Drawing.Spot.DLeft => InputControlType.DPadLeft,
        Drawing.Spot.DRight => InputControlType.DPadRight,
        Drawing.Spot.South => InputControlType.Action1,
        Drawing.Spot.East => InputControlType.Action2,
        Drawing.Spot.West => InputControlType.Action3,
        Drawing.Spot.North => InputControlType.Action4,
        Drawing.Spot.Back => InputControlType.Back,
        _ => InputControlType.Start,
    };

    private static Drawing.Spot? SpotOf(InputControlType c)
    {
        // Buttons.Plain is applied first, so a control is looked up as its plain form. The first
        // spot in enum order wins, and null means the control has no spot on the diagram.
        c = Buttons.Plain(c);
        foreach (Drawing.Spot s in AllSpots)
        {
            if (ControlOf(s) == c)
            {
                return s;
            }
        }
        return null;
    }

    /// <summary>The icon drawn on a button's own key, if it has one.</summary>
    private static Drawing.Icon? IconOf(Drawing.Spot s) => s switch
    {
        Drawing.Spot.DUp => Drawing.Icon.DUp,
        Drawing.Spot.DDown => Drawing.Icon.DDown,
        Drawing.Spot.DLeft => Drawing.Icon.DLeft,
        Drawing.Spot.DRight => Drawing.Icon.DRight,
        Drawing.Spot.South => Drawing.Icon.South,
        Drawing.Spot.East => Drawing.Icon.East,
        Drawing.Spot.West => Drawing.Icon.West,
        Drawing.Spot.North => Drawing.Icon.North,
        _ => null,
    };

    /// <summary>What a stick or Start always does, whatever is bound to it.</summary>
    private static string Fixed(Drawing.Spot s) => s switch
    {
        Drawing.Spot.LStick => "Move",
        Drawing.Spot.RStick => "Look",
        Drawing.Spot.Start => "Menu",
        _ => null,
    };

    /// <summary>What one press of a button does, as a sentence.</summary>
    private static string Says(int n, Drawing.Spot s)
    {
        List<string> got = new();
        string fixed_ = Fixed(s);
        if (fixed_ != null)
        {
            got.Add(fixed_);
        }
        // Start shows only "Menu": its bindings are never listed here and it cannot be chosen in
        // Clicked.
        if (s != Drawing.Spot.Start)
        {
            List<Buttons.Act> acts = Buttons.ActsOn(n, ControlOf(s));
            foreach (Buttons.Act act in acts)
            {
                got.Add(Buttons.Label(act));
            }
            if (fixed_ != null && acts.Count > 0)
            {
                // got[1] is the first action after the fixed one, so a stick reads "Move, pressed:
                // …".
                got[1] = "pressed: " + got[1].ToLowerInvariant();
            }
        }
        return got.Count == 0 ? "nothing" : string.Join(", ", got);
    }

    /// <summary>What a button is printed as, in the layout the player chose.</summary>
    private static string Printed(int n, Drawing.Spot s) => s switch
    {
        Drawing.Spot.LStick or Drawing.Spot.RStick or Drawing.Spot.DUp
            or Drawing.Spot.DDown or Drawing.Spot.DLeft or Drawing.Spot.DRight => "",
        Drawing.Spot.Start => "Start",
        _ => Buttons.Short(n, ControlOf(s)),
    };

    private static string Hex(uint colour) => ControllersView.Hex(colour);

    /// <summary>Everything the page shows, assembled from what is true now.</summary>
    private static ControllersView.Model Model()
    {
        Players players = Players.Now;
        // Between 1 and 4 players. A shown player out of that range falls back to player 1.
        int most = Math.Clamp(players.Most, 1, 4);
        if (_shown < 1 || _shown > most)
        {
            _shown = 1;
        }
        int n = _shown;
        var model = new ControllersView.Model
        {
            Accent = players.ColourOf(n) ?? Yellow,
            Hover = _hover,
            Measure = MeasureText,
        };

        // the one setting that is the same for every player
        model.AllTitles = new[] { "SPRINT TOGGLE" };
        // Index 0 is ON here and in every on/off row. Clicked tests chosen == 0.
        model.AllValues = new[] { new[] { "ON", "OFF" } };
        model.AllChosen = new[] { Settings.SprintToggle ? 0 : 1 };

        // The player tabs appear only with more than one player. Shown is 0-based there, while
        // _shown is 1-based.
        if (most > 1)
        {
            model.Players = new string[most];
            model.PlayerNotes = new string[most];
            model.PlayerColours = new uint[most];
            for (int i = 0; i < most; i++)
            {
                model.Players[i] = $"PLAYER {i + 1}";
                model.PlayerNotes[i] = players.PadText(i + 1) ?? "";
                model.PlayerColours[i] = players.ColourOf(i + 1) ?? Yellow;
            }
            model.Shown = n - 1;
        }

        // the rows under the picture: the player's bindings, their names and their HUD
        // badge, each with the choice it has now
        int preset = Buttons.PresetOf(n);
        model.RowTitles = new[] { "LAYOUT", "BUTTON NAMES", "BUTTONS ON HUD" };
        model.RowValues = new[]
        {
            preset < 0 ? new[] { "RECOMMENDED", "LEFT-HANDED", "OWN" }
                : new[] { "RECOMMENDED", "LEFT-HANDED" },
            new[] { "XBOX", "NINTENDO", "PLAYSTATION" },
            new[] { "ON", "OFF" },
        };
        model.RowChosen = new[]
        {
            preset < 0 ? 2 : preset,
            (int)Settings.NamesOf(n),
            Settings.HudButtonsOf(n) ? 0 : 1,
        };

        foreach (Drawing.Spot s in AllSpots)
        {
            // Labels is indexed by the spot's numeric value, so the Spot values must run from 0
            // without gaps within the Labels array.
            model.Labels[(int)s] = new ControllersView.Label
            {
                Name = Printed(n, s),
                Says = Says(n, s),
                Icon = IconOf(s),
            };
        }

        // the last button pressed while the page is open, locked until one is pressed again
        Drawing.Spot? lit = _pressed;
        if (_hover != null && _hover.StartsWith("spot "))
        {
            // the button under the pointer is lit instead of the last press
            if (Enum.TryParse(_hover.Substring(5), out Drawing.Spot asked))
            {
                lit = asked;
            }
        }
        model.Lit = lit;

        // the button being re-chosen says so, and the page says what could be put there
        if (_choosing != InputControlType.None)
        {
            model.Picking = $"What should <color={Hex(model.Accent)}>"
                + $"{Buttons.Short(n, _choosing)}</color> do?";
            List<Buttons.Act> acts = Buttons.ActsOn(n, _choosing);
            // One more than Choosable for the "Nothing" entry at the end. Buttons.Listed must hold
            // at least Choosable actions.
            model.Choices = new string[Choosable + 1];
            model.ChoiceNotes = new string[Choosable + 1];
            for (int i = 0; i < Choosable; i++)
            {
                Buttons.Act act = Buttons.Listed[i];
                InputControlType bound = Buttons.Of(n, act);
                model.Choices[i] = Buttons.Label(act);
                model.ChoiceNotes[i] = bound == InputControlType.None ? "" : Buttons.Short(n, bound);
            }
            model.Choices[Choosable] = "Nothing";
            model.ChoiceNotes[Choosable] = "";
            // the first action on the button is the one chosen now
            model.ChoiceNow = acts.Count > 0 ? Array.IndexOf(Buttons.Listed, acts[0]) : Choosable;
        }

        // what the part pointed at, or pressed last, and what the page is doing
        model.Foot = _choosing == InputControlType.None && _hover != null && _hover.StartsWith("all ")
            ? AllFoot(_hover)
            : Foot(n, model.Accent, _choosing == InputControlType.None ? lit : null);
        return model;
    }

    /// <summary>The game's own font at a size: what the page measures texts with.</summary>
    private static float MeasureText(string text, float size)
    {
        if (_measure == null || _measure.WasCollected)
        {
            // Once the game's text is gone, widths are estimated instead.
            return ControllersView.Estimate(text, size);
        }
        // The one measuring text is resized on each call, so sizes never carry over between
        // measures.
        _measure.fontSize = size;
        return _measure.GetPreferredValues(text ?? "").x;
    }

    private static string AllFoot(string hover)
    {
        return $"<color={Hex(ControllersView.White)}>Sprint toggle</color>, for every player on a controller. "
            + "On: one press of run keeps you running until you let go of the stick. "
            + "Off: run has to be held, as in the game without the mod. "
            + "The game's own Sprint Toggle (Gameplay) is another switch.";
    }

    private static string Foot(int n, uint accent, Drawing.Spot? lit)
    {
        if (_choosing != InputControlType.None)
        {
            return "";
        }
        if (lit is not Drawing.Spot spot)
        {
            // The press hint appears only when the shown player has a pad.
            return Players.Now.PadOf(n) == null
                ? "Click a line to change what its button does."
                : "Press a button on the controller to find it here. Click a line to change what its button does.";
        }
        StringBuilder text = new();
        text.Append($"<color={Hex(accent)}>{(spot == Drawing.Spot.LStick ? "Left stick" : spot == Drawing.Spot.RStick ? "Right stick" : spot == Drawing.Spot.Start ? "Start" : Buttons.Short(n, ControlOf(spot)))}</color>: ");
        if (spot == Drawing.Spot.Start)
        {
            return text.Append("the game's menu.").ToString();
        }
        if (spot == Drawing.Spot.LStick)
        {
            text.Append("move. ");
        }
        if (spot == Drawing.Spot.RStick)
        {
            text.Append("look around. ");
        }
        List<Buttons.Act> acts = Buttons.ActsOn(n, ControlOf(spot));
        if (acts.Count == 0)
        {
            // a stick says that pressing it does nothing
            text.Append(Fixed(spot) != null ? "Pressed: nothing." : "nothing.");
        }
        for (int i = 0; i < acts.Count; i++)
        {
            if (Fixed(spot) != null && i == 0)
            {
                text.Append("Pressed: ");
            }
            text.Append(Buttons.Help(acts[i])).Append(' ');
        }
        return text.ToString().TrimEnd();
    }

    // ------------------------------------------------------------------ clicks

    /// <summary>A click on the page: a player's tab, a row's choice, a button's line or a choice for it.</summary>
    private static void Clicked(string does)
    {
        if (_root == null || !_root.activeInHierarchy || does == null)
        {
            return;
        }
        try
        {
            // Commands are "tab i", "row r c", "all r c", "spot Name", "choice i" and "cancel". A
            // missing or bad number throws and is logged with the rest.
            var command = does.Split(' ');
            switch (command[0])
            {
                case "tab":
                    // The tab index is 0-based and _shown is 1-based.
                    _shown = int.Parse(command[1]) + 1;
                    _choosing = InputControlType.None;
                    _pressed = null;
                    Plugin.L.LogInfo($"controllers: player {_shown}'s buttons shown ({Buttons.Line(_shown)})");
                    break;

                case "row":
                    int row = int.Parse(command[1]);
                    int chosen = int.Parse(command[2]);
                    if (row == 0 && chosen < Buttons.Presets.Length)
                    {
                        Buttons.UsePreset(_shown, chosen);
                    }
                    else if (row == 1)
                    {
                        Settings.SetNamesOf(_shown, (ButtonNames)chosen);
                        Plugin.L.LogInfo($"controllers: player {_shown}'s button names {(ButtonNames)chosen}");
                    }
                    else if (row == 2)
                    {
                        Settings.SetHudButtonsOf(_shown, chosen == 0);
                        Plugin.L.LogInfo($"controllers: player {_shown}'s buttons on the HUD {(chosen == 0 ? "on" : "off")}");
                    }
                    break;

                case "all":
                    // the one row for every player: the sprint toggle
                    bool on = int.Parse(command[2]) == 0;
                    Settings.SprintToggle = on;
                    Plugin.L.LogInfo($"controllers: sprint toggle {(on ? "on" : "off")} for every player");
                    break;

                case "spot":
                    if (!Enum.TryParse(command[1], out Drawing.Spot spot))
                    {
                        break;
                    }
                    // Start cannot be rebound.
                    if (spot == Drawing.Spot.Start)
                    {
                        break;
                    }
                    _choosing = ControlOf(spot);
                    Plugin.L.LogInfo($"controllers: player {_shown} chooses what {Buttons.Short(_shown, _choosing)} does (now: {Says(_shown, spot)})");
                    break;

                case "choice":
                    int pick = int.Parse(command[1]);
                    if (_choosing == InputControlType.None)
                    {
                        break;
                    }
                    if (pick < Choosable)
                    {
                        Buttons.Set(_shown, Buttons.Listed[pick], _choosing);
                    }
                    else
                    {
                        Buttons.Clear(_shown, _choosing);
                    }
                    _choosing = InputControlType.None;
                    break;

                case "cancel":
                    _choosing = InputControlType.None;
                    break;
            }
            // Any click, even one that changed nothing, draws the page again on the next update.
            _dirty = true;
        }
        catch (Exception e)
        {
            if (_errors++ < 10)
            {
                Plugin.L.LogError($"controllers: a click ({does}): {e}");
            }
        }
    }

    private static Color Colour(ControllersView.Piece p) => new(
        ((p.Colour >> 16) & 0xFF) / 255f,
        ((p.Colour >> 8) & 0xFF) / 255f,
        (p.Colour & 0xFF) / 255f,
        p.Alpha);

    /// <summary>Back to front: the bands, the lines, the diagram, its parts and keys, the names and the hits.</summary>
    private static int OrderOf(ControllersView.Kind k) => _order + k switch
    {
        ControllersView.Kind.Band => 1,
        ControllersView.Kind.Line => 2,
        ControllersView.Kind.Picture => 3,
        ControllersView.Kind.Part => 4,
        ControllersView.Kind.Icon => 5,
        _ => 6,
    };

    private static void Apply(List<ControllersView.Piece> pieces)
    {
        HashSet<string> known = new();
        foreach (ControllersView.Piece p in pieces)
        {
            known.Add(p.Key);
            // A piece is made again when its object is gone or its kind changed under the same
            // key. A new Made has no Shows yet, so it is always set once.
            if (!Pieces.TryGetValue(p.Key, out Made made) || made.Go == null || made.Go.WasCollected || made.Kind != p.Kind)
            {
                if (made?.Go != null && !made.Go.WasCollected)
                {
                    UnityEngine.Object.Destroy(made.Go);
                }
                if (made != null)
                {
                    // The old hit leaves Hits, so Hovered never reads a destroyed place.
                    Hits.Remove(made);
                }
                made = Create(p);
                if (made == null)
                {
                    continue;
                }
                made.Kind = p.Kind;
                Pieces[p.Key] = made;
            }
            if (!made.Go.activeSelf)
            {
                made.Go.SetActive(true);
            }
            // everything the model says, as one line, so a piece is set again only when it changed
            string shown = $"{p.X:0.#} {p.Y:0.#} {p.W:0.#} {p.H:0.#} {p.X2:0.#} {p.Y2:0.#} {p.Colour} {p.Alpha:0.##} {p.Size} {p.Align} {p.Spot} {p.Icon} {p.Text}";
            if (shown != made.Shows)
            {
                made.Shows = shown;
                Set(made, p);
            }
        }

        // a piece the page stopped saying is put away, not destroyed: the model can bring it back
        foreach (var made in Pieces)
        {
            // Hidden pieces keep their entry in Pieces. Hovered skips them because they are no
            // longer active in the hierarchy.
            if (!known.Contains(made.Key) && made.Value.Go != null && !made.Value.Go.WasCollected && made.Value.Go.activeSelf)
            {
                made.Value.Go.SetActive(false);
            }
        }
    }

    private static Made Create(ControllersView.Piece p)
    {
        Transform parent = _root.transform;
        switch (p.Kind)
        {
            case ControllersView.Kind.Hit:
                return Clickable(p);

            case ControllersView.Kind.Text:
                if (_template == null)
                {
                    return null;
                }
                TextMeshPro text = Sprites.Text(_template, parent, p.Key, 0f, 0f, p.W, p.H, p.Size,
                    TextAlignmentOptions.TopLeft, _layer, _sorting, OrderOf(p.Kind));
                // plain type, no space between letters
                text.fontStyle = FontStyles.Normal;
                text.characterSpacing = 0f;
                text.margin = Vector4.zero;
                return new Made { Go = text.gameObject, Text = text };

            default:
                Sprite image = p.Kind switch
                {
                    ControllersView.Kind.Picture => Sprites.Pad(),
                    ControllersView.Kind.Part => Sprites.Part(p.Spot),
                    ControllersView.Kind.Icon => Sprites.Icon(p.Icon),
                    _ => Sprites.Dot(),
                };
                SpriteRenderer r = Sprites.Renderer(parent, p.Key, image, Color.white, _layer, _sorting, OrderOf(p.Kind));
                return new Made { Go = r.gameObject, Sprite = r };
        }
    }

    private static void Set(Made o, ControllersView.Piece p)
    {
        // a unit square or a 1x1 px sprite is scaled to the size it has to take
        float centreX = p.X + p.W * 0.5f, centreY = -(p.Y + p.H * 0.5f);
        switch (p.Kind)
        {
            case ControllersView.Kind.Band:
                o.Sprite.color = Colour(p);
                o.Go.transform.localPosition = new Vector3(centreX, centreY, 0f);
                o.Go.transform.localScale = new Vector3(p.W, p.H, 1f);
                break;

            case ControllersView.Kind.Line:
                o.Sprite.color = Colour(p);
                Sprites.Line(o.Sprite, new Vector2(p.X, -p.Y), new Vector2(p.X2, -p.Y2), p.Size);
                break;

            case ControllersView.Kind.Picture:
                o.Go.transform.localPosition = new Vector3(centreX, centreY, 0f);
                // The pad picture is scaled from a 340 x 240 base, so W 680 gives 2.
                o.Go.transform.localScale = new Vector3(p.W / 340f, p.H / 240f, 1f);
                break;

            case ControllersView.Kind.Part:
                o.Sprite.sprite = Sprites.Part(p.Spot);
                o.Sprite.color = Colour(p);
                (float Left, float Top, float Right, float Bottom) bounds = Drawing.Box(p.Spot);
                o.Go.transform.localPosition = new Vector3(centreX, centreY, 0f);
                // A part is scaled by its own box from Drawing.Box, so it takes exactly the W by H
                // the model gives.
                o.Go.transform.localScale = new Vector3(p.W / (bounds.Right - bounds.Left), p.H / (bounds.Bottom - bounds.Top), 1f);
                break;

            case ControllersView.Kind.Icon:
                o.Sprite.sprite = Sprites.Icon(p.Icon);
                o.Sprite.color = Colour(p);
                o.Go.transform.localPosition = new Vector3(centreX, centreY, 0f);
                // Icons are scaled from a 40 x 40 base.
                o.Go.transform.localScale = new Vector3(p.W / 40f, p.H / 40f, 1f);
                break;

            case ControllersView.Kind.Text:
                TextMeshPro t = o.Text;
                t.fontSize = p.Size;
                t.alignment = p.Align switch
                {
                    ControllersView.Align.Right => TextAlignmentOptions.TopRight,
                    ControllersView.Align.Centre => TextAlignmentOptions.Top,
                    _ => TextAlignmentOptions.TopLeft,
                };
                // Centred texts stay on one line unless the piece asks to wrap. OneLine always
                // turns wrapping off.
                t.enableWordWrapping = !p.OneLine && (p.Wrap || p.Align != ControllersView.Align.Centre);
                RectTransform box = t.rectTransform;
                box.sizeDelta = new Vector2(p.W, p.H);
                // A text is placed by its corner (X, -Y), not by the centre the sprites use.
                box.localPosition = new Vector3(p.X, -p.Y, 0f);
                t.text = p.Text ?? "";
                break;

            case ControllersView.Kind.Hit:
                o.Does = p.Text;
                // A piece with no alpha sits one unit further back, behind the others at z 0.
                o.Go.transform.localPosition = new Vector3(centreX, centreY, p.Alpha <= 0f ? 1f : 0f);
                // the collider covers the piece's rectangle, in its own frame
                Transform frame = o.Box.transform;
                // The rectangle's corners go through world space into the collider's own frame,
                // because the copied button and its children may carry their own offsets and
                // scales.
                Vector3 a = frame.InverseTransformPoint(_root.transform.TransformPoint(new Vector3(p.X, -p.Y, 0f)));
                Vector3 b = frame.InverseTransformPoint(_root.transform.TransformPoint(new Vector3(p.X + p.W, -(p.Y + p.H), 0f)));
                // Abs keeps the size positive whichever way the frame is flipped.
                o.Box.size = new Vector2(Math.Abs(b.x - a.x), Math.Abs(b.y - a.y));
                o.Box.offset = new Vector2((a.x + b.x) * 0.5f, (a.y + b.y) * 0.5f);
                o.Box.enabled = true;
                break;
        }
    }

    /// <summary>
    /// Sprite is set only for sprite kinds, Text only for texts, and Item and Box only for hits.
    /// Shows is the last applied line, and Does is the click command.
    /// </summary>
    private sealed class Made
    {
        public ControllersView.Kind Kind;
        public GameObject Go;
        public SpriteRenderer Sprite;
        public TextMeshPro Text;
        public CM_Item Item;
        public BoxCollider2D Box;
        public string Shows;
        public string Does;
    }

    /// <summary>A place on the page that takes clicks: a hidden copy of the game's own tab button.</summary>
    private static Made Clickable(ControllersView.Piece p)
    {
        // the game's own item for a click, in a copy of it that draws nothing
        GameObject copy = UnityEngine.Object.Instantiate(_tab.gameObject, _root.transform);
        // The copy keeps the tab's components but none of its looks: all its renderers are turned
        // off below.
        copy.name = "PadAssist controllers " + p.Key;
        copy.layer = _layer;
        copy.transform.localRotation = Quaternion.identity;
        copy.transform.localScale = Vector3.one;
        foreach (Renderer shown in copy.GetComponentsInChildren<Renderer>(true))
        {
            shown.enabled = false;
        }

        CM_Item item = copy.GetComponent<CM_Item>();
        BoxCollider2D box = copy.GetComponent<BoxCollider2D>() ?? copy.GetComponentInChildren<BoxCollider2D>(true);
        // Without an item or a collider the copy could take no click, so it is removed and no
        // piece is kept for it.
        if (item == null || box == null)
        {
            UnityEngine.Object.Destroy(copy);
            return null;
        }

        // A fresh event, so listeners that Instantiate copied with the tab do not fire on this
        // copy.
        item.m_onBtnPress = new UnityEngine.Events.UnityEvent();
        var made = new Made { Go = copy, Item = item, Box = box, Does = p.Text };
        // The callback reads made.Does when the click happens, not when it is made, so Set can
        // change what a place does without adding a new callback.
        item.OnBtnPressCallback += DelegateSupport.ConvertDelegate<Il2CppSystem.Action<int>>(new Action<int>(_ => Clicked(made.Does)));
        if (p.Key.StartsWith("spot ") || p.Key == "cancel")
        {
            // no hover sound on the diagram's lines and the cancel
            item.m_hoverSound = false;
        }
        // the game's tooltip would cover the picture, so the page's own texts say it
        try
        {
            TooltipInfo tip = item.m_tooltipInfo;
            if (tip != null && tip.UseTooptip)
            {
                tip.UseTooptip = false;
                item.m_tooltipInfo = tip;
            }
        }
        catch { }
        try
        {
            // The piece's key is set as the hidden button's text.
            item.SetText(p.Key);
        }
        catch { }

        Hits.Add(made);
        return made;
    }

    /// <summary>What is on the page now: the player shown, what is chosen, pointed at and pressed, and how many pieces, for the log and the checks.</summary>
    public static string Describe()
    {
        if (_root == null)
        {
            return "no CONTROLLERS tab made";
        }
        return $"CONTROLLERS {(_root.activeInHierarchy ? "shown" : "not shown")}: " +
            $"player {_shown}, {(_choosing != InputControlType.None ? $"choosing what {Buttons.Short(_shown, _choosing)} does, " : "")}" +
            $"pointed at {_hover ?? "nothing"}, pressed {_pressed?.ToString() ?? "nothing"}, " +
            $"{Pieces.Count} pieces, {Hits.Count} places to click";
    }

    /// <summary>Clicks a piece of the page by its description, for the checks, as the page's own click does.</summary>
    public static string Click(string key)
    {
        if (_root == null || !_root.activeInHierarchy)
        {
            return "the CONTROLLERS tab isn't shown";
        }
        Clicked(key);
        return Describe();
    }

    // ------------------------------------------------------------------ joining

    [HarmonyPatch(typeof(CM_PageSettings), nameof(CM_PageSettings.CreateKeyMappingSubMenu))]
    private static class AfterGamepad
    {
        private static void Postfix(CM_PageSettings __instance, eSettingsSubMenuId subMenuId)
        {
            // Only the gamepad sub-menu makes the tab, so it lands right after GAMEPAD MAPPING.
            if (subMenuId != eSettingsSubMenuId.GamePadSettings)
            {
                return;
            }
            try
            {
                Make(__instance);
            }
            catch (Exception e)
            {
                Plugin.L.LogError($"controllers: the tab not made: {e}");
            }
        }
    }

    [HarmonyPatch(typeof(Localization.Text), nameof(Localization.Text.UpdateAllTexts))]
    private static class Texts
    {
        /// <summary>
        /// The game's text refresh also rewrites the tab's and the window's names, so Name is set
        /// again after it.
        /// </summary>
        private static void Postfix() => Named();
    }
}
