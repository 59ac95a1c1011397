/*
 * Scales a shield model up to unit size over 0.1 seconds when the button is tapped or a hold
 * finishes its animation, and scales it back to its starting size on tap reset or hold end. The
 * state goes into a static flag that ShooterButton checks before firing.
 */
using UnityEngine;

public class ShieldButton : BaseEquipmentActionButton
{
    public GameObject m_shieldModel;
    public GameObject m_shieldCollider;
    protected Vector3 m_originalShieldSize; 

    /// <summary>
    /// Static, so every ShieldButton shares it; ShooterButton reads it to ignore taps and holds
    /// while the shield is up.
    /// </summary>
    public static bool s_isShielded = false;

    protected void Awake()
    {
        m_originalShieldSize = m_shieldModel.transform.localScale;
    }

    protected void SetShieldState(bool isShielded)
    {
        s_isShielded = isShielded;

        if( isShielded )
        {
            LeanTween.scale(m_shieldModel, Vector3.one, 0.1f).setEaseInOutSine();
        }
        else
        {
            LeanTween.scale(m_shieldModel, m_originalShieldSize, 0.1f).setEaseInOutSine();

        }
    }

    /// <summary>
    /// A tap while already shielded is ignored, so the base tap handling does not restart.
    /// </summary>
    public override void OnTap( Vector3 inputPos )
    {
        if( s_isShielded )
        {
            return;
        }

        base.OnTap(inputPos);

        SetShieldState( true );
    }

    /// <summary>
    /// Overridable function to allow button to display custom feedback when it is tapped and released
    /// </summary>
    protected override void OnTapReset()
    {
        base.OnTapReset();

        SetShieldState( false );
    }

    protected override void OnHoldAnimationComplete()
    {
        base.OnHoldAnimationComplete();

        SetShieldState( true );
    }

    public override void EndHoldAnimation()
    {
        base.EndHoldAnimation();

        SetShieldState( false );
    }

    public override bool ShouldBypassTapTimer()
    {
        return true;
    }
}
