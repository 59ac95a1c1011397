/// <summary>
/// Implemented by UI elements that lay themselves out differently in portrait and landscape screen orientation.
/// </summary>
public interface IDeviceOrientationHandler
{
    /// <summary>
    /// Swaps to the portrait layout.
    /// </summary>
    /// <param name="optInstant">Whether or not to swap without a transition.</param>
    void SwapToPortrait(bool optInstant = false);

    /// <summary>
    /// Swaps to the landscape layout.
    /// </summary>
    /// <param name="optInstant">Whether or not to swap without a transition.</param>
    void SwapToLandscape(bool optInstant = false);
}
