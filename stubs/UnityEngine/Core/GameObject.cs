// Stand-in for UnityEngine.GameObject (Unity engine): components, active state, tag/layer, Find, SendMessage.
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public enum SendMessageOptions { RequireReceiver = 0, DontRequireReceiver = 1 }

    public sealed class GameObject : Object
    {
        [NonSerialized] internal readonly List<Component> m_Components = new List<Component>();
        [NonSerialized] internal Transform m_Transform;
        [NonSerialized] internal bool m_ActiveSelf = true;
        [NonSerialized] internal bool m_DontDestroyOnLoad;
        [NonSerialized] string m_Tag = "Untagged";
        [NonSerialized] int m_Layer;

        public GameObject() : this("New Game Object") { }
        public GameObject(string name) : this(name, false, false) { }
        public GameObject(string name, params Type[] components)
            : this(name, false, components != null && Array.IndexOf(components, typeof(RectTransform)) >= 0)
        {
            if (components == null) return;
            foreach (Type t in components)
                if (t != typeof(Transform) && t != typeof(RectTransform)) AddComponent(t);
        }
        internal GameObject(string name, bool asset, bool rect)
        {
            m_Name = name;
            m_IsAsset = asset;
            m_Transform = rect ? new RectTransform() : new Transform();
            m_Transform.m_GameObject = this;
            m_Components.Add(m_Transform);
            if (!asset) Engine.Register(this);
        }

        public Transform transform { get { return m_Transform; } }
        public GameObject gameObject { get { return this; } }
        public bool activeSelf { get { return m_ActiveSelf; } }
        public bool activeInHierarchy
        {
            get
            {
                if (m_Destroyed) return false;
                for (Transform t = m_Transform; t != null; t = t.m_Parent)
                    if (!t.m_GameObject.m_ActiveSelf) return false;
                return true;
            }
        }
        public void SetActive(bool value)
        {
            if (m_ActiveSelf == value || m_Destroyed) return;
            m_ActiveSelf = value;
            Engine.Refresh(this);
        }
        public string tag { get { return m_Tag; } set { m_Tag = string.IsNullOrEmpty(value) ? "Untagged" : value; } }
        public int layer { get { return m_Layer; } set { m_Layer = value; } }
        public bool CompareTag(string tag) { return m_Tag == tag; }
        public Scene scene { get { return SceneManager.SceneOf(this); } }

        public T AddComponent<T>() where T : Component { return (T)Engine.AddComponent(this, typeof(T)); }
        public Component AddComponent(Type componentType) { return Engine.AddComponent(this, componentType); }

        public T GetComponent<T>()
        {
            foreach (Component c in m_Components) if (c is T x) return x;
            return default(T);
        }
        public Component GetComponent(Type type)
        {
            foreach (Component c in m_Components) if (type.IsInstanceOfType(c)) return c;
            return null;
        }
        public Component GetComponent(string type)
        {
            foreach (Component c in m_Components)
                for (Type t = c.GetType(); t != null; t = t.BaseType)
                    if (t.Name == type || t.FullName == type) return c;
            return null;
        }
        public T[] GetComponents<T>() { var l = new List<T>(); GetComponents(l); return l.ToArray(); }
        public void GetComponents<T>(List<T> results)
        {
            results.Clear();
            foreach (Component c in m_Components) if (c is T x) results.Add(x);
        }
        public Component[] GetComponents(Type type)
        {
            var l = new List<Component>();
            foreach (Component c in m_Components) if (type.IsInstanceOfType(c)) l.Add(c);
            return l.ToArray();
        }

        // depth-first over self and children; only active objects unless includeInactive
        internal static void Collect<T>(GameObject go, bool includeInactive, bool parentActive, List<T> into, bool first, Type type)
        {
            bool active = parentActive && go.m_ActiveSelf;
            if (active || includeInactive)
            {
                foreach (Component c in go.m_Components)
                {
                    if (type != null ? type.IsInstanceOfType(c) : c is T)
                    {
                        into.Add((T)(object)c);
                        if (first) return;
                    }
                }
            }
            foreach (Transform ch in go.m_Transform.m_Children.ToArray())
            {
                Collect(ch.m_GameObject, includeInactive, active, into, first, type);
                if (first && into.Count > 0) return;
            }
        }
        bool ParentActive { get { return m_Transform.m_Parent == null || m_Transform.m_Parent.m_GameObject.activeInHierarchy; } }

        public T GetComponentInChildren<T>() { return GetComponentInChildren<T>(false); }
        public T GetComponentInChildren<T>(bool includeInactive)
        {
            var l = new List<T>();
            Collect(this, includeInactive, ParentActive, l, true, null);
            return l.Count > 0 ? l[0] : default(T);
        }
        public Component GetComponentInChildren(Type type) { return GetComponentInChildren(type, false); }
        public Component GetComponentInChildren(Type type, bool includeInactive)
        {
            var l = new List<Component>();
            Collect(this, includeInactive, ParentActive, l, true, type);
            return l.Count > 0 ? l[0] : null;
        }
        public T[] GetComponentsInChildren<T>() { return GetComponentsInChildren<T>(false); }
        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            var l = new List<T>();
            Collect(this, includeInactive, ParentActive, l, false, null);
            return l.ToArray();
        }
        public void GetComponentsInChildren<T>(List<T> results) { GetComponentsInChildren(false, results); }
        public void GetComponentsInChildren<T>(bool includeInactive, List<T> results)
        {
            results.Clear();
            Collect(this, includeInactive, ParentActive, results, false, null);
        }
        public Component[] GetComponentsInChildren(Type type) { return GetComponentsInChildren(type, false); }
        public Component[] GetComponentsInChildren(Type type, bool includeInactive)
        {
            var l = new List<Component>();
            Collect(this, includeInactive, ParentActive, l, false, type);
            return l.ToArray();
        }
        public T GetComponentInParent<T>() { return GetComponentInParent<T>(false); }
        public T GetComponentInParent<T>(bool includeInactive)
        {
            for (Transform t = m_Transform; t != null; t = t.m_Parent)
            {
                if (!includeInactive && !t.m_GameObject.activeInHierarchy) continue;
                T c = t.m_GameObject.GetComponent<T>();
                if (c != null) return c;
            }
            return default(T);
        }
        public Component GetComponentInParent(Type type)
        {
            for (Transform t = m_Transform; t != null; t = t.m_Parent)
            {
                if (!t.m_GameObject.activeInHierarchy) continue;
                Component c = t.m_GameObject.GetComponent(type);
                if (c != null) return c;
            }
            return null;
        }

        public void SendMessage(string methodName) { SendMessage(methodName, null, SendMessageOptions.RequireReceiver); }
        public void SendMessage(string methodName, object value) { SendMessage(methodName, value, SendMessageOptions.RequireReceiver); }
        public void SendMessage(string methodName, SendMessageOptions options) { SendMessage(methodName, null, options); }
        public void SendMessage(string methodName, object value, SendMessageOptions options)
        {
            if (!Send(methodName, value) && options == SendMessageOptions.RequireReceiver)
                Debug.LogError("SendMessage " + methodName + " has no receiver!");
        }
        public void BroadcastMessage(string methodName) { BroadcastMessage(methodName, null, SendMessageOptions.RequireReceiver); }
        public void BroadcastMessage(string methodName, object parameter) { BroadcastMessage(methodName, parameter, SendMessageOptions.RequireReceiver); }
        public void BroadcastMessage(string methodName, SendMessageOptions options) { BroadcastMessage(methodName, null, options); }
        public void BroadcastMessage(string methodName, object parameter, SendMessageOptions options)
        {
            bool any = Broadcast(this, methodName, parameter);
            if (!any && options == SendMessageOptions.RequireReceiver) Debug.LogError("BroadcastMessage " + methodName + " has no receiver!");
        }
        static bool Broadcast(GameObject go, string methodName, object value)
        {
            if (!go.activeInHierarchy) return false;
            bool any = go.Send(methodName, value);
            foreach (Transform ch in go.m_Transform.m_Children.ToArray()) any |= Broadcast(ch.m_GameObject, methodName, value);
            return any;
        }
        internal bool Send(string methodName, object value)
        {
            bool any = false;
            foreach (Component c in m_Components.ToArray())
            {
                if (!(c is MonoBehaviour) || c.m_Destroyed) continue;
                MethodInfo m = Engine.FindMessage(c.GetType(), methodName, value);
                if (m == null) continue;
                any = true;
                var ps = m.GetParameters();
                Engine.Call(c, m, ps.Length == 0 ? null : new object[] { value });
            }
            return any;
        }

        public static GameObject Find(string name)
        {
            if (name == null) return null;
            if (name.IndexOf('/') < 0)
            {
                foreach (GameObject go in Engine.LiveObjects())
                    if (go.name == name && go.activeInHierarchy) return go;
                return null;
            }
            GameObject found = Engine.FindPath(name);
            return found != null && found.activeInHierarchy ? found : null;
        }
        public static GameObject FindWithTag(string tag) { return FindGameObjectWithTag(tag); }
        public static GameObject FindGameObjectWithTag(string tag)
        {
            foreach (GameObject go in Engine.LiveObjects())
                if (go.m_Tag == tag && go.activeInHierarchy) return go;
            return null;
        }
        public static GameObject[] FindGameObjectsWithTag(string tag)
        {
            var l = new List<GameObject>();
            foreach (GameObject go in Engine.LiveObjects())
                if (go.m_Tag == tag && go.activeInHierarchy) l.Add(go);
            return l.ToArray();
        }
    }
}
