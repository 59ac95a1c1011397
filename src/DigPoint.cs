/*
 * Runs a dig spot that advances one graphic stage per tap. Reaching the last stage spawns a random
 * object bubble and stops the despawn timer. The spot removes itself when its lifetime runs out or
 * after the bubble's collect animation finishes.
 */
using UnityEngine;

public class DigPoint : ObjectBubbleSpawner
{
    [Tooltip("VFX prefab to spawn when this digpoint is tapped")]
    public GameObject m_digVFXPrefab;

    [Tooltip("Audio event to play when this digpoint is tapped")]
    public AudioEventData m_digAudioEventData;
    [Tooltip("Audio event to play when the object bubble is spawned")]
    public AudioEventData m_digcompleteAudioEventData;

    [Tooltip("Graphics to show for each dig stage")]
    public GameObject[] m_digFrames;
    [Tooltip("Index of the current dig stage")]
    protected int m_digIndex;

    [Tooltip("Time in seconds before this digpoint will despawn, time of 0 or less means the digpoint will not despawn")]
    public float m_lifeTime = 60.0f;

    protected override void Awake()
    {
        base.Awake();
        UpdateFrame();
    }

    public override void OnTap(Vector3 inputPos)
    {
        base.OnTap(inputPos);

        // Taps after the last stage are ignored. With 4 frames, indices 0 to 3, the third tap
        // reaches index 3 and completes the dig; with no frames every tap is ignored.
        if (m_digIndex >= m_digFrames.Length - 1)
        {
            return;
        }

        Instantiate(m_digVFXPrefab, transform.position, transform.rotation);

        ++m_digIndex;
        UpdateFrame();

        if (m_digIndex >= m_digFrames.Length - 1)
        {
            if (m_digcompleteAudioEventData != null)
            {
                AudioManager.Instance.Play(m_digcompleteAudioEventData, gameObject);
            }
            SpawnRandomObjectBubble();
            // Zero stops the Update countdown, so the spot stays until the bubble is collected.
            m_lifeTime = 0.0f;
        }
        else if (m_digAudioEventData != null)
        {
            AudioManager.Instance.Play(m_digAudioEventData, gameObject);
        }
    }

    void UpdateFrame()
    {
        for (int i = 0, o = m_digFrames.Length; i < o; ++i)
        {
            // Shows only the frame for the current stage.
            m_digFrames[i].gameObject.SetActive(i == m_digIndex);
        }
    }

    void Update()
    {
        // A lifetime of 0 or less never counts down.
        if (m_lifeTime > 0.0f)
        {
            m_lifeTime -= Time.deltaTime;
            if (m_lifeTime <= 0.0f)
            {
                m_lifeTime = 0.0f;
                DestroySelf();
            }
        }
    }

    public override void OnObjectBubbleCollectAnimationCompleted(ObjectBubble bubble)
    {
        base.OnObjectBubbleCollectAnimationCompleted(bubble);

        DestroySelf();
    }

    public void DestroySelf()
    {
        GameplayEventManager.Dispatch(GameplayEventId.DigPointDestroyed, this);

        // The collider is disabled at once, so no further taps arrive during the one second before
        // destruction.
        SetColliderEnabled(false);
        Destroy(gameObject, 1.0f);
    }
}
