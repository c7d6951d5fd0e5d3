/*
 * Holds one planned obstacle placement: type, position, rotation and flags, plus a prefab,
 * instance id and saved Hashtable state that are assigned later; it counts as spawnable only once
 * ObstaclePrefab is set.
 */
using System.Collections;
using UnityEngine;

public class FilteredObstacleSpawnPoint {
    public FilteredObstacleSpawnPoint(ObstacleType obstacleType, Vector3 position, ObstacleSpawnPointFlag flags) : this(obstacleType, position, Quaternion.identity, flags) { }

    /// <summary>
    /// Starts with no prefab, InstanceId -1 and a null State.
    /// </summary>
    public FilteredObstacleSpawnPoint(ObstacleType obstacleType, Vector3 position, Quaternion rotation, ObstacleSpawnPointFlag flags) {
        ObstacleType = obstacleType;
        Position = position;
        Flags = flags;

        ObstaclePrefab = null;
        InstanceId = -1;
        Rotation = rotation;
        State = null;
    }

    public bool CanBeSpawned {
        get { return ObstaclePrefab != null; }
    }

    public Obstacle ObstaclePrefab { get; set; }
    public readonly ObstacleType ObstacleType;
    public Vector3 Position;
    public Quaternion Rotation { get; set; }
    public ObstacleSpawnPointFlag Flags { get; set; }
    
    public int InstanceId { get; set; }
    public Hashtable State { get; set; }
    public bool HasAView { get; set; }
}
