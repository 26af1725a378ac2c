// Stand-in for the Unity engine's coroutine and yield types (stubs/UnityEngine): stepped once a frame by Runtime.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class YieldInstruction { }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour owner;
        internal IEnumerator routine;
        internal string methodName;
        internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal object wait;
        internal double resumeAt;
        internal bool finished;
        internal int steppedFrame = -1;

        internal bool Ready()
        {
            switch (wait)
            {
                case null: return true;
                case WaitForSeconds _: return Time.timeValue >= resumeAt;
                case Coroutine c: return c.finished;
                case AsyncOperation a: return a.isDone;
                // WaitForEndOfFrame, WaitForFixedUpdate and any other yielded value let the
                // coroutine go on at its next step in this stub, unlike Unity, which waits for the
                // end of the frame or the next fixed update.
                default: return true;
            }
        }

        internal void Step()
        {
            while (!finished && stack.Count > 0)
            {
                if (!Ready()) return;
                wait = null;
                var top = stack.Peek();
                bool moved;
                try { moved = top.MoveNext(); }
                catch (Exception e) { Debug.LogException(e); finished = true; return; }
                if (!moved) { stack.Pop(); continue; }
                var current = top.Current;
                if (current is IEnumerator nested) { stack.Push(nested); continue; }
                wait = current;
                if (current is WaitForSeconds s) resumeAt = Time.timeValue + s.seconds;
                return;
            }
            finished = true;
        }
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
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

    public class WaitForSecondsRealtime : CustomYieldInstruction
    {
        public float waitTime { get; set; }
        double until = -1;
        public WaitForSecondsRealtime(float time) { waitTime = time; }
        public override bool keepWaiting
        {
            get
            {
                if (until < 0) until = Time.unscaledTimeValue + waitTime;
                if (Time.unscaledTimeValue < until) return true;
                until = -1;
                return false;
            }
        }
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

    public class AsyncOperation : YieldInstruction
    {
        internal static readonly List<AsyncOperation> pending = new List<AsyncOperation>();
        internal bool done;
        public bool isDone => done;
        /// <summary>
        /// Progress jumps straight from 0 to 1 in this stub, unlike Unity, where it rises between
        /// the two while the operation runs.
        /// </summary>
        public virtual float progress => done ? 1f : 0f;
        public bool allowSceneActivation { get; set; } = true;
        public int priority { get; set; }
        public event Action<AsyncOperation> completed;
        internal virtual bool Poll() => done;
        internal static void PollAll()
        {
            foreach (var op in pending.ToArray()) if (op.Poll()) pending.Remove(op);
        }
        internal void Complete()
        {
            if (done) return;
            done = true;
            completed?.Invoke(this);
        }
    }
}
