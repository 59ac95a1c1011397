/*
 * Holds everything one saved world needs as serializable plain data: identity and images,
 * per-object restoration records, inventory, spawn-order and scenario state, unlocked events,
 * bounds, camera pose, hand slot ids and mode flags. Unity vectors are stored through
 * Vector3Serial, which keeps three floats and rebuilds a Vector3 on demand.
 * WorldObjectSaveData.Init snapshots a live object, plus its linked partner if it has one, into
 * RestorationData records. RestorationData.Init reads the transform, rigidbody, prefab id, parent,
 * spin state and metadata. DeleteAreaDescription removes the Tango area description that the UUID
 * points to.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using UnityEngine;
using System;
using System.Runtime.Serialization.Formatters.Binary;
using Tango;
using static Game;

[System.Serializable]
public class TangoWoorldSaveData
{
    public byte[] m_thumbnail;
    public byte[] m_alignmentImage;
    //Non nullable fields have to be marked optional like this to prevent crashes with missing member fields
    [System.Runtime.Serialization.OptionalFieldAttribute]
    public long m_dateTime;

    /// <summary>
    /// This class is used as a way to store and serialize Vector3's for json friendly use.
    /// (Json is not friendly with raw Unity class types)
    /// </summary>
    [Serializable]
    public class Vector3Serial
    {
        public float x;
        public float y;
        public float z;
        public Vector3Serial()
        {
            x = 0;
            y = 0;
            z = 0;
        }
        public Vector3Serial(Vector3 vec)
        {
            x = vec.x;
            y = vec.y;
            z = vec.z;
        }
        /// <summary>
        /// Returns a fresh Vector3 on each read, so changing the result does not alter the stored
        /// floats.
        /// </summary>
        public Vector3 AsVec3
        {
            get { return new Vector3(x, y, z); }
        }
    }

    [Serializable]
    public class WorldObjectSaveData
    {
        [Serializable]
        public class RestorationData
        {
            public int m_id;

            public Vector3Serial m_pos = new Vector3Serial();
            public Vector3Serial m_rot = new Vector3Serial();
            public Vector3Serial m_camRelativePos = new Vector3Serial();
            public Vector3Serial m_camRelativeRot = new Vector3Serial();
            public Vector3Serial m_scale = new Vector3Serial();
            /// <summary>
            /// Unlike the vectors above, these two start null and are set only when the object has
            /// a rigidbody, so readers must check for null. In that case m_isKinematic stays false.
            /// </summary>
            public Vector3Serial m_vel;
            public Vector3Serial m_angularVel;
            public bool m_isKinematic;
            /// <summary>
            /// Stays 0 when the object has no menu entry data.
            /// </summary>
            public int m_prefabId;
            public int m_parentId;

            public bool m_isSpinning;

            public string m_metaData;

            public void Init(BaseWorldObject worldObj)
            {
                m_id = worldObj.Id;

                m_pos = new Vector3Serial(worldObj.transform.position);
                m_rot = new Vector3Serial(worldObj.transform.eulerAngles);

                // Setting transform.parent keeps the world pose, so briefly parenting to the main
                // camera turns localPosition and localEulerAngles into camera-relative values. The
                // original parent is then restored. Camera.main must exist at this point.
                Transform parentTransform = worldObj.transform.parent;
                worldObj.transform.parent = Camera.main.transform;

                m_camRelativePos = new Vector3Serial(worldObj.transform.localPosition);
                m_camRelativeRot = new Vector3Serial(worldObj.transform.localEulerAngles);
                worldObj.transform.parent = parentTransform;

                // lossyScale is the world-space scale, including any parent scaling, not the
                // localScale.
                m_scale = new Vector3Serial(worldObj.transform.lossyScale);
                if (worldObj.m_rigidbody != null)
                {
                    m_vel = new Vector3Serial(worldObj.m_rigidbody.velocity);
                    m_angularVel = new Vector3Serial(worldObj.m_rigidbody.angularVelocity);
                    m_isKinematic = worldObj.m_rigidbody.isKinematic;
                }

                if (worldObj.m_objectMenuEntryData != null)
                {
                    m_prefabId = worldObj.m_objectMenuEntryData.GetGameplayPrefabID();

                }

                // -1 means there is no BaseWorldObject above this object.
                m_parentId = -1;
                if (worldObj.transform.parent != null)
                {
                    // GetComponentInParent checks the parent itself first and then its ancestors,
                    // so the nearest enclosing world object's Id is recorded even through plain
                    // intermediate transforms.
                    BaseWorldObject parent = worldObj.transform.parent.GetComponentInParent<BaseWorldObject>();
                    if (parent != null)
                    {
                        m_parentId = parent.Id;
                    }
                }

                // Only a Spin component on this same object counts.
                m_isSpinning = worldObj.GetComponent<Spin>() != null;


                m_metaData = worldObj.GenerateMetaData();
            }
        }
        public RestorationData[] m_data;

        /// <summary>
        /// m_data has one entry for the object, or two when its linked partner carries a
        /// BaseWorldObject. Index 0 is always the object itself and index 1 the partner, each
        /// snapshotted independently.
        /// </summary>
        public void Init(BaseWorldObject worldObj)
        {
            RestorationData data = new RestorationData();
            data.Init(worldObj);
            if (worldObj.m_linkedObject != null && worldObj.m_linkedObject.m_partner != null)
            {
                BaseWorldObject otherObj = worldObj.m_linkedObject.m_partner.GetComponent<BaseWorldObject>();
                if (otherObj != null)
                {
                    RestorationData otherData = new RestorationData();
                    otherData.Init(otherObj);

                    m_data = new RestorationData[2];
                    m_data[0] = data;
                    m_data[1] = otherData;
                    return;
                }
            }
            m_data = new RestorationData[1];
            m_data[0] = data;
        }
    }

    [Serializable]
    public class InventorySaveData
    {
        public int m_prefabId;
        public int m_amount;

    }

    [Serializable]
    public class ScenarioSaveData
    {
        public int m_prefabId;
    }

    [Serializable]
    public class ObjectBubbleSpawnOrderSaveData
    {
        public ObjectBubbleSpawnOrderData.Category m_category;
        public ObjectBubbleSpawnOrderTracker.TrackerState[] m_states;
    }

    public string m_worldName = string.Empty;
	///The uuid assigned to this world, used to load from a static/clean mesh after a save (if the mesh was altered by user for exploration)
	public string m_areaDescriptionUUID = string.Empty;
	public string m_timeStamp = string.Empty;
    public List<WorldObjectSaveData> m_worldObjectDatas = new List<WorldObjectSaveData>();
    public List<InventorySaveData> m_inventoryDatas = new List<InventorySaveData>();
    public List<ObjectBubbleSpawnOrderSaveData> m_objectBubbleSpawnOrderDatas = new List<ObjectBubbleSpawnOrderSaveData>();
    public ScenarioSaveData m_scenarioSaveData = new ScenarioSaveData();
    public List<GameplayEventId> m_unlockIds = new List<GameplayEventId>();

    public Vector3Serial m_minBounds = new Vector3Serial();
    public Vector3Serial m_maxBounds = new Vector3Serial();
    public Vector3Serial m_cameraPos = new Vector3Serial();
    public Vector3Serial m_cameraRotation = new Vector3Serial();
    public int m_worldObjectIdTracker = 0;
    public int m_rightHandObjectId;
    public int m_leftHandObjectId;
    public int m_centerHandObjectId;

    public float m_waterLevel;
    public bool m_isSandboxMode;
    public bool m_shouldSpawnDigPoints;
    public bool m_isAutoSave;

    public bool m_isLandscapeModeSave = true;

    /// <summary>
    /// This is used to store prefabIds of objects that have been collected over sessions (other than the ones in your inventory)
    /// </summary>
    public List<int> m_collectedObjects = new List<int>();

	/// <summary>
	/// Does nothing when the UUID is empty or no description matches it. This object's own fields,
	/// including the UUID, are left unchanged.
	/// </summary>
	public void DeleteAreaDescription() {

		if (!string.IsNullOrEmpty (m_areaDescriptionUUID)) {
			AreaDescription description = AreaDescription.ForUUID(m_areaDescriptionUUID);
			if (description != null) {
				description.Delete ();
			}
		} 
	}

}
