/*
 * Makes game objects, components, colliders, bodies, blank assets and UI controls for the host's
 * scene and prefabs, and fills serialized fields by name. Add walks a component's own classes to
 * give null serialized strings, arrays and lists the empty values a scene file would hold. Set
 * finds a field, private ones of base classes included, by climbing the type chain. The asset
 * makers give blank meshes, materials, textures, sprites and clips with only names and sizes, and
 * every UI maker builds on Ui, which parents a RectTransform object while keeping its local
 * values.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace JS5Host
{
	/// <summary>
	/// Small helpers that make objects and fill serialized fields by name, as a scene or prefab file
	/// holds them.
	/// </summary>
	public static class Build
	{
		/// <summary>
		/// Types from this assembly, such as MonoBehaviour and Component, end the walk in Add, so
		/// only the project's own classes get their fields filled.
		/// </summary>
		static readonly Assembly Engine = typeof(GameObject).Assembly;
		const BindingFlags All = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

		public static GameObject Go(string name, GameObject parent = null, float x = 0f, float y = 0f, float z = 0f, string tag = null, int layer = 0)
		{
			GameObject go = new GameObject(name);
			// worldPositionStays false keeps the local values, so x, y and z below are relative to
			// the parent; with no parent they are world coordinates.
			if (parent != null) { go.transform.SetParent(parent.transform, false); }
			go.transform.localPosition = new Vector3(x, y, z);
			if (tag != null) { go.tag = tag; }
			go.layer = layer;
			return go;
		}

		/// <summary>
		/// Adds the component; a project script gets Unity's empty values for its serialized
		/// strings, arrays and lists, which a scene file never leaves null.
		/// </summary>
		public static T Add<T>(GameObject go) where T : Component
		{
			T c = go.AddComponent<T>();
			// Each class level is read with DeclaredOnly so that a base class's private fields are
			// seen too; the loop stops at null or at the first engine type.
			for (Type t = c.GetType(); t != null && t.Assembly != Engine; t = t.BaseType) {
				foreach (FieldInfo f in t.GetFields(All | BindingFlags.DeclaredOnly)) {
					// Only fields Unity would serialize that are still null are touched: a value
					// from a field initializer is kept and readonly fields are left alone. Null
					// fields of other types, such as object references, stay null.
					if (!(f.IsPublic || f.IsDefined(typeof(SerializeField))) || f.IsDefined(typeof(NonSerializedAttribute)) || f.IsInitOnly || f.GetValue(c) != null) { continue; }
					Type ft = f.FieldType;
					if (ft == typeof(string)) { f.SetValue(c, ""); }
					else if (ft.IsArray) { f.SetValue(c, Array.CreateInstance(ft.GetElementType(), 0)); }
					else if (ft.IsGenericType && ft.GetGenericTypeDefinition() == typeof(List<>)) { f.SetValue(c, Activator.CreateInstance(ft)); }
				}
			}
			return c;
		}

		static FieldInfo Field(Type t, string name)
		{
			// GetField on the derived type alone does not return a base class's private field, so
			// each level is asked in turn; the first match, nearest the actual type, wins.
			for (; t != null; t = t.BaseType) {
				FieldInfo f = t.GetField(name, All | BindingFlags.DeclaredOnly);
				if (f != null) { return f; }
			}
			throw new MissingFieldException(name);
		}

		public static void Set(object target, string field, object value)
		{
			// An unknown name throws MissingFieldException from Field, naming the field.
			Field(target.GetType(), field).SetValue(target, value);
		}

		// ---- physics ----
		public static BoxCollider Box(GameObject go, Vector3 center, Vector3 size, bool trigger = false)
		{
			BoxCollider c = go.AddComponent<BoxCollider>();
			c.center = center;
			c.size = size;
			c.isTrigger = trigger;
			return c;
		}

		public static SphereCollider Sphere(GameObject go, Vector3 center, float radius, bool trigger = false)
		{
			SphereCollider c = go.AddComponent<SphereCollider>();
			c.center = center;
			c.radius = radius;
			c.isTrigger = trigger;
			return c;
		}

		public static Rigidbody Body(GameObject go, bool kinematic, float mass = 1f)
		{
			Rigidbody rb = go.AddComponent<Rigidbody>();
			rb.isKinematic = kinematic;
			rb.mass = mass;
			return rb;
		}

		// ---- blank assets ----
		public static Material Mat(string name)
		{
			Material m = new Material(Shader.Find("Standard"));
			m.name = name;
			return m;
		}

		public static Material[] Mats(params string[] names)
		{
			return Array.ConvertAll(names, Mat);
		}

		public static Texture2D Tex(string name)
		{
			Texture2D t = new Texture2D(4, 4);
			t.name = name;
			return t;
		}

		public static Sprite Spr(string name)
		{
			Sprite s = Sprite.Create(Tex(name), new Rect(0f, 0f, 4f, 4f), new Vector2(0.5f, 0.5f));
			s.name = name;
			return s;
		}

		public static AudioClip Clip(string name, float seconds = 1f)
		{
			// Mono at 44100 samples a second, so the default 1 s gives 44100 samples and 60 s
			// gives 2,646,000.
			return AudioClip.Create(name, (int)(44100 * seconds), 1, 44100, false);
		}

		/// <summary>
		/// A box of 8 vertices and 12 triangles with the given bounds and blend shapes.
		/// </summary>
		public static Mesh BoxMesh(string name, Vector3 center, Vector3 size, params string[] shapes)
		{
			Mesh m = new Mesh();
			m.name = name;
			Vector3[] v = new Vector3[8];
			for (int i = 0; i < 8; i++) {
				// Bits 0, 1 and 2 of i pick the sign on x, y and z: for i = 5 (binary 101) the
				// corner is center + (size.x/2, -size.y/2, size.z/2).
				v[i] = center + Vector3.Scale(size * 0.5f, new Vector3((i & 1) == 0 ? -1f : 1f, (i & 2) == 0 ? -1f : 1f, (i & 4) == 0 ? -1f : 1f));
			}
			m.vertices = v;
			// 36 indices, three per triangle, two triangles for each face of the cube.
			m.triangles = new int[] { 0, 2, 1, 1, 2, 3, 4, 5, 6, 5, 7, 6, 0, 4, 2, 2, 4, 6, 1, 3, 5, 3, 7, 5, 0, 1, 4, 1, 5, 4, 2, 6, 3, 3, 6, 7 };
			m.bounds = new Bounds(center, size);
			foreach (string s in shapes) {
				// Each shape gets one frame at weight 100 with all-zero deltas; the arrays have 8
				// entries to match the vertex count.
				m.AddBlendShapeFrame(s, 100f, new Vector3[8], new Vector3[8], new Vector3[8]);
			}
			return m;
		}

		/// <summary>
		/// A visible box: MeshFilter and MeshRenderer.
		/// </summary>
		public static MeshRenderer Shape(GameObject go, Vector3 center, Vector3 size)
		{
			go.AddComponent<MeshFilter>().sharedMesh = BoxMesh(go.name, center, size);
			MeshRenderer r = go.AddComponent<MeshRenderer>();
			r.sharedMaterial = Mat(go.name);
			return r;
		}

		public static SkinnedMeshRenderer Skin(GameObject go, Mesh mesh, params string[] materials)
		{
			SkinnedMeshRenderer r = go.AddComponent<SkinnedMeshRenderer>();
			r.sharedMesh = mesh;
			r.sharedMaterials = Mats(materials);
			return r;
		}

		// ---- UI ----
		public static GameObject Ui(string name, GameObject parent, float x = 0f, float y = 0f, float w = 100f, float h = 30f)
		{
			GameObject go = new GameObject(name, typeof(RectTransform));
			go.transform.SetParent(parent.transform, false);
			RectTransform rt = (RectTransform)go.transform;
			rt.anchoredPosition = new Vector2(x, y);
			rt.sizeDelta = new Vector2(w, h);
			return go;
		}

		public static Text Txt(string name, GameObject parent, string text, float x = 0f, float y = 0f)
		{
			Text t = Ui(name, parent, x, y).AddComponent<Text>();
			t.text = text;
			return t;
		}

		public static Image Img(string name, GameObject parent, float x = 0f, float y = 0f)
		{
			Image i = Ui(name, parent, x, y).AddComponent<Image>();
			i.sprite = Spr(name);
			return i;
		}

		public static Button Btn(string name, GameObject parent, string label, UnityAction onClick, float x = 0f, float y = 0f)
		{
			GameObject go = Ui(name, parent, x, y);
			go.AddComponent<Image>();
			Button b = go.AddComponent<Button>();
			// The label child is named Text, which Commands.Show reports under the button's name.
			Txt("Text", go, label);
			b.onClick.AddListener(onClick);
			return b;
		}

		public static Slider Sld(string name, GameObject parent, float max, bool whole, UnityAction<Slider> onChange, float y)
		{
			GameObject go = Ui(name, parent, 0f, y, 200f, 20f);
			Slider s = go.AddComponent<Slider>();
			s.maxValue = max;
			s.wholeNumbers = whole;
			Txt("Label", go, name, -150f, 0f);
			// The listener drops the new value and hands over the slider itself, so the callback
			// reads value, maxValue or wholeNumbers from it.
			s.onValueChanged.AddListener(v => onChange(s));
			return s;
		}
	}
}
