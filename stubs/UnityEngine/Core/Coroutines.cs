// Stand-in for Unity's coroutine scheduler and yield instructions (UnityEngine.Coroutine, YieldInstruction,
// WaitForSeconds, WaitForSecondsRealtime, WaitForEndOfFrame, CustomYieldInstruction,
// AsyncOperation, ResourceRequest) and MonoBehaviour.Invoke timers.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public class YieldInstruction { }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal float m_Seconds;
        public WaitForSeconds(float seconds) { m_Seconds = seconds; }
    }
    public sealed class WaitForEndOfFrame : YieldInstruction { }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current { get { return null; } }
        public bool MoveNext() { return keepWaiting; }
        public virtual void Reset() { }
    }
    public class WaitForSecondsRealtime : CustomYieldInstruction
    {
        double m_Until = -1;
        public float waitTime { get; set; }
        public WaitForSecondsRealtime(float time) { waitTime = time; }
        public override bool keepWaiting
        {
            get
            {
                if (m_Until < 0) m_Until = Time.s_Unscaled + waitTime;
                if (Time.s_Unscaled + 1e-5 < m_Until) return true;
                m_Until = -1;
                return false;
            }
        }
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour m_Owner;
        internal IEnumerator m_Root;
        internal string m_Method;
        internal readonly Stack<IEnumerator> m_Stack = new Stack<IEnumerator>();
        internal object m_Wait;
        internal int m_ResumeFrame;
        internal double m_Until;
        internal bool m_Done;
        internal Coroutine() { }
    }

    public class AsyncOperation : YieldInstruction
    {
        internal bool m_Done;
        internal float m_Progress;
        Action<AsyncOperation> m_Completed;
        public bool isDone { get { return m_Done; } }
        public float progress { get { return m_Progress; } }
        public bool allowSceneActivation { get; set; } = true;
        public int priority { get; set; }
        public event Action<AsyncOperation> completed
        {
            add { if (m_Done) value(this); else m_Completed += value; }
            remove { m_Completed -= value; }
        }
        internal void Complete()
        {
            m_Done = true;
            m_Progress = 1f;
            Action<AsyncOperation> c = m_Completed;
            m_Completed = null;
            if (c != null) c(this);
        }
    }
    public class ResourceRequest : AsyncOperation
    {
        internal Object m_Asset;
        public Object asset { get { return m_Asset; } }
    }

    internal static class Coroutines
    {
        static readonly List<Coroutine> s_All = new List<Coroutine>();
        sealed class InvokeEntry
        {
            public MonoBehaviour Owner;
            public string Method;
            public double Due;
            public float Repeat;
            public bool Cancelled;
        }
        static readonly List<InvokeEntry> s_Invokes = new List<InvokeEntry>();

        internal static void Clear() { s_All.Clear(); s_Invokes.Clear(); }
        internal static void Compact() { s_All.RemoveAll(c => c.m_Done); s_Invokes.RemoveAll(e => e.Cancelled); }

        internal static Coroutine Start(MonoBehaviour mb, IEnumerator routine, string method)
        {
            if (routine == null) { Debug.LogError("StartCoroutine: routine is null"); return null; }
            if (mb.m_Destroyed || mb.m_GameObject == null || mb.m_GameObject.m_IsAsset || !mb.m_GameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + mb.name + "' is inactive!");
                return null;
            }
            var c = new Coroutine { m_Owner = mb, m_Root = routine, m_Method = method };
            c.m_Stack.Push(routine);
            if (mb.m_Coroutines == null) mb.m_Coroutines = new List<Coroutine>();
            mb.m_Coroutines.Add(c);
            s_All.Add(c);
            Advance(c);
            return c;
        }
        internal static void Stop(MonoBehaviour mb, Predicate<Coroutine> which)
        {
            if (mb.m_Coroutines == null || mb.m_Coroutines.Count == 0) return;
            foreach (Coroutine c in mb.m_Coroutines.ToArray()) if (which == null || which(c)) Finish(c);
        }
        static void Finish(Coroutine c)
        {
            c.m_Done = true;
            c.m_Stack.Clear();
            if (c.m_Owner.m_Coroutines != null) c.m_Owner.m_Coroutines.Remove(c);
        }

        // runs the coroutine until its next wait (nested IEnumerators run inline, as Unity does)
        static void Advance(Coroutine c)
        {
            while (!c.m_Done)
            {
                IEnumerator top = c.m_Stack.Peek();
                bool more;
                try { more = top.MoveNext(); }
                catch (Exception e) { Engine.Report(e); Finish(c); return; }
                if (c.m_Done) return;
                if (!more)
                {
                    c.m_Stack.Pop();
                    if (c.m_Stack.Count == 0) { Finish(c); return; }
                    continue;
                }
                object y = top.Current;
                if (y is IEnumerator nested) { c.m_Stack.Push(nested); continue; }
                c.m_Wait = y;
                c.m_ResumeFrame = Time.s_Frame + 1;
                if (y is WaitForSeconds w) c.m_Until = Time.s_Time + w.m_Seconds;
                return;
            }
        }
        static bool Ready(Coroutine c)
        {
            object w = c.m_Wait;
            if (w is WaitForEndOfFrame) return false;
            if (w is Coroutine other) return other.m_Done;
            if (w is AsyncOperation op) return op.isDone;
            if (Time.s_Frame < c.m_ResumeFrame) return false;
            if (w is WaitForSeconds) return Time.s_Time + 1e-5 >= c.m_Until;
            return true;
        }
        static bool OwnerGone(Coroutine c)
        {
            if (c.m_Owner.m_Destroyed || !c.m_Owner.m_GameObject.activeInHierarchy) { Finish(c); return true; }
            return false;
        }
        internal static void RunNormal()
        {
            foreach (Coroutine c in s_All.ToArray())
                if (!c.m_Done && !OwnerGone(c) && Ready(c)) Advance(c);
        }
        internal static void RunEndOfFrame()
        {
            foreach (Coroutine c in s_All.ToArray())
                if (!c.m_Done && c.m_Wait is WaitForEndOfFrame && !OwnerGone(c)) { c.m_Wait = null; Advance(c); }
        }

        internal static void AddInvoke(MonoBehaviour mb, string method, float time, float repeat)
        {
            if (mb.m_Destroyed) return;
            s_Invokes.Add(new InvokeEntry { Owner = mb, Method = method, Due = Time.s_Time + time, Repeat = repeat });
        }
        internal static void CancelInvoke(MonoBehaviour mb, string method)
        {
            foreach (InvokeEntry e in s_Invokes) if (e.Owner == (object)mb && (method == null || e.Method == method)) e.Cancelled = true;
        }
        internal static bool IsInvoking(MonoBehaviour mb, string method)
        {
            foreach (InvokeEntry e in s_Invokes) if (!e.Cancelled && e.Owner == (object)mb && (method == null || e.Method == method)) return true;
            return false;
        }
        internal static void RunInvokes()
        {
            foreach (InvokeEntry e in s_Invokes.ToArray())
            {
                if (e.Cancelled) continue;
                if (e.Owner.m_Destroyed) { e.Cancelled = true; continue; }
                if (Time.s_Time + 1e-5 < e.Due) continue;
                if (e.Repeat > 0f) e.Due += e.Repeat; else e.Cancelled = true;
                MethodInfo m = Engine.FindMessage(e.Owner.GetType(), e.Method, null);
                if (m == null || m.GetParameters().Length != 0)
                {
                    Debug.LogError("Trying to Invoke method: " + e.Owner.GetType().Name + "." + e.Method + " couldn't be called.");
                    e.Cancelled = true;
                    continue;
                }
                Engine.Call(e.Owner, m);
            }
        }
    }
}
