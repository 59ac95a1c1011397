using UnityEngine;

/// <summary>
/// Implemented by objects and UI elements that the player can drag.
/// </summary>
public interface IDraggable
{
    /// <summary>
    /// Called when the drag starts.
    /// </summary>
    /// <param name="inputPos">Screen position of the input.</param>
    void OnDragStart(Vector3 inputPos);

    /// <summary>
    /// Called every frame while the drag continues.
    /// </summary>
    /// <param name="inputPos">Screen position of the input.</param>
    void OnDrag(Vector3 inputPos);

    /// <summary>
    /// Called when the drag is released.
    /// </summary>
    /// <param name="inputPos">Screen position of the input.</param>
    void OnDragEnd(Vector3 inputPos);
}
