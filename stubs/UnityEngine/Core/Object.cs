// Stand-in for UnityEngine.Object (not the real engine): destroyed objects equal null; Instantiate deep-copies as Unity does.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
#pragma warning disable CS0660, CS0661
    public class Object
    {
        static int lastId;
        [NonSerialized] internal int id = ++lastId;
        [NonSerialized] internal bool destroyed;
        [field: NonSerialized] public virtual string name { get; set; } = "";

        public int GetInstanceID() => id;

        public override string ToString() => name + " (" + GetType().FullName + ")";

        public static bool operator ==(Object a, Object b)
        {
            bool an = (object)a == null || a.destroyed, bn = (object)b == null || b.destroyed;
            return an || bn ? an && bn : ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) => !(a == b);

        public static implicit operator bool(Object o) => o != null;

        public static void Destroy(Object obj, float t = 0f) { if (obj != null) EngineLoop.Destroy(obj, t); }

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object => Clone(original, null, position, rotation);

        static T Clone<T>(T original, Transform parent, Vector3? position, Quaternion rotation) where T : Object
        {
            if (original == null) throw new ArgumentException("The Object you want to instantiate is null.");
            var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            var src = (original as GameObject) ?? (original as Component)?.gameObject;
            if (src == null)
            {
                var o = (Object)Copy(original, map, true);
                o.id = ++lastId;
                o.name = original.name + "(Clone)";
                return (T)o;
            }
            var root = CopyTree(src, null, map);
            foreach (var pair in new List<KeyValuePair<object, object>>(map)) if (pair.Key is Component c) CopyFields(c, pair.Value, map);
            var t = src.transform;
            root.transform.localPosition = position ?? (parent == null ? t.position : t.localPosition);
            root.transform.localRotation = position.HasValue ? rotation : parent == null ? t.rotation : t.localRotation;
            if (parent != null) root.transform.SetParent(parent, false);
            root.prefab = false;
            EngineLoop.SyncTree(root);
            return (T)map[original];
        }

        // Builds the copy's objects and components; the root stays out of the scene until the copy is whole.
        static GameObject CopyTree(GameObject s, Transform parent, Dictionary<object, object> map)
        {
            var g = new GameObject(parent == null ? s.name + "(Clone)" : s.name, s.transform is RectTransform);
            if (parent == null) g.prefab = true; else g.transform.SetParentRaw(parent);
            g.tag = s.tag;
            g.layer = s.layer;
            g.active = s.active;
            map[s] = g;
            map[s.transform] = g.transform;
            foreach (var c in s.components) if (!(c is Transform)) map[c] = g.AddRaw(c.GetType());
            foreach (var t in s.transform.children) CopyTree(t.gameObject, g.transform, map);
            return g;
        }

        static readonly Assembly stubs = typeof(Object).Assembly;

        // Stand-in types: every field not marked [NonSerialized]; project types: Unity's serialized fields.
        static void CopyFields(object from, object to, Dictionary<object, object> map)
        {
            for (var t = from.GetType(); t != null && t != typeof(object); t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                    if (!f.IsDefined(typeof(NonSerializedAttribute)) && (t.Assembly == stubs || (f.IsPublic || f.IsDefined(typeof(SerializeField))) && !f.IsInitOnly && Serialized(f.FieldType)))
                        f.SetValue(to, Copy(f.GetValue(from), map, false));
        }

        static bool Serialized(Type t)
        {
            if (t.IsArray) return t.GetArrayRank() == 1 && Serialized(t.GetElementType());
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return Serialized(t.GetGenericArguments()[0]);
            if (typeof(Delegate).IsAssignableFrom(t)) return false;
            return t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t) || DataType(t);
        }

        static bool DataType(Type t) =>
            t.Assembly == stubs || t.IsDefined(typeof(SerializableAttribute), false) && !(t.Namespace ?? "").StartsWith("System");

        // Objects inside the copied hierarchy are pointed at their copies; collections and data classes are copied deeply.
        static object Copy(object v, Dictionary<object, object> map, bool self)
        {
            // A null field of a [Serializable] class type stays null in the copy, whereas Unity's
            // serializer gives the clone a new instance.
            if (v == null || v is string || v is Delegate) return v;
            var t = v.GetType();
            if (t.IsValueType)
            {
                // A project's [Serializable] struct is copied field by field, so its Object references are remapped too.
                if (t.IsPrimitive || t.IsEnum || t.Assembly == stubs || !DataType(t)) return v;
                var s = RuntimeHelpers.GetUninitializedObject(t);
                CopyFields(v, s, map);
                return s;
            }
            // Data objects that were already copied are reused, and each copy keeps its runtime
            // type, so shared references and derived types survive. Unity's serializer copies a
            // plain [Serializable] class field by value, as its declared type, unless the field is
            // marked SerializeReference.
            if (map.TryGetValue(v, out var done)) return done;
            if (v is Object && !self) return v;
            if (v is Array a && t.GetArrayRank() == 1)
            {
                var b = Array.CreateInstance(t.GetElementType(), a.Length);
                map[v] = b;
                for (int i = 0; i < a.Length; i++) b.SetValue(Copy(a.GetValue(i), map, false), i);
                return b;
            }
            if (t.IsGenericType && (v is IList || v is IDictionary))
            {
                var n = Activator.CreateInstance(t);
                map[v] = n;
                if (v is IList l) foreach (var e in l) ((IList)n).Add(Copy(e, map, false));
                else foreach (DictionaryEntry e in (IDictionary)v) ((IDictionary)n).Add(e.Key, Copy(e.Value, map, false));
                return n;
            }
            if (!DataType(t)) return v;
            var c = t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, Type.EmptyTypes) != null
                ? Activator.CreateInstance(t, true) : RuntimeHelpers.GetUninitializedObject(t);
            map[v] = c;
            CopyFields(v, c, map);
            return c;
        }
    }
#pragma warning restore CS0660, CS0661
}
