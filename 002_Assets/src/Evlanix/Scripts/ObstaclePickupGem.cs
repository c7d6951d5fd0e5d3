/*
 * Collects a gem: it plays the coin pickup sound and adds one to the gem count, and also to the
 * enemy-triggered gem count when an NPC caused the pickup.
 */
using UnityEngine;

public class ObstaclePickupGem : ObstaclePickup {

  public override void Pickup(bool isNPCTriggeredPickup) {
    if (IsDead) {
      return;
    }

    base.Pickup(isNPCTriggeredPickup);
    AudioController.Play("PickupCoin");

    int totalGemsAfterRollOver = SingletonMonoBehaviour<StatisticsManager>.instance.UpdateStatistic(StatisticType.PickedUpGem, 1);
    if (isNPCTriggeredPickup) {
      SingletonMonoBehaviour<StatisticsManager>.instance.UpdateStatistic(StatisticType.PickedUpGemWithEnemy, 1);
    }
  }

}
