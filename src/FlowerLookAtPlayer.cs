using UnityEngine;

/// <summary>
/// A component that handles flower head moving to face the player. These are marked public
/// so that other objects can call the flower to look at them
/// </summary>
public class FlowerLookAtPlayer : MonoBehaviour
{
    [Tooltip("Transform controlling flower head, used to rotate to look at the player")]
    public Transform m_head;

    [Tooltip("Factor used to determine the min lerp speed to move the flower to face the player")]
    public float m_minLookLerpFactor = 1.0f;

    [Tooltip("Factor used to determine the max lerp speed to move the flower to face the player")]
    public float m_maxLookLerpFactor = 5.0f;

    [Tooltip("The world object this is part of")]
    public BaseWorldObject m_targetObject;

    protected Vector3 m_currentLookDir;
    protected float m_lookLerpFactor;

    // Awake is called when the script instance is being loaded
    protected void Awake()
    {
        if (m_targetObject == null)
            m_targetObject = GetComponent<BaseWorldObject>();

        // Each flower picks its speed once, so a group of flowers does not turn in lockstep.
        m_lookLerpFactor = Random.Range(m_minLookLerpFactor, m_maxLookLerpFactor);
    }

    // Update is called once per frame
    protected void Update()
    {
        // The flower stays still until its world object has been placed.
        if (!m_targetObject.HasBeenPlaced == true)
            return;

        // Calculate the look direction from this object in the last camera forward in parent's plane
        // https://docs.unity3d.com/ScriptReference/Vector3.ProjectOnPlane.html
        Vector3 lookDir = Vector3.ProjectOnPlane(-Camera.main.transform.forward, transform.up);

        // Make this direction relative to the local
        Vector3 localLookDir = transform.InverseTransformVector(lookDir).normalized;

        // Scales the look by the camera's elevation over the head. A camera straight along up
        // gives 0, level gives 1, and below clamps to 1.
        localLookDir *= Mathf.Clamp01(1.0f - Vector3.Dot(transform.up, (Camera.main.transform.position - m_head.position).normalized));

        // Apply the new look direction to the object and its animator
        m_currentLookDir = Vector3.Lerp(m_currentLookDir, localLookDir, Time.deltaTime * m_lookLerpFactor);
        m_targetObject.m_animator.SetFloat("Look X", m_currentLookDir.x);
        // The direction lies in the flower's horizontal plane, so local Z drives the Look Y
        // parameter.
        m_targetObject.m_animator.SetFloat("Look Y", m_currentLookDir.z);
    }
}
