/*
 * A sword attack that ends only when forcibly stopped.
 */
using UnityEngine;

public class SwordAttackCharge : SwordAttack
{
    public SwordAttackCharge(AttackTypeConfig attackTypeConfig, LayerMask rayCastLayerMask) : base(attackTypeConfig, rayCastLayerMask)
    {
    }

    /// <summary>
    /// Both completion checks read only ForcedAttackStop.
    /// </summary>
    public override bool IsFinished => ForcedAttackStop;
    public override bool IsAlmostFinished => ForcedAttackStop;
}
