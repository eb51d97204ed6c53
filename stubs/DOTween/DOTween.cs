// Stand-in for DG.Tweening.DOTween (DOTween plugin): the tween manager. One ticker (Engine.AddTicker) advances every
// live tween each frame by Time.deltaTime; a tween whose target was destroyed is dropped; finished tweens are removed;
// Engine.Reset drops them all. An exception in a tween (its OnComplete...) kills that tween and goes to the engine.
using System;
using System.Collections.Generic;
using System.Runtime.ExceptionServices;
using DG.Tweening.Core;
using UnityEngine;

namespace DG.Tweening
{
    public static class DOTween
    {
        private static readonly List<Tween> tweens = new List<Tween>();
        private static bool registered;

        public static void Init()
        {
            if (registered) return;
            registered = true;
            Engine.AddTicker(Tick);
            Engine.OnReset += () => tweens.Clear();
        }

        public static Tweener To(DOSetter<float> setter, float startValue, float endValue, float duration)
        {
            return Add(new TweenerCore<float>(v => setter(v), (a, b, t) => a + (b - a) * t, startValue, endValue, duration));
        }

        public static Sequence Sequence()
        {
            return Add(new Sequence());
        }

        // Kills the (top-level) tweens whose target is targetOrId.
        public static void Kill(object targetOrId, bool complete = false)
        {
            foreach (var t in tweens.ToArray())
                if (t.active && !t.nested && ReferenceEquals(t.target, targetOrId)) t.Kill(complete);
        }

        internal static T Add<T>(T t) where T : Tween
        {
            Init();
            tweens.Add(t);
            return t;
        }

        private static void Tick()
        {
            Exception first = null;
            foreach (var t in tweens.ToArray())
            {
                if (!t.active || t.nested) continue;
                if (t.TargetDestroyed)
                {
                    t.active = false;
                    continue;
                }
                try
                {
                    if (t.Advance(Time.deltaTime)) t.active = false;
                }
                catch (Exception e)
                {
                    t.active = false;
                    if (first == null) first = e;
                    else try { Engine.Report(e); } catch (Exception) { }
                }
            }
            tweens.RemoveAll(t => !t.active || t.nested);
            if (first != null) ExceptionDispatchInfo.Capture(first).Throw();
        }
    }
}
