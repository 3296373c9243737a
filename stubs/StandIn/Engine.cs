// Stand-in for Unity's player loop (not Unity's code): the host/tests drive frames, scenes, pointer state and read the log here.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.SceneManagement;
using Object = UnityEngine.Object;

namespace StandIn
{
    public sealed class LogEntry
    {
        public LogType Type { get; }
        public string Message { get; }
        public Exception Exception { get; }
        internal LogEntry(LogType type, string message, Exception exception) { Type = type; Message = message; Exception = exception; }
        public override string ToString() => $"[{Type}] {Message}" + (Exception != null ? "\n" + Exception : "");
    }

    public static class Engine
    {
        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<Component> comps = new List<Component>();
        internal static readonly List<AsyncOperation> ops = new List<AsyncOperation>();
        internal static readonly List<Invocation> invokes = new List<Invocation>();
        static readonly List<Coroutine> coroutines = new List<Coroutine>();
        static readonly List<(Object obj, double time)> destroyQueue = new List<(Object, double)>();
        static readonly List<GameObject> pending = new List<GameObject>();
        static readonly List<Component> startQueue = new List<Component>();
        static readonly List<LogEntry> logs = new List<LogEntry>();
        static readonly Dictionary<(Type, string, int), MethodInfo> methods = new Dictionary<(Type, string, int), MethodInfo>();
        static double time, unscaledTime, fixedTime;
        internal static int Suspend;

        internal sealed class Invocation { public MonoBehaviour owner; public string method; public double time; public float repeat; }

        // ---------------- public side (host and tests) ----------------
        /// <summary>Length of one frame in seconds (unscaled).</summary>
        public static float DeltaTime { get; set; } = 1f / 60f;
        public static Vector2 PointerPosition { get; set; }
        public static bool PointerPressed { get; set; }
        internal static readonly HashSet<string> pressedActions = new HashSet<string>();
        /// <summary>Presses the input action of that name (e.g. "AltEnter") for one frame: the next one, or the one running.</summary>
        public static void PressAction(string name) => pressedActions.Add(name);
        /// <summary>The project's 2D physics settings: colliders on these two layers neither touch nor trigger each other (until Reset).</summary>
        public static void IgnoreLayerCollision2D(int layer1, int layer2) => Physics2D.IgnoreLayers(layer1, layer2);
        public static IReadOnlyList<LogEntry> Logs => logs;
        public static event Action<LogEntry> Logged;
        public static IReadOnlyList<string> OpenedUrls => Application.openedUrls;
        public static bool QuitRequested => Application.quitRequested;
        public static bool Started { get; private set; }

        internal static event Action Tick;
        internal static event Action Resetting;

        public static void Configure(string companyName, string productName, string version)
        {
            Application.companyName = companyName; Application.productName = productName; Application.version = version;
        }

        public static void RegisterScene(string name, Action<Scene> builder)
        {
            SceneManager.builders.RemoveAll(b => b.name == name);
            SceneManager.builders.Add((name, builder));
        }
        public static void RegisterScene(string name, Action builder) => RegisterScene(name, _ => builder());

        /// <summary>Registers a prefab asset (an object that stays asleep, e.g. under an inactive holder) under its path, for Resources and Addressables.</summary>
        public static void RegisterPrefab(string path, GameObject prefab) => Resources.prefabs[path] = prefab;

        /// <summary>The player's window gains or loses focus: Application.isFocused, then OnApplicationFocus on every active object.</summary>
        public static void SetFocus(bool focused)
        {
            Application.isFocused = focused;
            foreach (var go in LiveObjects().Where(o => o.activeInHierarchy).ToArray()) SendMessageTo(go, "OnApplicationFocus", focused);
        }

        public static void Start(Action buildBootScene) => Start("Boot", _ => buildBootScene());
        /// <summary>Runs BeforeSceneLoad hooks, loads the boot scene (Awake/OnEnable), then the other start-up hooks.</summary>
        public static void Start(string bootSceneName, Action<Scene> buildBootScene)
        {
            // The Windows tools the game starts (reg) are stand-ins in windows/ beside the game: put them on PATH.
            var tools = System.IO.Path.Combine(AppContext.BaseDirectory, "windows");
            var path = Environment.GetEnvironmentVariable("PATH") ?? "";
            if (!path.StartsWith(tools)) Environment.SetEnvironmentVariable("PATH", tools + System.IO.Path.PathSeparator + path);
            // The native stand-ins (user32, winmm) read the C environment, which .NET's SetEnvironmentVariable leaves alone.
            setenv("HOME", Environment.GetEnvironmentVariable("HOME"), 1);
            var hooks = FindHooks(buildBootScene.Method.DeclaringType?.Assembly);
            foreach (var h in hooks.Where(h => h.before)) Guard(() => h.method.Invoke(null, null));
            if (SceneManager.BuildIndex(bootSceneName) < 0) SceneManager.builders.Insert(0, (bootSceneName, buildBootScene));
            else RegisterScene(bootSceneName, buildBootScene);
            SceneManager.LoadScene(bootSceneName);
            foreach (var h in hooks.Where(h => !h.before)) Guard(() => h.method.Invoke(null, null));
            Started = true;
        }

        [System.Runtime.InteropServices.DllImport("libc")] static extern int setenv(string name, string value, int overwrite);

        public static void Step(int frames)
        {
            for (int i = 0; i < frames; i++) Step();
        }

        /// <summary>Runs one frame: Start, FixedUpdate (each fixed step due), Update, invokes, coroutines, Tick, LateUpdate, end-of-frame coroutines
        /// (then the pressed actions are let go), destroys, async operations.</summary>
        public static void Step()
        {
            float dt = DeltaTime, sdt = dt * Time.timeScale;
            time += sdt; unscaledTime += dt;
            Time.frameCount++;
            Time.deltaTime = sdt; Time.unscaledDeltaTime = dt;
            // realtimeSinceStartup advances only with stepped frames, by DeltaTime each, not with
            // the wall clock as in Unity.
            Time.time = (float)time; Time.unscaledTime = Time.realtimeSinceStartup = (float)unscaledTime;
            Time.timeSinceLevelLoad += sdt;

            RunStarts();
            // Fixed steps of Time.fixedDeltaTime catch up with game time; during them deltaTime reads the fixed step.
            for (; fixedTime + Time.fixedDeltaTime <= time + 1e-6; fixedTime += Time.fixedDeltaTime)
            {
                // Unity limits catch-up with Time.maximumDeltaTime, but nothing caps these steps
                // here. For example, DeltaTime 0.1 with the default fixedDeltaTime of 0.02 runs
                // FixedUpdate five times in one frame.
                Time.deltaTime = Time.fixedDeltaTime;
                CallLoop(2);
            }
            Time.deltaTime = sdt;
            CallLoop(0);
            RunInvokes();
            RunCoroutines(false);
            if (Tick != null) foreach (Action a in Tick.GetInvocationList()) Guard(a);
            CallLoop(1);
            RunCoroutines(true);
            pressedActions.Clear();
            FlushDestroys();
            bool blocked = false;
            foreach (var op in ops.ToArray())
            {
                if (op.blocksQueue && blocked) continue;
                if (op.TryComplete()) ops.Remove(op);
                else if (op.blocksQueue) blocked = true;
            }
            coroutines.RemoveAll(c => c.done);
            objects.RemoveAll(o => o.destroyed);
            comps.RemoveAll(c => c.destroyed);
        }

        public static bool RunUntil(Func<bool> condition, int maxFrames = 10000)
        {
            for (int i = 0; i < maxFrames; i++)
            {
                if (condition()) return true;
                Step();
            }
            return condition();
        }

        /// <summary>Drops the whole world: objects, scenes, builders, PlayerPrefs memory, time, logs; raises Resetting.</summary>
        public static void Reset()
        {
            // As a closing player does: every live object is disabled and destroyed (OnDisable/OnDestroy) first.
            Suspend = 0;
            foreach (var go in objects.Where(o => !o.destroyed && o.transform._parent == null).ToArray()) Guard(() => DestroyNow(go));
            if (Resetting != null) foreach (Action a in Resetting.GetInvocationList()) Guard(a);
            foreach (var c in comps.ToArray()) { c.destroyed = true; Guard(c.StandInDestroyed); }
            foreach (var o in objects) { o.destroyed = true; foreach (var c in o.comps) c.destroyed = true; }
            objects.Clear(); comps.Clear(); ops.Clear(); invokes.Clear(); coroutines.Clear(); destroyQueue.Clear();
            pending.Clear(); startQueue.Clear(); logs.Clear();
            Suspend = 0;
            SceneManager.ResetState();
            PlayerPrefs.ResetState();
            Resources.ResetState();
            Application.ResetState();
            time = unscaledTime = fixedTime = 0;
            Time.frameCount = 0; Time.deltaTime = Time.unscaledDeltaTime = Time.time = Time.unscaledTime = Time.realtimeSinceStartup = Time.timeSinceLevelLoad = 0;
            Time.timeScale = 1; Time.fixedDeltaTime = 0.02f;
            DeltaTime = 1f / 60f;
            PointerPosition = default; PointerPressed = false; pressedActions.Clear();
            Started = false;
        }

        // ---------------- lifecycle ----------------
        internal static IEnumerable<GameObject> LiveObjects() => objects.Where(o => !o.destroyed);

        internal static void Created(GameObject go)
        {
            objects.Add(go);
            if (Suspend > 0) pending.Add(go);
        }

        internal static void EndSuspend()
        {
            if (--Suspend > 0) return;
            while (pending.Count > 0)
            {
                var list = pending.Distinct().ToList();
                pending.Clear();
                foreach (var go in list) Refresh(go);
            }
        }

        internal static void Refresh(GameObject go)
        {
            if (Suspend > 0) { pending.Add(go); return; }
            if (go.destroyed) return;
            foreach (var c in go.comps.ToArray()) Refresh(c);
            foreach (var ch in go.transform.children.ToArray()) Refresh(ch.gameObject);
        }

        // Brings a component's Awake/OnEnable/OnDisable state in line with its object's active state and its enabled flag.
        internal static void Refresh(Component c)
        {
            var go = c.gameObject;
            if (go == null || c.destroyed) return;
            if (Suspend > 0) { pending.Add(go); return; }
            bool active = go.activeInHierarchy;
            if (active && !c.awoken)
            {
                c.awoken = true;
                Call(c, "Awake");
                if (c.destroyed) return;
                active = go.activeInHierarchy;
            }
            bool run = active && (!(c is Behaviour b) || b._enabled);
            if (run && !c.enableRan)
            {
                c.enableRan = true;
                Call(c, "OnEnable");
                if (!c.started && !c.startQueued) { c.startQueued = true; startQueue.Add(c); }
            }
            else if (!run && c.enableRan) Disable(c);
            if (!active && c is MonoBehaviour mb) StopCoroutines(mb, _ => true);
        }

        // A component stops running: OnDisable, and a 2D collider leaves the pairs it was in.
        static void Disable(Component c)
        {
            c.enableRan = false;
            Call(c, "OnDisable");
            if (c is Collider2D collider) Physics2D.Left(collider);
        }

        static void RunStarts()
        {
            for (int round = 0; startQueue.Count > 0 && round < 100; round++)
            {
                var list = startQueue.ToArray();
                startQueue.Clear();
                foreach (var c in list)
                {
                    c.startQueued = false;
                    if (c.destroyed || !c.enableRan || c.started) continue;
                    c.started = true;
                    Call(c, "Start");
                }
            }
        }

        internal static void ScheduleDestroy(Object obj, float delay) => destroyQueue.Add((obj, time + delay));

        static void FlushDestroys()
        {
            for (int round = 0; round < 100; round++)
            {
                var due = destroyQueue.Where(d => d.time <= time + 1e-6).ToList();
                if (due.Count == 0) return;
                destroyQueue.RemoveAll(d => d.time <= time + 1e-6);
                foreach (var d in due) DestroyNow(d.obj);
            }
        }

        internal static void DestroyNow(Object obj)
        {
            if (!obj) return;
            if (obj is GameObject go)
            {
                var all = go.InChildren(true).ToList();
                foreach (var c in all) if (c.enableRan) Disable(c);
                foreach (var c in all) DestroyComponent(c);
                foreach (var t in go.transform.GetComponentsInChildren<Transform>(true)) t.gameObject.destroyed = true;
                go.transform._parent?.children.Remove(go.transform);
            }
            else if (obj is Transform) Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead.");
            else if (obj is Component c)
            {
                if (c.enableRan) Disable(c);
                DestroyComponent(c);
                c.gameObject.comps.Remove(c);
            }
            else
            {
                if (obj is ScriptableObject) { Call(obj, "OnDisable"); Call(obj, "OnDestroy"); }
                obj.destroyed = true;
            }
        }

        static void DestroyComponent(Component c)
        {
            if (c.destroyed) return;
            if (c is MonoBehaviour mb) { StopCoroutines(mb, _ => true); invokes.RemoveAll(i => i.owner == mb); }
            if (c.awoken) Call(c, "OnDestroy");
            Guard(c.StandInDestroyed);
            c.destroyed = true;
        }

        internal static IEnumerable<Object> FindAll(Type type, bool includeInactive)
        {
            foreach (var go in LiveObjects().ToArray())
            {
                if (!includeInactive && !go.activeInHierarchy) continue;
                if (type.IsInstanceOfType(go)) yield return go;
                foreach (var c in go.comps) if (type.IsInstanceOfType(c)) yield return c;
            }
        }

        // ---------------- messages ----------------
        internal static MethodInfo FindMethod(Type type, string name, int paramCount)
        {
            if (methods.TryGetValue((type, name, paramCount), out var m)) return m;
            for (var t = type; t != null && m == null; t = t.BaseType)
                m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .FirstOrDefault(x => x.Name == name && x.GetParameters().Length == paramCount && !x.IsGenericMethodDefinition);
            return methods[(type, name, paramCount)] = m;
        }

        static readonly Dictionary<Type, MethodInfo[]> loopMethods = new Dictionary<Type, MethodInfo[]>();
        // Update (0), LateUpdate (1) or FixedUpdate (2) on every started, enabled MonoBehaviour of an active object.
        static void CallLoop(int which)
        {
            foreach (var c in comps.ToArray())
            {
                if (!(c is MonoBehaviour) || !c.started || !c.enableRan || c.destroyed) continue;
                var t = c.GetType();
                if (!loopMethods.TryGetValue(t, out var ms))
                    loopMethods[t] = ms = new[] { FindMethod(t, "Update", 0), FindMethod(t, "LateUpdate", 0), FindMethod(t, "FixedUpdate", 0) };
                if (ms[which] == null) continue;
                try { ms[which].Invoke(c, null); }
                catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e, c); }
            }
        }

        // Calls a Unity message (Awake, Update ...) on a MonoBehaviour or ScriptableObject; exceptions are logged.
        internal static void Call(Object target, string name)
        {
            if (!(target is MonoBehaviour) && !(target is ScriptableObject)) return;
            var m = FindMethod(target.GetType(), name, 0);
            if (m == null) return;
            object result = null;
            try { result = m.Invoke(target, null); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e, target); }
            if (result is IEnumerator routine && target is MonoBehaviour mb) StartCoroutine(mb, routine, name);
        }

        /// <summary>Calls method (with arg when it takes one) on every enabled MonoBehaviour of go that declares it.</summary>
        internal static void SendMessageTo(GameObject go, string method, object arg)
        {
            if (!go) return;
            foreach (var c in go.comps.ToArray())
            {
                if (!(c is MonoBehaviour mb) || !mb._enabled || mb.destroyed) continue;
                var m = FindMethod(mb.GetType(), method, 1);
                var args = m != null ? new[] { arg } : null;
                m ??= FindMethod(mb.GetType(), method, 0);
                if (m == null) continue;
                try
                {
                    var result = m.Invoke(mb, args);
                    if (result is IEnumerator routine) StartCoroutine(mb, routine, method);
                }
                catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e, mb); }
            }
        }

        internal static void Guard(Action a)
        {
            if (a == null) return;
            try { a(); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); }
            catch (Exception e) { Debug.LogException(e); }
        }

        internal static void AddLog(LogType type, object message, Exception exception, Object context)
        {
            var entry = new LogEntry(type, message?.ToString() ?? "Null", exception);
            logs.Add(entry);
            var h = Logged;
            if (h != null) foreach (Action<LogEntry> a in h.GetInvocationList()) try { a(entry); } catch { /* a printer's fault must not stop the frame */ }
        }

        // ---------------- coroutines and invokes ----------------
        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine, string method)
        {
            if (routine == null) { Debug.LogError("Coroutine couldn't be started: routine is null."); return null; }
            if (!owner || !owner.gameObject.activeInHierarchy)
            {
                Debug.LogError($"Coroutine couldn't be started because the the game object '{owner?.name}' is inactive!");
                return null;
            }
            var co = new Coroutine { owner = owner, root = routine, method = method };
            co.stack.Push(routine);
            coroutines.Add(co);
            Advance(co);
            return co;
        }

        internal static void StopCoroutines(MonoBehaviour owner, Func<Coroutine, bool> which)
        {
            foreach (var co in coroutines) if (co.owner == (object)owner && !co.done && which(co)) co.done = true;
        }

        static void Advance(Coroutine co)
        {
            while (!co.done)
            {
                var top = co.stack.Peek();
                bool more;
                try { more = top.MoveNext(); }
                catch (Exception e) { Debug.LogException(e, co.owner); co.done = true; return; }
                if (co.done) return;
                if (!more)
                {
                    co.stack.Pop();
                    if (co.stack.Count == 0) co.done = true;
                    continue;
                }
                var y = top.Current;
                if (y is IEnumerator nested) { co.stack.Push(nested); continue; }
                co.wait = y;
                co.waitFrame = Time.frameCount;
                if (y is WaitForSeconds w) co.waitUntil = time + w.seconds;
                return;
            }
        }

        static bool Ready(Coroutine co) => co.wait switch
        {
            WaitForSeconds _ => Time.frameCount > co.waitFrame && time + 1e-6 >= co.waitUntil,
            Coroutine other => other.done,
            AsyncOperation op => op.isDone,
            _ => Time.frameCount > co.waitFrame,
        };

        static void RunCoroutines(bool endOfFrame)
        {
            foreach (var co in coroutines.ToArray())
                if (!co.done && (co.wait is WaitForEndOfFrame) == endOfFrame && (endOfFrame || Ready(co)))
                    Advance(co);
        }

        internal static void AddInvoke(MonoBehaviour owner, string method, float delay, float repeat) =>
            invokes.Add(new Invocation { owner = owner, method = method, time = time + delay, repeat = repeat });

        static void RunInvokes()
        {
            foreach (var inv in invokes.OrderBy(i => i.time).ToArray())
            {
                if (!invokes.Contains(inv) || inv.time > time + 1e-6) continue;
                if (inv.repeat > 0) inv.time += inv.repeat; else invokes.Remove(inv);
                if (inv.owner) Call(inv.owner, inv.method);
            }
        }

        // ---------------- [RuntimeInitializeOnLoadMethod] ----------------
        static List<(MethodInfo method, bool before)> FindHooks(Assembly extra)
        {
            var stubs = typeof(Engine).Assembly;
            var seen = new HashSet<string>();
            var todo = new Queue<Assembly>(AppDomain.CurrentDomain.GetAssemblies().Append(extra).Where(a => a != null));
            var result = new List<(MethodInfo, bool)>();
            while (todo.Count > 0)
            {
                var a = todo.Dequeue();
                if (!seen.Add(a.FullName)) continue;
                var refs = a.GetReferencedAssemblies();
                if (a != stubs && !refs.Any(r => r.Name == stubs.GetName().Name)) continue;
                foreach (var r in refs)
                    if (!seen.Contains(r.FullName) && !r.Name.StartsWith("System") && !r.Name.StartsWith("Microsoft") && r.Name != "netstandard" && r.Name != "mscorlib")
                        try { todo.Enqueue(Assembly.Load(r)); } catch (Exception) { /* not shipped: nothing to scan */ }
                Type[] types;
                try { types = a.GetTypes(); } catch (ReflectionTypeLoadException e) { types = e.Types.Where(t => t != null).ToArray(); }
                foreach (var t in types)
                    foreach (var m in t.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                        foreach (var attr in m.GetCustomAttributes(false).Where(x => x.GetType().Name == "RuntimeInitializeOnLoadMethodAttribute"))
                        {
                            var lt = attr.GetType().GetProperty("loadType")?.GetValue(attr)?.ToString();
                            result.Add((m, lt != null && lt != "AfterSceneLoad"));
                        }
            }
            return result;
        }
    }
}
