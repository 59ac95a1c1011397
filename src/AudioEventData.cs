using UnityEngine;

/// <summary>
/// Data for one sound event: the clips to play, how to pick them (all, one at random, or in sequence), their volumes and
/// delays, the audio source prefab to play them through, fades, music flags and other events to play along with it.
/// Played by AudioManager.Play and tracked by AudioSourceTracker.
/// </summary>
[CreateAssetMenu(fileName = "AudioEventData", menuName = "Audio Event Data")]
public class AudioEventData : ScriptableObject
{
    /// <summary>
    /// How the clips of an audio event are chosen each time the event is played.
    /// </summary>
    public enum PlayBackStyle
    {
        All = 0,
        Random,
        Sequence
    }

    /// <summary>
    /// One clip of an audio event with its own volume, delay and optional audio source prefab.
    /// </summary>
    [System.Serializable]
    public class AudioClipData
    {
        [Tooltip("The audio clip to play")]
        public AudioClip m_audioClip;

        [Tooltip("Audio source prefab to play this clip with, overrides the audio event's audio source prefab")]
        public GameObject m_audioSourcePrefab;

        [Tooltip("Volume of this clip, multiplied by the audio event's master volume")]
        [Range(0.0f, 1.0f)]
        public float m_volume = 1.0f;

        [Tooltip("Time in seconds to wait before this clip starts playing")]
        public float m_delay = 0.0f;
    }

    [Tooltip("The clips of this audio event")]
    public AudioClipData[] m_clipDatas = new AudioClipData[0];

    [Tooltip("Whether to play all clips at once, one clip at random (never the same twice in a row) or the clips in sequence")]
    public PlayBackStyle m_playbackStyle = PlayBackStyle.All;

    [Tooltip("Other audio events to play whenever this audio event is played")]
    public AudioEventData[] m_linkedAudioEvents = new AudioEventData[0];

    [Tooltip("Audio source prefab to play the clips with, used if a clip has none (falls back to the audio manager's default)")]
    public GameObject m_audioSourcePrefab;

    [Tooltip("Volume multiplier applied to every clip of this audio event")]
    [Range(0.0f, 1.0f)]
    public float m_masterVolume = 1.0f;

    [Tooltip("Time in seconds to fade in when the event starts or resumes, 0 for none")]
    public float m_fadeInTime = 0.0f;

    [Tooltip("Time in seconds to fade out when the event is stopped or paused, 0 for none")]
    public float m_fadeOutTime = 0.0f;

    [Tooltip("Whether or not music is paused while this audio event plays")]
    public bool m_pausesMusic = false;

    [Tooltip("Whether or not this audio event is music (paused by music pausers, stopped by StopAllMusic)")]
    public bool m_isMusic = false;
}
