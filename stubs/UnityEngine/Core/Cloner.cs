// Stand-in for Unity's Instantiate (Unity engine internals): a serialize/deserialize copy. New instances (field
// initializers run), serialized fields deep-copied, references into the copied hierarchy remapped to the copies.
// Serialized = game fields that are public (not [NonSerialized]) or [SerializeField] of a Unity-serializable type;
// for stand-in types (this assembly) every instance field that is not [NonSerialized] and not a delegate.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    internal static class Cloner
    {
        static readonly Assembly s_Stubs = typeof(Object).Assembly;
        static readonly object Skip = new object();
        static readonly Dictionary<Type, FieldInfo[]> s_Fields = new Dictionary<Type, FieldInfo[]>();
        static readonly Dictionary<Type, bool> s_Deep = new Dictionary<Type, bool>();

        internal static bool IsStub(Type t) { return t.Assembly == s_Stubs; }
        internal static bool IsCore(Type t)
        {
            return t == typeof(Object) || t == typeof(Component) || t == typeof(Behaviour) || t == typeof(MonoBehaviour) ||
                   t == typeof(Transform) || t == typeof(RectTransform) || t == typeof(GameObject) || t == typeof(ScriptableObject) || t == typeof(object);
        }

        internal static bool Marked(Type t) { return t.IsDefined(typeof(SerializableAttribute), false); }
        static bool IsSystem(Type t) { return t.Assembly == typeof(object).Assembly || (t.Namespace != null && t.Namespace.StartsWith("System", StringComparison.Ordinal)); }

        static bool UnitySerializable(Type t)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || t == typeof(decimal)) return true;
            if (typeof(Object).IsAssignableFrom(t)) return true;
            if (typeof(Delegate).IsAssignableFrom(t) || t.IsPointer) return false;
            if (t.IsArray) return t.GetArrayRank() == 1 && UnitySerializable(t.GetElementType());
            // Nested containers such as List<int[]> or int[][] pass this check, so their fields
            // are copied; Unity does not serialize nested arrays or lists, and there such a field
            // keeps its initializer's value in the copy.
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return UnitySerializable(t.GetGenericArguments()[0]);
            if (IsStub(t)) return !t.IsInterface;
            if (IsSystem(t)) return false;
            if (t.IsInterface || t.IsAbstract || t.ContainsGenericParameters) return false;
            return Marked(t);
        }

        // the fields a copy carries, from the most derived type down to (not including) the core base classes
        internal static FieldInfo[] CopyFields(Type type)
        {
            if (s_Fields.TryGetValue(type, out FieldInfo[] r)) return r;
            var l = new List<FieldInfo>();
            for (Type x = type; x != null && !IsCore(x); x = x.BaseType)
            {
                foreach (FieldInfo f in x.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsLiteral || f.IsDefined(typeof(NonSerializedAttribute), false) || typeof(Delegate).IsAssignableFrom(f.FieldType)) continue;
                    if (!IsStub(x) && (!(f.IsPublic || f.IsDefined(typeof(SerializeField), true)) || f.IsInitOnly || !UnitySerializable(f.FieldType))) continue;
                    l.Add(f);
                }
            }
            return s_Fields[type] = l.ToArray();
        }

        static bool NeedsDeep(Type t)
        {
            if (t.IsPrimitive || t.IsEnum) return false;
            if (!t.IsValueType) return true;
            if (s_Deep.TryGetValue(t, out bool d)) return d;
            s_Deep[t] = true;
            d = false;
            foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                if (f.FieldType != t && NeedsDeep(f.FieldType)) { d = true; break; }
            return s_Deep[t] = d;
        }

        static object CopyValue(object v, Dictionary<object, object> memo)
        {
            // A null stays null in the copy, while Unity's serializer gives a null field of a
            // [Serializable] class type a new default instance.
            if (v == null) return null;
            if (v is Object o) return memo.TryGetValue(o, out object m) ? m : o;
            Type t = v.GetType();
            if (t.IsPrimitive || t.IsEnum || v is string || v is decimal) return v;
            if (v is Delegate) return Skip;
            if (t.IsValueType)
            {
                if (!NeedsDeep(t)) return v;
                object box = RuntimeHelpers.GetUninitializedObject(t);
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                {
                    object c = CopyValue(f.GetValue(v), memo);
                    f.SetValue(box, c == Skip ? null : c);
                }
                return box;
            }
            // The memo lets two fields that share one object share one copy, and lets cycles
            // close; Unity stores plain [Serializable] classes by value, so there shared instances
            // turn into separate copies.
            if (memo.TryGetValue(v, out object done)) return done;
            if (v is Array a)
            {
                if (a.Rank != 1) return a.Clone();
                Array na = Array.CreateInstance(t.GetElementType(), a.Length);
                memo[v] = na;
                for (int i = 0; i < a.Length; i++) { object c = CopyValue(a.GetValue(i), memo); na.SetValue(c == Skip ? null : c, i); }
                return na;
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                var src = (IList)v;
                var nl = (IList)Activator.CreateInstance(t, src.Count);
                memo[v] = nl;
                foreach (object e in src) { object c = CopyValue(e, memo); nl.Add(c == Skip ? null : c); }
                return nl;
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(Dictionary<,>))
            {
                var nd = (IDictionary)Activator.CreateInstance(t);
                memo[v] = nd;
                foreach (DictionaryEntry e in (IDictionary)v)
                {
                    object k = CopyValue(e.Key, memo), c = CopyValue(e.Value, memo);
                    if (k != Skip && k != null) nd[k] = c == Skip ? null : c;
                }
                return nd;
            }
            if (IsSystem(t)) return v;
            if (!IsStub(t) && !Marked(t)) return Skip;
            object n = Engine.NewInstance(t);
            memo[v] = n;
            CopyInto(v, n, memo);
            return n;
        }

        static void CopyInto(object src, object dst, Dictionary<object, object> memo)
        {
            foreach (FieldInfo f in CopyFields(src.GetType()))
            {
                object c = CopyValue(f.GetValue(src), memo);
                if (c != Skip) f.SetValue(dst, c);
            }
        }

        // ---- hierarchies ----
        static GameObject CloneTree(GameObject src, bool asset, Dictionary<object, object> memo, List<KeyValuePair<Component, Component>> pairs)
        {
            Transform st = src.m_Transform;
            var go = new GameObject(src.m_Name, asset, st is RectTransform);
            Transform t = go.m_Transform;
            memo[src] = go;
            memo[st] = t;
            go.m_ActiveSelf = src.m_ActiveSelf;
            go.tag = src.tag;
            go.layer = src.layer;
            go.hideFlags = src.hideFlags;
            t.m_LocalPosition = st.m_LocalPosition; t.m_LocalRotation = st.m_LocalRotation; t.m_LocalScale = st.m_LocalScale;
            if (st is RectTransform sr) ((RectTransform)t).m_SizeDelta = sr.m_SizeDelta;
            foreach (Component c in src.m_Components)
            {
                if (c is Transform || c.m_Destroyed) continue;
                Component nc = Engine.CreateComponent(go, c.GetType());
                memo[c] = nc;
                pairs.Add(new KeyValuePair<Component, Component>(c, nc));
            }
            foreach (Transform ch in st.m_Children)
            {
                GameObject cc = CloneTree(ch.m_GameObject, asset, memo, pairs);
                cc.m_Transform.SetParent(t, false);
            }
            return go;
        }
        static GameObject CopyHierarchy(GameObject src, bool asset, Dictionary<object, object> memo)
        {
            var pairs = new List<KeyValuePair<Component, Component>>();
            GameObject root = CloneTree(src, asset, memo, pairs);
            foreach (var p in pairs)
            {
                if (p.Key is Behaviour sb) ((Behaviour)p.Value).m_Disabled = sb.m_Disabled;
                CopyInto(p.Key, p.Value, memo);
            }
            return root;
        }

        // an asset copy of a prefab (a prefab instance inside another prefab's data)
        internal static GameObject CloneAsset(GameObject src)
        {
            return CopyHierarchy(src, true, new Dictionary<object, object>(ReferenceEqualityComparer.Instance));
        }

        internal static Object Instantiate(Object original, bool setPose, Vector3 pos, Quaternion rot)
        {
            if (original == null) throw new ArgumentException("The Object you want to instantiate is null.");
            var memo = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            GameObject srcGo = original as GameObject ?? (original as Component)?.m_GameObject;
            if (srcGo == null)
            {
                var n = (Object)Engine.NewInstance(original.GetType());
                memo[original] = n;
                CopyInto(original, n, memo);
                n.m_Name = original.name + "(Clone)";
                if (n is ScriptableObject so) ScriptableObject.Awaken(so);
                return n;
            }
            Engine.BeginDefer();
            try
            {
                GameObject root = CopyHierarchy(srcGo, false, memo);
                root.m_Name = srcGo.m_Name + "(Clone)";
                Transform rt = root.m_Transform, st = srcGo.m_Transform;
                if (setPose) { rt.position = pos; rt.rotation = rot; }
                else if (st.m_Parent != null) { rt.rotation = st.rotation; rt.position = st.position; rt.localScale = st.lossyScale; }
                Engine.Refresh(root);
                return original is GameObject ? root : (Object)memo[original];
            }
            finally { Engine.EndDefer(); }
        }
    }
}
