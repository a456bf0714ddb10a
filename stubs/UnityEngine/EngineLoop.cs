// Stand-in for UnityEngine (the Unity engine): the frame loop Unity runs. The host calls Tick/RunUntil;
// it calls the message methods (Awake, OnEnable, Start, Update, ...) by reflection as Unity does,
// runs coroutines, Invoke, deferred Destroy, scene loads and the main-thread continuations of async code.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Reflection;
using System.Threading;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class EngineLoop
    {
        static readonly List<GameObject> s_GameObjects = new();
        static readonly List<MonoBehaviour> s_Behaviours = new();
        static readonly List<Coroutine> s_Coroutines = new();
        static readonly List<(Object obj, float time)> s_Destroys = new();
        static readonly List<InvokeEntry> s_Invokes = new();
        static readonly Dictionary<(Type, string, int), MethodInfo> s_Methods = new();
        static readonly LoopContext s_Context = new();
        static int s_FixedSerial, s_EndSerial;
        static List<Component> s_Deferred;
        static bool s_QuitAsked;

        // Application.Quit was called and its frame has ended: the quit handlers ran and no frame runs any more.
        public static bool hasQuit { get; private set; }

        class InvokeEntry { public MonoBehaviour owner; public string method; public float time, repeat; public bool cancelled; }

        enum Phase { Fixed, Update, EndOfFrame }

        // Runs the given number of frames.
        public static void Tick(int frames = 1)
        {
            var previous = SynchronizationContext.Current;
            SynchronizationContext.SetSynchronizationContext(s_Context);
            try { for (int i = 0; i < frames && !hasQuit; i++) Frame(); }
            finally { SynchronizationContext.SetSynchronizationContext(previous); }
        }

        // Runs frames until done() is true (checked before each frame); false if maxFrames ran out first.
        public static bool RunUntil(Func<bool> done, int maxFrames)
        {
            for (int i = 0; i < maxFrames; i++)
            {
                if (done()) return true;
                Tick();
            }
            return done();
        }

        // Destroys every object and resets time, scenes (not the registered builders), the PlayerPrefs cache, the
        // Application.logMessageReceived event, the input devices and a quit.
        public static void Reset()
        {
            // Objects made while the others are destroyed (an OnDestroy that asks for a singleton) are destroyed too.
            for (var count = 0; count != s_GameObjects.Count;)
            {
                count = s_GameObjects.Count;
                foreach (var go in s_GameObjects.ToArray())
                    if (go.m_Transform.m_Parent == null) DestroyNow(go);
            }
            s_GameObjects.Clear();
            s_Behaviours.Clear();
            s_Coroutines.Clear();
            s_Destroys.Clear();
            s_Invokes.Clear();
            s_Context.Clear();
            Time.Reset();
            SceneManager.Reset();
            PlayerPrefs.Reset();
            Resources.Reset();
            Application.ResetEvents();
            UnityEngine.InputSystem.InputSystem.Reset();
            s_QuitAsked = hasQuit = false;
        }

        // The host tells which function builds a scene (its root objects); SceneManager.LoadScene runs it.
        public static void RegisterScene(string name, Action build) => SceneManager.Register(name, build);

        static void Frame()
        {
            Time.BeginFrame();
            SceneManager.ProcessLoads();
            RunStarts();
            while (Time.NextFixedStep())
            {
                foreach (var m in s_Behaviours.ToArray()) if (m.m_Started && m.m_OnEnabled && !m.m_Destroyed) SendMessage(m, "FixedUpdate");
                Physics.Step();
                s_FixedSerial++;
                RunCoroutines(Phase.Fixed);
            }
            Time.EndFixed();
            RunStarts();
            foreach (var m in s_Behaviours.ToArray()) if (m.m_Started && m.m_OnEnabled && !m.m_Destroyed) SendMessage(m, "Update");
            RunInvokes();
            RunCoroutines(Phase.Update);
            s_Context.Drain();
            foreach (var m in s_Behaviours.ToArray()) if (m.m_Started && m.m_OnEnabled && !m.m_Destroyed) SendMessage(m, "LateUpdate");
            RunDestroys();
            s_EndSerial++;
            RunCoroutines(Phase.EndOfFrame);
            RunDestroys();
            s_GameObjects.RemoveAll(g => g.m_Destroyed);
            s_Behaviours.RemoveAll(m => m.m_Destroyed);
            s_Coroutines.RemoveAll(c => c.m_Done);
            if (s_QuitAsked) Quit();
        }

        internal static void AskQuit() => s_QuitAsked = true;

        static void Quit()
        {
            hasQuit = true;
            foreach (var g in AllGameObjects())
                foreach (var c in g.m_Components.ToArray())
                    if (c is MonoBehaviour m) SendMessage(m, "OnApplicationQuit");
        }

        static void RunStarts()
        {
            for (int pass = 0; pass < 100; pass++)
            {
                var any = false;
                foreach (var m in s_Behaviours.ToArray())
                {
                    if (m.m_Started || !m.m_OnEnabled || m.m_Destroyed) continue;
                    m.m_Started = true;
                    any = true;
                    if (SendMessage(m, "Start") is IEnumerator e && m.isActiveAndEnabled) m.StartCoroutine(e);
                }
                if (!any) return;
            }
        }

        internal static void Register(GameObject go) => s_GameObjects.Add(go);
        internal static void Register(MonoBehaviour m) => s_Behaviours.Add(m);
        internal static IEnumerable<GameObject> AllGameObjects()
        {
            foreach (var g in s_GameObjects.ToArray()) if (!g.m_Destroyed) yield return g;
        }

        internal static int RootIndex(Transform t)
        {
            int i = 0;
            foreach (var g in s_GameObjects)
            {
                if (g == t.m_GameObject) return i;
                if (!g.m_Destroyed && g.m_Transform.m_Parent == null && g.m_Scene == t.m_GameObject.m_Scene) i++;
            }
            return -1;
        }

        internal static void SetScene(Transform t, SceneData scene)
        {
            t.m_GameObject.m_Scene = scene;
            foreach (var c in t.m_Children) SetScene(c, scene);
        }

        // ---- lifecycle ----

        // Brings a component's Awake/OnEnable/OnDisable state in line with its object's activity.
        internal static void Refresh(Component c)
        {
            if (c is not MonoBehaviour m || m.m_Destroyed || m.m_Destroying) return;
            if (s_Deferred != null) { s_Deferred.Add(m); return; }
            var active = m.m_GameObject.activeInHierarchy;
            if (active && !m.m_Awoken)
            {
                m.m_Awoken = true;
                SendMessage(m, "Awake");
                if (m.m_Destroyed || m.m_Destroying) return;
                active = m.m_GameObject.activeInHierarchy;
            }
            var want = active && m.m_Enabled;
            if (want && !m.m_OnEnabled)
            {
                m.m_OnEnabled = true;
                SendMessage(m, "OnEnable");
            }
            else if (!want && m.m_OnEnabled)
            {
                m.m_OnEnabled = false;
                SendMessage(m, "OnDisable");
            }
            if (!m.m_GameObject.activeInHierarchy) StopCoroutines(m, null);
        }

        // While a scene is built, Awake/OnEnable wait until all its objects exist, as when Unity loads a scene.
        internal static void BuildDeferred(Action build)
        {
            s_Deferred = new List<Component>();
            try { build(); }
            catch (Exception e) { Debug.LogException(e); }
            finally
            {
                var list = s_Deferred;
                s_Deferred = null;
                var seen = new HashSet<Component>();
                foreach (var c in list) if (seen.Add(c)) Refresh(c);
            }
        }

        internal static void RefreshHierarchy(Transform t)
        {
            var list = new List<MonoBehaviour>();
            t.m_GameObject.GetComponentsInChildren(true, list);
            foreach (var m in list) Refresh(m);
        }

        internal static void ScheduleDestroy(Object o, float t) => s_Destroys.Add((o, t <= 0 ? float.NegativeInfinity : Time.time + t));

        static void RunDestroys()
        {
            if (s_Destroys.Count == 0) return;
            var now = Time.time;
            var due = s_Destroys.FindAll(d => d.time <= now);
            s_Destroys.RemoveAll(d => d.time <= now);
            foreach (var d in due) DestroyNow(d.obj);
        }

        internal static void DestroyNow(Object o)
        {
            if (o is null || o.m_Destroyed || o.m_Destroying) return;
            switch (o)
            {
                case GameObject go:
                    DestroyGameObject(go);
                    break;
                case Transform:
                    Debug.LogError("Destroying the transform component is not allowed.");
                    break;
                case Component c:
                    c.m_Destroying = true;
                    EndComponent(c);
                    c.m_GameObject.m_Components.Remove(c);
                    c.m_Destroyed = true;
                    break;
                default:
                    o.m_Destroying = true;
                    if (o is ScriptableObject) { SendMessage(o, "OnDisable"); SendMessage(o, "OnDestroy"); }
                    o.m_Destroyed = true;
                    break;
            }
        }

        static void EndComponent(Component c)
        {
            if (c is not MonoBehaviour m) return;
            StopCoroutines(m, null);
            CancelInvoke(m, null);
            if (m.m_OnEnabled) { m.m_OnEnabled = false; SendMessage(m, "OnDisable"); }
            if (m.m_Awoken) SendMessage(m, "OnDestroy");
        }

        static void DestroyGameObject(GameObject go)
        {
            var all = new List<GameObject>();
            Collect(go.m_Transform);
            void Collect(Transform t) { all.Add(t.m_GameObject); foreach (var c in t.m_Children) Collect(c); }
            foreach (var g in all) g.m_Destroying = true;
            foreach (var g in all)
                foreach (var c in g.m_Components.ToArray())
                    if (c is MonoBehaviour m)
                    {
                        StopCoroutines(m, null);
                        CancelInvoke(m, null);
                        if (m.m_OnEnabled) { m.m_OnEnabled = false; SendMessage(m, "OnDisable"); }
                    }
            foreach (var g in all)
                foreach (var c in g.m_Components.ToArray())
                    if (c is MonoBehaviour m && m.m_Awoken) SendMessage(m, "OnDestroy");
            go.m_Transform.m_Parent?.m_Children.Remove(go.m_Transform);
            go.m_Transform.m_Parent = null;
            foreach (var g in all)
            {
                foreach (var c in g.m_Components) c.m_Destroyed = true;
                g.m_Destroyed = true;
            }
        }

        // ---- messages ----

        internal static MethodInfo FindMethod(Type type, string name, int args)
        {
            var key = (type, name, args);
            if (s_Methods.TryGetValue(key, out var m)) return m;
            for (var t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(ScriptableObject); t = t.BaseType)
            {
                foreach (var mi in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (mi.Name == name && mi.GetParameters().Length == args && !mi.ContainsGenericParameters) { m = mi; break; }
                if (m != null) break;
            }
            return s_Methods[key] = m;
        }

        // Calls a message method if the object's class (or a base class) declares one; exceptions are logged as Unity does.
        internal static object SendMessage(Object target, string name)
        {
            var m = FindMethod(target.GetType(), name, 0);
            if (m == null) return null;
            try { return m.Invoke(target, null); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); }
            return null;
        }

        internal static void SendMessage(Object target, string name, object arg)
        {
            var m = FindMethod(target.GetType(), name, 1);
            if (m == null) return;
            try { m.Invoke(target, new[] { arg }); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); }
        }

        // ---- coroutines ----

        internal static void StartCoroutine(Coroutine co)
        {
            s_Coroutines.Add(co);
            Advance(co);
        }

        internal static void StopCoroutines(MonoBehaviour owner, Predicate<Coroutine> match)
        {
            foreach (var c in s_Coroutines)
                if (c.m_Owner == (object)owner && !c.m_Done && (match == null || match(c))) c.Stop();
        }

        static void RunCoroutines(Phase phase)
        {
            foreach (var co in s_Coroutines.ToArray())
            {
                if (co.m_Done) continue;
                if (co.m_Owner.m_Destroyed) { co.Stop(); continue; }
                if (Ready(co, phase)) Advance(co);
            }
        }

        static bool Ready(Coroutine co, Phase phase)
        {
            switch (co.m_Wait)
            {
                case WaitForFixedUpdate: return phase == Phase.Fixed && s_FixedSerial > co.m_WaitSerial;
                case WaitForEndOfFrame: return phase == Phase.EndOfFrame && s_EndSerial > co.m_WaitSerial;
                case Coroutine c: return phase == Phase.Update && c.m_Done;
                case AsyncOperation op: return phase == Phase.Update && op.isDone;
                case WaitForSeconds: return phase == Phase.Update && Time.frameCount > co.m_WaitFrame && Time.time >= co.m_WaitUntil;
                default: return phase == Phase.Update && Time.frameCount > co.m_WaitFrame;
            }
        }

        static void Advance(Coroutine co)
        {
            while (!co.m_Done)
            {
                if (co.m_Stack.Count == 0)
                {
                    co.m_Done = true;
                    // Those waiting on it go on in the same frame.
                    foreach (var waiter in s_Coroutines.ToArray())
                        if (waiter.m_Wait == co && !waiter.m_Done && !waiter.m_Owner.m_Destroyed) Advance(waiter);
                    return;
                }
                var top = co.m_Stack.Peek();
                bool moved;
                try { moved = top.MoveNext(); }
                catch (Exception e) { Debug.LogException(e); co.Stop(); return; }
                if (co.m_Done) return;
                if (!moved) { co.m_Stack.Pop(); continue; }
                var y = top.Current;
                if (y is IEnumerator nested) { co.m_Stack.Push(nested); continue; }
                co.m_Wait = y;
                co.m_WaitFrame = Time.frameCount;
                co.m_WaitSerial = y is WaitForFixedUpdate ? s_FixedSerial : s_EndSerial;
                co.m_WaitUntil = y is WaitForSeconds w ? Time.time + w.m_Seconds : 0;
                return;
            }
        }

        // ---- Invoke ----

        internal static void AddInvoke(MonoBehaviour owner, string method, float time, float repeat) =>
            s_Invokes.Add(new InvokeEntry { owner = owner, method = method, time = Time.time + time, repeat = repeat });

        internal static void CancelInvoke(MonoBehaviour owner, string method)
        {
            foreach (var i in s_Invokes) if (i.owner == (object)owner && (method == null || i.method == method)) i.cancelled = true;
        }

        static void RunInvokes()
        {
            foreach (var i in s_Invokes.ToArray())
            {
                if (i.cancelled || i.owner.m_Destroyed) { i.cancelled = true; continue; }
                if (Time.time < i.time) continue;
                if (i.repeat > 0) i.time += i.repeat; else i.cancelled = true;
                SendMessage(i.owner, i.method);
            }
            s_Invokes.RemoveAll(i => i.cancelled);
        }

        // Continuations of async code (await in a MonoBehaviour) run on the loop's thread, once per frame.
        sealed class LoopContext : SynchronizationContext
        {
            readonly ConcurrentQueue<(SendOrPostCallback, object)> m_Queue = new();
            public override void Post(SendOrPostCallback d, object state) => m_Queue.Enqueue((d, state));
            public override SynchronizationContext CreateCopy() => this;
            public void Clear() => m_Queue.Clear();
            public void Drain()
            {
                for (int n = m_Queue.Count; n > 0 && m_Queue.TryDequeue(out var w); n--)
                {
                    try { w.Item1(w.Item2); }
                    catch (Exception e) { Debug.LogException(e); }
                }
            }
        }
    }
}
