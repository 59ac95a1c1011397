using UnityEngine;

/// <summary>
/// Implemented by objects and UI elements that respond to the player holding a press on them.
/// </summary>
public interface IHoldable
{
    /// <summary>
    /// Whether or not a press on this object counts as a hold at once, without waiting for the tap threshold time.
    /// </summary>
    bool ShouldBypassTapTimer();

    /// <summary>
    /// Called when the hold starts.
    /// </summary>
    /// <param name="inputPos">Screen position of the input.</param>
    void OnHoldStart(Vector3 inputPos);

    /// <summary>
    /// Called every frame while the hold continues.
    /// </summary>
    /// <param name="inputPos">Screen position of the input.</param>
    void OnHold(Vector3 inputPos);

    /// <summary>
    /// Called when the hold is released.
    /// </summary>
    /// <param name="inputPos">Screen position of the input.</param>
    void OnHoldEnd(Vector3 inputPos);
}
