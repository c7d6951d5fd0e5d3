/*
 * Handles collecting a strength boost pickup: plays a sound, and if the player accepts the
 * powerup, counts it in the statistics, with extra counts when an NPC triggered it.
 */
using UnityEngine;

public class ObstaclePickupStrengthBoost : ObstaclePickup
{
    public override void Pickup(bool isNPCTriggeredPickup)
    {
        // Leaves a dead pickup with no sound, grant or statistics.
        if (IsDead)
        {
            return;
        }

        base.Pickup(isNPCTriggeredPickup);
        AudioController.Play("PickupStrengthBoost");

        // The sound plays even if the player refuses the powerup, but statistics count only an
        // accepted one.
        if (PlayerController.instance.TryPickupPowerup(ItemType.PowerupStrengthBoost))
        {
            // Every counter change sits between BeginUpdate and EndUpdate.
            StatisticsManager.instance.BeginUpdate();

            StatisticsManager.instance.UpdateStatistic(StatisticType.PickedUpPowerup, 1);
            StatisticsManager.instance.UpdateStatistic(StatisticType.PickedUpStrengthBoost, 1);
            if (isNPCTriggeredPickup)
            {
                StatisticsManager.instance.UpdateStatistic(StatisticType.PickedUpPowerupWithEnemy, 1);
                StatisticsManager.instance.UpdateStatistic(StatisticType.PickedUpStrengthBoostWithEnemy, 1);
            }

            StatisticsManager.instance.EndUpdate();
        }
    }
}
