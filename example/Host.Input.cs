// The controller and the game's reading of it: hold, release, press, stick, keyboard and show heard; each frame, after
// InControl's tick, the game asks InputMapper through the gamepad map for each action it reads, and acts on it.
using System.Collections.Generic;
using System.Linq;
using InControl;

namespace Example;

public partial class Host
{
    /// <summary>
    /// The names hold, release and press accept, matched case-insensitively; its values plus the
    /// four stick axes are every control Plug gives the device, so a button left out here can't be
    /// set by a command.
    /// </summary>
    static readonly Dictionary<string, InputControlType> PadButtons = new()
    {
        ["A"] = InputControlType.Action1, ["B"] = InputControlType.Action2, ["X"] = InputControlType.Action3,
        ["Y"] = InputControlType.Action4, ["LB"] = InputControlType.LeftBumper, ["RB"] = InputControlType.RightBumper,
        ["LT"] = InputControlType.LeftTrigger, ["RT"] = InputControlType.RightTrigger,
        ["L3"] = InputControlType.LeftStickButton, ["R3"] = InputControlType.RightStickButton,
        ["Up"] = InputControlType.DPadUp, ["Down"] = InputControlType.DPadDown, ["Left"] = InputControlType.DPadLeft,
        ["Right"] = InputControlType.DPadRight, ["Back"] = InputControlType.Back, ["Start"] = InputControlType.Start,
    };

    // What the game reads each frame, and what its prompts name.
    static readonly InputAction[] Heard =
    {
        InputAction.Jump, InputAction.Crouch, InputAction.Reload, InputAction.Use, InputAction.Tool_Secondary,
        InputAction.Flashlight, InputAction.Aim, InputAction.Fire, InputAction.Dash, InputAction.Ping, InputAction.Map,
        InputAction.Weapon_Primary, InputAction.Weapon_Secondary, InputAction.Weapon_Melee, InputAction.Weapon_Class,
        InputAction.Weapon_ResourcePack, InputAction.Weapon_Consumable, InputAction.Item_Next, InputAction.Item_Previous,
        InputAction.Comms_Open,
    };
    /// <summary>
    /// Read only by show heard, which lists each action with the mapper's binding name; UI_Accept
    /// is named here but is not among the Heard actions.
    /// </summary>
    static readonly InputAction[] Prompts =
    {
        InputAction.Jump, InputAction.Crouch, InputAction.Reload, InputAction.Use, InputAction.Flashlight, InputAction.Aim,
        InputAction.Fire, InputAction.Dash, InputAction.Map, InputAction.Weapon_Class, InputAction.Comms_Open, InputAction.UI_Accept,
    };

    // The game's mapper and one controller, plugged in from the start.
    readonly InputDevice _pad = Plug();
    /// <summary>
    /// The Heard actions held at the end of the last frame read in play; InputFrame compares
    /// against it to tell a fresh hold from a kept one and to report a release.
    /// </summary>
    readonly HashSet<InputAction> _held = new();
    /// <summary>
    /// Taken after every action is read and shown only by show heard; outside play it keeps its
    /// last value.
    /// </summary>
    float _fireAxis;

    /// <summary>
    /// Runs from the _pad field initializer, so once per Host and before any constructor body; the
    /// ??= builds the mapper only when none exists, so every Host shares one mapper but attaches a
    /// device of its own.
    /// </summary>
    static InputDevice Plug()
    {
        InputMapper.Current ??= new InputMapper();
        var pad = new InputDevice("Controller", PadButtons.Values.Concat(new[]
        {
            InputControlType.LeftStickX, InputControlType.LeftStickY, InputControlType.RightStickX, InputControlType.RightStickY,
        }).ToArray());
        InputManager.AttachDevice(pad);
        return pad;
    }

    partial void InputFrame()
    {
        var m = InputMapper.Current;
        // Updated before the focus check, so the mapper's state keeps moving in menus too and the
        // first frame back in play reads fresh values.
        m.Update();
        var map = m.m_currentGamepadMap;
        // the game reads the player's actions in play only, not in a menu or at a terminal
        if (FocusStateManager.CurrentState != eFocusState.FPS) return;
        foreach (var a in Heard)
        {
            bool down = m.DoGetButtonDown(a, map), held = m.DoGetButton(a, map), up = m.DoGetButtonUp(a, map);
            bool was = _held.Contains(a);
            // A button sent by the press command reads as pressed here; on the next frame held is
            // false while was is true, so it is reported let go.
            if (down) Say($"{a} pressed");
            else if (held && !was) Say($"{a} held");
            // Checking was as well as up reports a release the mapper's button-up didn't give,
            // such as a button let go while a menu had focus, because _held is not touched outside
            // play.
            if (!held && (was || up)) Say($"{a} let go");
            // Stored only after the reports, so was above is still the previous frame's state, and
            // GameActs gets that same old value.
            if (held) _held.Add(a); else _held.Remove(a);
            GameActs(a, down, held, was);
        }
        _fireAxis = m.DoGetAxis(InputAction.FireAxis, map);
    }

    // The game's plainest answer to what it heard: a slot wielded, the communication menu, aiming, firing.
    static void GameActs(InputAction a, bool down, bool held, bool was)
    {
        // Before any level there is no local player, and every action is then ignored.
        var inv = Player.PlayerManager.GetLocalPlayerAgent()?.Inventory;
        if (inv == null) return;
        // Weapon actions act on presses; every other action below acts only when its held state
        // changes, so Aim(true) is sent once per hold, not every frame.
        if (a >= InputAction.Weapon_Primary && a <= InputAction.Weapon_Consumable)
        {
            // The slot is reached by offset: Weapon_Melee, two past Weapon_Primary, gives the slot
            // two past GearStandard, so both enums must keep these entries in the same order.
            var slot = (Player.InventorySlot) (a - InputAction.Weapon_Primary + (int) Player.InventorySlot.GearStandard);
            // Acts only on the press frame, skips a slot already wielded, and reports only when
            // Wield returns true.
            if (down && inv.WieldedSlot != slot && inv.Wield(slot)) Say($"wields {slot}");
        }
        else if (held == was) return;
        else if (a == InputAction.Comms_Open && GuiManager.PlayerLayer?.CommunicationMenu is { } menu && menu.m_active != held)
            menu.SetActive(held);
        else if (a == InputAction.Aim) inv.WieldedItem?.Aim(held);
        else if (a == InputAction.Fire) inv.WieldedItem?.Fire(held);
    }

    partial void InputCommand(string[] w, ref bool done)
    {
        done = true;
        var m = InputMapper.Current;
        InputControl Button(string name)
        {
            // A name not in the table gives the default pair, whose Value is
            // InputControlType.None, which the next two lines treat as an unknown button.
            var c = PadButtons.FirstOrDefault(b => b.Key.Equals(name, System.StringComparison.OrdinalIgnoreCase)).Value;
            if (c == InputControlType.None) Say($"no button {name} ({string.Join(" ", PadButtons.Keys)})");
            return c == InputControlType.None ? null : _pad.GetControl(c);
        }
        switch (w[0])
        {
            case "hold" when w.Length is 2 or 3:
                // An optional third word sets a partial value, as "hold RT 0.5" does for a
                // trigger; without it the button is fully down.
                if (Button(w[1]) is { } held) held.Raw = w.Length == 3 ? Number(w[2]) : 1f;
                break;
            case "release" when w.Length == 2:
                if (Button(w[1]) is { } let) let.Raw = 0f;
                break;
            // The raw value stays 1 across one Frames step and is cleared before another, so
            // InputFrame sees a press on one frame and a release on the next.
            case "press" when w.Length == 2:
                if (Button(w[1]) is not { } pressed) break;
                pressed.Raw = 1f;
                Frames(1);
                pressed.Raw = 0f;
                Frames(1);
                break;
            // The third word sets the X axis and the fourth the Y, so "stick left 0 1" sets left X
            // to 0 and left Y to 1.
            case "stick" when w.Length == 4 && w[1] is "left" or "right":
                _pad.GetControl(w[1] == "left" ? InputControlType.LeftStickX : InputControlType.RightStickX).Raw = Number(w[2]);
                _pad.GetControl(w[1] == "left" ? InputControlType.LeftStickY : InputControlType.RightStickY).Raw = Number(w[3]);
                break;
            case "keyboard" when w.Length == 1:
                // Only the last-used map changes; InputFrame keeps reading the gamepad map, and
                // show heard then reports the keyboard as used last.
                m.m_lastUsedInputMap = m.m_currentKeyboardMap;
                Say("the keyboard is used last");
                break;
            case "show" when w.Length == 2 && w[1] == "heard":
                // Held actions are listed in Heard's order, not the set's.
                Say($"heard held: {(_held.Count == 0 ? "nothing" : string.Join(", ", Heard.Where(_held.Contains)))}; fire axis {_fireAxis:0.##}; " +
                    $"{(m.m_lastUsedInputMap == m.m_currentGamepadMap ? "the pad" : "the keyboard")} used last");
                Say("prompts: " + string.Join(", ", Prompts.Select(a => $"{a} {m.GetBindingName(a)}")));
                break;
            // An unknown word, or a known one with the wrong count of words, leaves done false for
            // another handler.
            default:
                done = false;
                break;
        }
    }
}
