/*
 * Drives an on-screen gameplay video recording control through the Everyplay API. Init subscribes
 * to Everyplay callbacks once, then either initializes Everyplay or asks for face-cam permission.
 * ToggleRecording moves m_recordingState from Idle through a sprite-and-audio countdown coroutine
 * (Initializing) into Recording, and while Recording it switches between pause and resume. Update
 * animates the record button and the elapsed-time label, and stops the recording at the maximum
 * length. When Everyplay reports that recording stopped, metadata is attached and the preview and
 * close button are shown. Show and Hide scale UI pieces in and out, and tutorial tips appear until
 * the save manager reports the feature discovered.
 */
using UnityEngine;
using UnityEngine.UI;
using InControl;

using System.Collections;
using System.Collections.Generic;

//Script containing all of the UI and event integration required for Everyplay
public class GameplayRecorder : MonoBehaviour
{
	[Tooltip("Text element showing the total amount of time that has been recorded")]
	public Text m_recordTimeLabel;

	[Tooltip("GameObject containing and masking the preview image")]
	public GameObject m_previewMask;

	[Tooltip("RawImage used to display the video preview after a video has been recorded")]
	public RawImage m_previewImage;

	[Tooltip("GameObject representing the stop button")]
	public GameObject m_stopButton;

	[Tooltip("GameObject representing the close button")]
	public GameObject m_closeButton;

	[Tooltip("GameObject representing the show everyplay button")]
	public GameObject m_showEveryplayButton;

	[Tooltip("Graphic used to display the record button")]
	public Image m_recordButton;

	[Tooltip("Sprite to use when it is possible to record a new video")]
	public Sprite m_readyToRecordSprite;

	[Tooltip("Sprites to display the countdown to recording start")]
	public Sprite[] m_countDownSprites;

	[Tooltip("Audio events to play during the recording countdown")]
	public AudioEventData[] m_countDownAudioEvents;

	[Tooltip("Color to tint the record time label while actively recording")]
	public Color m_recordingColor = Color.red;

	[Tooltip("Sprites to animate to show that the video is currently recording")]
	public Sprite[] m_recordingSprites;

	[Tooltip("Sprites to animation to show that the video is being added to")]
	public Sprite[] m_appendingSprites;

	[Tooltip("Sprite to show when the recording has been paused")]
	public Sprite m_pausedSprite;

	[Tooltip("Color to tint the record time label while recording is paused")]
	public Color m_pausedColor = Color.yellow;

	[Tooltip("Time in seconds between animation frames")]
	public float m_recordAnimationTime = 0.5f;

	[Tooltip("Max time in seconds that a recording can be")]
	public float m_maxRecordTimingTime = 60.0f * 3.0f;

	[Tooltip("Audio event to play when recording starts")]
	public AudioEventData m_recordStartAudioEvent;
	
	[Tooltip("Audio event to play when recording stops")]
	public AudioEventData m_recordStopAudioEvent;

	[Tooltip("Tutorial tip to display for the record button")]
	public GameObject m_recordTip;

	[Tooltip("Tutorial tip to display for the everyplay button")]
	public GameObject m_everyplayTip;

	[Tooltip("Tutorial tip to display for the resume button")]
	public GameObject m_resumeTip;

	[Tooltip("Tutorial tip to display for the stop button")]
	public GameObject m_stopTip;

	[Tooltip("Tutorial tip to display for the share preview button")]
	public GameObject m_shareTip;

	[Tooltip("Tutorial tip to display for the close button")]
	public GameObject m_closeTip;

	/// <summary>
	/// Idle means no countdown or capture. Initializing covers the countdown until Everyplay fires
	/// RecordingStarted. Recording lasts until OnRecordingStopped sets the state back to Idle.
	/// </summary>
	public enum RecordingState
	{
		Idle,
		Initializing,
		Recording,
	}

	protected RecordingState m_recordingState = RecordingState.Idle;
	
	/// <summary>
	/// Handle to the running HandleStartRecording countdown, kept so StopRecording can cancel it.
	/// It is null once the countdown finishes or is cancelled.
	/// </summary>
	protected Coroutine m_initialationCoroutine;
	protected Coroutine m_tapOffCoroutine;
	
	/// <summary>
	/// Seconds of recording time accumulated in Update while not paused. It is reset in
	/// OnRecordingStarted, so paused time is not counted.
	/// </summary>
	protected float m_recordTime = 0.0f;
	/// <summary>
	/// This timer and m_animationIndex cycle through m_activeAnimationSprites. Both are reset by
	/// InitAnimation.
	/// </summary>
	protected float m_animationTimer = 0.0f;
	protected int m_animationIndex = 0;
	protected Sprite[] m_activeAnimationSprites = null;
	protected bool m_isPaused = false;
	protected bool m_isTransitioning = false;

	/// <summary>
	/// Guards Init so the Everyplay handlers are subscribed only once, whether Init is first
	/// reached from Awake or from an outside call.
	/// </summary>
	protected bool m_initialized = false;

	protected void Awake()
	{
		Init();
	}

	public void Init()
	{
		if ( m_initialized == true )
		{
			return;
		}

		m_initialized = true;
		
		//Create the thumbnail target so that it can be easily reused.  Note that we use RGBA32 for the texture format to not require HDR rendering
		Texture2D thumbnailTarget = new Texture2D( 128, 128, TextureFormat.RGBA32, false );
		Everyplay.SetThumbnailTargetTexture( thumbnailTarget );
		
		// Each subscription here is matched by an unsubscription in OnDestroy. Without that, these
		// static Everyplay events would keep calling into a destroyed component.
		Everyplay.ReadyForRecording 		+= OnReadyForRecording;
		Everyplay.FaceCamRecordingPermission	+= OnFaceCamRecordingPermission;
		Everyplay.FaceCamSessionStarted 		+= OnFaceCamSessionStarted;
		Everyplay.RecordingStarted 			+= OnRecordingStarted;
		Everyplay.RecordingStopped 			+= OnRecordingStopped;
		Everyplay.ThumbnailTextureReady 		+= OnThumbnailTextureReady;
		Everyplay.WasClosed						+= OnEveryplayClosed;

		GameplayEventManager.Register( GameplayEventId.ContextMenuSelectionChanged, OnContextMenuSelectionChange );

		// In a device build where Everyplay is not ready yet, the record button stays hidden until
		// OnReadyForRecording(true) reactivates it and requests face-cam permission. In the
		// editor, or when Everyplay is already ready, permission is requested at once.
		if ( Application.isEditor == false && Everyplay.IsReadyForRecording() == false )
		{
			m_recordButton.gameObject.SetActive( false );

			Everyplay.Initialize();
		}
		else
		{
			//The initialize may not be complete in which case the callback for requesting recording permission will happen in the ready for recording callback.
			Everyplay.FaceCamRequestRecordingPermission();
		}
	}

	protected void OnDestroy()
	{
		GameplayEventManager.Unregister( GameplayEventId.ContextMenuSelectionChanged, OnContextMenuSelectionChange );

		Everyplay.ReadyForRecording 		-= OnReadyForRecording;
		Everyplay.FaceCamRecordingPermission	-= OnFaceCamRecordingPermission;
		Everyplay.FaceCamSessionStarted 		-= OnFaceCamSessionStarted;
		Everyplay.RecordingStarted 			-= OnRecordingStarted;
		Everyplay.RecordingStopped 			-= OnRecordingStopped;
		Everyplay.ThumbnailTextureReady 		-= OnThumbnailTextureReady;
		Everyplay.WasClosed						-= OnEveryplayClosed;

		if ( Everyplay.IsRecording() == true )
		{
			Everyplay.StopRecording();
		}
	}

	/// <summary>
	/// When Everyplay reports false, the record button is left hidden and no permission is
	/// requested.
	/// </summary>
	protected void OnReadyForRecording( bool enabled )
	{
		if ( enabled == true )
		{
			//Change the button to a valid recording button
			m_recordButton.gameObject.SetActive( enabled );

			Everyplay.FaceCamRequestRecordingPermission();
		}
	}

	/// <summary>
	/// Only a true result switches the face cam to audio-only. On false, HandleStartRecording later
	/// skips the face-cam session and starts recording directly.
	/// </summary>
	protected void OnFaceCamRecordingPermission( bool enabled )
	{
		if ( enabled == true )
		{
			//Make sure we only capture audio for the facecam and not video
			Everyplay.FaceCamSetAudioOnly( true );
		}
	}

	/// <summary>
	/// Reached only on the path where HandleStartRecording opened a face-cam session. On that path,
	/// recording is requested only after the session has started.
	/// </summary>
	protected void OnFaceCamSessionStarted()
	{
		//Callback executed after the initial recording timer
		Everyplay.StartRecording();
	}
	
	/// <summary>
	/// Capture has begun, so the state leaves Initializing and the timer restarts; Update starts
	/// counting and animating from here.
	/// </summary>
	protected void OnRecordingStarted()
	{
		m_recordingState = RecordingState.Recording;

		m_recordTime = 0.0f;

		Show( m_recordTimeLabel.gameObject );
		
		Game.Instance.PlayerInputManager.m_showTouchIndicators = true;

		//Grab the first thumbnail
		Everyplay.TakeThumbnail();
	}

	/// <summary>
	/// Called by Everyplay after a stop, and also directly from StopRecording when Everyplay is not
	/// capturing, such as when the countdown is cancelled.
	/// </summary>
	protected void OnRecordingStopped()
	{
		//Always add our info before processing the video
		Everyplay.SetMetadata( "game_mode", Game.Instance.IsSandboxMode ? "Sandbox" : "Game" );
		Everyplay.SetMetadata( "world_name", TangoWoorldSaveManager.Instance.m_worldName );

		m_recordButton.sprite = m_readyToRecordSprite;

		Hide( m_stopButton );

		// Still Initializing here means the countdown was cancelled before a start was confirmed.
		// The preview is skipped and the record button stays visible.
		if ( m_recordingState != RecordingState.Initializing )
		{
			//If we actually recorded something, hide the record controls and show the video preview.
			Hide( m_recordButton.gameObject, 0.25f );
			Hide( m_recordTimeLabel.gameObject, 0.25f );

			Show( m_previewMask, 0.75f, m_recordStopAudioEvent );
			Show( m_closeButton, 1.0f );

			if ( TutorialViewed() == false )
			{
				Show( m_shareTip, 1.0f );
				Show( m_closeTip, 1.25f );
			}

			//When we are done with everyplay, always stop the session
			Everyplay.FaceCamStopSession();
		}

		Game.Instance.PlayerInputManager.m_showTouchIndicators = false;

		m_recordingState = RecordingState.Idle;
	}

	protected void OnThumbnailTextureReady( Texture2D thumbnailTexture, bool portrait )
	{
		m_previewImage.texture = thumbnailTexture;
		// Portrait thumbnails are rotated -90 degrees about Z; landscape thumbnails get no
		// rotation.
		m_previewImage.transform.eulerAngles = new Vector3( 0.0f, 0.0f, portrait ? -90.0f : 0.0f );
	}
	
	/// <summary>
	/// Removes the blackout overlay that ShowEveryplay, PlayLastRecording and ShowShareModal show
	/// before opening an Everyplay view.
	/// </summary>
	protected void OnEveryplayClosed()
	{
		UIManager.Instance.m_blackoutOverlay.Hide( false );
	}

	protected void Update()
	{
		if ( m_recordingState == RecordingState.Recording )
		{
			// While paused, neither the timer nor the button animation advances; only the label
			// colour changes.
			if ( m_isPaused == true || Everyplay.IsPaused() == true )
			{
				m_recordTimeLabel.color = m_pausedColor;
			}
			else
			{
				//Handle animating the record button
				if ( m_activeAnimationSprites != null )
				{
					m_animationTimer += Time.deltaTime;

					// Subtracting instead of zeroing keeps the leftover time. For example, with
					// 0.5 s frames and the timer at 0.52, it drops to 0.02 and the next sprite
					// appears 0.48 s later.
					if ( m_animationTimer > m_recordAnimationTime )
					{
						m_animationTimer -= m_recordAnimationTime;

						m_animationIndex = ( m_animationIndex + 1 ) % m_activeAnimationSprites.Length;
						m_recordButton.sprite = m_activeAnimationSprites[ m_animationIndex ];
					}
				}

				m_recordTimeLabel.color = m_recordingColor;

				m_recordTime += Time.deltaTime;

				// Example: m_recordTime 75.4 gives 1 minute and 15 seconds, and the default
				// maximum of 180 gives 3:00, so the label reads "1:15/3:00".
				int minutes = (int)( m_recordTime / 60.0f );
				int seconds = (int)( m_recordTime % 60.0f );

				int maxMinutes = (int)( m_maxRecordTimingTime / 60.0f );
				int maxSeconds = (int)( m_maxRecordTimingTime % 60.0f );

				m_recordTimeLabel.text = string.Format("{0}:{1}/{2}:{3}", minutes.ToString( "0" ), seconds.ToString( "00" ), maxMinutes.ToString( "0" ), maxSeconds.ToString( "00" ) );

				// Reaching the limit requests a stop. The state returns to Idle only once
				// OnRecordingStopped runs.
				if ( m_recordTime >= m_maxRecordTimingTime )
				{
					StopRecording();
				}
            }
        }
    }

    /// <summary>
    /// Single entry point for the record button. From Idle it starts the countdown, during the
    /// countdown it cancels it, and while recording it alternates between pause and resume.
    /// </summary>
    public void ToggleRecording()
    {
        switch(m_recordingState)
        {
            case RecordingState.Idle:
                StartRecording();
                break;
            case RecordingState.Initializing:
                StopRecording();
                break;
            case RecordingState.Recording:
				if(m_isPaused == true || Everyplay.IsPaused() == true)
                {
					ResumeRecording();
                }
                else {
                    PauseRecording();
                }
                break;
        }
    }

	public void StartRecording()
	{
		if ( m_recordingState == RecordingState.Initializing || m_recordingState == RecordingState.Recording )
		{
			return;
		}

		// Until the tutorial is marked viewed, the first tap only shows the record and Everyplay
		// tips. A second tap while the record tip is still active starts recording.
		if ( TutorialViewed() == true || m_recordTip.activeSelf == true )
		{
			HideAllTips();
			Hide( m_showEveryplayButton );

			m_initialationCoroutine = StartCoroutine( HandleStartRecording() );
        }
        else
        {
			Show( m_recordTip );
			Show( m_everyplayTip, 0.25f );
		}
	}

	/// <summary>
	/// Each countdown step pulses the button, waits 0.15 s, shows sprite i and plays audio event i,
	/// then waits 0.85 s, so each step lasts one second. m_countDownAudioEvents needs at least as
	/// many entries as m_countDownSprites. With three sprites, recording is requested about three
	/// seconds after the tap.
	/// </summary>
	protected IEnumerator HandleStartRecording()
	{
		m_recordingState = RecordingState.Initializing;

		for ( int i = 0, n = m_countDownSprites.Length; i < n; ++i )
		{
			//First Pulse the record button to indicate that it has been touched
			( m_recordButton.GetComponent<BaseButton>() ).Pulse( 0.5f, LeanTweenType.easeInOutSine );

			yield return new WaitForSeconds( 0.15f );

			//Set the button sprite, play the audio and then wait til the next index
			m_recordButton.sprite = m_countDownSprites[ i ];

			AudioManager.Instance.Play( m_countDownAudioEvents[ i ] );

			yield return new WaitForSeconds( 0.85f );
		}

		//Pulse one last time before starting the recording
		( m_recordButton.GetComponent<BaseButton>() ).Pulse( 0.5f, LeanTweenType.easeInOutSine );

		//Start the recording timers if all required conditions are met
		InitAnimation( m_recordingSprites );

		AudioManager.Instance.Play( m_recordStartAudioEvent );

		// With face-cam permission, the session starts first and OnFaceCamSessionStarted then
		// starts recording. Without permission, recording starts here directly.
		if ( Everyplay.FaceCamIsRecordingPermissionGranted() == true )
		{
			Everyplay.FaceCamStartSession();
		}
		else
		{
			Everyplay.StartRecording();
		}

		m_initialationCoroutine = null;
	}

	/// <summary>
	/// Restarts the button animation at frame 0. The array must be non-empty, because element 0 is
	/// assigned at once.
	/// </summary>
	public void InitAnimation( Sprite[] animationSprites )
	{
		m_animationTimer = 0.0f;
		m_animationIndex = 0;

		m_activeAnimationSprites = animationSprites;
		m_recordButton.sprite = m_activeAnimationSprites[ m_animationIndex ];
	}
	
	/// <summary>
	/// Does nothing when Idle. Cancelling the countdown restores the Everyplay button that
	/// StartRecording hid. If Everyplay is not capturing, OnRecordingStopped is called directly so
	/// the UI resets without waiting for an Everyplay callback.
	/// </summary>
	public void StopRecording()
	{
		if ( m_recordingState == RecordingState.Idle )
		{
			return;
		}

		if ( m_initialationCoroutine != null )
		{
			StopCoroutine( m_initialationCoroutine );
			Show( m_showEveryplayButton );
			m_initialationCoroutine = null;
		}

		HideAllTips();

		if ( Everyplay.IsRecording() == true )
		{
			Everyplay.StopRecording();
		}
		else
		{
			OnRecordingStopped();
		}
	}

	/// <summary>
	/// Turns off touch indicators and shows the stop button, so a paused recording can be ended
	/// from here.
	/// </summary>
	public void PauseRecording()
	{
		Everyplay.PauseRecording();

		Game.Instance.PlayerInputManager.m_showTouchIndicators = false;
		
		m_recordButton.sprite = m_pausedSprite;

		Show( m_stopButton );

		if ( TutorialViewed() == false )
		{
			Show( m_resumeTip, 0.25f );
			Show( m_stopTip, 0.5f );
		}
	}

	public void ResumeRecording()
	{
		// Resuming switches to the appending sprites, which differ from the sprites used for a
		// fresh recording.
		InitAnimation( m_appendingSprites );
		
		Hide( m_stopButton );

		HideAllTips();
		
		Game.Instance.PlayerInputManager.m_showTouchIndicators = true;
		
		//Add a little delay to make sure that nothing is captured during the player's first touch down event
		LeanTween.delayedCall( 0.5f, Everyplay.ResumeRecording );
	}
	
	public void ShowEveryplay()
	{
		if ( TutorialViewed() == true || m_everyplayTip.activeSelf == true )
		{
			HideAllTips();
			
			UIManager.Instance.m_blackoutOverlay.Show( false, 0.0f );
			
			Everyplay.Show();
		}
		else
		{
			Show( m_everyplayTip );
			Show( m_recordTip, 0.25f );
		}
	}
	
	public void PlayLastRecording()
	{
		UIManager.Instance.m_blackoutOverlay.Show( false, 0.0f );
		
		Everyplay.PlayLastRecording();
	}

	/// <summary>
	/// Records the tutorial as discovered, so TutorialViewed returns true from then on and tips
	/// stop appearing.
	/// </summary>
	public void ShowShareModal()
	{
		TangoWoorldSaveManager.Instance.SaveGameplayRecordingDiscovered();
		HideAllTips();

		UIManager.Instance.m_blackoutOverlay.Show( false, 0.0f );

		Everyplay.ShowSharingModal();
	}

	public void ClosePreview()
	{
		TangoWoorldSaveManager.Instance.SaveGameplayRecordingDiscovered();
		
		Hide( m_closeButton );

		HideAllTips();

		Hide( m_previewMask, 0.25f );

		Show( m_recordButton.gameObject, 0.75f );
		Show( m_showEveryplayButton, 1.0f );
	}
	
	/// <summary>
	/// The object starts at zero scale and springs to full size over 0.33 s after the delay. The
	/// audio plays when the tween starts, so it matches the delayed appearance rather than the
	/// call.
	/// </summary>
	public void Show( GameObject obj, float delay = 0.0f, AudioEventData audioEvent = null )
	{
		//Activate any UnityEventButtons
		UnityEventButton button = obj.GetComponentInChildren<UnityEventButton>();

		if ( button != null )
		{
			button.m_enabled = true;
        }

        obj.SetActive(true);

        obj.transform.localScale = Vector3.zero;
        LeanTween.scale(obj, Vector3.one, 0.33f).setEase(LeanTweenType.easeSpring).setDelay(delay).setOnStart(() =>
        {
            if (audioEvent != null)
            {
                AudioManager.Instance.Play(audioEvent);
            }
        });
    }

    /// <summary>
    /// Objects that are already inactive are skipped. The button is disabled at once, but the
    /// object is deactivated only after the 0.25 s shrink, so it stays visible through the delay.
    /// </summary>
    public void Hide( GameObject obj, float delay = 0.0f )
    {
        if (!obj.activeSelf)
        {
            return;
        }

        //Deactivate any UnityEventButtons
        UnityEventButton button = obj.GetComponentInChildren<UnityEventButton>();

        if ( button != null )
        {
            button.m_enabled = false;
        }

        LeanTween.scale(obj, Vector3.zero, 0.25f).setEase(LeanTweenType.linear).setDelay(delay).setOnComplete(() =>
        {
            obj.SetActive(false);
        });
    }

	/// <summary>
	/// Becomes true once ShowShareModal or ClosePreview has saved the discovery flag.
	/// </summary>
	public bool TutorialViewed()
	{
		return TangoWoorldSaveManager.Instance.HasDiscoveredGameplayRecording();
    }

    public void HideAllTips()
    {
        Hide(m_recordTip);
        Hide(m_everyplayTip);
        Hide(m_resumeTip);
        Hide(m_stopTip);
        Hide(m_shareTip);
        Hide(m_closeTip);
    }

	/// <summary>
	/// Any context menu selection change dismisses all open tips; the event data is ignored.
	/// </summary>
	protected void OnContextMenuSelectionChange( object data )
	{
		HideAllTips();
	}

	protected void OnTransitionComplete()
	{
		m_isTransitioning = false;
    }
}
