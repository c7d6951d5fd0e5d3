/*
 * Gives the enemy a sword-swing special attack that it can lose. Certain heavy hits knock the
 * sword out as a pickup, after which no special attack is offered. The notify phase ends after a
 * difficulty-randomized delay or as soon as the player is within strike range. The actual-attack
 * animation then runs a short coroutine that hits nearby enemies once and polls the player every
 * 0.05 s. Hide marks the sword as held again and schedules any dropped pickup for removal.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using ZensaLor;

public class ObstacleEnemySamuraiArmed : ObstacleEnemySpecialAttack
{
	public float _swordStrikeDistance = 5.0f;
	public float _specialAttackFieldOfView = 60.0f;
	public float _specialAttackHitDetectionDuration = 0.3f;
	
	public ObstaclePickupSamuraiSword _swordPickupPrefab;
	public GameObject _sword;
	
	/// <summary>
	/// True only during the hit-detection window; the coroutine stops polling when it turns false.
	/// </summary>
	public bool IsSwingingSword
	{
		get; private set;
	}
	
	/// <summary>
	/// One id per attack, shared by every hit a single swing deals.
	/// </summary>
	int _specialAttackId = int.MinValue;
	bool _isHoldingSword = true;
	ObstaclePickupSamuraiSword _swordPickupInstance;
	Timer _specialAttackNotifyDurationTimer;

	protected override void Reset ()
	{
		base.Reset ();
		_sword.SetActive(true);
	}
	
	public override void Hide ()
	{
		AttachSword();
		base.Hide ();
	}
	
	public override bool CanBeAttackedWithAttackHit (AttackHit attackHit)
	{
		// These rules apply only while the special attack runs and the hit comes from the player.
		if (IsSpecialAttackingPlayer && attackHit.Sender is PlayerController)
		{
			if (PlayerController.PowerupManager.CurrentPowerup == ItemType.PowerupKnockbackInvincibility
					|| PlayerController.PowerupManager.CurrentPowerup == ItemType.PowerupStrengthBoost
					|| attackHit.AttackWeapon == ItemType.WeaponSamuraiSword)
			{
				return true;
			}
			else if (SingletonMonoBehaviour<PlayerController>.instance.TimeSinceLastHammerChop < 0.5f)
			{
				return true;
			}
			else
			{
				AttackType attackType = attackHit.AttackType;
				
				// These melee types are refused mid-swing; every other type falls through to the
				// base check.
				if (attackType == AttackType.SwordSwing
						|| attackType == AttackType.Uppercut
						|| attackType == AttackType.Chop360
						|| attackType == AttackType.Uppercut360)
				{
					return false;
				}
			}
		}
		
		return base.CanBeAttackedWithAttackHit(attackHit);
	}

	protected override float HandleAttackHit (AttackHit attackHit)
	{
		// Any handled hit interrupts the swing before the disarm check.
		StopSpecialAttackPlayerActual();
		
		// check if this should remove the sword
		switch(attackHit.AttackType)
		{
		// Only these attack types can knock the sword loose.
		case AttackType.HammerChop:
		case AttackType.HammerChopBlast:
		case AttackType.DragonDash:
		case AttackType.PowerupBomb:
			TryDetachSword();
			break;
		}
		
		return base.HandleAttackHit (attackHit);
	}

 	protected override void OnAnimatorStateEvent_SpecialAttackPlayerNotify(AnimatorStateEventSender.AnimatorStateEvent animatorStateEvent)
	{
		base.OnAnimatorStateEvent_SpecialAttackPlayerNotify(animatorStateEvent);
		
		if (animatorStateEvent == AnimatorStateEventSender.AnimatorStateEvent.Begin)
		{
			_specialAttackNotifyDurationTimer = Timer.StartNew(GetDifficultyRandomizedSpecialAttackNotifyDuration());
			AudioController.Play("ZombieSamuraiSwordSwingNotify");
		}
		
		// Reaching strike distance (5 by default) skips the rest of the wait.
		if ((_specialAttackNotifyDurationTimer != null && _specialAttackNotifyDurationTimer.IsFinished(TimeType.GameTime))
			 || Vector3.Distance(GetWorldCenterPosition(), SingletonMonoBehaviour<PlayerController>.instance.GetWorldCenterPosition()) <= _swordStrikeDistance)
		{
			_specialAttackNotifyDurationTimer = null;
			IsSpecialAttackNotifyDelayComplete = true;
		}
	}
	
	protected override void OnAnimatorStateEvent_SpecialAttackPlayerActual(AnimatorStateEventSender.AnimatorStateEvent animatorStateEvent)
	{
		base.OnAnimatorStateEvent_SpecialAttackPlayerActual(animatorStateEvent);
		
		if (animatorStateEvent == AnimatorStateEventSender.AnimatorStateEvent.Begin)
		{
			if (_isHoldingSword)
			{
				// attack
				StartSpecialAttackPlayerActual();
			}
			else
			{
				// got to the attack animation but the sword has been lost
				StopSpecialAttackPlayerActual();
			}
		}
		
		// The swing window also closes when the attack animation ends.
		if (animatorStateEvent == AnimatorStateEventSender.AnimatorStateEvent.End)
		{
			StopSpecialAttackPlayerActual();
		}
	}
	
	protected override void OnPhysicsStateEvent_SpecialAttackPlayer ()
	{
		base.OnPhysicsStateEvent_SpecialAttackPlayer ();
		
		// Turns twice as fast as the base rate while attacking.
		RigidbodyCharacterController.LookAtSlowly(SingletonMonoBehaviour<PlayerController>.instance.transform.position, _turnAnglePerSecond * 2.0f);
	}
	
	protected override void OnCollidedWithPlayer (PlayerController playerController)
	{
		if (IsSpecialAttackingPlayer)
		{
			AttackTarget(playerController);
		}
		else
		{
			base.OnCollidedWithPlayer (playerController);
		}
	}
	
	void TryDetachSword()
	{
		if (_isHoldingSword == false)
			return;
		
		_swordPickupInstance = _swordPickupPrefab.InstantiateReplacement(_sword.transform, false, true);
		
		// Disarming takes effect only if a pickup was spawned; otherwise the enemy keeps its
		// sword.
		if (_swordPickupInstance != null)
		{
			IsSpecialAttackingPlayer = false;
			StopSpecialAttackPlayerActual();
			
			_isHoldingSword = false;
			_sword.SetActive(false);
			
			SingletonMonoBehaviour<StatisticsManager>.instance.UpdateStatistic(StatisticType.EnemyDisarmedZombieSamurai, 1);
		}
	}
	
	void AttachSword()
	{
		_sword.SetActive(false);
		_isHoldingSword = true;
		
		// A dropped pickup gets a delayed auto-destruct and is no longer tracked.
		if (_swordPickupInstance != null)
		{
			_swordPickupInstance.AutoDestructDelayed(15);
			_swordPickupInstance = null;
		}
	}
	
	protected override void StartSpecialAttackPlayer()
	{
		base.StartSpecialAttackPlayer();
		
		IsSwingingSword = false;
		_specialAttackId = AttackIdGenerator.GetNextAttackId();
	}
	
	void StartSpecialAttackPlayerActual()
	{	
		IsSwingingSword = true;
		StartCoroutine(SpecialAttackPlayerActualLoop(_specialAttackHitDetectionDuration));
		AudioController.Play("ZombieSamuraiSwordSwingActual");
	}
	
	void StopSpecialAttackPlayerActual()
	{
		IsSwingingSword = false;
		IsSpecialAttackingPlayer = false;
	}
	
	IEnumerator SpecialAttackPlayerActualLoop(float duration)
	{
		// The center is captured once for the enemy sweep; the player check re-reads the position
		// on each pass.
		Vector3 worldCenterPosition = GetWorldCenterPosition();
		Timer timer = Timer.StartNew(_specialAttackHitDetectionDuration);
		
		// Other enemies in range and in view are hit once, at the start of the swing.
		List<Obstacle> obstacles = Obstacle.GetObstaclesInSphere(transform.position, _swordStrikeDistance, new System.Type[]{ typeof(ObstacleEnemy) });
		foreach (IAttackHitReceiver target in obstacles.Where(item => item is IAttackHitReceiver && CanAttackTarget(worldCenterPosition, (IAttackHitReceiver)item)))
		{
			AttackTarget(target);
		}
		
		// Polls until the player is hit, the timer ends or the swing is stopped, so the player is
		// hit at most once per swing.
		while (IsSwingingSword && timer.IsFinished(TimeType.GameTime) == false)
		{
			if (CanAttackTarget(GetWorldCenterPosition(), SingletonMonoBehaviour<PlayerController>.instance))
			{
				AttackTarget(SingletonMonoBehaviour<PlayerController>.instance);
				yield break;
			}

			yield return new WaitForSeconds(0.05f);
		}
	}
	
	void AttackTarget(IAttackHitReceiver target)
	{
		AttackHit.NewAttack(target, this, _specialAttackId, AttackType.EnemySwordSwing, ItemType.None, 1, 1, 1, null);
	}

	bool CanAttackTarget(Vector3 fromPosition, IAttackHitReceiver target)
	{
		Vector3 targetPosition = target.GetWorldCenterPosition();
		// Both distance and view angle (60 by default) must hold.
		return Vector3.Distance(fromPosition, targetPosition) <= _swordStrikeDistance
			&& transform.IsInFieldOfView(targetPosition, _specialAttackFieldOfView);
	}

	public override bool CanSpecialAttack
	{
		get
		{
			return _isHoldingSword && base.CanSpecialAttack;
		}
	}
}
