// Stand-in for the engine's Rect (UnityEngine): a plain 2D rectangle, only what the game's scripts call.
using System;

namespace UnityEngine
{
    [Serializable]
    public struct Rect
    {
        public float x;
        public float y;
        public float width;
        public float height;

        public Rect(float x, float y, float width, float height)
        {
            this.x = x; this.y = y; this.width = width; this.height = height;
        }

        public Vector2 center => new Vector2(x + width / 2f, y + height / 2f);
        public float xMin => Math.Min(x, x + width);
        public float xMax => Math.Max(x, x + width);
        public float yMin => Math.Min(y, y + height);
        public float yMax => Math.Max(y, y + height);

        /// <summary>
        /// With a negative width or height this still tests the area the rectangle spans, which
        /// Unity's Contains(point) does only when given allowInverse as true.
        /// </summary>
        public bool Contains(Vector2 point) =>
            point.x >= xMin && point.x < xMax && point.y >= yMin && point.y < yMax;
    }
}
