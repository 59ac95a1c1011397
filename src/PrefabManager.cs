using UnityEngine;
using System.Collections.Generic;
using static Game;

/// <summary>
/// This class reads in prefabs off a local resource path
/// and initializes them into its library in order to be spawned in dynamically via saved prefabIds
/// </summary>
public class PrefabManager : MonoBehaviour {
	private static PrefabManager sInstance = null;
	[Tooltip("Local path from the unity resource folder to populate the prefab library from, will recursively look through all folders start from this path")]
	public string m_prefabResourcePath;

	[Tooltip("Generic VFX prefab to use when spawning an object using this prefab manager")]
	public GameObject m_defaultSpawnVFXPrefab = null;
	private Dictionary<int,GameObject> m_prefabLibrary = new Dictionary<int, GameObject> ();

	public static PrefabManager Instance {
		get { return sInstance; }
	}

	public void Awake() {
		// The last PrefabManager to wake becomes Instance; it stays null until one has woken.
		sInstance = this;
		LoadPrefabLibrary (m_prefabResourcePath);
	}

	public void LoadPrefabLibrary(string resourcePath) {
		// Reloading replaces the whole library rather than merging.
		m_prefabLibrary.Clear ();
		var prefabs = Resources.LoadAll<PrefabIdentifier> (resourcePath);

		int count = prefabs.Length;
		for (int i = 0; i < count; ++i) {
			// On a duplicate id the first loaded prefab wins and later ones are logged and
			// skipped, so unset ids of 0 register only once.
			if (m_prefabLibrary.ContainsKey (prefabs [i].m_prefabId)) {
				Debug.LogErrorFormat ("DuplicateKey found - {0},{1}", prefabs [i].name, prefabs [i].m_prefabId);
				continue;
			}
			m_prefabLibrary.Add(prefabs [i].m_prefabId, prefabs [i].gameObject);
		}
	}

	public bool TryGetPrefab(int prefabId, out GameObject oPrefab) {
		return m_prefabLibrary.TryGetValue (prefabId, out oPrefab);
	}

	public GameObject SpawnPrefab(int prefabId, Vector3 position) {
		return SpawnPrefab (prefabId, position, Quaternion.identity);
	}

	/// <summary>
	/// Loads a prefab from the library by its id and spawns it in the game world
	/// </summary>
	public GameObject SpawnPrefab(int prefabId, Vector3 position, Quaternion rotation) {
		GameObject prefab;
		// A registered prefab that has since been destroyed counts as missing; this returns null
		// without logging.
		if (m_prefabLibrary.TryGetValue (prefabId, out prefab) && prefab != null) {
			// Spawns by id always play the spawn audio.
			return SpawnPrefab (prefab, position, rotation, true);
		}	
		return null;
	}

	public GameObject SpawnPrefab(GameObject prefab, Vector3 position, bool optPlaySpawnAudio = true) {
		return SpawnPrefab (prefab, position, Quaternion.identity, optPlaySpawnAudio);
	}


	/// <summary>
	/// Spawns a prefab in the scene and triggers VFX or sounds related to its auido and VFX ObjectMenuEntryData
	/// </summary>
	public GameObject SpawnPrefab(GameObject prefab, Vector3 position, Quaternion rotation, bool optPlaySpawnAudio = true) {
		if (prefab == null) {
			Debug.LogError ("No prefab provided");
			return null;
		}

		GameObject instance = GameObject.Instantiate (prefab, position, rotation);
		ObjectMenuEntryData prefabData = instance.GetComponent<ObjectMenuEntryData> ();
		// A per-prefab spawn VFX replaces the default one; the default plays only when none is
		// set.
		if (prefabData != null && prefabData.m_spawnVFXPrefab != null) {
			GameObject.Instantiate (prefabData.m_spawnVFXPrefab, instance.transform.position, instance.transform.rotation);
		} else {
			DoDefaultSpawnVFX (instance.transform.position, instance.transform.rotation);
		}

		if (optPlaySpawnAudio && prefabData != null && prefabData.m_spawnAudioEventData != null) {
			AudioManager.Instance.Play (prefabData.m_spawnAudioEventData, instance, true, -1);
		}

		// The spawn event is dispatched only after VFX and audio have started, and only for world
		// objects.
		BaseWorldObject worldObj = instance.GetComponent<BaseWorldObject> ();
		if (worldObj != null) {
			GameplayEventManager.Dispatch (GameplayEventId.WorldObjectSpawned, worldObj);
		}

		return instance;
	}

	public void DoDefaultSpawnVFX(Vector3 pos, Quaternion rotation) {
		if (m_defaultSpawnVFXPrefab != null) {
			GameObject.Instantiate (m_defaultSpawnVFXPrefab, pos, rotation);
		}
	}


}
