/*
 * Intercepts the game's input mapper queries with Harmony so that answers for player 1's pad can
 * come from Buttons instead of the game. This happens only when the queried map is the current
 * gamepad map and Players.Now.Routes is false. Each prefix defers to the shared Answer or its own
 * check: returning true lets the original method run, and returning false skips it and keeps the
 * forced __result. Held also turns a false Dash answer into true while Sprint.On(1) holds. Named
 * swaps binding labels based on the last-used map.
 */
using HarmonyLib;
using UnityEngine;

namespace PadAssist;

internal static class Reads
{
    public static bool PadUsedLast()
    {
        var mapper = InputMapper.Current;
        // True only when an input mapper exists and its last-used map is the gamepad map; false
        // when no mapper is current.
        return mapper != null && IsPad(mapper.m_lastUsedInputMap);
    }

    private static bool IsPad(Il2CppInterop.Runtime.InteropTypes.Il2CppObjectBase map)
    {
        var mapper = InputMapper.Current;
        // Compares native Pointer values rather than wrapper references, so two managed wrappers
        // around the same gamepad map still match.
        return mapper != null && map != null
            && mapper.m_currentGamepadMap != null
            && map.Pointer == mapper.m_currentGamepadMap.Pointer;
    }

    /// <summary>
    /// The kind code picks the query: 0 held, 1 pressed, 2 released, as passed by the three button
    /// patches.
    /// </summary>
    private static bool Answer(InputAction action, Il2CppInterop.Runtime.InteropTypes.Il2CppObjectBase map, int kind, ref bool result)
    {
        if (Players.Now.Routes || !IsPad(map))
        {
            return true;
        }

        bool forced;
        // When Buttons has no answer for this action, the game's own result stands.
        if (!Buttons.Answers(action, kind, 1, Players.Now.PadOf(1), out forced))
        {
            return true;
        }

        result = forced;
        return false;
    }

    [HarmonyPatch(typeof(InputMapper), nameof(InputMapper.DoGetButton))]
    private static class Held
    {
        private static bool Prefix(InputAction action, Il2CppInterop.Runtime.InteropTypes.Il2CppObjectBase map, ref bool __result)
        {
            return Answer(action, map, 0, ref __result);
        }

        private static void Postfix(InputAction action, Il2CppInterop.Runtime.InteropTypes.Il2CppObjectBase map, ref bool __result)
        {
            // Runs after the original or forced answer; it only ever raises Dash from false to
            // true, never clears a press.
            if (!__result && action == InputAction.Dash && !Players.Now.Routes && IsPad(map) && Sprint.On(1))
            {
                __result = true;
            }
        }
    }

    [HarmonyPatch(typeof(InputMapper), nameof(InputMapper.DoGetButtonDown))]
    private static class Pressed
    {
        private static bool Prefix(InputAction action, Il2CppInterop.Runtime.InteropTypes.Il2CppObjectBase map, ref bool __result)
        {
            return Answer(action, map, 1, ref __result);
        }
    }

    [HarmonyPatch(typeof(InputMapper), nameof(InputMapper.DoGetButtonUp))]
    private static class Released
    {
        private static bool Prefix(InputAction action, Il2CppInterop.Runtime.InteropTypes.Il2CppObjectBase map, ref bool __result)
        {
            return Answer(action, map, 2, ref __result);
        }
    }

    [HarmonyPatch(typeof(InputMapper), nameof(InputMapper.DoGetAxis))]
    private static class Axis
    {
        private static bool Prefix(InputAction action, Il2CppInterop.Runtime.InteropTypes.Il2CppObjectBase map, ref float __result)
        {
            if (Players.Now.Routes || !IsPad(map))
            {
                return true;
            }

            float forced;
            if (!Buttons.Axis(action, 1, Players.Now.PadOf(1), out forced))
            {
                return true;
            }

            __result = forced;
            return false;
        }
    }

    [HarmonyPatch(typeof(InputMapper), nameof(InputMapper.GetBindingName))]
    private static class Named
    {
        private static bool Prefix(InputAction action, ref string __result)
        {
            if (Players.Now.Routes)
            {
                return true;
            }

            var mapper = InputMapper.Current;
            // There is no map argument here, so the last-used map decides whether gamepad labels
            // apply.
            if (mapper == null || !IsPad(mapper.m_lastUsedInputMap))
            {
                return true;
            }

            var label = Buttons.Name(action, 1);
            if (label == null)
            {
                return true;
            }

            __result = label;
            return false;
        }
    }
}
