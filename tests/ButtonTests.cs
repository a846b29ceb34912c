/*
 * Checks how the mod turns controller buttons into the game's actions by reading the text Game.Run
 * returns: lines such as "game: Jump pressed", wield lines, and the held list printed by `show
 * heard`. Buttons.Set rebinds an action for player 1, and the config at Game.Config shows the
 * result. Settings.TestSet and Game.Set flip switches. The finally blocks put bindings and
 * switches back, so one test's changes do not reach the next.
 */
using System.IO;
using System.Text.RegularExpressions;
using PadAssist;
using Xunit;
using Act = PadAssist.Buttons.Act;
using InControl;

namespace Tests;

// The game's button questions answered from the player's own buttons, the bumpers, the names, sprint toggle.
public class ButtonTests
{
    // Each test in a fresh level: no menu left open, nothing held.
    public ButtonTests() => Game.Level();

    /// <summary>
    /// Regex.Escape makes the text match literally, so dots or brackets in it count as themselves.
    /// Overlapping matches are not counted.
    /// </summary>
    static int Count(string said, string what) => Regex.Matches(said, Regex.Escape(what)).Count;

    // The actions `show heard` lists as held.
    static string Held(string said) => Regex.Match(said, "heard held: [^;]*").Value;

    [Fact]
    public void Jump_named_on_X_is_heard_on_X_and_A_does_what_X_did()
    {
        // Action3 is InControl's X. Jump moves there, and the file shows Reload on A, the button
        // Jump left.
        Buttons.Set(1, Act.Jump, InputControlType.Action3);
        try
        {
            Assert.Contains("Player 1 = Jump=X, Reload=A", File.ReadAllText(Game.Config));
            string said = Game.Run("press X");
            Assert.Contains("game: Jump pressed", said);
            Assert.Contains("game: Jump let go", said);
            // Pressing X must give Jump alone, with no trace of the Reload that X had before.
            Assert.DoesNotContain("Reload", said);
            Assert.Contains("game: Reload pressed", Game.Run("press A"));
        }
        finally { Buttons.Reset(1); }
    }

    [Fact]
    public void A_trigger_presses_past_its_rest_and_lets_go_below_its_peak()
    {
        try
        {
            // At 0.1 the trigger stays at rest, and 0.3 presses. With a peak of 0.9, 0.8 (0.1
            // below) still holds and 0.7 (0.2 below) lets go, so the release point lies between
            // 0.1 and 0.2 under the peak.
            Assert.DoesNotContain("Aim", Game.Run("hold LT 0.1\nframes 2"));
            Assert.Contains("game: Aim pressed", Game.Run("hold LT 0.3\nframes 2"));
            Assert.DoesNotContain("Aim", Game.Run("hold LT 0.9\nframes 2\nhold LT 0.8\nframes 2"));
            Assert.Contains("game: Aim let go", Game.Run("hold LT 0.7\nframes 2"));
            // from 0.7, a press needs 0.15 more
            Assert.DoesNotContain("Aim", Game.Run("hold LT 0.8\nframes 2"));
            // 0.9 is 0.2 over the 0.7 where the trigger let go, past the 0.15 needed, while 0.8
            // was only 0.1 over.
            Assert.Contains("game: Aim pressed", Game.Run("hold LT 0.9\nframes 2"));
        }
        finally { Game.Run("release LT\nframes 2"); }
    }

    [Fact]
    public void The_map_answers_a_press_only()
    {
        // Right is held for 10 frames, yet Map must be pressed exactly once, never let go and
        // never listed as held.
        string said = Game.Run("hold Right\nframes 10\nshow heard\nrelease Right\nframes 2");
        Assert.Equal(1, Count(said, "game: Map pressed"));
        Assert.DoesNotContain("Map let go", said);
        Assert.DoesNotContain("Map", Held(said));
    }

    [Fact]
    public void With_own_buttons_off_the_games_own_bindings_answer()
    {
        Buttons.Set(1, Act.Jump, InputControlType.Action3);
        // With own buttons off, the Jump-on-X binding is ignored: X still reloads, and Map acts as
        // a held button with a let-go, unlike the test above.
        Settings.TestSet("own buttons", false);
        try
        {
            Assert.Contains("game: Reload pressed", Game.Run("press X"));
            string said = Game.Run("hold Right\nframes 3\nshow heard\nrelease Right\nframes 1");
            Assert.Contains("Map", Held(said));
            Assert.Contains("game: Map let go", said);
        }
        finally { Settings.TestSet("own buttons", true); Buttons.Reset(1); }
    }

    [Fact]
    public void RB_steps_main_special_melee_passing_what_cannot_be_wielded()
    {
        // D-pad Up takes the main weapon out. The 70 frames after each press give the wield time
        // to show in the log.
        Game.Run("press Up\nframes 70");
        Assert.Contains("game: wields GearSpecial", Game.Run("press RB\nframes 70"));
        Assert.Contains("game: wields GearMelee", Game.Run("press RB\nframes 70"));
        Assert.Contains("game: wields GearStandard", Game.Run("press RB\nframes 70"));
        Player.PlayerBackpackManager.TryGetBackpack(Player.PlayerManager.GetLocalPlayerAgent().Owner, out var pack);
        // Marking the special as deployed makes RB step over it, from the main weapon straight to
        // melee. LB from melee then lands on the main weapon too.
        pack.Slots[Player.InventorySlot.GearSpecial].Status = Player.eInventoryItemStatus.Deployed;
        Assert.Contains("game: wields GearMelee", Game.Run("press RB\nframes 70"));
        Assert.Contains("game: wields GearStandard", Game.Run("press LB\nframes 70"));
    }

    [Fact]
    public void The_tool_button_steps_tool_pack_consumable()
    {
        string said = Game.Run("press Down\nframes 70\npress Down\nframes 70\npress Down\nframes 70\npress Down\nframes 70");
        // (.|\n)* lets the pattern span log lines, so this checks the order of the three and the
        // wrap back to GearClass on the fourth press.
        Assert.Matches("wields GearClass(.|\n)*wields ResourcePack(.|\n)*wields Consumable(.|\n)*wields GearClass", said);
    }

    [Fact]
    public void With_the_tool_in_hand_RB_held_a_quarter_second_is_use_and_a_tap_a_step()
    {
        string said = Game.Run("press Up\nframes 70\npress Down\nframes 70");
        Assert.Contains("game: wields GearClass", said);
        var inv = Player.PlayerManager.GetLocalPlayerAgent().Inventory;
        // Ten frames of RB are not yet a use. Ten more make 20, past the quarter second, and then
        // Use is pressed with the tool's secondary held alongside it.
        said = Game.Run("hold RB\nframes 10");
        Assert.DoesNotContain("Use", said);
        said = Game.Run("frames 10\nshow heard\nrelease RB\nframes 70");
        Assert.Contains("game: Use pressed", said);
        Assert.Contains("Use, Tool_Secondary", Held(said));
        Assert.Contains("game: Use let go", said);
        Assert.DoesNotContain("wields", said);
        // A long hold must not step to another weapon: the tool stays wielded.
        Assert.Equal(Player.InventorySlot.GearClass, inv.WieldedSlot);
        // A tap instead steps to the main weapon and gives no Use.
        said = Game.Run("press RB\nframes 70");
        Assert.Contains("game: wields GearStandard", said);
        Assert.DoesNotContain("Use", said);
    }

    [Fact]
    public void The_prompt_for_use_names_the_players_own_button_in_the_players_names()
    {
        Buttons.Set(1, Act.Use, InputControlType.Action3);
        string names = null;
        try
        {
            // Use is bound to X (Action3). Pressing A first makes the pad the device used last, so
            // the prompt shows a pad name.
            Assert.Contains("Use X,", Game.Run("press A\nshow heard"));
            Settings.TestSet("button names", true);
            Assert.Contains("Use Y,", Game.Run("show heard"));
            // The old value is kept in names, so finally restores it only if this line ran.
            names = Game.Set("Player 1 button names", "PlayStation");
            Assert.Contains("Use Square,", Game.Run("show heard"));
            // the keyboard used last: the game's own names
            Assert.Contains("Use E,", Game.Run("keyboard\nshow heard"));
        }
        finally { Settings.TestSet("button names", false); if (names != null) Game.Set("Player 1 button names", names); Buttons.Reset(1); }
    }

    [Fact]
    public void L3_once_keeps_dash_held_while_the_stick_moves_and_standing_still_lets_it_go()
    {
        try
        {
            // One L3 press with the stick forward keeps Dash held over 60 frames with no let-go.
            // After the stick is centred, 40 frames are enough to let it go.
            string said = Game.Run("stick left 0 1\npress L3\nframes 60\nshow heard");
            Assert.Contains("game: Dash pressed", said);
            Assert.DoesNotContain("Dash let go", said);
            Assert.Contains("Dash", Held(said));
            said = Game.Run("stick left 0 0\nframes 40\nshow heard");
            Assert.Contains("game: Dash let go", said);
            Assert.DoesNotContain("Dash", Held(said));
        }
        finally { Game.Run("stick left 0 0\nframes 40"); }
    }

    [Fact]
    public void With_sprint_toggle_off_dash_is_held_only_while_the_players_own_run_button_is()
    {
        Settings.TestSet("sprint toggle", false);
        try
        {
            // With the toggle off, a single L3 press leaves Dash not held after 30 frames.
            string said = Game.Run("stick left 0 1\npress L3\nframes 30\nshow heard");
            Assert.DoesNotContain("Dash", Held(said));
            // The run button moved off L3: the game's Dash follows it, and L3 is no longer Dash.
            Buttons.Set(1, Act.Run, InputControlType.Action4);
            // Holding Y, now the run button, holds Dash, and the prompt names Y.
            said = Game.Run("hold Y\nframes 10\nshow heard");
            Assert.Contains("Dash", Held(said));
            Assert.Contains("Dash Y,", said);
            Assert.DoesNotContain("Dash", Held(Game.Run("release Y\nhold L3\nframes 10\nshow heard")));
        }
        finally { Settings.TestSet("sprint toggle", true); Buttons.Reset(1); Game.Run("release Y\nrelease L3\nstick left 0 0\nframes 40"); }
    }
}
