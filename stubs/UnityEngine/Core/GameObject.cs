// Stand-in for UnityEngine.GameObject (not the real engine): components, tag, layer, active state, Find, SendMessage.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool active = true, prefab;

        Transform tr;
        public Transform transform => tr;
        /// <summary>
        /// Any string is accepted here, whereas Unity throws when a tag is set that is not defined
        /// in the Tag Manager.
        /// </summary>
        public string tag { get; set; } = "Untagged";
        /// <summary>
        /// Any integer is kept here, while Unity accepts only layers 0 to 31.
        /// </summary>
        public int layer { get; set; }

        public GameObject(string name = "New Game Object") : this(name, false) { }

        public GameObject(string name, params Type[] components) : this(name, components.Contains(typeof(RectTransform)))
        {
            foreach (var t in components) if (!typeof(Transform).IsAssignableFrom(t)) AddComponent(t);
        }

        internal GameObject(string name, bool rect)
        {
            this.name = name;
            EngineLoop.all.Add(this);
            AddRaw(rect ? typeof(RectTransform) : typeof(Transform));
        }

        internal bool IsPrefab
        {
            get
            {
                for (var t = transform; t != null; t = t.parent) if (t.gameObject.prefab) return true;
                return false;
            }
        }

        public bool activeSelf => active;
        public bool activeInHierarchy => active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public void SetActive(bool value)
        {
            if (active == value) return;
            active = value;
            EngineLoop.SyncTree(this);
        }

        internal Component AddRaw(Type type)
        {
            var c = (Component)Activator.CreateInstance(type, true);
            c.go = this;
            tr ??= (Transform)c;
            components.Add(c);
            EngineLoop.Register(c);
            EngineLoop.Sync(c);
            return c;
        }

        public Component AddComponent(Type type)
        {
            foreach (RequireComponent r in type.GetCustomAttributes(typeof(RequireComponent), true))
                if (GetComponent(r.m_Type0) == null) AddComponent(r.m_Type0);
            return AddRaw(type);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component GetComponent(Type type) => components.FirstOrDefault(type.IsInstanceOfType);
        public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));
        public T[] GetComponents<T>() => components.OfType<T>().ToArray();

        public Component[] GetComponentsInChildren(Type type, bool includeInactive = false)
        {
            var list = new List<Component>();
            if (includeInactive || activeInHierarchy) Collect(type, includeInactive, list);
            return list.ToArray();
        }

        void Collect(Type type, bool includeInactive, List<Component> list)
        {
            list.AddRange(components.Where(type.IsInstanceOfType));
            foreach (var t in transform.children)
                if (includeInactive || t.gameObject.active) t.gameObject.Collect(type, includeInactive, list);
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => GetComponentsInChildren(typeof(T), includeInactive).Cast<T>().ToArray();
        public T GetComponentInChildren<T>(bool includeInactive = false) => GetComponentsInChildren<T>(includeInactive).FirstOrDefault();

        public T GetComponentInParent<T>()
        {
            for (var t = transform; t != null; t = t.parent)
                if (t.gameObject.activeInHierarchy && t.gameObject.GetComponent(typeof(T)) is T c) return c;
            return default;
        }

        public void SendMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
        {
            if (!activeInHierarchy || IsPrefab) return;
            bool received = false;
            foreach (var c in components.ToArray())
            {
                if (!(c is MonoBehaviour)) continue;
                var mi = (value != null ? EngineLoop.Method(c.GetType(), methodName, 1) : null) ?? EngineLoop.Method(c.GetType(), methodName, 0);
                if (mi == null) continue;
                received = true;
                EngineLoop.Call(c, mi, mi.GetParameters().Length == 1 ? new[] { value } : null);
            }
            if (!received && options == SendMessageOptions.RequireReceiver) Debug.LogError("SendMessage " + methodName + " has no receiver!");
        }

        static IEnumerable<GameObject> Live => EngineLoop.all.Where(g => g.activeInHierarchy && !g.IsPrefab);

        public static GameObject Find(string name) => Live.FirstOrDefault(g => PathIs(g.transform, name));

        // "a/b" matches an object b whose parent is a; a leading '/' asks for a root.
        static bool PathIs(Transform t, string path)
        {
            int i = path.LastIndexOf('/');
            if (t.name != path.Substring(i + 1)) return false;
            if (i < 0) return true;
            if (i == 0) return t.parent == null;
            return t.parent != null && PathIs(t.parent, path.Substring(0, i));
        }

        /// <summary>
        /// A tag that is not defined just gives an empty array here; Unity throws for it.
        /// </summary>
        public static GameObject[] FindGameObjectsWithTag(string tag) => Live.Where(g => g.tag == tag).ToArray();
    }
}
