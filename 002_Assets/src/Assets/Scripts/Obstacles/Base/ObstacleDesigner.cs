/*
 * Edit-mode helper that draws a box mesh for a parent ObstacleFixed, sized from its _blockSize in
 * blocks of 6 by 5 by 6. Start finds the parent and disables this component if there is none.
 * After that, each Update rebuilds the mesh when forced or when the size changed, first writing
 * the value from EvlanixMath.RoundToInt back to the parent.
 */
using UnityEngine;

[RequireComponent(typeof (MeshFilter))]
[RequireComponent(typeof (MeshRenderer))]
[ExecuteInEditMode]
public class ObstacleDesigner : MonoBehaviour {
	/// <summary>
	/// Width, depth and height of one block; CreateMesh uses their halves (3, 2.5, 3) as
	/// half-extents per size unit.
	/// </summary>
	public const float BLOCK_WIDTH = 6f;
	public const float BLOCK_DEPTH = 6f;
	public const float BLOCK_HEIGHT = 5f;
	
	/// <summary>
	/// Starts true so the first Update builds a mesh even when the size equals the initial
	/// Vector3.one.
	/// </summary>
	public bool _forceRecreateMesh = true;

	MeshRenderer _meshRenderer;
	MeshFilter _meshFilter;

	Vector3 _lastSize = Vector3.one;
	ObstacleFixed _parent;

	MeshRenderer MeshRenderer {
		get {
			if (_meshRenderer == null)
				_meshRenderer = GetComponent<MeshRenderer>();
			return _meshRenderer;
		}
	}

	MeshFilter MeshFilter {
		get {
			if (_meshFilter == null)
				_meshFilter = GetComponent<MeshFilter>();
			return _meshFilter;
		}
	}
	
	void Start () {
        _parent = transform.GetComponentInParents<ObstacleFixed>();
        if(_parent == null) {
            enabled = false;
            Log.Error(this, "Unable to find parent fixed obstacle, disabling self");
        }
	}
	
	/// <summary>
	/// Builds an eight-vertex box centred on the origin; size (2,1,1) spans x ±6, y ±2.5 and z ±3.
	/// Because faces share corner vertices, RecalculateNormals averages the normals at each corner.
	/// </summary>
	void CreateMesh(Vector3 size) {		
		Mesh mesh = new Mesh();
		var vertices = new Vector3[8];
		
		vertices[0] = new Vector3(-3 * size.x, -2.5f * size.y, -3 * size.z);
		vertices[1] = new Vector3( 3 * size.x, -2.5f * size.y, -3 * size.z);
		vertices[2] = new Vector3(-3 * size.x,  2.5f * size.y, -3 * size.z);
		vertices[3] = new Vector3( 3 * size.x,  2.5f * size.y, -3 * size.z);
		vertices[4] = new Vector3(-3 * size.x, -2.5f * size.y,  3 * size.z);
		vertices[5] = new Vector3( 3 * size.x, -2.5f * size.y,  3 * size.z);
		vertices[6] = new Vector3(-3 * size.x,  2.5f * size.y,  3 * size.z);
		vertices[7] = new Vector3( 3 * size.x,  2.5f * size.y,  3 * size.z);
		mesh.vertices = vertices;
	 
		var uvs = new Vector2[8];
		uvs[0] = new Vector2(0, 0);
		uvs[1] = new Vector2(0, 1);
		uvs[2] = new Vector2(1, 0);
		uvs[3] = new Vector2(1, 1);
		uvs[4] = new Vector2(0, 0);
		uvs[5] = new Vector2(0, 1);
		uvs[6] = new Vector2(1, 0);
		uvs[7] = new Vector2(1, 1);
		mesh.uv = uvs;
		
		// triangles
	    var triangles = new[] {
			// FRONT
	        2, 1, 0,
	        1, 2, 3,
 
			// LEFT
	        4, 6, 0,
	        6, 2, 0,
 
			// RIGHT
	        7, 5, 3,
	        1, 3, 5, 
 
			// BACK
	        0, 1, 4,
	        5, 4, 1,
 
			// TOP
	        6, 7, 3,
	        6, 3, 2,
 
			// BOTTOM
	        4, 5, 7,
	        7, 6, 4 };
	    mesh.triangles = triangles;
		
		mesh.RecalculateNormals();
		
		MeshFilter.mesh = mesh;
	}

	// Update is called once per frame
	void Update () {
		if (_forceRecreateMesh || _lastSize != _parent._blockSize) {
            _parent._blockSize = EvlanixMath.RoundToInt(_parent._blockSize);
	        _lastSize = _parent._blockSize;
	        _forceRecreateMesh = false;
	        CreateMesh(_parent._blockSize);	
		}
	}
}
