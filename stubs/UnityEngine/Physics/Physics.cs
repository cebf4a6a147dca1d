// Stand-in for the Unity engine (UnityEngine): Physics (gravity, rays, layer and pair ignores), RaycastHit, Collision.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.StandIn;

namespace UnityEngine
{
    public enum QueryTriggerInteraction { UseGlobal, Ignore, Collide }

    public struct RaycastHit
    {
        public Vector3 point, normal;
        public float distance;
        public Collider collider { get; internal set; }
        public Transform transform => collider == null ? null : collider.attachedRigidbody != null ? collider.attachedRigidbody.transform : collider.transform;
    }

    /// <summary>
    /// Holds only the other collider; Unity's Collision also carries contact points, impulse and
    /// relative velocity, which this stub does not provide.
    /// </summary>
    public class Collision
    {
        internal Collision(Collider other) { collider = other; }
        public Collider collider { get; }
        public GameObject gameObject => collider.gameObject;
        public Rigidbody rigidbody => collider.attachedRigidbody;
        public Transform transform => rigidbody != null ? rigidbody.transform : collider.transform;
    }

    // Rays see triggers (unless told not to) and ignore the layer collision switches; a collider holding the ray's origin
    // is not hit. Layers and pairs set to ignore each other get neither contact nor messages.
    public static class Physics
    {
        const int DefaultRaycastLayers = ~(1 << 2);
        static readonly int[] layerIgnores = new int[32];
        static readonly HashSet<(int, int)> pairIgnores = new HashSet<(int, int)>();
        internal static readonly World<Collider, Rigidbody> world = new World<Collider, Rigidbody>("", Ignored, (self, other) => new Collision(other));
        public static Vector3 gravity { get; set; } = new Vector3(0f, -9.81f, 0f);

        static Physics()
        {
            EngineLoop.AfterFixedStep += () => world.Step(Time.fixedDeltaTime);
            EngineLoop.OnReset += () =>
            {
                world.Clear(); pairIgnores.Clear(); Array.Clear(layerIgnores);
                gravity = new Vector3(0f, -9.81f, 0f);
            };
        }
        internal static void Hook() { }

        static (int, int) Pair(Collider a, Collider b) => a.GetInstanceID() < b.GetInstanceID() ? (a.GetInstanceID(), b.GetInstanceID()) : (b.GetInstanceID(), a.GetInstanceID());
        internal static bool Ignored(Collider a, Collider b) => GetIgnoreLayerCollision(a.gameObject.layer, b.gameObject.layer) || pairIgnores.Contains(Pair(a, b));

        public static void IgnoreLayerCollision(int layer1, int layer2, bool ignore = true)
        {
            if (layer1 < 0 || layer1 > 31 || layer2 < 0 || layer2 > 31) { Debug.LogError("Layer numbers must be between 0 and 31"); return; }
            if (ignore) { layerIgnores[layer1] |= 1 << layer2; layerIgnores[layer2] |= 1 << layer1; }
            else { layerIgnores[layer1] &= ~(1 << layer2); layerIgnores[layer2] &= ~(1 << layer1); }
        }
        public static bool GetIgnoreLayerCollision(int layer1, int layer2) => (layerIgnores[layer1] & (1 << layer2)) != 0;

        public static void IgnoreCollision(Collider collider1, Collider collider2, bool ignore = true)
        {
            if (ignore) pairIgnores.Add(Pair(collider1, collider2)); else pairIgnores.Remove(Pair(collider1, collider2));
        }

        public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers,
            QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
            => Raycast(origin, direction, out _, maxDistance, layerMask, queryTriggerInteraction);

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity,
            int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            hitInfo = RaycastAll(origin, direction, maxDistance, layerMask, queryTriggerInteraction).OrderBy(h => h.distance).FirstOrDefault();
            return hitInfo.collider != null;
        }

        public static RaycastHit[] RaycastAll(Vector3 origin, Vector3 direction, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers,
            QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            var dir = direction.normalized;
            var hits = new List<RaycastHit>();
            if (dir == Vector3.zero) return hits.ToArray();
            foreach (var c in world.Shapes())
            {
                // Under UseGlobal this stub always counts triggers as hits, because it has no
                // global setting; Unity instead follows Physics.queriesHitTriggers, which is true
                // by default but can be switched off.
                if ((layerMask & (1 << c.gameObject.layer)) == 0 || c.isTrigger && queryTriggerInteraction == QueryTriggerInteraction.Ignore) continue;
                if (c.Local().Ray(origin, dir, out float t, out var n) && t <= maxDistance)
                    hits.Add(new RaycastHit { point = origin + dir * t, normal = n, distance = t, collider = c });
            }
            return hits.ToArray();
        }
    }
}
