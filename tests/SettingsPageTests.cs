/*
 * Drives the game's settings page through Game.Run with "settings", "tab", "click", "toggle" and
 * "hover", and reads the result back through "show settings" or "show page". It checks that text,
 * the config at Game.Config, and the state reported by ControllersPage.Describe and Buttons. Each
 * change is undone in finally, by a second toggle or by Buttons.Reset(1).
 */
using System.IO;
using System.Linq;
using CellMenu;
using InControl;
using PadAssist;
using UnityEngine;
using Xunit;

namespace Tests;

// The mods tab with the giants switches, and the CONTROLLERS tab, on the game's settings page.
public class SettingsPageTests
{
    public SettingsPageTests() => _ = Game.Host;

    [Fact]
    public void The_mods_tab_holds_the_giants_switches_and_a_toggle_reaches_the_file()
    {
        string said = Game.Run("settings\ntab MELRAVEL'S MODS\nshow settings");
        // both tints alike and unlike the game's, the names kept after the game reread its texts
        Assert.Contains("tabs: GAMEPLAY, VIDEO, AUDIO, KEYBOARD MAPPING, GAMEPAD MAPPING, CONTROLLERS (#7FD4FF), ACCESSIBILITY, MELRAVEL'S MODS (#7FD4FF)", said);
        Assert.Contains("game: shown: MELRAVEL'S MODS\ngame:   Giants and Hybrids on a Controller\n" +
            "game:   Melee always back damage: ON (tip: On: a melee hit", said);
        Assert.Contains("game:   Charged hit always breaks body parts: ON (tip: On: a melee hit", said);
        Assert.Contains("game:   Bigger body part hitboxes: OFF (tip: On: a melee hit", said);
        try
        {
            // The toggle flips the row to OFF and the config line to false. Toggling the same id
            // again in finally flips both back, and the assert after finally checks that.
            Assert.Contains("game: Melee always back damage: OFF (the row says OFF)", Game.Run("toggle 98208"));
            Assert.Contains("Giants melee from any side = false", File.ReadAllText(Game.Config));
        }
        finally { Game.Run("toggle 98208"); }
        Assert.Contains("Giants melee from any side = true", File.ReadAllText(Game.Config));
    }

    [Fact]
    public void A_mods_tab_another_plugin_made_is_not_made_again_and_gets_the_gap()
    {
        Game.Run("settings");
        // A second CM_PageSettings on a new GameObject gets a submenu under id 98000 with one
        // toggle before Setup runs, as another plugin would give it. Setup must then add only the
        // mod's rows to that submenu.
        var page = new GameObject("other").AddComponent<CM_PageSettings>();
        try
        {
            var theirs = new Il2CppSystem.Collections.Generic.List<iSettingsFieldData> { new SettingsFieldData { Id = (eCellSettingID)1, Type = eSettingInputType.Toggle } };
            page.CreateSubmenu(68, (eSettingsSubMenuId)98000, theirs, true, false);
            page.Setup();
            // The page must hold two more windows than SubMenus lists. The titles show the other
            // toggle first, an empty gap row, then the mod's header and its three switches.
            Assert.Equal(CM_PageSettings.SubMenus.Count + 2, page.m_allSettingsWindows.Count);
            var titles = page.m_subMenuWindows[(eSettingsSubMenuId)98000].GetComponentsInChildren<CM_SettingsItem>(true).Select(r => r.m_title.text);
            Assert.Equal(new[] { "Sprint Toggle", "", "Giants and Hybrids on a Controller", "Melee always back damage",
                "Charged hit always breaks body parts", "Bigger body part hitboxes" }, titles);
        }
        finally { Object.Destroy(page.gameObject); }
    }

    [Fact]
    public void Clicking_left_handed_lays_out_that_preset()
    {
        try
        {
            // Row 0, column 1 is the left-handed preset. PresetOf reports 1, and the page shows
            // Fire on LT and Aim on RT.
            string said = Game.Run("settings\ntab CONTROLLERS\nclick row 0 1\nshow page");
            Assert.Equal(1, Buttons.PresetOf(1));
            Assert.Contains("game: Fire  LT | RT  Aim", said);
        }
        finally { Buttons.Reset(1); }
    }

    [Fact]
    public void A_line_then_a_choice_gives_the_button_that_action_and_B_cancels_a_choosing()
    {
        try
        {
            // Clicking the North spot asks what Y should do. Choice 0 then binds Action4,
            // InControl's Y, to the first listed action.
            Assert.Contains("game: What should Y do?", Game.Run("settings\ntab CONTROLLERS\nclick spot North\nshow page"));
            Game.Run("click choice 0");
            Assert.Equal(InputControlType.Action4, Buttons.Of(1, Buttons.Listed[0]));

            Game.Run("click spot North");
            Assert.Contains("choosing", ControllersPage.Describe());
            // B while choosing cancels the choice and leaves Y's binding as it was.
            Game.Run("press B");
            Assert.DoesNotContain("choosing", ControllersPage.Describe());
            Assert.Equal(InputControlType.Action4, Buttons.Of(1, Buttons.Listed[0]));
        }
        finally { Buttons.Reset(1); }
    }

    [Fact]
    public void A_press_on_the_controller_lights_its_spot_and_the_pointer_wins()
    {
        // Pressing Y lights North and shows Y's text. Hovering over South then shows A's text, so
        // the pointer takes over.
        string said = Game.Run("settings\ntab CONTROLLERS\npress Y\nshow page");
        Assert.Contains("pressed North", ControllersPage.Describe());
        Assert.Contains("game: Y: Open doors", said);
        Assert.Contains("game: A: Jump.", Game.Run("hover spot South\nshow page"));
        // a closed tab forgets the press
        Game.Run("tab GAMEPLAY");
        Assert.Contains("pressed nothing", ControllersPage.Describe());
    }
}
