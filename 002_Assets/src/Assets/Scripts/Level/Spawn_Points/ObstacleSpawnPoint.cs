/*
 * Walks a tree of spawn-point components depth-first, parent before children, and hands each typed
 * node to a caller-supplied callback as a FilteredObstacleSpawnPoint. Each point is offset by the
 * binding's local position and, when the binding has a rotation, rotated around that position;
 * every node in the tree shares the same binding.
 */
using System;
using UnityEngine;

public class ObstacleSpawnPoint : MonoBehaviour
{
    public ObstacleSpawnPoint[] _obstacleSpawnPointsChild;

    public ObstacleType _obstacleType;

    public virtual void GetFilteredObstacleSpawnPoints(Action<FilteredObstacleSpawnPoint> filterCallBack, ObstacleSpawnPointBinding obstacleSpawnPointBinding)
    {
        // Always convert to world space
        Vector3 globalPosition = obstacleSpawnPointBinding._localPosition + transform.position;
        // Nodes typed None emit nothing themselves but still recurse, so they can act as pure
        // grouping parents.
        if (_obstacleType != ObstacleType.None)
        {
            // Finally update the position based on parent rotation
            if (obstacleSpawnPointBinding._rotation != Quaternion.identity)
            {
                // Here direction equals transform.position. Example: local (0,0,10), position
                // (2,0,0) and 90 degrees about Y rotate (2,0,0) to (0,0,-2), giving a point of
                // (0,0,8).
                Vector3 direction = globalPosition - obstacleSpawnPointBinding._localPosition;
                Vector3 rotatedPoint = obstacleSpawnPointBinding._localPosition + (obstacleSpawnPointBinding._rotation * direction);

                filterCallBack(new FilteredObstacleSpawnPoint(_obstacleType, rotatedPoint, obstacleSpawnPointBinding._flags));
            }
            else
            {
                filterCallBack(new FilteredObstacleSpawnPoint(_obstacleType, globalPosition, obstacleSpawnPointBinding._flags));
            }
        }

        foreach(ObstacleSpawnPoint child in _obstacleSpawnPointsChild)
        {
            child.GetFilteredObstacleSpawnPoints(filterCallBack, obstacleSpawnPointBinding);
        }
    }

    public bool IsParent
    {
        get { return _obstacleSpawnPointsChild.Length > 0; }
    }

    public virtual int ChildCount
    {
        get
        {
            // A leaf counts as one point; a parent counts only its direct children, not
            // grandchildren.
            return (this.IsParent) ? _obstacleSpawnPointsChild.Length : 1;
        }
    }

    public ObstacleType ObstacleType
    {
        get
        {
            // A parent reports its first child's type, following first children down until a leaf
            // is reached.
            return (this.IsParent) ? _obstacleSpawnPointsChild[0].ObstacleType : this._obstacleType;
        }
    }
}
