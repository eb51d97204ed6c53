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

        protected void ResetChildren()
        {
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

    // parallel: fails as soon as one child fails, succeeds when all have succeeded; race: the reverse.
    internal class BTParallel : BTNode
    {
        readonly bool _race;

        public BTParallel(bool race)
        {
            _race = race;
        }

        protected override Status OnTick()
        {
            Status decisive = _race ? Status.Succeeded : Status.Failed;
            bool allDone = true;
            foreach (BTNode child in children)
            {
                Status s = child.Tick();
                if (s == decisive)
                {
                    ResetChildren();
                    return decisive;
                }
                if (s == Status.Running)
                {
                    allDone = false;
                }
            }
            return allDone ? (_race ? Status.Failed : Status.Succeeded) : Status.Running;
        }
    }

    internal class BTRandom : BTNode
    {
        readonly List<object> _weights;
        int _index;

        public BTRandom(List<object> weights)
        {
            _weights = weights;
        }

        protected override void OnStart()
        {
            _index = UnityEngine.Random.Range(0, children.Count);
            if (_weights.Count == children.Count)
            {
                float total = 0f;
                foreach (object w in _weights)
                {
                    total += Convert.ToSingle(w);
                }
                float pick = UnityEngine.Random.Range(0f, total);
                for (_index = 0; _index < children.Count - 1; _index++)
                {
                    pick -= Convert.ToSingle(_weights[_index]);
                    if (pick < 0f)
                    {
                        break;
                    }
                }
            }
        }

        protected override Status OnTick()
        {
            return children[_index].Tick();
        }
    }

    // repeat [n]: runs its child again after each success (one run per tick), fails when it fails, succeeds after n runs
    // (forever without n); retry [n] is the same with success and failure swapped.
    internal class BTRepeat : BTNode
    {
        readonly int _times;
        readonly bool _retry;
        int _count;

        public BTRepeat(int times, bool retry)
        {
            _times = times;
            _retry = retry;
        }

        protected override void OnStart()
        {
            _count = 0;
        }

        protected override Status OnTick()
        {
            Status s = children[0].Tick();
            Status again = _retry ? Status.Failed : Status.Succeeded;
            if (s != again)
            {
                return s;
            }
            _count++;
            if (_times > 0 && _count >= _times)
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

    internal class BTDecorator : BTNode
    {
        readonly bool _mute;

        public BTDecorator(bool mute)
        {
            _mute = mute;
        }

        protected override Status OnTick()
        {
            Status s = children[0].Tick();
            if (s == Status.Running)
            {
                return s;
            }
            if (_mute)
            {
                return Status.Succeeded;
            }
            return s == Status.Succeeded ? Status.Failed : Status.Succeeded;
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
        readonly BTProgram _program;
        readonly BTSyntax _syntax;
        readonly Task _task = new Task();
        Action<Task> _call;
        bool _bound;

        public BTTask(BTProgram program, BTSyntax syntax)
        {
            _program = program;
            _syntax = syntax;
        }

        protected override void OnStart()
        {
            _task.Restart();
        }

        protected override Status OnTick()
        {
            if (!_bound)
            {
                _bound = true;
                _call = _program.owner.BindTask(_syntax.word, _syntax.args.ToArray(), _syntax.where);
            }
            if (_call == null)
            {
                return Status.Failed;
            }
            _task.status = Status.Running;
            Task previous = Task.current;
            Task.current = _task;
            try
            {
                _call(_task);
            }
            finally
            {
                Task.current = previous;
                _task.isStarting = false;
            }
            return _task.status == Status.Ready ? Status.Running : _task.status;
        }
    }

    internal class BTProgram
    {
        public readonly PandaBehaviour owner;
        readonly Dictionary<string, BTSyntax> _trees = new Dictionary<string, BTSyntax>();
        public BTNode root;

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
            root = new BTTree(this, _trees.TryGetValue("Root", out rootSyntax) ? rootSyntax : first);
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
                case "parallel": node = new BTParallel(false); break;
                case "race": node = new BTParallel(true); break;
                case "random": node = new BTRandom(s.args); break;
                case "repeat": node = new BTRepeat(s.args.Count > 0 ? Convert.ToInt32(s.args[0]) : 0, false); break;
                case "retry": node = new BTRepeat(s.args.Count > 0 ? Convert.ToInt32(s.args[0]) : 0, true); break;
                case "while": node = new BTWhile(); break;
                case "not": node = new BTDecorator(false); break;
                case "mute": node = new BTDecorator(true); break;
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
            if (root.status == Status.Succeeded || root.status == Status.Failed)
            {
                root.Reset();
            }
            root.Tick();
        }
    }
}
