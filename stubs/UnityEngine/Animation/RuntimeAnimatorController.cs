// Stand-in for UnityEngine.RuntimeAnimatorController (Unity engine): an animator controller read from a plain data
// file src/Resources/<path>.json - its layers, states (length, loop, speed, the state it goes to when it ends,
// parameter-driven transitions) and animation events. A missing file gives a controller without states.
//
// { "layers": [ { "name": "Base Layer", "default": "Idle", "weight": 1,
//     "anyState": [ { "to": "Dashes.DashForward", "conditions": [ { "param": "Dash", "mode": "Equals", "value": 1 } ] } ],
//     "states": [ { "name": "Attacks.Attack1", "length": 0.8, "loop": false, "speed": 1, "tag": "", "next": "Idle",
//         "transitions": [ { "to": "Attacks.Attack2", "exitTime": 0.7, "offset": 0,
//                            "conditions": [ { "param": "Attack", "mode": "Equals", "value": 2 } ] } ],
//         "events": [ { "time": 0.5, "function": "OnAttack", "intParameter": 0, "floatParameter": 0, "stringParameter": "" } ] } ] } ] }
//
// A state's name is its path inside the layer (sub-state machines joined by '.'); its full path is "<layer>.<name>".
// Times are normalized (0..1 of the state). "next" is a transition at exit time 1 without conditions, tried last.
// A transition fires when all its conditions hold (modes If, IfNot, Greater, Less, Equals, NotEqual; a trigger used
// by a taken transition is consumed) and, if it has an exitTime, on the frame the state's time passes it; without
// exitTime it needs at least one condition. anyState transitions are tried first, never into the current state.
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;

namespace UnityEngine
{
    public class RuntimeAnimatorController : Object
    {
        internal class EventData
        {
            public float time;
            public string function;
            public int intParameter;
            public float floatParameter;
            public string stringParameter = "";
        }

        internal class ConditionData
        {
            public string param;
            public string mode = "If";
            public float value;
        }

        internal class TransitionData
        {
            public string to;
            public float? exitTime;
            public float offset;
            public List<ConditionData> conditions = new List<ConditionData>();
        }

        internal class StateData
        {
            public string name = "";
            public float length = 1f;
            public bool loop;
            public float speed = 1f;
            public string tag = "";
            public string next;
            public List<TransitionData> transitions = new List<TransitionData>();
            public List<EventData> events = new List<EventData>();
        }

        internal class LayerData
        {
            public string name;
            public string @default;
            public float? weight;
            public List<StateData> states = new List<StateData>();
            public List<TransitionData> anyState = new List<TransitionData>();
        }

        class FileData
        {
            public List<LayerData> layers = new List<LayerData>();
        }

        internal List<LayerData> layers = new List<LayerData>();

        // Resources.Load of a RuntimeAnimatorController reads <path>.json (no file: Resources' blank controller).
        internal static Object Load(string path)
        {
            string file = Engine.ResourceFile(path, ".json");
            return file == null ? null : Parse(File.ReadAllText(file));
        }

        // Builds a controller from the JSON text of a controller data file (tests may call it directly).
        public static RuntimeAnimatorController Parse(string json)
        {
            var data = JsonConvert.DeserializeObject<FileData>(json) ?? new FileData();
            var c = new RuntimeAnimatorController();
            for (int i = 0; i < data.layers.Count; i++)
            {
                LayerData l = data.layers[i] ?? new LayerData();
                if (string.IsNullOrEmpty(l.name)) l.name = i == 0 ? "Base Layer" : "Layer " + i;
                foreach (StateData s in l.states)
                {
                    if (s.name.StartsWith(l.name + ".")) s.name = s.name.Substring(l.name.Length + 1);
                    if (s.length <= 0f) s.length = 1f;
                    if (!string.IsNullOrEmpty(s.next)) s.transitions.Add(new TransitionData { to = s.next, exitTime = 1f });
                }
                c.layers.Add(l);
            }
            return c;
        }
    }
}
