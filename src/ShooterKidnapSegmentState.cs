/*
 * Runs a scripted kidnapper sequence as a single coroutine started from Init, after optionally
 * replacing the music with the intro audio. The kidnapper spawns beside the camera, follows it and
 * shows its text bubble. It then moves to a portal placed on the wall ahead, or 2 m in front of
 * the camera. Once the player looks at the open portal, the kidnapper is absorbed, the portal
 * closes, both objects are destroyed and the state completes.
 */
using System;
using UnityEngine;
using System.Collections;

public class ShooterKidnapSegmentState : BaseScenarioState
{
  public GameObject m_kidnapperPrefab = null;
  public GameObject m_portalPrefab = null;
  public AudioEventData m_shooterIntroAudioEvent = null;
  
  public override void Init(ScenarioManager manager)
  {
    base.Init(manager);

    if (m_shooterIntroAudioEvent != null)
    {
      AudioManager.Instance.StopAllMusic();
      AudioManager.Instance.Play(m_shooterIntroAudioEvent);
    }

    StartCoroutine(HandleSegment());
  }

  public IEnumerator HandleSegment ()
  {
    // Spawn kidnapper
    Vector3 spawnPos = Camera.main.transform.position + Camera.main.transform.right + Vector3.up;
    // The spawn point is 1 m along the camera's right axis and 1 m up in world space.
    GameObject kidnapperObj = PrefabManager.Instance.SpawnPrefab(m_kidnapperPrefab, spawnPos, true);

    Kidnapper kidnapper = kidnapperObj.GetComponent<Kidnapper>();
    kidnapper.OnPlaced();
    kidnapper.FollowTarget(Camera.main.transform, new Vector3(0f, 0.1f, 0.75f));

    // Polls every frame until the kidnapper is within 0.2 m of its follow position. There is no
    // timeout, so the segment waits as long as this takes.
    while (Vector3.Distance(kidnapper.transform.position, kidnapper.DesiredPos) > 0.2f)
    {
      yield return new WaitForEndOfFrame();
    }

    kidnapper.m_textBubble.Show();

    yield return new WaitForSeconds(2f);

    // Spawn the portal
    Vector3 forward = Vector3.ProjectOnPlane(Camera.main.transform.forward, Vector3.up);
    forward.Normalize();
    Ray ray = new Ray(Camera.main.transform.position, forward);

    RaycastHit hit;
    GameObject portalObj;
    if (Physics.SphereCast(ray, 0.05f, out hit, float.PositiveInfinity, Utils.kTerrainAndWorldBoundsLayerMask))
    {
      // Spawn portal on wall, facing up pointing towards camera forward direction
      portalObj = PrefabManager.Instance.SpawnPrefab(m_portalPrefab, hit.point, true);
      // The hit normal's vertical part is dropped, so the portal's up axis points horizontally out
      // of the wall.
      portalObj.transform.up = Vector3.ProjectOnPlane(hit.normal, Vector3.up);
    }
    else
    {
      // Spawn portal in the air
      portalObj = PrefabManager.Instance.SpawnPrefab(m_portalPrefab, ray.GetPoint(2f), true);
      portalObj.transform.up = -forward;
    }

    Portal portal = portalObj.GetComponent<Portal>();
    kidnapper.FollowTarget(portal.transform, new Vector3(0f, 0.5f, 0f));

    // A looser 0.5 m tolerance applies here before the portal opens.
    while (Vector3.Distance(kidnapper.transform.position, kidnapper.DesiredPos) > 0.5f)
    {
      yield return new WaitForEndOfFrame();
    }

    yield return new WaitForSeconds(1f);

    // Open the portal
    portal.Open();

    // Wait until player is looking at the portal
    while (Vector3.Dot(Camera.main.transform.forward, (portal.transform.position - Camera.main.transform.position).normalized) < 0.7f)
    {
      yield return new WaitForEndOfFrame();
    }

    // Reached once the camera forward is within about 46 degrees of the portal direction, a dot
    // product of at least 0.7. The kidnapper then follows the portal itself with no offset.
    kidnapper.FollowTarget(portal.transform);

    yield return new WaitForSeconds(2f);

    // Suck out the kidnapper
    kidnapper.OnPickedup();
    // The absorb takes 1 s, which matches the wait before the portal closes.
    portal.AbsorbTarget(kidnapper.transform, 1f);

    yield return new WaitForSeconds(1f);

    // Close portal
    portal.Close();

    yield return new WaitForSeconds(1f);

    // Remove kidnapper and portal
    Destroy(kidnapperObj);
    Destroy(portalObj);

    // Completion happens only here, so the base completion delay counts from the end of the whole
    // sequence.
    Complete();
  }
}
