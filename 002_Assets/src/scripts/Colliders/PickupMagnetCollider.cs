/*
 * Pulls pickups that enter its sphere trigger toward the player's centre each frame. Pickups join
 * a list on trigger entry and leave it when the static ObstaclePickup.OnPickupRemoved event fires.
 * Activate sizes the sphere and shows it. Deactivate either clears everything at once or, if
 * pickups are still in flight, sets a flag that blocks new ones and lets the removal event finish
 * the shutdown once the list empties.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

public class PickupMagnetCollider : MonoBehaviour
{
    /// <summary>
    /// Distance per second; LateUpdate multiplies it by the frame time.
    /// </summary>
    public float _magnetPullSpeed = 50;

    private List<ObstaclePickup> _magnetList;
    /// <summary>
    /// Set by a deferred Deactivate. While true, no new pickups are taken, and the object stays
    /// active so listed ones keep moving.
    /// </summary>
    private bool _isDeactivatedWaitingToClearMagnetList;

    #region MonoBehaviour Functions

    void Awake()
    {
        _magnetList = new List<ObstaclePickup>();
    }

    void OnEnable()
    {
        // The event is static, so the handler is removed again in OnDisable; hiding the object
        // also stops the listening.
        ObstaclePickup.OnPickupRemoved += ObstaclePickup_OnPickupRemoved;
    }

    void OnDisable()
    {
        ObstaclePickup.OnPickupRemoved -= ObstaclePickup_OnPickupRemoved;
    }

    void OnTriggerEnter(Collider other)
    {
        if (_isDeactivatedWaitingToClearMagnetList) return;

        if (other.GetObjectTag() == ObjectTag.ObstaclePickup)
        {
            ObstaclePickup obstaclePickup = other.GetComponentInCurrentOrParent<ObstaclePickup>();

            if (obstaclePickup == null)
            {
                Log.Error(this, "Object '{0}' on ObstaclePickup layer contained no ObstaclePickup component!", other.name);
                return;
            }

            if (obstaclePickup is ObstaclePickupSamuraiSword
                && PlayerController.WeaponManager.CurrentWeapon == ItemType.WeaponSamuraiSword)
            {
                // no sword images when the sword is out
                return;
            }

            // Made kinematic so physics does not fight the position writes in LateUpdate;
            // Deactivate turns this back off.
            if (obstaclePickup is ObstaclePickupDropped)
            {
                ((ObstaclePickupDropped)obstaclePickup).IsKinematic = true;
            }

            _magnetList.AddUnique(obstaclePickup);
        }
    }

    void ObstaclePickup_OnPickupRemoved(ObstaclePickup pickup)
    {
        _magnetList.Remove(pickup);

        if (_isDeactivatedWaitingToClearMagnetList && _magnetList.Count == 0)
        {
            // The last pulled pickup is gone during a deferred shutdown, so the shutdown finishes
            // now.
            Deactivate(true);
        }
    }

    void LateUpdate()
    {
        if (_magnetList.Count == 0) return;

        // MoveTowards never overshoots. At speed 50 and a 0.02 s frame, a pickup moves at most 1
        // unit and stops exactly on the destination.
        float magnetMoveSpeed = _magnetPullSpeed * Time.deltaTime;
        Vector3 pickupMoveDestination = SingletonMonoBehaviour<PlayerController>.instance.GetWorldCenterPosition();

        foreach(ObstaclePickup pickup in _magnetList)
        {
            pickup.transform.position = Vector3.MoveTowards(pickup.transform.position, pickupMoveDestination, magnetMoveSpeed);
        }
    }

    #endregion

    #region Collider Control Functions

    private SphereCollider SphereCollider { get { return (SphereCollider)collider; } }

    public void Activate(float colliderRadius)
    {
        // Clearing the flag cancels a pending deferred shutdown. The list is kept, so pickups
        // already being pulled carry on.
        _isDeactivatedWaitingToClearMagnetList = false;
        SphereCollider.radius = colliderRadius;
        gameObject.SetActive(true);
    }

    public void Deactivate(bool immediate = false)
    {
        // When immediate, or when nothing is in flight, dropped pickups are handed back to
        // physics, the list is emptied and the object is hidden.
        if (immediate || _magnetList.Count == 0)
        {
            _magnetList.Select(i => i as ObstaclePickupDropped).Where(i => i != null).ForEach(i => i.IsKinematic = false);

            _magnetList.Clear();
            _isDeactivatedWaitingToClearMagnetList = false;
            gameObject.SetActive(false);
        }
        else
        {
            _isDeactivatedWaitingToClearMagnetList = true;
        }
    }
    #endregion
}
