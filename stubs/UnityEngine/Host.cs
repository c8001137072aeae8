// Stand-in for the Unity engine (not the engine): the frame loop that a host program drives, the
// script messages, Invoke, coroutines, Destroy, scene loading and time.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    /// <summary>
    /// What the engine's player does around the scripts. A host program sets Scenes and LayOut,
    /// calls Start with the first scene and then Frame once per frame.
    /// </summary>
    public static class Host
    {
        /// <summary>The scenes in the build, for Application.CanStreamedLevelBeLoaded.</summary>
        public static Func<string, bool> Scenes = name => false;
        /// <summary>Creates the objects of the named scene.</summary>
        public static Action<string> LayOut = name => { };
        /// <summary>Overrides Application.isBatchMode when set.</summary>
        public static bool? BatchMode;
        /// <summary>
        /// Only Application.Quit sets this, and nothing here stops the scripts, so the host has to
        /// check it and stop calling Frame.
        /// </summary>
        public static bool QuitRequested { get; internal set; }
        /// <summary>Exceptions that scripts threw; each is also printed, as the engine logs them.</summary>
        public static readonly List<Exception> Errors = new List<Exception>();

        static readonly Dictionary<Type, List<Component>> byType = new Dictionary<Type, List<Component>>();
        static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        static readonly List<MonoBehaviour> pendingAwake = new List<MonoBehaviour>();
        static readonly List<(float at, Object target)> doomed = new List<(float, Object)>();
        static readonly List<(float at, MonoBehaviour owner, string method)> invokes = new List<(float, MonoBehaviour, string)>();
        static readonly List<Coroutine> routines = new List<Coroutine>();
        static readonly Dictionary<(Type, string), MethodInfo> messages = new Dictionary<(Type, string), MethodInfo>();
        static bool loading, sortNeeded, purgeNeeded;
        static string nextScene;

        /// <summary>Empties the world and loads the first scene, then runs the AfterSceneLoad hooks once.</summary>
        public static void Start(string firstScene)
        {
            Clear(); QuitRequested = false; Errors.Clear(); Input.Reset();
            Time.Reset();
            Load(firstScene);
            // Only methods marked AfterSceneLoad run; Unity's earlier load types, such as
            // BeforeSceneLoad, are never called here.
            foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies().Where(a => !a.IsDynamic && a.GetReferencedAssemblies().Any(r => r.Name == "UnityEngine")))
                foreach (var type in SafeTypes(assembly))
                    foreach (var method in type.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                        if (method.GetCustomAttribute<RuntimeInitializeOnLoadMethodAttribute>() is { loadType: RuntimeInitializeLoadType.AfterSceneLoad })
                            Guard(() => method.Invoke(null, null));
        }
        static IEnumerable<Type> SafeTypes(Assembly a) { try { return a.GetTypes(); } catch (ReflectionTypeLoadException e) { return e.Types.Where(t => t != null); } }

        /// <summary>One frame: Start, Update, Invoke and coroutines, LateUpdate, OnGUI, then the frame's Destroy calls and scene load.</summary>
        public static void Frame(float deltaTime)
        {
            // No FixedUpdate message is sent anywhere in this loop, unlike Unity, which runs fixed
            // physics steps between frames.
            Time.Advance(deltaTime);
            for (bool again = true; again;)
            {
                again = false;
                foreach (var b in Ordered()) if (!b.started && b.awoken && b.isActiveAndEnabled) { b.started = true; again = true; Send(b, "Start"); }
            }
            foreach (var b in Ordered()) if (b.started && b.isActiveAndEnabled) Send(b, "Update");
            foreach (var call in invokes.Where(i => i.at <= Time.time).ToList())
            {
                invokes.Remove(call);
                if (call.owner) Guard(() => Method(call.owner.GetType(), call.method)?.Invoke(call.owner, null));
            }
            foreach (var routine in routines.ToList()) Step(routine);
            routines.RemoveAll(r => r.done);
            foreach (var b in Ordered()) if (b.started && b.isActiveAndEnabled) Send(b, "LateUpdate");
            GUI.BeginFrame();
            // OnGUI runs once per frame, with GUI state reset before each behaviour; Unity calls
            // it several times a frame, once for each layout, repaint and input event.
            foreach (var b in Ordered()) if (b.started && b.isActiveAndEnabled && Method(b.GetType(), "OnGUI") != null) { GUI.Reset(); Send(b, "OnGUI"); }
            GUI.EndFrame();
            foreach (var item in doomed.Where(d => d.at <= Time.time).ToList()) { doomed.Remove(item); DestroyNow(item.target); }
            Input.EndFrame();
            if (nextScene != null) { var name = nextScene; nextScene = null; Clear(); Load(name); }
            Purge();
        }

        internal static void RequestScene(string name) => nextScene = name;
        static void Load(string name)
        {
            ActiveScene.current = new Scene(name); Time.LevelLoaded();
            loading = true;
            try { LayOut(name); } finally { loading = false; }
            foreach (var b in pendingAwake.OrderBy(b => b.order).ThenBy(b => b.id).ToList()) if (b.gameObject.activeInHierarchy) Wake(b);
            pendingAwake.Clear();
        }
        static void Clear()
        {
            foreach (var t in Live<Transform>(true).Where(t => t.parent == null).ToList()) DestroyNow(t.gameObject);
            byType.Clear(); behaviours.Clear(); Physics.colliders.Clear(); pendingAwake.Clear(); doomed.Clear(); invokes.Clear(); routines.Clear(); nextScene = null;
        }

        internal static void Register(Component c)
        {
            if (!byType.TryGetValue(c.GetType(), out var list)) byType[c.GetType()] = list = new List<Component>();
            list.Add(c);
            if (c is Collider collider) Physics.colliders.Add(collider);
            if (c is MonoBehaviour b)
            {
                b.order = b.GetType().GetCustomAttribute<DefaultExecutionOrder>()?.order ?? 0;
                behaviours.Add(b); sortNeeded = true;
            }
        }
        /// <summary>The live components of type T on active objects, in creation order.</summary>
        internal static IEnumerable<T> Live<T>(bool all = false)
        {
            var lists = byType.Where(p => typeof(T).IsAssignableFrom(p.Key)).Select(p => p.Value).ToList();
            IEnumerable<Component> found = lists.Count == 1 ? lists[0] : lists.SelectMany(l => l).OrderBy(c => c.id);
            return found.Where(c => !c.destroyed && (all || c.gameObject.activeInHierarchy)).Cast<T>().ToList();
        }
        static MonoBehaviour[] Ordered()
        {
            if (sortNeeded) { var sorted = behaviours.OrderBy(b => b.order).ThenBy(b => b.id).ToList(); behaviours.Clear(); behaviours.AddRange(sorted); sortNeeded = false; }
            return behaviours.Where(b => !b.destroyed).ToArray();
        }

        static MethodInfo Method(Type type, string name)
        {
            if (messages.TryGetValue((type, name), out var m)) return m;
            for (var t = type; m == null && t != null && t != typeof(MonoBehaviour); t = t.BaseType)
                m = t.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
            return messages[(type, name)] = m;
        }
        static void Send(MonoBehaviour b, string message)
        {
            var m = Method(b.GetType(), message);
            if (m != null) Guard(() => m.Invoke(b, null));
        }
        static void Guard(Action action)
        {
            try { action(); }
            catch (Exception e)
            {
                while (e is TargetInvocationException && e.InnerException != null) e = e.InnerException;
                Report(e);
            }
        }
        static void Report(Exception e) { Errors.Add(e); Debug.LogException(e); }

        internal static void Awaken(MonoBehaviour b)
        {
            if (loading) pendingAwake.Add(b);
            else if (b.gameObject.activeInHierarchy) Wake(b);
        }
        static void Wake(MonoBehaviour b)
        {
            if (b.awoken || b.destroyed) return;
            b.awoken = true; Send(b, "Awake");
            if (b.enabled && !b.destroyed && b.gameObject.activeInHierarchy) Send(b, "OnEnable");
        }
        internal static void Wake(GameObject g) { foreach (var b in g.GetComponentsInChildren<MonoBehaviour>()) Awaken(b); }
        internal static void EnabledChanged(MonoBehaviour b, bool on)
        {
            if (!b.awoken || !b.gameObject.activeInHierarchy) return;
            Send(b, on ? "OnEnable" : "OnDisable");
        }
        internal static void ActivityChanged(GameObject g, bool nowActive)
        {
            foreach (var b in Subtree(g).SelectMany(o => o.components).OfType<MonoBehaviour>().ToList())
            {
                if (b.destroyed || b.gameObject.activeInHierarchy != nowActive) continue;
                if (nowActive) { if (!b.awoken) Wake(b); else if (b.enabled) Send(b, "OnEnable"); }
                else if (b.awoken && b.enabled) Send(b, "OnDisable");
            }
        }
        static IEnumerable<GameObject> Subtree(GameObject g) => new[] { g }.Concat(g.transform.children.ToList().SelectMany(c => Subtree(c.gameObject)));

        internal static void Destroy(Object target, float delay)
        {
            if (target) doomed.Add((Time.time + delay, target));
        }
        internal static void DestroyNow(Object target)
        {
            if (!target) return;
            if (target is GameObject g)
            {
                foreach (var child in g.transform.children.ToList()) DestroyNow(child.gameObject);
                foreach (var c in g.components.ToList()) Remove(c);
                g.transform.Detach(); g.destroyed = true;
            }
            else if (target is Transform t) DestroyNow(t.gameObject);
            else if (target is Component c) { Remove(c); c.gameObject.components.Remove(c); }
            else target.destroyed = true;
        }
        static void Remove(Component c)
        {
            if (c.destroyed) return;
            if (c is MonoBehaviour b && b.awoken)
            {
                if (b.enabled && b.gameObject.activeInHierarchy) Send(b, "OnDisable");
                Send(b, "OnDestroy");
            }
            c.destroyed = true; purgeNeeded = true;
        }
        static void Purge()
        {
            if (!purgeNeeded) return;
            foreach (var list in byType.Values) list.RemoveAll(c => c.destroyed);
            behaviours.RemoveAll(b => b.destroyed); Physics.colliders.RemoveAll(c => c.destroyed);
            purgeNeeded = false;
        }

        internal static void Later(MonoBehaviour owner, string method, float delay) => invokes.Add((Time.time + delay, owner, method));
        internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine)
        {
            var c = new Coroutine { owner = owner };
            c.stack.Push(routine); routines.Add(c);
            Step(c); return c;
        }
        /// <summary>Runs a coroutine up to its next wait, unless the current wait still holds.</summary>
        static void Step(Coroutine c)
        {
            if (c.done) return;
            if (!c.owner || !c.owner.gameObject.activeInHierarchy) { c.done = true; return; }
            switch (c.waiting)
            {
                case WaitForSeconds w when Time.time < w.until: return;
                case WaitUntil u when !u.predicate(): return;
                case Coroutine inner when !inner.done: return;
            }
            c.waiting = null;
            while (c.stack.Count > 0)
            {
                var top = c.stack.Peek(); bool more = false;
                try { more = top.MoveNext(); }
                catch (Exception e) { Report(e); c.done = true; return; }
                if (!more) { c.stack.Pop(); continue; }
                switch (top.Current)
                {
                    case IEnumerator nested: c.stack.Push(nested); continue;
                    case WaitForSeconds w: w.until = Time.time + w.seconds; c.waiting = w; return;
                    case WaitUntil u: if (u.predicate()) continue; c.waiting = u; return;
                    case Coroutine inner: if (inner.done) continue; c.waiting = inner; return;
                    // Any other yielded value, null included, resumes on the next frame, so no
                    // yield here resumes later in the same frame as Unity's end-of-frame wait
                    // does.
                    default: return;
                }
            }
            c.done = true;
        }
    }

    public sealed class Coroutine
    {
        internal MonoBehaviour owner;
        internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal object waiting;
        internal bool done;
    }
    public sealed class WaitForSeconds { internal readonly float seconds; internal float until; public WaitForSeconds(float seconds) { this.seconds = seconds; } }
    public sealed class WaitUntil { internal readonly Func<bool> predicate; public WaitUntil(Func<bool> predicate) { this.predicate = predicate; } }

    public static class Time
    {
        static float levelStart;
        public static float time { get; private set; }
        public static float deltaTime { get; private set; }
        public static float unscaledTime { get; private set; }
        public static float unscaledDeltaTime { get; private set; }
        public static float timeScale { get; set; } = 1;
        public static float timeSinceLevelLoad => time - levelStart;
        internal static void Reset() { time = deltaTime = unscaledTime = unscaledDeltaTime = levelStart = 0; timeScale = 1; }
        internal static void LevelLoaded() => levelStart = time;
        /// <summary>
        /// The step is taken whole: Unity caps deltaTime at Time.maximumDeltaTime, while here a
        /// long dt moves time as far as asked.
        /// </summary>
        internal static void Advance(float dt) { unscaledDeltaTime = dt; unscaledTime += dt; deltaTime = dt * timeScale; time += deltaTime; }
    }

    static class ActiveScene { internal static SceneManagement.Scene current = new SceneManagement.Scene(""); }
}

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public string name { get; }
        public Scene(string name) { this.name = name; }
    }

    public static class SceneManager
    {
        public static Scene GetActiveScene() => ActiveScene.current;
        /// <summary>At the end of this frame the old scene's objects go and the host lays out the named one.</summary>
        public static void LoadScene(string sceneName) => Host.RequestScene(sceneName);
    }
}
