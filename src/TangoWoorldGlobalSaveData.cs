using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Holds only a List&lt;int&gt;, which the save binder accepts as a list of primitives.
/// </summary>
[System.Serializable]
public class TangoWoorldGlobalSaveData {
	/// <summary>
	/// This is used to store prefabIds of objects that have been collected over sessions (other than the ones in your inventory)
	/// </summary>
	public List<int> m_collectedObjects = new List<int>();

}
