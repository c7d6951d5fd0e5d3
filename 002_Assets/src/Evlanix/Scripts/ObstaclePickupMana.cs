/*
 * Collects mana: it plays its sound, counts the pickup (and an enemy-triggered pickup when an NPC
 * caused it), then gives the player one unit of mana.
 */
using UnityEngine;

public class ObstaclePickupMana : ObstaclePickup {

  public override void Pickup(bool isNPCTriggeredPickup) {
    if (IsDead) {
      return;
    }

    base.Pickup(isNPCTriggeredPickup);
    AudioController.Play("PickupMana");

    SingletonMonoBehaviour<StatisticsManager>.instance.UpdateStatistic(StatisticType.PickedUpMana, 1);
    if (isNPCTriggeredPickup) {
      SingletonMonoBehaviour<StatisticsManager>.instance.UpdateStatistic(StatisticType.PickedUpManaWithEnemy, 1);
    }
    SingletonMonoBehaviour<PlayerController>.instance.GiveMana(1f);
  }

}
