/*
 * Initialize stores damage and score multiplier before the base Initialize; on arrival only the
 * target is hit, if it is still alive, with a hit multiplier of 1, and the explosion plays where
 * the projectile is, even with no hit.
 */
using UnityEngine;

// The fireball powerup's projectile: hits its target on arrival and explodes.
public class ParticleEffectPowerupFireball : ParticleEffectPowerupProjectile
{
	private float _hitPoints;
	private float _scorePointsMultiplier;

	public void Initialize(IAttackHitReceiver target, float hitPoints, float scorePointsMultiplier)
	{
		_hitPoints = hitPoints;
		_scorePointsMultiplier = scorePointsMultiplier;
		Initialize(target, false);
	}

	protected override void OnSplineEndReached()
	{
		if (Target != null && !Target.IsDead)
			AttackHit.NewAttack(Target, this, AttackId, AttackType.PowerupFireball, ItemType.None, _hitPoints, 1f, _scorePointsMultiplier);
		ParticleEffectManager.Play(PowerupFireball.ExplosionParticleEffectName, transform.position, null);
	}
}
