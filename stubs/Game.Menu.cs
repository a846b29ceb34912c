// Stands in for the game's main menu: its GUI layer with the pages it shows, the cell UI canvas with its camera,
// scale and raycast, and the page's link to its layer (CM_PageBase.m_guiLayer).
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public enum eMenuPage { Main }

// The canvas the menu is laid on: what its raycast finds is the front-most enabled 2D collider under it at the point.
public partial class UI_Canvas : MonoBehaviour
{
    public Camera m_UICamera;
    public float CanvasScale = 1;

    public bool Raycast(Vector3 world, ref RaycastHit2D hit)
    {
        var found = GetComponentsInChildren<Collider2D>()
            .Where(c => c.enabled && c.OverlapPoint(world))
            .OrderBy(c => c.bounds.center.z).FirstOrDefault(); // nearest the camera, which looks along +z
        if (found == null) return false;
        hit = new RaycastHit2D { collider = found };
        return true;
    }
}

public partial class GuiLayer : Il2CppInterop.Runtime.InteropTypes.Il2CppObjectBase
{
    public UI_Canvas m_cellUICanvas;
}

// The main menu's layer: the pages it has and the one it shows.
public partial class MainMenuGuiLayer : Il2CppInterop.Runtime.InteropTypes.Il2CppObjectBase
{
    public static MainMenuGuiLayer Current;
    public GuiLayer GuiLayerBase = new();
    public eMenuPage m_currentPageEnum;
    public readonly Dictionary<eMenuPage, CellMenu.CM_PageBase> m_pages = new();

    public CellMenu.CM_PageBase GetPage(eMenuPage page) => m_pages.TryGetValue(page, out var p) ? p : null;

    // One page shown and active, the others hidden.
    public void ChangePage(eMenuPage page)
    {
        m_currentPageEnum = page;
        foreach (var (e, p) in m_pages)
        {
            if (p == null) continue;
            p.gameObject.SetActive(e == page);
            p.m_isActive = e == page;
        }
    }
}

namespace CellMenu
{
    public partial class CM_PageBase
    {
        public MainMenuGuiLayer m_guiLayer;
    }
}
