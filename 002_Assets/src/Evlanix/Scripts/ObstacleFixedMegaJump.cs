using UnityEngine;

public class ObstacleFixedMegaJump : ObstacleFixed {

  /// <summary>
  /// int.MinValue means "not computed yet". The mask is built on first use and cached for the
  /// lifetime of the class.
  /// </summary>
  private static int OBSTACLE_ENEMY_LAYER_MASK = int.MinValue;
  private static int ObstacleEnemyLayerMask {
    get {
      if (OBSTACLE_ENEMY_LAYER_MASK == int.MinValue) {
        OBSTACLE_ENEMY_LAYER_MASK = LayerMaskUtil.NewWithLayers(UnityEngine.LayerMask.NameToLayer("" + ObjectTag.ObstacleEnemy)).value;
      }      
      return OBSTACLE_ENEMY_LAYER_MASK;
    }
  }

  /**
    * @param deltaMovementDistance is the distance the vehicle will have moved in the next frame
    * @param direction is the direction the vehicle is moving towards, normalized
    * @param origin is the world position of the vehicle (considered at the very bottom)
    * @param capsuleColliderRadius is the width of the capsule collider of the vehicle
    * @return true if the vehicle should perform mega jump
    */
  public static bool TryFindMegaJumpByRaycast(float deltaMovementDistance, Vector3 direction,
      Vector3 origin, float capsuleColliderRadius, Collider callingCollider, out float secondsToImpact) {
    // Adds the radius to the reach, so a mega jump obstacle up to one radius beyond this frame's
    // travel still counts as hit.
    float maxDistance = deltaMovementDistance + capsuleColliderRadius;

    RaycastHit hit = new RaycastHit();
    if (Physics.Raycast(origin, direction, out hit, maxDistance, ObstacleEnemyLayerMask)) {
      if (ObjectTagHelper.GetObjectTag(hit.collider) == ObjectTag.ObstacleMegaJump) {
        Log.Debug(SingletonMonoBehaviour<PlayerController>.instance, "Raycast hit {4} from origin {0} to target {1} from a distance of {2} and expected a max distance of {3}",
            origin, hit.point, hit.distance, maxDistance, ObjectTagHelper.GetObjectTag(hit.collider));

        // Measured along z to the collider's bounds center, not to the hit point.
        // deltaMovementDistance must be nonzero.
        float deltaZ = hit.collider.bounds.center.z - origin.z;
        float deltaZPerFrame = deltaZ / deltaMovementDistance;
        // The z gap is counted in frames and then turned into seconds. For example, 3 / 1.5 = 2
        // frames, and 2 × 0.02 s = 0.04 s.
        secondsToImpact = deltaZPerFrame * Time.deltaTime;

        return true;
      }
    }

    // -1 is the "no mega jump" value that pairs with the false return.
    secondsToImpact = -1f;
    return false;
  }

}
