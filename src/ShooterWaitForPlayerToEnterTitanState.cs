using UnityEngine;
using System.Collections;

public class ShooterWaitForPlayerToEnterTitanState : BaseScenarioState
{
	public GameObject m_hatchPrefab;
	public GameObject m_mechPrefab;
	public AudioEventData m_waitForPlayerAudioEvent;
	public AudioEventData m_playerEquipAudioEvent;
	public AudioEventData m_battleStartAudioEvent;

	protected Hatch m_hatch;
	protected Mech m_mech;

	public override void Init(ScenarioManager manager)
	{
		base.Init(manager);

		// cast down to find ground position to place the hatch
		RaycastHit hit;
		Ray ray = new Ray(Game.Instance.m_worldBounds.center, Vector3.down);
		// The hatch and mech are created only when the downward cast from the world bounds centre
		// hits.
		if (Physics.Raycast(ray, out hit, float.PositiveInfinity, Utils.kTerrainAndWorldBoundsLayerMask))
		{
			GameObject newHatch = Object.Instantiate(m_hatchPrefab, hit.point, Utils.GetOrientTowardCameraRotation(Vector3.up));
			m_hatch = newHatch.GetComponent<Hatch>();

			// instantiate mech and make it a child of the hatch
			GameObject newMech = Object.Instantiate(m_mechPrefab, m_hatch.m_hatchLift.position, m_hatch.m_hatchLift.rotation);
			m_mech = newMech.GetComponent<Mech>();

			// set parent of the new mech so it moves with the hatch
			newMech.transform.SetParent(m_hatch.m_hatchLift);

			// The hatch is given the mech as the object its lift carries.
			m_hatch.m_liftObject = m_mech;

			m_hatch.OnPlaced();
		}

		// play waiting for player music
		if (m_waitForPlayerAudioEvent != null)
		{
			AudioManager.Instance.StopAllMusic();
			AudioManager.Instance.Play(m_waitForPlayerAudioEvent);
		}

		GameplayEventManager.Register(GameplayEventId.PlayerMechStarted, OnPlayerMechStarted);
	}
	
	protected void OnPlayerMechStarted(object data)
	{
		// Unregistering at once means repeated PlayerMechStarted events start only one transition.
		GameplayEventManager.Unregister(GameplayEventId.PlayerMechStarted, OnPlayerMechStarted);
		
		StartCoroutine(HandleGameStartTransition());
	}
	
	public IEnumerator HandleGameStartTransition()
	{
		DamageTinter tinter = GameObject.FindObjectOfType<DamageTinter>();

		// fade out
		tinter.DoFade(Color.clear, Color.black, 0.5f);

		yield return new WaitForSeconds(0.6f);

		// flicker back to normal
		tinter.DoFlicker(Color.black, Color.clear, 0.1f, 2);

		yield return new WaitForSeconds(1f);

		// clean up level assets
		Object.Destroy(m_mech.gameObject);
		Object.Destroy(m_hatch.gameObject);

		// play equip sound
		if (m_playerEquipAudioEvent != null)
		{
			AudioManager.Instance.Play(m_playerEquipAudioEvent);
		}

		// This fades from black back to clear over one second after the cleanup.
		tinter.DoFade(Color.black, Color.clear, 1f);

		// equip cannon in hands
		UIManager.Instance.m_rightGrabButton.m_magicHand.EquipSelf(null);

		// The hands equip 0.1 seconds apart, and the battle music starts 1.5 seconds after the
		// second.
		yield return new WaitForSeconds(0.1f);

		UIManager.Instance.m_leftGrabButton.m_magicHand.EquipSelf(null);

		yield return new WaitForSeconds(1.5f);

		if (m_battleStartAudioEvent != null)
		{
			AudioManager.Instance.StopAllMusic();
			AudioManager.Instance.Play(m_battleStartAudioEvent);
		}

		Complete(null);
	}

	public override void OnStateEnd()
	{
		base.OnStateEnd();

		// This also unregisters here for when the state ends before the event arrives.
		GameplayEventManager.Unregister(GameplayEventId.PlayerMechStarted, OnPlayerMechStarted);
	}
}
