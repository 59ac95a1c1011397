/*
 * Switches a cloud between rain and snow. Each type bundles a material, a particle producer, a
 * context menu button and the resource needed to change type. SetCloudType shuts down the old
 * type's data and initializes the matching new one, carrying over whether production was on.
 * ReceiveResource feeds the active type's change data. When that completes, the cloud turns into
 * the configured next type; on becoming snow it places a snowman if none exists and starts
 * producing.
 */
using UnityEngine;

public class Cloud : BaseWorldObject, IGameplayResourceReceiver
{
    public enum CloudType
    {
        Rain = 0,
        Snow = 1
    }

    [System.Serializable]
    public class CloudTypeData
    {
        [Tooltip("The cloud type this data is active for")]
        public CloudType m_type;
        [Tooltip("The material that should be used when rendering this cloud type")]
        public Material m_material;
        [Tooltip("The resource producer to use when this cloud type is active")]
        public ParticleResourceProducer m_resourceProducer;
        [Tooltip("Which context menu item to enable when this cloud type is active")]
        public int m_resourceProductionButtonIndex;

        [Tooltip("What resource this clouds requires in order to change types")]
        public GameplayResourceGrowthData m_changeData;
        [Tooltip("The type of resource this cloud type changes to")]
        public CloudType m_changeType;
        [Tooltip("What to set as the refund data when when this cloud type is active")]
        public bool m_useRefundData;

        protected Cloud m_parent;
        /// <summary>
        /// Requirement captured in Awake. Init and Shutdown write it back, so a type entered again
        /// starts from this value rather than from whatever value it was left at.
        /// </summary>
        protected int m_requiredResourceAmount;

        /// <summary>
        /// Must run before Init or Shutdown, which use m_parent and the cached amount.
        /// </summary>
        public void Awake(Cloud obj)
        {
            m_parent = obj;
            m_requiredResourceAmount = m_changeData.m_requiredResourceAmount;
        }

        public void OnDestroy()
        {
            Shutdown();
        }

        public void Init()
        {
            m_changeData.m_requiredResourceAmount = m_requiredResourceAmount;
            m_changeData.Init(m_parent);

            m_resourceProducer.Init();

            m_parent.m_cloudRenderer.material = m_material;
            // The index must lie within the parent's context menu entries.
            m_parent.m_contextMenuEntries[m_resourceProductionButtonIndex].m_enabled = true;

            // The refund flag on the spring base's menu entry follows the active type.
            m_parent.m_parentEntryData.m_useRefundData = m_useRefundData;

            Game.Instance.RegisterObjectCollected(m_parent.m_parentEntryData);
        }

        public void Shutdown()
        {
            m_parent.m_contextMenuEntries[m_resourceProductionButtonIndex].m_enabled = false;

            m_resourceProducer.Shutdown();
            m_changeData.Shutdown();
            m_changeData.m_requiredResourceAmount = m_requiredResourceAmount;
        }
    }

    [Tooltip("Snow man prefab to spawn when producing snow for the first time")]
    public GameObject m_snowManPrefab;
    [Tooltip("The current type of the cloud")]
    public CloudType m_currentType;
    [Tooltip("Cloud model's renderer, used to update visuals when the cloud's type changes")]
    public Renderer m_cloudRenderer;
    [Tooltip("The spring base attached to the cloud")]
    public Transform m_springBase;
    [Tooltip("Object menu entry data of the spring base")]
    public ObjectMenuEntryData m_parentEntryData;
    [Tooltip("Set of cloud type datas that the cloud can use")]
    public CloudTypeData[] m_cloudTypeDatas;

    [Tooltip("Currently active data")]
    private CloudTypeData m_activeCloudTypeData;

    protected override void Awake()
    {
        base.Awake();

        // Every type data is bound before SetCloudType runs Init on the matching one. No type was
        // active before, so production starts off.
        for (int i = 0, o = m_cloudTypeDatas.Length; i < o; ++i)
        {
            m_cloudTypeDatas[i].Awake(this);
        }

        SetCloudType(m_currentType);
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();

        // Shuts down every type data, inactive ones included.
        for (int i = 0, o = m_cloudTypeDatas.Length; i < o; ++i)
        {
            m_cloudTypeDatas[i].OnDestroy();
        }
    }

    public override void OnPlaced()
    {
        // A dot above 0.75 means the spring base's up points within about 41 degrees of straight
        // down, which counts as a ceiling placement.
        if (Vector3.Dot(-Vector3.up, m_springBase.transform.up) > 0.75f)
        {
            GameplayEventManager.Dispatch(GameplayEventId.CloudPlacedOnCeiling, null);
        }

        base.OnPlaced();

        for (int i = 0, o = m_cloudTypeDatas.Length; i < o; ++i)
        {
            // Every type's producer, not only the active one, is aimed at a point one unit below
            // the cloud with zero force.
            m_cloudTypeDatas[i].m_resourceProducer.AimAtTarget(transform.position + Vector3.down, 0.0f);
        }
    }

    public void SetCloudType(CloudType type)
    {
        bool autoProduceResource = false;

        m_currentType = type;
        if (m_activeCloudTypeData != null)
        {
            // Read before Shutdown, because Shutdown switches the producer off.
            autoProduceResource = m_activeCloudTypeData.m_resourceProducer.ProductionEnabled;
            m_activeCloudTypeData.Shutdown();
        }

        m_activeCloudTypeData = null;
        for (int i = 0, o = m_cloudTypeDatas.Length; i < o; ++i)
        {
            // The first data with a matching type wins. With no match the cloud has no active
            // data, and ReceiveResource ignores all input.
            if (m_cloudTypeDatas[i].m_type == m_currentType)
            {
                m_activeCloudTypeData = m_cloudTypeDatas[i];
                break;
            }
        }

        if (m_activeCloudTypeData != null)
        {
            m_activeCloudTypeData.Init();
            // The producer's Init turns production off, so the carried-over state is applied again
            // after it.
            m_activeCloudTypeData.m_resourceProducer.SetProductionEnabled(autoProduceResource);
        }
    }

    public void ReceiveResource(GameplayResourceType type, int amount)
    {
        if (m_activeCloudTypeData == null)
        {
            return;
        }

        if (m_activeCloudTypeData.m_changeData.IncrementResource(type, amount))
        {
            // After this call m_activeCloudTypeData holds the new type's data, so the check below
            // tests the type just entered.
            SetCloudType(m_activeCloudTypeData.m_changeType);

            if (m_activeCloudTypeData.m_type == CloudType.Snow)
            {
                SnowMan man = FindObjectOfType<SnowMan>();
                // A snowman is placed only when the scene has none.
                if (man == null)
                {
                    RaycastHit hit;
                    Vector3 dir = Vector3.down;
                    //If we're hanging upside down, first throw the snow toward the player, before spawning the man 
                    if (Vector3.Dot(Vector3.up, m_springBase.transform.up) > 0.75f)
                    {
                        // Used when the spring base's up is within about 41 degrees of world up;
                        // the direction is about (0.45, -0.89, 0), tilted toward +x.
                        dir = (Vector3.down + Vector3.right * 0.5f).normalized;
                    }
                    Ray ray = new Ray(transform.position, dir);
                    // With no hit on the default layer mask no snowman is spawned, but production
                    // still starts below.
                    if (Physics.Raycast(ray, out hit, float.PositiveInfinity, Utils.kDefaultLayerMask))
                    {
                        GameObject newMan = PrefabManager.Instance.SpawnPrefab(m_snowManPrefab, hit.point, Utils.GetOrientTowardCameraRotation(hit.normal), true);
                        man = newMan.GetComponent<SnowMan>();
                        man.OnPlaced();
                    }
                }

                m_activeCloudTypeData.m_resourceProducer.SetProductionEnabled(true);
            }

            // Dispatched on every type change caused by received resources.
            GameplayEventManager.Dispatch(GameplayEventId.WorldObjectCompleted, this);
        }
    }
}
