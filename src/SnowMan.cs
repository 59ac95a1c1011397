/*
 * Starts as a snow mound held under external control and grows into a snowman once
 * m_snowGrowthData reports that enough gameplay resources have arrived through ReceiveResource.
 * After the grow animation finishes, OnGrowComplete releases control, shows a proximity bubble and
 * dispatches a completion event, and the grown snowman wanders, sometimes heading for an available
 * person outside sandbox mode. GetAvailableSnowMan lets other code claim a placed, grown snowman
 * that is not already externally controlled.
 */
using System.Collections.Generic;
using UnityEngine;
using System;

public class SnowMan : BaseGroundActor, IGameplayResourceReceiver
{
    public enum GrowthState
    {
        SnowMound = 0,
        SnowMan,
    }

    [Tooltip("Data for what the snowman needs in order to grow from a mound to a full snowman")]
    public GameplayResourceGrowthData m_snowGrowthData = null;

    [Tooltip("Transform of the bottom section of the snowman, used to determine if he mid movement animation")]
    public Transform m_bottom = null;

    [Tooltip("The current state of the snowman")]
    public GrowthState m_currentGrowthState = GrowthState.SnowMound;

    protected bool m_wanderTowardPerson = false;
    protected BasePerson m_wanderTargetPerson = null;

    [Tooltip("The probability that snowman will choose to follow person in story mode when picking a new wander activity")]
    public float m_wanderToPersonProbability = 0.5f;

    /// <summary>
    /// Returns the first matching snowman in the found list, or null when none is placed, grown and
    /// free of external control.
    /// </summary>
    public static SnowMan GetAvailableSnowMan()
    {
        List<SnowMan> snowMen = BaseWorldObject.FindWorldObjectsOfType<SnowMan>();
        for (int i = 0, iEnd = snowMen.Count; i < iEnd; ++i)
        {
            SnowMan sm = snowMen[i];
            if (!sm.IsBeingExternallyControlled &&
                sm.HasBeenPlaced &&
                sm.m_currentGrowthState == GrowthState.SnowMan)
            {
                return sm;
            }
        }

        return null;
    }

    protected override void Awake()
    {
        base.Awake();

        if (m_currentGrowthState == GrowthState.SnowMound)
        {
            // A mound is held under external control but stays manipulable by the player;
            // OnGrowComplete releases it.
            EnterExternalControlMode();
            m_canBeManipulated = true;
        }

        // Paired with Shutdown in OnDestroy.
        m_snowGrowthData.Init(this);
    }

    protected override void OnDestroy()
    {
        m_snowGrowthData.Shutdown();

        base.OnDestroy();
    }

    protected override void WanderAround()
    {
        // While following, the direction is re-aimed each call at the person's current position,
        // so the snowman tracks a moving target.
        if ((m_wanderTowardPerson) &&
            m_wanderTargetPerson != null)
        {
            Vector3 diff = m_wanderTargetPerson.transform.position - transform.position;

            m_wanderDirection = diff.normalized;
        }

        base.WanderAround();
    }

    protected override void OnPickNewWanderDirection()
    {
        // Following lasts only one wander period, since each new pick clears it; with the default
        // 0.5 probability about half the story-mode picks try to follow, and with no available
        // person the base choice is used.
        m_wanderTowardPerson = false;
        if (!Game.Instance.IsSandboxMode)
        {
            float rand = UnityEngine.Random.value;
            if (rand <= m_wanderToPersonProbability)
            {
                m_wanderTargetPerson = BasePerson.GetAvailablePerson();
                if (m_wanderTargetPerson != null)
                {
                    m_wanderTowardPerson = true;
                    m_wanderSpeed = 1.0f;
                    // Using the maximum wander time keeps the snowman following for the longest
                    // period.
                    m_wanderTimer = m_maxTimeBetweenWanderDirectionChange;
                    return;
                }
            }
        }

        base.OnPickNewWanderDirection();
    }

    public override void LookTowards(Vector3 dir, bool optInstant = false, Vector3 optUp = default(Vector3))
    {
        // While the bottom section is raised above 0.035 mid-hop, turning requests are ignored, so
        // the snowman only turns when its base is down.
        if (m_bottom.localPosition.y > 0.035)
        {
            return;
        }

        base.LookTowards(dir, optInstant, optUp);
    }

    protected override void Update()
    {
        // Unplaced snowmen and mounds have a kinematic rigidbody and skip the base update, so they
        // stay put.
        if (!m_hasBeenPlaced ||
            m_currentGrowthState == GrowthState.SnowMound)
        {
            m_rigidbody.isKinematic = true;
            return;
        }

        base.Update();
    }

    protected override void SetMovementFXEnabled(bool enabled)
    {
        base.SetMovementFXEnabled(enabled);

        // The "Hop" animator flag follows the movement effects on and off.
        m_animator.SetBool("Hop", enabled);
    }

    public void ReceiveResource(GameplayResourceType type, int amount)
    {
        if (m_currentGrowthState == GrowthState.SnowMound)
        {
            // A true result starts the "Cool" animation, followed by "Idle", with OnGrowComplete
            // as its callback; any other delivery plays "Snow". Resources received after growth
            // are ignored.
            if (m_snowGrowthData.IncrementResource(type, amount))
            {
                TriggerAnimation("Cool", "Idle", OnGrowComplete);
            }
            else
            {
                TriggerAnimation("Snow");
            }
        }
    }

    public void OnGrowComplete()
    {
        // The state changes first so Update and GetAvailableSnowMan treat the snowman as grown
        // once control is released.
        m_currentGrowthState = GrowthState.SnowMan;
        ExitExternalControlMode();

        ShowProximityTextBubble();

        GameplayEventManager.Dispatch(GameplayEventId.WorldObjectCompleted, this);
    }

    public void Melt()
    {
        // Only clears the "Cool" animator flag; the growth state stays SnowMan.
        m_animator.SetBool("Cool", false);
    }
}
