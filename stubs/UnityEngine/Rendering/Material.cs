// Stand-in for UnityEngine.Material and UnityEngine.Shader (Unity engine): a material stores the shader and the
// property values set on it; Shader.Find gives one shared Shader object per name. Nothing is compiled or drawn.
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class Shader : Object
    {
        static readonly Dictionary<string, Shader> s_Shaders = new Dictionary<string, Shader>();

        public int renderQueue = 2000;

        public static Shader Find(string name)
        {
            Shader s;
            // Unity's Shader.Find gives null for an unknown name, but this stub creates and caches
            // a Shader for any name.
            if (!s_Shaders.TryGetValue(name, out s) || s == null) s_Shaders[name] = s = new Shader { name = name };
            return s;
        }

        public static void WarmupAllShaders() { }
    }

    public class Material : Object
    {
        readonly Dictionary<string, object> _props = new Dictionary<string, object>();
        int _renderQueue = -1;

        public Shader shader;

        public Material() : this(Shader.Find("Standard")) { }

        public Material(Shader shader) { this.shader = shader; name = ""; }

        public Material(Material source)
        {
            name = source.name; shader = source.shader; _renderQueue = source._renderQueue;
            foreach (var kv in source._props) _props[kv.Key] = kv.Value;
        }

        // -1 (the default) means "the shader's queue", as in Unity.
        public int renderQueue
        {
            get { return _renderQueue >= 0 ? _renderQueue : (shader != null ? shader.renderQueue : 2000); }
            set { _renderQueue = value; }
        }

        public Color color { get { return GetColor("_Color"); } set { SetColor("_Color", value); } }
        public Texture mainTexture { get { return GetTexture("_MainTex"); } set { SetTexture("_MainTex", value); } }

        /// <summary>
        /// This is true only for properties set on this material, while Unity checks the shader's
        /// properties.
        /// </summary>
        public bool HasProperty(string name) { return _props.ContainsKey(name); }
        public void SetFloat(string name, float value) { _props[name] = value; }
        public float GetFloat(string name) { return Get(name, 0f); }
        public void SetColor(string name, Color value) { _props[name] = value; }
        public Color GetColor(string name) { return Get(name, Color.white); }
        public void SetTexture(string name, Texture value) { _props[name] = value; }
        public Texture GetTexture(string name) { return Get<Texture>(name, null); }
        public void SetTextureOffset(string name, Vector2 value) { _props[name + "_ST.offset"] = value; }
        public Vector2 GetTextureOffset(string name) { return Get(name + "_ST.offset", Vector2.zero); }

        T Get<T>(string name, T fallback)
        {
            object v;
            return _props.TryGetValue(name, out v) && v is T ? (T)v : fallback;
        }
    }
}
