using UnityEngine;

/// <summary>
/// Spin object button to test Spin class
/// </summary>
public class SpinForeverButton : BaseButton
{
    protected Spin m_heldSpinScript;

    /// <summary>
    /// Triggers on tap
    /// </summary>
    /// <param name="inputPos"></param>
    public override void OnTap(Vector3 inputPos)
    {
        base.OnTap(inputPos);

        AttachSpinScript();
    }

    /// <summary>
    /// Attaches a spin script if possible to feedback target, if not it removes the existing spin component
    /// </summary>
    /// <returns></returns>
    public Spin AttachSpinScript()
    {
        Spin returnSpin = null;

        RaycastHit hit;
        // The ray starts at the main camera and points forward. Camera.main must exist.
        Ray ray = new Ray(Camera.main.transform.position, Camera.main.transform.forward);

        if (Physics.Raycast(ray, out hit,float.MaxValue))
        {
            BaseWorldObject foundBase = hit.collider.GetComponentInParent<BaseWorldObject>();
            if (foundBase != null)
            {
                if (foundBase.m_canBeManipulated)
                {
                    // Only manipulable objects are affected. An existing Spin is looked up on the
                    // BaseWorldObject's own GameObject only.
                    returnSpin = foundBase.GetComponent<Spin>();
                    if (returnSpin == null)
                    {
                        returnSpin = foundBase.gameObject.AddComponent<Spin>();
                    }
                    else
                    {
                        // Acts as a toggle: an existing Spin is removed and null is returned.
                        Destroy(returnSpin);
                        returnSpin = null;
                    }
                }
            }
        }

        return returnSpin;
    }

    public override void OnHoldStart(Vector3 inputPos)
    {
        base.OnHoldStart(inputPos);

        // Holding on an object that already spins removes the spin and stores null, so the release
        // then does nothing.
        m_heldSpinScript = AttachSpinScript();
    }

    public override void OnHoldEnd(Vector3 inputPos)
    {
        base.OnHoldEnd(inputPos);

        // remove last spin on release so it's does not consume performance until needed again
        if (m_heldSpinScript != null)
        {
            // A spin added by a hold lasts only until release.
            Destroy(m_heldSpinScript);
        }

        m_heldSpinScript = null;
    }
}
