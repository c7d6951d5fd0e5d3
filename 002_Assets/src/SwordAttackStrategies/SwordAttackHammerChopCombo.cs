using System.Collections.Generic;
using System.Linq;
using ZensaLor;
using UnityEngine;

public class SwordAttackHammerChopCombo : SwordAttack
{
    private Timer _onGroundedAttackDuration;

    public SwordAttackHammerChopCombo(AttackTypeConfig attackTypeConfig, LayerMask rayCastLayerMask) : base(attackTypeConfig, rayCastLayerMask)
    {
    }

    public override AttackHit Attack(Vector3 playerPosition, IAttackHitReceiver target, bool playerCollidedWithTarget)
    {
        // This is true once the grounded timer has run out or the attack was forced to stop.
        if (IsAlmostFinished) return null;
        if (playerCollidedWithTarget)
        {
            // Each contact restarts the grounded timer, so the attack ends _duration after the
            // latest contact.
            TryStartGroundedStopWatch();
            var attackHit = AttackHit.NewAttack(target, SingletonMonoBehaviour<PlayerController>.instance, AttackId, AttackType,
                PlayerController.WeaponManager.CurrentWeapon, AttackTypeConfig._hitPoints, GetHitPointsMultiplier(), GetScorePointsMultiplier(), null);
            return attackHit;
        }

        return base.Attack(playerPosition, target, playerCollidedWithTarget);
    }

    protected override float GetHitPointsMultiplier()
    {
        return AttackHit.CalculateFallHitPointMultiplier(SingletonMonoBehaviour<PlayerController>.instance.FallDistance, base.GetHitPointsMultiplier());
    }

    private void TryStartGroundedStopWatch()
    {
        _onGroundedAttackDuration = Timer.StartNew(AttackTypeConfig._duration);
    }

    public override List<AttackHit> OnPlayerGrounded(List<IAttackHitReceiver> nearbyTargets)
    {
        TryStartGroundedStopWatch();

        var playerWorldCenterPosition = SingletonMonoBehaviour<PlayerController>.instance.GetWorldCenterPosition();
        var distanceActual = float.MaxValue;
        // Computed once before the query runs, so every blast hit shares the same fall-based
        // multiplier.
        var attackHitPointMultiplier = GetHitPointsMultiplier();

        var nearbyTargetsInRange = nearbyTargets
            .Where(target => target != null && CanStrike(STRIKE_ARC_ANGLE_360, AttackTypeConfig._range, target,
                playerWorldCenterPosition, out distanceActual));

        var attackHits = nearbyTargetsInRange.Select(target => AttackHit.NewAttack(target, SingletonMonoBehaviour<PlayerController>.instance,
                AttackId, global::AttackType.HammerChopBlast,
                PlayerController.WeaponManager.CurrentWeapon, AttackTypeConfig._hitPoints, attackHitPointMultiplier, GetScorePointsMultiplier(), null))
            .ToList();

        return attackHits;
    }

    /// <summary>
    /// The arc angle is ignored, so the blast reaches any direction within strikeDistance. Targets
    /// that reject this AttackId are excluded before distance is measured.
    /// </summary>
    protected override bool CanStrike(Vector2 strikeAngleRange, float strikeDistance, IAttackHitReceiver target,
        Vector3 playerWorldCenterPosition, out float distanceActual)
    {
        if (!target.CanBeAttackedWithAttackId(AttackId))
        {
            distanceActual = 0;
            return false;
        }

        distanceActual = Vector3.Distance(playerWorldCenterPosition, target.GetWorldCenterPosition());
        return distanceActual <= strikeDistance;
    }


    /// <summary>
    /// Until the timer is first started, only a forced stop can finish the attack.
    /// </summary>
    public override bool IsFinished => ForcedAttackStop || _onGroundedAttackDuration != null && _onGroundedAttackDuration.IsFinished(TimeType.GameTime);
    public override bool IsAlmostFinished => IsFinished;
}
