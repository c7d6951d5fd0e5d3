/*
 * Each attack gets a new AttackId and starts its duration timer when constructed. Attack gates a
 * hit on the attack still running, on range and angle (unless the player collided), and on the
 * receiver accepting the id, then builds an AttackHit with the player as sender, the current
 * weapon, the config's hit points and multipliers from the weapon and powerup managers.
 * IsFinished, Attack, OnPlayerGrounded, GetHitPointsMultiplier and CanStrike are virtual for
 * derived attacks.
 */
using System.Collections.Generic;
using UnityEngine;
using ZensaLor;

// One sword attack: hits each target inside its strike sector and range once, ends after its duration.
public class SwordAttack
{
    /// <summary>
    /// Accepts every direction from -180 to 180 degrees.
    /// </summary>
    protected static readonly Vector2 STRIKE_ARC_ANGLE_360 = new Vector2(-180f, 180f);

    private readonly LayerMask _rayCastLayerMask;
    private readonly Timer _durationTimer;

    public SwordAttack(AttackTypeConfig attackTypeConfig, LayerMask rayCastLayerMask)
    {
        AttackTypeConfig = attackTypeConfig;
        _rayCastLayerMask = rayCastLayerMask;
        AttackId = AttackIdGenerator.GetNextAttackId();
        // The duration counts from construction, on game time.
        _durationTimer = Timer.StartNew(attackTypeConfig._duration);
    }

    public AttackTypeConfig AttackTypeConfig { get; private set; }
    public AttackType AttackType { get { return AttackTypeConfig._attackType; } }
    public int AttackId { get; private set; }
    public bool ForcedAttackStop { get; private set; }

    /// <summary>
    /// Ends either through Stop or when the duration timer runs out.
    /// </summary>
    public virtual bool IsFinished { get { return ForcedAttackStop || _durationTimer.IsFinished(TimeType.GameTime); } }
    /// <summary>
    /// Same as IsFinished here.
    /// </summary>
    public virtual bool IsAlmostFinished { get { return IsFinished; } }

    public void Stop()
    {
        ForcedAttackStop = true;
    }

    public virtual AttackHit Attack(Vector3 playerPosition, IAttackHitReceiver target, bool playerCollidedWithTarget)
    {
        // A finished attack or a null target gives no hit.
        if (IsFinished || target == null) { return null; }
        float distanceActual;
        // Chop360 and Uppercut360 ignore the configured sector.
        var angleRange = AttackType == AttackType.Chop360 || AttackType == AttackType.Uppercut360 ? STRIKE_ARC_ANGLE_360 : AttackTypeConfig._strikeSector.GetAngleRange();
        // A collision counts as a strike without the range and angle check.
        if (!playerCollidedWithTarget && !CanStrike(angleRange, AttackTypeConfig._range, target, playerPosition, out distanceActual))
        {
            return null;
        }
        // The receiver refuses an id it has already taken, which is how each target is hit only
        // once per attack.
        if (!target.CanBeAttackedWithAttackId(AttackId)) { return null; }
        return AttackHit.NewAttack(target, SingletonMonoBehaviour<PlayerController>.instance, AttackId, AttackType,
            PlayerController.WeaponManager == null ? ItemType.None : PlayerController.WeaponManager.CurrentWeapon,
            AttackTypeConfig._hitPoints, GetHitPointsMultiplier(), GetScorePointsMultiplier());
    }

    public virtual List<AttackHit> OnPlayerGrounded(List<IAttackHitReceiver> nearbyTargets)
    {
        return new List<AttackHit>();
    }

    protected virtual float GetHitPointsMultiplier()
    {
        // The current weapon's own multiplier; without a weapon manager it is 1.
        return PlayerController.WeaponManager == null ? 1f : PlayerController.WeaponManager.CurrentWeapon.GetWeaponHitPointMultiplier();
    }

    protected float GetScorePointsMultiplier()
    {
        return PlayerController.PowerupManager == null ? 1f : PlayerController.PowerupManager.ScorePointMultiplier;
    }

    protected virtual bool CanStrike(Vector2 strikeAngleRange, float strikeDistance, IAttackHitReceiver target, Vector3 playerWorldCenterPosition, out float distanceActual)
    {
        // Distance is measured in 3D, so a height difference counts toward range.
        Vector3 offset = target.GetWorldCenterPosition() - playerWorldCenterPosition;
        distanceActual = offset.magnitude;
        if (distanceActual > strikeDistance) { return false; }
        // Centers almost overlap, leaving no direction, so it counts as a hit.
        if (distanceActual < 0.01f) { return true; }
        // Atan2(x, z) gives world-space degrees: 0 is +z, 90 is +x, ±180 is -z; an offset of (1,
        // 0, 1) gives 45.
        float angle = Mathf.Atan2(offset.x, offset.z) * Mathf.Rad2Deg;
        return IsAngleInRange(angle, strikeAngleRange);
    }

    public static bool IsAngleInRange(float angle, Vector2 range)
    {
        // x above 0 with y below 0 means the range wraps through 180: (135, -135) accepts 170 and
        // -150 but not 0.
        if (range.x > 0f && range.y < 0f) { return angle >= range.x || angle <= range.y; }
        // Otherwise the range is inclusive between the smaller and larger bound, whatever their
        // order.
        return angle >= Mathf.Min(range.x, range.y) && angle <= Mathf.Max(range.x, range.y);
    }
}
