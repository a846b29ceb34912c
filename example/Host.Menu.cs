// The main menu: `menu` lays out one page with a cursor, buttons at known places and an open panel that listens for a
// click anywhere; each frame the game's cursor hovers what the canvas's raycast finds under it, and every page on an
// active object runs its Update (as Unity calls it); `show menu` prints the page's buttons and where the cursor is.
using System.Linq;
using System.Reflection;
using CellMenu;
using UnityEngine;
using Il2List = Il2CppSystem.Collections.Generic;

namespace Example;

public partial class Host
{
    // Each button's name and place on the page (BACK on the menu bar beside it); the panel covers NEWS while it is open.
    static readonly (string Name, float X, float Y)[] MenuButtons =
        { ("BACK", -800, 480), ("PLAY", 0, 200), ("LOADOUT", -450, 0), ("SETTINGS", 0, 0), ("ONLINE", 450, 0), ("QUIT", 0, -300), ("NEWS", 450, -300) };
    static readonly MethodInfo PageUpdate = typeof(CM_PageBase).GetMethod("Update", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);

    GameObject _menu;
    MenuPanel _panel;

    // A panel on top of the page (nearer the camera) that closes on a click beside it.
    public class MenuPanel : MonoBehaviour, iCellMenuCursorInputAnywhereItem
    {
        public CM_PageBase Page;

        public void OnBtnPressAnywhere(iCellMenuInputHandler handler, Il2List.List<iCellMenuCursorItem> items)
        {
            Page.m_clickAnywhereListeners.Remove(this);
            gameObject.SetActive(false);
            Say("the panel closes: a click came beside it");
        }
    }

    partial void MenuFrame()
    {
        foreach (var page in MonoBehaviour.Live.OfType<CM_PageBase>().ToList())
        {
            if (page == null || !page.enabled || !page.gameObject.activeInHierarchy) continue;
            Hover(page);
            PageUpdate.Invoke(page, null);
        }
    }

    // The game's cursor hovers the item the canvas's raycast finds under it.
    static void Hover(CM_PageBase page)
    {
        var canvas = page.m_guiLayer?.GuiLayerBase.m_cellUICanvas;
        if (canvas == null || page.m_cursor == null) return;
        RaycastHit2D hit = default;
        var under = canvas.Raycast(page.m_cursor.transform.position, ref hit) ? hit.collider.GetComponent<CM_Item>() : null;
        foreach (var item in Items(page)) item.m_isHovering = item == under;
    }

    static CM_Item[] Items(CM_PageBase page) =>
        page.GetComponentsInChildren<CM_Item>().Concat(page.m_menuBar?.GetComponentsInChildren<CM_Item>() ?? new CM_Item[0]).ToArray();

    partial void MenuCommand(string[] w, ref bool done)
    {
        done = true;
        if (w is ["menu"]) Menu();
        else if (w is ["show", "menu"]) ShowMenu();
        else done = false;
    }

    void Menu()
    {
        if (_menu != null) Object.Destroy(_menu);
        GameStateManager.IsInExpedition = false;
        FocusStateManager.ChangeState(eFocusState.StartMenu);

        _menu = new GameObject("CellUI");
        var canvas = _menu.AddComponent<UI_Canvas>();
        var eye = new GameObject("UI camera");
        eye.transform.SetParent(_menu.transform);
        eye.transform.localPosition = new Vector3(0, 0, -1000);
        canvas.m_UICamera = eye.AddComponent<Camera>();
        var layer = MainMenuGuiLayer.Current = new MainMenuGuiLayer();
        layer.GuiLayerBase.m_cellUICanvas = canvas;

        var page = Child<CM_PageBase>(_menu.transform, "main page", 0, 0, 0);
        page.m_guiLayer = layer;
        page.m_screenResVec2 = new Vector2(1920, 1080);
        page.m_cursor = Child<CM_Cursor>(page.transform, "cursor", 0, 0, -5);
        CM_PageBase.m_cursorPos = Vector2.zero;
        page.m_menuBar = Child<CM_MenuBar>(_menu.transform, "menu bar", 0, 0, 0);
        foreach (var (name, x, y) in MenuButtons)
        {
            var item = Child<CM_Item>(name == "BACK" ? page.m_menuBar.transform : page.transform, name, x, y, 0);
            item.gameObject.AddComponent<BoxCollider2D>().size = new Vector2(300, 80);
            Child<TMPro.TextMeshPro>(item.transform, "text", 0, 0, 0).text = name;
        }

        _panel = Child<MenuPanel>(page.transform, "panel", 450, -300, -10);
        _panel.Page = page;
        _panel.gameObject.AddComponent<BoxCollider2D>().size = new Vector2(500, 200);
        page.m_clickAnywhereListeners.Add(_panel);
        layer.m_pages[eMenuPage.Main] = page;
        layer.ChangePage(eMenuPage.Main);
        Say($"main menu: page {layer.m_currentPageEnum} with {MenuButtons.Length} buttons, the cursor at (0, 0), a panel open over NEWS");
    }

    static T Child<T>(Transform parent, string name, float x, float y, float z) where T : Component =>
        Child(parent, name, x, y, z).AddComponent<T>();

    void ShowMenu()
    {
        var layer = MainMenuGuiLayer.Current;
        var page = layer?.GetPage(layer.m_currentPageEnum);
        if (page == null) { Say("no menu"); return; }
        var at = page.m_cursor.LocalPos;
        var on = Items(page).FirstOrDefault(i => i.m_isHovering);
        Say($"menu page {layer.m_currentPageEnum}, focus {FocusStateManager.CurrentState}, cursor at ({at.x:0}, {at.y:0}) on {(on != null ? on.name : "nothing")}");
        Say("buttons: " + string.Join(", ", Items(page).Select(i => $"{i.name} at ({i.transform.localPosition.x:0}, {i.transform.localPosition.y:0})")));
        Say($"panel: {(_panel != null && _panel.gameObject.activeSelf ? "open" : "closed")}");
    }
}
