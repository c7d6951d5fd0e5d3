/*
 * Turns the special attack into a leap at the player: a z-only tween drives forward motion and an
 * optional spline supplies the rise and fall. The notify phase waits a difficulty-randomized
 * delay, then commits only if the player is within 5 units vertically. The actual-attack animation
 * starts the tween 0.1 s later. Each physics step turns the tween delta into forward movement,
 * adds the arc's height change or gravity, and ends the jump on arc completion, on passing or
 * nearing the player, or when the tween ends.
 */
using UnityEngine;
using ZensaLor;

public class ObstacleEnemyNinjaJumper : ObstacleEnemySpecialAttack
{
	/// <summary>
	/// Backed by the animator's IsJumpComplete parameter rather than a field.
	/// </summary>
	public bool IsJumpComplete
	{
		get { return _playerAnimator.GetBool("IsJumpComplete"); }
		protected set { _playerAnimator.SetBool("IsJumpComplete", value); }
	}
	
	public float _specialAttackJumpSpeed = 40.0f;
	public float _specialAttackJumpSpeedFast = 60.0f;
	public float _specialAttackJumpSpeedMin = 20.0f;
	
	bool _isActuallyAttacking = false;
	int _specialAttackId = int.MinValue;
	GoSpline _jumpArc;
	float _jumpDuration;
	float _jumpDurationElapsed;
	bool _isHardSpecialAttack;
	Timer _specialAttackNotifyDurationTimer;
		
	protected override void OnPhysicsStateEvent_SpecialAttackPlayer ()
	{
		base.OnPhysicsStateEvent_SpecialAttackPlayer ();
		
		// A normal attack turns at a third of the base rate, a hard one at the full rate.
		float curveWeight = _isHardSpecialAttack ? 1 : 3;
		RigidbodyCharacterController.LookAtSlowly(SingletonMonoBehaviour<PlayerController>.instance.transform.position, _turnAnglePerSecond / curveWeight);
		
		// Until the tween starts, the enemy only turns.
		if (_isActuallyAttacking == false)
			return;
		
		// Forward motion never drops below the minimum speed. Example: 20 units/s over a 0.02 s
		// step gives at least 0.4 units, even when the CircOut tween's delta has tailed off.
		float minDelta = _specialAttackJumpSpeedMin * Time.deltaTime;
		float addDelta = Mathf.Max(Vector3TweenWrapper.ValueDelta.z, minDelta);
		// Assignment replaces any movement set earlier this step.
		FixedUpateDeltaMovement = transform.TransformDirection(Vector3.forward * addDelta);
		
		if (_jumpArc != null)
		{
			// Height change is the arc's y at the next elapsed fraction minus the current one.
			// Example: duration 0.5, elapsed 0.1 and a 0.02 s step sample 0.2 and 0.24.
			float percent = Mathf.Clamp01(_jumpDurationElapsed / _jumpDuration);
			float nextPercent = Mathf.Clamp01((_jumpDurationElapsed + Time.deltaTime) / _jumpDuration);
			float curY = _jumpArc.getPointOnPath(percent).y;
			float curNextY = _jumpArc.getPointOnPath(nextPercent).y;
			float addY = curNextY - curY;
			_jumpDurationElapsed += Time.deltaTime;

			FixedUpateDeltaMovement += new Vector3(0, addY, 0);
			
			// Once the arc is done it is dropped, so later steps fall under gravity instead.
			if (nextPercent == 1.0f)
			{
				_jumpArc = null;
				SetIsJumpComplete();
			}
		}
		else
		{
			FixedUpateDeltaMovement += GetGravityVector(false);
		}
		
		Vector3TweenWrapper.ValueDelta = Vector3.zero;
		
		Vector3 thisWorldCenter = GetWorldCenterPosition();
		Vector3 playerWorldCenter = SingletonMonoBehaviour<PlayerController>.instance.GetWorldCenterPosition();
		
		// Landing is flagged once the player is ahead in z or within 2 units, while the tween
		// keeps running.
		if (playerWorldCenter.z > thisWorldCenter.z || Vector3.Distance(thisWorldCenter, playerWorldCenter) <= 2.0f)
		{
			SetIsJumpComplete();
		}
		
		// Tween finished: the attack ends and the jump is marked complete.
		if (Vector3TweenWrapper.IsTweenRunning == false)
		{
			IsSpecialAttackingPlayer = false;
			SetIsJumpComplete();
		}
	}

	protected override void OnAnimatorStateEvent_SpecialAttackPlayerNotify(AnimatorStateEventSender.AnimatorStateEvent animatorStateEvent)
	{
		base.OnAnimatorStateEvent_SpecialAttackPlayerNotify(animatorStateEvent);
		
		if (animatorStateEvent == AnimatorStateEventSender.AnimatorStateEvent.Begin)
		{
			_specialAttackNotifyDurationTimer = Timer.StartNew(GetDifficultyRandomizedSpecialAttackNotifyDuration());
		}
		
		if (_specialAttackNotifyDurationTimer != null && _specialAttackNotifyDurationTimer.IsFinished(TimeType.GameTime))
		{
			_specialAttackNotifyDurationTimer = null;
			IsSpecialAttackNotifyDelayComplete = true;
			
			// got to the end of the notify animation while within range, go ahead
			IsSpecialAttackingPlayer = IsPlayerWithinYDistance(5);
		}
	}

	protected override void OnAnimatorStateEvent_SpecialAttackPlayerActual(AnimatorStateEventSender.AnimatorStateEvent animatorStateEvent)
	{
		base.OnAnimatorStateEvent_SpecialAttackPlayerActual(animatorStateEvent);
		
		if (animatorStateEvent == AnimatorStateEventSender.AnimatorStateEvent.Begin)
		{
			ActionUtils.CallDelayed(this, 0.1f, StartSpecialAttackPlayerTween);
		}
	}
	
	protected override void StartSpecialAttackPlayer ()
	{
		base.StartSpecialAttackPlayer ();
		
		// Resets per-attack state and takes a fresh attack id for this attack's landing hit.
		IsJumpComplete = false;
		_isActuallyAttacking = false;
		_specialAttackId = AttackIdGenerator.GetNextAttackId();
	}
	
	protected override void OnCollidedWithPlayer (PlayerController playerController)
	{
		// A collision mid-attack deals the landing hit, ends the attack and stops the tween; any
		// other collision gets the base handling.
		if (IsSpecialAttackingPlayer)
		{
			AudioController.Play("ZombieNinjaJumpLandAttack");
			AttackHit.NewAttack(playerController, this, _specialAttackId, AttackType.EnemyJump, ItemType.None, 1, 1, 1, null);
			IsSpecialAttackingPlayer = false;
			SetIsJumpComplete();
			Vector3TweenWrapper.StopTween();
		}
		else
		{
			base.OnCollidedWithPlayer (playerController);
		}
	}
	
	void StartSpecialAttackPlayerTween()
	{
		_isActuallyAttacking = true;
		Vector3 attackTargetPosition = SingletonMonoBehaviour<PlayerController>.instance.GetWorldCenterPosition();
		
		// Speed rises from the base toward the fast value only above difficulty 0.5. Example: 0.8
		// with 40 and 60 gives 20×0.3+40 = 46.
		float difficulty = Mathf.Max(0f, SingletonMonoBehaviour<GameStatus>.instance.Difficulty - 0.5f);
		float attackSpeed = (_specialAttackJumpSpeedFast - _specialAttackJumpSpeed) * difficulty + _specialAttackJumpSpeed;
		float distanceBehindPlayer = 2;
		
		_isHardSpecialAttack = ShouldPerformHardAttack();
		// A hard attack aims at the player's predicted position and overshoots by 8 instead of 2.
		if (_isHardSpecialAttack)
		{
			attackTargetPosition = SingletonMonoBehaviour<PlayerController>.instance.GetTargetPredictedPosition(
				this,
				SingletonMonoBehaviour<PlayerController>.instance._speedRunning,
				attackSpeed);
			distanceBehindPlayer = 8;
		}
		
		// The distance is shortened by how far the running player covers in the first-estimate
		// time, then the duration is recomputed. Example: 20+2 = 22 at speed 44 gives 0.5 s; a
		// player at 10 units/s covers 5, leaving 17 units over about 0.39 s.
		float attackDistanceAccurate = Vector3.Distance(GetWorldCenterPosition(), attackTargetPosition) + distanceBehindPlayer;
		float attackDuration = attackDistanceAccurate / attackSpeed;
		
		attackDistanceAccurate -= (SingletonMonoBehaviour<PlayerController>.instance._speedRunning * attackDuration);
		attackDuration = attackDistanceAccurate / attackSpeed;
		
		Vector3 deltaVector = new Vector3(0, 0, attackDistanceAccurate);
		
		// The arc is only used when the player isn't more than 2 units lower; otherwise the enemy
		// moves forward and falls under gravity.
		if (PlayerIsLowerThanMe == false)
		{
			// The arc spans the distance minus 6, at least 6, with its own duration at the same
			// speed. Example: 17 gives 11 units over 0.25 s.
			float jumpDistance = Mathf.Max(6, attackDistanceAccurate - 6);
			_jumpDuration = jumpDistance / attackSpeed;
			_jumpDurationElapsed = 0;
			_jumpArc = CalculateJumpArc(jumpDistance);
		}
		else
		{
			_jumpArc = null;
		}
		
		Vector3TweenWrapper.StartNewTween(
			attackDuration,
			deltaVector,
			GoEaseType.CircOut,
			GoUpdateType.LateUpdate);
		
		AudioController.Play("ZombieNinjaJumpLaunch");
	}
	
	bool PlayerIsLowerThanMe
	{
		// The player counts as lower only when more than 2 units below.
		get { return SingletonMonoBehaviour<PlayerController>.instance.GetWorldCenterPosition().y + 2 < GetWorldCenterPosition().y; }
	}
	
	bool IsPlayerWithinYDistance(float distance)
	{
		Vector3 playerPosition = SingletonMonoBehaviour<PlayerController>.instance.GetWorldCenterPosition();
		Vector3 myPosition = GetWorldCenterPosition();
		return Mathf.Abs(playerPosition.y - myPosition.y) <= distance;
	}
	
	public override bool CanSpecialAttack
	{
		get
		{
			if (base.CanSpecialAttack == false)
				return false;

			if (IsPlayerWithinYDistance(5.0f) == false)
				return false;
			
			return transform.IsInFieldOfView(SingletonMonoBehaviour<PlayerController>.instance.transform.position, 15);
		}
	}
	
	// generates a spline with 3 control points formed in a rough parabola
	GoSpline CalculateJumpArc(float distance)
	{	
		Vector3 point0 = Vector3.zero;
		Vector3 point1 = Vector3.forward * distance;
		// The middle control point is raised by distance/6, capped at 3. Example: 12 gives
		// (0,2,6); 30 gives (0,3,15).
		Vector3 point2 = Vector3.MoveTowards(point0, point1, distance / 2);
		
		point2.y += Mathf.Min(3.0f, distance / 6.0f);
		
		GoSpline spline = new GoSpline(new Vector3[] {
			point0,
			point2,
			point1
		});
		spline.buildPath();
		return spline;
	}
	
	void SetIsJumpComplete()
	{
		// Several paths can end the jump in one step; this guard keeps the land sound to once per
		// jump.
		if (IsJumpComplete)
			return;
		
		AudioController.Play("ZombieNinjaJumpLand");
		IsJumpComplete = true;
	}
}
