using System;
using System.IO;
using System.Text.RegularExpressions;
using BepInEx;
using BepInEx.Configuration;
using HarmonyLib;

namespace PadAssist;

// The mod's own settings, kept in its BepInEx configuration file. The file is read again while the game runs, at most once a
// second. Settings that used to be kept in GTFOSplitScreen.cfg are taken from there at the start while this file lacks them.
public static class Settings
{
    static ConfigFile _file;
    static DateTime _written; // last write the settings were seen at, UTC; once a second, the file is looked at
    static float _lookAt;

    static ConfigEntry<bool> _terminal = null!, _runAtPick = null!, _guess = null!, _ownButtons = null!, _sprint = null!;
    static ConfigEntry<ButtonNames> _names = null!;
    /// <summary>
    /// Indexed by player number 1 to 4, and element 0 stays null, so every reader checks the range
    /// first.
    /// </summary>
    static readonly ConfigEntry<PlayerNames>[] _playerNames = new ConfigEntry<PlayerNames>[5];  // as [Controller] names, else chosen
    static readonly ConfigEntry<bool>[] _onHud = new ConfigEntry<bool>[5];
    static ConfigEntry<int> _aim = null!, _aimSnap = null!, _aimPull = null!, _aimFollow = null!, _aimSlowdown = null!;
    static ConfigEntry<AimAt> _aimAt = null!;
    static ConfigEntry<bool> _aimHip = null!, _aimMelee = null!,
        _giantsMelee = null!, _giantsFinds = null!, _giantsNear = null!;
    static ConfigEntry<int> _giantsNearReach = null!;
    static ConfigEntry<float> _aimReach = null!, _aimRange = null!;

    public static bool Terminal { get => _terminal.Value; }    // the terminal's own menu of what can be typed there

    // A line that needs nothing more runs as its last word is picked, as LOGS or READ with its file; otherwise enter runs a line
    internal static bool RunAtPick { get => _runAtPick.Value; }

    // At a password or code: the game's code words that fit what has been typed or seen are offered; off keeps to
    // the words that stood on a terminal screen in full
    internal static bool Guess { get => _guess.Value; }

    public static ButtonNames Names { get => _names.Value; internal set => _names.Value = value; }

    // Another player's: its own button names, else this
    public static ButtonNames NamesOf(int n)
    {
        // Player numbers outside 1 to 4, such as the 0 the face-button names below pass, and a
        // player left at Default fall back to the mod-wide names. SetNamesOf stores (int)names +
        // 1, and this takes the 1 off again.
        return n is >= 1 and <= 4 && _playerNames[n] is { Value: not PlayerNames.Default }
            ? (ButtonNames)((int)_playerNames[n].Value - 1) : Names;
    }

    internal static void SetNamesOf(int n, ButtonNames names)
    {
        // Player numbers outside 1 to 4, and calls made before Init has bound the entries, are
        // ignored.
        if (n is >= 1 and <= 4 && _playerNames[n] != null) _playerNames[n].Value = (PlayerNames)((int)names + 1);
    }

    // Whether a player's buttons are shown in the game's own HUD while it plays on a controller
    public static bool HudButtonsOf(int n) => n is < 1 or > 4 || _onHud[n] is null || _onHud[n].Value;
    internal static void SetHudButtonsOf(int n, bool on) { if (n is >= 1 and <= 4 && _onHud[n] != null) _onHud[n].Value = on; }

    // Each player's own buttons on its controller; off: the game's one set of controller bindings
    public static bool OwnButtons { get => _ownButtons.Value; internal set => _ownButtons.Value = value; }

    // On a controller one press of run keeps running; off: run has to be held, as in the game
    public static bool SprintToggle { get => _sprint.Value; internal set => _sprint.Value = value; }

    // Aim strength in percent scales snap, pull, follow and slowdown; snap, follow and slowdown are capped at the whole
    internal static float AimStrength { get => _aim.Value / 100f; }
    /// <summary>
    /// Example: strength 50 with snap 80 gives 0.8 × 0.5 = 0.4. Strength 200 with snap 80 gives
    /// 1.6, which is capped to 1.
    /// </summary>
    internal static float AimSnap { get => Math.Min(1, _aimSnap.Value / 100f * AimStrength); }
    /// <summary>
    /// Pull has no cap: strength 200 with pull 100 gives 2.
    /// </summary>
    internal static float AimPull { get => _aimPull.Value / 100f * AimStrength; }
    internal static float AimFollow { get => Math.Min(1, _aimFollow.Value / 100f * AimStrength); }
    internal static float AimSlowdown { get => Math.Min(1, _aimSlowdown.Value / 100f * AimStrength); }
    internal static float AimReach { get => _aimReach.Value; }
    internal static AimAt AimAt { get => _aimAt.Value; }
    internal static bool AimHip { get => _aimHip.Value; }
    internal static bool AimMelee { get => _aimMelee.Value; }
    internal static float AimRange { get => _aimRange.Value; }

    // Giants and hybrids hit in melee by a player on a controller: "from any side" counts the hit as one from behind, "finds a part"
    // passes a hit on a part that can't break to the nearest part that still can, "near miss" does so only within its reach
    internal static bool GiantsMelee { get => _giantsMelee.Value; set => _giantsMelee.Value = value; }
    internal static bool GiantsMeleeFinds { get => _giantsFinds.Value; set => _giantsFinds.Value = value; }
    internal static bool GiantsMeleeNear { get => _giantsNear.Value; set => _giantsNear.Value = value; }
    /// <summary>
    /// Stored in centimetres and returned in metres: 50 gives 0.5.
    /// </summary>
    internal static float GiantsMeleeNearReach { get => _giantsNearReach.Value / 100f; }

    /// <summary>
    /// At strength 0 only "off" is reported, whatever the other entries hold.
    /// </summary>
    internal static string AimText => _aim.Value <= 0 ? "off" :
        $"strength {_aim.Value} (snap {_aimSnap.Value}, pull {_aimPull.Value}, follow {_aimFollow.Value}, slowdown {_aimSlowdown.Value}), " +
            $"reach {_aimReach.Value:0.#} degrees, at {AimAt}, without aiming {(AimHip ? "on" : "off")}, melee {(AimMelee ? "on" : "off")}, range {AimRange:0.#} m, " +
            $"giants melee from any side {(GiantsMelee ? "on" : "off")}, finds a part {(GiantsMeleeFinds ? "on" : "off")}, near miss {(GiantsMeleeNear ? $"on ({_giantsNearReach.Value} cm)" : "off")}";

    internal static void Init(ConfigFile config)
    {
        _file = config;

        // The file as it stood before this start's settings were bound: what it already held decides what is taken over
        string had = Text(config.ConfigFilePath);

        // Shared by Snap, Pull, Follow and Slowdown; Strength has its own 0 to 200.
        var percent = new AcceptableValueRange<int>(0, 100);

        // This is the first Bind. "had" has to be read before it, because from here on this
        // start's entries can be in the file, and Has() would then find every key.
        _terminal = config.Bind("Terminal", "Menu", true,
            "At a terminal on a controller: a menu of what can be typed there (commands, file names, the items and code words seen on terminal screens), picked with the D-pad or the left stick.");
        _runAtPick = config.Bind("Terminal", "Run when complete", true,
            "A line that needs nothing more runs as its last word is picked (LOGS; READ and its file). Off: only the enter button runs a line.");
        _guess = config.Bind("Terminal", "Code word suggestions", true,
            "At a password or code: the game's code words that fit the letters typed or the parts seen are offered. Off: only words that stood on a terminal screen in full.");
        _names = config.Bind("Controller", "Button names", ButtonNames.Xbox,
            "How the mod names a controller's face buttons, bumpers and triggers for every player (the terminal's menu, the CONTROLLERS tab in the settings, the buttons in the HUD, prompts; a player's own: [Buttons] Player N button names): Xbox (A below, B right, LB, LT), Nintendo (B below, A right, L, ZL) or PlayStation (Cross below, Circle right, L1, L2). In the game's settings each player chooses its own: CONTROLLERS, BUTTON NAMES.");
        _ownButtons = config.Bind("Controller", "Own buttons", true,
            "Each player's own buttons on its controller ([Buttons] below, chosen in the game's settings, CONTROLLERS; to begin with RB the next weapon and LB the one before (with anything else in hand, held: use, as giving a pack), A jump, B crouch, X reload, Y use, D-pad up the main weapon, right the map, left the flashlight, down the tool, the pack and the consumable in turn, Back the communication menu, which stays open and is gone through by the D-pad, A and B). Off: the game's one set of controller bindings, and none of this mod's buttons (no communication menu on Back, no buttons in the HUD). Not in the game's settings since 0.16.1: a player changes the buttons on CONTROLLERS, or leaves them; off is the game's own controls back.");
        _sprint = config.Bind("Controller", "Sprint toggle", true,
            "On a controller one press of run keeps you running until you let go of the stick. Off: run has to be held, as in the game. In the game's settings: CONTROLLERS, SPRINT TOGGLE (the game's own Sprint Toggle, in Gameplay, is another switch).");

        // Bound before FromSplitScreen, which writes player buttons through Buttons.Entry(n).
        for (int n = 1; n <= 4; n++) Buttons.Bind(config, n);

        for (int n = 1; n <= 4; n++)
            _playerNames[n] = config.Bind("Buttons", $"Player {n} button names", PlayerNames.Default,
                $"How the mod names player {n}'s buttons, as its controller prints them: Xbox, Nintendo or PlayStation; " +
                    $"Default: as [Controller] Button names. Changed in the game's settings, CONTROLLERS.");
        for (int n = 1; n <= 4; n++)
            _onHud[n] = config.Bind("Buttons", $"Player {n} buttons on HUD", true,
                $"Player {n}'s buttons shown in the game's own HUD while it plays on a controller: in the inventory list " +
                    "before each item the button that takes it out, in the block of the item in hand the buttons that item takes (fire, aim, reload...), " +
                    $"before the flashlight icon the flashlight's. Off: the game's HUD as it is. Changed in the game's settings, CONTROLLERS (BUTTONS ON HUD).");

        // Runs after the HUD entries are bound, because it sets their values.
        FromHelp(config, had);

        _aim = config.Bind("Aim assist", "Strength", 100, new ConfigDescription(
            "The aim assist as a whole, in percent: 0 turns it off, 50 halves Snap, Pull, Follow and Slowdown below, 200 doubles them. " +
                "Saved while the game runs, a change here is felt within a second. Nothing of the aim assist ever turns against the stick: push it toward another enemy and that one is taken.",
            new AcceptableValueRange<int>(0, 200)));
        _aimSnap = config.Bind("Aim assist", "Snap", 80, new ConfigDescription(
            "As aiming down the sights begins, the view glides this much of the way (percent) onto the enemy nearest the crosshair, " +
                "once, and lets go. Aim again to go to the one then nearest.", percent));
        _aimPull = config.Bind("Aim assist", "Pull", 35, new ConfigDescription(
            "While aiming down the sights: a steady pull to the enemy while the stick rests or is barely pushed; it also brings a gun's kick back. " +
                "100 holds on firmly, 0 is none. Gone with the stick pushed well over half.", percent));
        _aimFollow = config.Bind("Aim assist", "Follow", 50, new ConfigDescription(
            "The view goes along with this much (percent) of the enemy's own movement, so the crosshair stays where it was put on a moving enemy. " +
                "Your own walking, crouching or climbing moves nothing.", percent));
        _aimSlowdown = config.Bind("Aim assist", "Slowdown", 35, new ConfigDescription(
            "The stick turns slower while the crosshair is on an enemy, so it isn't overshot: 100 takes most of the speed, 0 none.", percent));
        _aimReach = config.Bind("Aim assist", "Reach", 8f, new ConfigDescription(
            "How far from the crosshair an enemy may be to be helped onto, in degrees (while aiming down the sights; less without). Smaller: only enemies almost aimed at.",
            new AcceptableValueRange<float>(1f, 30f)));
        _aimAt = config.Bind("Aim assist", "Aim at", AimAt.WeakSpot,
            "Where on the enemy: WeakSpot (the head for most, a big one's tumours; the body if none can be seen), Head or Body. A part shot off is left at once. " +
                "With a melee weapon (WeakSpot or Head) the arms and legs count too: the part nearest the crosshair is taken, the head a little favoured, " +
                "so aiming at the legs keeps to the legs. With a shotgun the same between the head and the chest: aiming lower keeps to the chest, where more of the pellets hit.");
        _aimHip = config.Bind("Aim assist", "Without aiming", true,
            "Also helps while not aiming down the sights, but only while you turn with the right stick: it turns slower over an enemy and goes along with the " +
                "enemy's movement. Without aiming nothing moves the view by itself. Off: only while aiming.");
        _aimMelee = config.Bind("Aim assist", "Melee", true,
            "Also with a melee weapon in hand, at enemies within reach (aimed at its legs too); charging a hit counts as aiming.");
        _aimRange = config.Bind("Aim assist", "Range", 40f,
            "How far away an enemy may be, in metres.");
        _giantsMelee = config.Bind("Aim assist", "Giants melee from any side", true,
            "A melee hit by a player on a controller on a giant or a hybrid counts as a hit from behind wherever the player stands: twice the damage and the knife's backstab bonus, " +
                "so a charged knife hit breaks a giant's arm, leg or head and staggers it from the front and the side as it does from behind. " +
                "Players on mouse and keyboard, other enemies and guns are as the game has them. Off: as the game has it (for a game with others who should have no such advantage). " +
                "In the game's settings: Melee always back damage.");
        _giantsFinds = config.Bind("Aim assist", "Giants melee finds a part", true,
            "A melee hit by a player on a controller that lands on a part of a giant or hybrid that can't break (its chest, a part already broken) is passed on to the nearest part that " +
                "still can, anywhere on it: five charged knife hits anywhere on a giant break its head, arms and legs in turn. " +
                "In the game's settings (MELRAVEL'S MODS, Giants and Hybrids on a Controller): Charged hit always breaks body parts.");
        _giantsNear = config.Bind("Aim assist", "Giants melee near miss", false,
            "The gentler form of the one above (with both on, that one decides): the hit is passed on only to a part within the reach below of where it landed. " +
                "You still aim at the limb; a little beside it counts. In the game's settings: Bigger body part hitboxes.");
        _giantsNearReach = config.Bind("Aim assist", "Giants melee near miss reach", 50,
            new ConfigDescription("How far beside a part a near miss may land, in centimetres.", new AcceptableValueRange<int>(10, 200)));

        // Needs the Own buttons, Sprint toggle and Button names entries and the Buttons entries
        // already bound. LoadAll comes after it so that taken-over buttons are the ones loaded.
        FromSplitScreen(had);
        Buttons.LoadAll();
        config.SettingChanged += (_, _) => _written = Written(); // this mod's own saves aren't read again
        // The baseline is taken after every save Init made, so the first Update doesn't read the
        // file straight back.
        _written = Written();
    }

    // Settings left under [Help]: a player whose help there was off gets its buttons off the HUD, unless the file already says
    // otherwise; the section's entries are then taken out of the file.
    private static void FromHelp(ConfigFile config, string had)
    {
        // The section can stand anywhere in the file. It ends at the next line that begins with
        // "[", or at the end of the text.
        int at = had.IndexOf("[Help]", StringComparison.Ordinal);
        if (at < 0) return;
        int next = had.IndexOf("\n[", at + 1, StringComparison.Ordinal);
        string help = next < 0 ? had[at..] : had[at..next];

        var hud = new System.Collections.Generic.List<int>();
        // A file that already has the HUD key keeps its value. Only a [Help] value of Off, in any
        // case, turns the buttons off the HUD.
        for (int n = 1; n <= 4; n++)
            if (!Has(had, $"Player {n} buttons on HUD")
                && string.Equals(Value(help, $"Player {n}"), "Off", StringComparison.OrdinalIgnoreCase))
            { _onHud[n].Value = false; hud.Add(n); }

        // The entries left in [Help]: out of the file
        try
        {
            // Lines of entries that no Bind claimed are kept here and written back by every Save,
            // so taking them out of this dictionary is what removes them from the file. If the
            // property is missing or of another type, nothing is removed.
            if (AccessTools.Property(typeof(ConfigFile), "OrphanedEntries")?.GetValue(config)
                is System.Collections.Generic.Dictionary<ConfigDefinition, string> orphaned)
            {
                bool removed = false;
                foreach (string key in new[] { "Player 1", "Player 2", "Player 3", "Player 4", "Card corner", "Card size" } )
                    removed |= orphaned.Remove(new ConfigDefinition("Help", key));

                // Saved only when something was removed.
                if (removed) config.Save();
            }
        }
        catch (System.Exception) { } // a BepInEx without the property: the stale lines stay

        Plugin.L.LogInfo("settings: the button card's settings ([Help]) are gone with the card" +
            (hud.Count > 0 ? $"; buttons off the HUD for player {string.Join(", ", hud)}, whose help was off" : ""));
    }

    static string Text(string path)
    {
        // A missing or unreadable file gives "", which both takeovers read as nothing to take.
        try { return File.Exists(path) ? File.ReadAllText(path) : ""; } catch { return ""; }
    }
    /// <summary>
    /// Case-sensitive and line-anchored, in any section. "Player 1 buttons on HUD = ..." doesn't
    /// count as "Player 1", because "=" has to follow the key directly.
    /// </summary>
    static bool Has(string text, string key) => Regex.IsMatch(text, $"(?m)^\\s*{Regex.Escape(key)}\\s*=");
    /// <summary>
    /// The first match, trimmed. Example: "Controller layout =  true " gives "true". A key that
    /// isn't there gives null.
    /// </summary>
    static string? Value(string text, string key) =>
        Regex.Match(text, $"(?m)^\\s*{Regex.Escape(key)}\\s*=[ \\t]*(.*?)\\s*$") is { Success: true } m ? m.Groups[1].Value : null;

    // Settings once kept in GTFOSplitScreen.cfg: each is taken from there at the start while this file didn't have it yet.
    private static void FromSplitScreen(string had)
    {
        string split = Text(Path.Combine(Paths.ConfigPath, "GTFOSplitScreen.cfg"));
        // No old file, or one that can't be read: nothing is taken over.
        if (split.Length == 0) return;

        var taken = new System.Collections.Generic.List<string>();
        // A null or non-boolean value fails TryParse and leaves the new default. A key this file
        // already had always wins.
        if (!Has(had, "Own buttons") && bool.TryParse(Value(split, "Controller layout"), out bool layout))
            { _ownButtons.Value = layout; taken.Add($"own buttons {(layout ? "on" : "off")}"); }
        if (!Has(had, "Sprint toggle") && bool.TryParse(Value(split, "Run toggle on controllers"), out bool toggle))
            { _sprint.Value = toggle; taken.Add($"sprint toggle {(toggle ? "on" : "off")}"); }
        // Only Nintendo or Xbox can come from the old yes/no setting.
        if (!Has(had, "Button names") && bool.TryParse(Value(split, "Nintendo button names"), out bool nintendo))
            { _names.Value = nintendo ? ButtonNames.Nintendo : ButtonNames.Xbox; taken.Add($"button names {_names.Value}"); }
        // Checked for the whole section: if any [Buttons] line was there, no player's old buttons
        // are taken.
        if (!had.Contains("[Buttons]"))
            for (int n = 1; n <= 4; n++)
                if (Value(split, $"Controller buttons player {n}") is string keys && !string.IsNullOrWhiteSpace(keys))
                { Buttons.Entry(n).Value = keys; taken.Add($"player {n}'s buttons"); }

        if (taken.Count > 0) Plugin.L.LogInfo($"settings: taken from GTFOSplitScreen.cfg, where they were until its 0.29.0: {string.Join(", ", taken)}");
    }

    // Turns a setting by its name, spaces and case aside; null for a name of no setting here
    public static string? TestSet(string key, bool on)
    {
        // Example: "Own Buttons" becomes "ownbuttons". The old GTFOSplitScreen.cfg names are
        // accepted too.
        string norm = key.Replace(" ", "").ToLowerInvariant();

        if (norm is "ownbuttons" or "controllerlayout") OwnButtons = on;
        else if (norm is "sprinttoggle" or "runtoggleoncontrollers") SprintToggle = on;
        else if (norm is "nintendobuttonnames" or "buttonnames") Names = on ? ButtonNames.Nintendo : ButtonNames.Xbox;
        else if (norm is "terminalmenu" or "menu") _terminal.Value = on;
        else return null;

        // Echoes the key as it was given, not its normalized form.
        return $"{key} {(on ? "on" : "off")}";
    }

    static DateTime Written()
    {
        // Any failure gives default, and Update only compares it for equality.
        try { return File.GetLastWriteTimeUtc(_file.ConfigFilePath); } catch { return default; }
    }

    // At most once a second: a file written since it was last seen is read again; a file still being written is tried at the next look
    internal static void Update()
    {
        // Unscaled, so a pause or a slowed time scale doesn't hold the look back.
        float now = UnityEngine.Time.unscaledTime;
        // Update does nothing until Init has run.
        if (_file is null || now < _lookAt) return;
        _lookAt = now + 1f;

        DateTime time = Written();
        if (time == _written) return;

        // Reload sets every entry from the file. With saving off, those sets don't write the file
        // back in the middle of being read.
        bool save = _file.SaveOnConfigSet;
        _file.SaveOnConfigSet = false;
        // An IOException leaves _written as it was, so the next look a second later tries again.
        // The save flag is restored either way.
        try
        {
            _file.Reload();
            // Set only after a successful reload.
            _written = time;
            Buttons.LoadAll();
            Plugin.L.LogInfo($"settings read again. Aim assist: {AimText}");
        }
        catch (IOException) { } // written in this very moment: a second from now, at the next look
        finally { _file.SaveOnConfigSet = save; }
    }

    // Names of a controller's face buttons in the chosen set
    internal static string South { get => SouthOf(0); }
    /// <summary>
    /// Each of these passes 0, which is outside 1 to 4, so they give the mod-wide names.
    /// </summary>
    internal static string East { get => EastOf(0); }
    internal static string West { get => WestOf(0); }
    internal static string North { get => NorthOf(0); }
    // Another player's
    internal static string SouthOf(int n) => NamesOf(n) switch { ButtonNames.Nintendo => "B", ButtonNames.PlayStation => "Cross", _ => "A" };
    internal static string EastOf(int n) => NamesOf(n) switch { ButtonNames.Nintendo => "A", ButtonNames.PlayStation => "Circle", _ => "B" };
    internal static string WestOf(int n) => NamesOf(n) switch { ButtonNames.Nintendo => "Y", ButtonNames.PlayStation => "Square", _ => "X" };
    internal static string NorthOf(int n) => NamesOf(n) switch { ButtonNames.Nintendo => "X", ButtonNames.PlayStation => "Triangle", _ => "Y" };
}

// The button names shown, in the order the CONTROLLERS row lists them.
public enum ButtonNames { Xbox, Nintendo, PlayStation }

// A player's own button names: Default follows [Controller] names, the others are ButtonNames + 1.
public enum PlayerNames { Default, Xbox, Nintendo, PlayStation }

// The part of an enemy the aim assist aims at.
public enum AimAt { WeakSpot, Head, Body }
