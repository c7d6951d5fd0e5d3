using UnityEngine;

/// <summary>
/// Pickup with a Rigidbody and two colliders: _colliderPickup controls collection and carries the
/// pickup layer, while this class changes nothing on _colliderPhysics.
/// </summary>
[RequireComponent(typeof(Rigidbody))]
public abstract class ObstaclePickupDropped : ObstaclePickup {

  [SerializeField] private Collider _colliderPickup;
  [SerializeField] private Collider _colliderPhysics;

  protected override void Awake() {
    base.Awake();

    // The layer is set on the whole GameObject, so a shared GameObject would put the physics
    // collider on the pickup layer too.
    if (_colliderPhysics.gameObject == _colliderPickup.gameObject) {
      Log.Error(this, "ObstaclePickupDropped physics and pickup colliders cannot share the same GameObject");
    }

    _colliderPickup.gameObject.layer = LayerId;
  }

  public override void Hide() {
    base.Hide();

    _colliderPickup.gameObject.layer = LayerId;
  }

  public override bool CanBePickedUp {
    get {
      return _colliderPickup.enabled;
    }
    set {
      _colliderPickup.enabled = value;
    }
  }

  public bool IsKinematic {
    get {
      return rigidbody.isKinematic;
    }
    set {
      rigidbody.isKinematic = value;
    }
  }

  protected override Collider ColliderPickup {
    get {
      return _colliderPickup;
    }
  }

}
