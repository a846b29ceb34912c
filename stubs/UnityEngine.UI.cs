// Stands in for UnityEngine's RectTransform (the UI's box on a transform) and the UnityEngine.UI namespace.
namespace UnityEngine
{
    public partial class RectTransform : Transform
    {
        public Vector2 sizeDelta { get; set; } = new(100, 100);
        public Vector2 pivot { get; set; } = new(0.5f, 0.5f);
        public Vector2 anchorMin { get; set; } = new(0.5f, 0.5f);
        public Vector2 anchorMax { get; set; } = new(0.5f, 0.5f);
        // With the anchors together the box is sizeDelta around the pivot, in local units.
        public Rect rect => new(-pivot.x * sizeDelta.x, -pivot.y * sizeDelta.y, sizeDelta.x, sizeDelta.y);

        internal void CopyRect(RectTransform to)
        {
            to.sizeDelta = sizeDelta;
            to.pivot = pivot;
            to.anchorMin = anchorMin;
            to.anchorMax = anchorMax;
        }
    }
}

namespace UnityEngine.UI
{
    // The plug-in's files import this namespace and call nothing in it.
    public static partial class Namespace { }
}
