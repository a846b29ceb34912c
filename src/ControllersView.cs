/*
 * Builds the Controllers tab as a flat list of Piece records that a renderer draws in list order,
 * so later pieces sit on top of earlier ones. Draw walks down the page with a running y: first the
 * optional shared rows, then player tabs when there are two or more players, then that player's
 * rows, and then either the choice list (while Picking is set) or the pad picture with its labels.
 * The footer goes below whichever bottom those two branches return. Piece keys such as "row 2 1",
 * "tab 0" or "spot LT" are the same strings Model.Hover is compared with. Hit pieces carry their
 * action name in Text. Text widths come from the Model.Measure callback, or from Estimate when
 * none is given.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace PadAssist;

/// <summary>The Controllers tab is built as a list of pieces - coloured bands, coloured lines,
/// words, images, and areas you can click - rather than as game widgets.</summary>
public static class ControllersView
{
    /// <summary>
    /// Band is a filled rectangle with Colour and Alpha, and Line runs from X,Y to X2,Y2 with Size
    /// as its stroke width. Picture is the pad image, and Part outlines one Spot at the picture's
    /// scale. Hit is an invisible clickable rectangle.
    /// </summary>
    public enum Kind { Band, Line, Text, Picture, Part, Icon, Hit }

    public enum Align { Left, Right, Centre }

    /// <summary>
    /// Which fields matter depends on Kind: Size is the font size for Text but the stroke width for
    /// Line, and for Hit the Text field holds the action name and Alpha 0 marks the area as behind.
    /// </summary>
    public sealed class Piece
    {
        public Kind Kind;
        public string Key;
        public float X, Y, W, H;
        public float X2, Y2;
        public string Text;
        public float Size;
        public Align Align;
        public bool Wrap;
        public bool OneLine;
        /// <summary>
        /// Colours are 24-bit 0xRRGGBB values with no alpha byte; transparency lives only in Alpha.
        /// </summary>
        public uint Colour = White;
        public float Alpha = 1f;
        public Drawing.Spot Spot;
        public Drawing.Icon Icon;
    }

    /// <summary>
    /// One label per pad part, looked up by the part's enum value; an empty Name leaves only Says,
    /// and an Icon reserves a 30-unit slot beside the text.
    /// </summary>
    public sealed class Label
    {
        public Drawing.Icon? Icon;
        public string Name = "";
        public string Says = "";
    }

    /// <summary>
    /// AllTitles/AllValues/AllChosen and the Row arrays are parallel: Values[i] holds row i's
    /// options and Chosen[i] is the selected option's index, where any index outside the options
    /// marks none.
    /// </summary>
    public sealed class Model
    {
        public string[] AllTitles;
        public string[][] AllValues;
        public int[] AllChosen;
        public string[] Players;
        public string[] PlayerNotes;
        public uint[] PlayerColours;
        public int Shown;

        public string[] RowTitles;
        public string[][] RowValues;
        public int[] RowChosen;

        /// <summary>
        /// Lit forces one part into the accent colour; Hover is matched against keys, so hovering
        /// "spot LT" lights that part's label, lines and dot.
        /// </summary>
        public Drawing.Spot? Lit;
        public string Hover;
        /// <summary>
        /// Indexed by (int)Spot, so every Spot value must be below 16; a null slot is drawn as an
        /// empty label.
        /// </summary>
        public Label[] Labels = new Label[16];
        public string Foot = "";
        public uint Accent = 0xFFD166;
        /// <summary>
        /// When not null this is the question text, and the lower area shows the choice list
        /// instead of the pad picture.
        /// </summary>
        public string Picking;
        public string[] Choices;
        public string[] ChoiceNotes;
        /// <summary>
        /// Index of the choice to mark with the accent; -1 marks nothing.
        /// </summary>
        public int ChoiceNow = -1;

        /// <summary>
        /// Returns the drawn width of rich text at a font size; when null, Estimate is used.
        /// </summary>
        public Func<string, float, float> Measure;
    }

    public const float Width = 1020, Height = 900;
    /// <summary>
    /// Hex turns these into "#RRGGBB" strings for the color tags inside text pieces.
    /// </summary>
    public const uint White = 0xFFFFFF, Grey = 0x8A9299, LineGrey = 0x59626A, Dark = 0x000000;

    private const float M = 22f;            // the side margin
    private const float TabsTop = 18f;
    private const float TabsH = 66f;
    private const float TabGap = 10f;
    private const float RowH = 44f;
    private const float RowGap = 4f;
    private const float ValuesX = 318f;
    private const float PicScale = 1.32f;
    private const float LabelH = 40f;
    private const float TextSize = 20.5f;
    private const float MinTextSize = 16f;
    private const float Pad = 8f;
    private const float FootH = 86f;
    /// <summary>
    /// Rows 3 to 6 of LeftRows (the four d-pad directions) share one bracket.
    /// </summary>
    private const int GroupFrom = 3;
    private const int GroupTo = 6;
    /// <summary>
    /// Rows 2 to 5 of RightRows (the four face buttons) share one bracket.
    /// </summary>
    private const int FaceFrom = 2;
    private const int FaceTo = 5;

    /// <summary>
    /// X6 pads to six hex digits, so 0x00FF00 becomes "#00FF00" rather than "#FF00".
    /// </summary>
    public static string Hex(uint c) => "#" + c.ToString("X6");

    public static List<Piece> Draw(Model m)
    {
        var all = new List<Piece>();
        float y = TabsTop;

        if (m.AllTitles != null && m.AllTitles.Length > 0)
        {
            // The shared rows are followed by a 16-unit gap; MinTextSize is reused here as
            // spacing.
            Rows(all, "all", m.AllTitles, m.AllValues, m.AllChosen, White, m.Hover, ref y);
            y += MinTextSize;
        }

        if (m.Players != null && m.Players.Length > 1)
        {
            int count = m.Players.Length;
            // Tabs share the width minus margins and gaps; with 3 players each tab is (1020 - 44 -
            // 20) / 3 ≈ 318.7 wide.
            float tabW = (Width - 2 * M - TabGap * (count - 1)) / count;
            for (int t = 0; t < count; t++)
            {
                float x = M + t * (tabW + TabGap);
                string key = "tab " + t;
                bool shown = t == m.Shown;
                bool lit = m.Hover == key;
                uint colour = m.PlayerColours != null && t < m.PlayerColours.Length ? m.PlayerColours[t] : White;
                // The shown tab gets a dark grey band at 0.95 alpha; the others are black at 0.55
                // when hovered and 0.35 otherwise.
                all.Add(Band(key + " band", x, y, tabW, TabsH, shown ? 0x2A3138u : 0u, shown ? 0.95f : (lit ? 0.55f : 0.35f)));
                // The coloured bar sits inside the bottom of the tab: 5 units thick for the shown
                // tab and 2 for the others.
                all.Add(Band(key + " bar", x, y + TabsH - (shown ? 5f : 2f), tabW, shown ? 5f : 2f, colour, shown ? 1f : 0.55f));
                all.Add(Text(key + " name", x + 16f, y + 9f, tabW - 24f, 30f, 25f,
                    "<color=" + Hex(shown || lit ? White : Grey) + ">" + m.Players[t] + "</color>"));
                string note = m.PlayerNotes != null && t < m.PlayerNotes.Length ? m.PlayerNotes[t] : "";
                all.Add(Text(key + " note", x + 16f, y + 38f, tabW - 24f, 24f, 17f,
                    "<color=" + Hex(shown ? colour : Grey) + ">" + note + "</color>"));
                all.Add(Hit(key, x, y, tabW, TabsH));
            }
            // 86 is the 66-unit tab height plus a 20-unit gap before the player's rows.
            y += 86f;
        }

        if (m.RowTitles != null)
        {
            Rows(all, "row", m.RowTitles, m.RowValues, m.RowChosen, m.Accent, m.Hover, ref y);
        }

        y += 14f;

        // Both branches return their lowest y, so the footer always starts 22 units below the
        // lower content.
        float bottom = m.Picking != null ? Choices(m, all, y) : Picture(m, all, y);

        // The footer uses M (22) as its font size and is the only text created with wrapping on.
        all.Add(Text("foot", 26f, bottom + M, Width - 2 * 26f, FootH, M, m.Foot ?? "", Align.Left, true));
        return all;
    }

    /// <summary>Every row is a band with its title on the left and its options sharing the rest.</summary>
    private static void Rows(List<Piece> all, string prefix, string[] titles, string[][] values, int[] chosen, uint accent, string hovered, ref float y)
    {
        // The options share totalW minus the title column: 976 - (318 - 22) = 680 units, so four
        // options get 170 each.
        float totalW = Width - 2 * M;
        float valuesLeft = ValuesX;
        float valuesW = totalW - (valuesLeft - M);
        for (int i = 0; i < titles.Length; i++)
        {
            all.Add(Band(prefix + " " + i + " band", M, y, totalW, RowH, 0u, 0.3f));
            all.Add(Text(prefix + " " + i + " title", M + 14f, y + 9f, valuesLeft - M - 20f, RowH, 22f, "<color=" + Hex(Grey) + ">" + titles[i] + "</color>"));

            string[] opts = values[i];
            // An empty option array draws only the band and the title, because the inner loop
            // never runs.
            float cellW = valuesW / opts.Length;
            for (int v = 0; v < opts.Length; v++)
            {
                float ox = valuesLeft + v * cellW;
                string key = prefix + " " + i + " " + v;
                bool chosenNow = chosen[i] == v;
                bool lit = hovered == key;
                if (lit)
                {
                    // The hover shade is added before the text so that the text is drawn over it.
                    all.Add(Band(key + " lit", ox, y, cellW, RowH, White, 0.07f));
                }
                if (chosenNow)
                {
                    all.Add(Band(key + " bar", ox + 10f, y + RowH - 4f, cellW - 20f, 3f, accent));
                }
                // The text colour order is chosen (accent), then hovered (white), then grey.
                all.Add(Text(key + " text", ox + 10f, y + 9f, cellW - 20f, RowH, 22f,
                    "<color=" + Hex(chosenNow ? accent : (lit ? White : Grey)) + ">" + opts[v] + "</color>", Align.Centre));
                all.Add(Hit(key, ox, y, cellW, RowH));
            }
            // Each row moves y down by 48 (44 of row plus 4 of gap), and the caller's y sees the
            // change through ref.
            y += RowH + RowGap;
        }
    }

    private static float Measure(Model m, string text, float size)
    {
        return m.Measure != null ? m.Measure(text, size) : Estimate(text, size);
    }

    /// <summary>A rough width for text that was never measured: tags are left out and every
    /// remaining character counts as half the font size.</summary>
    public static float Estimate(string text, float size)
    {
        // Tags are removed before counting, so "<color=#FFFFFF>Jump</color>" at size 20.5
        // estimates to 4 × 20.5 × 0.5 = 41.
        return Regex.Replace(text ?? "", "<[^>]*>", "").Length * size * 0.50f;
    }

    /// <summary>
    /// Top-to-bottom order of the left label column; both columns have seven entries, so they share
    /// one row spacing.
    /// </summary>
    private static readonly Drawing.Spot[] LeftRows = { Drawing.Spot.LT, Drawing.Spot.LB, Drawing.Spot.LStick,
        Drawing.Spot.DUp, Drawing.Spot.DLeft, Drawing.Spot.DRight, Drawing.Spot.DDown };

    private static readonly Drawing.Spot[] RightRows = { Drawing.Spot.RT, Drawing.Spot.RB, Drawing.Spot.North,
        Drawing.Spot.West, Drawing.Spot.East, Drawing.Spot.South, Drawing.Spot.RStick };

    private static float Picture(Model m, List<Piece> all, float top)
    {
        const float k = PicScale;
        // At scale 1.32 the 340 × 240 picture becomes 448.8 × 316.8 units.
        float w = 340f * k, h = 240f * k;
        // The picture is centred horizontally with its top 16 below top; ToScreen maps pad units
        // (v upward) to screen units by scaling 1.32 and flipping v.
        float cx = Width / 2f, cy = top + 16f + h / 2f;

        (float, float) ToScreen(float u, float v) => (cx + u * k, cy - v * k);

        all.Add(new Piece { Kind = Kind.Picture, Key = "picture", X = cx - w / 2, Y = cy - h / 2, W = w, H = h });

        if (m.Lit.HasValue)
        {
            Drawing.Spot litPart = m.Lit.Value;
            // Because v is flipped, the box corner (x0, y1) becomes the top-left corner on screen.
            var (x0, y0, x1, y1) = Drawing.Box(litPart);
            var (lx, ly) = ToScreen(x0, y1);
            all.Add(new Piece { Kind = Kind.Part, Key = "lit", Spot = litPart, X = lx, Y = ly,
                W = (x1 - x0) * k, H = (y1 - y0) * k, Colour = m.Accent });
        }

        // Hit areas for the parts of the pad.
        foreach (Drawing.Spot spot in Enum.GetValues(typeof(Drawing.Spot)))
        {
            // Each Spot gets a hit box centred on its middle. Its action is "spot X", the same as
            // the label's key, so pointing at the part or at its label has the same effect.
            var (sx, sy) = Drawing.Middle(spot);
            var (halfW, halfH) = HitSize(spot);
            var (bx, by) = ToScreen(sx, sy);
            all.Add(Hit("spot " + spot + " part", bx - halfW * k, by - halfH * k, 2 * halfW * k, 2 * halfH * k, "spot " + spot));
        }

        float labelsH = 216f * k;
        // Seven label rows span 216 × 1.32 = 285.12 units centred on the picture, so the rows are
        // about 47.5 apart.
        float rowsTop = cy - labelsH / 2, rowStep = labelsH / (LeftRows.Length - 1);
        // The label columns stop 6 units outside the picture's left and right edges.
        float leftEnd = cx - w / 2 - 6f, rightEnd = cx + w / 2 + 6f;

        for (int side = 0; side < 2; side++)
        {
            var order = side == 0 ? LeftRows : RightRows;
            int groupFrom = side == 0 ? GroupFrom : FaceFrom, groupTo = side == 0 ? GroupTo : FaceTo;
            for (int row = 0; row < order.Length; row++)
            {
                Drawing.Spot s = order[row];
                float midY = rowsTop + row * rowStep;
                bool inGroup = row >= groupFrom && row <= groupTo;
                // Grouped rows are pushed a further 22 units outward to leave room for the bracket
                // between them and the picture.
                float edge = side == 0 ? leftEnd - (inGroup ? M : 0f) : rightEnd + (inGroup ? M : 0f);
                Row(m, all, s, side == 0, edge, midY);

                float end = side == 0 ? edge + 4f : edge - 4f;
                bool litSpot = m.Lit == s || m.Hover == "spot " + s;
                if (inGroup)
                {
                    float x = side == 0 ? leftEnd - 6f : rightEnd + 6f;
                    // A grouped row only gets a short tick to its bracket; the bracket's own line
                    // goes on to the pad.
                    all.Add(Line("spot " + s + " tick", end, midY, x, midY, litSpot ? m.Accent : LineGrey, litSpot ? 2.5f : 1.5f));
                    continue;
                }
                var (ax, ay) = Anchor(s);
                var (pox, poy) = ToScreen(ax, ay);
                // The line first runs level for up to 26 units, without passing the anchor's x,
                // and then turns toward the anchor. On the left, leftEnd is 510 - 224.4 - 6 =
                // 279.6, so the elbow is at min(309.6, anchor x).
                float elbow = side == 0 ? Math.Min(end + 26f, pox) : Math.Max(end - 26f, pox);
                all.Add(Line("spot " + s + " line a", end, midY, elbow, midY, litSpot ? m.Accent : LineGrey, litSpot ? 2.5f : 1.5f));
                all.Add(Line("spot " + s + " line b", elbow, midY, pox, poy, litSpot ? m.Accent : LineGrey, litSpot ? 2.5f : 1.5f));
                all.Add(Dot("spot " + s + " end", pox, poy, litSpot ? m.Accent : LineGrey));
            }

            // One bracket joins the grouped labels and leads to their cluster on the pad.
            float bracketX = side == 0 ? leftEnd - 6f : rightEnd + 6f;
            // The bracket spans the first to the last grouped row, and it lights if any grouped
            // part is lit or hovered.
            float bracketTop = rowsTop + groupFrom * rowStep, bracketBottom = rowsTop + groupTo * rowStep;
            bool inLight = false;
            for (int row = groupFrom; row <= groupTo; row++) inLight |= m.Lit == order[row] || m.Hover == "spot " + order[row];
            uint groupColour = inLight ? m.Accent : LineGrey;
            all.Add(Line("group " + side + " bracket", bracketX, bracketTop, bracketX, bracketBottom, groupColour, inLight ? 2.5f : 1.5f));
            var (gx, gy) = GroupAnchor(side == 0);
            var (gpx, gpy) = ToScreen(gx, gy);
            float gmid = (bracketTop + bracketBottom) / 2;
            all.Add(Line("group " + side + " line", bracketX, gmid, gpx, gpy, groupColour, inLight ? 2.5f : 1.5f));
            all.Add(Dot("group " + side + " end", gpx, gpy, groupColour));
        }

        // Back and Start are labelled below the picture.
        foreach (Drawing.Spot spot in new[] { Drawing.Spot.Back, Drawing.Spot.Start })
        {
            bool left = spot == Drawing.Spot.Back;
            var (sx, sy) = Drawing.Middle(spot);
            // The line starts 5 pad units below the button's middle (lower on screen once v is
            // flipped) and drops to the label row under the picture.
            var (px, py) = ToScreen(sx, sy - 5);
            float lineY = cy + h / 2 + 4;
            bool litSpot = m.Lit == spot || m.Hover == "spot " + spot;
            all.Add(Line("spot " + spot + " line", px, py, px, lineY + LabelH / 2 - 2, litSpot ? m.Accent : LineGrey, litSpot ? 2.5f : 1.5f));
            all.Add(Dot("spot " + spot + " end", px, py, litSpot ? m.Accent : LineGrey));
            // With nameFirst set, both labels read name then text. Back's label ends 8 units left
            // of its line and Start's begins 8 units right of it.
            Row(m, all, spot, left, left ? px - 8 : px + 8, lineY + LabelH / 2, true);
        }

        // Same value as the label row's bottom: the picture's bottom plus 4 plus one label height.
        return cy + h / 2 + 4 + LabelH;
    }

    /// <summary>
    /// edge is the label's end nearest the pad; left labels grow leftward from it and right labels
    /// grow rightward.
    /// </summary>
    private static void Row(Model m, List<Piece> all, Drawing.Spot s, bool left, float edge, float midY, bool nameFirst = false)
    {
        Label entry = m.Labels[(int)s] ?? new Label();
        string key = "spot " + s;
        bool lit = m.Lit == s || m.Hover == key;
        float iconW = entry.Icon.HasValue ? 30 : 0f;
        string name = entry.Name.Length > 0 ? "<color=" + Hex(lit ? m.Accent : Grey) + ">" + entry.Name + "</color>" : "";
        string says = "<color=" + Hex(lit ? White : 0xD5DADF) + ">" + entry.Says + "</color>";
        string gap = name.Length > 0 ? "  " : "";
        // On the left the name is placed last so that it sits nearest the pad, unless nameFirst
        // asks for name first.
        string text = left && !nameFirst ? says + gap + name : name + gap + says;
        // Room from edge out to the page margin, less the padding and any icon slot.
        float maxW = (left ? edge - M : Width - M - edge) - Pad - iconW;
        float size = TextSize;
        float w = Measure(m, text, size);
        if (w > maxW)
        {
            // The font shrinks in proportion but never below 16; a 250-wide text in 200 of room
            // goes from 20.5 to 16.4.
            size = Math.Max(MinTextSize, size * maxW / w);
            // The re-measured width is capped at maxW, so the frame never grows past the column.
            w = Math.Min(maxW, Measure(m, text, size));
        }
        // The frame adds 16 units of slack to the icon and text widths.
        float frameW = iconW + w + MinTextSize;
        // Either way the frame reaches 8 units past edge toward the pad.
        float frameX = left ? edge + Pad - frameW : edge - Pad;
        float frameY = midY - LabelH / 2;
        if (lit)
        {
            all.Add(Band(key + " lit", frameX, frameY, frameW, LabelH, White, 0.07f));
        }

        if (entry.Icon.HasValue)
        {
            // The 26-unit icon is centred in the 30-unit slot against the edge.
            float ix = left ? edge - iconW / 2f : edge + iconW / 2f;
            all.Add(new Piece { Kind = Kind.Icon, Key = key + " icon", Icon = entry.Icon.Value,
                X = ix - 13, Y = midY - 13, W = 26, H = 26, Colour = lit ? m.Accent : White, Alpha = lit ? 1f : 0.85f });
        }
        // No wrap: text that does not fit is made smaller instead.
        var words = new Piece { Kind = Kind.Text, Key = key + " text", X = left ? edge - iconW - maxW : edge + iconW,
            Y = midY - 12f * size / TextSize, W = maxW, H = LabelH, Size = size, Text = text,
            Align = left ? Align.Right : Align.Left, Wrap = false };
        // The box spans all of maxW and aligns toward the pad, so short text hugs the edge. The
        // 12-unit offset above midY scales with size so that shrunken text stays centred.
        words.OneLine = true;
        all.Add(words);
        // The key "spot X" is the same string Hover and the part hit boxes use.
        all.Add(Hit(key, frameX, frameY, frameW, LabelH));
    }

    /// <summary>Where a label's line meets the pad, for the parts whose middle is not the place to point at.</summary>
    private static (float, float) Anchor(Drawing.Spot s)
    {
        // Values are in pad units with v upward; triggers and bumpers are mirrored pairs, but the
        // two sticks are not.
        if (s == Drawing.Spot.LT) return (-81f, 98.5f);
        if (s == Drawing.Spot.RT) return (81f, 98.5f);
        if (s == Drawing.Spot.LB) return (-92f, 83f);
        if (s == Drawing.Spot.RB) return (92f, 83f);
        if (s == Drawing.Spot.LStick) return (-96f, 39f);
        if (s == Drawing.Spot.RStick) return (61f, -6f);

        return Drawing.Middle(s);
    }

    /// <summary>Where a group's bracket line meets the pad - beside the d-pad or the face buttons.</summary>
    private static (float, float) GroupAnchor(bool dpad)
    {
        // The face-button line ends 28 units right of that cluster's point, and the d-pad line
        // ends 24 units left of its point.
        if (!dpad) return (Drawing.Face.Item1 + 28f, Drawing.Face.Item2);
        return (Drawing.DPad.Item1 - 24f, Drawing.DPad.Item2);
    }

    /// <summary>Half the width and height of each part's hit area, in picture units.</summary>
    private static (float, float) HitSize(Drawing.Spot s)
    {
        // Values are halves in pad units, so a stick's area is 40 × 1.32 = 52.8 screen units
        // square. The default case covers the face buttons and any other Spot.
        switch (s)
        {
            case Drawing.Spot.LT:
            case Drawing.Spot.RT:
                return (19f, 5f);
            case Drawing.Spot.LB:
            case Drawing.Spot.RB:
                return (28f, 5.5f);
            case Drawing.Spot.LStick:
            case Drawing.Spot.RStick:
                return (20f, 20f);
            case Drawing.Spot.Back:
            case Drawing.Spot.Start:
                return (8f, 6f);
            case Drawing.Spot.DUp:
            case Drawing.Spot.DDown:
            case Drawing.Spot.DLeft:
            case Drawing.Spot.DRight:
                return (8f, 8f);
            default:
                return (9.5f, 9.5f);
        }
    }

    private static float Choices(Model m, List<Piece> all, float top)
    {
        // With no Choices, count is 0 and only the cancel area and the question are drawn.
        int count = m.Choices?.Length ?? 0;
        // The first column gets the extra item: 7 choices make half 4, so items 0–3 go left and
        // 4–6 go right.
        int half = (count + 1) / 2;
        float y = top + 52f;
        const float columnW = 480, gap = 16f;
        // Rows are 42 apart, so 7 choices end 4 × 42 = 168 below y.
        float bottom = y + half * (RowH - 2f);

        // This area covers everything below top and is added before the choice bands; Alpha 0
        // marks it as behind.
        all.Add(Hit("cancel", 0, top, Width, Height - top, "cancel", behind: true));    // click off the lists closes
        all.Add(Text("question", 26f, top + 2f, Width - 2 * M, LabelH, 26, m.Picking));

        for (int i = 0; i < count; i++)
        {
            int col = i / half, row = i % half;
            float x = M + col * (columnW + gap);
            float iy = y + row * (RowH - 2f);
            string key = "choice " + i;
            bool chosen = i == m.ChoiceNow;
            bool lit = m.Hover == key;
            all.Add(Band(key + " band", x, iy + 2f, columnW, 38f, lit ? 0x2A3138u : 0u, lit ? 0.95f : 0.3f));
            if (chosen)
            {
                all.Add(Band(key + " bar", x, iy + 2f, 4f, 38f, m.Accent));
            }
            // The choice name takes 62% of the column, and the note is right-aligned in the
            // remaining 38% less 14.
            all.Add(Text(key + " text", x + 16f, iy + 21f - 12f, columnW * 0.62f, 42f, 22f,
                "<color=" + Hex(chosen ? m.Accent : (lit ? White : 0xD5DADF)) + ">" + m.Choices[i] + "</color>"));
            string note = m.ChoiceNotes != null && i < m.ChoiceNotes.Length ? m.ChoiceNotes[i] : "";
            all.Add(Text(key + " note", x + columnW * 0.62f, iy + 21f - 11f, columnW * 0.38f - 14f, 42f, 19f,
                "<color=" + Hex(Grey) + ">" + note + "</color>", Align.Right));
            all.Add(Hit(key, x, iy + 2f, columnW, 38f));
        }
        return bottom;
    }

    private static Piece Band(string key, float x, float y, float w, float h, uint c, float a = 1f)
        => new Piece { Kind = Kind.Band, Key = key, X = x, Y = y, W = w, H = h, Colour = c, Alpha = a };

    private static Piece Line(string key, float x, float y, float x2, float y2, uint c, float width)
        => new Piece { Kind = Kind.Line, Key = key, X = x, Y = y, X2 = x2, Y2 = y2, Colour = c, Size = width };

    /// <summary>A small square where a label's line meets the pad.</summary>
    private static Piece Dot(string key, float x, float y, uint c)
        => new Piece { Kind = Kind.Band, Key = key, X = x - 3, Y = y - 3, W = 6, H = 6, Colour = c };

    private static Piece Text(string key, float x, float y, float w, float h, float size, string text,
        Align align = Align.Left, bool wrap = false)
        => new Piece { Kind = Kind.Text, Key = key, X = x, Y = y, W = w, H = h, Size = size, Text = text, Align = align, Wrap = wrap };

    /// <summary>
    /// When does is null, the action is the key itself, which is why tab and row hits can be
    /// matched directly against Hover.
    /// </summary>
    private static Piece Hit(string key, float x, float y, float w, float h, string does = null, bool behind = false)
        => new Piece { Kind = Kind.Hit, Key = key, X = x, Y = y, W = w, H = h, Text = does ?? key, Alpha = behind ? 0f : 1f };
}
