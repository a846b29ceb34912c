using System;
using Enemies;
using UnityEngine;

namespace PadAssist;

internal static partial class AimAssist
{
    private const float LeaveFor = 1f; // how long an enemy the stick pushed away from is passed over
    private const float PickEvery = 0.1f;

    private static void Step(State s)
    {
        float now = Time.unscaledTime;
        Help(s, now);
        Log(s, now);
    }

    private static void Help(State s, float now)
    {
        FPSCamera cam = s.Cam;
        Player.LocalPlayerAgent owner = cam.Owner;
        nint ownerAt = owner != null ? owner.Pointer : IntPtr.Zero;
        if (ownerAt != s.OwnerAt)
        {
            s.Owner = owner;
            s.OwnerAt = ownerAt;
            Rest(s);
        }
        s.Slow = 1f;
        InControl.InputDevice pad = owner != null ? Pad.Of(owner) : null;
        if (Pad.JustUsed(pad)) s.PadAt = now;
        // Only a player on a controller: from its use until the mouse or keyboard is used after it (player 1's,
        // by the game's last used map, as the HUD buttons read it), or until it is gone. A pad held still still counts.
        if (pad == null || s.PadAt < 0f || (Players.Now.NumberOf(owner) == 1 && !Reads.PadUsedLast()))
        {
            Rest(s);
            return;
        }

        ItemEquippable item = owner.Inventory != null ? owner.Inventory.WieldedItem : null;
        nint itemAt = item != null ? item.Pointer : IntPtr.Zero;
        if (itemAt != s.ItemAt)
        {
            s.ItemAt = itemAt;
            Rest(s);
        }
        s.Gun = item != null && item.TryCast<Gear.BulletWeapon>() != null;
        s.Shotgun = s.Gun && IsShotgun(item);
        s.Melee = item != null && Settings.AimMelee ? item.TryCast<Gear.MeleeWeaponFirstPerson>() : null;
        if (!s.Gun && s.Melee == null)
        {
            Rest(s);
            return;
        }

        bool aiming = s.Melee != null ? s.Melee.IsCharging : item.AimButtonHeld;
        bool begun = aiming && !s.Aiming;
        if (begun)
        {
            // Aiming begun: a fresh pick and one snap.
            Drop(s);
            s.PickAt = 0f;
            s.SnapUntil = now + SnapTime;
        }
        else if (!aiming && s.Aiming) s.SnapUntil = 0f;
        s.Aiming = aiming;
        // Without aiming only while the stick turns, and never a turn of its own.
        if (!aiming && (!Settings.AimHip || s.Stick <= StickTurns))
        {
            Drop(s);
            return;
        }

        Quaternion frame = Frame(cam);
        Vector3 pos = cam.transform.position;
        float range = s.Melee != null ? MeleeReach : Settings.AimRange;
        float reach = aiming ? Settings.AimReach : Settings.AimReach * HipReach;
        // The stick's own turn this frame, in yaw and pitch.
        float stickYaw = Mathf.DeltaAngle(s.YawBefore, cam.m_yaw);
        float stickPitch = cam.m_pitch - s.PitchBefore;

        // Follow: the spot's own movement since the frame before, seen from where the camera is now. It goes before
        // the target is checked, so an enemy that moved is measured from where the view went along with it.
        if (s.Enemy != null && s.Bone != null && s.SpotOf == s.Bone.Pointer && now - s.SpotAt < 0.1f)
        {
            Vector3 was = In(frame, Minus(s.SpotPos, pos));
            Vector3 at = In(frame, Minus(Spot(s), pos));
            float follow = Settings.AimFollow;
            Turned(s, cam, Mathf.DeltaAngle(Yaw(was), Yaw(at)) * follow, (Pitch(at) - Pitch(was)) * follow, ref s.SumFollow);
        }
        if (s.Enemy != null && !Holds(s, pos, range, reach, frame, stickYaw, stickPitch, now)) Drop(s);
        if (s.Enemy == null && now >= s.PickAt)
        {
            s.PickAt = now + PickEvery;
            Pick(s, pos, range, reach, frame, stickYaw, stickPitch, now);
            if (begun && s.Enemy != null) s.Snaps++;
        }
        if (s.Enemy == null) return;

        Vector3 spot = Spot(s);
        Vector3 to = In(frame, Minus(spot, pos));
        float dt = Time.unscaledDeltaTime;
        s.SpotOf = s.Bone.Pointer;
        s.SpotAt = now;
        s.SpotPos = spot;

        if (aiming)
        {
            float offYaw = Mathf.DeltaAngle(cam.m_yaw, Yaw(to));
            float offPitch = Pitch(to) - cam.m_pitch;
            if (now < s.SnapUntil)
            {
                // The part of the way left after this frame is (1 - Snap) raised to the share of SnapTime it takes.
                float part = 1f - Mathf.Pow(1f - Settings.AimSnap, Math.Min(dt, s.SnapUntil - now) / SnapTime);
                Turned(s, cam, offYaw * part, offPitch * part, ref s.SumSnap);
            }
            else
            {
                float fade = Mathf.Clamp01((StickFree - s.Stick) / (StickFree - StickRest));
                float part = Math.Min(1f, PullGain * Settings.AimPull * fade * dt);
                Turned(s, cam, offYaw * part, offPitch * part, ref s.SumPull);
            }
        }

        Vector3 forward = Forward(cam, frame);
        Vector3 off = Minus(spot, pos);
        s.Angle = Angle(forward, off);
        s.Distance = Length(off);
        if (s.Angle <= Width(s.Distance))
        {
            // Slowdown: the stick's own turn taken back in part while the crosshair is on the target.
            s.Slow = 1f - SlowMost * Settings.AimSlowdown;
            Turn(cam, -stickYaw * (1f - s.Slow), -stickPitch * (1f - s.Slow));
        }
    }

    // The target kept: alive, its part whole, within range and reach, and not pushed away from.
    private static bool Holds(State s, Vector3 pos, float range, float reach, Quaternion frame, float stickYaw, float stickPitch, float now)
    {
        EnemyAgent e = s.Enemy;
        if (!e.Alive || (s.Limb != null && s.Limb.IsDestroyed) || s.Bone == null) return false;
        // Melee keeps to the part held, so a leg within reach stays the target.
        Vector3 to = Minus(s.Melee != null ? Spot(s) : Body(e), pos);
        float far = Length(to);
        if (far > range || Angle(Forward(s.Cam, frame), to) - Width(far) > reach) return false;
        if (!Away(s, frame, Minus(Spot(s), pos), stickYaw, stickPitch, far)) return true;
        s.Left = e.Pointer;
        s.LeftUntil = now + LeaveFor;
        return false;
    }

    private static void Pick(State s, Vector3 pos, float range, float reach, Quaternion frame, float stickYaw, float stickPitch, float now)
    {
        Vector3 forward = Forward(s.Cam, frame);
        var near = new List<(float Off, EnemyAgent E)>();
        var seen = new HashSet<nint>();
        // The enemies near the camera: the owners of the enemy limbs' colliders within range.
        foreach (Collider c in Physics.OverlapSphere(pos, range, LayerManager.MASK_ENEMY_DAMAGABLE))
        {
            try
            {
                Dam_EnemyDamageLimb limb = c.GetComponent<Dam_EnemyDamageLimb>();
                EnemyAgent e = limb != null && limb.m_base != null ? limb.m_base.Owner : null;
                // A gun measures each enemy once, from its body; melee measures every part, as an enemy is within reach
                // when one of its parts is.
                if (e == null || (s.Melee == null && !seen.Add(e.Pointer)) || !e.Alive || (e.Pointer == s.Left && now < s.LeftUntil)) continue;
                Vector3 to = Minus(s.Melee != null ? c.bounds.center : Body(e), pos);
                float far = Length(to);
                float off = Angle(forward, to) - Width(far);
                if (far > range || off > reach || Away(s, frame, to, stickYaw, stickPitch, far)) continue;
                near.Add((off, e));
            }
            catch (Exception ex)
            {
                if (_enemyErrors++ < 5) Plugin.L.LogError($"aim assist, an enemy: {ex}");
            }
        }
        near.Sort((a, b) => a.Off.CompareTo(b.Off));
        foreach (var (_, e) in near)
        {
            try
            {
                // Melee: each enemy once, at its nearest part.
                if ((s.Melee != null && !seen.Add(e.Pointer)) || !Choose(s, e, pos, forward, s.Melee != null)) continue;
                s.Targets++;
                return;
            }
            catch (Exception ex)
            {
                Drop(s);
                if (_enemyErrors++ < 5) Plugin.L.LogError($"aim assist, an enemy: {ex}");
            }
        }
    }

    // The stick turns the view away from what lies along `to`, from where it was before the stick's turn, and the
    // crosshair was off its body.
    private static bool Away(State s, Quaternion frame, Vector3 to, float stickYaw, float stickPitch, float far)
    {
        if (s.Stick <= StickTurns) return false;
        Vector3 d = In(frame, to);
        float offYaw = Mathf.DeltaAngle(s.YawBefore, Yaw(d));
        float offPitch = Pitch(d) - s.PitchBefore;
        return offYaw * stickYaw + offPitch * stickPitch < 0f && Mathf.Sqrt(offYaw * offYaw + offPitch * offPitch) > Width(far);
    }

    private static void Turned(State s, FPSCamera cam, float yaw, float pitch, ref float sum)
    {
        Turn(cam, yaw, pitch);
        float by = Mathf.Sqrt(yaw * yaw + pitch * pitch);
        sum += by;
        s.SumAll += by;
        s.Turned += by;
        if (s.Aiming) s.SumAiming += by;
    }

    private static Vector3 Forward(FPSCamera cam, Quaternion frame)
    {
        return frame * (Quaternion.Euler(cam.m_pitch, cam.m_yaw, 0f) * Vector3.forward);
    }

    private static Vector3 Body(EnemyAgent e)
    {
        return e.AimTargetBody != null ? e.AimTargetBody.position : e.transform.position;
    }

    private static Vector3 Spot(State s)
    {
        return s.Part != null ? s.Part.bounds.center : s.Bone.position;
    }
}
