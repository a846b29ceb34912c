// Stands in for the game's settings page (CellMenu.CM_PageSettings): at setup it makes its tabs, each a sub-menu with a
// window of rows (one per field) and a tab button that shows that window; the switches' values it reads and flips.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using TMPro;
using UnityEngine;
using Il2List = Il2CppSystem.Collections.Generic;
using Texts = Localization.Text;

namespace CellMenu;

public partial class CM_PageSettings : CM_PageBase
{
    // the game's tabs in order, as its data has them: a text id, the sub-menu, its fields (null: a key mapping tab)
    public static readonly List<(uint Text, eSettingsSubMenuId Id, eCellSettingID[] Fields, eSettingInputType[] Types)> SubMenus = new();

    public Il2List.List<CM_ScrollWindow> m_allSettingsWindows = new();
    public Il2List.Dictionary<eSettingsSubMenuId, CM_ScrollWindow> m_subMenuWindows = new();
    public List<CM_Item> m_tabButtons = new();
    GameObject _tabs;

    public override void Setup()
    {
        base.Setup();
        _tabs = Child(gameObject, "Tabs", -600f, 0f);
        CreateAllSubmenus();
        if (m_allSettingsWindows.Count > 0) ShowSettingsWindow(m_allSettingsWindows[0]);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void CreateAllSubmenus()
    {
        foreach (var (text, id, fields, types) in SubMenus)
        {
            if (fields == null) { CreateKeyMappingSubMenu(text, id); continue; }
            var data = new Il2List.List<iSettingsFieldData>();
            for (int i = 0; i < fields.Length; i++)
                data.Add(new SettingsFieldData { Id = fields[i], Type = types[i], Title = CellSettingGlobals.GetLocalizedSettingTitle(fields[i]) });
            CreateSubmenu(text, id, data, true, false);
        }
    }

    // the bindings are listed by the input's own rows; here the window and its tab
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void CreateKeyMappingSubMenu(uint textId, eSettingsSubMenuId subMenuId) =>
        CreateSubmenu(textId, subMenuId, new Il2List.List<iSettingsFieldData>(), true, false);

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void CreateSubmenu(uint textId, eSettingsSubMenuId subMenuId, Il2List.List<iSettingsFieldData> settingsData, bool hasTab, bool show)
    {
        var go = Child(gameObject, "SettingsWindow " + (int)subMenuId, 300f, 0f);
        var win = go.AddComponent<CM_ScrollWindow>();
        Label(go, "Title", 0f, 60f, Texts.Get(textId));
        win.m_background = Child(go, "Background", 0f, 0f).AddComponent<SpriteRenderer>();
        win.m_background.sortingOrder = 5;
        win.m_contentContainer = Child(go, "Content", 0f, 0f);
        win.m_contentContainer.transform.localPosition = new Vector3(0f, 0f, -1f);
        float y = 0f;
        foreach (iSettingsFieldData field in settingsData)
        {
            eCellSettingID id = field.Id;
            var rowGo = Child(win.m_contentContainer, "Setting " + (int)id, 0f, y);
            var row = rowGo.AddComponent<CM_SettingsItem>();
            row.ID = (int)id;
            row.m_data = field;
            row.m_title = Label(rowGo, "Title", 0f, 0f, CellSettingGlobals.GetLocalizedSettingTitle(id));
            if (CellSettingGlobals.TryGetLocalizedSettingsTooltip(id, out string tip))
                row.m_tooltipInfo = new TooltipInfo { UseTooptip = true, TooltipText = tip };
            if (field.Type == eSettingInputType.Toggle)
            {
                row.m_value = Label(rowGo, "Value", 600f, 0f, GetToggleValue(id) ? "ON" : "OFF");
                rowGo.AddComponent<BoxCollider2D>().size = new Vector2(800f, 40f);
                row.m_onBtnPress.AddListener(() => row.m_value.text = ToggleValue(id) ? "ON" : "OFF");
            }
            OnRead(row, () => row.m_title.text = CellSettingGlobals.GetLocalizedSettingTitle(id));
            y -= 50f;
        }
        m_allSettingsWindows.Add(win);
        m_subMenuWindows[subMenuId] = win;
        OnRead(win, () => win.SetText(Texts.Get(textId)));
        go.SetActive(show);
        if (!hasTab) return;

        var tabGo = Child(_tabs ?? gameObject, "Tab " + (int)subMenuId, 0f, -60f * m_tabButtons.Count);
        var tab = tabGo.AddComponent<CM_Item>();
        Label(tabGo, "Text", 0f, 0f, Texts.Get(textId));
        tabGo.AddComponent<BoxCollider2D>().size = new Vector2(250f, 50f);
        tab.m_onBtnPress.AddListener(() => ShowSettingsWindow(win));
        m_tabButtons.Add(tab);
        OnRead(tab, () => tab.SetText(Texts.Get(textId)));
    }

    public void ShowSettingsWindow(CM_ScrollWindow window)
    {
        foreach (CM_ScrollWindow w in m_allSettingsWindows) w.gameObject.SetActive(w == window);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool GetToggleValue(eCellSettingID setting) => CellSettingGlobals.Switches.TryGetValue(setting, out bool on) && on;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool ToggleValue(eCellSettingID setting) => CellSettingGlobals.Switches[setting] = !GetToggleValue(setting);

    // named again when the texts are read again, while it lives
    static void OnRead(UnityEngine.Object named, Action name) =>
        Texts.Readers.Add(() => { if (named == null) return false; name(); return true; });

    static GameObject Child(GameObject parent, string name, float x, float y)
    {
        var go = new GameObject(name) { layer = parent.layer };
        go.transform.SetParent(parent.transform, false);
        go.transform.localPosition = new Vector3(x, y, 0f);
        return go;
    }

    static TextMeshPro Label(GameObject parent, string name, float x, float y, string text)
    {
        var t = Child(parent, name, x, y).AddComponent<TextMeshPro>();
        t.text = text;
        return t;
    }
}
