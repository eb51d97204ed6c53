// Stand-in for UnityEngine.Object (Unity engine): identity, "destroyed == null", Instantiate/Destroy/DontDestroyOnLoad/FindObjectOfType.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum HideFlags { HideAndDontSave = 61 }

    public class Object
    {
        static int s_NextId;
        [NonSerialized] int m_InstanceID;
        [NonSerialized] internal bool m_Destroyed;
        [NonSerialized] internal bool m_IsAsset;
        [NonSerialized] internal string m_Name;
        [NonSerialized] HideFlags m_HideFlags;

        public string name { get { return GetName(); } set { SetName(value); } }
        internal virtual string GetName() { return m_Name ?? ""; }
        internal virtual void SetName(string value) { m_Name = value; }
        public HideFlags hideFlags { get { return m_HideFlags; } set { m_HideFlags = value; } }

        public int GetInstanceID()
        {
            if (m_InstanceID == 0) m_InstanceID = ++s_NextId;
            return m_InstanceID;
        }

        public override int GetHashCode() { return GetInstanceID(); }
        public override bool Equals(object other)
        {
            if (other is Object o) return this == o;
            return other == null && m_Destroyed;
        }
        /// <summary>
        /// Gives the bare name; Unity's version adds the type in parentheses after it.
        /// </summary>
        public override string ToString() { return name; }

        static bool IsNull(Object o) { return ReferenceEquals(o, null) || o.m_Destroyed; }

        public static bool operator ==(Object a, Object b)
        {
            bool an = ReferenceEquals(a, null), bn = ReferenceEquals(b, null);
            if (an && bn) return true;
            if (bn) return a.m_Destroyed;
            if (an) return b.m_Destroyed;
            return ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) { return !(a == b); }
        public static implicit operator bool(Object o) { return !IsNull(o); }

        // Instantiate: Unity's serialize/deserialize copy (see Cloner).
        public static T Instantiate<T>(T original) where T : Object { return (T)Cloner.Instantiate(original, false, default(Vector3), default(Quaternion)); }
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object { return (T)Cloner.Instantiate(original, true, position, rotation); }

        public static void Destroy(Object obj) { Destroy(obj, 0f); }
        public static void Destroy(Object obj, float t) { if (Destroyable(obj)) Engine.ScheduleDestroy(obj, t); }
        public static void DestroyImmediate(Object obj) { if (Destroyable(obj)) Engine.DestroyNow(obj); }
        static bool Destroyable(Object obj)
        {
            if (IsNull(obj)) return false;
            if (Engine.IsAsset(obj)) { Debug.LogError("Destroying assets is not permitted to avoid data loss: " + obj.name); return false; }
            return true;
        }

        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject;
            if (go == null && target is Component c) go = c.gameObject;
            if (go == null) return;
            // Marks the root of whatever is passed; Unity applies this only to root GameObjects or
            // their components and warns for others.
            go.transform.root.gameObject.m_DontDestroyOnLoad = true;
        }

        public static Object FindObjectOfType(Type type)
        {
            foreach (Object o in Engine.FindLive(type)) return o;
            return null;
        }
        public static T[] FindObjectsOfType<T>() where T : Object { return (T[])FindObjectsOfType(typeof(T)); }
        public static Object[] FindObjectsOfType(Type type)
        {
            var list = new List<Object>(Engine.FindLive(type));
            var arr = (Object[])Array.CreateInstance(type, list.Count);
            list.CopyTo(arr);
            return arr;
        }
    }
}
