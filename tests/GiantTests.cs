using Xunit;

namespace Tests;

// A controller player's melee on a giant, from any side, passed on to a part that can break.
public class GiantTests
{
    // A fresh level, the giant 2 m ahead, the pad just used
    static void Start()
    {
        Game.Level("enemy 2 0");
        Game.Touch();
    }

    [Fact]
    public void A_hit_from_the_front_counts_as_from_behind()
    {
        Start();
        Assert.Contains("game: melee on the giant's Head from the front: Head took 24, broke", Game.Run("melee head"));
    }

    [Fact]
    public void A_hit_on_the_chest_passes_to_the_nearest_part_that_can_break()
    {
        Start();
        string said = Game.Run("melee chest");
        Assert.Contains("giant melee: a hit on Giant's Chest (it can't break) passed on to its LeftArm, 0.45 m away (finds a part)", said);
        Assert.Contains("from the front: LeftArm took 24, broke", said);
    }

    [Fact]
    public void A_near_miss_passes_only_within_its_reach()
    {
        string finds = Game.Set("Giants melee finds a part", "false"), near = Game.Set("Giants melee near miss", "true");
        try
        {
            Start();
            Assert.Contains("LeftArm took 24, broke", Game.Run("melee chest"));
            Assert.Contains("RightArm took 24, broke", Game.Run("melee chest"));
            // The head and the legs lie more than 50 cm from the chest's middle.
            Assert.Contains("from the front: Chest took 24\n", Game.Run("melee chest"));
        }
        finally
        {
            Game.Set("Giants melee finds a part", finds);
            Game.Set("Giants melee near miss", near);
        }
    }

    [Fact]
    public void A_hit_by_a_player_whose_controller_was_not_just_used_is_as_the_game_has_it()
    {
        Start();
        Assert.Contains("from the front: Chest took 12\n", Game.Run("frames 100\nmelee chest"));
    }
}
