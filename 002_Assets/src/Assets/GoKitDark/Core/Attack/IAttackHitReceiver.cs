/*
 * Contract for an object that can be hit. It answers whether an AttackHit or an attack id may
 * land, receives the hit, and tells which attack types or senders have struck it.
 */
using UnityEngine;

public interface IAttackHitReceiver
{
    bool ReceiveAttack(AttackHit attackHit);
    bool CanBeAttackedWithAttackHit(AttackHit attackHit);
    bool CanBeAttackedWithAttackId(int attackId);
    float HitPoints { get; }
    bool IsDead { get; }
    bool IsGrounded { get; }

    Vector3 GetWorldCenterPosition();
    GameObject gameObject { get; }

    bool HasBeenAttackedBy(AttackType attackType);
    bool HasBeenAttackedBy(IAttackHitSender sender);
}
