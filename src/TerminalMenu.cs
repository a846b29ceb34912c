using System;
using System.Collections.Generic;
using System.Text;
using LevelGeneration;
using UnityEngine;

namespace PadAssist;

/// <summary>
/// A menu drawn over a terminal's screen as rich text, on a copy of the
/// terminal's own text object.
/// </summary>
internal class TerminalMenu
{
    /// <summary>
    /// The heading, the GridRows rows and the buttons line: 1 + 4 + 1.
    /// </summary>
    public const int Rows = 6;         // lines in the box
    public const int GridRows = 4;     // rows of the listing

    private GameObject? _object;
    private TMPro.TextMeshPro? _text;
    private string? _shown;

    public string Shown => _shown ?? "";

    /// <summary>Put something on the terminal to draw the menu on: a copy of
    /// one of its own screens, so the colours and font are theirs.</summary>
    public bool Make(LG_ComputerTerminal terminal)
    {
        var source = terminal.m_text;
        if (source == null) return false;

        // The copy sits under the same parent as the terminal's text, so it takes the same place.
        _object = UnityEngine.Object.Instantiate(source.gameObject, source.transform.parent);
        _object.name = "PadAssist menu";
        _text = _object.GetComponent<TMPro.TextMeshPro>();
        // Without a TextMeshPro the copy is destroyed and nothing is drawn.
        if (_text == null) { Remove(); return false; }

        _text.richText = true;         // selection is a colour
        _text.enableWordWrapping = false;   // long lines are never wrapped
        _text.overflowMode = TMPro.TextOverflowModes.Overflow;
        _text.text = "";
        _shown = "";
        return true;
    }

    public void Remove()
    {
        if (_object != null) UnityEngine.Object.Destroy(_object);
        _object = null;
        _text = null;
    }

    public void Show(string text)
    {
        // The text is assigned only when it changed.
        if (_text == null || text == _shown) return;
        _text.text = text;
        _shown = text;
    }

    /// <summary>How many list entries fit across the width: at least one and
    /// at most <paramref name="most"/>.</summary>
    public static int Columns(List<string> items, int width, int most)
    {
        // For example, a longest entry of 10 at width 60 gives a cell of 13 and four columns.
        int cell = Cell(items, width);
        return Math.Max(1, Math.Min(most, width / cell));
    }

    // A bracket either side, and a space between columns.
    private static int Cell(List<string> items, int width)
    {
        int longest = 1;
        foreach (string item in items) longest = Math.Max(longest, item.Length);
        // The length counted is held to width - 3, but never under 4. For example, width 40 and an
        // entry of 50 give 37 + 3 = 40.
        return Math.Min(longest, Math.Max(4, width - 3)) + 3;
    }

    /// <summary>The box, after <paramref name="from"/> empty lines, as rich
    /// text: a heading with the title and the position of
    /// <paramref name="selected"/>, four rows of <paramref name="items"/> in
    /// <paramref name="columns"/> from <paramref name="top"/> with the
    /// selected one bracketed, and the buttons line. With no items the first
    /// row shows <paramref name="nothing"/>.</summary>
    public static string Text(int from, string title, List<string> items, int selected,
        ref int top, int columns, int width, string buttons, string nothing)
    {
        var sb = new StringBuilder();
        sb.Append('\n', Math.Max(0, from));

        string heading = items.Count > 0 ? $" {selected + 1}/{items.Count} --" : " --";
        string prefix = "-- " + title + " ";
        if (prefix.Length + heading.Length > width)
            prefix = prefix.Substring(0, Math.Max(0, width - heading.Length - 1)) + " ";
        sb.Append(prefix).Append('-', Math.Max(0, width - prefix.Length - heading.Length))
          .Append(heading).Append('\n');

        int cell = Cell(items, width);
        // page is the grid row holding the selection. top moves just enough to keep that row among
        // the visible rows, and being passed by ref, the scroll holds between draws.
        int page = items.Count > 0 ? selected / columns : 0;
        if (page < top) top = page;
        if (page >= top + GridRows) top = page - GridRows + 1;

        // Always GridRows lines, so the box keeps its height even when empty.
        for (int row = top; row < top + GridRows; row++)
        {
            if (items.Count == 0 && row == top) sb.Append(' ').Append(nothing);
            for (int col = 0; col < columns; col++)
            {
                int index = row * columns + col;
                if (index >= items.Count) break;
                string item = items[index];
                // A long entry is cut to cell - 4 characters plus '~', keeping it cell - 3 wide.
                if (item.Length > cell - 3) item = item.Substring(0, cell - 4) + "~";
                if (index == selected)
                    sb.Append("<color=#FFFFFF>[").Append(item).Append("]</color>");
                else
                    sb.Append(' ').Append(item).Append(' ');
                // Two marks, the entry and this padding make exactly cell characters; the colour
                // tags take no width.
                sb.Append(' ', cell - 2 - item.Length);
            }
            sb.Append('\n');
        }
        sb.Append(buttons.Length > width ? buttons.Substring(0, width) : buttons);
        return sb.ToString();
    }
}
