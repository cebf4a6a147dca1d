// Stand-in for the Unity engine (UnityEngine): 3D colliders as world bounds, Rigidbody, CharacterController, primitive colliders.
using System;
using System.Linq;

namespace UnityEngine
{
    public abstract class Collider : Component, IShape
    {
        static Collider() => Physics.Hook();
        public bool enabled = true, isTrigger;
        public Rigidbody attachedRigidbody => GetComponentInParent<Rigidbody>();
        public Bounds bounds => Local().Bounds;
        internal abstract Shape Local();
        Shape IShape.WorldShape => Local();
        bool IShape.Trigger => isTrigger;
        bool IShape.Live => enabled && !destroyed && go != null && go.activeInHierarchy;
        Component IShape.Body => (Component)attachedRigidbody ?? (this as CharacterController);
    }

    public class BoxCollider : Collider
    {
        public Vector3 center, size = Vector3.one;
        internal override Shape Local() => Shape.Box(transform, center, size);
    }

    public class SphereCollider : Collider
    {
        public Vector3 center;
        public float radius = 0.5f;
        internal override Shape Local() => Shape.Sphere(transform, center, radius);
    }

    public class CapsuleCollider : Collider
    {
        public Vector3 center;
        public float radius = 0.5f, height = 2f;
        public int direction = 1;
        internal override Shape Local()
        {
            var size = Vector3.one * (2f * radius);
            // The capsule is treated as a box rather than a rounded capsule as in Unity: its side
            // along direction is the larger of height and the diameter. Example: radius 0.5,
            // height 2 and direction 1 give a 1 by 2 by 1 box.
            size[direction] = Mathf.Max(height, 2f * radius);
            return Shape.Box(transform, center, size);
        }
    }

    public class Rigidbody : Component, IBody
    {
        static Rigidbody() => Physics.Hook();
        [NonSerialized] public Vector3 velocity;
        public float mass = 1f;
        public bool useGravity = true, isKinematic;
        Vector3 IBody.Velocity { get => velocity; set => velocity = value; }
        float IBody.Mass => mass;
        bool IBody.Dynamic => !isKinematic;
        Vector3 IBody.Gravity => useGravity ? Physics.gravity : Vector3.zero;
    }

    [Flags]
    public enum CollisionFlags { None = 0, Sides = 1, Above = 2, Below = 4 }

    // An upright box (radius, height, center; not turned with its object). Move slides along each axis in turn (x, y, z)
    // up to the first solid collider on the way: not triggers, not its own children, not ignored pairs, not those it
    // already overlaps. slopeLimit and stepOffset are kept but not used.
    public class CharacterController : Collider
    {
        const float Eps = 1e-4f;
        public Vector3 center;
        public float radius = 0.5f, height = 2f, slopeLimit = 45f, stepOffset = 0.3f;
        [NonSerialized] bool grounded;
        [NonSerialized] Vector3 lastVelocity;
        public bool isGrounded => grounded;
        public Vector3 velocity => lastVelocity;

        internal override Shape Local()
        {
            var s = transform.lossyScale;
            var half = new Vector3(radius * Mathf.Abs(s.x), Mathf.Max(height * 0.5f, radius) * Mathf.Abs(s.y), radius * Mathf.Abs(s.z));
            return new Shape { c = transform.TransformPoint(center), h = half };
        }

        static bool Apart(Bounds a, Bounds b, int skip)
        {
            for (int k = 0; k < 3; k++)
                if (k != skip && (a.max[k] - b.min[k] <= Eps || b.max[k] - a.min[k] <= Eps)) return true;
            return false;
        }

        public CollisionFlags Move(Vector3 motion)
        {
            if (!enabled || !gameObject.activeInHierarchy) return CollisionFlags.None;
            var flags = CollisionFlags.None;
            var me = bounds;
            var start = transform.position;
            var blockers = Physics.world.Shapes()
                .Where(c => !c.isTrigger && !c.transform.IsChildOf(transform) && !Physics.Ignored(this, c))
                .Select(c => c.bounds).Where(b => Apart(me, b, -1)).ToList();
            var pos = start;
            for (int k = 0; k < 3; k++)
            {
                float d = motion[k];
                if (d == 0f) continue;
                foreach (var b in blockers)
                {
                    if (Apart(me, b, k)) continue;
                    float gap = d > 0f ? b.min[k] - me.max[k] : me.min[k] - b.max[k];
                    if (gap < -Eps || gap >= MathF.Abs(d)) continue;
                    d = MathF.Sign(d) * MathF.Max(gap, 0f);
                    flags |= k != 1 ? CollisionFlags.Sides : motion.y < 0f ? CollisionFlags.Below : CollisionFlags.Above;
                }
                pos[k] += d;
                me.center[k] += d;
            }
            transform.position = pos;
            lastVelocity = Time.deltaTime > 0f ? (pos - start) / Time.deltaTime : Vector3.zero;
            grounded = (flags & CollisionFlags.Below) != 0;
            return flags;
        }
    }

    public sealed partial class GameObject
    {
        static partial void AddPrimitiveCollider(GameObject go, PrimitiveType type)
        {
            switch (type)
            {
                case PrimitiveType.Sphere: go.AddComponent<SphereCollider>(); break;
                case PrimitiveType.Capsule: case PrimitiveType.Cylinder: go.AddComponent<CapsuleCollider>(); break;
                case PrimitiveType.Cube: go.AddComponent<BoxCollider>(); break;
                // Plane gets a BoxCollider here, flat on y, and any other type such as Quad falls
                // to the default box that is flat on z, while Unity's CreatePrimitive gives both a
                // MeshCollider.
                case PrimitiveType.Plane: go.AddComponent<BoxCollider>().size = new Vector3(10f, 0f, 10f); break;
                default: go.AddComponent<BoxCollider>().size = new Vector3(1f, 1f, 0f); break;
            }
        }
    }
}
