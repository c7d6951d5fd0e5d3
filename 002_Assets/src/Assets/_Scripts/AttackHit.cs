/*
 * NewAttack builds a hit with hit and score points already scaled, asks the receiver whether it
 * accepts the hit, lets it apply the hit and report a kill, then raises OnAttackHit. Hits caused
 * by other hits link back through TriggerAttackHit, so the first cause and whether the player
 * started the chain can be found from any hit. CalculateFallHitPointMultiplier is a separate
 * static helper that turns a fall distance into a damage multiplier.
 */
using System;
using UnityEngine;
using ZensaLor;

// One hit of one attack: built, offered to the receiver, then announced through OnAttackHit.
public class AttackHit
{
    /// <summary>
    /// Raised only for valid hits, after the receiver has applied them.
    /// </summary>
    public static Action<AttackHit> OnAttackHit;

    /// <summary>
    /// Fall bonus: none up to 2 m, then 0.25 more per metre, with the fall factor capped at 4.
    /// </summary>
    public const float FALL_HIT_POINT_MULTIPLIER_MIN_DISTANCE = 2f;
    public const float FALL_HIT_POINT_MULTIPLIER_PER_METER = 0.25f;
    public const float FALL_HIT_POINT_MULTIPLIER_MAX = 4f;

    public IAttackHitReceiver Receiver { get; private set; }
    public IAttackHitSender Sender { get; private set; }
    public int AttackId { get; private set; }
    public AttackType AttackType { get; private set; }
    public ItemType AttackWeapon { get; private set; }
    public float HitPoints { get; private set; }
    public float HitPointsMultiplier { get; private set; }
    /// <summary>
    /// The only property that can be written from outside after construction.
    /// </summary>
    public float ScorePoints { get; set; }
    public float ScorePointsMultiplier { get; private set; }
    public AttackHit TriggerAttackHit { get; private set; }
    public bool IsKillHit { get; private set; }
    public bool IsValidHit { get; private set; }

    public AttackHit FirstTriggerAttackHit
    {
        // Follows TriggerAttackHit links to the root hit; a hit with no trigger returns itself.
        get { var hit = this; while (hit.TriggerAttackHit != null) { hit = hit.TriggerAttackHit; } return hit; }
    }

    public bool IsPlayerTriggeredAttack
    {
        get
        {
            // Walks this hit and every hit that triggered it; true as soon as any sender is the
            // player or the shield, fireball or bomb powerup.
            for (var hit = this; hit != null; hit = hit.TriggerAttackHit)
            {
                if (hit.Sender is PlayerController || hit.Sender is InvincibilityShieldCollider || hit.Sender is ParticleEffectPowerupFireball || hit.Sender is ParticleEffectPowerupBomb) { return true; }
            }
            return false;
        }
    }

    public static AttackHit NewAttack(IAttackHitReceiver receiver, IAttackHitSender sender, int attackId, AttackType attackType, ItemType attackWeapon,
        float hitPoints, float hitPointsMultiplier, float scorePointsMultiplier, AttackHit triggerAttackHit = null)
    {
        var attackHit = new AttackHit();
        attackHit.Receiver = receiver;
        attackHit.Sender = sender;
        attackHit.AttackId = attackId;
        attackHit.AttackType = attackType;
        attackHit.AttackWeapon = attackWeapon;
        attackHit.HitPointsMultiplier = hitPointsMultiplier;
        // HitPoints is stored already scaled, e.g. 3 with a multiplier of 1.5 gives 4.5; the
        // multiplier is kept for reporting.
        attackHit.HitPoints = hitPoints * hitPointsMultiplier;
        attackHit.ScorePointsMultiplier = scorePointsMultiplier;
        // Base score comes from the attack type and is scaled by the score multiplier.
        attackHit.ScorePoints = attackType.GetScorePoints() * scorePointsMultiplier;
        attackHit.TriggerAttackHit = triggerAttackHit;
        // With a null receiver or a refused hit the hit is still returned, but with IsValidHit and
        // IsKillHit false and no event raised.
        if (receiver != null && receiver.CanBeAttackedWithAttackHit(attackHit))
        {
            attackHit.IsValidHit = true;
            // The receiver applies the hit and returns whether it was a kill.
            attackHit.IsKillHit = receiver.ReceiveAttack(attackHit);
            OnAttackHit.TryCall(attackHit);
        }
        return attackHit;
    }

    public static float CalculateFallHitPointMultiplier(float fallDistance, float baseMultiplier = 1f)
    {
        // At or below 2 m the base multiplier is returned unchanged.
        if (fallDistance <= FALL_HIT_POINT_MULTIPLIER_MIN_DISTANCE) { return baseMultiplier; }
        // Fall of 10 m: 1 + 8 × 0.25 = 3. Fall of 20 m: 1 + 18 × 0.25 = 5.5, capped to 4. The cap
        // applies before the base, so base 2 at 20 m gives 8.
        float multiplier = 1f + (fallDistance - FALL_HIT_POINT_MULTIPLIER_MIN_DISTANCE) * FALL_HIT_POINT_MULTIPLIER_PER_METER;
        return baseMultiplier * Mathf.Min(multiplier, FALL_HIT_POINT_MULTIPLIER_MAX);
    }

    public override string ToString()
    {
        return string.Format("AttackHit(id:{0}, type:{1}, weapon:{2}, hp:{3}, x{4}, score:{5}, kill:{6})", AttackId, AttackType, AttackWeapon, HitPoints, HitPointsMultiplier, ScorePoints, IsKillHit);
    }
}
