// Stand-in only (not a Unity API): the player loop (lifecycle messages, coroutines, invokes, destroy queue, scene loading) and the Prefab helper, driven by the start program and the tests.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public static class Engine
    {
        class Scene { public string name; public Action build; }
        class InvokeEntry { public MonoBehaviour owner; public string method; public float time, rate; public bool cancelled; }
        class DestroyEntry { public Object obj; public float due; }

        [ThreadStatic] internal static GameObject t_constructingOwner;
        internal static List<GameObject> s_sceneObjects = new List<GameObject>();
        static List<MonoBehaviour> s_behaviours = new List<MonoBehaviour>();
        static List<MonoBehaviour> s_pendingStart = new List<MonoBehaviour>();
        static List<Coroutine> s_routines = new List<Coroutine>();
        static List<InvokeEntry> s_invokes = new List<InvokeEntry>();
        static List<DestroyEntry> s_destroyQueue = new List<DestroyEntry>();
        static SortedDictionary<int, Scene> s_scenes = new SortedDictionary<int, Scene>();
        static List<AsyncOperation> s_asyncLoads = new List<AsyncOperation>();
        static Dictionary<Type, Dictionary<string, MethodInfo[]>> s_methodCache = new Dictionary<Type, Dictionary<string, MethodInfo[]>>();
        internal static int s_loadedLevel;
        internal static string s_loadedLevelName = "";
        static List<MonoBehaviour> s_deferredWake = new List<MonoBehaviour>();
        static int s_pendingSyncLoad = -1, s_tick, s_deferDepth;
        static bool s_inFrame, s_quitRequested, s_hasQuit;
        static float s_fixedAccumulator;

        public static readonly List<Exception> Exceptions = new List<Exception>();
        public static bool HasQuit { get { return s_hasQuit; } }

        // ---- public driving API ----

        public static void Reset()
        {
            foreach (GameObject go in s_sceneObjects.ToArray())
            {
                go._destroyed = true;
                foreach (Component c in go._components) c._destroyed = true;
            }
            s_sceneObjects.Clear(); s_behaviours.Clear(); s_pendingStart.Clear(); s_routines.Clear(); s_invokes.Clear();
            s_destroyQueue.Clear(); s_scenes.Clear(); s_asyncLoads.Clear(); Exceptions.Clear(); s_deferredWake.Clear();
            s_deferDepth = 0;
            s_loadedLevel = 0; s_loadedLevelName = ""; s_pendingSyncLoad = -1;
            s_inFrame = s_quitRequested = s_hasQuit = false;
            s_fixedAccumulator = 0f;
            Time.Reset(); Input.Reset(); Screen.Reset(); Application.ResetState(); PlayerPrefs.Reload(); Resources.ResetCache();
            AndroidDevice.Reset(); Physics.Reset(); GUI.Reset();
        }

        public static void RegisterScene(int index, string name, Action build)
        {
            Scene s = new Scene();
            s.name = name; s.build = build;
            s_scenes[index] = s;
        }

        public static void Step()
        {
            if (s_hasQuit) return;
            s_inFrame = true;
            try
            {
                Input.BeginFrame();
                Time.Advance();
                ProcessAsyncLoads();
                RunStarts();
                float dt = Time.s_deltaTime;
                s_fixedAccumulator += dt;
                while (Time.fixedDeltaTime > 0f && s_fixedAccumulator >= Time.fixedDeltaTime - 1e-6f)
                {
                    s_fixedAccumulator -= Time.fixedDeltaTime;
                    Time.s_deltaTime = Time.fixedDeltaTime;
                    CallAll("FixedUpdate");
                    Physics.Simulate();
                    ResumeRoutines(1, ++s_tick);
                    Time.s_deltaTime = dt;
                    RunStarts();
                }
                int updateTick = ++s_tick;
                CallAll("Update");
                ResumeRoutines(0, updateTick);
                RunInvokes();
                RunStarts();
                CallAll("LateUpdate");
                ProcessDestroys();
                GUI.BeginPass();
                // Each behaviour's OnGUI runs once per Step in this stub, whereas Unity calls
                // OnGUI at least twice a frame, once for the layout event and once for the repaint
                // event, and again for input events.
                CallAll("OnGUI");
                ResumeRoutines(2, ++s_tick);
                ProcessDestroys();
                s_sceneObjects.RemoveAll(g => g._destroyed || !g._inScene);
                s_behaviours.RemoveAll(b => b._destroyed);
                s_routines.RemoveAll(r => r._done);
                s_invokes.RemoveAll(i => i.cancelled);
            }
            finally { s_inFrame = false; }
            if (s_pendingSyncLoad >= 0) { int level = s_pendingSyncLoad; s_pendingSyncLoad = -1; DoLoad(level); }
            if (s_quitRequested) Quit();
        }

        public static void RunFrames(int frames) { for (int i = 0; i < frames && !s_hasQuit; i++) Step(); }

        public static void RunSeconds(float gameSeconds)
        {
            float target = Time.time + gameSeconds, unscaled = 0f;
            while (!s_hasQuit && Time.time < target - 1e-5f)
            {
                Step();
                if (Time.timeScale <= 0f && (unscaled += Time.unscaledDeltaTime) >= gameSeconds) break;
            }
        }

        public static void Pause(bool paused)
        {
            Broadcast("OnApplicationPause", paused, true);
            if (paused) PlayerPrefs.Save();
        }

        public static void Quit()
        {
            if (s_hasQuit) return;
            if (s_inFrame) { s_quitRequested = true; return; }
            Broadcast("OnApplicationQuit", null, false);
            PlayerPrefs.Save();
            foreach (GameObject go in s_sceneObjects.ToArray())
                if (!go._destroyed && go._inScene && go.transform._parent == null) DestroyNow(go);
            s_hasQuit = true;
        }

        // ---- scenes ----

        internal static int LevelCount { get { int n = 0; foreach (int i in s_scenes.Keys) n = Math.Max(n, i + 1); return n; } }
        internal static int SceneIndex(int index) { return index; }
        internal static int SceneIndex(string name)
        {
            foreach (KeyValuePair<int, Scene> kv in s_scenes) if (kv.Value.name == name) return kv.Key;
            return -1;
        }
        internal static bool IsLoading { get { return s_asyncLoads.Count > 0 || s_pendingSyncLoad >= 0; } }

        internal static void LoadLevelNow(int index)
        {
            if (!s_scenes.ContainsKey(index)) { Debug.LogError("Level " + index + " couldn't be loaded because it has not been added to the build settings."); return; }
            if (s_inFrame) s_pendingSyncLoad = index;
            else DoLoad(index);
        }

        internal static AsyncOperation LoadLevelAsync(int index)
        {
            AsyncOperation op = new AsyncOperation();
            op._level = index;
            if (!s_scenes.ContainsKey(index))
            {
                Debug.LogError("Level " + index + " couldn't be loaded because it has not been added to the build settings.");
                op._isDone = true; op._progress = 1f;
            }
            else s_asyncLoads.Add(op);
            return op;
        }

        static void ProcessAsyncLoads()
        {
            if (s_asyncLoads.Count == 0) return;
            AsyncOperation op = s_asyncLoads[0];
            op._frames++;
            // Progress is fixed here: 0.45 after the first Step, then 0.9, and the scene builds on
            // the second Step whatever its size, unlike Unity, where progress follows the actual
            // loading; with allowSceneActivation false it holds at 0.9, as it does in Unity.
            if (op._frames < 2) { op._progress = 0.45f; return; }
            op._progress = 0.9f;
            if (!op.allowSceneActivation) return;
            s_asyncLoads.RemoveAt(0);
            DoLoad(op._level);
            op._progress = 1f;
            op._isDone = true;
        }

        static void DoLoad(int index)
        {
            foreach (GameObject go in s_sceneObjects.ToArray())
                if (!go._destroyed && go._inScene && go.transform._parent == null && !go._dontDestroyOnLoad) DestroyNow(go);
            Scene scene = s_scenes[index];
            s_loadedLevel = index;
            s_loadedLevelName = scene.name;
            Time.s_levelLoadTime = Time.s_time;
            if (scene.build != null)
            {
                try { Build(scene.build); }
                catch (Exception e) { Report(e); }
            }
            Broadcast("OnLevelWasLoaded", index, true);
        }

        // Runs build with Awake and OnEnable held back until it returns, as a loaded scene's objects wake with their serialized values in place.
        public static void Build(Action build)
        {
            s_deferDepth++;
            try { build(); }
            finally
            {
                if (--s_deferDepth == 0)
                {
                    MonoBehaviour[] woken = s_deferredWake.ToArray();
                    s_deferredWake.Clear();
                    foreach (MonoBehaviour mb in woken) Cloner.Normalize(mb, 0);
                    foreach (MonoBehaviour mb in woken)
                        if (!mb._destroyed && mb.gameObject._inScene && mb.gameObject.activeInHierarchy) Wake(mb);
                }
            }
        }

        // ---- object model hooks ----

        internal static Component CreateComponent(GameObject go, Type type)
        {
            GameObject previous = t_constructingOwner;
            t_constructingOwner = go;
            Component c;
            try { c = (Component)Activator.CreateInstance(type, true); }
            catch (TargetInvocationException e) { throw e.InnerException ?? e; }
            finally { t_constructingOwner = previous; }
            c._gameObject = go;
            return c;
        }

        internal static void ComponentAdded(Component c)
        {
            MonoBehaviour mb = c as MonoBehaviour;
            if (mb == null) return;
            s_behaviours.Add(mb);
            if (c.gameObject.activeInHierarchy) Wake(mb);
        }

        static void Wake(MonoBehaviour mb)
        {
            if (mb._destroyed) return;
            if (s_deferDepth > 0) { if (!s_deferredWake.Contains(mb)) s_deferredWake.Add(mb); return; }
            if (!mb._awoken)
            {
                mb._awoken = true;
                Call(mb, "Awake");
            }
            if (mb._enabled && !mb._onEnableCalled && !mb._destroyed && mb.gameObject.activeInHierarchy) Enable(mb);
        }

        static void Enable(MonoBehaviour mb)
        {
            mb._onEnableCalled = true;
            Call(mb, "OnEnable");
            if (!mb._started && !mb._pendingStart) { mb._pendingStart = true; s_pendingStart.Add(mb); }
        }

        static void Disable(MonoBehaviour mb)
        {
            if (!mb._onEnableCalled) return;
            mb._onEnableCalled = false;
            Call(mb, "OnDisable");
        }

        internal static void EnabledChanged(MonoBehaviour mb)
        {
            GameObject go = mb.gameObject;
            if (go == null || !go._inScene || !mb._awoken || mb._destroyed) return;
            if (mb._enabled && go.activeInHierarchy && !mb._onEnableCalled) Enable(mb);
            else if (!mb._enabled) Disable(mb);
        }

        internal static void Activate(GameObject go)
        {
            if (go._destroyed || !go._activeSelf) return;
            foreach (Component c in go._components.ToArray())
            {
                MonoBehaviour mb = c as MonoBehaviour;
                if (mb != null && go.activeInHierarchy) Wake(mb);
            }
            foreach (Transform child in go.transform.ChildrenSnapshot()) if (go.activeInHierarchy) Activate(child.gameObject);
        }

        internal static void Deactivate(GameObject go)
        {
            foreach (Component c in go._components.ToArray())
            {
                MonoBehaviour mb = c as MonoBehaviour;
                if (mb == null) continue;
                Disable(mb);
                StopCoroutines(mb, null, null, null);
            }
            foreach (Transform child in go.transform.ChildrenSnapshot()) Deactivate(child.gameObject);
        }

        internal static void ParentChanged(GameObject go, bool wasInScene, bool wasActive)
        {
            Transform p = go.transform._parent;
            bool nowInScene = p != null ? p.gameObject._inScene : go._inScene;
            if (nowInScene != wasInScene)
            {
                if (wasInScene && wasActive) Deactivate(go);
                SetInScene(go, nowInScene);
                if (nowInScene && go.activeInHierarchy) Activate(go);
                return;
            }
            if (!nowInScene) return;
            bool nowActive = go.activeInHierarchy;
            if (wasActive && !nowActive) Deactivate(go);
            else if (!wasActive && nowActive) Activate(go);
        }

        internal static void SetInScene(GameObject go, bool inScene)
        {
            if (go._inScene != inScene)
            {
                go._inScene = inScene;
                if (inScene)
                {
                    s_sceneObjects.Add(go);
                    foreach (Component c in go._components) if (c is MonoBehaviour) s_behaviours.Add((MonoBehaviour)c);
                }
                else
                {
                    s_sceneObjects.Remove(go);
                    foreach (Component c in go._components) if (c is MonoBehaviour) s_behaviours.Remove((MonoBehaviour)c);
                }
            }
            foreach (Transform child in go.transform._children) SetInScene(child.gameObject, inScene);
        }

        // ---- destroy ----

        internal static void QueueDestroy(Object obj, float delay)
        {
            DestroyEntry e = new DestroyEntry();
            e.obj = obj;
            e.due = delay <= 0f ? -1f : Time.time + delay;
            s_destroyQueue.Add(e);
        }

        static void ProcessDestroys()
        {
            if (s_destroyQueue.Count == 0) return;
            DestroyEntry[] entries = s_destroyQueue.ToArray();
            s_destroyQueue.RemoveAll(e => e.due < 0f || Time.time >= e.due || e.obj._destroyed);
            foreach (DestroyEntry e in entries)
                if (e.due < 0f || Time.time >= e.due) DestroyNow(e.obj);
        }

        internal static void DestroyNow(Object obj)
        {
            if (obj._destroyed) return;
            GameObject go = obj as GameObject;
            Component comp = obj as Component;
            if (go != null) DestroyGameObject(go);
            else if (comp is Transform) Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead.");
            else if (comp != null)
            {
                MonoBehaviour mb = comp as MonoBehaviour;
                if (mb != null && comp.gameObject._inScene)
                {
                    Disable(mb);
                    if (mb._awoken) Call(mb, "OnDestroy");
                    ForgetBehaviour(mb);
                }
                comp._destroyed = true;
                comp.gameObject._components.Remove(comp);
            }
            else obj._destroyed = true;
        }

        static void DestroyGameObject(GameObject go)
        {
            if (go._destroying) return;
            List<GameObject> tree = new List<GameObject>();
            CollectTree(go, tree);
            foreach (GameObject g in tree) g._destroying = true;
            if (go._inScene && go.activeInHierarchy) Deactivate(go);
            if (go._inScene)
                foreach (GameObject g in tree)
                    foreach (Component c in g._components.ToArray())
                    {
                        MonoBehaviour mb = c as MonoBehaviour;
                        if (mb != null && mb._awoken && !mb._destroyed) Call(mb, "OnDestroy");
                    }
            Transform p = go.transform._parent;
            if (p != null) p._children.Remove(go.transform);
            foreach (GameObject g in tree)
            {
                foreach (Component c in g._components)
                {
                    c._destroyed = true;
                    MonoBehaviour mb = c as MonoBehaviour;
                    if (mb != null) ForgetBehaviour(mb);
                }
                g._destroyed = true;
            }
        }

        static void CollectTree(GameObject go, List<GameObject> tree)
        {
            tree.Add(go);
            foreach (Transform child in go.transform._children) CollectTree(child.gameObject, tree);
        }

        static void ForgetBehaviour(MonoBehaviour mb)
        {
            StopCoroutines(mb, null, null, null);
            CancelInvokes(mb, null);
        }

        // ---- messages ----

        static MethodInfo[] Candidates(Type type, string name)
        {
            lock (s_methodCache)
            {
                Dictionary<string, MethodInfo[]> byName;
                if (!s_methodCache.TryGetValue(type, out byName)) s_methodCache[type] = byName = new Dictionary<string, MethodInfo[]>();
                MethodInfo[] found;
                if (byName.TryGetValue(name, out found)) return found;
                List<MethodInfo> list = new List<MethodInfo>();
                for (Type t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component) && t != typeof(Object) && t != typeof(object); t = t.BaseType)
                    foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                        if (m.Name == name && !m.IsGenericMethodDefinition && m.GetParameters().Length <= 1) list.Add(m);
                return byName[name] = list.ToArray();
            }
        }

        internal static MethodInfo FindMessage(Type type, string name, object value, bool hasValue)
        {
            MethodInfo[] candidates = Candidates(type, name);
            if (hasValue)
                foreach (MethodInfo m in candidates)
                {
                    ParameterInfo[] ps = m.GetParameters();
                    if (ps.Length != 1) continue;
                    Type pt = ps[0].ParameterType;
                    if (value == null ? (!pt.IsValueType || Nullable.GetUnderlyingType(pt) != null) : pt.IsInstanceOfType(value)) return m;
                }
            foreach (MethodInfo m in candidates) if (m.GetParameters().Length == 0) return m;
            return null;
        }

        static void Call(MonoBehaviour mb, string name)
        {
            MethodInfo m = FindMessage(mb.GetType(), name, null, false);
            if (m != null) Invoke(mb, m, null);
        }

        internal static void Invoke(MonoBehaviour mb, MethodInfo m, object[] args)
        {
            object result;
            try { result = m.Invoke(mb, args); }
            catch (TargetInvocationException e) { Report(e.InnerException ?? e); return; }
            catch (Exception e) { Report(e); return; }
            IEnumerator routine = result as IEnumerator;
            if (routine != null && !mb._destroyed && mb.gameObject.activeInHierarchy) StartCoroutine(mb, routine, null);
        }

        static void Report(Exception e)
        {
            Exceptions.Add(e);
            Debug.LogException(e);
        }

        static void CallAll(string name)
        {
            foreach (MonoBehaviour mb in s_behaviours.ToArray())
            {
                if (mb._destroyed || !mb._started || !mb._onEnableCalled) continue;
                Call(mb, name);
            }
        }

        static void Broadcast(string name, object value, bool hasValue)
        {
            foreach (MonoBehaviour mb in s_behaviours.ToArray())
            {
                if (mb._destroyed || !mb._awoken || !mb.gameObject._inScene || !mb.gameObject.activeInHierarchy) continue;
                MethodInfo m = FindMessage(mb.GetType(), name, value, hasValue);
                if (m != null) Invoke(mb, m, m.GetParameters().Length == 1 ? new object[] { value } : null);
            }
        }

        static void RunStarts()
        {
            while (s_pendingStart.Count > 0)
            {
                MonoBehaviour[] batch = s_pendingStart.ToArray();
                s_pendingStart.Clear();
                foreach (MonoBehaviour mb in batch)
                {
                    mb._pendingStart = false;
                    if (mb._destroyed || mb._started || !mb._onEnableCalled) continue;
                    mb._started = true;
                    Call(mb, "Start");
                }
            }
        }

        // ---- coroutines ----

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine, string methodName)
        {
            Coroutine co = new Coroutine();
            co._owner = owner; co._root = routine; co._methodName = methodName;
            co._stack.Push(routine);
            s_routines.Add(co);
            Advance(co);
            return co;
        }

        static void Advance(Coroutine co)
        {
            while (!co._done)
            {
                if (co._stack.Count == 0)
                {
                    co._done = true;
                    foreach (Coroutine waiter in s_routines.ToArray())
                        if (!waiter._done && ReferenceEquals(waiter._wait, co) && !waiter._owner._destroyed) Advance(waiter);
                    return;
                }
                IEnumerator top = co._stack.Peek();
                bool more;
                try { more = top.MoveNext(); }
                catch (Exception e) { co._done = true; Report(e); return; }
                if (co._done) return;
                if (!more) { co._stack.Pop(); continue; }
                object current = top.Current;
                IEnumerator nested = current as IEnumerator;
                if (nested != null) { co._stack.Push(nested); continue; }
                co._wait = current;
                co._waitTick = s_tick;
                WaitForSeconds ws = current as WaitForSeconds;
                if (ws != null) co._resumeAt = Time.time + ws.m_Seconds;
                return;
            }
        }

        // phase 0: after Update, 1: after FixedUpdate, 2: end of frame
        static void ResumeRoutines(int phase, int tick)
        {
            foreach (Coroutine co in s_routines.ToArray())
            {
                if (co._done || co._waitTick >= tick) continue;
                if (co._owner._destroyed) { co._done = true; continue; }
                object w = co._wait;
                bool ready;
                if (phase == 1) ready = w is WaitForFixedUpdate;
                else if (phase == 2) ready = w is WaitForEndOfFrame;
                else if (w is WaitForFixedUpdate || w is WaitForEndOfFrame) ready = false;
                else if (w is WaitForSeconds) ready = Time.time >= co._resumeAt;
                else if (w is Coroutine) ready = ((Coroutine)w)._done;
                else if (w is AsyncOperation) ready = ((AsyncOperation)w).isDone;
                else if (w is WWW) ready = ((WWW)w).isDone;
                else ready = true;
                if (ready) Advance(co);
            }
        }

        internal static void StopCoroutines(MonoBehaviour owner, IEnumerator routine, string methodName, Coroutine handle)
        {
            foreach (Coroutine co in s_routines)
            {
                if (co._done || !ReferenceEquals(co._owner, owner)) continue;
                if (routine != null && !ReferenceEquals(co._root, routine)) continue;
                if (methodName != null && co._methodName != methodName) continue;
                if (handle != null && !ReferenceEquals(co, handle)) continue;
                co._done = true;
            }
        }

        // ---- invokes ----

        internal static void AddInvoke(MonoBehaviour owner, string method, float delay, float rate)
        {
            InvokeEntry e = new InvokeEntry();
            e.owner = owner; e.method = method; e.time = Time.time + delay; e.rate = rate;
            s_invokes.Add(e);
        }

        internal static void CancelInvokes(MonoBehaviour owner, string method)
        {
            foreach (InvokeEntry e in s_invokes)
                if (ReferenceEquals(e.owner, owner) && (method == null || e.method == method)) e.cancelled = true;
        }

        internal static bool IsInvoking(MonoBehaviour owner, string method)
        {
            foreach (InvokeEntry e in s_invokes)
                if (!e.cancelled && ReferenceEquals(e.owner, owner) && (method == null || e.method == method)) return true;
            return false;
        }

        static void RunInvokes()
        {
            foreach (InvokeEntry e in s_invokes.ToArray())
            {
                if (e.cancelled || Time.time < e.time) continue;
                if (e.owner._destroyed) { e.cancelled = true; continue; }
                if (e.rate > 0f) e.time += e.rate;
                else e.cancelled = true;
                MethodInfo m = FindMessage(e.owner.GetType(), e.method, null, false);
                if (m != null) Invoke(e.owner, m, null);
                else Debug.LogError("Trying to Invoke method: " + e.owner.GetType().Name + "." + e.method + " couldn't be called.");
            }
        }
    }

    public static class Prefab
    {
        public static GameObject Create(string name) { return new GameObject(name, false); }
    }
}
