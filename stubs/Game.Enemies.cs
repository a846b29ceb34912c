// Stands in for the game's enemies: the enemy agent and its data, its damage base and limbs (types, destruction,
// melee damage), the character destruction setup, the physics layers, and finding colliders near a point.
using System;
using System.Linq;
using System.Runtime.CompilerServices;
using Il2CppInterop.Runtime.InteropTypes;
using Il2CppInterop.Runtime.InteropTypes.Arrays;
using UnityEngine;

namespace GameData
{
    public partial class EnemyDataBlock : Il2CppObjectBase
    {
        public string name;
    }
}

namespace CharacterDestruction
{
    public enum eBodyPart
    {
        Head, Chest, ArmLeftUpper, ArmLeftLower, ArmRightUpper, ArmRightLower, Hips, Spine, Neck,
        LegLeftUpper, LegLeftLower, LegRightUpper, LegRightLower,
    }

    public partial class CD_DestructionSetup : Il2CppObjectBase
    {
        public int m_bitmaskRequiredAreas, m_bitmaskDirection, m_bitmaskSeverity;
    }

    public partial class CD_CharacterDestruction : Il2CppObjectBase
    {
        public int m_bodyAreasLeft = -1;
        public Il2CppSystem.Collections.Generic.List<CD_DestructionSetup> m_activeDestructionSetups = new();
    }

    public partial class CD_CharacterDestructionCollider : Il2CppObjectBase
    {
        public eBodyPart m_bodyPart;
        public CD_CharacterDestruction m_characterDestruction;
        public Il2CppSystem.Collections.Generic.List<CD_DestructionSetup> m_allowedDestructions = new();
    }
}

namespace Enemies
{
    public partial class EnemyAnimHandle : Il2CppObjectBase
    {
        public bool NeedsArmsToMove;
    }

    public partial class EnemyLocomotion : Il2CppObjectBase
    {
        public EnemyAnimHandle AnimHandle = new();
    }

    public partial class EnemyAgent : Agents.Agent
    {
        public GameData.EnemyDataBlock EnemyData;
        public Dam_EnemyDamageBase Damage;
        public Dam_EnemyDamageLimb m_headLimb;
        public Transform AimTargetBody;
        public EnemyLocomotion Locomotion = new();
        public EnemyAgent() { }
        public EnemyAgent(IntPtr pointer) : base(pointer) { }
        public Vector3 Forward => transform.forward;
    }
}

public enum eLimbDamageType { Normal, Weakspot, Armor }

public enum eLimbDestructionType { None, Normal, Custom }

public enum DamageNoiseLevel { Normal }

public partial class Dam_EnemyDamageBase : Il2CppObjectBase
{
    public Enemies.EnemyAgent Owner;
    public Il2CppReferenceArray<Dam_EnemyDamageLimb> DamageLimbs;
    public float Health;
}

public partial class Dam_EnemyDamageLimb : MonoBehaviour
{
    public Dam_EnemyDamageBase m_base;
    public eLimbDamageType m_type;
    public eLimbDestructionType DestructionType;
    public CharacterDestruction.CD_CharacterDestructionCollider m_destruction;
    public float m_health;
    public bool IsDestroyed;

    public Dam_EnemyDamageLimb() { }
    public Dam_EnemyDamageLimb(IntPtr pointer) : base(pointer) { }

    public bool HasDestruction() => DestructionType != eLimbDestructionType.None;

    // Health off the limb and the enemy; a hit travelling the way the enemy faces is from behind (twice, and the
    // backstab bonus); a limb that can break breaks at no health left.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void MeleeDamage(float dam, Agents.Agent sourceAgent, Vector3 position, Vector3 direction, float staggerMulti, float precisionMulti, float environmentMulti, float backstabberMulti, float sleeperMulti, bool skipLimbDestruction, DamageNoiseLevel damageNoiseLevel, uint gearCategoryId)
    {
        var owner = m_base != null ? m_base.Owner : null;
        if (owner != null && Vector3.Dot(direction, owner.Forward) > 0f) dam *= 2f * backstabberMulti;
        m_health -= dam;
        if (m_base != null && (m_base.Health -= dam) <= 0f && owner != null) owner.Alive = false;
        if (m_health <= 0f && !skipLimbDestruction && HasDestruction()) IsDestroyed = true;
    }
}

public static partial class LayerManager
{
    public const int LAYER_DEFAULT = 0, LAYER_ENEMY_DAMAGABLE = 13;
    public static int MASK_SENTRYGUN_DETECTION_BLOCKERS = 1 << LAYER_DEFAULT;
    public static int MASK_ENEMY_DAMAGABLE = 1 << LAYER_ENEMY_DAMAGABLE;
}

namespace UnityEngine
{
    public static partial class Physics
    {
        // Every active, enabled collider on a layer in the mask whose box comes within radius of the point.
        public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask) =>
            Collider.On(layerMask).Where(c => Vector3.Distance(c.ClosestPoint(position), position) <= radius).ToArray();
    }
}
