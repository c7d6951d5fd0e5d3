/*
 * Collects a character-morph powerup whose type is held in a field. The sound plays on every live
 * pickup, but the powerup and player-morph counts rise only when the player controller accepts the
 * powerup.
 */
using UnityEngine;

public class ObstaclePickupCharacterMorph : ObstaclePickup {

  private ItemType _powerupType = ItemType.PowerupCharacterMorph;

  public override void Pickup(bool isNPCTriggeredPickup) {
    if (IsDead) {
      return;
    }

    base.Pickup(isNPCTriggeredPickup);
    AudioController.Play("PickupPlayerMorph");

    // When TryPickupPowerup returns false, the base step and sound have already run; only the
    // statistics are skipped.
    if (SingletonMonoBehaviour<PlayerController>.instance.TryPickupPowerup(_powerupType)) {
      SingletonMonoBehaviour<StatisticsManager>.instance.BeginUpdate();
      SingletonMonoBehaviour<StatisticsManager>.instance.UpdateStatistic(StatisticType.PickedUpPowerup, 1);
      SingletonMonoBehaviour<StatisticsManager>.instance.UpdateStatistic(StatisticType.PickedUpPlayerMorph, 1);
      if (isNPCTriggeredPickup) {
        SingletonMonoBehaviour<StatisticsManager>.instance.UpdateStatistic(StatisticType.PickedUpPowerupWithEnemy, 1);
        SingletonMonoBehaviour<StatisticsManager>.instance.UpdateStatistic(StatisticType.PickedUpPlayerMorphWithEnemy, 1);
      }
      SingletonMonoBehaviour<StatisticsManager>.instance.EndUpdate();
    }
  }

}
