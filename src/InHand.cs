/*
 * Sorts the wielded item of a player's agent into a Held kind, lists the button rows that kind
 * gets, and tells whether a reload would do anything. Of and NeedsReload both read the agent's
 * wielded item, and Rows turns a kind from Of into (action, label) pairs. Only the pack rows
 * depend on outside state: PacksOnFireAim searches the loaded assemblies once for a feature
 * manager, keeps the method it finds in static fields, and calls it again on each later call.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace PadAssist;

/// <summary>
/// What the pad's buttons do with whatever a player has in hand, and whether a reload would do
/// anything.
/// </summary>
internal static class InHand
{
    /// <summary>Which kind of thing is in the agent's hands; Nothing when there is none or it is
    /// of no kind listed here.</summary>
    public static Held Of(Player.PlayerAgent agent)
    {
        // A null agent or inventory counts the same as an empty hand.
        ItemEquippable item = agent != null && agent.Inventory != null ? agent.Inventory.WieldedItem : null;
        if (item == null)
        {
            return Held.Nothing;
        }
        // The casts are tried in this order and the first that succeeds decides the kind; an item
        // that matches none of them falls through to Nothing.
        if (item.TryCast<Gear.MeleeWeaponFirstPerson>() != null)
        {
            return Held.Melee;
        }
        if (item.TryCast<GlueGun>() != null)
        {
            return Held.Foam;
        }
        if (item.TryCast<Gear.BulletWeapon>() != null)
        {
            return Held.Gun;
        }
        if (item.TryCast<Gear.EnemyScanner>() != null)
        {
            return Held.Tracker;
        }
        if (item.TryCast<MineDeployerFirstPerson>() != null || item.TryCast<SentryGunFirstPerson>() != null
            || item.TryCast<BarrierFirstPerson>() != null)
        {
            return Held.Placer;
        }
        if (item.TryCast<Gear.ResourcePackFirstPerson>() != null)
        {
            return Held.Pack;
        }
        if (item.TryCast<SyringeFirstPerson>() != null)
        {
            return Held.Syringe;
        }
        if (item.TryCast<ThrowingWeapon>() != null)
        {
            return Held.Throwable;
        }
        if (item.TryCast<LockMelterFirstPerson>() != null)
        {
            return Held.LockMelter;
        }
        if (item.TryCast<Gear.CarryItemEquippableFirstPerson>() != null)
        {
            return Held.Carried;
        }
        return Held.Nothing;
    }

    /// <summary>The buttons, with what each does, for the kind of thing in hand.</summary>
    public static List<(Buttons.Act act, string says)> Rows(Held held)
    {
        var rows = new List<(Buttons.Act, string)>();
        // Held.Nothing returns an empty list. Of the enum's named values only Gun reaches default,
        // where it gets three rows.
        switch (held)
        {
            case Held.Melee:
                rows.Add((Buttons.Act.Fire, "Hit (hold: strong)"));
                rows.Add((Buttons.Act.Aim, "Shove"));
                break;
            case Held.Foam:
                rows.Add((Buttons.Act.Fire, "Foam"));
                rows.Add((Buttons.Act.Aim, "Aim"));
                break;
            case Held.Tracker:
                rows.Add((Buttons.Act.Fire, "Tag enemies (hold)"));
                rows.Add((Buttons.Act.Aim, "Aim"));
                break;
            case Held.Placer:
                rows.Add((Buttons.Act.Use, "Place (hold)"));
                break;
            case Held.Pack:
                // This is asked on every call, so the pack rows follow the feature as it is
                // switched: two rows on Fire and Aim while it is on, otherwise a single Use row.
                if (PacksOnFireAim())
                {
                    rows.Add((Buttons.Act.Fire, "On you (hold)"));
                    rows.Add((Buttons.Act.Aim, "On a teammate (hold)"));
                }
                else
                {
                    rows.Add((Buttons.Act.Use, "Use on you or a teammate (hold)"));
                }
                break;
            case Held.Syringe:
                rows.Add((Buttons.Act.Fire, "Inject"));
                break;
            case Held.Throwable:
                rows.Add((Buttons.Act.Fire, "Throw"));
                break;
            case Held.LockMelter:
                rows.Add((Buttons.Act.Use, "Melt a lock (hold)"));
                break;
            case Held.Carried:
                rows.Add((Buttons.Act.Use, "Put down (hold)"));
                break;
            case Held.Nothing:
                break;
            default:  // Held.Gun - Fire, Aim, Reload
                rows.Add((Buttons.Act.Fire, "Fire"));
                rows.Add((Buttons.Act.Aim, "Aim"));
                rows.Add((Buttons.Act.Reload, "Reload"));
                break;
        }
        return rows;
    }

    /// <summary>
    /// _looked keeps the assembly search to one attempt. _said is shared by the info and warning
    /// paths, so only the first outcome is ever logged.
    /// </summary>
    private static bool _looked;
    private static bool _said;

    private static System.Reflection.MethodInfo _isEnabled;

    /// <summary>Whether TheArchive's L4D Style Packs feature is on (a pack on Fire for yourself,
    /// on Aim for a teammate); asked through its feature manager by reflection, false when it is
    /// not there.</summary>
    private static bool PacksOnFireAim()
    {
        try
        {
            // looked up once among the loaded assemblies.
            if (!_looked)
            {
                // Set before searching, so a search that finds nothing or throws is never
                // repeated, and _isEnabled then stays null for good.
                _looked = true;
                foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
                {
                    Type type = assembly.GetType("TheArchive.Core.FeaturesAPI.FeatureManager", false);
                    if (type != null)
                    {
                        // The lookup matches only a public static overload taking a string and a
                        // bool.
                        _isEnabled = type.GetMethod("IsFeatureEnabled", System.Reflection.BindingFlags.Public
                            | System.Reflection.BindingFlags.Static, null,
                            new[] { typeof(string), typeof(bool) }, null);
                        break;
                    }
                }
            }
            // A missing method counts as off. The method is invoked on every call, and anything it
            // throws lands in the catch, which returns false.
            bool on = _isEnabled != null && (bool)_isEnabled.Invoke(null, new object[] { "L4DStylePacks", false });
            if (!_said)
            {
                _said = true;
                Plugin.L.LogInfo("help: TheArchive's L4D Style Packs "
                    + (on ? "on: a pack on Fire (yourself) and Aim (a teammate)"
                        : _isEnabled == null ? "not found: a pack on Use" : "off: a pack on Use"));
            }
            return on;
        }
        catch (Exception e)
        {
            if (!_said)
            {
                _said = true;
                // Reflection wraps an exception thrown inside the invoked method in
                // TargetInvocationException, so the inner message is the one worth logging.
                Plugin.L.LogWarning($"help: TheArchive's L4D Style Packs not asked ({(e.InnerException ?? e).Message}): a pack on Use");
            }
            return false;
        }
    }

    /// <summary>A gun in hand, not reloading, with an empty magazine and ammo left in
    /// reserve.</summary>
    public static bool NeedsReload(Player.PlayerAgent agent)
    {
        ItemEquippable item = agent != null && agent.Inventory != null ? agent.Inventory.WieldedItem : null;
        // Anything other than a bullet weapon, a weapon already reloading, or any round left in
        // the clip means no reload is needed.
        if (item == null || item.TryCast<Gear.BulletWeapon>() == null
            || item.IsReloading || item.GetCurrentClip() > 0)
        {
            return false;
        }
        // The reserve is reached through the owner's backpack, and any missing link on the way
        // returns false.
        if (agent.Owner == null || !Player.PlayerBackpackManager.TryGetBackpack(agent.Owner, out Player.PlayerBackpack backpack) || backpack == null || backpack.AmmoStorage == null)
        {
            return false;
        }
        // The ammo is read for the wielded slot. For example, a clip at 0 with 30 BulletsInPack
        // returns true, while a clip at 0 with 0 in the pack returns false.
        Player.InventorySlotAmmo ammo = backpack.AmmoStorage.GetInventorySlotAmmo(agent.Inventory.WieldedSlot);
        return ammo != null && ammo.BulletsInPack > 0;
    }
}

/// <summary>The kinds of thing a player can have in hand.</summary>
internal enum Held { Nothing, Melee, Foam, Gun, Tracker, Placer, Pack, Syringe, Throwable, LockMelter, Carried }
