using UnityEngine;

/// <summary>
/// Gizmo shapes beyond Unity's own, drawn with the current Gizmos.color. Thicknesses and the arrow
/// sizes are in pixels of Pixel world units; thick lines are several lines side by side.
/// </summary>
public static class DrawGizmo
{
    private const float Pixel = 1f / 16f;
    private const int CircleSegments = 32;

    public static void Line(Vector3 from, Vector3 to, float thickness = 1f)
    {
        int lines = Mathf.Max(1, Mathf.RoundToInt(thickness));
        Vector3 dir = to - from;
        Vector3 side = dir.sqrMagnitude > 0 ? new Vector3(-dir.y, dir.x, 0).normalized * (Pixel / 4) : Vector3.zero;
        for (int i = 0; i < lines; i++)
        {
            Vector3 offset = side * (i - (lines - 1) / 2f);
            Gizmos.DrawLine(from + offset, to + offset);
        }
    }

    public static void Circle(Vector3 center, float radius, bool filled = true)
    {
        if (filled)
            Gizmos.DrawSphere(center, radius);
        else
            Gizmos.DrawWireSphere(center, radius);
    }

    public static void Cross(Vector3 center, float size, float thickness = 1f)
    {
        Line(center + new Vector3(-size, -size), center + new Vector3(size, size), thickness);
        Line(center + new Vector3(-size, size), center + new Vector3(size, -size), thickness);
    }

    /// <summary>
    /// The rectangle and, around it, everything within smudge of it: the outline grown by smudge
    /// with rounded corners.
    /// </summary>
    public static void SmudgedRectangle(float minX, float maxX, float maxY, float minY, float smudge)
    {
        Rectangle(minX, maxX, minY, maxY, false, 1f, 0f);
        Line(new Vector3(minX, maxY + smudge), new Vector3(maxX, maxY + smudge));
        Line(new Vector3(minX, minY - smudge), new Vector3(maxX, minY - smudge));
        Line(new Vector3(minX - smudge, minY), new Vector3(minX - smudge, maxY));
        Line(new Vector3(maxX + smudge, minY), new Vector3(maxX + smudge, maxY));
        Arc(new Vector3(maxX, maxY), smudge, 0);
        Arc(new Vector3(minX, maxY), smudge, 90);
        Arc(new Vector3(minX, minY), smudge, 180);
        Arc(new Vector3(maxX, minY), smudge, 270);
    }

    /// <summary>
    /// An axis-aligned rectangle, filled or outlined; inset pulls the outline inwards by that
    /// many pixels, so neighbouring rectangles stay apart.
    /// </summary>
    public static void Rectangle(float x1, float x2, float y1, float y2, bool filled, float thickness, float inset)
    {
        float left = Mathf.Min(x1, x2), right = Mathf.Max(x1, x2);
        float bottom = Mathf.Min(y1, y2), top = Mathf.Max(y1, y2);
        if (filled)
        {
            Gizmos.DrawCube(new Vector3((left + right) / 2, (bottom + top) / 2), new Vector3(right - left, top - bottom));
            return;
        }
        float d = Mathf.Min(inset * Pixel, Mathf.Min(right - left, top - bottom) / 2);
        left += d; right -= d; bottom += d; top -= d;
        Line(new Vector3(left, bottom), new Vector3(right, bottom), thickness);
        Line(new Vector3(right, bottom), new Vector3(right, top), thickness);
        Line(new Vector3(right, top), new Vector3(left, top), thickness);
        Line(new Vector3(left, top), new Vector3(left, bottom), thickness);
    }

    public static void Ellipisis(Vector2 center, float radiusX, float radiusY)
    {
        Vector2 last = center + new Vector2(radiusX, 0);
        for (int i = 1; i <= CircleSegments; i++)
        {
            float a = i * 2 * Mathf.PI / CircleSegments;
            Vector2 next = center + new Vector2(radiusX * Mathf.Cos(a), radiusY * Mathf.Sin(a));
            Gizmos.DrawLine(last, next);
            last = next;
        }
    }

    /// <summary>
    /// An arrow of length pixels along direction: starting at origin when fromOrigin, else
    /// centred on it; twoHeads puts a head on both ends.
    /// </summary>
    public static void Arrow(Vector3 origin, float length, Vector2 direction, bool fromOrigin, bool twoHeads, float headLength, float thickness)
    {
        Vector3 dir = direction.normalized;
        Vector3 start = fromOrigin ? origin : origin - dir * (length * Pixel / 2);
        Vector3 end = start + dir * (length * Pixel);
        Line(start, end, thickness);
        Head(end, dir, headLength, thickness);
        if (twoHeads)
            Head(start, -dir, headLength, thickness);
    }

    private static void Head(Vector3 tip, Vector3 dir, float headLength, float thickness)
    {
        Vector3 back = -dir * (headLength * Pixel);
        Vector3 side = new Vector3(-dir.y, dir.x, 0) * (headLength * Pixel / 2);
        Line(tip, tip + back + side, thickness);
        Line(tip, tip + back - side, thickness);
    }

    private static void Arc(Vector3 center, float radius, float startDegrees)
    {
        const int steps = CircleSegments / 4;
        Vector3 last = center + Polar(radius, startDegrees);
        for (int i = 1; i <= steps; i++)
        {
            Vector3 next = center + Polar(radius, startDegrees + 90f * i / steps);
            Gizmos.DrawLine(last, next);
            last = next;
        }
    }

    private static Vector3 Polar(float radius, float degrees)
    {
        float a = degrees * Mathf.Deg2Rad;
        return new Vector3(radius * Mathf.Cos(a), radius * Mathf.Sin(a));
    }
}
