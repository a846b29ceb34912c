using System;

namespace PadAssist;

/// <summary>A colour with straight alpha, each channel from 0 to 1.</summary>
public readonly struct Rgba
{
    public readonly float R, G, B, A;

    public Rgba(float r, float g, float b, float a = 1f)
    {
        R = r; G = g; B = b; A = a;
    }

    /// <summary>From a 0xRRGGBB value.</summary>
    public static Rgba Hex(uint rgb, float a = 1f)
        => new((rgb >> 16 & 0xFF) / 255f, (rgb >> 8 & 0xFF) / 255f, (rgb & 0xFF) / 255f, a);
}

/// <summary>
///     Shapes given by signed distance, drawn into a premultiplied colour buffer with a half-pixel coverage per mark
///     and a source-over blend, rounded back to bytes once the image is written.
/// </summary>
public sealed class Raster
{
    public readonly int W, H;
    private readonly float[] _p;

    public Raster(int w, int h)
    {
        W = w; H = h;
        // Four floats per pixel, premultiplied RGBA, starting as transparent black.
        _p = new float[w * h * 4];
    }

    /// <summary>Half a pixel either side of the boundary.</summary>
    private static float Cover(float d) => d <= -0.5f ? 1f : d >= 0.5f ? 0f : 0.5f - d;

    /// <summary>
    ///     `sd(x, y)` is the signed distance to this shape's outline at a point of `area` (x0, y0, x1, y1): negative
    ///     inside.
    /// </summary>
    public void Fill(float x0, float y0, float x1, float y1, Func<float, float, float> sd, Rgba c)
    {
        // Widened by a pixel on each side and clamped to the image. x0 2.3 and x1 5.6 cover
        // columns 1 to 7, and a shape partly off the image is clipped.
        var left = Math.Max(0, (int)MathF.Floor(x0) - 1);
        var top = Math.Max(0, (int)MathF.Floor(y0) - 1);
        var right = Math.Min(W - 1, (int)MathF.Ceiling(x1) + 1);
        var bottom = Math.Min(H - 1, (int)MathF.Ceiling(y1) + 1);
        for (var y = top; y <= bottom; y++)
            for (var x = left; x <= right; x++)
            {
                // Sampled at the pixel centre. Distance 0 gives 0.5 coverage, and -0.25 gives
                // 0.75.
                var a = Cover(sd(x + 0.5f, y + 0.5f)) * c.A;
                // Skips pixels fully outside the shape, and any colour with alpha 0.
                if (a <= 0) continue;
                var i = (y * W + x) * 4;
                var keep = 1 - a;                    // premultiplied source-over
                // Opaque red at half coverage over empty stores (0.5, 0, 0, 0.5), which writes out
                // as bytes 255, 0, 0, 128.
                _p[i] = c.R * a + _p[i] * keep;
                _p[i + 1] = c.G * a + _p[i + 1] * keep;
                _p[i + 2] = c.B * a + _p[i + 2] * keep;
                _p[i + 3] = a + _p[i + 3] * keep;
            }
    }

    /// <summary>Over the whole image.</summary>
    public void Fill(Func<float, float, float> sd, Rgba c) => Fill(0, 0, W, H, sd, c);

    /// <summary>
    ///     Straight (un-premultiplied) red-green-blue-alpha bytes, `flipped` for Unity's bottom-left origin.
    /// </summary>
    public byte[] Bytes(bool flipped)
    {
        var o = new byte[W * H * 4];
        for (var y = 0; y < H; y++)
            for (var x = 0; x < W; x++)
            {
                var i = (y * W + x) * 4;
                // Flipping moves only the destination row; the source is always read top-down.
                var d = ((flipped ? H - 1 - y : y) * W + x) * 4;
                var a = _p[i + 3];
                if (a <= 0) continue;                 // nothing to colour, and nothing to divide by
                // Dividing by alpha undoes premultiplication. The clamp keeps rounding from
                // passing 255.
                o[d] = (byte)Math.Clamp(MathF.Round(_p[i] / a * 255), 0, 255);
                o[d + 1] = (byte)Math.Clamp(MathF.Round(_p[i + 1] / a * 255), 0, 255);
                o[d + 2] = (byte)Math.Clamp(MathF.Round(_p[i + 2] / a * 255), 0, 255);
                o[d + 3] = (byte)Math.Clamp(MathF.Round(a * 255), 0, 255);
            }
        return o;
    }
}

/// <summary>Signed distances, negative inside.</summary>
public static class Sd
{
    public static float Circle(float x, float y, float cx, float cy, float r)
        => MathF.Sqrt((x - cx) * (x - cx) + (y - cy) * (y - cy)) - r;

    public static float Box(float x, float y, float cx, float cy, float hx, float hy, float r)
    {
        // Half extents are shrunk by r and r is subtracted at the end, which rounds the corners.
        // With hx = hy = 4 and r = 1, a point 5 right of centre gives 1, one unit outside the edge
        // at 4.
        float dx = MathF.Abs(x - cx) - (hx - r), dy = MathF.Abs(y - cy) - (hy - r);
        float ox = MathF.Max(dx, 0), oy = MathF.Max(dy, 0);
        // The min term gives the negative depth for points inside.
        return MathF.Sqrt(ox * ox + oy * oy) + MathF.Min(MathF.Max(dx, dy), 0) - r;
    }

    public static float Segment(float x, float y, float ax, float ay, float bx, float by, float half)
    {
        float ex = x - ax, ey = y - ay, vx = bx - ax, vy = by - ay;
        float vv = vx * vx + vy * vy;
        // A zero-length segment falls back to t = 0, a disc of radius half around a.
        float t = vv > 0 ? Math.Clamp((ex * vx + ey * vy) / vv, 0f, 1f) : 0f;
        float dx = ex - vx * t, dy = ey - vy * t;
        return MathF.Sqrt(dx * dx + dy * dy) - half;
    }

    /// <summary>An open stroke of even width — a circle's rim.</summary>
    public static float Edge(float d, float width) => MathF.Abs(d) - width / 2f;
}
