// Stand-in for TangoARPoseController (Google Tango Unity SDK, a phone AR service not available here): on the AR camera,
// moves its transform to the device pose each frame. The pose is the host's (TangoApplication.HostSetPose), already in
// Unity's world axes, so the SDK's frame-change matrices m_uwTss and m_dTuc are identity. Global namespace, as
// src/BaseWorldObject.cs names it without `using Tango;`. Disabled (enabled = false, as src/InEditorCameraPoseController
// does in the editor), it leaves the transform alone.
using UnityEngine;
using Tango;

public class TangoARPoseController : MonoBehaviour
{
    /// <summary>Unity world from Tango start-of-service frame (identity here).</summary>
    public Matrix4x4 m_uwTss = Matrix4x4.identity;
    /// <summary>Device frame from Unity camera frame (identity here).</summary>
    public Matrix4x4 m_dTuc = Matrix4x4.identity;
    /// <summary>Time (Time.time) of the last pose applied.</summary>
    public double m_poseTimestamp;
    public Vector3 m_tangoPosition = TangoApplication.kDefaultHostPosition;
    public Quaternion m_tangoRotation = Quaternion.identity;

    private void Start()
    {
        ApplyHostPose();
    }

    private void Update()
    {
        ApplyHostPose();
    }

    /// <summary>Takes the host's pose and moves the transform there.</summary>
    public void ApplyHostPose()
    {
        m_tangoPosition = TangoApplication.s_hostPosition;
        m_tangoRotation = TangoApplication.s_hostRotation;
        // This stamps the frame time rather than the pose's own timestamp, which the SDK uses.
        m_poseTimestamp = Time.time;
        transform.position = m_tangoPosition;
        transform.rotation = m_tangoRotation;
    }
}
