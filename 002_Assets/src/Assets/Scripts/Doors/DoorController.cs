/*
 * Drives one or more door leaves from closed to open as a single 0 to 1 progress value, which a
 * tween writes through the DoorOpenTweenPosition property; its setter rotates every leaf and
 * switches the state to Opened near the end. An opening can start from a delayed raycast hit
 * (TryOpenDoorControllerByRaycast, then OpenDoorsDelayed), from OpenDoors, which may instead raise
 * an attack on the parent obstacle, from AttackDoors with a landed hit, or at once through
 * OpenDoorsImmediate. Any state other than Closed marks the parent obstacle dead, and ResetDoors
 * puts leaves, collider and state back to closed.
 */
using System;
using ZensaLor;
using UnityEngine;

[RequireComponent(typeof (BoxCollider))]
[ExecuteInEditMode]
public class DoorController : MonoBehaviour {
    /// <summary>
    /// OpenDoors and OpenDoorsDelayed only start an opening from Closed.
    /// </summary>
    public enum DoorState {
        Closed,
        Opening,
        Opened,			
    }

    /// <summary>
    /// Per-leaf setup: the rest pose restored on reset, the pivot offset and rotation reached at
    /// full open, and an optional share of that rotation already applied while closed.
    /// </summary>
    [Serializable]
    public class DoorConfig {
        public GameObject _door;

        public Vector3 _localPosition;
        public Quaternion _localRotation;

        public Vector3 _rotationAxis;
        public Vector3 _rotationAngles;

        /// <summary>
        /// When above zero, progress 0 to 1 is remapped to start at this value, so a closed leaf
        /// already shows this share of its full rotation.
        /// </summary>
        public float _closedRotationPosition;
    }

    /// <summary>
    /// Seconds of game time a warp-zone door waits for the player to move back in z before it gives
    /// up on its particle effect.
    /// </summary>
    private const float FAIL_SAFE_TIMEOUT = .5f;
	/// <summary>
	/// Raised with the activator's tag when a door opens as a smash and _openWithoutAttack is off.
	/// </summary>
	public static Action<ObjectTag> OnDoorSmashed;
    public Action<DoorState> OnDoorStateChanged;

	public DoorConfig[] _doors;

	/// <summary>
	/// When set, openings use the plain particle effect and never raise OnDoorSmashed.
	/// </summary>
	public bool _openWithoutAttack;
	public bool _isWarpZoneDoor;
	
	/// <summary>
	/// Tween durations in seconds: the first for smash openings, the second for plain ones.
	/// </summary>
	public float _durationSmashOpen = 2f;
	public float _durationOpen = 3f;

	public GoEaseType _doorOpenEaseType = GoEaseType.ElasticOut;
    public string _particleEffectNameSmashOpen = "DoorSmash";
    public string _particleEffectNameOpen = "DoorOpen";

	private ObstacleFixedDoor _parent;
	private DoorState _doorState;

	private AbstractGoTween _doorRotationTween;
	/// <summary>
	/// Last progress written by the tween, 0 closed and 1 fully open.
	/// </summary>
	private float _doorOpenTweenPosition;
	private ZensaLor.Stopwatch _failSafeTimer;

    public DoorState State {
        get { return _doorState; }
    }
	
	/// <summary>
	/// Resets only in play mode, because the component also runs in the editor and would otherwise
	/// overwrite leaf transforms while they are being edited.
	/// </summary>
	private void Awake() {
		if (Application.isPlaying) {
			ResetDoors();
		}	
	}

	public void SetParent(ObstacleFixedDoor parent) {
		_parent = parent;
	}

	/// <summary>
	/// Disables the collider at once so it is no longer hit during the delay, while the state stays
	/// Closed until the callback calls OpenDoors. The callback does nothing if the object was
	/// deactivated meanwhile; otherwise the handler runs right after OpenDoors, whatever OpenDoors
	/// did.
	/// </summary>
	public void OpenDoorsDelayed(IAttackHitSender activator, float delay, Action onDoorsOpenHandler = null) {
		if (State != DoorState.Closed) {
            return;
        }
		collider.enabled = false;

		this.CallDelayed(delay, () => {
			if (!gameObject.activeInHierarchy) {
				return;
			}

			OpenDoors(activator, true);

			onDoorsOpenHandler.TryCall();
		});
    }

    /// <summary>
    /// Cancels any running tween and snaps every leaf to full open; works from Closed or Opening.
    /// </summary>
    public void OpenDoorsImmediate() {
        if (State == DoorState.Opened) {
            return;
        }

        collider.enabled = false;
        StopDoors();
        RotateDoorsToPosition(1);
        SetDoorState(DoorState.Opened);
    }

    /// <summary>
    /// With a parent obstacle and a smash, no leaf moves here: an attack against the parent is
    /// raised instead, typed DragonDash when the activator is the player and KnockedIntoEnemy
    /// otherwise, with 1 hit point since isSmash is true in that branch.
    /// </summary>
    public void OpenDoors(IAttackHitSender activator, bool isSmash = true) {
        if (State != DoorState.Closed) {
            return;
        }

        if (_parent == null || !isSmash) {
            OpenDoorsInternal(activator, isSmash);
        } else {
            AttackType attackSource = activator is PlayerController ? AttackType.DragonDash : AttackType.KnockedIntoEnemy;
            AttackHit.NewAttack(_parent, activator, AttackIdGenerator.GetNextAttackId(), attackSource, ItemType.None, (isSmash)?1:0, 1, 1, null);
        }
    }

    /// <summary>
    /// Has no Closed check, so calling it on a door that is already opening restarts the tween from
    /// zero.
    /// </summary>
    public void AttackDoors(AttackHit attackHit) {
        var activator = attackHit.Sender;
        bool isSmash = attackHit.HitPoints > 0; //if the player did not hit the doors then we cannot use smash door sounds and effects
        OpenDoorsInternal(activator, isSmash);
    }

    private void OpenDoorsInternal(IAttackHitSender activator, bool isSmash) {
        
        // State becomes Opening before progress is reset, so the setter stays in Opening at 0 and
        // switches to Opened only once the tween reaches 0.9.
        SetDoorState(DoorState.Opening);
        collider.enabled = false;

        // Writing through the setter puts the leaves back in their closed pose, so the tween
        // always starts from 0.
        DoorOpenTweenPosition = 0;
        // The tween finds the property by its string name, so renaming DoorOpenTweenPosition needs
        // the same change here; the tween is kept so StopDoors can cancel it.
        _doorRotationTween = Go.to(this, isSmash ? _durationSmashOpen : _durationOpen, new GoTweenConfig()
            .floatProp("DoorOpenTweenPosition", 1f, false)
            .setEaseType(_doorOpenEaseType)
        );


		var activatorObjectTag = (activator != null && activator.gameObject != null) ? ObjectTagHelper.GetObjectTag(activator.gameObject) : ObjectTag.None;

		// For a warp door passed by the player, the effect waits until the player's z drops below
		// its value at opening and is placed at the player's new position; if FAIL_SAFE_TIMEOUT
		// passes first, the wait ends with no effect.
		if (_isWarpZoneDoor && activatorObjectTag == ObjectTag.Player) {
			var playerZPositionBeforeWarp = SingletonMonoBehaviour<PlayerController>.instance.transform.position.z; 		
    		_failSafeTimer = ZensaLor.Stopwatch.StartNew();
			this.CallWhenTrue(() => SingletonMonoBehaviour<PlayerController>.instance.transform.position.z < playerZPositionBeforeWarp || _failSafeTimer.GetElapsedTime(ZensaLor.TimeType.GameTime) > FAIL_SAFE_TIMEOUT, () => {
    			if (_failSafeTimer.GetElapsedTime(ZensaLor.TimeType.GameTime)  > FAIL_SAFE_TIMEOUT) {
    				return;
    			}
				ShowParticleEffect(SingletonMonoBehaviour<PlayerController>.instance.transform.position, isSmash && !_openWithoutAttack);
			});
		} else {
			// Other openings place the effect at the activator, or at the collider's world centre
			// when there is none.
			var particlePosition = (activator != null && activator.gameObject != null) ? activator.gameObject.transform.position : BoxCollider.GetWorldCenterPosition(); 		
			ShowParticleEffect(particlePosition, isSmash && !_openWithoutAttack);
    	}


        if (!_openWithoutAttack && isSmash) {
            OnDoorSmashed.TryCall(activatorObjectTag);
        }

    }

    /// <summary>
    /// particlePosition is a struct copy, so the 3-unit z shift moves only the effect, not the
    /// caller's vector.
    /// </summary>
    private void ShowParticleEffect(Vector3 particlePosition, bool isSmash) {
        particlePosition.z += 3;
        ParticleEffectManager.Play(isSmash ? _particleEffectNameSmashOpen : _particleEffectNameOpen, particlePosition);
    }

    public BoxCollider BoxCollider {
        get { return (BoxCollider) collider; }
    }

    /// <summary>
    /// Every write rotates all leaves; the first write of 0.9 or more while Opening switches to
    /// Opened, so listeners hear Opened before the tween finishes.
    /// </summary>
    public float DoorOpenTweenPosition {
        get { return _doorOpenTweenPosition; }

        set {
            if (State == DoorState.Opening && value >= .9f) {
                SetDoorState(DoorState.Opened);
            }
            _doorOpenTweenPosition = value;
            RotateDoorsToPosition(_doorOpenTweenPosition);
        }
    }

    /// <summary>
    /// Destroying the tween stops it writing progress; with no tween running only the field is
    /// cleared.
    /// </summary>
    public void StopDoors() {
        if (_doorRotationTween != null) {
			_doorRotationTween.destroy();
		}

        _doorRotationTween = null;
    }

    /// <summary>
    /// The tween is cancelled first so it cannot move leaves after they are restored; leaves with a
    /// pre-applied share are then turned to progress 0, which is that share. Re-enabling the
    /// collider and setting Closed lets the door be opened again.
    /// </summary>
    public void ResetDoors() {
        StopDoors();

        foreach(DoorConfig doorConfig in _doors) {
            doorConfig._door.transform.localPosition = doorConfig._localPosition;
            doorConfig._door.transform.localRotation = doorConfig._localRotation;

			if (doorConfig._closedRotationPosition > 0) {
				RotateDoorToPosition(doorConfig, 0f);
			}
        }
        
        collider.enabled = true;

        SetDoorState(DoorState.Closed);
    }

    /// <summary>
    /// Cached on first read; int.MinValue marks it as not yet looked up.
    /// </summary>
    private static int OBSTACLE_ENEMY_LAYER_MASK = int.MinValue;
    private static int ObstacleEnemyLayerMask {
        get {
            if (OBSTACLE_ENEMY_LAYER_MASK == int.MinValue) {
                OBSTACLE_ENEMY_LAYER_MASK = LayerMaskUtil.NewWithLayers(LayerMask.NameToLayer(ObjectTag.ObstacleEnemy.ToString())).value;
            }
            return OBSTACLE_ENEMY_LAYER_MASK;
        }
    }

    /// <summary>
    /// Casts one frame's movement plus the capsule radius ahead on the ObstacleEnemy layer; on a
    /// TriggerDoorSmash collider it schedules the opening and returns true, even when that door is
    /// already open.
    /// </summary>
    public static bool TryOpenDoorControllerByRaycast(float deltaMovementDistance, Vector3 direction, Vector3 origin, float capsuleColliderRadius, Collider callingCollider, IAttackHitSender attackHitSender, Action onDoorsOpenHandler = null) {     
        var checkDistance = deltaMovementDistance + capsuleColliderRadius;
        var raycastHit = new RaycastHit();

        if(Physics.Raycast(origin, direction, out raycastHit, checkDistance, ObstacleEnemyLayerMask)) {
            if (ObjectTagHelper.GetObjectTag(raycastHit.collider) == ObjectTag.TriggerDoorSmash) {
                Log.Debug(SingletonMonoBehaviour<PlayerController>.instance, "Raycast hit {4} from origin {0} to target {1} from a distance of {2} and expected a max distance of {3}", origin, raycastHit.point, raycastHit.distance, checkDistance, ObjectTagHelper.GetObjectTag(raycastHit.collider));
                var doorController = raycastHit.collider.GetComponent<DoorController>();
                var currentDistanceFromDoor = doorController.BoxCollider.bounds.max.z - origin.z;
                // Distance over movement per frame gives frames to arrival, times deltaTime gives
                // seconds: 3 units at 0.5 per frame with deltaTime 0.02 gives 6 frames, 0.12 s,
                // and 0.114 s after the 0.95 factor, so the doors open just before contact.
                var doorOpenTime = (currentDistanceFromDoor / deltaMovementDistance) * Time.deltaTime;
                
                doorController.OpenDoorsDelayed(attackHitSender, doorOpenTime * .95f, onDoorsOpenHandler);
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Repeated states are ignored, so listeners hear each change once; Opening or Opened marks the
    /// parent dead, while Closed leaves IsDead as it was.
    /// </summary>
    private void SetDoorState(DoorState doorState) {
        if (_doorState == doorState) {
            return;
        }

        if (doorState != DoorState.Closed) {
			if (_parent != null) {
	            _parent.IsDead = true;
			}
        }

        _doorState = doorState;
        OnDoorStateChanged.TryCall(doorState);
    }

    private void RotateDoorsToPosition(float position) {
        foreach(DoorConfig doorConfig in _doors) {
            RotateDoorToPosition(doorConfig, position);
        }
    }

    /// <summary>
    /// Remaps progress by the pre-applied share, e.g. 0.2 turns 0, 0.5 and 1 into 0.2, 0.6 and 1.
    /// The stored local rotation is restored first, so each call rotates from the same base instead
    /// of adding to the last pose.
    /// </summary>
    private void RotateDoorToPosition(DoorConfig doorConfig, float position) {
		if (doorConfig._closedRotationPosition > 0) {
			position = doorConfig._closedRotationPosition + ((1f - doorConfig._closedRotationPosition) * position);
		}

        doorConfig._door.transform.localRotation = doorConfig._localRotation;
        doorConfig._door.transform.RotateAround(doorConfig._door.transform.position + doorConfig._rotationAxis, doorConfig._rotationAngles * position);
    }
}
