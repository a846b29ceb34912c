// Stands in for TextMeshPro: a text component on a RectTransform, measured by a plain per-character width.
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;

namespace TMPro;

public enum TextAlignmentOptions { TopLeft = 257, Top = 258, TopRight = 260, MidlineLeft = 4097 }
public enum TextOverflowModes { Overflow }
public enum FontStyles { Normal = 0 }

public partial class TMP_Text : MonoBehaviour
{
    public string text { get; set; } = "";
    public bool richText { get; set; } = true;
    public bool enableWordWrapping { get; set; } = true;
    public bool enableAutoSizing { get; set; }
    public TextOverflowModes overflowMode { get; set; }
    public TextAlignmentOptions alignment { get; set; } = TextAlignmentOptions.TopLeft;
    public FontStyles fontStyle { get; set; }
    public float fontSize { get; set; } = 36;
    public Color color { get; set; } = Color.white;
    public float characterSpacing { get; set; }
    public Vector4 margin { get; set; }
    public RectTransform rectTransform => transform as RectTransform;
    internal override bool WantsRect => true;

    public float preferredWidth => GetPreferredValues(text).x;
    public float preferredHeight => GetPreferredValues(text).y;

    // Half an em per character of the longest line, tags not counted (rich text); a font size per line.
    public Vector2 GetPreferredValues(string s)
    {
        if (richText) s = Regex.Replace(s ?? "", "<[^>]*>", "");
        var lines = (s ?? "").Split('\n');
        return new(lines.Max(l => l.Length) * fontSize * 0.5f, lines.Length * fontSize);
    }
}

public partial class TextMeshPro : TMP_Text { }
