/*
 * Builds the words offered as choices while a line is typed on a game terminal. For reads the line
 * and fills a Choice. In password mode the words come from Notebook. Otherwise the words before
 * the last space decide the list: with none, it offers the terminal's commands from Commands;
 * after a known command name, After offers that command's next word. The words are then cleaned to
 * upper case, repeats are dropped, and Narrow filters them by the typed fragment. Command lists
 * and the other word lists are cached per terminal for half a second, and each cache is emptied
 * once it grows past a limit.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Il2CppInterop.Runtime;
using UnityEngine;
using GameData;
using LevelGeneration;

namespace PadAssist;

/// <summary>The words a terminal would answer to right now - the commands it knows, the
/// file, the filter, the item, the address, the code - offered as a choice for the
/// line being typed.</summary>
internal static class TerminalWords
{
	/// <summary>
	/// Counts caught exceptions from For and Filters. Only the first five are logged, so a failure
	/// that repeats every frame does not flood the log.
	/// </summary>
	private static int _errors;

	/// <summary>
	/// Removes rich-text tags, from each '&lt;' to the next '&gt;'.
	/// </summary>
	private static readonly Regex Tags = new Regex("<[^>]*>");
	/// <summary>
	/// Matches anything but A-Z, digits, '_', '.' and '-'. Clean upper-cases first, so no letters
	/// are lost, but spaces are: "Key-1 &lt;b&gt;x&lt;/b&gt;" becomes "KEY-1X".
	/// </summary>
	private static readonly Regex Other = new Regex("[^A-Z0-9_\\.\\-]");

	// The commands that take nothing after their name: picking one of these runs it.
	private static readonly HashSet<TERM_Command> Alone = new HashSet<TERM_Command>
	{
		TERM_Command.Help, TERM_Command.Commands, TERM_Command.Cls, TERM_Command.Exit, TERM_Command.About,
		TERM_Command.ListLogs, TERM_Command.ReactorStartup, TERM_Command.ReactorShutdown,
		TERM_Command.TerminalUplinkConfirm, TERM_Command.StartProtocol, TERM_Command.Info,
		TERM_Command.DeactivateAlarms, TERM_Command.OverrideLockdown,
		TERM_Command.WardenObjectiveSpecialCommand, TERM_Command.WardenObjectiveGatherCommand,
		TERM_Command.UniqueCommand1, TERM_Command.UniqueCommand2, TERM_Command.UniqueCommand3,
		TERM_Command.UniqueCommand4, TERM_Command.UniqueCommand5,
	};

	// Upper case, without tags and without any character the terminal does not take.
	private static string Clean(string w)
		=> Other.Replace(Tags.Replace(w ?? "", "").ToUpperInvariant(), "");

	// The order commands are offered in: the lower rank first.
	private static int Rank(TERM_Command c)
	{
		// Objective and unique commands come first (0), then reactor, uplink and protocol commands
		// (1), then LIST, QUERY, PING, LOGS and READ (2 to 6). Unlisted commands rank 7 and
		// help-like ones rank 9. Commands moves READ to -1 while a key log waits on the terminal.
		switch (c)
		{
			case TERM_Command.WardenObjectiveSpecialCommand: case TERM_Command.WardenObjectiveGatherCommand:
			case TERM_Command.UniqueCommand1: case TERM_Command.UniqueCommand2: case TERM_Command.UniqueCommand3:
			case TERM_Command.UniqueCommand4: case TERM_Command.UniqueCommand5:
				return 0;
			case TERM_Command.DeactivateAlarms: case TERM_Command.OverrideLockdown: case TERM_Command.StartProtocol:
			case TERM_Command.ReactorStartup: case TERM_Command.ReactorVerify: case TERM_Command.ReactorShutdown:
			case TERM_Command.TerminalUplinkConnect: case TERM_Command.TerminalUplinkVerify:
			case TERM_Command.TerminalUplinkConfirm: case TERM_Command.TerminalCorruptedUplinkConnect:
			case TERM_Command.TerminalCorruptedUplinkVerify: case TERM_Command.TerminalCorruptedUplinkConfirm:
			case TERM_Command.TerminalUplinkSequentialVerify:
				return 1;
			case TERM_Command.ShowList:
				return 2;
			case TERM_Command.Query:
				return 3;
			case TERM_Command.Ping:
				return 4;
			case TERM_Command.ListLogs:
				return 5;
			case TERM_Command.ReadLog:
				return 6;
			case TERM_Command.Help: case TERM_Command.Commands: case TERM_Command.Cls:
			case TERM_Command.Exit: case TERM_Command.Tutorial: case TERM_Command.About:
				return 9;
			default:
				return 7;
		}
	}

	/// <summary>
	/// Always returns a Choice, even after an exception, so it may be only partly filled. A null
	/// line counts as empty.
	/// </summary>
	public static Choice For(LG_ComputerTerminal t, string line, bool password)
	{
		if (line == null) line = "";
		Choice c = new Choice();
		try
		{
			if (password)
			{
				// The title shows the noted part with '-' written as '_'. It then adds either the
				// names joined from waits or, if there is neither part nor wait, a hint.
				string station = Notebook.NameOf(t), part = Notebook.Known(station, out List<string> waits);
				c.Title = "PASSWORD";
				if (part.Length > 0) c.Title += "  " + part.Replace('-', '_');
				if (waits.Count > 0) c.Title += "   to read: the key log on " + string.Join(", ", waits);
				else if (part.Length == 0) c.Title += "   its parts: READ the key logs on the terminals named above";
				// In password mode the whole line, spaces included, is the typed word. The early
				// return skips the cleaning and Narrow below.
				c.Typed = line;
				c.Code = true;
				c.Runs = _ => true;
				c.Items = Notebook.Password(station, line);
				return c;
			}
			// For "READ KEY", Typed is "KEY" and before is ["READ"]. For "LIST ", Typed is "" and
			// before is ["LIST"]. For a line of spaces only, before is empty, so commands are
			// offered.
			int cut = line.LastIndexOf(' ');
			c.Typed = cut < 0 ? line : line.Substring(cut + 1);
			string[] before = cut < 0 ? Array.Empty<string>() : line.Substring(0, cut).Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
			if (before.Length == 0)
			{
				List<(string, TERM_Command)> commands = Commands(t);
				c.Title = "COMMAND";
				string name = Notebook.NameOf(t);
				if (KeyWaits(name)) c.Title += "   a password's key is in this terminal's logs: READ it";
				else if (Notebook.PartAt.TryGetValue(name, out string part)) c.Title += "   password part noted: " + part.Replace('-', '_');
				foreach (var (w, _) in commands) c.Items.Add(w);
				// Picking a command runs it only if it takes no word after its name (Alone).
				// Otherwise the line waits for its next word.
				c.Runs = w => commands.Exists(x => x.Item1 == w && Alone.Contains(x.Item2));
			}
			else After(t, c, before);
			// Keeps the first place of each cleaned word and drops words that clean to nothing.
			List<string> seen = new List<string>();
			foreach (string word in c.Items)
			{
				string w = Clean(word);
				if (w.Length > 0 && !seen.Contains(w)) seen.Add(w);
			}
			c.Items = seen;
			Narrow(c);
		}
		catch (Exception e) { if (_errors++ < 5) Plugin.L.LogError($"terminal words for '{line}': {e}"); }
		return c;
	}

	// The next word of a command that takes one: the file, the filter, the item, the
	// address or the code.
	private static void After(LG_ComputerTerminal t, Choice c, string[] before)
	{
		// The first word is matched against the terminal's command names, ignoring case. If it is
		// unknown, c is left as For made it.
		List<(string, TERM_Command)> cmds = Commands(t);
		int index = cmds.FindIndex(x => x.Item1.Equals(before[0], StringComparison.OrdinalIgnoreCase));
		if (index < 0) return; // a name the terminal's own list does not know
		TERM_Command cmd = cmds[index].Item2;
		// Most commands offer words only for their first argument, that is, when place is 1.
		int place = before.Length; // words already on the line
		switch (cmd)
		{
			case TERM_Command.ReadLog:
				if (place != 1) break;
				c.Title = "READ: which file";
				// Kept returns a shared cached list. It is copied here so later changes to c.Items
				// do not alter the cache.
				c.Items = new List<string>(Kept("logs", t, () => Logs(t)));
				c.Runs = _ => true;
				break;
			case TERM_Command.ShowList:
				// LIST takes up to two filter words. Running on a pick happens only for the second
				// word: with "LIST ZONE_4 ", place is 2, so picking runs the line.
				if (place > 2) break;
				c.Title = place == 1 ? "LIST: only what holds this word (enter: everything)" : "LIST: and this word";
				c.Items = new List<string>(Kept("filters", t, () => Filters(t)));
				// Drops filters already typed on the line, compared without case, so "LIST zone_4
				// " does not offer ZONE_4 again.
				c.Items.RemoveAll(w => Array.Exists(before, b => b.Equals(w, StringComparison.OrdinalIgnoreCase)));
				c.Runs = _ => place == 2;
				break;
			case TERM_Command.ActivateBeacon: case TERM_Command.TryUnlockingDoor: case TERM_Command.LockDoor:
			case TERM_Command.UnlockDoor: case TERM_Command.OpenDoor: case TERM_Command.CloseDoor:
			case TERM_Command.InspectItem: case TERM_Command.Query: case TERM_Command.Ping:
				if (place != 1) break;
				c.Title = before[0] + ": which item (those seen on a screen; LIST shows them)";
				c.Items = new List<string>(Kept("items", t, Items));
				c.Runs = _ => true;
				break;
			case TERM_Command.TerminalUplinkConnect: case TERM_Command.TerminalCorruptedUplinkConnect:
				if (place != 1) break;
				c.Title = before[0] + ": which address";
				// The terminal's own address leads, the known addresses follow.
				TerminalUplinkPuzzle puzzle = t.UplinkPuzzle;
				// The address is added as given; the cleaning in For upper-cases it and strips
				// other characters later.
				if (puzzle != null && !string.IsNullOrEmpty(puzzle.TerminalUplinkIP)) c.Items.Add(puzzle.TerminalUplinkIP);
				foreach (string ip in Notebook.Addresses) if (!c.Items.Contains(ip)) c.Items.Add(ip);
				c.Runs = _ => true;
				break;
			case TERM_Command.TerminalUplinkVerify: case TERM_Command.TerminalCorruptedUplinkVerify:
			case TERM_Command.TerminalUplinkSequentialVerify:
				if (place != 1) break;
				c.Title = before[0] + ": which code";
				c.Code = true;
				TerminalUplinkPuzzleRound round = t.UplinkPuzzle?.CurrentRound;
				if (round != null && round.ShowGui && round.Codes != null)
				{
					// The code for the prefix asked on the terminal's screen goes first.
					string asked = round.CorrectPrefix, answer = round.CorrectCode;
					// The correct answer leads only when its prefix is on the terminal's screen.
					// That check is cached under "asked" per terminal, not per prefix. For up to
					// half a second the cache can hold an older prefix, and then Contains finds
					// nothing.
					if (!string.IsNullOrEmpty(asked) && !string.IsNullOrEmpty(answer) && Kept("asked", t, () => OnScreen(t, asked) ? new List<string> { asked } : new()).Contains(asked))
					{
						c.Items.Add(answer.ToUpperInvariant());
						c.Title = before[0] + ": the code for " + asked + " first (the HUD lists them)";
					}
					foreach (string code in round.Codes) if (!string.IsNullOrEmpty(code) && !c.Items.Contains(code.ToUpperInvariant())) c.Items.Add(code.ToUpperInvariant());
				}
				// Codes that Notebook gives for the typed fragment follow the round's codes, with
				// no repeats.
				foreach (string code in Notebook.Codes(c.Typed)) if (!c.Items.Contains(code)) c.Items.Add(code);
				c.Runs = _ => true;
				break;
			case TERM_Command.ReactorVerify:
				if (place != 1) break;
				c.Title = before[0] + ": which code";
				c.Code = true;
				LG_WardenObjective_Reactor reactor = t.ConnectedReactor;
				// With no connected reactor, the status counts as Inactive_Idle and waveData is
				// null. Neither branch below runs, so only the noted codes are offered.
				ReactorWaveData waveData = reactor != null ? reactor.m_currentWaveData : null;
				eReactorStatus status = reactor != null ? reactor.m_currentState.status : eReactorStatus.Inactive_Idle;
				// The code stands in the reactor once it waits for it.
				bool asking = status == eReactorStatus.Startup_waitForVerify || status == eReactorStatus.Shutdown_waitForVerify;
				// With no verification terminal, the reactor's own override code is offered while
				// it waits for verification. Otherwise the title says where the code is.
				if (waveData != null && !waveData.HasVerificationTerminal)
				{
					if (asking && !string.IsNullOrEmpty(reactor.CurrentStateOverrideCode)) c.Items.Add(reactor.CurrentStateOverrideCode.ToUpperInvariant());
					else if (!asking) c.Title = before[0] + ": the code stands here once the reactor asks for it (wait on this line)";
				}
				else if (waveData != null)
					c.Title = before[0] + ": the code is in a log on another terminal (the HUD names it)";
				foreach (string code in Notebook.Codes(c.Typed)) if (!c.Items.Contains(code)) c.Items.Add(code);
				c.Runs = _ => true;
				break;
		}
	}

	// The candidates that begin with what the player has typed, then the ones that hold it.
	private static void Narrow(Choice c)
	{
		// An empty fragment keeps every word. With "LO", the words [READ, LOGS, CLOSE, LOCK]
		// become [LOGS, LOCK, CLOSE]. Each group keeps its input order.
		if (c.Typed.Length == 0) return;
		List<string> begin = c.Items.FindAll(w => w.StartsWith(c.Typed, StringComparison.OrdinalIgnoreCase));
		List<string> within = c.Items.FindAll(w => !begin.Contains(w) && w.IndexOf(c.Typed, StringComparison.OrdinalIgnoreCase) >= 0);
		begin.AddRange(within);
		c.Items = begin;
	}

	// A list per terminal, kept for half a second.
	private static readonly Dictionary<(string, nint), (float At, List<string> Words)> Lists = new();

	/// <summary>
	/// Entries are keyed by kind and terminal pointer. They are timed with unscaled time, so a
	/// pause or slowed time does not stretch the half second. Past 64 entries the whole cache is
	/// cleared before the new entry is stored.
	/// </summary>
	private static List<string> Kept(string what, LG_ComputerTerminal t, Func<List<string>> ask)
	{
		float now = Time.unscaledTime;
		if (Lists.TryGetValue((what, t.Pointer), out var had) && now - had.At < .5f) return had.Words;
		List<string> words = ask();
		if (Lists.Count > 64) Lists.Clear();
		Lists[(what, t.Pointer)] = (now, words);
		return words;
	}

	// The terminal's own command list: registered and not hidden, sorted by rank and
	// name, READ first while a key log waits on this terminal. Kept for half a second.
	private static readonly Dictionary<nint, (float At, List<(string, TERM_Command)> Commands)> CommandLists = new();

	/// <summary>
	/// Walks every enum value except None and Max. It keeps registered, visible commands that have
	/// a non-blank name, upper-cased. The returned list is the cached one, so callers must not
	/// change it. A terminal without an interpreter gets an empty list, which is not cached.
	/// </summary>
	public static List<(string, TERM_Command)> Commands(LG_ComputerTerminal t)
	{
		float now = Time.unscaledTime;
		if (CommandLists.TryGetValue(t.Pointer, out var had) && now - had.At < .5f) return had.Commands;
		List<(string, TERM_Command)> found = new List<(string, TERM_Command)>();
		LG_ComputerTerminalCommandInterpreter interpreter = t.m_command;
		if (interpreter == null) return found;
		string word = null;
		foreach (TERM_Command c in Enum.GetValues(typeof(TERM_Command)))
		{
			if (c == TERM_Command.None || c == TERM_Command.Max) continue;
			if (!interpreter.HasRegisteredCommand(c)) continue;
			if (LG_ComputerTerminalCommandInterpreter.CommandIsAlwaysHidden(c) || t.CommandIsHidden(c)) continue;
			if (interpreter.TryGetCommandName(c, ref word) && !string.IsNullOrWhiteSpace(word)) found.Add((word.ToUpperInvariant(), c));
		}
		bool keyWaits = KeyWaits(Notebook.NameOf(t));
		found.Sort((a, b) =>
		{
			// Ties in rank are ordered by name, ordinally.
			int ra = keyWaits && a.Item2 == TERM_Command.ReadLog ? -1 : Rank(a.Item2), rb = keyWaits && b.Item2 == TERM_Command.ReadLog ? -1 : Rank(b.Item2);
			return ra == rb ? string.CompareOrdinal(a.Item1, b.Item1) : ra.CompareTo(rb);
		});
		if (CommandLists.Count > 32) CommandLists.Clear();
		CommandLists[t.Pointer] = (now, found);
		return found;
	}

	// The terminal's visible log files, the keys first.
	private static List<string> Logs(LG_ComputerTerminal t)
	{
		List<string> found = new List<string>();
		// Collects the visible log names in upper case, keeping only non-empty ones.
		Il2CppSystem.Collections.Generic.Dictionary<string, TerminalLogFileData> logs = t.GetLocalLogs();
		if (logs == null) return found;
		var walk = logs.GetEnumerator();
		while (walk.MoveNext())
		{
			var log = walk.Current;
			if (!string.IsNullOrEmpty(log.Key) && t.IsLogVisible(log.Key)) found.Add(log.Key.ToUpperInvariant());
		}
		// Names starting with "KEY" come before all others, and each group is sorted ordinally:
		// [README, KEY_A, LOG2] becomes [KEY_A, LOG2, README].
		found.Sort((a, b) => a.StartsWith("KEY") == b.StartsWith("KEY") ? string.CompareOrdinal(a, b) : a.StartsWith("KEY") ? -1 : 1);
		return found;
	}

	// Whether a password key is still to be read on this terminal.
	private static bool KeyWaits(string terminal)
	{
		// A terminal stops counting once a part is noted for it. Until then, it counts if any list
		// in KeysOf names it.
		if (Notebook.PartAt.ContainsKey(terminal)) return false;
		foreach (var names in Notebook.KeysOf.Values) if (names.Contains(terminal)) return true;
		return false;
	}

	// Whether the terminal's screen shows the text now.
	private static bool OnScreen(LG_ComputerTerminal t, string text)
	{
		// Scans each buffered screen line, ignoring case. Without an interpreter or a buffer, the
		// text counts as not shown.
		Il2CppSystem.Collections.Generic.List<string> buffer = t.m_command?.m_screenBuffer;
		if (buffer == null) return false;
		int count = buffer.Count;
		for (int i = 0; i < count; i++)
		{
			string line = buffer[i];
			if (line != null && line.IndexOf(text, StringComparison.OrdinalIgnoreCase) >= 0) return true;
		}
		return false;
	}

	// The noted item names that the level's terminal items know.
	private static List<string> Items()
	{
		// Keeps Notebook's order and only the names found as keys in the level's terminal
		// interfaces. The match is exact-case.
		Il2CppSystem.Collections.Generic.Dictionary<string, iTerminalItem> items = LG_LevelInteractionManager.GetAllTerminalInterfaces();
		if (items == null) return new List<string>();
		return Notebook.Items.FindAll(w => items.ContainsKey(w));
	}

	// The filter words: the terminal's own zone, the item kinds, the noted zones of
	// this floor, then the game's keywords in order.
	private static List<string> Filters(LG_ComputerTerminal t)
	{
		// The words are gathered in order: the terminal's own zone, the localized item kinds, the
		// Notebook zones found on the current floor, then the sorted keywords. Classify drops
		// repeats, so the own zone is not listed twice.
		WordsFound words;
		words.Found = new List<string>();
		List<string> zones = new List<string>();
		LG_Floor floor = Builder.CurrentFloor;
		// These zone names only decide which Notebook zones are offered. A Notebook zone must
		// match "ZONE_" plus the alias exactly.
		if (floor != null && floor.allZones != null) foreach (var zone in floor.allZones) if (zone != null) zones.Add("ZONE_" + zone.Alias);
		LG_Zone own = t.SpawnNode?.m_zone;
		if (own != null) Classify("ZONE_" + own.Alias, ref words);
		foreach (eFloorInventoryObjectType kind in Enum.GetValues(typeof(eFloorInventoryObjectType)))
			if (kind != eFloorInventoryObjectType.NONE) Classify(t.m_command.GetLocalizedFloorItemType(kind), ref words);
		foreach (string zone in Notebook.Zones) if (zones.Contains(zone)) Classify(zone, ref words);
		List<string> auto = new List<string>();
		// The keyword fetch has its own try, so a failure there keeps the words gathered above.
		try
		{
			Il2CppSystem.Collections.Generic.HashSet<string> keywords = LG_ComputerTerminalManager.GetAutoCompleteKeywords();
			if (keywords != null)
			{
				var walk = keywords.GetEnumerator();
				while (walk.MoveNext())
				{
					string kw = walk.Current;
					if (!string.IsNullOrEmpty(kw)) auto.Add(kw.ToUpperInvariant());
				}
			}
		}
		catch (Exception e) { if (_errors++ < 5) Plugin.L.LogError($"terminal words: the item kinds: {e.Message}"); }
		auto.Sort(string.CompareOrdinal);
		foreach (string kw in auto) Classify(kw, ref words);
		return words.Found;
	}

	// A word with a space or a no-break space inside is left out; the rest is cleaned
	// and added once.
	private static void Classify(string raw, ref WordsFound words)
	{
		// Tags are removed and the ends trimmed before the space check, so " tool " becomes
		// "TOOL". "<b>Ammo Pack</b>" is dropped, since a filter must be a single word on the line.
		string word = Tags.Replace(raw ?? "", "").Trim();
		foreach (char c in word) if (char.IsWhiteSpace(c) || c == '\u00A0') return;
		word = Clean(word);
		if (word.Length > 0 && !words.Found.Contains(word)) words.Found.Add(word);
	}

	/// <summary>
	/// Holds the growing list; Filters passes it to Classify by ref.
	/// </summary>
	private struct WordsFound { public List<string> Found; }
}
