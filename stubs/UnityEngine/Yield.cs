// Stand-in for the Unity engine's coroutine machinery: YieldInstruction, Coroutine, WaitForSeconds,
// WaitForEndOfFrame, CustomYieldInstruction (WaitUntil, WaitWhile),
// AsyncOperation and ResourceRequest, plus the scheduler that StandIn.Step drives.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class YieldInstruction
    {
        public YieldInstruction() { }

        /// <summary>
        /// For stand-ins in this assembly (e.g. DOTween's WaitForCompletion): a coroutine that yields this
        /// resumes, from the next frame on, in the first coroutine pass where this is false.
        /// </summary>
        internal virtual bool KeepWaiting { get { return false; } }
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float m_Seconds;

        /// <summary>Waits the given seconds of scaled time (stalls while Time.timeScale is 0).</summary>
        public WaitForSeconds(float seconds) { m_Seconds = seconds; }
    }

    /// <summary>Resumes at the end of the frame, after LateUpdate.</summary>
    public sealed class WaitForEndOfFrame : YieldInstruction
    {
    }

    /// <summary>Yielded from a coroutine: polled each frame until keepWaiting is false.</summary>
    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }

        public object Current { get { return null; } }
        public bool MoveNext() { return keepWaiting; }
        public virtual void Reset() { }
    }

    public sealed class WaitUntil : CustomYieldInstruction
    {
        private readonly Func<bool> m_Predicate;
        public WaitUntil(Func<bool> predicate) { m_Predicate = predicate; }
        public override bool keepWaiting { get { return !m_Predicate(); } }
    }

    public sealed class WaitWhile : CustomYieldInstruction
    {
        private readonly Func<bool> m_Predicate;
        public WaitWhile(Func<bool> predicate) { m_Predicate = predicate; }
        public override bool keepWaiting { get { return m_Predicate(); } }
    }

    public class AsyncOperation : YieldInstruction
    {
        private bool m_Done;
        private Action<AsyncOperation> m_Completed;

        public bool isDone { get { return m_Done; } }
        /// <summary>
        /// Until the operation completes, progress stays at a fixed 0.9 in this stub, whereas in
        /// Unity it climbs from 0 toward 1 as the work is done.
        /// </summary>
        public float progress { get { return m_Done ? 1f : 0.9f; } }
        public bool allowSceneActivation { get; set; } = true;
        public int priority { get; set; }

        /// <summary>Raised when the operation finishes; a handler added afterwards runs at once.</summary>
        public event Action<AsyncOperation> completed
        {
            add
            {
                if (m_Done) value?.Invoke(this);
                else m_Completed += value;
            }
            remove { m_Completed -= value; }
        }

        internal void Complete()
        {
            if (m_Done) return;
            m_Done = true;
            Action<AsyncOperation> handlers = m_Completed;
            m_Completed = null;
            handlers?.Invoke(this);
        }
    }

    public class ResourceRequest : AsyncOperation
    {
        internal Object m_Asset;

        public Object asset { get { return m_Asset; } }
    }

    /// <summary>A running coroutine: a stack of iterators (nested IEnumerators run inside it) and what it waits for.</summary>
    public sealed class Coroutine : YieldInstruction
    {
        internal enum Wait { NextFrame, Seconds, EndOfFrame, Routine, Custom, Instruction, Async }

        internal MonoBehaviour m_Owner;
        internal IEnumerator m_Root;
        internal readonly Stack<IEnumerator> m_Stack = new Stack<IEnumerator>();
        internal bool m_Done;
        internal Wait m_Wait;
        internal int m_WaitFrame;
        internal double m_Until;
        internal object m_WaitOn;

        internal Coroutine() { }
    }

    /// <summary>The coroutine scheduler: every running coroutine in start order.</summary>
    internal static class Coroutines
    {
        private static readonly List<Coroutine> s_All = new List<Coroutine>();

        /// <summary>Set by StandIn.Step around the end-of-frame pass / the whole frame.</summary>
        internal static bool s_InFrame;
        internal static bool s_InEndOfFrame;

        internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine)
        {
            Coroutine co = new Coroutine { m_Owner = owner, m_Root = routine };
            co.m_Stack.Push(routine);
            s_All.Add(co);
            Advance(co);
            return co;
        }

        private static void Advance(Coroutine co)
        {
            while (!co.m_Done)
            {
                IEnumerator top = co.m_Stack.Peek();
                bool moved;
                try
                {
                    moved = top.MoveNext();
                }
                catch
                {
                    // A throwing iterator ends the coroutine and the exception goes on to whoever
                    // called Start or the pass in this stub, whereas Unity logs a coroutine's
                    // exception and keeps running the frame.
                    Finish(co);
                    throw;
                }
                if (co.m_Done) return;
                if (!moved)
                {
                    co.m_Stack.Pop();
                    if (co.m_Stack.Count == 0)
                    {
                        Finish(co);
                        return;
                    }
                    continue;
                }
                if (SetWait(co, top.Current)) return;
            }
        }

        /// <summary>Records what the coroutine waits for; false when it should go on at once.</summary>
        private static bool SetWait(Coroutine co, object y)
        {
            int frame = Time.s_FrameCount;
            co.m_WaitFrame = frame;
            co.m_WaitOn = y;
            switch (y)
            {
                case null:
                    co.m_Wait = Coroutine.Wait.NextFrame;
                    return true;
                case WaitForSeconds w:
                    co.m_Wait = Coroutine.Wait.Seconds;
                    co.m_Until = Time.s_Time + w.m_Seconds;
                    return true;
                case WaitForEndOfFrame _:
                    co.m_Wait = Coroutine.Wait.EndOfFrame;
                    // Yielded before this frame's end-of-frame pass: resume in it; otherwise in the next frame's.
                    if (!s_InFrame || s_InEndOfFrame) co.m_WaitFrame = frame + 1;
                    return true;
                case Coroutine _:
                    co.m_Wait = Coroutine.Wait.Routine;
                    return true;
                case AsyncOperation _:
                    co.m_Wait = Coroutine.Wait.Async;
                    return true;
                case CustomYieldInstruction custom:
                    co.m_Wait = Coroutine.Wait.Custom;
                    return custom.keepWaiting;
                case IEnumerator nested:
                    co.m_Stack.Push(nested);
                    return false;
                case YieldInstruction _:
                    co.m_Wait = Coroutine.Wait.Instruction;
                    return true;
                default:
                    co.m_Wait = Coroutine.Wait.NextFrame;
                    return true;
            }
        }

        private static bool Ready(Coroutine co)
        {
            bool later = Time.s_FrameCount > co.m_WaitFrame;
            switch (co.m_Wait)
            {
                case Coroutine.Wait.NextFrame: return later;
                case Coroutine.Wait.Seconds: return later && Time.s_Time + 1e-6 >= co.m_Until;
                case Coroutine.Wait.EndOfFrame: return false;
                case Coroutine.Wait.Routine: return later && ((Coroutine)co.m_WaitOn).m_Done;
                case Coroutine.Wait.Custom: return !((CustomYieldInstruction)co.m_WaitOn).keepWaiting;
                case Coroutine.Wait.Instruction: return later && !((YieldInstruction)co.m_WaitOn).KeepWaiting;
                case Coroutine.Wait.Async: return later && ((AsyncOperation)co.m_WaitOn).isDone;
            }
            return false;
        }

        private static bool OwnerGone(Coroutine co)
        {
            MonoBehaviour o = co.m_Owner;
            return o.m_Destroyed || o.m_GameObject == null || !o.m_GameObject.activeInHierarchy;
        }

        /// <summary>The pass after Update: every coroutine whose wait is over goes on to its next yield.</summary>
        internal static void RunPass()
        {
            foreach (Coroutine co in s_All.ToArray())
            {
                if (co.m_Done) continue;
                if (OwnerGone(co)) Finish(co);
                else if (Ready(co)) Advance(co);
            }
        }

        internal static void RunEndOfFrame()
        {
            foreach (Coroutine co in s_All.ToArray())
            {
                if (co.m_Done || co.m_Wait != Coroutine.Wait.EndOfFrame) continue;
                if (OwnerGone(co)) Finish(co);
                else if (Time.s_FrameCount >= co.m_WaitFrame) Advance(co);
            }
        }

        private static void Finish(Coroutine co)
        {
            co.m_Done = true;
            s_All.Remove(co);
        }

        internal static void Stop(MonoBehaviour owner, Coroutine routine, IEnumerator root)
        {
            foreach (Coroutine co in s_All.ToArray())
            {
                if (!ReferenceEquals(co.m_Owner, owner)) continue;
                if ((routine != null && ReferenceEquals(co, routine)) || (root != null && ReferenceEquals(co.m_Root, root))) Finish(co);
            }
        }

        internal static void StopAll(MonoBehaviour owner)
        {
            foreach (Coroutine co in s_All.ToArray())
            {
                if (ReferenceEquals(co.m_Owner, owner)) Finish(co);
            }
        }

        internal static void Clear()
        {
            foreach (Coroutine co in s_All.ToArray()) Finish(co);
        }
    }
}
