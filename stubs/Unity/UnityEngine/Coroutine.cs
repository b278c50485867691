// Stand-in for the Unity engine's coroutines and yield instructions, and its Time class on the real clock.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace UnityEngine
{
    public class YieldInstruction { }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }
    public sealed class WaitForEndOfFrame : YieldInstruction { }
    public sealed class WaitForFixedUpdate : YieldInstruction { }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current => null;
        public bool MoveNext() => keepWaiting;
        public virtual void Reset() { }
    }
    public sealed class WaitUntil : CustomYieldInstruction
    {
        readonly Func<bool> predicate;
        public WaitUntil(Func<bool> predicate) { this.predicate = predicate; }
        public override bool keepWaiting => !predicate();
    }

    public sealed class Coroutine : YieldInstruction
    {
        static List<Coroutine> running = new List<Coroutine>();
        readonly MonoBehaviour owner;
        readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        Func<bool> waiting;
        bool endOfFrame;
        internal bool done;

        Coroutine(MonoBehaviour owner, IEnumerator routine) { this.owner = owner; stack.Push(routine); }

        internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine)
        {
            if (routine == null) return null;
            if (!owner.gameObject.activeInHierarchy)
            {
                Debug.LogError($"Coroutine couldn't be started because the the game object '{owner.name}' is inactive!");
                return null;
            }
            var c = new Coroutine(owner, routine);
            running.Add(c);
            c.Step();
            return c;
        }

        internal static void Stop(MonoBehaviour owner, Coroutine c) { if (c != null) Finish(c); }
        internal static void StopAll(MonoBehaviour owner)
        {
            foreach (var c in running.Where(c => c.owner == (object)owner).ToArray()) Finish(c);
        }
        static void Finish(Coroutine c) { c.done = true; running.Remove(c); }

        internal static void StepAll(bool endOfFramePass)
        {
            foreach (var c in running.ToArray())
                if (!c.done && c.endOfFrame == endOfFramePass) c.Step();
        }

        void Step()
        {
            if (Object.IsNull(owner)) { Finish(this); return; }
            if (waiting != null && waiting()) return;
            waiting = null; endOfFrame = false;
            while (!done)
            {
                IEnumerator top = stack.Peek();
                bool more;
                try { more = top.MoveNext(); }
                catch (Exception e) { Debug.LogException(e); Finish(this); return; }
                if (done) return;
                if (!more)
                {
                    stack.Pop();
                    if (stack.Count == 0) { Finish(this); return; }
                    continue;
                }
                object y = top.Current;
                switch (y)
                {
                    case null: waiting = NextFrame(); return;
                    case WaitForSeconds w: { float until = Time.time + w.seconds; waiting = () => Time.time < until; return; }
                    case WaitForEndOfFrame _: endOfFrame = true; return;
                    case CustomYieldInstruction cy: { waiting = () => cy.keepWaiting; if (!cy.keepWaiting) continue; return; }
                    case Coroutine co: { if (co.done) continue; waiting = () => !co.done; return; }
                    case AsyncOperation op: { if (op.isDone) { waiting = NextFrame(); return; } waiting = () => !op.isDone; return; }
                    case IEnumerator nested: stack.Push(nested); continue;
                    // A WaitForFixedUpdate lands here and waits one frame, not for the next
                    // physics step as in Unity.
                    default: waiting = NextFrame(); return;
                }
            }
        }

        static Func<bool> NextFrame() { int f = Time.frameCount; return () => Time.frameCount == f; }
    }

    public static class Time
    {
        static readonly Stopwatch clock = Stopwatch.StartNew();
        static double lastReal;
        public static float time { get; private set; }
        public static float deltaTime { get; private set; }
        public static float unscaledDeltaTime { get; private set; }
        public static float timeScale { get; set; } = 1f;
        public static float maximumDeltaTime { get; set; } = 0.3333333f;
        public static int frameCount { get; private set; }

        internal static void BeginFrame()
        {
            double now = clock.Elapsed.TotalSeconds;
            float real = (float)Math.Min(now - lastReal, maximumDeltaTime);
            lastReal = now;
            if (frameCount == 0) real = 0;
            unscaledDeltaTime = real;
            deltaTime = real * timeScale;
            time += deltaTime;
            frameCount++;
        }
    }
}
