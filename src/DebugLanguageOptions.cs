using System.Collections.Generic; // List
using UnityEngine;
using UnityEngine.UI;
using I2.Loc;

public class DebugLanguageOptions : MonoBehaviour
{
    //================
    // public member vars
    //================
    [Tooltip("Reference to the drop down component for listing and changing to available languages")]
    public Dropdown m_dropdown;
    [Tooltip("The string ids for each available language to switch to")]
    public string[] m_languages;

    //================
    // member methods
    //================
    public void Start()
    {
        // The inspector array is replaced at runtime, so the dropdown indices always match the
        // languages the localization manager reports.
        m_languages = LocalizationManager.GetAllLanguages().ToArray();
        m_dropdown.ClearOptions();
        List<string> options = new List<string>(m_languages);

        // add an empty entry
        options.Add(string.Empty);

        // use the language strings as the visible labels in the drop down
        m_dropdown.AddOptions(options);
    }


    public void OnValueChange(int i)
    {
        // The blank option added in Start has index m_languages.Length, so choosing it ends here
        // and leaves the language unchanged.
        if (i < 0 || i >= m_languages.Length)
        {
            return;
        }

        string lang = m_languages[i];
        if (LocalizationManager.HasLanguage(lang))
        {
            LocalizationManager.CurrentLanguage = lang;
        }
    }
}
