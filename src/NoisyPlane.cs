/*
 * Builds a flat grid mesh, recentres and scales it, lifts each vertex in z by random noise, and
 * gives the mesh to this object's MeshFilter and MeshCollider. Awake adds either component if it
 * is missing. Start builds the mesh once, and OnValidate rebuilds it during play after a settings
 * change, destroying the old mesh first.
 */
using UnityEngine;
/** Generates a plane with some noisy deformations across the x/y plane */
public class NoisyPlane : MonoBehaviour {
	private MeshFilter m_meshFilter = null;
	private MeshCollider m_meshCollider = null;
	#region Public Settings
	[Tooltip("How dense the plane mesh is in verts")]
	public int kVertDensity = 128;
	[Tooltip("Max amplitude of the noise in unity units")]
	public float kNoiseAmplitude = 0.01f;
	#endregion //Public Settings

	void Awake() {
		m_meshFilter = GetComponent<MeshFilter>();
		m_meshCollider = GetComponent<MeshCollider>();
		if (null == m_meshFilter) {
			m_meshFilter = gameObject.AddComponent<MeshFilter>();
		}
		if (null == m_meshCollider) {
			m_meshCollider = gameObject.AddComponent<MeshCollider>();
		}
	}

	// Use this for initialization
	void Start () {
		GenerateNoisyPlane ();
	}

	void OnValidate() {
		// Skips edit mode, and any call made before Awake has cached the filter.
		if (!Application.isPlaying || m_meshFilter == null) {
			return;
		}
		Destroy (m_meshFilter.sharedMesh);
		GenerateNoisyPlane ();
	}

	private void GenerateNoisyPlane() {
		// CreatePlane lays vertices over [0,1]. The later offset and x2 scale map them to [-1,1]:
		// for example, corner (1,1) becomes (0.5,0.5), then (1,1).
		Mesh mesh = CreatePlane();
		mesh.name = "NoisyPlane";
		//Move uvs into the range [-0.5 0.5], and normalize world scale to unity units
		MoveAndScalePlane(mesh,new Vector3(-0.5f,-0.5f,0),new Vector3(2, 2, 1));
		AddNoiseToPlane(mesh);
		mesh.RecalculateNormals ();
		mesh.RecalculateBounds ();
		m_meshFilter.mesh = mesh;
		m_meshCollider.sharedMesh = mesh;
	}

	/** Offset plane verts in z via random noise */
	private void AddNoiseToPlane(Mesh mesh) {
		Vector3[] verts = mesh.vertices;
		int count = verts.Length;
		for (int i = 0; i < count; ++i) {
			Vector3 vert = verts [i];
			// Random.value lies in [0,1], so vertices only move up, by at most kNoiseAmplitude.
			// With 0.01 and a draw of 0.5, the lift is 0.005.
			vert.z += kNoiseAmplitude * Random.value;
			verts [i] = vert;
		}
		mesh.vertices = verts;
	}

	private void MoveAndScalePlane(Mesh mesh, Vector3 offset, Vector3 scale) {
		Vector3[] verts = mesh.vertices;
		int count = verts.Length;
		for (int i = 0; i < count; ++i) {
			Vector3 vert = verts [i];
			vert += offset;
			vert = Vector3.Scale(vert,scale);
			verts [i] = vert;
		}
		mesh.vertices = verts;
	}

	private Mesh CreatePlane() {
		Mesh mesh = new Mesh ();


		//Generate verts
		int numVerts = kVertDensity * kVertDensity;
		//Don't draw the last row or column
		//We wanna draw between an adjacent row/col
		int drawCount = kVertDensity - 1;
		Vector3[] verts = new Vector3[numVerts];
		int vert = 0;
		for (int i = 0; i < kVertDensity; ++i) {
			for (int j = 0; j < kVertDensity; ++j) {
				// Dividing by kVertDensity - 1 puts the first and last columns exactly at 0 and 1.
				// With 128, the step is 1/127.
				float u = (float)j / (float)(drawCount);
				float v = (float)i / (float)(drawCount);
				Vector3 vertPos = new Vector3 (u, v, 0);
				verts [vert] = vertPos;
				vert++;
			}
		}

		int numQuads = drawCount * drawCount;
		int numTris = numQuads * 2;
		int[] tris = new int[3 * numTris];

		int tri = 0;
		//We can just index verts starting from 0
		for (int v = 0; v < drawCount; ++v) {
			for (int u = 0; u < drawCount; ++u) {
				// Vertices are stored row by row, so index = u + kVertDensity * v. At u=0, v=0
				// with 128, the quad uses vertices 0, 128, 129 and 1.
				int curIdx = u + kVertDensity * v;
				int nextRowIdx = u + kVertDensity * (v + 1);
				int diagIdx = u + 1 + kVertDensity * (v + 1);
				int NextColIdx = u + 1 + kVertDensity * v;
				tris [tri] = curIdx;
				tris [tri + 1] = nextRowIdx;
				tris [tri + 2] = diagIdx;
				tris [tri + 3] = curIdx;
				tris [tri + 4] = diagIdx;
				tris [tri + 5] = NextColIdx;
				tri += 6;
			}
		}
		mesh.vertices = verts;
		mesh.triangles = tris;
		return mesh;
	}




	
}
