// Stand-in for the Unity player loop (Unity engine internals): the live objects, Awake/OnEnable/Start/Update/
// LateUpdate/OnDisable/OnDestroy in Unity's order, deferred Destroy, one frame per Step(dt). Called by the host and tests.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class Engine
    {
        // ---- settings the host / tests set ----
        static string s_ResourcesRoot, s_SaveDir;
        public static string ResourcesRoot
        {
            get { return s_ResourcesRoot ?? Path.Combine(AppContext.BaseDirectory, "Resources"); }
            set { s_ResourcesRoot = value; Resources.ClearCache(); }
        }
        public static string SaveDir
        {
            get
            {
                string d = s_SaveDir ?? Path.Combine(AppContext.BaseDirectory, "save");
                Directory.CreateDirectory(d);
                return d;
            }
            set { s_SaveDir = value; }
        }
        public static Action<string> SceneBuilder;
        public static readonly List<string> BuildScenes = new List<string>();
        public static event Action BeforeFrame;
        public static event Action OnReset;
        public static TextWriter LogWriter;
        public static readonly List<Exception> Exceptions = new List<Exception>();
        public static bool QuitRequested;
        public static bool DebugBuild;     // Debug.isDebugBuild: a development build

        public static void Log(string message) { (LogWriter ?? Console.Out).WriteLine(message); }

        // ---- live state ----
        static readonly List<GameObject> s_Objects = new List<GameObject>();
        static readonly List<Transform> s_Roots = new List<Transform>();
        static readonly List<Behaviour> s_Behaviours = new List<Behaviour>();
        static readonly List<Behaviour> s_StartQueue = new List<Behaviour>();
        static readonly List<Action> s_Tickers = new List<Action>();
        static readonly List<Object> s_PendingDestroy = new List<Object>();
        static readonly List<KeyValuePair<Object, double>> s_TimedDestroy = new List<KeyValuePair<Object, double>>();
        static readonly List<GameObject> s_Deferred = new List<GameObject>();
        static readonly HashSet<GameObject> s_DeferredSet = new HashSet<GameObject>();
        static int s_DeferDepth;
        static bool s_Quiet;

        public static void AddTicker(Action tick) { if (!s_Tickers.Contains(tick)) s_Tickers.Add(tick); }

        public static List<GameObject> RootGameObjects
        {
            get { var l = new List<GameObject>(); foreach (Transform t in s_Roots) if (!t.m_GameObject.m_Destroyed) l.Add(t.m_GameObject); return l; }
        }
        public static bool IsAsset(Object o) { return !ReferenceEquals(o, null) && (o.m_IsAsset || (o is Component c && c.m_GameObject != null && c.m_GameObject.m_IsAsset)); }

        // ---- frame loop ----
        public static void Step(float dt)
        {
            Time.Advance(dt);
            Raise(BeforeFrame);
            SceneManager.ProcessPending();
            Resources.ProcessPending();
            RunStarts();
            RunFixedUpdates();
            RunMessage(i => i.Update);
            Coroutines.RunNormal();
            RunEngineUpdates();
            RunMessage(i => i.LateUpdate);
            ProcessDestroys();
            Coroutines.RunEndOfFrame();
            ProcessDestroys();
            Compact();
        }
        public static void Run(float seconds, float step = 1f / 30f)
        {
            int n = Math.Max(1, (int)Math.Ceiling(seconds / step - 1e-4));
            for (int i = 0; i < n; i++) Step(step);
        }
        public static bool RunUntil(Func<bool> condition, float maxSeconds, float step = 1f / 30f)
        {
            for (float t = 0f; t < maxSeconds; t += step)
            {
                if (condition()) return true;
                Step(step);
            }
            return condition();
        }

        // Destroys everything (OnDisable/OnDestroy run quietly), clears caches, Time to 0. Tickers, hooks, settings stay.
        public static void Reset()
        {
            s_Quiet = true;
            try
            {
                foreach (Transform t in s_Roots.ToArray()) if (!t.m_GameObject.m_Destroyed) DestroyGameObject(t.m_GameObject);
            }
            finally { s_Quiet = false; }
            s_Objects.Clear(); s_Roots.Clear(); s_Behaviours.Clear(); s_StartQueue.Clear();
            s_PendingDestroy.Clear(); s_TimedDestroy.Clear(); s_Deferred.Clear(); s_DeferredSet.Clear(); s_DeferDepth = 0;
            Coroutines.Clear();
            Resources.ClearCache();
            SceneManager.ResetState();
            Time.ResetState();
            Random.Reset();
            PlayerPrefs.Unload();
            Exceptions.Clear(); QuitRequested = false;
            Raise(OnReset);
        }

        public static void Quit()
        {
            foreach (Behaviour b in s_Behaviours.ToArray()) if (!b.m_Destroyed) Call(b, Info(b).OnApplicationQuit);
            QuitRequested = true;
        }

        static void Raise(Action a)
        {
            if (a == null) return;
            foreach (Action d in a.GetInvocationList())
            {
                try { d(); } catch (Exception e) { Report(e); }
            }
        }

        static void RunStarts()
        {
            while (s_StartQueue.Count > 0)
            {
                Behaviour[] arr = s_StartQueue.ToArray();
                s_StartQueue.Clear();
                foreach (Behaviour b in arr)
                {
                    b.m_StartQueued = false;
                    if (b.m_Destroyed || b.m_Started || !b.m_EnableCalled) continue;
                    b.m_Started = true;
                    object r = Call(b, Info(b).Start);
                    if (r is IEnumerator e && b is MonoBehaviour mb) mb.StartCoroutine(e);
                }
            }
        }
        static void RunFixedUpdates()
        {
            int n = 0;
            while (Time.s_FixedTime + Time.k_Fixed <= Time.s_Time + 1e-6)
            {
                Time.s_FixedTime += Time.k_Fixed;
                if (++n > 100) { Time.s_FixedTime = Time.s_Time; break; }
                Time.s_InFixed = true;
                try { RunMessage(i => i.FixedUpdate); }
                finally { Time.s_InFixed = false; }
            }
        }
        /// <summary>
        /// Behaviours run in the order their components were created. Unity's
        /// [DefaultExecutionOrder] and Script Execution Order settings are never applied here.
        /// </summary>
        static void RunMessage(Func<TypeInfo, MethodInfo> pick)
        {
            foreach (Behaviour b in s_Behaviours.ToArray())
            {
                if (b.m_Destroyed || !b.m_EnableCalled || !b.m_Started) continue;
                MethodInfo m = pick(Info(b));
                if (m != null) Call(b, m);
            }
        }
        static void RunEngineUpdates()
        {
            foreach (Behaviour b in s_Behaviours.ToArray())
            {
                if (b.m_Destroyed || !b.m_EnableCalled || !Info(b).EngineUpdate) continue;
                try { b.EngineUpdate(); } catch (Exception e) { Report(e); }
            }
            foreach (Action t in s_Tickers.ToArray())
            {
                try { t(); } catch (Exception e) { Report(e); }
            }
        }
        static void Compact()
        {
            s_Objects.RemoveAll(g => g.m_Destroyed);
            s_Behaviours.RemoveAll(b => b.m_Destroyed);
            Coroutines.Compact();
        }

        // ---- reflection: Unity messages by name, any visibility ----
        internal sealed class TypeInfo
        {
            public MethodInfo Awake, OnEnable, Start, Update, LateUpdate, FixedUpdate, OnDisable, OnDestroy, OnApplicationQuit;
            public bool EngineUpdate;
        }
        static readonly Dictionary<Type, TypeInfo> s_Infos = new Dictionary<Type, TypeInfo>();
        internal static TypeInfo Info(Component c)
        {
            if (c.m_Info != null) return c.m_Info;
            Type t = c.GetType();
            if (!s_Infos.TryGetValue(t, out TypeInfo i))
            {
                i = new TypeInfo
                {
                    Awake = FindMethod(t, "Awake"), OnEnable = FindMethod(t, "OnEnable"), Start = FindMethod(t, "Start"),
                    Update = FindMethod(t, "Update"), LateUpdate = FindMethod(t, "LateUpdate"), FixedUpdate = FindMethod(t, "FixedUpdate"),
                    OnDisable = FindMethod(t, "OnDisable"), OnDestroy = FindMethod(t, "OnDestroy"),
                    OnApplicationQuit = FindMethod(t, "OnApplicationQuit"),
                };
                MethodInfo eu = t.GetMethod("EngineUpdate", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
                i.EngineUpdate = eu != null && eu.DeclaringType != typeof(Behaviour);
                s_Infos[t] = i;
            }
            return c.m_Info = i;
        }
        const BindingFlags Declared = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        internal static MethodInfo FindMethod(Type t, string name)
        {
            for (; t != null && t != typeof(Object); t = t.BaseType)
            {
                MethodInfo m = t.GetMethod(name, Declared, null, Type.EmptyTypes, null);
                if (m != null && !m.IsGenericMethodDefinition) return m;
            }
            return null;
        }
        internal static object Call(object target, MethodInfo m)
        {
            if (m == null) return null;
            try { return m.Invoke(target, null); }
            catch (TargetInvocationException e) { Report(e.InnerException); }
            return null;
        }
        internal static void Report(Exception e)
        {
            Exceptions.Add(e);
            if (!s_Quiet) Debug.LogException(e);
        }

        // ---- objects and components ----
        internal static void Register(GameObject go)
        {
            s_Objects.Add(go);
            s_Roots.Add(go.m_Transform);
        }
        internal static void RootAdded(Transform t) { if (!t.m_GameObject.m_IsAsset && !t.m_GameObject.m_Destroyed) s_Roots.Add(t); }
        internal static void RootRemoved(Transform t) { s_Roots.Remove(t); }
        internal static IList<Transform> RootsOf(Transform t) { return t.m_GameObject.m_IsAsset ? new List<Transform> { t } : s_Roots; }
        internal static IEnumerable<Object> FindLive(Type type)
        {
            bool wantGo = type.IsAssignableFrom(typeof(GameObject));
            foreach (GameObject go in s_Objects.ToArray())
            {
                if (!go.activeInHierarchy) continue;
                if (wantGo) yield return go;
                foreach (Component c in go.m_Components.ToArray())
                    if (!c.m_Destroyed && type.IsInstanceOfType(c)) yield return c;
            }
        }

        internal static object NewInstance(Type t)
        {
            if (t.IsValueType || t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null)
            {
                try { return Activator.CreateInstance(t, true); }
                catch (TargetInvocationException e) { ExceptionDispatchInfo.Capture(e.InnerException).Throw(); }
            }
            return RuntimeHelpers.GetUninitializedObject(t);
        }

        // a component without RequireComponent processing or lifecycle calls (loader, cloner)
        internal static Component CreateComponent(GameObject go, Type type)
        {
            if (type == typeof(Transform)) return go.m_Transform;
            if (type == typeof(RectTransform)) return MakeRect(go);
            var c = (Component)NewInstance(type);
            FillSerialized(c, 0);
            c.m_GameObject = go;
            go.m_Components.Add(c);
            if (!go.m_IsAsset && c is Behaviour b) s_Behaviours.Add(b);
            return c;
        }
        // Unity's serializer leaves no serialized field of a game type null: a string is "", an array or List is empty, a [Serializable]
        // class (game class, UnityEvent, AnimationCurve...) a new instance; nested game classes likewise, down to 7 levels.
        internal static void FillSerialized(object o, int depth)
        {
            if (Cloner.IsStub(o.GetType())) return;
            static Type Item(Type x) { return x.IsArray ? x.GetElementType() : x.IsGenericType && x.GetGenericTypeDefinition() == typeof(List<>) ? x.GetGenericArguments()[0] : null; }
            foreach (FieldInfo f in Cloner.CopyFields(o.GetType()))
            {
                Type t = f.FieldType, e = Item(t);
                object v = f.GetValue(o);
                if (t == typeof(string) && v == null && !Cloner.IsStub(f.DeclaringType)) f.SetValue(o, "");
                if (Cloner.IsStub(f.DeclaringType) || t.IsValueType || t == typeof(string) || typeof(Object).IsAssignableFrom(t)) continue;
                if (v == null)
                {
                    if (e != null ? Item(e) != null : t.IsAbstract || typeof(IDictionary).IsAssignableFrom(t) || depth >= 7 ||
                        !(Cloner.Marked(t) || typeof(Events.UnityEventBase).IsAssignableFrom(t))) continue;
                    f.SetValue(o, v = t.IsArray ? Array.CreateInstance(e, 0) : NewInstance(t));
                }
                if (e == null && depth < 7) FillSerialized(v, depth + 1);
            }
        }
        internal static Component AddComponent(GameObject go, Type type)
        {
            if (type == typeof(Transform) || type == typeof(RectTransform)) return CreateComponent(go, type);
            // Only the first type of each RequireComponent is added. Unity's attribute can name up
            // to three types and adds each of them.
            foreach (RequireComponent rc in type.GetCustomAttributes(typeof(RequireComponent), true))
                if (go.GetComponent(rc.m_Type0) == null && !rc.m_Type0.IsAbstract) AddComponent(go, rc.m_Type0);
            if (type.IsDefined(typeof(DisallowMultipleComponent), true) && go.GetComponent(type) != null)
            {
                Debug.LogWarning("Can't add component '" + type.Name + "' to " + go.name + " because such a component is already added.");
                return null;
            }
            Component c = CreateComponent(go, type);
            if (!go.m_IsAsset) RefreshComponent(c);
            return c;
        }
        static RectTransform MakeRect(GameObject go)
        {
            if (go.m_Transform is RectTransform r) return r;
            Transform old = go.m_Transform;
            r = new RectTransform();
            r.m_GameObject = go;
            r.m_LocalPosition = old.m_LocalPosition; r.m_LocalRotation = old.m_LocalRotation; r.m_LocalScale = old.m_LocalScale;
            r.m_Parent = old.m_Parent;
            r.m_Children.AddRange(old.m_Children);
            foreach (Transform ch in r.m_Children) ch.m_Parent = r;
            IList<Transform> sib = old.m_Parent != null ? old.m_Parent.m_Children : (go.m_IsAsset ? null : s_Roots);
            if (sib != null) { int i = sib.IndexOf(old); if (i >= 0) sib[i] = r; }
            go.m_Components[go.m_Components.IndexOf(old)] = r;
            go.m_Transform = r;
            old.m_Destroyed = true;
            return r;
        }

        // ---- activation: Awake / OnEnable / OnDisable follow activeInHierarchy and enabled ----
        internal static void BeginDefer() { s_DeferDepth++; }
        internal static void EndDefer()
        {
            if (--s_DeferDepth > 0) return;
            GameObject[] list = s_Deferred.ToArray();
            var set = new HashSet<GameObject>(s_DeferredSet);
            s_Deferred.Clear(); s_DeferredSet.Clear();
            var done = new HashSet<GameObject>();
            foreach (GameObject go in list)
            {
                // parents first: start from the topmost deferred ancestor
                GameObject top = go;
                for (Transform t = go.m_Transform.m_Parent; t != null; t = t.m_Parent) if (set.Contains(t.m_GameObject)) top = t.m_GameObject;
                if (!top.m_Destroyed && done.Add(top)) RefreshTree(top);
            }
        }
        internal static void Refresh(GameObject go)
        {
            if (go == null || go.m_IsAsset || go.m_Destroyed) return;
            if (s_DeferDepth > 0) { if (s_DeferredSet.Add(go)) s_Deferred.Add(go); return; }
            RefreshTree(go);
        }
        internal static void RefreshComponent(Component c)
        {
            GameObject go = c.m_GameObject;
            if (go == null || go.m_IsAsset || go.m_Destroyed || c.m_Destroyed) return;
            if (s_DeferDepth > 0) { if (s_DeferredSet.Add(go)) s_Deferred.Add(go); return; }
            RefreshOne(c);
        }
        static void RefreshTree(GameObject go)
        {
            foreach (Component c in go.m_Components.ToArray())
            {
                if (go.m_Destroyed) return;
                if (!c.m_Destroyed) RefreshOne(c);
            }
            foreach (Transform ch in go.m_Transform.m_Children.ToArray())
                if (!ch.m_GameObject.m_Destroyed && ReferenceEquals(ch.m_Parent, go.m_Transform)) RefreshTree(ch.m_GameObject);
        }
        static void RefreshOne(Component c)
        {
            GameObject go = c.m_GameObject;
            bool active = go.activeInHierarchy;
            if (active && !c.m_Awoken)
            {
                c.m_Awoken = true;
                Call(c, Info(c).Awake);
                if (c.m_Destroyed || go.m_Destroyed) return;
                active = go.activeInHierarchy;
            }
            if (c is Behaviour b)
            {
                bool want = active && !b.m_Disabled && c.m_Awoken;
                if (want && !b.m_EnableCalled)
                {
                    b.m_EnableCalled = true;
                    Call(b, Info(b).OnEnable);
                    if (!b.m_Started && !b.m_StartQueued && b.m_EnableCalled) { b.m_StartQueued = true; s_StartQueue.Add(b); }
                }
                else if (!want && b.m_EnableCalled)
                {
                    b.m_EnableCalled = false;
                    Call(b, Info(b).OnDisable);
                }
            }
            if (!active && c is MonoBehaviour mb) Coroutines.Stop(mb);
        }

        // ---- destroy ----
        internal static void ScheduleDestroy(Object o, float t)
        {
            if (t > 0f) s_TimedDestroy.Add(new KeyValuePair<Object, double>(o, Time.s_Time + t));
            else if (!s_PendingDestroy.Contains(o)) s_PendingDestroy.Add(o);
        }
        static void ProcessDestroys()
        {
            for (int i = 0; i < s_TimedDestroy.Count; i++)
            {
                if (s_TimedDestroy[i].Value > Time.s_Time + 1e-5) continue;
                if (!s_PendingDestroy.Contains(s_TimedDestroy[i].Key)) s_PendingDestroy.Add(s_TimedDestroy[i].Key);
                s_TimedDestroy.RemoveAt(i--);
            }
            while (s_PendingDestroy.Count > 0)
            {
                Object[] arr = s_PendingDestroy.ToArray();
                s_PendingDestroy.Clear();
                foreach (Object o in arr) DestroyNow(o);
            }
        }
        internal static void DestroyNow(Object o)
        {
            if (ReferenceEquals(o, null) || o.m_Destroyed) return;
            if (o is GameObject go) DestroyGameObject(go);
            else if (o is Transform) Debug.LogError("Destroying the transform component is not allowed: " + o.name);
            else if (o is Component c) DestroyComponent(c);
            else
            {
                if (o is ScriptableObject)
                {
                    Call(o, FindMethod(o.GetType(), "OnDisable"));
                    Call(o, FindMethod(o.GetType(), "OnDestroy"));
                }
                o.m_Destroyed = true;
                Resources.Forget(o);
            }
        }
        static void DisableForDestroy(Component c)
        {
            if (c is Behaviour b && b.m_EnableCalled) { b.m_EnableCalled = false; Call(b, Info(b).OnDisable); }
            if (c is MonoBehaviour mb) Coroutines.Stop(mb);
        }
        static void MarkDestroyed(Component c)
        {
            if (c.m_Awoken) Call(c, Info(c).OnDestroy);
            c.m_Destroyed = true;
        }
        static void DestroyComponent(Component c)
        {
            DisableForDestroy(c);
            MarkDestroyed(c);
            c.m_GameObject.m_Components.Remove(c);
        }
        internal static void Collect(GameObject go, List<GameObject> into)
        {
            into.Add(go);
            foreach (Transform ch in go.m_Transform.m_Children) Collect(ch.m_GameObject, into);
        }
        internal static void DestroyGameObject(GameObject go)
        {
            var all = new List<GameObject>();
            Collect(go, all);
            foreach (GameObject g in all) foreach (Component c in g.m_Components.ToArray()) if (!c.m_Destroyed) DisableForDestroy(c);
            foreach (GameObject g in all) foreach (Component c in g.m_Components.ToArray()) if (!c.m_Destroyed) MarkDestroyed(c);
            foreach (GameObject g in all) g.m_Destroyed = true;
            Transform t = go.m_Transform;
            if (t.m_Parent != null) t.m_Parent.m_Children.Remove(t);
            else s_Roots.Remove(t);
            t.m_Parent = null;
        }
        internal static void DestroySceneObjects()
        {
            foreach (Transform t in s_Roots.ToArray())
                if (!t.m_GameObject.m_Destroyed && !t.m_GameObject.m_DontDestroyOnLoad) DestroyGameObject(t.m_GameObject);
            Compact();
        }

        // ---- assets ----
        public static string ResourceFile(string path, string extension)
        {
            string f = Path.Combine(ResourcesRoot, path + extension);
            return File.Exists(f) ? f : null;
        }
        public static void RegisterAssetLoader(Type assetType, Func<string, Object> loader) { Resources.RegisterLoader(assetType, loader); }
        public static void LoadScene(string name) { SceneManager.LoadNow(name); }
    }
}
