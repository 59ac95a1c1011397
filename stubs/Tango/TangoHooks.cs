// Stand-in support for the Google Tango Unity SDK (a phone AR service, not available here): registers the Tango frame
// step with the engine loop. Each frame, after the scripts' Update: the pose history is noted, every active
// TangoApplication runs (late connect callbacks, pose callbacks), then every active TangoDynamicMesh grows while some
// connected TangoApplication has 3D reconstruction on. EngineLoop.Reset puts the host's pose, room and localize delay
// back to their defaults and clears the pose history.
using UnityEngine;
using Tango;

internal static class TangoHooks
{
    [System.Runtime.CompilerServices.ModuleInitializer]
    internal static void Register()
    {
        EngineLoop.AddUpdateHook(Step);
        EngineLoop.AddResetHook(Reset);
    }

    internal static void Step(float deltaTime)
    {
        PoseProvider.HostRecordPose(Time.time, TangoApplication.s_hostPosition, TangoApplication.s_hostRotation);

        bool reconstructing = false;
        TangoApplication[] applications = Object.FindObjectsOfType<TangoApplication>();
        for (int i = 0; i < applications.Length; i++)
        {
            if (applications[i] == null || !applications[i].enabled)
            {
                continue;
            }
            try
            {
                applications[i].HostUpdate(deltaTime);
            }
            catch (System.Exception e)
            {
                Debug.LogException(e);
            }
            if (applications[i] != null && applications[i].IsServiceConnected && applications[i].m_3DReconstructionEnabled)
            {
                reconstructing = true;
            }
        }
        if (!reconstructing)
        {
            return;
        }

        Vector3 viewer = TangoApplication.s_hostPosition;
        Camera camera = Camera.main;
        if (camera != null)
        {
            viewer = camera.transform.position;
        }
        TangoDynamicMesh[] meshes = Object.FindObjectsOfType<TangoDynamicMesh>();
        for (int i = 0; i < meshes.Length; i++)
        {
            if (meshes[i] != null && meshes[i].enabled)
            {
                meshes[i].HostGrow(viewer);
            }
        }
    }

    internal static void Reset()
    {
        TangoApplication.HostReset();
        TangoDynamicMesh.HostReset();
        PoseProvider.HostClearHistory();
    }
}
