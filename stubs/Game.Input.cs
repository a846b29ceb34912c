// Stands in for the game's input layer: its actions, its input maps (the gamepad's and the keyboard's), the mapper the
// game asks each frame, and the focus state.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Il2CppInterop.Runtime.InteropTypes;
using InControl;

public enum InputAction
{
    None, MoveNorth, MoveEast, Jump, Crouch, Run, Dash, Reload, Use, Tool_Secondary, Flashlight, Aim, Fire, FireAxis,
    Ping, Map, Weapon_Primary, Weapon_Secondary, Weapon_Melee, Weapon_Class, Weapon_ResourcePack, Weapon_Consumable,
    Item_Next, Item_Previous, Comms_Open, Comms_Select, UI_Accept, Pause, CM_ButtonClick, CM_ButtonOtherClick, CM_BtnExit,
}

public enum eFocusState { None, FPS, Map, StartMenu, ComputerTerminal }

public static partial class FocusStateManager
{
    public static eFocusState CurrentState;
    public static void ChangeState(eFocusState state) { CurrentState = state; }
}

// One device's bindings: a control for each action on a pad, a key's name on a keyboard.
public partial class InputMap : Il2CppObjectBase
{
    public readonly Dictionary<InputAction, InputControlType> Pad = new();
    public readonly Dictionary<InputAction, string> Keys = new();
}

public partial class InputMapper : Il2CppObjectBase
{
    public static InputMapper Current;
    public InputMap m_currentGamepadMap, m_currentKeyboardMap, m_lastUsedInputMap;

    // The game's own bindings.
    public InputMapper()
    {
        var pad = m_currentGamepadMap = new InputMap();
        foreach (var (a, c) in new[]
        {
            (InputAction.MoveNorth, InputControlType.LeftStickY), (InputAction.MoveEast, InputControlType.LeftStickX),
            (InputAction.Jump, InputControlType.Action1), (InputAction.Crouch, InputControlType.Action2),
            (InputAction.Reload, InputControlType.Action3), (InputAction.Use, InputControlType.Action4),
            (InputAction.Tool_Secondary, InputControlType.Action4), (InputAction.Flashlight, InputControlType.DPadLeft),
            (InputAction.Aim, InputControlType.LeftTrigger), (InputAction.Fire, InputControlType.RightTrigger),
            (InputAction.FireAxis, InputControlType.RightTrigger), (InputAction.Dash, InputControlType.LeftStickButton),
            (InputAction.Run, InputControlType.LeftStickButton), (InputAction.Ping, InputControlType.RightStickButton),
            (InputAction.Map, InputControlType.DPadRight), (InputAction.Weapon_Class, InputControlType.DPadDown),
            (InputAction.Item_Next, InputControlType.RightBumper), (InputAction.Item_Previous, InputControlType.LeftBumper),
            (InputAction.Comms_Open, InputControlType.Back), (InputAction.Comms_Select, InputControlType.Action1),
            (InputAction.UI_Accept, InputControlType.Action1), (InputAction.Pause, InputControlType.Start),
            (InputAction.CM_ButtonClick, InputControlType.Action1), (InputAction.CM_ButtonOtherClick, InputControlType.Action3),
            (InputAction.CM_BtnExit, InputControlType.Action2),
        }) pad.Pad[a] = c;
        var keys = m_currentKeyboardMap = new InputMap();
        foreach (var (a, k) in new[]
        {
            (InputAction.Jump, "Space"), (InputAction.Crouch, "Left Ctrl"), (InputAction.Reload, "R"), (InputAction.Use, "E"),
            (InputAction.Flashlight, "F"), (InputAction.Aim, "Mouse 1"), (InputAction.Fire, "Mouse 0"), (InputAction.Dash, "Left Shift"),
            (InputAction.Ping, "Middle Mouse"), (InputAction.Map, "Tab"), (InputAction.Comms_Open, "Q"), (InputAction.Weapon_Class, "5"),
            (InputAction.UI_Accept, "Enter"),
        }) keys.Keys[a] = k;
        m_lastUsedInputMap = pad;
    }

    // The gamepad's map is the last used once the pad changes; the host sets the keyboard's.
    public void Update()
    {
        var d = InputManager.ActiveDevice;
        if (d.IsAttached && d.LastChangeTick == InputManager.CurrentTick) m_lastUsedInputMap = m_currentGamepadMap;
    }

    private static InputControl Control(InputAction action, InputMap map)
    {
        var d = InputManager.ActiveDevice;
        // Only the pad table is looked up, so with the keyboard's map, whose Pad is empty, every
        // button reads as up and every axis as 0 in this stub, while the game's mapper also reads
        // the keys and mouse buttons that the keyboard's map names.
        return map != null && d.IsAttached && map.Pad.TryGetValue(action, out var c) ? d.GetControl(c) : null;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool DoGetButton(InputAction action, InputMap map) => Control(action, map)?.IsPressed ?? false;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool DoGetButtonDown(InputAction action, InputMap map) => Control(action, map)?.WasPressed ?? false;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool DoGetButtonUp(InputAction action, InputMap map) => Control(action, map)?.WasReleased ?? false;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public float DoGetAxis(InputAction action, InputMap map) => Control(action, map)?.Value ?? 0f;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public string GetBindingName(InputAction action) => DoGetBindingName(action, m_lastUsedInputMap);

    public string DoGetBindingName(InputAction action, InputMap map)
    {
        if (map == null) return "";
        if (map.Keys.TryGetValue(action, out var k)) return k;
        return map.Pad.TryGetValue(action, out var c) ? NameOf(c) : "";
    }

    // The game's name of a pad control.
    static string NameOf(InputControlType c) => c switch
    {
        InputControlType.Action1 => "A", InputControlType.Action2 => "B", InputControlType.Action3 => "X", InputControlType.Action4 => "Y",
        InputControlType.LeftBumper => "LB", InputControlType.RightBumper => "RB", InputControlType.LeftTrigger => "LT",
        InputControlType.RightTrigger => "RT", InputControlType.LeftStickButton => "L3", InputControlType.RightStickButton => "R3",
        InputControlType.LeftStickX or InputControlType.LeftStickY => "Left Stick",
        InputControlType.RightStickX or InputControlType.RightStickY => "Right Stick",
        _ => c.ToString(),
    };
}
