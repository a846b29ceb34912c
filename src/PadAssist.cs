using System.Collections.Generic;
using Agents;
using BepInEx;
using BepInEx.Logging;
using CellMenu;
using GameData;
using Gear;
using HarmonyLib;
using InControl;
using LevelGeneration;
using Player;
using SNetwork;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace PadAssist;

/// <summary>
/// The players controlled on this machine and the controller each one uses. This base knows one
/// player only: the local one, driven by the device in use.
/// </summary>
public class Players
{
    /// <summary>
    /// A single shared array, so reading Numbers allocates nothing.
    /// </summary>
    private static readonly int[] One = [1];

    private nint _menuRoot;

    private PUI_CommunicationMenu? _menu;

#pragma warning disable CS8600, CS8619
    public static Players Now = new Players();
#pragma warning restore CS8600, CS8619

    public virtual bool Routes => false;

    /// <summary>The players being controlled here, in order.</summary>
    public virtual IReadOnlyList<int> Numbers => One;

    public virtual int Most => 1;

    public virtual int NumberOf(PlayerAgent? agent)
    {
        // Only an agent owned by the local peer is player 1; anything else, null included, is 0,
        // which Pad.Of treats as not controlled here.
        return agent != null && agent.Owner != null && agent.Owner.IsLocal ? 1 : 0;
    }

    public virtual PlayerAgent? AgentOf(int n)
    {
        return n == 1 ? PlayerManager.GetLocalPlayerAgent() : null;
    }

    public virtual bool Player1KeysOnly => false;

    /// <summary>The controller a player is driven by: for player 1 the device in use, for others none.</summary>
    public virtual InputDevice? PadOf(int n) => n == 1 ? Active() : null;

    /// <summary>Player 1's communication menu of the game's own HUD, found once and kept while that HUD stands.</summary>
    public virtual PUI_CommunicationMenu? CommsOf(int n)
    {
        PlayerGuiLayer hud = n == 1 ? GuiManager.PlayerLayer : null;
        if (hud == null)
        {
            return null;
        }
        // Searched again only under another HUD, or where the one found is gone.
        if (hud.Pointer != _menuRoot || _menu == null)
        {
            _menuRoot = hud.Pointer;
            _menu = hud.GetComponentInChildren<PUI_CommunicationMenu>(true);
        }
        return _menu;
    }

    public virtual bool Enter(int n) => n == 1;
    public virtual void Exit(int n) { }

    public virtual bool CommsAllowed(int n, bool opening) =>
        !opening || FocusStateManager.CurrentState == eFocusState.FPS;

    public Players()
    {
    }

    public virtual bool StepsPage(CM_PageBase page)
    {
        return false;
    }

#pragma warning disable CS8632
    public virtual uint? ColourOf(int n)
    {
        return null;
    }
#pragma warning restore CS8632

    /// <summary>True while the game's start menu has the focus.</summary>
    public virtual bool MenuOpen => FocusStateManager.CurrentState == eFocusState.StartMenu;

    /// <summary>
    /// The device in use, when it is attached and is not InControl's null device.
    /// </summary>
#pragma warning disable CS8632
    public static InputDevice? Active()
    {
        InputDevice? candidate = InputManager.ActiveDevice;
        // InControl can report its null device instead of null when nothing is in use, so that
        // device and a detached one both count as no controller.
        if (candidate is not { IsAttached: true } || candidate.Equals(InputDevice.Null))
        {
            return null;
        }

        return candidate;
    }
#pragma warning restore CS8632

    public virtual string PadText(int n)
    {
        return PadOf(n) != null ? "CONTROLLER" : "NO CONTROLLER";
    }

}

/// <summary>
/// Reads a controller as menu keys: buttons on the press, directions from the D-pad or the left stick
/// with a repeat while held.
/// </summary>
internal static class Pad
{
    public enum Key
    {
        None,
        Up,
        Down,
        Left,
        Right,
        Enter,
        Letters,
        Back,
        Pick,
        Earlier,
        Later,
    }

    /// <summary>A key handed in from outside, returned by the next read.</summary>
    public static Key Injected = Key.None;

    /// <summary>
    /// The controller of a player, or null when the player is not one of those controlled here.
    /// </summary>
    public static InputDevice? Of(PlayerAgent? player)
    {
        Players ledger = Players.Now;
        int number = ledger.NumberOf(player);
        // A number of 0 or below returns null without asking PadOf.
        return number <= 0 ? null : ledger.PadOf(number);
    }

    /// <summary>
    /// True when the controller changed within the last 90 input ticks.
    /// </summary>
    public static bool JustUsed(InputDevice? pad)
    {
        if (pad is null)
        {
            return false;
        }

        try
        {
            // Ticks are unsigned, so a LastChangeTick ahead of CurrentTick wraps to a huge
            // difference and reads as not used. With CurrentTick 1000 and LastChangeTick 950 the
            // difference is 50, which is under 90, so this is true.
            return InputManager.CurrentTick - pad.LastChangeTick < 90UL;
        }
        catch
        {
            // Any failure reading the ticks counts as not used.
            return false;
        }
    }

    /// <summary>
    /// A direction is read from the D-pad, else from the stick once it is past half way; it counts on
    /// the first press, again after 0.4 s held, and then every 0.1 s.
    /// </summary>
    public static Key Read(InputDevice? pad, Repeat r)
    {
        // An injected key is returned once and cleared, ahead of any controller and even when pad
        // is null.
        if (Injected != Key.None)
        {
            Key injected = Injected;
            Injected = Key.None;
            return injected;
        }

        if (pad == null)
        {
            return Key.None;
        }

        // Only one key is returned per read, and the first button in this order wins. Returning
        // here leaves the repeat state untouched, so a held direction keeps its timing.
        if (pad.Action1.WasPressed)
        {
            return Key.Pick;
        }

        if (pad.Action2.WasPressed)
        {
            return Key.Back;
        }

        if (pad.Action3.WasPressed)
        {
            return Key.Enter;
        }

        if (pad.Action4.WasPressed)
        {
            return Key.Letters;
        }

        if (pad.LeftBumper.WasPressed)
        {
            return Key.Earlier;
        }

        if (pad.RightBumper.WasPressed)
        {
            return Key.Later;
        }

        Key read = Key.None;
        float x = pad.LeftStickX.Value;
        float y = pad.LeftStickY.Value;

        // The D-pad beats the stick. On the stick a tie between x and y goes vertical: x 0.6, y
        // 0.6 reads as Up.
        if (pad.DPadUp.IsPressed)
        {
            read = Key.Up;
        }
        else if (pad.DPadDown.IsPressed)
        {
            read = Key.Down;
        }
        else if (pad.DPadLeft.IsPressed)
        {
            read = Key.Left;
        }
        else if (pad.DPadRight.IsPressed)
        {
            read = Key.Right;
        }
        else if (Mathf.Abs(x) > 0.5f || Mathf.Abs(y) > 0.5f)
        {
            read = Mathf.Abs(x) > Mathf.Abs(y) ? (x > 0 ? Key.Right : Key.Left) : (y > 0 ? Key.Up : Key.Down);
        }

        float now = Time.unscaledTime;
        // Releasing clears Held, so the next press counts at once.
        if (read == Key.None)
        {
            r.Held = Key.None;
            return Key.None;
        }

        // A new direction counts at once and starts the 0.4 s wait. Pressed at 10.0 s and held, it
        // counts at 10.0, 10.4, 10.5, 10.6 and so on.
        if (read != r.Held)
        {
            r.Held = read;
            r.Next = now + 0.4f;
            return read;
        }

        if (now < r.Next)
        {
            return Key.None;
        }

        r.Next = now + 0.1f;
        return read;
    }

    /// <summary>
    /// Each reader keeps its own Repeat; readers sharing one would use up each other's repeats.
    /// </summary>
    public class Repeat
    {
        public Key Held = Key.None;
        public float Next;
    }
}
