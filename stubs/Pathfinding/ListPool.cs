// Stand-in for Pathfinding.Util.ListPool<T> (A* Pathfinding Project, asset-store plugin): a pool of reusable lists; the
// game only imports the Pathfinding.Util namespace.
using System.Collections.Generic;

namespace Pathfinding.Util
{
    public static class ListPool<T>
    {
        static readonly Stack<List<T>> pool = new Stack<List<T>>();

        public static List<T> Claim()
        {
            lock (pool)
            {
                return pool.Count > 0 ? pool.Pop() : new List<T>();
            }
        }

        public static void Release(List<T> list)
        {
            list.Clear();
            lock (pool)
            {
                pool.Push(list);
            }
        }
    }
}
