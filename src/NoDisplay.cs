/*
 * Flashes a "no" image. Awake registers for the show event and then hides the object. Each event
 * activates the object and fades the image from white to clear over m_displayTime seconds, then
 * deactivates it. The registration lasts until OnDestroy.
 */
using UnityEngine;
using UnityEngine.UI;

// Component that is a "No" animation feedback
public class NoDisplay : MonoBehaviour
{
    //================
    // public members
    //================
    [Tooltip("the image component of the display")]
    public RawImage m_image;
    [Tooltip("how long the display should stay on screen for")]
    public float m_displayTime = 1f;

    //================
    // member methods
    //================
    private void Awake()
    {
        if (m_image == null)
        {
            // Falls back to a RawImage on the same object when none is assigned.
            m_image = GetComponent<RawImage>();
        }
        GameplayEventManager.Register(GameplayEventId.ShowNoDisplay, OnShowNoDisplay);
        gameObject.SetActive(false);
    }


    private void OnDestroy()
    {
        GameplayEventManager.Unregister(GameplayEventId.ShowNoDisplay, OnShowNoDisplay);
    }


    public void OnShowNoDisplay(object data)
    {
        gameObject.SetActive(true);
        // The colour is lerped, so halfway through the default 1 s the image is (0.5, 0.5, 0.5,
        // 0.5); each new event starts another tween.
        LeanTween.value(gameObject, (Color c) => { m_image.color = c; }, Color.white, Color.clear, m_displayTime).setOnComplete(() =>
        {
            gameObject.SetActive(false);
        });
    }
}
