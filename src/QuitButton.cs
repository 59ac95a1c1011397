using UnityEngine;

public class QuitButton : BaseButton
{
    /// <summary>
    /// UI element that prompts the user about saving before quitting
    /// </summary>
    [Tooltip("UI element that prompts the user about saving before quitting")]
    public GameObject m_confirmationPrompt;

    /// <summary>
    /// Whether or not to show the confirmation prompt before quitting
    /// </summary>
    [Tooltip("Whether or not show the confirmation prompt")]
    public bool m_requireConfirmation = true;

    public override void OnTap(Vector3 inputPos)
    {
        base.OnTap(inputPos);
        // With confirmation on, a tap only opens the prompt. ConfirmQuit or CancelQuit then
        // finishes the choice.
        if (m_requireConfirmation)
        {
            m_confirmationPrompt.SetActive(true);
        }
        else
        {
            ConfirmQuit();
        }
    }

    public void ConfirmQuit()
    {
        // The flag is true in every game mode except Shooter.
        UIManager.Instance.QuitToTitle(Game.Instance.m_currentGameMode != Game.GameMode.Shooter);
    }

    public void CancelQuit()
    {
        m_confirmationPrompt.SetActive(false);
    }
}
