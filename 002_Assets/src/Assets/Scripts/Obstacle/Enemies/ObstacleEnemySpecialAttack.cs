/*
 * Supplies difficulty helpers for enemy special attacks: a jittered notify delay and a random
 * hard-attack roll.
 */
using UnityEngine;
using ZensaLor;

public class ObstacleEnemySpecialAttack : ObstacleEnemy
{
	public float _specialAttackNotifyDuration = 0.3f;
	public float _hardAttackTriggerDifficulty = 0.5f;
	
	protected float GetDifficultyRandomizedSpecialAttackNotifyDuration()
	{
		float randomizedRange = 0.15f;
		
		if (SingletonMonoBehaviour<GameStatus>.instance.Difficulty >= 0.5f)
		{
			// With 0.3, the delay falls between 0.15 and 0.3.
			return _specialAttackNotifyDuration - randomizedRange + randomizedRange * Random.value;
		}
		
		return _specialAttackNotifyDuration;
	}

	protected bool ShouldPerformHardAttack()
	{
		float difficulty = SingletonMonoBehaviour<GameStatus>.instance.Difficulty;
		// Example: trigger 0.5 and difficulty 0.8 give 0.3/0.5×0.5 = 0.3, a 30% hard-attack
		// chance.
		float specialAttackDifficulty = Mathf.Clamp01(difficulty - _hardAttackTriggerDifficulty) / (1.0f - _hardAttackTriggerDifficulty) * 0.5f;
		
		// at hard difficulty, start potentially making hard attacks			
		return difficulty >= (1.0f - _hardAttackTriggerDifficulty)
				&& Random.value <= specialAttackDifficulty;
	}
}
