/*
 * Follows one spawned AudioSource from Init until its playback ends, fading its volume in and out
 * and destroying its own GameObject once the source is neither playing nor paused. Init records
 * the play id and emitter id that AudioManager's table is keyed by, and Update advances the fade
 * each frame. Init and OnDestroy also report music and music-pausing events to
 * AudioManager.Instance, so each registration is released when the object is destroyed.
 */
using UnityEngine;

/// <summary>
/// Monobehavior to track an instance playing audio sources of audio clips.
/// We store the associated event data so we can manager events after the trackered object has been destroyed.
/// </summary>
public class AudioSourceTracker : MonoBehaviour
{
    bool m_isPaused;
    bool m_pauseOnFadeOut;
    bool m_stopOnFadeOut;
    int m_id = -1;
    int m_parentId;
    float m_fadeSpeed;
    /// <summary>
    /// Fade multiplier kept in 0..1 and applied to m_volume. m_fadeSpeed is its change per second:
    /// positive while fading in, negative while fading out.
    /// </summary>
    float m_fadeMult;
    float m_volume;

    float m_fadeOutTime;

    AudioSource m_audioSource;
    AudioEventData m_audioEventData;

    public int Id { get { return m_id; } }
    public int ParentId { get { return m_parentId; } }

    public void Init(int audioId, int parentId, AudioSource audioSource, AudioEventData audioEventData)
    {
        m_id = audioId;
        m_parentId = parentId;
        m_audioSource = audioSource;
        // Captured before the fade changes the volume, so this is the level a full fade-in returns
        // to.
        m_volume = audioSource.volume;
        m_isPaused = false;
        m_pauseOnFadeOut = false;
        
        m_audioEventData = audioEventData;

        m_fadeSpeed = 0f;
        m_fadeMult = 1f;
        m_fadeOutTime = m_audioEventData.m_fadeOutTime;
        StartFadeInTimer();

        // start from zero if there is a fade in
        if(m_fadeSpeed > 0f)
        {
            m_fadeMult = 0f;
        }

        SetVolumeFromFade(m_fadeMult);

        // The pauser is counted before this tracker joins the music set, so an event flagged both
        // ways does not pause itself.
        if(m_audioEventData.m_pausesMusic)
        {
            AudioManager.Instance.AddMusicPauser();
        }

        if(m_audioEventData.m_isMusic)
        {
            AudioManager.Instance.AddMusicPlayer(this);
        }
    }

    public void Pause()
    {
        if (m_fadeOutTime > 0f)
        {
            m_pauseOnFadeOut = true;
            StartFadeOutTimer();
        }
        else
        {
            PauseImmediate();
        }
    }

    public void Stop(float fadeoutTime = -1f)
    {
        // A negative argument keeps the current fade-out time. A paused source skips the fade and
        // stops at once.
        m_fadeOutTime = (fadeoutTime < 0f) ? m_fadeOutTime : fadeoutTime;

        if (m_fadeOutTime > 0f && !m_isPaused)
        {
            m_stopOnFadeOut = true;
            m_pauseOnFadeOut = false;
            StartFadeOutTimer();
        }
        else
        {
            StopImmediate();
        }
    }

    private void PauseImmediate()
    {
        m_audioSource.Pause();
        m_isPaused = true;
        m_pauseOnFadeOut = false;
    }

    private void StopImmediate()
    {
        m_audioSource.Stop();
        m_isPaused = false;
        m_stopOnFadeOut = false;
    }

    public void UnPause()
    {
        StartFadeInTimer();
        SetVolumeFromFade(m_fadeMult);
        m_audioSource.UnPause();
        m_isPaused = false;
        m_pauseOnFadeOut = false;
    }


    void SetVolumeFromFade(float fadeMult)
    {
        m_audioSource.volume = (fadeMult * m_volume);
    }

    void StartFadeInTimer()
    {
        if (m_audioEventData.m_fadeInTime > 0f)
        {
            // For a 2-second fade-in the speed is 0.5 per second, so the multiplier climbs from 0
            // to 1 in 2 seconds.
            m_fadeSpeed = (1f / m_audioEventData.m_fadeInTime);
        }
        else
        {
            // no fade in: back to full volume at once
            m_fadeSpeed = 0f;
            m_fadeMult = 1f;
        }
    }

    void StartFadeOutTimer()
    {
        if (m_fadeOutTime > 0f)
        {
            m_fadeSpeed = (-1f / m_fadeOutTime);
        }
    }
    void Update()
    {
        float currentFadeMult = m_fadeMult;

        m_fadeMult += (m_fadeSpeed * Time.deltaTime);

        // Checking for fade Out reaching zero
        if ((currentFadeMult > 0) && (m_fadeMult <= 0))
        {
            if (m_pauseOnFadeOut)
            {   
                m_fadeSpeed = 0f;
                PauseImmediate();
            }
            else if (m_stopOnFadeOut)
            {
                m_fadeSpeed = 0f;
                StopImmediate();
            }
        }

        m_fadeMult = Mathf.Clamp01(m_fadeMult);
        SetVolumeFromFade(m_fadeMult);

        // Once the source is neither playing nor paused, leaving the table and destroying the
        // object runs OnDestroy, which releases the music registrations.
        if ((m_audioSource.isPlaying == false) && (m_isPaused == false))
        {
            AudioManager.Instance.Unregister(this);
            Object.Destroy(this.gameObject);            
        }
    }

    private void OnDestroy()
    {
        if (m_audioEventData.m_pausesMusic)
        {
            AudioManager.Instance.RemoveMusicPauser();
        }

        if (m_audioEventData.m_isMusic)
        {
            AudioManager.Instance.RemoveMusicPlayer(this);
        }
    }
}
