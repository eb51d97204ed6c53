// Stand-in for Panda BT (asset-store plugin): Task (the running task node a [Task] method reports to), Status, TaskAttribute.
using System;

namespace Panda
{
    public enum Status
    {
        Ready,
        Running,
        Succeeded,
        Failed,
    }

    // Marks a method (any visibility; bool return = condition, void = runs until Task.current completes it) as a task
    // the behaviour-tree scripts can call by name.
    [AttributeUsage(AttributeTargets.Method)]
    public class TaskAttribute : Attribute
    {
    }

    public class Task
    {
        public static Task current { get; internal set; }

        // True when an inspector shows the tree (never here).
        public static bool isInspected { get { return false; } }

        internal Status status;
        public bool isStarting { get; internal set; }
        public object item;
        public string debugInfo;

        public void Succeed()
        {
            status = Status.Succeeded;
        }

        public void Fail()
        {
            status = Status.Failed;
        }
    }
}
