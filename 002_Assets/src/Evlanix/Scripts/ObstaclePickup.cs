/*
 * Base for collectible items. SetInstanceIdentifiers registers the optional spinning model and
 * raises OnPickupPlaced, and Hide undoes both and raises OnPickupRemoved. Pickup is the one-shot
 * collect step guarded by IsDead, and PickupDelayed schedules it once after disabling collection.
 * The static capsule-cast helpers look for pickups in a mover's path for the coming frame and call
 * PickupDelayed with the estimated time until contact.
 */
using UnityEngine;
using ZensaLor;

[RequireComponent(typeof(Collider))]
public class ObstaclePickup : Obstacle {

  public static System.Action<ObstaclePickup> OnPickupPlaced;
  public static System.Action<ObstaclePickup> OnPickupRemoved;


  public ItemType _pickupType;

  public Transform _modelToRotate;

  private bool _isDelayedPickupScheduled;


  public override void SetInstanceIdentifiers(int obstacleInstanceId, int parentLevelTileInstanceId) {
    base.SetInstanceIdentifiers(obstacleInstanceId, parentLevelTileInstanceId);

    if (_modelToRotate != null) {
      SingletonMonoBehaviour<TransformRotationManager>.instance.AddRotationTarget(_modelToRotate);
    }

    ActionUtils.TryCall(OnPickupPlaced, this);
  }

  public virtual void PickupDelayed(bool isNPCTriggeredPickup, float delay) {
    if (_isDelayedPickupScheduled) {
      return;
    }

    // The flag and the disabled collider keep another caller from scheduling or touching this
    // pickup again before the delayed call runs.
    _isDelayedPickupScheduled = true;
    CanBePickedUp = false;

    ActionUtils.CallDelayed(this, delay, delegate {
      Pickup(isNPCTriggeredPickup);
    });
  }

  public virtual void Pickup(bool isNPCTriggeredPickup) {
    // A pickup is collected at most once while IsDead stays true.
    if (IsDead) {
      return;
    }

    Log.Debug(this, "Pickup type {0} was picked up by {1}", _pickupType, isNPCTriggeredPickup ? "a zombie" : "the player");
    IsDead = true;

    Hide();
  }

  protected bool IsDelayedPickupScheduled {
    get {
      return _isDelayedPickupScheduled;
    }
  }

  public override void Hide() {
    base.Hide();

    // Hide re-enables collection and clears the schedule flag, so the object starts fresh if shown
    // again.
    CanBePickedUp = true;
    _isDelayedPickupScheduled = false;

    if (_modelToRotate != null) {
      SingletonMonoBehaviour<TransformRotationManager>.instance.RemoveRotationTarget(_modelToRotate);
    }

    ActionUtils.TryCall(OnPickupRemoved, this);
  }

  /// <summary>
  /// Collection is switched by enabling the collider; subclasses can redirect this to a different
  /// collider.
  /// </summary>
  public virtual bool CanBePickedUp {
    get {
      return collider.enabled;
    }
    set {
      collider.enabled = value;
    }
  }

  protected virtual Collider ColliderPickup {
    get {
      return collider;
    }
  }

  private static int LAYER_MASK = int.MinValue;
  public static int LayerMask {
    get {
      // int.MinValue marks the mask as not yet computed; the layer is looked up by the
      // ObstaclePickup tag name on first use and then cached.
      if (LAYER_MASK == int.MinValue) {
        LAYER_MASK = LayerMaskUtil.NewWithLayers(UnityEngine.LayerMask.NameToLayer("" + ObjectTag.ObstaclePickup)).value;
      }      
      return LAYER_MASK;
    }
  }

  private static int LAYER_ID = int.MinValue;
  public static int LayerId {
    get {
      if (LAYER_ID == int.MinValue) {
        LAYER_ID = UnityEngine.LayerMask.NameToLayer("" + ObjectTag.ObstaclePickup);
      }
      return LAYER_ID;
    }
  }

  public static bool TryCollectObstaclePickupsByCapsuleCast(float deltaMovementDistance, Vector3 direction,
      CharacterController vehicle, bool isNPCTriggeredPickup) {

    // Both overloads pass the component's world center, height and radius to the main cast.
    return TryCollectObstaclePickupsByCapsuleCast(deltaMovementDistance, direction,
        vehicle.GetWorldCenterPosition(), vehicle.height, vehicle.radius,
        vehicle, isNPCTriggeredPickup);
  }


  public static bool TryCollectObstaclePickupsByCapsuleCast(float deltaMovementDistance, Vector3 direction,
      CapsuleCollider vehicle, bool isNPCTriggeredPickup) {

    return TryCollectObstaclePickupsByCapsuleCast(deltaMovementDistance, direction,
        vehicle.GetWorldCenterPosition(), vehicle.height, vehicle.radius,
        vehicle, isNPCTriggeredPickup);
  }

  /**
    * @param deltaMovementDistance is the distance the vehicle will have moved in the next frame
    * @param direction is the direction the vehicle is moving towards, normalized
    * @param origin is the world position of the vehicle (considered at the very bottom)
    * @param capsuleColliderHeight is the height of the capsule collider of the vehicle
    * @param capsuleColliderRadius is the width of the capsule collider of the vehicle
    * @return true if the vehicle is facing an obstacle pickup
    */
  public static bool TryCollectObstaclePickupsByCapsuleCast(float deltaMovementDistance, Vector3 direction,
      Vector3 origin, float capsuleColliderHeight, float capsuleColliderRadius, Collider callingCollider,
      bool isNPCTriggeredPickup) {

    // Only pickups within deltaMovementDistance of origin are switched to LayerIdNonInteractive
    // and made non-trigger for the duration of the cast below.
    Collider[] nearbyPickupColliders = Physics.OverlapSphere(origin, deltaMovementDistance, LayerMask);
    foreach (Collider pickupCollider in nearbyPickupColliders) {
      pickupCollider.gameObject.layer = LayerIdNonInteractive;
      pickupCollider.isTrigger = false;
    }

    // NOTE: place the capsule at the correct height from the ground by calculating the top and bottom
    // via origin positions at the bottom plus or minus the height
    Vector3 bottomPosition = origin + (Vector3.up * (-capsuleColliderHeight * 0.5f));
    // With height 2, bottom is 1 unit below origin and top 1 unit above it.
    Vector3 topPosition = bottomPosition + (Vector3.up * capsuleColliderHeight);
    RaycastHit[] capsuleHits = Physics.CapsuleCastAll(bottomPosition, topPosition, capsuleColliderRadius,
          direction, deltaMovementDistance, LayerMaskNonInteractive);
    foreach (RaycastHit hitInfo in capsuleHits) {
      Log.Debug(callingCollider, "Cast hit {0} at distance {1} with tag {2}", hitInfo.collider.name, hitInfo.distance, hitInfo.collider.tag);
      if (ObjectTagHelper.GetObjectTag(hitInfo.collider) == ObjectTag.ObstaclePickup) {
        
        ObstaclePickup pickup = hitInfo.collider.GetComponentInCurrentOrParent<ObstaclePickup>();

        // The fraction of this frame's movement before contact is scaled by deltaTime: a hit at
        // 0.5 of a 1-unit move with deltaTime 0.02 gives 0.01 s.
        float deltaDistancePerFrame = hitInfo.distance / deltaMovementDistance;
        float secondsToImpact = deltaDistancePerFrame * Time.deltaTime;

        Log.Debug(pickup, "Detected impending collision with {0}, pickung up in {1} seconds", pickup.name, secondsToImpact);

        pickup.PickupDelayed(isNPCTriggeredPickup, secondsToImpact);
      }
    }

    // Restores trigger mode and the pickup layer on every collider switched above.
    foreach (Collider pickupCollider in nearbyPickupColliders) {
      pickupCollider.isTrigger = true;
      pickupCollider.gameObject.layer = LayerId;
    }

    // True whenever the cast returned any hit, even one without the pickup tag.
    return capsuleHits.Length > 0;
  }

}
