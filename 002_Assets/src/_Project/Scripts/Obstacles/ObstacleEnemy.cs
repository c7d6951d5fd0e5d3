/*
 * An enemy controller whose state lives mostly in Animator parameters: nearly every state property
 * reads or writes a bool or float on _playerAnimator, so this code and the animator controller
 * share one set of flags. Each FixedUpdate, SendPhysicsStateEvents runs the first matching state
 * handler, which writes FixedUpateDeltaMovement; UpdatePlayerState then moves the
 * RigidbodyCharacterController by it and refreshes grounding and fall distance. LateUpdate lets
 * AnimatorStateEventSender send animator events, and the OnAnimatorStateEvent_ methods lock states
 * on Begin and clear flags on End. Hits enter through ReceiveAttack, which drops repeated attack
 * ids, routes to a per-type handler that starts a tween reaction and returns damage, then
 * subtracts it. Triggers, collisions and ledges become further attacks through
 * AttackHit.NewAttack, and Initialize creates the tween wrapper, event sender and attack history
 * that all of this uses.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

using ZensaLor;
using Parse;
using Stopwatch = ZensaLor.Stopwatch;
using Timer = ZensaLor.Timer;

/// <summary>
/// Unity adds the RigidbodyCharacterController if it is missing; Initialize fetches it, and
/// movement, grounding, collider sizes and particle positions all go through it.
/// </summary>
[RequireComponent(typeof(RigidbodyCharacterController))]
public class ObstacleEnemy : Obstacle,
	IAttackHitReceiver,
	IAttackHitSender
{
	public const int KILL_COIN_VALUE = 2;	
	#region SERIALIZE FIELDS
	/// <summary>
	/// Written into the animator's "EnemyType" integer in Start, and also picks the alert sound in
	/// PlayAlertSound.
	/// </summary>
	public EnemyType _enemyType; 
	public float _killScorePoints;
	/// <summary>
	/// Cone passed to IsInFieldOfView when TrySeePlayer decides whether the player could be visible
	/// before the raycast.
	/// </summary>
	public float _fieldOfViewAngle = 60f;
	/// <summary>
	/// HitPoints is restored to this on Reset; IsGibbableAttack requires a hit of at least twice
	/// this value, and GetState only saves state while HitPoints is below it.
	/// </summary>
	public float _hitPointsStarting;
	/// <summary>
	/// Base knock-back length that each handler scales by an attack-type factor and the hit
	/// multiplier, e.g. DragonDash uses 12 * 1 * HitPointsMultiplier.
	/// </summary>
	public float _knockBackFarDistance = 12f;
	/// <summary>
	/// A value of zero makes CanWalk false; Initialize and Reset copy it into _walkSpeedCurrent,
	/// which is the speed actually used.
	/// </summary>
	public float _walkSpeed = 3f;
	/// <summary>
	/// Degrees per second for LookAtSlowly; walking and death knock-back turn at twice this rate.
	/// </summary>
	public float _turnAnglePerSecond = 60f;
	/// <summary>
	/// Downward acceleration GetGravityVector adds per step while airborne; _gravityFast replaces
	/// it only when a caller passes gravityFast true.
	/// </summary>
	public float _gravity = 12f;
	public float _gravityFast = 120f;
	/// <summary>
	/// Chance of tripping on landing after a fall of more than 2 units; exactly 1 skips the random
	/// roll.
	/// </summary>
	public float _tripOnFallProbability = 1f;
	/// <summary>
	/// Min and max distance between centers for a special attack; leaving it at zero disables
	/// special attacks in CanSpecialAttack.
	/// </summary>
	public Vector2 _specialAttackRange = Vector2.zero;
	/// <summary>
	/// Cooldown range started when a special attack ends, scaled by game difficulty; zero means no
	/// cooldown timer is started.
	/// </summary>
	public Vector2 _specialAttackIntervalRange = Vector2.zero;
	/// <summary>
	/// Layers that block line of sight in the raycast inside TrySeePlayer.
	/// </summary>
	public LayerMask _rayCastToPlayerLayerMask;
	/// <summary>
	/// Added to the height of both ray ends in TrySeePlayer so sight is tested above the centers.
	/// </summary>
	public float _raycastHeadYOffset = 0.5f;
	/// <summary>
	/// Die moves the GameObject to the first layer in this mask; Reset restores _layerAlive.
	/// </summary>
	public LayerMask _layerDeadMask;
	public float _collisionMagnitudeDamageThreshold = 0.025f;
	/// <summary>
	/// Size handed to the shadow projector's Initialize.
	/// </summary>
	public float _characterShadowSize = 1f;	
	/// <summary>
	/// Backing store for almost every state property below, so setting a property changes animator
	/// parameters directly.
	/// </summary>
	public Animator _playerAnimator;
	/// <summary>
	/// State tags handed to AnimatorStateEventSender, which uses them when sending animator state
	/// events.
	/// </summary>
	public string[] _animatorStateTags;
	/// <summary>
	/// Pooled through ObjectPoolController, and only spawned when blob shadows are enabled.
	/// </summary>
	public CharacterShadowProjector _characterShadowProjectorPrefab;
	/// <summary>
	/// Particle effect played by HandleAttackHit_Gibbed, rotated by the gib angle.
	/// </summary>
	public string _zombieGibbedParticleEffectName = "ZombieGibbedSmall";
	/// <summary>
	/// CanDeactivate returns false for any object listed here.
	/// </summary>
	public GameObject[] _doNotDeactivate;
	#endregion
	
	#region PROTECTED CONSTANTS
	/// <summary>
	/// Single key in the Hashtable produced by GetState and read back by SetState.
	/// </summary>
	protected const int STATE_KEY_HIT_POINTS_REMAINING = 1;
	protected const int TWEEN_TYPE_KNOCK_BACK_RECOIL = 41;
	protected const int TWEEN_TYPE_KNOCK_BACK_FALL_OVER = 42;	
	/// <summary>
	/// Passed as angleMax to GetAttackHitKnockBackAngle; because the clamped angle is halved there,
	/// the unseeked result stays within ±10 degrees.
	/// </summary>
	protected const float KNOCK_BACK_MAX_ANGLE = 20f;
	#endregion

	#region PUBLIC PROPERTIES
	/// <summary>
	/// Cleared at the start of every UpdatePlayerState, set by the walk and special-attack
	/// handlers, and copied to the IK controller at the end of SendPhysicsStateEvents, so it only
	/// holds for the step that set it.
	/// </summary>
	protected bool CanLookAtPlayer { get; set; }
	/// <summary>
	/// Produces per-step movement in ValueDelta; each knock-back and uppercut handler reads it and
	/// then zeroes it so one step's movement is never applied twice.
	/// </summary>
	protected Vector3TweenWrapper Vector3TweenWrapper { get; private set; }	
	private CharacterShadowProjector _characterShadowProjector;
	private AnimatorStateEventSender _animatorStateEventSender;
	private ObstacleEnemyAnimatorIKController _animatorIKController;
	/// <summary>
	/// Working walk speed; OnPhysicsStateEvent_Walk cuts it by 10% each step while more than 5
	/// units behind the player, and only Reset raises it back to _walkSpeed.
	/// </summary>
	private float _walkSpeedCurrent;
	/// <summary>
	/// Written by one physics-state handler and applied then zeroed in UpdatePlayerState during the
	/// same FixedUpdate.
	/// </summary>
	protected Vector3 FixedUpateDeltaMovement { get; set; }
	/// <summary>
	/// Accumulated vertical speed from GetGravityVector; it becomes zero whenever the animator's
	/// IsGrounded is true.
	/// </summary>
	private float _gravityVelocity;
	protected RigidbodyCharacterController RigidbodyCharacterController { get; private set; }
	private int _layerAlive;
	private int _layerDead;
	private Stopwatch _stopwatchAirbourne;
	private float _positionYLastFrame; // Used to track falling distance since unity rigidbodies suck.
	/// <summary>
	/// When true, recoil and wall-impact movement add gravity on top of the tween delta;
	/// ReceiveAttack sets it if either party is grounded or the attack is a hammer chop.
	/// </summary>
	protected bool WasGroundedLastAttack { get; set; }
	/// <summary>
	/// Null until the first special attack ends; while it is running CanSpecialAttack returns
	/// false.
	/// </summary>
	private Timer _specialAttackIntervalTimer;
	/// <summary>
	/// Counts lethal sword swings that still only recoil. HandleAttackHit_SwordSwing pre-decrements
	/// it and plays the death knock-back only once it drops below zero (or without the 360 chop
	/// skill, or on a multiplied hit), so from 4 the fifth lethal swing throws the body.
	/// </summary>
	private int _swordSwingsPostDeathRemaining;
	/// <summary>
	/// Recorded when a spike wall is hit; the wall handler stops the tween once the center has
	/// moved more than 1.3 units from here.
	/// </summary>
	private Vector3 _knockedIntoInstantKillTriggerWallStartPosition;
	/// <summary>
	/// Damage of the most recent hit; it becomes the damage this enemy deals when knocked into
	/// another enemy.
	/// </summary>
	protected float LastAttackHitPoints { get; set; }
	/// <summary>
	/// Most recent hit whose trigger chain leads back to the player; chained attacks carry it for
	/// credit, and TryRewardLastAttackHitFromPlayerKill clears it once the kill statistic is
	/// recorded.
	/// </summary>
	public AttackHit LastAttackHitFromPlayer { get; protected set; }
	/// <summary>
	/// Only HandleAttackHit_Gibbed sets it; Reset clears it.
	/// </summary>
	public bool LastAttackHitCausedGibs { get; protected set; }
	/// <summary>
	/// int.MinValue means no hit yet; ReceiveAttack ignores a hit whose id equals this, so one
	/// swing cannot damage twice.
	/// </summary>
	public int LastAttackId { get; protected set; }
	/// <summary>
	/// Every attack type received since the last Reset, with repeats, queried by HasBeenAttackedBy.
	/// </summary>
	private List<AttackType> _receivedAttackTypeHistory;
	
	/// <summary>
	/// Once either instant-kill flag is set, ReceiveAttack rejects every further hit and
	/// HandleTriggerEnter_KnockedIntoInstantKillTrigger does nothing.
	/// </summary>
	public bool WasAttackedByInstantKillAttack
	{
		get { return KnockedIntoInstantKillTriggerWall || KnockedIntoInstantKillTriggerFloor; }
	}
	
	public bool WasKnockedOffLedge { get; protected set; }
	public bool HasBeenAttackedByPlayer { get; protected set; }

	/// <summary>
	/// False while dead or in any hit reaction or fall-over state.
	/// </summary>
	public bool CanAttack
	{
		get { return !IsDead && !IsBeingKnockedBackRecoil && !IsBeingKnockedBackDeath && !IsBeingUppercut && !IsFallingOver; }
	}

	/// <summary>
	/// Needs both a recorded attack id and hit points differing from the start value, so a
	/// zero-damage hit, or hit points restored by SetState without any hit, leaves it false.
	/// </summary>
	public bool HasBeenAttacked
	{
		get { return LastAttackId != int.MinValue && _hitPointsStarting != HitPoints; }
	}
	#endregion PUBLIC PROPERTIES

	#region PROTECTED PROPERTIES
	
	/// <summary>
	/// Set true at the Begin of most animator states; the Start* action methods and
	/// PerformPlayerCollisionAttack clear it before raising their own flags.
	/// </summary>
	public bool IsAnyStateLocked
	{
		get { return _playerAnimator.GetBool("IsAnyStateLocked"); }
		protected set { _playerAnimator.SetBool("IsAnyStateLocked", value); }
	}
	
	/// <summary>
	/// Reset sets it true and the reset state's Begin event clears it.
	/// </summary>
	public bool IsReseting
	{
		get { return _playerAnimator.GetBool("IsReseting"); }	
		protected set { _playerAnimator.SetBool("IsReseting", value); }
	}
	
	/// <summary>
	/// Animator copy of RigidbodyCharacterController.IsGrounded, refreshed only in
	/// UpdateGroundedState; GetGravityVector and CanSpecialAttack read this copy, not the
	/// controller.
	/// </summary>
	public bool IsGrounded
	{
		get { return _playerAnimator.GetBool("IsGrounded"); }
		protected set { _playerAnimator.SetBool("IsGrounded", value); }
	}

	/// <summary>
	/// Raised by entering the audible or visible range triggers; selects
	/// OnPhysicsStateEvent_SeekPlayer when no higher-priority state applies.
	/// </summary>
	public bool IsSeekingPlayer
	{
		get { return _playerAnimator.GetBool("IsSeekingPlayer"); }
		protected set { _playerAnimator.SetBool("IsSeekingPlayer", value); }
	}

	/// <summary>
	/// Raised by the seek handler when the player is visible and walking is possible;
	/// StartIdleState clears it.
	/// </summary>
	public bool IsWalking
	{
		get { return _playerAnimator.GetBool("IsWalking"); }
		protected set { _playerAnimator.SetBool("IsWalking", value); }
	}
	
	/// <summary>
	/// Cleared by OnPhysicsStateEvent_KnockedBackRecoil once the recoil tween finishes.
	/// </summary>
	public bool IsBeingKnockedBackRecoil
	{
		get { return _playerAnimator.GetBool("IsBeingKnockedBackRecoil"); }
		protected set { _playerAnimator.SetBool("IsBeingKnockedBackRecoil", value); }
	}
	
	/// <summary>
	/// Cleared at the End of the death knock-back animator state, after which
	/// SendPhysicsStateEvents falls through to the dead branch.
	/// </summary>
	public bool IsBeingKnockedBackDeath
	{
		get { return _playerAnimator.GetBool("IsBeingKnockedBackDeath"); }
		protected set { _playerAnimator.SetBool("IsBeingKnockedBackDeath", value); }
	}
	
	/// <summary>
	/// Cleared at the End of the uppercut animator state.
	/// </summary>
	public bool IsBeingUppercut
	{
		get { return _playerAnimator.GetBool("IsBeingUppercut"); }
		protected set { _playerAnimator.SetBool("IsBeingUppercut", value); }
	}
	
	/// <summary>
	/// Stored as an animator float; ReceiveAttack subtracts damage and does not clamp it, so it can
	/// go below zero.
	/// </summary>
	public float HitPoints
	{
		get { return _playerAnimator.GetFloat("HitPoints"); }
		protected set { _playerAnimator.SetFloat("HitPoints", value); }
	}
	
	/// <summary>
	/// Selects the wall-impact movement branch and counts as an instant-kill attack.
	/// </summary>
	public bool KnockedIntoInstantKillTriggerWall
	{
		get { return _playerAnimator.GetBool("KnockedIntoInstantKillTriggerWall"); }
		protected set { _playerAnimator.SetBool("KnockedIntoInstantKillTriggerWall", value); }
	}
	
	/// <summary>
	/// Set by StartFallOverDeath, so falling-over deaths also count as instant-kill attacks.
	/// </summary>
	public bool KnockedIntoInstantKillTriggerFloor
	{
		get { return _playerAnimator.GetBool("KnockedIntoInstantKillTriggerFloor"); }
		protected set { _playerAnimator.SetBool("KnockedIntoInstantKillTriggerFloor", value); }
	}
	
	/// <summary>
	/// Built up by UpdateGroundedState while descending; over 2 on landing may trip the enemy, and
	/// over 5 with nothing below kills it in TryDeathFromLedgeFall.
	/// </summary>
	public float FallDistance
	{
		get { return _playerAnimator.GetFloat("FallDistance"); }
		protected set { _playerAnimator.SetFloat("FallDistance", value); }
	}
	
	/// <summary>
	/// Cleared at the End of the fall-over animator state.
	/// </summary>
	public bool IsFallingOver
	{
		get { return _playerAnimator.GetBool("IsFallingOver"); }
		protected set { _playerAnimator.SetBool("IsFallingOver", value); }
	}
	
	/// <summary>
	/// Raised when a collision attack on the player is valid; while true, OnCollidedWithPlayer does
	/// nothing.
	/// </summary>
	public bool IsAttackingPlayer
	{
		get { return _playerAnimator.GetBool("IsAttackingPlayer"); }
		protected set { _playerAnimator.SetBool("IsAttackingPlayer", value); }
	}
	
	/// <summary>
	/// Cleared at the End of the actual special attack state, which also starts the cooldown timer.
	/// </summary>
	public bool IsSpecialAttackingPlayer
	{
		get { return _playerAnimator.GetBool("IsSpecialAttackingPlayer"); }
		protected set { _playerAnimator.SetBool("IsSpecialAttackingPlayer", value); }
	}
	
	/// <summary>
	/// Maps to the animator parameter "IsSpecialAttackNotifyComplete"; cleared when a special
	/// attack starts and on Reset.
	/// </summary>
	public bool IsSpecialAttackNotifyDelayComplete
	{
		get { return _playerAnimator.GetBool("IsSpecialAttackNotifyComplete"); }
		protected set { _playerAnimator.SetBool("IsSpecialAttackNotifyComplete", value); }
	}	

	/// <summary>
	/// Selects the shield-magnet movement branch; cleared when the shield ends or the enemy falls
	/// too far behind.
	/// </summary>
	public bool IsMagnetToPlayer
	{
		get { return _playerAnimator.GetBool("IsMagnetToPlayer"); }
		protected set { _playerAnimator.SetBool("IsMagnetToPlayer", value); }
	}
	
	/// <summary>
	/// Turned off once the death knock-back animation passes 10% of its length, so late wall
	/// impacts skip the impale effect; Reset turns it back on.
	/// </summary>
	private bool _canShowSpikeImpaleParticleEffect = true;
	
	#endregion
	
	#region CONDTIIONALS



	/// <summary>
	/// Runs cheap checks first and returns false at the first failure. Example: range (2, 6), timer
	/// finished, grounded, player ahead and on screen, centers 4 units apart gives true if
	/// IsWithinRange accepts 4.
	/// </summary>
	public virtual bool CanSpecialAttack
	{
		get
		{
			if (SingletonMonoBehaviour<PlayerController>.instance.IsDead)
			{
				return false;
			}
			if (_specialAttackRange == Vector2.zero)
			{
				return false;
			}
			if (_specialAttackIntervalTimer != null && !_specialAttackIntervalTimer.IsFinished(TimeType.GameTime))
			{
				return false;
			}
			if (!IsGrounded)
			{
				return false;
			}
			Vector3 playerCenterPosition = SingletonMonoBehaviour<PlayerController>.instance.GetWorldCenterPosition();
			Vector3 enemyCenterPosition = GetWorldCenterPosition();
			// Explicity ensure the player is actually in fromt of us!
			if (playerCenterPosition.z > enemyCenterPosition.z)
			{
				return false;
			}
			if (!IsInPlayerViewport)
			{
				return false;
			}
			float collisionDistanceToPlayer = Vector3.Distance(enemyCenterPosition, playerCenterPosition);
			return EvlanixMath.IsWithinRange(collisionDistanceToPlayer, _specialAttackRange);
		}
	}
	
	/// <summary>
	/// Only a positive configured walk speed allows walking; the decayed _walkSpeedCurrent is not
	/// considered here.
	/// </summary>
	public virtual bool CanWalk
	{
	    get { return _walkSpeed > 0f; }
	}
	
	public virtual bool CanSeePlayer
	{
		get { return _playerAnimator.GetBool("CanSeePlayer"); }
		protected set { _playerAnimator.SetBool("CanSeePlayer", value); }
	}

	public virtual bool CanHearPlayer
	{
		get { return _playerAnimator.GetBool("CanHearPlayer"); }
		protected set { _playerAnimator.SetBool("CanHearPlayer", value); }
	}

	/// <summary>
	/// Maps the collider center into viewport space and accepts it when both x and y lie within
	/// 0..1 as judged by IsWithinRange.
	/// </summary>
	public override bool IsInPlayerViewport
	{
		get
	    {
	        Vector3 viewportPoint = Camera.main.WorldToViewportPoint(GetWorldCenterPosition());
	        return EvlanixMath.IsWithinRange(viewportPoint.x, new Vector2(0, 1)) && EvlanixMath.IsWithinRange(viewportPoint.y, new Vector2(0, 1));
	    }
	}

	#endregion
	
	#region KNOCK BACK ANGLE
	
	/// <summary>
	/// Measures the angle between the sender's forward and the direction from sender to enemy in
	/// the x/z plane, signs it by the world x of that direction, clamps to ±angleMax and halves it.
	/// Example: angleMax 30, raw 40 with negative x gives -30 then -15.
	/// </summary>
	private float GetAttackHitGibAngle(AttackHit hit, float angleMax = 20f)
    {
		Vector3 enemyToHitSenderDirection = base.transform.position - hit.Sender.gameObject.transform.position;
	    enemyToHitSenderDirection.y = 0f; // Ignore vertical, we only need angles in the x/z plane.

		float angle = 0f;
		angle = Vector3.Angle(enemyToHitSenderDirection, hit.Sender.gameObject.transform.forward);
		angle = enemyToHitSenderDirection.x < 0 ? -angle : angle;

		angle = Mathf.Clamp(angle, -angleMax, angleMax) * 0.5f;

        return angle;
	}
	
	/// <summary>
	/// Same signed half-angle as the gib angle, but for the player as sender the sign is flipped (x
	/// greater than zero gives a negative angle). Example: player hit at 15 degrees with x +1 gives
	/// -15, clamped to 20, halved to -7.5.
	/// </summary>
	private float GetAttackHitKnockBackAngle(AttackHit hit, bool heatseekObstacles = false, float angleMax = 20f, float minDistance = 0f)
	{
		Vector3 enemyToHitSenderDirection = base.transform.position - hit.Sender.gameObject.transform.position;
		enemyToHitSenderDirection.y = 0f; // Ignore vertical, we only need angles in the x/z plane.

		float angle = 0f;
		if (hit.Sender.gameObject == SingletonMonoBehaviour<PlayerController>.instance.gameObject)
	    {
	        angle = Vector3.Angle(enemyToHitSenderDirection, hit.Sender.gameObject.transform.forward);
	
	        angle = enemyToHitSenderDirection.x > 0 ? -angle : angle;
	    }
	    else
	    {
			angle = Vector3.Angle(enemyToHitSenderDirection, hit.Sender.gameObject.transform.forward);
			
	        angle = enemyToHitSenderDirection.x < 0 ? -angle : angle;
	    }
		angle = Mathf.Clamp(angle, -angleMax, angleMax) * 0.5f;
				
		float heatSeekedAngle = 0;
		if (heatseekObstacles)
		{
		    // Zero means no caller distance, so it falls back to 3 when grounded or 19 when
		    // airborne; the bomb handler's computed distance replaces it.
		    if (minDistance == 0)
                minDistance = RigidbodyCharacterController.IsGrounded ? 3f : 19f;
            // A successful search toward the nearest obstacle within twice angleMax returns that
            // angle as is, without the clamp and halving applied above.
            if (TryGetAngleToNearestObstacle(this, false, angleMax * 2, minDistance, float.MaxValue, out heatSeekedAngle))
		    {
		        return heatSeekedAngle;
		    }
		}

	    return angle;
	}
	
	#endregion
	
	#region UNITY CALL BACKS
	
	/// <summary>
	/// Subscribed in Start and removed in OnDestroy; the player's death only stops walking and
	/// looking.
	/// </summary>
	private void PlayerController_OnDied(StatisticType playerDeathReason)
	{
		StartIdleState();
	}

	/// <summary>
	/// Each trigger is classified by its object tag; unknown tags are ignored.
	/// </summary>
	private void OnTriggerEnter(Collider triggerCollider)
	{
		switch (ObjectTagHelper.GetObjectTag(triggerCollider))
		{
			case ObjectTag.TriggerDoorSmash:
				// Doors only smash while the enemy is flying back from a hit.
				if (IsBeingKnockedBackDeath || IsBeingKnockedBackRecoil)
				{
					triggerCollider.GetComponent<DoorController>().OpenDoors(this, true);
				}
				break;
			// Hearing alone starts seeking; sight is tested later by the seek handler.
			case ObjectTag.ColliderAudibleRange:
				if (!CanSeePlayer)
				{
					Log.Debug(this, "Can hear player");
				}
				CanHearPlayer = true;
				IsSeekingPlayer = true;
				break;
			case ObjectTag.ColliderVisibleRange:
				IsSeekingPlayer = true;
				// If the line of sight is blocked on entry, a polling coroutine keeps retrying
				// instead of a one-off check.
				CanSeePlayer = TrySeePlayer(_fieldOfViewAngle, _raycastHeadYOffset, _rayCastToPlayerLayerMask);
				if (CanSeePlayer)
				{
					Log.Debug(this, "Can see player");
				}
				else
				{
					StartTrySeePlayerLoop();
				}
				break;
			case ObjectTag.TriggerInstantDeath:
				HandleTriggerEnter_KnockedIntoInstantKillTrigger(triggerCollider);
				break;
			case ObjectTag.ObstaclePickup:
				// Pickups are collected only while the enemy is being thrown by a hit, so walking
				// enemies leave them alone.
				if (IsBeingUppercut || IsBeingKnockedBackRecoil || IsBeingKnockedBackDeath)
				{
					var obstaclePickup = triggerCollider.GetComponentInCurrentOrParent<ObstaclePickup>();
					if (obstaclePickup != null)
					{
						obstaclePickup.Pickup(true);
					}
					else
					{
						Log.Error(this, "triggerCollider.GetComponentInCurrentOrParent<ObstaclePickup>() failed to get reference!!!");
					}
				}
				break;
			case ObjectTag.ColliderInvincibilityShieldMagnet:
				StartMagnetToPlayer();
				break;
		}
	}
	
	/// <summary>
	/// Enemy-to-enemy contact may chain an attack; player contact may start a collision attack.
	/// </summary>
	private void OnCollisionEnter(Collision collision)
	{
		switch(ObjectTagHelper.GetObjectTag(collision.collider))
		{
			case ObjectTag.ObstacleEnemy:
				HandleCollisionEnter_KnockedIntoEnemy(collision.collider.GetComponent<ObstacleEnemy>());
				break;
			case ObjectTag.Player:
				OnCollidedWithPlayer(SingletonMonoBehaviour<PlayerController>.instance);
				break;
		}
	}

	/// <summary>
	/// A rejected collision attack starts one retry coroutine; _isInPlayerCollisionAttackLoop keeps
	/// a second from starting while one runs.
	/// </summary>
	protected virtual void OnCollidedWithPlayer(PlayerController playerController)
	{
		if(IsAttackingPlayer)
		{
			return;
		}
		var attackHit = PerformPlayerCollisionAttack(playerController);
		if (!attackHit.IsValidHit && !_isInPlayerCollisionAttackLoop)
		{
			StartCoroutine(PlayerCollisionAttackLoop(playerController));
		}
	}

	private bool _isInPlayerCollisionAttackLoop;
	/// <summary>
	/// Retries the collision attack every 0.2 seconds while the 2D distance between centers stays
	/// within the summed radii plus 5%. Example: radii 0.5 and 0.5 give 1.05. It stops on a valid
	/// hit, when out of range, or when ReceiveAttack or Reset clears the flag.
	/// </summary>
	private IEnumerator PlayerCollisionAttackLoop(PlayerController playerController)
	{
		AttackHit attackHit = null;
		_isInPlayerCollisionAttackLoop = true;
		var maxCenterDistance = (RigidbodyCharacterController.CapsuleCollider.radius + SingletonMonoBehaviour<PlayerController>.instance.Radius) * 1.05f; // Add extra 5% for safety
		bool isPlayerInRange = true;
		do
		{
			yield return new WaitForSeconds(0.2f);
			isPlayerInRange = _isInPlayerCollisionAttackLoop && Vector2.Distance(GetWorldCenterPosition().ToVector2(true),
			                                   SingletonMonoBehaviour<PlayerController>.instance.GetWorldCenterPosition().ToVector2(true)) <= maxCenterDistance;
			if (isPlayerInRange)
			{
				attackHit = PerformPlayerCollisionAttack(playerController);
			}
		} while (isPlayerInRange && (attackHit != null && !attackHit.IsValidHit));
		_isInPlayerCollisionAttackLoop = false;
	}	
	
	/// <summary>
	/// Both Unity callbacks share UpdatePlayerState, which uses the event type to choose animator
	/// events or physics.
	/// </summary>
	private void LateUpdate()
	{
		UpdatePlayerState(PlayerStateEventType.LateUpdate);
	}
	
	private void FixedUpdate()
	{
		UpdatePlayerState(PlayerStateEventType.FixedUpdate);
	}
	
	private enum PlayerStateEventType
	{
		LateUpdate,
		FixedUpdate
	}
	
	/// <summary>
	/// Does nothing while the game is not playing. LateUpdate sends animator state events;
	/// FixedUpdate picks the physics handler and then applies its movement. Grounding, fall
	/// distance and shadow position only change on steps with nonzero movement.
	/// </summary>
	private void UpdatePlayerState(PlayerStateEventType playerStateEventType)
	{
		if (!SingletonMonoBehaviour<GameStatus>.instance.IsGamePlaying)
		{
			return;
		}
		
		// Clears the look flag before any handler runs, so only a handler from this same step can
		// turn it on.
		ResetFrameState();
		
		if (playerStateEventType == PlayerStateEventType.LateUpdate)
		{
			_animatorStateEventSender.SendEvents();
		}
		
		if (playerStateEventType == PlayerStateEventType.FixedUpdate)
		{
			SendPhysicsStateEvents();
		}
		
		if (playerStateEventType == PlayerStateEventType.FixedUpdate && FixedUpateDeltaMovement != Vector3.zero)
		{
			RigidbodyCharacterController.Move(FixedUpateDeltaMovement);
			FixedUpateDeltaMovement = Vector3.zero;
			
			UpdateGroundedState();
	
			if (_characterShadowProjector != null)
			{
				_characterShadowProjector.UpdatePosition(transform.position);
			}
		}
	}
	
	/// <summary>
	/// On landing, a fall of more than 2 units may trip the enemy unless it is already dying; in
	/// the air, rising resets FallDistance and descending adds the drop since the last airborne
	/// step. Example: Y 5.0 then 4.4 adds 0.6.
	/// </summary>
	private void UpdateGroundedState()
	{
		if (RigidbodyCharacterController.IsGrounded)
		{
			var wasFallDeathState = IsBeingKnockedBackDeath || WasAttackedByInstantKillAttack;
			if (!wasFallDeathState && FallDistance > 2)
			{
				// Example: probability 0.3 trips when Random.value is at most 0.3; exactly 1 trips
				// on every qualifying landing.
				if (_tripOnFallProbability == 1 || Random.value <= _tripOnFallProbability)
				{
					StartFallOver();
				}
			}
			IsGrounded = true;
			FallDistance = 0;
		}
		else
		{
			IsGrounded = false;
			if(transform.position.y > _positionYLastFrame)
			{
				FallDistance = 0;
			}
			else
			{
				FallDistance += _positionYLastFrame - transform.position.y;
			}
	
			_positionYLastFrame = transform.position.y;
		}
	}
	
	#endregion
	
	#region ATTACK LOGIC METHODS
	
	/// <summary>
	/// Virtual so subclasses can refuse more hits; the base only compares attack ids.
	/// </summary>
	public virtual bool CanBeAttackedWithAttackHit(AttackHit attackHit)
	{
		return CanBeAttackedWithAttackId(attackHit.AttackId);
	}
	
	public bool CanBeAttackedWithAttackId(int attackId)
	{
		return attackId != LastAttackId;
	}
	
	/// <summary>
	/// Order matters: the handler starts the reaction and computes damage from the current
	/// HitPoints before they are reduced. Returns true only for the hit that takes hit points from
	/// above zero to zero or below. Example: 3 hit points and 4 damage gives a kill and leaves -1;
	/// the next hit returns false.
	/// </summary>
	public bool ReceiveAttack(AttackHit attackHit)
	{
		Log.Debug(this, "{0}: Attack Id: {1}", ObstacleInstanceId, attackHit.AttackId);
		
		if (attackHit.AttackId == LastAttackId)
		{
			return false;
		}
		
		// Ignore any non death attacks received by already death hit enemies.
		if (WasAttackedByInstantKillAttack)
		{
			return false;
		}

		// Recorded before the handler runs, so repeats of the same type appear more than once.
		_receivedAttackTypeHistory.Add(attackHit.AttackType);
		
		if(IsAttackHitFromPlayer(attackHit))
		{
			HasBeenAttackedByPlayer = true;
			LastAttackHitFromPlayer = attackHit;
		}
		
		LastAttackId = attackHit.AttackId;
		
		float hitPoints = HandleAttackHit(attackHit);
		
		// Be careful since base.IsDead is overriden to use animator states for death animations!
		bool isKillHit = HitPoints > 0 && HitPoints - hitPoints <= 0;

		if (isKillHit)
		{
			// The kill hit restarts the sword-swing counter at 4 after the handler has already
			// decremented it, so the count of recoiling swings starts fresh after the kill.
			_swordSwingsPostDeathRemaining = 4;
		}
		
		WasGroundedLastAttack = IsGrounded || attackHit.Sender.IsGrounded || attackHit.AttackType == AttackType.HammerChop || attackHit.AttackType == AttackType.HammerChopBlast;
		HitPoints -= hitPoints;
		LastAttackHitPoints = hitPoints;
		// Any received hit ends the player collision retry loop on its next tick.
		_isInPlayerCollisionAttackLoop = false;

		Log.Debug(this, "{0}: {1}, HitPointsActual: {2}, IsKillHitActual: {3}, HitPointsRemaining: {4}", ObstacleInstanceId, attackHit, hitPoints, isKillHit, HitPoints);
		return isKillHit;
	}
	
	/// <summary>
	/// Returns float.MinValue for every enemy.
	/// </summary>
	public float LookAngle
	{
		get { return float.MinValue; }
	}

	public bool HasBeenAttackedBy(AttackType attackType)
	{
		return _receivedAttackTypeHistory.Contains(attackType);
	}

	/// <summary>
	/// Returns false for any sender.
	/// </summary>
	public bool HasBeenAttackedBy(IAttackHitSender sender)
	{
		return false;
	}

	/// <summary>
	/// Plain product. Example: 12 * 0.5 * 2 = 12.
	/// </summary>
	private float GetKnockBackDistance(float knockBackDistance, float attackTypeMultiplier, float hitPointsMultiplier)
	{
		return knockBackDistance * attackTypeMultiplier * hitPointsMultiplier;
	}

	/// <summary>
	/// Determine if this attack hit will gib the enemy. This method is called 
	/// before the attack is applied so the enemy has not received the attack yet.
	/// We can check if it has been attacked yet (@see HasBeenAttacked) to give 
	/// a hmm 'bonus' for first hit gibs.
	/// </summary>
	/// <param name="attackHit"></param>
	/// <returns></returns>
	private bool IsGibbableAttack(AttackHit attackHit)
	{
		// Force hit points high enough that certain attacks can gib
		if (attackHit.HitPoints < _hitPointsStarting * 2)
		{
			// Example: starting hit points 3 need a hit of at least 6 to gib.
			return false;
		}
		switch (attackHit.AttackType)
		{
			// Any instant kill attack will not gib, these attacks are above the law.
			case AttackType.KnockedOffLedge:
			case AttackType.KnockedIntoInstantKillTriggerSpikes:
			case AttackType.KnockedIntoInstantKillTriggerLava:
			case AttackType.KnockedIntoInstantKillTriggerWater:
				return false;
			// Exclude powerup firebal, always throws off a huge knock back which looks silly if the enemy gibs.	
			case AttackType.PowerupFireball:
				return false;
			case AttackType.None:
				return false;
			case AttackType.EnemyMolotov:
				return false;
		}
		// A chained hit gibs only if each hit up its trigger chain also passes these checks.
		return attackHit.TriggerAttackHit != null ? IsGibbableAttack(attackHit.TriggerAttackHit) : true;
	}
	
	/// <summary>
	/// Routes by attack type after the gib check and returns the damage to subtract; attack types
	/// not listed log a warning and deal zero.
	/// </summary>
	protected virtual float HandleAttackHit(AttackHit attackHit)
	{
		if (IsGibbableAttack(attackHit))
		{
			return HandleAttackHit_Gibbed(attackHit);
		}
		switch (attackHit.AttackType)
		{
			case AttackType.SwordSwing:
				return HandleAttackHit_SwordSwing(attackHit);
			case AttackType.DragonDash:
				return HandleAttackHit_DragonDash(attackHit);
			case AttackType.Chop360:
				return HandleAttackHit_360Chop(attackHit);
			case AttackType.Uppercut:
				return HandleAttackHit_Uppercut(attackHit);
			case AttackType.HammerChop:
				return HandleAttackHit_HammerChop(attackHit);
			case AttackType.HammerChopBlast:
				return HandleAttackHit_HammerChopBlast(attackHit);
			case AttackType.KnockedIntoEnemy:
				return HandleAttackHit_KnockedIntoEnemy(attackHit);
			case AttackType.KnockedIntoInstantKillTriggerSpikes:
				return HandleAttackHit_KnockedIntoInstantKillTriggerWall(attackHit);
			case AttackType.KnockedIntoInstantKillTriggerLava:
			case AttackType.KnockedIntoInstantKillTriggerWater:
				return HandleAttackHit_KnockedIntoInstantKillTriggerFloor(attackHit);
			case AttackType.KnockedOffLedge:
				return HandleAttackHit_KnockedOffLedge(attackHit);
			case AttackType.PowerupFireball:
				return HandleAttackHit_PowerupFireball(attackHit);
			case AttackType.PowerupInvincibilityShield:
				return HandleAttackHit_PowerupInvincibilityShield(attackHit);
			case AttackType.PowerupBomb:
				return HandleAttackHit_PowerupBomb(attackHit);
			case AttackType.EnemyMolotov:
				// A molotov set off by the player reacts like a fireball; one thrown by an enemy
				// uses the molotov handler.
				return attackHit.IsPlayerTriggeredAttack ? HandleAttackHit_PowerupFireball(attackHit) : HandleAttackHit_EnemyMolotov(attackHit);
			case AttackType.EnemySwordSwing:
                return HandleAttackHit_EnemySwordSwing(attackHit);
            default:
				Log.Warning(this, "No handler for attack type {0} found", attackHit.AttackType);
				return 0;
		}
	}

	/// <summary>
	/// Triples the hit's score, spawns gibs turned by the gib angle, marks the enemy dead without
	/// the death sound and hides it on the next frame.
	/// </summary>
	protected float HandleAttackHit_Gibbed(AttackHit attackHit)
	{
		LastAttackHitCausedGibs = true;
        attackHit.ScorePoints *= 3;

	    var particleEffect = ParticleEffectManager.Play(_zombieGibbedParticleEffectName, GetParticlePosition_ChestFacingPlayer(), null);
	    if (particleEffect != null)
	    {
	        var angle = GetAttackHitGibAngle(attackHit, 30f);
	        particleEffect.transform.SetEulerAngles(y: angle);
	    }

		Die(false, false);
        ActionUtils.CallNextFrame(this, Hide);

	    return attackHit.HitPoints;
	}

    protected float HandleAttackHit_SwordSwing(AttackHit attackHit)
	{
        // The kill branch needs lethal damage plus one of: the pre-decremented counter below zero,
        // no 360 chop skill, or a multiplied hit; otherwise a lethal swing only recoils.
        if (HitPoints - attackHit.HitPoints <= 0 && (--_swordSwingsPostDeathRemaining < 0 || !UpgradableItem.Skill.Can360Chop || attackHit.HitPointsMultiplier > 1))
	    {
	        ParticleEffectManager.Play("ZombieSwordHitComboKill", GetParticlePosition_ChestFacingPlayer(), transform);
            if (attackHit.HitPointsMultiplier > 1)
            {

                // Example: far distance 12, factor 0.5, multiplier 2 gives a 12 unit throw.
                StartKnockBackDeath(GetAttackHitKnockBackAngle(attackHit, false, KNOCK_BACK_MAX_ANGLE), GetKnockBackDistance(_knockBackFarDistance, .5f, attackHit.HitPointsMultiplier));
            }
            else
	            StartKnockBackDeath(GetAttackHitKnockBackAngle(attackHit, false, KNOCK_BACK_MAX_ANGLE), 3f);
	    }
	    else
	    {
	        ParticleEffectManager.Play("ZombieSwordHit", GetParticlePosition_ChestFacingPlayer(), transform);
			// A distance of zero makes StartKnockBackRecoil use the proximity-based short push.
			StartKnockBackRecoil(GetAttackHitKnockBackAngle(attackHit, false, KNOCK_BACK_MAX_ANGLE), 0f);
	    }
		return attackHit.HitPoints;
    }
    /// <summary>
    /// Enemy swords deal four times the listed damage and cause a fall over instead of a
    /// knock-back; particles face the attacker, not the player.
    /// </summary>
    protected float HandleAttackHit_EnemySwordSwing(AttackHit attackHit)
    {
        float damage = attackHit.HitPoints*4;
        if (HitPoints - damage <= 0)
        {
            ParticleEffectManager.Play("ZombieSwordHitComboKill", GetParticlePosition_ChestFacingAttackHitSender(attackHit.Sender), transform);
            StartFallOverDeath();
        }
        else
        {
            ParticleEffectManager.Play("ZombieSwordHit", GetParticlePosition_ChestFacingAttackHitSender(attackHit.Sender), transform);
            StartFallOver();
        }
        return damage;
    }

    /// <summary>
    /// Heat-seeking is on, so the throw may aim at a nearby obstacle; the full far distance is used
    /// for both kill and recoil.
    /// </summary>
    protected float HandleAttackHit_DragonDash(AttackHit attackHit)
	{
		ResetSwordSwingsPostDeathRemaining();

		if (HitPoints - attackHit.HitPoints <= 0)
		{
		    ParticleEffectManager.Play("ZombieSwordHitComboKill",
		                               GetParticlePosition_ChestFacingPlayer(),
		                               transform);
			StartKnockBackDeath(GetAttackHitKnockBackAngle(attackHit, true, KNOCK_BACK_MAX_ANGLE), GetKnockBackDistance(_knockBackFarDistance, 1f, attackHit.HitPointsMultiplier));
		}
		else
		{
		    ParticleEffectManager.Play("ZombieSwordHitCombo",
		                               GetParticlePosition_ChestFacingPlayer(),
		                               transform);
			StartKnockBackRecoil(GetAttackHitKnockBackAngle(attackHit, true, KNOCK_BACK_MAX_ANGLE), GetKnockBackDistance(_knockBackFarDistance, 1f, attackHit.HitPointsMultiplier));
		}
		return attackHit.HitPoints;
    }

	/// <summary>
	/// Kill throws use 0.8 of the far distance and recoils 0.5, both heat-seeking.
	/// </summary>
	protected float HandleAttackHit_360Chop(AttackHit attackHit)
	{
		if (HitPoints - attackHit.HitPoints <= 0)
		{
			ParticleEffectManager.Play("ZombieSwordHitComboKill",
			                           GetParticlePosition_ChestFacingPlayer(),
			                           transform);
			StartKnockBackDeath(GetAttackHitKnockBackAngle(attackHit, true, KNOCK_BACK_MAX_ANGLE), GetKnockBackDistance(_knockBackFarDistance, 0.8f, attackHit.HitPointsMultiplier));
		}
		else
		{
			ParticleEffectManager.Play("ZombieSwordHitCombo",
			                           GetParticlePosition_ChestFacingPlayer(),
			                           transform);
			StartKnockBackRecoil(GetAttackHitKnockBackAngle(attackHit, true, KNOCK_BACK_MAX_ANGLE), GetKnockBackDistance(_knockBackFarDistance, 0.5f, attackHit.HitPointsMultiplier));
		}
		return attackHit.HitPoints;
	}
	
	/// <summary>
	/// No lethal check: the reaction is an uppercut whatever hit points remain, while the damage is
	/// still applied.
	/// </summary>
	protected float HandleAttackHit_Uppercut(AttackHit attackHit)
	{
		ResetSwordSwingsPostDeathRemaining();

	    ParticleEffectManager.Play("ZombieUppercutHit", GetParticlePosition_ChestFacingPlayer(), transform);
	    StartUppercut(GetAttackHitKnockBackAngle(attackHit, false, KNOCK_BACK_MAX_ANGLE));
		return attackHit.HitPoints;
    }
	
	/// <summary>
	/// Hitting an airborne enemy uses larger effects, a 1.5 kill throw factor and returns 1.5 times
	/// the damage; on the ground the recoil does not heat-seek.
	/// </summary>
	protected float HandleAttackHit_HammerChop(AttackHit attackHit)
	{
		ResetSwordSwingsPostDeathRemaining();

        bool isInAir = !IsGrounded;
		if (isInAir)
        {            
	        if (HitPoints - attackHit.HitPoints <= 0)
			{
			    ParticleEffectManager.Play("ZombieSwordHitComboKillLarge",
			                               GetParticlePosition_ChestFacingPlayer(),
			                               transform);
				StartKnockBackDeath(GetAttackHitKnockBackAngle(attackHit, true, KNOCK_BACK_MAX_ANGLE), GetKnockBackDistance(_knockBackFarDistance, 1.5f, attackHit.HitPointsMultiplier));
			}
			else
			{
			    ParticleEffectManager.Play("ZombieSwordHitComboLarge",
			                               GetParticlePosition_ChestFacingPlayer(),
			                               transform);
				StartKnockBackRecoil(GetAttackHitKnockBackAngle(attackHit, true, KNOCK_BACK_MAX_ANGLE), GetKnockBackDistance(_knockBackFarDistance, 1f, attackHit.HitPointsMultiplier));
			}
	        return attackHit.HitPoints * 1.5f;
        }
	    if (HitPoints - attackHit.HitPoints <= 0)
		{
		    ParticleEffectManager.Play("ZombieSwordHitComboKill",
		                               GetParticlePosition_ChestFacingPlayer(),
		                               transform);
			StartKnockBackDeath(GetAttackHitKnockBackAngle(attackHit, true, KNOCK_BACK_MAX_ANGLE), GetKnockBackDistance(_knockBackFarDistance, 1f, attackHit.HitPointsMultiplier));
		}
		else
		{
		    ParticleEffectManager.Play("ZombieSwordHitCombo",
		                               GetParticlePosition_ChestFacingPlayer(),
		                               transform);
			StartKnockBackRecoil(GetAttackHitKnockBackAngle(attackHit, false, KNOCK_BACK_MAX_ANGLE), GetKnockBackDistance(_knockBackFarDistance, .7f, attackHit.HitPointsMultiplier));
		}
		return attackHit.HitPoints;        	
    }
	
	/// <summary>
	/// Kill throws use 0.7 of the far distance and recoils 0.5, without heat-seeking.
	/// </summary>
	protected float HandleAttackHit_HammerChopBlast(AttackHit attackHit)
	{
		ResetSwordSwingsPostDeathRemaining();

	    if (HitPoints - attackHit.HitPoints <= 0)
		{
		    ParticleEffectManager.Play("ZombieSwordHitComboKill", GetParticlePosition_ChestFacingPlayer(), transform);
			StartKnockBackDeath(GetAttackHitKnockBackAngle(attackHit, false, KNOCK_BACK_MAX_ANGLE), GetKnockBackDistance(_knockBackFarDistance, 0.7f, attackHit.HitPointsMultiplier));
		}
		else
		{
		    ParticleEffectManager.Play("ZombieSwordHitCombo", GetParticlePosition_ChestFacingPlayer(), transform);
			StartKnockBackRecoil(GetAttackHitKnockBackAngle(attackHit, false, KNOCK_BACK_MAX_ANGLE), GetKnockBackDistance(_knockBackFarDistance, 0.5f, attackHit.HitPointsMultiplier));
		}
        return attackHit.HitPoints;
    }
	
	/// <summary>
	/// Heat-seeking reactions; a surviving enemy gets the zero-distance proximity recoil.
	/// </summary>
	protected float HandleAttackHit_KnockedIntoEnemy(AttackHit attackHit)
	{
	    if (HitPoints - attackHit.HitPoints <= 0)
		{
		    ParticleEffectManager.Play("ZombieHitComboKill", GetParticlePosition_ChestFacingPlayer(), transform);
			StartKnockBackDeath(GetAttackHitKnockBackAngle(attackHit, true, KNOCK_BACK_MAX_ANGLE), GetKnockBackDistance(_knockBackFarDistance, .5f, attackHit.HitPointsMultiplier));
		}
		else
		{
		    ParticleEffectManager.Play("ZombieHit", GetParticlePosition_ChestFacingPlayer(), transform);
			StartKnockBackRecoil(GetAttackHitKnockBackAngle(attackHit, true, KNOCK_BACK_MAX_ANGLE), 0f);
		}
		return attackHit.HitPoints;
    }
	
	/// <summary>
	/// Only an enemy flying back is impaled and held by the wall movement; otherwise it simply
	/// falls over dead.
	/// </summary>
	protected float HandleAttackHit_KnockedIntoInstantKillTriggerWall(AttackHit attackHit)
	{
        if (IsBeingKnockedBackRecoil || IsBeingKnockedBackDeath)
		{
		    if (_canShowSpikeImpaleParticleEffect)
		    {
		        ParticleEffectManager.Play("ZombieSpikeImpale", GetParticlePosition_ChestFacingPlayer(), transform);
		    }
            StartKnockedIntoInstantKillTriggerWall();
		}
        else
        {
            StartFallOverDeath();
        }
        return attackHit.HitPoints;
    }
		
	protected float HandleAttackHit_KnockedIntoInstantKillTriggerFloor(AttackHit attackHit)
	{
		// The splash effect is chosen by whether the sender object's name contains "Water"; any
		// other name gives lava.
		string particleEffectName = attackHit.Sender.gameObject.name.Contains("Water") ? "WaterSplash" : "LavaSplash";
	    ParticleEffectManager.Play(particleEffectName, GetParticlePosition_Feet(), transform);

		if (!IsBeingKnockedBackDeath)
        {
            StartFallOverDeath();
        }
        return attackHit.HitPoints;
    }
	
	/// <summary>
	/// Dies silently apart from the fall sound, disables the collider and hides after one second.
	/// </summary>
	protected float HandleAttackHit_KnockedOffLedge(AttackHit attackHit)
	{
		WasKnockedOffLedge = true;
		AudioController.Play("ZombieFallToDeath");
        Die(false, false);
        collider.enabled = false;
        ActionUtils.CallDelayed(this, 1.0f, Hide);
		return attackHit.HitPoints;
	}
	
	/// <summary>
	/// Damage is four times the listed value, giving the fall-over death or a plain fall over.
	/// </summary>
	protected float HandleAttackHit_EnemyMolotov(AttackHit attackHit)
	{
		AudioController.Play("ZombieDie");

		// This is actually more like a bomb then a molotove so give the player a reward for molotoves the dude really close.
		var hitPointsAdjusted = attackHit.HitPoints * 4;
		if(HitPoints - hitPointsAdjusted <= 0)
		{
			StartFallOverDeath();
		}
		else
		{
			StartFallOver();
		}
		return hitPointsAdjusted;
	}
	
	/// <summary>
	/// Throws span 0.2 of the far distance times the fireball factor and multiplier; a reaction
	/// already underway is not restarted.
	/// </summary>
	protected float HandleAttackHit_PowerupFireball(AttackHit attackHit)
    {
        ParticleEffectManager.Play(PowerupFireball.ExplosionParticleEffectName, GetParticlePosition_Feet(), transform);

        float knockBackDistance = _knockBackFarDistance * .2f * PowerupFireball.KnockBackDistanceFactor;
        if (HitPoints - attackHit.HitPoints <= 0)
        {
        	if (!IsBeingKnockedBackDeath && !IsDead)	
        	{
				StartKnockBackDeath(GetAttackHitKnockBackAngle(attackHit, true, KNOCK_BACK_MAX_ANGLE), GetKnockBackDistance(knockBackDistance, 1f, attackHit.HitPointsMultiplier));
			}
		}
		else
		{
            if (!IsBeingKnockedBackRecoil)
                StartKnockBackRecoil(GetAttackHitKnockBackAngle(attackHit, true, KNOCK_BACK_MAX_ANGLE), GetKnockBackDistance(knockBackDistance, 1f, attackHit.HitPointsMultiplier));
		}	
        return attackHit.HitPoints;
    }
    
    /// <summary>
    /// Kill throws use the full far distance and recoils 0.6, both heat-seeking.
    /// </summary>
    protected float HandleAttackHit_PowerupInvincibilityShield(AttackHit attackHit)
    {
		if (HitPoints - attackHit.HitPoints <= 0)
		{
		    ParticleEffectManager.Play("ZombieHitComboKill", GetParticlePosition_ChestFacingPlayer(), transform);
			StartKnockBackDeath(GetAttackHitKnockBackAngle(attackHit, true, KNOCK_BACK_MAX_ANGLE), GetKnockBackDistance(_knockBackFarDistance, 1f, attackHit.HitPointsMultiplier));
		}
		else
		{
		    ParticleEffectManager.Play("ZombieHitCombo", GetParticlePosition_ChestFacingPlayer(), transform);
			StartKnockBackRecoil(GetAttackHitKnockBackAngle(attackHit, true, KNOCK_BACK_MAX_ANGLE), GetKnockBackDistance(_knockBackFarDistance, .6f, attackHit.HitPointsMultiplier));
		}
		return attackHit.HitPoints;
    }
	
	/// <summary>
	/// The closer to the blast center, the larger the minimum search distance for heat-seeking.
	/// Example: blast radius 5 and 2 units away passes 3; angleMax 45 allows a 90 degree search or
	/// ±22.5 without a target.
	/// </summary>
	protected float HandleAttackHit_PowerupBomb(AttackHit attackHit)
	{
		float distanceBetweenCenters = Vector3.Distance(GetWorldCenterPosition(), attackHit.Sender.GetWorldCenterPosition());
		distanceBetweenCenters = PowerupBomb.BlastRadius - distanceBetweenCenters;
		float knockBackDistance = _knockBackFarDistance * PowerupBomb.KnockBackDistanceFactor;
		if (HitPoints - attackHit.HitPoints <= 0)
		{
			StartKnockBackDeath(GetAttackHitKnockBackAngle(attackHit, true, 45f, distanceBetweenCenters), GetKnockBackDistance(knockBackDistance, 1.25f, attackHit.HitPointsMultiplier));
		}
		else
		{
			StartKnockBackRecoil(GetAttackHitKnockBackAngle(attackHit, true, 45f, distanceBetweenCenters), GetKnockBackDistance(knockBackDistance, 1.25f, attackHit.HitPointsMultiplier));
		}
		return attackHit.HitPoints;
	}
	
	/// <summary>
	/// A thrown enemy hits another standing enemy using its own LastAttackId, so an enemy already
	/// struck by the same swing rejects the chain hit as a repeat.
	/// </summary>
	private void HandleCollisionEnter_KnockedIntoEnemy(ObstacleEnemy enemy)
	{
		if (IsBeingKnockedBackRecoil || IsBeingKnockedBackDeath)
		{
			if (!enemy.IsDead && !enemy.IsBeingKnockedBackDeath && !enemy.IsBeingKnockedBackRecoil)
	        {
	            AttackHit.NewAttack(enemy,
	                                this,
	                                LastAttackId,
	                                AttackType.KnockedIntoEnemy,
	                                ItemType.None,
	                                LastAttackHitPoints,
	                                1,
                                    LastAttackHitFromPlayer == null ? 1 : LastAttackHitFromPlayer.ScorePointsMultiplier,
	                                LastAttackHitFromPlayer);
	        }
		}
	}

	/// <summary>
	/// The trigger type comes from the collider name, and its enum value doubles as the attack id,
	/// so each trigger type can hit an enemy only once in a row. The damage is the full current
	/// HitPoints, which makes it lethal.
	/// </summary>
	private void HandleTriggerEnter_KnockedIntoInstantKillTrigger(Collider triggerCollider)
	{
		if (WasAttackedByInstantKillAttack)
		{
			return;
		}

		AttackType attackType = AttackType.None;
		string colliderName = triggerCollider.name.ToUpper();
		if (colliderName.Contains("SPIKE"))
		{
			attackType = AttackType.KnockedIntoInstantKillTriggerSpikes;
		}
		else if(colliderName.Contains("WATER"))
		{
			attackType = AttackType.KnockedIntoInstantKillTriggerWater;
		}
		else if(colliderName.Contains("LAVA"))
		{
			attackType = AttackType.KnockedIntoInstantKillTriggerLava;
		}
		bool isFloorHit = triggerCollider.gameObject.layer == UnityEngine.LayerMask.NameToLayer(ObjectTag.Floor.ToString());
        if (CanBeAttackedWithAttackId((int)attackType))
        {
            AttackHit.NewAttack(this,
                                new AttackHitSenderInstantKillTrigger(triggerCollider),
                                (int)attackType,
                                attackType,
                                ItemType.None,
                                HitPoints,
                                1,
                                LastAttackHitFromPlayer == null ? 1 : LastAttackHitFromPlayer.ScorePointsMultiplier,
                                LastAttackHitFromPlayer);
        }
    }
	
	#endregion
	
	#region PHYSICS STATE METHODS
	
	/// <summary>
	/// Only the first matching state in this priority order runs each step; the ledge-fall check
	/// and the IK look flag run every step.
	/// </summary>
	private void SendPhysicsStateEvents()
	{	
		if (IsBeingKnockedBackDeath)
		{
			OnPhysicsStateEvent_KnockedBackDeath();			
		}
		else if (KnockedIntoInstantKillTriggerWall)
		{
			OnPhysicsStateEvent_KnockedIntoInstantKillTriggerWall();
		}
		else if (IsDead)
		{
			OnPhysicsStateEvent_Dead();
		}
		else if (IsBeingKnockedBackRecoil)
		{
			OnPhysicsStateEvent_KnockedBackRecoil();
		}
		else if (IsBeingUppercut)
		{
			OnPhysicsStateEvent_Uppercut();
		}
		else if(IsMagnetToPlayer)
		{
			OnPhysicsStateEvent_InvincibilityShieldMagnet();
		}
		else if (IsFallingOver)
		{
			OnPhysicsStateEvent_FallOver();	
		}
		else if (IsSpecialAttackingPlayer)
		{
			OnPhysicsStateEvent_SpecialAttackPlayer();			
		}
		else if (IsWalking)
		{
			OnPhysicsStateEvent_Walk();
		}
		else if (IsSeekingPlayer)
		{
			OnPhysicsStateEvent_SeekPlayer();			
		}

        TryDeathFromLedgeFall();
		
		_animatorIKController.CanLookAtPlayer = CanLookAtPlayer;
	}
	
	/// <summary>
	/// Dead bodies only fall.
	/// </summary>
	protected virtual void OnPhysicsStateEvent_Dead()
	{
		FixedUpateDeltaMovement = GetGravityVector(false);
	}	

	/// <summary>
	/// Turns toward the player only when heard, upgrades hearing to sight with an alert sound, then
	/// special-attacks or starts walking once the player is visible and attackable.
	/// </summary>
	protected virtual void OnPhysicsStateEvent_SeekPlayer()
	{
		if(CanHearPlayer)
		{
			RigidbodyCharacterController.LookAtSlowly(SingletonMonoBehaviour<PlayerController>.instance.transform.position, _turnAnglePerSecond);
		}
		if(CanHearPlayer && !CanSeePlayer)
		{
			if(TrySeePlayer(_fieldOfViewAngle, _raycastHeadYOffset, _rayCastToPlayerLayerMask))
			{
				CanSeePlayer = true;
				PlayAlertSound();
			}
		}
		FixedUpateDeltaMovement = GetGravityVector(false);
		if (CanSeePlayer && SingletonMonoBehaviour<PlayerController>.instance.IsAttackable)
		{
		    if (CanSpecialAttack)
		    {
		        StartSpecialAttackPlayer();
			}
		    else if (CanWalk)
		    {
		        IsWalking = true;
		    }
		}
	}
	
	/// <summary>
	/// Turns at double speed and moves toward the player with gravity; a special attack takes
	/// precedence, and a working speed of zero falls back to idle. Example: speed 3 becomes 2.7
	/// then 2.43 on steps spent more than 5 units behind.
	/// </summary>
	protected virtual void OnPhysicsStateEvent_Walk()
	{
		RigidbodyCharacterController.LookAtSlowly(SingletonMonoBehaviour<PlayerController>.instance.transform.position, _turnAnglePerSecond * 2);
		CanLookAtPlayer = true;
		
	    if (CanSpecialAttack)
		{
			StartSpecialAttackPlayer();
	    }
		// Always attempt to move towards the player
		else if (_walkSpeedCurrent > 0)
		{
			FixedUpateDeltaMovement = RigidbodyCharacterController.GetMovementDelta(SingletonMonoBehaviour<PlayerController>.instance.transform.position, _walkSpeedCurrent, false) + GetGravityVector(false);
			// Slow down these zombies if behind to even out difficultly, important for moving backgrounds to prevent overlap.
			if (transform.position.z < SingletonMonoBehaviour<PlayerController>.instance.transform.position.z - 5)
			{
				_walkSpeedCurrent *= 0.9f;
			}
	    }
	    else
	    {
	        StartIdleState();
		}
    }

	/// <summary>
	/// Leaves the magnet when the shield powerup ends or the enemy is over 5 units behind, keeping
	/// the lower of the current and configured speeds. Otherwise pulls toward the player at speed
	/// 40 and skips gravity while the player is airborne.
	/// </summary>
	protected virtual void OnPhysicsStateEvent_InvincibilityShieldMagnet()
	{
		var playerIsTooFarBehind = transform.position.z < SingletonMonoBehaviour<PlayerController>.instance.transform.position.z - 5;
		if(playerIsTooFarBehind || PlayerController.PowerupManager.CurrentPowerup != ItemType.PowerupInvincibilityShield)
		{
			_walkSpeedCurrent = Mathf.Min(_walkSpeedCurrent, _walkSpeed);
			IsMagnetToPlayer = false;
			OnPhysicsStateEvent_Walk();
			return;
		}

		RigidbodyCharacterController.LookAtSlowly(SingletonMonoBehaviour<PlayerController>.instance.transform.position, _turnAnglePerSecond);
		if (_walkSpeedCurrent > 0)
		{
			var isPlayerInairDead = !SingletonMonoBehaviour<PlayerController>.instance.IsGrounded;
		
			FixedUpateDeltaMovement = RigidbodyCharacterController.GetMovementDelta(SingletonMonoBehaviour<PlayerController>.instance.transform.position, 40, isPlayerInairDead);
			if (!isPlayerInairDead)
			{
				FixedUpateDeltaMovement += GetGravityVector(false);
			}
		}
	}
	
	/// <summary>
	/// Applies the tween movement, plus gravity if the hit was grounded, and stops the tween after
	/// 1.3 units of travel so the body stays at the wall.
	/// </summary>
	protected virtual void OnPhysicsStateEvent_KnockedIntoInstantKillTriggerWall()
	{
		FixedUpateDeltaMovement = Vector3TweenWrapper.ValueDelta;
		if (WasGroundedLastAttack)
		{
			FixedUpateDeltaMovement += GetGravityVector(false);
		}
		Vector3TweenWrapper.ValueDelta = Vector3.zero;
		
		if (Vector3TweenWrapper.IsTweenRunning && Vector3.Distance(_knockedIntoInstantKillTriggerWallStartPosition, GetWorldCenterPosition()) > 1.3f)
		{
			Vector3TweenWrapper.StopTween();
		}
	}
	
	/// <summary>
	/// The recoil state ends by itself here once the tween finishes; the tween step also tries
	/// doors and pickups along the way.
	/// </summary>
	protected virtual void OnPhysicsStateEvent_KnockedBackRecoil()
	{
		RigidbodyCharacterController.LookAtSlowly(SingletonMonoBehaviour<PlayerController>.instance.transform.position, _turnAnglePerSecond);
		FixedUpateDeltaMovement = Vector3TweenWrapper.ValueDelta;
		if (WasGroundedLastAttack)
		{
			FixedUpateDeltaMovement += GetGravityVector(false);
		}
		TryActivateCollisionTriggers(Vector3TweenWrapper.ValueDelta);
		Vector3TweenWrapper.ValueDelta = Vector3.zero;
		
		if(!Vector3TweenWrapper.IsTweenRunning)
		{
			IsBeingKnockedBackRecoil = false;
		}
	}
	
	/// <summary>
	/// Unlike recoil, gravity is always added, and the flag is cleared by the animator End event,
	/// not the tween.
	/// </summary>
	protected virtual void OnPhysicsStateEvent_KnockedBackDeath()
	{
		RigidbodyCharacterController.LookAtSlowly(SingletonMonoBehaviour<PlayerController>.instance.transform.position, _turnAnglePerSecond * 2);
		FixedUpateDeltaMovement = Vector3TweenWrapper.ValueDelta + GetGravityVector(false);
		TryActivateCollisionTriggers(Vector3TweenWrapper.ValueDelta);
		Vector3TweenWrapper.ValueDelta = Vector3.zero;
	}
	
	/// <summary>
	/// While the tween runs the enemy rises without gravity; afterwards gravity takes over.
	/// </summary>
	protected virtual void OnPhysicsStateEvent_Uppercut()
	{
		if(Vector3TweenWrapper.IsTweenRunning)
		{
			RigidbodyCharacterController.LookAtSlowly(SingletonMonoBehaviour<PlayerController>.instance.transform.position, _turnAnglePerSecond * 2);
			FixedUpateDeltaMovement = Vector3TweenWrapper.ValueDelta;
			TryActivateCollisionTriggers(Vector3TweenWrapper.ValueDelta);
			Vector3TweenWrapper.ValueDelta = Vector3.zero;
		}
		else
		{
			FixedUpateDeltaMovement = GetGravityVector(false);
		}
	}
	
	protected virtual void OnPhysicsStateEvent_FallOver()
	{
		FixedUpateDeltaMovement = GetGravityVector(false);
	}
	
	protected virtual void OnPhysicsStateEvent_AttackJump()
	{
		CanLookAtPlayer = true;
	}
	
	/// <summary>
	/// Only allows looking at the player; the attack motion itself is handled elsewhere.
	/// </summary>
	protected virtual void OnPhysicsStateEvent_SpecialAttackPlayer()
	{
		CanLookAtPlayer = true;
	}
	
	#endregion
	
	#region ANIMATOR STATE EVENT METHODS
	
	/// <summary>
	/// The reset state's Begin ends the resetting phase and locks the state.
	/// </summary>
	protected virtual void OnAnimatorStateEvent_Reset(AnimatorStateEventSender.AnimatorStateEvent animatorStateEvent)
	{
		switch (animatorStateEvent)
		{
			case AnimatorStateEventSender.AnimatorStateEvent.Begin:
			{
				IsReseting = false;
				IsAnyStateLocked = true;
				break;
			}
		}
	}
 
	/// <summary>
	/// Locks only while the recoil flag is still set, so a recoil that already ended is not locked
	/// again.
	/// </summary>
	protected virtual void OnAnimatorStateEvent_KnockedBackRecoil(AnimatorStateEventSender.AnimatorStateEvent animatorStateEvent)
	{
		if (IsBeingKnockedBackRecoil)
		{
			IsAnyStateLocked = true;
		}
	}
	
	/// <summary>
	/// Locks at Begin, disables the spike impale effect past 10% of the animation, and clears the
	/// death knock-back flag at End.
	/// </summary>
	protected virtual void OnAnimatorStateEvent_DeathKnockedBack(AnimatorStateEventSender.AnimatorStateEvent animatorStateEvent)
	{
		switch (animatorStateEvent)
		{		
			case AnimatorStateEventSender.AnimatorStateEvent.Begin:
			{
                IsAnyStateLocked = true;
				break;
			}
		}
		
		if (_animatorStateEventSender.CurrentStateNormalizedTime > 0.1f)
		{
		    _canShowSpikeImpaleParticleEffect = false;
		}
		
		switch (animatorStateEvent)
		{
			case AnimatorStateEventSender.AnimatorStateEvent.End:
			{
				IsBeingKnockedBackDeath = false;
				break;
			}
		}
	}

	/// <summary>
	/// Entering the fall-over death state marks the enemy dead with the death sound.
	/// </summary>
	protected virtual void OnAnimatorStateEvent_DeathFallOver(AnimatorStateEventSender.AnimatorStateEvent animatorStateEvent)
	{
		switch (animatorStateEvent)
		{		
			case AnimatorStateEventSender.AnimatorStateEvent.Begin:
			{
                IsAnyStateLocked = true;
				Die(false, true);
				break;
			}
		}
	}
	
	/// <summary>
	/// Sinking must start from the ground, so an airborne body waits until IsGrounded becomes true.
	/// </summary>
	protected virtual void OnAnimatorStateEvent_DeathHide(AnimatorStateEventSender.AnimatorStateEvent animatorStateEvent)
	{
		switch (animatorStateEvent)
		{		
			case AnimatorStateEventSender.AnimatorStateEvent.Begin:
			{
				if (IsGrounded)
				{
					FallThroughFloorAndHide();
				}
				else
				{
                    ActionUtils.CallWhenTrue(this, () => IsGrounded, FallThroughFloorAndHide);
				}
				break;
			}
		}
	}
	
	/// <summary>
	/// Locks at Begin and clears the uppercut flag at End, handing control back to lower-priority
	/// physics states.
	/// </summary>
	protected virtual void OnAnimatorStateEvent_Uppercut(AnimatorStateEventSender.AnimatorStateEvent animatorStateEvent)
	{
		switch (animatorStateEvent)
		{		
			case AnimatorStateEventSender.AnimatorStateEvent.Begin:
			{
                IsAnyStateLocked = true;
				break;
			}
		}
		
		switch (animatorStateEvent)
		{
			case AnimatorStateEventSender.AnimatorStateEvent.End:
			{
				IsBeingUppercut = false;
			break;
		}
	}
	}
	
	protected virtual void OnAnimatorStateEvent_KnockedIntoInstantKillTriggerWall(AnimatorStateEventSender.AnimatorStateEvent animatorStateEvent)
	{
	    switch (animatorStateEvent)
		{		
			case AnimatorStateEventSender.AnimatorStateEvent.Begin:
			{
                IsAnyStateLocked = true;
				break;
			}
		}
	}
	
	/// <summary>
	/// Locks at Begin and clears the fall-over flag at End.
	/// </summary>
	protected virtual void OnAnimatorStateEvent_FallOver(AnimatorStateEventSender.AnimatorStateEvent animatorStateEvent)
	{
		switch (animatorStateEvent)
		{		
			case AnimatorStateEventSender.AnimatorStateEvent.Begin:
			{
                IsAnyStateLocked = true;
		        break;
		    }
		}
	    
		switch (animatorStateEvent)
		{
			case AnimatorStateEventSender.AnimatorStateEvent.End:
			{
				IsFallingOver = false;
				break;
			}
		}
	}
	
	protected virtual void OnAnimatorStateEvent_AttackPlayer(AnimatorStateEventSender.AnimatorStateEvent animatorStateEvent)
	{
		switch (animatorStateEvent)
		{		
			case AnimatorStateEventSender.AnimatorStateEvent.Begin:
			{
                IsAnyStateLocked = true;
	        break;
		}
	}
	}
	
	/// <summary>
	/// Locks at Begin and raises the static begin and end notifications through
	/// ActionUtils.TryCall, passing this enemy as sender.
	/// </summary>
	protected virtual void OnAnimatorStateEvent_SpecialAttackPlayerNotify(AnimatorStateEventSender.AnimatorStateEvent animatorStateEvent)
	{
	    switch (animatorStateEvent)
		{		
			case AnimatorStateEventSender.AnimatorStateEvent.Begin:
			{
				IsAnyStateLocked = true;
				ActionUtils.TryCall<IAttackHitSender>(OnBeginSpecialAttackNotify, this);
				break;
			}
		}
	    
		switch (animatorStateEvent)
		{		
			case AnimatorStateEventSender.AnimatorStateEvent.End:
			{				
                ActionUtils.TryCall<IAttackHitSender>(OnEndSpecialAttackNotify, this);
	            break;
	        }
	    }
	}

	/// <summary>
	/// Static, so listeners hear from every enemy and tell them apart by the sender argument.
	/// </summary>
	public static System.Action<IAttackHitSender> OnBeginSpecialAttackNotify;
	public static System.Action<IAttackHitSender> OnEndSpecialAttackNotify;
	
	/// <summary>
	/// At the End, clears the special attack and, if a cooldown range is set, starts a timer sized
	/// from that range scaled by difficulty.
	/// </summary>
	protected virtual void OnAnimatorStateEvent_SpecialAttackPlayerActual(AnimatorStateEventSender.AnimatorStateEvent animatorStateEvent)
	{
		switch (animatorStateEvent)
		{		
			case AnimatorStateEventSender.AnimatorStateEvent.Begin:
			{
				IsAnyStateLocked = true;
		        break;
		    }
		}
	    
		switch (animatorStateEvent)
		{
			case AnimatorStateEventSender.AnimatorStateEvent.End:
			{
				IsSpecialAttackingPlayer = false;
		        if (_specialAttackIntervalRange != Vector2.zero)
		        {
		        	var interval = _specialAttackIntervalRange.ScaledRange(SingletonMonoBehaviour<GameStatus>.instance.Difficulty);
					_specialAttackIntervalTimer = Timer.StartNew(interval);
		    	}
				break;
			}
		}
	}
	
	#endregion
	
	#region GENERAL

	/// <summary>
	/// Walks the TriggerAttackHit chain and returns true as soon as any link was sent by the player
	/// or is a player powerup. Example: a knocked-into-enemy hit triggered by a player sword swing
	/// counts as the player's.
	/// </summary>
	protected bool IsAttackHitFromPlayer(AttackHit attackHit)
	{
		bool isPlayerTriggeredAttack = false;
		bool isPlayerAttack;
		while (attackHit != null && !isPlayerTriggeredAttack)
		{
			isPlayerAttack = attackHit != null && (attackHit.Sender is PlayerController ||
									   attackHit.AttackType == AttackType.PowerupFireball ||
									   attackHit.AttackType == AttackType.PowerupBomb ||
									   attackHit.AttackType == AttackType.PowerupInvincibilityShield);

			isPlayerTriggeredAttack = isPlayerAttack;
			attackHit = attackHit.TriggerAttackHit;
		} 
		return isPlayerTriggeredAttack;
	}
	
	/// <summary>
	/// Shows or hides the existing shadow when the performance settings change; no shadow is
	/// created here.
	/// </summary>
	void PerformanceManager_OnPerformanceSwitchesUpdated()
	{
		if (_characterShadowProjector != null)
		{
            _characterShadowProjector.SetProjectorEnabled(PerformanceManager.ShowNPCBlobShadow);
		}
	}
	
	#endregion
	
	#region SHADOW PROJECTOR
	
	/// <summary>
	/// The shadow comes from the object pool and is placed at the enemy's position straight away.
	/// </summary>
	private void InstantiateShadowProjector()
	{
		GameObject shadowGameObject = ObjectPoolController.Instantiate(_characterShadowProjectorPrefab.gameObject);
		if (shadowGameObject != null)
		{
			_characterShadowProjector = shadowGameObject.GetComponent<CharacterShadowProjector>();
			_characterShadowProjector.Initialize(_characterShadowSize, 15f); // 15 degrees is related to the flly orientatio of the character shadow projector prefab.
			_characterShadowProjector.UpdatePosition(transform.position);
		}
	}
	
	/// <summary>
	/// Returns the shadow to the pool and drops the reference, so repeated calls do nothing.
	/// </summary>
	private void DestroyShadowProjector()
	{
		if (_characterShadowProjector == null)
		{
			return;
		}
		ObjectPoolController.Destroy(_characterShadowProjector.gameObject);
		_characterShadowProjector = null;
	}
	
	#endregion
	
	/// <summary>
	/// When not grounded, casts up to 100 units straight down while ignoring triggers and sets Y so
	/// the collider's base rests on the hit point; with no hit the position is kept.
	/// </summary>
	private void PinToGround()
	{
		if(!RigidbodyCharacterController.IsGrounded)
		{
			RaycastHit hit;
			hit = new RaycastHit();
			// Ignore colliders on the trigger layer, because we're looking for the floor!
			if (!PhysicsUtils.RayCastIgnoreTriggers(transform.position, Vector3.down, out hit, 100, -1))
			{
				return;
			}
			
			var targetY = hit.point.y + RigidbodyCharacterController.DistanceFromCenterToBase;
			transform.SetPosition(y: targetY);
		}
	}
	
	#region TARGETING COLLIDER OVERRIDE METHODS
	
	/// <summary>
	/// Targeting uses the capsule collider of the character controller.
	/// </summary>
	protected override Collider GetTargetingCollider()
	{
		return RigidbodyCharacterController.CapsuleCollider;
	}
	
	public Vector3 GetWorldCenterPosition()
	{
		return RigidbodyCharacterController.CapsuleCollider.GetWorldCenterPosition();
	}
	
	#endregion
	
	#region ACTION METHODS

	/// <summary>
	/// Runs once: later calls return early, so the layer change and sound are not repeated.
	/// </summary>
	protected void Die(bool hideImmediate, bool playDeathSound)
	{
		if (IsDead)
		{
			return;
		}
		IsDead = true;
		gameObject.layer = _layerDead;
		if (playDeathSound)
		{
			AudioController.Play("ZombieDie");
		}
		if (hideImmediate)
		{
			Hide();
		}
	}

	/// <summary>
	/// Credits the kill, removes the shadow, stops any throw, disables the collider and sinks the
	/// body 1 unit over one second before hiding it.
	/// </summary>
	private void FallThroughFloorAndHide()
    {
        TryRewardLastAttackHitFromPlayerKill();
        DestroyShadowProjector();
        Vector3TweenWrapper.StopTween();
        collider.enabled = false;
        const float duration = 1f;
        Go.to(transform,
              duration,
              new GoTweenConfig()
                  .position(new Vector3(0, -1, 0), true)
                  .onComplete(tween =>
                  {
                      Hide();
                  }));
    }

	/// <summary>
	/// Stopping by name first keeps only one polling loop alive, since string-started coroutines
	/// can be stopped by name.
	/// </summary>
	private void StartTrySeePlayerLoop()
	{
		StopCoroutine("TrySeePlayerLoop");
		StartCoroutine("TrySeePlayerLoop");
	}
	
	/// <summary>
	/// Rechecks sight every 0.05 to 0.3 seconds and only updates CanSeePlayer, so it ends once both
	/// sight and hearing are true.
	/// </summary>
	private IEnumerator TrySeePlayerLoop()
	{
		while (!CanSeePlayer || !CanHearPlayer)
		{
			yield return new WaitForSeconds(Random.Range(0.05f, 0.3f));
			CanSeePlayer = TrySeePlayer(_fieldOfViewAngle, _raycastHeadYOffset, _rayCastToPlayerLayerMask);
		}
		PlayAlertSound();
		Log.Debug(this, "Can see player in loop");
	}

	protected void PlayAlertSound()
	{
		string soundName = "ZombieAlert";
		switch(_enemyType)
		{
			case EnemyType.ZombieSamurai:
				soundName = "ZombieAlertBig";
			break;
			case EnemyType.ZombieDrunk:
				soundName = "ZombieAlertMedium";
			break;
		}
		AudioController.Play(soundName);
	}

	/// <summary>
	/// Visible when the player is within the field of view and no collider on layerMask lies on the
	/// ray between the raised enemy center and the raised player position.
	/// </summary>
	private bool TrySeePlayer(float fieldOfView, float raycastHeadOffset, LayerMask layerMask)
	{
		if (transform.IsInFieldOfView(SingletonMonoBehaviour<PlayerController>.instance.transform.position, _fieldOfViewAngle))
		{
			RaycastHit hit;
			hit = new RaycastHit();
			// Establish raycast to the player
			Vector3 raycastOrigin = GetWorldCenterPosition();
			raycastOrigin.y += raycastHeadOffset;
			Vector3 raycastPlayerPosition = SingletonMonoBehaviour<PlayerController>.instance.transform.position;
			raycastPlayerPosition.y += raycastHeadOffset;
			Vector3 directionToRaycast = raycastPlayerPosition - raycastOrigin;
			float distance = Vector3.Distance(raycastOrigin, raycastPlayerPosition);
			if (!Physics.Raycast(raycastOrigin, directionToRaycast, out hit, distance, layerMask.value))
			{
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// The angle is measured from +z toward +x. Example: 0 degrees and distance 5 give (0, 0, 5)
	/// from start; 90 gives (5, 0, 0).
	/// </summary>
	private Vector3 GetHorizontalLineEndPosition(Vector3 start, float distance, float angle)
	{
		var lineEndPoint = new Vector3(start.x + (distance * Mathf.Sin(angle * Mathf.Deg2Rad)),
		                               start.y,
		                               start.z + (distance * Mathf.Cos(angle * Mathf.Deg2Rad)));
		return lineEndPoint;
	}

	/// <summary>
	/// Center minus half the capsule height puts effects at the feet.
	/// </summary>
	private Vector3 GetParticlePosition_Feet()
	{
		var position = RigidbodyCharacterController.CapsuleCollider.GetWorldCenterPosition();
		position.y -= RigidbodyCharacterController.CapsuleCollider.height / 2f;
		return position;
	}

	/// <summary>
	/// Sets the height to 80% of the capsule above the transform and pushes half a radius toward
	/// the sender; y is zeroed after normalizing, so a sender far above or below shortens the push.
	/// </summary>
	private Vector3 GetParticlePosition_ChestFacingAttackHitSender(IAttackHitSender attackHitSender)
	{
        var position = RigidbodyCharacterController.CapsuleCollider.GetWorldCenterPosition();
        position.y = transform.position.y + (RigidbodyCharacterController.CapsuleCollider.height * 0.8f);

        var towardsPlayer = (attackHitSender.GetWorldCenterPosition() - GetWorldCenterPosition()).normalized;
        towardsPlayer.y = 0;
        position += (towardsPlayer * (RigidbodyCharacterController.CapsuleCollider.radius / 2f));
        
		return position;
	}

	private Vector3 GetParticlePosition_ChestFacingPlayer()
	{
		return GetParticlePosition_ChestFacingAttackHitSender(SingletonMonoBehaviour<PlayerController>.instance);
	}

	/// <summary>
	/// Tests the path of this step's movement for doors to open and pickups to collect; returns
	/// true if either was triggered.
	/// </summary>
	private bool TryActivateCollisionTriggers(Vector3 deltaMovement)
	{
		var deltaMovementMagnitude = Vector3.Distance(Vector3.zero, deltaMovement);
		var deltaMovementDirection = deltaMovement.normalized;
		var obstacleEnemyWorldCenterPosition = RigidbodyCharacterController.CapsuleCollider.GetWorldCenterPosition();
		var triggeredDoorController = DoorController.TryOpenDoorControllerByRaycast(deltaMovementMagnitude, deltaMovementDirection, obstacleEnemyWorldCenterPosition, RigidbodyCharacterController.CapsuleCollider.radius, collider, this, null);
		var triggeredObsacleCollection = ObstaclePickup.TryCollectObstaclePickupsByCapsuleCast(deltaMovementMagnitude, deltaMovementDirection, RigidbodyCharacterController.CapsuleCollider, true);
		return triggeredDoorController || triggeredObsacleCollection;
	}
	
	/// <summary>
	/// Returns zero when the rigidbody's own gravity is on. Otherwise speed resets while grounded
	/// and grows by g times the step time in the air. Example: g 12 and a 0.02 step give -0.24,
	/// then -0.48.
	/// </summary>
	protected Vector3 GetGravityVector(bool gravityFast)
	{
		if (rigidbody.useGravity)
		{
			return Vector3.zero;
		}

		if (IsGrounded)
		{
			_gravityVelocity = 0;
		}
		else
		{
			_gravityVelocity -= (gravityFast ? _gravityFast : _gravity) * Time.deltaTime;
		}
		return new Vector3(0f, _gravityVelocity, 0f);
	}
	
	/// <summary>
	/// Each try uses a fresh attack id and 1 damage; on a valid hit the enemy unlocks its state,
	/// flags the attack and plays the sound.
	/// </summary>
	private AttackHit PerformPlayerCollisionAttack(PlayerController playerController)
	{
		var attackHit = AttackHit.NewAttack(playerController, this, AttackIdGenerator.GetNextAttackId(), AttackType.EnemyCollision, ItemType.None, 1, 1, 1, null);
		if (attackHit.IsValidHit)
		{
			IsAnyStateLocked = false;
			IsAttackingPlayer = true;
			AudioController.Play("ZombieAttack");
		}
		return attackHit;
	}
	
	/// <summary>
	/// Attacked or thrown enemies die after falling over 5 units with no collider within 10 below,
	/// through a KnockedOffLedge attack dealing full hit points. Untouched enemies die directly,
	/// without an attack, when LevelGenerator reports the point 10 units above them as below a
	/// level tile.
	/// </summary>
	protected void TryDeathFromLedgeFall()
	{
		if (WasKnockedOffLedge || IsGrounded)
		{
			return;
		}

		bool isEnemyOnly = IsBeingKnockedBackDeath || IsBeingKnockedBackRecoil;
		if (HasBeenAttacked || isEnemyOnly)
		{
            if (FallDistance > 5f && !RigidbodyCharacterController.IsColliderBelow(10, true))
			{
				WasKnockedOffLedge = true;
				AttackHit.NewAttack(this, new AttackHitSenderInstantKillTrigger(gameObject), (int)AttackType.KnockedOffLedge, AttackType.KnockedOffLedge, ItemType.None, HitPoints, 1, 1, LastAttackHitFromPlayer);
			}
		}
		// Allow enemies to knock each other off ledges, or fall when being thrown.
		else if (SingletonMonoBehaviour<LevelGenerator>.instance.IsPositionBelowLevelTile(transform.position + new Vector3(0, 10, 0)))
		{
			WasKnockedOffLedge = true;
			Die(false, true);
			ActionUtils.CallDelayed(this, 1.0f, Hide);
		}
	}
	
	/// <summary>
	/// Uses the floor instant-kill flag, so later hits are rejected as for other instant deaths.
	/// </summary>
	protected void StartFallOverDeath()
	{
		ClearIsBeingAttackedState(true);
        KnockedIntoInstantKillTriggerFloor = true;
        
	}
	
	/// <summary>
	/// Clears hit reactions and forces walking with full awareness so the magnet state can pull the
	/// enemy.
	/// </summary>
	protected void StartMagnetToPlayer()
	{
		ClearIsBeingAttackedState(true);
		IsFallingOver = false;
		IsMagnetToPlayer = true;
		IsWalking = true;
		CanSeePlayer = true;
		CanHearPlayer = true;
	}
	
	/// <summary>
	/// A positive distance moves straight out over one second. A zero distance scales with
	/// closeness: example, 1 unit away gives 0.65 * (1 - 1 / 2.75) ≈ 0.41, times the player's
	/// running speed; at 2.75 or more it clamps to 0.1.
	/// </summary>
	protected void StartKnockBackRecoil(float knockBackAngle, float knockBackDistance)
	{
		ClearIsBeingAttackedState(true);
		IsBeingKnockedBackRecoil = true;
		if (knockBackDistance > 0)
		{
			float tweenDuration = 1;
		    float distance = knockBackDistance;
		    Vector3 lineEndPoint = GetHorizontalLineEndPosition(Vector3.zero, distance*tweenDuration, knockBackAngle);
			Vector3TweenWrapper.StartNewTween(tweenDuration, lineEndPoint, GoEaseType.CircOut);
		}
		else
		{
			// Apply a knock back much less if close to the player so we don't get 
			// massively overlapping zombies close to the player.
			float distanceBetweenCenterOfEnemyAndPlayerRigidbodies = Vector3.Distance(SingletonMonoBehaviour<PlayerController>.instance.transform.position, 
	                                                                                  transform.position) - RigidbodyCharacterController.CapsuleCollider.radius;
            const float tweenDuration = 1f;
			const float heavyKnockBackMaxDistance = 0.65f;
			const float heavyKnockBackMaxPlayerDistance = 2.75f;
			float heavyKnockBackTweenMultiplyer = Mathf.Clamp(heavyKnockBackMaxDistance * (1f - (distanceBetweenCenterOfEnemyAndPlayerRigidbodies / heavyKnockBackMaxPlayerDistance)), 0.1f, heavyKnockBackMaxDistance);
	        float distance = SingletonMonoBehaviour<PlayerController>.instance._speedRunning * heavyKnockBackTweenMultiplyer;
		    Vector3 lineEndPoint = GetHorizontalLineEndPosition(Vector3.zero, distance*tweenDuration, knockBackAngle);
			Vector3TweenWrapper.StartNewTween(tweenDuration, lineEndPoint, GoEaseType.CircOut);
		}
	}
	
	/// <summary>
	/// Marks the enemy dead with sound and throws it along the angle over one second.
	/// </summary>
	protected void StartKnockBackDeath(float knockBackAngle, float knockBackDistance)
	{
		ClearIsBeingAttackedState(true);
		IsBeingKnockedBackDeath = true;
        Die(false, true);

	    float tweenDuration = 1;

	    float distance = knockBackDistance;
	    Vector3 lineEndPoint = GetHorizontalLineEndPosition(Vector3.zero, distance*tweenDuration, knockBackAngle);

	    Vector3TweenWrapper.StartNewTween(tweenDuration, lineEndPoint, GoEaseType.CircOut);
    }

	/// <summary>
	/// The start position must be recorded before the flag is set so the wall handler can measure
	/// travel from it.
	/// </summary>
	protected void StartKnockedIntoInstantKillTriggerWall()
	{
		_knockedIntoInstantKillTriggerWallStartPosition = GetWorldCenterPosition();
		ClearIsBeingAttackedState(true);
	    KnockedIntoInstantKillTriggerWall = true;
        Die(false, true);
	}

	/// <summary>
	/// Moves 8 units horizontally and rises by the player's jump height over half a second.
	/// </summary>
	protected void StartUppercut(float knockBackAngle)
	{
		ClearIsBeingAttackedState(true);
		IsBeingUppercut = true;
		float tweenDuration = 0.5f;
		
		float distance = 8f;
		Vector3 lineEndPoint = GetHorizontalLineEndPosition(Vector3.zero, distance, knockBackAngle);
		lineEndPoint.y = SingletonMonoBehaviour<PlayerController>.instance._jumpHeight;
		
		
		
		Vector3TweenWrapper.StartNewTween(tweenDuration, lineEndPoint, GoEaseType.CircOut);
	}
	
	/// <summary>
	/// Unlocks the state so the animator can enter the fall-over state.
	/// </summary>
	protected void StartFallOver()
	{
		IsAnyStateLocked = false;
		IsFallingOver = true;
	}
	
	/// <summary>
	/// Virtual so subclasses can add setup; the base unlocks and raises the special-attack flag.
	/// </summary>
	protected virtual void StartSpecialAttackPlayer()
	{
		IsAnyStateLocked = false;
		IsSpecialAttackingPlayer = true;
		IsSpecialAttackNotifyDelayComplete = false;
	}
	
	protected void StartIdleState()
	{
		IsWalking = false;
		CanLookAtPlayer = false;
	}
    private void ResetFrameState()
    {
        CanLookAtPlayer = false;
    }
	#endregion
	
	#region UNITY OVERRIDE METHODS
	
	/// <summary>
	/// Subscribes to static events (removed in OnDestroy), passes the enemy type to the animator,
	/// snaps to the ground and spawns a shadow if enabled.
	/// </summary>
	protected override void Start()
	{
		base.Start();
		PerformanceManager.OnPerformanceSwitchesUpdated += PerformanceManager_OnPerformanceSwitchesUpdated;
		PlayerController.OnDied += PlayerController_OnDied;
		
		_playerAnimator.SetInteger("EnemyType", (int)_enemyType);
		
		PinToGround();
		if (PerformanceManager.ShowNPCBlobShadow)
		{
			InstantiateShadowProjector();
		}
	}

	/// <summary>
	/// Creates the objects the rest of the class relies on, records the alive layer from the
	/// current layer, and marks no attack received yet.
	/// </summary>
	protected override void Initialize()
	{
		Vector3TweenWrapper = new Vector3TweenWrapper();
		_animatorStateEventSender = new AnimatorStateEventSender(_playerAnimator, gameObject, _animatorStateTags);
		_animatorIKController = GetComponentInChildren<ObstacleEnemyAnimatorIKController>();
		LastAttackId = int.MinValue;
		
		rigidbody.freezeRotation = true;
		RigidbodyCharacterController = GetComponent<RigidbodyCharacterController>();
		_stopwatchAirbourne = Stopwatch.StartNew();
		_layerAlive = gameObject.layer;
		_layerDead = LayerMaskUtil.GetFirstLayer(_layerDeadMask);
		_walkSpeedCurrent = _walkSpeed;
		_receivedAttackTypeHistory = new List<AttackType>();
	}
	
	/// <summary>
	/// Credits the kill before hiding, in case no earlier step did.
	/// </summary>
	public override void Hide()
	{
		TryRewardLastAttackHitFromPlayerKill();
		base.Hide();
	}

	/// <summary>
	/// Records the kill statistic once for a player-credited hit that was not itself the kill hit,
	/// using the first trigger's type for chained hits; clearing the field makes later calls do
	/// nothing.
	/// </summary>
	private void TryRewardLastAttackHitFromPlayerKill()
	{
		if (LastAttackHitFromPlayer != null && !LastAttackHitFromPlayer.IsKillHit)
		{
			var lastAttackType = LastAttackHitFromPlayer.TriggerAttackHit != null ? LastAttackHitFromPlayer.FirstTriggerAttackHit.AttackType : LastAttackHitFromPlayer.AttackType;
			SingletonMonoBehaviour<StatisticsManager>.instance.UpdateEnemyKilledByAttackStatistic(lastAttackType);
			LastAttackHitFromPlayer = null;
		}
	}

	/// <summary>
	/// Restores everything needed to reuse a pooled enemy: stops coroutines, clears attack
	/// bookkeeping, restores hit points and animator flags, and turns the collider and component
	/// back on.
	/// </summary>
	protected override void Reset()
	{
		base.Reset();
		
		StopAllCoroutines();
		CoroutineManager.StopAllCoroutines(this);
		_isInPlayerCollisionAttackLoop = false;
		
		transform.position += new Vector3(0f, RigidbodyCharacterController.DistanceFromCenterToBase, 0f);
		_stopwatchAirbourne.Restart();
		gameObject.layer = _layerAlive;
		
		// Stop all delayed co-routine calls from previous state.
		StopAllCoroutines();
		
        LastAttackHitFromPlayer = null;
		LastAttackId = int.MinValue;
		LastAttackHitPoints = 0;
		LastAttackHitCausedGibs = false;
		_walkSpeedCurrent = _walkSpeed;
		IsMagnetToPlayer = false;
		ResetSwordSwingsPostDeathRemaining();
		FixedUpateDeltaMovement = Vector3.zero;
		
		// The event sender is reset before the animator flags are rewritten so stale state events
		// are not replayed.
		_animatorStateEventSender.Reset();
		HitPoints = _hitPointsStarting;
		IsGrounded = true;
		IsFallingOver = false;
		IsReseting = true;
		IsAnyStateLocked = false;
		IsSeekingPlayer = false;
		IsWalking = false;
		CanSeePlayer = false;
		CanHearPlayer = false;
		IsAttackingPlayer = false;
		IsSpecialAttackingPlayer = false;
		IsSpecialAttackNotifyDelayComplete = false;
		
		_specialAttackIntervalTimer = null;
		
		_canShowSpikeImpaleParticleEffect = true;
		ClearIsBeingAttackedState();
		_receivedAttackTypeHistory.Clear();
		
		FallDistance = 0;
		WasGroundedLastAttack = true;
		WasKnockedOffLedge = false;
		HasBeenAttackedByPlayer = false;
		
		collider.enabled = true;
		enabled = true;
	}
    /// <summary>
    /// Four post-death swings, as used by the sword-swing handler.
    /// </summary>
    private void ResetSwordSwingsPostDeathRemaining()
    {
        _swordSwingsPostDeathRemaining = 4;
    }
	
	/// <summary>
	/// Clears every hit-reaction flag; only callers starting a new action also unlock the animator
	/// state.
	/// </summary>
	protected void ClearIsBeingAttackedState(bool unlockAnyState = false)
	{
		if (unlockAnyState)
		{
			IsAnyStateLocked = false;	
		}
		IsBeingKnockedBackDeath = false;
		IsBeingKnockedBackRecoil = false;
		IsBeingUppercut = false;
        KnockedIntoInstantKillTriggerWall = false;
        KnockedIntoInstantKillTriggerFloor = false;
	}

	/// <summary>
	/// Saves only a living, damaged enemy's hit points; otherwise returns null.
	/// </summary>
	public override Hashtable GetState()
	{
		if (!IsDead && HitPoints < _hitPointsStarting)
		{
            return new Hashtable(1) { { STATE_KEY_HIT_POINTS_REMAINING, HitPoints } };
        }
        return null;
    }

	/// <summary>
	/// Passes the current hit points as the fallback value to GetValue when the key is absent.
	/// </summary>
	public override void SetState(Hashtable state)
	{
        HitPoints = state.GetValue(STATE_KEY_HIT_POINTS_REMAINING, HitPoints, false);
    }

	/// <summary>
	/// Removes static event handlers so a destroyed enemy is not called, removes the shadow and
	/// informs the sword collider while a player exists.
	/// </summary>
	protected override void OnDestroy()
	{
		base.OnDestroy();
		PerformanceManager.OnPerformanceSwitchesUpdated -= PerformanceManager_OnPerformanceSwitchesUpdated;
		PlayerController.OnDied -= PlayerController_OnDied;
        transform.position = new Vector3(0, 0, -10);
		DestroyShadowProjector();
	    if (SingletonMonoBehaviour<PlayerController>.instance != null)
	    {
	        PlayerController.SwordAttackCollider.OnEnemyDestroyed(this);
	    }
	}
	
	/// <summary>
	/// Checks the exclusion array by reference.
	/// </summary>
	public override bool CanDeactivate(GameObject obj)
	{
		foreach(var noActivateObject in _doNotDeactivate)
		{
			if(obj == noActivateObject)
			{
				return false;
			}
		}
		return true;
	}
	
	/// <summary>
	/// Explicit interface members forward to the class's own IsDead and gameObject.
	/// </summary>
	bool IAttackHitReceiver.IsDead
	{
		get { return IsDead; }
	}
	
	GameObject IAttackHitReceiver.gameObject
	{
		get { return gameObject; }
	}
	
	GameObject IAttackHitSender.gameObject
	{
		get { return gameObject; }
	}
	
	#endregion
}
