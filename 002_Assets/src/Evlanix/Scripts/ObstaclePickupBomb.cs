/*
 * Collects a bomb powerup. After the base pickup step and its sound, statistics are recorded only
 * if the player controller accepts the powerup, with extra enemy-triggered counts when an NPC
 * caused the pickup.
 */
using UnityEngine;

public class ObstaclePickupBomb : ObstaclePickup {

  public override void Pickup(bool isNPCTriggeredPickup) {
    // Returns early once dead, so a repeated call plays no sound and counts nothing.
    if (IsDead) {
      return;
    }

    base.Pickup(isNPCTriggeredPickup);
    AudioController.Play("PickupBomb");

    if (SingletonMonoBehaviour<PlayerController>.instance.TryPickupPowerup(ItemType.PowerupBomb)) {
      SingletonMonoBehaviour<StatisticsManager>.instance.BeginUpdate();
      SingletonMonoBehaviour<StatisticsManager>.instance.UpdateStatistic(StatisticType.PickedUpPowerup, 1);
      SingletonMonoBehaviour<StatisticsManager>.instance.UpdateStatistic(StatisticType.PickedUpBomb, 1);
      if (isNPCTriggeredPickup) {
        SingletonMonoBehaviour<StatisticsManager>.instance.UpdateStatistic(StatisticType.PickedUpPowerupWithEnemy, 1);
        SingletonMonoBehaviour<StatisticsManager>.instance.UpdateStatistic(StatisticType.PickedUpBombWithEnemy, 1);
      }
      SingletonMonoBehaviour<StatisticsManager>.instance.EndUpdate();
    }
  }

}
