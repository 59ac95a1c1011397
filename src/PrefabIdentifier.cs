using UnityEngine;

/// <summary>
/// Each prefab needs this component in order to be added to PrefabManager
/// </summary>
public class PrefabIdentifier : MonoBehaviour {

	[Tooltip("A unique id for this prefab, should be generated using the InitFromName context menu item")]
	public int m_prefabId = 0;

	public GameObject GetPrefab() {
		GameObject prefabToReturn;
		// On a miss this logs and returns null; PrefabManager.Instance must already be set.
		if (!PrefabManager.Instance.TryGetPrefab (m_prefabId, out prefabToReturn)) {
			Debug.LogErrorFormat ("Prefab not registered or prefabId not set - {0}", m_prefabId);
		}
		return prefabToReturn;
	}

	/// <summary>
	/// This allows us to generate a per save hash id based off of the prefabs name to ensure the same object
	/// maps correctly between binaries without the need of manual id entry
	/// </summary>
	[ContextMenu("Init From Name")]
	public virtual void InitFromName() {
		// A name always hashes to the same id, so ids match across builds; two prefabs with one
		// name share an id.
		m_prefabId = Animator.StringToHash (gameObject.name);
	}

}
