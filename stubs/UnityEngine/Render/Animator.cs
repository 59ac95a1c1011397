// Stand-in for UnityEngine.Animator (Unity engine, not available here): no animation clips; keeps its parameters and a
// current state ("Idle" at first). The host gives the controller data: a trigger (or a bool set true) moves the state to
// the state named for it, and entering a state sends that state's animation events by name to the Animator's GameObject
// at the start of the next update hook. Without such data a trigger changes nothing. All data is in plain List fields,
// so Instantiate copies it.
using System.Collections.Generic;
using System.Text;

namespace UnityEngine
{
    public class Animator : Behaviour
    {
        private const int kFloat = 1;
        private const int kInt = 3;
        private const int kBool = 4;
        private const int kTrigger = 9;

        // controller data given by the host
        public List<string> m_hostTransitionTriggers = new List<string>();
        public List<string> m_hostTransitionStates = new List<string>();
        public List<string> m_hostEventStates = new List<string>();
        public List<string> m_hostEventMethods = new List<string>();

        // parameters: name, kind, value
        public List<string> m_parameterNames = new List<string>();
        public List<int> m_parameterKinds = new List<int>();
        public List<float> m_parameterValues = new List<float>();

        // current state, time spent in it, animation events waiting to be sent
        public string m_stateName = "Idle";
        public float m_stateTime;
        public List<string> m_pendingEvents = new List<string>();

        public float m_speed = 1f;

        /// <summary>Host-facing: SetTrigger(trigger), or SetBool(trigger, true), moves the current state to <paramref name="state"/>.
        /// A trigger named "!Name" is taken by SetBool(Name, false).</summary>
        public void HostAddTransition(string trigger, string state)
        {
            m_hostTransitionTriggers.Add(trigger);
            m_hostTransitionStates.Add(state);
        }

        /// <summary>Host-facing: entering <paramref name="state"/> sends the message <paramref name="methodName"/> to this GameObject.</summary>
        public void HostAddStateEvent(string state, string methodName)
        {
            m_hostEventStates.Add(state);
            m_hostEventMethods.Add(methodName);
        }

        /// <summary>Host-facing: the name of the current state.</summary>
        public string HostStateName
        {
            get { return m_stateName; }
        }

        public float speed
        {
            get { return m_speed; }
            set { m_speed = value; }
        }

        public static int StringToHash(string name)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(name ?? "");
            return (int)Crc32.Compute(bytes, 0, bytes.Length);
        }

        public void SetFloat(string name, float value) { SetParameter(name, kFloat, value); }

        public float GetFloat(string name) { return GetParameter(name); }

        public void SetInteger(string name, int value) { SetParameter(name, kInt, value); }

        public int GetInteger(string name) { return (int)GetParameter(name); }

        public void SetBool(string name, bool value)
        {
            bool was = GetParameter(name) != 0f;
            SetParameter(name, kBool, value ? 1f : 0f);
            if (value != was)
            {
                TakeTransition(value ? name : "!" + name);
            }
        }

        public bool GetBool(string name) { return GetParameter(name) != 0f; }

        public void SetTrigger(string name)
        {
            SetParameter(name, kTrigger, 1f);
            if (TakeTransition(name))
            {
                SetParameter(name, kTrigger, 0f);
            }
        }

        public void ResetTrigger(string name) { SetParameter(name, kTrigger, 0f); }

        public bool IsInTransition(int layerIndex)
        {
            return false;
        }

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
        {
            return new AnimatorStateInfo(m_stateName, m_stateTime, m_speed);
        }

        public void Play(string stateName, int layer = -1, float normalizedTime = float.NegativeInfinity)
        {
            EnterState(stateName);
            if (!float.IsNegativeInfinity(normalizedTime))
            {
                m_stateTime = normalizedTime;
            }
        }

        private bool TakeTransition(string trigger)
        {
            int index = m_hostTransitionTriggers.IndexOf(trigger);
            if (index < 0)
            {
                return false;
            }
            EnterState(m_hostTransitionStates[index]);
            return true;
        }

        private void EnterState(string state)
        {
            m_stateName = state;
            m_stateTime = 0f;
            for (int i = 0; i < m_hostEventStates.Count; i++)
            {
                if (m_hostEventStates[i] == state)
                {
                    m_pendingEvents.Add(m_hostEventMethods[i]);
                }
            }
        }

        private void SetParameter(string name, int kind, float value)
        {
            int index = m_parameterNames.IndexOf(name);
            if (index < 0)
            {
                m_parameterNames.Add(name);
                m_parameterKinds.Add(kind);
                m_parameterValues.Add(value);
            }
            else
            {
                m_parameterKinds[index] = kind;
                m_parameterValues[index] = value;
            }
        }

        private float GetParameter(string name)
        {
            int index = m_parameterNames.IndexOf(name);
            return index < 0 ? 0f : m_parameterValues[index];
        }

        /// <summary>Update hook: each active, enabled animator sends its waiting events, then advances its state time.</summary>
        internal static void Step(float deltaTime)
        {
            Animator[] animators = Object.FindObjectsOfType<Animator>();
            for (int i = 0; i < animators.Length; i++)
            {
                Animator animator = animators[i];
                if (animator == null || !animator.enabled || !animator.gameObject.activeInHierarchy)
                {
                    continue;
                }
                if (animator.m_pendingEvents.Count > 0)
                {
                    string[] events = animator.m_pendingEvents.ToArray();
                    animator.m_pendingEvents.Clear();
                    for (int e = 0; e < events.Length; e++)
                    {
                        EngineLoop.SendMessage(animator.gameObject, events[e], null);
                    }
                }
                animator.m_stateTime += deltaTime * animator.m_speed;
            }
        }
    }
}
