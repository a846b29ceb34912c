using System.IO;
using PadAssist;
using Xunit;

namespace Tests;

public class LoadTests
{
    // The plug-in loaded before a setting is touched.
    public LoadTests() => _ = Game.Host;

    [Fact]
    public void Load_takes_the_old_file_and_the_split_screen_settings_over()
    {
        string file = Game.LoadedFile, log = Game.Loaded;
        Assert.False(File.Exists(Path.Combine(Game.Dir, "GTFOPadAssist.cfg")));
        Assert.Contains("Range = 45", file);
        foreach (string section in new[] { "[Terminal]", "[Controller]", "[Buttons]", "[Aim assist]" }) Assert.Contains(section, file);
        // What the file lacked comes from GTFOSplitScreen.cfg; its Sprint toggle wins over Run toggle on controllers
        Assert.Contains("taken from GTFOSplitScreen.cfg, where they were until its 0.29.0: own buttons on, button names Nintendo, player 2's buttons", log);
        Assert.Contains("Button names = Nintendo", file);
        Assert.Contains("Player 2 = Jump=X", file);
        Assert.Contains("Sprint toggle = true", file);
        // [Help]: player 2's help was off, so are its buttons on the HUD; the section is gone from the file
        Assert.True(Settings.HudButtonsOf(1));
        Assert.False(Settings.HudButtonsOf(2));
        Assert.DoesNotContain("[Help]", File.ReadAllText(Game.Config));
        Assert.DoesNotContain("Card corner", file);
        Assert.Contains("[Info   :PadAssist] PadAssist 0.16.1 loaded.", log);
        Assert.DoesNotContain("[Error", log);
    }

    [Fact]
    public void A_buttons_line_written_while_running_is_used_within_a_second()
    {
        Game.Run("frames 70");
        string before = File.ReadAllText(Game.Config);
        try
        {
            Game.Write(before.Replace("\nPlayer 1 = \n", "\nPlayer 1 = Jump=X\n"));
            string said = Game.Run("frames 62");
            Assert.Contains("settings read again", said);
            Assert.Contains("Jump X", Buttons.Line(1));
        }
        finally
        {
            Game.Write(before);
            Game.Run("frames 62");
        }
        Assert.Equal("the mod's buttons", Buttons.Line(1));
    }

    [Fact]
    public void The_mods_own_save_is_not_read_again()
    {
        Settings.TestSet("sprint toggle", false);
        try { Assert.DoesNotContain("settings read again", Game.Run("frames 70")); }
        finally { Settings.TestSet("sprint toggle", true); }
    }
}
