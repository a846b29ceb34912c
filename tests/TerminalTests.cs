/*
 * Drives the game's terminals with pad buttons. "terminal N" enters one, A, B, X and Right act on
 * the menu the mod shows, and "show terminal" prints the screen and the mod's state. Fresh starts
 * each test with nothing read, and tests that stay at a terminal end with "leave".
 */
using LevelGeneration;
using Xunit;

namespace Tests;

public class TerminalTests
{
    // A fresh level whose terminals nothing has read yet: out of a level the notebook is forgotten
    static void Fresh()
    {
        // The state is set to Lobby and 100 frames run before "level" builds a new level.
        GameStateManager.CurrentStateName = eGameStateName.Lobby;
        Game.Run("frames 100\nlevel");
    }

    /// <summary>
    /// Terminals are looked up from key 100 upward, so Terminal(1) reads key 101 and Terminal(2)
    /// reads key 102.
    /// </summary>
    static LG_ComputerTerminal Terminal(int n) => LG_ComputerTerminalManager.Terminals[(uint)(100 + n)];

    [Fact]
    public void A_at_TERMINAL_1_shows_the_commands_and_LIST_with_filters_runs()
    {
        Fresh();
        // A opens the command list, with the first entry highlighted.
        Assert.Contains("# -- COMMAND ---", Game.Run("terminal 1\npress A\nshow terminal"));
        string shown = Game.Run("show terminal");
        // In rank order: the uplink, LIST, QUERY, PING, LOGS, READ, then the terminal's own
        Assert.Matches(@"# \[UPLINK_CONNECT\] +LIST +QUERY *\n.*# +PING +LOGS +READ *\n.*# +CLS +EXIT +HELP", shown);
        Assert.Contains("holds TERMINAL_1 off", shown);
        // LIST, then the terminal's own zone, then the first kind: the second filter runs the line
        shown = Game.Run("press Right\npress A\npress A\npress A\nshow terminal");
        // Right moved the highlight to LIST. The three A presses pick it, then the zone, then
        // RESOURCE, which runs the line: the ammo pack is listed and the medipack is not.
        Assert.Contains("| > LIST ZONE_12 RESOURCE", shown);
        Assert.Contains("| AMMOPACK_204  RESOURCE  ZONE_12", shown);
        Assert.DoesNotContain("| MEDIPACK_872", shown);
        Assert.Contains("> _", shown);
        Game.Run("leave");
    }

    [Fact]
    public void The_key_log_read_at_TERMINAL_1_gives_TERMINAL_2_its_password()
    {
        Fresh();
        // Five Rights from the uplink reach READ, the sixth entry in rank order. A then asks which
        // file, with KEY_0427.LOG highlighted first.
        string read = Game.Run("terminal 1\npress A\npress Right\npress Right\npress Right\npress Right\npress Right\npress A\nshow terminal");
        Assert.Contains("READ: which file", read);
        Assert.Matches(@"# \[KEY_0427\.LOG\] +ARRIVALS\.LOG +SHIFT_NOTES\.LOG", read);
        // The 20 frames let the file show, along with its part of the password.
        read = Game.Run("press A\nframes 20\nshow terminal");
        Assert.Contains("| CA_GO", read);
        Assert.Contains("TERMINAL_1's screen showed its part of a password", read);

        // TERMINAL_2 now shows the known part CA_GO and offers CARGO. A enters it, which leaves
        // the terminal unlocked at its main menu.
        string two = Game.Run("terminal 2\nshow terminal");
        Assert.Contains("-- PASSWORD  CA_GO ", two);
        Assert.Contains("# [CARGO]", two);
        two = Game.Run("press A\nshow terminal");
        Assert.Contains("| password accepted", two);
        Assert.False(Terminal(2).IsPasswordProtected);
        Assert.Equal(TERM_State.MainMenu, Terminal(2).CurrentStateName);
        Game.Run("leave");
    }

    [Fact]
    public void B_on_an_empty_line_leaves_and_the_screen_gets_its_lines_back()
    {
        Fresh();
        // With the menu up, the screen keeps 13 lines. B on the empty line leaves, gives back all
        // 20 lines and frees the terminal.
        Assert.Contains("the screen's lines 13", Game.Run("terminal 1\npress A\nshow terminal"));
        string left = Game.Run("press B\nframes 2\nshow terminal");
        Assert.Contains("the screen's lines 20, used by nobody", left);
        Assert.Contains("no menu", left);
        Assert.Contains("holds TERMINAL_1 free", left);
        Assert.Null(Terminal(1).m_localInteractionSource);
    }

    [Fact]
    public void A_player_whose_controller_was_not_used_gets_the_menu_with_its_first_button()
    {
        Fresh();
        // Entering with the pad not yet used shows no menu. The first A only opens it and types
        // nothing, so the current line stays empty.
        string entered = Game.Run("terminal 1\nshow terminal");
        Assert.Contains("the menu comes with the first button", entered);
        Assert.Contains("no menu", entered);
        Assert.Contains("holds TERMINAL_1 free", entered);
        string shown = Game.Run("press A\nshow terminal");
        Assert.Contains("-- COMMAND", shown);
        // The first button only opened the menu
        Assert.Equal("", Terminal(1).m_currentLine);
        Game.Run("leave");
    }

    [Fact]
    public void A_full_screen_waits_for_any_button()
    {
        Fresh();
        // Ten lines make the LIST output overflow and stop at MORE before TERMINAL_2. A then shows
        // the rest and returns to the command list.
        Terminal(1).m_command.m_maxLines = 10;
        string more = Game.Run("terminal 1\npress A\npress Right\npress A\npress X\nshow terminal");
        Assert.Contains("-- MORE", more);
        Assert.DoesNotContain("| TERMINAL_2", more);
        string rest = Game.Run("press A\nshow terminal");
        Assert.Contains("| TERMINAL_2  TERMINAL  ZONE_13", rest);
        Assert.Contains("-- COMMAND", rest);
        Game.Run("leave");
    }

    [Fact]
    public void The_menu_ends_when_the_game_leaves_the_level()
    {
        Fresh();
        Game.Run("terminal 1\npress A");
        // Switching the state to Lobby without "leave" must still end the menu within one frame
        // and give the screen its lines back. "level" afterwards rebuilds the level for later
        // tests.
        GameStateManager.CurrentStateName = eGameStateName.Lobby;
        string after = Game.Run("frames 1\nshow terminal");
        Assert.Contains("no menu", after);
        Assert.Contains("the screen's lines 20", after);
        Game.Run("level");
    }
}
