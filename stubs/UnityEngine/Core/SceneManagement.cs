// Stand-in for UnityEngine.SceneManagement (Unity engine): Scene and SceneManager. Loading (next frame, or over two
// frames for LoadSceneAsync) destroys the scene's objects that are not DontDestroyOnLoad, then calls
// Engine.SceneBuilder(name as passed) and awakens what it built.
using System;
using System.Collections.Generic;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single = 0, Additive = 1 }

    public struct Scene : IEquatable<Scene>
    {
        internal int m_Handle;
        internal string m_Name, m_Path;
        internal int m_BuildIndex;

        public int handle { get { return m_Handle; } }
        public string name { get { return m_Name; } }
        public string path { get { return m_Path; } }
        public int buildIndex { get { return m_Handle == 0 ? -1 : m_BuildIndex; } }
        public bool isLoaded { get { return m_Handle != 0 && (m_Handle == -1 || m_Handle == SceneManager.s_Active.m_Handle); } }
        public bool IsValid() { return m_Handle != 0; }
        public GameObject[] GetRootGameObjects()
        {
            var l = new List<GameObject>();
            foreach (GameObject go in Engine.RootGameObjects) if (SceneManager.SceneOf(go).m_Handle == m_Handle) l.Add(go);
            return l.ToArray();
        }
        public bool Equals(Scene other) { return m_Handle == other.m_Handle; }
        public override bool Equals(object other) { return other is Scene s && Equals(s); }
        public override int GetHashCode() { return m_Handle; }
        public static bool operator ==(Scene a, Scene b) { return a.m_Handle == b.m_Handle; }
        public static bool operator !=(Scene a, Scene b) { return a.m_Handle != b.m_Handle; }
        public override string ToString() { return m_Name ?? ""; }
    }

    public static class SceneManager
    {
        sealed class Pending
        {
            public string Name;
            public LoadSceneMode Mode;
            public AsyncOperation Op;
            public int Stage;
        }
        internal static Scene s_Active;
        static int s_NextHandle;
        static readonly Scene s_DontDestroy = new Scene { m_Handle = -1, m_Name = "DontDestroyOnLoad", m_Path = "", m_BuildIndex = -1 };
        static readonly List<Pending> s_Pending = new List<Pending>();


        public static int sceneCount { get { return s_Active.m_Handle != 0 ? 1 : 0; } }
        public static int sceneCountInBuildSettings { get { return Engine.BuildScenes.Count; } }
        public static Scene GetActiveScene() { return s_Active; }

        public static void LoadScene(string sceneName) { LoadScene(sceneName, LoadSceneMode.Single); }
        public static void LoadScene(string sceneName, LoadSceneMode mode) { s_Pending.Add(new Pending { Name = sceneName, Mode = mode, Stage = 1 }); }
        public static void LoadScene(int sceneBuildIndex) { LoadScene(NameOf(sceneBuildIndex), LoadSceneMode.Single); }
        public static void LoadScene(int sceneBuildIndex, LoadSceneMode mode) { LoadScene(NameOf(sceneBuildIndex), mode); }
        public static AsyncOperation LoadSceneAsync(string sceneName) { return LoadSceneAsync(sceneName, LoadSceneMode.Single); }
        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode)
        {
            var p = new Pending { Name = sceneName, Mode = mode, Op = new AsyncOperation() };
            s_Pending.Add(p);
            return p.Op;
        }
        public static AsyncOperation LoadSceneAsync(int sceneBuildIndex) { return LoadSceneAsync(NameOf(sceneBuildIndex), LoadSceneMode.Single); }
        public static AsyncOperation LoadSceneAsync(int sceneBuildIndex, LoadSceneMode mode) { return LoadSceneAsync(NameOf(sceneBuildIndex), mode); }

        static string NameOf(int index)
        {
            if (index < 0 || index >= Engine.BuildScenes.Count) throw new ArgumentException("Scene index " + index + " is not in Engine.BuildScenes");
            return Engine.BuildScenes[index];
        }
        static string ShortName(string n)
        {
            n = n.Replace('\\', '/');
            if (n.EndsWith(".unity", StringComparison.Ordinal)) n = n.Substring(0, n.Length - 6);
            int i = n.LastIndexOf('/');
            return i < 0 ? n : n.Substring(i + 1);
        }

        internal static Scene SceneOf(GameObject go)
        {
            if (go == null || go.m_IsAsset) return default(Scene);
            return go.transform.root.gameObject.m_DontDestroyOnLoad ? s_DontDestroy : s_Active;
        }

        // called by Engine.Step at the start of a frame: sync loads happen now; async ones reach 0.9, then load
        internal static void ProcessPending()
        {
            if (s_Pending.Count == 0) return;
            foreach (Pending p in s_Pending.ToArray())
            {
                if (p.Stage == 0) { p.Stage = 1; p.Op.m_Progress = 0.9f; continue; }
                if (p.Op != null && !p.Op.allowSceneActivation) continue;
                s_Pending.Remove(p);
                LoadNow(p.Name, p.Mode);
                if (p.Op != null) p.Op.Complete();
            }
        }

        internal static void LoadNow(string name, LoadSceneMode mode)
        {
            string shortName = ShortName(name);
            int index = -1;
            string path = name;
            for (int i = 0; i < Engine.BuildScenes.Count && index < 0; i++)
            {
                string b = Engine.BuildScenes[i];
                if (b == name || ShortName(b) == shortName) { index = i; path = b; }
            }
            var scene = new Scene { m_Handle = ++s_NextHandle, m_Name = shortName, m_Path = path, m_BuildIndex = index };
            if (mode == LoadSceneMode.Single)
            {
                Engine.DestroySceneObjects();
                s_Active = scene;
                Time.s_LevelLoad = Time.s_Time;
            }
            Engine.BeginDefer();
            try
            {
                if (Engine.SceneBuilder != null) Raise(() => Engine.SceneBuilder(name));
                else Engine.Log("[SceneManager] no Engine.SceneBuilder for scene " + name);
            }
            finally { Engine.EndDefer(); }
        }
        static void Raise(Action a)
        {
            try { a(); }
            catch (Exception e) { Engine.Report(e); }
        }

        internal static void ResetState()
        {
            s_Active = default(Scene);
            s_Pending.Clear();
        }
    }
}
