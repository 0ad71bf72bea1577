// Stand-in for the Unity engine (UnityEngine): the player loop that Unity runs and that the host (player/) calls
// here, one Frame at a time: Start, Update, Invoke, coroutines, LateUpdate, end-of-frame coroutines, then the
// destroys asked for during the frame. Not a Unity API: the host's side of the engine.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;

namespace UnityEngine
{
    public static class EngineLoop
    {
        /// <summary>The time a frame takes, in seconds.</summary>
        public static float FrameStep = 1f / 60f;

        static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        static readonly List<Coroutine> coroutines = new List<Coroutine>();
        static readonly List<(Object obj, float time)> destroys = new List<(Object, float)>();
        static readonly List<Invocation> invokes = new List<Invocation>();
        static readonly Dictionary<(Type, string, int), MethodInfo> methods = new Dictionary<(Type, string, int), MethodInfo>();

        class Invocation { public MonoBehaviour owner; public string method; public float time; public float repeat; }

        /// <summary>True once Application.Quit was called: the host stops its loop.</summary>
        public static bool QuitRequested { get; internal set; }

        // As in Unity, a frame looks only at the enabled behaviours (enabled, their object active in the hierarchy:
        // between OnEnable and OnDisable), in execution order, then in the order they were made; most of a game's
        // many behaviours sit on inactive objects or have no Update.
        static long made;
        static readonly ByOrder byOrder = new ByOrder();
        static readonly SortedSet<MonoBehaviour> toStart = new SortedSet<MonoBehaviour>(byOrder);
        static readonly string[] frameMessages = { "FixedUpdate", "Update", "LateUpdate" };
        static readonly Dictionary<string, Receivers> running = frameMessages.ToDictionary(m => m, m => new Receivers());

        class Receivers
        {
            public readonly SortedSet<MonoBehaviour> set = new SortedSet<MonoBehaviour>(byOrder);
            public (MonoBehaviour b, Func<object, object> m)[] calls; // null once the set has changed
        }

        class ByOrder : IComparer<MonoBehaviour>
        {
            public int Compare(MonoBehaviour x, MonoBehaviour y) { return x.m_Order != y.m_Order ? x.m_Order.CompareTo(y.m_Order) : x.m_Made.CompareTo(y.m_Made); }
        }

        internal static void Register(MonoBehaviour b) { b.m_Order = ExecutionOrder(b); b.m_Made = ++made; behaviours.Add(b); }

        /// <summary>The behaviour was enabled (its OnEnable): it starts before its first Update and gets the frame's messages.</summary>
        internal static void Enabled(MonoBehaviour b)
        {
            if (!b.m_Started) toStart.Add(b);
            foreach (var message in frameMessages)
                if (Message(b.GetType(), message) != null && running[message].set.Add(b)) running[message].calls = null;
        }

        /// <summary>The behaviour was disabled or destroyed (its OnDisable).</summary>
        internal static void Disabled(MonoBehaviour b)
        {
            toStart.Remove(b);
            foreach (var r in running.Values)
                if (r.set.Remove(b)) r.calls = null;
        }

        // ---- Messages ------------------------------------------------------------------------------------------------

        static readonly Dictionary<string, Dictionary<Type, Func<object, object>>> messages = new Dictionary<string, Dictionary<Type, Func<object, object>>>();

        /// <summary>A message without parameters, looked up by type alone (the frame's hot path), as a compiled call
        /// (a reflection call on each of the many behaviours every frame was most of a frame's time).</summary>
        static Func<object, object> Message(Type type, string name)
        {
            if (!messages.TryGetValue(name, out var byType)) messages[name] = byType = new Dictionary<Type, Func<object, object>>();
            if (!byType.TryGetValue(type, out var f)) byType[type] = f = Compile(FindMethod(type, name, 0));
            return f;
        }

        static Func<object, object> Compile(MethodInfo m)
        {
            if (m == null) return null;
            var target = Expression.Parameter(typeof(object));
            Expression call = Expression.Call(Expression.Convert(target, m.DeclaringType), m);
            Expression body = m.ReturnType == typeof(void) ? Expression.Block(call, Expression.Constant(null)) : (Expression)Expression.Convert(call, typeof(object));
            return Expression.Lambda<Func<object, object>>(body, target).Compile();
        }

        internal static MethodInfo FindMethod(Type type, string name, int parameterCount)
        {
            var key = (type, name, parameterCount);
            if (methods.TryGetValue(key, out var found)) return found;
            MethodInfo m = null;
            for (Type t = type; m == null && t != null && t != typeof(MonoBehaviour) && t != typeof(ScriptableObject); t = t.BaseType)
                m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .FirstOrDefault(x => x.Name == name && x.GetParameters().Length == parameterCount && !x.IsGenericMethodDefinition);
            return methods[key] = m;
        }

        /// <summary>Calls a message such as "Awake" on a behaviour, if its class has it; an exception is logged, as
        /// Unity does, and the loop goes on. A message that returns IEnumerator (Start) runs as a coroutine.</summary>
        internal static void Send(Object target, string message) { Send(target, Message(target.GetType(), message)); }

        static void Send(Object target, Func<object, object> m)
        {
            if (m == null) return;
            try
            {
                object result = m(target);
                if (result is IEnumerator routine && target is MonoBehaviour b && b.isActiveAndEnabled) b.StartCoroutine(routine);
            }
            catch (Exception e) { Debug.LogException(e); }
        }

        /// <summary>Sends a message to every live, active behaviour (OnApplicationQuit, ...).</summary>
        public static void SendToAll(string message)
        {
            foreach (var b in behaviours.ToArray())
                if (!b.m_Destroyed && b.gameObject != null && b.gameObject.activeInHierarchy) Send(b, message);
        }

        // ---- Frame ---------------------------------------------------------------------------------------------------

        /// <summary>Runs one frame of the player loop.</summary>
        public static void Frame() { Frame(FrameStep); }
        public static void Frame(float step)
        {
            Time.unscaledDeltaTime = step;
            Time.deltaTime = Math.Min(step, Time.maximumDeltaTime) * Time.timeScale;
            Time.unscaledTime += step;
            Time.realtimeSinceStartup += step;
            Time.time += Time.deltaTime;
            Time.timeSinceLevelLoad += Time.deltaTime;
            Time.frameCount++;

            if (Time.frameCount % 600 == 0) behaviours.RemoveAll(b => b.m_Destroyed);
            foreach (var b in toStart.ToArray())
                if (!b.m_Started && IsRunning(b)) { b.m_Started = true; toStart.Remove(b); Send(b, "Start"); }
            SendToRunning("FixedUpdate");
            SendToRunning("Update");
            RunInvokes();
            ResumeCoroutines(false);
            SendToRunning("LateUpdate");
            ResumeCoroutines(true);
            RunDestroys();
        }

        /// <summary>Runs frames until the condition holds or the count is reached; returns whether it holds.</summary>
        public static bool RunUntil(Func<bool> condition, int maxFrames)
        {
            for (int i = 0; i < maxFrames && !condition(); i++) Frame();
            return condition();
        }

        /// <summary>Sends a frame message to the running behaviours whose class has it (those enabled when the
        /// message's turn came and still enabled).</summary>
        static void SendToRunning(string message)
        {
            Receivers r = running[message];
            var calls = r.calls ??= r.set.Select(b => (b, Message(b.GetType(), message))).ToArray();
            foreach (var (b, m) in calls)
                if (b.m_Started && IsRunning(b)) Send(b, m);
        }

        /// <summary>Enabled and active in the hierarchy (what OnEnable and OnDisable keep).</summary>
        static bool IsRunning(MonoBehaviour b) { return b.m_OnEnableCalled && !b.m_Destroyed; }

        static readonly Dictionary<Type, int> executionOrders = new Dictionary<Type, int>();

        static int ExecutionOrder(MonoBehaviour b)
        {
            Type type = b.GetType();
            if (executionOrders.TryGetValue(type, out int order)) return order;
            var attr = (DefaultExecutionOrder)Attribute.GetCustomAttribute(type, typeof(DefaultExecutionOrder), true);
            return executionOrders[type] = attr?.order ?? 0;
        }

        /// <summary>Forgets every object and resets Time: a new, empty world (for a new run or a test).</summary>
        public static void Reset()
        {
            foreach (var go in Object.live.OfType<GameObject>().Where(g => g.transform.parent is null).ToList()) Object.DestroyImmediate(go);
            Object.live.Clear();
            behaviours.Clear(); toStart.Clear(); foreach (var r in running.Values) { r.set.Clear(); r.calls = null; } coroutines.Clear(); destroys.Clear(); invokes.Clear();
            Time.time = Time.deltaTime = Time.unscaledTime = Time.unscaledDeltaTime = Time.realtimeSinceStartup = Time.timeSinceLevelLoad = 0f;
            Time.frameCount = 0;
            Time.timeScale = 1f;
            QuitRequested = false;
            SceneManagement.SceneRegistry.ResetLoaded();
            InputHost.Reset();
        }

        // ---- Destroy -------------------------------------------------------------------------------------------------

        internal static void ScheduleDestroy(Object obj, float time) { destroys.Add((obj, time)); }

        static void RunDestroys()
        {
            var due = destroys.Where(d => d.time <= Time.time).ToList();
            destroys.RemoveAll(d => d.time <= Time.time);
            foreach (var d in due) Object.DestroyImmediate(d.obj);
        }

        // ---- Coroutines ----------------------------------------------------------------------------------------------

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine, string methodName)
        {
            var c = new Coroutine { owner = owner, root = routine, methodName = methodName };
            c.stack.Push(routine);
            coroutines.Add(c);
            Step(c);
            return c;
        }

        internal static void StopCoroutines(MonoBehaviour owner, Func<Coroutine, bool> which)
        {
            foreach (var c in coroutines.Where(c => c.owner == (object)owner && which(c)).ToList()) { c.done = true; coroutines.Remove(c); }
        }

        /// <summary>Runs the coroutine until it yields something to wait for, or ends.</summary>
        static void Step(Coroutine c)
        {
            c.waitingFor = null;
            while (!c.done && c.stack.Count > 0)
            {
                IEnumerator top = c.stack.Peek();
                bool more;
                try { more = top.MoveNext(); }
                catch (Exception e) { Debug.LogException(e); Finish(c); return; }
                if (!more) { c.stack.Pop(); continue; }
                if (top is CustomYieldInstruction) { c.waitingFor = null; return; }
                object y = top.Current;
                if (y is IEnumerator nested) { c.stack.Push(nested); continue; }
                c.waitingFor = y;
                if (y is WaitForSeconds w) c.resumeTime = Time.time + w.m_Seconds;
                return; // even a finished operation or coroutine resumes the next frame, as in Unity
            }
            Finish(c);
        }

        static void Finish(Coroutine c) { c.done = true; coroutines.Remove(c); }

        static bool Ready(Coroutine c, bool atEndOfFrame)
        {
            object y = c.waitingFor;
            if (y is WaitForEndOfFrame) return atEndOfFrame;
            if (atEndOfFrame) return false;
            if (y is WaitForSeconds) return Time.time >= c.resumeTime;
            if (y is Coroutine other) return other.done;
            if (y is AsyncOperation op) return op.isDone;
            return true;
        }

        static void ResumeCoroutines(bool atEndOfFrame)
        {
            foreach (var c in coroutines.ToArray())
            {
                if (c.done || c.owner.m_Destroyed || !c.owner.gameObject.activeInHierarchy) continue;
                if (Ready(c, atEndOfFrame)) Step(c);
            }
        }

        // ---- Invoke --------------------------------------------------------------------------------------------------

        internal static void AddInvoke(MonoBehaviour owner, string method, float time, float repeat)
        {
            invokes.Add(new Invocation { owner = owner, method = method, time = Time.time + time, repeat = repeat });
        }

        internal static void CancelInvokes(MonoBehaviour owner, string method)
        {
            invokes.RemoveAll(i => i.owner == (object)owner && (method == null || i.method == method));
        }

        internal static bool IsInvoking(MonoBehaviour owner, string method)
        {
            return invokes.Any(i => i.owner == (object)owner && (method == null || i.method == method));
        }

        static void RunInvokes()
        {
            foreach (var i in invokes.Where(i => i.time <= Time.time).ToList())
            {
                if (i.owner.m_Destroyed) { invokes.Remove(i); continue; }
                if (i.repeat > 0f) i.time += i.repeat; else invokes.Remove(i);
                MethodInfo m = FindMethod(i.owner.GetType(), i.method, 0);
                if (m == null) { Debug.LogError("Trying to Invoke method: " + i.owner.GetType().Name + "." + i.method + " couldn't be called."); continue; }
                try { m.Invoke(i.owner, null); }
                catch (TargetInvocationException e) { Debug.LogException(e.InnerException); }
            }
        }
    }
}
