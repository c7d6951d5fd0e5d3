/*
 * Exposes the inspector-assigned _targetingCollider as this obstacle's targeting collider.
 */
using UnityEngine;

public class ObstacleFixedTargetable : ObstacleFixed {

  public Collider _targetingCollider;

  protected override Collider GetTargetingCollider() {
    return _targetingCollider;
  }

}
