using UnityEngine;
using UnityEngine.UI;

// Attached to the debug menu item, controls the alignment loading image "detail level"
public class LoadImageAdjuster : MonoBehaviour
{
    //================
    // public members
    //================
    [Tooltip("Slider component used to adjust the loading alignment image's detail level")]
    public Slider m_slider;
    [Tooltip("Image component that displays the loading alignment image")]
    public RawImage m_loadImage;

    [Tooltip("Current level of detail value")]
    public float m_defaultDetailLevel = 0.8f;

    //================
    // member methods
    //================
    public void Awake()
    {
        AdjustContrast(m_defaultDetailLevel);
        // The slider is read back from the material after the default is applied. 0.8 writes _Clip
        // 0.2, and the slider shows 0.8.
        m_slider.value = 1f - m_loadImage.material.GetFloat("_Clip");
    }


    public void AdjustContrast(float value)
    {
        // flip number around for intuitiveness
        m_loadImage.material.SetFloat("_Clip", 1f - value);
    }
}
