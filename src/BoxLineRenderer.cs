using UnityEngine;

/// <summary>
/// Use this to draw 3D boxes from points in a given color. Useful
/// for drawing selection highlights just to call out different objects
/// </summary>
[ExecuteInEditMode]
public class BoxLineRenderer : MonoBehaviour
{
    [Tooltip("Material to apply to the renderer")]
    public Material m_material;

    [Tooltip("Color of the line")]
    public Color m_color = Color.white;

    [Tooltip("Size in unity units of the smallest edge of the box")]
    public float m_size = 1;

    [Tooltip("Whether or not to position the line in local space")]
    public bool m_useLocalSpace = true;

    [Tooltip("Set of points that represent the line, must have at least 2 points")]
    public Vector3[] m_positions = new Vector3[2];

    [Tooltip("Whether or not to preview the line in the editor not at run time")]
    public bool m_preview = true;

    // Updates the number of points that make up the line
    public void SetVertexCount(int count)
    {
        // Replaces the array, so every earlier point is lost and all entries start at zero. Call
        // SetPosition for each index afterwards.
        m_positions = new Vector3[count];
    }

    // Sets the specified position in the line to the specified vector
    public void SetPosition(int index, Vector3 pos)
    {
        // Out-of-range indices are ignored rather than throwing.
        if (index < 0 || index >= m_positions.Length)
            return;

        m_positions[index] = pos;
    }

    // Render boxes through a ready-made function called after all renders.
    // Rendering the boxes this way makes positioning very easy and clean. 
    // Rendering over the line renderer, causes a bit more work to occur to
    // render and keeps it from looking like boxes.
    // IMPORTANT: In order to make sure it renders over the objects it comes
    // in contact with a transparent queue is specified in the material and
    // ZTest is set always. Make sure to check the material in the inspector
    // to see what it is set to currently.
    public void OnRenderObject()
    {
        // Fewer than two points gives no segment to draw. In edit mode, drawing happens only while
        // preview is on.
        if (m_material == null || m_positions.Length < 2 || (!Application.isPlaying && !m_preview))
            return;

        // Set the default material to the specified material and pass
        m_material.SetPass(0);

        // Set the projection matrix and the camera viewpoint
        GL.PushMatrix();

        // Check if the positions are in local space. If they are set the OpenGL matrix
        // to the object matrix so all points are relative to the object matrix.
        if (m_useLocalSpace)
            GL.MultMatrix(transform.localToWorldMatrix);

        // All segments share one GL.QUADS batch. Each box adds six quads of four vertices each.
        GL.Begin(GL.QUADS);

        // Set the color with the doubly-specified color of the line
        GL.Color(m_color);

        // Render each line connecting the points
        for (int i = 0, l = m_positions.Length - 1; i < l; i++)
            DrawBox(m_positions[i], m_positions[i + 1]);

        GL.End();
        // Pops the matrix pushed above, so the local-space MultMatrix does not carry into later GL
        // drawing.
        GL.PopMatrix();
    }

    // Draw a box between the provided start and end points with the specified
    // size dimension
    private void DrawBox(Vector3 start, Vector3 end)
    {
        // Two identical consecutive points give a zero direction. Both cross products are then
        // zero, every corner collapses onto the point and nothing visible is drawn.
        Vector3 projVec3 = end - start;
        projVec3.Normalize();

        // Get an up direction
        Vector3 upVec3 = transform.up;

        // If the projected vector is parallel to the up
        // direction, rotate the orientation by 90 degrees 
        // about the local right vector (z-axis)
        if (projVec3 == transform.up || projVec3 == -transform.up)
            upVec3 = transform.right;

        // Find the right vector (x-axis) by first calculating the vector
        // perpendicular to the projected vector and the up vector
        Vector3 rightVec3 = Vector3.Cross(projVec3, upVec3);
        // Normalizing is needed because the cross product of two non-perpendicular unit vectors is
        // shorter than one. Without it the box would thin as the segment tilts toward up.
        rightVec3.Normalize();

        // Find the up vector (y-axis) through calculating the cross product
        // of the right and projected vector. This predefines the axis for the box
        upVec3 = Vector3.Cross(projVec3, rightVec3);

        // Add scale to each direction vector to keep the box the correct size
        rightVec3 *= m_size;
        // m_size is the offset from the centre line on each side, so the cross-section is 2 *
        // m_size across. For example, m_size 1 gives a 2-unit square.
        upVec3 *= m_size;

        // Calculate the locations of each corner of both faces of the box
        Vector3 sideAStartUpRightPos = start + rightVec3 + upVec3;
        Vector3 sideAStartUpLeftPos = start + rightVec3 - upVec3;
        Vector3 sideAStartDownLeftPos = start - rightVec3 - upVec3;
        Vector3 sideAStartDownRightPos = start - rightVec3 + upVec3;

        // End-face corners are ordered (+r+u, -r+u, -r-u, +r-u), unlike the start face. The side
        // quads below index into both orders, so change the names and the quads together.
        Vector3 sideBEndUpRightPos = end + rightVec3 + upVec3;
        Vector3 sideBEndUpLeftPos = end - rightVec3 + upVec3;
        Vector3 sideBEndDownLeftPos = end - rightVec3 - upVec3;
        Vector3 sideBEndDownRightPos = end + rightVec3 - upVec3;

        // Draw all sides of the box
        DrawQuad(sideAStartUpRightPos, sideAStartUpLeftPos, sideAStartDownLeftPos, sideAStartDownRightPos);
        DrawQuad(sideBEndUpRightPos, sideBEndUpLeftPos, sideBEndDownLeftPos, sideBEndDownRightPos);
        // Each side quad's four vertices must stay in perimeter order. GL.QUADS joins them in
        // sequence, so a swapped pair draws a crossed shape.
        DrawQuad(sideAStartUpRightPos, sideAStartDownRightPos, sideBEndUpLeftPos, sideBEndUpRightPos);
        DrawQuad(sideAStartUpLeftPos, sideBEndDownRightPos, sideBEndDownLeftPos, sideAStartDownLeftPos);
        DrawQuad(sideAStartUpRightPos, sideBEndUpRightPos, sideBEndDownRightPos, sideAStartUpLeftPos);
        DrawQuad(sideAStartDownLeftPos, sideBEndDownLeftPos, sideBEndUpLeftPos, sideAStartDownRightPos);
    }

    // Connect each corner of each face to create the 4 sides of box
    // with a quad and render them
    private void DrawQuad(Vector3 a, Vector3 b, Vector3 c, Vector3 d)
    {
        // GL.QUADS treats each run of four vertices as one quad, so this must only run between
        // GL.Begin and GL.End.
        SetGLVertex(a);
        SetGLVertex(b);
        SetGLVertex(c);
        SetGLVertex(d);
    }

    private void SetGLVertex(Vector3 pos)
    {
        GL.Vertex3(pos.x, pos.y, pos.z);
    }
}
