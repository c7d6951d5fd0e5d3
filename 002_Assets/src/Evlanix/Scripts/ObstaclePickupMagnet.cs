/*
 * Collects a magnet powerup. After the base step and its sound, statistics are recorded only when
 * the player controller accepts the magnet, with extra enemy-triggered counts for pickups caused
 * by an NPC.
 */
using UnityEngine;

public class ObstaclePickupMagnet : ObstaclePickup {

  public override void Pickup(bool isNPCTriggeredPickup) {
    if (IsDead) {
      return;
    }

    base.Pickup(isNPCTriggeredPickup);
    AudioController.Play("PickupMagnet");

    // A false result here skips only the counts; the sound has already played.
    if (SingletonMonoBehaviour<PlayerController>.instance.TryPickupPowerup(ItemType.PowerupMagnet)) {
      SingletonMonoBehaviour<StatisticsManager>.instance.BeginUpdate();
      SingletonMonoBehaviour<StatisticsManager>.instance.UpdateStatistic(StatisticType.PickedUpPowerup, 1);
      SingletonMonoBehaviour<StatisticsManager>.instance.UpdateStatistic(StatisticType.PickedUpMagnet, 1);
      if (isNPCTriggeredPickup) {
        SingletonMonoBehaviour<StatisticsManager>.instance.UpdateStatistic(StatisticType.PickedUpPowerupWithEnemy, 1);
        SingletonMonoBehaviour<StatisticsManager>.instance.UpdateStatistic(StatisticType.PickedUpMagnetWithEnemy, 1);
      }
      SingletonMonoBehaviour<StatisticsManager>.instance.EndUpdate();
    }
  }

}
