// Stand-in for DG.Tweening Tween / Tweener / Sequence (DOTween plugin): tweens that really run, moved each frame by
// DOTween's ticker along their ease; delay, loops, OnComplete (once, at the end), Kill, sequences of tweens.
using System;
using System.Collections.Generic;

namespace DG.Tweening.Core
{
    public delegate void DOSetter<in T>(T pNewValue);
}

namespace DG.Tweening.Plugins
{
    // The game imports this namespace but uses none of its types.
    public static class PluginsNamespace
    {
    }
}

namespace DG.Tweening
{
    public delegate void TweenCallback();

    public abstract class Tween
    {
        internal object target;
        internal Ease ease = Ease.OutQuad;
        internal float delay, duration, delayElapsed, position;
        internal int loops = 1, appliedLoop = -1;
        internal TweenCallback onComplete;
        internal bool active = true, started, completed, nested;

        internal float FullDuration
        {
            get { return loops < 0 ? float.PositiveInfinity : duration * loops; }
        }

        /// <summary>
        /// Without pause in this stub, this is false only once killed or completed; in DOTween a
        /// paused tween also gives false.
        /// </summary>
        public bool IsPlaying()
        {
            return active && !completed;
        }

        // Stops the tween; with complete the value first jumps to its end and OnComplete fires.
        public void Kill(bool complete = false)
        {
            if (!active) return;
            if (complete && !completed)
            {
                if (loops < 0) loops = duration > 0f ? (int)(position / duration) + 1 : 1;
                Goto(FullDuration);
            }
            active = false;
        }

        // Top-level step: the delay first, then the time along the loops. True once finished.
        internal bool Advance(float dt)
        {
            if (delayElapsed < delay)
            {
                delayElapsed += dt;
                if (delayElapsed < delay) return false;
                dt = delayElapsed - delay;
            }
            return Goto(position + dt);
        }

        // p: time since the end of the delay.
        internal bool Goto(float p)
        {
            if (!started)
            {
                started = true;
                Startup();
            }
            if (p > FullDuration) p = FullDuration;
            position = p;
            int loop = 0;
            float t = duration;
            if (duration > 0f)
            {
                loop = (int)(p / duration);
                t = p - loop * duration;
                if (loops >= 0 && loop >= loops)
                {
                    loop = loops - 1;
                    t = duration;
                }
            }
            if (appliedLoop >= 0 && loop > appliedLoop) Apply(duration, appliedLoop); // finish the loop left behind
            appliedLoop = loop;
            Apply(t, loop);
            if (loops >= 0 && p >= FullDuration && !completed)
            {
                completed = true;
                if (onComplete != null) onComplete();
            }
            return completed;
        }

        // Back to the start value (a sequence restarting its loop).
        internal void Rewind()
        {
            if (started) Apply(0f, 0);
            position = 0f;
            delayElapsed = 0f;
            appliedLoop = -1;
            completed = false;
        }

        internal virtual bool TargetDestroyed
        {
            get { return target is UnityEngine.Object o && o == null; }
        }

        internal abstract void Startup();
        internal abstract void Apply(float timeInLoop, int loop);
    }

    public abstract class Tweener : Tween
    {
        internal float Eased(float timeInLoop)
        {
            return duration > 0f ? EaseCurve.Evaluate(ease, timeInLoop / duration) : 1f;
        }
    }

    // A tween of one value: read at start (unless a start value is given), written each frame.
    internal sealed class TweenerCore<T> : Tweener
    {
        private readonly Func<T> getter;
        private readonly Action<T> setter;
        private readonly Func<T, T, float, T> lerp;
        private readonly bool fixedStart;
        private T start;
        private readonly T end;

        public TweenerCore(object target, Func<T> getter, Action<T> setter, Func<T, T, float, T> lerp, T end, float duration)
        {
            this.target = target;
            this.getter = getter;
            this.setter = setter;
            this.lerp = lerp;
            this.end = end;
            this.duration = duration;
        }

        public TweenerCore(Action<T> setter, Func<T, T, float, T> lerp, T start, T end, float duration)
            : this(null, null, setter, lerp, end, duration)
        {
            this.start = start;
            fixedStart = true;
        }

        internal override void Startup()
        {
            if (!fixedStart) start = getter();
        }

        internal override void Apply(float timeInLoop, int loop)
        {
            if (TargetDestroyed) return;
            setter(lerp(start, end, Eased(timeInLoop)));
        }
    }

    // Shakes a Vector3 around its start value: random offsets (strength per axis) changing `vibrato` times a second,
    // shrinking to nothing at the end when fadeOut; ends on the start value.
    internal sealed class ShakeTweener : Tweener
    {
        private readonly Func<UnityEngine.Vector3> getter;
        private readonly Action<UnityEngine.Vector3> setter;
        private readonly UnityEngine.Vector3 strength;
        private readonly int vibrato;
        private readonly bool fadeOut;
        private UnityEngine.Vector3 start;
        private UnityEngine.Vector3[] offsets;

        public ShakeTweener(object target, Func<UnityEngine.Vector3> getter, Action<UnityEngine.Vector3> setter, float duration,
            UnityEngine.Vector3 strength, int vibrato, bool fadeOut)
        {
            this.target = target;
            this.getter = getter;
            this.setter = setter;
            this.duration = duration;
            this.strength = strength;
            this.vibrato = vibrato;
            this.fadeOut = fadeOut;
            ease = Ease.Linear;
        }

        internal override void Startup()
        {
            start = getter();
            int n = Math.Max(2, (int)(vibrato * duration));
            offsets = new UnityEngine.Vector3[n + 1];
            for (int i = 1; i < n; i++)
            {
                float decay = fadeOut ? (n - i) / (float)n : 1f;
                var d = new UnityEngine.Vector3(UnityEngine.Random.Range(-1f, 1f), UnityEngine.Random.Range(-1f, 1f), UnityEngine.Random.Range(-1f, 1f));
                float m = Math.Max(Math.Abs(d.x), Math.Max(Math.Abs(d.y), Math.Abs(d.z)));
                if (m < 1e-4f) d = new UnityEngine.Vector3(1f, 1f, 1f); else d = d / m;
                offsets[i] = new UnityEngine.Vector3(d.x * strength.x, d.y * strength.y, d.z * strength.z) * decay;
            }
        }

        internal override void Apply(float timeInLoop, int loop)
        {
            if (TargetDestroyed) return;
            float f = Math.Min(1f, Math.Max(0f, Eased(timeInLoop))) * (offsets.Length - 1);
            int k = Math.Min((int)f, offsets.Length - 2);
            float u = f - k;
            var a = offsets[k];
            var b = offsets[k + 1];
            setter(start + a + (b - a) * u);
        }
    }

    // Tweens placed one after another (Append) with gaps (AppendInterval); runs as one tween.
    public sealed class Sequence : Tween
    {
        private readonly List<KeyValuePair<float, Tween>> items = new List<KeyValuePair<float, Tween>>();
        private int lastLoop = -1;

        internal Sequence()
        {
            ease = Ease.Linear;
        }

        public Sequence Append(Tween t)
        {
            if (t == null) return this;
            t.nested = true;
            if (t.loops < 0) t.loops = 1;
            items.Add(new KeyValuePair<float, Tween>(duration, t));
            duration += t.delay + t.FullDuration;
            return this;
        }

        public Sequence AppendInterval(float interval)
        {
            duration += interval;
            return this;
        }

        internal override bool TargetDestroyed
        {
            get
            {
                foreach (var it in items)
                    if (it.Value.TargetDestroyed) return true;
                return false;
            }
        }

        internal override void Startup()
        {
        }

        internal override void Apply(float timeInLoop, int loop)
        {
            if (loop != lastLoop)
            {
                if (lastLoop >= 0)
                    for (int i = items.Count - 1; i >= 0; i--) items[i].Value.Rewind();
                lastLoop = loop;
            }
            bool atEnd = timeInLoop >= duration;
            foreach (var it in items)
            {
                Tween t = it.Value;
                float local = atEnd ? float.PositiveInfinity : timeInLoop - it.Key;
                if (local < 0f || t.completed || !t.active) continue;
                if (local < t.delay) continue;
                t.Goto(local - t.delay);
            }
        }
    }

    public static class TweenSettingsExtensions
    {
        public static T SetEase<T>(this T t, Ease ease) where T : Tween
        {
            t.ease = ease;
            return t;
        }

        public static T SetDelay<T>(this T t, float delay) where T : Tween
        {
            t.delay = delay;
            return t;
        }

        // loops: how many times it plays (-1: for ever); each loop restarts from the start value.
        public static T SetLoops<T>(this T t, int loops) where T : Tween
        {
            t.loops = loops == 0 ? 1 : loops;
            return t;
        }

        // the object that DOTween.Kill(target) finds the tween by
        public static T SetTarget<T>(this T t, object target) where T : Tween
        {
            t.target = target;
            return t;
        }

        public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween
        {
            t.onComplete = action;
            return t;
        }
    }
}
