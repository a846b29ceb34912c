// Stands in for InControl: the devices with their controls, and the manager whose tick the host runs once a frame.
using System;
using System.Collections.Generic;
using Il2CppInterop.Runtime.InteropTypes;
using UnityEngine;

namespace InControl;

public enum InputControlType
{
    None, LeftStickX, LeftStickY, RightStickX, RightStickY, LeftStickButton, RightStickButton,
    DPadUp, DPadDown, DPadLeft, DPadRight, LeftTrigger, RightTrigger, LeftBumper, RightBumper,
    Action1, Action2, Action3, Action4, Back, Start, Select, View, Share, Minus,
}

public partial class InputControl
{
    // Where the physical control is now; the tick makes it Value.
    public float Raw;
    public float Value, LastValue;

    public bool IsPressed => Math.Abs(Value) > 0f;
    public bool LastState => Math.Abs(LastValue) > 0f;
    public bool WasPressed => IsPressed && !LastState;
    public bool WasReleased => !IsPressed && LastState;
    public bool HasChanged => Value != LastValue;

    internal bool Commit()
    {
        LastValue = Value;
        // Raw becomes Value unchanged, without the dead zones or thresholds that InControl
        // applies, so any nonzero reading counts as pressed.
        Value = Raw;
        return HasChanged;
    }
}

public partial class TwoAxisInputControl
{
    private readonly InputControl _x, _y;
    public TwoAxisInputControl(InputControl x, InputControl y) { _x = x; _y = y; }
    public Vector2 Vector => new Vector2(_x.Value, _y.Value);
}

public partial class InputDevice : Il2CppObjectBase
{
    public static readonly InputDevice Null = new InputDevice("None");

    public string Name;
    public bool IsAttached;
    public ulong LastChangeTick;
    private readonly Dictionary<InputControlType, InputControl> _controls = new();

    public InputDevice(string name, params InputControlType[] controls)
    {
        Name = name;
        foreach (var c in controls) _controls[c] = new InputControl();
    }

    public InputControl GetControl(InputControlType c) => _controls.TryGetValue(c, out var ctl) ? ctl : null;

    private InputControl Of(InputControlType c) => GetControl(c) ?? new InputControl();
    public InputControl Action1 => Of(InputControlType.Action1);
    public InputControl Action2 => Of(InputControlType.Action2);
    public InputControl Action3 => Of(InputControlType.Action3);
    public InputControl Action4 => Of(InputControlType.Action4);
    public InputControl LeftBumper => Of(InputControlType.LeftBumper);
    public InputControl RightBumper => Of(InputControlType.RightBumper);
    public InputControl LeftStickButton => Of(InputControlType.LeftStickButton);
    public InputControl DPadUp => Of(InputControlType.DPadUp);
    public InputControl DPadDown => Of(InputControlType.DPadDown);
    public InputControl DPadLeft => Of(InputControlType.DPadLeft);
    public InputControl DPadRight => Of(InputControlType.DPadRight);
    public InputControl LeftStickX => Of(InputControlType.LeftStickX);
    public InputControl LeftStickY => Of(InputControlType.LeftStickY);
    public InputControl RightStickX => Of(InputControlType.RightStickX);
    public InputControl RightStickY => Of(InputControlType.RightStickY);
    public TwoAxisInputControl LeftStick => new TwoAxisInputControl(LeftStickX, LeftStickY);

    // One tick: each control takes where it is now; a change marks the device changed.
    internal void Commit(ulong tick)
    {
        foreach (var ctl in _controls.Values)
            if (ctl.Commit()) LastChangeTick = tick;
    }
}

public static partial class InputManager
{
    public static ulong CurrentTick;
    public static readonly List<InputDevice> Devices = new();
    private static InputDevice _active;

    // The attached device changed last, else InControl's null device.
    public static InputDevice ActiveDevice => _active is { IsAttached: true } ? _active : InputDevice.Null;

    public static void AttachDevice(InputDevice d)
    {
        if (Devices.Contains(d)) return;
        d.IsAttached = true;
        Devices.Add(d);
        _active ??= d;
    }

    // The tick the host runs once a frame, before the game reads.
    public static void Update()
    {
        CurrentTick++;
        foreach (var d in Devices)
        {
            d.Commit(CurrentTick);
            if (d.LastChangeTick == CurrentTick) _active = d;
        }
    }
}
