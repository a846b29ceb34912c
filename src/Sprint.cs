using System.Collections.Generic;
using InControl;
using UnityEngine;

namespace PadAssist;

/// <summary>Sprint as a toggle: the run button turns it on and off, and standing still for a
/// moment turns it off. With the setting off it is never held.</summary>
public static class Sprint
{
    /// <summary>
    /// Keyed by player number. Entries are never removed.
    /// </summary>
    private static readonly Dictionary<int, bool> Held = new Dictionary<int, bool>();
    /// <summary>When each player last came to a stand, or -1 while they are moving.</summary>
    private static readonly Dictionary<int, float> StillSince = new Dictionary<int, float>();

    public static bool On(int player)
    {
        return Settings.SprintToggle && Held.TryGetValue(player, out var v) && v;
    }

    public static void Update(int player, InputDevice pad)
    {
        // Clearing here means that turning the setting back on starts with sprint off.
        if (pad == null || !Settings.SprintToggle)
        {
            Held[player] = false;
            return;
        }

        bool held = On(player);
        float now = Time.time;
        bool pressed = Buttons.RunPressed(player, pad);
        if (pressed)
        {
            held = !held;
        }

        // Standing still lets go of it; turning it on while still gives a short grace first.
        if (pad.LeftStick.Vector.magnitude > 0.25f) StillSince[player] = -1f;
        else if (pressed && held) StillSince[player] = now + 0.35f;
        else
        {
            if (!StillSince.TryGetValue(player, out float since) || since < 0f) StillSince[player] = now;
            else if (held && now - since > 0.15f) held = false;
        }
        Held[player] = held;
    }
}
