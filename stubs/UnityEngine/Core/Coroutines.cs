// Stand-in for Unity's coroutine scheduler and yield instructions (UnityEngine.Coroutine, YieldInstruction,
// WaitForSeconds, WaitForEndOfFrame, AsyncOperation, ResourceRequest).
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class YieldInstruction { }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal float m_Seconds;
        public WaitForSeconds(float seconds) { m_Seconds = seconds; }
    }
    public sealed class WaitForEndOfFrame : YieldInstruction { }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour m_Owner;
        internal readonly Stack<IEnumerator> m_Stack = new Stack<IEnumerator>();
        internal object m_Wait;
        internal int m_ResumeFrame;
        internal double m_Until;
        internal bool m_Done;
        internal Coroutine() { }
    }

    /// <summary>
    /// Unity's AsyncOperation also has a completed event, allowSceneActivation and priority, which
    /// this stub lacks.
    /// </summary>
    public class AsyncOperation : YieldInstruction
    {
        internal bool m_Done;
        internal float m_Progress;
        public bool isDone { get { return m_Done; } }
        public float progress { get { return m_Progress; } }
        internal void Complete() { m_Done = true; m_Progress = 1f; }
    }
    public class ResourceRequest : AsyncOperation
    {
        internal Object m_Asset;
        public Object asset { get { return m_Asset; } }
    }

    internal static class Coroutines
    {
        static readonly List<Coroutine> s_All = new List<Coroutine>();

        internal static void Clear() { s_All.Clear(); }
        internal static void Compact() { s_All.RemoveAll(c => c.m_Done); }

        internal static Coroutine Start(MonoBehaviour mb, IEnumerator routine)
        {
            if (mb.m_Destroyed || mb.m_GameObject == null || mb.m_GameObject.m_IsAsset || !mb.m_GameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + mb.name + "' is inactive!");
                return null;
            }
            var c = new Coroutine { m_Owner = mb };
            c.m_Stack.Push(routine);
            s_All.Add(c);
            Advance(c);
            return c;
        }
        internal static void Stop(MonoBehaviour mb) { foreach (Coroutine c in s_All) if (ReferenceEquals(c.m_Owner, mb)) Finish(c); }
        static void Finish(Coroutine c)
        {
            c.m_Done = true;
            c.m_Stack.Clear();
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
            // Any other yielded value resumes on the next frame after Update, including Unity's
            // WaitForFixedUpdate, which Unity instead resumes after the next FixedUpdate.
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
    }
}
