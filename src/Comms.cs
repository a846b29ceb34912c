using System.Collections.Generic;
using BepInEx.Logging;
using Il2CppInterop.Runtime;
using InControl;
using TMPro;
using UnityEngine;

namespace PadAssist;

/// <summary>
/// The game's communication menu, walked with a controller's buttons: A picks the highlighted line, B steps back, and a submenu is its lines, nothing more. Going through `MoveNext` is the game's own path: it says the line, opens the submenu and ends the menu itself.
/// </summary>
public static partial class Comms
{
    /// <summary>
    /// The first and repeat intervals for held buttons, read by Drive.
    /// </summary>
    private const float FirstRepeat = 0.4f;

    private const float Repeat = 0.15f;

    private sealed class State
    {
        public int Frame = -1;
        public nint Pad;
        public bool Back, A, B, Up, Down, ByPad;
        public float Next;

        public int Said;

        /// <summary>
        /// Counts picks and steps back across the menu's life. Only the first 12 are logged, so the
        /// count caps the log, not the picks.
        /// </summary>
        public int Picks;

        /// <summary>Whether the title says that a picked category had nothing to show.</summary>
        public bool Noted;

        /// <summary>The categories descended into, the line each was left on to come back.</summary>
        public readonly List<(Player.CommunicationNode Node, int Line)> Path = [];
    }

    /// <summary>
    /// Indexed by player number 1 to 4 directly, so slot 0 stays unused.
    /// </summary>
    private static readonly State[] States = new State[5];

    /// <summary>Whether a menu driven by a controller is open, per player.</summary>
    private static readonly bool[] Open = new bool[5];

    /// <summary>
    /// Shared by Update and First, so no more than five errors are logged in all, whichever path
    /// throws.
    /// </summary>
    private static int _errors;

    /// <summary>
    /// The range check comes first because Open has only five slots.
    /// </summary>
    internal static bool Active(int n) => n is >= 1 and <= 4 && Open[n] && Buttons.Wanted;

    /// <summary>Whether the menu open at this player is one of ours, so the game-side assists stay out of it.</summary>
    internal static bool Held(int n) => n == 1 && Open[1] && States[1] is { ByPad: true };

    /// <summary>
    /// Numbers outside 1 to 4 are ignored rather than indexing past the arrays.
    /// </summary>
    public static void Update(int n)
    {
        if (n is < 1 or > 4)
            return;
        try { Drive(n); }
        catch (System.Exception e)
        {
            if (_errors++ < 5)
                Plugin.L.LogError($"comms: player {n}'s communication menu: {e}");
            // A frame that throws gives the menu back, so the same failure does not repeat every
            // frame while pad control stays on.
            Open[n] = false;
        }
    }

    private static bool InLevel => GameStateManager.CurrentStateName == eGameStateName.InLevel;

    private static bool GameUpdates(int n) => n == 1;

    /// <summary>The last check before a pad's own commands take over the game's menu.</summary>
    private static bool MayOpen(int n, PUI_CommunicationMenu menu) =>
        InLevel && menu.m_menu is { Enabled: true } && Players.Now.CommsAllowed(n, true);

    private static void Closed(int n, State st, InputDevice? pad)
    {
        Open[n] = false;
        st.ByPad = false;
        // Cleared so a reopened menu starts at the first lines, where B closes it instead of
        // climbing.
        st.Path.Clear();
        st.Noted = false;
        Buttons.Eat(n, pad!, InputControlType.Action1, InputControlType.Action2, InputControlType.DPadUp, InputControlType.DPadDown);
    }

    private static void First(PUI_CommunicationMenu menu)
    {
        try
        {
            // A negative last index means the menu has no lines, so there is nothing to highlight.
            if (menu.m_lastActiveButtonIndex >= 0)
                menu.SetHighlight(0);
        }
        catch (System.Exception e)
        {
            if (_errors++ < 5)
                Plugin.L.LogError($"comms: the first line's highlight: {e.Message}");
        }
    }

    private static void Move(PUI_CommunicationMenu menu, int dir)
    {
        var last = menu.m_lastActiveButtonIndex;
        if (last < 0)
            return;
        var line = Mathf.Clamp(menu.m_highlightedButtonIndex, 0, last) + dir;
        if (line > last) line = 0;
        else if (line < 0) line = last;
        menu.SetHighlight(line);
        menu.m_menu?.PlayHighlightSound();
    }

    /// <summary>
    ///     A is `ConfirmButton()`: a line is said and the menu ends, a submenu is opened and titled — <see cref="PUI_CommunicationMenu.MoveNext" />
    ///     is that method's own path. A category with no lines to show leaves the menu open with the title saying so.
    /// </summary>
    private static void Pick(PUI_CommunicationMenu menu, int n, State st)
    {
        var last = menu.m_lastActiveButtonIndex;
        if (last < 0)
            return;
        var line = Mathf.Clamp(menu.m_highlightedButtonIndex, 0, last);
        // Guards against the highlight pointing past the built buttons.
        var button = menu.m_buttons is { } all && line < all.Count ? all[line] : null;
        var node = button != null ? button.m_node : null;
        var mm = menu.m_menu;
        var controller = mm?.m_controller;
        var text = Line(button);

        // A missing controller also goes this way, because the category path below needs it to
        // change and restore the node.
        if (node == null || controller == null || node.IsLastNode)
        {
            // A line, or something whose node is not readable: the game's own path opens what it is, says it and ends the menu.
            menu.MoveNext(line);
            // Post-increment, so picks 0 to 11 are logged.
            if (st.Picks++ < 12)
                Plugin.L.LogInfo($"comms: player {n} picked line {line + 1} '{text}': said or done by the game (the menu {(menu.m_active ? "still open" : "closed")})");
            return;
        }

        // A category: descended, titled for where the player is, remembered for the way back.
        var previous = controller.CurrentNode;
        controller.CurrentNode = node;
        menu.TryUpdateCategoryButtons();
        // After the rebuild, the last index describes the new category's lines.
        if (menu.m_lastActiveButtonIndex < 0)
        {
            // Nothing to show that way: back to where it was, a menu with no lines on it is a softlock of our own making.
            controller.CurrentNode = previous;
            menu.TryUpdateCategoryButtons();
            // Clamped in case the restored lines number fewer than before.
            if (menu.m_lastActiveButtonIndex >= 0)
                menu.SetHighlight(Mathf.Clamp(line, 0, menu.m_lastActiveButtonIndex));
            if (menu.m_title != null)
            {
                menu.m_title.text = $"{text}: NOTHING THERE NOW";
                // Set only when the title was actually written.
                st.Noted = true;
            }

            if (st.Picks++ < 12)
                Plugin.L.LogInfo($"comms: player {n} picked line {line + 1} '{text}': a category with nothing to show now, the menu left as it was");
            return;
        }

        // Pushed only after the category proved non-empty, so B never climbs back into an empty
        // one. The saved line is where the category sits in its parent.
        st.Path.Add((previous, line));
        // controller was read from mm and is non-null here, so mm is too.
        mm!.PlayConfirmSound();
        menu.SetTitleTextFromCategory(node);
        if (st.Picks++ < 12)
            Plugin.L.LogInfo($"comms: player {n} picked line {line + 1} '{text}': a category, its lines: {Lines(menu)}");
    }

    /// <summary>B: the categories climbed back up, and out of the first lines the menu closes.</summary>
    private static void Back(PUI_CommunicationMenu menu, int n, State st)
    {
        var mm = menu.m_menu;
        var controller = mm?.m_controller;
        // With nothing to climb, or no controller to climb with, B closes the menu.
        if (st.Path.Count == 0 || controller == null)
        {
            menu.SetActive(false);
            if (st.Picks++ < 12)
                Plugin.L.LogInfo($"comms: player {n} went back at the first lines: the menu closed");
            return;
        }

        // The last descent is undone first, so B retraces the path in reverse.
        var (previous, line) = st.Path[^1];
        st.Path.RemoveAt(st.Path.Count - 1);
        controller.CurrentNode = previous;
        menu.TryUpdateCategoryButtons();
        if (menu.m_lastActiveButtonIndex >= 0)
            menu.SetHighlight(Mathf.Clamp(line, 0, menu.m_lastActiveButtonIndex));
        // Title rather than the category call, because the first lines carry the menu's own
        // localized title. This also overwrites a "nothing there" note.
        Title(menu, st);
        mm!.PlayHighlightSound();
        if (st.Picks++ < 12)
            Plugin.L.LogInfo($"comms: player {n} went a step back, the lines: {Lines(menu)}");
    }

    /// <summary>
    ///     The title for where the player is: the first lines' own, or the category's.
    /// </summary>
    private static void Title(PUI_CommunicationMenu menu, State st)
    {
        var controller = menu.m_menu?.m_controller;
        if (st.Path.Count == 0 || controller == null || controller.CurrentNode == null)
        {
            if (menu.m_title != null)
                menu.m_title.text = Localization.Text.Get(1467);
        }
        else
            menu.SetTitleTextFromCategory(controller.CurrentNode);
    }

    /// <summary>The line's text: the original text it was built from, else the text it shows.</summary>
    private static string Line(PUI_CommunicationButton? button)
    {
        if (button == null)
            return "?";
        // The original text is preferred; the shown text comes second, and "?" covers a missing
        // button or label.
        var text = button.m_textOrg;
        if (!string.IsNullOrEmpty(text))
            return text.Trim();
        var shown = button.m_lineText;
        return shown != null ? (shown.text ?? "").Trim() : "?";
    }

    private static string Lines(PUI_CommunicationMenu menu)
    {
        var all = new List<string>();
        // Stops at whichever comes first, the last active line or the end of the button list.
        for (var i = 0; menu.m_buttons is { } buttons && i <= menu.m_lastActiveButtonIndex && i < buttons.Count; i++)
            all.Add($"{i + 1} '{Line(buttons[i])}'{(buttons[i] != null && buttons[i].m_node != null && buttons[i].m_node.IsLastNode ? "" : " >")}");
        return all.Count == 0 ? "none" : string.Join(", ", all);
    }

    /// <summary>From the console: each player's menu, open or not, and what is on it.</summary>
    public static string Describe()
    {
        var all = new List<string>();
        foreach (var p in Players.Now.Numbers)
        {
            var menu = Players.Now.CommsOf(p);
            if (menu == null)
                continue;
            all.Add($"player {p}: {(!menu.m_active ? "closed" : $"open (line {menu.m_highlightedButtonIndex + 1} highlighted{(States[p]?.ByPad == true ? ", by its controller" : "")}; {Lines(menu)}; title '{(menu.m_title != null ? menu.m_title.text : "")}')")}");
        }
        return all.Count == 0 ? "no communication menu found" : string.Join("; ", all);
    }
}
