// Stand-in for the UI gradient package's UIGradientUtils: the plain math that maps a point of a rect onto a gradient direction.
using UnityEngine;

public static class UIGradientUtils
{
    // An affine 2D transform: x' = m00 x + m01 y + m02, y' = m10 x + m11 y + m12.
    public struct Matrix2x3
    {
        public float m00, m01, m02, m10, m11, m12;

        public Matrix2x3(float m00, float m01, float m02, float m10, float m11, float m12)
        {
            this.m00 = m00; this.m01 = m01; this.m02 = m02;
            this.m10 = m10; this.m11 = m11; this.m12 = m12;
        }

        public static Vector2 operator *(Matrix2x3 m, Vector2 v) =>
            new Vector2(m.m00 * v.x + m.m01 * v.y + m.m02, m.m10 * v.x + m.m11 * v.y + m.m12);
    }

    // The corners of a quad in the order a glyph lists them: top-left, top-right, bottom-right, bottom-left.
    public static readonly Vector2[] VerticePositions =
        { new Vector2(0f, 1f), new Vector2(1f, 1f), new Vector2(1f, 0f), new Vector2(0f, 0f) };

    // The unit direction of a gradient angle in degrees (0 = left to right, 90 = bottom to top).
    public static Vector2 RotationDir(float angle) =>
        new Vector2(Mathf.Cos(angle * Mathf.Deg2Rad), Mathf.Sin(angle * Mathf.Deg2Rad));

    // Maps a point of rect to gradient space: y' runs 0..1 along dir across the rect, x' 0..1 across it.
    public static Matrix2x3 LocalPositionMatrix(Rect rect, Vector2 dir)
    {
        Vector2 across = new Vector2(dir.y, -dir.x);
        Vector2 c = rect.center;
        float spanAlong = Span(rect, dir), spanAcross = Span(rect, across);
        return new Matrix2x3(
            across.x / spanAcross, across.y / spanAcross, 0.5f - (across.x * c.x + across.y * c.y) / spanAcross,
            dir.x / spanAlong, dir.y / spanAlong, 0.5f - (dir.x * c.x + dir.y * c.y) / spanAlong);
    }

    private static float Span(Rect rect, Vector2 dir)
    {
        float span = Mathf.Abs(rect.width * dir.x) + Mathf.Abs(rect.height * dir.y);
        return span > 0f ? span : 1f;
    }
}
