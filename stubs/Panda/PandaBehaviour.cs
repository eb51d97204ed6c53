// Stand-in for Panda.PandaBehaviour (Panda BT, asset-store plugin): Compile(sources) compiles behaviour-tree scripts (a
// prefab's `scripts` are compiled at Awake) and,
// every frame while enabled, ticks the tree named "Root" (else the first tree), calling the [Task] methods of the
// components on its GameObject by name; among overloads the one whose parameter types fit the script's arguments best
// (an int argument also fits a float parameter). Compile errors and unknown tasks are logged with Debug.LogError (an
// unknown task fails).
using System;
using System.Reflection;
using UnityEngine;

namespace Panda
{
    public class PandaBehaviour : MonoBehaviour
    {
        BTProgram _program;
        public TextAsset[] scripts;

        void Awake()
        {
            if (scripts != null && scripts.Length > 0)
            {
                Compile(Array.ConvertAll(scripts, s => s.text));
            }
        }

        public void Compile(params string[] sources)
        {
            _program = null;
            try
            {
                _program = new BTProgram(this, sources);
            }
            catch (BTException e)
            {
                Debug.LogError("Panda BT compile error on " + name + ": " + e.Message);
            }
        }

        protected internal override void EngineUpdate()
        {
            if (_program != null)
            {
                _program.Tick();
            }
        }

        internal Action<Task> BindTask(string taskName, object[] args, string where)
        {
            const BindingFlags flags = BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
            MethodInfo best = null;
            object bestTarget = null;
            object[] bestArgs = null;
            int bestScore = -1;
            foreach (MonoBehaviour component in GetComponents<MonoBehaviour>())
            {
                for (Type t = component.GetType(); t != typeof(MonoBehaviour); t = t.BaseType)
                {
                    foreach (MethodInfo method in t.GetMethods(flags))
                    {
                        if (method.Name != taskName || !method.IsDefined(typeof(TaskAttribute), false))
                        {
                            continue;
                        }
                        var converted = new object[args.Length];
                        int score = Score(method.GetParameters(), args, converted);
                        if (score > bestScore)
                        {
                            best = method;
                            bestTarget = component;
                            bestArgs = converted;
                            bestScore = score;
                        }
                    }
                }
            }
            if (best == null)
            {
                Debug.LogError("Panda BT: no [Task] " + taskName + " taking (" + string.Join(", ", Array.ConvertAll(args, a => a.GetType().Name))
                    + ") on the components of " + name + " (" + where + ")");
                return null;
            }
            bool condition = best.ReturnType == typeof(bool);
            return task =>
            {
                object result = best.Invoke(bestTarget, BindingFlags.DoNotWrapExceptions, null, bestArgs, null);
                if (condition)
                {
                    task.status = (bool)result ? Status.Succeeded : Status.Failed;
                }
            };
        }

        // -1: does not fit; otherwise higher is a closer fit (3 per exact argument type, 2 per int given to a float).
        static int Score(ParameterInfo[] ps, object[] args, object[] converted)
        {
            if (ps.Length != args.Length)
            {
                return -1;
            }
            int score = 0;
            for (int i = 0; i < ps.Length; i++)
            {
                if (args[i].GetType() == ps[i].ParameterType)
                {
                    converted[i] = args[i];
                    score += 3;
                }
                else if (args[i] is int && ps[i].ParameterType == typeof(float))
                {
                    converted[i] = (float)(int)args[i];
                    score += 2;
                }
                else
                {
                    return -1;
                }
            }
            return score;
        }
    }
}
