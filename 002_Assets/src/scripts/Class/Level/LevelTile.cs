/*
 * A pooled level tile that works out its world-space box from a block size and keeps track of the
 * obstacles parented to it. CalculateBounds computes the box, and the result is cached until the
 * transform moves; GetLevelTileEndPosition reuses the same box to give the point where the next
 * tile starts. Hide detaches and hides every tracked obstacle before handing the tile's game
 * object to ObjectPoolController.Destroy.
 */
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(RendererBakeReferenceStore)), ExecuteInEditMode]
public class LevelTile : PoolableObject
{
    [SerializeField]
    private RendererBakeReferenceStore _rendererBakeReferenceStore;

    public Vector3 _blockSize;

    private Vector3 _lastBoundsCalculationPosition = Vector3.zero;
    private Bounds _bounds;

    private List<Obstacle> _children;

    protected override void Awake()
    {
        base.Awake();

        // Reads Bounds once to fill the bounds cache at creation.
        Bounds bounds = this.Bounds;
        _children = new List<Obstacle>();
    }

    /// <summary>
    /// The box starts at tileStartPosition and extends forward in z. A positive height puts its
    /// bottom 5 below the start, while a negative height hangs below the start. Example: a world
    /// size of (x, 10, 30) from the origin gives centre (0, 0, 15), so y spans -5 to 5.
    /// </summary>
    private Bounds CalculateBounds(Vector3 tileStartPosition)
    {
        Vector3 size = LevelBlockUtils.BlockUnitsToWorldUnits(_blockSize);
        Vector3 center = tileStartPosition;
        center.z += size.z / 2f;

        if (size.y > 0f)
        {
            center.y -= 5f;
            center.y += size.y / 2f;
        }
        else if (size.y < 0f)
        {
            center.y += size.y / 2f;
        }

        return new Bounds(center, VectorExtensions.Abs(size));
    }

    public Vector3 GetWorldCenterPosition()
    {
        Vector3 result = this.transform.position;
        result.z += (_blockSize.z * 6f) / 2f;

        return result;
    }

    //Begins in line with the start of the tile
    public Vector3 GetLevelTileStartPosition(Vector3 lastLevelTileEndPosition)
    {
        return lastLevelTileEndPosition;
    }

    //Abitrary, but ends in line with the end of the tile
    public Vector3 GetLevelTileEndPosition(Vector3 tileStartPosition)
    {
        // The x of the result is always 0. Continuing the example, the end is (0, 5, 30); with a
        // height of -10 the box spans y -10 to 0 and the end y is -5.
        Bounds bounds = CalculateBounds(tileStartPosition);

        Vector3 result = new Vector3(0, 0, bounds.max.z);

        if (_blockSize.y >= 0f)
        {
            result.y = bounds.max.y;
        }
        else
        {
            result.y = bounds.min.y + 5f;
        }

        return result;
    }

    public bool IsWithinBounds(Vector3 position)
    {
        return this.Bounds.Contains(position);
    }

    public bool IsWithinBounds(Vector3 position, Vector3 axisMask)
    {
        Vector3 worldCenterPosition = GetWorldCenterPosition();

        // Axes whose mask is not exactly 1 are snapped to the centre, so they always pass. The box
        // is centred on GetWorldCenterPosition rather than taken from the cached Bounds.
        if (axisMask.x != 1f)
        {
            position.x = worldCenterPosition.x;
        }

        if (axisMask.y != 1f)
        {
            position.y = worldCenterPosition.y;
        }

        if (axisMask.z != 1f)
        {
            position.z = worldCenterPosition.z;
        }

        return new Bounds(worldCenterPosition, VectorExtensions.Abs(LevelBlockUtils.BlockUnitsToWorldUnits(_blockSize))).Contains(position);
    }

    public Bounds Bounds
    {
        get
        {
            // Recomputed when the tile has moved or the cached box is still empty, which also
            // covers the first read.
            bool needsRecalculation = _lastBoundsCalculationPosition != this.transform.position || _bounds.size == Vector3.zero;

            if (needsRecalculation)
            {
                _lastBoundsCalculationPosition = this.transform.position;
                _bounds = CalculateBounds(_lastBoundsCalculationPosition);
            }

            return _bounds;
        }
    }

    public RendererBakeReferenceStore RendererBakeReferenceStore
    {
        get
        {
            // Falls back to GetComponent when the serialized reference is empty; RequireComponent
            // keeps one on the object.
            if (_rendererBakeReferenceStore == null)
            {
                _rendererBakeReferenceStore = this.GetComponent<RendererBakeReferenceStore>();
            }

            return _rendererBakeReferenceStore;
        }
    }

    public void AddChildObstacleReference(Obstacle child)
    {
        // Duplicates are ignored, but the parent link is set either way.
        if (!_children.Contains(child))
        {
            _children.Add(child);
        }

        child.ParentLevelTile = this;
    }

    public void RemoveChildObstacleReference(Obstacle child)
    {
        child.ParentLevelTile = null;
        _children.Remove(child);
    }

    public void Hide()
    {
        // Each parent link is cleared before that obstacle's Hide call, and the list is emptied
        // after the loop rather than during it.
        foreach (Obstacle obstalce in _children)
        {
            obstalce.ParentLevelTile = null;
            obstalce.Hide();
        }

        _children.Clear();
        ObjectPoolController.Destroy(this.gameObject);
    }
}
