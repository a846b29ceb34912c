// Stands in for UnityEngine's pictures, renderers, colliders, cameras and physics: Texture2D checks the pixels it is
// given, colliders are boxes the line casts and raycasts test.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine;

public enum TextureFormat { RGBA32 = 4 }
public enum FilterMode { Bilinear = 1 }
public enum TextureWrapMode { Clamp = 1 }
public enum SpriteMeshType { FullRect }

public partial struct Rect
{
    public float x, y, width, height;
    public Rect(float x, float y, float width, float height) { this.x = x; this.y = y; this.width = width; this.height = height; }
    public float xMin => x;
    public float xMax => x + width;
    public float yMax => y + height;
}

public partial struct Bounds
{
    public Vector3 center, extents;
    public Bounds(Vector3 center, Vector3 size) { this.center = center; extents = size * 0.5f; }
    public Vector3 min => center - extents;
    public Vector3 max => center + extents;
    public Vector3 ClosestPoint(Vector3 p) => new(Mathf.Clamp(p.x, min.x, max.x), Mathf.Clamp(p.y, min.y, max.y), Mathf.Clamp(p.z, min.z, max.z));

    // The world box around a local box under a transform.
    internal static Bounds Around(Transform t, Vector3 centre, Vector3 size)
    {
        Vector3 lo = new(float.MaxValue, float.MaxValue, float.MaxValue), hi = -lo;
        for (int i = 0; i < 8; i++)
        {
            var corner = t.TransformPoint(centre + Vector3.Scale(size * 0.5f, new((i & 1) == 0 ? -1 : 1, (i & 2) == 0 ? -1 : 1, (i & 4) == 0 ? -1 : 1)));
            lo = new(Math.Min(lo.x, corner.x), Math.Min(lo.y, corner.y), Math.Min(lo.z, corner.z));
            hi = new(Math.Max(hi.x, corner.x), Math.Max(hi.y, corner.y), Math.Max(hi.z, corner.z));
        }
        return new((lo + hi) * 0.5f, hi - lo);
    }
}

public partial class Texture : Object
{
    public int width { get; protected set; }
    public int height { get; protected set; }
    public FilterMode filterMode { get; set; }
    public TextureWrapMode wrapMode { get; set; }
}

public partial class Texture2D : Texture
{
    public Texture2D(int width, int height, TextureFormat format, bool mipChain)
    {
        this.width = width;
        this.height = height;
    }
    // RGBA32: four bytes a pixel
    public void LoadRawTextureData(byte[] data)
    {
        // Only the length is checked and no pixels are stored, and Apply below does nothing.
        if (data.Length < width * height * 4) throw new ArgumentException("LoadRawTextureData: not enough data provided (will result in overread).");
    }
    public void Apply(bool updateMipmaps, bool makeNoLongerReadable) { }
}

public partial class Sprite : Object
{
    public Rect rect { get; private set; }
    public Vector2 pivot { get; private set; }
    public float pixelsPerUnit { get; private set; }
    public Texture2D texture { get; private set; }
    public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit, uint extrude, SpriteMeshType meshType, Vector4 border)
    {
        if (texture == null || rect.x < 0 || rect.y < 0 || rect.xMax > texture.width || rect.yMax > texture.height)
            throw new ArgumentException("Could not create sprite: the rect is outside the texture");
        return new() { texture = texture, rect = rect, pivot = new(pivot.x * rect.width, pivot.y * rect.height), pixelsPerUnit = pixelsPerUnit };
    }
    // The sprite's box in its own units, around its pivot.
    internal Bounds Box => new(new Vector3((rect.width / 2 - pivot.x) / pixelsPerUnit, (rect.height / 2 - pivot.y) / pixelsPerUnit, 0), new(rect.width / pixelsPerUnit, rect.height / pixelsPerUnit, 0));
}

public partial class Shader : Object
{
    // Unity's built-in sprite shader is always there.
    public static Shader Find(string name) => name == "Sprites/Default" ? new Shader { name = name } : null;
}

public partial class Material : Object
{
    public Material(Shader shader) { name = shader.name; }
}

public partial class Renderer : Component
{
    public bool enabled { get; set; } = true;
    public Material sharedMaterial { get; set; }
    public int sortingLayerID { get; set; }
    public int sortingOrder { get; set; }
}

public partial class MeshRenderer : Renderer { }

public partial class SpriteRenderer : Renderer
{
    public Sprite sprite { get; set; }
    public Color color { get; set; } = Color.white;
    public Bounds bounds => sprite == null ? new(transform.position, Vector3.zero) : Bounds.Around(transform, sprite.Box.center, sprite.Box.extents * 2);
}

public partial class Collider : Component
{
    static readonly List<Collider> All = new(); // every collider made, for the casts
    public Collider() { All.Add(this); }
    // The live, active, enabled ones on a layer in the mask.
    internal static IEnumerable<Collider> On(int layerMask) =>
        All.Where(c => c != null && c.gameObject != null && c.enabled && c.gameObject.activeInHierarchy && (layerMask & (1 << c.gameObject.layer)) != 0);
    public bool enabled { get; set; } = true;
    public virtual Bounds bounds => new(transform.position, Vector3.zero);
    // Colliders here are boxes: the nearest point on the world box, the point itself when inside.
    public Vector3 ClosestPoint(Vector3 p) => bounds.ClosestPoint(p);
}

public partial class BoxCollider : Collider
{
    public Vector3 size { get; set; } = Vector3.one;
    public override Bounds bounds => Bounds.Around(transform, Vector3.zero, size);
}

public partial class Collider2D : Behaviour
{
    public Vector2 offset { get; set; }
    public virtual Bounds bounds => Bounds.Around(transform, offset, Vector3.zero);
    /// <summary>
    /// The point is tested against the collider's axis-aligned world box, not its actual shape as
    /// in Unity.
    /// </summary>
    public bool OverlapPoint(Vector2 p) { var b = bounds; return p.x >= b.min.x && p.x <= b.max.x && p.y >= b.min.y && p.y <= b.max.y; }
}

public partial class BoxCollider2D : Collider2D
{
    public Vector2 size { get; set; } = new(1, 1);
    public override Bounds bounds => Bounds.Around(transform, offset, size);
}

public partial struct RaycastHit2D
{
    public Collider2D collider { get; set; }
}

public partial class Camera : Behaviour { }

public static partial class Physics
{
    // True when the segment passes through an active, enabled collider on a layer in the mask (slab test on its world box).
    public static bool Linecast(Vector3 start, Vector3 end, int layerMask)
    {
        foreach (var c in Collider.On(layerMask))
        {
            var b = c.bounds;
            float t0 = 0, t1 = 1;
            for (int i = 0; i < 3 && t0 <= t1; i++)
            {
                float d = end[i] - start[i];
                if (Math.Abs(d) < 1e-9f) { if (start[i] < b.min[i] || start[i] > b.max[i]) t0 = 2; continue; }
                float a = (b.min[i] - start[i]) / d, z = (b.max[i] - start[i]) / d;
                t0 = Math.Max(t0, Math.Min(a, z));
                t1 = Math.Min(t1, Math.Max(a, z));
            }
            if (t0 <= t1) return true;
        }
        return false;
    }
}
