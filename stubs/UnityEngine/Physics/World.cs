// Stand-in for the Unity engine (UnityEngine): the plain physics step shared by 3D and 2D: shapes as spheres or world
// boxes, gravity, stop-on-contact resolution, and trigger and collision enter/stay/exit messages once per fixed step.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.StandIn;

namespace UnityEngine
{
    // A collider in world space: a sphere (round) or an axis-aligned box (half extents h).
    internal struct Shape
    {
        public Vector3 c, h;
        public float r;
        public bool round;

        public Vector3 Half => round ? new Vector3(r, r, r) : h;
        public Bounds Bounds => new Bounds(c, Half * 2f);

        public static Shape Sphere(Transform t, Vector3 center, float radius)
        {
            var s = t.lossyScale;
            return new Shape { c = t.TransformPoint(center), r = radius * Mathf.Max(Mathf.Abs(s.x), Mathf.Abs(s.y), Mathf.Abs(s.z)), round = true };
        }

        // The world box around a local box (a turned box gives the box around its corners).
        public static Shape Box(Transform t, Vector3 center, Vector3 size)
        {
            Vector3 min = Vector3.one * float.MaxValue, max = -min;
            for (int i = 0; i < 8; i++)
            {
                var p = t.TransformPoint(center + Vector3.Scale(size * 0.5f, new Vector3((i & 1) * 2 - 1, (i & 2) - 1, (i & 4) / 2 - 1)));
                min = Vector3.Min(min, p); max = Vector3.Max(max, p);
            }
            return new Shape { c = (min + max) * 0.5f, h = (max - min) * 0.5f };
        }

        // How deep a is in b (negative: the gap), and the normal that pushes a out of b.
        public static float Depth(Shape a, Shape b, out Vector3 n)
        {
            if (a.round && b.round)
            {
                var v = a.c - b.c;
                float m = v.magnitude;
                n = m > 1e-6f ? v / m : Vector3.up;
                return a.r + b.r - m;
            }
            if (a.round || b.round)
            {
                Shape s = a.round ? a : b, box = a.round ? b : a;
                var v = s.c - Vector3.Max(box.c - box.h, Vector3.Min(box.c + box.h, s.c));
                float m = v.magnitude;
                if (m > 1e-6f) { n = a.round ? v / m : -v / m; return s.r - m; }
            }
            Vector3 ah = a.Half, bh = b.Half, d = a.c - b.c;
            float depth = float.MaxValue;
            n = Vector3.up;
            for (int k = 0; k < 3; k++)
            {
                float o = ah[k] + bh[k] - MathF.Abs(d[k]);
                if (o < depth) { depth = o; n = Vector3.zero; n[k] = d[k] < 0f ? -1f : 1f; }
            }
            return depth;
        }

        // Distance along a unit ray to where it enters the shape; false when it misses or starts inside.
        public bool Ray(Vector3 o, Vector3 dir, out float t, out Vector3 n)
        {
            t = 0f; n = Vector3.zero;
            if (round)
            {
                var oc = o - c;
                float b = Vector3.Dot(oc, dir), cc = oc.sqrMagnitude - r * r, disc = b * b - cc;
                if (cc <= 0f || disc < 0f || (t = -b - MathF.Sqrt(disc)) < 0f) return false;
                n = (o + dir * t - c) / r;
                return true;
            }
            float tmin = float.NegativeInfinity, tmax = float.PositiveInfinity;
            for (int k = 0; k < 3; k++)
            {
                float lo = c[k] - h[k], hi = c[k] + h[k];
                if (MathF.Abs(dir[k]) < 1e-9f) { if (o[k] < lo || o[k] > hi) return false; continue; }
                float t1 = (lo - o[k]) / dir[k], t2 = (hi - o[k]) / dir[k];
                if (t1 > t2) (t1, t2) = (t2, t1);
                if (t1 > tmin) { tmin = t1; n = Vector3.zero; n[k] = dir[k] > 0f ? -1f : 1f; }
                tmax = MathF.Min(tmax, t2);
            }
            t = tmin;
            return tmin <= tmax && tmin >= 0f;
        }
    }

    internal interface IShape
    {
        Shape WorldShape { get; }
        bool Trigger { get; }
        bool Live { get; }
        Component Body { get; }   // the Rigidbody it moves with, else a CharacterController, else null (static)
    }

    internal interface IBody
    {
        Vector3 Velocity { get; set; }
        float Mass { get; }
        bool Dynamic { get; }
        Vector3 Gravity { get; }
    }

    // One physics world (3D or 2D). Each fixed step: bodies resting on a collider that turned since the last step turn
    // with it (friction); dynamic bodies fall and move, stopping (no bounce) at solid colliders, sharing the push by mass
    // with other dynamic bodies; then pairs are found and messaged:
    // - a pair needs a body (Rigidbody or CharacterController) on at least one side, not the same body on both sides,
    //   and not ignored (layers or IgnoreCollision);
    // - trigger pair: either collider is a trigger and the shapes overlap → OnTriggerEnter/Stay/Exit(other collider);
    // - collision pair: both solid, one side a dynamic (non-kinematic) body, shapes touching → OnCollisionEnter/Stay/Exit(Collision);
    // - messages go to every MonoBehaviour (enabled or not) of the collider's object and of its body's object;
    // - a pair that ends because a collider was disabled, deactivated, destroyed or ignored gets no Exit.
    internal sealed class World<TCol, TBody> where TCol : Component, IShape where TBody : Component, IBody
    {
        const float Skin = 0.01f;
        readonly string suffix;
        readonly Func<TCol, TCol, bool> ignored;
        readonly Func<TCol, TCol, object> collision;
        Dictionary<(int, int), (TCol a, TCol b, bool trigger)> contacts = new Dictionary<(int, int), (TCol, TCol, bool)>();
        Dictionary<int, Quaternion> turns = new Dictionary<int, Quaternion>();

        public World(string suffix, Func<TCol, TCol, bool> ignored, Func<TCol, TCol, object> collision)
        {
            this.suffix = suffix; this.ignored = ignored; this.collision = collision;
        }

        public void Clear() { contacts.Clear(); turns.Clear(); }

        static IEnumerable<T> Live<T>() => GameObject.Live().Where(g => g.activeInHierarchy).SelectMany(g => g.components.OfType<T>());
        public List<TCol> Shapes() => Live<TCol>().Where(s => s.Live).ToList();

        // A live collider as seen in this step.
        sealed class Entry
        {
            public readonly TCol col;
            public readonly Component body;
            public readonly bool trigger;
            public Shape shape;
            public Entry(TCol c) { col = c; body = c.Body; trigger = c.Trigger; shape = c.WorldShape; }
            public bool Dynamic => body is TBody b && b.Dynamic;
        }

        public void Step(float dt)
        {
            foreach (var (a, b, trigger) in contacts.Values.ToArray())
                if (!trigger) { Carry(a, b); Carry(b, a); }
            var all = Shapes().Select(c => new Entry(c)).ToList();
            foreach (var body in Live<TBody>().Where(b => b.Dynamic).ToArray()) Integrate(body, all, dt);
            foreach (var e in all) if (e.Dynamic) e.shape = e.col.WorldShape;
            var now = new Dictionary<(int, int), (TCol, TCol, bool)>();
            foreach (var a in all.Where(e => e.body != null))
                foreach (var b in all)
                {
                    if (a.body == b.body || b.body != null && a.col.GetInstanceID() > b.col.GetInstanceID()) continue;
                    bool trigger = a.trigger || b.trigger;
                    if (!trigger && !a.Dynamic && !b.Dynamic) continue;
                    if (Shape.Depth(a.shape, b.shape, out _) > (trigger ? 0f : -Skin) && !ignored(a.col, b.col)) now[Key(a.col, b.col)] = (a.col, b.col, trigger);
                }
            var old = contacts;
            contacts = now;
            foreach (var p in now) Send(p.Value, old.ContainsKey(p.Key) ? "Stay" : "Enter");
            foreach (var p in old)
                if (!now.ContainsKey(p.Key) && p.Value.a.Live && p.Value.b.Live && !ignored(p.Value.a, p.Value.b)) Send(p.Value, "Exit");
            turns = all.ToDictionary(e => e.col.GetInstanceID(), e => e.col.transform.rotation);
        }

        static (int, int) Key(TCol a, TCol b)
        {
            int x = a.GetInstanceID(), y = b.GetInstanceID();
            return x < y ? (x, y) : (y, x);
        }

        void Carry(TCol self, TCol other)
        {
            if (!(self.Body is TBody body) || !body.Dynamic || !self.Live || !other.Live || !turns.TryGetValue(other.GetInstanceID(), out var was)) return;
            var now = other.transform.rotation;
            if (now == was || Shape.Depth(self.WorldShape, other.WorldShape, out _) <= -Skin) return;
            var c = other.WorldShape.c;
            var t = body.transform;
            var p = c + now * Quaternion.Inverse(was) * (t.position - c);
            if (suffix.Length > 0) p.z = t.position.z;
            t.position = p;
        }

        void Integrate(TBody body, List<Entry> all, float dt)
        {
            var own = all.Where(e => e.body == body && !e.trigger).ToList();
            var others = all.Where(e => e.body != body && !e.trigger).ToList();
            var v = body.Velocity + body.Gravity * dt;
            var t = body.transform;
            float step = own.Count == 0 ? float.MaxValue : MathF.Max(0.01f, own.Min(e => Mathf.Min(e.shape.Half.x, e.shape.Half.y, e.shape.Half.z)) * 0.5f);
            int n = Math.Clamp((int)MathF.Ceiling(v.magnitude * dt / step), 1, 32);
            for (int i = 0; i < n; i++)
            {
                t.position += v * (dt / n);
                foreach (var s in own)
                {
                    s.shape = s.col.WorldShape;
                    foreach (var o in others)
                    {
                        var ob = o.body as TBody;
                        bool shared = ob != null && ob.Dynamic;
                        if (shared) o.shape = o.col.WorldShape;
                        float d = Shape.Depth(s.shape, o.shape, out var nrm);
                        if (d <= 0f || ignored(s.col, o.col)) continue;
                        float share = shared ? ob.Mass / (body.Mass + ob.Mass) : 1f;
                        t.position += nrm * (d * share);
                        s.shape = s.col.WorldShape;
                        var ov = shared ? ob.Velocity : Vector3.zero;
                        float rn = Vector3.Dot(v - ov, nrm);
                        if (rn < 0f) v -= nrm * (rn * share);
                        if (!shared) continue;
                        ob.transform.position -= nrm * (d * (1f - share));
                        if (rn < 0f) ob.Velocity = ov + nrm * (rn * (1f - share));
                    }
                }
            }
            body.Velocity = v;
        }

        void Send((TCol a, TCol b, bool trigger) p, string phase)
        {
            Deliver(p.a, p.b, p.trigger, phase);
            Deliver(p.b, p.a, p.trigger, phase);
        }

        void Deliver(TCol self, TCol other, bool trigger, string phase)
        {
            string name = (trigger ? "OnTrigger" : "OnCollision") + phase + suffix;
            object arg = trigger ? other : collision(self, other);
            var body = self.Body != null ? self.Body.gameObject : null;
            foreach (var g in body != null && body != self.gameObject ? new[] { self.gameObject, body } : new[] { self.gameObject })
                if (g.activeInHierarchy)
                    foreach (var mb in g.components.OfType<MonoBehaviour>().ToArray()) Messages.Send(mb, name, arg);
        }
    }
}
