/*
 * Both Initialize overloads store thrower, damage, multiplier and the triggering hit through Set
 * before calling the base Initialize, and differ only in the flag they pass to it (false or true).
 * On arrival the molotov itself is the hit's sender, the thrower stays reachable through Thrower,
 * and the triggering hit is passed on so the hit chain shows what led to the throw.
 */
using UnityEngine;

// The drunk enemy's molotov: flies at the player (or where the player was heading) and hurts the player on arrival.
public class ParticleEffectPowerupMolotov : ParticleEffectPowerupProjectile
{
	public float _hitRadius = 1.5f;

	private IAttackHitSender _thrower;
	private float _hitPoints;
	private float _hitPointsMultiplier;
	private AttackHit _triggerAttackHit;

	public IAttackHitSender Thrower { get { return _thrower; } }

	public void Initialize(IAttackHitReceiver target, IAttackHitSender thrower, float hitPoints, float hitPointsMultiplier, AttackHit triggerAttackHit)
	{
		Set(thrower, hitPoints, hitPointsMultiplier, triggerAttackHit);
		Initialize(target, false);
	}

	public void Initialize(IAttackHitReceiver target, IAttackHitSender thrower, float hitPoints, float hitPointsMultiplier, AttackHit triggerAttackHit, Vector3 headingNormalized)
	{
		Set(thrower, hitPoints, hitPointsMultiplier, triggerAttackHit);
		Initialize(target, true);
	}

	private void Set(IAttackHitSender thrower, float hitPoints, float hitPointsMultiplier, AttackHit triggerAttackHit)
	{
		_thrower = thrower;
		_hitPoints = hitPoints;
		_hitPointsMultiplier = hitPointsMultiplier;
		_triggerAttackHit = triggerAttackHit;
	}

	protected override void OnSplineEndReached()
	{
		// Hits only if the target's center is within _hitRadius of where the projectile ended,
		// e.g. a target 2 m away with radius 1.5 is missed; the score multiplier is 1.
		if (Target != null && Vector3.Distance(Target.GetWorldCenterPosition(), transform.position) <= _hitRadius)
			AttackHit.NewAttack(Target, this, AttackId, AttackType.EnemyMolotov, ItemType.None, _hitPoints, _hitPointsMultiplier, 1f, _triggerAttackHit);
	}
}
