/*
 * Checks the button marks the mod draws on the game's HUD, read from the text `show hud` returns,
 * plus one check on the pixels of the icon sheet. Every test starts from Level, with the gun in
 * hand and the pad used last, so the marks show unless the test hides them.
 */
using PadAssist;
using Xunit;
using InControl;

namespace Tests;

// The buttons in the game's HUD, beside the inventory lines, the flashlight and under the objectives.
public class HudTests
{
    public HudTests() => _ = Game.Host;

    // A fresh level with the gun in hand and the pad used last (D-pad up takes the main weapon out).
    static string Level(string then = "") => Game.Level("press Up\nframes 10\n" + then + "show hud");

    static Player.PlayerAgent Agent => Player.PlayerManager.GetLocalPlayerAgent();

    [Fact]
    public void Each_line_the_flashlight_and_the_row_under_the_objectives_show_their_buttons()
    {
        // Level puts `then` straight before "show hud", so a non-empty `then` must end with a
        // newline; this call passes none.
        string said = Level();
        Assert.Contains("game: hud GearSpecial: RB ", said);
        Assert.Contains("game: hud GearMelee: LB ", said);
        Assert.Contains("GearClass D-Pad Down at", said);
        Assert.Contains("ResourcePack D-Pad Down at", said);
        Assert.Contains("Consumable D-Pad Down at", said);
        Assert.Contains("flashlight D-Pad Left", said);
        Assert.Contains("game: hud flashlight: (DLeft)", said);
        Assert.Contains("game: hud under the objectives: (DRight) Map | Back Talk | R3 Ping | L3 Sprint | A Jump | B Crouch", said);
        Assert.Contains("(in hand): (DUp) ", said);
        Assert.Contains("; below: RT Fire | LT Aim | X Reload\n", said);
    }

    [Fact]
    public void Reload_is_lit_with_the_magazine_empty_and_ammo_left()
    {
        Level();
        Player.PlayerBackpackManager.TryGetBackpack(Agent.Owner, out var pack);
        // A reserve of 20 with an empty clip lights Reload. Emptying the reserve brings back the
        // plain label, with nothing after it on the line.
        var reserve = pack.AmmoStorage.Slots[Agent.Inventory.WieldedSlot] = new Player.InventorySlotAmmo { BulletsInPack = 20 };
        Agent.Inventory.WieldedItem.Clip = 0;
        Assert.Contains("X Reload (lit)", Game.Run("frames 10\nshow hud"));
        reserve.BulletsInPack = 0;
        Assert.Contains("below: RT Fire | LT Aim | X Reload\n", Game.Run("frames 10\nshow hud"));
    }

    [Fact]
    public void A_renamed_button_shows_under_its_new_name()
    {
        Buttons.Set(1, Buttons.Act.Jump, InputControlType.Action3);
        try
        {
            string said = Level();
            // With Jump on X and Reload moved to A, both rows use the new buttons.
            Assert.Contains("L3 Sprint | X Jump | B Crouch", said);
            Assert.Contains("below: RT Fire | LT Aim | A Reload\n", said);
        }
        finally { Buttons.Reset(1); }
    }

    [Fact]
    public void With_the_keyboard_used_last_the_marks_hide()
    {
        Level();
        // "keyboard" makes the keyboard the device used last, and 10 frames later every mark reads
        // nothing.
        string said = Game.Run("keyboard\nframes 10\nshow hud");
        Assert.Contains("game: hud under the objectives: nothing", said);
        Assert.Contains("game: hud flashlight: nothing", said);
        Assert.Contains("game: hud GearSpecial: nothing ", said);
    }

    [Fact]
    public void With_buttons_on_HUD_off_they_hide()
    {
        Level();
        // The old value from Game.Set is restored in finally.
        string was = Game.Set("Player 1 buttons on HUD", "false");
        try { Assert.Contains("game: hud under the objectives: nothing", Game.Run("show hud")); }
        finally { Game.Set("Player 1 buttons on HUD", was); }
    }

    [Fact]
    public void Marks_follow_the_HUD_onto_another_layer()
    {
        Level();
        // Marks are found by names starting with PadAssist, inactive children included. Two frames
        // after the HUD moves to layer 9, each of them must be on that layer too.
        GuiManager.PlayerLayer.gameObject.layer = 9;
        Game.Run("frames 2");
        foreach (var t in GuiManager.PlayerLayer.GetComponentsInChildren<UnityEngine.Transform>(true))
            if (t.gameObject.name.StartsWith("PadAssist")) Assert.Equal(9, t.gameObject.layer);
    }

    [Fact]
    public void A_stick_icon_paints_nothing_into_the_icon_beside_it()
    {
        // LStick's cell starts at x 192 on the row from y 128; RT's cell lies left of it.
        var sheet = Drawing.Icons().Bytes(false);
        // Gives the index of pixel x on a sheet row as RGBA bytes. The row times IconCols times
        // IconPx gives the row's first pixel, each pixel takes 4 bytes, and +3 picks the alpha
        // byte.
        int Alpha(int x) => sheet[(160 * Drawing.IconCols * Drawing.IconPx + x) * 4 + 3];
        // The 8 pixels just left of x 192 must be fully transparent.
        for (int x = 184; x < 192; x++) Assert.Equal(0, Alpha(x));
        // The left stick's outer tick still shows at its own cell's edge.
        Assert.Equal(255, Alpha(192));
    }
}
