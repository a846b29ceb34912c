using PadAssist;
using Xunit;
using InControl;

namespace Tests;

// The communication menu on a controller: Back opens it, the D-pad moves, A picks, B steps back.
public class CommsTests
{
    /// <summary>
    /// Reads Game.Host only for its effect; the value itself is discarded.
    /// </summary>
    public CommsTests() => _ = Game.Host;

    const string First = "game: comms open, title 'COMMUNICATION': ";

    /// <summary>
    /// Two frames run before Back is pressed, and `then` is appended after the first `show comms`.
    /// </summary>
    static string Open(string then) => Game.Level("frames 2\npress Back\nshow comms\n" + then);

    [Fact]
    public void Back_opens_A_goes_into_a_category_B_climbs_back_and_closes()
    {
        string said = Open("press A\nshow comms\npress B\nshow comms\npress B\nshow comms");
        Assert.Contains(First + "*1. Orders > | 2. Answers > | 3. Resources > | 4. Need help", said);
        Assert.Contains("game: comms open, title 'ORDERS': *1. Follow me | 2. Hold this position | 3. Go ahead", said);
        Assert.Contains("comms: player 1 went a step back", said);
        Assert.Contains("game: Comms_Open let go", said);
        // The second B, at the top level, closes the menu, and that is the last line logged.
        Assert.EndsWith("game: comms closed\n", said);
    }

    [Fact]
    public void Down_moves_the_highlight_and_a_held_Down_repeats()
    {
        string said = Open("press Down\nshow comms\nhold Down\nframes 40\nrelease Down\nframes 1\nshow comms");
        Assert.Contains(First + "1. Orders > | *2. Answers >", said);
        // held: at once, after 0.4 s, and 0.15 s later past the last line to the first
        Assert.EndsWith(First + "*1. Orders > | 2. Answers > | 3. Resources > | 4. Need help\n", said);
    }

    [Fact]
    public void A_on_a_line_says_it_and_closes_without_a_jump()
    {
        string said = Open("press Up\npress A\nshow comms\nframes 2");
        Assert.Contains("game: says Need help", said);
        Assert.Contains("game: comms closed", said);
        Assert.DoesNotContain("Jump pressed", said);
        // Once the menu is closed, A jumps again.
        Assert.Contains("game: Jump pressed", Game.Run("press A"));
    }

    [Fact]
    public void An_empty_category_leaves_the_menu_as_it_was()
    {
        string said = Open("press Down\npress Down\npress A\nshow comms");
        Assert.Contains("game: comms open, title 'Resources: NOTHING THERE NOW': 1. Orders > | 2. Answers > | *3. Resources > | 4. Need help", said);
        Assert.Contains(First + "1. Orders > | 2. Answers > | 3. Resources > | *4. Need help", Game.Run("press Down\nshow comms"));
    }

    [Fact]
    public void Jump_and_crouch_are_silent_while_it_is_open()
    {
        Buttons.Set(1, Buttons.Act.Jump, InputControlType.Action3);
        Buttons.Set(1, Buttons.Act.Crouch, InputControlType.Action4);
        try
        {
            // X and Y were just bound to Jump and Crouch, and the open menu swallows both. Back
            // closes it, and X jumps again.
            string said = Open("press X\npress Y");
            Assert.DoesNotContain("game: Jump", said);
            Assert.DoesNotContain("game: Crouch", said);
            Assert.Contains("game: Jump pressed", Game.Run("press Back\npress X"));
        }
        finally { Buttons.Reset(1); }
    }

    [Fact]
    public void The_menu_opens_only_in_play()
    {
        Game.Level();
        // With the focus on the map, Back and 40 frames must leave the menu closed. The finally
        // puts the focus back to FPS for later tests.
        FocusStateManager.ChangeState(eFocusState.Map);
        try { Assert.Contains("game: comms closed", Game.Run("press Back\nframes 40\nshow comms")); }
        finally { FocusStateManager.ChangeState(eFocusState.FPS); }
    }
}
