// The level: the local player with its backpack and camera, and a giant; level, enemy, melee and show view; each frame
// the local camera's GamepadLookUpdate with the right stick.
using System;
using System.Linq;
using CharacterDestruction;
using Enemies;
using Gear;
using Player;
using SNetwork;
using UnityEngine;

namespace Example;

public partial class Host
{
    public const float MeleeCharged = 12f; // a charged hit's damage; a limb has 20, so one from behind breaks it
    public LocalPlayerAgent Local;
    public FPSCamera Cam;
    /// <summary>
    /// Null until the level command; enemy and melee match only when it exists, and otherwise fall
    /// to default and leave done false.
    /// </summary>
    public EnemyAgent Giant;

    partial void LevelCommand(string[] w, ref bool done)
    {
        done = true;
        switch (w[0])
        {
            case "level" when w.Length == 1:
                Level();
                break;
            // The giant is placed on the ground far metres from the eye along the view's yaw
            // turned right degrees, ignoring pitch; at yaw 0, "enemy 10 90" puts it 10 m along +x
            // from the eye, and the extra 180 degrees turns it back toward the player.
            case "enemy" when w.Length == 3 && Giant != null:
                float far = Number(w[1]), right = Number(w[2]);
                var eye = Cam.transform.position;
                var rot = Quaternion.Euler(0f, Cam.m_yaw + right, 0f);
                Giant.transform.position = new Vector3(eye.x, 0f, eye.z) + rot * Vector3.forward * far;
                Giant.transform.rotation = rot * Quaternion.Euler(0f, 180f, 0f);
                Say($"a giant {far:0.#} m ahead, {right:0.#} degrees right of the view, facing the player");
                break;
            case "melee" when w.Length is 2 or 3 && Giant != null:
                Melee(w[1], w.Length == 3 && w[2] == "back");
                break;
            case "show" when w.Length == 2 && w[1] == "view" && Cam != null:
                // InverseTransformPoint puts the head's centre in camera space, where +z is the
                // crosshair; the angle to forward is the whole offset and the two Atan2 split it,
                // so a head at (1, 0, 1) reads 45.0 right and up 0.0.
                var to = Cam.transform.InverseTransformPoint(Giant.m_headLimb.GetComponent<Collider>().bounds.center);
                Say($"view: yaw {Cam.m_yaw:0.0}, pitch {Cam.m_pitch:0.0}; the giant's head {Vector3.Angle(Vector3.forward, to):0.0} degrees off the crosshair, " +
                    $"{(to.x >= 0 ? "right" : "left")} {Mathf.Atan2(to.x, to.z) * Mathf.Rad2Deg:0.0}, up {Mathf.Atan2(to.y, to.z) * Mathf.Rad2Deg:0.0}");
                break;
            default:
                done = false;
                break;
        }
    }

    // The game turns the local camera by the right stick, scaled by its look speed.
    partial void LevelFrame()
    {
        // Runs every frame but turns the camera only once a level is built.
        if (Cam == null || GameStateManager.CurrentStateName != eGameStateName.InLevel) return;
        var pad = InControl.InputManager.ActiveDevice;
        float speed = Cam.m_lookSpeedModifier;
        // Both stick axes are scaled by the camera's look-speed modifier, so a full right push
        // with a modifier of 2 sends 2 on X.
        Cam.GamepadLookUpdate(pad.RightStickX.Value * speed, pad.RightStickY.Value * speed);
        Cam.Look();
    }

    void Level()
    {
        // Unity destroys at the end of the frame, so the static lists are cleared at once and a
        // repeated level command registers only the new player and backpack.
        if (Local != null) UnityEngine.Object.Destroy(Local.gameObject);
        if (Giant != null) UnityEngine.Object.Destroy(Giant.gameObject);
        PlayerManager.PlayerAgentsInLevel.Clear();
        PlayerBackpackManager.Backpacks.Clear();
        // Set before anything is built: LevelFrame needs InLevel and InputFrame needs FPS focus
        // before either acts.
        GameStateManager.CurrentStateName = eGameStateName.InLevel;
        GameStateManager.IsInExpedition = true;
        FocusStateManager.ChangeState(eFocusState.FPS);

        var owner = new SNet_Player { IsLocal = true, NickName = "Hana" };
        // Owner, name and inventory are set right after AddComponent, before anything reads the
        // agent.
        Local = new GameObject("Player").AddComponent<LocalPlayerAgent>();
        Local.Owner = owner;
        Local.PlayerName = owner.NickName;
        Local.Inventory = new PlayerInventoryBase { Owner = Local };
        var eyes = Child(Local.transform, "Eyes", 0f, 1.6f).transform;
        Cam = new GameObject("FPSCamera").AddComponent<FPSCamera>();
        // worldPositionStays false keeps the camera's zero local position, so it sits exactly at
        // the Eyes child.
        Cam.transform.SetParent(eyes, false);
        Cam.Owner = Local;
        PlayerManager.PlayerAgentsInLevel.Add(Local);

        // Backpacks are keyed by the SNet owner, not by the agent.
        var pack = PlayerBackpackManager.Backpacks[owner] = new PlayerBackpack { Owner = owner };
        // The last argument becomes ShotgunBulletCount: 1 for the pistol, 8 for the shotgun, 0 for
        // the items that don't shoot; Clip is what each gun starts loaded with.
        Give<BulletWeapon>(pack, InventorySlot.GearStandard, "Pistol", 1).Clip = 12;
        Give<Shotgun>(pack, InventorySlot.GearSpecial, "Shotgun", 8).Clip = 4;
        Give<MeleeWeaponFirstPerson>(pack, InventorySlot.GearMelee, "Knife", 0);
        Give<MineDeployerFirstPerson>(pack, InventorySlot.GearClass, "Mine deployer", 0);
        Give<ResourcePackFirstPerson>(pack, InventorySlot.ResourcePack, "Medipack", 0);
        Give<ThrowingWeapon>(pack, InventorySlot.Consumable, "Glow stick", 0);
        // Only the two guns get reserve bullets; the other slots have no ammo entry.
        pack.AmmoStorage.Slots[InventorySlot.GearStandard] = new InventorySlotAmmo { BulletsInPack = 60 };
        pack.AmmoStorage.Slots[InventorySlot.GearSpecial] = new InventorySlotAmmo { BulletsInPack = 16 };
        // Wielding the pistol here gives WieldedItem a value before the level message below reads
        // it.
        Local.Inventory.Wield(InventorySlot.GearStandard);

        Giant = MakeGiant();
        LevelHud();
        // LevelTerminals clears the previous level's terminals itself, so calling it again is how
        // they are rebuilt.
        LevelTerminals();
        Say($"level: {Local.PlayerName} (slot {Local.PlayerSlotIndex}) holding {Local.Inventory.WieldedItem.ArchetypeData.name}, a giant behind");
        // The level's first frames run before the player acts.
        Frames(45);
    }

    T Give<T>(PlayerBackpack pack, InventorySlot slot, string name, int pellets) where T : ItemEquippable
    {
        // Each item is a child of the player named as it is, and its archetype data carries only
        // that name and the pellet count.
        var item = Child(Local.transform, name).AddComponent<T>();
        item.ArchetypeData = new GameData.ArchetypeDataBlock { name = name, ShotgunBulletCount = pellets };
        pack.Slots[slot] = new BackpackItem { Instance = item, Status = eInventoryItemStatus.Available };
        return item;
    }

    // A giant 20 m behind the player, facing it: head (a weak spot), chest (breaks not), arms and legs.
    static EnemyAgent MakeGiant()
    {
        var e = new GameObject("Giant").AddComponent<EnemyAgent>();
        e.transform.position = new Vector3(0f, 0f, -20f);
        e.EnemyData = new GameData.EnemyDataBlock { name = "Striker_Big_Wounded" };
        var body = new CD_CharacterDestruction();
        e.Damage = new Dam_EnemyDamageBase { Owner = e, Health = 300f };
        e.Damage.DamageLimbs = new[]
        {
            Limb(e, body, "Head", eBodyPart.Head, new(0f, 2.7f, 0.1f), new(0.45f, 0.45f, 0.45f), eLimbDamageType.Weakspot),
            Limb(e, body, "Chest", eBodyPart.Chest, new(0f, 1.9f, 0f), new(0.9f, 0.9f, 0.6f), eLimbDamageType.Normal),
            Limb(e, body, "LeftArm", eBodyPart.ArmLeftUpper, new(-0.6f, 1.8f, 0f), new(0.3f, 0.9f, 0.3f), eLimbDamageType.Normal),
            Limb(e, body, "RightArm", eBodyPart.ArmRightUpper, new(0.6f, 1.8f, 0f), new(0.3f, 0.9f, 0.3f), eLimbDamageType.Normal),
            Limb(e, body, "LeftLeg", eBodyPart.LegLeftUpper, new(-0.25f, 0.75f, 0f), new(0.35f, 1.1f, 0.35f), eLimbDamageType.Normal),
            Limb(e, body, "RightLeg", eBodyPart.LegRightUpper, new(0.25f, 0.75f, 0f), new(0.35f, 1.1f, 0.35f), eLimbDamageType.Normal),
        };
        // The head must stay first and the chest second in DamageLimbs, since these two lines pick
        // them by index.
        e.m_headLimb = e.Damage.DamageLimbs[0];
        e.AimTargetBody = e.Damage.DamageLimbs[1].transform;
        return e;
    }

    static Dam_EnemyDamageLimb Limb(EnemyAgent e, CD_CharacterDestruction body, string name, eBodyPart part, Vector3 at, Vector3 size, eLimbDamageType type)
    {
        var go = Child(e.transform, name, at.x, at.y, at.z);
        // Each limb's collider sits on the enemy-damagable layer, and Melee uses its bounds centre
        // as the hit point.
        go.layer = LayerManager.LAYER_ENEMY_DAMAGABLE;
        go.AddComponent<BoxCollider>().size = size;
        var limb = go.AddComponent<Dam_EnemyDamageLimb>();
        // Every limb but the chest breaks: it gets 20 health and one destruction setup, while the
        // chest gets 100 health, eLimbDestructionType.None and an empty setup list.
        bool breaks = part != eBodyPart.Chest;
        limb.m_base = e.Damage;
        limb.m_type = type;
        limb.m_health = breaks ? 20f : 100f;
        limb.DestructionType = breaks ? eLimbDestructionType.Normal : eLimbDestructionType.None;
        limb.m_destruction = new CD_CharacterDestructionCollider { m_bodyPart = part, m_characterDestruction = body };
        if (breaks) limb.m_destruction.m_allowedDestructions.Add(new CD_DestructionSetup { m_bitmaskDirection = 1, m_bitmaskSeverity = 4 });
        return limb;
    }

    // The local player's charged hit on a limb, as the game's MeleeDamage takes it; then what each limb took.
    void Melee(string name, bool back)
    {
        // Copied to an array so the before-and-after lists below index the same limbs.
        var limbs = Giant.Damage.DamageLimbs.ToArray();
        // Limbs are found by GameObject name, case-insensitively, so "melee head back" hits the
        // Head limb.
        var hit = limbs.FirstOrDefault(l => l.name.Equals(name, StringComparison.OrdinalIgnoreCase));
        if (hit == null)
        {
            Say($"no limb {name} ({string.Join(" ", limbs.Select(l => l.name))})");
            return;
        }
        var health = limbs.Select(l => l.m_health).ToArray();
        var broken = limbs.Select(l => l.IsDestroyed).ToArray();
        // From the back the hit travels along the giant's own forward, into its back; from the
        // front it travels against it.
        var way = back ? Giant.Forward : -Giant.Forward;
        hit.MeleeDamage(MeleeCharged, Local, hit.GetComponent<Collider>().bounds.center, way, 1f, 1f, 1f, 1f, 1f, false, DamageNoiseLevel.Normal, 0);
        // A limb is listed if its health changed or it broke on this hit, so limbs other than the
        // one struck are reported too if they changed; LeftArm at 20 before and 8 after reads
        // "LeftArm took 12".
        var took = limbs.Select((l, i) => (l, d: health[i] - l.m_health, b: !broken[i] && l.IsDestroyed)).Where(t => t.d != 0 || t.b)
            .Select(t => $"{t.l.name} took {t.d:0.#}{(t.b ? ", broke" : "")}").ToList();
        Say($"melee on the giant's {hit.name} from the {(back ? "back" : "front")}: {(took.Count == 0 ? "nothing taken" : string.Join("; ", took))}");
    }
}
