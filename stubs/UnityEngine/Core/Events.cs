// Stand-in for UnityEngine.Events (Unity engine): UnityAction delegates and UnityEvent / UnityEvent<T0..T3> with
// runtime listeners plus persistent calls (from prefab data: target object, component type, method, optional argument).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);
    public delegate void UnityAction<T0, T1, T2>(T0 arg0, T1 arg1, T2 arg2);
    public delegate void UnityAction<T0, T1, T2, T3>(T0 arg0, T1 arg1, T2 arg2, T3 arg3);

    [Serializable]
    public class PersistentCall
    {
        public Object target;           // GameObject or component the call goes to
        public string typeName;         // component type on the target GameObject ("GameObject" or null: the target itself)
        public string methodName;
        public object argument;         // null: no fixed argument (the event's own arguments are passed if the method takes them)
    }

    [Serializable]
    public abstract class UnityEventBase
    {
        [SerializeField] internal List<PersistentCall> m_PersistentCalls = new List<PersistentCall>();

        public int GetPersistentEventCount() { return m_PersistentCalls.Count; }
        public string GetPersistentMethodName(int index) { return m_PersistentCalls[index].methodName; }
        public Object GetPersistentTarget(int index) { return m_PersistentCalls[index].target; }
        public void AddPersistentCall(Object target, string typeName, string methodName, object argument)
        {
            m_PersistentCalls.Add(new PersistentCall { target = target, typeName = typeName, methodName = methodName, argument = argument });
        }
        public abstract void RemoveAllListeners();
        public override string ToString() { return base.ToString() + " " + GetType().FullName; }

        protected void InvokePersistent(object[] args)
        {
            foreach (PersistentCall call in m_PersistentCalls.ToArray())
            {
                if (call.target == null || string.IsNullOrEmpty(call.methodName)) continue;
                object target = call.target;
                if (!string.IsNullOrEmpty(call.typeName) && call.typeName != "GameObject" && call.typeName != "UnityEngine.GameObject")
                {
                    GameObject go = call.target as GameObject ?? (call.target as Component)?.gameObject;
                    Type t = TypeResolver.Find(call.typeName);
                    target = go == null ? null : t != null ? (object)go.GetComponent(t) : go.GetComponent(call.typeName);
                    if (target == null || (target is Object o && o == null))
                    {
                        Debug.LogWarning("UnityEvent: no " + call.typeName + " on " + call.target.name + " for " + call.methodName);
                        continue;
                    }
                }
                Invoke(target, call, args);
            }
        }
        static void Invoke(object target, PersistentCall call, object[] args)
        {
            MethodInfo zero = null, fixedArg = null, dynamic = null;
            for (Type t = target.GetType(); t != null; t = t.BaseType)
            {
                foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (m.Name != call.methodName || m.IsGenericMethodDefinition) continue;
                    ParameterInfo[] ps = m.GetParameters();
                    if (ps.Length == 0) zero = zero ?? m;
                    else if (ps.Length == 1 && fixedArg == null) fixedArg = m;
                    if (ps.Length == args.Length && ps.Length > 0 && dynamic == null)
                    {
                        bool ok = true;
                        for (int i = 0; i < ps.Length; i++) ok &= args[i] == null ? !ps[i].ParameterType.IsValueType : ps[i].ParameterType.IsInstanceOfType(args[i]);
                        if (ok) dynamic = m;
                    }
                }
            }
            MethodInfo method; object[] pass;
            if (call.argument != null && fixedArg != null) { method = fixedArg; pass = new[] { ConvertArg(call.argument, fixedArg.GetParameters()[0].ParameterType) }; }
            else if (dynamic != null) { method = dynamic; pass = args; }
            else if (zero != null) { method = zero; pass = null; }
            else if (fixedArg != null) { method = fixedArg; Type pt = fixedArg.GetParameters()[0].ParameterType; pass = new[] { pt.IsValueType ? Activator.CreateInstance(pt) : null }; }
            else { Debug.LogWarning("UnityEvent: no method " + call.methodName + " on " + target.GetType().Name); return; }
            try { method.Invoke(target, pass); }
            catch (TargetInvocationException e) { System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException ?? e).Throw(); }
        }
        internal static object ConvertArg(object arg, Type t)
        {
            if (arg == null || t.IsInstanceOfType(arg)) return arg;
            if (arg is GameObject go && typeof(Component).IsAssignableFrom(t)) return go.GetComponent(t);
            if (arg is Component c && t == typeof(GameObject)) return c.gameObject;
            if (t.IsEnum) return arg is string s ? Enum.Parse(t, s, true) : Enum.ToObject(t, Convert.ToInt64(arg, CultureInfo.InvariantCulture));
            if (t == typeof(string)) return Convert.ToString(arg, CultureInfo.InvariantCulture);
            try { return Convert.ChangeType(arg, t, CultureInfo.InvariantCulture); }
            catch (Exception) { return t.IsValueType ? Activator.CreateInstance(t) : null; }
        }
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        [NonSerialized] List<UnityAction> m_Calls = new List<UnityAction>();
        List<UnityAction> Calls { get { return m_Calls ?? (m_Calls = new List<UnityAction>()); } }
        public void AddListener(UnityAction call) { Calls.Add(call); }
        public void RemoveListener(UnityAction call) { Calls.Remove(call); }
        public override void RemoveAllListeners() { Calls.Clear(); }
        public void Invoke()
        {
            InvokePersistent(new object[0]);
            foreach (UnityAction a in Calls.ToArray()) a();
        }
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        [NonSerialized] List<UnityAction<T0>> m_Calls = new List<UnityAction<T0>>();
        List<UnityAction<T0>> Calls { get { return m_Calls ?? (m_Calls = new List<UnityAction<T0>>()); } }
        public void AddListener(UnityAction<T0> call) { Calls.Add(call); }
        public void RemoveListener(UnityAction<T0> call) { Calls.Remove(call); }
        public override void RemoveAllListeners() { Calls.Clear(); }
        public void Invoke(T0 arg0)
        {
            InvokePersistent(new object[] { arg0 });
            foreach (UnityAction<T0> a in Calls.ToArray()) a(arg0);
        }
    }

    [Serializable]
    public class UnityEvent<T0, T1> : UnityEventBase
    {
        [NonSerialized] List<UnityAction<T0, T1>> m_Calls = new List<UnityAction<T0, T1>>();
        List<UnityAction<T0, T1>> Calls { get { return m_Calls ?? (m_Calls = new List<UnityAction<T0, T1>>()); } }
        public void AddListener(UnityAction<T0, T1> call) { Calls.Add(call); }
        public void RemoveListener(UnityAction<T0, T1> call) { Calls.Remove(call); }
        public override void RemoveAllListeners() { Calls.Clear(); }
        public void Invoke(T0 arg0, T1 arg1)
        {
            InvokePersistent(new object[] { arg0, arg1 });
            foreach (UnityAction<T0, T1> a in Calls.ToArray()) a(arg0, arg1);
        }
    }

    [Serializable]
    public class UnityEvent<T0, T1, T2> : UnityEventBase
    {
        [NonSerialized] List<UnityAction<T0, T1, T2>> m_Calls = new List<UnityAction<T0, T1, T2>>();
        List<UnityAction<T0, T1, T2>> Calls { get { return m_Calls ?? (m_Calls = new List<UnityAction<T0, T1, T2>>()); } }
        public void AddListener(UnityAction<T0, T1, T2> call) { Calls.Add(call); }
        public void RemoveListener(UnityAction<T0, T1, T2> call) { Calls.Remove(call); }
        public override void RemoveAllListeners() { Calls.Clear(); }
        public void Invoke(T0 arg0, T1 arg1, T2 arg2)
        {
            InvokePersistent(new object[] { arg0, arg1, arg2 });
            foreach (UnityAction<T0, T1, T2> a in Calls.ToArray()) a(arg0, arg1, arg2);
        }
    }

    [Serializable]
    public class UnityEvent<T0, T1, T2, T3> : UnityEventBase
    {
        [NonSerialized] List<UnityAction<T0, T1, T2, T3>> m_Calls = new List<UnityAction<T0, T1, T2, T3>>();
        List<UnityAction<T0, T1, T2, T3>> Calls { get { return m_Calls ?? (m_Calls = new List<UnityAction<T0, T1, T2, T3>>()); } }
        public void AddListener(UnityAction<T0, T1, T2, T3> call) { Calls.Add(call); }
        public void RemoveListener(UnityAction<T0, T1, T2, T3> call) { Calls.Remove(call); }
        public override void RemoveAllListeners() { Calls.Clear(); }
        public void Invoke(T0 arg0, T1 arg1, T2 arg2, T3 arg3)
        {
            InvokePersistent(new object[] { arg0, arg1, arg2, arg3 });
            foreach (UnityAction<T0, T1, T2, T3> a in Calls.ToArray()) a(arg0, arg1, arg2, arg3);
        }
    }
}
