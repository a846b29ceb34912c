// Stands in for the game's players: agents, the local player with its inventory, backpack and ammo, the network player,
// the first-person camera, and the game's state.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Il2CppInterop.Runtime.InteropTypes;
using UnityEngine;

namespace Agents
{
    public partial class Agent : MonoBehaviour
    {
        /// <summary>
        /// The local player is the first non-null agent in PlayerAgentsInLevel whose owner is
        /// local. Wield finds the backpack keyed by the agent's network player, then that slot's
        /// item, which must be Available and an ItemEquippable that can be wielded. A different
        /// item held before has Aim and Fire released before the new one is stored and OnWielded is
        /// raised. The look camera turns by stick input times 180 degrees a second, with pitch
        /// clamped.
        /// </summary>
        public Agent() { }
        public Agent(IntPtr pointer) : base(pointer) { }
        public bool Alive = true;
    }
}

namespace SNetwork
{
    public partial class SNet_Player : Il2CppObjectBase
    {
        public bool IsLocal;
        public string NickName;
    }
}

namespace Player
{
    public enum InventorySlot : byte { None, GearStandard, GearSpecial, GearMelee, GearClass, ResourcePack, Consumable }

    public enum eInventoryItemStatus { Available, Deployed }

    public partial class PlayerAgent : Agents.Agent
    {
        public SNetwork.SNet_Player Owner;
        public PlayerInventoryBase Inventory;
        public string PlayerName;
        public int PlayerSlotIndex;
    }

    public partial class LocalPlayerAgent : PlayerAgent { }

    public static partial class PlayerManager
    {
        public static readonly List<PlayerAgent> PlayerAgentsInLevel = new();

        public static PlayerAgent GetLocalPlayerAgent()
        {
            foreach (var p in PlayerAgentsInLevel)
                if (p != null && p.Owner != null && p.Owner.IsLocal) return p;
            return null;
        }
    }

    // What the agent holds: the game wields a backpack slot's item when it can be wielded.
    public partial class PlayerInventoryBase : Il2CppObjectBase
    {
        public PlayerAgent Owner;
        public ItemEquippable WieldedItem;
        public InventorySlot WieldedSlot;
        public event Action<InventorySlot> OnWielded;

        public bool Wield(InventorySlot slot)
        {
            if (Owner == null || !PlayerBackpackManager.TryGetBackpack(Owner.Owner, out var pack)
                || !pack.TryGetBackpackItem(slot, out var item) || item.Status != eInventoryItemStatus.Available) return false;
            var next = item.Instance != null ? item.Instance.TryCast<ItemEquippable>() : null;
            if (next == null || !next.CanWield) return false;
            if (WieldedItem != null && WieldedItem != next) { WieldedItem.Aim(false); WieldedItem.Fire(false); }
            WieldedItem = next;
            WieldedSlot = slot;
            OnWielded?.Invoke(slot);
            return true;
        }
    }

    public partial class BackpackItem : Il2CppObjectBase
    {
        public Item Instance;
        public eInventoryItemStatus Status;
    }

    public partial class InventorySlotAmmo : Il2CppObjectBase
    {
        public int BulletsInPack;
    }

    public partial class PlayerAmmoStorage : Il2CppObjectBase
    {
        public readonly Dictionary<InventorySlot, InventorySlotAmmo> Slots = new();
        public InventorySlotAmmo GetInventorySlotAmmo(InventorySlot slot) => Slots.TryGetValue(slot, out var a) ? a : null;
    }

    public partial class PlayerBackpack : Il2CppObjectBase
    {
        public SNetwork.SNet_Player Owner;
        public PlayerAmmoStorage AmmoStorage = new();
        public readonly Dictionary<InventorySlot, BackpackItem> Slots = new();
        public bool TryGetBackpackItem(InventorySlot slot, out BackpackItem item) => Slots.TryGetValue(slot, out item) && item != null;
    }

    public static partial class PlayerBackpackManager
    {
        public static readonly Dictionary<SNetwork.SNet_Player, PlayerBackpack> Backpacks = new();
        public static bool TryGetBackpack(SNetwork.SNet_Player owner, out PlayerBackpack backpack)
        {
            backpack = null;
            return owner != null && Backpacks.TryGetValue(owner, out backpack);
        }
    }
}

namespace VelbeTec
{
    // The game's own tech namespace; the plug-in only names it.
    public partial class VelbeTecNamespace { }
}

public enum eGameStateName { NoLobby, Lobby, InLevel }

public static partial class GameStateManager
{
    public static eGameStateName CurrentStateName = eGameStateName.NoLobby;
    public static bool IsInExpedition;
}

// The look: yaw and pitch in degrees in its grandparent's frame, pitch down positive, kept within -limit.x..-limit.y.
public partial class LookCameraController : MonoBehaviour
{
    public const float LookSpeed = 180f; // degrees a second with the stick all the way
    public float m_yaw, m_pitch;
    public Vector2 m_pitchLimit = new(85f, -85f);
    public float m_lookSpeedModifier = 1f;

    public LookCameraController() { }
    public LookCameraController(IntPtr pointer) : base(pointer) { }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void GamepadLookUpdate(float axisHor, float axisVer)
    {
        m_yaw += axisHor * LookSpeed * Time.deltaTime;
        m_pitch = Mathf.Clamp(m_pitch - axisVer * LookSpeed * Time.deltaTime, -m_pitchLimit.x, -m_pitchLimit.y);
        Look();
    }

    public void Look() => transform.localRotation = Quaternion.Euler(m_pitch, m_yaw, 0f);
}

public partial class FPSCamera : LookCameraController
{
    public Player.LocalPlayerAgent Owner;
    public FPSCamera() { }
    public FPSCamera(IntPtr pointer) : base(pointer) { }
}
