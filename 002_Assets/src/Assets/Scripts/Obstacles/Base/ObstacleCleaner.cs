/*
 * Hides each ObstacleEnemy-tagged obstacle that enters this trigger, found by climbing up from the
 * entering collider.
 */
using UnityEngine;

public class ObstacleCleaner : MonoBehaviour {
    public void OnTriggerEnter(Collider collider) {
        var obstacle = Obstacle.GetObstacleComponentRecursive(collider.gameObject);
        if (obstacle != null && ObjectTagHelper.GetObjectTag(obstacle) == ObjectTag.ObstacleEnemy) {
            obstacle.Hide();
        }
    }
}
