// Stand-in for UnityEngine.GameObject (Unity engine): components, active state, tag/layer.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        [NonSerialized] internal readonly List<Component> m_Components = new List<Component>();
        [NonSerialized] internal Transform m_Transform;
        [NonSerialized] internal bool m_ActiveSelf = true;
        [NonSerialized] internal bool m_DontDestroyOnLoad;
        [NonSerialized] string m_Tag = "Untagged";
        [NonSerialized] int m_Layer;

        public GameObject(string name) : this(name, false, false) { }
        public GameObject(string name, params Type[] components) : this(name, false, Array.IndexOf(components, typeof(RectTransform)) >= 0)
        {
            foreach (Type t in components) AddComponent(t);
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
        /// <summary>
        /// Any string is kept as the tag here, and null or empty becomes Untagged; Unity accepts
        /// only tags defined in the project and reports an error for others.
        /// </summary>
        public string tag { get { return m_Tag; } set { m_Tag = string.IsNullOrEmpty(value) ? "Untagged" : value; } }
        /// <summary>
        /// Any int is stored here; Unity only accepts layers 0 to 31.
        /// </summary>
        public int layer { get { return m_Layer; } set { m_Layer = value; } }
        public bool CompareTag(string tag) { return m_Tag == tag; }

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
        public T[] GetComponents<T>()
        {
            var l = new List<T>();
            foreach (Component c in m_Components) if (c is T x) l.Add(x);
            return l.ToArray();
        }
    }
}
