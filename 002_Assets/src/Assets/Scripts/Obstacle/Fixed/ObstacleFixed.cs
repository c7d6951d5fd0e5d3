/*
 * Sizes a fixed obstacle in world units and finds the smallest z among its active child renderers,
 * caching that z until the object's position changes.
 */
using UnityEngine;
using System.Linq;
using ZensaLor;

[ExecuteInEditMode]
[RequireComponent(typeof(RendererBakeReferenceStore))]
public class ObstacleFixed : Obstacle
{
	[SerializeField]
	private RendererBakeReferenceStore _rendererBakeReferenceStore;

	public virtual Vector3 BlockSize
	{
		get { return _blockSize; }
	}

	public virtual Vector3 WorldSize
	{
		// Each block is 6×5×6 world units; a 1×1×2 block gives 6×5×12.
		get { return new Vector3(BlockSize.x * 6, BlockSize.y * 5, BlockSize.z * 6); }
	}

	Vector3 _lastPosition = Vector3.zero;
	float _lastZMinPosition = 0;

	public Vector3 _blockSize = Vector3.one;

	public float GetZMinPosition()
	{
		// The cache is keyed on position alone.
		if (transform.position != _lastPosition)
		{
			_lastPosition = transform.position;
			_lastZMinPosition = CalculateZMinPosition();
		}
		
		return _lastZMinPosition;
	}

	float CalculateZMinPosition()
	{
		MeshFilter[] meshFilters = GetComponentsInChildren<MeshFilter>(false);
		// With no active meshes, falls back to the obstacle's own z.
		if (meshFilters.Length == 0)
			return transform.position.z;
		
		float zMinPosition = float.MaxValue;
		
		meshFilters.ForEach(delegate(MeshFilter mf) {
			zMinPosition = Mathf.Min(zMinPosition, mf.renderer.bounds.min.z);
		});
		
		return zMinPosition;
	}

	public RendererBakeReferenceStore RendererBakeReferenceStore
	{
		get
		{
			// Looked up on first use when not serialized.
			if (_rendererBakeReferenceStore == null)
			{
				_rendererBakeReferenceStore = GetComponent<RendererBakeReferenceStore>();
			}
			return _rendererBakeReferenceStore;
		}
	}
}
