// Stand-in for the Unity engine (UnityEngine): 2D physics (Physics2D gravity, Collider2D, BoxCollider2D, Rigidbody2D, Collision2D)
// on the shared plain step, in the x-y plane.
using System;
using UnityEngine.StandIn;

namespace UnityEngine
{
    public static class Physics2D
    {
        /// <summary>
        /// No 2D pair is ever ignored here, unlike Unity, where the 2D layer collision matrix can
        /// keep layers apart.
        /// </summary>
        internal static readonly World<Collider2D, Rigidbody2D> world = new World<Collider2D, Rigidbody2D>("2D", (a, b) => false, (self, other) => new Collision2D(other));
        public static Vector2 gravity { get; set; } = new Vector2(0f, -9.81f);

        static Physics2D()
        {
            EngineLoop.AfterFixedStep += () => world.Step(Time.fixedDeltaTime);
            EngineLoop.OnReset += () => { world.Clear(); gravity = new Vector2(0f, -9.81f); };
        }
        internal static void Hook() { }
    }

    public abstract class Collider2D : Behaviour, IShape
    {
        static Collider2D() => Physics2D.Hook();
        public bool isTrigger;
        internal abstract Shape Local();
        // Flat: depth (z) plays no part.
        Shape IShape.WorldShape { get { var s = Local(); s.c.z = 0f; s.h.z = 1e4f; return s; } }
        bool IShape.Trigger => isTrigger;
        bool IShape.Live => enabled && !destroyed && go != null && go.activeInHierarchy;
        Component IShape.Body => GetComponentInParent<Rigidbody2D>();
    }

    public class BoxCollider2D : Collider2D
    {
        public Vector2 size = Vector2.one;
        internal override Shape Local() => Shape.Box(transform, Vector3.zero, size);
    }

    public class Rigidbody2D : Component, IBody
    {
        static Rigidbody2D() => Physics2D.Hook();
        [NonSerialized] public Vector2 velocity;
        public float mass = 1f, gravityScale = 1f;
        Vector3 IBody.Velocity { get => velocity; set => velocity = value; }
        float IBody.Mass => mass;
        /// <summary>
        /// Every body is dynamic here, so it always falls and moves; Unity's kinematic and static
        /// body types do not.
        /// </summary>
        bool IBody.Dynamic => true;
        Vector3 IBody.Gravity => Physics2D.gravity * gravityScale;
    }

    public class Collision2D
    {
        internal Collision2D(Collider2D other) { collider = other; }
        public Collider2D collider { get; }
        public GameObject gameObject => collider.gameObject;
    }
}
