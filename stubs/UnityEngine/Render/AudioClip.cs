// Stand-in for UnityEngine.AudioClip (Unity engine, not available here): no sound; a name and a length (1 s unless given).
namespace UnityEngine
{
    public sealed class AudioClip : Object
    {
        private float m_length = 1f;
        private int m_frequency = 44100;
        private int m_channels = 1;

        /// <summary>Host-facing: a blank clip of 1 second.</summary>
        public AudioClip()
        {
        }

        /// <summary>Host-facing: a blank clip with a name and a length in seconds.</summary>
        public AudioClip(string name, float length)
        {
            this.name = name;
            m_length = length;
        }

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            // The stream argument is ignored here; in Unity it makes the clip's data come from a
            // reader callback on the fly.
            AudioClip clip = new AudioClip(name, frequency > 0 ? (float)lengthSamples / frequency : 0f);
            clip.m_channels = channels;
            clip.m_frequency = frequency;
            return clip;
        }

        public float length { get { return m_length; } }

        public int frequency { get { return m_frequency; } }

        public int channels { get { return m_channels; } }

        public int samples { get { return (int)(m_length * m_frequency); } }
    }
}
