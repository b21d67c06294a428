// Stand-in for the Unity engine's object registry, message dispatch and frame loop, written from the game's calls.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    internal static class Engine
    {
        internal static readonly List<GameObject> roots = new List<GameObject>();
        internal static readonly List<MonoBehaviour> live = new List<MonoBehaviour>();
        internal static readonly List<MonoBehaviour> pendingStart = new List<MonoBehaviour>();
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        internal static readonly List<Invocation> invokes = new List<Invocation>();
        internal static readonly List<(Object obj, float due)> destroyQueue = new List<(Object, float)>();
        internal static readonly List<(string name, Action build)> scenes = new List<(string, Action)>();
        internal static readonly List<Component> built = new List<Component>();
        internal static readonly List<Task> io = new List<Task>();
        internal static readonly Scene ddol = new Scene(-1, "DontDestroyOnLoad", -1);
        internal static Scene active = new Scene(0, "", -1);
        internal static int pendingScene = -1;
        internal static bool loading;
        static readonly Dictionary<(Type, string), MethodInfo[]> methods = new Dictionary<(Type, string), MethodInfo[]>();

        // Methods of that name with at most one parameter, most derived first, any visibility.
        internal static MethodInfo[] Methods(Type type, string name)
        {
            if (methods.TryGetValue((type, name), out var r)) return r;
            var list = new List<MethodInfo>();
            for (var t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(object); t = t.BaseType)
                list.AddRange(t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .Where(m => m.Name == name && m.GetParameters().Length <= 1 && !m.IsGenericMethodDefinition && !list.Any(b => b.GetBaseDefinition() == m.GetBaseDefinition())).ToList());
            return methods[(type, name)] = list.ToArray();
        }

        internal static MethodInfo Pick(MethodInfo[] ms, object arg, bool hasArg)
        {
            foreach (var m in ms)
            {
                var ps = m.GetParameters();
                if (hasArg && ps.Length == 1 && (arg == null ? !ps[0].ParameterType.IsValueType : ps[0].ParameterType.IsInstanceOfType(arg))) return m;
                if (!hasArg && ps.Length == 0) return m;
            }
            return ms.FirstOrDefault(m => m.GetParameters().Length == 0)
                ?? ms.FirstOrDefault(m => arg == null || m.GetParameters()[0].ParameterType.IsInstanceOfType(arg));
        }

        // Calls a message method; an exception is logged as Unity logs it and the caller goes on.
        internal static object Call(object target, MethodInfo m, object arg = null)
        {
            try
            {
                var ps = m.GetParameters();
                return m.Invoke(target, ps.Length == 0 ? null : new[] { arg ?? (ps[0].ParameterType.IsValueType ? Activator.CreateInstance(ps[0].ParameterType) : null) });
            }
            catch (Exception e) { Debug.LogException(e is TargetInvocationException t ? t.InnerException : e); return null; }
        }

        internal static bool Send(MonoBehaviour b, string name, object arg = null, bool hasArg = false)
        {
            var m = Pick(Methods(b.GetType(), name), arg, hasArg);
            if (m != null) Call(b, m, arg);
            return m != null;
        }

        // The object became active in hierarchy (or was built by a scene): Awake and OnEnable, parents first.
        internal static void Activate(GameObject go)
        {
            foreach (var c in go.components.ToArray())
            {
                if (!go.activeInHierarchy) return;
                Activate(c);
            }
            foreach (var t in go.transform.children.ToArray())
                if (t.gameObject.activeInHierarchy) Activate(t.gameObject);
        }

        internal static void Activate(Component c)
        {
            if (!(c is MonoBehaviour b) || b.destroyed || !b.gameObject.activeInHierarchy) return;
            if (!b.awoken) { b.awoken = true; Send(b, "Awake"); }
            if (b.enabledValue && !b.live && !b.destroyed && b.gameObject.activeInHierarchy) Enable(b);
        }

        internal static void Enable(MonoBehaviour b)
        {
            b.live = true;
            live.Add(b);
            if (!b.started && !pendingStart.Contains(b)) pendingStart.Add(b);
            Send(b, "OnEnable");
        }

        internal static void Disable(MonoBehaviour b)
        {
            b.live = false;
            live.Remove(b);
            Send(b, "OnDisable");
        }

        // The object left the active hierarchy: OnDisable, and its coroutines stop.
        internal static void Deactivate(GameObject go)
        {
            foreach (var c in go.components.ToArray())
                if (c is MonoBehaviour b)
                {
                    if (b.live) Disable(b);
                    StopCoroutines(b);
                }
            foreach (var t in go.transform.children.ToArray())
                if (t.gameObject.activeSelf) Deactivate(t.gameObject);
        }

        internal static void StopCoroutines(MonoBehaviour b)
        {
            foreach (var c in coroutines) if (c.owner == b) c.done = true;
        }

        internal static void DestroyNow(Object o)
        {
            if (!o) return;
            // An Object that is neither a GameObject nor a component is only marked destroyed in
            // this stub and gets no message, whereas Unity sends a ScriptableObject OnDisable and
            // OnDestroy.
            if (o is GameObject go)
            {
                if (go.activeInHierarchy) Deactivate(go);
                DestroyTree(go);
                var p = go.transform.parentT;
                if (p is null) roots.Remove(go); else p.children.Remove(go.transform);
            }
            else if (o is Transform)
                Debug.LogError("Destroying the transform component is not allowed.");
            else if (o is Component c)
            {
                if (c is MonoBehaviour b)
                {
                    if (b.live) Disable(b);
                    if (b.awoken) Send(b, "OnDestroy");
                    Forget(b);
                }
                c.gameObject.components.Remove(c);
                c.destroyed = true;
            }
            else o.destroyed = true;
        }

        static void DestroyTree(GameObject go)
        {
            foreach (var c in go.components.ToArray())
                if (c is MonoBehaviour b)
                {
                    if (b.awoken) Send(b, "OnDestroy");
                    Forget(b);
                }
            foreach (var t in go.transform.children.ToArray()) DestroyTree(t.gameObject);
            foreach (var c in go.components) c.destroyed = true;
            go.destroyed = true;
        }

        static void Forget(MonoBehaviour b)
        {
            StopCoroutines(b);
            invokes.RemoveAll(i => i.owner == b);
            if (b.live) { b.live = false; live.Remove(b); }
            pendingStart.Remove(b);
        }

        internal static IEnumerable<GameObject> Tree(GameObject go, bool includeInactive)
        {
            if (!includeInactive && !go.activeInHierarchy) yield break;
            yield return go;
            foreach (var t in go.transform.children.ToArray())
                foreach (var g in Tree(t.gameObject, includeInactive)) yield return g;
        }

        internal static IEnumerable<GameObject> Live() => roots.ToArray().SelectMany(r => Tree(r, false));

        internal static void LoadNow()
        {
            int index = pendingScene;
            pendingScene = -1;
            foreach (var r in roots.ToArray())
                if (r.sceneValue.handle != ddol.handle) DestroyNow(r);
            destroyQueue.RemoveAll(d => !d.obj);
            active = new Scene(index + 1, scenes[index].name, index);
            Time.LevelLoaded();
            loading = true;
            built.Clear();
            try { scenes[index].build(); }
            catch (Exception e) { Debug.LogException(e); }
            foreach (var c in built.ToArray())
                if (c) Serializer.Fill(c, c.gameObject, 0, c.GetType().Assembly != typeof(Object).Assembly);
            built.Clear();
            loading = false;
            foreach (var r in roots.ToArray())
                if (r.activeInHierarchy) Activate(r);
            SceneManager.RaiseLoaded(active);
        }

        internal static void RunStarts()
        {
            for (int guard = 0; pendingStart.Count > 0 && guard < 100; guard++)
            {
                var list = pendingStart.ToArray();
                pendingStart.Clear();
                foreach (var b in list)
                {
                    if (b.started || !b.live) continue;
                    b.started = true;
                    var m = Pick(Methods(b.GetType(), "Start"), null, false);
                    if (m != null && Call(b, m) is IEnumerator e) b.StartCoroutine(e);
                }
            }
        }

        internal static void Broadcast(string name)
        {
            foreach (var b in live.ToArray())
                if (b.live && b.started) Send(b, name);
        }

        internal static void RunInvokes()
        {
            foreach (var i in invokes.ToArray())
            {
                if (i.cancelled || i.due > Time.time) continue;
                if (!i.owner) { i.cancelled = true; continue; }
                if (i.rate > 0) i.due += i.rate; else i.cancelled = true;
                var m = Pick(Methods(i.owner.GetType(), i.method), null, false);
                if (m == null || m.GetParameters().Length > 0)
                    Debug.LogError($"Trying to Invoke method: {i.owner.GetType().Name}.{i.method} couldn't be called.");
                else Call(i.owner, m);
            }
            invokes.RemoveAll(i => i.cancelled);
        }

        internal static void RunDestroys()
        {
            for (int guard = 0; guard < 10; guard++)
            {
                var due = destroyQueue.Where(d => d.due <= Time.time).ToList();
                if (due.Count == 0) return;
                destroyQueue.RemoveAll(d => d.due <= Time.time);
                foreach (var d in due) DestroyNow(d.obj);
            }
        }

        internal static void WaitIO()
        {
            Task[] tasks;
            lock (io) { tasks = io.ToArray(); io.Clear(); }
            var end = DateTime.UtcNow.AddSeconds(30);
            foreach (var t in tasks)
                try { t.Wait(TimeSpan.FromTicks(Math.Max(0, (end - DateTime.UtcNow).Ticks))); } catch (Exception) { }
        }

        internal static void Reset()
        {
            foreach (var r in roots.ToArray()) DestroyNow(r);
            roots.Clear(); live.Clear(); pendingStart.Clear(); coroutines.Clear(); invokes.Clear();
            destroyQueue.Clear(); scenes.Clear(); built.Clear();
            lock (io) io.Clear();
            active = new Scene(0, "", -1);
            pendingScene = -1;
            loading = false;
            Assets.Reset();
            Time.Reset();
            SceneManager.Reset();
        }
    }

    internal sealed class Invocation
    {
        internal MonoBehaviour owner;
        internal string method;
        internal float due, rate;
        internal bool cancelled;
    }
}
