/*
 * Collects a health pickup: it plays its sound and gives the player one unit of health, then
 * records the powerup and health counts, plus enemy-triggered counts when an NPC caused the
 * pickup.
 */
using UnityEngine;

public class ObstaclePickupHealth : ObstaclePickup {

  public override void Pickup(bool isNPCTriggeredPickup) {
    if (IsDead) {
      return;
    }

    base.Pickup(isNPCTriggeredPickup);
    AudioController.Play("PickupHealth");

    // Unlike the powerup pickups, nothing here is conditional: health is given and the statistics
    // are recorded on every live pickup.
    SingletonMonoBehaviour<PlayerController>.instance.GiveHealth(1f);

    SingletonMonoBehaviour<StatisticsManager>.instance.BeginUpdate();
    SingletonMonoBehaviour<StatisticsManager>.instance.UpdateStatistic(StatisticType.PickedUpPowerup, 1);
    SingletonMonoBehaviour<StatisticsManager>.instance.UpdateStatistic(StatisticType.PickedUpHealth, 1);
    if (isNPCTriggeredPickup) {
      SingletonMonoBehaviour<StatisticsManager>.instance.UpdateStatistic(StatisticType.PickedUpPowerupWithEnemy, 1);
      SingletonMonoBehaviour<StatisticsManager>.instance.UpdateStatistic(StatisticType.PickedUpHealthWithEnemy, 1);
    }
    SingletonMonoBehaviour<StatisticsManager>.instance.EndUpdate();
  }

}
