// Stand-in for Panda BT (asset-store plugin): the behaviour-tree interpreter (a compiled program and its nodes). A node
// ticked while Ready starts; a completed node keeps its status until its parent restarts it; the root restarts after
// it completes. Composites move on to the next child within the same tick.
using System;
using System.Collections.Generic;

namespace Panda
{
    internal abstract class BTNode
    {
        public Status status = Status.Ready;
        public List<BTNode> children = new List<BTNode>();

        public Status Tick()
        {
            if (status == Status.Succeeded || status == Status.Failed)
            {
                return status;
            }
            if (status == Status.Ready)
            {
                status = Status.Running;
                OnStart();
            }
            status = OnTick();
            return status;
        }

        public void Reset()
        {
            if (status == Status.Ready)
            {
                return;
            }
            status = Status.Ready;
            foreach (BTNode child in children)
            {
                child.Reset();
            }
        }

        protected virtual void OnStart()
        {
        }

        protected abstract Status OnTick();
    }

    internal class BTSequence : BTNode
    {
        int _index;
        readonly bool _fallback;

        public BTSequence(bool fallback)
        {
            _fallback = fallback;
        }

        protected override void OnStart()
        {
            _index = 0;
        }

        protected override Status OnTick()
        {
            Status stop = _fallback ? Status.Succeeded : Status.Failed;
            for (; _index < children.Count; _index++)
            {
                Status s = children[_index].Tick();
                if (s == Status.Running || s == stop)
                {
                    return s;
                }
            }
            return _fallback ? Status.Failed : Status.Succeeded;
        }
    }

    // repeat [n]: runs its child again after each success (one run per tick), fails when it fails, succeeds after n runs
    // (forever without n).
    internal class BTRepeat : BTNode
    {
        readonly int _times;
        int _count;

        public BTRepeat(int times)
        {
            _times = times;
        }

        protected override void OnStart()
        {
            _count = 0;
        }

        protected override Status OnTick()
        {
            Status s = children[0].Tick();
            if (s != Status.Succeeded || (_times > 0 && ++_count >= _times))
            {
                return s;
            }
            children[0].Reset();
            return Status.Running;
        }
    }

    // while condition action: the condition is evaluated every tick; the node fails when it fails, otherwise it reports
    // the action's status.
    internal class BTWhile : BTNode
    {
        protected override Status OnTick()
        {
            BTNode condition = children[0], action = children[1];
            if (condition.status == Status.Succeeded || condition.status == Status.Failed)
            {
                condition.Reset();
            }
            if (condition.Tick() == Status.Failed)
            {
                action.Reset();
                return Status.Failed;
            }
            return action.Tick();
        }
    }

    internal class BTNot : BTNode
    {
        protected override Status OnTick()
        {
            Status s = children[0].Tick();
            return s == Status.Running ? s : s == Status.Succeeded ? Status.Failed : Status.Succeeded;
        }
    }

    // random: runs one of its children, picked at random when it starts, and reports its status.
    internal class BTRandom : BTNode
    {
        int _index;

        protected override void OnStart()
        {
            _index = UnityEngine.Random.Range(0, children.Count);
        }

        protected override Status OnTick()
        {
            return children[_index].Tick();
        }
    }

    // Wait seconds: running until that much game time has passed since it started, then succeeded.
    internal class BTWait : BTNode
    {
        readonly float _seconds;
        float _end;

        public BTWait(float seconds)
        {
            _seconds = seconds;
        }

        protected override void OnStart()
        {
            _end = UnityEngine.Time.time + _seconds;
        }

        protected override Status OnTick()
        {
            return UnityEngine.Time.time >= _end ? Status.Succeeded : Status.Running;
        }
    }

    // A tree definition or reference: each reference gets its own copy of the named tree, built when first started.
    internal class BTTree : BTNode
    {
        readonly BTProgram _program;
        readonly BTSyntax _syntax;

        public BTTree(BTProgram program, BTSyntax syntax)
        {
            _program = program;
            _syntax = syntax;
        }

        protected override void OnStart()
        {
            if (children.Count == 0)
            {
                BTSyntax def = _syntax.isDefinition ? _syntax : _program.Find(_syntax.TreeName, _syntax.where);
                children.Add(_program.Build(def.children[0]));
            }
        }

        protected override Status OnTick()
        {
            return children[0].Tick();
        }
    }

    internal class BTTask : BTNode
    {
        readonly Action<Task> _call;
        Task _task;

        public BTTask(BTProgram program, BTSyntax s)
        {
            _call = program.owner.BindTask(s.word, s.args.ToArray(), s.where);
        }

        protected override void OnStart()
        {
            _task = new Task { isStarting = true };
        }

        protected override Status OnTick()
        {
            if (_call == null)
            {
                return Status.Failed;
            }
            _task.status = Status.Running;
            Task.current = _task;
            _call(_task);
            _task.isStarting = false;
            return _task.status;
        }
    }

    internal class BTProgram
    {
        public readonly PandaBehaviour owner;
        readonly Dictionary<string, BTSyntax> _trees = new Dictionary<string, BTSyntax>();
        readonly BTNode _root;

        public BTProgram(PandaBehaviour owner, string[] sources)
        {
            this.owner = owner;
            BTSyntax first = null;
            for (int i = 0; i < sources.Length; i++)
            {
                foreach (BTSyntax tree in BTParser.Parse(sources[i], "BT script " + i))
                {
                    if (_trees.ContainsKey(tree.TreeName))
                    {
                        throw new BTException(tree.where + ": tree \"" + tree.TreeName + "\" is defined twice");
                    }
                    _trees[tree.TreeName] = tree;
                    first = first ?? tree;
                }
            }
            if (first == null)
            {
                throw new BTException("no tree defined");
            }
            foreach (BTSyntax tree in _trees.Values)
            {
                CheckReferences(tree.children[0]);
            }
            BTSyntax rootSyntax;
            _root = new BTTree(this, _trees.TryGetValue("Root", out rootSyntax) ? rootSyntax : first);
        }

        void CheckReferences(BTSyntax s)
        {
            if (s.word == "tree")
            {
                Find(s.TreeName, s.where);
            }
            foreach (BTSyntax child in s.children)
            {
                CheckReferences(child);
            }
        }

        public BTSyntax Find(string name, string where)
        {
            BTSyntax def;
            if (!_trees.TryGetValue(name, out def))
            {
                throw new BTException(where + ": tree \"" + name + "\" is not defined");
            }
            return def;
        }

        public BTNode Build(BTSyntax s)
        {
            BTNode node;
            switch (s.word)
            {
                case "tree": return new BTTree(this, s);
                case "sequence": node = new BTSequence(false); break;
                case "fallback": node = new BTSequence(true); break;
                case "repeat": node = new BTRepeat(s.args.Count > 0 ? Convert.ToInt32(s.args[0]) : 0); break;
                case "while": node = new BTWhile(); break;
                case "not": node = new BTNot(); break;
                // Panda BT's random node can take weights for its children, but here any arguments
                // are ignored and each child is equally likely.
                case "random": node = new BTRandom(); break;
                case "Wait": return new BTWait(Convert.ToSingle(s.args[0]));
                // Any other word, including Panda BT's own parallel, race and mute nodes, is bound
                // here as a task, whereas Panda BT runs those as composites.
                default: return new BTTask(this, s);
            }
            foreach (BTSyntax child in s.children)
            {
                node.children.Add(Build(child));
            }
            return node;
        }

        public void Tick()
        {
            if (_root.status == Status.Succeeded || _root.status == Status.Failed)
            {
                _root.Reset();
            }
            _root.Tick();
        }
    }
}
