using UnityEngine;

public class SeesawPivot : BaseWorldObject
{
    private void LateUpdate()
    {
        // Keep it in place
        m_rigidbody.velocity = Vector3.zero;
        transform.localPosition = Vector3.zero;

        // Only take in rotation for z axis
        Vector3 localEuler = transform.localEulerAngles;
        transform.localRotation = Quaternion.Euler(0f, 0f, localEuler.z);

        // Adjust rotation if the player attempts to walk on it
        if (Vector3.Dot(transform.up, transform.parent.up) < 0f)
        {
            // A negative dot means the pivot has flipped upside down relative to its parent, so it
            // is turned back upright.
            transform.up *= -1f;
        }
    }
}
