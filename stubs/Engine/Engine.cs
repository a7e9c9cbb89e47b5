// Part of the Unity engine stand-in: the player loop (Awake, OnEnable, Start, Update, coroutines, LateUpdate,
// OnGUI, end-of-frame Destroy), scenes by name, the simulated clock and the log.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine.StandIn
{
    public static class Engine
    {
        static readonly List<GameObject> objects = new List<GameObject>();
        static readonly List<Coroutine> coroutines = new List<Coroutine>();
        static readonly List<KeyValuePair<Object, float>> destroyQueue = new List<KeyValuePair<Object, float>>();
        static readonly Dictionary<string, Action> scenes = new Dictionary<string, Action>();
        static readonly Dictionary<string, MethodInfo> methods = new Dictionary<string, MethodInfo>();

        public static int Frame;
        public static float Time;
        /// <summary>
        /// Each Step adds this fixed amount to Time, so the simulated clock ignores how long a
        /// frame really took; Unity instead measures deltaTime from real frame time.
        /// </summary>
        public static float DeltaTime = 1f / 30;
        public static string SceneName = "";
        /// <summary>Errors and exceptions logged so far; tests read it.</summary>
        public static int ErrorCount;
        public static readonly List<string> Log = new List<string>();
        /// <summary>Called when the program asks to quit.</summary>
        public static Action OnQuit;
        internal static readonly object LogLock = new object();

        /// <summary>The log from the given line on, copied while worker threads may still write.</summary>
        public static string[] LogFrom(int start)
        {
            lock (LogLock) return Log.Skip(start).ToArray();
        }

        public static void Write(string line)
        {
            lock (LogLock) { Log.Add(line); Console.WriteLine(line); }
        }

        /// <summary>Drops every object, coroutine and scene: a new player.</summary>
        public static void Reset()
        {
            foreach (var go in objects.ToArray()) if (go.transform.parent == null) DestroyNow(go);
            objects.Clear(); coroutines.Clear(); destroyQueue.Clear(); scenes.Clear();
            Frame = 0; Time = 0; SceneName = ""; ErrorCount = 0;
            lock (LogLock) Log.Clear();
            Input.Reset();
            GUI.Reset();
        }

        internal static void Register(GameObject go) { objects.Add(go); }
        public static IEnumerable<GameObject> AllObjects() { return objects.Where(o => !o.destroyed).ToArray(); }
        public static IEnumerable<GameObject> Roots() { return AllObjects().Where(o => o.transform.parent == null); }

        public static string FullPath(Transform t)
        {
            string path = "";
            for (; t != null; t = t.parent) path = "/" + t.name + path;
            return path;
        }

        #region lifecycle
        internal static MethodInfo FindMethod(Type type, string name)
        {
            string key = type.FullName + ":" + name;
            MethodInfo m;
            if (methods.TryGetValue(key, out m)) return m;
            for (var t = type; t != null && m == null && t != typeof(MonoBehaviour); t = t.BaseType)
                m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                     .Where(x => x.Name == name).OrderBy(x => x.GetParameters().Length).FirstOrDefault();
            return methods[key] = m;
        }

        /// <summary>Calls a message method if the script has one; exceptions are logged as Unity logs them.</summary>
        internal static object Call(Component c, string name, object arg = null)
        {
            var m = FindMethod(c.GetType(), name);
            if (m == null) return null;
            try
            {
                var ps = m.GetParameters();
                object result = m.Invoke(c, ps.Length == 0 ? null : new[] { ps[0].ParameterType == typeof(string) && arg != null ? arg.ToString() : arg });
                if (result is IEnumerator) return StartCoroutine((MonoBehaviour)c, (IEnumerator)result, null);
                return result;
            }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException); }
            return null;
        }

        internal static void SendMessage(GameObject go, string name, object arg)
        {
            foreach (var c in go.components.ToArray()) if (c is MonoBehaviour) Call(c, name, arg);
        }

        /// <summary>Awake once, then OnEnable, for a component whose object is active.</summary>
        internal static void Activate(Component c)
        {
            var mb = c as MonoBehaviour;
            if (mb == null) return;
            if (!mb.awoken) { mb.awoken = true; Call(mb, "Awake"); }
            if (mb.enabled && !mb.enabledCalled && mb.gameObject.activeInHierarchy && !mb.destroyed)
            {
                mb.enabledCalled = true;
                Call(mb, "OnEnable");
            }
        }

        internal static void Deactivate(Component c)
        {
            var mb = c as MonoBehaviour;
            if (mb == null || !mb.enabledCalled) return;
            mb.enabledCalled = false;
            Call(mb, "OnDisable");
        }

        internal static Dictionary<GameObject, bool> ActiveStates(Transform t)
        {
            var d = new Dictionary<GameObject, bool>();
            foreach (var x in t.GetComponentsInChildren<Transform>(true)) d[x.gameObject] = x.gameObject.activeInHierarchy;
            return d;
        }

        internal static void ApplyActiveChanges(Dictionary<GameObject, bool> before)
        {
            foreach (var kv in before)
            {
                var go = kv.Key;
                bool now = go.activeInHierarchy;
                if (now == kv.Value) continue;
                foreach (var c in go.components.ToArray())
                {
                    if (now) Activate(c);
                    else
                    {
                        Deactivate(c);
                        StopCoroutines(c as MonoBehaviour, x => true);
                    }
                }
            }
        }
        #endregion

        #region coroutines
        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine, string methodName)
        {
            var co = new Coroutine { owner = owner, routine = routine, methodName = methodName };
            if (routine == null) { co.done = true; return co; }
            if (!owner.gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
                co.done = true;
                return co;
            }
            co.stack.Push(routine);
            coroutines.Add(co);
            Advance(co);
            return co;
        }

        internal static void StopCoroutines(MonoBehaviour owner, Func<Coroutine, bool> match)
        {
            if (owner == null) return;
            foreach (var co in coroutines.Where(c => c.owner == (object)owner && match(c)).ToArray())
            {
                co.done = true;
                coroutines.Remove(co);
            }
        }

        internal static IEnumerator Delayed(float seconds, Action action)
        {
            yield return new WaitForSeconds(seconds);
            action();
        }

        static void Advance(Coroutine co)
        {
            co.waitUntil = null;
            while (!co.done)
            {
                var top = co.stack.Peek();
                bool more;
                try { more = top.MoveNext(); }
                catch (Exception e) { Debug.LogException(e); more = false; co.stack.Clear(); }
                if (co.done) return;
                if (!more)
                {
                    if (co.stack.Count > 0) co.stack.Pop();
                    if (co.stack.Count == 0) { co.done = true; coroutines.Remove(co); return; }
                    continue;
                }
                object y = top.Current;
                if (y is IEnumerator) { co.stack.Push((IEnumerator)y); continue; }
                int frame = Frame;
                float until = Time + (y is WaitForSeconds ? ((WaitForSeconds)y).seconds : 0);
                if (y is WaitForSeconds) co.waitUntil = () => Time >= until - 1e-5f;
                else if (y is Coroutine) { var other = (Coroutine)y; co.waitUntil = () => other.done; }
                else if (y is AsyncOperation) { var op = (AsyncOperation)y; co.waitUntil = () => op.isDone; }
                else if (y is WWW) { var w = (WWW)y; co.waitUntil = () => w.isDone; }
                else co.waitUntil = () => Frame > frame;
                return;
            }
        }
        #endregion

        #region destroy
        internal static void QueueDestroy(Object obj, float delay)
        {
            if (!ReferenceEquals(obj, null)) destroyQueue.Add(new KeyValuePair<Object, float>(obj, Time + delay));
        }

        public static void DestroyNow(Object obj)
        {
            if (ReferenceEquals(obj, null) || obj.destroyed) return;
            var go = obj as GameObject;
            if (go != null)
            {
                foreach (var child in go.transform.children.ToArray()) DestroyNow(child.gameObject);
                foreach (var c in go.components.OrderBy(x => x is Transform).ToArray()) DestroyComponent(c);
                if (go.transform.parent != null) go.transform.parent.children.Remove(go.transform);
                go.destroyed = true;
                objects.Remove(go);
                return;
            }
            var comp = obj as Component;
            // Destroying a Transform here destroys its whole object; Unity refuses to destroy a
            // Transform and logs an error instead.
            if (comp is Transform) { DestroyNow(comp.gameObject); return; }
            if (comp != null) { DestroyComponent(comp); comp.gameObject.components.Remove(comp); return; }
            obj.destroyed = true;
        }

        static void DestroyComponent(Component c)
        {
            var mb = c as MonoBehaviour;
            if (mb != null)
            {
                Deactivate(mb);
                StopCoroutines(mb, x => true);
                if (mb.awoken) Call(mb, "OnDestroy");
            }
            c.destroyed = true;
        }
        #endregion

        #region scenes
        /// <summary>The host's part registers what each scene holds.</summary>
        public static void RegisterScene(string name, Action build) { scenes[name] = build; }

        /// <summary>Replaces the scene's objects (all but those kept by DontDestroyOnLoad) a few frames later.</summary>
        public static AsyncOperation LoadSceneAsync(string name)
        {
            var op = new AsyncOperation();
            if (!scenes.ContainsKey(name))
            {
                Debug.LogError("Scene '" + name + "' couldn't be loaded because it has not been added to the build settings");
                op.isDone = true;
                return op;
            }
            var host = new GameObject("~SceneLoader").AddComponent<SceneLoader>();
            host.gameObject.persistent = true;
            host.StartCoroutine(LoadScene(name, op, host.gameObject));
            return op;
        }

        static IEnumerator LoadScene(string name, AsyncOperation op, GameObject loader)
        {
            // The load always takes four frames, with progress at 0.225, 0.45, 0.675 and 0.9
            // before the scene is built and 1 after; in Unity the time a load takes depends on
            // what the scene holds.
            for (int i = 1; i <= 4; i++) { op.progress = 0.9f * i / 4; yield return null; }
            LoadSceneNow(name);
            op.progress = 1;
            op.isDone = true;
            DestroyNow(loader);
        }

        public static void LoadSceneNow(string name)
        {
            foreach (var go in Roots().ToArray()) if (!go.persistent) DestroyNow(go);
            SceneName = name;
            Write("[scene] " + name);
            scenes[name]();
        }

        class SceneLoader : MonoBehaviour { }
        #endregion

        #region loop
        /// <summary>Runs one frame of the player loop.</summary>
        public static void Step()
        {
            Frame++;
            Time += DeltaTime;
            Input.BeginFrame();
            // No FixedUpdate and no physics step run in this loop, unlike Unity, which calls
            // FixedUpdate before Update.
            var live = Behaviours();
            foreach (var mb in live) if (Runs(mb) && !mb.started) { mb.started = true; Call(mb, "Start"); }
            foreach (var mb in live) if (Runs(mb) && mb.started) Call(mb, "Update");
            foreach (var co in coroutines.ToArray())
                if (!co.done && co.waitUntil != null && co.waitUntil()) Advance(co);
            foreach (var mb in Behaviours()) if (Runs(mb) && mb.started) Call(mb, "LateUpdate");
            GUI.BeginFrame();
            // OnGUI runs exactly twice per frame here, with no events passed; Unity calls it once
            // per GUI event, usually a layout and a repaint pass plus one pass for each input
            // event.
            for (int pass = 0; pass < 2; pass++)
                foreach (var mb in Behaviours()) if (Runs(mb) && mb.started) Call(mb, "OnGUI");
            GUI.EndFrame();
            foreach (var kv in destroyQueue.ToArray())
                if (kv.Value <= Time + 1e-5f) { destroyQueue.Remove(kv); DestroyNow(kv.Key); }
        }

        /// <summary>How many times faster than real time the clock may run, so that threads and requests keep up.</summary>
        public static float Speed = 4;

        /// <summary>Runs frames for the given simulated seconds.</summary>
        public static void Run(float seconds)
        {
            int frames = Math.Max(1, (int)Math.Round(seconds / DeltaTime));
            var clock = System.Diagnostics.Stopwatch.StartNew();
            for (int i = 1; i <= frames; i++)
            {
                Step();
                int ahead = (int)(i * DeltaTime / Speed * 1000 - clock.ElapsedMilliseconds);
                if (ahead > 0) System.Threading.Thread.Sleep(ahead);
            }
        }

        static bool Runs(MonoBehaviour mb) { return !mb.destroyed && mb.enabled && mb.gameObject.activeInHierarchy; }

        static List<MonoBehaviour> Behaviours()
        {
            var list = new List<MonoBehaviour>();
            foreach (var go in objects.ToArray())
                if (!go.destroyed && go.activeInHierarchy)
                    foreach (var c in go.components) if (c is MonoBehaviour) list.Add((MonoBehaviour)c);
            return list;
        }
        #endregion
    }
}
