// Stand-in for Unity's coroutines and yield instructions: a script's IEnumerator resumed each frame after Update,
// waiting on null, WaitForSeconds(Realtime), WaitForEndOfFrame, a nested coroutine or IEnumerator, or an AsyncOperation.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class YieldInstruction
    {
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float m_Seconds;

        public WaitForSeconds(float seconds)
        {
            m_Seconds = seconds;
        }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction
    {
    }

    public sealed class WaitForFixedUpdate : YieldInstruction
    {
    }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }

        public object Current
        {
            get { return null; }
        }

        public bool MoveNext()
        {
            return keepWaiting;
        }

        public virtual void Reset()
        {
        }
    }

    public class WaitForSecondsRealtime : CustomYieldInstruction
    {
        private readonly double m_End;

        public WaitForSecondsRealtime(float time)
        {
            m_End = Time.realtimeSinceStartupAsDouble + time;
        }

        public override bool keepWaiting
        {
            get { return Time.realtimeSinceStartupAsDouble < m_End; }
        }
    }

    public sealed class WaitUntil : CustomYieldInstruction
    {
        private readonly Func<bool> m_Predicate;

        public WaitUntil(Func<bool> predicate)
        {
            m_Predicate = predicate;
        }

        public override bool keepWaiting
        {
            get { return !m_Predicate(); }
        }
    }

    public sealed class WaitWhile : CustomYieldInstruction
    {
        private readonly Func<bool> m_Predicate;

        public WaitWhile(Func<bool> predicate)
        {
            m_Predicate = predicate;
        }

        public override bool keepWaiting
        {
            get { return m_Predicate(); }
        }
    }

    public class AsyncOperation : YieldInstruction
    {
        private bool m_IsDone;
        private float m_Progress;

        /// <summary>
        /// A handler added after Complete has run is never called here, whereas Unity calls a
        /// handler added to an already finished operation at once.
        /// </summary>
        public event Action<AsyncOperation> completed;

        public bool allowSceneActivation { get; set; } = true;

        public virtual bool isDone
        {
            get { return m_IsDone; }
        }

        public virtual float progress
        {
            get { return m_IsDone ? 1f : m_Progress; }
        }

        internal void Complete()
        {
            m_IsDone = true;
            completed?.Invoke(this);
        }
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal IEnumerator m_Routine;
        internal MonoBehaviour m_Owner;
        internal bool m_Done;
        internal int m_ResumeFrame;
        internal bool m_EndOfFrame;
        internal Func<bool> m_Waiting;
        internal Coroutine m_Child;
        internal readonly List<Coroutine> m_Parents = new List<Coroutine>();
    }

    internal static class Coroutines
    {
        private static readonly List<Coroutine> s_Running = new List<Coroutine>();

        internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine)
        {
            if (routine == null)
            {
                throw new NullReferenceException("routine is null");
            }
            if (!owner.gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
                return null;
            }
            Coroutine co = new Coroutine { m_Routine = routine, m_Owner = owner };
            s_Running.Add(co);
            Advance(co);
            return co;
        }

        // Avance la coroutine jusqu'à sa prochaine attente.
        private static void Advance(Coroutine co)
        {
            while (true)
            {
                co.m_Waiting = null;
                co.m_EndOfFrame = false;
                co.m_Child = null;
                bool more;
                try
                {
                    more = co.m_Routine.MoveNext();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    more = false;
                }
                if (!more || co.m_Done)
                {
                    Finish(co);
                    return;
                }
                object current = co.m_Routine.Current;
                if (current is Coroutine child)
                {
                    if (child.m_Done)
                    {
                        continue;
                    }
                    co.m_Child = child;
                    child.m_Parents.Add(co);
                    return;
                }
                if (current is IEnumerator nested)
                {
                    Coroutine sub = new Coroutine { m_Routine = nested, m_Owner = co.m_Owner };
                    s_Running.Add(sub);
                    Advance(sub);
                    if (sub.m_Done)
                    {
                        continue;
                    }
                    co.m_Child = sub;
                    sub.m_Parents.Add(co);
                    return;
                }
                // Any yielded value not matched below, WaitForFixedUpdate included, resumes on the
                // next frame here, while Unity resumes WaitForFixedUpdate after the next physics
                // step.
                co.m_ResumeFrame = Time.frameCount + 1;
                if (current is WaitForSeconds wait)
                {
                    float end = Time.time + wait.m_Seconds;
                    co.m_Waiting = () => Time.time >= end;
                }
                else if (current is WaitForEndOfFrame)
                {
                    co.m_EndOfFrame = true;
                    co.m_ResumeFrame = Time.frameCount;
                }
                else if (current is AsyncOperation op)
                {
                    co.m_Waiting = () => op.isDone;
                }
                return;
            }
        }

        private static void Finish(Coroutine co)
        {
            co.m_Done = true;
            s_Running.Remove(co);
            Coroutine[] parents = co.m_Parents.ToArray();
            co.m_Parents.Clear();
            foreach (Coroutine parent in parents)
            {
                if (!parent.m_Done && parent.m_Child == co)
                {
                    Advance(parent);
                }
            }
        }

        internal static void Resume(bool endOfFrame)
        {
            foreach (Coroutine co in s_Running.ToArray())
            {
                if (co.m_Done || co.m_Child != null || co.m_EndOfFrame != endOfFrame || co.m_ResumeFrame > Time.frameCount)
                {
                    continue;
                }
                if (co.m_Owner.m_Destroyed || !co.m_Owner.gameObject.activeInHierarchy)
                {
                    Kill(co);
                    continue;
                }
                if (co.m_Waiting != null && !co.m_Waiting())
                {
                    continue;
                }
                Advance(co);
            }
        }

        private static void Kill(Coroutine co)
        {
            co.m_Done = true;
            s_Running.Remove(co);
            if (co.m_Child != null && !co.m_Child.m_Done)
            {
                Kill(co.m_Child);
            }
        }

        internal static void Stop(MonoBehaviour owner, Coroutine routine)
        {
            if (routine != null && routine.m_Owner == owner)
            {
                Kill(routine);
            }
        }

        internal static void Stop(MonoBehaviour owner, IEnumerator routine)
        {
            foreach (Coroutine co in s_Running.ToArray())
            {
                if (co.m_Owner == owner && co.m_Routine == routine)
                {
                    Kill(co);
                }
            }
        }

        internal static void StopAll(MonoBehaviour owner)
        {
            foreach (Coroutine co in s_Running.ToArray())
            {
                if ((object)co.m_Owner == owner)
                {
                    Kill(co);
                }
            }
        }

        internal static void Clear()
        {
            s_Running.Clear();
        }
    }
}
