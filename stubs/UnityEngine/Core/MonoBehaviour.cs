// Stand-in for UnityEngine.MonoBehaviour (Unity engine, not available here): a script. EngineLoop sends it the
// lifecycle messages by name; it runs coroutines (see Coroutines.cs).
using System.Collections;

namespace UnityEngine
{
    public class MonoBehaviour : Behaviour
    {
        internal bool m_awoken;
        internal bool m_started;
        internal bool m_enableCalled;

        /// <summary>Runs the routine up to its first yield now, then on with the frame loop.</summary>
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            return EngineLoop.StartCoroutine(this, routine);
        }

        public void StopCoroutine(Coroutine routine)
        {
            if (routine != null) routine.m_done = true;
        }

        public void StopAllCoroutines()
        {
            EngineLoop.StopCoroutines(this);
        }
    }
}
