using UnityEngine;

/// <summary>
/// Character of the shooter intro: floats after a target (the player's device, then the portal) at an offset,
/// talks through its own text bubble, and is finally sucked into the portal.
/// </summary>
public class Kidnapper : BaseFloatingActor
{
    [Tooltip("Text bubble the kidnapper talks through")]
    public TextBubble m_textBubble;

    protected Transform m_followTarget;
    protected Vector3 m_followOffset;

    /// <summary>
    /// Point the kidnapper is currently flying to.
    /// </summary>
    public Vector3 DesiredPos { get { return m_desiredPos; } }

    /// <summary>
    /// Follows the target, staying at the offset given in the target's own axes.
    /// </summary>
    public void FollowTarget(Transform target, Vector3 offset)
    {
        m_followTarget = target;
        m_followOffset = offset;
        UpdateFollowPoint();
    }

    /// <summary>
    /// Flies right into the target's position.
    /// </summary>
    public void FollowTarget(Transform target)
    {
        FollowTarget(target, Vector3.zero);
    }

    protected override void Update()
    {
        if (m_followTarget != null && m_hasBeenPlaced)
        {
            UpdateFollowPoint();
        }

        base.Update();
    }

    /// <summary>
    /// Moves the desired point to the offset from the followed target.
    /// </summary>
    protected void UpdateFollowPoint()
    {
        if (m_followTarget == null)
        {
            return;
        }

        SetDesiredPos(m_followTarget.position + m_followTarget.rotation * m_followOffset, Vector3.up, MovementMode.Default);
    }
}
