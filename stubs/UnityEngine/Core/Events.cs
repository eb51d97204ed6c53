// Stand-in for UnityEngine.Events (Unity engine): UnityAction delegates and UnityEvent / UnityEvent<T0> / UnityEvent<T0, T1>
// with runtime listeners plus persistent calls (from prefab data: the target component, its method and the argument).
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.ExceptionServices;

namespace UnityEngine.Events
{
    public delegate void UnityAction<T0>(T0 arg0);
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);

    [Serializable]
    public class PersistentCall
    {
        public Object target;
        public string methodName;
        public string arg;      // the argument of a handler that takes one (else the event's own value is passed)
    }

    [Serializable]
    public abstract class UnityEventBase
    {
        [SerializeField] internal List<PersistentCall> m_PersistentCalls = new List<PersistentCall>();

        // each call goes to the target's method of that name, with the call's argument or the event's value if it takes one
        protected void InvokePersistent(params object[] values)
        {
            foreach (PersistentCall call in m_PersistentCalls.ToArray())
            {
                if (call.target == null) continue;
                int n = call.arg != null || values.Length > 0 ? 1 : 0;
                MethodInfo m = FindHandler(call.target.GetType(), call.methodName, n) ?? FindHandler(call.target.GetType(), call.methodName, 1 - n);
                if (m == null) { Debug.LogWarning("UnityEvent: no method " + call.methodName + " on " + call.target.GetType().Name); continue; }
                Type p = m.GetParameters().Length == 1 ? m.GetParameters()[0].ParameterType : null;
                object[] args = p == null ? null : new[] { call.arg == null ? (values.Length > 0 ? values[0] : null)
                    : p.IsEnum ? Enum.Parse(p, call.arg) : Convert.ChangeType(call.arg, p, System.Globalization.CultureInfo.InvariantCulture) };
                try { m.Invoke(call.target, args); }
                catch (TargetInvocationException e) { ExceptionDispatchInfo.Capture(e.InnerException).Throw(); }
            }
        }
        static MethodInfo FindHandler(Type t, string name, int parameters)
        {
            for (; t != null && t != typeof(Object); t = t.BaseType)
                foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (m.Name == name && m.GetParameters().Length == parameters && !m.IsGenericMethodDefinition) return m;
            return null;
        }
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        /// <summary>
        /// Unity's UnityEvent also takes runtime UnityAction listeners through AddListener and
        /// RemoveListener. Here it runs only persistent calls.
        /// </summary>
        public void Invoke() { InvokePersistent(); }
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        [NonSerialized] readonly List<UnityAction<T0>> m_Calls = new List<UnityAction<T0>>();
        /// <summary>
        /// Unity's UnityEvent&lt;T0&gt; also has RemoveListener, which this stub lacks. Only
        /// RemoveAllListeners drops listeners here.
        /// </summary>
        public void AddListener(UnityAction<T0> call) { m_Calls.Add(call); }
        public void RemoveAllListeners() { m_Calls.Clear(); }
        public void Invoke(T0 arg0)
        {
            InvokePersistent(arg0);
            foreach (UnityAction<T0> a in m_Calls.ToArray()) a(arg0);
        }
    }

    [Serializable]
    public class UnityEvent<T0, T1> : UnityEventBase
    {
        [NonSerialized] readonly List<UnityAction<T0, T1>> m_Calls = new List<UnityAction<T0, T1>>();
        public void AddListener(UnityAction<T0, T1> call) { m_Calls.Add(call); }
        public void Invoke(T0 arg0, T1 arg1)
        {
            // Persistent calls get neither of the event's values here, so a one-argument handler
            // gets call.arg or null. Unity passes both values to a handler taking (T0, T1).
            InvokePersistent();
            foreach (UnityAction<T0, T1> a in m_Calls.ToArray()) a(arg0, arg1);
        }
    }
}
