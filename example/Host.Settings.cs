// The game's settings page: settings, tab, hover, click, toggle, show settings and show page; the game's tabs, texts and
// switches are its data, laid out here once.
using System;
using System.Linq;
using System.Text.RegularExpressions;
using CellMenu;
using TMPro;
using UnityEngine;
using Texts = Localization.Text;

namespace Example;

public partial class Host
{
    /// <summary>
    /// Null until the settings command; every other settings command needs it.
    /// </summary>
    public CM_PageSettings SettingsPage;

    /// <summary>
    /// Fills the game's static tables once, guarded by the sub-menu count, so a repeated settings
    /// command neither duplicates sub menus nor rewrites the texts.
    /// </summary>
    static void SettingsData()
    {
        if (CM_PageSettings.SubMenus.Count > 0) return;
        string[] tabs = { "GAMEPLAY", "VIDEO", "AUDIO", "KEYBOARD MAPPING", "GAMEPAD MAPPING", "ACCESSIBILITY" };
        // Tab titles take text ids 1 to 6, the same numbers the sub menus below give as their
        // titles.
        for (uint i = 0; i < tabs.Length; i++) Texts.Texts[1 + i] = tabs[i];
        (string Title, string Tip)[] switches =
        {
            ("Sprint Toggle", "Sprint stays on after one press."), ("Crouch Toggle", "Crouch stays on after one press."),
            ("V-Sync", null), ("Mute When Not Focused", null), ("Reduce Camera Shake", null),
        };
        for (int i = 0; i < switches.Length; i++)
        {
            // Setting ids run 1 to 5 in the switches' order, with titles at text ids from 101 and
            // tips from 201; Reduce Camera Shake is id 5 with title 105.
            var id = (eCellSettingID)(i + 1);
            Texts.Texts[(uint)(101 + i)] = switches[i].Title;
            CellSettingGlobals.Titles[id] = (uint)(101 + i);
            // Only the first two switches have tips; the tuple sets the tip text and the tooltip
            // id together.
            if (switches[i].Tip != null) (Texts.Texts[(uint)(201 + i)], CellSettingGlobals.Tooltips[id]) = (switches[i].Tip, (uint)(201 + i));
            // Defaults alternate by index: Sprint Toggle, V-Sync and Reduce Camera Shake start on,
            // the other two off.
            CellSettingGlobals.Switches[id] = i % 2 == 0;
        }
        eCellSettingID[] Ids(params int[] n) => n.Select(i => (eCellSettingID)i).ToArray();
        eSettingInputType[] Toggles(int n) => Enumerable.Repeat(eSettingInputType.Toggle, n).ToArray();
        // Each entry is a title text id, the sub-menu id, its setting ids and one input type per
        // setting; the two mapping tabs carry no settings.
        CM_PageSettings.SubMenus.AddRange(new[]
        {
            (1u, eSettingsSubMenuId.Gameplay, Ids(1, 2), Toggles(2)), (2u, eSettingsSubMenuId.Video, Ids(3), Toggles(1)),
            (3u, eSettingsSubMenuId.Audio, Ids(4), Toggles(1)), (4u, eSettingsSubMenuId.KeyboardSettings, null, null),
            (5u, eSettingsSubMenuId.GamePadSettings, null, null), (6u, eSettingsSubMenuId.Accessibility, Ids(5), Toggles(1)),
        });
    }

    /// <summary>
    /// Null reads as empty, so a missing text never throws in a comparison.
    /// </summary>
    static string Said(TMP_Text t) => t == null ? "" : t.text;

    CM_ScrollWindow ShownWindow() => SettingsPage?.m_allSettingsWindows.FirstOrDefault(w => w.gameObject.activeSelf);

    // The hidden buttons on the shown window, found by the text they bear
    CM_Item PageItem(string key) => ShownWindow()?.GetComponentsInChildren<CM_Item>()
        .FirstOrDefault(i => i.TryCast<CM_ScrollWindow>() == null && Said(i.GetComponentInChildren<TextMeshPro>(true)) == key);

    // the nearest item a text is on
    static CM_Item ItemAbove(Transform t) => t == null ? null : t.GetComponent<CM_Item>() ?? ItemAbove(t.parent);

    /// <summary>
    /// Each channel in 0 to 1 becomes two hex digits; (1, 0.5, 0) gives #FF8000, as Math.Round
    /// takes 127.5 to the even 128.
    /// </summary>
    static string Html(Color c) => $"#{(int)Math.Round(c.r * 255):X2}{(int)Math.Round(c.g * 255):X2}{(int)Math.Round(c.b * 255):X2}";

    partial void SettingsCommand(string[] w, ref bool done)
    {
        // The words after the command, after two for show; "click Sprint Toggle" gives "Sprint
        // Toggle".
        string rest = string.Join(' ', w.Skip(w[0] == "show" ? 2 : 1));
        string what = w[0] == "show" && w.Length == 2 ? "show " + w[1] : w[0];
        // Other words return with done untouched, so another handler can take them.
        if (what is not ("settings" or "tab" or "hover" or "click" or "toggle" or "show settings" or "show page")) return;
        done = true;
        if (what == "settings")
        {
            SettingsData();
            // Every settings command builds a fresh page, destroying the last one.
            if (SettingsPage != null) UnityEngine.Object.Destroy(SettingsPage.gameObject);
            SettingsPage = new GameObject("CM_PageSettings").AddComponent<CM_PageSettings>();
            SettingsPage.Setup();
            Texts.UpdateAllTexts();
            Say($"the settings page, {SettingsPage.m_tabButtons.Count} tabs");
            return;
        }
        if (SettingsPage == null) { Say("no settings page (settings makes it)"); return; }
        switch (what)
        {
            case "tab":
                // Tabs are matched on their text, case-insensitively, so "tab video" finds VIDEO.
                var tab = SettingsPage.m_tabButtons.FirstOrDefault(t => Said(t.GetComponentInChildren<TextMeshPro>(true)).Equals(rest, StringComparison.OrdinalIgnoreCase));
                if (tab == null) { Say($"no tab {rest}"); break; }
                tab.OnBtnPress();
                Frames(1);
                Say($"tab {rest} shown");
                break;
            case "hover":
                // the cursor on one item, off every other
                var on = PageItem(rest);
                // Every item on the page, shown or not, is set, so hovering a text nothing bears
                // clears every hover.
                foreach (CM_Item i in SettingsPage.GetComponentsInChildren<CM_Item>()) i.m_isHovering = i == on;
                Frames(1);
                Say(on == null ? $"nothing shown bears '{rest}'" : $"the cursor on '{rest}'");
                break;
            case "click":
                var item = PageItem(rest);
                if (item == null) { Say($"nothing shown bears '{rest}'"); break; }
                Say($"click on '{rest}'");
                item.OnBtnPress();
                Frames(1);
                break;
            case "toggle":
                var id = (eCellSettingID)int.Parse(w[1]);
                // through its row's click where a row shows it
                var row = SettingsPage.GetComponentsInChildren<CM_SettingsItem>(true).FirstOrDefault(r => r.m_data.Id == id && r.m_value != null);
                row?.OnBtnPress();
                bool value = row == null ? SettingsPage.ToggleValue(id) : SettingsPage.GetToggleValue(id);
                Say($"{CellSettingGlobals.GetLocalizedSettingTitle(id)}: {(value ? "ON" : "OFF")}{(row != null ? $" (the row says {row.m_value.text})" : "")}");
                break;
            case "show settings":
                Say("tabs: " + string.Join(", ", SettingsPage.m_tabButtons.Select(t => t.GetComponentInChildren<TextMeshPro>(true))
                    .Select(t => Said(t) + (t.color != Color.white ? $" ({Html(t.color)})" : ""))));
                var win = ShownWindow();
                Say($"shown: {Said(win?.GetComponentInChildren<TextMeshPro>(true))}");
                // Inactive rows are included, and a SmallHeader with no title prints as a gap.
                foreach (CM_SettingsItem r in win?.GetComponentsInChildren<CM_SettingsItem>(true) ?? new CM_SettingsItem[0])
                    Say($"  {(r.m_data.Type == eSettingInputType.SmallHeader && Said(r.m_title) == "" ? "(gap)" : Said(r.m_title))}" +
                        $"{(r.m_value != null ? ": " + r.m_value.text : "")}{(r.m_tooltipInfo.UseTooptip ? " (tip: " + r.m_tooltipInfo.TooltipText + ")" : "")}");
                break;
            default:
                // the CONTROLLERS page's texts top to bottom, those on one line together; the hidden buttons' left out
                var shown = ShownWindow();
                // ItemAbove walks up from each text to its nearest CM_Item; only texts whose walk
                // stops at the window itself are kept, and empty texts are dropped.
                var texts = shown?.GetComponentsInChildren<TextMeshPro>().Where(t => ItemAbove(t.transform) == shown && t.text != "").ToList();
                if (texts == null || !texts.Any(t => t.text == "CONTROLLERS")) { Say("the CONTROLLERS tab isn't shown"); break; }
                foreach (var line in texts.GroupBy(t => Mathf.Round(t.transform.position.y)).OrderByDescending(g => g.Key))
                    Say(string.Join(" | ", line.OrderBy(t => t.transform.position.x).Select(t => Regex.Replace(t.text, "<[^>]*>", ""))));
                break;
        }
    }
}
