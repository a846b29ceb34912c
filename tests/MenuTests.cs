using System.Linq;
using Xunit;

namespace Tests;

// The main menu on the D-pad, B as a click beside.
public class MenuTests
{
    // The button the game's cursor hovers after the lines run, as `show menu` tells it.
    static string On(string lines)
    {
        string shown = Game.Run(lines + "\nshow menu").Split('\n').Last(l => l.Contains("cursor at"));
        return shown.Substring(shown.LastIndexOf(" on ") + 4).Trim();
    }

    [Fact]
    public void The_dpad_steps_the_cursor_to_the_button_that_way()
    {
        Assert.Equal("SETTINGS", On("menu\nframes 1"));
        Assert.Equal("PLAY", On("press Up"));
        Assert.Equal("ONLINE", On("press Right"));
        Assert.Equal("SETTINGS", On("press Left"));
        Assert.Equal("LOADOUT", On("press Left"));
        Assert.Equal("PLAY", On("press Up"));
        Assert.Equal("BACK", On("press Up")); // on the menu bar
    }

    [Fact]
    public void B_tells_the_open_panel_of_a_click_beside_it()
    {
        // While the panel covers NEWS the raycast can't find it, so down from ONLINE is QUIT.
        Assert.Equal("QUIT", On("menu\npress Right\npress Down"));
        string said = Game.Run("press B\nshow menu");
        Assert.Contains("game: the panel closes: a click came beside it", said);
        Assert.Contains("panel: closed", said);
        Assert.Equal("NEWS", On("press Up\npress Right\npress Down"));
        Assert.DoesNotContain("panel closes", Game.Run("press B"));
    }

    [Fact]
    public void A_held_direction_steps_again_after_a_pause()
    {
        Assert.Equal("QUIT", On("menu\npress Down"));
        Assert.Equal("SETTINGS", On("hold Up\nframes 15"));
        Assert.Equal("PLAY", On("frames 10\nrelease Up\nframes 1"));
    }

    [Fact]
    public void Nothing_steps_or_closes_outside_the_start_menu()
    {
        Game.Run("menu");
        FocusStateManager.ChangeState(eFocusState.FPS);
        try
        {
            Assert.Equal("SETTINGS", On("press Up"));
            Assert.DoesNotContain("panel closes", Game.Run("press B"));
        }
        finally { FocusStateManager.ChangeState(eFocusState.StartMenu); }
    }
}
