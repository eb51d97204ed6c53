// Stand-in for UnityEngine.Resources, TextAsset and ScriptableObject (Unity engine): assets from data files under
// Engine.ResourcesRoot (<path>.json prefab, <path>.txt text), loaders registered by other stand-ins, blank placeholders.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text;

namespace UnityEngine
{
    public static class Resources
    {
        static readonly Dictionary<string, Object> s_Cache = new Dictionary<string, Object>();
        static readonly List<KeyValuePair<Type, Func<string, Object>>> s_Loaders = new List<KeyValuePair<Type, Func<string, Object>>>();
        static readonly string[] s_TextExtensions = { ".txt", ".bytes", ".csv", ".xml", ".html", ".htm", ".yaml", ".fnt" };

        internal static void RegisterLoader(Type t, Func<string, Object> f) { s_Loaders.Add(new KeyValuePair<Type, Func<string, Object>>(t, f)); }
        internal static void ClearCache() { s_Cache.Clear(); PrefabLoader.ClearCache(); }
        internal static void Forget(Object o)
        {
            var keys = new List<string>();
            foreach (var kv in s_Cache) if (ReferenceEquals(kv.Value, o)) keys.Add(kv.Key);
            foreach (string k in keys) s_Cache.Remove(k);
        }
        internal static void Cache(string path, Type type, Object o) { s_Cache[Normalize(path) + "|" + type.FullName] = o; }

        static string Normalize(string path) { return path.Replace('\\', '/').Trim().TrimStart('/'); }
        static string LastName(string path) { int i = path.LastIndexOf('/'); return i < 0 ? path : path.Substring(i + 1); }

        public static Object Load(string path) { return Load(path, typeof(Object)); }
        public static T Load<T>(string path) where T : Object { return Load(path, typeof(T)) as T; }
        public static Object Load(string path, Type systemTypeInstance)
        {
            if (path == null) return null;
            path = Normalize(path);
            Type type = systemTypeInstance ?? typeof(Object);
            string key = path + "|" + type.FullName;
            if (s_Cache.TryGetValue(key, out Object o) && !o.m_Destroyed) return o;
            o = LoadUncached(path, type);
            if (!ReferenceEquals(o, null)) s_Cache[key] = o;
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
            string json = Engine.ResourceFile(path, ".json");
            if (json != null)
            {
                if (type == typeof(Object) || type == typeof(GameObject)) return PrefabLoader.LoadFile(json, path);
                if (typeof(Component).IsAssignableFrom(type))
                {
                    var go = Load(path, typeof(GameObject)) as GameObject;
                    return go == null ? null : go.GetComponent(type);
                }
                if (type == typeof(TextAsset)) return new TextAsset(File.ReadAllText(json)) { name = LastName(path), m_IsAsset = true };
                if (typeof(ScriptableObject).IsAssignableFrom(type)) return PrefabLoader.LoadScriptable(json, path, type);
            }
            if (type == typeof(Object) || type == typeof(TextAsset))
            {
                foreach (string ext in s_TextExtensions)
                {
                    string f = Engine.ResourceFile(path, ext);
                    if (f != null) return new TextAsset(File.ReadAllText(f)) { name = LastName(path), m_IsAsset = true };
                }
            }
            if (Engine.Verbose) Engine.Log("[Resources] placeholder for " + path + " (" + type.Name + ")");
            return CreatePlaceholder(type, LastName(path));
        }

        // a blank asset of the asked type (an empty prefab GameObject for GameObject/Object, the root component for components)
        internal static Object CreatePlaceholder(Type type, string name)
        {
            if (type == null || type == typeof(Object) || type == typeof(GameObject)) return new GameObject(name, true, false);
            if (typeof(Component).IsAssignableFrom(type))
            {
                var go = new GameObject(name, true, false);
                Type ct = Concrete(type);
                return ct == null ? null : Engine.AddComponent(go, ct);
            }
            if (type == typeof(TextAsset)) return new TextAsset("") { name = name, m_IsAsset = true };
            Type t = Concrete(type);
            if (t == null) return null;
            var o = Construct(t) as Object;
            if (ReferenceEquals(o, null)) return null;
            o.name = name;
            o.m_IsAsset = true;
            return o;
        }
        static Type Concrete(Type type)
        {
            if (!type.IsAbstract && !type.IsInterface) return type;
            Type best = null;
            foreach (Type t in typeof(Object).Assembly.GetTypes())
                if (!t.IsAbstract && type.IsAssignableFrom(t) && !t.ContainsGenericParameters && (best == null || string.CompareOrdinal(t.FullName, best.FullName) < 0)) best = t;
            return best;
        }
        static object Construct(Type t)
        {
            const BindingFlags all = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
            if (t.GetConstructor(all, null, Type.EmptyTypes, null) != null) return Engine.NewInstance(t);
            ConstructorInfo best = null;
            foreach (ConstructorInfo c in t.GetConstructors(all)) if (best == null || c.GetParameters().Length < best.GetParameters().Length) best = c;
            if (best != null)
            {
                ParameterInfo[] ps = best.GetParameters();
                var args = new object[ps.Length];
                for (int i = 0; i < ps.Length; i++)
                {
                    Type pt = ps[i].ParameterType;
                    args[i] = pt == typeof(int) ? 2 : pt == typeof(float) ? 1f : pt == typeof(string) ? "" : pt.IsValueType ? Activator.CreateInstance(pt) : null;
                }
                try { return best.Invoke(args); } catch (Exception) { }
            }
            return Engine.NewInstance(t);
        }

        public static ResourceRequest LoadAsync(string path) { return LoadAsync(path, typeof(Object)); }
        public static ResourceRequest LoadAsync<T>(string path) where T : Object { return LoadAsync(path, typeof(T)); }
        public static ResourceRequest LoadAsync(string path, Type type)
        {
            var r = new ResourceRequest { m_Asset = Load(path, type) };
            r.Complete();
            return r;
        }
        public static Object[] LoadAll(string path) { return LoadAll(path, typeof(Object)); }
        public static T[] LoadAll<T>(string path) where T : Object
        {
            var l = new List<T>();
            foreach (Object o in LoadAll(path, typeof(T))) if (o is T t) l.Add(t);
            return l.ToArray();
        }
        public static Object[] LoadAll(string path, Type type)
        {
            var l = new List<Object>();
            string dir = Path.Combine(Engine.ResourcesRoot, Normalize(path ?? ""));
            if (Directory.Exists(dir))
            {
                var names = new SortedSet<string>(StringComparer.Ordinal);
                foreach (string f in Directory.GetFiles(dir)) names.Add(Path.GetFileNameWithoutExtension(f));
                foreach (string n in names)
                {
                    Object o = Load(Normalize(path ?? "") + "/" + n, type);
                    if (!ReferenceEquals(o, null) && type.IsInstanceOfType(o)) l.Add(o);
                }
            }
            return l.ToArray();
        }
        public static AsyncOperation UnloadUnusedAssets()
        {
            var op = new AsyncOperation();
            op.Complete();
            return op;
        }
        public static void UnloadAsset(Object assetToUnload) { if (!ReferenceEquals(assetToUnload, null)) Forget(assetToUnload); }
    }

    public class TextAsset : Object
    {
        readonly string m_Text;
        public TextAsset() : this("") { }
        public TextAsset(string text) { m_Text = text ?? ""; }
        public string text { get { return m_Text; } }
        public byte[] bytes { get { return Encoding.UTF8.GetBytes(m_Text); } }
        public override string ToString() { return m_Text; }
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject { return (T)CreateInstance(typeof(T)); }
        public static ScriptableObject CreateInstance(string className) { return CreateInstance(TypeResolver.Find(className)); }
        public static ScriptableObject CreateInstance(Type type)
        {
            if (type == null) return null;
            var so = (ScriptableObject)Engine.NewInstance(type);
            so.name = "";
            Awaken(so);
            return so;
        }
        internal static void Awaken(ScriptableObject so)
        {
            Engine.Call(so, Engine.FindMethod(so.GetType(), "Awake"));
            Engine.Call(so, Engine.FindMethod(so.GetType(), "OnEnable"));
        }
        public void SetDirty() { }
    }
}
