/*
 * Builds and caches the sprites, textures and material for the mod's pictures, and makes the
 * renderers and labels that show them. Each public getter first calls Ready, which rebuilds any
 * texture or material Unity has destroyed and drops the sprites cut from it. Sprites are then cut
 * from those textures and cached until they are destroyed too. Line and Layer only adjust objects
 * that already exist.
 */
using global::System.Collections.Generic;
using InControl;
using TMPro;
using UnityEngine;

namespace PadAssist;

// Unity objects made from our pictures.
//
//   sprite    -- a picture that can be drawn. Icon cells are 64px and are made 40 units wide;
//                the pad picture and single parts use 2 pixels per unit
//   text      -- a copy of the game's own label with its children and every other behaviour
//                taken off it: wrapping on, no auto sizing, empty text
//   dot/line  -- a white box on Sprites/Default; the line's length is a scale
static class Sprites
{
    /// <summary>
    /// Keyed by the Icon value as an int; emptied whenever the icon sheet is rebuilt, because its
    /// sprites point at the old texture.
    /// </summary>
    private static readonly Dictionary<int, Sprite> IconSprites = new();
    /// <summary>
    /// Each part has its own texture, so the pair is kept and checked together.
    /// </summary>
    private static readonly Dictionary<int, (Texture2D t, Sprite s)> Parts = new();

    private static Texture2D _icons;
    private static Texture2D _pad;
    private static Texture2D _dot;
    private static Sprite _padSprite;
    private static Sprite _dotSprite;
    /// <summary>
    /// Stays null when the sprite shader is missing; Renderer then leaves the default material
    /// alone.
    /// </summary>
    private static Material _material;

    private const float IconUnits = 40f;

    // icons are made 40 units wide
    public const float IconSize = IconUnits;

    /// <summary>
    /// Unity's == is true for a destroyed object, and WasCollected covers a wrapper whose object is
    /// gone; either way the cache entry is rebuilt.
    /// </summary>
    private static bool Gone(Object o) => o == null || o.WasCollected;

    private static Texture2D Texture(Raster r, string name)
    {
        var t = new Texture2D(r.W, r.H, TextureFormat.RGBA32, false) { name = "PadAssist " + name, hideFlags = HideFlags.HideAndDontSave };
        t.filterMode = FilterMode.Bilinear;
        t.wrapMode = TextureWrapMode.Clamp;
        t.LoadRawTextureData(r.Bytes(true));
        // No mipmaps are made, and the second argument frees the CPU copy of the pixels once they
        // are uploaded.
        t.Apply(false, true);
        return t;
    }

    private static Sprite Make(Texture2D t, Rect rect, float ppu, Vector4 border = default)
    {
        // The pivot is the centre, so a renderer's position is the middle of the picture.
        var s = Sprite.Create(t, rect, new Vector2(0.5f, 0.5f), ppu, 0, SpriteMeshType.FullRect, border);
        s.hideFlags = HideFlags.HideAndDontSave;
        return s;
    }

    private static void Ready()
    {
        if (Gone(_icons)) { _icons = Texture(Drawing.Icons(), "icons"); IconSprites.Clear(); }
        // Clearing the cached sprite makes Pad cut a new one from the new texture.
        if (Gone(_pad)) { _pad = Texture(Drawing.Pad(), "controller"); _padSprite = null; }
        if (Gone(_dot)) { _dot = Texture(Drawing.Dot(), "dot"); _dotSprite = null; }
        if (Gone(_material))
        {
            // without Unity's sprite shader the renderers keep their default material
            var shader = Shader.Find("Sprites/Default");
            _material = shader != null ? new Material(shader) { hideFlags = HideFlags.HideAndDontSave } : null;
            if (shader == null) Plugin.L.LogWarning("help: Unity's sprite shader not found; the pictures use the game's sprite material");
        }
    }

    public static Sprite Icon(Drawing.Icon i)
    {
        Ready();
        if (IconSprites.TryGetValue((int)i, out var s) && !Gone(s)) return s;
        var (x, y) = Drawing.Cell(i);
        // the sheet starts at the top; Unity's textures start at the bottom
        s = Make(_icons, new Rect(x, _icons.height - y - Drawing.IconPx, Drawing.IconPx, Drawing.IconPx), Drawing.IconPx / IconUnits);
        IconSprites[(int)i] = s;
        return s;
    }

    public static Sprite Pad()
    {
        Ready();
        if (Gone(_padSprite)) _padSprite = Make(_pad, new Rect(0, 0, _pad.width, _pad.height), Drawing.PadScale);
        return _padSprite;
    }

    // one part of the pad drawn on its own
    public static Sprite Part(Drawing.Spot s)
    {
        Ready();
        // Parts are not cleared by Ready because each one owns its texture; a missing texture or
        // sprite rebuilds both.
        if (Parts.TryGetValue((int)s, out var p) && !Gone(p.t) && !Gone(p.s)) return p.s;
        var t = Texture(Drawing.PartAlone(s), "part " + s);
        var sp = Make(t, new Rect(0, 0, t.width, t.height), Drawing.PadScale);
        Parts[(int)s] = (t, sp);
        return sp;
    }

    public static Sprite Dot()
    {
        Ready();
        // A 4×4 rect at 4 pixels per unit is one unit square, so the scale set in Line is a length
        // in units.
        if (Gone(_dotSprite)) _dotSprite = Make(_dot, new Rect(0, 0, 4, 4), 4f);
        return _dotSprite;
    }

    /// <summary>
    /// The control is passed through Buttons.Plain first; anything not listed falls back to DAll.
    /// </summary>
    public static Drawing.Icon IconOf(InputControlType c) => Buttons.Plain(c) switch
    {
        InputControlType.Action1 => Drawing.Icon.South,
        InputControlType.Action2 => Drawing.Icon.East,
        InputControlType.Action3 => Drawing.Icon.West,
        InputControlType.Action4 => Drawing.Icon.North,
        InputControlType.DPadUp => Drawing.Icon.DUp,
        InputControlType.DPadDown => Drawing.Icon.DDown,
        InputControlType.DPadLeft => Drawing.Icon.DLeft,
        InputControlType.DPadRight => Drawing.Icon.DRight,
        InputControlType.LeftBumper => Drawing.Icon.LB,
        InputControlType.RightBumper => Drawing.Icon.RB,
        InputControlType.LeftTrigger => Drawing.Icon.LT,
        InputControlType.RightTrigger => Drawing.Icon.RT,
        InputControlType.LeftStickButton => Drawing.Icon.L3,
        InputControlType.RightStickButton => Drawing.Icon.R3,
        InputControlType.Back => Drawing.Icon.Back,
        InputControlType.Start => Drawing.Icon.Start,
        _ => Drawing.Icon.DAll,
    };

    public static SpriteRenderer Renderer(Transform parent, string name, Sprite sprite, Color color, int layer, int sortingLayer, int order)
    {
        var go = new GameObject(name) { layer = layer };
        // With false the new object keeps zero local position, rotation and unit scale under the
        // parent.
        go.transform.SetParent(parent, false);
        var r = go.AddComponent<SpriteRenderer>();
        r.sprite = sprite;
        if (_material != null) r.sharedMaterial = _material;
        r.color = color;
        r.sortingLayerID = sortingLayer;
        r.sortingOrder = order;
        return r;
    }

    public static TextMeshPro Text(TextMeshPro template, Transform parent, string name, float x, float y, float w, float h, float size,
        TextAlignmentOptions align, int layer, int sortingLayer, int order)
    {
        // a copy of the game's label keeps its font and look; its children and every
        // behaviour but the TextMeshPro itself are removed
        var go = Object.Instantiate(template.gameObject, parent);
        go.name = name;
        go.layer = layer;
        go.SetActive(true);
        for (int i = go.transform.childCount - 1; i >= 0; i--) Object.Destroy(go.transform.GetChild(i).gameObject);
        // TryCast gives null for any behaviour that is not the TextMeshPro, so only that one is
        // kept.
        foreach (var b in go.GetComponents<MonoBehaviour>())
            if (b != null && b.TryCast<TextMeshPro>() == null) Object.Destroy(b);

        var tmp = go.GetComponent<TextMeshPro>();
        tmp.richText = true;
        tmp.enableWordWrapping = true;
        tmp.overflowMode = TextOverflowModes.Overflow;
        tmp.alignment = align;
        tmp.fontSize = size;
        tmp.enableAutoSizing = false;
        tmp.color = Color.white;
        tmp.text = "";

        var mr = go.GetComponent<MeshRenderer>();
        if (mr != null) { mr.sortingLayerID = sortingLayer; mr.sortingOrder = order; }
        var rt = tmp.rectTransform;
        // A pivot at the top-left makes x and y the label's top-left corner, measured from the
        // parent's centre, where both anchors sit.
        rt.pivot = new Vector2(0f, 1f);
        rt.anchorMin = rt.anchorMax = new Vector2(0.5f, 0.5f);
        rt.sizeDelta = new Vector2(w, h);
        rt.localPosition = new Vector3(x, y, 0);
        rt.localRotation = Quaternion.identity;
        rt.localScale = Vector3.one;
        return tmp;
    }

    public static void Line(SpriteRenderer r, Vector2 a, Vector2 b, float width)
    {
        var d = b - a;
        r.transform.localPosition = new Vector3((a.x + b.x) / 2, (a.y + b.y) / 2, 0);
        // Example: a = (0, 0) and b = (3, 4) give position (1.5, 2), an angle of about 53.13° and
        // an x scale of 5. The unit-square dot then spans exactly from a to b.
        r.transform.localRotation = Quaternion.Euler(0, 0, Mathf.Atan2(d.y, d.x) * Mathf.Rad2Deg);
        r.transform.localScale = new Vector3(d.magnitude, width, 1);
    }

    // everything under a root, onto one layer
    public static void Layer(GameObject root, int layer)
    {
        // A root already on the layer is taken as done, and its children are not checked; the true
        // argument below also reaches inactive children.
        if (root == null || root.layer == layer) return;
        foreach (var t in root.GetComponentsInChildren<Transform>(true)) t.gameObject.layer = layer;
    }
}
