// Stand-in for UnityEngine.Animator, AnimatorStateInfo and AnimatorTransitionInfo (Unity engine): keeps the current
// state of each layer of its RuntimeAnimatorController (see that file for the data), advances its normalized time by
// Time.deltaTime * speed / length every frame, takes the state's transitions and calls its animation events - the
// named method on the components of the Animator's GameObject, with the int, float or string parameter the method
// takes, as Unity's AnimationEvent does. Transitions are instant (never "in transition"); nothing is posed.
using System;
using System.Collections.Generic;
using System.Reflection;
using StateData = UnityEngine.RuntimeAnimatorController.StateData;
using LayerData = UnityEngine.RuntimeAnimatorController.LayerData;
using TransitionData = UnityEngine.RuntimeAnimatorController.TransitionData;

namespace UnityEngine
{
    public struct AnimatorStateInfo
    {
        internal string fullPath, shortName;
        internal float time, len;

        public float normalizedTime { get { return time; } }
        public float length { get { return len; } }
        public int fullPathHash { get { return Animator.StringToHash(fullPath ?? ""); } }
        public int shortNameHash { get { return Animator.StringToHash(shortName ?? ""); } }

        // True for the state's full path ("Base Layer.Attacks.Attack1") or its own name ("Attack1").
        public bool IsName(string name) { return name != null && (name == fullPath || name == shortName); }
    }

    public struct AnimatorTransitionInfo
    {
    }

    public class Animator : Behaviour
    {
        class Layer
        {
            public LayerData data;
            public StateData state;
            public string fullPath, shortName;
            public float time, weight;
            public bool entered;
            public int version;
        }

        public RuntimeAnimatorController runtimeAnimatorController;
        public float speed = 1f;

        // runtime state: not copied by Instantiate, dropped when the Animator is disabled (as Unity resets it)
        [NonSerialized] RuntimeAnimatorController _bound;
        [NonSerialized] bool _bindDone;
        [NonSerialized] readonly List<Layer> _layers = new List<Layer>();
        [NonSerialized] readonly Dictionary<string, float> _params = new Dictionary<string, float>();
        [NonSerialized] readonly HashSet<string> _triggers = new HashSet<string>();
        static readonly Dictionary<(Type, string), MethodInfo> s_Methods = new Dictionary<(Type, string), MethodInfo>();

        // Parameters
        public void SetBool(string name, bool value) { _params[name] = value ? 1f : 0f; }
        public bool GetBool(string name) { return Param(name) != 0f; }
        public void SetFloat(string name, float value) { _params[name] = value; }
        public float GetFloat(string name) { return Param(name); }
        public void SetInteger(string name, int value) { _params[name] = value; }
        public int GetInteger(string name) { return (int)Param(name); }
        public void SetTrigger(string name) { _triggers.Add(name); }
        public void ResetTrigger(string name) { _triggers.Remove(name); }
        /// <summary>
        /// Unknown parameters read as 0, and the setters create them silently; Unity keeps the
        /// controller's typed parameters and logs that a missing one does not exist.
        /// </summary>
        float Param(string name) { float v; return _params.TryGetValue(name, out v) ? v : 0f; }

        public void SetLayerWeight(int layerIndex, float weight) { GetLayer(layerIndex).weight = weight; }

        public bool IsInTransition(int layerIndex) { return false; }
        public AnimatorTransitionInfo GetAnimatorTransitionInfo(int layerIndex) { return new AnimatorTransitionInfo(); }

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
        {
            Layer l = GetLayer(layerIndex);
            return new AnimatorStateInfo { fullPath = l.fullPath, shortName = l.shortName, time = l.time, len = l.state.length / Mathf.Max(Mathf.Abs(l.state.speed), 1e-6f) };
        }

        // layer -1: the first layer that has the state. normalizedTime omitted: a state already playing continues.
        public void Play(string stateName, int layer = -1, float normalizedTime = float.NegativeInfinity)
        {
            Bind();
            int index = layer;
            StateData s = null;
            if (layer < 0)
            {
                for (int i = 0; i < _layers.Count && s == null; i++) { s = Find(_layers[i], stateName); index = i; }
                if (s == null) index = 0;
            }
            Layer l = GetLayer(index);
            s = s ?? Find(l, stateName);
            if (s == null)
            {
                // A state the data does not have: recorded by name, length 1.
                string rel = stateName.StartsWith(l.data.name + ".") ? stateName.Substring(l.data.name.Length + 1) : stateName;
                s = l.state.name == rel && !l.data.states.Contains(l.state) ? l.state : new StateData { name = rel };
            }
            if (s == l.state && float.IsNegativeInfinity(normalizedTime)) return;
            Enter(l, s, float.IsNegativeInfinity(normalizedTime) ? 0f : normalizedTime);
        }

        public static int StringToHash(string name)
        {
            uint crc = 0xFFFFFFFF;
            foreach (byte b in System.Text.Encoding.UTF8.GetBytes(name))
            {
                crc ^= b;
                for (int k = 0; k < 8; k++) crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xEDB88320u : crc >> 1;
            }
            return (int)~crc;
        }

        // --- state machine ---

        void Bind()
        {
            if (_bindDone && ReferenceEquals(_bound, runtimeAnimatorController)) return;
            _bound = runtimeAnimatorController; _bindDone = true;
            _layers.Clear();
            List<LayerData> data = _bound != null ? _bound.layers : null;
            if (data != null) for (int i = 0; i < data.Count; i++) AddLayer(data[i], i);
            if (_layers.Count == 0) GetLayer(0);
        }

        Layer AddLayer(LayerData d, int index)
        {
            var l = new Layer { data = d, weight = index == 0 ? 1f : d.weight ?? 0f };
            _layers.Add(l);
            StateData s = string.IsNullOrEmpty(d.@default) ? null : Find(l, d.@default);
            if (s == null && d.states.Count > 0 && string.IsNullOrEmpty(d.@default)) s = d.states[0];
            Enter(l, s ?? new StateData { name = d.@default ?? "" }, 0f);
            return l;
        }

        Layer GetLayer(int index)
        {
            Bind();
            // A negative index becomes 0 and an index past the end adds empty layers, where Unity
            // reports an invalid layer index instead.
            if (index < 0) index = 0;
            while (_layers.Count <= index)
                AddLayer(new LayerData { name = _layers.Count == 0 ? "Base Layer" : "Layer " + _layers.Count }, _layers.Count);
            return _layers[index];
        }

        static StateData Find(Layer l, string name)
        {
            if (string.IsNullOrEmpty(name)) return null;
            string prefix = l.data.name + ".";
            foreach (StateData s in l.data.states) if (prefix + s.name == name || s.name == name) return s;
            foreach (StateData s in l.data.states) if (Short(s.name) == name) return s;
            return null;
        }

        static string Short(string path) { int i = path.LastIndexOf('.'); return i < 0 ? path : path.Substring(i + 1); }

        void Enter(Layer l, StateData s, float time)
        {
            l.state = s; l.time = time; l.entered = true; l.version++;
            l.fullPath = l.data.name + "." + s.name; l.shortName = Short(s.name);
        }

        void OnDisable() { _bindDone = false; _params.Clear(); _triggers.Clear(); }

        protected internal override void EngineUpdate()
        {
            Bind();
            float dt = Time.deltaTime;
            for (int i = 0; i < _layers.Count; i++) Advance(_layers[i], dt, i);
        }

        void Advance(Layer l, float dt, int index)
        {
            StateData s = l.state;
            float delta = dt * speed * s.speed / s.length;
            // A zero or negative combined speed freezes the state here, whereas Unity plays a
            // state with negative speed backwards.
            if (delta <= 0f) return;
            float a = l.time, b = a + delta;
            bool incl = l.entered;
            int version = l.version;
            l.time = b; l.entered = false;
            if (index == 0 || l.weight > 0f)
            {
                var due = new List<(float, RuntimeAnimatorController.EventData)>();
                foreach (var e in s.events)
                    foreach (float x in Crossings(e.time, a, b, incl, s.loop)) due.Add((x, e));
                due.Sort((p, q) => p.Item1.CompareTo(q.Item1));
                foreach (var d in due)
                {
                    Fire(d.Item2);
                    if (l.version != version || this == null) return; // an event changed the state (or destroyed us)
                }
            }
            foreach (TransitionData t in l.data.anyState)
                if (t.conditions.Count > 0 && Find(l, t.to) != s && Holds(t)) { Take(l, t); return; }
            foreach (TransitionData t in s.transitions)
            {
                bool timeOk = t.exitTime.HasValue ? Crossings(t.exitTime.Value, a, b, incl, s.loop && t.exitTime.Value <= 1f).Count > 0 : t.conditions.Count > 0;
                if (timeOk && Holds(t)) { Take(l, t); return; }
            }
        }

        // The times x in (a, b] (or [a, b] when incl) at which normalized time t is reached (each cycle if looping).
        static List<float> Crossings(float t, float a, float b, bool incl, bool loop)
        {
            var r = new List<float>();
            for (int k = loop ? (int)Mathf.Floor(a) : 0; k <= (loop ? (int)Mathf.Floor(b) : 0); k++)
            {
                float x = k + t;
                if ((x > a || (incl && x == a)) && x <= b) r.Add(x);
            }
            return r;
        }

        bool Holds(TransitionData t)
        {
            foreach (var c in t.conditions)
            {
                float v = _triggers.Contains(c.param) ? 1f : Param(c.param);
                bool ok;
                switch (c.mode)
                {
                    case "IfNot": ok = v == 0f; break;
                    case "Greater": ok = v > c.value; break;
                    case "Less": ok = v < c.value; break;
                    case "Equals": ok = v == c.value; break;
                    case "NotEqual": ok = v != c.value; break;
                    default: ok = v != 0f; break;
                }
                if (!ok) return false;
            }
            return true;
        }

        void Take(Layer l, TransitionData t)
        {
            foreach (var c in t.conditions) _triggers.Remove(c.param);
            Enter(l, Find(l, t.to) ?? new StateData { name = t.to }, t.offset);
        }

        void Fire(RuntimeAnimatorController.EventData e)
        {
            bool received = false;
            foreach (MonoBehaviour mb in gameObject.GetComponents<MonoBehaviour>())
            {
                if (mb == null) continue;
                MethodInfo m = Receiver(mb.GetType(), e.function);
                if (m == null) continue;
                received = true;
                ParameterInfo[] ps = m.GetParameters();
                object[] args = ps.Length == 0 ? null : new object[] { Arg(ps[0].ParameterType, e) };
                try { m.Invoke(mb, args); }
                catch (TargetInvocationException ex) { Debug.LogError(ex.InnerException.ToString()); }
            }
            if (!received) Debug.LogWarning("AnimationEvent '" + e.function + "' on " + name + " has no receiver");
        }

        static object Arg(Type t, RuntimeAnimatorController.EventData e)
        {
            if (t == typeof(int)) return e.intParameter;
            if (t == typeof(float)) return e.floatParameter;
            return e.stringParameter;
        }

        static MethodInfo Receiver(Type type, string name)
        {
            MethodInfo found;
            if (s_Methods.TryGetValue((type, name), out found)) return found;
            for (Type t = type; t != null && found == null; t = t.BaseType)
                foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (m.Name != name) continue;
                    ParameterInfo[] ps = m.GetParameters();
                    // Only methods with no argument or with one int, float or string argument
                    // receive events, whereas Unity can also pass an AnimationEvent or Object
                    // argument.
                    if (ps.Length == 0 || (ps.Length == 1 && (ps[0].ParameterType == typeof(int) || ps[0].ParameterType == typeof(float) || ps[0].ParameterType == typeof(string))))
                    { found = m; break; }
                }
            s_Methods[(type, name)] = found;
            return found;
        }
    }
}
