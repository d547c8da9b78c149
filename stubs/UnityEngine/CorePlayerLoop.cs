// Stand-in for the Unity engine's player loop (Start, Update, coroutines, Invoke, end of frame) and its yield instructions, Time and Debug.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Threading;

namespace UnityEngine
{
    public class YieldInstruction { }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float Seconds;
        public WaitForSeconds(float seconds) { Seconds = seconds; }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction { }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current { get { return null; } }
        public bool MoveNext() { return keepWaiting; }
        public void Reset() { }
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour Owner;
        internal IEnumerator Routine;
        internal string MethodName;
        internal readonly Stack<IEnumerator> Stack = new Stack<IEnumerator>();
        internal object Waiting;
        internal float WakeTime;
        internal bool Done;
    }

    // The engine's main loop, driven by the start program and by tests: one call of RunFrame is one frame.
    public static class PlayerLoop
    {
        private class Timer { public float Due; public float Repeat; public MonoBehaviour Owner; public string Method; public Action Action; }

        private static readonly List<Behaviour> Behaviours = new List<Behaviour>();
        private static readonly List<Coroutine> Coroutines = new List<Coroutine>();
        private static readonly List<Timer> Timers = new List<Timer>();
        private static readonly ConcurrentQueue<Action> Posted = new ConcurrentQueue<Action>();
        private static readonly Stopwatch Clock = Stopwatch.StartNew();
        private static readonly Dictionary<(Type, string), MethodInfo> Methods = new Dictionary<(Type, string), MethodInfo>();
        internal static Thread MainThread = Thread.CurrentThread;
        internal static bool QuitRequested;

        public static int FrameMilliseconds = 16;

        public static void Post(Action action) { Posted.Enqueue(action); }

        // Runs frames until the app quits, until() holds, or the timeout passes; says whether until() held.
        public static bool Run(Func<bool> until = null, float timeoutSeconds = float.PositiveInfinity)
        {
            var end = Time.realtimeSinceStartup + timeoutSeconds;
            while (!QuitRequested && Time.realtimeSinceStartup < end)
            {
                RunFrame();
                if (until != null && until())
                    return true;
                Thread.Sleep(FrameMilliseconds);
            }
            return false;
        }

        public static void RunFrame()
        {
            MainThread = Thread.CurrentThread;
            float now = (float)Clock.Elapsed.TotalSeconds;
            // The delta here is the raw scaled gap between frames with no upper bound, whereas
            // Unity clamps it to Time.maximumDeltaTime.
            Time.deltaTime = Time.frameCount == 0 ? 0f : (now - Time.realtimeSinceStartup) * Time.timeScale;
            Time.realtimeSinceStartup = now;
            Time.time += Time.deltaTime;
            Time.frameCount++;
            Input.NextFrame();

            while (Posted.TryDequeue(out var action))
                Guard(action);
            foreach (var b in Live().Where(b => !b.started).ToList())
            {
                if (!b.isActiveAndEnabled || b.started)
                    continue;
                b.started = true;
                Message(b, "Start");
            }
            foreach (var b in Live().Where(b => b.started).ToList())
                if (b.isActiveAndEnabled)
                    Message(b, "Update");
            foreach (var c in Coroutines.ToList())
                if (!c.Done && !(c.Waiting is WaitForEndOfFrame) && Ready(c))
                    Step(c);
            foreach (var t in Timers.Where(t => t.Due <= Time.time).ToList())
            {
                if (t.Repeat < 0f)
                    Timers.Remove(t);
                else
                    t.Due += Math.Max(t.Repeat, 0.0001f);
                if (t.Action != null)
                    Guard(t.Action);
                else if (t.Owner)
                    Guard(() => FindMethod(t.Owner.GetType(), t.Method).Invoke(t.Owner, null));
            }
            foreach (var b in Live().Where(b => b.started).ToList())
                if (b.isActiveAndEnabled)
                    Message(b, "LateUpdate");
            // OnGUI is called once per frame here with no GUI events, whereas Unity can call it
            // several times a frame, once per event such as layout and repaint.
            foreach (var b in Live().Where(b => b.started).ToList())
                if (b.isActiveAndEnabled)
                    Message(b, "OnGUI");
            foreach (var c in Coroutines.Where(c => !c.Done && c.Waiting is WaitForEndOfFrame).ToList())
                Step(c);
            Coroutines.RemoveAll(c => c.Done);
            var endOfFrame = EndOfFrame.ToList();
            EndOfFrame.Clear();
            endOfFrame.ForEach(Guard);
        }

        private static IEnumerable<Behaviour> Live()
        {
            Behaviours.RemoveAll(b => b.destroyed);
            return Behaviours;
        }

        internal static void Register(Behaviour b)
        {
            if (!Behaviours.Contains(b))
                Behaviours.Add(b);
        }

        private static readonly List<Action> EndOfFrame = new List<Action>();

        internal static void AtEndOfFrame(Action action) { EndOfFrame.Add(action); }

        internal static void Schedule(float due, Action action) { Timers.Add(new Timer { Due = due, Repeat = -1f, Action = action }); }

        internal static MethodInfo FindMethod(Type type, string name)
        {
            lock (Methods)
            {
                if (!Methods.TryGetValue((type, name), out var method))
                {
                    for (var t = type; t != null && method == null; t = t.BaseType)
                        method = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                            .Where(m => m.Name == name).OrderBy(m => m.GetParameters().Length).FirstOrDefault();
                    Methods[(type, name)] = method;
                }
                return method;
            }
        }

        // Calls a message method (Awake, Start, Update, ...) if the behaviour has one; an exception is logged and the frame goes on.
        internal static void Message(Behaviour b, string name)
        {
            var method = FindMethod(b.GetType(), name);
            if (method != null && method.GetParameters().Length == 0)
                Guard(() =>
                {
                    var result = method.Invoke(b, null);
                    if (result is IEnumerator routine && b is MonoBehaviour mb)
                        mb.StartCoroutine(routine);
                });
        }

        internal static void Broadcast(string name)
        {
            foreach (var b in Live().ToList())
                Message(b, name);
        }

        private static void Guard(Action action)
        {
            try
            {
                action();
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException ?? e);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine, string methodName)
        {
            var c = new Coroutine { Owner = owner, Routine = routine, MethodName = methodName };
            c.Stack.Push(routine);
            Coroutines.Add(c);
            Step(c);
            return c;
        }

        internal static void StopCoroutines(MonoBehaviour owner, Func<Coroutine, bool> which)
        {
            foreach (var c in Coroutines.Where(c => c.Owner == (object)owner && which(c)))
                c.Done = true;
        }

        private static bool Ready(Coroutine c)
        {
            switch (c.Waiting)
            {
                case WaitForSeconds _: return Time.time >= c.WakeTime;
                case Coroutine inner: return inner.Done;
                default: return true;
            }
        }

        // Runs the coroutine up to its next yield; a yielded IEnumerator (a CustomYieldInstruction such as WWW included) runs nested.
        private static void Step(Coroutine c)
        {
            c.Waiting = null;
            while (c.Stack.Count > 0)
            {
                var top = c.Stack.Peek();
                bool more;
                try
                {
                    more = top.MoveNext();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    c.Stack.Clear();
                    break;
                }
                if (!more)
                {
                    c.Stack.Pop();
                    continue;
                }
                if (top is CustomYieldInstruction)
                    return;
                var yielded = top.Current;
                if (yielded is IEnumerator nested)
                {
                    c.Stack.Push(nested);
                    continue;
                }
                c.Waiting = yielded;
                if (yielded is WaitForSeconds wait)
                    c.WakeTime = Time.time + wait.Seconds;
                return;
            }
            c.Done = true;
        }

        internal static void AddInvoke(MonoBehaviour owner, string method, float time, float repeat)
        {
            Timers.Add(new Timer { Due = Time.time + time, Repeat = repeat, Owner = owner, Method = method });
        }

        internal static void CancelInvokes(MonoBehaviour owner, string method)
        {
            Timers.RemoveAll(t => t.Owner == (object)owner && (method == null || t.Method == method));
        }

    }

    public static class Time
    {
        public static float time;
        public static float deltaTime;
        public static float timeScale = 1f;
        /// <summary>
        /// Only a stored value in this stub: RunFrame never calls FixedUpdate, which Unity calls on
        /// this fixed step.
        /// </summary>
        public static float fixedDeltaTime = 0.02f;
        public static float realtimeSinceStartup;
        public static int frameCount;
    }

    public static class Debug
    {
        /// <summary>
        /// Fixed at true here, while Unity reports whether the player is a development build (true
        /// in the editor).
        /// </summary>
        public static bool isDebugBuild = true;

        public static void Log(object message) { Write("", message); }
        /// <summary>
        /// The context object is ignored in these overloads; in Unity it links the console entry to
        /// that object.
        /// </summary>
        public static void Log(object message, Object context) { Write("", message); }
        public static void LogFormat(string format, params object[] args) { Write("", string.Format(format, args)); }
        public static void LogWarning(object message) { Write("Warning: ", message); }
        public static void LogWarning(object message, Object context) { Write("Warning: ", message); }
        public static void LogError(object message) { Write("Error: ", message); }
        public static void LogError(object message, Object context) { Write("Error: ", message); }
        public static void LogErrorFormat(string format, params object[] args) { Write("Error: ", string.Format(format, args)); }
        public static void LogException(Exception exception) { Write("Exception: ", exception); }
        /// <summary>
        /// Break and DebugBreak only write a line here; Unity's Debug.Break pauses the editor and
        /// DebugBreak breaks into an attached native debugger.
        /// </summary>
        public static void Break() { Write("", "Debug.Break"); }
        public static void DebugBreak() { Write("", "Debug.DebugBreak"); }

        private static void Write(string level, object message)
        {
            // Messages go to standard output, prefixed with the frame count and level, not to
            // Unity's console or log file.
            Console.WriteLine("[" + Time.frameCount + "] " + level + message);
        }
    }
}
