/*
 * Shows the still water material until the player dies, then switches to the animated one.
 * OnDestroy unsubscribes from the static PlayerController.OnDied so the handler stops running.
 */
using UnityEngine;

public class ObstacleFixedWater : ObstacleFixed {

  public Renderer _water;
  public Material _materialAnimated;
  public Material _materialStill;

  protected override void Awake() {
    base.Awake();
    PlayerController.OnDied += PlayerController_OnDied;
    _water.material = _materialStill;
  }

  protected override void OnDestroy() {
    base.OnDestroy();

    if (Application.isPlaying) {
      _water.material = _materialStill;
    }

    PlayerController.OnDied -= PlayerController_OnDied;
  }

  private void PlayerController_OnDied(StatisticType deathReason) {
    _water.material = _materialAnimated;
  }

}
