/*
 * Runs the victory sequence. Init clears saved world objects, switches to the win music and starts
 * HandleWin. After one second, HandleWin spawns a main prop parented to the camera, and after
 * three more it shows the win overlay. Meanwhile UpdateState spawns victory effects at random
 * spots, first after 2 seconds and then every 0.5 to 1 seconds.
 */
using UnityEngine;
using System.Collections;

public class ShooterWinState : BaseScenarioState
{
	public GameObject m_winPoopPrefab;
	public GameObject m_victoryVFX;
	public GameObject[] m_otherWinPoopPrefabs;
	public AudioEventData m_winAudioEventData;

	protected GameObject m_mainWinPoop;
	protected int m_numOtherPoop;
	public int m_maxOtherPoops = 30;
	protected float m_vfxSpawnTimer = 2f;

	public override void Init(ScenarioManager manager)
	{
		base.Init(manager);

		TangoWoorldSaveManager.Instance.ClearAllWorldObjects();

		if (m_winAudioEventData != null)
		{
			AudioManager.Instance.StopAllMusic();
			AudioManager.Instance.Play(m_winAudioEventData);
		}
		
		StartCoroutine(HandleWin());
	}
	
	public override BaseScenarioState UpdateState()
	{
		m_vfxSpawnTimer -= Time.deltaTime;
		if (m_vfxSpawnTimer <= 0f)
		{
			m_vfxSpawnTimer = Random.Range(0.5f, 1f);

			Vector3 pos = Utils.GetRandomPositionInWorldBounds(0.5f);
			Object.Instantiate(m_victoryVFX, pos, Quaternion.identity);

			// spawn random poop around map
			if (m_mainWinPoop != null && m_numOtherPoop < m_maxOtherPoops)
			{
				// Extra props spawn only once the main one exists, and they cycle through the
				// prefab array by index. With 3 prefabs, spawns 0 to 5 use prefabs 0,1,2,0,1,2.
				// They stop at m_maxOtherPoops.
				GameObject newPoop = PrefabManager.Instance.SpawnPrefab(m_otherWinPoopPrefabs[m_numOtherPoop % m_otherWinPoopPrefabs.Length], pos);
				BaseActor actor = newPoop.GetComponent<BaseActor>();
				actor.OnPlaced();
				actor.StartWandering();

				m_numOtherPoop++;
			}
		}

		return base.UpdateState();
	}

	public IEnumerator HandleWin()
	{
		yield return new WaitForSeconds(1f);

		Transform cam = UIManager.Instance.m_cameraSpaceOrientationSwapper.transform;

		// spawn poop in front of the camera
		m_mainWinPoop = PrefabManager.Instance.SpawnPrefab(m_winPoopPrefab, cam.position + cam.forward, cam.rotation);
		// Parenting to the camera transform makes the prop move with the view.
		m_mainWinPoop.transform.parent = cam;

		yield return new WaitForSeconds(3f);

		// show win overlay
		UIManager.Instance.m_shooterWinOverlay.ShowSelf();
	}
}
