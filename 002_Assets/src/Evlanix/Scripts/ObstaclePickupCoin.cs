/*
 * Collects a coin, counts it (and counts an enemy-triggered coin when an NPC caused it), and plays
 * a sound whose pitch step rises over quick successive pickups.
 */
using UnityEngine;
using ZensaLor;

public class ObstaclePickupCoin : ObstaclePickup {

  public override void Pickup(bool isNPCTriggeredPickup) {
    if (IsDead) {
      return;
    }

    base.Pickup(isNPCTriggeredPickup);
    PlayPickupSound();

    int totalCoinsAfterRollOver = SingletonMonoBehaviour<StatisticsManager>.instance.UpdateStatistic(StatisticType.PickedUpCoin, 1);
    if (isNPCTriggeredPickup) {
      SingletonMonoBehaviour<StatisticsManager>.instance.UpdateStatistic(StatisticType.PickedUpCoinWithEnemy, 1);
    }
  }

  /// <summary>
  /// These are static, so every coin shares one timer and pitch step; the timer is created on the
  /// first pickup.
  /// </summary>
  private static Stopwatch _coinPitchStopwatch;
  private static float _pitchShiftOverride = 0;
  private void PlayPickupSound() {
    if (_coinPitchStopwatch == null) {
      _coinPitchStopwatch = Stopwatch.StartNew();
      _pitchShiftOverride = 0f;
    } else if (_coinPitchStopwatch.GetElapsedTime(TimeType.GameTime) > 0.35f) {
      _pitchShiftOverride = 0f;
      _coinPitchStopwatch.Restart();
    } else {
      _pitchShiftOverride++;
      _coinPitchStopwatch.Restart();
    }

    AudioController.Play("PickupCoin", 1f, 0f, 0f, _pitchShiftOverride);
  }

}
