/*
 * An asset that lists, for one category, which object menu entries can be spawned.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "ObjectBubbleSpawnOrderData", menuName = "ScriptableObjects/ObjectBubbleSpawnOrderData")]
public class ObjectBubbleSpawnOrderData : ScriptableObject
{
	public enum Category
	{
		Unassigned,
		DigPoint,
		Sprout,
		SunflowerSprout,
		Mushroom,
		UFO,
		Pyramid,
		SandyEngineCrater,
		IcyEngineCrater,
		PoopyEngineCrater,
		Tableset,
		Saucer,
		Cup,
		Toilet,
        House,
		LegendaryEngineCrater,
	};

	[Tooltip("The category that this data is for")]
	public Category m_category = Category.Unassigned;
	[Tooltip("The order of objects that should be spawned")]
	public ObjectMenuEntryData[] m_spawnOrder;

	/// <summary>
	/// Picks uniformly among all entries, because the integer Random.Range excludes its upper
	/// bound. The array needs at least one entry.
	/// </summary>
	public ObjectMenuEntryData GetRandomObjectMenuEntryData()
	{
		// spawn a random entry
		return m_spawnOrder[Random.Range(0, m_spawnOrder.Length)];
	}
}
