using UnityEngine;
using Tango;

/// <summary>
/// Disables the Tango AR pose controller and provides in-editor simulation of
/// the camera pose based on mouse and keyboard input.
/// </summary>
public class InEditorCameraPoseController : MonoBehaviour
{
    /// <summary>
    /// Number of units per second to move while holding WASD keys.
    /// </summary>
    [Tooltip("Number of units per second to move while holding WASD keys")]
    public float m_movementSpeed = 10.0f;

    /// <summary>
    /// Number of degrees per pixel per second to rotate the camera while holding and dragging the right mouse button.
    /// </summary>
    [Tooltip("Number of degrees per pixel per second to rotate the camera while holding and dragging the right mouse button")]
    public float m_lookSensitivitiy = 10.0f;

    /// <summary>
    /// Max x tilt angle in degrees.
    /// </summary>
    [Tooltip("Max x tilt angle in degrees")]
    public float m_maxTiltAngle = 85.0f;

    /// <summary>
    /// Whether or not to invert y axis when controlling tilt.
    /// </summary>
    [Tooltip("Whether or not to invert y axis when controlling tilt")]
    public bool m_invertCameraY = true;

    /// <summary>
    /// Whether or not to invert x axis when controlling pitch.
    /// </summary>
    [Tooltip("Whether or not to invert x axis when controlling pitch")]
    public bool m_invertCameraX = false;

    /// <summary>
    /// The Google Tango AR Pose Controller that will be disabled while this script is active.
    /// </summary>
    [Tooltip("The Google Tango AR Pose Controller that will be disabled while this script is active")]
    public TangoARPoseController m_arPoserController;

    protected Vector3 m_lastMousePos;
    protected float m_pitch;
    protected float m_yaw;
    
    /// <summary>
    /// At start make sure the AR poser is disabled in the editor and cache references.
    /// </summary>
    protected void Awake()
    {
        // Falls back to a pose controller on this object. One must exist, since it is used without
        // a null check.
        if (m_arPoserController == null) 
		{
			m_arPoserController = gameObject.GetComponent<TangoARPoseController>();
		}
		if (Application.isEditor)
		{
			m_arPoserController.enabled = false;
		}
		else
		{
			// On a device, disable this behavior.
			enabled = false;
		}

        // Seeds the last position so the first right-drag does not jump.
        m_lastMousePos = Input.mousePosition;
    }

    /// <summary>
    /// Apply input as updates to transform of the object.
    /// </summary>
    public void Update()
    {
        // Compute movement
        Vector3 movementDir = transform.forward * Input.GetAxis("Vertical") + transform.right * Input.GetAxis("Horizontal");

        // Direction follows the current camera facing.
        float speed = m_movementSpeed;
        if (Input.GetKey (KeyCode.LeftControl) || Input.GetKey (KeyCode.LeftShift)) 
		{
            // Example: 10 units per second becomes 50 while Ctrl or Shift is held.
            speed *= 5f;
        }

        // Normalized so diagonal movement is no faster. The position is written to the shared pose
        // controller and copied back to the transform below.
        TangoAccessor.Instance.TangoARPoseController.m_tangoPosition += movementDir.normalized * speed * Time.deltaTime;

        // Look using right mouse button
        if (Input.GetMouseButton(1))
        {

            Vector3 mouseDelta = Input.mousePosition - m_lastMousePos;
            // Example: sensitivity 10 at 60 fps turns a 6 pixel drag into 1 degree. The result
            // depends on frame time.
            mouseDelta *= m_lookSensitivitiy * Time.deltaTime;

            if (m_invertCameraY)
            {
                mouseDelta.y *= -1.0f;
            }

            if (m_invertCameraX)
            {
                mouseDelta.x *= -1.0f;
            }

            // Pitch is clamped to the tilt limit so the camera cannot flip over. Yaw is unbounded.
            m_pitch = Mathf.Clamp(m_pitch + mouseDelta.y, -m_maxTiltAngle, m_maxTiltAngle);
            m_yaw += mouseDelta.x;

            TangoAccessor.Instance.TangoARPoseController.m_tangoRotation = Quaternion.Euler(m_pitch, m_yaw, 0.0f);
        }

        // Updated even when the button is not held, so a new drag starts from a zero delta.
        m_lastMousePos = Input.mousePosition;

        // Apply combined input as updates to transform of the object
        Quaternion lastRotation = gameObject.transform.rotation;
        // The previous rotation was captured first, so the swapper gets the angle turned this
        // frame.
        gameObject.transform.position = TangoAccessor.Instance.TangoARPoseController.m_tangoPosition;
        gameObject.transform.rotation = TangoAccessor.Instance.TangoARPoseController.m_tangoRotation;

        UIManager.Instance.m_cameraSpaceOrientationSwapper.LerpToPose(gameObject.transform, Quaternion.Angle(lastRotation, gameObject.transform.rotation));
    }
}
