/*
 * Runs a physics-driven sword pickup that starts non-kinematic and collectible. It plays splash
 * effects in water or lava triggers, plays an impact sound picked by the hit surface's physics
 * material, and on player pickup switches the player to the sword. InstantiateReplacement throws a
 * clone from a target pose, and AutoDestructDelayed returns an instance to the pool later.
 */
using System;
using ZensaLor;
using UnityEngine;

public class ObstaclePickupSamuraiSword : ObstaclePickupDropped
{
    [Serializable]
    public class SurfaceTypeSoundNameBinding
    {
        public PhysicMaterial _surfaceMaterial;

        public string _soundName;
    }

    public Vector3 _replacementForce;

    public float _replacementTorqueMax;

    public Transform _particleEffectTransform;

    public SurfaceTypeSoundNameBinding[] _bindings;

    protected override void Awake()
    {
        base.Awake();

        CanBePickedUp = true;
        IsKinematic = false;
    }

    private void OnTriggerEnter(Collider other)
    {
        // Case-insensitive substring match on the trigger's name; WATER is tested first, so a name
        // containing both plays only the water splash.
        if (other.name.IndexOf("WATER", StringComparison.InvariantCultureIgnoreCase) > -1)
        {
            ParticleEffectManager.Play("WaterSplash", transform.position);
        }
        else if (other.name.IndexOf("LAVA", StringComparison.InvariantCultureIgnoreCase) > -1)
        {
            ParticleEffectManager.Play("LavaSplash", transform.position);
        }
    }

    private void OnCollisionEnter(Collision collision)
    {
        PlayPhysicsMaterialCollisionSound(collision.collider.sharedMaterial);
    }

    private void PlayPhysicsMaterialCollisionSound(PhysicMaterial surfacePysicsMaterial)
    {
        if (surfacePysicsMaterial == null)
        {
            return;
        }

        foreach (SurfaceTypeSoundNameBinding binding in _bindings)
        {
            // Prefix match in array order where the first hit wins, so a surface named MetalHeavy
            // matches a Metal binding.
            if (surfacePysicsMaterial.name.StartsWith(binding._surfaceMaterial.name))
            {
                AudioController.Play(binding._soundName);
                break;
            }
        }
    }

    public override void Pickup(bool isNPCTriggeredPickup)
    {
        // Enemy pickups, or pickups while the sword is already equipped, do nothing at all, not
        // even the base pickup.
        if (isNPCTriggeredPickup || PlayerController.WeaponManager.CurrentWeapon == ItemType.WeaponSamuraiSword)
        {
            return;
        }

        base.Pickup(isNPCTriggeredPickup);
        AudioController.Play("PickupSamuraiSword");

        StatisticsManager.instance.UpdateStatistic(StatisticType.PickedUpSamuraiSword, 1);

        PlayerController.WeaponManager.ChangeWeapon(ItemType.WeaponSamuraiSword);
    }

    public override void PickupDelayed(bool isNPCTriggeredPickup, float delay)
    {
        if (isNPCTriggeredPickup || PlayerController.WeaponManager.CurrentWeapon == ItemType.WeaponSamuraiSword)
        {
            return;
        }

        base.PickupDelayed(isNPCTriggeredPickup, delay);
    }

    public void AutoDestructDelayed(float delay = 15.0f)
    {
        // Real time ignores time scale; an object already inactive when the timer fires is left
        // alone.
        ActionUtils.CallDelayed(this, delay, TimeType.RealTime, () => {
            if (!gameObject.activeInHierarchy)
            {
                return;
            }

            ObjectPoolController.Destroy(gameObject);
        });
    }

    public ObstaclePickupSamuraiSword InstantiateReplacement(Transform target, bool particleEffectAtHilt, bool canBePickedUp)
    {
        ObstaclePickupSamuraiSword replacementInstance = ObjectExtensions.Instantiate<ObstaclePickupSamuraiSword>(this, target.position, target.rotation);
        if (replacementInstance != null)
        {
            // True plays the effect at the clone's root, false at its _particleEffectTransform.
            ParticleEffectManager.Play("SwordDisarm", (particleEffectAtHilt) ? replacementInstance.transform.position : replacementInstance._particleEffectTransform.position);

            replacementInstance.CanBePickedUp = canBePickedUp;

            // VelocityChange applies the values as direct velocity changes regardless of mass; the
            // torque is a random vector bounded by _replacementTorqueMax.
            replacementInstance.rigidbody.AddForce(_replacementForce, ForceMode.VelocityChange);
            replacementInstance.rigidbody.AddTorque(EvlanixMath.GetRandomVector(_replacementTorqueMax), ForceMode.VelocityChange);
        }

        return replacementInstance;
    }
}
