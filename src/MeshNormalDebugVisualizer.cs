/*
 * Draws editor gizmo rays for the selected object's mesh normals. One ray is drawn per vertex from
 * its position, then one per triangle from its centroid along the averaged vertex normal. Both are
 * converted to world space by the object's transform.
 */
using UnityEngine;

//This script is used to show normals and is helpful to debug lighting issues.
public class MeshNormalDebugVisualizer : MonoBehaviour 
{
	[Tooltip("Lengh in unity units of the displayed normal")]
	public float m_lineLength = 0.1f;
	
	[Tooltip("Color of the normal coming from the mesh's vert position")]
	public Color m_vertNormalLineColor = Color.red;
	
	[Tooltip("Color of the normal at the center of a tri")]
	public Color m_triNormalLineColor = Color.blue;

	public void OnDrawGizmosSelected() 
	{
		MeshFilter meshFilter = GetComponent<MeshFilter>();
		
		if ( meshFilter != null )
		{
			Gizmos.color = m_vertNormalLineColor;		
			
			Vector3[] vertices = meshFilter.sharedMesh.vertices;
			Vector3[] normals = meshFilter.sharedMesh.normals;
			
			for ( int i = 0, n = vertices.Length; i < n; ++i )
			{
				Gizmos.DrawRay( transform.TransformPoint( vertices[i] ), transform.TransformDirection( normals[i] ) * m_lineLength );
			}
			
			Gizmos.color = m_triNormalLineColor;
			int[] tris = meshFilter.sharedMesh.triangles;
			
			for ( int i = 0, n = tris.Length; i < n; i += 3 )
			{
				// For vertices (0,0,0), (3,0,0) and (0,3,0), the ray starts at (1,1,0). The
				// averaged normal is not renormalized, so it can be shorter than m_lineLength.
				Vector3 position = ( vertices[tris[i]] + vertices[tris[i+1]] + vertices[tris[i+2]] ) / 3.0f; 
				Vector3 normal = ( normals[tris[i]] + normals[tris[i+1]] + normals[tris[i+2]] ) / 3.0f;
				
				Gizmos.DrawRay( transform.TransformPoint( position ), transform.TransformDirection( normal ) * m_lineLength );
			}
		}
	}
}
