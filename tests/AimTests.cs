/*
 * Runs the example's giant level through Game's text commands and checks how the aim assist turns
 * the camera. Success is measured as the angle between the camera's forward direction and the
 * centre of a limb collider. Each test builds its own level with Game.Level, lets some frames
 * pass, then reads H.Cam's yaw and pitch or the Off angle of a named limb. Tests that change a
 * setting keep the old value Game.Set returns and restore it in finally, so later tests see the
 * defaults.
 */
using System.Linq;
using Example;
using UnityEngine;
using Xunit;

namespace Tests;

// The aim assist on the giant of the example's level.
public class AimTests
{
    static Host H => Game.Host;

    /// <summary>
    /// Finds the limb by its GameObject name among DamageLimbs, and First throws if no limb has
    /// that name. The bounds centre is read fresh on every call, so it follows the giant as it
    /// moves.
    /// </summary>
    static Vector3 Part(string name) => H.Giant.Damage.DamageLimbs.First(l => l.name == name).GetComponent<Collider>().bounds.center;

    /// <summary>
    /// Gives the degrees between where the camera looks and the spot, 0 when dead on. Vector3.Angle
    /// never returns more than 180.
    /// </summary>
    static float Off(Vector3 spot) => Vector3.Angle(H.Cam.transform.forward, spot - H.Cam.transform.position);

    // Each frame the giant (or the player) steps `by`
    static void Walk(Transform who, Vector3 by, int frames)
    {
        // The position moves before each frame runs, so the assist sees a new spot every frame. At
        // 0.025 a frame, 30 frames move 0.75 in all.
        for (int i = 0; i < frames; i++)
        {
            who.position += by;
            Game.Run("frames 1");
        }
    }

    [Fact]
    public void Aiming_snaps_most_of_the_way_onto_the_head_within_the_snap_and_logs()
    {
        Game.Level("enemy 10 4");
        float before = Off(Part("Head"));
        string said = Game.Run("hold LT\nframes 14");
        // The head must start more than 7 degrees off, so that cutting it below a quarter is a
        // real snap: 8 degrees, for example, must fall under 2 within the 14 frames.
        Assert.True(before > 7f, $"{before}");
        Assert.True(Off(Part("Head")) < before * 0.25f, $"{Off(Part("Head"))}");
        // The output of both runs is joined, so each asserted message may come from either run.
        said += Game.Run("frames 6\nshow view");
        Assert.Contains("aim assist: Hana (slot 1)'s view turned", said);
        Assert.Contains("now on Giant's weak spot", said);
    }

    [Fact]
    public void The_pull_holds_the_view_on_a_walking_giant()
    {
        Game.Level("enemy 10 4\nhold LT\nframes 30");
        // The giant walks 30 frames of 0.025, 0.75 sideways in all, after the view has settled
        // under LT, and the head must stay within 1.2 degrees.
        Walk(H.Giant.transform, new Vector3(0.025f, 0, 0), 30);
        Assert.True(Off(Part("Head")) < 1.2f, $"{Off(Part("Head"))}");
    }

    [Fact]
    public void A_controller_held_still_keeps_helping_onto_a_giant_that_stepped_aside()
    {
        Game.Level("enemy 10 4\nhold LT\nframes 180\nenemy 10 12\nframes 60");
        Assert.True(Off(Part("Head")) < 2f, $"{Off(Part("Head"))}");
    }

    [Fact]
    public void Follow_takes_half_the_giants_own_movement_and_none_of_the_players()
    {
        // With Pull at 0, only the follow part of the assist can turn the view, so the yaw change
        // measures following alone.
        string pull = Game.Set("Pull", "0");
        try
        {
            Game.Level("enemy 10 0\nhold LT\nframes 20");
            float yaw = H.Cam.m_yaw;
            // Twenty steps of 0.025 make 0.5. Half of the roughly 2.86 degree turn is about 1.43,
            // which sits inside the asserted 1.2 to 1.7.
            Walk(H.Giant.transform, new Vector3(0.025f, 0, 0), 20);
            // 0.5 m at 10 m is 2.9 degrees, half of it followed
            Assert.InRange(H.Cam.m_yaw - yaw, 1.2f, 1.7f);
            yaw = H.Cam.m_yaw;
            // The player walking the same 0.5 sideways must leave the yaw exactly as it was.
            Walk(H.Local.transform, new Vector3(0.025f, 0, 0), 20);
            Assert.Equal(yaw, H.Cam.m_yaw);
        }
        finally { Game.Set("Pull", pull); }
    }

    [Fact]
    public void Pushing_the_stick_away_leaves_the_giant()
    {
        Game.Level("enemy 10 4\nhold LT\nframes 30\nstick right -0.5 0\nframes 10\nstick right 0 0\nframes 1");
        // The yaw is read after the stick is centred and one frame has passed. Twenty more frames
        // with LT still held must not pull the view back: it stays past -5 degrees and exactly
        // equal.
        float yaw = H.Cam.m_yaw;
        Game.Run("frames 20");
        Assert.True(yaw < -5f, $"{yaw}");
        Assert.Equal(yaw, H.Cam.m_yaw);
    }

    [Fact]
    public void With_the_crosshair_on_it_and_not_aiming_the_stick_turns_slower()
    {
        Game.Level("enemy 10 4\nhold LT\nframes 30\nrelease LT\nframes 1");
        // Three frames at 0.3 would turn 2.7 degrees unslowed. Times 1 - 0.7 x 0.35 = 0.755 that
        // is about 2.04, inside 1.9 to 2.2.
        float yaw = H.Cam.m_yaw;
        Game.Run("stick right 0.3 0\nframes 3\nstick right 0 0");
        // 0.9 degrees a frame, slowed to 1 - 0.7 x 0.35
        Assert.InRange(H.Cam.m_yaw - yaw, 1.9f, 2.2f);
        // With the giant moved away from the crosshair, the same three frames must turn the full
        // 2.7, inside 2.65 to 2.75.
        Game.Run("enemy 10 90\nframes 1");
        yaw = H.Cam.m_yaw;
        Game.Run("stick right 0.3 0\nframes 3\nstick right 0 0");
        Assert.InRange(H.Cam.m_yaw - yaw, 2.65f, 2.75f);
    }

    [Fact]
    public void Strength_0_turns_nothing()
    {
        string was = Game.Set("Strength", "0");
        try
        {
            Game.Level("enemy 10 4\nhold LT\nframes 20");
            // The exact zeros rely on the level starting with yaw and pitch both 0.
            Assert.Equal(0f, H.Cam.m_yaw);
            Assert.Equal(0f, H.Cam.m_pitch);
        }
        finally { Game.Set("Strength", was); }
    }

    [Fact]
    public void Aim_at_Body_takes_the_body()
    {
        string was = Game.Set("Aim at", "Body");
        try
        {
            Game.Level("enemy 10 4\nhold LT\nframes 40");
            Assert.True(Off(Part("Chest")) < 1f, $"{Off(Part("Chest"))}");
        }
        finally { Game.Set("Aim at", was); }
    }

    [Fact]
    public void A_melee_weapon_takes_an_arm_or_leg_within_reach()
    {
        Game.Level("enemy 2 10");
        // The melee weapon is wielded directly and then RT is held for 30 frames.
        H.Local.Inventory.Wield(Player.InventorySlot.GearMelee);
        Game.Run("hold RT\nframes 30");
        string[] limbs = { "LeftArm", "RightArm", "LeftLeg", "RightLeg" };
        // Only the nearest of the four limbs must be under 1 degree, so any one of them may be the
        // one taken.
        Assert.True(limbs.Min(l => Off(Part(l))) < 1f);
        // After the giant is placed with "enemy 6 3", holding RT for 30 frames must leave the yaw
        // exactly unchanged.
        Game.Run("release RT\nframes 1\nenemy 6 3");
        float yaw = H.Cam.m_yaw;
        Game.Run("hold RT\nframes 30\nrelease RT");
        Assert.Equal(yaw, H.Cam.m_yaw);
    }

    [Fact]
    public void A_knife_on_the_legs_at_close_range_takes_a_leg_and_keeps_to_it()
    {
        Game.Level("press LB\nenemy 3 0\nstick right 0 -1\nframes 5\nstick right 0 0\nhold RT\nframes 40");
        // Two checks, 62 frames apart, both report the leg, so the target holds over time.
        Assert.Contains("target Giant's leg", Game.Run("check state\nframes 62"));
        Assert.Contains("target Giant's leg", Game.Run("check state\nframes 62"));
    }

    [Fact]
    public void A_player_on_the_keyboard_gets_nothing()
    {
        Game.Level("enemy 10 4\nkeyboard\nframes 100");
        // With the keyboard used last, aiming is switched on directly through the wielded item
        // instead of by LT.
        H.Local.Inventory.WieldedItem.Aim(true);
        Game.Run("frames 20");
        H.Local.Inventory.WieldedItem.Aim(false);
        Assert.Equal(0f, H.Cam.m_yaw);
    }
}
