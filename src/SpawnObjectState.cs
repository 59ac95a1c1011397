/*
 * Has an available person walk toward an offset and then drops a prefab on the ground in front of
 * them. Update retries finding the person each frame and acts only while that person has no parent
 * transform; the first such frame finds the house and starts the walk. Once the person stops or
 * m_movementTimeout runs out, a downward ray places the object, and the state completes only if
 * that ray hits.
 */
using UnityEngine;

/**
 * Scenario State - Spawn an object near a person 
 */
public class SpawnObjectState : BaseScenarioState
{
	[Tooltip("World object id to assign to the spawned object, this should be a negative number to prevent id overlapping")]
	public int m_objectIdOverride = 0;

	[Tooltip("Prefab of the world object to spawn")]
	public GameObject m_objectToSpawnPrefab;

	[Tooltip("Positional offset to spawn the object in the house's local space, relative to the person, this also determines where person should move to before spawning the object")]
	public Vector3 m_objectSpawnOffset = Vector3.zero;

	[Tooltip("Max time spent moving towards the spawn offset before force spawning the object near person")]
	public float m_movementTimeout = 5f;

	private BasePerson m_person;
	private House m_house;

	public override void Init(ScenarioManager manager)
	{
		base.Init(manager);

		m_person = BasePerson.GetAvailablePerson();
	}

	public void Update()
	{
		if (m_completed)
		{
			return;
		}
		
		if (m_person == null)
		{
			m_person = BasePerson.GetAvailablePerson();
		}
		
		if (m_person != null && m_person && m_person.transform.parent == null)
		{
			// interact with person before spawning the object
			if (m_house == null)
			{
				// m_house also marks that the walk has already been issued, so InteractWith runs
				// only once.
				m_house = GameObject.FindObjectOfType<House>();

				// starting position of object in house
				Vector3 spawnOffset = m_house.transform.TransformVector(m_objectSpawnOffset);

				// person moves towards object position
				m_person.InteractWith(m_person.transform.position + spawnOffset);
			}
			
			// The timeout counts down only on frames where the person is unparented.
			m_movementTimeout -= Time.deltaTime;
			
			if (m_person.CurrentMovementMode == BasePerson.MovementMode.Stopped || 
			    m_movementTimeout <= 0f)
			{
				RaycastHit hit;
				// The ray starts 0.2 units ahead of the centre of the person's bounds and points
				// along their negative up axis, so the object lands just in front of them.
				Ray ray = new Ray(m_person.GetBounds().center + m_person.transform.forward * 0.2f, -m_person.transform.up);
				if (Physics.Raycast(ray, out hit, float.PositiveInfinity, Utils.kAllButWaterLayerMask))
				{
					GameObject newObj = PrefabManager.Instance.SpawnPrefab(m_objectToSpawnPrefab, hit.point, Utils.GetOrientTowardCameraRotation(hit.normal));
					BaseWorldObject objComponent = newObj.GetComponent<BaseWorldObject>();
					if (objComponent != null)
					{
						objComponent.OnPlaced();

						// Only negative overrides are assigned. The default 0, or any positive
						// value, leaves the object's own id.
						if (m_objectIdOverride < 0)
						{
							BaseWorldObject.AssignId(objComponent, m_objectIdOverride);
						}

						DigPoint spawnedObjectData = objComponent as DigPoint;
						if (spawnedObjectData != null)
						{
							spawnedObjectData.m_lifeTime = 0f;
						}
					}

					Complete(null);
				}
			}
		}
	}
}
