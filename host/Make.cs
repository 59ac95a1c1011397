using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

/// <summary>
/// Builds what the Unity scene and prefab files held: a named object with a component, UI elements with a screen rect
/// (position in pixels from the parent's centre, size), buttons wired as the inspector would have, blank data assets.
/// The parent is set before the component is added, so nothing under an inactive holder or a scene build wakes early.
/// </summary>
public static class Make
{
    /// <summary>
    /// SetParent with false keeps the local values. The parent is set before AddComponent, so the
    /// component wakes already under its holder.
    /// </summary>
    public static T New<T>(string name, Transform parent) where T : Component
    {
        GameObject go = new GameObject(name);
        if (parent != null)
        {
            go.transform.SetParent(parent, false);
        }
        return go.AddComponent<T>();
    }

    public static T New<T>(string name, Transform parent, Vector3 localPosition) where T : Component
    {
        T c = New<T>(name, parent);
        c.transform.localPosition = localPosition;
        return c;
    }

    public static T UI<T>(string name, Transform parent, float x, float y, float w, float h) where T : Component
    {
        GameObject go = new GameObject(name);
        RectTransform rt = go.AddComponent<RectTransform>();
        if (parent != null)
        {
            rt.SetParent(parent, false);
        }
        rt.localPosition = new Vector3(x, y, 0f);
        rt.sizeDelta = new Vector2(w, h);
        // When T is RectTransform, the one just added is returned rather than a second one.
        return rt as T ?? go.AddComponent<T>();
    }

    /// <summary>A text that shows but does not catch taps.</summary>
    public static Text Label(string name, Transform parent, float x, float y, string text)
    {
        // Every label is 400x60 pixels at the given point.
        Text label = UI<Text>(name, parent, x, y, 400f, 60f);
        label.text = text ?? "";
        label.raycastTarget = false;
        return label;
    }

    /// <summary>A tappable element: the component, an Image (raycast target) and an optional label.</summary>
    public static T Button<T>(string name, Transform parent, float x, float y, string text = null) where T : Component
    {
        // Every button is 240x90 pixels. The Image is added after T, and the label is centred on
        // the button.
        T button = UI<T>(name, parent, x, y, 240f, 90f);
        button.gameObject.AddComponent<Image>();
        if (text != null)
        {
            Label(name + "Label", button.transform, 0f, 0f, text);
        }
        return button;
    }

    /// <summary>A UnityEventButton whose event calls the given handlers (the inspector's persistent calls).</summary>
    public static UnityEventButton Button(string name, Transform parent, float x, float y, string text, params UnityAction[] actions)
    {
        UnityEventButton button = Button<UnityEventButton>(name, parent, x, y, text);
        // A fresh event, so only these handlers run on a tap.
        button.m_onTapAction = new UnityEvent();
        foreach (UnityAction action in actions)
        {
            button.m_onTapAction.AddListener(action);
        }
        return button;
    }

    /// <summary>A full-screen overlay, hidden (inactive) until shown.</summary>
    public static T Overlay<T>(string name, Transform canvas) where T : BaseUIOverlay
    {
        // Sized to the screen as it is at build time.
        T overlay = UI<T>(name, canvas, 0f, 0f, Screen.width, Screen.height);
        overlay.gameObject.SetActive(false);
        return overlay;
    }

    /// <summary>An empty UI group (a plain GameObject with a RectTransform).</summary>
    public static GameObject Group(string name, Transform parent, float x = 0f, float y = 0f, float w = 0f, float h = 0f, bool active = true)
    {
        // Gets the RectTransform back from UI, since T is RectTransform.
        GameObject go = UI<RectTransform>(name, parent, x, y, w, h).gameObject;
        go.SetActive(active);
        return go;
    }

    public static T Data<T>(string name) where T : ScriptableObject
    {
        T data = ScriptableObject.CreateInstance<T>();
        data.name = name;
        return data;
    }

    /// <summary>A sound event with one blank clip of that name.</summary>
    public static AudioEventData Sound(string name)
    {
        AudioEventData sound = Data<AudioEventData>(name);
        AudioEventData.AudioClipData clip = new AudioEventData.AudioClipData();
        clip.m_audioClip = new AudioClip(name, 0.5f);
        sound.m_clipDatas = new AudioEventData.AudioClipData[] { clip };
        return sound;
    }

    public static Texture2D Texture(string name)
    {
        // A 1x1 texture; its name is what ShowScreen prints for it.
        Texture2D texture = new Texture2D(1, 1);
        texture.name = name;
        return texture;
    }

    /// <summary>A renderer with a blank material of its own.</summary>
    public static MeshRenderer Renderer(string name, Transform parent)
    {
        MeshRenderer renderer = New<MeshRenderer>(name, parent);
        // A material of its own, so changing one renderer's material leaves the others alone.
        renderer.sharedMaterial = new Material(name);
        return renderer;
    }
}
