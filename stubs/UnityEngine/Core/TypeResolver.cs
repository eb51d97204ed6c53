// Stand-in helper for Unity's script type lookup (Unity engine internals): finds a type named in data files by full
// name in all loaded assemblies, then by short name (stand-in types first), loading the program's assemblies if needed.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

namespace UnityEngine
{
    internal static class TypeResolver
    {
        static readonly Dictionary<string, Type> s_Cache = new Dictionary<string, Type>();
        static bool s_LoadedAll;

        public static Type Find(string name)
        {
            if (s_Cache.TryGetValue(name, out Type t)) return t;
            t = Search(name);
            if (t == null && !s_LoadedAll) { LoadProgramAssemblies(); t = Search(name); }
            s_Cache[name] = t;
            return t;
        }

        static Type Search(string name)
        {
            Assembly[] asms = AppDomain.CurrentDomain.GetAssemblies();
            foreach (Assembly a in asms)
            {
                Type t = a.GetType(name, false);
                if (t != null) return t;
            }
            Type best = null;
            int bestRank = int.MaxValue;
            foreach (Assembly a in asms)
            {
                if (a.IsDynamic || a.FullName.StartsWith("System", StringComparison.Ordinal) || a.FullName.StartsWith("Microsoft", StringComparison.Ordinal)) continue;
                Type[] types;
                try { types = a.GetTypes(); }
                catch (ReflectionTypeLoadException e) { types = e.Types; }
                foreach (Type t in types)
                {
                    if (t == null || t.Name != name) continue;
                    int rank = (a == typeof(Object).Assembly ? 0 : 2) + (t.IsNested ? 1 : 0);
                    if (rank < bestRank) { best = t; bestRank = rank; }
                }
            }
            return best;
        }

        static void LoadProgramAssemblies()
        {
            s_LoadedAll = true;
            foreach (string f in Directory.GetFiles(AppContext.BaseDirectory, "*.dll"))
            {
                string n = Path.GetFileNameWithoutExtension(f);
                if (n.StartsWith("System", StringComparison.Ordinal) || n.StartsWith("Microsoft", StringComparison.Ordinal) ||
                    n.StartsWith("xunit", StringComparison.OrdinalIgnoreCase) || n.StartsWith("Newtonsoft", StringComparison.Ordinal)) continue;
                try { Assembly.Load(AssemblyName.GetAssemblyName(f)); } catch (Exception) { }
            }
        }
    }
}
