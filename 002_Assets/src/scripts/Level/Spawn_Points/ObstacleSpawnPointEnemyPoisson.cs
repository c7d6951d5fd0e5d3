using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Produces enemy positions by Poisson-disk sampling a rectangle scaled by _size, instead of
/// walking child spawn points.
/// </summary>
public class ObstacleSpawnPointEnemyPoisson : ObstacleSpawnPoint
{
    private const float MAX_ENEMIES_PER_LEVEL_BLOCK = 1.4f;

    /// <summary>
    /// This value is local and will be modified by the objects scale.
    /// </summary>
    public Vector2 _size = new Vector2(1.0f, 1.0f);

    public void GetFilteredObstacleSpawnPoints(Action<FilteredObstacleSpawnPoint> filterCallBack, ObstacleSpawnPointBinding obstacleSpawnPointBinding, int maxEnemies, float density)
    {
        // Adjust for body size 3.0f and 6 lanes - used as a measure of unity units, that are vidisible in inspector and adjstbale - magic. 
        Vector2 area = new Vector2(_size.x * 6, _size.y * 6) / 2.0f;

        Vector2 from = Vector2.zero - area;
        Vector2 to = Vector2.zero + area;

        // Gives a grid from 3 to 1
        float minimumDistance = 3.0f - (density * 2.0f);

        List<Vector2> filteredSamples = UniformPoissonDiskSampler.SampleRectangle(from, to, minimumDistance, 5, maxEnemies);

        foreach (Vector2 filteredSample in filteredSamples)
        {
            // Shifts z by half the depth, so samples run from 0 to 6·size.y ahead of the binding
            // while x stays centred. For size.y 1, a sample at -3 lands at z offset 0.
            Vector3 gameObjectPosition = obstacleSpawnPointBinding._localPosition + new Vector3(filteredSample.x, 0.0f, filteredSample.y + (_size.y * 6) / 2.0f);
            if (obstacleSpawnPointBinding._rotation != Quaternion.identity)
            {
                Vector3 direction = gameObjectPosition - obstacleSpawnPointBinding._localPosition;
                Vector3 rotated = obstacleSpawnPointBinding._localPosition + (obstacleSpawnPointBinding._rotation * direction);
                filterCallBack(new FilteredObstacleSpawnPoint(ObstacleType.Enemy, rotated, obstacleSpawnPointBinding._flags));
            }
            else
            {
                filterCallBack(new FilteredObstacleSpawnPoint(ObstacleType.Enemy, gameObjectPosition, obstacleSpawnPointBinding._flags));
            }
        }
    }

    // This method is used by the editor, and special care must be taken when picking parameters.
    public override void GetFilteredObstacleSpawnPoints(Action<FilteredObstacleSpawnPoint> filterCallBack, ObstacleSpawnPointBinding obstacleSpawnPointBinding)
    {
        // The int Range excludes its upper bound, so maxEnemies is 1..ChildCount. Density is
        // random in 0..1.
        GetFilteredObstacleSpawnPoints(filterCallBack, obstacleSpawnPointBinding, UnityEngine.Random.Range(1, ChildCount + 1), UnityEngine.Random.value);
    }

    public override int ChildCount
    {
        get
        {
            // Truncates toward zero. Size (1,1) gives 1.4, so 1. Size (2,1) gives 2.8, so 2. At 0
            // the caller's Range(1, 1) still yields 1.
            return (int)(_size.x * _size.y * MAX_ENEMIES_PER_LEVEL_BLOCK);
        }
    }
}
