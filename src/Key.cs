/*
 * Binds itself to a nearby House when placed and unbinds when picked up. UnlockHouse and LockHouse
 * keep m_unlockedHouse in step with the house's own key reference through TakeKey and RemoveKey.
 * The bound house id, and the id of a person riding the dungeon, go into saved meta data. After
 * loading, OnLoadComplete rebinds the house and restarts the ride.
 */
using UnityEngine;
using System;

/// <summary>
/// World object that is able to unlock house world objects in place to enable the RPG adventure ride
/// </summary>
public class Key : BaseWorldObject
{
	[Serializable]
	public class KeyMetaData
	{
		[Tooltip("World object id of the house that has been unlocked")]
		public int m_unlockedHouseId;
		[Tooltip("World object id of the person that is doing the dungeon scenario")]
		public int m_adventurerId;
	}

	[Tooltip("The house that this key has unlocked")]
	public House m_unlockedHouse;
	[Tooltip("Radius in unity units used to detect if the key is close enough to unlock a house")]
	public float m_houseDetectionThreshold = 0.5f;
	[Tooltip("Additional meta data used to store key's state for saving and loading")]
	public KeyMetaData m_metaData = new KeyMetaData();

	public override bool CanModifySize(float deltaScale)
	{
		if (m_unlockedHouse != null)
		{
			return false;
		}

		return base.CanModifySize(deltaScale);
	}

	public override void OnPickedup()
	{
		base.OnPickedup();
		LockHouse();
	}

	public override void OnPlaced()
	{
		base.OnPlaced();
		House house;
		// Unlocks only once Game.Instance.GameStarted is true; keys restored from a save rebind in
		// OnLoadComplete.
		if (Game.Instance.GameStarted && CanUnlockHouse(out house))
		{
			UnlockHouse(house);
		}
	}

	public void UnlockHouse(House house)
	{
		m_unlockedHouse = house;
		m_metaData.m_unlockedHouseId = m_unlockedHouse.Id;
		house.TakeKey(this);
	}

	public void LockHouse()
	{
		// With no bound house, this only clears the saved id.
		if (m_unlockedHouse != null)
		{
			m_unlockedHouse.RemoveKey();
		}

		m_metaData.m_unlockedHouseId = 0;
		m_unlockedHouse = null;
	}

	/// <summary>
	/// Use this key size to find a compatible house that can be unlocked
	/// </summary>
	public bool CanUnlockHouse(out House house)
	{
		// Returns the first unlockable house from FindObjectsOfType whose bounds center is within
		// the key's extent magnitude plus the threshold. With an extents magnitude of 0.1 and a
		// threshold of 0.5, the centers must be at most 0.6 apart. On failure, the first house
		// found plays its attention animation.
		var keyBounds = GetBounds();
		var houses = FindObjectsOfType<House>();
		for (int i = 0, n = houses.Length; i < n; ++i)
		{
			house = houses[i];
			if (!house.CanBeUnlocked())
			{
				continue;
			}

			var houseBounds = house.GetBounds();
			var offsetBtwHouseKey = keyBounds.center - houseBounds.center;
			var distBetweenHouseKey = offsetBtwHouseKey.magnitude;
			
			// Check if distance is less than found key/house threshold pair
			if (distBetweenHouseKey > keyBounds.extents.magnitude + m_houseDetectionThreshold)
			{
				continue;
			}

			return true;
		}

		if (houses.Length > 0)
		{
			houses[0].StartGetAttentionAnimation();
		}

		house = null;
		return false;
	}

	#region meta data
	public override string GenerateMetaData()
	{
		// Key-specific JSON is written only while a house is bound.
		if (m_metaData.m_unlockedHouseId != 0)
		{
			return JsonUtility.ToJson(m_metaData);
		}

		return base.GenerateMetaData();
	}

	public override void LoadMetaData(string metaDataString)
	{
		if (string.IsNullOrEmpty(metaDataString))
		{
			return;
		}

		m_metaData = JsonUtility.FromJson<KeyMetaData>(metaDataString);
	}

	public override void OnLoadComplete()
	{
		base.OnLoadComplete();

		if (m_metaData.m_unlockedHouseId != 0)
		{
			BaseWorldObject worldObject;
			if (FindWithId(m_metaData.m_unlockedHouseId, out worldObject) && worldObject is House)
			{
				var house = worldObject as House;
				// Rebinding comes first, because the adventure dereferences the house's key
				// reference.
				UnlockHouse(house);

				if (m_metaData.m_adventurerId != 0)
				{
					BaseWorldObject adventurer;
					if (FindWithId(m_metaData.m_adventurerId, out adventurer) && adventurer is BasePerson)
					{
						house.StartAdventure(adventurer as BasePerson);
					}
				}
			}
		}
	}
	#endregion
}
