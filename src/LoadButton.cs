using UnityEngine;

public class LoadButton : BaseButton
{
    /// <summary>
    /// Whether or not to estimate the position of objects relative to the camera
    /// </summary>
    [Tooltip("Whether or not to estimate the position of objects relative to the camera")]
    public bool m_estimateObjectPositions = false;

    public override void OnTap(Vector3 inputPos)
    {
        base.OnTap(inputPos);
        TangoWoorldSaveManager.Instance.Load(m_estimateObjectPositions);
        // The pause menu is hidden right after the load call.
        UIManager.Instance.HidePauseMenu(false);
    }
}
