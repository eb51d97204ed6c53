// Stand-in for UnityEngine.Component / Behaviour / MonoBehaviour (Unity engine): component base classes,
// enabled state, coroutines (run by Engine's player loop).
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Component : Object
    {
        [NonSerialized] internal GameObject m_GameObject;
        [NonSerialized] internal bool m_Awoken, m_Started, m_EnableCalled, m_StartQueued;
        [NonSerialized] internal Engine.TypeInfo m_Info;

        public GameObject gameObject { get { return m_GameObject; } }
        public Transform transform { get { return m_GameObject != null ? m_GameObject.m_Transform : null; } }
        public string tag { get { return m_GameObject.tag; } }
        public bool CompareTag(string tag) { return m_GameObject.CompareTag(tag); }
        internal override string GetName() { return m_GameObject != null ? m_GameObject.name : base.GetName(); }
        internal override void SetName(string value) { if (m_GameObject != null) m_GameObject.name = value; else base.SetName(value); }

        public T GetComponent<T>() { return m_GameObject.GetComponent<T>(); }
        public T[] GetComponents<T>() { return m_GameObject.GetComponents<T>(); }
        public T GetComponentInChildren<T>() { List<T> l = InChildren<T>(true); return l.Count > 0 ? l[0] : default(T); }
        public T[] GetComponentsInChildren<T>() { return InChildren<T>(false).ToArray(); }

        // depth-first over the active objects from this one down
        List<T> InChildren<T>(bool first)
        {
            var l = new List<T>();
            Transform p = m_GameObject.m_Transform.m_Parent;
            if (p == null || p.m_GameObject.activeInHierarchy) Collect(m_GameObject, l, first);
            return l;
        }
        static void Collect<T>(GameObject go, List<T> into, bool first)
        {
            if (!go.m_ActiveSelf) return;
            foreach (Component c in go.m_Components)
            {
                if (!(c is T x)) continue;
                into.Add(x);
                if (first) return;
            }
            foreach (Transform ch in go.m_Transform.m_Children.ToArray())
            {
                Collect(ch.m_GameObject, into, first);
                if (first && into.Count > 0) return;
            }
        }
    }

    public class Behaviour : Component
    {
        [NonSerialized] internal bool m_Disabled;

        public bool enabled
        {
            get { return !m_Disabled; }
            set
            {
                if (m_Disabled == !value) return;
                m_Disabled = !value;
                if (m_GameObject != null) Engine.RefreshComponent(this);
            }
        }
        public bool isActiveAndEnabled { get { return m_EnableCalled && !m_Destroyed; } }

        // Per-frame work of stand-in components: called every frame for enabled Behaviours on active objects,
        // after MonoBehaviour.Update and coroutines, before LateUpdate.
        protected internal virtual void EngineUpdate() { }
    }

    public class MonoBehaviour : Behaviour
    {
        public Coroutine StartCoroutine(IEnumerator routine) { return Coroutines.Start(this, routine); }
    }
}
