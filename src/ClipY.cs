using UnityEngine;

/// <summary>
/// A component that updates the matrices of an object using ToonLitYClip according to it's position
/// in parallel to global world sandclock. This is used to fix distortion issues on the grid as it moves
/// throughout the world.
///
/// Two functions are called in the material shader to apply the matrix operations. First is from the Vertex shader,
/// which multiples this matrix with the automatic _Object2World to create an aggregate matrix that allows for the
/// correct UV coordinates and translation within for grid. Second, the Fragment shader, multiples the actual
/// position from the matrix to keep it within the space of the object. This is needed as modifying the _Object2World
/// doesn't actually reflect in the position or clipping region
///
/// This script was designed to be as lightweight as possible by only performing recalculations when the position of the
/// object has changed since last frame. It also performs all of these recalculations in a late update
/// </summary>

public class ClipY : MonoBehaviour
{
    [Tooltip("Renderer containing the ToonLitYClip material")]
    public Renderer m_renderer;

    /// <summary>
    /// Starting at infinity means the first LateUpdate never matches the real position, so the
    /// matrix is always set at least once.
    /// </summary>
    protected Vector3 m_lastPos = Vector3.one * Mathf.Infinity;
    
    private void Awake()
    {
        if (m_renderer == null)
            m_renderer = GetComponent<Renderer>();
    }

    // Low-overhead update function that checkes to ensure the position
    // has changed, then applies the matrix if needed. This is needed to
    // fix the displacement issue of both the clipping region and
    // UV coordinates
    private void LateUpdate()
    {
        Vector3 curPos = transform.position;
        // Only position is compared. A rotation or scale change on its own does not refresh the
        // matrix.
        if (m_lastPos == curPos)
            return;

        // Renderer.materials gives this renderer its own material instances, so the matrix is not
        // written into materials shared with other objects.
        for (int i = 0, l = m_renderer.materials.Length; i < l; i++)
        {
            m_renderer.materials[i].SetMatrix("_WorldToLocal", transform.worldToLocalMatrix);
        }

        m_lastPos = curPos;
    }
}
