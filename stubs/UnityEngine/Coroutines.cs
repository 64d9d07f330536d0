// Stand-in for UnityEngine (core module): coroutines and their yield instructions, run by the frame loop.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class YieldInstruction { }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour m_Owner;
        internal IEnumerator m_Root;
        internal readonly Stack<IEnumerator> m_Stack = new Stack<IEnumerator>();
        internal bool m_Done;
        internal AsyncOperation m_WaitOp;
        internal Coroutine m_WaitCoroutine;
        internal int m_LastFrame = -1;
        internal Coroutine() { }
    }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current => null;
        public bool MoveNext() => keepWaiting;
        public virtual void Reset() { }
    }

    public sealed class WaitUntil : CustomYieldInstruction
    {
        private readonly Func<bool> m_Predicate;
        public WaitUntil(Func<bool> predicate) { m_Predicate = predicate; }
        public override bool keepWaiting => !m_Predicate();
    }

    public sealed class WaitWhile : CustomYieldInstruction
    {
        private readonly Func<bool> m_Predicate;
        public WaitWhile(Func<bool> predicate) { m_Predicate = predicate; }
        public override bool keepWaiting => m_Predicate();
    }

    public class AsyncOperation : YieldInstruction
    {
        private bool m_IsDone;
        public bool isDone => m_IsDone;

        /// <summary>
        /// Only isDone is set here; Unity's AsyncOperation also has progress and a completed event,
        /// neither of which exists in this stub.
        /// </summary>
        internal void Complete()
        {
            if (m_IsDone) return;
            m_IsDone = true;
        }
    }

    internal static class CoroutineRunner
    {
        private static readonly List<Coroutine> s_All = new List<Coroutine>();

        public static Coroutine Start(MonoBehaviour owner, IEnumerator routine)
        {
            var co = new Coroutine { m_Owner = owner, m_Root = routine };
            co.m_Stack.Push(routine);
            s_All.Add(co);
            Advance(co);
            return co;
        }

        public static void Stop(MonoBehaviour owner, Coroutine co, IEnumerator routine)
        {
            foreach (Coroutine c in s_All)
                if (c.m_Owner == owner && !c.m_Done && (c == co || (routine != null && c.m_Root == routine))) Finish(c);
            s_All.RemoveAll(c => c.m_Done);
        }

        public static void StopAll(MonoBehaviour owner)
        {
            foreach (Coroutine c in s_All) if ((object)c.m_Owner == owner) Finish(c);
            s_All.RemoveAll(c => c.m_Done);
        }

        private static void Finish(Coroutine c) { c.m_Done = true; c.m_Stack.Clear(); }

        public static void Clear() { foreach (Coroutine c in s_All) Finish(c); s_All.Clear(); }

        // Once a frame, after Update: resume each coroutine whose wait is over (not those started or stepped this frame).
        public static void Tick()
        {
            foreach (Coroutine c in s_All.ToArray())
            {
                if (c.m_Done || c.m_LastFrame == Time.frameCount) continue;
                if (c.m_Owner.m_Destroyed || !c.m_Owner.gameObject.IsLive) { Finish(c); continue; }
                if (c.m_WaitOp != null && !c.m_WaitOp.isDone) continue;
                if (c.m_WaitCoroutine != null && !c.m_WaitCoroutine.m_Done) continue;
                Advance(c);
            }
            s_All.RemoveAll(c => c.m_Done);
        }

        private static void Advance(Coroutine co)
        {
            co.m_LastFrame = Time.frameCount;
            co.m_WaitOp = null;
            co.m_WaitCoroutine = null;
            while (!co.m_Done)
            {
                if (co.m_Stack.Count == 0) { co.m_Done = true; return; }
                IEnumerator top = co.m_Stack.Peek();
                bool moved;
                try { moved = top.MoveNext(); }
                catch (Exception e)
                {
                    Finish(co);
                    Debug.LogException(e, co.m_Owner);
                    return;
                }
                if (co.m_Done) return; // stopped from inside
                if (!moved) { co.m_Stack.Pop(); continue; }
                switch (top.Current)
                {
                    case null: return;
                    case AsyncOperation op: if (op.isDone) continue; co.m_WaitOp = op; return;
                    case Coroutine c: if (c.m_Done) continue; co.m_WaitCoroutine = c; return;
                    case IEnumerator nested: co.m_Stack.Push(nested); continue; // incl. CustomYieldInstruction
                    default: return; // anything else: next frame
                }
            }
        }
    }
}
