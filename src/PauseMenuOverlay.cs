using UnityEngine;

/// <summary>
/// The in game menu (story/sandbox and shooter variants), opened and closed through UIManager (TogglePauseMenu,
/// ShowPauseMenu, HidePauseMenu). Holds the quit button and its confirmation prompt.
/// </summary>
public class PauseMenuOverlay : BaseUIOverlay
{
    [Tooltip("Button that quits to the title, with its confirmation prompt")]
    public QuitButton m_quitButton;

    /// <summary>
    /// Shows the menu with the quit confirmation prompt closed.
    /// </summary>
    public override void Show(bool optInstant = false, float optDelay = 0.0f)
    {
        CloseQuitConfirmation();
        base.Show(optInstant, optDelay);
    }

    /// <summary>
    /// Device back button: closes the quit confirmation prompt if it is open, otherwise closes the menu.
    /// </summary>
    public override void OnDeviceBackButtonPressed()
    {
        base.OnDeviceBackButtonPressed();

        if (IsQuitConfirmationOpen())
        {
            CloseQuitConfirmation();
        }
        else
        {
            UIManager.Instance.HidePauseMenu();
        }
    }

    protected bool IsQuitConfirmationOpen()
    {
        return m_quitButton != null && m_quitButton.m_confirmationPrompt != null && m_quitButton.m_confirmationPrompt.activeSelf;
    }

    protected void CloseQuitConfirmation()
    {
        if (m_quitButton != null && m_quitButton.m_confirmationPrompt != null)
        {
            m_quitButton.CancelQuit();
        }
    }
}
