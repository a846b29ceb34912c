/*
 * Puts three switches for the giants and hybrids melee settings, under a gap and a heading, on the
 * game's mods settings tab, and answers the game's own settings lookups for them. Harmony prefixes
 * on the title, tooltip, toggle-read and toggle-flip calls check the id with Title. For an id of
 * this class they give the answer and skip the game's method; for any other id they let the game's
 * method run. The switch values live in Settings' GiantsMelee, GiantsMeleeFinds and
 * GiantsMeleeNear, so a flip sets those configuration entries.
 */
using CellMenu;
using HarmonyLib;
using Il2CppInterop.Runtime;
using Il2CppInterop.Runtime.InteropTypes.Arrays;

namespace PadAssist;

// The giants and hybrids melee switches in the game's own settings window, on the mods tab under a heading of their own.

static class SettingsMenu
{
    /// <summary>
    /// These ids are matched in Title, Tip, Value and Flip and given to the rows added in
    /// CreateSubmenu, so they must stay distinct from one another.
    /// </summary>
    private const eCellSettingID Gap = (eCellSettingID)98206;        // a gap before giants and hybrids, as between the big groups
    private const eCellSettingID Giants = (eCellSettingID)98207;     // a heading the three switches below are grouped under
    private const eCellSettingID AnySide = (eCellSettingID)98208;
    private const eCellSettingID Finds = (eCellSettingID)98209;
    private const eCellSettingID Near = (eCellSettingID)98210;

    private const eSettingsSubMenuId ModsTab = (eSettingsSubMenuId)98000;
    private const eSettingInputType SmallHeader = (eSettingInputType)13;
    private const eSettingInputType Header = (eSettingInputType)14;
    private const eSettingInputType Switch = (eSettingInputType)3;

    /// <summary>
    /// Null marks an id that isn't this class's, and every prefix below uses that to hand the call
    /// back to the game. Gap gives "" rather than null, so it still counts as one of this class's
    /// ids.
    /// </summary>
    static string? Title(eCellSettingID id)
    {
        return id switch
        {
            Gap => "",
            Giants => "Giants and Hybrids on a Controller",
            AnySide => "Melee always back damage",
            Finds => "Charged hit always breaks body parts",
            Near => "Bigger body part hitboxes",
            _ => null
        };
    }

    /// <summary>
    /// Near's text reads the reach when it is asked for: a reach setting of 50 becomes 0.5 here and
    /// shows as "50 cm". Gap and Giants have no tip.
    /// </summary>
    static string? Tip(eCellSettingID id)
    {
        return id switch
        {
            AnySide => "On: a melee hit by a player on a controller on a giant or a hybrid counts as a hit from behind wherever the player stands, " +
                "so a charged knife hit breaks a giant's arm, leg or head and staggers it from the front too. Off: as the game has it.",
            Finds => "On: a melee hit by a player on a controller that lands on a giant's or hybrid's chest, or on a part already broken, is passed on to the nearest " +
                "part that can still break, anywhere on it. With Melee always back damage on, every charged knife hit breaks a part: head, arms and legs in turn. Off: the hit stays where it landed.",
            Near => $"On: a melee hit by a player on a controller that lands on a giant or hybrid within {Settings.GiantsMeleeNearReach * 100:0} cm of a part that can still break " +
                "counts as a hit on that part, as if the parts were that much bigger. With Charged hit always breaks body parts on, that one decides: it takes a hit anywhere on the body. " +
                "Off: the hit stays where it landed.",
            _ => null
        };
    }

    static bool Value(eCellSettingID id)
    {
        // Gap and Giants fall through to the last test and read as off.
        return id == AnySide ? Settings.GiantsMelee : id == Finds ? Settings.GiantsMeleeFinds : id == Near && Settings.GiantsMeleeNear;
    }

    static void Flip(eCellSettingID id)
    {
        // Any id but the three switches changes nothing.
        if (id == AnySide) Settings.GiantsMelee = !Settings.GiantsMelee;
        else if (id == Finds) Settings.GiantsMeleeFinds = !Settings.GiantsMeleeFinds;
        else if (id == Near) Settings.GiantsMeleeNear = !Settings.GiantsMeleeNear;
    }

    [HarmonyPatch(typeof(CellSettingGlobals), nameof(CellSettingGlobals.GetLocalizedSettingTitle))]
    private static class Named
    {
        private static bool Prefix(eCellSettingID id, ref string __result)
        {
            string? name = Title(id);
            if (name is null) return true;
            __result = name;
            return false;
        }
    }

    [HarmonyPatch(typeof(CellSettingGlobals), nameof(CellSettingGlobals.TryGetLocalizedSettingsTooltip))]
    private static class Explained
    {
        private static bool Prefix(eCellSettingID id, ref string tooltip, ref bool __result)
        {
            string? text = Tip(id);
            // For Gap and Giants the game's lookup is skipped, so these rows get no tooltip from
            // the game. Ids not of this class go on to the game's method.
            if (text is null) return Title(id) is null;
            tooltip = text;
            __result = true;
            return false;
        }
    }

    /// <summary>
    /// Counts failed attempts to add the rows, so that only the first five are logged.
    /// </summary>
    private static int _errors;

    // Added once, when the mods tab is built, below a gap
    [HarmonyPatch(typeof(CM_PageSettings), nameof(CM_PageSettings.CreateSubmenu))]
    private static class Fields
    {
        [HarmonyPriority(Priority.VeryHigh)]
        private static void Prefix(eSettingsSubMenuId subMenuId, Il2CppSystem.Collections.Generic.List<iSettingsFieldData> settingsData)
        {
            if (subMenuId != ModsTab || settingsData is null) return;

            try
            {
                // The heading's id already in the list means the rows were added, so building the
                // tab again doesn't add them twice.
                foreach (iSettingsFieldData field in settingsData)
                    if (field != null && (eCellSettingID)field.Id == Giants) return;  // already added

                // The gap goes in only when the tab already has rows, so an otherwise empty tab
                // starts with the heading.
                if (settingsData.Count > 0) Add(settingsData, Gap, SmallHeader, "");
                Add(settingsData, Giants, Header, Title(Giants)!);
                Add(settingsData, AnySide, Switch, Title(AnySide)!);
                Add(settingsData, Finds, Switch, Title(Finds)!);
                Add(settingsData, Near, Switch, Title(Near)!);
                Plugin.L.LogInfo("settings: the mod's options added to the settings tab MELRAVEL'S MODS (Giants and Hybrids on a Controller)");
            }
            catch (System.Exception e)
            {
                if (_errors++ < 5) Plugin.L.LogError($"settings: the mod's options not added: {e}");
            }
        }

        private static void Add(Il2CppSystem.Collections.Generic.List<iSettingsFieldData> list, eCellSettingID id, eSettingInputType type, string title)
        {
            var data = new SettingsFieldData();
            data.Id = id;
            data.Type = type;
            data.Title = title;
            // The game's list holds the interface type, so the object is cast to it through
            // Il2CppInterop before it is added.
            list.Add(data.Cast<iSettingsFieldData>());
        }
    }

    [HarmonyPatch(typeof(CM_PageSettings), nameof(CM_PageSettings.GetToggleValue))]
    private static class Get
    {
        private static bool Prefix(eCellSettingID setting, ref bool __result)
        {
            if (Title(setting) is null) return true;
            __result = Value(setting);
            return false;
        }
    }

    [HarmonyPatch(typeof(CM_PageSettings), nameof(CM_PageSettings.ToggleValue))]
    private static class Toggle
    {
        private static bool Prefix(eCellSettingID setting, ref bool __result)
        {
            if (Title(setting) is null) return true;

            // The value is flipped first and then read back, so the result and the log show the
            // new state. For example, GiantsMelee on becomes off, the result is false, and the log
            // reads "Melee always back damage off".
            Flip(setting);
            __result = Value(setting);
            Plugin.L.LogInfo($"settings: {Title(setting)} {(__result ? "on" : "off")}");

            return false;
        }
    }
}
