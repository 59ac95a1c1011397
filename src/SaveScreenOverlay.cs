using UnityEngine;
using UnityEngine.UI;
using System.IO;

/// <summary>
/// Save screen opened by the save button: the player names the world (prefilled with the current world's name) and
/// saves it under that name.
/// </summary>
public class SaveScreenOverlay : BaseUIOverlay
{
    [Tooltip("Input field holding the name to save the world under")]
    public InputField m_inputField;

    [Tooltip("Error feedback shown when the name is empty or not usable as a save name")]
    public GameObject m_invalidNameLabel;

    protected bool m_isSaving;

    /// <summary>
    /// Shows the save screen with the current world's name in the input field.
    /// </summary>
    public override void Show(bool optInstant = false, float optDelay = 0.0f)
    {
        m_isSaving = false;
        m_inputField.text = TangoWoorldSaveManager.Instance.m_worldName;
        SetInvalidNameLabelActive(false);
        base.Show(optInstant, optDelay);
    }

    /// <summary>
    /// Save button: saves the world under the entered name, then closes the save screen.
    /// </summary>
    public void OnSavePressed()
    {
        if (m_isSaving)
        {
            return;
        }

        string worldName = m_inputField.text;
        if (string.IsNullOrEmpty(worldName) || worldName.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0)
        {
            SetInvalidNameLabelActive(true);
            return;
        }

        SetInvalidNameLabelActive(false);

        if (TangoWoorldSaveManager.Instance.IsSavingAreaDescription)
        {
            // The save manager refuses to save while the area description is being written.
            Debug.LogWarning("Cannot save while the area description is being saved, try again shortly");
            return;
        }

        m_isSaving = true;
        TangoWoorldSaveManager.Instance.Save(worldName, OnSaveComplete);
    }

    /// <summary>
    /// Cancel button: closes the save screen without saving.
    /// </summary>
    public void OnCancelPressed()
    {
        HideSelf();
    }

    /// <summary>
    /// Device back button closes the save screen without saving.
    /// </summary>
    public override void OnDeviceBackButtonPressed()
    {
        base.OnDeviceBackButtonPressed();
        OnCancelPressed();
    }

    protected void OnSaveComplete()
    {
        m_isSaving = false;
        HideSelf();
    }

    protected void SetInvalidNameLabelActive(bool active)
    {
        if (m_invalidNameLabel != null)
        {
            m_invalidNameLabel.SetActive(active);
        }
    }
}
