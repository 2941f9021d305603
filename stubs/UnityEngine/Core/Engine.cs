// Stand-in for the Unity player loop: the host's frame loop, simulated time, messages, coroutines, invokes and destroys.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;

namespace UnityEngine
{
    using Task = System.Threading.Tasks.Task;
    public static class Engine
    {
        internal const string DontDestroyScene = "DontDestroyOnLoad";
        /// <summary>Simulated seconds per frame.</summary>
        public static float FrameStep = 1f / 30f;
        /// <summary>How long (real time) a tracked task may hold simulated time before the loop goes on without it.</summary>
        public static TimeSpan TrackGrace = TimeSpan.FromSeconds(Env.Float("UNITY_TRACK_GRACE_SECONDS", 30f));
        public static bool HasQuit { get; private set; }

        static readonly List<GameObject> s_Objects = new List<GameObject>();
        static readonly List<MonoBehaviour> s_Behaviours = new List<MonoBehaviour>();
        static readonly List<MonoBehaviour> s_StartQueue = new List<MonoBehaviour>();
        static readonly List<Coroutine> s_Coroutines = new List<Coroutine>();
        static readonly List<Invocation> s_Invokes = new List<Invocation>();
        static readonly List<KeyValuePair<Object, float>> s_Destroys = new List<KeyValuePair<Object, float>>();
        static readonly List<Tracked> s_Tracked = new List<Tracked>();
        static readonly List<Action> s_AfterFrame = new List<Action>();
        static readonly Stopwatch s_Clock = Stopwatch.StartNew();
        static int s_Generation, s_AssetDepth;
        static bool s_InFrame, s_AtEnd;
        static int s_FixedSteps;
        static float s_FixedAccum;
        internal static string s_LoadingScene;

        internal static bool BuildingAsset { get { return s_AssetDepth > 0; } }
        internal static bool InFrame { get { return s_InFrame; } }

        // Host API ---------------------------------------------------------------------------
        public static void RunFrames(int n) { for (int i = 0; i < n && !HasQuit; i++) RunFrame(); }
        public static void RunFor(float simulatedSeconds)
        {
            float end = Time.s_UnscaledTime + simulatedSeconds - FrameStep * 0.5f;
            while (Time.s_UnscaledTime < end && !HasQuit) RunFrame();
        }
        public static bool RunUntil(Func<bool> cond, float maxSimulatedSeconds)
        {
            float end = Time.s_UnscaledTime + maxSimulatedSeconds;
            while (!cond())
            {
                if (Time.s_UnscaledTime >= end || HasQuit) return false;
                RunFrame();
            }
            return true;
        }

        public static void RunFrame()
        {
            if (s_InFrame) throw new InvalidOperationException("RunFrame is not re-entrant");
            s_InFrame = true;
            try
            {
                PumpTracked();
                Input.BeginFrame();
                Time.s_FrameCount++;
                // Unlike Unity, which measures deltaTime from the real time the frame took, every
                // frame here advances by the fixed FrameStep times timeScale, so timeScale 0.5
                // always gives about 0.0167 seconds.
                Time.s_DeltaTime = FrameStep * Time.timeScale;
                // Unscaled time also moves by exactly FrameStep per frame, not by wall-clock time
                // as in Unity, so host speed and stalls never show up in it.
                Time.s_UnscaledTime += FrameStep;
                Time.s_Time += Time.s_DeltaTime;

                s_FixedAccum += Time.s_DeltaTime;
                // Unity's Time.maximumDeltaTime caps how much fixed-step catch-up one frame may
                // do; this stub has no cap. At timeScale 30 a frame adds 1 second, which here runs
                // about 50 FixedUpdate steps of 0.02.
                while (s_FixedAccum >= Time.fixedDeltaTime - 1e-6f && Time.fixedDeltaTime > 0)
                {
                    s_FixedAccum -= Time.fixedDeltaTime;
                    Time.s_FixedTime += Time.fixedDeltaTime;
                    RunStarts();
                    Time.s_InFixed = true;
                    Broadcast(m => m.FixedUpdate);
                    Time.s_InFixed = false;
                    s_FixedSteps++;
                    StepCoroutines(Wait.Fixed);
                }
                RunStarts();
                Broadcast(m => m.Update);
                RunInvokes();
                StepCoroutines(Wait.Frame);
                Broadcast(m => m.LateUpdate);
                StepCoroutines(Wait.EndOfFrame);
                RunDestroys();
                foreach (var a in Drain(s_AfterFrame)) a();
                PlayerPrefs.Flush();
            }
            finally { s_InFrame = false; }
        }

        /// <summary>Empties the scene and every queue, time back to 0, PlayerPrefs reloaded. Builders stay registered.</summary>
        public static void Reset()
        {
            foreach (var go in s_Objects.ToArray()) MarkDestroyed(go);
            s_Objects.Clear(); s_Behaviours.Clear(); s_StartQueue.Clear(); s_Coroutines.Clear(); s_Invokes.Clear();
            s_Destroys.Clear(); s_AfterFrame.Clear();
            lock (s_Tracked) { s_Tracked.Clear(); s_Generation++; }
            Builders.ClearCache();
            Time.ResetClock(); s_FixedAccum = 0;
            Input.Clear();
            HasQuit = false; s_AssetDepth = 0; s_LoadingScene = null;
            SceneManagement.SceneManager.ResetScenes();
            PlayerPrefs.Reload();
            s_DataFolder = null;
        }

        /// <summary>OnApplicationQuit to every behaviour, PlayerPrefs saved; the host loop stops.</summary>
        public static void Quit()
        {
            if (HasQuit) return;
            // Only OnApplicationQuit is sent and PlayerPrefs saved; nothing is destroyed, so
            // OnDisable and OnDestroy do not follow as they do when a Unity player shuts down.
            foreach (var mb in s_Behaviours.ToArray()) Send(mb, "OnApplicationQuit");
            PlayerPrefs.Save();
            HasQuit = true;
        }

        /// <summary>OnApplicationFocus(focus) then OnApplicationPause(!focus) to every behaviour.</summary>
        public static void Focus(bool focus)
        {
            foreach (var mb in s_Behaviours.ToArray()) Send(mb, "OnApplicationFocus", focus);
            foreach (var mb in s_Behaviours.ToArray()) Send(mb, "OnApplicationPause", !focus);
        }

        /// <summary>Holds simulated time (up to TrackGrace of real time) until task ends; then runs onMainThread in the loop.</summary>
        public static void Track(Task task, Action onMainThread = null)
        {
            lock (s_Tracked) s_Tracked.Add(new Tracked { Task = task, Then = onMainThread, Deadline = s_Clock.Elapsed + TrackGrace, Gen = s_Generation });
        }

        /// <summary>With GAME_SERVER_URL set, a non-loopback URL gets its scheme/host/port from it.</summary>
        public static Uri Redirect(Uri uri)
        {
            string s = Environment.GetEnvironmentVariable("GAME_SERVER_URL");
            if (string.IsNullOrEmpty(s) || uri == null || !uri.IsAbsoluteUri || uri.IsLoopback) return uri;
            var target = new Uri(s);
            return new UriBuilder(uri) { Scheme = target.Scheme, Host = target.Host, Port = target.Port }.Uri;
        }

        static string s_DataFolder;
        /// <summary>JUMPBALL_DATA, else 001_JumpBall/Data found upward from the app's base dir (or the working dir).</summary>
        public static string DataFolder
        {
            get
            {
                if (s_DataFolder != null) return s_DataFolder;
                string env = Environment.GetEnvironmentVariable("JUMPBALL_DATA");
                if (!string.IsNullOrEmpty(env)) return s_DataFolder = env;
                foreach (var start in new[] { AppContext.BaseDirectory, Directory.GetCurrentDirectory() })
                    for (var d = new DirectoryInfo(start); d != null; d = d.Parent)
                    {
                        string p = Path.Combine(d.FullName, "001_JumpBall", "Data");
                        if (Directory.Exists(p)) return s_DataFolder = p;
                    }
                return null;
            }
        }

        // Tracked tasks ----------------------------------------------------------------------
        class Tracked { public Task Task; public Action Then; public TimeSpan Deadline; public int Gen; }

        static void PumpTracked()
        {
            while (true)
            {
                Task[] waiting; TimeSpan until = TimeSpan.Zero, now = s_Clock.Elapsed;
                lock (s_Tracked)
                {
                    var w = s_Tracked.Where(t => !t.Task.IsCompleted && t.Deadline > now).ToList();
                    if (w.Count == 0) break;
                    waiting = w.Select(t => t.Task).ToArray();
                    until = w.Min(t => t.Deadline) - now;
                }
                try { Task.WaitAny(waiting, until); } catch { }
            }
            List<Tracked> done;
            lock (s_Tracked)
            {
                done = s_Tracked.Where(t => t.Task.IsCompleted).ToList();
                s_Tracked.RemoveAll(t => t.Task.IsCompleted);
            }
            foreach (var t in done)
                if (t.Gen == s_Generation && t.Then != null)
                    try { t.Then(); } catch (Exception e) { Debug.LogException(e); }
        }

        // Objects ----------------------------------------------------------------------------
        internal static void Register(GameObject go)
        {
            if (BuildingAsset) { go.m_IsAsset = true; return; }
            go.m_Scene = s_LoadingScene ?? SceneManagement.SceneManager.s_Active;
            s_Objects.Add(go);
        }
        internal static void MarkAsset(GameObject go)
        {
            if (go.m_IsAsset) return;
            go.m_IsAsset = true;
            s_Objects.Remove(go);
            foreach (var c in go.m_Components) if (c is MonoBehaviour mb) { s_Behaviours.Remove(mb); s_StartQueue.Remove(mb); }
            foreach (var ch in go.transform.m_Children) MarkAsset(ch.m_GameObject);
        }
        internal static IEnumerable<GameObject> SceneObjects() { return s_Objects.ToArray(); }
        internal static IEnumerable<Component> LiveComponents(Type type)
        {
            foreach (var go in s_Objects.ToArray())
                if (go.activeInHierarchy)
                    foreach (var c in go.m_Components) if (!c.m_Destroyed && type.IsInstanceOfType(c)) yield return c;
        }
        internal static IEnumerable<GameObject> Tree(GameObject go)
        {
            yield return go;
            foreach (var ch in go.transform.m_Children.ToArray())
                foreach (var g in Tree(ch.m_GameObject)) yield return g;
        }

        /// <summary>Awake (once) then OnEnable (if enabled) for a behaviour whose object is active.</summary>
        internal static void Wake(MonoBehaviour mb)
        {
            if (!mb.m_Awoken)
            {
                mb.m_Awoken = true;
                s_Behaviours.Add(mb);
                Send(mb, "Awake");
            }
            RefreshEnabled(mb);
        }
        internal static void RefreshEnabled(MonoBehaviour mb)
        {
            if (mb.m_Destroyed || !mb.m_Awoken) { if (!mb.m_Destroyed && mb.m_Enabled && mb.m_GameObject.activeInHierarchy) Wake(mb); return; }
            bool want = mb.m_Enabled && mb.m_GameObject.activeInHierarchy;
            if (want == mb.m_EnableCalled) return;
            mb.m_EnableCalled = want;
            if (want)
            {
                if (!mb.m_Started && !mb.m_StartQueued) { mb.m_StartQueued = true; s_StartQueue.Add(mb); }
                Send(mb, "OnEnable");
            }
            else Send(mb, "OnDisable");
        }
        internal static void ActiveChanged(GameObject root, bool active)
        {
            foreach (var go in Tree(root).ToArray())
            {
                if (go.m_Destroyed || go.activeInHierarchy != active) continue;
                foreach (var c in go.m_Components.ToArray())
                {
                    if (!(c is MonoBehaviour mb) || mb.m_Destroyed) continue;
                    if (active) Wake(mb);
                    else { RefreshEnabled(mb); StopCoroutines(mb, x => true); }
                }
            }
        }

        internal static void QueueDestroy(Object obj, float t) { s_Destroys.Add(new KeyValuePair<Object, float>(obj, Time.s_Time + t)); }

        internal static void DestroyNow(Object obj)
        {
            if (obj == null) return;
            if (obj is GameObject go)
            {
                foreach (var g in Tree(go).ToArray())
                    foreach (var c in g.m_Components.ToArray())
                        if (c is MonoBehaviour mb && mb.m_EnableCalled) { mb.m_EnableCalled = false; Send(mb, "OnDisable"); }
                foreach (var g in Tree(go).Reverse().ToArray())
                    foreach (var c in g.m_Components.ToArray())
                        if (c is MonoBehaviour mb && mb.m_Awoken && !mb.m_Destroyed) Send(mb, "OnDestroy");
                var p = go.transform.m_Parent;
                if (p != null) p.m_Children.Remove(go.transform);
                MarkDestroyed(go);
            }
            else if (obj is Transform) Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead.");
            else if (obj is Component c)
            {
                if (c is MonoBehaviour mb)
                {
                    if (mb.m_EnableCalled) { mb.m_EnableCalled = false; Send(mb, "OnDisable"); }
                    if (mb.m_Awoken) Send(mb, "OnDestroy");
                    Forget(mb);
                }
                c.m_GameObject?.m_Components.Remove(c);
                c.m_Destroyed = true;
            }
            else obj.m_Destroyed = true;
        }
        static void MarkDestroyed(GameObject go)
        {
            foreach (var g in Tree(go).ToArray())
            {
                g.m_Destroyed = true;
                s_Objects.Remove(g);
                foreach (var c in g.m_Components) { c.m_Destroyed = true; if (c is MonoBehaviour mb) Forget(mb); }
            }
        }
        static void Forget(MonoBehaviour mb)
        {
            s_Behaviours.Remove(mb); s_StartQueue.Remove(mb);
            s_Invokes.RemoveAll(i => i.Owner == mb);
            foreach (var c in s_Coroutines) if (c.m_Owner == mb) c.m_Done = true;
        }
        static void RunDestroys()
        {
            var due = s_Destroys.Where(d => d.Value <= Time.s_Time + 1e-6f).ToList();
            s_Destroys.RemoveAll(d => d.Value <= Time.s_Time + 1e-6f);
            foreach (var d in due) DestroyNow(d.Key);
        }

        internal static void AfterFrame(Action a) { if (s_InFrame) s_AfterFrame.Add(a); else a(); }
        internal static void AtFrameEnd(Action a) { s_AfterFrame.Add(a); }
        static List<T> Drain<T>(List<T> l) { var r = l.ToList(); l.Clear(); return r; }

        /// <summary>Runs build with every object it creates kept as an asset (inactive template outside the scene).</summary>
        internal static GameObject BuildAsset(Func<GameObject> build)
        {
            s_AssetDepth++;
            try { var go = build(); if (go != null) MarkAsset(go); return go; }
            finally { s_AssetDepth--; }
        }

        // Messages ---------------------------------------------------------------------------
        internal static void Send(MonoBehaviour mb, string name, object arg = null)
        {
            var m = Messages.Find(mb.GetType(), name, arg == null ? 0 : 1);
            if (m == null) return;
            object r = Messages.Call(mb, m, arg == null ? null : new[] { arg });
            // Any message sent through here that returns an IEnumerator is run as a coroutine,
            // Awake included, where Unity reports a script error that Awake cannot be a coroutine.
            if (r is IEnumerator e && !mb.m_Destroyed) StartCoroutine(mb, e, name);
        }
        static void Broadcast(Func<Messages.Set, MethodInfo> pick)
        {
            foreach (var mb in s_Behaviours.ToArray())
            {
                if (mb.m_Destroyed || !mb.m_EnableCalled || !mb.m_Started) continue;
                var m = pick(Messages.For(mb.GetType()));
                if (m != null) Messages.Call(mb, m, null);
            }
        }
        static void RunStarts()
        {
            while (true)
            {
                var ready = s_StartQueue.Where(mb => mb.m_EnableCalled && !mb.m_Destroyed).ToList();
                if (ready.Count == 0) return;
                foreach (var mb in ready)
                {
                    s_StartQueue.Remove(mb);
                    if (mb.m_Started || mb.m_Destroyed || !mb.m_EnableCalled) continue;
                    mb.m_Started = true;
                    Send(mb, "Start");
                }
            }
        }

        // Invokes ----------------------------------------------------------------------------
        class Invocation { public MonoBehaviour Owner; public string Name; public float Time, Repeat; }
        internal static void AddInvoke(MonoBehaviour mb, string name, float time, float repeat)
        {
            s_Invokes.Add(new Invocation { Owner = mb, Name = name, Time = Time.s_Time + Math.Max(0, time), Repeat = repeat });
        }
        internal static void CancelInvoke(MonoBehaviour mb, string name) { s_Invokes.RemoveAll(i => i.Owner == mb && (name == null || i.Name == name)); }
        internal static bool IsInvoking(MonoBehaviour mb, string name) { return s_Invokes.Any(i => i.Owner == mb && (name == null || i.Name == name)); }
        static void RunInvokes()
        {
            foreach (var inv in s_Invokes.ToArray())
            {
                if (inv.Time > Time.s_Time + 1e-6f || !s_Invokes.Contains(inv)) continue;
                if (inv.Owner.m_Destroyed) { s_Invokes.Remove(inv); continue; }
                if (inv.Repeat > 0) inv.Time += inv.Repeat; else s_Invokes.Remove(inv);
                var m = Messages.Find(inv.Owner.GetType(), inv.Name, 0);
                if (m == null) Debug.LogError("Trying to Invoke method: " + inv.Owner.GetType().Name + "." + inv.Name + " couldn't be called.");
                else Messages.Call(inv.Owner, m, null);
            }
        }

        // Coroutines -------------------------------------------------------------------------
        internal enum Wait { Frame, Fixed, EndOfFrame }

        internal static Coroutine StartCoroutine(MonoBehaviour mb, IEnumerator routine, string method)
        {
            if (routine == null) return null;
            if (mb.m_Destroyed || !mb.m_GameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + mb.name + "' is inactive!");
                return null;
            }
            var c = new Coroutine { m_Owner = mb, m_Root = routine, m_Method = method };
            c.m_Stack.Push(routine);
            s_Coroutines.Add(c);
            Advance(c);
            return c;
        }
        internal static void StopCoroutines(MonoBehaviour mb, Func<Coroutine, bool> which)
        {
            foreach (var c in s_Coroutines) if (c.m_Owner == mb && which(c)) c.m_Done = true;
        }

        static void Advance(Coroutine c)
        {
            while (!c.m_Done)
            {
                if (c.m_Owner.m_Destroyed) { c.m_Done = true; break; }
                var top = c.m_Stack.Peek();
                bool more;
                try { more = top.MoveNext(); }
                catch (Exception e) { Debug.LogException(e); c.m_Done = true; break; }
                if (!more)
                {
                    c.m_Stack.Pop();
                    if (c.m_Stack.Count == 0) c.m_Done = true;
                    continue;
                }
                object y = top.Current;
                if (y is IEnumerator ie) { c.m_Stack.Push(ie); continue; }
                c.m_Yield = y;
                c.m_Frame = Time.s_FrameCount;
                c.m_Until = y is WaitForSeconds w ? Time.s_Time + w.m_Seconds : 0f;
                c.m_AtEnd = s_AtEnd; c.m_Fixed = s_FixedSteps;
                return;
            }
            s_Coroutines.Remove(c);
        }

        static bool Ready(Coroutine c, Wait phase)
        {
            object y = c.m_Yield;
            if (y is WaitForFixedUpdate) return phase == Wait.Fixed && c.m_Fixed < s_FixedSteps;
            if (y is WaitForEndOfFrame) return phase == Wait.EndOfFrame && !(c.m_Frame == Time.s_FrameCount && c.m_AtEnd);
            if (phase != Wait.Frame || c.m_Frame >= Time.s_FrameCount) return false;
            if (y is WaitForSeconds) return Time.s_Time >= c.m_Until - 1e-5f;
            if (y is Coroutine other) return other.m_Done;
            if (y is AsyncOperation op) return op.isDone;
            return true;
        }

        static void StepCoroutines(Wait phase)
        {
            s_AtEnd = phase == Wait.EndOfFrame;
            foreach (var c in s_Coroutines.ToArray())
            {
                if (c.m_Done) { s_Coroutines.Remove(c); continue; }
                if (c.m_Owner.m_Destroyed || !c.m_Owner.m_GameObject.activeInHierarchy) { c.m_Done = true; s_Coroutines.Remove(c); continue; }
                if (Ready(c, phase)) Advance(c);
            }
            s_AtEnd = false;
        }
    }

    /// <summary>Registry of the scene and prefab builders by name (the scenes and prefabs the editor would hold).</summary>
    public static class Builders
    {
        static readonly Dictionary<string, Action> s_Scenes = new Dictionary<string, Action>();
        static readonly Dictionary<string, Func<GameObject>> s_Prefabs = new Dictionary<string, Func<GameObject>>();
        static readonly Dictionary<string, GameObject> s_Built = new Dictionary<string, GameObject>();

        public static void RegisterScene(string name, Action build) { s_Scenes[name] = build; }
        public static void RegisterPrefab(string name, Func<GameObject> build) { s_Prefabs[name] = build; s_Built.Remove(name); }
        public static bool HasScene(string name) { return name != null && s_Scenes.ContainsKey(name); }
        public static bool HasPrefab(string name) { return name != null && s_Prefabs.ContainsKey(name); }
        /// <summary>The prefab asset (built once, kept outside the scene), or null when none is registered.</summary>
        public static GameObject Prefab(string name)
        {
            GameObject go;
            if (name == null) return null;
            if (s_Built.TryGetValue(name, out go) && go != null) return go;
            Func<GameObject> b;
            if (!s_Prefabs.TryGetValue(name, out b)) return null;
            go = Engine.BuildAsset(b);
            if (go != null) s_Built[name] = go;
            return go;
        }
        internal static Action Scene(string name) { Action a; return name != null && s_Scenes.TryGetValue(name, out a) ? a : null; }
        internal static void ClearCache() { s_Built.Clear(); }
    }

    static class Env
    {
        public static float Float(string name, float def)
        {
            float f; var s = Environment.GetEnvironmentVariable(name);
            return s != null && float.TryParse(s, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out f) ? f : def;
        }
        public static string Str(string name, string def) { var s = Environment.GetEnvironmentVariable(name); return string.IsNullOrEmpty(s) ? def : s; }
    }

    public static class Time
    {
        internal static float s_Time, s_DeltaTime, s_UnscaledTime, s_FixedTime;
        internal static int s_FrameCount;
        internal static bool s_InFixed;
        public static float time { get { return s_InFixed ? s_FixedTime : s_Time; } }
        public static float deltaTime { get { return s_InFixed ? fixedDeltaTime : s_DeltaTime; } }
        public static float unscaledTime { get { return s_UnscaledTime; } }
        public static float fixedTime { get { return s_FixedTime; } }
        public static float fixedDeltaTime { get; set; } = 0.02f;
        /// <summary>
        /// Unity returns real wall-clock seconds since startup here; this stub returns the
        /// simulated unscaled clock, which grows by FrameStep per frame and restarts at 0 on
        /// Engine.Reset.
        /// </summary>
        public static float realtimeSinceStartup { get { return s_UnscaledTime; } }
        public static float timeScale { get; set; } = 1f;
        public static int frameCount { get { return s_FrameCount; } }
        internal static void ResetClock()
        {
            s_Time = s_DeltaTime = s_UnscaledTime = s_FixedTime = 0; s_FrameCount = 0;
            timeScale = 1f; fixedDeltaTime = 0.02f;
        }
    }

    /// <summary>Per-type cache of message methods found by reflection (private and inherited too).</summary>
    static class Messages
    {
        internal sealed class Set { public MethodInfo Update, FixedUpdate, LateUpdate; }
        static readonly Dictionary<Type, Set> s_Sets = new Dictionary<Type, Set>();
        static readonly Dictionary<string, MethodInfo> s_Methods = new Dictionary<string, MethodInfo>();

        internal static Set For(Type t)
        {
            Set s;
            if (!s_Sets.TryGetValue(t, out s))
                s_Sets[t] = s = new Set { Update = Find(t, "Update", 0), FixedUpdate = Find(t, "FixedUpdate", 0), LateUpdate = Find(t, "LateUpdate", 0) };
            return s;
        }
        internal static MethodInfo Find(Type t, string name, int args)
        {
            string key = t.AssemblyQualifiedName + "|" + name + "|" + args;
            MethodInfo m;
            if (s_Methods.TryGetValue(key, out m)) return m;
            for (var x = t; x != null && x != typeof(MonoBehaviour) && m == null; x = x.BaseType)
                foreach (var mi in x.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (mi.Name == name && mi.GetParameters().Length == args && !mi.ContainsGenericParameters) { m = mi; break; }
            return s_Methods[key] = m;
        }
        internal static object Call(object target, MethodInfo m, object[] args)
        {
            try { return m.Invoke(target, args); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); }
            catch (ArgumentException e) { Debug.LogException(e); }
            return null;
        }
    }
}
