/*
 * Shows the HUD that matches the current game mode each time the overlay is shown.
 */
using UnityEngine;
using UnityEngine.UI;

public class HUDOverlay : BaseUIOverlay
{
    #region Public Properties

    public GameObject m_mainGameHUD;
    public GameObject m_shooterHUD;

    #endregion
    #region Public Methods

    public void SetActiveHUD(Game.GameMode gameMode)
    {
        // Both are turned off first so exactly one HUD stays active.
        m_mainGameHUD.SetActive(false);
        m_shooterHUD.SetActive(false);

        switch (gameMode)
        {
            case Game.GameMode.Shooter: m_shooterHUD.SetActive(true); break;
            // Any mode other than Shooter uses the main HUD.
            default: m_mainGameHUD.SetActive(true); break;
        }
    }

    #endregion
    #region Overrides

    public override void Show(bool optInstant = false, float optDelay = 0)
    {
        SetActiveHUD(Game.Instance.m_currentGameMode);
        base.Show(optInstant, optDelay);
    }

    #endregion
}
