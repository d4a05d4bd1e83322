// Stand-in for the engine's player loop (UnityEngine): Host drives frames; Messages calls scripts by name; Coroutines and Invokes run here.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class Host
    {
        public static readonly List<string> Log = new List<string>();
        public static bool QuitRequested;
        public static int Frame => Time.frameCount;
        // The build's scene names in build order (index = buildIndex); empty means any scene name loads.
        public static readonly List<string> BuildScenes = new List<string>();

        internal static readonly List<GameObject> objects = new List<GameObject>();
        static readonly List<(Object obj, double time)> pendingDestroy = new List<(Object, double)>();
        internal static readonly List<(AsyncOperation op, int frame)> pendingOps = new List<(AsyncOperation, int)>();

        internal static void Register(GameObject go) => objects.Add(go);
        internal static IEnumerable<GameObject> SceneObjects() => objects.Where(g => !g.destroyed && !g.transform.root.gameObject.isTemplate).ToArray();

        // One frame: time advances by 1/60 s; Start, FixedUpdate + physics, Start, Update, Invoke, coroutines, LateUpdate, end of frame, destroys.
        public static void Step()
        {
            Time.frameCount++;
            Time.unscaledNow += Time.Step;
            Time.now += Time.Step * Time.timeScale;
            foreach (var p in pendingOps.ToArray())
                if (p.frame < Time.frameCount && p.op.allowSceneActivation) { pendingOps.Remove(p); p.op.Complete(); }
            RunStarts();
            while (Time.fixedNow + Time.fixedDeltaTime <= Time.now + 1e-6)
            {
                Time.fixedNow += Time.fixedDeltaTime;
                Time.inFixedStep = true;
                try
                {
                    Broadcast("FixedUpdate");
                    Physics.Simulate(Time.fixedDeltaTime);
                }
                finally { Time.inFixedStep = false; }
                Coroutines.Resume(Coroutines.Kind.Fixed);
            }
            RunStarts();
            Broadcast("Update");
            Invokes.Run();
            Coroutines.Resume(Coroutines.Kind.Frame);
            Broadcast("LateUpdate");
            Coroutines.Resume(Coroutines.Kind.EndOfFrame);
            // Pending destroys run only here, after LateUpdate and after the end-of-frame
            // coroutines. Unity finishes a Destroy after the Update loop but before rendering,
            // which is before WaitForEndOfFrame coroutines resume. In this stub, those coroutines
            // still find the object not yet destroyed.
            foreach (var d in pendingDestroy.ToArray())
                if (d.time <= Time.now + 1e-6) { pendingDestroy.Remove(d); DestroyNow(d.obj); }
        }

        public static void Run(int frames) { for (int i = 0; i < frames; i++) Step(); }

        // For the host's part of a scene whose objects take frames to make (a sceneLoaded handler starts them):
        // the load stays unfinished (isDone false) until ready() is true, as a load is done once its objects are there.
        public static void HoldLoad(Scene scene, Func<bool> ready) => SceneManager.holds[scene.handle] = ready;

        // Destroys every object without messages and clears engine state (Host.BuildScenes is kept).
        public static void Reset()
        {
            foreach (var go in objects) { go.destroyed = true; foreach (var c in go.components) c.destroyed = true; }
            objects.Clear();
            pendingDestroy.Clear();
            pendingOps.Clear();
            Coroutines.Clear();
            Invokes.Clear();
            Resources.ClearCache();
            SceneManager.ResetScenes();
            Log.Clear();
            QuitRequested = false;
            Application.lastOpenedURL = Application.lastScreenshot = null;
            Time.ResetClock();
            Input.Reset();
            Random.InitState(1);
        }

        static void RunStarts()
        {
            foreach (var c in LiveComponents())
                if (!c.started && c.awoken && c.isEnabled && !c.destroyed && c.owner.activeInHierarchy)
                {
                    c.started = true;
                    Messages.Call(c, "Start");
                }
        }

        static IEnumerable<Component> LiveComponents()
        {
            var list = new List<Component>();
            foreach (var go in objects.ToArray())
                if (go.activeInHierarchy) list.AddRange(go.components);
            return list;
        }

        static void Broadcast(string message)
        {
            foreach (var c in LiveComponents())
                if (c.started && c.isEnabled && !c.destroyed && c.owner.activeInHierarchy && Messages.Has(c.GetType(), message))
                    Messages.Call(c, message);
        }

        internal static void EnsureAwake(Component c)
        {
            if (c.awoken) return;
            c.awoken = true;
            Messages.Call(c, "Awake");
        }

        internal static void Activate(Component c)
        {
            if (c.destroyed || !c.owner.activeInHierarchy) return;
            EnsureAwake(c);
            if (c.isEnabled && !c.destroyed && c.owner.activeInHierarchy) Messages.Call(c, "OnEnable");
        }

        static void Deactivate(Component c)
        {
            if (c.awoken && c.isEnabled) Messages.Call(c, "OnDisable");
            if (c is MonoBehaviour mb) Coroutines.Stop(mb, r => true);
        }

        static List<GameObject> Subtree(GameObject root)
        {
            var list = new List<GameObject> { root };
            for (int i = 0; i < list.Count; i++)
                foreach (var t in list[i].transform.children) list.Add(t.gameObject);
            return list;
        }

        // Runs a change of activeSelf, parent or template state, then sends OnEnable/OnDisable (and a first Awake) where activeInHierarchy flipped.
        internal static void ChangeActivation(GameObject root, Action change)
        {
            var tree = Subtree(root);
            var before = tree.Select(g => g.activeInHierarchy).ToArray();
            change();
            for (int i = 0; i < tree.Count; i++)
            {
                var go = tree[i];
                bool now = go.activeInHierarchy;
                if (!before[i] && now) foreach (var c in go.components.ToArray()) Activate(c);
                else if (before[i] && !now) foreach (var c in go.components.ToArray()) if (!c.destroyed) Deactivate(c);
            }
        }

        internal static void ScheduleDestroy(Object obj, float t)
        {
            if (!pendingDestroy.Any(d => ReferenceEquals(d.obj, obj)))
                pendingDestroy.Add((obj, Time.now + Math.Max(0f, t)));
        }

        internal static void DestroyNow(Object obj)
        {
            if (obj.destroyed) return;
            switch (obj)
            {
                case GameObject go:
                    var tree = Subtree(go);
                    foreach (var g in tree)
                        if (g.activeInHierarchy) foreach (var c in g.components.ToArray()) if (!c.destroyed) Deactivate(c);
                    foreach (var g in tree)
                        foreach (var c in g.components.ToArray())
                            if (c.awoken && !c.destroyed) Messages.Call(c, "OnDestroy");
                    go.transform.parentRef?.children.Remove(go.transform);
                    go.transform.parentRef = null;
                    foreach (var g in tree)
                    {
                        foreach (var c in g.components) { c.destroyed = true; Forget(c); }
                        g.destroyed = true;
                        objects.Remove(g);
                    }
                    break;
                case Transform _:
                    Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead.");
                    break;
                case Component comp:
                    if (comp.owner.activeInHierarchy) Deactivate(comp);
                    if (comp.awoken) Messages.Call(comp, "OnDestroy");
                    comp.destroyed = true;
                    Forget(comp);
                    comp.owner.components.Remove(comp);
                    break;
                default:
                    Messages.Call(obj, "OnDisable");
                    Messages.Call(obj, "OnDestroy");
                    obj.destroyed = true;
                    break;
            }
        }

        static void Forget(Component c)
        {
            if (c is MonoBehaviour mb) { Coroutines.Stop(mb, r => true); Invokes.Cancel(mb, null); }
        }
    }

    // Engine messages by name: public or private, inherited, with zero or one parameter.
    internal static class Messages
    {
        static readonly Dictionary<(Type, string), MethodInfo[]> cache = new Dictionary<(Type, string), MethodInfo[]>();

        static MethodInfo[] Find(Type type, string name)
        {
            if (cache.TryGetValue((type, name), out var found)) return found;
            var list = new List<MethodInfo>();
            for (var t = type; t != null && t != typeof(Object); t = t.BaseType)
                list.AddRange(t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .Where(m => m.Name == name && m.GetParameters().Length <= 1 && !m.IsGenericMethodDefinition));
            return cache[(type, name)] = list.ToArray();
        }

        internal static bool Has(Type type, string name) => Find(type, name).Any(m => m.GetParameters().Length == 0);

        static MethodInfo Pick(MethodInfo[] methods, object arg, bool hasArg)
        {
            if (hasArg)
            {
                var one = methods.FirstOrDefault(m => m.GetParameters().Length == 1 &&
                    (arg == null ? !m.GetParameters()[0].ParameterType.IsValueType : m.GetParameters()[0].ParameterType.IsInstanceOfType(arg)));
                if (one != null) return one;
            }
            return methods.FirstOrDefault(m => m.GetParameters().Length == 0)
                ?? methods.FirstOrDefault(m => !hasArg && m.GetParameters()[0].HasDefaultValue);
        }

        internal static object Invoke(Object target, string name, object arg, bool hasArg, out bool found)
        {
            var m = Pick(Find(target.GetType(), name), arg, hasArg);
            found = m != null;
            if (m == null) return null;
            var ps = m.GetParameters();
            object[] args = ps.Length == 0 ? null : new[] { hasArg ? arg : (ps[0].HasDefaultValue ? ps[0].DefaultValue : null) };
            try { return m.Invoke(target, args); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); return null; }
        }

        // Calls a message; a message that returns IEnumerator (e.g. IEnumerator Start) runs as a coroutine.
        internal static void Call(Object target, string name) => Call(target, name, null, false);
        internal static void Call(Object target, string name, object arg, bool hasArg)
        {
            var result = Invoke(target, name, arg, hasArg, out _);
            if (result is IEnumerator e && target is MonoBehaviour mb && !mb.destroyed) Coroutines.Start(mb, e, null);
        }

        internal static void Send(GameObject[] targets, string name, object value, SendMessageOptions options)
        {
            bool any = false;
            foreach (var go in targets.Where(g => g.activeInHierarchy))
                foreach (var c in go.components.ToArray())
                {
                    if (c.destroyed || Pick(Find(c.GetType(), name), value, value != null) == null) continue;
                    any = true;
                    Call(c, name, value, value != null);
                }
            if (!any && options == SendMessageOptions.RequireReceiver)
                Debug.LogError("SendMessage " + name + " has no receiver!");
        }
    }

    internal static class Invokes
    {
        class Entry { public MonoBehaviour target; public string name; public double time; public float repeat; }
        static readonly List<Entry> entries = new List<Entry>();

        internal static void Add(MonoBehaviour target, string name, float time, float repeat) =>
            entries.Add(new Entry { target = target, name = name, time = Time.now + Math.Max(0f, time), repeat = repeat });
        internal static void Cancel(MonoBehaviour target, string name) => entries.RemoveAll(e => e.target == (object)target && (name == null || e.name == name));
        internal static bool Any(MonoBehaviour target, string name) => entries.Any(e => e.target == (object)target && (name == null || e.name == name));
        internal static void Clear() => entries.Clear();

        internal static void Run()
        {
            foreach (var e in entries.ToArray())
            {
                if (e.target.destroyed) { entries.Remove(e); continue; }
                if (!e.target.owner.activeInHierarchy || e.time > Time.now + 1e-6) continue;
                if (e.repeat > 0f) e.time += e.repeat; else entries.Remove(e);
                Messages.Call(e.target, e.name);
            }
        }
    }
}
