// Stand-in for Everyplay (Everyplay gameplay-recording SDK, a discontinued service, not available here): the members
// src/GameplayRecorder.cs calls. It cannot record: IsSupported, IsRecordingSupported, IsReadyForRecording, IsRecording,
// IsPaused and FaceCamIsRecordingPermissionGranted answer false; every other action does nothing and raises no event (no
// callback claims a recording that did not happen). Show has no screen to show: it reports at once that its screen closed.
using UnityEngine;

public class Everyplay : MonoBehaviour
{
    public delegate void ReadyForRecordingDelegate(bool enabled);
    public delegate void FaceCamPermissionDelegate(bool granted);
    public delegate void FaceCamSessionStartedDelegate();
    public delegate void RecordingStartedDelegate();
    public delegate void RecordingStoppedDelegate();
    public delegate void ThumbnailTextureReadyDelegate(Texture2D texture, bool portrait);
    public delegate void WasClosedDelegate();

    public static event ReadyForRecordingDelegate ReadyForRecording;
    public static event FaceCamPermissionDelegate FaceCamRecordingPermission;
    public static event FaceCamSessionStartedDelegate FaceCamSessionStarted;
    public static event RecordingStartedDelegate RecordingStarted;
    public static event RecordingStoppedDelegate RecordingStopped;
    public static event ThumbnailTextureReadyDelegate ThumbnailTextureReady;
    public static event WasClosedDelegate WasClosed;

    public static void Initialize() { }

    /// <summary>
    /// Everyplay answers true on devices it supports; this stub never does.
    /// </summary>
    public static bool IsSupported() { return false; }

    public static bool IsRecordingSupported() { return false; }

    public static bool IsReadyForRecording() { return false; }

    public static bool IsRecording() { return false; }

    public static bool IsPaused() { return false; }

    public static void StartRecording() { }

    public static void StopRecording() { }

    public static void PauseRecording() { }

    public static void ResumeRecording() { }

    public static void PlayLastRecording() { }

    public static void Show()
    {
        // Everyplay raises WasClosed when the player closes its screen; here it fires at once.
        if (WasClosed != null)
        {
            WasClosed();
        }
    }

    public static void ShowSharingModal() { }

    public static void SetMetadata(string key, object val) { }

    public static void SetThumbnailTargetTexture(Texture2D texture) { }

    public static void TakeThumbnail() { }

    public static bool FaceCamIsRecordingPermissionGranted() { return false; }

    public static void FaceCamRequestRecordingPermission() { }

    public static void FaceCamSetAudioOnly(bool audioOnly) { }

    public static void FaceCamStartSession() { }

    public static void FaceCamStopSession() { }
}
