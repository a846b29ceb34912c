/*
 * Checks the command lines the mod reads from Host.CheckFile, which "check" lines in Game.Run
 * write. Each run waits 62 frames so that a line is taken, and the answers appear in the log
 * prefixed "test:".
 */
using System.IO;
using Example;
using PadAssist;
using Xunit;

namespace Tests;

public class CheckTests
{
    [Fact]
    public void A_check_line_turns_a_setting_within_a_second()
    {
        try
        {
            string said = Game.Run("check set sprint toggle off\nframes 62");
            Assert.False(Settings.SprintToggle);
            Assert.Contains("[Info   :PadAssist] test: set sprint toggle off: sprint toggle off", said);
            // The check file must be empty once its line has been taken.
            Assert.Equal("", File.ReadAllText(Host.CheckFile));
        }
        finally { Game.Run("check set sprint toggle on\nframes 62"); }
        // Asserted after finally, this confirms that the restoring line worked as well.
        Assert.True(Settings.SprintToggle);
    }

    [Fact]
    public void State_describes_each_part()
    {
        string said = Game.Run("check state\nframes 62");
        foreach (string part in new[] { "aim assist", "buttons", "comms", "controllers tab", "hud buttons", "menu pad", "notebook" })
            Assert.Contains($"test: state: {part}: ", said);
    }

    [Fact]
    public void Menu_lines_written_together_are_each_taken_in_order()
    {
        // Both menu lines are written before any frame runs. The state's last step being the down
        // move shows that both were taken, in order.
        string said = Game.Run("menu\ncheck menu up\ncheck menu down\nframes 70\ncheck state\nframes 62");
        Assert.Contains("last: CM_PageBase: down from (0, 199) to SETTINGS", said);
    }

    [Fact]
    public void Lines_of_no_command_or_no_setting_are_answered_so()
    {
        // Three bad lines in one run each get their own answer, and the reply to the unknown key
        // lists the known keys.
        string said = Game.Run("check dance\ncheck set flying on\ncheck key Jump\nframes 62");
        Assert.Contains("test: dance: no command; the commands: state, set NAME on|off", said);
        Assert.Contains("test: set flying on: no setting named flying", said);
        Assert.Contains("test: key Jump: no key Jump (keys: Up, Down", said);
    }
}
