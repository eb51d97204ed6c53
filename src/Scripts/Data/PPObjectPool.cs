/*
 * Recycles instances of T through a stack, creating new ones only when the stack is empty.
 * CountAll counts every instance the pool has created, CountInactive is the stack size, and
 * CountActive is their difference.
 */
using UnityEngine;
using System.Collections.Generic;

namespace PP
{
    public class PPObjectPool<T> where T : new()
    {
        private readonly Stack<T> _stack = new Stack<T>();

        public PPObjectPool(int preCount)
        {
            for (int i = 0; i < preCount; ++i)
            {
                var element = new T();
                _stack.Push(element);
                CountAll += 1;
            }
        }

        public int CountAll { get; private set; }

        /// <summary>
        /// With 10 created and 3 on the stack, CountActive is 7.
        /// </summary>
        public int CountActive
        {
            get { return CountAll - CountInactive; }
        }

        public int CountInactive
        {
            get { return _stack.Count; }
        }

        public T Get()
        {
            T element;
            // An empty pool grows by one instance instead of failing.
            if (_stack.Count == 0)
            {
                element = new T();
                CountAll += 1;
            }
            else
            {
                element = _stack.Pop();
            }

            return element;
        }

        public void Release(T element)
        {
            // Only the top of the stack is checked, so a double release is logged only when the
            // element was the most recently released one; it is pushed anyway.
            if ((_stack.Count > 0) && object.ReferenceEquals(_stack.Peek(), element))
                UnityEngine.Debug.LogError("Internal error. Trying to destroy object that is already released to pool.");

            _stack.Push(element);
        }
    }
}
