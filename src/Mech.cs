using UnityEngine;

/// <summary>
/// The Titan mech of shooter mode, raised by the hatch. The player enters it with a tap once it stands in the world,
/// which starts the battle (PlayerMechStarted, sent once).
/// </summary>
public class Mech : BaseWorldObject
{
    protected bool m_isEntered;

    /// <summary>
    /// Entering the mech: sends PlayerMechStarted the first time it is tapped after it was placed.
    /// </summary>
    public override void OnTap(Vector3 inputPos)
    {
        if (m_isEntered || !m_hasBeenPlaced)
        {
            return;
        }

        m_isEntered = true;
        GameplayEventManager.Dispatch(GameplayEventId.PlayerMechStarted, this);
    }
}
