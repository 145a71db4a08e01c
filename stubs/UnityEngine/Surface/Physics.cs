// Stand-in for the Unity engine: physics surface (Rigidbody2D, Collider2D, BoxCollider2D, Rigidbody). Bodies hold their
// values; nothing is simulated and no contact is detected. Collider bounds and OverlapPoint are real axis-aligned math.
namespace UnityEngine
{
    public class Rigidbody2D : Component
    {
        public bool isKinematic { get; set; }
    }

    public class Rigidbody : Component
    {
        public Vector3 velocity { get; set; }
    }

    public class Collider2D : Behaviour
    {
        public bool isTrigger { get; set; }
        public Vector2 offset { get; set; }

        // The body on this object or the nearest parent, as the engine finds it.
        public Rigidbody2D attachedRigidbody => GetComponentInParent<Rigidbody2D>();

        protected virtual Vector2 LocalSize => Vector2.zero;

        public Bounds bounds
        {
            get
            {
                Vector3 s = transform.lossyScale;
                Vector2 size = LocalSize;
                Vector3 c = transform.position + new Vector3(offset.x * s.x, offset.y * s.y, 0f);
                return new Bounds(c, new Vector3(Mathf.Abs(size.x * s.x), Mathf.Abs(size.y * s.y), 0f));
            }
        }

        public bool OverlapPoint(Vector2 point)
        {
            Bounds b = bounds;
            return point.x >= b.min.x && point.x <= b.max.x && point.y >= b.min.y && point.y <= b.max.y;
        }
    }

    public class BoxCollider2D : Collider2D
    {
        public Vector2 size { get; set; } = Vector2.one;
        protected override Vector2 LocalSize => size;
    }
}
