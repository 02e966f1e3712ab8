// Stand-in for UnityEngine.JsonUtility (not the real engine), over Newtonsoft.Json with Unity's rules: public or [SerializeField] fields, base class first, enums as numbers, Unity objects left out.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace UnityEngine
{
    public static class JsonUtility
    {
        public static string ToJson(object obj, bool prettyPrint = false)
        {
            if (obj == null) return "";
            StringWriter s = new StringWriter(CultureInfo.InvariantCulture);
            JsonTextWriter w = new JsonTextWriter(s) { FloatFormatHandling = FloatFormatHandling.Symbol };
            if (prettyPrint) { w.Formatting = Formatting.Indented; w.Indentation = 4; }
            WriteObject(w, obj);
            w.Flush();
            return s.ToString();
        }

        public static void FromJsonOverwrite(string json, object objectToOverwrite)
        {
            ReadObject(Parse(json), objectToOverwrite);
        }

        static JObject Parse(string json)
        {
            JsonTextReader r = new JsonTextReader(new StringReader(json)) { FloatParseHandling = FloatParseHandling.Double };
            return JObject.Load(r);
        }

        // Unity's value types, by their serialized field names.
        static readonly Dictionary<string, string[]> Builtin = new Dictionary<string, string[]>
        {
            { "Vector2", new[] { "x", "y" } }, { "Vector3", new[] { "x", "y", "z" } }, { "Vector4", new[] { "x", "y", "z", "w" } },
            { "Quaternion", new[] { "x", "y", "z", "w" } }, { "Color", new[] { "r", "g", "b", "a" } },
        };

        static string[] BuiltinFields(Type t)
        {
            string[] f;
            return t.Namespace == "UnityEngine" && Builtin.TryGetValue(t.Name, out f) ? f : null;
        }

        static List<FieldInfo> Fields(Type type)
        {
            List<FieldInfo> list = new List<FieldInfo>();
            for (Type t = type; t != null && t != typeof(object) && t.Assembly != typeof(Object).Assembly; t = t.BaseType)
            {
                List<FieldInfo> own = new List<FieldInfo>();
                foreach (FieldInfo f in t.GetFields(BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                    if ((f.IsPublic || f.IsDefined(typeof(SerializeField), false)) && !f.IsNotSerialized && !f.IsInitOnly && Supported(f.FieldType))
                        own.Add(f);
                list.InsertRange(0, own);
            }
            return list;
        }

        static Type Element(Type t)
        {
            if (t.IsArray) return t.GetArrayRank() == 1 ? t.GetElementType() : null;
            return t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>) ? t.GetGenericArguments()[0] : null;
        }

        static bool Supported(Type t)
        {
            Type e = Element(t);
            if (e != null) return Element(e) == null && Supported(e);
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || BuiltinFields(t) != null) return true;
            // Fields of UnityEngine.Object types are dropped from the output here, while Unity
            // writes such references as an object holding an instanceID.
            return !typeof(Object).IsAssignableFrom(t) && !t.IsAbstract && !t.IsGenericType
                && (t.Attributes & TypeAttributes.Serializable) != 0 && t.Assembly != typeof(object).Assembly;
        }

        static void WriteObject(JsonWriter w, object o)
        {
            w.WriteStartObject();
            foreach (FieldInfo f in Fields(o.GetType()))
            {
                w.WritePropertyName(f.Name);
                WriteValue(w, f.GetValue(o), f.FieldType);
            }
            w.WriteEndObject();
        }

        static void WriteValue(JsonWriter w, object v, Type t)
        {
            Type e = Element(t);
            string[] builtin = BuiltinFields(t);
            if (e != null)
            {
                w.WriteStartArray();
                if (v != null) foreach (object x in (IEnumerable)v) WriteValue(w, x, e);
                w.WriteEndArray();
            }
            else if (t == typeof(string)) w.WriteValue((string)v ?? "");
            else if (t.IsEnum) w.WriteValue(Convert.ToInt64(v));
            else if (t == typeof(float)) w.WriteValue((float)v);
            else if (t == typeof(double)) w.WriteValue((double)v);
            else if (t == typeof(bool)) w.WriteValue((bool)v);
            else if (t.IsPrimitive) w.WriteValue(Convert.ToInt64(v));
            else if (builtin != null)
            {
                w.WriteStartObject();
                foreach (string n in builtin) { w.WritePropertyName(n); w.WriteValue((float)t.GetField(n).GetValue(v)); }
                w.WriteEndObject();
            }
            else WriteObject(w, v ?? Activator.CreateInstance(t, true));
        }

        static void ReadObject(JObject j, object o)
        {
            foreach (FieldInfo f in Fields(o.GetType()))
            {
                JToken token;
                if (j.TryGetValue(f.Name, out token)) f.SetValue(o, ReadValue(token, f.FieldType, f.GetValue(o)));
            }
        }

        static object ReadValue(JToken token, Type t, object old)
        {
            Type e = Element(t);
            string[] builtin = BuiltinFields(t);
            if (e != null)
            {
                JArray a = token as JArray ?? new JArray();
                IList list = t.IsArray ? Array.CreateInstance(e, a.Count) : (IList)Activator.CreateInstance(t);
                for (int i = 0; i < a.Count; i++)
                {
                    object x = ReadValue(a[i], e, null);
                    if (t.IsArray) list[i] = x; else list.Add(x);
                }
                return list;
            }
            if (token.Type == JTokenType.Null) return t == typeof(string) ? null : old;
            if (t == typeof(string)) return (string)token;
            if (t.IsEnum) return Enum.ToObject(t, Convert.ToInt64(((JValue)token).Value, CultureInfo.InvariantCulture));
            if (t.IsPrimitive) return Convert.ChangeType(((JValue)token).Value, t, CultureInfo.InvariantCulture);
            object o = old ?? Activator.CreateInstance(t, true);
            if (builtin != null)
            {
                foreach (string n in builtin)
                {
                    JToken c = token[n];
                    if (c != null) t.GetField(n).SetValue(o, Convert.ToSingle(((JValue)c).Value, CultureInfo.InvariantCulture));
                }
            }
            else ReadObject((JObject)token, o);
            return o;
        }
    }
}
