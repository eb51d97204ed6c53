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

    // Marks a method (any visibility; bool return = condition, void = runs until Task.current completes it), or a bool
    // field/property, as a task the behaviour-tree scripts can call by name.
    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Field | AttributeTargets.Property, AllowMultiple = false)]
    public class TaskAttribute : Attribute
    {
    }

    public class Task
    {
        public static Task current { get; internal set; }

        // True when an inspector shows the tree (never here).
        public static bool isInspected { get { return false; } }

        public Status status { get; internal set; }
        public bool isStarting { get; internal set; }
        public object item;
        public string debugInfo;

        internal void Restart()
        {
            status = Status.Ready;
            isStarting = true;
            item = null;
            debugInfo = null;
        }

        public void Succeed()
        {
            Complete(true);
        }

        public void Fail()
        {
            Complete(false);
        }

        public void Complete(bool succeed)
        {
            status = succeed ? Status.Succeeded : Status.Failed;
        }
    }
}
