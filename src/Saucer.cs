/*
 * Runs a scripted scenario around a floating saucer: once placed outside sandbox mode it spawns a
 * ring of UFOs, and each arriving UFO joins m_ufos through OnUFOArrived. When every spawned
 * prefab's UFO has arrived and the saucer is in camera view, Update cycles tip textures through
 * the UFOs' text bubbles and, on the last tip, shows a tap request on the saucer's own bubble.
 * Tapping while that bubble is visible flips the model, thanks the player and spawns an object
 * bubble; collecting it sends the UFOs and then the saucer away and destroys it. Only the summoned
 * flag is persisted, as JSON metadata.
 */
using System.Collections.Generic;
using System.Collections;
using UnityEngine;
using System;

public class Saucer : BaseFloatingActor
{
    [Tooltip("UFO prefabs to spawn during its scenario")]
    public GameObject[] m_ufoPrefabs = null;

    [Tooltip("X and Y offset to use when spawning UFOs")]
    public Vector2 m_ufoSpawnOffset = new Vector2(15.0f, 3.0f);

    [Tooltip("Sequence of textures for the UFOs to display once they reach the saucer")]
    public Texture[] m_ufoCycleTextTextures = null;

    [Tooltip("Translation terms for the ufo sequence textures")]
    public string[] m_ufoCycleLocalizationTerms = null;

    [Tooltip("Time in seconds between UFO texture displays")]
    public float m_ufoTextCycleTime = 3.0f;
    /// <summary>
    /// Filled by OnUFOArrived, without duplicates and in arrival order; the text cycle indexes into
    /// it.
    /// </summary>
    protected List<UFO> m_ufos = new List<UFO>();
    /// <summary>
    /// Picks which UFO shows the next tip; wraps at m_ufoPrefabs.Length.
    /// </summary>
    protected int m_ufoTextCycleIndex = 0;
    /// <summary>
    /// Picks the next tip texture, localization term and tip audio; wraps at the texture count and
    /// restarts at 0 whenever the saucer leaves camera view.
    /// </summary>
    protected int m_ufoTextCycleTextureIndex = 0;
    protected float m_ufoTextCycleTimer = 0.0f;

    protected bool m_ufosSummoned = false;
    /// <summary>
    /// Set by the first arriving UFO; OnTap requires it before starting the flip scenario.
    /// </summary>
    protected bool m_ufoArrived = false;

    [Tooltip("Object bubble category for the saucer")]
    public ObjectBubbleSpawnOrderData.Category m_objectBubbleCategory = ObjectBubbleSpawnOrderData.Category.Saucer;

    [Tooltip("Transform used to place the spawned object bubble")]
    public Transform m_objectBubbleSpawnPos = null;

    [Tooltip("Text bubble that the saucer controls")]
    public TextBubble m_textBubble = null;

    [Tooltip("Tap texture to use during the scenario")]
    public Texture m_tapTextBubbleTexture = null;

    [Tooltip("Tap localization term")]
    public string m_tapLocalizationTerm = null;

    [Tooltip("Bye texture to use at the end of the scenario")]
    public Texture m_byeTextBubbleTexture = null;

    [Tooltip("Bye localization term")]
    public string m_byeLocalizationTerm = null;

    [Tooltip("Thank you texture to use after the saucer has been flipped")]
    public Texture m_thankyouTextBubbleTexture = null;

    [Tooltip("Thank you localization term")]
    public string m_thankyouLocalizationTerm = null;

    [Tooltip("Time in seconds to display the thank you text bubble")]
    public float m_thanksDisplayTime = 3.0f;
    /// <summary>
    /// Captured in Awake before the bubble is unparented, so every FollowTarget call keeps the
    /// bubble at its authored offset from the saucer.
    /// </summary>
    private Vector3 m_textBubbleOffset = Vector3.zero;

    [Tooltip("The transform containing the saucer's mesh")]
    public Transform m_model = null;
    /// <summary>
    /// Set as soon as a flip starts; stops the tip cycle and blocks a second flip.
    /// </summary>
    protected bool m_bModelFlipped = false;

    [Tooltip("Audio event to play when spawning UFOs")]
    public AudioEventData m_ufoSummoningAudioEventData = null;

    [Tooltip("Set of audio event to play when displaying scenario tips")]
    public AudioEventData[] m_ufoTipsAudioEventData = null;

    [Tooltip("Audio event to play when the tap text bubble appears")]
    public AudioEventData m_tapRequestAudioEventData = null;

    [Tooltip("Audio event to play when the thanks text bubble appears")]
    public AudioEventData m_thanksAudioEventData = null;

    [Tooltip("Audio event to play when the saucer is flipped")]
    public AudioEventData m_flippingAudioEventData = null;

    [Tooltip("Audio event to play when the bye text bubble appears")]
    public AudioEventData m_byeAudioEventData = null;

    [Tooltip("Audio event to play when the bye text bubble appears")]
    public AudioEventData m_exitAudioEventData = null;

    [Tooltip("Time in seconds to wait before flying away once the scenario is complete")]
    public float m_exitDelay = 1.0f;

    [Tooltip("Time in seconds to wait after saucer has flown away to remove it from the environment")]
    public float m_exitDeleteDelay = 5.0f;

    [Tooltip("Degrees per second to rotate the saucer")]
    public float m_rotationSpeed = 45.0f;
    protected float m_spinAngle = 0.0f;

    [Tooltip("Whether or not the saucer should wobble")]
    public bool m_shouldWobble = true;

    [Tooltip("Min time in seconds until the nex wobble")]
    public float m_minTimeBetweenWobble = 1.0f;

    [Tooltip("Max time in seconds until the neext wobble")]
    public float m_maxTimeBetweenWobble = 2.0f;

    [Tooltip("How much force to apply to create the wobble affect")]
    public float m_wobbleForce = 1.0f;
    protected bool m_isWobbling = false;
    protected float m_wobbleTimer = 0.0f;

    [Tooltip("Time in seconds the flip animation should take")]
    public float m_modelFlipTime = 1.0f;

    [Tooltip("How far from the ground surface the saucer should float once it has been flipped")]
    public float m_flippedHoverDistance = 0.5f;

    [Tooltip("How fast the saucer should move once it has been flipped")]
    public float m_flippedMovementForce = 50.0f;

    [Tooltip("The saucer's max speed once it has been flipped")]
    public float m_flippedMaxSpeed = 2.0f;

    [Tooltip("Degrees per second the saucer should rotate after its been flipped")]
    public float m_flippedRotationSpeed = 90.0f;

    /// <summary>
    /// JSON shape written by GenerateMetaData and read back by LoadMetaData.
    /// </summary>
    [Serializable]
    public class SaucerMetaData
    {
        [Tooltip("Whether or not the scenario was started and UFOs were already summoned")]
        public bool m_ufosSummoned = false;
    }

    protected override void Awake()
    {
        base.Awake();

        // Seeds the first wobble phase with a random length between the min and max times.
        m_wobbleTimer = UnityEngine.Random.Range(m_minTimeBetweenWobble, m_maxTimeBetweenWobble);

        if (m_textBubble != null)
        {
            m_textBubbleOffset = m_textBubble.transform.localPosition;
            m_textBubble.FollowTarget(transform, m_textBubbleOffset);
            // Unparenting stops the bubble from inheriting the saucer's spin and wobble; it tracks
            // the saucer through FollowTarget instead, which is why OnDestroy must destroy it
            // explicitly.
            m_textBubble.transform.SetParent(null);
        }
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();

        if (m_textBubble != null)
        {
            Destroy(m_textBubble.gameObject);
        }
    }

    protected override void Update()
    {
        base.Update();

        // Tip cycling, spinning and wobbling only start after placement.
        if (!m_hasBeenPlaced)
        {
            return;
        }

        // The tip cycle runs only after summoning, before any flip, and once as many UFOs have
        // arrived as there are prefabs.
        if (m_ufosSummoned &&
            !m_bModelFlipped &&
            m_ufos.Count >= m_ufoPrefabs.Length)
        {
            // Off camera the cycle timer pauses and the tip sequence starts over from the first
            // texture.
            if (Utils.IsInCameraView(transform.position, 0.75f))
            {
                m_ufoTextCycleTimer += Time.deltaTime;

                // Each tick advances both indexes together; with 3 UFOs and 4 textures the pairs
                // go UFO 0/tip 0, 1/1, 2/2, 0/3, then 1/0, so tips rotate across speakers.
                if (m_ufoTextCycleTimer >= m_ufoTextCycleTime)
                {
                    UFO ufo = m_ufos[m_ufoTextCycleIndex];
                    ufo.m_textBubble.SetTranslation(m_ufoCycleLocalizationTerms[m_ufoTextCycleTextureIndex]);
                    ufo.m_textBubble.Show(m_ufoCycleTextTextures[m_ufoTextCycleTextureIndex],
                                          0.0f, // inDelay
                                          m_ufoTextCycleTime - ufo.m_textBubble.m_transitionTime); // visibleDuration

                    // Tip audio is optional per texture: only texture indexes within the audio
                    // array play a sound.
                    if (m_ufoTextCycleTextureIndex < m_ufoTipsAudioEventData.Length)
                    {
                        AudioManager.Instance.Play(m_ufoTipsAudioEventData[m_ufoTextCycleTextureIndex], ufo.gameObject);
                    }

                    // On the tick that shows the last tip, the tap request is shown if the
                    // saucer's bubble is not already active; it appears half a cycle later, 1.5 s
                    // with the default 3 s cycle.
                    if (!m_textBubble.gameObject.activeSelf &&
                        m_ufoTextCycleTextureIndex == m_ufoCycleTextTextures.Length - 1)
                    {
                        m_textBubble.FollowTarget(transform, m_textBubbleOffset);
                        m_textBubble.SetTranslation(m_tapLocalizationTerm);
                        m_textBubble.SetTexture(m_tapTextBubbleTexture);
                        float tapTextDisplayDelay = (m_ufoTextCycleTime*0.5f);
                        m_textBubble.Show(tapTextDisplayDelay, 0.0f, 0.0f, null, null, null);

                        if (m_tapRequestAudioEventData != null)
                        {
                            // The request sound uses the same delay so it starts when the bubble
                            // appears.
                            LeanTween.delayedCall(tapTextDisplayDelay, () =>
                            {
                                AudioManager.Instance.Play(m_tapRequestAudioEventData, gameObject);
                            });
                        }
                    }

                    m_ufoTextCycleTimer = 0.0f;
                    m_ufoTextCycleIndex = (m_ufoTextCycleIndex + 1) % m_ufoPrefabs.Length;
                    m_ufoTextCycleTextureIndex = (m_ufoTextCycleTextureIndex + 1) % m_ufoCycleTextTextures.Length;
                }
            }
            else
            {
                m_ufoTextCycleTextureIndex = 0;
            }
        }

        // The spin angle accumulates every frame and is applied about the up axis on top of the
        // camera-facing orientation for m_desiredNormal.
        m_spinAngle += m_rotationSpeed * Time.deltaTime;
        Quaternion desiredRot = Utils.GetOrientTowardCameraRotation(m_desiredNormal) * Quaternion.AngleAxis(m_spinAngle, Vector3.up);

        float turnSpeed = m_turnSpeed;
        // Wobble alternates resting and wobbling phases, each lasting a random time between the
        // min and max; while wobbling, turn speed triples and every frame aims at a fresh random
        // rotation, so the saucer jitters instead of spinning smoothly.
        if (m_shouldWobble)
        {
            m_wobbleTimer -= Time.deltaTime;
            if (m_isWobbling)
            {
                turnSpeed *= 3.0f;
                desiredRot = desiredRot * Quaternion.LookRotation(UnityEngine.Random.onUnitSphere);

                if (m_wobbleTimer <= 0.0f)
                {
                    m_wobbleTimer = UnityEngine.Random.Range(m_minTimeBetweenWobble, m_maxTimeBetweenWobble);
                    m_isWobbling = false;
                }
            }
            else if (m_wobbleTimer <= 0.0f)
            {
                m_wobbleTimer = UnityEngine.Random.Range(m_minTimeBetweenWobble, m_maxTimeBetweenWobble);
                m_isWobbling = true;
            }
        }

        // RotateTowards limits each frame's turn to turnSpeed degrees per second, so even the
        // random wobble targets are approached gradually.
        transform.rotation = Quaternion.RotateTowards(transform.rotation, desiredRot, turnSpeed * Time.deltaTime);
    }

    public override void OnPlaced()
    {
        base.OnPlaced();

        // Summoning happens only once: a saucer restored with m_ufosSummoned set does not spawn a
        // second set, and sandbox mode never summons.
        if (!m_ufosSummoned && !Game.Instance.IsSandboxMode)
        {
            SummonUFOs();
        }
    }

    public override void OnTap(Vector3 inputPos)
    {
        // During the scenario a tap flips the saucer only after a UFO has arrived and while the
        // saucer's bubble is showing; in sandbox mode a tap just flips it; once flipped, or
        // otherwise, the base actor handles the tap.
        if (m_ufosSummoned &&
            m_ufoArrived &&
            m_textBubble.gameObject.activeSelf && 
            !m_bModelFlipped)
        {
            StartCoroutine(HandleFlipScenario());
        }
        else if (Game.Instance.IsSandboxMode &&
            !m_bModelFlipped)
        {
            StartCoroutine(DoFlip());
        }
        else
        {
            base.OnTap(inputPos);
        }
    }

    IEnumerator DoFlip()
    {
        // Set before the animation so taps and the tip cycle ignore the saucer while it turns
        // over.
        m_bModelFlipped = true;

        if (m_flippingAudioEventData != null)
        {
            AudioManager.Instance.Play(m_flippingAudioEventData, gameObject);
        }

        float modelFlipTimer = 0.0f;
        // Rolls the model about its local Z axis from 0 to 180 degrees over m_modelFlipTime; with
        // 1 s, a frame at 0.5 s shows 90 degrees, and the clamp stops the last frame past 180.
        while (modelFlipTimer < m_modelFlipTime)
        {
            modelFlipTimer += Time.deltaTime;
            float flipT = Mathf.Clamp01(modelFlipTimer / m_modelFlipTime);
            m_model.localEulerAngles = new Vector3(0.0f, 0.0f, flipT * 180.0f);
            yield return new WaitForEndOfFrame();
        }

        m_shouldWobble = false;
        // Shifts the desired position along the normal by the change in hover height; going from a
        // hover distance of 1.5 to 0.5 moves it 1 unit toward the surface.
        m_desiredPos += m_desiredNormal * (m_flippedHoverDistance - m_hoverDistance);
        m_hoverDistance = m_flippedHoverDistance;
        m_movementForce = m_flippedMovementForce;
        m_maxSpeed = m_flippedMaxSpeed;
        // After the flip the saucer no longer wobbles and uses the flipped force, speed cap and
        // rotation speed.
        m_rotationSpeed = m_flippedRotationSpeed;
    }

    IEnumerator HandleFlipScenario()
    {
        // hide ufo text bubbles
        foreach(var ufo in m_ufos)
        {
            // Hiding every UFO bubble and the tap bubble at once clears the scene before the flip
            // animation.
            ufo.m_textBubble.Hide(0.0f);
        }

        // hide tap text bubble
        m_textBubble.Hide(0.0f);

        // make player unable to play with the saucer until the scenario is complete
        m_canBeManipulated = false;

        // Yielding the nested coroutine waits for the whole flip, so the thank-you bubble appears
        // only once the model is upside down.
        yield return DoFlip();

        m_textBubble.FollowTarget(transform, m_textBubbleOffset);
        m_textBubble.SetTranslation(m_thankyouLocalizationTerm);
        m_textBubble.SetTexture(m_thankyouTextBubbleTexture);
        m_textBubble.Show(0.0f, m_thanksDisplayTime, 0.0f, null, null, null);

        if (m_thanksAudioEventData != null)
        {
            AudioManager.Instance.Play(m_thanksAudioEventData, gameObject);
        }

        // Waits for the thank-you display, the bubble's transition and one extra second before
        // offering the reward.
        yield return new WaitForSeconds(m_thanksDisplayTime + m_textBubble.m_transitionTime + 1.0f);

        // Collecting the spawned bubble triggers Exit; when the bubble's animation completes, the
        // saucer and its UFOs are excluded from saving.
        Game.Instance.SpawnObjectBubble(m_objectBubbleCategory,
                                        m_objectBubbleSpawnPos.position,
                                        m_objectBubbleSpawnPos.rotation,
                                        m_objectBubbleSpawnPos,
                                        OnObjectBubbleCollected,
                                        OnObjectBubbleAnimationCompleted);
    }

    void OnObjectBubbleAnimationCompleted(ObjectBubble obj)
    {
        // Clears m_shouldBeSaved on the saucer and on every UFO in m_ufos.
        m_shouldBeSaved = false;
        foreach (var ufo in m_ufos)
        {
            ufo.m_shouldBeSaved = false;
        }
    }

    void OnObjectBubbleCollected(ObjectBubble obj)
    {
        Exit();
    }

    public void Exit()
    {
        // Also reachable directly, not only from the collected object bubble; clears saving and
        // attachments before the exit sequence starts.
        m_shouldBeSaved = false;
        m_canHaveAttachments = false;
        StartCoroutine(HandleExit());
    }

    IEnumerator HandleExit()
    {
        // The saucer's wait grows with the sum of every UFO's m_exitInitialDelay; three UFOs at
        // 0.5 s each with a 1 s exit delay give 1 + 1.5 + 1 = 3.5 s before the bye bubble.
        float ufoExitDelay = 0.0f;

        // stagger the ufos' exit
        foreach (var ufo in m_ufos)
        {
            ufoExitDelay += ufo.m_exitInitialDelay;
            ufo.Exit();
        }

        yield return new WaitForSeconds(m_exitDelay + ufoExitDelay + 1.0f);

        m_textBubble.FollowTarget(transform, m_textBubbleOffset);
        m_textBubble.SetTranslation(m_byeLocalizationTerm);
        m_textBubble.SetTexture(m_byeTextBubbleTexture);
        m_textBubble.Show(0.0f, 0.0f, 0.0f, null, null, null);

        if (m_byeAudioEventData != null)
        {
            AudioManager.Instance.Play(m_byeAudioEventData, this.gameObject, false, -1);
        }

        // After the bye bubble the saucer pins its target to its current spot facing up, waits
        // again, then lifts off toward a point 15 units above.
        yield return new WaitForSeconds(m_exitDelay);

        SetDesiredPos(transform.position, Vector3.up, MovementMode.Default);

        yield return new WaitForSeconds(m_exitDelay);

        DetachAllChildren();
        // Children are detached and colliders disabled before the lift-off target is set, so
        // nothing rides along and the saucer stops colliding on the way up.
        SetColliderEnabled(false);
        SetDesiredPos(transform.position + Vector3.up * 15.0f, Vector3.up, MovementMode.Default);

        if (m_exitAudioEventData != null)
        {
            AudioManager.Instance.Play(m_exitAudioEventData, this.gameObject, false, -1);
        }

        yield return new WaitForSeconds(m_exitDeleteDelay);

        // Destroying the saucer also removes its detached text bubble through OnDestroy.
        Destroy(gameObject);
    }

    public void OnUFOArrived(UFO ufo)
    {
        m_ufoArrived = true;
        // The Contains check keeps a repeated arrival from inflating the count that Update
        // compares with m_ufoPrefabs.Length.
        if (!m_ufos.Contains(ufo))
        {
            m_ufos.Add(ufo);
        }
    }

    public void SummonUFOs()
    {
        m_ufosSummoned = true;

        // don't let the scenario be cleaned up until it is completed
        m_canBeDeleted = false;

        // spawn the ufos
        int numUfos = m_ufoPrefabs.Length;

        // UFOs are spaced evenly on a circle in the saucer's right/forward plane with radius
        // m_ufoSpawnOffset.x, raised by its y; with 4 prefabs the angles are 0, 90, 180 and 270
        // degrees, so with default offsets the first spawns 15 units right and 3 up.
        float angleBetweenUFOs = 2.0f * Mathf.PI / numUfos;
        for (int i = 0; i < numUfos; ++i)
        {
            float angle = angleBetweenUFOs * i;
            Vector3 offset = transform.right * Mathf.Cos(angle) + transform.forward * Mathf.Sin(angle);
            offset.Normalize();
            offset *= m_ufoSpawnOffset.x;
            offset += transform.up * m_ufoSpawnOffset.y;

            GameObject ufoObj = PrefabManager.Instance.SpawnPrefab(m_ufoPrefabs[i % m_ufoPrefabs.Length], transform.position + offset, i == 0);
            UFO ufo = ufoObj.GetComponent<UFO>();
            if (ufo != null)
            {
                // Each spawned UFO is marked placed and given its index as scenario id plus a
                // reference back to this saucer.
                ufo.OnPlaced();
                ufo.StartSaucerScenario(scenarioId: i,
                                        saucer: this);
            }
        }

        // play a sfx
        if (m_ufoSummoningAudioEventData != null)
        {
            AudioManager.Instance.Play(m_ufoSummoningAudioEventData);
        }
    }

    public override string GenerateMetaData()
    {
        // Only the summoned flag is saved; arrived UFOs and flip state are not part of the
        // metadata.
        SaucerMetaData metaData = new SaucerMetaData
        {
            m_ufosSummoned = m_ufosSummoned
        };

        return JsonUtility.ToJson(metaData);
    }

    public override void LoadMetaData(string metaDataString)
    {
        // Null or empty metadata keeps the defaults; a restored summoned flag makes the saucer
        // undeletable, as SummonUFOs does, and stops OnPlaced from summoning again.
        if (!string.IsNullOrEmpty(metaDataString))
        {
            SaucerMetaData metaData = JsonUtility.FromJson<SaucerMetaData>(metaDataString);
            m_ufosSummoned = metaData.m_ufosSummoned;
            if (m_ufosSummoned)
            {
                m_canBeDeleted = false;
            }
        }
    }
}
