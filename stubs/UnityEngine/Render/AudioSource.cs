// Stand-in for UnityEngine.AudioSource (Unity engine, not available here): no sound; keeps its settings and a play
// state. isPlaying is true from Play (or PlayDelayed, delay included) until clip.length / pitch seconds of scaled game
// time have passed, unless it loops; Pause holds it. No clip: Play does nothing. playOnAwake: a source that nothing has
// played or stopped starts when the update hook first sees it active.
namespace UnityEngine
{
    /// <summary>
    /// Holds settings and a play state that Play, PlayDelayed, Stop, Pause and UnPause switch,
    /// while the update hook's Step drives Advance on each active, enabled source to count down a
    /// delay, move the position, and stop or wrap at the clip's end.
    /// </summary>
    public sealed class AudioSource : Behaviour
    {
        private const int kStopped = 0;
        private const int kPlaying = 1;
        private const int kPaused = 2;

        private AudioClip m_clip;
        private float m_volume = 1f;
        private float m_pitch = 1f;
        private bool m_loop;
        private float m_spatialBlend;
        private bool m_playOnAwake = true;
        private bool m_mute;
        private bool m_ignoreListenerPause;
        private int m_state = kStopped;
        private float m_delay;
        private float m_time;
        private bool m_started;

        public AudioClip clip
        {
            get { return m_clip; }
            set { m_clip = value; }
        }

        public float volume
        {
            get { return m_volume; }
            set { m_volume = Mathf.Clamp01(value); }
        }

        public float pitch
        {
            get { return m_pitch; }
            set { m_pitch = value; }
        }

        public bool loop
        {
            get { return m_loop; }
            set { m_loop = value; }
        }

        public float spatialBlend
        {
            get { return m_spatialBlend; }
            set { m_spatialBlend = Mathf.Clamp01(value); }
        }

        public bool playOnAwake
        {
            get { return m_playOnAwake; }
            set { m_playOnAwake = value; }
        }

        public bool mute
        {
            get { return m_mute; }
            set { m_mute = value; }
        }

        public bool ignoreListenerPause
        {
            get { return m_ignoreListenerPause; }
            set { m_ignoreListenerPause = value; }
        }

        /// <summary>Playback position in seconds.</summary>
        public float time
        {
            get { return m_time; }
            set { m_time = Mathf.Max(0f, value); }
        }

        public bool isPlaying
        {
            get { return m_state == kPlaying; }
        }

        public void Play()
        {
            m_started = true;
            if (m_clip == null)
            {
                m_state = kStopped;
                return;
            }
            m_state = kPlaying;
            m_delay = 0f;
            m_time = 0f;
        }

        public void PlayDelayed(float delay)
        {
            Play();
            if (m_state == kPlaying)
            {
                m_delay = Mathf.Max(0f, delay);
            }
        }

        public void Stop()
        {
            m_started = true;
            m_state = kStopped;
            m_delay = 0f;
            m_time = 0f;
        }

        public void Pause()
        {
            if (m_state == kPlaying)
            {
                m_state = kPaused;
            }
        }

        public void UnPause()
        {
            if (m_state == kPaused)
            {
                m_state = kPlaying;
            }
        }

        private void Advance(float deltaTime)
        {
            if (!m_started)
            {
                m_started = true;
                if (m_playOnAwake && m_clip != null)
                {
                    Play();
                    return;
                }
            }
            if (m_state != kPlaying || (AudioListener.pause && !m_ignoreListenerPause))
            {
                return;
            }
            if (m_delay > 0f)
            {
                m_delay -= deltaTime;
                if (m_delay > 0f)
                {
                    return;
                }
                deltaTime = -m_delay;
                m_delay = 0f;
            }
            if (m_clip == null)
            {
                Stop();
                return;
            }
            float length = m_clip.length;
            // Position moves by the hook's scaled time, so Time.timeScale speeds up, slows or
            // freezes playback here, unlike Unity, where audio keeps running at its own rate when
            // the time scale changes.
            m_time += deltaTime * Mathf.Abs(m_pitch);
            if (m_time >= length)
            {
                if (m_loop && length > 0f)
                {
                    m_time %= length;
                }
                else
                {
                    Stop();
                }
            }
        }

        /// <summary>Update hook: advances every active, enabled source by the frame's scaled time.</summary>
        internal static void Step(float deltaTime)
        {
            AudioSource[] sources = Object.FindObjectsOfType<AudioSource>();
            for (int i = 0; i < sources.Length; i++)
            {
                AudioSource source = sources[i];
                if (source != null && source.enabled && source.gameObject.activeInHierarchy)
                {
                    source.Advance(deltaTime);
                }
            }
        }
    }
}
