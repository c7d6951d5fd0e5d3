/*
 * Gives the enemy a thrown Molotov effect, launched from the right hand, inside the shared
 * special-attack flow. CanSpecialAttack requires a grounded player in view and then, on a
 * staggered frame cadence, a clear straight or arced path past the Obstacle layer. The notify
 * phase records a heading and waits a difficulty-randomized delay. When the actual-attack
 * animation begins and the player is at a smaller z, the throw starts 0.1 s later. While
 * attacking, the enemy turns toward the player and its movement gets gravity only.
 */
using System;
using UnityEngine;
using ZensaLor;

// Behavior for throwing flaming Molotov bottles at the player

public class ObstacleEnemyDrunkMolotov : ObstacleEnemySpecialAttack
{
	public Transform _handRight;

	int _frameOffset;
	Vector3 _playerHeadingNormalizedOnNotify = Vector3.zero;
	Timer _specialAttackNotifyDurationTimer;
	
	/// <summary>
	/// Mask for the Obstacle layer, built on first use; int.MinValue marks it as not yet built.
	/// </summary>
	static int LAYER_MASK_ARC_CAST = int.MinValue;
	static int LayerMaskArcCast
	{
		get { 
			if (LAYER_MASK_ARC_CAST == int.MinValue)
				LAYER_MASK_ARC_CAST = LayerMaskUtil.NewWithLayers(UnityEngine.LayerMask.NameToLayer(ObjectTag.Obstacle.ToString())).value;
			
			return LAYER_MASK_ARC_CAST;
		}
	}
	
	/// <summary>
	/// Path checks run once every 15 frames per enemy, so a positive result can come up to 15
	/// frames late.
	/// </summary>
	static int ARC_CAST_FRAME_OFFSET = 15;
	int _lastCastFrameId = int.MinValue;
	
	protected override void Initialize ()
	{
		base.Initialize ();
		// Int Random.Range excludes the maximum, so the offset is 0 to 14, which spreads enemies
		// over different check frames.
		_frameOffset = UnityEngine.Random.Range(0, ARC_CAST_FRAME_OFFSET);
	}
	
	protected override void OnPhysicsStateEvent_SpecialAttackPlayer ()
	{
		base.OnPhysicsStateEvent_SpecialAttackPlayer ();
		
		RigidbodyCharacterController.LookAtSlowly(SingletonMonoBehaviour<PlayerController>.instance.transform.position, _turnAnglePerSecond);
		
		// Adds gravity to this step's movement and clears the tween delta, so no tweened motion
		// carries into the throw.
		FixedUpateDeltaMovement += GetGravityVector(false);
		Vector3TweenWrapper.ValueDelta = Vector3.zero;
	}
	
	protected override void OnAnimatorStateEvent_SpecialAttackPlayerNotify(AnimatorStateEventSender.AnimatorStateEvent animatorStateEvent)
	{
		base.OnAnimatorStateEvent_SpecialAttackPlayerNotify(animatorStateEvent);
		
		if (animatorStateEvent == AnimatorStateEventSender.AnimatorStateEvent.Begin)
		{
			// Stores the reverse of the enemy's forward axis, scaled by the transform, as it is at
			// notify start; only the normal throw uses it.
			_playerHeadingNormalizedOnNotify = -(transform.TransformPoint(Vector3.forward) - transform.position);
			_specialAttackNotifyDurationTimer = Timer.StartNew(GetDifficultyRandomizedSpecialAttackNotifyDuration());
		}
		
		// Checked on every notify event, not just Begin; nulling the timer makes the delay
		// complete only once.
		if (_specialAttackNotifyDurationTimer != null && _specialAttackNotifyDurationTimer.IsFinished(TimeType.GameTime))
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
			// With the player at an equal or greater z, the animation plays but nothing is thrown.
			if (SingletonMonoBehaviour<PlayerController>.instance.GetWorldCenterPosition().z < GetWorldCenterPosition().z)
			{
				ActionUtils.CallDelayed(this, 0.1f, delegate {
					StartSpecialAttackPlayerAction(_playerHeadingNormalizedOnNotify);
				});
			}
		}
	}
	
	void StartSpecialAttackPlayerAction(Vector3 headingNormalized)
	{
		ParticleEffectPowerupMolotov effect = (ParticleEffectPowerupMolotov)ParticleEffectManager.Play("PowerupMolotov", _handRight.position, null);
		// If the effect can't be played there is nothing to initialize, so the throw is dropped.
		if (effect == null)
			return;
		
		// calculate special shot difficulty modifier
		float difficultyMinimum = 0.5f;
		float specialAttackDifficulty = Mathf.Clamp01(SingletonMonoBehaviour<GameStatus>.instance.Difficulty - difficultyMinimum) / (1.0f - difficultyMinimum) * 0.5f;
		
		// A hard throw initializes the effect without a heading; a normal throw passes the heading
		// captured at notify.
		if (ShouldPerformHardAttack())
		{
			Log.Debug(this, "Throwing HARD molotov");
			effect.Initialize(
				SingletonMonoBehaviour<PlayerController>.instance,
				this,
				1.0f,
				1.0f,
				null);
		}
		else
		{	
			effect.Initialize(
				SingletonMonoBehaviour<PlayerController>.instance,
				this,
				1.0f,
				1.0f,
				null,
				headingNormalized);
		}
	}
		
	public override bool CanSpecialAttack
	{
		get
		{
			if (base.CanSpecialAttack == false)
				return false;
			
			if (SingletonMonoBehaviour<PlayerController>.instance.IsGrounded == false)
				return false;

			if (transform.IsInFieldOfView(SingletonMonoBehaviour<PlayerController>.instance.transform.position, 10) == false)
				return false;
			
			// Example: with _frameOffset 4, checks fall on frames where frameCount+4 is a multiple
			// of 15, such as 11, 26 and 41; a second query in the same frame runs the check again.
			if (Time.frameCount == _lastCastFrameId
				 || (Time.frameCount + _frameOffset) % ARC_CAST_FRAME_OFFSET == 0)
			{
				_lastCastFrameId = Time.frameCount;
				// The straight check goes first; the arc is only cast when the straight line is
				// blocked.
				return CanLineCastToPlayer() || CanArcCastToPlayer();
			}
			
			return false;
		}
	}
	
	bool CanLineCastToPlayer()
	{
		return CanLineCastToPoint(
			GetWorldCenterPosition(),
			SingletonMonoBehaviour<PlayerController>.instance.GetWorldCenterPosition(),
			LayerMaskArcCast
		);
	}
	
	bool CanArcCastToPlayer()
	{
		Vector3 arcStart = GetWorldCenterPosition();
		// Both ends of the arc are raised by half of their own collider's height before the arc is
		// built.
		arcStart.y += RigidbodyCharacterController.CapsuleCollider.height / 2.0f;
		
		Vector3 arcEnd = SingletonMonoBehaviour<PlayerController>.instance.GetWorldCenterPosition();
		arcEnd.y += ((CharacterController)SingletonMonoBehaviour<PlayerController>.instance.collider).height / 2.0f;
		
		GoSpline arc = PowerupProjectile.CalculateProjectileArc(arcStart, arcEnd);
		return CanArcCastToPoint(arc, LayerMaskArcCast);
	}

	static bool CanArcCastToPoint(GoSpline arc, LayerMask layerMask)
	{
		float castStep = 0.2f;
		RaycastHit hitInfo = new RaycastHit();
		bool hit = false;
		float point = 0.0f;
		float nextPoint = castStep;
		Vector3 pointPosition = Vector3.zero;
		Vector3 nextPointPosition = Vector3.zero;
		
		// Steps the path parameter by 0.2, giving about five linecast segments (0–0.2, 0.2–0.4 …
		// 0.8–1), and stops at the first blocked segment.
		while(hit == false && point < 1.0f)
		{
			pointPosition = arc.getPointOnPath(point);
			nextPointPosition = arc.getPointOnPath(nextPoint);
			
			hit = Physics.Linecast(pointPosition, nextPointPosition, out hitInfo, layerMask);
			Debug.DrawRay(pointPosition, nextPointPosition - pointPosition, hit ? Color.red : Color.green, 5);
			
			point = Mathf.Clamp01(point + castStep);
			nextPoint = Mathf.Clamp01(nextPoint + castStep);
		}
		
		// True only when no segment hit the mask, i.e. the arc is clear.
		return hit == false;
	}
	
	static bool CanLineCastToPoint(Vector3 startPoint, Vector3 endPoint, LayerMask layerMask)
	{
		return Physics.Linecast(startPoint, endPoint, layerMask) == false;
	}
}
