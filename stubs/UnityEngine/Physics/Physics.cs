// Stand-in for UnityEngine.Physics, RaycastHit and Collision (not the real engine): raycasts against collider bounds,
// IgnoreCollision, the layer collision matrix, and the step run once a frame that moves rigidbodies (bodies joined by
// joints as one), rests them on colliders below them, pushes them out of static walls sideways and sends the trigger
// and collision messages of touching bounds.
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
        static readonly int[] layerIgnores = new int[32];   // per layer, a bit for each layer it does not touch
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

        public static void IgnoreLayerCollision(int layer1, int layer2, bool ignore = true)
        {
            if (ignore) { layerIgnores[layer1] |= 1 << layer2; layerIgnores[layer2] |= 1 << layer1; }
            else { layerIgnores[layer1] &= ~(1 << layer2); layerIgnores[layer2] &= ~(1 << layer1); }
        }

        public static bool GetIgnoreLayerCollision(int layer1, int layer2) => (layerIgnores[layer1] & 1 << layer2) != 0;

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
            int n = bodies.Count;
            var at = new Dictionary<Rigidbody, int>();
            int[] group = Groups(bodies, at), up = Ups(bodies, at, group);
            var cols = new List<Collider>();
            foreach (Collider c in EngineLoop.Components<Collider>()) if (c.enabled) cols.Add(c);
            var owner = new Rigidbody[cols.Count];
            var ownerGroup = new int[cols.Count];
            for (int i = 0; i < cols.Count; i++)
            {
                owner[i] = cols[i].attachedRigidbody;
                ownerGroup[i] = owner[i] != null && at.TryGetValue(owner[i], out int k) ? group[k] : -1;
            }

            // MovePosition/MoveRotation, and what the free bodies of each group were pushed by since the last step. A group with
            // a kinematic member (the driver, one that was moved if any) follows it; the others share their pushes (momentum
            // kept), their sideways velocity and their spin, while each member falls and rests on its own (a ragdoll collapses).
            var before = new Vector3[n];
            var start = new Vector3[n];
            var pose = new Quaternion[n];
            var turn = new Quaternion[n];
            var mass = new float[n];
            var push = new Vector3[n];
            var driver = new int[n];
            var size = new int[n];
            for (int i = 0; i < n; i++) driver[i] = -1;
            for (int i = 0; i < n; i++)
            {
                Rigidbody rb = bodies[i];
                Transform t = rb.transform;
                int r = group[i];
                before[i] = t.position;
                Quaternion was = t.rotation;
                bool steered = rb._movePos || rb._moveRot;
                if (rb._movePos) t.position = rb._movePosition;
                if (rb._moveRot) t.rotation = rb._moveRotation;
                start[i] = t.position;
                pose[i] = t.rotation;
                turn[i] = pose[i] * Quaternion.Inverse(was);
                size[r]++;
                if (rb.isKinematic)
                {
                    rb._velocity = rb._movePos ? (rb._movePosition - before[i]) / dt : Vector3.zero;
                    rb._angularVelocity = Vector3.zero;
                    if (driver[r] < 0 || steered && !bodies[driver[r]]._movePos && !bodies[driver[r]]._moveRot) driver[r] = i;
                }
                else { mass[r] += rb.mass; push[r] += (rb._velocity - rb._stepVelocity) * rb.mass; }
            }
            // Velocities. Contacts use the one from before gravity and resting, so a resting body has none and a landing one its
            // falling speed; a kinematic body's is what MovePosition moved it by.
            var flat = new Vector3[n];
            var spin = new Vector3[n];
            for (int i = 0; i < n; i++)
            {
                Rigidbody rb = bodies[i];
                int r = group[i];
                rb._movePos = rb._moveRot = false;
                if (rb.isKinematic) { rb._contactVelocity = rb._velocity; continue; }
                if (size[r] > 1) rb._velocity = driver[r] >= 0 ? bodies[driver[r]]._velocity : rb._stepVelocity + push[r] / mass[r];
                rb._contactVelocity = rb._velocity;
                if (rb.useGravity && driver[r] < 0) rb._velocity += gravity * dt;
                rb._velocity *= Mathf.Clamp01(1f - rb.drag * dt);
                rb._angularVelocity = Vector3.ClampMagnitude(rb._angularVelocity * Mathf.Clamp01(1f - rb.angularDrag * dt), MaxSpin);
                flat[r] += new Vector3(rb._velocity.x, 0f, rb._velocity.z) * rb.mass;
                spin[r] += rb._angularVelocity * rb.mass;
            }
            for (int i = 0; i < n; i++)
            {
                Rigidbody rb = bodies[i];
                int r = group[i];
                if (rb.isKinematic || size[r] < 2) continue;
                if (driver[r] >= 0) { rb._angularVelocity = Vector3.zero; continue; }
                rb._velocity = flat[r] / mass[r] + new Vector3(0f, rb._velocity.y, 0f);
                rb._angularVelocity = spin[r] / mass[r];
            }
            // Parents first. A top-most body (no ancestor in its group) goes to its start plus its velocity and turns by its
            // spin, so a child body is not moved twice; a member below it moves by its own velocity less its carrier's; a
            // driven group goes by its driver's move, and then the kinematic members go back onto their targets.
            for (int i = 0; i < n; i++)
            {
                Rigidbody rb = bodies[i];
                if (rb.isKinematic) continue;
                Transform t = rb.transform;
                int d = driver[group[i]];
                if (d >= 0)
                {
                    if (up[i] >= 0) continue;
                    t.position = start[d] + turn[d] * (t.position - before[d]);
                    t.rotation = turn[d] * t.rotation;
                    continue;
                }
                if (up[i] >= 0) { t.position += (rb._velocity - bodies[up[i]]._velocity) * dt; continue; }
                t.position = start[i] + rb._velocity * dt;
                Vector3 w = rb._angularVelocity;
                if (w != Vector3.zero) t.rotation = Quaternion.AngleAxis(w.magnitude * dt * Mathf.Rad2Deg, w) * t.rotation;
            }
            for (int i = 0; i < n; i++)
            {
                Rigidbody rb = bodies[i];
                if (rb.isKinematic && mass[group[i]] > 0f) { rb.transform.position = start[i]; rb.transform.rotation = pose[i]; }
            }
            // A free group not walked by a NavMeshAgent is pushed out of the static walls it ran into sideways, as one, and
            // loses its velocity into them.
            var side = new Vector3[n];
            for (int i = 0; i < n; i++)
                if (!bodies[i].isKinematic && driver[group[i]] < 0 && !(bodies[i].GetComponent<AI.NavMeshAgent>() is { enabled: true }))
                    Side(bodies[i], cols, owner, bodies[i].transform.position - start[i], ref side[group[i]]);
            for (int i = 0; i < n; i++)
            {
                Rigidbody rb = bodies[i];
                Vector3 s = side[group[i]];
                if (rb.isKinematic || s == Vector3.zero) continue;
                if (up[i] < 0) rb.transform.position += s;
                if (s.x * rb._velocity.x < 0f) rb._velocity.x = 0f;
                if (s.z * rb._velocity.z < 0f) rb._velocity.z = 0f;
            }
            // Each free body is lifted onto what it sank into by its own amount, less what its carrier's lift brought it.
            var lift = new float[n];
            for (int i = 0; i < n; i++)
                if (!bodies[i].isKinematic && driver[group[i]] < 0) lift[i] = Rest(bodies[i], group[i], cols, owner, ownerGroup, bodies[i].transform.position - start[i], dt);
            for (int i = 0; i < n; i++)
            {
                float carried = up[i] >= 0 ? lift[up[i]] : 0f;
                if (lift[i] != carried) bodies[i].transform.position += new Vector3(0f, lift[i] - carried, 0f);
            }
            for (int i = 0; i < n; i++)
            {
                Rigidbody rb = bodies[i];
                rb._moved = rb.transform.position - before[i];
                rb._stepVelocity = rb._velocity;
                bool still = rb._velocity.sqrMagnitude < RestSpeed * RestSpeed && rb._angularVelocity.sqrMagnitude < RestSpeed * RestSpeed;
                rb._restTime = still ? rb._restTime + dt : 0f;
            }
            ignored.RemoveWhere(p => p.Item1 == null || p.Item2 == null);
            Contacts(cols, owner, ownerGroup);
        }

        // Bodies linked by joints (a joint's own body and its connectedBody) form a group, named by one member's index.
        static int[] Groups(List<Rigidbody> bodies, Dictionary<Rigidbody, int> at)
        {
            var up = new int[bodies.Count];
            for (int i = 0; i < up.Length; i++) { up[i] = i; at[bodies[i]] = i; }
            foreach (Joint j in EngineLoop.Components<Joint>())
                if (j.connectedBody != null && j.GetComponent<Rigidbody>() is Rigidbody a && at.TryGetValue(a, out int p) && at.TryGetValue(j.connectedBody, out int q))
                    up[Find(up, p)] = Find(up, q);
            for (int i = 0; i < up.Length; i++) up[i] = Find(up, i);
            return up;
        }

        static int Find(int[] up, int i)
        {
            while (up[i] != i) i = up[i] = up[up[i]];
            return i;
        }

        // Each body's nearest ancestor body in its own group, or -1.
        static int[] Ups(List<Rigidbody> bodies, Dictionary<Rigidbody, int> at, int[] group)
        {
            var up = new int[bodies.Count];
            for (int i = 0; i < up.Length; i++)
            {
                up[i] = -1;
                for (Transform p = bodies[i].transform.parent; p != null && up[i] < 0; p = p.parent)
                    if (p.GetComponent<Rigidbody>() is Rigidbody a && at.TryGetValue(a, out int k) && group[k] == group[i]) up[i] = k;
            }
            return up;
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

        // How far a body whose solid colliders sank into the top of a solid collider from above must go up to be on that top
        // (it loses its fall and slows by friction). What it can rest on:
        // colliders outside its own hierarchy and joint group that are static or on a non-kinematic body, the latter only while
        // the body's middle (x, z) is over it (else it rolls off); a static one also when the body's middle is above its top (a
        // body placed into the floor comes up). One that rose into the bottom of a static solid collider (a ceiling), or began
        // the step in its lower half less deep up than sideways, goes down under it and stops rising.
        static float Rest(Rigidbody rb, int group, List<Collider> cols, Rigidbody[] owner, int[] ownerGroup, Vector3 moved, float dt)
        {
            var own = Own(rb, cols, owner, out Bounds bb);
            if (own.Count == 0) return 0f;
            Transform t = rb.transform;
            Vector3 lo = bb.min, hi = bb.max;
            float prevBottom = lo.y - moved.y, prevTop = hi.y - moved.y, top = float.NegativeInfinity, bottom = float.PositiveInfinity;
            for (int i = 0; i < cols.Count; i++)
            {
                Collider s = cols[i];
                if (s.isTrigger || owner[i] is { isKinematic: true } || ownerGroup[i] == group || Under(s.transform, t) || IgnoredBy(own, s)) continue;
                Bounds sb = s.bounds;
                Vector3 slo = sb.min, shi = sb.max;
                if (lo.x >= shi.x || hi.x <= slo.x || lo.z >= shi.z || hi.z <= slo.z || lo.y >= shi.y || hi.y <= slo.y) continue;
                if (owner[i] is Rigidbody && (bb.center.x < slo.x || bb.center.x > shi.x || bb.center.z < slo.z || bb.center.z > shi.z)) continue;
                if (prevBottom >= shi.y - StepUp || owner[i] is null && bb.center.y >= shi.y) top = Mathf.Max(top, shi.y);
                else if (owner[i] is null && (prevTop <= slo.y + StepUp || prevTop - slo.y < shi.y - prevBottom
                    && prevTop - slo.y < Mathf.Min(Mathf.Min(hi.x - slo.x, shi.x - lo.x), Mathf.Min(hi.z - slo.z, shi.z - lo.z)))) bottom = Mathf.Min(bottom, slo.y);
            }
            if (top == float.NegativeInfinity && bottom == float.PositiveInfinity) return 0f;
            if (top == float.NegativeInfinity) { rb._velocity.y = Mathf.Min(rb._velocity.y, 0f); return bottom - hi.y; }
            Vector3 v = rb._velocity, flat = Vector3.MoveTowards(new Vector3(v.x, 0f, v.z), Vector3.zero, Friction * dt);
            rb._velocity = new Vector3(flat.x, Mathf.Max(v.y, 0f), flat.z);
            rb._angularVelocity = Vector3.MoveTowards(rb._angularVelocity, Vector3.zero, SpinFriction * dt);
            return top - lo.y;
        }

        // A body's solid colliders and the bounds around them.
        static List<Collider> Own(Rigidbody rb, List<Collider> cols, Rigidbody[] owner, out Bounds bb)
        {
            var own = new List<Collider>();
            bb = default;
            for (int i = 0; i < cols.Count; i++)
            {
                if (!ReferenceEquals(owner[i], rb) || cols[i].isTrigger) continue;
                if (own.Count == 0) bb = cols[i].bounds; else bb.Encapsulate(cols[i].bounds);
                own.Add(cols[i]);
            }
            return own;
        }

        // Widens push (per flat axis, the larger move wins) by what takes the body's solid colliders out of each static solid
        // collider they overlap sideways (not come down onto, Rest's case, nor less deep up or down than along x or z): along
        // x or z, whichever is less deep, back to the side the body came from. One that the body passed through within this
        // step (a fast ball through a thin wall or over its top edge) sends it back along the axis it crossed.
        static void Side(Rigidbody rb, List<Collider> cols, Rigidbody[] owner, Vector3 moved, ref Vector3 push)
        {
            var own = Own(rb, cols, owner, out Bounds bb);
            if (own.Count == 0) return;
            Vector3 lo = bb.min, hi = bb.max, from = bb.center - moved, plo = lo - moved, phi = hi - moved;
            for (int i = 0; i < cols.Count; i++)
            {
                Collider s = cols[i];
                if (s.isTrigger || owner[i] is Rigidbody || IgnoredBy(own, s)) continue;
                Bounds sb = s.bounds;
                Vector3 slo = sb.min, shi = sb.max;
                bool outX = plo.x >= shi.x || phi.x <= slo.x, outZ = plo.z >= shi.z || phi.z <= slo.z;
                bool through = (outX || outZ) && (lo.x >= shi.x || hi.x <= slo.x || lo.z >= shi.z || hi.z <= slo.z || lo.y >= shi.y)
                    && Mathf.Min(lo.x, plo.x) < shi.x && Mathf.Max(hi.x, phi.x) > slo.x && Mathf.Min(lo.z, plo.z) < shi.z && Mathf.Max(hi.z, phi.z) > slo.z
                    && Mathf.Min(lo.y, plo.y) < shi.y && Mathf.Max(hi.y, phi.y) > slo.y;
                if (!through && (lo.x >= shi.x || hi.x <= slo.x || lo.z >= shi.z || hi.z <= slo.z || lo.y >= shi.y || hi.y <= slo.y)) continue;
                if (plo.y >= shi.y - StepUp || !through && bb.center.y >= shi.y) continue;
                float x = from.x < sb.center.x ? slo.x - hi.x : shi.x - lo.x, z = from.z < sb.center.z ? slo.z - hi.z : shi.z - lo.z;
                if (!through && Mathf.Min(Mathf.Abs(x), Mathf.Abs(z)) >= Mathf.Min(hi.y - slo.y, shi.y - lo.y)) continue;
                if (through && outX != outZ ? outX : Mathf.Abs(x) <= Mathf.Abs(z)) { if (Mathf.Abs(x) > Mathf.Abs(push.x)) push.x = x; }
                else if (Mathf.Abs(z) > Mathf.Abs(push.z)) push.z = z;
            }
        }

        static bool IgnoredBy(List<Collider> own, Collider s)
        {
            foreach (Collider c in own) if (ignored.Contains((c, s)) || GetIgnoreLayerCollision(c.gameObject.layer, s.gameObject.layer)) return true;
            return false;
        }

        // Pairs of touching bounds (a body's are swept over this step's move). As Unity: a trigger pair needs a rigidbody on
        // one side, a collision pair a non-kinematic one; colliders of one body or one joint group, ignored pairs and layers and
        // static pairs give nothing. The Exit messages of ended pairs go before this step's Enter and Stay messages.
        static void Contacts(List<Collider> cols, Rigidbody[] owner, int[] ownerGroup)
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
                    if (ReferenceEquals(ra, rb) || ownerGroup[i] >= 0 && ownerGroup[i] == ownerGroup[j]) continue;
                    if (lo[i].x > hi[j].x + Touch || lo[j].x > hi[i].x + Touch || lo[i].y > hi[j].y + Touch || lo[j].y > hi[i].y + Touch
                        || lo[i].z > hi[j].z + Touch || lo[j].z > hi[i].z + Touch) continue;
                    Collider a = cols[i], b = cols[j];
                    bool trigger = a.isTrigger || b.isTrigger;
                    if (!trigger && !(ra is { isKinematic: false }) && !(rb is { isKinematic: false }) || ignored.Contains((a, b))
                        || GetIgnoreLayerCollision(a.gameObject.layer, b.gameObject.layer)) continue;
                    now[(a, b)] = new Contact { trigger = trigger, a = ra, b = rb };
                }
            foreach (var p in contacts)
                if (!now.ContainsKey(p.Key)) Send(p.Key.Item1, p.Value.a, p.Key.Item2, p.Value.b, p.Value.trigger, "Exit");
            foreach (var p in now)
            {
                bool had = contacts.TryGetValue(p.Key, out Contact old);
                if (had && old.trigger != p.Value.trigger) { Send(p.Key.Item1, p.Value.a, p.Key.Item2, p.Value.b, old.trigger, "Exit"); had = false; }
                Send(p.Key.Item1, p.Value.a, p.Key.Item2, p.Value.b, p.Value.trigger, had ? "Stay" : "Enter");
            }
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
