using System;

namespace PadAssist;

/// The art, drawn as signed-distance shapes into rasters. Every icon is
/// built from the shapes the pad uses: a plate stands for a bumper or trigger,
/// a dish and a cross stand for the D-pad, and so on.
public static class Drawing
{
    public enum Spot
    {
        LT, RT, LB, RB, LStick, RStick,
        DUp, DDown, DLeft, DRight,
        South, East, West, North, Back, Start,
    }

    /// <summary>
    /// The order sets each icon's cell in the sheet. Adding a value grows IconCount and may add a
    /// row.
    /// </summary>
    public enum Icon
    {
        South, East, West, North, DUp, DDown, DLeft, DRight, DAll,
        LB, RB, LT, RT, LStick, RStick, L3, R3, Back, Start,
    }

    public const int IconPx = 64;
    public const int IconCols = 5;

    /// The controller art's size on screen, and its pixels per print unit.
    public const float PadW = 340f, PadH = 240f;
    public const int PadScale = 2;

    static readonly Rgba Lit = new(1, 1, 1, 1);
    static readonly Rgba Dim = new(0.62f, 0.66f, 0.7f, 0.55f);

    // Bumper and trigger of the right side at icon size, y up from the icon's centre.
    static readonly Outline IconBumper = new Outline(3.5f, -8.5f)
        .Line(3.5f, -3.5f)
        .Curve(3.5f, -0.6f, 6, 1, 9, 1)
        .Curve(14, 1, 19.5f, -1.6f, 23.5f, -5.4f)
        .Curve(26, -7.8f, 28, -11, 29, -14.5f)
        .Curve(25.5f, -13.4f, 21, -11.8f, 16, -11.2f)
        .Curve(12, -10.8f, 8, -10.8f, 5.5f, -10.8f)
        .Curve(4.2f, -10.8f, 3.5f, -10, 3.5f, -8.5f).Close();

    static readonly Outline IconTrigger = new Outline(6, -4)
        .Line(6, 6.5f)
        .Curve(6, 9.8f, 8, 12, 11, 12)
        .Curve(15, 12, 18.5f, 10.2f, 20.5f, 7.4f)
        .Curve(22, 5.2f, 22.8f, 2.4f, 23, -1)
        .Line(23, -8).Close();

    public static int IconCount => Enum.GetValues<Icon>().Length;
    /// <summary>
    /// Rounds up: 19 icons in 5 columns need 4 rows, giving a 320 × 256 sheet.
    /// </summary>
    public static int IconRows => (IconCount + IconCols - 1) / IconCols;
    /// <summary>
    /// Cells run row by row in enum order. Icon.LB, value 9, sits at (256, 64).
    /// </summary>
    public static (int x, int y) Cell(Icon i) =>
        ((int)i % IconCols * IconPx, (int)i / IconCols * IconPx);

    public static Raster Icons()
    {
        var sheet = new Raster(IconCols * IconPx, IconRows * IconPx);
        foreach (var icon in Enum.GetValues<Icon>())
        {
            var (x, y) = Cell(icon);
            DrawIcon(sheet, icon, x, y);
        }
        return sheet;
    }

    // One feature of an icon: lit when it is the one pressed, dim otherwise.
    // Dim is drawn as an outline only.
    static void Mark(Raster r, float x0, float y0, float x1, float y1,
                     Func<float, float, float> sd, bool on)
    {
        // Dim parts are stroked rather than filled. The 1.5 added to the distance is half the 3 px
        // stroke width, so the band sits half its width off the outline.
        r.Fill(x0, y0, x1, y1, on ? sd : (px, py) => Sd.Edge(sd(px, py) + 1.5f, 3), on ? Lit : Dim);
    }

    // At icon size, so the strokes that define a shape have to be wide on it.
    static void DrawIcon(Raster r, Icon icon, float ox, float oy)
    {
        float cx = ox + IconPx / 2f, cy = oy + IconPx / 2f;

        switch (icon)
        {
            case Icon.South: case Icon.East: case Icon.West: case Icon.North:
                // The whole diamond, the pressed button filled in.
                foreach (var (dx, dy, which) in new[] { (0f, 17f, Icon.South), (17f, 0f, Icon.East),
                                                        (-17f, 0f, Icon.West), (0f, -17f, Icon.North) })
                {
                    float x = cx + dx, y = cy + dy;
                    Mark(r, x - 9, y - 9, x + 9, y + 9,
                        (px, py) => Sd.Circle(px, py, x, y, 9), which == icon);
                }
                break;

            case Icon.DUp: case Icon.DDown: case Icon.DLeft: case Icon.DRight: case Icon.DAll:
                // The four arms of the D-pad, the pressed direction filled in.
                r.Fill(cx - 26, cy - 26, cx + 26, cy + 26,
                    (px, py) => Sd.Edge(Plus(px, py, cx, cy, 26, 9), 3), Dim);
                foreach (var (dx, dy, which) in new[] { (0f, -1f, Icon.DUp), (0f, 1f, Icon.DDown),
                                                        (-1f, 0f, Icon.DLeft), (1f, 0f, Icon.DRight) })
                {
                    if (icon == which || icon == Icon.DAll)
                    {
                        // Each arm's centre sits 17.5 px from the middle, in the direction (dx,
                        // dy).
                        float mx = cx + dx * 35 * 0.5f, my = cy + dy * 35 * 0.5f;
                        // An arm is 8.5 px half size along its direction and 9 across it. The box
                        // drawn is 1 px smaller on each side, with corners rounded by 2.
                        float hx = dx != 0 ? 8.5f : 9;   // half size across x, then y
                        float hy = dy != 0 ? 8.5f : 9;
                        r.Fill(mx - hx, my - hy, mx + hx, my + hy,
                            (px, py) => Sd.Box(px, py, mx, my, hx - 1, hy - 1, 2), Lit);
                    }
                }
                if (icon == Icon.DAll)
                    r.Fill(cx - 9, cy - 9, cx + 9, cy + 9, (px, py) => Sd.Box(px, py, cx, cy, 8, 8, 1), Lit);
                break;

            case Icon.LB: case Icon.RB: case Icon.LT: case Icon.RT:
                // Bumper and trigger of each side, one half each; the trigger
                // keeps clear of the bumper.
                foreach (int side in new[] { -1, 1 })
                {
                    // Each side draws only into its own half of the cell, so the mirrored outlines
                    // cannot spill across the centre.
                    float x0 = side < 0 ? ox : cx, x1 = side < 0 ? cx : ox + IconPx;
                    // The trigger minus the bumper grown by 2.5 px, which leaves a 2.5 px gap
                    // between them. Both use the right-side outlines: side * (px - cx) mirrors the
                    // left half, and cy - py - 1.5 turns y up and moves the art 1.5 px up.
                    Mark(r, x0, oy, x1, oy + IconPx, (px, py) => MathF.Max(
                            IconTrigger.Distance(side * (px - cx), cy - py - 1.5f),
                            -(IconBumper.Distance(side * (px - cx), cy - py - 1.5f) - 2.5f)),
                        icon == (side < 0 ? Icon.LT : Icon.RT));
                    Mark(r, x0, oy, x1, oy + IconPx, (px, py) => IconBumper.Distance(side * (px - cx), cy - py - 1.5f),
                        icon == (side < 0 ? Icon.LB : Icon.RB));
                }
                break;

            case Icon.LStick: case Icon.RStick: case Icon.L3: case Icon.R3:
                // Both stick sockets, the pressed one spelled out and the
                // click marked where it happens.
                bool left = icon == Icon.LStick || icon == Icon.L3;
                bool click = icon == Icon.L3 || icon == Icon.R3;
                foreach (bool leftStick in new[] { true, false })
                {
                    // The first pass is the left stick, 15 px left of centre.
                    float x = cx + (leftStick ? -15 : 15);
                    bool on = leftStick == left;
                    Mark(r, x - 13, cy - 13, x + 13, cy + 13, (px, py) => Sd.Circle(px, py, x, cy, 13), on);
                    // A dark dot on the pressed stick shows the click.
                    if (on && click) r.Fill(x - 6, cy - 6, x + 6, cy + 6, (px, py) => Sd.Circle(px, py, x, cy, 5),
                        new Rgba(0.10f, 0.12f, 0.14f, 1));
                    if (on && !click)
                        foreach (var (dx, dy) in new[] { (0f, -1f), (0f, 1f), (-1f, 0f), (1f, 0f) })
                        {
                            // Ticks from 16 to 20 px out sit just outside the 13 px socket. The
                            // outer one would reach 37 px from the cell's centre, so it is cut at
                            // the cell's edge, 32 px out, and stays out of the icon beside it.
                            float ax = x + dx * 16, ay = cy + dy * 16, bx = x + dx * 20, by = cy + dy * 20;
                            r.Fill(MathF.Min(ax, bx) - 2, MathF.Min(ay, by) - 2,
                                   MathF.Max(ax, bx) + 2, MathF.Max(ay, by) + 2,
                                (px, py) => MathF.Max(Sd.Segment(px, py, ax, ay, bx, by, 1.5f), MathF.Abs(px - cx) - IconPx / 2f), Lit);
                        }
                }
                break;

            // Back and start, the two small keys at the middle of the pad:
            // two round keys with the pressed one lit.
            case Icon.Back: case Icon.Start:
                foreach (bool leftKey in new[] { true, false })
                {
                    // The left key is Back.
                    float x = cx + (leftKey ? -13f : 13f);
                    Mark(r, x - 9, cy - 9, x + 9, cy + 9,
                        (px, py) => Sd.Circle(px, py, x, cy, 8), leftKey == (icon == Icon.Back));
                }
                break;
        }
    }

    // A plus sign: two bars crossing.
    static float Plus(float x, float y, float cx, float cy, float arm, float half) =>
        MathF.Min(Sd.Box(x, y, cx, cy, arm, half, 3), Sd.Box(x, y, cx, cy, half, arm, 3));

    // ----- The pad diagram -------------------------------------------

    // The body, the bumper and the trigger are outlined for the right side
    // only and mirrored for the left. Print coordinates keep y up.

    // Body, right half. The far-left x=-200 lets the two mirrored halves
    // overlap across the middle.
    static readonly Outline BodyHalf = new Outline(-200, 89)
        .Line(37.5f, 89).Curve(39.2f, 89, 40.2f, 88.2f, 39.7f, 86.6f)
        .Line(37.6f, 80.2f).Curve(44, 82.6f, 53, 84.2f, 62, 84)
        .Curve(76, 83.6f, 94, 79.4f, 101, 71)
        .Curve(110, 58, 138, 0, 144, -44)
        .Curve(145.5f, -60, 144.5f, -77, 138.5f, -87.5f)
        .Curve(134.5f, -95.5f, 125, -97, 116, -93)
        .Curve(104, -88, 90, -72, 78, -61)
        .Curve(68, -52, 58, -47, 44, -47)
        .Line(-200, -47).Close();

    // Bumper, along the top outer edge of the right grip.
    static readonly Outline Bumper = new Outline(33, 76)
        .Line(38.2f, 86.2f)
        .Line(40.6f, 89.6f)
        .Curve(43, 93, 47, 95.3f, 54, 95.5f)
        .Curve(63, 95.7f, 72, 94.6f, 80, 91.6f)
        .Curve(89, 88.2f, 96.5f, 82.5f, 100, 72.5f)
        .Line(96, 62).Close();

    // Trigger, behind the bumper and kept clear of it.
    static readonly Outline Trigger = new Outline(50, 86)
        .Line(50, 96)
        .Curve(50, 102, 52.5f, 106.3f, 59, 106.5f)
        .Curve(66, 106.7f, 73, 105.8f, 79, 103.4f)
        .Curve(84.5f, 101.2f, 87.6f, 97, 88, 91)
        .Line(88, 84).Close();

    // Colours of the diagram.
    static readonly Rgba BodyFill = Rgba.Hex(0x22262C);
    static readonly Rgba BodyEdge = Rgba.Hex(0x7E8891);
    static readonly Rgba PartFill = Rgba.Hex(0x343B44);
    static readonly Rgba PartEdge = Rgba.Hex(0xC3CBD2);
    static readonly Rgba BackFill = Rgba.Hex(0x2A3038);
    static readonly Rgba WellFill = Rgba.Hex(0x14171B);
    static readonly Rgba Dimple = Rgba.Hex(0x2A3038);
    /// <summary>
    /// For example, Px(Well) = 44 px.
    /// </summary>
    internal static float Px(float u) => u * PadScale;   // print units to image px

    // Centres of the parts, in print units.
    static readonly (float x, float y) LStickAt = (-74, 39);
    static readonly (float x, float y) RStickAt = (39, -6);
    static readonly (float x, float y) DPadAt = (-37, -9);
    static readonly (float x, float y) FaceAt = (75, 39);
    static readonly (float x, float y) BackAt = (-21, 39);
    static readonly (float x, float y) StartAt = (21, 39);
    static readonly (float x, float y) HomeAt = (0, 72);

    /// Where the d-pad's centre is.
    public static (float x, float y) DPad => DPadAt;
    public static (float x, float y) Face => FaceAt;

    /// The whole pad as one image, never lit.
    public static Raster Pad()
    {
        // These equal PadW and PadH times PadScale (340 × 2 and 240 × 2), so change them together.
        int w = 680, h = 480;
        var r = new Raster(w, h);
        float f = Px(1);
        float X(float u) => w * 0.5f + u * f;
        float Y(float v) => h * 0.5f - v * f;

        void Solid(Spot s, Rgba fill, Rgba edge)
        {
            var (x0, y0, x1, y1) = Box(s);
            // Print y grows up while pixel y grows down, so Y(y1) is the top edge and Y(y0) the
            // bottom.
            r.Fill(X(x0), Y(y1), X(x1), Y(y0),
                (px, py) => Part(s, (px - w * 0.5f) / f, (h * 0.5f - py) / f) * f, fill);
            r.Fill(X(x0), Y(y1), X(x1), Y(y0),
                (px, py) => Sd.Edge(Part(s, (px - w * 0.5f) / f, (h * 0.5f - py) / f) * f + 1.75f, 3.5f), edge);
        }

        // The triggers sit behind the bumpers.
        Solid(Spot.LT, BackFill, PartEdge);
        Solid(Spot.RT, BackFill, PartEdge);

        // The bumpers use the whole outline, not RightBumper, and the body drawn next paints over
        // the part that lies inside it. side * x maps the left half onto the right outline.
        foreach (int side in new[] { -1, 1 })
        {
            var (x0, y0, x1, y1) = Box(side < 0 ? Spot.LB : Spot.RB);
            r.Fill(X(x0), Y(y1), X(x1), Y(y0),
                (px, py) => BumperBehind(side * ((px - w * 0.5f) / f), (h * 0.5f - py) / f) * f, PartFill);
            r.Fill(X(x0), Y(y1), X(x1), Y(y0),
                (px, py) => Sd.Edge(BumperBehind(side * ((px - w * 0.5f) / f), (h * 0.5f - py) / f) * f + 1.75f, 3.5f), PartEdge);
        }

        // The body is sampled once for its right half and mirrored into a
        // plain array, so the fill and the edge read the same distances.
        var body = new float[w * h];
        // Only columns from w/2 up are sampled, and each value is also written to the column
        // mirrored about the centre. Sampling is at pixel centres, so column 340 samples x = 0.25
        // and its mirror, column 339, gets the value Body gives at -0.25 anyway.
        for (int py = 0; py < h; py++)
            for (int px = w / 2; px < w; px++)
                body[py * w + px] = body[py * w + (w - 1 - px)] =
                    Body((px + 0.5f - w * 0.5f) / f, (h * 0.5f - py - 0.5f) / f) * f;
        // This overload covers the whole raster. px and py are truncated to index the array, so
        // they must stay within 0..w-1 and 0..h-1.
        r.Fill((px, py) => body[(int)py * w + (int)px], BodyFill);
        r.Fill((px, py) => Sd.Edge(body[(int)py * w + (int)px] + 1.75f, 3.5f), BodyEdge);

        // The stick wells: a dark well, a cap with an edge, and a centre
        // dimple.
        foreach (var (sx, sy) in new[] { LStickAt, RStickAt })
        {
            float cx = X(sx), cy = Y(sy);
            // Each box is 2 px larger than its circle, so the rim lies inside the filled area.
            r.Fill(cx - Px(Well) - 2, cy - Px(Well) - 2, cx + Px(Well) + 2, cy + Px(Well) + 2,
                (px, py) => Sd.Circle(px, py, cx, cy, Px(Well)), WellFill);
            r.Fill(cx - Px(Cap) - 2, cy - Px(Cap) - 2, cx + Px(Cap) + 2, cy + Px(Cap) + 2,
                (px, py) => Sd.Circle(px, py, cx, cy, Px(Cap)), PartFill);
            r.Fill(cx - Px(Cap) - 2, cy - Px(Cap) - 2, cx + Px(Cap) + 2, cy + Px(Cap) + 2,
                (px, py) => Sd.Edge(Sd.Circle(px, py, cx, cy, Px(Cap)) + 1.75f, 3.5f), PartEdge);
            // A ring of radius Px(8) = 16 px on the cap.
            r.Fill(cx - Px(9) - 2, cy - Px(9) - 2, cx + Px(9) + 2, cy + Px(9) + 2,
                (px, py) => Sd.Edge(Sd.Circle(px, py, cx, cy, Px(8)), 2.5f), Dimple);
        }

        // The centre panel's edge, like the solids'.
        r.Fill(X(-40) - 4, Y(TopY) - 4, X(PanelTopX) + 4, Y(PanelBottom) + 4,
            (px, py) => Sd.Edge(Panel((px - w * 0.5f) / f, (h * 0.5f - py) / f) * f + 1.75f, 3.5f), BodyEdge);

        // The d-pad: a dish like the sticks' wells, with a plus sign
        // centred in it.
        {
            float cx = X(DPadAt.x), cy = Y(DPadAt.y);
            float arm = Px(ArmLen), half = Px(ArmHalf), dish = Px(Dish);
            r.Fill(cx - dish - 2, cy - dish - 2, cx + dish + 2, cy + dish + 2,
                (px, py) => Sd.Circle(px, py, cx, cy, dish), WellFill);
            r.Fill(cx - arm - 2, cy - arm - 2, cx + arm + 2, cy + arm + 2,
                (px, py) => Plus(px, py, cx, cy, arm, half), PartFill);
            r.Fill(cx - arm - 2, cy - arm - 2, cx + arm + 2, cy + arm + 2,
                (px, py) => Sd.Edge(Plus(px, py, cx, cy, arm, half) + 1.75f, 3.5f), PartEdge);
            // A disc of radius 7 px inside a box of 14 px half size.
            r.Fill(cx - half, cy - half, cx + half, cy + half,
                (px, py) => Sd.Circle(px, py, cx, cy, Px(3.5f)), Dimple);
        }

        // Drawn after the body so they sit on it. The D-pad directions get no solid here; the plus
        // stands for them.
        foreach (var s in new[] { Spot.South, Spot.East, Spot.West, Spot.North, Spot.Back, Spot.Start })
            Solid(s, PartFill, PartEdge);

        // Home, the middle key between back and start, drawn as a ring only:
        // it never lights and has no legend of its own.
        {
            float cx = X(HomeAt.x), cy = Y(HomeAt.y);
            // A ring of radius 21 px. Home has no Spot, so Box, Part and PartAlone never reach it.
            r.Fill(cx - Px(13), cy - Px(13), cx + Px(13), cy + Px(13),
                (px, py) => Sd.Edge(Sd.Circle(px, py, cx, cy, Px(10.5f)), 3.5f), BodyEdge);
        }

        return r;
    }

    /// One part alone, filled white and cut to its box.
    public static Raster PartAlone(Spot s)
    {
        var (x0, y0, x1, y1) = Box(s);
        // The pixel size is the box in print units times PadScale, rounded up. LB's 68 × 30 box
        // gives 136 × 60.
        int w = (int)MathF.Ceiling((x1 - x0) * PadScale), h = (int)MathF.Ceiling((y1 - y0) * PadScale);
        var r = new Raster(w, h);
        // Maps pixels to print units as x0 + px / 2, with y counting down from y1. The distance is
        // then scaled back to pixels.
        r.Fill((px, py) => Part(s, x0 + px / PadScale, y1 - py / PadScale) * PadScale, Lit);
        return r;
    }

    /// A small solid white square.
    public static Raster Dot()
    {
        var r = new Raster(4, 4);
        // A constant negative distance puts every pixel inside.
        r.Fill(0, 0, 4, 4, (_, _) => -1f, Lit);
        return r;
    }

    /// The bounds of a part, in print units.
    public static (float x0, float y0, float x1, float y1) Box(Spot s)
    {
        switch (s)
        {
            case Spot.LB:     return (-104, 68, -36, 98);
            case Spot.RB:     return (36, 68, 104, 98);
            case Spot.LT:     return (-92, 88, -46, 110);
            case Spot.RT:     return (46, 88, 92, 110);
            case Spot.LStick: return (LStickAt.x - Well - 2, LStickAt.y - Well - 2,
                                      LStickAt.x + Well + 2, LStickAt.y + Well + 2);
            case Spot.RStick: return (RStickAt.x - Well - 2, RStickAt.y - Well - 2,
                                      RStickAt.x + Well + 2, RStickAt.y + Well + 2);
            case Spot.Back:   return (BackAt.x - 10, BackAt.y - 8, BackAt.x + 10, BackAt.y + 8);
            case Spot.Start:  return (StartAt.x - 10, StartAt.y - 8, StartAt.x + 10, StartAt.y + 8);
            case Spot.South: case Spot.East: case Spot.West: case Spot.North:
                var (x, y) = Middle(s);
                return (x - FaceR - 2f, y - FaceR - 2f, x + FaceR + 2f, y + FaceR + 2f);
            // Reached by the four D-pad spots: their Middle, plus a margin of 11 each way.
            default:
                (x, y) = Middle(s);
                return (x - 9 - 2f, y - 9 - 2f, x + 9 + 2f, y + 9 + 2f);
        }
    }

    public static (float x, float y) Middle(Spot s)
    {
        const float arm = 12.5f;
        switch (s)
        {
            case Spot.LT:     return (-69, TopY + 12.5f);
            case Spot.RT:     return (69, TopY + 12.5f);
            case Spot.LB:     return (-68, 90);
            case Spot.RB:     return (68, 90);
            case Spot.LStick: return LStickAt;
            case Spot.RStick: return RStickAt;
            case Spot.DUp:    return (DPadAt.x, DPadAt.y + arm);
            case Spot.DDown:  return (DPadAt.x, DPadAt.y - arm);
            case Spot.DLeft:  return (DPadAt.x - arm, DPadAt.y);
            case Spot.DRight: return (DPadAt.x + arm, DPadAt.y);
            case Spot.South:  return (FaceAt.x, FaceAt.y - FaceOff);
            case Spot.East:   return (FaceAt.x + FaceOff, FaceAt.y);
            case Spot.West:   return (FaceAt.x - FaceOff, FaceAt.y);
            case Spot.North:  return (FaceAt.x, FaceAt.y + FaceOff);
            case Spot.Back:   return BackAt;
            case Spot.Start:  return StartAt;
            // Every Spot has a case above, so this is reached only for values outside the enum.
            default:          return (0, 0);
        }
    }

    const float Well = 22;            // sticks: the well, as a radius in print units
    const float Cap = 15.5f;          // the cap inside it
    const float FaceR = 9;            // face buttons
    const float FaceOff = 19.5f;      // the diamond's spacing
    const float ArmLen = 18f;         // the D-pad's arm length
    const float ArmHalf = 7f;         //   and its arms' half width
    const float Dish = 23;            // the D-pad's well, behind the plus
    const float SmallR = 6;           // back / start
    /// <summary>
    /// The same y as the top edge of BodyHalf.
    /// </summary>
    const float TopY = 89;
    const float ArchY = -47;

    // The centre panel above the body, in print units.
    const float PanelBottom = 55, PanelTopX = 40, PanelBottomX = 28.5f;
    const float PanelRound = 9;

    /// Signed distance to a part, negative inside.
    public static float Part(Spot s, float x, float y)
    {
        switch (s)
        {
            case Spot.LB:     return RightBumper(-x, y);
            case Spot.RB:     return RightBumper(x, y);
            case Spot.LT:     return RightTrigger(-x, y);
            case Spot.RT:     return RightTrigger(x, y);
            case Spot.LStick: return Sd.Circle(x, y, LStickAt.x, LStickAt.y, Cap);
            case Spot.RStick: return Sd.Circle(x, y, RStickAt.x, RStickAt.y, Cap);
            case Spot.South:  return Sd.Circle(x, y, FaceAt.x, FaceAt.y - FaceOff, FaceR);
            case Spot.East:   return Sd.Circle(x, y, FaceAt.x + FaceOff, FaceAt.y, FaceR);
            case Spot.West:   return Sd.Circle(x, y, FaceAt.x - FaceOff, FaceAt.y, FaceR);
            case Spot.North:  return Sd.Circle(x, y, FaceAt.x, FaceAt.y + FaceOff, FaceR);
            case Spot.Back:   return Sd.Circle(x, y, BackAt.x, BackAt.y, SmallR);
            case Spot.Start:  return Sd.Circle(x, y, StartAt.x, StartAt.y, SmallR);

            default:
            {
                const float arm = 12.5f, half = 6f;
                (float dx, float dy) = s switch
                {
                    Spot.DUp => (0f, 1f), Spot.DDown => (0f, -1f),
                    Spot.DLeft => (-1f, 0f), _ => (1f, 0f),
                };
                // Each arm is a box centred 12.5 units out from DPadAt, 6 half size along the arm
                // and 7 across, with corners rounded by 3. Any value not matched above is drawn as
                // DRight.
                return Sd.Box(x, y, DPadAt.x + dx * arm, DPadAt.y + dy * arm,
                              dx != 0 ? half : ArmHalf, dy != 0 ? half : ArmHalf, 3);
            }
        }
    }

    /// <summary>
    /// Abs folds the left half onto the right, so BodyHalf is only ever read at x ≥ 0.
    /// </summary>
    public static float Body(float x, float y) => BodyHalf.Distance(MathF.Abs(x), y);

    // The slanted side of the centre panel, as a signed distance.
    static float PanelSide(float x, float y)
    {
        float dx = PanelBottomX - PanelTopX, dy = PanelBottom - TopY;
        float length = MathF.Sqrt(dx * dx + dy * dy);
        // Signed distance to the line through (PanelTopX, TopY) = (40, 89), positive toward larger
        // |x|. Dividing the normal (34, -11.5) by its length, about 35.9, keeps the value a true
        // distance. Abs makes both sides slant alike.
        return ((MathF.Abs(x) - PanelTopX) * -dy + (y - TopY) * dx) / length;
    }

    static float Panel(float x, float y)
    {
        float dx = PanelSide(x, y) + PanelRound;
        float dy = PanelBottom - y + PanelRound;
        float ox = MathF.Max(dx, 0), oy = MathF.Max(dy, 0);
        // Rounds the corner where the slanted side meets the floor at PanelBottom. Both edges are
        // pulled in by PanelRound, joined as a box corner, then pushed back out. The max with y -
        // TopY then cuts the top flat at y = 89. For example, at (0, 72) the side gives about
        // -32.4, so dx = -23.4 and dy = -8, and the result is -17.
        return MathF.Max(MathF.Sqrt(ox * ox + oy * oy) + MathF.Min(MathF.Max(dx, dy), 0) - PanelRound, y - TopY);
    }

    // The whole right bumper outline.
    static float BumperBehind(float x, float y) => Bumper.Distance(x, y);

    // The right bumper where it stands clear of the body.
    static float RightBumper(float x, float y) => MathF.Max(BumperBehind(x, y), -Body(x, y));

    static float RightTrigger(float x, float y) =>
        MathF.Max(Trigger.Distance(x, y), -(BumperBehind(x, y) - 2));
}
