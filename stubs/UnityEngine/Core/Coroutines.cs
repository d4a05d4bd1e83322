// Stand-in for the engine's coroutine scheduler (UnityEngine): Coroutine handles and the runner that resumes them each frame.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour owner;
        internal IEnumerator Root;
        internal string MethodName;
        internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal Coroutines.Kind kind;
        internal int waitFrame, waitSeq;
        internal double until = double.MinValue;
        internal Func<bool> ready;
        internal bool done;
        internal bool IsDone() => done;
    }

    internal static class Coroutines
    {
        internal enum Kind { Frame, Fixed, EndOfFrame }
        static readonly List<Coroutine> all = new List<Coroutine>();
        static int seq;

        internal static void Clear() => all.Clear();

        internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine, string methodName)
        {
            if (routine == null) return null;
            if (!owner.owner.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
                return null;
            }
            var c = new Coroutine { owner = owner, Root = routine, MethodName = methodName };
            c.stack.Push(routine);
            all.Add(c);
            Advance(c);
            return c;
        }

        internal static void Stop(MonoBehaviour owner, Predicate<Coroutine> match)
        {
            foreach (var c in all.ToArray())
                if (c.owner == (object)owner && match(c)) { c.done = true; all.Remove(c); }
        }

        static void Finish(Coroutine c)
        {
            c.done = true;
            all.Remove(c);
            foreach (var w in all.ToArray())
                if (!w.done && w.ready != null && w.ready.Target is Coroutine child && child == c) { w.ready = null; Advance(w); }
        }

        static void Advance(Coroutine c)
        {
            while (!c.done)
            {
                var top = c.stack.Peek();
                bool moved;
                try { moved = top.MoveNext(); }
                catch (Exception e) { Debug.LogException(e); Finish(c); return; }
                if (!moved)
                {
                    c.stack.Pop();
                    if (c.stack.Count == 0) { Finish(c); return; }
                    continue;
                }
                object y = top.Current;
                if (y is IEnumerator nested) { c.stack.Push(nested); continue; }
                Wait(c, y);
                return;
            }
        }

        static void Wait(Coroutine c, object y)
        {
            c.kind = Kind.Frame;
            c.waitFrame = Time.frameCount;
            c.waitSeq = seq;
            c.until = double.MinValue;
            c.ready = null;
            switch (y)
            {
                case WaitForSeconds w: c.until = Time.now + w.seconds; break;
                case WaitForEndOfFrame _: c.kind = Kind.EndOfFrame; break;
                case WaitForFixedUpdate _: c.kind = Kind.Fixed; break;
                case Coroutine other: c.ready = other.IsDone; break;
                case AsyncOperation op: c.ready = () => op.isDone; break;
            }
        }

        internal static void Resume(Kind kind)
        {
            int current = ++seq;
            foreach (var c in all.ToArray())
            {
                if (c.done) continue;
                if (c.owner.destroyed) { c.done = true; all.Remove(c); continue; }
                if (c.kind != kind || c.waitSeq >= current) continue;
                if (kind == Kind.Frame && (c.waitFrame >= Time.frameCount || Time.now + 1e-6 < c.until || c.ready != null && !c.ready())) continue;
                c.ready = null;
                Advance(c);
            }
        }
    }

}
