using UnityEngine;

/// <summary>
/// A script to simulate a billboard that always rotates to face the primary camera
/// </summary>

public class BillBoard : MonoBehaviour
{
    [Tooltip("Whether or not to maintain the local up relative to its parent object")]
    public bool m_keepLocalUp;

    // Update called after regular Update
    private void LateUpdate()
    {
        if (m_keepLocalUp)
        {
            // World up is the fallback, so a billboard with no parent stays level with world up
            // instead of a parent's up.
            Vector3 parentUp = Vector3.up;

            // Get the local's up relative the parent object's perspective
            if (transform.parent != null)
                parentUp = transform.parent.TransformVector(parentUp);

            // Billboard to the camera but only operate in the X-Z plane according to parent's up
            transform.rotation = Quaternion.LookRotation(Camera.main.transform.forward, Vector3.ProjectOnPlane(parentUp, Camera.main.transform.forward));
        }
        else
        {
            // Copies the swapper's world rotation outright, so the billboard turns with that
            // object and ignores its own parent.
            transform.rotation = UIManager.Instance.m_cameraSpaceOrientationSwapper.transform.rotation;
        }
    }
}
