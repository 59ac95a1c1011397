using UnityEngine;

/// <summary>
/// Positions the targeting indicator on the surface under a screen point, or floating in front of
/// the camera when nothing is hit.
/// </summary>
public class TargetingIndicator : MonoBehaviour
{
    //================
    // public members
    //================
    [Tooltip("The default display to show in the world")]
    public GameObject m_defaultIndicator;
    [Tooltip("The current world object under the indicator")]
    public BaseWorldObject m_objectUnderIndicator;

    protected bool m_targetingIndicatorIsFloating;		// if the targeting indicator is floating in the air

    [Tooltip("How close the camera must be to a surface for the indicator to spin at max speed")]
    public float m_minRotationDistance = 0.5f;
    [Tooltip("How far the camera must be from a surface for the indicator to spin at min speed")]
    public float m_maxRotationDistance = 4f;
    [Tooltip("The min speed in degrees per second the indicator will spin at")]
    public float m_minIndicatorRotationSpeed = 90f;
    [Tooltip("The max speed in degrees per second the indicator will spin at")]
    public float m_maxIndicatorRotationSpeed = 360f;

    //================
    // properties
    //================
    public bool TargetingIndicatorIsFloating { get { return m_targetingIndicatorIsFloating; } }

    //================
    // member methods
    //================
    public void UpdateTargetingIndicator(Vector2 screenPos)
    {
        // always start out null and only set if we hit something
        m_objectUnderIndicator = null;

        // update euler angles manually for constant spin
        Vector3 euler = m_defaultIndicator.transform.localEulerAngles;

        Ray ray = Camera.main.ScreenPointToRay(screenPos);
        Transform camTransform = Camera.main.transform;

        RaycastHit hit;
        if (FindSurface(ray, out hit))
        {
            // targeting indicator is on a surface, position on the surface
            m_targetingIndicatorIsFloating = false;
            // Raised 0.01 along the normal so the indicator does not clip into the surface.
            transform.position = hit.point + hit.normal * 0.01f;	// offset from plane just slightly so it doesn't clip it

            // set the indicator's forward to something in the plane of the normal, and preferably "up"
            Vector3 projectedForward = Vector3.ProjectOnPlane(camTransform.up, hit.normal).normalized;
            transform.rotation = Quaternion.LookRotation(projectedForward, hit.normal);

            // get the object hit
            BaseWorldObject worldObj = hit.collider.GetComponentInParent<BaseWorldObject>();

            // determine rotation speed based on distance from the camera
            float rotationSpeed = m_minIndicatorRotationSpeed;
            // With 0.5..4 distance and 90..360 speed: a hit at 0.5 gives 360°/s, at 2.25 gives
            // 225°/s, and at 4 or more gives 90°/s. Requires max distance > min distance.
            float t = 1f - Mathf.Clamp01(((hit.distance - m_minRotationDistance) / (m_maxRotationDistance - m_minRotationDistance)));
            rotationSpeed += t * (m_maxIndicatorRotationSpeed - m_minIndicatorRotationSpeed);
            euler.y += rotationSpeed * Time.deltaTime;

            // validity for placement
            m_objectUnderIndicator = worldObj;
        }
        else
        {
            // targeting indicator is floating in the air, position it in front of where the camera is pointed
            transform.position = ray.GetPoint(2f);
            // The indicator's up faces back toward the camera, as the surface normal does when on
            // a surface.
            transform.rotation = Quaternion.LookRotation(camTransform.up, -camTransform.forward);
            m_targetingIndicatorIsFloating = true;
        }

        // Both branches report the final position here.
        Game.Instance.UpdateWorldBoundsTargetingPos(transform.position);
        TangoAccessor.Instance.TangoDynamicMesh.UpdateTargetingPositionPoint(transform.position);

        // restore euler angles after changes
        m_defaultIndicator.transform.localEulerAngles = euler;
    }


    public bool FindSurface(Ray ray, out RaycastHit hit)
    {
        if (Game.Instance.m_currentGameMode == Game.GameMode.Shooter)
        {
            // Shooter mode casts a 0.05-radius sphere instead of a thin ray, with the same mask
            // and unlimited range.
            return Physics.SphereCast(ray, 0.05f, out hit, float.MaxValue, Utils.kAllButWaterLayerMask);
        }
        
        return Physics.Raycast(ray, out hit, float.MaxValue, Utils.kAllButWaterLayerMask);
    }
}
