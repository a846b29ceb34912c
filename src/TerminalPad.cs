/*
 * Lets a controller player type on an in-game computer terminal. A Harmony postfix on entering the
 * terminal's first-person view creates a Session keyed by the terminal's native pointer, and
 * Update steps every session each frame: it reads the pad, follows the terminal's state and draws
 * a menu below the command lines. In the main menu or password entry, the menu is a grid of
 * letters or of words that fit what is typed, and picking from it edits the terminal's current
 * line. Enter goes through the state's own OnReturn, falling back to sending the line directly.
 * Open shrinks the terminal's line count to make room for the menu, End restores it, and any
 * exception while stepping ends that session.
 */
using System;
using System.Collections.Generic;
using BepInEx;
using BepInEx.Bootstrap;
using BepInEx.Unity.IL2CPP;
using HarmonyLib;
using LevelGeneration;
using Player;
using UnityEngine;
using Key = PadAssist.Pad.Key;

namespace PadAssist
{
    // The terminal's command line typed with a pad: letters, or the words that fit what is
    // typed, and Enter runs the line through the terminal's own Return.
    internal static partial class TerminalPad
    {
        /// <summary>
        /// One player's menu on one terminal. Leaving blanks the menu until the session ends, Row
        /// is the screen row where the menu starts, and Selected and Top are the picked index and
        /// the first grid row in view.
        /// </summary>
        internal class Session
        {
            public LG_ComputerTerminal Terminal;
            public PlayerAgent Agent;
            public bool Shown;
            public bool Leaving;
            public bool Letters;
            public int Row;
            public int Selected;
            public int Top;
            /// <summary>
            /// Holds the terminal's own line count; -1 means Open has not yet shrunk the screen.
            /// </summary>
            public int SavedLines = -1;
            /// <summary>
            /// Stays 60 until Open reads the terminal's real line length.
            /// </summary>
            public int Width = 60;
            /// <summary>
            /// Unscaled time at which the terminal is next read into the Notebook.
            /// </summary>
            public float ReadAt;
            /// <summary>
            /// Identifies the key list last drawn, so the selection resets when that list changes.
            /// </summary>
            public string Signature = "";
            public readonly Pad.Repeat Repeat = new Pad.Repeat();
            public readonly TerminalMenu Menu = new TerminalMenu();
            public Choice Choice = new Choice();
            public List<string> Items = new List<string>();
        }

        /// <summary>
        /// Filled once: 26 letters, 10 digits, then underscore, dash, dot and Space, 40 keys in
        /// all.
        /// </summary>
        static readonly List<string> LetterKeys = new List<string>();
        /// <summary>
        /// Shown as SP in the grid but typed as a single space.
        /// </summary>
        const string Space = "SP";

        static TerminalPad()
        {
            for (var c = 'A'; c <= 'Z'; c++) LetterKeys.Add(c.ToString());
            for (var c = '0'; c <= '9'; c++) LetterKeys.Add(c.ToString());
            LetterKeys.AddRange(new[] { "_", "-", ".", Space });
        }

        /// <summary>
        /// Keyed by the terminal's native pointer, so entering a terminal again ends its old
        /// session first.
        /// </summary>
        static readonly Dictionary<IntPtr, Session> Sessions = new Dictionary<IntPtr, Session>();
        /// <summary>
        /// Shared by every handler in the class; it keeps counting, but only the first five errors
        /// are logged.
        /// </summary>
        static int _errors;

        /// <summary>
        /// Entering a terminal before this unscaled time shows the menu at once, without waiting
        /// for a button.
        /// </summary>
        internal static float ShownUntil;
        public static IEnumerable<Session> All { get { return Sessions.Values; } }

        // BetterTerminal's input reservation is looked up by reflection, so a mod that is
        // not there is not missed.
        public static void KeepFromOthers()
        {
            // Any failure here is logged, not thrown, so loading goes on without the reservation.
            try
            {
                PluginInfo info;
                if (!IL2CPPChainloader.Instance.Plugins.TryGetValue("BetterTerminal", out info) ||
                    info.Instance == null) return;
                var t = info.Instance.GetType().Assembly.GetType("BetterTerminal.TerminalInputReservationRegistry");
                var m = t == null ? null : t.GetMethod("Register",
                    System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic |
                    System.Reflection.BindingFlags.Static);
                if (m == null)
                {
                    Plugin.L.LogWarning("terminal: BetterTerminal is there but has no input " +
                        "reservation: its history search may take the terminal from the menu");
                    return;
                }

                // The predicate gets a terminal's SyncID and answers whether this menu is holding
                // it.
                m.Invoke(null, new object[] { (Func<uint, bool>)Shown });
                Plugin.L.LogInfo("terminal: BetterTerminal's history search and arrow choices " +
                    "keep off a terminal while this menu shows on it");
            }
            catch (Exception e) { Plugin.L.LogError("terminal: BetterTerminal's input " +
                "reservation: " + (e.InnerException ?? e).Message); }
        }

        /// <summary>
        /// True only while a visible, not-leaving menu sits on the terminal with that SyncID.
        /// </summary>
        static bool Shown(uint terminal)
        {
            foreach (var session in Sessions.Values)
                if (session.Shown && !session.Leaving && session.Terminal != null &&
                    session.Terminal.SyncID == terminal) return true;
            return false;
        }

        public static void Update()
        {
            if (Sessions.Count == 0)
            {
                // Out of a level, what was read from the terminals is forgotten.
                if (!Notebook.Empty && GameStateManager.CurrentStateName != eGameStateName.InLevel)
                    Notebook.Clear();
                return;
            }

            // A copy is iterated because Step can End a session, which removes it from the
            // dictionary.
            foreach (var s in new List<Session>(Sessions.Values))
            {
                try { Step(s); }
                catch (Exception e)
                {
                    if (_errors++ < 5) Plugin.L.LogError("terminal menu: " + e);
                    // A session that throws is ended, so one bad terminal does not keep failing
                    // every frame.
                    End(s);
                }
            }
        }

        static void End(Session s)
        {
            // Removal is by value over a copy, since the dictionary cannot change while it is
            // enumerated.
            foreach (var x in new List<KeyValuePair<IntPtr, Session>>(Sessions))
                if (x.Value == s) Sessions.Remove(x.Key);
            try
            {
                s.Menu.Remove();
                // SavedLines is only above zero once Open got past Make, so a session that never drew
                // its menu leaves the screen's lines as they were.
                if (s.SavedLines > 0 && s.Terminal != null && s.Terminal.m_command != null)
                    s.Terminal.m_command.m_maxLines = s.SavedLines;
            }
            catch (Exception e)
            {
                if (_errors++ < 5) Plugin.L.LogError("terminal left: " + e.Message);
            }
        }

        // The screen's lines must give up the rows the menu takes, and put them back on
        // the way out.
        static void Open(Session s)
        {
            s.Shown = true;
            // If Make fails, Shown stays true but SavedLines stays -1, so Step calls Open again on the
            // next frame and the screen's lines are left untouched until the menu exists.
            if (!s.Menu.Make(s.Terminal)) return;

            var ci = s.Terminal.m_command;
            // Never narrower than 30 letters, whatever the terminal reports.
            s.Width = Math.Max(30, ci.GetMaxLineLength());
            s.SavedLines = ci.m_maxLines;
            // Example: with 20 lines and a menu of 8 rows the screen keeps 11 lines; with 12 lines
            // it keeps 6, not 3.
            ci.m_maxLines = Math.Max(6, s.SavedLines - TerminalMenu.Rows - 1);
            // The menu begins two rows below the last line the screen still shows.
            s.Row = ci.m_maxLines + 2;
            Plugin.L.LogInfo("terminal " + s.Terminal.PublicName + ": the menu shown (" + s.Width + " letters wide; " +
                "the screen's lines " + s.SavedLines + " -> " + ci.m_maxLines + ")");
        }

        static void Step(Session s)
        {
            // A session whose terminal or player is no longer valid, as Alive judges, ends here.
            if (!Alive(s)) { End(s); return; }

            var t = s.Terminal;
            var now = Time.unscaledTime;
            // The terminal is read into the Notebook at most four times a second.
            if (now >= s.ReadAt)
            {
                s.ReadAt = now + 0.25f;
                Notebook.Read(t);
            }

            var key = Pad.Read(Pad.Of(s.Agent), s.Repeat);
            if (!s.Shown)
            {
                // A hidden menu waits for the first button, which only opens it and is then
                // consumed.
                if (key == Key.None) return;
                Open(s);
                key = Key.None;
            }
            else if (s.SavedLines < 0) Open(s);

            if (s.Leaving) { s.Menu.Show(""); return; }

            // Button labels come from the settings for this player's slot.
            var slot = Players.Now.NumberOf(s.Agent);
            var south = Settings.SouthOf(slot);
            var east = Settings.EastOf(slot);
            var west = Settings.WestOf(slot);
            var north = Settings.NorthOf(slot);
            // Empty items and a throwaway top serve the text-only panels.
            var items = new List<string>();
            int top = 0;

            // The terminal's own pauses and modes follow, in the terminal's states.
            if (t.IsWaitingForAnyKeyInLinePause)
            {
                if (key != Key.None)
                {
                    // Any button clears the page pause and restarts the line count.
                    t.m_command.m_linesSinceCommand = 0;
                    t.IsWaitingForAnyKeyInLinePause = false;
                }
                s.Menu.Show(TerminalMenu.Text(s.Row, "MORE", items, 0, ref top, 1, s.Width,
                    "any button: go on", "the screen is full"));
                return;
            }

            switch (t.CurrentStateName)
            {
                case TERM_State.Recording:
                    // Pick plays the recording, Back returns the terminal to Awake.
                    if (key == Key.Pick) t.ChangeState(TERM_State.PlayRecording);
                    else if (key == Key.Back) t.ChangeState(TERM_State.Awake);
                    s.Menu.Show(TerminalMenu.Text(s.Row, "RECORDING", items, 0, ref top, 1, s.Width,
                        south + " play it   " + east + " no", "this file has a recording"));
                    return;

                case TERM_State.MainMenu:
                case TERM_State.EnterPassword:
                    var code = t.CurrentStateName == TERM_State.EnterPassword;
                    var cur = t.m_currentLine ?? "";
                    var choice = TerminalWords.For(t, cur, code);
                    // Letters show when the player asked for them or when no word fits.
                    var letters = s.Letters || choice.Items.Count == 0;
                    var keys = letters ? LetterKeys : choice.Items;
                    // Example: letters mode gives "L|title|40", words give "W|typed|title|count";
                    // a new signature sends Selected and Top back to 0.
                    var signature = (letters ? "L|" : "W|" + choice.Typed + "|") + choice.Title + "|" + keys.Count;
                    if (signature != s.Signature) { s.Signature = signature; s.Selected = 0; s.Top = 0; }

                    var columns = TerminalMenu.Columns(keys, s.Width, letters ? 13 : 6);
                    // With an empty key list the selection stays at 0.
                    s.Selected = Mathf.Clamp(s.Selected, 0, Math.Max(0, keys.Count - 1));
                    switch (key)
                    {
                        case Key.Left: if (s.Selected > 0) s.Selected--; break;
                        case Key.Right: if (s.Selected < keys.Count - 1) s.Selected++; break;
                        case Key.Up: if (s.Selected >= columns) s.Selected -= columns; break;
                        // Example: 40 keys in 13 columns, Selected 35, Down gives min(39, 48) =
                        // 39, the last key.
                        case Key.Down: s.Selected = Math.Min(keys.Count - 1, s.Selected + columns); break;
                        case Key.Pick:
                            if (keys.Count > 0)
                            {
                                if (letters)
                                {
                                    // The SP key appends a space, any other key its own text.
                                    var letter = keys[s.Selected] == Space ? " " : keys[s.Selected];
                                    Write(t, cur + letter);
                                }
                                else
                                {
                                    var w = keys[s.Selected];
                                    // The partial word at the end is replaced by the pick: "ab cd"
                                    // with Typed "cd" and word "cdef" becomes "ab cdef".
                                    var line = cur.Substring(0, cur.Length - choice.Typed.Length) + w;
                                    // A word that completes a command runs at once when the
                                    // setting allows; otherwise a trailing space starts the next
                                    // word.
                                    if (Settings.RunAtPick && choice.Runs(w))
                                    {
                                        Write(t, line);
                                        Run(s);
                                    }
                                    else Write(t, line + " ");
                                }
                            }
                            break;
                        case Key.Back:
                            if (cur.Length == 0)
                            {
                                // On an empty line Back first returns from forced letters to
                                // words, and only then leaves.
                                if (s.Letters && choice.Items.Count > 0) s.Letters = false;
                                else Leave(s);
                            }
                            else if (letters) Write(t, cur.Substring(0, cur.Length - 1));
                            else if (choice.Typed.Length > 0) Write(t, cur.Substring(0, cur.Length - choice.Typed.Length));
                            else
                            {
                                // Otherwise the last whole word goes: "ab cd " trims to "ab cd",
                                // the last space is at 2, leaving "ab ".
                                var trimmed = cur.TrimEnd(' ');
                                var space = trimmed.LastIndexOf(' ');
                                Write(t, space < 0 ? "" : trimmed.Substring(0, space + 1));
                            }
                            break;
                        case Key.Enter: Run(s); break;
                        case Key.Letters: s.Letters = !s.Letters; break;
                        case Key.Earlier:
                        case Key.Later:
                            // A code has no earlier commands.
                            if (!code)
                            {
                                // StepBuffer returns null past either end of the history, and then
                                // the line is left as it is.
                                var further = t.m_command.StepBuffer(key == Key.Earlier);
                                if (further != null) Write(t, further);
                            }
                            break;
                    }

                    // Back on an empty line may have set Leaving just above.
                    if (s.Leaving) { s.Menu.Show(""); return; }

                    // The menu is drawn for the line as it stands after the button.
                    if (key != Key.None)
                    {
                        // The button may have changed the line or the state, so the choice, keys
                        // and selection are worked out again.
                        cur = t.m_currentLine ?? "";
                        code = t.CurrentStateName == TERM_State.EnterPassword;
                        choice = TerminalWords.For(t, cur, code);
                        letters = s.Letters || choice.Items.Count == 0;
                        keys = letters ? LetterKeys : choice.Items;
                        signature = (letters ? "L|" : "W|" + choice.Typed + "|") + choice.Title + "|" + keys.Count;
                        if (signature != s.Signature) { s.Signature = signature; s.Selected = 0; s.Top = 0; }
                        columns = TerminalMenu.Columns(keys, s.Width, letters ? 13 : 6);
                        s.Selected = Mathf.Clamp(s.Selected, 0, Math.Max(0, keys.Count - 1));
                    }
                    // Kept on the session so the choice and the drawn keys can be read through
                    // All.
                    s.Choice = choice;
                    s.Items = keys;
                    // Back is labelled by what it would do now: words, leave, delete or back.
                    var back = cur.Length == 0 ? (s.Letters && choice.Items.Count > 0 ? "words" : "leave")
                        : letters ? "delete" : "back";
                    string title, legend;
                    if (letters)
                    {
                        title = choice.Title.Length > 0 ? "LETTERS for " + choice.Title : "LETTERS";
                        if (choice.Items.Count > 0) title += "  (" + choice.Items.Count + " fit: " + north + ")";
                        else if (choice.Typed.Length > 0 && !s.Letters) title += "  (nothing known fits)";
                        legend = south + " type   " + east + " " + back + "   " + west + " enter"
                            + (choice.Items.Count > 0 ? "   " + north + " words" : "") + "   SP = space";
                    }
                    else
                    {
                        title = choice.Title;
                        legend = south + " pick   " + east + " " + back + "   " + west + " enter   " + north + " letters"
                            + (code ? "" : "   LB RB earlier lines");
                    }
                    s.Menu.Show(TerminalMenu.Text(s.Row, title, keys, s.Selected, ref s.Top,
                        columns, s.Width, legend, ""));
                    return;
            }

            // Any other state is shown as busy, and Back still leaves.
            if (key == Key.Back) Leave(s);
            s.Menu.Show(TerminalMenu.Text(s.Row, "BUSY", items, 0, ref top, 1, s.Width,
                east + " leave", "the terminal is working"));
        }

        // The line is capped at what the terminal takes and held as its current line.
        static void Write(LG_ComputerTerminal t, string line)
        {
            var max = LG_ComputerTerminalManager.TERMINAL_INPUT_MAX_LENGTH;
            // A maximum of zero or below is taken as no cap.
            if (max > 0 && line.Length > max) line = line.Substring(0, max);
            t.m_currentLine = line;
            // The caret goes back to the end of the new line.
            t.m_caretBlinkOffsetFromEnd = 0;
        }

        static void Run(Session s)
        {
            var t = s.Terminal;
            // Running a line always returns the grid to words.
            s.Letters = false;

            try
            {
                var state = t.CurrentState;
                var code = state?.TryCast<LG_TERM_EnterPassword>();
                if (code != null)
                {
                    // Password entry returns either way; OnReturn is called only while its input
                    // is enabled.
                    if (code.m_inputEnabled) code.OnReturn();
                    return;
                }

                var main = state?.TryCast<LG_TERM_PlayerInteracting>();
                if (main != null) { main.OnReturn(); return; }
            }
            catch (Exception e)
            {
                if (_errors++ < 5) Plugin.L.LogError("terminal " + t.PublicName +
                    ": the state's Return: " + e.Message + "; entered directly");
            }

            // Reached after an exception or when neither state cast matched; the password is sent
            // with a mask of '*' the same length as the line.
            var line = t.m_currentLine ?? "";
            if (t.CurrentStateName == TERM_State.EnterPassword)
                LG_ComputerTerminalManager.WantToSendTerminalCommand(t.SyncID,
                    TERM_Command.EnterPassword, new string('*', line.Length), line, "");
            else if (t.CurrentStateName == TERM_State.MainMenu)
                t.m_command.EvaluateInput(line);
            else return;
            // The line is cleared only after a direct entry, not in any other state.
            t.m_currentLine = "";
        }

        static void Leave(Session s)
        {
            // Leaving is set first, so the reservation predicate lets go of the terminal as it
            // exits.
            s.Leaving = true;
            s.Terminal.ExitFPSView();
        }

        [HarmonyPatch(typeof(LG_ComputerTerminal), "EnterFPSView")]
        static class Enter
        {
            /// <summary>
            /// Runs after the terminal's own EnterFPSView.
            /// </summary>
            static void Postfix(LG_ComputerTerminal __instance)
            {
                try
                {
                    // No session is made when the setting is off or no local player is
                    // interacting.
                    if (!Settings.Terminal || __instance == null) return;
                    var p = __instance.m_localInteractionSource;
                    if (p == null) return;
                    if (Sessions.TryGetValue(__instance.Pointer, out var old)) End(old);

                    // The menu shows at once if this player's pad was just used or the ShownUntil
                    // window is still open.
                    var s = new Session { Terminal = __instance, Agent = p,
                        Shown = Pad.JustUsed(Pad.Of(p)) || Time.unscaledTime < ShownUntil };
                    Sessions[__instance.Pointer] = s;
                    Plugin.L.LogInfo("terminal " + __instance.PublicName + ": entered" +
                        (s.Shown ? " by controller" : "; the menu comes with the first button of a controller"));
                }
                catch (Exception e)
                {
                    if (_errors++ < 5) Plugin.L.LogError("terminal entered: " + e);
                }
            }
        }
    }

    /// <summary>
    /// A word choice for the line as typed: Title heads the grid, Items are the fitting words,
    /// Typed is the partial word at the end of the line, and Runs tells whether a word runs a
    /// command.
    /// </summary>
    internal class Choice
    {
        public bool Code;
        public string Title = "";
        public List<string> Items = new List<string>();
        public string Typed = "";
        /// <summary>
        /// By default no word runs, so picking only adds it to the line.
        /// </summary>
        public Func<string, bool> Runs = _ => false;
    }
}
