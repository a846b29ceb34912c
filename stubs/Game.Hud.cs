// Stands in for the game's HUD: the holder of the local player's HUD layer, its inventory lines with the icon display,
// and the objectives list.
using Il2CppSystem.Collections.Generic;
using TMPro;
using UnityEngine;

public partial class GuiManager
{
    // The local player's HUD; set by the game when a level is made.
    public static PlayerGuiLayer PlayerLayer;
}

public partial class PlayerGuiLayer : MonoBehaviour
{
    public PUI_Inventory Inventory;
    public PUI_GameObjectives Objectives;
    public PUI_CommunicationMenu CommunicationMenu;
}

public enum ePUI_InventortyItemState { Deselected, InHand }

public partial class PUI_Inventory : MonoBehaviour
{
    public PUI_InventoryIconDisplay m_iconDisplay;
    // One line a slot, in the order shown.
    public Dictionary<Player.InventorySlot, PUI_InventoryItem> m_inventorySlots = new();
}

public partial class PUI_InventoryItem : MonoBehaviour
{
    public TextMeshPro m_slim_archetypeName;
    public TextMeshPro m_selected_archetypeName;
    // Set by the HUD when its owner wields a slot.
    public ePUI_InventortyItemState CurrentState;
}

public partial class PUI_InventoryIconDisplay : MonoBehaviour { }

public partial class PUI_GameObjectives : MonoBehaviour
{
    public TextMeshPro m_pressBtn_Text;
    public Transform m_progressionObjectivesParent;
    public GameObject m_itemsHeader;
    public TextMeshPro m_items;
}

public partial class PUI_ProgressionObjective : MonoBehaviour { }
