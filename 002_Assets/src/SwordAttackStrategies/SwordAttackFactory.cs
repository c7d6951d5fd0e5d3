/*
 * Picks the SwordAttack subclass from the config's attack type: DragonDash and HammerChop get
 * their own strategies, while every other type gets the base class.
 */
using UnityEngine;

public static class SwordAttackFactory
{
    public static SwordAttack Create(AttackTypeConfig attackTypeConfig, LayerMask rayCastLayerMask)
    {
        switch (attackTypeConfig._attackType)
        {
            case AttackType.DragonDash: return new SwordAttackCharge(attackTypeConfig, rayCastLayerMask);
            case AttackType.HammerChop: return new SwordAttackHammerChopCombo(attackTypeConfig, rayCastLayerMask);
        }

        // Fallback for every other attack type.
        return new SwordAttack(attackTypeConfig, rayCastLayerMask);
    }
}
