/*
 * Initialize stores damage, score multiplier and radius, then hands the target to the base
 * projectile; when the base reports the end of its spline, the blast is dealt around the
 * projectile's position. Every hit shares the projectile's AttackId, and the projectile itself is
 * the sender, which AttackHit counts as player-triggered.
 */
using UnityEngine;

// The bomb powerup's projectile: on arrival hits every enemy and door within its blast radius and shakes the camera.
public class ParticleEffectPowerupBomb : ParticleEffectPowerupProjectile
{
	private float _hitPoints;
	private float _scorePointsMultiplier;
	private float _blastRadius;

	public void Initialize(IAttackHitReceiver target, float hitPoints, float scorePointsMultiplier, float blastRadius)
	{
		_hitPoints = hitPoints;
		_scorePointsMultiplier = scorePointsMultiplier;
		_blastRadius = blastRadius;
		Initialize(target, false);
	}

	protected override void OnSplineEndReached()
	{
		var position = transform.position;
		// The target only steers the flight; every enemy and fixed door in the sphere is hit,
		// whether or not it was the target.
		foreach (var obstacle in Obstacle.GetObstaclesInSphere(position, _blastRadius, typeof(ObstacleEnemy), typeof(ObstacleFixedDoor)))
		{
			var receiver = obstacle as IAttackHitReceiver;
			// Dead receivers are skipped; the hit multiplier is 1, so _hitPoints is the final
			// damage.
			if (receiver != null && !receiver.IsDead)
				AttackHit.NewAttack(receiver, this, AttackId, AttackType.PowerupBomb, ItemType.None, _hitPoints, 1f, _scorePointsMultiplier);
		}
		ParticleEffectManager.Play(PowerupBomb.ExplosionParticleEffectName, position, null);
		// The camera shakes only when a CameraFollow exists.
		if (SingletonMonoBehaviour<CameraFollow>.instance != null)
			SingletonMonoBehaviour<CameraFollow>.instance.ShakeCamera(PowerupBomb.CameraShakeAmount);
	}
}
