using UnityEngine;

public class SaveButton : BaseButton
{
    /// <summary>
    /// The save overlay to open, if left null this button will save the game immediately
    /// </summary>
    [Tooltip("The save overlay to open, if left null this button will save the game immediately")]
    public SaveScreenOverlay m_saveScreenOverlay;

    public override void OnTap(Vector3 inputPos)
    {
        base.OnTap(inputPos);
        // With an overlay set, saving is left to the overlay; without one, the game saves at once.
        if (m_saveScreenOverlay != null)
        {
            m_saveScreenOverlay.ShowSelf();
        }
        else
        {
            TangoWoorldSaveManager.Instance.Save();
        }
    }
}
