using System.Collections.Generic;
using CellMenu;
using HarmonyLib;
using InControl;
using Player;
using TMPro;
using UnityEngine;

namespace PadAssist;

/// <summary>
/// Lets a controller work the main menu's pages: the D-pad steps the cursor from button to button,
/// and B tells whatever is listening for a click beside it (the open panels) that one came.
/// </summary>
public static class MenuPad
{
    private const float HoldSeconds = 1.5f;

    private const int StillFrames = 15;

    private static int _frame = -1; // menu keys read once per frame

    private static nint _page; // page the cursor was last aimed on

    private static Component? _target; // what the cursor was last put at

    private static Vector2 _set;

    private static float _until;

    private static int _still;

    private static int _heldDir; // direction the D-pad is currently standing on

    private static int _errors; // errors reported so far, up to ten

    private static string? _testKey; // a key handed in by TestKey, read on the next frame

    private static float _repeatAt; // when a held D-pad steps again

    private static string _last = ""; // what the last press came to, kept for Describe

    private static readonly HashSet<string> Said = []; // page classes and keys already reported, once each

    /// <summary>
    /// The middle of an item's button: its box collider's offset, else its enabled collider's bounds,
    /// else its own position.
    /// </summary>
    public static Vector3 Centre(Component it)
    {
        var box = it.GetComponent<BoxCollider2D>();
        if (box != null)
        {
            // The offset is in the item's local space, so it is transformed to a world point.
            Vector2 c = box.offset;
            return it.transform.TransformPoint(new Vector3(c.x, c.y, 0));
        }

        var solid = it.GetComponent<Collider2D>();
        // A disabled collider or an inactive object falls through to the transform's position.
        if (solid != null && solid.enabled && it.gameObject.activeInHierarchy)
        {
            return solid.bounds.center;
        }

        return it.transform.position;
    }

    /// <summary>
    /// The cursor position that puts the cursor over a world point: the point is brought to the
    /// cursor's depth along the page's UI camera, divided by the canvas scale, and taken into the
    /// cursor parent's local space.
    /// </summary>
    public static Vector2 PlaceOf(CM_PageBase page, Vector3 world)
    {
        Transform parent = page.m_cursor!.transform;
        UI_Canvas canvas = Canvas(page);
        Camera? camera = canvas != null ? canvas.m_UICamera : null;
        if (camera != null)
        {
            // A zero or negative canvas scale is taken as 1, so the division below never divides
            // by zero.
            float scale = canvas!.CanvasScale > 0 ? canvas.CanvasScale : 1;
            Vector3 eye = camera!.transform.position;
            Vector3 ahead = camera.transform.forward; // which way the lens points, to measure the depth along
            float pointDepth = Vector3.Dot(world - eye, ahead);
            // The cursor's depth is measured on its position times the scale, which matches the
            // division by the scale below.
            float cursorDepth = Vector3.Dot(parent.position * scale - eye, ahead);
            // A depth near zero means the point lies on the eye's plane; the world point is then
            // used unscaled and unprojected.
            if (Mathf.Abs(pointDepth) > 0.001f && Mathf.Abs(cursorDepth) > 0.001f)
            {
                // The point slides along the ray from the eye to the cursor's depth. With a cursor
                // depth of 10 and a point depth of 20 it lands halfway between the eye and the
                // point, then is divided back by the scale.
                world = (eye + (world - eye) * (cursorDepth / pointDepth)) / scale;
            }
        }

        Transform? above = parent.parent;
        Vector3 spot = above != null ? above.InverseTransformPoint(world) : world;
        return new Vector2(spot.x, spot.y);
    }

    /// <summary>
    /// The cell UI canvas of the page's GUI layer, or null when there is none.
    /// </summary>
    private static UI_Canvas? Canvas(CM_PageBase page)
    {
        var layer = page.m_guiLayer != null ? page.m_guiLayer.GuiLayerBase : null;
        return layer != null ? layer.m_cellUICanvas : null;
    }

    private static bool DPadHeld(InputDevice? pad)
    {
        return pad != null && (pad.DPadUp.IsPressed || pad.DPadDown.IsPressed || pad.DPadLeft.IsPressed || pad.DPadRight.IsPressed);
    }

    /// <summary>
    /// Reads player 1's controller once a frame on the page being shown: a D-pad direction steps the
    /// cursor, B clicks beside what is open.
    /// </summary>
    private static void Keys(CM_PageBase page)
    {
        // The Update postfix runs for every page. Shown keeps only the page the main menu shows,
        // and the frame check stops a second read in the same frame.
        if (page == null || !Shown(page) || _frame == Time.frameCount)
        {
            return;
        }

        _frame = Time.frameCount;
        // In an expedition the ledger decides whether the menu is open; outside one, only
        // start-menu focus counts.
        var open = GameStateManager.IsInExpedition ? Players.Now.MenuOpen : FocusStateManager.CurrentState == eFocusState.StartMenu;
        // The held direction and any test key are dropped, so a press made while the menu was
        // closed or stepped elsewhere does not fire later.
        if (!open || Players.Now.StepsPage(page))
        {
            _heldDir = 0;
            _testKey = null;
            return;
        }

        var pad = Players.Now.PadOf(1);
        int dir = 0; // 1 up, 2 down, 3 left, 4 right
        bool back = false;
        // A test key replaces the controller for this frame, so a real B press in the same frame
        // is ignored.
        if (_testKey != null)
        {
            // An unknown string gives neither a direction nor B.
            dir = _testKey == "up" ? 1 : _testKey == "down" ? 2 : _testKey == "left" ? 3 : _testKey == "right" ? 4 : 0;
            back = _testKey == "b";
            _testKey = null;
        }
        else if (pad != null)
        {
            back = pad.Action2.WasPressed; // B

            // A direction: on the first press, again after 0.35 s held, and then every 0.11 s
            int pressed = pad.DPadUp.IsPressed ? 1 : pad.DPadDown.IsPressed ? 2 : pad.DPadLeft.IsPressed ? 3 : pad.DPadRight.IsPressed ? 4 : 0;
            float when = Time.unscaledTime;
            if (pressed == 0)
            {
                _heldDir = 0;
            }
            else if (pressed != _heldDir)
            {
                _heldDir = pressed;
                // Pressed at 5.00 s and held, the cursor steps at 5.00, 5.35, 5.46, 5.57 and so
                // on.
                _repeatAt = when + 0.35f;
                dir = pressed;
            }
            else if (when >= _repeatAt)
            {
                _repeatAt = when + 0.11f;
                dir = pressed;
            }
        }

        if (dir != 0)
        {
            // A step comes before B when both arrive in one frame.
            Step(page, dir);
        }

        if (back)
        {
            Beside(page);
        }
    }

    /// <summary>
    /// Puts the cursor over a button's middle and remembers it as the target.
    /// </summary>
    public static void Aim(CM_PageBase page, Component target)
    {
        if (page == null || target == null || page.m_cursor == null)
        {
            return;
        }

        _page = page.Pointer;
        _target = target;
        _until = Time.unscaledTime + HoldSeconds;
        _still = 0;
        Put(page, PlaceOf(page, Centre(target)));
    }

    private static void Put(CM_PageBase page, Vector2 p)
    {
        Vector2 size = page.m_screenResVec2;
        if (size.x > 0 && size.y > 0)
        {
            // The origin is the screen's middle, so on 1920 by 1080 x is held within -960..960 and
            // y within -540..540.
            p = new Vector2(Mathf.Clamp(p.x, -size.x * 0.5f, size.x * 0.5f), Mathf.Clamp(p.y, -size.y * 0.5f, size.y * 0.5f));
        }

        // Step reads this static as its starting point, so it has to change together with the
        // cursor.
        CM_PageBase.m_cursorPos = p;
        CM_Cursor cursor = page.m_cursor!;
        Vector3 local = cursor.LocalPos; // assign back: LocalPos is a struct property
        cursor.LocalPos = new Vector3(p.x, p.y, local.z);
        _set = p;
    }

    /// <summary>True only for the active page the main menu is showing, with a cursor.</summary>
    private static bool Shown(CM_PageBase page)
    {
        if (!page.m_isActive || !page.gameObject.activeInHierarchy || page.m_cursor == null)
        {
            return false;
        }

        var layer = MainMenuGuiLayer.Current;
        var active = layer != null ? layer.GetPage(layer.m_currentPageEnum) : null;
        // Pointers are compared so two wrappers of the same native page count as one.
        return active != null && active!.Pointer == page.Pointer;
    }

    /// <summary>
    /// The page's buttons and their cursor positions: active items with an enabled collider, on the
    /// page or its menu bar, inside the screen, that the canvas's raycast finds at their middle.
    /// </summary>
    private static List<(CM_Item, Vector2)> Buttons(CM_PageBase page)
    {
        List<(CM_Item, Vector2)> found = [];
        UI_Canvas? canvas = Canvas(page);
        if (canvas == null)
        {
            return found;
        }

        Vector2 confine = page.m_screenResVec2; // pages without a screen size aren't confined
        HashSet<nint> seen = []; // the same item can turn up under both roots
        void From(Component? root)
        {
            if (root == null)
            {
                return;
            }

            foreach (CM_Item item in root!.GetComponentsInChildren<CM_Item>())
            {
                if (item == null || !seen.Add(item.Pointer))
                {
                    continue;
                }

                if (!item.gameObject.activeInHierarchy)
                {
                    continue;
                }

                var collider = item.GetComponent<Collider2D>();
                if (collider == null || !collider.enabled)
                {
                    continue;
                }

                Vector2 place = PlaceOf(page, Centre(item));
                if (confine.x > 0 && (Mathf.Abs(place.x) > confine.x * 0.5f || Mathf.Abs(place.y) > confine.y * 0.5f))
                {
                    continue;
                }

                // Only buttons that the raycast reaches at their middle are kept, so one covered
                // by another collider is left out.
                if (FoundAt(page, canvas!, place, item))
                {
                    found.Add((item, place));
                }
            }
        }

        From(page);
        if (page.m_menuBar != null)
        {
            From(page.m_menuBar);
        }

        return found;
    }

    /// <summary>
    /// Whether the canvas's raycast at this cursor position hits this item, a child of it, or one of
    /// its parents.
    /// </summary>
    private static bool FoundAt(CM_PageBase page, UI_Canvas canvas, Vector2 place, CM_Item it)
    {
        var pivot = page.m_cursor!.transform;
        Transform parent = pivot.parent;
        var local = new Vector3(place.x, place.y, pivot.localPosition.z); // at the cursor's own depth
        Vector3 world = parent != null ? parent.TransformPoint(local) : local;

        RaycastHit2D hit = default;
        if (!canvas.Raycast(world, ref hit) || hit.collider == null)
        {
            return false;
        }

        var struck = hit.collider.transform;
        // A hit counts whether the collider sits under the item or the item sits under the
        // collider.
        return struck.IsChildOf(it.transform) || it.transform.IsChildOf(struck);
    }

    /// <summary>
    /// Steps the cursor from button to button: of those at least 8 units in the asked direction, the
    /// one with the least distance along it plus 2.5 times the distance across. When none lies that way
    /// and the cursor is not resting on a button (within 12 units), the nearest one.
    /// </summary>
    private static void Step(CM_PageBase page, int dir)
    {
        List<(CM_Item, Vector2)> list = Buttons(page);
        string pageName = page.GetIl2CppType().Name;
        // Logged once per page class.
        if (Said.Add(pageName))
        {
            Plugin.L.LogInfo($"menu pad: the D-pad steps the cursor over {pageName}'s buttons ({list.Count} now)");
        }

        if (list.Count == 0)
        {
            _last = $"{pageName}: no button to step to";
            return;
        }

        Vector2 along = dir switch { 1 => Vector2.up, 2 => Vector2.down, 3 => Vector2.left, _ => Vector2.right };
        Vector2 from = CM_PageBase.m_cursorPos;
        CM_Item? ahead = null;
        CM_Item? nearest = null;
        float bestAhead = float.MaxValue;
        float nearestD = float.MaxValue;
        bool resting = false;
        foreach ((CM_Item item, Vector2 spot) in list)
        {
            Vector2 off = spot - from;
            float d = off.magnitude;
            if (d < 12) // what is being stood on: not somewhere to go
            {
                resting = true;
                continue;
            }

            // Nearest ignores direction but not the 12-unit rest zone.
            if (d < nearestD)
            {
                nearestD = d;
                nearest = item;
            }

            float gone = Vector2.Dot(off, along);
            // Buttons less than 8 units ahead are left out, so a neighbour in the same row is not
            // taken when moving up.
            if (gone < 8)
            {
                continue;
            }

            // The second term is the distance across the asked direction. Moving right, an offset
            // of (100, 20) scores 100 + 50 = 150 and beats (60, 40) at 60 + 100 = 160.
            float score = gone + 2.5f * Mathf.Abs(off.x * along.y - off.y * along.x);
            if (score < bestAhead)
            {
                bestAhead = score;
                ahead = item;
            }
        }

        // The asked way first; off any button, the nearest one.
        CM_Item? pick = ahead ?? (resting ? null : nearest);
        string said = dir switch { 1 => "up", 2 => "down", 3 => "left", _ => "right" };
        _last = $"{pageName}: {said} from ({from.x:0}, {from.y:0}) to {(pick != null ? Label(pick!) ?? "" : "nothing that way")}, of {list.Count} buttons";
        // When the cursor rests on a button and nothing lies that way, it stays put and only _last
        // records the press.
        if (pick != null)
        {
            Aim(page, pick!);
        }
    }

    /// <summary>
    /// Tells each of the page's click-anywhere listeners that a click came beside them, as a click
    /// outside an open panel would.
    /// </summary>
    private static void Beside(CM_PageBase page)
    {
        var listeners = page.m_clickAnywhereListeners;
        if (listeners == null || listeners.Count == 0)
        {
            _last = "B: nothing open";
            return;
        }

        // A listener may leave the list when told, so they are told from a copy.
        List<iCellMenuCursorInputAnywhereItem> told = [];
        // Null listeners are left out of the copy.
        for (var i = 0; i < listeners.Count; i++)
        {
            if (listeners[i] != null)
            {
                told.Add(listeners[i]);
            }
        }

        // An empty list is handed in, and whatever the listeners put in it is not read.
        var choosable = new Il2CppSystem.Collections.Generic.List<iCellMenuCursorItem>();
        // Listeners take the page as the input handler interface.
        var handler = page.Cast<iCellMenuInputHandler>();
        foreach (var listener in told)
        {
            listener.OnBtnPressAnywhere(handler, choosable);
        }

        _last = $"B: a click beside told {told.Count} listener(s)";
        if (Said.Add("B"))
        {
            Plugin.L.LogInfo($"menu pad: B clicks beside what is open ({page.GetIl2CppType().Name}, {told.Count} listener(s))");
        }
    }

    /// <summary>
    /// A line on the menu's state: page, focus, cursor, the game's pad bindings, what is hovered, the
    /// last press and the page's buttons.
    /// </summary>
    public static string Describe()
    {
        MainMenuGuiLayer? layer = MainMenuGuiLayer.Current;
        CM_PageBase page = layer != null ? layer.GetPage(layer.m_currentPageEnum) : null!;
        if (page == null)
        {
            return "no menu page";
        }

        List<string> labels = [];
        Il2CppSystem.Collections.Generic.List<iCellMenuCursorItem>? hovers = page.m_currentHoverItems;
        for (var i = 0; hovers != null && i < hovers.Count; i++)
        {
            CM_Item? hovered = hovers[i]?.TryCast<CM_Item>();
            if (hovered != null)
            {
                // Label always returns a string.
                labels.Add(Label(hovered)!);
            }
        }

        Vector2 spot = CM_PageBase.m_cursorPos;
        string where = "";
        if (page.m_cursor != null && Canvas(page) != null)
        {
            List<(CM_Item, Vector2)> buttons = Buttons(page);
            List<string> said = [];
            foreach ((CM_Item item, Vector2 place) in buttons)
            {
                said.Add($"{Label(item)} at ({place.x:0}, {place.y:0})");
            }

            where = $"; its {buttons.Count} buttons: {string.Join(", ", said)}";
        }

        // What a player presses, read from the game's current gamepad bindings.
        InputMapper im = InputMapper.Current;
        // Without a mapper or a gamepad map, the binding reads "?".
        string Bound(InputAction action) => im != null && im.m_currentGamepadMap != null ? im.DoGetBindingName(action, im.m_currentGamepadMap) : "?";

        return $"page {layer!.m_currentPageEnum} ({page.GetIl2CppType().Name}), focus {FocusStateManager.CurrentState}, cursor at ({spot.x:0}, {spot.y:0}), " +
               $"the game's pad: click {Bound(InputAction.CM_ButtonClick)}, other click {Bound(InputAction.CM_ButtonOtherClick)}, exit {Bound(InputAction.CM_BtnExit)}, " +
               $"move {Bound(InputAction.MoveNorth)}/{Bound(InputAction.MoveEast)}; " +
               $"held on {(_target != null ? _target!.name : "nothing")}, hovers {(labels.Count == 0 ? "nothing" : string.Join(", ", labels))}; " +
               $"last: {_last}{where}";
    }

    private static string? Label(CM_Item it)
    {
        // The first text the button itself bears, cut to 40 characters
        string? said = null;
        var labels = it.GetComponentsInChildren<TextMeshPro>();
        if (labels != null)
        {
            foreach (TextMeshPro label in labels)
            {
                if (label != null && !string.IsNullOrWhiteSpace(label!.text))
                {
                    said = label.text.Trim();
                    break;
                }
            }
        }

        if (said != null && said.Length > 40)
        {
            said = said.Substring(0, 40);
        }

        // Newlines become spaces so the description stays on one line.
        return $"{it.name} [{it.GetIl2CppType().Name}]{(said != null ? " '" + said.Replace('\n', ' ') + "'" : "")}";
    }

    /// <summary>
    /// One menu key ("up", "down", "left", "right" or "b"), taken on the next frame as if the
    /// controller had pressed it, with no controller needed.
    /// </summary>
    public static void TestKey(string key) => _testKey = key;

    [HarmonyPatch(typeof(CM_PageBase), "Update")]
    private static class PageUpdate
    {
        private static void Postfix(CM_PageBase __instance)
        {
            // A failure is caught here so it cannot stop the page's own Update from finishing.
            try
            {
                Keys(__instance);
            }
            catch (System.Exception oops)
            {
                // Only the first ten errors are logged; later ones are swallowed.
                if (_errors++ < 10)
                {
                    Plugin.L.LogError($"menu pad: {oops}");
                }
            }
        }
    }
}
