using System;
using System.Collections.Generic;

namespace PadAssist;

// A closed shape of straight segments plus eased curves, the curves being
// flattened into straight pieces.
//
// A shape answers one question: the signed distance from a point to its
// nearest edge, negative inside.
public sealed class Outline
{
    const int Pieces = 10;
    const float Far = 8.0f;

    float[] _x, _y, _ex, _ey, _inv;   // segment starts, edge vectors and inverse squared lengths
    float _x0, _y0, _x1, _y1;         // the bounding box around the whole shape

    readonly List<(float X, float Y)> _points = new();

    public Outline(float x, float y)
        => _points.Add((x, y));

    public Outline Line(float x, float y)
    {
        _points.Add((x, y));
        return this;
    }

    // A cubic curve from the last point becomes ten straight pieces, with
    // every corner lying on the curve.
    public Outline Curve(float ax, float ay, float bx, float by, float x, float y)
    {
        var (fx, fy) = _points[^1];

        for (int i = 1; i <= Pieces; i++)
        {
            // t runs from 0.1 to 1, so the start point is not added twice and the last piece ends
            // exactly at (x, y).
            float t = i / (float)Pieces;
            float u = 1 - t;
            float a = u * u * u, b = 3 * u * u * t, c = 3 * u * t * t, d = t * t * t;

            _points.Add((a * fx + b * ax + c * bx + d * x, a * fy + b * ay + c * by + d * y));
        }

        return this;
    }

    public Outline Close()
    {
        // Distance needs Close first, and points added later count only after another Close.
        int n = _points.Count;
        _x = new float[n]; _y = new float[n];
        _ex = new float[n]; _ey = new float[n]; _inv = new float[n];

        _x0 = _y0 =  float.MaxValue;
        _x1 = _y1 = float.MinValue;

        for (int i = 0; i < n; i++)
        {
            var (x, y) = _points[i];
            // The last point wraps to the first, so the closing edge needs no repeated start
            // point.
            var (nx, ny) = _points[(i + 1) % n];

            _x[i] = x; _y[i] = y;
            _ex[i] = nx - x; _ey[i] = ny - y;

            float l2 = _ex[i] * _ex[i] + _ey[i] * _ey[i];
            // A zero-length segment, from a repeated point, gets 0, so t stays 0 and it measures
            // to its start point rather than dividing by zero.
            _inv[i] = l2 > 1e-9f ? 1 / l2 : 0;

            _x0 = MathF.Min(_x0, x); _x1 = MathF.Max(_x1, x);
            _y0 = MathF.Min(_y0, y); _y1 = MathF.Max(_y1, y);
        }

        return this;
    }

    // How far out (+) or in (-) a point is. A point far outside the bounding
    // box gets its distance to the box without visiting any segment; otherwise
    // the loop keeps the nearest segment found, the sign coming from a ray
    // sent to the right.
    public float Distance(float x, float y)
    {
        float outX = MathF.Max(MathF.Max(_x0 - x, x - _x1), 0);
        float outY = MathF.Max(MathF.Max(_y0 - y, y - _y1), 0);

        // Beyond Far on either axis the distance to the box is returned, which is never more than
        // the true distance to the edges.
        if (outX > Far || outY > Far)
            return MathF.Sqrt(outX * outX + outY * outY);

        float best = float.MaxValue;
        bool inside = false;

        for (int i = 0; i < _x.Length; i++)
        {
            float px = x - _x[i], py = y - _y[i];

            float ex = _ex[i], ey = _ey[i];

            float t = Math.Clamp((px * ex + py * ey) * _inv[i], 0, 1);
            float dx = px - ex * t, dy = py - ey * t;

            float cand = dx * dx + dy * dy;
            if (cand < best)
                best = cand;

            // Count the segments the ray crosses to the right of the point;
            // an odd count means the point is inside.
            if ((_y[i] <= y) != (_y[i] + ey <= y) && _x[i] + ex * ((y - _y[i]) / ey) > x)
                inside = !inside;
        }

        // best holds squared lengths, so only one square root is taken.
        float ds = MathF.Sqrt(best);
        return inside ? -ds : ds;
    }
}
