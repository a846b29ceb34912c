// Stands in for the game's level terminals (LevelGeneration): the terminal, its states and command interpreter, the
// level's terminal items, zones and floor, the code words, and the log and reactor data the terminal words read.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using GameData;
using Il2CppInterop.Runtime.InteropTypes;
using Player;
using UnityEngine;
using Il2Cpp = Il2CppSystem.Collections.Generic;

namespace LevelGeneration
{
    public enum TERM_State { Awake, MainMenu, EnterPassword, Recording, PlayRecording }

    public enum TERM_Command
    {
        None, Help, Commands, Cls, Exit, About, Tutorial, Info, ShowList, Query, Ping, ListLogs, ReadLog, EnterPassword,
        ReactorStartup, ReactorVerify, ReactorShutdown, StartProtocol, DeactivateAlarms, OverrideLockdown,
        TerminalUplinkConnect, TerminalUplinkVerify, TerminalUplinkConfirm, TerminalCorruptedUplinkConnect,
        TerminalCorruptedUplinkVerify, TerminalCorruptedUplinkConfirm, TerminalUplinkSequentialVerify,
        ActivateBeacon, TryUnlockingDoor, LockDoor, UnlockDoor, OpenDoor, CloseDoor, InspectItem,
        WardenObjectiveSpecialCommand, WardenObjectiveGatherCommand,
        UniqueCommand1, UniqueCommand2, UniqueCommand3, UniqueCommand4, UniqueCommand5, Max
    }

    public enum eFloorInventoryObjectType { NONE, Resource, Consumable, Key, Terminal }

    public partial class LG_ComputerTerminal : MonoBehaviour
    {
        public LG_ComputerTerminal() { }
        public LG_ComputerTerminal(IntPtr pointer) : base(pointer) { }

        public string PublicName;
        public uint SyncID;
        public TMPro.TextMeshPro m_text;
        public string m_currentLine = "";
        public int m_caretBlinkOffsetFromEnd;
        public PlayerAgent m_localInteractionSource;
        public LG_ComputerTerminalCommandInterpreter m_command;
        bool _linePause;
        public AIG_CourseNode SpawnNode;
        public bool IsPasswordProtected, HasPasswordPart;
        public string m_password = "", HeldPasswordPart = "";
        public Il2Cpp.List<string> m_terminalLineHintText = new();
        public TerminalUplinkPuzzle UplinkPuzzle;
        public LG_WardenObjective_Reactor ConnectedReactor;
        public readonly Il2Cpp.Dictionary<string, TerminalLogFileData> m_localLogs = new();
        public readonly HashSet<string> m_hiddenLogs = new();
        public readonly HashSet<TERM_Command> m_hiddenCommands = new();

        public TERM_State CurrentStateName { get; private set; }
        public LG_TERM_State CurrentState { get; private set; }

        public void ChangeState(TERM_State state)
        {
            CurrentStateName = state;
            CurrentState = state switch
            {
                TERM_State.MainMenu => new LG_TERM_PlayerInteracting(),
                TERM_State.EnterPassword => new LG_TERM_EnterPassword(),
                _ => new LG_TERM_State()
            };
            CurrentState.m_terminal = this;
            if (state == TERM_State.EnterPassword) foreach (var hint in m_terminalLineHintText) m_command.AddOutput(hint);
        }

        // The local player takes the terminal: a locked one asks for its password first
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void EnterFPSView()
        {
            m_localInteractionSource = PlayerManager.GetLocalPlayerAgent();
            FocusStateManager.ChangeState(eFocusState.ComputerTerminal);
            ChangeState(IsPasswordProtected ? TERM_State.EnterPassword : TERM_State.MainMenu);
        }

        public void ExitFPSView()
        {
            m_localInteractionSource = null;
            m_currentLine = "";
            FocusStateManager.ChangeState(eFocusState.FPS);
            ChangeState(TERM_State.Awake);
        }

        public Il2Cpp.Dictionary<string, TerminalLogFileData> GetLocalLogs() => m_localLogs;
        public bool IsLogVisible(string name) => m_localLogs.ContainsKey(name) && !m_hiddenLogs.Contains(name);
        public bool CommandIsHidden(TERM_Command c) => m_hiddenCommands.Contains(c);

        // Lines held back by the line pause go on once it is over
        public bool IsWaitingForAnyKeyInLinePause
        {
            get => _linePause;
            set { _linePause = value; if (!value) m_command?.GoOn(); }
        }
    }

    public partial class LG_TERM_State : Il2CppObjectBase
    {
        public LG_ComputerTerminal m_terminal;
        public virtual void OnReturn() { }

        // The typed line, taken off the input line
        protected string TakeLine()
        {
            var line = m_terminal.m_currentLine ?? "";
            m_terminal.m_currentLine = "";
            return line;
        }
    }

    public partial class LG_TERM_PlayerInteracting : LG_TERM_State
    {
        public override void OnReturn() => m_terminal.m_command.EvaluateInput(TakeLine());
    }

    public partial class LG_TERM_EnterPassword : LG_TERM_State
    {
        public bool m_inputEnabled = true;

        public override void OnReturn()
        {
            var line = TakeLine();
            LG_ComputerTerminalManager.WantToSendTerminalCommand(m_terminal.SyncID, TERM_Command.EnterPassword,
                new string('*', line.Length), line, "");
        }
    }

    public partial class LG_ComputerTerminalCommandInterpreter : Il2CppObjectBase
    {
        public LG_ComputerTerminal m_terminal;
        public int m_maxLines = 20, m_maxLineLength = 60, m_linesSinceCommand;
        public Il2Cpp.List<string> m_screenBuffer = new();
        public readonly Dictionary<TERM_Command, string> m_commandNames = new();
        public static readonly HashSet<TERM_Command> AlwaysHidden = new();
        readonly List<string> _earlier = new();
        readonly Queue<string> _held = new();
        int _step;

        public void AddCommand(TERM_Command c, string name) => m_commandNames[c] = name;
        public bool HasRegisteredCommand(TERM_Command c) => m_commandNames.ContainsKey(c);
        public bool TryGetCommandName(TERM_Command c, ref string name) => m_commandNames.TryGetValue(c, out name);
        public static bool CommandIsAlwaysHidden(TERM_Command c) => AlwaysHidden.Contains(c);
        public int GetMaxLineLength() => m_maxLineLength;
        public string GetLocalizedFloorItemType(eFloorInventoryObjectType kind) => kind.ToString().ToUpperInvariant();

        // A screenful of lines since the command: the rest waits for any key
        public void AddOutput(string line)
        {
            _held.Enqueue(line);
            GoOn();
        }

        public void GoOn()
        {
            while (!m_terminal.IsWaitingForAnyKeyInLinePause && _held.Count > 0)
            {
                if (m_linesSinceCommand >= m_maxLines - 1) { m_terminal.IsWaitingForAnyKeyInLinePause = true; break; }
                m_linesSinceCommand++;
                m_screenBuffer.Add(_held.Dequeue());
            }
        }

        // The lines entered before, from the latest back; null past either end
        public string StepBuffer(bool earlier)
        {
            int to = _step + (earlier ? -1 : 1);
            if (to < 0 || to >= _earlier.Count) return null;
            _step = to;
            return _earlier[to];
        }

        public void EvaluateInput(string line)
        {
            m_linesSinceCommand = 0;
            var w = (line ?? "").Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (w.Length == 0) return;
            _earlier.Remove(line.Trim());
            _earlier.Add(line.Trim());
            _step = _earlier.Count;
            AddOutput("> " + line.Trim());
            var c = m_commandNames.FirstOrDefault(x => x.Value.Equals(w[0], StringComparison.OrdinalIgnoreCase));
            if (c.Value == null) { AddOutput($"'{w[0]}' is not a command; HELP lists them"); return; }
            ReceiveCommand(c.Key, line, w.Length > 1 ? w[1] : "", w.Length > 2 ? w[2] : "");
        }

        // What each command does, plainly
        public void ReceiveCommand(TERM_Command c, string line, string p1, string p2)
        {
            var t = m_terminal;
            var items = LG_LevelInteractionManager.GetAllTerminalInterfaces();
            items.TryGetValue(p1.ToUpperInvariant(), out var item);
            switch (c)
            {
                case TERM_Command.ShowList:
                    var shown = items.Values.Select(Describe)
                        .Where(d => d.Contains(p1, StringComparison.OrdinalIgnoreCase) && d.Contains(p2, StringComparison.OrdinalIgnoreCase)).ToList();
                    shown.ForEach(AddOutput);
                    if (shown.Count == 0) AddOutput("no item holds " + (p1 + " " + p2).Trim());
                    break;
                case TERM_Command.Query:
                case TERM_Command.Ping:
                    AddOutput(item == null ? $"no item {p1}" : c == TERM_Command.Ping ? $"{item.TerminalItemKey} answers from {item.FloorItemLocation}" : Describe(item));
                    break;
                case TERM_Command.ListLogs:
                    foreach (var log in t.m_localLogs.Keys) if (t.IsLogVisible(log)) AddOutput(log);
                    break;
                case TERM_Command.ReadLog:
                    var name = t.m_localLogs.Keys.FirstOrDefault(k => k.Equals(p1, StringComparison.OrdinalIgnoreCase) && t.IsLogVisible(k));
                    if (name == null) AddOutput($"no log {p1}");
                    else foreach (var l in t.m_localLogs[name].FileContent.Split('\n')) AddOutput(l);
                    break;
                case TERM_Command.Help:
                case TERM_Command.Commands:
                    foreach (var n in m_commandNames) if (!t.CommandIsHidden(n.Key) && !CommandIsAlwaysHidden(n.Key)) AddOutput(n.Value);
                    break;
                case TERM_Command.Cls: m_screenBuffer.Clear(); break;
                case TERM_Command.Exit: t.ExitFPSView(); break;
                case TERM_Command.TerminalUplinkConnect:
                    // In this stub, connecting only compares the typed address with the puzzle's
                    // and prints a line, while the game's command goes on to start the uplink's
                    // rounds of codes.
                    AddOutput(t.UplinkPuzzle != null && t.UplinkPuzzle.TerminalUplinkIP == p1 ? $"uplink to {p1} established" : $"no uplink at {p1}");
                    break;
                case TERM_Command.EnterPassword:
                    if (!t.IsPasswordProtected) break;
                    if (!string.Equals(p1, t.m_password, StringComparison.OrdinalIgnoreCase)) { AddOutput("wrong password"); break; }
                    t.IsPasswordProtected = false;
                    AddOutput("password accepted");
                    t.ChangeState(TERM_State.MainMenu);
                    break;
                // Every command not handled above only prints a line in this stub, while in the
                // game commands such as the reactor and door ones act on the level.
                default: AddOutput($"{m_commandNames[c]}: nothing to do here"); break;
            }
        }

        static string Describe(iTerminalItem i) => $"{i.TerminalItemKey}  {i.FloorItemType.ToString().ToUpperInvariant()}  {i.FloorItemLocation}";
    }

    public static partial class LG_ComputerTerminalManager
    {
        public static int TERMINAL_INPUT_MAX_LENGTH = 80;
        public static readonly Dictionary<uint, LG_ComputerTerminal> Terminals = new();
        public static readonly Il2Cpp.HashSet<string> AutoCompleteKeywords = new();

        public static Il2Cpp.HashSet<string> GetAutoCompleteKeywords() => AutoCompleteKeywords;

        // Here the network is this one machine: the command reaches the terminal at once
        public static void WantToSendTerminalCommand(uint syncId, TERM_Command c, string input, string p1, string p2)
        {
            if (Terminals.TryGetValue(syncId, out var t)) t.m_command.ReceiveCommand(c, input, p1, p2);
        }
    }

    public interface iTerminalItem
    {
        string TerminalItemKey { get; }
        eFloorInventoryObjectType FloorItemType { get; }
        string FloorItemLocation { get; }
    }

    public partial class LG_GenericTerminalItem : Il2CppObjectBase, iTerminalItem
    {
        public string TerminalItemKey { get; set; }
        public eFloorInventoryObjectType FloorItemType { get; set; }
        public string FloorItemLocation { get; set; }
    }

    public static partial class LG_LevelInteractionManager
    {
        public static readonly Il2Cpp.Dictionary<string, iTerminalItem> TerminalItems = new();
        public static Il2Cpp.Dictionary<string, iTerminalItem> GetAllTerminalInterfaces() => TerminalItems;
    }

    public partial class LG_Zone : Il2CppObjectBase { public int Alias; }
    public partial class AIG_CourseNode : Il2CppObjectBase { public LG_Zone m_zone; }
    public partial class LG_Floor : Il2CppObjectBase { public Il2Cpp.List<LG_Zone> allZones = new(); }
    public static partial class Builder { public static LG_Floor CurrentFloor; }
    public static partial class SerialGenerator { public static string[] m_codeWords; }

    public partial class TerminalUplinkPuzzle : Il2CppObjectBase
    {
        public string TerminalUplinkIP;
        public TerminalUplinkPuzzleRound CurrentRound;
    }

    public partial class TerminalUplinkPuzzleRound : Il2CppObjectBase
    {
        public bool ShowGui;
        public string[] Codes;
        public string CorrectPrefix, CorrectCode;
    }

    public enum eReactorStatus { Inactive_Idle, Startup_waitForVerify, Shutdown_waitForVerify }
    public partial struct pReactorState { public eReactorStatus status; }

    public partial class LG_WardenObjective_Reactor : Il2CppObjectBase
    {
        public ReactorWaveData m_currentWaveData;
        public pReactorState m_currentState;
        public string CurrentStateOverrideCode;
    }
}

namespace GameData
{
    public partial class TerminalLogFileData : Il2CppObjectBase { public string FileContent = ""; }
    public partial class ReactorWaveData : Il2CppObjectBase { public bool HasVerificationTerminal; }
}
