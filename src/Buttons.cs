using System;
using BepInEx.Configuration;
using InControl;

namespace PadAssist
{
    // The buttons. Each player on a controller has a few actions, and the
    // button they answer to is kept on the player's line in the mod's
    // configuration file.
    //
    // Naming a button for an action gives that button to the action: the
    // action that had the button takes the named action's old one. So no
    // two actions hear the same button.
    //
    // The bumpers step through the weapons; with anything else in hand, a
    // bumper held a quarter of a second is a held use.
    public static class Buttons
    {
        /// <summary>
        /// This must equal the Act enum's length and the lengths of Info, Labels, Helps and Listed.
        /// Info, Labels and Helps are indexed by (int) Act and must keep the enum's order.
        /// </summary>
        public const int Acts = 19;

        private static int _errors;

        /// <summary>
        /// These times are seconds of Time.unscaledTime, so a slowed or paused game does not
        /// stretch them.
        /// </summary>
        public const float HoldTime = 0.25f;

        private const float AskedFor = 1f;

        private const float PendFor = 0.8f;

        // Each action's name and the mod's button for it.
        private static readonly (string, InControl.InputControlType)[] Info = new[]
        {
            ("Jump", InControl.InputControlType.Action1),
            ("Crouch", InControl.InputControlType.Action2),
            ("Reload", InControl.InputControlType.Action3),
            ("Use", InControl.InputControlType.Action4),
            ("Flashlight", InControl.InputControlType.DPadLeft),
            ("Aim", InControl.InputControlType.LeftTrigger),
            ("Fire", InControl.InputControlType.RightTrigger),
            ("Sprint", InControl.InputControlType.LeftStickButton),
            ("Ping", InControl.InputControlType.RightStickButton),
            ("Map", InControl.InputControlType.DPadRight),
            ("Main weapon", InControl.InputControlType.DPadUp),
            ("Special weapon", InControl.InputControlType.None),
            ("Melee weapon", InControl.InputControlType.None),
            ("Tool, pack, consumable", InControl.InputControlType.DPadDown),
            ("Communication", InControl.InputControlType.Back),
            ("Next item", InControl.InputControlType.None),
            ("Previous item", InControl.InputControlType.None),
            ("Next weapon", InControl.InputControlType.RightBumper),
            ("Previous weapon", InControl.InputControlType.LeftBumper),
        };

        // The actions in the order they are listed.
        public static readonly Act[] Listed =
        {
            Act.Jump, Act.Crouch, Act.Reload, Act.Use, Act.Flashlight, Act.Aim,
            Act.Fire, Act.Run, Act.Ping, Act.Map, Act.NextWeapon,
            Act.PreviousWeapon, Act.Main, Act.Special, Act.Melee, Act.Tool,
            Act.Comms, Act.Next, Act.Previous,
        };

        // The buttons that may be named: the face buttons, bumpers and
        // triggers, the sticks pressed, the D-pad, Back and the buttons that
        // stand in for it.
        public static readonly InControl.InputControlType[] Controls =
        {
            InControl.InputControlType.Action1, InControl.InputControlType.Action2,
            InControl.InputControlType.Action3, InControl.InputControlType.Action4,
            InControl.InputControlType.LeftBumper, InControl.InputControlType.RightBumper,
            InControl.InputControlType.LeftTrigger, InControl.InputControlType.RightTrigger,
            InControl.InputControlType.LeftStickButton, InControl.InputControlType.RightStickButton,
            InControl.InputControlType.DPadUp, InControl.InputControlType.DPadDown,
            InControl.InputControlType.DPadLeft, InControl.InputControlType.DPadRight,
            InControl.InputControlType.Back,
            InControl.InputControlType.Select, InControl.InputControlType.View,
            InControl.InputControlType.Share, InControl.InputControlType.Minus,
        };

        // What each action does, for its row on the buttons window.
        private static readonly string[] Labels =
        {
            "Jump", "Crouch", "Reload", "Use", "Flashlight", "Aim", "Fire", "Sprint", "Ping", "Map",
            "Main weapon", "Special weapon", "Melee weapon", "Tool, pack, consumable", "Talk",
            "Next item", "Previous item", "Next weapon", "Previous weapon",
        };

        // What the hovered row says its action does.
        private static readonly string[] Helps =
        {
            "Jump.",
            "Crouch: quieter, and under low things.",
            "Reload the gun in your hands.",
            "Open doors, pick things up, use what you look at. Held: revive a teammate, place a mine or sentry, use a pack.",
            "Your light on or off.",
            "Aim down the sights. With a melee weapon: shove.",
            "Shoot. With a melee weapon: hit (hold it to charge a strong hit).",
            "Run (with Sprint toggle on, one press keeps you running).",
            "Mark what you look at for the team.",
            "The map: a press opens it, a press closes it.",
            "Take out your main weapon.",
            "Take out your special weapon.",
            "Take out your melee weapon.",
            "Take out your tool; pressed again your resource pack, then your consumable.",
            "Talk to the team: a menu of things to say.",
            "Take out the next thing you carry.",
            "Take out the thing before.",
            "The next weapon: main, special, melee in turn. With a tool, pack or consumable in hand: back to your weapon, and held, use (give a pack to the teammate you look at, place a mine or sentry).",
            "The weapon before: melee, special, main in turn. With a tool, pack or consumable in hand: back to your weapon, and held, use (give a pack to the teammate you look at, place a mine or sentry).",
        };

        /// <summary>
        /// Index 1 is the left-handed layout that PresetOf swaps. Another entry would lay out the
        /// mod's buttons.
        /// </summary>
        public static readonly string[] Presets = { "Recommended", "Left-handed" };

        /// <summary>
        /// These arrays have size five: index 0 is never a player, and players 1 to 4 index
        /// directly.
        /// </summary>
        private static readonly ConfigEntry<string>[] Kept = new ConfigEntry<string>[5];

        private static readonly InControl.InputControlType[,] Table = new InControl.InputControlType[5, Acts];

        // The line the old left-handed option wrote.
        private static readonly string[] OldLeftHanded = { "use=lb", "flashlight=rb", "aim=rt", "fire=lt" };

        private static readonly State[] States = new State[5];

        // Tool, resource pack and consumable, and the actions that take them out.
        private static readonly Player.InventorySlot[] Cycle =
        {
            Player.InventorySlot.GearClass, Player.InventorySlot.ResourcePack, Player.InventorySlot.Consumable,
        };

        /// <summary>
        /// This is parallel to Cycle: index i takes out Cycle[i].
        /// </summary>
        private static readonly InputAction[] CycleAction =
        {
            InputAction.Weapon_Class, InputAction.Weapon_ResourcePack, InputAction.Weapon_Consumable,
        };

        // The weapons, in the order the bumpers step through them, with the
        // actions that take them out and the mod's actions for those.
        private static readonly Player.InventorySlot[] Weapons =
        {
            Player.InventorySlot.GearStandard, Player.InventorySlot.GearSpecial, Player.InventorySlot.GearMelee,
        };

        /// <summary>
        /// WeaponAction and WeaponAct are parallel to Weapons: the same index is the same weapon.
        /// </summary>
        private static readonly InputAction[] WeaponAction =
        {
            InputAction.Weapon_Primary, InputAction.Weapon_Secondary, InputAction.Weapon_Melee,
        };

        private static readonly Act[] WeaponAct = { Act.Main, Act.Special, Act.Melee };

        // The action's name in what the player is shown.
        public static string Title(Act a) { return Info[(int) a].Item1; }

        // One button's name for no player in particular.
        public static string Short(InControl.InputControlType c)
        {
            return Short(0, c);
        }

        // The button's name this player is shown, in the names its settings
        // ask for.
        public static string Short(int n, InControl.InputControlType c)
        {
            switch (c)
            {
                case InControl.InputControlType.Action1: return Settings.SouthOf(n);
                case InControl.InputControlType.Action2: return Settings.EastOf(n);
                case InControl.InputControlType.Action3: return Settings.WestOf(n);
                case InControl.InputControlType.Action4: return Settings.NorthOf(n);
                case InControl.InputControlType.LeftBumper:
                    return Styled(n, "LB", "L", "L1");
                case InControl.InputControlType.RightBumper:
                    return Styled(n, "RB", "R", "R1");
                case InControl.InputControlType.LeftTrigger:
                    return Styled(n, "LT", "ZL", "L2");
                case InControl.InputControlType.RightTrigger:
                    return Styled(n, "RT", "ZR", "R2");
                case InControl.InputControlType.Select:
                case InControl.InputControlType.Share:    // a PlayStation's
                case InControl.InputControlType.View:     // an Xbox controller's
                case InControl.InputControlType.Minus:    // a Switch Pro's
                    return "Back";
                default:
                    return Canon(c);
            }
        }

        private static string Styled(int n, string xbox, string nintendo, string playStation)
        {
            // Any naming other than Nintendo or PlayStation gets the Xbox names.
            switch (Settings.NamesOf(n))
            {
                case ButtonNames.Nintendo: return nintendo;
                case ButtonNames.PlayStation: return playStation;
                default: return xbox;
            }
        }

        // A button's Xbox name: what the configuration file writes, whatever
        // names are shown.
        private static string Canon(InControl.InputControlType c)
        {
            switch (c)
            {
                case InControl.InputControlType.None: return "-";
                case InControl.InputControlType.Action1: return "A";
                case InControl.InputControlType.Action2: return "B";
                case InControl.InputControlType.Action3: return "X";
                case InControl.InputControlType.Action4: return "Y";
                case InControl.InputControlType.LeftBumper: return "LB";
                case InControl.InputControlType.RightBumper: return "RB";
                case InControl.InputControlType.LeftTrigger: return "LT";
                case InControl.InputControlType.RightTrigger: return "RT";
                case InControl.InputControlType.LeftStickButton: return "L3";
                case InControl.InputControlType.RightStickButton: return "R3";
                case InControl.InputControlType.DPadUp: return "D-Pad Up";
                case InControl.InputControlType.DPadDown: return "D-Pad Down";
                case InControl.InputControlType.DPadLeft: return "D-Pad Left";
                case InControl.InputControlType.DPadRight: return "D-Pad Right";
                default: return c.ToString();
            }
        }

        // What the action does, for its row on the buttons window.
        public static string Label(Act a) { return Labels[(int) a]; }

        // What the hovered button says it does.
        public static string Help(Act a) { return Helps[(int) a]; }

        // The actions that use the button.
        public static System.Collections.Generic.List<Act> ActsOn(int n, InControl.InputControlType c)
        {
            var acts = new System.Collections.Generic.List<Act>();
            if (c == InControl.InputControlType.None || n < 1 || n > 4) return acts;
            c = Plain(c);
            foreach (var a in Listed)
                if (Plain(Table[n, (int) a]) == c) acts.Add(a);
            return acts;
        }

        // The buttons standing in for Back count as Back.
        public static InControl.InputControlType Plain(InControl.InputControlType c)
        {
            switch (c)
            {
                case InControl.InputControlType.Select:
                case InControl.InputControlType.Share:
                case InControl.InputControlType.View:
                case InControl.InputControlType.Minus:
                    return InControl.InputControlType.Back;
                default:
                    return c;
            }
        }

        // The button a preset gives an action: the left-handed one swaps the
        // triggers and the bumpers.
        private static InControl.InputControlType PresetOf(int preset, int act)
        {
            var c = Info[act].Item2;
            if (preset != 1) return c;
            switch (c)
            {
                case InControl.InputControlType.LeftTrigger: return InControl.InputControlType.RightTrigger;
                case InControl.InputControlType.RightTrigger: return InControl.InputControlType.LeftTrigger;
                case InControl.InputControlType.LeftBumper: return InControl.InputControlType.RightBumper;
                case InControl.InputControlType.RightBumper: return InControl.InputControlType.LeftBumper;
                default: return c;
            }
        }

        // The preset a player's buttons are, or -1 where they are none.
        public static int PresetOf(int n)
        {
            // A player outside 1 to 4 reads as preset 0.
            if (n < 1 || n > 4) return 0;
            // The presets differ in the triggers, so at most one matches. A single changed button
            // gives -1.
            for (int preset = 0; preset < Presets.Length; preset++)
            {
                bool match = true;
                for (int act = 0; act < Acts && match; act++)
                    match = Table[n, act] == PresetOf(preset, act);
                if (match) return preset;
            }
            return -1;
        }

        // Lays the row's buttons out one way
        public static void UsePreset(int n, int preset)
        {
            if (n < 1 || n > 4 || preset < 0 || preset >= Presets.Length) return;
            for (int act = 0; act < Acts; act++) Table[n, act] = PresetOf(preset, act);
            Save(n);
            Plugin.L.LogInfo($"buttons: player {n}: the layout {Presets[preset]} ({Line(n)})");
        }

        // A button does nothing now, and the players' own are written down.
        public static void Clear(int n, InControl.InputControlType c)
        {
            if (n < 1 || n > 4 || c == InControl.InputControlType.None) return;
            c = Plain(c);
            for (int act = 0; act < Acts; act++)
                if (Plain(Table[n, act]) == c) Table[n, act] = InControl.InputControlType.None;
            Save(n);
            Plugin.L.LogInfo($"buttons: player {n}: {Short(n, c)} does nothing ({Line(n)})");
        }

        internal static ConfigEntry<string> Bind(ConfigFile config, int n)
        {
            return Kept[n] = config.Bind("Buttons", $"Player {n}", "",
                "Player " + n + "'s own buttons on its controller, where they differ from the mod's: " +
                "Action=Button pairs, e.g. \"Jump=X, Reload=A\" (the Xbox names, whatever names are shown; a button " +
                "named takes the action that had it the button this one had). Actions: Jump, Crouch, Reload, Use, " +
                "Flashlight, Aim, Fire, Run, Ping, Map, Main, Special, Melee, Tool, Comms, Next, Previous (item), " +
                "NextWeapon, PreviousWeapon. Buttons: A, B, X, Y, LB, RB, LT, RT, L3, R3, DPadUp, DPadDown, DPadLeft, " +
                "DPadRight, Back, None. Empty: the mod's buttons. Changed in the game's settings, CONTROLLERS. " +
                "Player 1 is the one playing alone; 2-4 are CouchCoop's local players.");
        }

        internal static ConfigEntry<string> Entry(int n) { return Kept[n]; }

        public static void LoadAll()
        {
            for (int n = 1; n <= 4; n++) Load(n);
        }

        // Reads a player's line of the configuration file: the actions it
        // names are changed, the rest keep their buttons.
        private static void Load(int n)
        {
            // The row is reset to the mod's buttons first, so a line lists only the differences.
            for (int act = 0; act < Acts; act++) Table[n, act] = Info[act].Item2;
            var line = Kept[n]?.Value;
            if (string.IsNullOrWhiteSpace(line)) return;

            // The buttons the left-handed preset laid out, written down
            if (WasLeftHanded(line))
            {
                // The old line loads the whole left-handed preset. It is not written back until
                // the row is next saved.
                for (int act = 0; act < Acts; act++) Table[n, act] = PresetOf(1, act);
                return;
            }

            // Pairs are applied left to right with the giving of buttons, so later pairs can move
            // earlier ones. For example, "Jump=X, Reload=A" first puts Reload on A, then finds it
            // already there.
            foreach (var pair in line.Split(','))
            {
                var fields = pair.Split('=');
                // An older version's Objectives line is passed over.
                if (fields.Length == 2 && fields[0].Trim().Equals("Objectives", StringComparison.OrdinalIgnoreCase)) continue;
                // Enum.TryParse also takes numbers, including ones outside the enum, so the range
                // test turns down a pair like "99=A".
                if (fields.Length != 2 || !Enum.TryParse(fields[0].Trim(), true, out Act a)
                    || (int) a < 0 || (int) a >= Acts || !Parse(fields[1].Trim(), out var c))
                {
                    Plugin.L.LogWarning($"buttons: player {n}'s: '{pair.Trim()}' not understood, left out");
                    continue;
                }
                Put(n, a, c);
            }
        }

        // Whether a line reads as the program's old bumper-for-trigger
        // option: exactly its four swaps, whatever the case and spacing.
        private static bool WasLeftHanded(string s)
        {
            // Set equality means order, repeats, case and spaces do not matter. Any extra or empty
            // entry makes the line read as ordinary pairs.
            var pairs = new System.Collections.Generic.HashSet<string>();
            foreach (var pair in s.Split(','))
                pairs.Add(pair.Replace(" ", "").ToLowerInvariant());
            return pairs.SetEquals(OldLeftHanded);
        }

        // The action takes the button; an action that had it takes the
        // action's old one.
        private static void Put(int n, Act a, InControl.InputControlType c)
        {
            // The old button is kept first, because the action that loses the new button is handed
            // this one. For example, Jump on A and Crouch on B: naming B for Jump puts Crouch on
            // A. If the action had no button, the one it takes from is left with none. For
            // example, Special taking D-Pad Up leaves Main with nothing.
            var was = Table[n, (int) a];
            if (c != InControl.InputControlType.None)
                for (int act = 0; act < Acts; act++)
                    if (act != (int) a && Plain(Table[n, act]) == Plain(c)) Table[n, act] = was;
            Table[n, (int) a] = c;
        }

        // The Xbox names, or the control's own name.
        private static bool Parse(string s, out InControl.InputControlType c)
        {
            c = InControl.InputControlType.None;
            // Hyphens and spaces are dropped on both sides. "D-Pad Up", "DPadUp" and "dpad up" are
            // the same button.
            var t = s.Replace("-", "").Replace(" ", "");
            // An empty name or None is accepted and clears the action.
            if (t.Length == 0 || t.Equals("None", StringComparison.OrdinalIgnoreCase)) return true;
            foreach (var k in Controls)
            {
                if (Canon(k).Replace("-", "").Replace(" ", "").Equals(t, StringComparison.OrdinalIgnoreCase) ||
                    k.ToString().Equals(t, StringComparison.OrdinalIgnoreCase))
                { c = k; return true; }
            }
            return false;
        }

        // Writes a player's line down: only what differs from the mod's,
        // listed so the player can read and change it.
        private static void Save(int n)
        {
            // The names are written with hyphens and spaces dropped, as "Main=DPadDown", a form
            // Parse reads back. Actions go by enum name, so Sprint is written as Run.
            var parts = new System.Collections.Generic.List<string>();
            for (int a = 0; a < Acts; a++)
                if (Table[n, a] != Info[a].Item2)
                    parts.Add($"{(Act) a}=" + (Table[n, a] == InControl.InputControlType.None ? "None" : Canon(Table[n, a]).Replace("-", "").Replace(" ", "")));
            // With no bound entry, the row still changes but nothing is written.
            if (Kept[n] != null) Kept[n].Value = string.Join(", ", parts);
        }

        public static InControl.InputControlType Of(int n, Act a)
        {
            if (n < 1 || n > 4) return Info[(int) a].Item2;
            return Table[n, (int) a];
        }

        // Naming a button for an action gives it to it: the one that had it
        // takes the other's.
        public static void Set(int n, Act a, InControl.InputControlType c)
        {
            if (n < 1 || n > 4) return;
            Put(n, a, c);
            Save(n);
            Plugin.L.LogInfo($"buttons: player {n}: {Title(a)} on {Short(n, c)} ({Line(n)})");
        }

        public static void Reset(int n)
        {
            if (n < 1 || n > 4) return;
            for (int a = 0; a < Acts; a++) Table[n, a] = Info[a].Item2;
            Save(n);
            Plugin.L.LogInfo($"buttons: player {n}: the mod's buttons again");
        }

        // Whether the players' own buttons are used.
        public static bool Wanted { get { return Settings.OwnButtons; } }

        // The mod's action for the game's, where it has one.
        private static bool ActOf(InputAction action, out Act act)
        {
            switch (action)
            {
                case InputAction.Jump: act = Act.Jump; return true;
                case InputAction.Crouch: act = Act.Crouch; return true;
                case InputAction.Reload: act = Act.Reload; return true;
                case InputAction.Use:
                // Tool use goes through the use button, so a held use with a tool listens to Use
                // as well.
                case InputAction.Tool_Secondary: act = Act.Use; return true;
                case InputAction.Flashlight: act = Act.Flashlight; return true;
                case InputAction.Aim: act = Act.Aim; return true;
                case InputAction.Fire: act = Act.Fire; return true;
                // The game's sprint is Dash, so it answers to the player's run button as Run does.
                case InputAction.Dash:
                case InputAction.Run: act = Act.Run; return true;
                case InputAction.Ping: act = Act.Ping; return true;
                case InputAction.Map: act = Act.Map; return true;
                case InputAction.Weapon_Primary: act = Act.Main; return true;
                case InputAction.Weapon_Secondary: act = Act.Special; return true;
                case InputAction.Weapon_Melee: act = Act.Melee; return true;
                case InputAction.Weapon_Class:
                case InputAction.Weapon_ResourcePack:
                case InputAction.Weapon_Consumable: act = Act.Tool; return true;
                case InputAction.Comms_Open:
                case InputAction.Comms_Select: act = Act.Comms; return true;
                case InputAction.Item_Next: act = Act.Next; return true;
                case InputAction.Item_Previous: act = Act.Previous; return true;
                // Act is set only so the out parameter is assigned. Callers must check the bool.
                default: act = Act.Jump; return false;
            }
        }

        // Whether the mod answers the game's action for this player (kind 0:
        // held, 1: pressed, else let go), and its answer.
        public static bool Answers(InputAction action, int kind, int n, InControl.InputDevice pad, out bool result)
        {
            result = false;
            // Returning true means the mod gives the answer in result. Returning false lets the
            // game read its own buttons.
            if (!Wanted || n < 1 || n > 4) return false;
            // These two answer nothing: their buttons are the mod's.
            if (action == InputAction.UI_Accept || action == InputAction.Pause) return true;
            if (!ActOf(action, out var a)) return false;
            try
            {
                // With no device, every action the mod handles reads false.
                if (pad == null) return true;
                var st = States[n] ??= new State();
                if (a == Act.Comms)
                {
                    result = kind == 0 && Comms.Held(n);
                    return true;
                }
                // Tick must run before the item-taking check below, because Tick sets the request
                // that check answers.
                Tick(n, pad, st);
                // While talking, jumping, crouching and taking things out do
                // nothing: the menu has those buttons.
                if (Comms.Active(n) && (a <= Act.Crouch || (a >= Act.Main && a <= Act.Tool))) return true;
                // The map answers only to a press.
                if (a == Act.Map) result = kind == 1 && Read(n, pad, st, a, 1);
                // Taking an item out answers once, at the press, to what was
                // asked for this frame.
                else if (a >= Act.Main && a <= Act.Tool)
                {
                    // Only a press of the same game action is answered. The request is then
                    // cleared, so later presses do not take the item out again.
                    if (kind == 1 && st.Pending == action)
                    {
                        result = true;
                        st.Pending = InputAction.None;
                    }
                }
                else
                    result = Read(n, pad, st, a, kind) || Fed(st, action, kind);
            }
            catch (Exception e) { if (_errors++ < 5) Plugin.L.LogError($"buttons: {action}: {e}"); }
            // After an error the mod still answers, and result keeps whatever it held. Only the
            // first five errors of the whole run are logged.
            return true;
        }

        // The fire axis, read from the player's fire button.
        public static bool Axis(InputAction action, int n, InControl.InputDevice pad, out float value)
        {
            value = 0f;
            if (!Wanted || n < 1 || n > 4 || action != InputAction.FireAxis) return false;
            try
            {
                // This reads the raw value: eaten buttons and the trigger thresholds in Read do
                // not apply here.
                var c = pad != null ? Table[n, (int) Act.Fire] : InControl.InputControlType.None;
                if (c != InControl.InputControlType.None) value = pad.GetControl(c)?.Value ?? 0f;
            }
            catch (Exception e) { if (_errors++ < 5) Plugin.L.LogError($"buttons: the fire axis: {e}"); }
            return true;
        }

        // Whether the player's run button was pressed this frame.
        public static bool RunPressed(int n, InControl.InputDevice pad)
        {
            // The pad must not be null here. A player outside 1 to 4 gets the mod's run button.
            if (!Wanted) return pad.LeftStickButton.WasPressed;
            var c = Of(n, Act.Run);
            if (c != InControl.InputControlType.None)
            {
                var ctl = pad.GetControl(c);
                if (ctl != null) return ctl.WasPressed;
            }
            return false;
        }

        // A button's reading: a trigger is told down and up by how far it
        // moved from where it rested and from its peak.
        private static bool Read(int n, InControl.InputDevice pad, State st, Act act, int kind)
        {
            var c = Table[n, (int) act];
            if (c == InControl.InputControlType.None) return false;
            var ctl = pad.GetControl(c);
            if (ctl == null || !Free(st, pad, c)) return false;

            if (c == InControl.InputControlType.LeftTrigger || c == InControl.InputControlType.RightTrigger)
            {
                // The trigger state is kept per action and worked out once a frame, so the held,
                // pressed and released questions in one frame all read the same reading.
                int i = (int) act, frame = UnityEngine.Time.frameCount;
                if (st.TFrame[i] != frame)
                {
                    // If the last reading was not on the frame before, the previous state is set
                    // equal to the new one. After an eaten stretch or a pause in asking, no press
                    // or release is made up on the first frame back.
                    bool stepped = st.TFrame[i] == frame - 1;
                    st.TFrame[i] = frame;
                    // After frames without a reading, no press or release is
                    // made up.
                    float v = ctl.Value;
                    // Fire presses at any rise above where the trigger rested and lets go 0.05
                    // below its peak. Other actions need 0.15 above rest and let go 0.15 below
                    // peak. For example, Aim is pressed at 0.4 and pulled to a peak of 0.9, then
                    // let go at 0.7, which is under 0.75. Its rest becomes 0.7, and it presses
                    // again above 0.85, or above 0.15 over any lower point it sinks to first.
                    float floor = act == Act.Fire ? 0 : 0.15f;
                    float margin = act == Act.Fire ? 0.05f : 0.15f;
                    bool was = st.TDown[i];
                    bool now;
                    // A trigger fully up clears both rest and peak, so the next pull is measured
                    // from zero.
                    if (v <= 0) { st.Peak[i] = 0; st.Rest[i] = 0; now = false; }
                    else if (!was)
                    {
                        // While up, the rest only sinks with the lowest value seen. A trigger let
                        // go part way can press again without first going back to zero.
                        st.Rest[i] = Math.Min(v, st.Rest[i]);
                        now = v > floor + st.Rest[i];
                        if (now) st.Peak[i] = v;
                    }
                    else
                    {
                        st.Peak[i] = Math.Max(v, st.Peak[i]);
                        now = v > st.Peak[i] - margin;
                        if (!now) st.Rest[i] = v;
                    }
                    st.TDown[i] = now;
                    // The pressed answer is down now and not down before; the released answer is
                    // the reverse.
                    st.TPrev[i] = stepped ? was : now;
                }
                // Pressed is the press; released the trigger coming back up.
                if (kind == 1) return st.TDown[i] && !st.TPrev[i];
                if (kind == 0) return st.TDown[i];
                return !st.TDown[i] && st.TPrev[i];
            }

            if (kind == 1) return ctl.WasPressed;
            if (kind == 0) return ctl.IsPressed;
            return ctl.WasReleased;
        }

        // Reads a player's own buttons once a frame, for the device it is
        // playing with: what is to be taken out next, and a bumper held as
        // a use.
        private static void Tick(int n, InControl.InputDevice pad, State st)
        {
            int frame = UnityEngine.Time.frameCount;
            // Tick runs once a frame for a device. The native pointer is compared, so another
            // wrapper of the same device does not tick twice. A different device in the same frame
            // ticks again.
            if (st.Frame == frame && st.Pad == pad.Pointer) return;
            st.Frame = frame;
            st.Pad = pad.Pointer;

            var agent = Players.Now.AgentOf(n) ?? Player.PlayerManager.GetLocalPlayerAgent();
            // With no agent or inventory, the hand counts as empty.
            var held = agent != null && agent.Inventory != null ? agent.Inventory.WieldedSlot : Player.InventorySlot.None;
            bool weaponInHand = Array.IndexOf(Weapons, held) >= 0;
            bool otherInHand = !weaponInHand && held != Player.InventorySlot.None;
            if (weaponInHand) st.LastWeapon = held;
            float now = UnityEngine.Time.unscaledTime;

            // What was asked and never taken out is given up.
            if (st.Pending != InputAction.None && (now > st.PendingUntil || Comms.Active(n))) st.Pending = InputAction.None;
            // The bumpers and tool button step from what was just asked for, not only from what is
            // in hand. For example, with Main in hand, two quick RB presses go to Special, then
            // Melee, before the game has switched once.
            var from = From(st, held);

            // The tool button steps through tool, pack and consumable.
            InputAction request = InputAction.None;
            // In a frame, the tool button is asked first, then Main, Special and Melee's own
            // buttons, then the bumpers. The first request wins and the rest are dropped.
            var toolButton = Table[n, (int) Act.Tool];
            if (toolButton != InControl.InputControlType.None &&
                pad.GetControl(toolButton) is { } toolCtl && toolCtl.WasPressed && Free(st, pad, toolButton))
                request = NextBelow(agent, from);

            // A weapon's own button takes it out.
            for (int i = 0; i < Weapons.Length; i++)
                if (Read(n, pad, st, WeaponAct[i], 1) && request == InputAction.None) request = WeaponAction[i];

            // A bumper steps through the weapons. With anything else in hand,
            // it waits: let go, it steps; held a quarter of a second, it is a
            // use for as long as it is held.
            for (int i = 0; i < 2; i++)
            {
                var act = i == 0 ? Act.NextWeapon : Act.PreviousWeapon;
                // Both readings are taken every frame whether or not a request is already made, so
                // the trigger and eaten-button state stays current.
                bool press = Read(n, pad, st, act, 1);
                bool hold = Read(n, pad, st, act, 0);
                bool step = false;

                // The use ends when the bumper is let go or the hand changes.
                if (st.Uses[i] && (!hold || held != st.Of[i])) st.Uses[i] = false;

                // The frame of the press never counts as a tap or a hold; those are judged on
                // later frames. For example, a press at 10.00 still held at 10.26 becomes a use,
                // while one let go at 10.10 steps.
                if (press)
                {
                    if (otherInHand) { st.Waits[i] = true; st.Since[i] = now; st.Of[i] = held; }
                    else step = true;
                }
                else if (st.Waits[i])
                {
                    // If what is in hand changes while a bumper waits, the wait is dropped with
                    // neither a step nor a use.
                    if (held != st.Of[i]) st.Waits[i] = false;  // the hand changed meanwhile
                    else if (!hold) { st.Waits[i] = false; step = true; }  // a tap
                    else if (now - st.Since[i] >= HoldTime) { st.Waits[i] = false; st.Uses[i] = true; }
                }

                // Next weapon steps forward on the ring and Previous weapon steps back.
                if (step && request == InputAction.None) request = Ring(agent, st, from, i == 0 ? 1 : -1);
            }

            // What was asked waits for the game to ask for its action,
            // unless the player is talking.
            if (request != InputAction.None && !Comms.Active(n))
            {
                // A request waits at most PendFor seconds for the game to ask for its action. Its
                // slot also stays as what is counted as wielded for AskedFor seconds.
                st.Pending = request;
                st.PendingUntil = now + PendFor;
                st.Asked = SlotOf(request);
                st.AskedAt = now;
            }

            // Fed edges last one frame because Tick runs once a frame. Fed reads the pair as a
            // press or a release.
            st.FedBefore = st.Fed;
            st.Fed = st.Uses[0] || st.Uses[1];
        }

        // A bumper held as a use, given to the game's use actions.
        private static bool Fed(State st, InputAction action, int kind)
        {
            // Only the game's two use actions hear the bumper use.
            if (action != InputAction.Use && action != InputAction.Tool_Secondary) return false;
            switch (kind)
            {
                case 1: return st.Fed && !st.FedBefore;
                case 0: return st.Fed;
                default: return !st.Fed && st.FedBefore;
            }
        }

        // The button to hold for a use with what is in hand: a bumper where
        // anything but a weapon is in hand, the use button where not.
        public static string HeldUseName(int n, Player.PlayerAgent agent)
        {
            if (!Wanted || n < 1 || n > 4) return null;
            var held = agent != null && agent.Inventory != null ? agent.Inventory.WieldedSlot : Player.InventorySlot.None;
            // Next weapon is preferred; Previous weapon is used only when Next weapon has no
            // button.
            if (held != Player.InventorySlot.None && Array.IndexOf(Weapons, held) < 0)
                foreach (var a in new[] { Act.NextWeapon, Act.PreviousWeapon })
                    if (Table[n, (int) a] != InControl.InputControlType.None) return Short(n, Table[n, (int) a]);
            return Short(n, Table[n, (int) Act.Use]);
        }

        // What counts as wielded: the thing an action has asked for, and once
        // asked for, the thing it asked for, until it is in hand or a second
        // has passed.
        private static Player.InventorySlot From(State st, Player.InventorySlot held)
        {
            if (st.Pending != InputAction.None) return SlotOf(st.Pending);
            if (st.Asked == held) st.AskedAt = -10;
            // After the request is taken or expires, the asked slot counts as in hand until the
            // game's wielded slot matches it or a second passes. Whichever comes first ends it.
            return UnityEngine.Time.unscaledTime - st.AskedAt < AskedFor && st.Asked != Player.InventorySlot.None
                ? st.Asked : held;
        }

        private static Player.InventorySlot SlotOf(InputAction a)
        {
            switch (a)
            {
                case InputAction.Weapon_Primary: return Player.InventorySlot.GearStandard;
                case InputAction.Weapon_Secondary: return Player.InventorySlot.GearSpecial;
                case InputAction.Weapon_Melee: return Player.InventorySlot.GearMelee;
                case InputAction.Weapon_Class: return Player.InventorySlot.GearClass;
                case InputAction.Weapon_ResourcePack: return Player.InventorySlot.ResourcePack;
                case InputAction.Weapon_Consumable: return Player.InventorySlot.Consumable;
                default: return Player.InventorySlot.None;
            }
        }

        // What a bumper's step away from what is in hand asks of it, or
        // nothing where there is nothing in that step to ask.
        private static InputAction Ring(Player.PlayerAgent agent, State st, Player.InventorySlot from, int step)
        {
            if (agent == null || agent.Owner == null ||
                !Player.PlayerBackpackManager.TryGetBackpack(agent.Owner, out var pack) || pack == null)
                return InputAction.None;
            int at = RingPick(pack, from, st, step);
            return at >= 0 ? WeaponAction[at] : InputAction.None;
        }

        // The weapon on the ring of the bumper's step from what is in hand,
        // stepping past the ones that cannot be wielded, or -1; where no
        // weapon is in hand, the weapon last in hand first, then the first
        // one that can be wielded.
        private static int RingPick(Player.PlayerBackpack pack, Player.InventorySlot held, State st, int step)
        {
            int i = Array.IndexOf(Weapons, held);
            if (i >= 0)
            {
                // Only the other two weapons are tried, so a step never asks for the weapon
                // already in hand. When neither can be wielded, the answer is -1.
                for (int k = 1; k < Weapons.Length; k++)
                {
                    // C#'s % can give a negative, so the length is added back. For example, Main
                    // at 0 stepping back reaches ((0-1)%3+3)%3 = 2, Melee.
                    int j = ((i + step * k) % Weapons.Length + Weapons.Length) % Weapons.Length;
                    if (Wieldable(pack, Weapons[j])) return j;
                }
                return -1;
            }
            // With no weapon in hand, the step's direction is not used: the last weapon comes
            // first, then the first wieldable in Main, Special, Melee order.
            int last = Array.IndexOf(Weapons, st.LastWeapon);
            if (last >= 0 && Wieldable(pack, Weapons[last])) return last;
            for (int j = 0; j < Weapons.Length; j++)
                if (Wieldable(pack, Weapons[j])) return j;
            return -1;
        }

        // The button that takes the slot out: for a weapon, the bumper whose
        // step goes to it, or else its own button; for a tool, pack or
        // consumable, the tool button; None for anything else.
        public static InControl.InputControlType TakesOut(int n, Player.PlayerAgent agent, Player.InventorySlot slot)
        {
            if (n < 1 || n > 4) return InControl.InputControlType.None;
            int i = Array.IndexOf(Weapons, slot);
            if (i < 0) return slot == Player.InventorySlot.GearClass || slot == Player.InventorySlot.ResourcePack
                || slot == Player.InventorySlot.Consumable ? Table[n, (int) Act.Tool] : InControl.InputControlType.None;
            // Besides answering, this creates the player's state and updates its last weapon.
            var st = States[n] ??= new State();
            if (agent != null && agent.Inventory != null && agent.Owner != null &&
                Player.PlayerBackpackManager.TryGetBackpack(agent.Owner, out var pack) && pack != null)
            {
                var wielded = agent.Inventory.WieldedSlot;
                if (Array.IndexOf(Weapons, wielded) >= 0) st.LastWeapon = wielded;
                for (int bumper = 0; bumper < 2; bumper++)
                {
                    var b = Table[n, bumper == 0 ? (int) Act.NextWeapon : (int) Act.PreviousWeapon];
                    // Next weapon is checked before Previous weapon. If no bumper's step reaches
                    // the slot, the weapon's own button is the answer, which may be None.
                    if (b != InControl.InputControlType.None && RingPick(pack, From(st, wielded), st, bumper == 0 ? 1 : -1) == i) return b;
                }
            }
            return Table[n, (int) WeaponAct[i]];
        }

        // Keeps a pad's buttons that are down from counting until they are
        // let go.
        public static void Eat(int n, InControl.InputDevice pad, params InControl.InputControlType[] controls)
        {
            // Only buttons down right now are eaten. One already up has nothing to wait for.
            if (n < 1 || n > 4 || pad == null) return;
            var st = States[n] ??= new State();
            foreach (var c in controls)
                if (c != InControl.InputControlType.None && !st.Eaten.Contains(c) && pad.GetControl(c) is { } ctl && ctl.IsPressed)
                    st.Eaten.Add(c);
        }

        // A button the active device holds since before is not for now.
        private static bool Free(State st, InControl.InputDevice pad, InControl.InputControlType c)
        {
            // Eaten buttons no longer held on this pad are dropped here, at each check. The list
            // is per player and is checked against whichever pad is passed.
            if (st.Eaten.Count == 0) return true;
            for (int i = st.Eaten.Count - 1; i >= 0; i--)
            {
                var ctl = pad.GetControl(st.Eaten[i]);
                if (ctl == null || !ctl.IsPressed) st.Eaten.RemoveAt(i);
            }
            return !st.Eaten.Contains(c);
        }

        // The action for the next of tool, pack and consumable after what is
        // in hand that can be wielded, or nothing.
        private static InputAction NextBelow(Player.PlayerAgent agent, Player.InventorySlot from)
        {
            if (agent == null || agent.Inventory == null || agent.Owner == null) return InputAction.None;
            if (!Player.PlayerBackpackManager.TryGetBackpack(agent.Owner, out var pack) || pack == null) return InputAction.None;
            int current = Array.IndexOf(Cycle, from);
            for (int step = 1; step <= Cycle.Length; step++)
            {
                // With nothing from the cycle in hand, the search starts at the tool. Otherwise it
                // starts at the slot after the one in hand and wraps. For example, a pack in hand
                // goes to the consumable, then the tool.
                int i = (current < 0 ? -1 : current) + step;
                i %= Cycle.Length;
                // The slot in hand is passed over, so pressing again never asks for what is
                // already out.
                if (i == current) continue;
                if (Wieldable(pack, Cycle[i])) return CycleAction[i];
            }
            return InputAction.None;
        }

        private static bool Wieldable(Player.PlayerBackpack pack, Player.InventorySlot slot)
        {
            if (!pack.TryGetBackpackItem(slot, out var item) || item == null || item.Status != Player.eInventoryItemStatus.Available) return false;
            var equippable = item.Instance != null ? item.Instance.TryCast<ItemEquippable>() : null;
            return equippable != null && equippable.CanWield;
        }

        // The configured button's name for the game asking what a button is.
        public static string Name(InputAction action, int n)
        {
            if (!Wanted || n < 1 || n > 4) return null;
            // The game's accept prompt shows Canon's "-" name: the button has no action here.
            if (action == InputAction.UI_Accept) return Short(n, InControl.InputControlType.None);
            if (!ActOf(action, out var a)) return null;
            // The selection in the talk menu is always shown as the south face button, whatever
            // Comms is on.
            if (action == InputAction.Comms_Select) return Short(n, InControl.InputControlType.Action1);
            return Short(n, Table[n, (int) a]);
        }

        // The name of the button a player's line gives an action.
        public static string NameOf(int n, Act a)
        {
            return n >= 1 && n <= 4 ? Short(n, Table[n, (int) a]) : Short(Info[(int) a].Item2);
        }

        // The buttons that differ from the mod's, short name each, or the
        // mod's at the reset.
        public static string Line(int n)
        {
            var changed = new System.Collections.Generic.List<string>();
            for (int a = 0; a < Acts; a++)
                if (Table[n, a] != Info[a].Item2) changed.Add(Title((Act) a) + " " + Short(n, Table[n, a]));
            return changed.Count > 0 ? string.Join(", ", changed) : "the mod's buttons";
        }

        // What the line says between the players.
        public static string Describe()
        {
            if (!Wanted) return "the game's own buttons";
            var lines = new System.Collections.Generic.List<string>();
            for (int n = 1; n <= 4; n++) lines.Add($"player {n}: {Line(n)}");
            return "each player's own buttons (the mod's: RB/LB next/previous weapon (anything else in hand, held: use), " +
                "A jump, B crouch, X reload, Y use, LT aim, RT fire, L3 sprint, R3 ping, D-pad up main weapon, " +
                "right map, left flashlight, down tool, pack, consumable, Back communication); " + string.Join("; ", lines);
        }

        // A player's reading of its buttons between frames.
        private class State
        {
            public nint Pad;
            public InputAction Pending;
            public float PendingUntil;
            public Player.InventorySlot LastWeapon;
            public Player.InventorySlot Asked;
            public bool Fed;
            public bool FedBefore;
            /// <summary>
            /// Frame starts at -1 so the first Tick always runs. AskedAt starts at -10 so nothing
            /// counts as asked for at first.
            /// </summary>
            public int Frame = -1;
            public readonly System.Collections.Generic.List<InControl.InputControlType> Eaten = new System.Collections.Generic.List<InControl.InputControlType>();
            /// <summary>
            /// These arrays are indexed by (int) Act and hold the trigger state that Read keeps.
            /// </summary>
            public readonly int[] TFrame = new int[Acts];
            public readonly bool[] TDown = new bool[Acts];
            public readonly bool[] TPrev = new bool[Acts];
            public readonly float[] Peak = new float[Acts];
            public readonly float[] Rest = new float[Acts];
            /// <summary>
            /// These are indexed 0 for the Next weapon bumper and 1 for the Previous weapon bumper.
            /// </summary>
            public readonly bool[] Waits = new bool[2];
            public readonly bool[] Uses = new bool[2];
            public readonly float[] Since = new float[2];
            public readonly Player.InventorySlot[] Of = new Player.InventorySlot[2];
            public float AskedAt = -10f;
        }

        public enum Act
        {
            Jump,
            Crouch,
            Reload,
            Use,
            Flashlight,
            Aim,
            Fire,
            Run,
            Ping,
            Map,
            Main,
            Special,
            Melee,
            Tool,
            Comms,
            Next,
            Previous,
            NextWeapon,
            PreviousWeapon,
        }
    }
}
