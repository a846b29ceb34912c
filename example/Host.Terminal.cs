// The level's terminals as the game makes them (TERMINAL_1 open with logs, TERMINAL_2 locked by a password whose part is
// in TERMINAL_1's key log), and the player using them: terminal [N], leave, show terminal.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using BetterTerminal;
using GameData;
using LevelGeneration;
using UnityEngine;

namespace Example;

public partial class Host
{
    /// <summary>
    /// Index plus one is the number the terminal command takes for a terminal.
    /// </summary>
    readonly List<LG_ComputerTerminal> _terminals = new();
    /// <summary>
    /// Stays set after leave, so show terminal shows the last terminal used; cleared when a new
    /// level is built.
    /// </summary>
    LG_ComputerTerminal _used;

    /// <summary>
    /// Every terminal gets all of these, each command under the word typed for it.
    /// </summary>
    static readonly (TERM_Command, string)[] TermCommands =
    {
        (TERM_Command.Help, "HELP"), (TERM_Command.ShowList, "LIST"), (TERM_Command.Query, "QUERY"), (TERM_Command.Ping, "PING"),
        (TERM_Command.ListLogs, "LOGS"), (TERM_Command.ReadLog, "READ"), (TERM_Command.Cls, "CLS"), (TERM_Command.Exit, "EXIT"),
        (TERM_Command.TerminalUplinkConnect, "UPLINK_CONNECT"),
    };

    partial void LevelTerminals()
    {
        // What the last level left, here and in the game's static managers, is cleared first, so a
        // second level command doesn't keep the first's terminals, items or keywords.
        foreach (var old in _terminals) UnityEngine.Object.Destroy(old.gameObject);
        _terminals.Clear();
        _used = null;
        LG_ComputerTerminalManager.Terminals.Clear();
        LG_LevelInteractionManager.TerminalItems.Clear();
        LG_ComputerTerminalManager.AutoCompleteKeywords.Clear();
        SerialGenerator.m_codeWords = new[] { "anvil", "canto", "cargo", "delta", "ember", "flint" };
        // Zone aliases become names such as ZONE_12 in the items' locations and the terminals'
        // greetings.
        var zones = new[] { new LG_Zone { Alias = 12 }, new LG_Zone { Alias = 13 } };
        Builder.CurrentFloor = new LG_Floor();
        Builder.CurrentFloor.allZones.AddRange(zones);
        // Floor items share one table, keyed by name, with the terminals, which MakeTerminal adds
        // under their public names.
        Item("AMMOPACK_204", eFloorInventoryObjectType.Resource, zones[0]);
        Item("GLOWSTICK_316", eFloorInventoryObjectType.Consumable, zones[0]);
        Item("MEDIPACK_872", eFloorInventoryObjectType.Resource, zones[1]);
        Item("KEY_RED_331", eFloorInventoryObjectType.Key, zones[1]);
        foreach (var kw in new[] { "ammopack", "medipack", "glowstick", "key" }) LG_ComputerTerminalManager.AutoCompleteKeywords.Add(kw);

        var one = MakeTerminal(1, zones[0]);
        one.HasPasswordPart = true;
        // The part held here is the text KEY_0427.LOG gives, and TERMINAL_2's hint lines point to
        // that log.
        one.HeldPasswordPart = "CA_GO";
        one.UplinkPuzzle = new TerminalUplinkPuzzle { TerminalUplinkIP = "10.0.12.7" };
        one.m_localLogs["ARRIVALS.LOG"] = new TerminalLogFileData { FileContent = "Shift 3 came in through ZONE_13.\nSupplies: MEDIPACK_872." };
        one.m_localLogs["KEY_0427.LOG"] = new TerminalLogFileData { FileContent = "For TERMINAL_2, its password's part:\nCA_GO" };
        one.m_localLogs["SHIFT_NOTES.LOG"] = new TerminalLogFileData { FileContent = "Nothing to note." };

        var two = MakeTerminal(2, zones[1]);
        two.IsPasswordProtected = true;
        two.m_password = "CARGO";
        two.m_terminalLineHintText.Add("This terminal is locked: ENTER its password.");
        two.m_terminalLineHintText.Add("The password's part is in a key log on TERMINAL_1.");
    }

    LG_ComputerTerminal MakeTerminal(int n, LG_Zone zone)
    {
        var go = new GameObject("Terminal " + n);
        var screen = Child(go.transform, "Screen");
        // The text component sits on the Screen child, not on the terminal's own object;
        // ShowTerminal takes any other text under the terminal as its menu.
        var t = go.AddComponent<LG_ComputerTerminal>();
        t.m_text = screen.AddComponent<TMPro.TextMeshPro>();
        t.PublicName = "TERMINAL_" + n;
        // SyncID is 101 for TERMINAL_1 and 102 for TERMINAL_2; it keys the terminal manager and
        // the reservation check in ShowTerminal.
        t.SyncID = (uint)(100 + n);
        t.SpawnNode = new AIG_CourseNode { m_zone = zone };
        t.m_command = new LG_ComputerTerminalCommandInterpreter { m_terminal = t };
        // Commands are added before the terminal wakes and prints its greeting.
        foreach (var (c, name) in TermCommands) t.m_command.AddCommand(c, name);
        t.ChangeState(TERM_State.Awake);
        t.m_command.AddOutput(t.PublicName + " in ZONE_" + zone.Alias + ". HELP lists the commands.");
        LG_ComputerTerminalManager.Terminals[t.SyncID] = t;
        Item(t.PublicName, eFloorInventoryObjectType.Terminal, zone);
        _terminals.Add(t);
        return t;
    }

    /// <summary>
    /// A repeated key replaces the earlier item.
    /// </summary>
    static void Item(string key, eFloorInventoryObjectType kind, LG_Zone zone) =>
        LG_LevelInteractionManager.TerminalItems[key] = new LG_GenericTerminalItem
            { TerminalItemKey = key, FloorItemType = kind, FloorItemLocation = "ZONE_" + zone.Alias };

    partial void TerminalCommand(string[] w, ref bool done)
    {
        bool show = w.Length == 2 && w[0] == "show" && w[1] == "terminal";
        // Other words return with done untouched for another handler.
        if (w[0] != "terminal" && w[0] != "leave" && !show) return;
        done = true;
        if (_terminals.Count == 0) { Say("no level: no terminals"); return; }
        // Shows the terminal in use or last used, else the first.
        if (show) { ShowTerminal(_used ?? _terminals[0]); return; }
        // A terminal in use is left before anything else, so "terminal 2" while at TERMINAL_1
        // first exits it; a non-null interaction source marks it as in use.
        if (_used != null && _used.m_localInteractionSource != null)
        {
            Say("the player leaves " + _used.PublicName);
            _used.ExitFPSView();
            Frames(1);
        }
        else if (w[0] == "leave") Say("the player uses no terminal");
        if (w[0] == "leave") return;
        // A missing or non-numeric number means terminal 1; "terminal 3" with two terminals is
        // refused.
        int n = w.Length > 1 && int.TryParse(w[1], out var k) ? k : 1;
        if (n < 1 || n > _terminals.Count) { Say("no terminal " + n); return; }
        _used = _terminals[n - 1];
        Say("the player uses " + _used.PublicName);
        _used.EnterFPSView();
        Frames(1);
    }

    /// <summary>
    /// Strips rich-text tags from the menu text before it is printed.
    /// </summary>
    static readonly Regex Tags = new("<[^>]*>");

    void ShowTerminal(LG_ComputerTerminal t)
    {
        var ci = t.m_command;
        // Only the last m_maxLines lines are shown: 30 buffered lines with a maximum of 20 skip
        // the first 10, and Math.Max keeps the skip at 0 when fewer are buffered.
        var lines = ci.m_screenBuffer.Skip(Math.Max(0, ci.m_screenBuffer.Count - ci.m_maxLines)).ToList();
        Say($"{t.PublicName} ({t.CurrentStateName}{(t.IsWaitingForAnyKeyInLinePause ? ", waiting for a key" : "")}), " +
            $"the screen's lines {ci.m_maxLines}, used by {(t.m_localInteractionSource != null ? "the player" : "nobody")}:");
        foreach (var l in lines) Say("  | " + l);
        // The line being typed, with an underscore for the cursor.
        Say("  > " + t.m_currentLine + "_");
        var menu = t.m_text.transform.parent.GetComponentsInChildren<TMPro.TextMeshPro>().FirstOrDefault(m => m != t.m_text);
        if (menu == null) Say("  no menu");
        else foreach (var l in Tags.Replace(menu.text, "").Split('\n').Where(l => l.Length > 0)) Say("  # " + l);
        // A reserved SyncID reads as off, an unreserved one as free.
        Say($"BetterTerminal's registry holds {t.PublicName} {(TerminalInputReservationRegistry.IsReserved(t.SyncID) ? "off" : "free")}");
    }
}
