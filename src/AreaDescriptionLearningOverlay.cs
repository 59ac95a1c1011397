using UnityEngine;
using System.IO;

/// <summary>
/// Overlay class used to prompt a player for an area description save name under the Illuminate Woorld mode.
/// </summary>
public class AreaDescriptionLearningOverlay : SequenceOverlay
{
    [Tooltip("the room scan overlay to transition to once a new game starts")]
    public RoomScanOverlay m_roomScanOverlay;

    [Tooltip("Input field of the new game's name")]
    public UnityEngine.UI.InputField m_inputField;

    [Tooltip("Error feedback for when the player leaves the name field blank")]
    public GameObject m_inputFieldIsEmptyLabel;

    [Tooltip("UI element that asks the player if they want to overwrite an existing save")]
    public GameObject m_saveOverConfirmation;

    /// <summary>
    /// Called when the overlay is shown.
    /// </summary>
    public override void Show(bool optInstant = false, float optDelay = 0.0f)
    {
        HideConfirmationPanel();
        // The field stays inactive until OnShown, so it appears only after the show transition has
        // finished.
        m_inputField.gameObject.SetActive(false);
        m_inputFieldIsEmptyLabel.SetActive(false);
        base.Show(optInstant, optDelay);
    }

    protected override void OnShown()
    {
        base.OnShown();
        m_inputField.gameObject.SetActive(true);
    }

    /// <summary>
    /// Called when the overlay is hidden.
    /// </summary>
    public override void Hide(bool optInstant = false)
    {
        base.Hide(optInstant);
        // The field is switched off at once, before the hide transition completes.
        m_inputField.gameObject.SetActive(false);
    }

    /// <summary>
    /// Triggers the start of a new game.  Starting a new game will initiate area description and will
    /// issue an overwrite prompt if the name already exists.
    /// </summary>
    public void OnStartPressed()
    {
        // The same label covers a blank name and a name with any character from
        // Path.GetInvalidFileNameChars, since the name is used as a save key.
        if (string.IsNullOrEmpty(m_inputField.text) || m_inputField.text.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0)
        {
            m_inputFieldIsEmptyLabel.SetActive(true);
        }
        else
        {
            m_inputFieldIsEmptyLabel.SetActive(false);

            // When a save with this name already exists, starting waits on the overwrite panel
            // instead of running here.
            if (SaveLoadUtility.KeyExists(m_inputField.text, string.Empty))
            {
                m_saveOverConfirmation.SetActive(true);
            }
            else
            {
                StartGame();
            }
        }
    }

    /// <summary>
    /// Hides the overwrite prompt.
    /// </summary>
    public void HideConfirmationPanel()
    {
        m_saveOverConfirmation.SetActive(false);
    }

    /// <summary>
    /// Starts the area description game mode by transitioning to the area description scan overlay. 
    /// </summary>
    public void StartGame()
    {
        // A new save object is built rather than loading the existing one, so an overwrite begins
        // from fresh data apart from the name.
        TangoWoorldSaveData saveData = new TangoWoorldSaveData();
        saveData.m_worldName = m_inputField.text;
        TangoWoorldSaveManager.Instance.SetSaveData(saveData);
        TransitionToNextOverlay();
    }
}
