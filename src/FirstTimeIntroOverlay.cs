using I2.Loc;
using System.Collections;
using System.Collections.Generic;
using Tango;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// First-run sequence. A person held by the magic hand talks through the intro and guides the room
/// scan by surface direction and chunk count. It then saves the area and starts the story game.
/// </summary>
public class FirstTimeIntroOverlay : SequenceOverlay
{
    [System.Serializable]
    public class DirectionalHintData
    {
        [Tooltip("Whether or not this direction is required to complete the scenario")]
        public bool m_isOptional = false;
        [Tooltip("Whether or not this direction has been found by the player")]
        public bool m_directionSeen = false;
        [Tooltip("The hint text bubble data person should show the play if they have not found this direction")]
        public BasePerson.PersonScenarioTextBubbleData m_hintData;
        [Tooltip("The text bubble data person should use to confirm to the player that he's seen this direction")]
        public BasePerson.PersonScenarioTextBubbleData m_acknowledgeData;
        /// <summary>
        /// Compared with raycast hit normals by dot product against 0.75, so it should be unit
        /// length.
        /// </summary>
        [Tooltip("The world space surface normal the person should find in the their environment")]
        public Vector3 m_desiredDirection = Vector3.zero;
    }

    [Tooltip("Magic hand used to hold person")]
    public MagicHand m_magicHand;
    [Tooltip("Data used to instantiate person")]
    public ObjectMenuEntryData m_personData;

    [Tooltip("Number of seconds to wait before person starts talking")]
    public float m_dialogStartDelay = 1.0f;
    [Tooltip("Number of seconds to wait between person dialog textbubbles")]
    public float m_timeBetweenDialog = 2.0f;
    [Tooltip("Number of seconds to wait before person should turns around for room scanning and other moments")]
    public float m_personTurnAroundDelay = 1.0f;
    [Tooltip("Number of seconds to wait after person has finished talking")]
    public float m_dialogFinishDelay = 1.0f;
    [Tooltip("Number of seconds to wait before person gives the player another hint about which direction to look")]
    public float m_timeBetweenHints = 10.0f;

    /// <summary>
    /// Also used as the Tango shutoff threshold in Show and as the denominator of
    /// m_chunksPercentage.
    /// </summary>
    [Tooltip("The minimum number of chunks the player has to scan before the scan phase can be completed")]
    public int m_requiredChunks = 25;
    /// <summary>
    /// Checked against the live mesh count on every frame of the direction phase.
    /// </summary>
    [Tooltip("The maximum number of chunks the player can scan before the rest of the direction hints are ignored and the scan phase completes")]
    public int m_maxChunks = 75;

    [Tooltip("The set of dialog bubbles person says before turning around the first time")]
    public BasePerson.PersonScenarioTextBubbleData[] m_introSet1;
    [Tooltip("The set of dialog bubbles the person says before room scanning starts")]
    public BasePerson.PersonScenarioTextBubbleData[] m_introSet2;
    [Tooltip("The set of dialog bubbles the person says after room scaning is complete")]
    public BasePerson.PersonScenarioTextBubbleData[] m_introSet3;

    [Tooltip("Set of all directions datas used to guide the player")]
    public DirectionalHintData[] m_directionHintDatas;
    [Tooltip("Generic direction data to use when hinting that the player just needs to scan more in general")]
    public DirectionalHintData m_scanMoreData;

    [Tooltip("UI element to indicate the player should interact with the screen to advance the sequence")]
    public BaseButton m_tapIndicator;
    [Tooltip("Text component that displays the translation subtitle for the tap indicator")]
    public Text m_tapTranslationText;
    [Tooltip("Audio to play when the tap indicator appears")]
    public AudioEventData m_tapIndicatorShowAudioEventData;
    [Tooltip("audio to play when the tap indicator disappears")]
    public AudioEventData m_tapIndicatorOnTapAudioEventData;

    [Tooltip("Button used to skip the intro sequence and go straight to the main menu")]
    public GameObject m_skipButton;

    /// <summary>
    /// Chunk share of scanning progress, from 0 to 1. UpdateScanPercentage weights it at half.
    /// </summary>
    protected float m_chunksPercentage = 0.0f;

    protected BasePerson m_person;
    
    protected Coroutine m_introCoroutine;

    /// <summary>
    /// Registered in Awake rather than Show, so chunk counts are received even while hidden.
    /// </summary>
    void Awake()
    {
        // listen for chunk count changes of the world mesh
        GameplayEventManager.Register(GameplayEventId.TangoDynamicMeshChunkCountChanged, OnChunkCountChange);
    }

    public override void Show(bool optInstant = false, float optDelay = 0)
    {
        m_tapIndicator.gameObject.SetActive(false);

        // make sure there's no partial world mesh
        TangoAccessor.Instance.TangoDynamicMesh.Clear();

        // adjust tango settings from intro -> scan -> game
        TangoAccessor.Instance.m_dynamicMeshShutoffChunkThreshold = m_requiredChunks;
        // The depth camera stays off until the scan phase sets it to MAXIMUM.
        TangoAccessor.Instance.SetDepthCameraRate(TangoEnums.TangoDepthCameraRate.DISABLED);
        // While this is false and the overlay is shown, OnChunkCountChange discards incoming
        // chunks.
        TangoAccessor.Instance.m_autoShutoffEnabled = false;

        m_skipButton.SetActive(false);

        base.Show(optInstant, optDelay);
    }

    protected override void OnShown()
    {
        base.OnShown();

        // make sure there's no partial world mesh
        TangoAccessor.Instance.TangoDynamicMesh.Clear();

        // instantiate person
        GameObject personObj = Instantiate(m_personData.GetPrefab(), m_magicHand.m_targetParentPos.position, Quaternion.LookRotation(-m_magicHand.m_targetParentPos.forward, m_magicHand.m_targetParentPos.up));

        Pinnable pinnable = personObj.GetComponent<Pinnable>();
        if (pinnable != null)
        {
            if(pinnable.m_flipOrientation)
            {
                // Flipped prefabs take the hand's own rotation instead of the reversed facing used
                // above.
                personObj.transform.rotation = m_magicHand.m_targetParentPos.rotation;
            }
        }

        m_person = personObj.GetComponent<BasePerson>();
        
        // schedule magic hand to use person as target
        m_magicHand.SetTarget(m_person);

        // parent magic hand's target so it follows along
        m_magicHand.ParentTargetToHand();
        
        // move hand's target object to m_targetHeldParent, then magic hand will call back to StartIntro
        m_magicHand.MoveObjectToHoldingPosition(StartIntro, false);
    }

    /// <summary>
    /// Example: 10 meshes with m_requiredChunks of 25 gives 0.4. At 30 meshes it clamps to 1.
    /// </summary>
    public void OnChunkCountChange(object obj)
    {
        // this is called whenever a chunke is loaded
        TangoDynamicMeshWrapper wrapper = obj as TangoDynamicMeshWrapper;

        if (wrapper != null)
        {
            // Chunks arriving after the overlay shows but before scanning starts are cleared, and
            // progress resets.
            if (m_isShown == true && TangoAccessor.Instance.m_autoShutoffEnabled == false)
            {
                // this is the case where a previous scan was loaded, and we're still showing the first time intro scenario
                // this can only happen if a player's first session happens in the same area as a pre-populated game save

                // reset the scan percentages
                m_chunksPercentage = 0.0f;

                // wait until all the chunks are loaded from the previous save
                wrapper.Clear();
            }
            else
            {
                // consider the scanning percentage to be relative to the min number of chunks needed for full point cloud
                m_chunksPercentage = Mathf.Clamp01((float)wrapper.Meshes.Count / (float)m_requiredChunks);
            }
        }
    }

    void StartIntro()
    {
        // start intro coroutine sequence
        m_introCoroutine = StartCoroutine(HandleIntroSequence());
    }

    /// <summary>
    /// Skip the intro sequence and go straight to main menu.
    /// Should be called when player presses the "Skip" button.
    /// </summary>
    public void SkipIntro()
    {
        if (m_introCoroutine != null)
        {
            StopCoroutine(m_introCoroutine);
        }
        HideTapIndicator();
        // The person is deleted and the next overlay entered only after the hand retracts. The
        // title quit below is requested immediately.
        m_magicHand.Retract(false, () => {
            Utils.DeleteWorldObject(m_person);
            TransitionToNextOverlay();
        });

        // pop back to title screen immediately
        UIManager.Instance.QuitToTitle(false, 0.0f);
    }
    
    void ShowTapIndicator()
    {
        // Since this can be called before the overlay is finished showing, make sure script gets activated
        m_tapIndicator.gameObject.SetActive(true);

        // Force update translation in case it was activated before the overlay was shown
        OnLocalizationChanged();

        m_tapIndicator.transform.localScale = Vector3.zero;
        LeanTween.scale(m_tapIndicator.gameObject, Vector3.one, m_transitionTime).setEase(m_showEaseType).setOnComplete(() =>
        {
            m_tapIndicator.Pulse();
        });

        if (m_tapIndicatorShowAudioEventData != null)
        {
            // play on appear sound
            AudioManager.Instance.Play(m_tapIndicatorShowAudioEventData);
        }
    }

    /// <summary>
    /// Call whenever a language change is triggered.
    /// </summary>
    public void OnLocalizationChanged()
    {
        // Same rule as DialogOverlay: the subtitle is hidden for language codes containing "en".
        m_tapTranslationText.gameObject.SetActive(!LocalizationManager.CurrentLanguageCode.Contains("en"));
    }

    void HideTapIndicator()
    {
        // hide tap indicator
        LeanTween.cancel(m_tapIndicator.gameObject);
        // The cancel above keeps a running grow or pulse from overriding this shrink.
        LeanTween.scale(m_tapIndicator.gameObject, Vector3.zero, m_transitionTime).setEase(m_hideEaseType).setOnComplete(() =>
        {
            m_tapIndicator.gameObject.SetActive(false);
        });

        // Implicit bool on a Unity object, so the sound plays only when the asset is assigned.
        if (m_tapIndicatorOnTapAudioEventData)
        {
            AudioManager.Instance.Play(m_tapIndicatorOnTapAudioEventData);
        }
    }
    
    IEnumerator HandleIntroSequence()
    {
        // Set the Person to the Excited state and delay for a brief moment
        m_person.SetExcitedState(true);
        yield return new WaitForSeconds(m_dialogStartDelay);

        // Show intro text
        yield return StartCoroutine(ShowDialogSet(m_introSet1));

        // Make Person greet the player
        m_person.DoGreet();

        // wait a since the person is in idle state
        yield return StartCoroutine(LookAtLocalRotation(Quaternion.LookRotation(Vector3.right), m_person.m_greetTime * 0.5f));
        // Two half-greet-time turns, right and then forward, so the whole turn lasts one greet
        // time.
        yield return StartCoroutine(LookAtLocalRotation(Quaternion.LookRotation(Vector3.forward), m_person.m_greetTime * 0.5f));

        // Make Person greet the player
        m_person.DoGreet();
    
        // Wait for the Greet Animation to finish. Have to play for the proper amount of time so the coroutine doesn't fire before the animation is over
        yield return new WaitForSeconds(m_person.m_greetTime);
        
        // Show 2nd round of intro text
        yield return StartCoroutine(ShowDialogSet(m_introSet2));
        
        // show tap indicator to let the player hurry through the text dialog at their own pace
        ShowTapIndicator();

        // wait until user touches the screen
        while (!AnyKeyPressed())
        {
            // Polled once per frame. AnyKeyPressed only reports the frame in which a touch ends.
            yield return null;
        }

        // make sure dialog is closed
        m_person.m_textBubble.Hide();
        HideTapIndicator();

        m_person.EquipScanningGear();
        // wait a bit for the hand to finish throwing the tape measure down
        yield return new WaitForSeconds(m_personTurnAroundDelay);

        // Extend the World bounds so when the game begins the world will be visible
        Game.Instance.ResetBounds();
        Game.Instance.WorldBoundsFadeToRoomScanDistance();

        // Scanning begins here. Full depth rate and auto shutoff also stop OnChunkCountChange from
        // discarding chunks.
        TangoAccessor.Instance.SetDepthCameraRate(TangoEnums.TangoDepthCameraRate.MAXIMUM);
        TangoAccessor.Instance.m_autoShutoffEnabled = true;
        
        // Finishes once directions are done or max chunks are reached. Outside the editor it then
        // waits for m_requiredChunks.
        yield return StartCoroutine(HandleHints());

        // long range poincloud may still be getting chunks, but we don't need it for the scenario
        TangoAccessor.Instance.SetDepthCameraRate(TangoEnums.TangoDepthCameraRate.MINIMUM);

        // Wait a little while so that the animation looks smooth.
        yield return new WaitForSeconds(m_personTurnAroundDelay);

        // Make Person greet the player
        m_person.DoGreet();

        // wait a since the person is in idle state
        yield return StartCoroutine(LookAtLocalRotation(Quaternion.LookRotation(-Vector3.right), m_person.m_greetTime * 0.5f));
        // Turns to the opposite facing, mirroring the earlier right-then-forward turn.
        yield return StartCoroutine(LookAtLocalRotation(Quaternion.LookRotation(-Vector3.forward), m_person.m_greetTime * 0.5f));

        yield return new WaitForSeconds(m_personTurnAroundDelay);
        
        yield return StartCoroutine(ShowDialogSet(m_introSet3));

        // show tap indicator to let the player hurry through the text dialog at their own pace
        ShowTapIndicator();

        // wait until user touches the screen
        while (!AnyKeyPressed())
        {
            yield return null;
        }

        // make sure dialog is closed
        m_person.m_textBubble.Hide();
        HideTapIndicator();
        
        yield return new WaitForSeconds(m_dialogFinishDelay);

        // Clear world bounds visibility
        Game.Instance.WorldBoundsFadeToGameplayDistance();

        // keep the scanned room so that this world's saves can localize against it
        TangoWoorldSaveManager.Instance.SaveAreaDescription();

        // transition to game
        Game.Instance.StartGame(Game.GameMode.Story, true);
        
        // Log a new game event for analytics
        AnalyticsManager.Instance.LogNewGameStart();

        // The person is deleted only after the hand retracts, and then the next overlay follows.
        m_magicHand.Retract(false, () => {
            Utils.DeleteWorldObject(m_person);
            TransitionToNextOverlay();
        });
    }

    IEnumerator LookAtLocalRotation(Quaternion desiredRot, float time)
    {
        float timer = 0.0f;
        Quaternion startRot = m_person.transform.localRotation;

        // With a time of zero the loop is skipped and the rotation snaps to desiredRot.
        while(timer < time)
        {
            timer += Time.deltaTime;

            // calculate percentage of time done
            float t = Mathf.Clamp01(timer / time);

            m_person.transform.localRotation = Quaternion.Slerp(startRot, desiredRot, t);

            yield return new WaitForEndOfFrame();
        }

        // Sets the exact target, since the last slerp step can stop just short of it.
        m_person.transform.localRotation = desiredRot;
    }

    IEnumerator ShowDialogSet(BasePerson.PersonScenarioTextBubbleData[] dialogSet)
    {
        for (int i = 0, l = dialogSet.Length; i < l; ++i)
        {
            BasePerson.PersonScenarioTextBubbleData data = dialogSet[i];
            m_person.ShowScenarioTextBubble(data);
            // Each bubble waits its display time plus the gap. For example, 3 s display and a 2 s
            // gap wait 5 s. An empty set returns at once.
            yield return new WaitForSeconds(data.m_displayTime + m_timeBetweenDialog);
        }
    }

    IEnumerator HandleHints()
    {
        int seenHints = 0;
        int numDirs = m_directionHintDatas.Length;

        float hintTimer = 0.0f;

        // a new scan: no direction seen yet (the flags stay set from an earlier intro of this session)
        for (int i = 0; i < numDirs; ++i)
        {
            m_directionHintDatas[i].m_directionSeen = false;
        }

        // Wait for the user to face everywhere the person requires
        while (seenHints < numDirs)
        {
            bool unseenhintIsOptional = false;

            // Checked before the raycast so a large scan ends this phase even with directions
            // still unseen.
            if (TangoAccessor.Instance.TangoDynamicMesh.Meshes.Count >= m_maxChunks)
            {
                // Scan has exceeded our max chunk limit, no need for more hints
                UpdateScanPercentage(1.0f);
                break;
            }

            bool newDirectionSeen = false;

            // Perform center screen raycast for objective checking
            Ray camRay = new Ray(Camera.main.transform.position, Camera.main.transform.forward);
            RaycastHit hit;

            // Only hits on the terrain layer count toward directions.
            if (Physics.Raycast(camRay, out hit, Mathf.Infinity, Utils.kTerrainOnlyLayerMask))
            {
                // Check if the surface normal the player is facing matches any of the required surface normals
                for (int i = 0; i < numDirs; ++i)
                {
                    DirectionalHintData data = m_directionHintDatas[i];

                    if (data.m_directionSeen) { continue; }
                   
                    // A dot above 0.75 means within about 41 degrees of the desired direction for
                    // unit vectors.
                    if (Vector3.Dot(data.m_desiredDirection, hit.normal) > 0.75f)
                    {
                        // new direction seen!
                        newDirectionSeen = true;
                        // say so
                        data.m_directionSeen = true;
                        ++seenHints;
                        // say you know
                        m_person.ShowScenarioTextBubble(data.m_acknowledgeData);
                    } else {
                        // Holds the optional flag of the last unseen direction checked this frame,
                        // and only when the ray hit.
                        unseenhintIsOptional = data.m_isOptional;
                    }
                }
            }

            // Exits once all but one direction are seen and that flag is set. For example, 4
            // directions with 3 seen.
            if (seenHints >= m_directionHintDatas.Length-1 && unseenhintIsOptional)
            {
                // only an optional direction remains. Proceed
                UpdateScanPercentage(1.0f);
                break;
            }

            if (newDirectionSeen == true)
            {
                // reset hint, since the player recently did something we liked
                hintTimer = 0.0f;
            }
            else
            {
                // otherwise add to timer
                hintTimer += Time.deltaTime;

                // Without progress, a hint repeats every m_timeBetweenHints seconds, always for
                // the first unseen direction in array order.
                if (hintTimer > m_timeBetweenHints)
                {
                    hintTimer = 0.0f;

                    // loop through all hints to find the first one we haven't seen yet
                    for (int i = 0; i < numDirs; ++i)
                    {
                        DirectionalHintData data = m_directionHintDatas[i];
                        
                        if (data.m_directionSeen == false)
                        {
                            m_person.ShowScenarioTextBubble(data.m_hintData);
                            break;
                        }
                    }
                }
            }

            // Example: 2 of 4 directions seen gives a hint share of 0.5.
            UpdateScanPercentage(Mathf.Clamp01((float)seenHints / (float)numDirs));

            yield return new WaitForEndOfFrame();
        }

        // In the editor the chunk wait is skipped and both progress halves are forced full.
        if (Application.isEditor) {
            m_chunksPercentage = 1.0f;
            UpdateScanPercentage(1.0f);
            yield break;
        }
        
        hintTimer = 0.0f;
        int lastChunkCount = 0;

        // wait until we get enough chunks
        while (TangoAccessor.Instance.TangoDynamicMesh.Meshes.Count < m_requiredChunks)
        {
            // This is actually important, as the progress bar will chase if this isn't hit.
            UpdateScanPercentage(1.0f);

            // add to timer
            hintTimer += Time.deltaTime;

            if (hintTimer > m_timeBetweenHints)
            {
                hintTimer = 0.0f;

                int curChunkCount = TangoAccessor.Instance.TangoDynamicMesh.Meshes.Count;
                // The acknowledge bubble shows if the chunk count changed since the last check,
                // otherwise the scan-more hint. The first check compares against 0.
                if (curChunkCount != lastChunkCount)
                {
                    m_person.ShowScenarioTextBubble(m_scanMoreData.m_acknowledgeData);
                    lastChunkCount = curChunkCount;
                }
                else
                {
                    m_person.ShowScenarioTextBubble(m_scanMoreData.m_hintData);
                }
                lastChunkCount = curChunkCount;
            }
            yield return new WaitForEndOfFrame();
        }
    }

    /// <summary>
    /// Progress is chunks * 0.5 + hints * 0.5. For example, 0.4 and 0.5 give 0.45.
    /// </summary>
    public void UpdateScanPercentage(float hintPercentage)
    {
        // make it a 50/50 split
        m_person.UpdateScanningProgress(m_chunksPercentage * .5f + hintPercentage * .5f);
    }

    /// <summary>
    /// Counts a release rather than a press: mouse-up in the editor, or the first touch ending on
    /// device.
    /// </summary>
    bool AnyKeyPressed()
    {
        if (Application.isEditor)
        {
            // if someone clicks mouse while in editor
            return Input.GetMouseButtonUp(0);
        }
        else
        {
            // if someone lifts a touch from the screen on device
            return Input.touchCount > 0 && Input.touches[0].phase == TouchPhase.Ended;
        }
    }

    /// <summary>
    /// After base handling, the back button quits the application.
    /// </summary>
    public override void OnDeviceBackButtonPressed()
    {
        base.OnDeviceBackButtonPressed();

        // this is the first overlay. Quit the app
        Application.Quit();
    }
}
