// Stand-in for UnityEngine.Material (not the real engine): a shader and named color, float and texture properties as data.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Material : Object
    {
        class Prop { public string name; public Color color; public float value; public Texture texture; }

        public Shader shader;
        List<Prop> _props = new List<Prop>();
        internal Renderer _owner;

        public Material(Shader shader)
        {
            this.shader = shader;
            SetColor("_Color", Color.white);
        }

        public Material(Material source)
        {
            shader = source.shader;
            name = source.name;
            foreach (Prop p in source._props) _props.Add(new Prop { name = p.name, color = p.color, value = p.value, texture = p.texture });
        }

        Prop Get(string name, bool add)
        {
            Prop p = _props.Find(x => x.name == name);
            if (p == null && add) _props.Add(p = new Prop { name = name });
            return p;
        }

        public Color GetColor(string name) { Prop p = Get(name, false); return p == null ? Color.clear : p.color; }
        public void SetColor(string name, Color value) { Get(name, true).color = value; }
        public void SetFloat(string name, float value) { Get(name, true).value = value; }
        public Texture GetTexture(string name) { Prop p = Get(name, false); return p == null ? null : p.texture; }
        public void SetTexture(string name, Texture value) { Get(name, true).texture = value; }
    }

    public class Shader : Object
    {
        /// <summary>
        /// Any name gives a new Shader in this stub, while Unity's Shader.Find returns null for a
        /// shader it cannot find.
        /// </summary>
        public static Shader Find(string name) { return new Shader { name = name }; }
    }
}
