/*
 * Shows, appends to or clears a debug text label in response to three gameplay events, which are
 * registered in Awake and unregistered in OnDestroy. Only the show event activates the object, so
 * the label can start hidden and appear on first show, while append and clear leave its visibility
 * as it is.
 */
using UnityEngine;
using UnityEngine.UI;

// Simple UI component to display arbitrary debug text
public class DebugTextDisplay : MonoBehaviour
{
    //================
    // public members
    //================
    [Tooltip("Text component where debug log displays")]
    public Text m_text;


    //================
    // member methods
    //================
    private void Awake()
    {
        // Falls back to a Text on the same object when none is assigned in the inspector.
        if (m_text == null)
        {
            m_text = GetComponent<Text>();
        }
        GameplayEventManager.Register(GameplayEventId.ShowDebugText, OnShowDebugText);
        GameplayEventManager.Register(GameplayEventId.AppendDebugText, OnAppendDebugText);
        GameplayEventManager.Register(GameplayEventId.ClearDebugText, OnClearDebugText);
    }


    private void OnDestroy()
    {
        GameplayEventManager.Unregister(GameplayEventId.ShowDebugText, OnShowDebugText);
        GameplayEventManager.Unregister(GameplayEventId.AppendDebugText, OnAppendDebugText);
        GameplayEventManager.Unregister(GameplayEventId.ClearDebugText, OnClearDebugText);
    }


    public void OnShowDebugText(object obj)
    {
        gameObject.SetActive(true);
        // A payload that is not a string becomes null through the as cast.
        m_text.text = obj as string;
    }


    public void OnAppendDebugText(object obj)
    {
        // String.Format renders a null argument as empty, so appending "b" to "a" gives "a\nb",
        // and appending to an empty label leaves a leading newline.
        m_text.text = string.Format("{0}\n{1}", m_text.text, obj as string);
    }


    public void OnClearDebugText(object obj = null)
    {
        m_text.text = string.Empty;
    }
}
