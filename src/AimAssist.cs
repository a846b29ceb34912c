/*
 * Aim assist for a gamepad-driven first-person camera, kept as one State per look controller in a
 * dictionary keyed by the controller's native pointer. A Harmony prefix on GamepadLookUpdate
 * records how hard the stick is pushed and the camera's yaw and pitch before the game turns it.
 * The postfix hands the same State to Step. Target choice ranks an enemy's weak spots, head, limbs
 * or body by their angle from the view direction and keeps the first one that passes a
 * line-of-sight test. Update runs a sweep at most every five seconds that drops States whose
 * camera is gone, and it clears them all outside a level.
 */
using System;
using System.Collections.Generic;
using CharacterDestruction;
using Enemies;
using Gear;
using HarmonyLib;
using Il2CppInterop.Runtime.InteropTypes.Arrays;
using UnityEngine;

namespace PadAssist;

internal static partial class AimAssist
{
    private const float MeleeReach = 4.5f;
    /// <summary>
    /// Width turns this into an angular half-width: at 10 m, atan2(0.4, 10) is about 2.29 degrees.
    /// </summary>
    private const float EnemyRadius = 0.4f; // a body's width either side of where it stands
    private const float SnapTime = 0.22f;
    private const float PullGain = 16f;
    private const float HipReach = 0.6f;
    private const float StickTurns = 0.05f;
    private const float StickRest = 0.15f;
    private const float StickFree = 0.7f;
    private const float SlowMost = 0.7f;
    /// <summary>
    /// Part multiplies a head's or weak spot's angle by this, so a head 10 degrees off scores 5 and
    /// beats a body 8 degrees off.
    /// </summary>
    private const float HeadFavour = 0.5f;
    /// <summary>
    /// Shared by Prefix and Postfix, so only the first five errors in total are logged.
    /// </summary>
    private static int _errors;
    private static int _enemyErrors;
    /// <summary>
    /// Unscaled time before which Update skips its sweep.
    /// </summary>
    private static float _tidyAt;

    public static void Update()
    {
        if (States.Count == 0) return;
        if (GameStateManager.CurrentStateName != eGameStateName.InLevel)
        {
            States.Clear();
            return;
        }
        float now = Time.unscaledTime;
        // Unscaled time keeps the sweep interval steady even if the game's time scale changes.
        if (now < _tidyAt) return;
        _tidyAt = now + 5f;
        // Keys are gathered first and removed afterwards, because removing from a Dictionary while
        // enumerating it throws.
        List<nint> gone = null;
        foreach (KeyValuePair<nint, State> pair in States)
        {
            // Null entries stay in the dictionary, since they mark controllers For has already
            // found not to be FPSCameras. Only entries whose camera has since compared equal to
            // null are removed.
            if (pair.Value != null && pair.Value.Cam == null)
            {
                gone ??= new List<nint>();
                gone.Add(pair.Key);
            }
        }
        if (gone != null)
        {
            foreach (nint key in gone) States.Remove(key);
        }
    }

    private static State For(LookCameraController look)
    {
        // A controller that is not an FPSCamera is stored as null, so the cast is tried only once
        // and later calls return null.
        if (States.TryGetValue(look.Pointer, out State state)) return state;
        FPSCamera cam = look.TryCast<FPSCamera>();
        state = cam == null ? null : new State { Cam = cam };
        States[look.Pointer] = state;
        return state;
    }

    /// <summary>
    /// Clears the current target only; Rest also ends aiming and the snap window.
    /// </summary>
    private static void Drop(State s)
    {
        s.Enemy = null;
        s.Limb = null;
        s.Part = null;
        s.Bone = null;
        s.What = "";
        s.SpotOf = IntPtr.Zero;
    }

    private static void Rest(State s)
    {
        Drop(s);
        s.Aiming = false;
        s.SnapUntil = 0f;
    }

    /// <summary>
    /// Yaw accumulates without bounds, while pitch is clamped between -limit.x and -limit.y, with
    /// both pitch limits negated.
    /// </summary>
    private static void Turn(FPSCamera cam, float yaw, float pitch)
    {
        cam.m_yaw += yaw;
        float next = cam.m_pitch + pitch;
        Vector2 limit = cam.m_pitchLimit;
        if (next < -limit.x) next = -limit.x;
        else if (next > -limit.y) next = -limit.y;
        cam.m_pitch = next;
    }

    private static void Log(State s, float now)
    {
        // A negative LogFrom means no window has started yet, so the first call only starts one.
        if (s.LogFrom < 0f)
        {
            s.LogFrom = now;
            return;
        }
        if (now - s.LogFrom < 1f) return;
        // The report is written only once at least one second has passed and the view turned at
        // least one degree in that time. Every window's sums are zeroed either way.
        if (s.SumAll >= 1f)
        {
            string target = s.Enemy != null ? $"; now on {s.Enemy.name}'s {s.What}, {s.Distance:0} m, {s.Angle:0.0} degrees off" : "";
            Plugin.L.LogInfo($"aim assist: {Name(s)}'s view turned {s.SumAll:0.0} degrees in {now - s.LogFrom:0.0} s ({s.SumAiming:0.0} of it aiming): snap {s.SumSnap:0.0}, pull {s.SumPull:0.0}, follow {s.SumFollow:0.0}{target}");
        }
        s.LogFrom = now;
        s.SumSnap = s.SumPull = s.SumFollow = s.SumAll = s.SumAiming = 0f;
    }

    private static Vector3 Minus(Vector3 a, Vector3 b)
    {
        return new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
    }

    private static float Length(Vector3 v)
    {
        return Mathf.Sqrt(v.x * v.x + v.y * v.y + v.z * v.z);
    }

    private static float Width(float distance)
    {
        return Mathf.Atan2(EnemyRadius, distance) * Mathf.Rad2Deg;
    }

    /// <summary>
    /// For forward (0,0,1) and direction (1,0,1), the cosine is 1/1.414 = 0.707, which gives 45
    /// degrees. The clamp stops Acos from returning NaN when rounding pushes the ratio just past
    /// ±1.
    /// </summary>
    private static float Angle(Vector3 a, Vector3 b)
    {
        float lengthA = Length(a);
        float lengthB = Length(b);
        // A near-zero vector gives 180 degrees, so such a candidate sorts last.
        if (lengthA < 1e-06f || lengthB < 1e-06f) return 180f;
        return Mathf.Acos(Mathf.Clamp((a.x * b.x + a.y * b.y + a.z * b.z) / (lengthA * lengthB), -1f, 1f)) * Mathf.Rad2Deg;
    }

    private static float Yaw(Vector3 d)
    {
        // Measured from +z toward +x, so +z gives 0 degrees and +x gives 90.
        return Mathf.Atan2(d.x, d.z) * Mathf.Rad2Deg;
    }

    private static float Pitch(Vector3 d)
    {
        float length = Length(d);
        if (length < 1e-06f) return 0f;
        // Negated, so a direction above the horizon gives a negative pitch: (0,1,1) gives -45
        // degrees.
        return -Mathf.Asin(Mathf.Clamp(d.y / length, -1f, 1f)) * Mathf.Rad2Deg;
    }

    private static Quaternion Frame(FPSCamera cam)
    {
        // Uses the camera's grandparent rotation, or identity when either level of the hierarchy
        // is missing.
        Transform parent = cam.transform.parent;
        Transform frame = parent != null ? parent.parent : null;
        return frame != null ? frame.rotation : Quaternion.identity;
    }

    // v turned by the inverse of q
    private static Vector3 In(Quaternion q, Vector3 v)
    {
        // Negating the vector part gives the conjugate, which equals the inverse only for a unit
        // quaternion. The lines below use the form v + w·t + q×t, where t = 2(q×v).
        float x = -q.x;
        float y = -q.y;
        float z = -q.z;
        float w = q.w;
        float tx = 2f * (y * v.z - z * v.y);
        float ty = 2f * (z * v.x - x * v.z);
        float tz = 2f * (x * v.y - y * v.x);
        return new Vector3(v.x + w * tx + (y * tz - z * ty), v.y + w * ty + (z * tx - x * tz), v.z + w * tz + (x * ty - y * tx));
    }

    private static string Name(State s)
    {
        // Reading the owner's properties may throw, so any failure falls back to "a player". The
        // slot is shown 1-based.
        try
        {
            if (s.Owner == null) return "a player";
            return $"{s.Owner.PlayerName ?? "a player"} (slot {s.Owner.PlayerSlotIndex + 1})";
        }
        catch
        {
            return "a player";
        }
    }

    private static bool Sees(Vector3 from, Vector3 spot)
    {
        // True when nothing on the sentry-gun detection blocker layers lies between the two
        // points.
        return !Physics.Linecast(from, spot, LayerManager.MASK_SENTRYGUN_DETECTION_BLOCKERS);
    }

    private static Vector3 Middle(Dam_EnemyDamageLimb limb, out Collider part)
    {
        // part comes back null when the limb has no collider, and the limb's transform position is
        // used instead.
        part = limb.GetComponent<Collider>();
        return part != null ? part.bounds.center : limb.transform.position;
    }

    private static void Hold(State s, EnemyAgent e, Dam_EnemyDamageLimb limb, Collider part, string what)
    {
        s.Enemy = e;
        s.Limb = limb;
        s.Part = part;
        s.Bone = limb.transform;
        s.What = what;
    }

    private static bool Choose(State s, EnemyAgent e, Vector3 pos, Vector3 forward, bool melee)
    {
        AimAt aim = Settings.AimAt;
        Il2CppReferenceArray<Dam_EnemyDamageLimb> limbs = e.Damage != null ? e.Damage.DamageLimbs : null;
        // For melee or a shotgun, Part weighs every candidate at once. If it finds nothing, both
        // the weak-spot pass and the head check below are skipped, and the body is the only
        // fallback.
        if ((melee || s.Shotgun) && aim != AimAt.Body)
        {
            if (limbs != null && Part(s, e, limbs, pos, forward, aim, melee)) return true;
        }
        else if (aim == AimAt.WeakSpot && limbs != null)
        {
            var spots = new List<(float Off, Dam_EnemyDamageLimb Limb, Collider Part, Vector3 Spot)>();
            for (int i = 0; i < limbs.Length; i++)
            {
                Dam_EnemyDamageLimb limb = limbs[i];
                if (limb == null || limb.m_type != eLimbDamageType.Weakspot || limb.IsDestroyed) continue;
                Vector3 middle = Middle(limb, out Collider part);
                spots.Add((Angle(forward, Minus(middle, pos)), limb, part, middle));
            }
            // Weak spots are tried from nearest to farthest in angle, and the first one in line of
            // sight is held.
            spots.Sort((a, b) => a.Off.CompareTo(b.Off));
            foreach (var spot in spots)
            {
                if (Sees(pos, spot.Spot))
                {
                    Hold(s, e, spot.Limb, spot.Part, "weak spot");
                    return true;
                }
            }
        }

        // The head comes before the body unless the mode is Body. In Body mode the head is tried
        // only after the body is hidden. When Choose returns false, the State is left unchanged.
        if (!melee && !s.Shotgun && aim != AimAt.Body && Head(s, e, pos)) return true;

        Transform body = e.AimTargetBody;
        if (body != null && Sees(pos, body.position))
        {
            s.Enemy = e;
            s.Limb = null;
            s.Part = null;
            s.Bone = body;
            s.What = "body";
            return true;
        }
        if (aim == AimAt.Body) return Head(s, e, pos);
        return false;
    }

    private static bool Head(State s, EnemyAgent e, Vector3 pos)
    {
        Dam_EnemyDamageLimb head = e.m_headLimb;
        // An armoured or destroyed head is never chosen.
        if (head == null || head.IsDestroyed || head.m_type == eLimbDamageType.Armor) return false;
        Vector3 middle = Middle(head, out Collider part);
        if (!Sees(pos, middle)) return false;
        Hold(s, e, head, part, "head");
        return true;
    }

    // 0 for anything that is not an arm or a leg, 1 and 2 for the arms' parts, 3 and 4 for the legs'
    private static int ArmOrLeg(Dam_EnemyDamageLimb limb)
    {
        // Both codes of each pair map to one group. The group indexes Part's five-entry lost
        // array.
        CD_CharacterDestructionCollider destruction = limb.m_destruction;
        if (destruction == null) return 0;
        switch ((int)destruction.m_bodyPart)
        {
            case 2:
            case 3:
                return 1;
            case 4:
            case 5:
                return 2;
            case 9:
            case 10:
                return 3;
            case 11:
            case 12:
                return 4;
            default:
                return 0;
        }
    }

    private static bool Part(State s, EnemyAgent e, Il2CppReferenceArray<Dam_EnemyDamageLimb> limbs, Vector3 pos, Vector3 forward, AimAt mode, bool melee)
    {
        Dam_EnemyDamageLimb head = e.m_headLimb;
        // Limbs are matched to the head by native pointer, not by managed reference.
        nint headAt = head != null ? head.Pointer : IntPtr.Zero;
        bool[] lost = new bool[5];
        var parts = new List<(float Off, Dam_EnemyDamageLimb Limb, Collider Part, Vector3 Spot, int Side, string What)>();
        for (int i = 0; i < limbs.Length; i++)
        {
            Dam_EnemyDamageLimb limb = limbs[i];
            if (limb == null) continue;
            int side = ArmOrLeg(limb);
            // A destroyed limb marks its whole group as lost, so the group's remaining parts are
            // skipped below. Group 0 is marked but never consulted.
            if (limb.IsDestroyed)
            {
                lost[side] = true;
                continue;
            }
            if (limb.m_type == eLimbDamageType.Armor) continue;
            float weight = 1f;
            string what;
            if (mode == AimAt.WeakSpot && limb.m_type == eLimbDamageType.Weakspot)
            {
                what = "weak spot";
                weight = HeadFavour;
            }
            else if (limb.Pointer == headAt)
            {
                what = "head";
                weight = HeadFavour;
            }
            else
            {
                // Arms and legs are candidates only in melee, and only when they can be destroyed.
                // Any other non-head, non-weak-spot limb is dropped.
                if (!melee || side == 0 || !limb.HasDestruction()) continue;
                what = side <= 2 ? "arm" : "leg";
            }
            Vector3 middle = Middle(limb, out Collider part);
            parts.Add((Angle(forward, Minus(middle, pos)) * weight, limb, part, middle, side, what));
        }

        // The body is a candidate only for a shotgun, and it is scored at its raw angle without
        // HeadFavour.
        Transform body = melee ? null : e.AimTargetBody;
        if (body != null)
        {
            Vector3 spot = body.position;
            parts.Add((Angle(forward, Minus(spot, pos)), null, null, spot, 0, "body"));
        }

        // Candidates are ranked by weighted angle, and visibility is tested only while walking
        // that order.
        parts.Sort((a, b) => a.Off.CompareTo(b.Off));
        foreach (var part in parts)
        {
            if (part.Side != 0 && lost[part.Side]) continue;
            if (!Sees(pos, part.Spot)) continue;
            if (part.Limb != null)
            {
                Hold(s, e, part.Limb, part.Part, part.What);
            }
            else
            {
                s.Enemy = e;
                s.Limb = null;
                s.Part = null;
                s.Bone = body;
                s.What = "body";
            }
            return true;
        }
        return false;
    }

    private static bool IsShotgun(ItemEquippable item)
    {
        if (item.TryCast<Shotgun>() != null) return true;
        try
        {
            // A gun counts as a shotgun if its archetype fires more than one bullet. An exception
            // while reading the archetype counts as not a shotgun.
            return item.ArchetypeData != null && item.ArchetypeData.ShotgunBulletCount > 1;
        }
        catch
        {
            return false;
        }
    }

    public static string Describe()
    {
        // One header line, then one line for each non-null State. The held item is described with
        // shotgun taking precedence over gun, and gun over melee.
        List<string> lines = new List<string> { $"aim assist: {Settings.AimText}; cameras {States.Count}" };
        foreach (State s in States.Values)
        {
            if (s == null) continue;
            string target = s.Enemy == null ? "none" : $"{s.Enemy.name}'s {s.What}, {s.Angle:0.0} degrees off, {s.Distance:0.0} m";
            string holding = s.Shotgun ? "shotgun" : s.Gun ? "gun" : s.Melee != null ? "melee" : "nothing to aim";
            // Angle of the camera's grandparent rotation from identity, or 0 when the camera is
            // gone.
            float frame = s.Cam != null ? Quaternion.Angle(Frame(s.Cam), Quaternion.identity) : 0f;
            lines.Add($"  {Name(s)}: {holding}{(s.Aiming ? ", aiming" : "")}; stick {s.Stick:0.00}, slowed to {s.Slow:0.00}; " +
                $"controller used {Time.unscaledTime - s.PadAt:0.0} s ago; target {target}; targets so far {s.Targets}, snaps {s.Snaps}, turned {s.Turned:0} degrees; " +
                $"its frame turned {frame:0.0} degrees from the world's");
        }
        return string.Join("\n", lines);
    }

    /// <summary>
    /// Keyed by the look controller's native pointer. A value is null when that controller is not
    /// an FPSCamera.
    /// </summary>
    private static readonly Dictionary<nint, State> States = new Dictionary<nint, State>();

    internal class State
    {
        public FPSCamera Cam;
        public Player.LocalPlayerAgent Owner;
        public nint OwnerAt;
        public float Stick; // what the last stick said about how hard is pushed, 0 nothing to 1 all the way
        public float YawBefore;
        public float PitchBefore; // what the camera is doing before the game's own Update, so how far it turned can be read after
        public float PickAt;
        public float SnapUntil;
        public nint ItemAt;
        public bool Gun;
        public bool Shotgun;
        public Gear.MeleeWeaponFirstPerson Melee;
        public Enemies.EnemyAgent Enemy;
        public Dam_EnemyDamageLimb Limb;
        public Collider Part;
        public Transform Bone;
        public nint Left;
        public float LeftUntil;
        public nint SpotOf;
        public float SpotAt;
        public Vector3 SpotPos;
        public int Targets;
        public int Snaps;
        public float Angle;
        public float Distance;
        public float Turned;
        public bool Aiming;
        public float SumSnap, SumPull, SumFollow, SumAll, SumAiming;
        /// <summary>
        /// 1 until something slows the view.
        /// </summary>
        public float Slow = 1f;
        /// <summary>
        /// Starts far in the past, so Describe reports a long gap before any controller input.
        /// </summary>
        public float PadAt = -100f;
        public string What = "";
        /// <summary>
        /// Negative until Log starts its first window.
        /// </summary>
        public float LogFrom = -1f;
    }

    [HarmonyPatch(typeof(LookCameraController), "GamepadLookUpdate")]
    private static class Look
    {
        private static void Prefix(LookCameraController __instance, float axisHor, float axisVer)
        {
            try
            {
                // Nothing is recorded when assist strength is zero or the game is not in a level.
                if (Settings.AimStrength <= 0f || __instance == null || GameStateManager.CurrentStateName != eGameStateName.InLevel) return;
                State state = For(__instance);
                if (state == null) return;
                float speed = state.Cam.m_lookSpeedModifier;
                float push = Mathf.Sqrt(axisHor * axisHor + axisVer * axisVer);
                // The push is divided by the camera's look speed modifier when that is above 0.01.
                // Axes (0.3, 0.4) with modifier 2 give push 0.5 and a stick of 0.25, clamped to
                // 0..1.
                state.Stick = Mathf.Clamp01(speed > 0.01f ? push / speed : push);
                state.YawBefore = state.Cam.m_yaw;
                state.PitchBefore = state.Cam.m_pitch;
            }
            catch (Exception ex)
            {
                if (_errors++ < 5) Plugin.L.LogError($"aim assist, the stick: {ex}");
            }
        }

        private static void Postfix(LookCameraController __instance)
        {
            try
            {
                // The same gates as Prefix, checked again so that no Step runs when a setting or
                // state changed in between.
                if (Settings.AimStrength <= 0f || __instance == null || GameStateManager.CurrentStateName != eGameStateName.InLevel) return;
                State state = For(__instance);
                if (state != null) Step(state);
            }
            catch (Exception ex)
            {
                if (_errors++ < 5) Plugin.L.LogError($"aim assist: {ex}");
            }
        }
    }
}
