/*
 * Shows the selected actor's name in a label and refreshes it on actor selected and deselected
 * events, both of which go to one handler. Tapping the label asks the player input manager to
 * deselect. Any payload that is not a BaseActor, including null, shows the "(nothing selected)"
 * text.
 */
using UnityEngine;
using UnityEngine.UI;

// Simple UI component to display the selected actor's name, or "(nothing selected)"
public class SelectedActor : MonoBehaviour, ITappable
{
    //================
    // public members
    //================
    [Tooltip("Text component to display the actor's name")]
    public Text m_label;


    //================
    // member methods
    //================
    private void Awake()
    {
        if (m_label == null)
        {
            // Falls back to a Text on the same object when none is assigned.
            m_label = GetComponent<Text>();
        }
        GameplayEventManager.Register(GameplayEventId.ActorSelected, OnSelectionChange);
        GameplayEventManager.Register(GameplayEventId.ActorDeselected, OnSelectionChange);
    }


    private void OnDestroy()
    {
        GameplayEventManager.Unregister(GameplayEventId.ActorSelected, OnSelectionChange);
        GameplayEventManager.Unregister(GameplayEventId.ActorDeselected, OnSelectionChange);
    }


    private void OnSelectionChange(object data)
    {
        BaseActor actor = data as BaseActor;
        if (data == null || actor == null)
        {
            m_label.text = "Selected Actor:\n(nothing selected)";
            return;
        }
        // Uses the actor's GameObject name, so an actor named "Cube" shows "Selected
        // Actor:\nCube".
        m_label.text = string.Format("Selected Actor:\n{0}", actor.name);
    }


    public void OnTap(Vector3 inputPos)
    {
        Game.Instance.PlayerInputManager.DeselectActor();
    }
}
