using System;
using CellMenu;
using HarmonyLib;
using TMPro;
using UnityEngine;

namespace PadAssist;

// The mods tab of the game's settings, MELRAVEL'S MODS, where SettingsMenu puts the giants switches, and the colour
// that sets it and CONTROLLERS apart from the game's own tabs.
static class ModsTab
{
    public const string Name = "MELRAVEL'S MODS";

    private const eSettingsSubMenuId TabId = (eSettingsSubMenuId)98000;
    // the text id passed to CreateSubmenu, as ControllersPage passes it; Named writes Name over it
    private const uint GameText = 68;
    // #7FD4FF, on the mods tab and CONTROLLERS alike, unlike any of the game's own tabs
    private static readonly Color Colour = new(0x7F / 255f, 0xD4 / 255f, 0xFF / 255f, 1f);

    private static CM_Item _tab;
    private static CM_ScrollWindow _window;
    private static int _errors;

    internal static void Tint(CM_Item tab)
    {
        foreach (TextMeshPro text in tab.GetComponentsInChildren<TextMeshPro>(true)) text.color = Colour;
    }

    private static void Make(CM_PageSettings page)
    {
        // another plug-in of the same maker may have made it on this page
        if (page.m_subMenuWindows != null && page.m_subMenuWindows.ContainsKey(TabId))
        {
            Plugin.L.LogInfo($"settings: the tab {Name} is there already");
            return;
        }

        // the new tab button is the one item not there before, outside the new window
        HashSet<nint> before = new();
        foreach (CM_Item item in page.GetComponentsInChildren<CM_Item>(true)) before.Add(item.Pointer);
        // SettingsMenu's prefix fills the empty list
        page.CreateSubmenu(GameText, TabId, new Il2CppSystem.Collections.Generic.List<iSettingsFieldData>(), true, false);
        _window = page.m_subMenuWindows != null && page.m_subMenuWindows.TryGetValue(TabId, out var w) ? w : null;
        _tab = null;
        foreach (CM_Item item in page.GetComponentsInChildren<CM_Item>(true))
        {
            if (!before.Contains(item.Pointer) && item.TryCast<CM_ScrollWindow>() == null
                && (_window == null || !item.transform.IsChildOf(_window.transform)))
            {
                _tab = item;
                break;
            }
        }
        if (_window == null || _tab == null)
        {
            Plugin.L.LogError($"settings: the tab {Name} not found (window {_window != null}, button {_tab != null})");
            return;
        }
        Named();
        Tint(_tab);
        Plugin.L.LogInfo($"settings: the tab {Name} made in the settings ({_tab.name}, {_window.name})");
    }

    // the game's reread of its texts sets the tab's and the window's names too
    private static void Named()
    {
        try
        {
            if (_tab != null && !_tab.WasCollected) _tab.SetText(Name);
            if (_window != null && !_window.WasCollected) _window.SetText(Name);
        }
        catch (Exception e)
        {
            if (_errors++ < 10) Plugin.L.LogError($"settings: the tab's name: {e.Message}");
        }
    }

    [HarmonyPatch(typeof(CM_PageSettings), nameof(CM_PageSettings.CreateAllSubmenus))]
    private static class AfterGameTabs
    {
        private static void Postfix(CM_PageSettings __instance)
        {
            try { Make(__instance); }
            catch (Exception e)
            {
                if (_errors++ < 10) Plugin.L.LogError($"settings: the tab {Name} not made: {e}");
            }
        }
    }

    [HarmonyPatch(typeof(Localization.Text), nameof(Localization.Text.UpdateAllTexts))]
    private static class Texts
    {
        private static void Postfix() => Named();
    }
}
