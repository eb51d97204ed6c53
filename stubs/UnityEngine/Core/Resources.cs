// Stand-in for UnityEngine.Resources, TextAsset and ScriptableObject (Unity engine): assets from data files under
// Engine.ResourcesRoot (<path>.json prefab, <path>.txt text, <path>.mat a blank material), loaders registered by
// other stand-ins, blank placeholders; LoadAsync is done at the start of the next frame, as in Unity.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
    public static class Resources
    {
        static readonly Dictionary<string, Object> s_Cache = new Dictionary<string, Object>();
        static readonly List<KeyValuePair<Type, Func<string, Object>>> s_Loaders = new List<KeyValuePair<Type, Func<string, Object>>>();

        internal static void RegisterLoader(Type t, Func<string, Object> f) { s_Loaders.Add(new KeyValuePair<Type, Func<string, Object>>(t, f)); }
        internal static void ClearCache() { s_Cache.Clear(); s_Loading.Clear(); }
        static readonly List<ResourceRequest> s_Loading = new List<ResourceRequest>();

        // called by Engine.Step at the start of a frame
        internal static void ProcessPending()
        {
            foreach (ResourceRequest r in s_Loading) r.Complete();
            s_Loading.Clear();
        }
        internal static void Forget(Object o)
        {
            var keys = new List<string>();
            foreach (var kv in s_Cache) if (ReferenceEquals(kv.Value, o)) keys.Add(kv.Key);
            foreach (string k in keys) s_Cache.Remove(k);
        }
        internal static void Cache(string path, Type type, Object o) { s_Cache[path + "|" + type.FullName] = o; }

        static string Normalize(string path) { return path.Replace('\\', '/').Trim().TrimStart('/'); }
        internal static string LastName(string path) { int i = path.LastIndexOf('/'); return i < 0 ? path : path.Substring(i + 1); }

        public static Object Load(string path) { return Load(path, typeof(Object)); }
        public static T Load<T>(string path) where T : Object { return Load(path, typeof(T)) as T; }
        public static Object Load(string path, Type systemTypeInstance)
        {
            path = Normalize(path);
            if (typeof(Component).IsAssignableFrom(systemTypeInstance))   // that component of the prefab, as Unity answers
                return ((GameObject)Load(path, typeof(GameObject))).GetComponent(systemTypeInstance);
            if (s_Cache.TryGetValue(path + "|" + systemTypeInstance.FullName, out Object o) && !o.m_Destroyed) return o;
            o = LoadUncached(path, systemTypeInstance);
            Cache(path, systemTypeInstance, o);
            return o;
        }

        static Object LoadUncached(string path, Type type)
        {
            if (type != typeof(Object))
            {
                for (int i = s_Loaders.Count - 1; i >= 0; i--)
                {
                    if (!s_Loaders[i].Key.IsAssignableFrom(type)) continue;
                    Object r = s_Loaders[i].Value(path);
                    if (!ReferenceEquals(r, null)) { r.m_IsAsset = true; if (string.IsNullOrEmpty(r.m_Name)) r.name = LastName(path); return r; }
                }
            }
            bool prefab = type == typeof(Object) || type == typeof(GameObject);
            string json = prefab ? Engine.ResourceFile(path, ".json") : null;
            if (json != null) return PrefabLoader.LoadFile(json, path);
            string txt = type == typeof(Object) || type == typeof(TextAsset) ? Engine.ResourceFile(path, ".txt") : null;
            if (txt != null) return new TextAsset(File.ReadAllText(txt)) { name = LastName(path), m_IsAsset = true };
            if (type == typeof(Object) && Engine.ResourceFile(path, ".mat") != null) return new Material { name = LastName(path), m_IsAsset = true };
            // no file: a blank asset of the asked type (an empty prefab GameObject for GameObject/Object; a texture for
            // an untyped load from the art folders, which hold only textures)
            if (type == typeof(Object) && (path.StartsWith("Portraits/") || path.StartsWith("UI/"))) type = typeof(Texture);
            else if (prefab) return new GameObject(LastName(path), true, false);
            // Unity's Resources.Load gives null when nothing is found at the path; here a named
            // blank asset comes back instead.
            var o = (Object)Engine.NewInstance(type);
            o.name = LastName(path);
            o.m_IsAsset = true;
            return o;
        }

        public static ResourceRequest LoadAsync(string path)
        {
            var r = new ResourceRequest { m_Asset = Load(path) };
            s_Loading.Add(r);
            return r;
        }
        public static AsyncOperation UnloadUnusedAssets()
        {
            // Completes at once and unloads nothing; Unity frees unreferenced assets before the
            // operation finishes.
            var op = new AsyncOperation();
            op.Complete();
            return op;
        }
    }

    public class TextAsset : Object
    {
        readonly string m_Text;
        internal TextAsset() : this("") { }    // the blank placeholder
        internal TextAsset(string text) { m_Text = text; }
        public string text { get { return m_Text; } }
        public override string ToString() { return m_Text; }
    }

    public class ScriptableObject : Object
    {
        internal static void Awaken(ScriptableObject so)
        {
            Engine.Call(so, Engine.FindMethod(so.GetType(), "Awake"));
            Engine.Call(so, Engine.FindMethod(so.GetType(), "OnEnable"));
        }
    }
}
