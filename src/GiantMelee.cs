using HarmonyLib;
using Il2CppInterop.Runtime;
using UnityEngine;

namespace PadAssist;

/// <summary>
///     A controller player's melee hit on a part of a giant enemy that melee cannot break is passed on to the nearest
///     breakable part of the same enemy, measured from the hit point to that part's collider surface.
/// </summary>
internal static class GiantMelee
{
    /// <summary>The limb being answered, while it is being answered.</summary>
    private static nint _limb = System.IntPtr.Zero;

    /// <summary>Set while a hit is passed on, so the passed-on hit is not passed on again.</summary>
    private static bool _passing;

    private static int _errors;

    /// <summary>
    ///     The enemy a hit on this limb is answered for: a giant, hit by a player whose controller was just used.
    /// </summary>
    private static Enemies.EnemyAgent? Helped(Dam_EnemyDamageLimb limb, Agents.Agent source)
    {
        if (limb == null || source == null) return null;
        var enemy = limb.m_base != null ? limb.m_base.Owner : null;
        if (enemy == null || !Helps(enemy)) return null;

        // TryCast gives null for an agent that is not a player, so enemy or world damage is never
        // redirected.
        var player = source.TryCast<Player.PlayerAgent>();
        return player != null && Pad.JustUsed(Pad.Of(player)) ? enemy : null;
    }

    internal static bool Helps(Enemies.EnemyAgent e)
    {
        try
        {
            var name = e.EnemyData != null ? e.EnemyData.name : null;
            // Any failure reading the enemy's data counts as not a giant.
            return name != null && (name.StartsWith("Striker_Big") || name.StartsWith("Shooter_Big_RapidFire") || name.StartsWith("Shooter_Big_Infection"));
        }
        catch { return false; }
    }

    /// <summary>
    ///     The breakable limb whose collider surface is closest to the hit point, if it lies within `reach`.
    /// </summary>
    private static Dam_EnemyDamageLimb? Nearest(Enemies.EnemyAgent enemy, Vector3 point, float reach, out Vector3 at, out float far)
    {
        at = point;
        // Stays at MaxValue when no breakable limb exists, so best stays null even with unlimited
        // reach.
        far = float.MaxValue;
        var all = enemy.Damage != null ? enemy.Damage.DamageLimbs : null;
        if (all == null) return null;
        Dam_EnemyDamageLimb? best = null;
        for (var i = 0; i < all.Length; i++)
        {
            var limb = all[i];
            if (!Breakable(enemy, limb)) continue;
            // Breakable has already required this collider. ClosestPoint returns the point itself
            // when it is inside, giving distance 0.
            var spot = limb.GetComponent<Collider>().ClosestPoint(point);
            var dx = spot.x - point.x;
            var dy = spot.y - point.y;
            var dz = spot.z - point.z;
            // A surface point offset by (0.3, 0.4, 0) is 0.5 m away.
            var d = Mathf.Sqrt(dx * dx + dy * dy + dz * dz);
            // Strictly less, so on a tie the earlier limb keeps the hit.
            if (d < far) { far = d; best = limb; at = spot; }
        }
        return far <= reach ? best : null;
    }

    /// <summary>Whether a limb is one a melee hit can break now — its own enabled collider, alive, with a destruction setup reachable from the body areas left.</summary>
    internal static bool Breakable(Enemies.EnemyAgent enemy, Dam_EnemyDamageLimb part)
    {
        // Armor never counts as breakable, whatever its destruction setup.
        if (part == null || part.IsDestroyed || part.m_type == eLimbDamageType.Armor) return false;
        var col = part.GetComponent<Collider>();
        if (col == null || !col.enabled || !part.gameObject.activeInHierarchy) return false;
        // Custom destruction counts as breakable with no further setup checks.
        if (part.DestructionType == eLimbDestructionType.Custom) return true;
        if (part.DestructionType != eLimbDestructionType.Normal) return false;
        var dc = part.m_destruction;
        var ch = dc != null ? dc.m_characterDestruction : null;
        var active = ch != null ? ch.m_activeDestructionSetups : null;
        var allowed = dc != null ? dc.m_allowedDestructions : null;
        // A part with more than 3 active destruction setups is treated as not breakable.
        if (active == null || allowed == null || active.Count > 3) return false;

        // The arm parts of an enemy that needs its arms to move are left alone.
        if (((1 << (int)dc!.m_bodyPart) & 0x3C) != 0)
        {
            var needsArms = false;
            try
            {
                // If locomotion cannot be read, the arms are treated as not needed.
                needsArms = enemy.Locomotion != null && enemy.Locomotion.AnimHandle.NeedsArmsToMove;
            }
            catch { }
            if (needsArms)
                return false;
        }

        var left = ch!.m_bodyAreasLeft;
        for (var i = 0; i < allowed.Count; i++)
        {
            var setup = allowed[i];
            if (setup == null) continue;
            var mask = setup.m_bitmaskRequiredAreas;
            // A setup counts only with a direction, severity bit 4, and every required area still
            // left. Mask 0110 with left 1110 passes; with left 1010 it fails. A mask of 0 always
            // passes.
            if (setup.m_bitmaskDirection != 0 && (setup.m_bitmaskSeverity & 4) != 0
                && (mask & left) == mask)
                return true;
        }
        return false;
    }

    /// <summary>The frame of the last hit answered.</summary>
    private static int _frame = -1;

    [HarmonyPatch(typeof(Dam_EnemyDamageLimb), nameof(Dam_EnemyDamageLimb.MeleeDamage))]
    private static class Hit
    {
        /// <summary>
        ///     A hit on a part the melee can't break is passed on to the nearest breakable part and the original is skipped;
        ///     otherwise the hit's direction is set to the enemy's forward.
        /// </summary>
        private static bool Prefix(Dam_EnemyDamageLimb __instance, float dam, Agents.Agent sourceAgent, Vector3 position, ref Vector3 direction, float staggerMulti, float precisionMulti, float environmentMulti, float backstabberMulti, float sleeperMulti, bool skipLimbDestruction, DamageNoiseLevel damageNoiseLevel, uint gearCategoryId)
        {
            // Reset on every hit, so an early return or a throw never leaves an earlier limb
            // recorded.
            _limb = System.IntPtr.Zero;
            var answered = false;
            try
            {
                var giants = Settings.GiantsMelee;
                var finds = Settings.GiantsMeleeFinds;
                var near = Settings.GiantsMeleeNear;
                // With all three settings off, the original always runs untouched.
                if (!giants && !finds && !near) return true;
                var enemy = Helped(__instance, sourceAgent);
                if (enemy == null) return true;
                // The passed-on MeleeDamage call comes back through this prefix; _passing keeps it
                // from being redirected again.
                if (!_passing && (finds || near) && !Breakable(enemy, __instance))
                {
                    // The distance only caps a redirect when any part is not to be found.
                    var reach = finds ? float.MaxValue : Settings.GiantsMeleeNearReach;
                    var limb = Nearest(enemy, position, reach, out var at, out var distance);
                    if (limb != null)
                    {
                        Plugin.L.LogInfo($"giant melee: a hit on {enemy.name}'s {__instance.name} (it can't break) passed on to its {limb.name}, {distance:0.00} m away ({(finds ? "finds a part" : "near miss")})");
                        // Set before the call, so even if the passed-on hit throws, the original
                        // is still skipped.
                        _passing = answered = true;
                        try { limb.MeleeDamage(dam, sourceAgent, at, direction, staggerMulti, precisionMulti, environmentMulti, backstabberMulti, sleeperMulti, skipLimbDestruction, damageNoiseLevel, gearCategoryId); }
                        finally { _passing = false; }
                        return false;
                    }
                }
                // With only redirection settings on, the direction is left as the game gave it.
                if (!giants) return true;
                direction = enemy.Forward;
                _limb = __instance.Pointer;
                _frame = UnityEngine.Time.frameCount;
            }
            catch (System.Exception e)
            {
                if (_errors++ < 5)
                    Plugin.L.LogError($"giant melee: {e}");
            }
            // The original is skipped only when a hit was passed on. A throw before that lets it
            // run.
            return !answered;
        }

        private static void Postfix()
        {
            // Cleared once the original has run, so the limb is recorded only for the duration of
            // one hit.
            _limb = System.IntPtr.Zero;
        }
    }
}
