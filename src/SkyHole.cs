/*
 * Hosts the end-game sky hole. StartFlyAround pins a root world object under the attach point with
 * its engines' thrust effects on, records it in m_metaData, and widens the game bounds to this
 * object's renderers. The same metadata is saved as JSON, so OnLoadComplete can find the object by
 * its id and restart the fly-around after loading. DoFinale runs a coroutine that drops each
 * object prefab not yet collected from just below the hole, one at a time. It then completes the
 * collection, shows the end of game text and later hides it.
 */
using UnityEngine;
using System.Collections;

public class SkyHole : BaseWorldObject
{
    [Tooltip("Audio event to play when flying the rocket cluster around")]
    public AudioEventData m_skyHoleFlyAroundAudioEventData;

    [Tooltip("Time in seconds to delay showing menu person's end of game text")]
    public float m_endOfGameTextDelay = 3f;

    [Tooltip("Time in seconds to display the end of game text")]
    public float m_endOfGameTextShowTime = 30f;

    [Tooltip("Time in seconds between each missing object spawn")]
    public float m_missingObjectSpawnTime = 0.214f;

    [Tooltip("Audio event to play once missing world objects start to spawn")]
    public AudioEventData m_itemDropStartAudioEventData;

    [Tooltip("String or translation term for menu person to display at the end of the game")]
    [Multiline]     // Can be term but want to allow debugging through the editor
    public string m_endOfGameText;

    [System.Serializable]
    public class SkyHoleMetaData
    {
        [Tooltip("Whether or not there is a world object doing the fly around")]
        public bool m_isDoingFlyAround;

        [Tooltip("The world object id of the fly around object")]
        public int m_rootObjectId;
    }

    [Tooltip("Additional meta data used to store skyhole's state for saving and loading")]
    public SkyHoleMetaData m_metaData = new SkyHoleMetaData();

    public void StartFlyAround(BaseWorldObject rootWorldObject)
    {
        if (m_skyHoleFlyAroundAudioEventData != null)
            AudioManager.Instance.Play(m_skyHoleFlyAroundAudioEventData, gameObject, true);

        // Made kinematic and set to zero local offset and rotation, the object follows the attach
        // point instead of its own physics.
        rootWorldObject.m_rigidbody.isKinematic = true;
        rootWorldObject.transform.SetParent(m_pinnedObjectAttachPos);
        rootWorldObject.transform.localPosition = Vector3.zero;
        rootWorldObject.transform.localRotation = Quaternion.identity;

        BaseEngine[] engines = rootWorldObject.GetComponentsInChildren<BaseEngine>();
        for (int i = 0, size = engines.Length; i < size; ++i)
            engines[i].SetThrustVFXEnabled(true);

        m_metaData.m_isDoingFlyAround = true;
        m_metaData.m_rootObjectId = rootWorldObject.Id;

        // The bounds come from every renderer under this object, which now includes the attached
        // object.
        Bounds bounds = Utils.GetRendererBounds(GetComponentsInChildren<Renderer>());
        Game.Instance.UpdateBounds(bounds.min, bounds.max);
    }

    public void DoFinale()
    {
        // Objects appear 0.15 units below the hole's position.
        StartCoroutine(SpawnAllMissingObjects(transform.position + Vector3.down * 0.15f));
    }

    IEnumerator SpawnAllMissingObjects(Vector3 pos)
    {
        if (m_itemDropStartAudioEventData != null)
            AudioManager.Instance.Play(m_itemDropStartAudioEventData, gameObject, true);
        ObjectMenuData[] collectionDatas = Game.Instance.m_allObjectCollectionDatas;
        for (int i = 0, size = collectionDatas.Length; i < size; ++i)
        {
            ObjectMenuData data = collectionDatas[i];
            for (int j = 0, jSize = data.m_entries.Length; j < jSize; ++j)
            {
                ObjectMenuEntryData entryData = data.m_entries[j];
                // Prefabs already collected before are skipped without any delay.
                if (Game.Instance.ObjectHasBeenCollectedBefore(entryData.m_prefabId))
                    continue;

                GameObject obj = PrefabManager.Instance.SpawnPrefab(entryData.GetPrefab(), pos);
                // Components are read only after two end-of-frame waits, so the spawned object's
                // scripts and parenting are set up first.
                yield return new WaitForEndOfFrame();       // Wait a frame for the mono behaviours to load

                // Second frame for parenting
                yield return new WaitForEndOfFrame();

                BaseWorldObject worldObj = obj.GetComponent<BaseWorldObject>();
                if (worldObj != null)
                {
                    if (worldObj.m_rigidbody == null)
                        obj.AddComponent<Rigidbody>();

                    // The object is made fully dynamic, with gravity and no constraints, so it
                    // falls from the hole.
                    worldObj.OnPlaced();
                    worldObj.m_rigidbody.useGravity = true;
                    worldObj.m_rigidbody.isKinematic = false;
                    worldObj.m_rigidbody.constraints = RigidbodyConstraints.None;
                }

                // Objects drop one per interval; with the default 0.214 seconds, ten missing
                // objects take a little over two seconds.
                yield return new WaitForSeconds(m_missingObjectSpawnTime);
            }
        }

        Game.Instance.CompleteObjectCollection();

        // Show proper ending
        yield return new WaitForSeconds(m_endOfGameTextDelay);

        UIManager.Instance.m_menuButton.ShowText(m_endOfGameText, false);
        // The text stays up for m_endOfGameTextShowTime seconds, 30 by default, and then the
        // delayed call hides it.
        LeanTween.delayedCall(m_endOfGameTextShowTime, delegate()
        {
            UIManager.Instance.m_menuButton.HideText();
        });
    }

    #region Save/Load

    public override string GenerateMetaData()
    {
        // This metadata is written only while a fly-around is in progress; otherwise the base
        // output is used.
        if (m_metaData.m_isDoingFlyAround)
            return JsonUtility.ToJson(m_metaData);
        else
            return base.GenerateMetaData();
    }

    public override void LoadMetaData(string metaDataString)
    {
        // Empty metadata leaves the default state with no fly-around.
        if (string.IsNullOrEmpty(metaDataString)) return;
        m_metaData = JsonUtility.FromJson<SkyHoleMetaData>(metaDataString);
    }

    public override void OnLoadComplete()
    {
        base.OnLoadComplete();

        BaseWorldObject rootObj;
        // Runs after loading so the object with the saved id can be found; a missing id or object
        // leaves the hole without a fly-around.
        if (m_metaData.m_isDoingFlyAround && BaseWorldObject.FindWithId(m_metaData.m_rootObjectId, out rootObj) && rootObj != null)
            StartFlyAround(rootObj);
    }

    #endregion
}
