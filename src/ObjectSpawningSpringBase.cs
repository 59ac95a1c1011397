/*
 * Scatters copies of a prefab around this spring when it is placed. Each copy goes where a ray
 * from the attached world object hits the default layer, and the copies appear one by one through
 * delayed coroutines. m_numSuccessfulSpawns keeps the number of hits, so a later OnPlaced only
 * tries the objects that are still missing.
 */
using UnityEngine;
using System.Collections;

public class ObjectSpawningSpringBase : SpringBase
{
	[Tooltip("Prefab of the objects to be spawned when this world object is placed")]
	public GameObject															m_objectPrefab;
	[Tooltip("Number of instance to spawn")]
	public int																	m_numObjectsToSpawn = 3;
	[Tooltip("Time in seconds between since object spawn")]
	public float																m_timeBetweenSpawns = 0.5f;
	[Tooltip("Min distance in unity units away to spawn objects")]
	public float																m_minSpawnRange = 0.1f;
	[Tooltip("Max distance in unity units away to spawn objects")]
	public float																m_maxSpawnRange = 0.3f;

	protected int															m_numSuccessfulSpawns = 0;

	override public void OnPlaced()
	{
		// Tries only the remainder. For example, with 3 wanted and 1 already spawned, 2 are
		// attempted.
		if(m_numObjectsToSpawn - m_numSuccessfulSpawns > 0)
		{
			Transform spring = this.transform.root;
			// spring.right goes in as forward and spring.forward as right. SpawnObjects only uses
			// them as the two axes of the circle's plane. It returns the previous count plus the
			// new hits, so the field holds a running total.
			m_numSuccessfulSpawns = SpawnObjects(spring.position, m_attachedWorldObj.transform.position, spring.right, spring.forward,
			                                     m_numObjectsToSpawn - m_numSuccessfulSpawns, m_minSpawnRange, m_maxSpawnRange, m_timeBetweenSpawns, m_numSuccessfulSpawns);
		}

		base.OnPlaced();
	}

	public int SpawnObjects(Vector3 target, Vector3 source, Vector3 forward, Vector3 right, int numToSpawn, float minRange, float maxRange, float timeBetweenSpawns, int numSuccess)
	{
		// Spreads the objects evenly from a random starting angle. With numToSpawn = 3 the step is
		// 2π/3 ≈ 2.09 rad, and the caller guarantees numToSpawn > 0.
		float maxTheta = Mathf.PI*2;
		float randomTheta = Random.value * maxTheta;
		float thetaStep = maxTheta / numToSpawn;
		// The delays grow with each object: 0.5, 1.0, 1.5 seconds for three objects at the default
		// spacing.
		float delay = timeBetweenSpawns;
		for(int i = 0; i < numToSpawn; ++i)
		{
			// Each object gets up to 50 attempts. If every ray misses, the object is skipped and
			// not counted.
			for(int k = 0; k < 50; ++k)
			{
				Vector2 randomPointOnCircle = new Vector2 (Mathf.Cos(randomTheta), Mathf.Sin (randomTheta));
				randomPointOnCircle = randomPointOnCircle * Random.Range(minRange, maxRange);
				// The test point lies on a ring around target, at a random radius between minRange
				// and maxRange.
				Vector3 testPoint = target + right * randomPointOnCircle.x + forward * randomPointOnCircle.y;

				Vector3 raycastDir = testPoint - source;

				RaycastHit hit;
				// The ray starts at source and passes through the test point with unlimited
				// length, so the hit can land beyond that point.
				Ray ray = new Ray(source, raycastDir);
				if(Physics.Raycast (ray, out hit, Mathf.Infinity, Utils.kDefaultLayerMask))
				{
					StartCoroutine(SpawnObj(m_objectPrefab, hit.point, hit.normal, delay));
					numSuccess++;
					break;
				}
				else
				{
					// After a miss the angle moves on by 0.1 rad. randomTheta is never reset, so
					// these nudges also shift the later objects.
					randomTheta += 0.1f;
				}
			}
			randomTheta += thetaStep;
			delay += timeBetweenSpawns;
		}
		return numSuccess;
	}

	/// <summary>
	/// Waits for the delay, spawns the prefab at the hit point, and calls OnPlaced on any
	/// BaseWorldObject so it initialises like a placed object.
	/// </summary>
	private IEnumerator SpawnObj(GameObject prefab, Vector3 position, Vector3 up, float delay = 0)
	{
		yield return new WaitForSeconds(delay);
		GameObject obj = PrefabManager.Instance.SpawnPrefab(prefab, position, true);
		obj.transform.rotation = Utils.GetOrientTowardCameraRotation(up);

		BaseWorldObject worldObj = obj.GetComponent<BaseWorldObject>();
		if (worldObj != null) 
		{
			worldObj.OnPlaced();
		}
	}
}
