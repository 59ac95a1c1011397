// Stand-in for UnityEngine.YieldInstruction, Coroutine, WaitForSeconds, WaitForEndOfFrame and AsyncOperation (Unity
// engine, not available here). EngineLoop steps the coroutines.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class YieldInstruction
    {
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour m_owner;
        internal readonly Stack<IEnumerator> m_stack = new Stack<IEnumerator>();
        internal bool m_done;
        internal double m_waitUntil;
        internal bool m_endOfFrame;
        internal Coroutine m_waitFor;
        internal int m_stepFrame = -1;

        internal Coroutine() { }
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal float m_seconds;
        public WaitForSeconds(float seconds) { m_seconds = seconds; }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction
    {
        public WaitForEndOfFrame() { }
    }

    /// <summary>Always done at once (nothing loads asynchronously here); yielding it waits one frame.</summary>
    public class AsyncOperation : YieldInstruction
    {
        public bool isDone { get { return true; } }
        public float progress { get { return 1f; } }
    }
}
