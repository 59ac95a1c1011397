/*
 * Plays audio events by spawning one prefab instance with an AudioSource per chosen clip at an
 * emitting object. Each spawned source's AudioSourceTracker is kept in a two-level table keyed by
 * the emitter's instance id and a play id. Play picks clips by the event's playback style, shares
 * one play id across an event and its linked events, and returns that id; IsPlaying and Stop then
 * look the id up under the same emitter. Overloads without an emitter use the AudioListener found
 * in Awake. Trackers of music events are also kept in a separate set, so they can be paused by a
 * reference count or stopped together.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// 
/// This class is responsible for playing all audio events!  
/// 
/// To play an audio event follow these steps:
/// 
/// (1) First create an audio source prefab asset containing the audio source settings you are interested
///     in using for the audio event, name it 'rangToyAudio'.
///     
/// (2) From Assets/_Audio select Create -> Audio Event Data and name it "enemyShot"
///   
/// (3) In the inspector for "enemyShot" audio event asset slot in the audio clips for
///     that audio event. You can also adjust the audio source settings in this object to fit your needs.
///     
/// (4) Assign "rangToyAudio" created in (1) to the "Audio Source Prefab" slot in the inspector for "enemyShot".
/// 
/// (5) In your script call audioManager.Play(enemyShot) where audioManager could be obtained from AudioManager.Instance
/// 
/// </summary>
public class AudioManager : MonoBehaviour
{
    /// <summary>
    /// Set in Awake, so the last manager to wake is the one returned; AudioSourceTracker reaches
    /// the manager through Instance.
    /// </summary>
    static AudioManager sInstance;
    static public AudioManager Instance { get { return sInstance; } }

    [Tooltip("The default audio source prefab, used if no audio source prefab is assigned an audio event data or its clips")]
    public GameObject m_defaultAudioSourcePrefab;
    /// <summary>
    /// Next play id to hand out. Only calls with audioEventId -1 advance it, so ids start at 0 and
    /// -1 stays free to mean invalid.
    /// </summary>
    int m_audioIdTracker;
    AudioListener m_audioListener;
    /// <summary>
    /// Reference count of active music pausers: music is paused on the step from 0 to 1 and resumed
    /// on the step from 1 to 0.
    /// </summary>
    int m_numMusicPausers;

    /// <summary>
    /// Emitter instance id, then play id, then the trackers spawned for that play. A play's list
    /// shrinks as its sources finish, but the entry itself stays until Stop or StopAll removes it.
    /// </summary>
    Dictionary<int, Dictionary<int, List<AudioSourceTracker>>> m_audioSourceTracking = new Dictionary<int, Dictionary<int, List<AudioSourceTracker>>>();

    /// <summary>
    /// Both maps are keyed by Animator.StringToHash of the event asset's name, so events that share
    /// a name also share sequence position and random history.
    /// </summary>
    Dictionary<int, int> m_sequenceIndexMapping = new Dictionary<int, int>();
    Dictionary<int, int> m_randomLastIndexMapping = new Dictionary<int, int>();

    /// <summary>
    /// Filled and emptied by AudioSourceTracker from Init and OnDestroy for events flagged as
    /// music.
    /// </summary>
    HashSet<AudioSourceTracker> m_musicTrackers = new HashSet<AudioSourceTracker>();

    protected void Awake()
    {
        sInstance = this;

        // find the audio listener
        if (m_audioListener == null)
        {
            // Searched for once here; the listener's GameObject becomes the emitter for every
            // overload that takes none.
            m_audioListener = FindObjectOfType<AudioListener>();
        }
    }

    /// <summary>
    /// Plays at the listener, so IsPlaying(int) and Stop(int) find these sounds under the same
    /// emitter.
    /// </summary>
    public int Play(AudioEventData audioEventData)
    {
        return Play(audioEventData, this.m_audioListener.gameObject);
    }

    /// <summary>
    /// Returns the play id, or -1 on null input or an event with neither clips nor linked events.
    /// Passing audioEventId adds the sounds to an existing id instead of taking a new one.
    /// </summary>
    public int Play(AudioEventData audioEventData, GameObject emittingObject, bool optParentToEmittingObject = true, int audioEventId = -1)
    {
        int newAudioSourceId = audioEventId;
        if  (audioEventId == -1)
        {
            newAudioSourceId = m_audioIdTracker;
        }

        if (audioEventData == null)
        {
            Debug.LogError("audioEventdata is null");
            return -1;
        }

        if (emittingObject == null)
        {
            Debug.LogError("emittingObject is null");
            return -1;
        }

        if (audioEventData.m_linkedAudioEvents != null)
        {
            for (int i = 0, iMax = audioEventData.m_linkedAudioEvents.Length; i < iMax; ++i)
            {
                // Linked events play first and under the same id, so one Stop on that id ends the
                // whole group. They receive the id explicitly, so they never advance the counter
                // themselves.
                Play(audioEventData.m_linkedAudioEvents[i], emittingObject, optParentToEmittingObject, newAudioSourceId);
            }
        }

        // An event with no clips but some linked events still counts as played and consumes an id,
        // since the linked clips are already tracked under it.
        if (audioEventData.m_clipDatas.Length <= 0)
        {
            if ((audioEventData.m_linkedAudioEvents == null) || (audioEventData.m_linkedAudioEvents.Length <= 0))
            {
                Debug.LogErrorFormat("audioEventData has no clips: {0}", audioEventData.name);
                return -1;
            }
            // only linked events, played under this event's id
            if (audioEventId == -1)
            {
                m_audioIdTracker++;
            }
            return newAudioSourceId;
        }

        switch (audioEventData.m_playbackStyle)
        {
            case AudioEventData.PlayBackStyle.All:
                for (int i = 0, iMax = audioEventData.m_clipDatas.Length; i < iMax; ++i)
                {
                    // Every clip starts at once, each with its own delay and audio source
                    // instance.
                    PlayAudioEventClip(audioEventData, audioEventData.m_clipDatas[i], emittingObject, newAudioSourceId, optParentToEmittingObject);
                }
                break;
            case AudioEventData.PlayBackStyle.Random:
                // Chooses one clip, avoiding the one chosen last time whenever there are at least
                // two.
                PlayAudioEventClip(audioEventData, audioEventData.m_clipDatas[GetRandomIndex(audioEventData)], emittingObject, newAudioSourceId, optParentToEmittingObject);
                break;
            case AudioEventData.PlayBackStyle.Sequence:
                // Plays the clips one per call, in array order, wrapping around at the end.
                PlayAudioEventClip(audioEventData, audioEventData.m_clipDatas[GetSequenceIndex(audioEventData)], emittingObject, newAudioSourceId, optParentToEmittingObject);
                break;
            default:
                break;
        }

        if (audioEventId == -1)
        {
            // Advancing only after all clips are spawned keeps every clip of this call on one id.
            m_audioIdTracker++;
        }

        return newAudioSourceId;
    }

    public int GetRandomIndex(AudioEventData audioEventData)
    {
        if (audioEventData == null)
        {
            Debug.LogError("AudioEventData is null");
            return -1;
        }

        int count = audioEventData.m_clipDatas.Length;
        // The integer overload of Random.Range excludes its upper bound, so index lands in
        // 0..count-1.
        int index = Random.Range(0, count);

        // With a single clip there is no other choice, so no history is kept.
        if (count >= 2)
        {
            int nameHash = Animator.StringToHash(audioEventData.name);

            int lastIndex;
            if (m_randomLastIndexMapping.TryGetValue(nameHash, out lastIndex))
            {
                if (index == lastIndex)
                {
                    // Re-rolls among the other count-1 clips. For count 3 and lastIndex 1 the
                    // range is 2..3, giving 2 or 3 % 3 = 0, never 1.
                    index = (Random.Range(lastIndex + 1, lastIndex + count) % count);
                }
            }

            m_randomLastIndexMapping[nameHash] = index;
        }

        return index;
    }

    private int GetSequenceIndex(AudioEventData audioEventData)
    {
        int index;

        int nameHash = Animator.StringToHash(audioEventData.name);
        // A missing key leaves index at 0, so an event played for the first time starts with its
        // first clip.
        m_sequenceIndexMapping.TryGetValue(nameHash, out index);

        // Stores the next position, wrapping at the clip count: with 3 clips, successive calls
        // return 0, 1, 2, 0.
        m_sequenceIndexMapping[nameHash] = (index + 1) % audioEventData.m_clipDatas.Length;

        return index;        
    }

    public bool IsPlaying(int audioId)
    {
        return IsPlaying(this.m_audioListener.gameObject, audioId);
    }

    public bool IsPlaying(GameObject emittingObject, int audioId)
    {
        if (emittingObject == null)
        {
            Debug.LogError("emittingObject is null");
            return false;
        }

        // -1 is the id for invalid
        if (audioId < 0)
        {
            return false;
        }

        Dictionary<int, List<AudioSourceTracker>> audioSourceTrackers;
        List<AudioSourceTracker> trackers;
        if (m_audioSourceTracking.TryGetValue(emittingObject.GetInstanceID(), out audioSourceTrackers) && (audioSourceTrackers != null) && audioSourceTrackers.TryGetValue(audioId, out trackers) && (trackers != null))
        {
            // True only while a tracker of this play is still registered. Finished sources leave
            // the list through Unregister, and a stopped id's entry is removed outright.
            return (trackers.Count > 0);
        }

        return false;
    }

    public void Stop(int audioId)
    {
        Stop(m_audioListener.gameObject, audioId);
    }

    public void Stop(GameObject emittingObject, int audioId, float fadeOutTime = -1f)
    {
        if (emittingObject == null)
        {
            Debug.LogError("emittingObject is null");
            return;
        }
        
        // -1 is the id for invalid
        if (audioId < 0)
        {
            return;
        }

        Dictionary<int, List<AudioSourceTracker>> audioSourceTrackers;
        if (m_audioSourceTracking.TryGetValue(emittingObject.GetInstanceID(), out audioSourceTrackers) && (audioSourceTrackers != null))
        {
            List<AudioSourceTracker> trackers;
            if (audioSourceTrackers.TryGetValue(audioId, out trackers) && (trackers != null))
            {
                // The entry is removed before the sources stop, so IsPlaying reports false at once
                // even while they fade out; their later Unregister calls then find nothing.
                audioSourceTrackers.Remove(audioId);
                for (int i = 0, iMax = trackers.Count; i < iMax; ++i)
                {
                    if (trackers[i] == null)
                    {
                        continue;
                    }
                    // A negative fadeOutTime keeps each tracker's own fade-out time.
                    trackers[i].Stop(fadeOutTime);
                }
            }
        }
        else
        {
            // The warning fires only when the emitter has no table at all; an unknown id under a
            // known emitter is ignored silently.
            Debug.LogWarningFormat("No audio trackers found on {0}", emittingObject.name);
        }
    }

    public void StopAll(GameObject emittingObject)
    {
        if (emittingObject == null)
        {
            Debug.LogError("emittingObject is null");
            return;
        }

        Dictionary<int, List<AudioSourceTracker>> audioSourceTrackers;
        if (m_audioSourceTracking.TryGetValue(emittingObject.GetInstanceID(), out audioSourceTrackers) && (audioSourceTrackers != null))
        {
            foreach (KeyValuePair<int, List<AudioSourceTracker>> trackerPair in audioSourceTrackers)
            {
                List<AudioSourceTracker> trackers = trackerPair.Value;
                for (int i = 0, iMax = trackers.Count; i < iMax; ++i)
                {
                    if (trackers[i] == null)
                    {
                        continue;
                    }
                    // Passing -1 lets each tracker fade out by its event's own fade-out time.
                    trackers[i].Stop(-1f);                    
                }
            }

            // The table is cleared after the loop because changing a Dictionary while a foreach
            // walks it throws.
            audioSourceTrackers.Clear();
        }
    }

    public void StopAll()
    {
        foreach(KeyValuePair<int, Dictionary<int, List<AudioSourceTracker>>> audioSourceTrackPair in m_audioSourceTracking)
        {
            foreach (KeyValuePair<int, List<AudioSourceTracker>> trackerPair in audioSourceTrackPair.Value)
            {                
                List<AudioSourceTracker> trackers = trackerPair.Value;
                for (int i = 0, iMax = trackers.Count; i < iMax; ++i)
                {
                    if (trackers[i] == null)
                    {
                        continue;
                    }
                    trackers[i].Stop(-1f);                    
                }
            }

            audioSourceTrackPair.Value.Clear();
        }

        // Cleared only after both loops, for the same reason as the inner tables.
        m_audioSourceTracking.Clear();
    }

    public void StopAllMusic()
    {
        foreach(AudioSourceTracker tracker in m_musicTrackers)
        {
            tracker.Stop();
        }
        // The set is emptied here, so when the stopped trackers later call RemoveMusicPlayer from
        // OnDestroy, nothing is left to remove.
        m_musicTrackers.Clear();
    }

    public void AddMusicPauser()
    {
        // Only the first pauser pauses the music; nested pausers just raise the count.
        if (m_numMusicPausers == 0)
        {
            PauseMusic();
        }
        m_numMusicPausers++;
    }

    public void RemoveMusicPauser()
    {
        m_numMusicPausers--;
        // Music resumes only when the last pauser is removed. Each AddMusicPauser needs a matching
        // RemoveMusicPauser, or the count never returns to 0.
        if (m_numMusicPausers == 0)
        {
            UnPauseMusic();
        }
    }

    public void AddMusicPlayer(AudioSourceTracker tracker)
    {
        m_musicTrackers.Add(tracker);
    }

    public void RemoveMusicPlayer(AudioSourceTracker tracker)
    {
        m_musicTrackers.Remove(tracker);
    }

    private void PauseMusic()
    {
        foreach(AudioSourceTracker tracker in m_musicTrackers)
        {
            tracker.Pause();
        }
    }

    private void UnPauseMusic()
    {
        foreach(AudioSourceTracker tracker in m_musicTrackers)
        {
            tracker.UnPause();
        }
    }

    void PlayAudioEventClip(AudioEventData audioEventData, AudioEventData.AudioClipData clipData, GameObject emittingObject, int audioId, bool optParentToEmittingObject = true)
    {
        if(audioEventData == null)
        {
            Debug.LogError("Audio event data is null");
            return;
        }

        if(clipData == null)
        {
            Debug.LogError("Audio clip data is null");
            return;
        }

        if(clipData.m_audioClip == null)
        {
            Debug.LogErrorFormat("No audio clip found for audio event data: {0}", audioEventData.name);
            return;
        }
        
        // Find the audio source (clip data overrides the audio event)
        // default to the manager's audio source prefab
        GameObject audioSourcePrefab = m_defaultAudioSourcePrefab;

        // Prefab priority is clip first, then event, then the manager's default.
        if(clipData.m_audioSourcePrefab != null)
        {
            audioSourcePrefab = clipData.m_audioSourcePrefab;
        }
        else if (audioEventData.m_audioSourcePrefab != null)
        {
            audioSourcePrefab = audioEventData.m_audioSourcePrefab;
        }

        // Create a new audio source
        AudioSource audioSource = this.CreateAudioSourceFromPrefab(audioSourcePrefab, emittingObject, optParentToEmittingObject);
        if(audioSource != null)
        {
            audioSource.clip = clipData.m_audioClip;
            // The event's master volume scales each clip: a clip volume of 0.5 with a master of
            // 0.8 gives 0.4. It is set before Init, which keeps this value as the full-fade
            // volume.
            audioSource.volume = clipData.m_volume * audioEventData.m_masterVolume;

            AudioSourceTracker tracker = audioSource.gameObject.AddComponent<AudioSourceTracker>();
            tracker.Init(audioId, emittingObject.GetInstanceID(), audioSource, audioEventData);
            // Registered under the emitter and play id, so that Stop and IsPlaying can find it.
            Register(tracker);
            // The clip's delay, in seconds, is applied by the AudioSource itself.
            audioSource.PlayDelayed(clipData.m_delay);
        }
        else
        {
            Debug.LogErrorFormat("No audio source found on prefab: {0}", audioSourcePrefab.name);
        }
    }

    AudioSource CreateAudioSourceFromPrefab(GameObject prefab, GameObject emittingObject, bool optParentToEmittingObject = true)
    {
        // The instance starts at the emitter's position and rotation. Parenting it makes it follow
        // the emitter, and Unity then destroys it along with the emitter.
        GameObject gameObject = Instantiate(prefab, emittingObject.transform.position, emittingObject.transform.rotation);
        if (optParentToEmittingObject)
        {
            gameObject.transform.SetParent(emittingObject.transform);    
        }
        // Returns null when the prefab has no AudioSource; PlayAudioEventClip logs that case.
        return gameObject.GetComponent<AudioSource>();
    }

    void Register(AudioSourceTracker tracker)
    {
        // Find or create a dictionary assigned to the object containing this tracker
        Dictionary<int, List<AudioSourceTracker>> audioSourceTrackers;
        if ((m_audioSourceTracking.TryGetValue(tracker.ParentId, out audioSourceTrackers) == false) || (audioSourceTrackers == null))
        {
            audioSourceTrackers = new Dictionary<int, List<AudioSourceTracker>>();
            m_audioSourceTracking[tracker.ParentId] = audioSourceTrackers;
        }

        // Find or create a list of trackers
        List<AudioSourceTracker> trackers;
        if ((audioSourceTrackers.TryGetValue(tracker.Id, out trackers) == false) || (trackers == null))
        {
            trackers = new List<AudioSourceTracker>();
            audioSourceTrackers[tracker.Id] = trackers;
        }

        // Add the tracker to the list
        trackers.Add(tracker);
    }

    /// <summary>
    /// Called by a tracker once its source has finished. It can leave an empty list behind, which
    /// IsPlaying treats as not playing.
    /// </summary>
    public void Unregister(AudioSourceTracker tracker)
    {
        Dictionary<int, List<AudioSourceTracker>> audioSourceTrackers;
        List<AudioSourceTracker> trackers;
        if (m_audioSourceTracking.TryGetValue(tracker.ParentId, out audioSourceTrackers) && (audioSourceTrackers != null) && audioSourceTrackers.TryGetValue(tracker.Id, out trackers) && (trackers != null))
        {
            trackers.Remove(tracker);
        }
    }
}
