using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Button to toggle game between sandbox mode and normal play mode
/// </summary>
public class ToggleSandBoxModeButton : BaseButton
{
    [Tooltip("Text component to show the current mode the game is in")]
    public Text m_sandBoxStatusText;

    /// <summary>
    /// send update trigger when this script is enabled
    /// </summary>
    void OnEnable()
    {
        // Refreshes on enable in case the mode changed while this was hidden.
        UpdateStatusText();
    }

    /// <summary>
    /// Triggers corresponding game event on tap
    /// </summary>
    /// <param name="inputPos"></param>
    public override void OnTap(Vector3 inputPos)
    {
        base.OnTap(inputPos);

        // The mode switch goes through gameplay events. The text below reads m_sandboxUIEnabled
        // straight after the dispatch, so it is current only if the handlers update that flag
        // synchronously.
        if( UIManager.Instance.m_sandboxUIEnabled)
        {
            GameplayEventManager.Dispatch(GameplayEventId.DisableSandboxMode, null);
        }
        else
        {
            GameplayEventManager.Dispatch(GameplayEventId.EnableSandboxMode, null);
        }
        
        UpdateStatusText();
    }

    /// <summary>
    /// Update references to show current game mode
    /// </summary>
    public void UpdateStatusText()
    {
        m_sandBoxStatusText.text = string.Format("Enabled: {0}", UIManager.Instance.m_sandboxUIEnabled);
    }
}
