using InControl;
using UnityEngine;

namespace PadAssist;

public static partial class Comms
{
    /// <summary>Whether the menu asked for has been seen standing, so First and Title run once.</summary>
    private static readonly bool[] Stood = new bool[5];

    /// <summary>The time by which the game has to have put up a menu asked for; past it the ask is given up.</summary>
    private static readonly float[] StandBy = new float[5];

    /// <summary>The player's menu on the pad: the Comms button opens and closes it, the D-pad moves,
    /// A picks, B steps back.</summary>
    private static void Drive(int n)
    {
        State st = States[n] ??= new State();
        InputDevice pad = Players.Now.PadOf(n);
        PUI_CommunicationMenu menu = Players.Now.CommsOf(n);
        if (!Buttons.Wanted || pad == null || menu == null || !InLevel)
        {
            if (Open[n])
            {
                if (!GameUpdates(n) && menu != null && menu.m_active)
                    menu.SetActive(false);
                Closed(n, st, pad);
                Say(n, st, "the menu ended (left the level, or no controller)");
            }
            return;
        }

        int frame = Time.frameCount;
        if (st.Frame == frame && st.Pad == pad.Pointer)
            return;
        st.Frame = frame;
        st.Pad = pad.Pointer;

        // Edges against the frame before.
        bool back = Down(pad, Buttons.Of(n, Buttons.Act.Comms)), a = Down(pad, InputControlType.Action1),
            b = Down(pad, InputControlType.Action2), up = Down(pad, InputControlType.DPadUp), down = Down(pad, InputControlType.DPadDown);
        bool backNow = back && !st.Back, aNow = a && !st.A, bNow = b && !st.B, upNow = up && !st.Up, downNow = down && !st.Down;
        st.Back = back;
        st.A = a;
        st.B = b;
        st.Up = up;
        st.Down = down;
        float now = Time.unscaledTime;
        // A menu the game has closed isn't opened again in the same frame: player 1's game has to hear Comms let go first.
        if (Ended(n, st, pad, menu))
            return;
        if (!Open[n])
        {
            if (backNow && MayOpen(n, menu))
            {
                Open[n] = true;
                st.ByPad = true;
                Stood[n] = false;
                StandBy[n] = now + 0.5f;
                // Player 1's the game opens, hearing its Comms action held.
                if (!GameUpdates(n))
                    menu.SetActive(true);
                Say(n, st, "opened the communication menu");
            }
            return;
        }

        if (!Stood[n])
        {
            if (!menu.m_active)
            {
                // The game never put it up: given back, so its buttons are heard again.
                if (now > StandBy[n])
                {
                    Closed(n, st, pad);
                    Say(n, st, "the game didn't open the menu");
                }
                return;
            }
            Stood[n] = true;
            First(menu);
            Title(menu, st);
        }

        if (backNow)
        {
            if (!GameUpdates(n))
                menu.SetActive(false);
            Closed(n, st, pad);
            Say(n, st, "closed the communication menu");
            return;
        }
        if (aNow)
            Pick(menu, n, st);
        else if (bNow)
            Back(menu, n, st);
        else if (upNow || downNow || ((up || down) && now >= st.Next))
        {
            Move(menu, up ? -1 : 1);
            st.Next = now + (upNow || downNow ? FirstRepeat : Repeat);
            // A note of an empty category is for the line it was picked on.
            if (st.Noted)
            {
                st.Noted = false;
                Title(menu, st);
            }
        }

        Ended(n, st, pad, menu);
    }

    /// <summary>A menu the game has taken down (a line said, B at the first lines, a new HUD) ends.</summary>
    private static bool Ended(int n, State st, InputDevice pad, PUI_CommunicationMenu menu)
    {
        if (!Open[n] || !Stood[n] || menu.m_active)
            return false;
        Closed(n, st, pad);
        Say(n, st, "the menu closed");
        return true;
    }

    private static bool Down(InputDevice pad, InputControlType c) =>
        c != InputControlType.None && pad.GetControl(c) is { } control && control.IsPressed;

    private static void Say(int n, State st, string what)
    {
        if (st.Said++ < 12)
            Plugin.L.LogInfo($"comms: player {n}: {what}");
    }
}
