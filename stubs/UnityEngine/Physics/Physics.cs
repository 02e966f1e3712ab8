// Stand-in for UnityEngine.Physics, RaycastHit and Collision (not the real engine): raycasts against collider bounds,
// IgnoreCollision, and the step run once a frame that moves rigidbodies, rests them on colliders below them and sends
// the trigger and collision messages of touching bounds.
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    public struct RaycastHit
    {
        internal RaycastHit(Collider collider, Vector3 point, Vector3 normal, float distance)
        {
            this.collider = collider; this.point = point; this.normal = normal; this.distance = distance;
        }

        public Collider collider { get; }
        public Vector3 point { get; }
        public Vector3 normal { get; }
        public float distance { get; }
        public Rigidbody rigidbody => collider != null ? collider.attachedRigidbody : null;
        public Transform transform => rigidbody != null ? rigidbody.transform : collider != null ? collider.transform : null;
    }

    public class Collision
    {
        internal Collision(Collider other, Rigidbody body, Vector3 relativeVelocity)
        {
            collider = other; rigidbody = body; gameObject = other.gameObject; transform = other.transform;
            this.relativeVelocity = relativeVelocity;
        }

        public Collider collider { get; }
        public Rigidbody rigidbody { get; }
        public GameObject gameObject { get; }
        public Transform transform { get; }
        public Vector3 relativeVelocity { get; }
    }

    public static class Physics
    {
        // Touch: a gap that still counts as touching. StepUp: how far a body may already sink into what it rests on.
        const float Touch = 0.001f, StepUp = 0.01f, Friction = 6f, SpinFriction = 10f, MaxSpin = 7f, RestSpeed = 0.1f;

        sealed class PairComparer : IEqualityComparer<(Collider, Collider)>
        {
            public bool Equals((Collider, Collider) p, (Collider, Collider) q) =>
                ReferenceEquals(p.Item1, q.Item1) && ReferenceEquals(p.Item2, q.Item2) || ReferenceEquals(p.Item1, q.Item2) && ReferenceEquals(p.Item2, q.Item1);
            public int GetHashCode((Collider, Collider) p) => RuntimeHelpers.GetHashCode(p.Item1) ^ RuntimeHelpers.GetHashCode(p.Item2);
        }

        struct Contact { public bool trigger; public Rigidbody a, b; }

        static readonly PairComparer pairs = new PairComparer();
        static readonly HashSet<(Collider, Collider)> ignored = new HashSet<(Collider, Collider)>(pairs);
        static Dictionary<(Collider, Collider), Contact> contacts = new Dictionary<(Collider, Collider), Contact>(pairs);

        public static Vector3 gravity { get; set; } = new Vector3(0f, -9.81f, 0f);

#pragma warning disable CA2255 // the engine stand-in hooks its step in when the assembly loads
        [ModuleInitializer]
        internal static void Init() => EngineLoop.PhysicsStep = Step;
#pragma warning restore CA2255

        public static void IgnoreCollision(Collider collider1, Collider collider2, bool ignore = true)
        {
            if (ignore) ignored.Add((collider1, collider2)); else ignored.Remove((collider1, collider2));
        }

        public static RaycastHit[] RaycastAll(Ray ray, float maxDistance) => RaycastAll(ray.origin, ray.direction, maxDistance);

        // Slab test against each enabled collider's bounds; a ray that starts inside a collider does not hit it, as in Unity.
        public static RaycastHit[] RaycastAll(Vector3 origin, Vector3 direction, float maxDistance)
        {
            var hits = new List<RaycastHit>();
            Vector3 dir = direction.normalized;
            foreach (Collider c in EngineLoop.Components<Collider>())
            {
                if (!c.enabled) continue;
                Bounds b = c.bounds;
                Vector3 lo = b.min, hi = b.max;
                float near = float.NegativeInfinity, far = float.PositiveInfinity;
                int axis = -1;
                bool miss = false;
                for (int i = 0; i < 3 && !miss; i++)
                {
                    if (Mathf.Abs(dir[i]) < 1e-8f) { miss = origin[i] < lo[i] || origin[i] > hi[i]; continue; }
                    float t1 = (lo[i] - origin[i]) / dir[i], t2 = (hi[i] - origin[i]) / dir[i];
                    if (t1 > t2) (t1, t2) = (t2, t1);
                    if (t1 > near) { near = t1; axis = i; }
                    if (t2 < far) far = t2;
                    miss = near > far;
                }
                if (miss || near < 0f || near > maxDistance) continue;
                Vector3 normal = Vector3.zero;
                normal[axis] = dir[axis] > 0f ? -1f : 1f;
                hits.Add(new RaycastHit(c, origin + dir * near, normal, near));
            }
            return hits.ToArray();
        }

        static void Step()
        {
            float dt = Time.fixedDeltaTime;
            var bodies = new List<Rigidbody>(EngineLoop.Components<Rigidbody>());
            bodies.Sort((p, q) => Depth(p.transform) - Depth(q.transform));
            var cols = new List<Collider>();
            foreach (Collider c in EngineLoop.Components<Collider>()) if (c.enabled) cols.Add(c);
            var owner = new Rigidbody[cols.Count];
            for (int i = 0; i < cols.Count; i++) owner[i] = cols[i].attachedRigidbody;

            // MovePosition/MoveRotation, then velocities (a kinematic body's is what MovePosition moved it by). Contacts use the
            // velocity from before gravity and resting, so a resting body has none and a landing one its falling speed.
            var before = new Vector3[bodies.Count];
            var start = new Vector3[bodies.Count];
            for (int i = 0; i < bodies.Count; i++)
            {
                Rigidbody rb = bodies[i];
                Transform t = rb.transform;
                before[i] = t.position;
                if (rb._movePos) t.position = rb._movePosition;
                if (rb._moveRot) t.rotation = rb._moveRotation;
                start[i] = t.position;
                if (rb.isKinematic)
                {
                    rb._contactVelocity = rb._velocity = rb._movePos ? (rb._movePosition - before[i]) / dt : Vector3.zero;
                    rb._angularVelocity = Vector3.zero;
                }
                else
                {
                    rb._contactVelocity = rb._velocity;
                    if (rb.useGravity) rb._velocity += gravity * dt;
                    rb._velocity *= Mathf.Clamp01(1f - rb.drag * dt);
                    rb._angularVelocity = Vector3.ClampMagnitude(rb._angularVelocity * Mathf.Clamp01(1f - rb.angularDrag * dt), MaxSpin);
                }
                rb._movePos = rb._moveRot = false;
            }
            // Parents first, each body to its own start plus its velocity, so a child body is not moved twice.
            for (int i = 0; i < bodies.Count; i++)
            {
                Rigidbody rb = bodies[i];
                if (rb.isKinematic) continue;
                Transform t = rb.transform;
                t.position = start[i] + rb._velocity * dt;
                Vector3 w = rb._angularVelocity;
                if (w != Vector3.zero) t.rotation = Quaternion.AngleAxis(w.magnitude * dt * Mathf.Rad2Deg, w) * t.rotation;
            }
            for (int i = 0; i < bodies.Count; i++)
                if (!bodies[i].isKinematic) Rest(bodies[i], cols, owner, bodies[i].transform.position - start[i], dt);
            for (int i = 0; i < bodies.Count; i++)
            {
                Rigidbody rb = bodies[i];
                rb._moved = rb.transform.position - before[i];
                bool still = rb._velocity.sqrMagnitude < RestSpeed * RestSpeed && rb._angularVelocity.sqrMagnitude < RestSpeed * RestSpeed;
                rb._restTime = still ? rb._restTime + dt : 0f;
            }
            ignored.RemoveWhere(p => p.Item1 == null || p.Item2 == null);
            Contacts(cols, owner);
        }

        static int Depth(Transform t)
        {
            int d = 0;
            for (t = t.parent; t != null; t = t.parent) d++;
            return d;
        }

        static bool Under(Transform t, Transform root)
        {
            for (; t != null; t = t.parent) if (t == root) return true;
            return false;
        }

        // A body whose solid colliders sank into the top of a solid collider from above is put on that top. What it can rest on:
        // colliders outside its own hierarchy that are static or on a non-kinematic body; a static one also when the body's
        // middle is above its top (a body placed into the floor comes up).
        static void Rest(Rigidbody rb, List<Collider> cols, Rigidbody[] owner, Vector3 moved, float dt)
        {
            var own = new List<Collider>();
            Bounds bb = default;
            for (int i = 0; i < cols.Count; i++)
            {
                if (!ReferenceEquals(owner[i], rb) || cols[i].isTrigger) continue;
                if (own.Count == 0) bb = cols[i].bounds; else bb.Encapsulate(cols[i].bounds);
                own.Add(cols[i]);
            }
            if (own.Count == 0) return;
            Transform t = rb.transform;
            Vector3 lo = bb.min, hi = bb.max;
            float prevBottom = lo.y - moved.y, top = float.NegativeInfinity;
            for (int i = 0; i < cols.Count; i++)
            {
                Collider s = cols[i];
                if (s.isTrigger || owner[i] is { isKinematic: true } || Under(s.transform, t) || IgnoredBy(own, s)) continue;
                Bounds sb = s.bounds;
                Vector3 slo = sb.min, shi = sb.max;
                if (lo.x >= shi.x || hi.x <= slo.x || lo.z >= shi.z || hi.z <= slo.z || lo.y >= shi.y || hi.y <= slo.y) continue;
                if (prevBottom >= shi.y - StepUp || owner[i] is null && bb.center.y >= shi.y) top = Mathf.Max(top, shi.y);
            }
            if (top == float.NegativeInfinity) return;
            t.position += new Vector3(0f, top - lo.y, 0f);
            Vector3 v = rb._velocity, flat = Vector3.MoveTowards(new Vector3(v.x, 0f, v.z), Vector3.zero, Friction * dt);
            rb._velocity = new Vector3(flat.x, Mathf.Max(v.y, 0f), flat.z);
            rb._angularVelocity = Vector3.MoveTowards(rb._angularVelocity, Vector3.zero, SpinFriction * dt);
        }

        static bool IgnoredBy(List<Collider> own, Collider s)
        {
            foreach (Collider c in own) if (ignored.Contains((c, s))) return true;
            return false;
        }

        // Pairs of touching bounds (a body's are swept over this step's move). As Unity: a trigger pair needs a rigidbody on
        // one side, a collision pair a non-kinematic one; colliders of one body, ignored pairs and static pairs give nothing.
        static void Contacts(List<Collider> cols, Rigidbody[] owner)
        {
            int n = cols.Count;
            var lo = new Vector3[n];
            var hi = new Vector3[n];
            for (int i = 0; i < n; i++)
            {
                Bounds b = cols[i].bounds;
                if (owner[i] is Rigidbody rb && rb._moved != Vector3.zero)
                {
                    Bounds from = b;
                    from.center -= rb._moved;
                    b.Encapsulate(from);
                }
                lo[i] = b.min; hi[i] = b.max;
            }
            var now = new Dictionary<(Collider, Collider), Contact>(pairs);
            for (int i = 0; i < n; i++)
                for (int j = i + 1; j < n; j++)
                {
                    Rigidbody ra = owner[i], rb = owner[j];
                    if (ReferenceEquals(ra, rb)) continue;
                    if (lo[i].x > hi[j].x + Touch || lo[j].x > hi[i].x + Touch || lo[i].y > hi[j].y + Touch || lo[j].y > hi[i].y + Touch
                        || lo[i].z > hi[j].z + Touch || lo[j].z > hi[i].z + Touch) continue;
                    Collider a = cols[i], b = cols[j];
                    bool trigger = a.isTrigger || b.isTrigger;
                    if (!trigger && !(ra is { isKinematic: false }) && !(rb is { isKinematic: false }) || ignored.Contains((a, b))) continue;
                    now[(a, b)] = new Contact { trigger = trigger, a = ra, b = rb };
                    bool had = contacts.TryGetValue((a, b), out Contact old);
                    if (had && old.trigger != trigger) { Send(a, ra, b, rb, old.trigger, "Exit"); had = false; }
                    Send(a, ra, b, rb, trigger, had ? "Stay" : "Enter");
                }
            foreach (var p in contacts)
                if (!now.ContainsKey(p.Key)) Send(p.Key.Item1, p.Value.a, p.Key.Item2, p.Value.b, p.Value.trigger, "Exit");
            contacts = now;
        }

        // relativeVelocity: the other body's velocity minus this one's.
        static void Send(Collider a, Rigidbody ra, Collider b, Rigidbody rb, bool trigger, string phase)
        {
            if (trigger)
            {
                Deliver(a, ra, "OnTrigger" + phase, b);
                Deliver(b, rb, "OnTrigger" + phase, a);
                return;
            }
            Vector3 va = ra is null ? Vector3.zero : ra._contactVelocity, vb = rb is null ? Vector3.zero : rb._contactVelocity;
            Deliver(a, ra, "OnCollision" + phase, new Collision(b, rb, vb - va));
            Deliver(b, rb, "OnCollision" + phase, new Collision(a, ra, va - vb));
        }

        // To the collider's object, and to its rigidbody's object when that is another one.
        static void Deliver(Collider c, Rigidbody body, string message, object arg)
        {
            GameObject go = c.gameObject;
            if (go != null) go.SendMessage(message, arg, SendMessageOptions.DontRequireReceiver);
            if (body != null && body.gameObject != go) body.gameObject.SendMessage(message, arg, SendMessageOptions.DontRequireReceiver);
        }
    }
}
