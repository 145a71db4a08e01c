using UnityEngine;

namespace Solvenex
{
    /// <summary>
    /// Distances on the floor plane: x is across, y is depth, z is ignored.
    /// </summary>
    public static class MyMath
    {
        public static float Distance(Vector3 a, Vector3 b)
        {
            float dx = a.x - b.x;
            float dy = a.y - b.y;
            return Mathf.Sqrt(dx * dx + dy * dy);
        }

        /// <summary>
        /// Like Distance, with the depth (y) difference counted at half.
        /// </summary>
        public static float DistanceYHalf(Vector3 a, Vector3 b)
        {
            float dx = a.x - b.x;
            float dy = (a.y - b.y) * 0.5f;
            return Mathf.Sqrt(dx * dx + dy * dy);
        }
    }
}
