/*
 * Collects a fireball powerup whose type is held in a field. The sound always plays once the
 * object is live, while the powerup and fireball counts, and their enemy-triggered variants, are
 * recorded only if the player controller accepts the powerup.
 */
using UnityEngine;

public class ObstaclePickupFireball : ObstaclePickup {

  private ItemType _powerupType = ItemType.PowerupFireball;

  public override void Pickup(bool isNPCTriggeredPickup) {
    if (IsDead) {
      return;
    }

    base.Pickup(isNPCTriggeredPickup);
    AudioController.Play("PickupFireball");

    // A false result leaves the base step and sound already done; only the statistics are skipped.
    if (SingletonMonoBehaviour<PlayerController>.instance.TryPickupPowerup(_powerupType)) {
      SingletonMonoBehaviour<StatisticsManager>.instance.BeginUpdate();
      SingletonMonoBehaviour<StatisticsManager>.instance.UpdateStatistic(StatisticType.PickedUpPowerup, 1);
      SingletonMonoBehaviour<StatisticsManager>.instance.UpdateStatistic(StatisticType.PickedUpFireball, 1);
      if (isNPCTriggeredPickup) {
        SingletonMonoBehaviour<StatisticsManager>.instance.UpdateStatistic(StatisticType.PickedUpPowerupWithEnemy, 1);
        SingletonMonoBehaviour<StatisticsManager>.instance.UpdateStatistic(StatisticType.PickedUpFireballWithEnemy, 1);
      }
      SingletonMonoBehaviour<StatisticsManager>.instance.EndUpdate();
    }
  }

}
