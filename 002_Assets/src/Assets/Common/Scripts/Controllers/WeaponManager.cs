/*
 * Tracks the player's current weapon and passes each change to the SwordController and the static
 * OnWeaponChanged event. Awake subscribes to player skill and attack-hit events and equips the
 * match weapon; OnDestroy unsubscribes. While the samurai sword is held, each distinct attack that
 * lands uses one charge. When the charges run out, a sword pickup is spawned where the sword was
 * and the match weapon is equipped again.
 */
using System;
using UnityEngine;
using ZensaLor;

public class WeaponManager : MonoBehaviour {

	[SerializeField] SwordController _swordController;

	public static Action<ItemType> OnWeaponChanged;

	public ObstaclePickupSamuraiSword _swordPickupPrefab;

	public ParticleSystem _dasherDragonDashParticleSystem;
	public Transform _dragonDashPowerballHand;
	public Transform _dragonDashPowerballSword;

	public ItemType CurrentWeapon {
		get;
		private set;
	}

	private ItemType _defaultWeapon;

	public int _samuraiSwordMaxAttacks = 10;
	private int _samuraiSwordAttacksRemaining;
	/// <summary>
	/// Hits whose AttackId equals this value are treated as already counted; it starts at
	/// Int32.MinValue, so any other first id is counted.
	/// </summary>
	private int _lastSamuraiSwordAttackId = Int32.MinValue;

	private void Awake() {
		PlayerController.OnSkillUsed += PlayerController_OnSkillUsed;
		AttackHit.OnAttackHit += AttackHit_OnAttackHit;

		_samuraiSwordAttacksRemaining = _samuraiSwordMaxAttacks;

		Reset();
	}

	private void OnDestroy() {
		PlayerController.OnSkillUsed -= PlayerController_OnSkillUsed;
		AttackHit.OnAttackHit -= AttackHit_OnAttackHit;
	}

	public void Reset() {
		// initial setup
		_defaultWeapon = MatchSetup.MatchWeapon;
		ChangeWeapon(_defaultWeapon);
	}

	public void ChangeWeapon(ItemType weapon) {
		bool changedWeapon = CurrentWeapon != weapon;
		CurrentWeapon = weapon;
		_swordController.ChangeSword(weapon);
		if(weapon == ItemType.WeaponSamuraiSword) {
			// reset samurai sword attack counter
			_samuraiSwordAttacksRemaining = _samuraiSwordMaxAttacks;
		}
		ActionUtils.TryCall(OnWeaponChanged, weapon);
	}

	private void AttackHit_OnAttackHit(AttackHit attackHit) {
		if(CurrentWeapon != ItemType.WeaponSamuraiSword || attackHit.AttackWeapon != ItemType.WeaponSamuraiSword || attackHit.AttackId == _lastSamuraiSwordAttackId) {
			return;
		}

		// only handle hit once
		_lastSamuraiSwordAttackId = attackHit.AttackId;

		// Decrements first, then tests: with 10 max attacks, the tenth distinct attack reaches 0,
		// refills the counter and drops the sword.
		if((--_samuraiSwordAttacksRemaining <= 0)) {
			_samuraiSwordAttacksRemaining = _samuraiSwordMaxAttacks;
			if(_swordController.CurrentSword != null) {
				_swordPickupPrefab.InstantiateReplacement(_swordController.CurrentSword.transform, true, false);
			}
			Reset();
		}
	}

	private void PlayerController_OnSkillUsed(ItemType skill) {
		if(skill != ItemType.SkillDragonDashAttack) {
			return;
		}

		Transform powerBallParentTransform = null;
		if(CurrentWeapon == ItemType.WeaponDasher) {
			// Calling Stop and Clear before Play restarts the particles from empty, even if a
			// previous dash is still playing.
			_dasherDragonDashParticleSystem.Stop();
			_dasherDragonDashParticleSystem.Clear();
			_dasherDragonDashParticleSystem.Play();
			powerBallParentTransform = _dragonDashPowerballSword;
		}else{
			powerBallParentTransform = _dragonDashPowerballHand;
		}

		ParticleEffectDragonDashPowerBall powerBall = (ParticleEffectDragonDashPowerBall)ParticleEffectManager.Play("DragonDashPowerBall", powerBallParentTransform.position, null);
		powerBall.Initialize(powerBallParentTransform);
	}
}
