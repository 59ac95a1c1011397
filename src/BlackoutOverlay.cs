/*
 * Full-screen cover whose loading image spins while visible. Once the cover is fully shown, it
 * unloads unused assets and forces a garbage collection.
 */
using UnityEngine;

/// <summary>
/// Overlay used to obfuscate any background activity.
/// </summary>
public class BlackoutOverlay : BaseUIOverlay
{
    [Tooltip("Displayed image when transitioning")]
    public GameObject m_loadingImage;

    [Tooltip("Rate in degrees per second to rotation the loading image")]
    public float m_loadImageRotationRate = 45.0f;

    public override void Show(bool optInstant = false, float optDelay = 0.0f)
    {
        base.Show(optInstant, optDelay);
        // Resets the spin so each show starts from upright.
        m_loadingImage.transform.localRotation = Quaternion.identity;
    }

    protected override void OnShown()
    {
        base.OnShown();
        // Runs only after the show finishes, while the screen is covered.
        Resources.UnloadUnusedAssets();
        System.GC.Collect();
    }

    protected override void OnHidden()
    {
        base.OnHidden();
        m_loadingImage.SetActive(true);
    }

    public void Update()
    {
        if (!m_loadingImage.activeInHierarchy)
        {
            return;
        }

        // Rotation is rate times frame time. For example, 45 degrees per second over 2 seconds
        // turns the image 90 degrees.
        m_loadingImage.transform.Rotate(0.0f, 0.0f, m_loadImageRotationRate * Time.deltaTime, Space.Self);
    }
}
