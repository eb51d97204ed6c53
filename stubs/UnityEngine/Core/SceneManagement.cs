// Stand-in for UnityEngine.SceneManagement (Unity engine): Scene and SceneManager. LoadSceneAsync reaches 0.9 the next
// frame and loads the frame after: destroys the scene's objects that are not DontDestroyOnLoad, then calls
// Engine.SceneBuilder(name as passed) and awakens what it built.
using System;
using System.Collections.Generic;

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        internal string m_Name, m_Path;
        public string name { get { return m_Name; } }
        public string path { get { return m_Path; } }
    }

    public static class SceneManager
    {
        sealed class Pending
        {
            public string Name;
            public AsyncOperation Op;
            public bool Ready;
        }
        static Scene s_Active;
        static readonly List<Pending> s_Pending = new List<Pending>();

        public static Scene GetActiveScene() { return s_Active; }
        public static AsyncOperation LoadSceneAsync(string sceneName)
        {
            var p = new Pending { Name = sceneName, Op = new AsyncOperation() };
            s_Pending.Add(p);
            return p.Op;
        }

        static string ShortName(string n)
        {
            n = n.Replace('\\', '/');
            if (n.EndsWith(".unity", StringComparison.Ordinal)) n = n.Substring(0, n.Length - 6);
            int i = n.LastIndexOf('/');
            return i < 0 ? n : n.Substring(i + 1);
        }

        // called by Engine.Step at the start of a frame
        internal static void ProcessPending()
        {
            foreach (Pending p in s_Pending.ToArray())
            {
                if (!p.Ready) { p.Ready = true; p.Op.m_Progress = 0.9f; continue; }
                s_Pending.Remove(p);
                LoadNow(p.Name);
                p.Op.Complete();
            }
        }

        internal static void LoadNow(string name)
        {
            string shortName = ShortName(name);
            // A scene missing from Engine.BuildScenes is still loaded under the name passed; Unity
            // refuses scenes that are not in the build settings and logs an error.
            string path = Engine.BuildScenes.Contains(name) ? name : Engine.BuildScenes.Find(b => ShortName(b) == shortName) ?? name;
            Engine.DestroySceneObjects();
            s_Active = new Scene { m_Name = shortName, m_Path = path };
            Time.s_LevelLoad = Time.s_Time;
            Engine.BeginDefer();
            try
            {
                if (Engine.SceneBuilder != null) Engine.SceneBuilder(name);
                else Engine.Log("[SceneManager] no Engine.SceneBuilder for scene " + name);
            }
            catch (Exception e) { Engine.Report(e); }
            finally { Engine.EndDefer(); }
        }

        internal static void ResetState()
        {
            s_Active = default(Scene);
            s_Pending.Clear();
        }
    }
}
