// Stand-in for Panda.PandaBehaviour (Panda BT, asset-store plugin): compiles behaviour-tree scripts (Compile, or the
// `scripts` text assets at Awake) and, every frame while enabled, ticks the tree named "Root" (else the first tree),
// calling the [Task] members of the components on its GameObject by name; among overloads the one whose parameter
// types fit the script's arguments best (an int argument also fits a float parameter). Built-in tasks: Succeed, Fail,
// Running, Wait(seconds). Compile errors and unknown tasks are logged with Debug.LogError (an unknown task fails).
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.ExceptionServices;
using UnityEngine;

namespace Panda
{
    public class PandaBehaviour : MonoBehaviour
    {
        public TextAsset[] scripts;

        BTProgram _program;
        static readonly Dictionary<Type, List<MemberInfo>> _taskMembers = new Dictionary<Type, List<MemberInfo>>();

        public Status status
        {
            get { return _program == null ? Status.Ready : _program.root.status; }
        }

        public bool isCompiled
        {
            get { return _program != null; }
        }

        public void Compile(params string[] sources)
        {
            _program = null;
            try
            {
                _program = new BTProgram(this, sources ?? new string[0]);
            }
            catch (BTException e)
            {
                Debug.LogError("Panda BT compile error on " + name + ": " + e.Message);
            }
        }

        void Awake()
        {
            if (_program == null && scripts != null && scripts.Length > 0)
            {
                var sources = new string[scripts.Length];
                for (int i = 0; i < scripts.Length; i++)
                {
                    sources[i] = scripts[i] != null ? scripts[i].text : "";
                }
                Compile(sources);
            }
        }

        protected internal override void EngineUpdate()
        {
            Tick();
        }

        public void Tick()
        {
            if (_program != null)
            {
                _program.Tick();
            }
        }

        public void Reset()
        {
            if (_program != null)
            {
                _program.root.Reset();
            }
        }

        internal Action<Task> BindTask(string taskName, object[] args, string where)
        {
            MemberInfo best = null;
            object bestTarget = null;
            object[] bestArgs = null;
            int bestScore = -1;
            foreach (MonoBehaviour component in GetComponents<MonoBehaviour>())
            {
                if (component == null)
                {
                    continue;
                }
                foreach (MemberInfo member in TaskMembers(component.GetType()))
                {
                    if (member.Name != taskName)
                    {
                        continue;
                    }
                    var converted = new object[args.Length];
                    int score = Score(member, args, converted);
                    if (score > bestScore)
                    {
                        best = member;
                        bestTarget = component;
                        bestArgs = converted;
                        bestScore = score;
                    }
                }
            }
            if (best == null)
            {
                Debug.LogError("Panda BT: no [Task] " + taskName + " taking (" + string.Join(", ", Array.ConvertAll(args, a => a.GetType().Name))
                    + ") on the components of " + name + " (" + where + ")");
                return null;
            }
            var method = best as MethodInfo;
            if (method != null)
            {
                bool condition = method.ReturnType == typeof(bool);
                return task =>
                {
                    object result;
                    try
                    {
                        result = method.Invoke(bestTarget, bestArgs);
                    }
                    catch (TargetInvocationException e)
                    {
                        ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                        throw;
                    }
                    if (condition)
                    {
                        task.Complete((bool)result);
                    }
                };
            }
            var field = best as FieldInfo;
            var property = best as PropertyInfo;
            return task => task.Complete(field != null ? (bool)field.GetValue(bestTarget) : (bool)property.GetValue(bestTarget));
        }

        static List<MemberInfo> TaskMembers(Type type)
        {
            lock (_taskMembers)
            {
                List<MemberInfo> list;
                if (!_taskMembers.TryGetValue(type, out list))
                {
                    list = new List<MemberInfo>();
                    const BindingFlags flags = BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
                    for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
                    {
                        foreach (MemberInfo m in t.GetMembers(flags))
                        {
                            if (m.IsDefined(typeof(TaskAttribute), false)
                                && (m is MethodInfo || (m is FieldInfo && ((FieldInfo)m).FieldType == typeof(bool))
                                    || (m is PropertyInfo && ((PropertyInfo)m).PropertyType == typeof(bool))))
                            {
                                list.Add(m);
                            }
                        }
                    }
                    _taskMembers[type] = list;
                }
                return list;
            }
        }

        // -1: does not fit; otherwise higher is a closer fit (3 per exact argument type, 2 per widening).
        static int Score(MemberInfo member, object[] args, object[] converted)
        {
            var method = member as MethodInfo;
            if (method == null)
            {
                return args.Length == 0 ? 0 : -1;
            }
            ParameterInfo[] ps = method.GetParameters();
            if (ps.Length != args.Length)
            {
                return -1;
            }
            int score = 0;
            for (int i = 0; i < ps.Length; i++)
            {
                Type p = ps[i].ParameterType;
                object a = args[i];
                if (a.GetType() == p)
                {
                    converted[i] = a;
                    score += 3;
                }
                else if (a is int && (p == typeof(float) || p == typeof(double) || p == typeof(long)))
                {
                    converted[i] = Convert.ChangeType(a, p);
                    score += 2;
                }
                else if (a is float && p == typeof(double))
                {
                    converted[i] = (double)(float)a;
                    score += 2;
                }
                else if (a is string && p.IsEnum && Enum.IsDefined(p, a))
                {
                    converted[i] = Enum.Parse(p, (string)a);
                    score += 2;
                }
                else
                {
                    return -1;
                }
            }
            return score;
        }

        [Task]
        void Succeed()
        {
            Task.current.Succeed();
        }

        [Task]
        void Fail()
        {
            Task.current.Fail();
        }

        [Task]
        void Running()
        {
        }

        [Task]
        void Wait(float seconds)
        {
            Task t = Task.current;
            if (t.isStarting)
            {
                t.item = Time.time;
            }
            float elapsed = Time.time - (float)t.item;
            if (Task.isInspected)
            {
                t.debugInfo = string.Format("t-{0:0.000}", Mathf.Max(0f, seconds - elapsed));
            }
            if (elapsed >= seconds)
            {
                t.Succeed();
            }
        }
    }
}
