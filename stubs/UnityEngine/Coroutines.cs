// Stand-in for Unity's coroutines and yield instructions (Unity engine), written from the game's calls.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class YieldInstruction { }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public sealed class WaitForFixedUpdate : YieldInstruction { }
    public sealed class WaitForEndOfFrame : YieldInstruction { }

    public class AsyncOperation : YieldInstruction
    {
        /// <summary>
        /// Every operation here counts as finished at once, so progress is always 1; in Unity
        /// isDone stays false until the work behind it completes.
        /// </summary>
        public virtual bool isDone => true;
        public virtual float progress => isDone ? 1 : 0;
    }

    // Runs as a nested enumerator: it waits a frame at a time while keepWaiting holds.
    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current => null;
        public bool MoveNext() => keepWaiting;
        public virtual void Reset() { }
    }

    public sealed class WaitForSecondsRealtime : CustomYieldInstruction
    {
        readonly float end;
        public WaitForSecondsRealtime(float time) { end = Time.realtimeSinceStartup + time; }
        public override bool keepWaiting => Time.realtimeSinceStartup < end;
    }

    public sealed class WaitUntil : CustomYieldInstruction
    {
        readonly Func<bool> predicate;
        public WaitUntil(Func<bool> predicate) { this.predicate = predicate; }
        public override bool keepWaiting => !predicate();
    }

    public sealed class WaitWhile : CustomYieldInstruction
    {
        readonly Func<bool> predicate;
        public WaitWhile(Func<bool> predicate) { this.predicate = predicate; }
        public override bool keepWaiting => predicate();
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour owner;
        internal IEnumerator routine;
        internal string method;
        internal bool done;
        readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        object wait;
        float resumeAt;
        int steppedFrame = -1;

        internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine, string method)
        {
            if (routine == null) { Debug.LogError("Coroutine couldn't be started: routine is null"); return null; }
            if (!owner || !owner.gameObject.activeInHierarchy)
            {
                Debug.LogError($"Coroutine couldn't be started because the the game object '{owner?.name}' is inactive!");
                return null;
            }
            var c = new Coroutine { owner = owner, routine = routine, method = method };
            c.stack.Push(routine);
            Engine.coroutines.Add(c);
            c.Step();
            return c;
        }

        // Runs the innermost enumerator to its next yield; a yielded enumerator runs nested, at once.
        void Step()
        {
            steppedFrame = Time.frameCount;
            while (!done)
            {
                if (stack.Count == 0) { done = true; return; }
                var e = stack.Peek();
                bool more;
                try { more = e.MoveNext(); }
                catch (Exception ex) { Debug.LogException(ex); done = true; return; }
                if (!more) { stack.Pop(); continue; }
                wait = e.Current;
                if (wait is IEnumerator nested) { stack.Push(nested); continue; }
                if (wait is WaitForSeconds w) resumeAt = Time.time + w.seconds;
                return;
            }
        }

        internal enum Phase { Fixed, Update, End }

        bool Ready(Phase phase)
        {
            switch (wait)
            {
                case WaitForFixedUpdate _: return phase == Phase.Fixed && steppedFrame < Time.frameCount;
                case WaitForEndOfFrame _: return phase == Phase.End;
                default:
                    if (phase != Phase.Update || steppedFrame >= Time.frameCount) return false;
                    switch (wait)
                    {
                        case WaitForSeconds _: return Time.time >= resumeAt;
                        case Coroutine c: return c.done;
                        case AsyncOperation a: return a.isDone;
                        default: return true;
                    }
            }
        }

        internal static void Run(Phase phase)
        {
            foreach (var c in Engine.coroutines.ToArray())
            {
                if (c.done) continue;
                if (!c.owner || !c.owner.gameObject.activeInHierarchy) { c.done = true; continue; }
                if (c.Ready(phase)) c.Step();
            }
            Engine.coroutines.RemoveAll(c => c.done);
        }
    }
}
