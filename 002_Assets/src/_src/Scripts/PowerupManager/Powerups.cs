/*
 * Defines the powerups as classes sharing one abstract contract: start and stop hooks, a duration,
 * whether the powerup costs mana and whether it is timed, plus optional projectile, range and halo
 * colour settings. Most tuning values are switch tables keyed on the matching level in
 * UpgradableItem.Powerup. They are read on every property access, so a level change shows up on
 * the next read. Shield and magnet powerups pass their values to colliders held by
 * PlayerController.PowerupManager when started, and tell those colliders to stop when ended.
 * Fireball and bomb build on PowerupProjectile and fill in the projectile effect given to
 * InitializeProjectile with their level's damage.
 */
using UnityEngine;

/// <summary>
/// Every powerup must supply Duration, UseMana and IsTimed. The virtual members default to
/// non-projectile, zero range and the manager's shared halo colour.
/// </summary>
public abstract class Powerup
{
    public abstract void StartPowerup();
    public abstract void StopPowerup();
    public abstract float Duration { get; }
    public abstract bool UseMana { get; }
    public abstract bool IsTimed { get; }

    public virtual bool IsProjectile { get { return false; } }
    public virtual float Range { get { return 0.0f; } }
    /// <summary>
    /// Read from the manager on each access, so a change to that colour applies to every powerup
    /// that does not override this.
    /// </summary>
    public virtual Color HaloColor { get { return PlayerController.PowerupManager._powerupHaloColor; } }

    /// <summary>
    /// The base version only logs an error and fires nothing; scorePointsMultiplier is ignored
    /// here.
    /// </summary>
    public virtual void FireProjectile(float scorePointsMultiplier)
    {
        Log.Error(this, "Trying to fire a projectile powerup when it's not configured to do so...");
    }
}

/// <summary>
/// Projectile powerup that targets enemies only; all of its level values come from FireballLevel.
/// </summary>
public class PowerupFireball : PowerupProjectile
{
    /// <summary>
    /// Passed unchanged to the PowerupProjectile base constructor along with the name.
    /// </summary>
    private const int MAX_FIREBALLS = 5;
    private const float FIREBALL_COOLOFF = 1.5f;

    public PowerupFireball() : base("PowerupFireball", MAX_FIREBALLS, FIREBALL_COOLOFF)
    {

    }

    /// <summary>
    /// The cast to ParticleEffectPowerupFireball throws if the effect handed in is of another type.
    /// HitPoints is read at fire time, so the current level sets the damage.
    /// </summary>
    protected override void InitializeProjectile(ParticleEffectPowerupProjectile projectile, IAttackHitReceiver target, float scorePointsMultiplier)
    {
        ((ParticleEffectPowerupFireball)projectile).Initialize(target, HitPoints, scorePointsMultiplier);
    }

    /// <summary>
    /// A new array is built on each read. Only ObstacleEnemy is listed, so fireballs are not aimed
    /// at doors the way bombs are.
    /// </summary>
    protected override System.Type[] TargetableObstacleTypes { get { return new[] { typeof(ObstacleEnemy) }; } }

    #region Powerup Parameters
    /// <summary>
    /// Seconds per level: 20 at level 1, 30 at levels 2 to 4 and 50 at level 5. Any other level,
    /// including 0, falls through to 50.
    /// </summary>
    public override float Duration 
    {
        get
        {
            switch (UpgradableItem.Powerup.FireballLevel)
            {
                case 1:     return 20.0f;
                case 2:     return 30.0f;
                case 3:     return 30.0f;
                case 4:     return 30.0f;
                case 5:     return 50.0f;
                default:    return 50.0f;
            }
        }
    }

    /// <summary>
    /// Damage per fireball: 4 at levels 1 and 2, 8 from level 3. For example, level 3 gives 8
    /// damage with a 30 second duration and a range of 50.
    /// </summary>
    public float HitPoints
    {
        get
        {
            switch (UpgradableItem.Powerup.FireballLevel)
            {
                case 1:
                case 2:     return 4.0f;
                case 3:
                case 4:
                case 5:     return 8.0f;
                default:    return 8.0f;
            }
        }
    }

    /// <summary>
    /// Range is 50 up to level 3 and 70 at levels 4, 5 and any unlisted level.
    /// </summary>
    public override float Range
    {
        get
        {
            switch (UpgradableItem.Powerup.FireballLevel)
            {
                case 1:
                case 2:
                case 3:     return 50.0f;
                case 4:     
                case 5:     return 70.0f;
                default:    return 70.0f;
            }
        }
    }

    public override bool UseMana { get { return true; } }
    public override bool IsTimed { get { return true; } }

    /// <summary>
    /// Static, so it can be read without an instance. The small explosion plays at levels 1 and 2,
    /// the large one otherwise.
    /// </summary>
    public static string ExplosionParticleEffectName
    {
        get
        {
            switch (UpgradableItem.Powerup.FireballLevel)
            {
                case 1:     return "ExplosionFireballSmall";
                case 2:     return "ExplosionFireballSmall";
                case 3:     return "ExplosionFireballLarge";
                case 4:     return "ExplosionFireballLarge";
                case 5:     return "ExplosionFireballLarge";
                default:    return "ExplosionFireballLarge";
            }
        }
    }

    /// <summary>
    /// Here the default arm does not match level 5. An unlisted level gives 0.5, the level 1 value,
    /// while levels 3 to 5 give 1.0.
    /// </summary>
    public static float KnockBackDistanceFactor
    {
        get
        {
            switch (UpgradableItem.Powerup.FireballLevel)
            {
                case 1:     return 0.5f;
                case 2:     return 0.5f;
                case 3:     return 1.0f; 
                case 4:     return 1.0f;
                case 5:     return 1.0f;
                default:    return 0.5f;
            }
        }
    }
    #endregion
}

/// <summary>
/// Starting the shield passes this level's Range, HitPoints and IsMagnetized to the manager's
/// InvincibilityShieldCollider; stopping it asks that collider to hide.
/// </summary>
public class PowerupInvincibilityShield : Powerup
{
    #region Powerup Parameters
    /// <summary>
    /// The values are read once here, so a level change while the shield is up only takes effect on
    /// the next start.
    /// </summary>
    public override void StartPowerup()
    {
        PlayerController.PowerupManager._invincibilityShieldCollider.Activate(Range, HitPoints, IsMagnetized);
    }

    public override void StopPowerup()
    {
        PlayerController.PowerupManager._invincibilityShieldCollider.Deactivate();
    }

    /// <summary>
    /// True only at level 5.
    /// </summary>
    public bool IsMagnetized
    {
        get
        {
            switch (UpgradableItem.Powerup.InvincibilityShieldLevel)
            {
                case 5:     return true;
                default:    return false;
            }
        }
    }

    /// <summary>
    /// 4 hit points at levels 1 to 3, 8 from level 4 and for any unlisted level.
    /// </summary>
    public float HitPoints
    {
        get
        {
            switch (UpgradableItem.Powerup.InvincibilityShieldLevel)
            {
                case 1:     return 4.0f;
                case 2:     return 4.0f;
                case 3:     return 4.0f;
                case 4:     return 8.0f;
                case 5:     return 8.0f;
                default:    return 8.0f;
            }
        }
    }

    /// <summary>
    /// Shield radius is 1.5 at levels 1 and 2 and 1.75 from level 3.
    /// </summary>
    public override float Range
    {
        get
        {
            switch (UpgradableItem.Powerup.InvincibilityShieldLevel)
            {
                case 1:     return 1.5f;
                case 2:     return 1.5f;
                case 3:     return 1.75f;
                case 4:     return 1.75f;
                case 5:     return 1.75f;
                default:    return 1.75f;
            }
        }
    }

    /// <summary>
    /// 25 seconds up to level 4, 40 at level 5 and for any unlisted level.
    /// </summary>
    public override float Duration
    {
        get
        {
            switch (UpgradableItem.Powerup.InvincibilityShieldLevel)
            {
                case 1:     return 25.0f;
                case 2:     return 25.0f;
                case 3:     return 25.0f;
                case 4:     return 25.0f;
                case 5:     return 40.0f;
                default:    return 40.0f;
            }
        }
    }

    public override bool UseMana { get { return true; } }
    public override bool IsTimed { get { return true; } }
    #endregion
}

/// <summary>
/// A timed five-second state with no mana cost and its own halo colour from the manager. Its start
/// and stop hooks do nothing.
/// </summary>
public class PowerupKnockbackInvincibility : Powerup
{
    #region Powerup Parameters
    public override void StartPowerup()
    {
    }

    public override void StopPowerup()
    {
    }

    public override float Duration { get { return 5.0f; } }

    public override bool UseMana { get { return false; } }
    public override bool IsTimed { get { return true; } }
    public override Color HaloColor { get { return PlayerController.PowerupManager._knockBackHaloColor; } }
    #endregion
}

/// <summary>
/// Magnet powerup that drives the manager's PickupMagnetCollider.
/// </summary>
public class PowerupMagnet : Powerup
{
    #region Powerup Parameters
    public override void StartPowerup()
    {
        // The radius is the level's Range, e.g. 15 at levels 1 to 3 and 22 from level 4.
        PlayerController.PowerupManager._pickupMagnetCollider.Activate(Range);
    }

    public override void StopPowerup()
    {
        // Passing true makes the collider shut down at once and release pickups still being
        // pulled, instead of waiting for them to arrive.
        PlayerController.PowerupManager._pickupMagnetCollider.Deactivate(true);
    }

    public override float Range
    {
        get
        {
            switch (UpgradableItem.Powerup.MagnetLevel)
            {
                case 1:     return 15.0f;
                case 2:     return 15.0f;
                case 3:     return 15.0f;
                case 4:     return 22.0f;
                case 5:     return 22.0f;
                default:    return 22.0f;
            }
        }
    }

    /// <summary>
    /// 20, 30, 40, 40 and 50 seconds for levels 1 to 5; unlisted levels get 50.
    /// </summary>
    public override float Duration
    {
        get
        {
            switch (UpgradableItem.Powerup.MagnetLevel)
            {
                case 1:     return 20.0f;
                case 2:     return 30.0f;
                case 3:     return 40.0f;
                case 4:     return 40.0f;
                case 5:     return 50.0f;
                default:    return 50.0f;
            }
        }
    }

    public override bool UseMana { get { return true; } }
    public override bool IsTimed { get { return true; } }
    #endregion
}

/// <summary>
/// Projectile powerup that can target enemies and fixed doors; its values follow BombLevel.
/// </summary>
public class PowerupBomb : PowerupProjectile
{
    /// <summary>
    /// Only the name is passed. The fireball also passes a count and a cooldown, so the bomb gets
    /// whatever the base uses without them.
    /// </summary>
    public PowerupBomb()
        : base("PowerupBomb")
    {

    }

    protected override System.Type[] TargetableObstacleTypes { get { return new[] { typeof(ObstacleEnemy), typeof(ObstacleFixedDoor)}; } }

    /// <summary>
    /// The cast to ParticleEffectPowerupBomb throws on another effect type. BlastRadius is also
    /// handed over, for the area hit.
    /// </summary>
    protected override void InitializeProjectile(ParticleEffectPowerupProjectile projectile, IAttackHitReceiver target, float scorePointsMultiplier)
    {
        ((ParticleEffectPowerupBomb)projectile).Initialize(target, HitPoints, scorePointsMultiplier, BlastRadius);
    }

    #region Powerup Parameters
    public override float Duration
    {
        get
        {
            switch (UpgradableItem.Powerup.BombLevel)
            {
                case 1:     return 20.0f;
                case 2:     return 30.0f;
                case 3:     return 30.0f;
                case 4:     return 30.0f;
                case 5:     return 40.0f;
                default:    return 40.0f;
            }
        }
    }

    /// <summary>
    /// Damage doubles at level 3 and again at level 5: 4, 4, 8, 8, 16.
    /// </summary>
    public float HitPoints
    {
        get
        {
            switch (UpgradableItem.Powerup.BombLevel)
            {
                case 1:     return 4.0f;
                case 2:     return 4.0f;
                case 3:     return 8.0f;
                case 4:     return 8.0f;
                case 5:     return 16.0f;
                default:    return 16.0f;
            }
        }
    }

    public override float Range
    {
        get
        {
            switch (UpgradableItem.Powerup.BombLevel)
            {
                case 1:     return 40.0f;
                case 2:     return 40.0f;
                case 3:     return 60.0f;
                case 4:     return 60.0f;
                case 5:     return 60.0f;
                default:    return 60.0f;
            }
        }
    }

    /// <summary>
    /// Radius is 5 up to level 3 and 10 from level 4.
    /// </summary>
    public static float BlastRadius
    {
        get
        {
            switch (UpgradableItem.Powerup.BombLevel)
            {
                case 1:     return 5.0f;
                case 2:     return 5.0f;
                case 3:     return 5.0f;
                case 4:     return 10.0f;
                case 5:     return 10.0f;
                default:    return 10.0f;
            }
        }
    }

    public override bool UseMana { get { return true; } }
    public override bool IsTimed { get { return true; } }

    /// <summary>
    /// The default arm gives the medium effect while level 5 gives large, so an unlisted level does
    /// not use the level 5 value.
    /// </summary>
    public static string ExplosionParticleEffectName
    {
        get
        {
            switch (UpgradableItem.Powerup.BombLevel)
            {
                case 1:     return "ExplosionBombSmall";
                case 2:     return "ExplosionBombSmall";
                case 3:     return "ExplosionBombSmall";
                case 4:     return "ExplosionBombMedium";
                case 5:     return "ExplosionBombLarge";
                default:    return "ExplosionBombMedium";
            }
        }
    }

    /// <summary>
    /// Shakes only on x and y. The (1,1,0) base is scaled, so level 5 yields (0.7, 0.7, 0) and an
    /// unlisted level yields (0.4, 0.4, 0), the same as level 4.
    /// </summary>
    public static Vector3 CameraShakeAmount
    {
        get
        {
            Vector3 origAmount = new Vector3(1.0f, 1.0f, 0.0f);
            switch (UpgradableItem.Powerup.BombLevel)
            {
                case 1:     return origAmount * 0.2f;
                case 2:     return origAmount * 0.2f;
                case 3:     return origAmount * 0.2f;
                case 4:     return origAmount * 0.4f;
                case 5:     return origAmount * 0.7f;
                default:    return origAmount * 0.4f;
            }
        }
    }

    /// <summary>
    /// 0.5 up to level 3, 0.8 at level 4, 1.0 at level 5, and 0.8 for any unlisted level.
    /// </summary>
    public static float KnockBackDistanceFactor
    {
        get
        {
            switch (UpgradableItem.Powerup.BombLevel)
            {
                case 1:     return 0.5f;
                case 2:     return 0.5f;
                case 3:     return 0.5f; 
                case 4:     return 0.8f;
                case 5:     return 1.0f;
                default:    return 0.8f;
            }
        }
    }
    #endregion
}

/// <summary>
/// A timed 20 second powerup that costs mana; its start and stop hooks do nothing.
/// </summary>
public class PowerupCharacterMorph : Powerup
{
    #region Powerup Parameters
    public override void StartPowerup()
    {
    }

    public override void StopPowerup()
    {
    }

    public override float Duration { get { return 20.0f; } }

    public override bool UseMana { get { return true; } }
    public override bool IsTimed { get { return true; } }
    #endregion
}
