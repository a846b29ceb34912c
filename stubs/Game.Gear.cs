// Stands in for the game's gear: items, the equippable first-person items a player wields (guns, shotgun, melee weapon,
// tools, packs, consumables), aiming and firing them, and their archetype data.
using System;
using UnityEngine;

namespace GameData
{
    public partial class ArchetypeDataBlock : Il2CppInterop.Runtime.InteropTypes.Il2CppObjectBase
    {
        public string name;
        public int ShotgunBulletCount;
    }
}

public partial class Item : MonoBehaviour
{
    public Item() { }
    public Item(IntPtr pointer) : base(pointer) { }
}

// Aim and Fire are what the game does with the Aim and Fire buttons held or let go.
public partial class ItemEquippable : Item
{
    public GameData.ArchetypeDataBlock ArchetypeData;
    public bool CanWield = true;
    public bool IsReloading;
    public int Clip;
    public bool AimButtonHeld;

    public ItemEquippable() { }
    public ItemEquippable(IntPtr pointer) : base(pointer) { }

    public int GetCurrentClip() => Clip;
    public virtual void Aim(bool held) => AimButtonHeld = held;
    public virtual void Fire(bool held) { } // a gun's shots are not stood in for
}

namespace Gear
{
    public partial class BulletWeapon : ItemEquippable { }

    public partial class Shotgun : BulletWeapon { }

    // Fire held charges a hit; let go, the charge ends.
    public partial class MeleeWeaponFirstPerson : ItemEquippable
    {
        public bool IsCharging;
        public override void Fire(bool held) => IsCharging = held;
    }

    public partial class EnemyScanner : ItemEquippable { }

    public partial class ResourcePackFirstPerson : ItemEquippable { }

    public partial class CarryItemEquippableFirstPerson : ItemEquippable { }
}

public partial class GlueGun : ItemEquippable { }

public partial class MineDeployerFirstPerson : ItemEquippable { }

public partial class SentryGunFirstPerson : ItemEquippable { }

public partial class BarrierFirstPerson : ItemEquippable { }

public partial class SyringeFirstPerson : ItemEquippable { }

public partial class ThrowingWeapon : ItemEquippable { }

public partial class LockMelterFirstPerson : ItemEquippable { }
