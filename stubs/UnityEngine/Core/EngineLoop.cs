// Stand-in for Unity's player loop (not the real engine): messages, Start/Update order, coroutines, deferred destroys.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static class EngineLoop
    {
        internal static Action PhysicsStep;
        internal static readonly List<GameObject> all = new List<GameObject>();
        internal static readonly List<Component> comps = new List<Component>();
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        static readonly List<MonoBehaviour> pendingStart = new List<MonoBehaviour>();
        static readonly List<(Object o, float t)> destroys = new List<(Object, float)>();
        static readonly Dictionary<Type, int> order = new Dictionary<Type, int>();
        static readonly Dictionary<(Type, string, int), MethodInfo> methods = new Dictionary<(Type, string, int), MethodInfo>();
        static List<MonoBehaviour> sorted = new List<MonoBehaviour>();
        static bool dirty;
        static int seq;
        internal static bool quitRequested, quitCancelled;

        public static bool HasQuit { get; private set; }

        public static IEnumerable<GameObject> SceneObjects => all.Where(g => !g.IsPrefab).ToArray();

        internal static IEnumerable<T> Components<T>() => comps.Where(c => c.inScene).OfType<T>().ToArray();

        public static void SetExecutionOrder(Type type, int value) { order[type] = value; dirty = true; }

        public static void MakePrefab(GameObject go)
        {
            go.prefab = true;
            Silence(go);
        }

        // Takes objects out of the scene without messages.
        internal static void Silence(GameObject go)
        {
            foreach (var c in go.GetComponentsInChildren(typeof(Component), true))
            {
                if (c is MonoBehaviour m) m.StopAllCoroutines();
                c.inScene = c.live = false;
            }
        }

        public static void Run(float seconds)
        {
            // Each second is exactly 60 frames of simulated time and nothing waits on the clock,
            // whereas Unity's frames follow real time.
            for (int n = (int)Math.Round(seconds * 60f); n > 0 && !HasQuit; n--) Step();
        }

        public static void Step()
        {
            Time.frameCount++;
            Time.time = (float)((Time.frameCount - 1) / 60.0);
            RunStarts();
            // Scripts with the same execution order run in creation order here; Unity does not
            // guarantee any order between them.
            if (dirty) { sorted = sorted.OrderBy(Order).ThenBy(m => m.seq).ToList(); dirty = false; }
            var frame = sorted.ToArray();
            // FixedUpdate runs exactly once per frame, because fixedDeltaTime equals deltaTime;
            // Unity may run it zero or several times in one frame.
            foreach (var m in frame) if (m.started && m.live) Send(m, "FixedUpdate");
            try { PhysicsStep?.Invoke(); } catch (Exception e) { Debug.LogException(e); }
            foreach (var m in frame) if (m.started && m.live) Send(m, "Update");
            foreach (var co in coroutines.ToArray())
                if (!co.done && co.frame < Time.frameCount && co.wait switch
                    {
                        WaitForEndOfFrame _ => false,
                        WaitForSeconds _ => Time.time >= co.until,
                        Coroutine inner => inner.done,
                        _ => true
                    }) Advance(co);
            foreach (var c in comps.ToArray())
                if (c.live) try { c.EngineUpdate(); } catch (Exception e) { Debug.LogException(e); }
            foreach (var m in frame) if (m.started && m.live) Send(m, "LateUpdate");
            foreach (var co in coroutines.ToArray()) if (!co.done && co.wait is WaitForEndOfFrame) Advance(co);
            for (int i = 0; i < destroys.Count; i++)
                if (destroys[i].t <= Time.time) { var o = destroys[i].o; destroys.RemoveAt(i--); Kill(o, true); }
            if (quitRequested) { quitRequested = false; RequestQuit(); }
            Input.EndFrame();
        }

        static int Order(MonoBehaviour m) => order.TryGetValue(m.GetType(), out int o) ? o : 0;

        static void RunStarts()
        {
            while (true)
            {
                var ready = pendingStart.Where(m => m.live).OrderBy(Order).ThenBy(m => m.seq).ToList();
                if (ready.Count == 0) return;
                foreach (var m in ready)
                {
                    if (!m.live || m.started) continue;
                    pendingStart.Remove(m);
                    m.started = true;
                    Send(m, "Start");
                }
            }
        }

        public static void RequestQuit()
        {
            quitCancelled = false;
            // Only OnApplicationQuit is sent here; on quitting, Unity also tears the scene down
            // and sends OnDisable and OnDestroy, which this stub does not do.
            foreach (var m in comps.OfType<MonoBehaviour>().ToArray()) if (m.inScene) Send(m, "OnApplicationQuit");
            if (!quitCancelled) HasQuit = true;
        }

        public static void Reset()
        {
            var gos = all.ToArray();
            all.Clear(); comps.Clear(); sorted.Clear(); pendingStart.Clear(); coroutines.Clear(); destroys.Clear();
            foreach (var g in gos) Kill(g, false);
            HasQuit = quitRequested = quitCancelled = false;
            Time.frameCount = 0;
            Time.time = 0f;
            Input.Reset();
        }

        internal static void Register(Component c)
        {
            c.seq = ++seq;
            comps.Add(c);
            if (c is MonoBehaviour m) { sorted.Add(m); dirty = true; }
        }

        // Brings a component's Awake/OnEnable/OnDisable state in line with its object's active state.
        internal static void Sync(Component c)
        {
            var go = c.gameObject;
            bool act = !c.destroyed && go.activeInHierarchy && !go.IsPrefab;
            if (c.inScene && !act && c is MonoBehaviour mb) mb.StopAllCoroutines();
            c.inScene = act;
            if (act && !c.awoken)
            {
                c.awoken = true;
                if (c is MonoBehaviour m) { pendingStart.Add(m); Send(m, "Awake"); }
            }
            bool on = c.inScene && (!(c is Behaviour b) || b.enabled);
            if (on != c.live) { c.live = on; Send(c, on ? "OnEnable" : "OnDisable"); }
        }

        internal static void SyncTree(GameObject go)
        {
            foreach (var c in go.components.ToArray()) Sync(c);
            foreach (var t in go.transform.children.ToArray()) SyncTree(t.gameObject);
        }

        internal static void Destroy(Object o, float t) => destroys.Add((o, Time.time + t));

        internal static void Kill(Object o, bool messages)
        {
            if (o == null) return;
            if (o is GameObject go)
            {
                foreach (var c in go.components.ToArray()) KillComponent(c, messages);
                foreach (var t in go.transform.children.ToArray()) Kill(t.gameObject, messages);
                go.transform.SetParentRaw(null);
                all.Remove(go);
                go.destroyed = true;
            }
            else if (o is Transform) Debug.LogError("Can't destroy Transform component of '" + o.name + "'.");
            else if (o is Component c) { KillComponent(c, messages); c.gameObject.components.Remove(c); }
            else o.destroyed = true;
        }

        static void KillComponent(Component c, bool messages)
        {
            if (c.destroyed) return;
            if (messages && c.live) Send(c, "OnDisable");
            c.live = c.inScene = false;
            if (c is MonoBehaviour m) { m.StopAllCoroutines(); sorted.Remove(m); pendingStart.Remove(m); }
            if (messages && c.awoken) Send(c, "OnDestroy");
            try { c.OnEngineDestroy(); } catch (Exception e) { Debug.LogException(e); }
            comps.Remove(c);
            c.destroyed = true;
        }

        // A message method by name with that many parameters, private ones and base classes included.
        internal static MethodInfo Method(Type type, string name, int args)
        {
            if (methods.TryGetValue((type, name, args), out var found)) return found;
            for (var t = type; found == null && t != null && t != typeof(Component); t = t.BaseType)
                found = t.GetMethods(BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                    .FirstOrDefault(mi => mi.Name == name && mi.GetParameters().Length == args && !mi.IsGenericMethodDefinition);
            return methods[(type, name, args)] = found;
        }

        internal static void Call(Component c, MethodInfo mi, object[] args)
        {
            try { mi.Invoke(c, BindingFlags.DoNotWrapExceptions, null, args, null); }
            catch (Exception e) { Debug.LogException(e); }
        }

        static void Send(Component c, string name)
        {
            if (!(c is MonoBehaviour)) return;
            var mi = Method(c.GetType(), name, 0);
            if (mi != null) Call(c, mi, null);
        }

        // Runs a coroutine up to its next yield and records what it waits for.
        internal static void Advance(Coroutine co)
        {
            while (true)
            {
                bool more;
                try { more = co.routine.MoveNext(); }
                catch (Exception e) { Debug.LogException(e); more = false; }
                if (co.done) return;
                if (!more) { Finish(co); return; }
                object y = co.routine.Current;
                if (y is System.Collections.IEnumerator nested) y = co.owner.StartCoroutine(nested);
                co.wait = y;
                co.frame = Time.frameCount;
                if (y is WaitForSeconds w) co.until = Time.time + w.seconds;
                if (!(y is Coroutine inner && inner.done)) return;
            }
        }

        static void Finish(Coroutine co)
        {
            Stop(co);
            foreach (var w in coroutines.ToArray()) if (w.wait == co && !w.done) Advance(w);
        }

        internal static void Stop(Coroutine co)
        {
            co.done = true;
            coroutines.Remove(co);
        }
    }
}
