using UnityEngine;

/// <summary>
/// Implemented by objects and UI elements that respond to the player tapping on them.
/// </summary>
public interface ITappable
{
    /// <summary>
    /// Called when the player taps on this object.
    /// </summary>
    /// <param name="inputPos">Screen position of the tap.</param>
    void OnTap(Vector3 inputPos);
}
