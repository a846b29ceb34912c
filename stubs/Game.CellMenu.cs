// Stands in for the game's CellMenu: the menu pages (CM_PageBase), their items and cursor, and the settings page
// with its tabs (sub-menus), windows and rows, the settings' ids, titles, tooltips and switches.
// CM_PageBase.m_guiLayer (the main menu's layer) is added by the main menu's stand-ins.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Il2CppInterop.Runtime.InteropTypes;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using Il2List = Il2CppSystem.Collections.Generic;

namespace CellMenu;

public enum eCellSettingID { }

public enum eSettingsSubMenuId { Gameplay, Video, Audio, KeyboardSettings, GamePadSettings, Accessibility }

public enum eSettingInputType { Toggle = 3, SmallHeader = 13 }

public partial interface iSettingsFieldData
{
    eCellSettingID Id { get; }
    eSettingInputType Type { get; }
    string Title { get; }
}

public partial class SettingsFieldData : Il2CppObjectBase, iSettingsFieldData
{
    public eCellSettingID Id { get; set; }
    public eSettingInputType Type { get; set; }
    public string Title { get; set; }
}

public static partial class CellSettingGlobals
{
    // text ids of each setting's title and tooltip, and the switches' values, as the game's data has them
    public static readonly Dictionary<eCellSettingID, uint> Titles = new(), Tooltips = new();
    public static readonly Dictionary<eCellSettingID, bool> Switches = new();

    [MethodImpl(MethodImplOptions.NoInlining)]
    public static string GetLocalizedSettingTitle(eCellSettingID id) =>
        Titles.TryGetValue(id, out uint text) ? Localization.Text.Get(text) : id.ToString();

    [MethodImpl(MethodImplOptions.NoInlining)]
    public static bool TryGetLocalizedSettingsTooltip(eCellSettingID id, out string tooltip)
    {
        tooltip = Tooltips.TryGetValue(id, out uint text) ? Localization.Text.Get(text) : null;
        return tooltip != null;
    }
}

public partial class TooltipInfo : Il2CppObjectBase
{
    public bool UseTooptip;
    public string TooltipText;
}

public partial interface iCellMenuInputHandler { }

public partial interface iCellMenuCursorItem
{
    T TryCast<T>() where T : class;
}

public partial interface iCellMenuCursorInputAnywhereItem
{
    void OnBtnPressAnywhere(iCellMenuInputHandler handler, Il2List.List<iCellMenuCursorItem> items);
}

public partial class CM_Cursor : MonoBehaviour
{
    public Vector3 LocalPos { get => transform.localPosition; set => transform.localPosition = value; }
}

public partial class CM_MenuBar : MonoBehaviour { }

// A button: its first text, what it says when hovered and clicked
public partial class CM_Item : MonoBehaviour, iCellMenuCursorItem
{
    public int ID;
    public bool m_isHovering;
    public bool m_hoverSound = true;
    public TooltipInfo m_tooltipInfo = new();
    public UnityEvent m_onBtnPress = new();
    public Il2CppSystem.Action<int> OnBtnPressCallback;

    public void SetText(string text)
    {
        var t = GetComponentInChildren<TextMeshPro>(true);
        if (t != null) t.text = text;
    }

    // the cursor's click
    public void OnBtnPress()
    {
        m_onBtnPress?.Invoke();
        OnBtnPressCallback?.Invoke(ID);
    }
}

public partial class CM_ScrollWindow : CM_Item
{
    public SpriteRenderer m_background;
    public GameObject m_contentContainer;
}

// A settings row: its title, and a switch's value
public partial class CM_SettingsItem : CM_Item
{
    public iSettingsFieldData m_data;
    public TextMeshPro m_title, m_value;
}

public partial class CM_PageBase : MonoBehaviour, iCellMenuInputHandler
{
    public static Vector2 m_cursorPos;
    public CM_Cursor m_cursor;
    public CM_MenuBar m_menuBar;
    public bool m_isActive;
    public Vector2 m_screenResVec2;
    public Il2List.List<iCellMenuCursorInputAnywhereItem> m_clickAnywhereListeners = new();
    public Il2List.List<iCellMenuCursorItem> m_currentHoverItems = new();

    public virtual void Setup() => m_isActive = true;

    // the items the cursor is on
    [MethodImpl(MethodImplOptions.NoInlining)]
    void Update()
    {
        m_currentHoverItems.Clear();
        foreach (CM_Item item in GetComponentsInChildren<CM_Item>())
            if (item.m_isHovering) m_currentHoverItems.Add(item);
    }
}
