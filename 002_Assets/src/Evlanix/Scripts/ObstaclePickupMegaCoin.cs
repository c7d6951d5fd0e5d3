using UnityEngine;

/// <summary>
/// Collects a mega coin, adding several coins to the coin count at once and one to the mega-coin
/// count, with the enemy-triggered count only for the mega coin.
/// </summary>
public class ObstaclePickupMegaCoin : ObstaclePickup {

  /// <summary>
  /// Added to the coin count on each pickup; as a public field it can be changed per instance.
  /// </summary>
  public int _coinRewardAmount = 5;

  public override void Pickup(bool isNPCTriggeredPickup) {
    if (IsDead) {
      return;
    }

    base.Pickup(isNPCTriggeredPickup);
    AudioController.Play("PickupCoin");

    SingletonMonoBehaviour<StatisticsManager>.instance.BeginUpdate();
    // With the default reward of 5, a single pickup raises the coin count by 5 but the mega-coin
    // count by 1.
    int totalCoinsAfterRollOver = SingletonMonoBehaviour<StatisticsManager>.instance.UpdateStatistic(StatisticType.PickedUpCoin, _coinRewardAmount);
    SingletonMonoBehaviour<StatisticsManager>.instance.UpdateStatistic(StatisticType.PickedUpMegaCoin, 1);
    if (isNPCTriggeredPickup) {
      SingletonMonoBehaviour<StatisticsManager>.instance.UpdateStatistic(StatisticType.PickedUpMegaCoinWithEnemy, 1);
    }
    SingletonMonoBehaviour<StatisticsManager>.instance.EndUpdate();
  }

}
