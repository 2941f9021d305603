// Stand-in for Unity's yield instructions (Coroutine, WaitFor*, CustomYieldInstruction, AsyncOperation); Engine runs them.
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
        internal string m_Method;
        internal readonly Stack<IEnumerator> m_Stack = new Stack<IEnumerator>();
        internal object m_Yield;
        internal int m_Frame, m_Fixed;
        internal float m_Until;
        internal bool m_Done, m_AtEnd;
        internal Coroutine() { }
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal float m_Seconds;
        public WaitForSeconds(float seconds) { m_Seconds = seconds; }
    }
    public sealed class WaitForEndOfFrame : YieldInstruction { }
    public sealed class WaitForFixedUpdate : YieldInstruction { }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current { get { return null; } }
        public bool MoveNext() { return keepWaiting; }
        public virtual void Reset() { }
    }

    /// <summary>Waits simulated unscaled seconds (time is simulated, so "realtime" is the loop's clock).</summary>
    public class WaitForSecondsRealtime : CustomYieldInstruction
    {
        float m_End = -1, m_Seconds;
        public WaitForSecondsRealtime(float time) { m_Seconds = time; }
        public override bool keepWaiting
        {
            get
            {
                if (m_End < 0) m_End = Time.realtimeSinceStartup + m_Seconds;
                if (Time.realtimeSinceStartup < m_End - 1e-5f) return true;
                m_End = -1; return false;
            }
        }
    }
    public sealed class WaitUntil : CustomYieldInstruction
    {
        readonly Func<bool> m_P;
        public WaitUntil(Func<bool> predicate) { m_P = predicate; }
        public override bool keepWaiting { get { return !m_P(); } }
    }
    public sealed class WaitWhile : CustomYieldInstruction
    {
        readonly Func<bool> m_P;
        public WaitWhile(Func<bool> predicate) { m_P = predicate; }
        public override bool keepWaiting { get { return m_P(); } }
    }

    /// <summary>Finished by whoever started it (scene loads, bundle and web stand-ins set isDone/progress).</summary>
    public class AsyncOperation : YieldInstruction
    {
        bool m_Done;
        /// <summary>
        /// Setting isDone only forces progress to 1; Unity's AsyncOperation also has a completed
        /// event, allowSceneActivation and priority, none of which exist in this stub.
        /// </summary>
        public bool isDone { get { return m_Done; } internal set { m_Done = value; if (value) progress = 1f; } }
        public float progress { get; internal set; }
    }
}
