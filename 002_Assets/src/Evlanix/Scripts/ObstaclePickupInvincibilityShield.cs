/*
 * Collects an invincibility-shield powerup. After the base step and its sound, the powerup and
 * shield counts, and their enemy-triggered variants, are recorded only if the player controller
 * accepts the powerup.
 */
using UnityEngine;

public class ObstaclePickupInvincibilityShield : ObstaclePickup {

  public override void Pickup(bool isNPCTriggeredPickup) {
    if (IsDead) {
      return;
    }

    base.Pickup(isNPCTriggeredPickup);
    AudioController.Play("PickupInvincibilityShield");

    // A refused shield still runs the base step and plays the sound; only the statistics inside
    // this block are skipped.
    if (SingletonMonoBehaviour<PlayerController>.instance.TryPickupPowerup(ItemType.PowerupInvincibilityShield)) {
      SingletonMonoBehaviour<StatisticsManager>.instance.BeginUpdate();
      SingletonMonoBehaviour<StatisticsManager>.instance.UpdateStatistic(StatisticType.PickedUpPowerup, 1);
      SingletonMonoBehaviour<StatisticsManager>.instance.UpdateStatistic(StatisticType.PickedUpInvincibilityShield, 1);
      if (isNPCTriggeredPickup) {
        SingletonMonoBehaviour<StatisticsManager>.instance.UpdateStatistic(StatisticType.PickedUpPowerupWithEnemy, 1);
        SingletonMonoBehaviour<StatisticsManager>.instance.UpdateStatistic(StatisticType.PickedUpInvincibilityShieldWithEnemy, 1);
      }
      SingletonMonoBehaviour<StatisticsManager>.instance.EndUpdate();
    }
  }

}
