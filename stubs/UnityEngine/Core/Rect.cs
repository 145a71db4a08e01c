// Stand-in for the Unity engine: Rect and Bounds values (the members the code calls).
using System;

namespace UnityEngine
{
    [Serializable]
    public struct Rect : IEquatable<Rect>
    {
        public float x, y, width, height;
        public Rect(float x, float y, float width, float height) { this.x = x; this.y = y; this.width = width; this.height = height; }
        public Vector2 position { get => new Vector2(x, y); set { x = value.x; y = value.y; } }
        public Vector2 size { get => new Vector2(width, height); set { width = value.x; height = value.y; } }
        public Vector2 center => new Vector2(x + width / 2f, y + height / 2f);
        /// <summary>
        /// For a negative width or height, min and max are ordered here, so they always hold the
        /// smaller and larger corner. Unity's min is always (x, y) and its max is (x + width, y +
        /// height).
        /// </summary>
        public Vector2 min => new Vector2(Math.Min(x, x + width), Math.Min(y, y + height));
        public Vector2 max => new Vector2(Math.Max(x, x + width), Math.Max(y, y + height));
        /// <summary>
        /// Because min and max are ordered, a rect with a negative size still contains points here.
        /// Unity's Contains(Vector2) returns false for such a rect.
        /// </summary>
        public bool Contains(Vector2 point) => point.x >= min.x && point.x < max.x && point.y >= min.y && point.y < max.y;
        public static bool operator ==(Rect a, Rect b) => a.x == b.x && a.y == b.y && a.width == b.width && a.height == b.height;
        public static bool operator !=(Rect a, Rect b) => !(a == b);
        public bool Equals(Rect other) => this == other;
        public override bool Equals(object other) => other is Rect r && Equals(r);
        public override int GetHashCode() => HashCode.Combine(x, y, width, height);
        public override string ToString() => $"(x:{x:F2}, y:{y:F2}, width:{width:F2}, height:{height:F2})";
    }

    [Serializable]
    public struct Bounds
    {
        private Vector3 m_Center, m_Extents;
        public Bounds(Vector3 center, Vector3 size) { m_Center = center; m_Extents = size * 0.5f; }
        public Vector3 center { get => m_Center; set => m_Center = value; }
        public Vector3 size { get => m_Extents * 2f; set => m_Extents = value * 0.5f; }
        public Vector3 extents { get => m_Extents; set => m_Extents = value; }
        public Vector3 min => m_Center - m_Extents;
        public Vector3 max => m_Center + m_Extents;
        public override string ToString() => $"Center: {m_Center}, Extents: {m_Extents}";
    }
}
