/// <summary>
/// Attacks and damage sources, each with a float attribute from 1 to 50; the knock-off-ledge and
/// instant-kill members also pass true. Values are explicit and out of declaration order
/// (HammerChop is 1, SwordSwing 2), so a new member needs an unused number, and enemy attacks start
/// at 100, apart from the player's sources and powerups.
/// </summary>
public enum AttackType
{
    None = 0,
    [AttackTypeAttribute(1f)]
    SwordSwing = 2,
    [AttackTypeAttribute(3f)]
    HammerChop = 1,
    [AttackTypeAttribute(3f)]
    HammerChopBlast = 3,
    [AttackTypeAttribute(4f)]
    DragonDash = 4,
    [AttackTypeAttribute(5f)]
    Uppercut = 5,
    [AttackTypeAttribute(10f)]
    WallJumpAttack = 6,
    [AttackTypeAttribute(2f)]
    Chop360 = 10,
    [AttackTypeAttribute(8f)]
    Uppercut360 = 11,
    [AttackTypeAttribute(10f, true)]
    KnockedOffLedge = 7,
    [AttackTypeAttribute(10f, true)]
    KnockedIntoInstantKillTriggerSpikes = 8,
    [AttackTypeAttribute(10f, true)]
    KnockedIntoInstantKillTriggerLava = 9,
    [AttackTypeAttribute(10f, true)]
    KnockedIntoInstantKillTriggerWater = 13,
    [AttackTypeAttribute(5f)]
    KnockedIntoEnemy = 12,
    [AttackTypeAttribute(50f)]
    PowerupFireball = 14,
    [AttackTypeAttribute(50f)]
    PowerupInvincibilityShield = 15,
    [AttackTypeAttribute(50f)]
    PowerupBomb = 16,
    [AttackTypeAttribute(1f)]
    EnemyCollision = 100,
    [AttackTypeAttribute(1f)]
    EnemyJump = 101,
    [AttackTypeAttribute(1f)]
    EnemyMolotov = 102,
    [AttackTypeAttribute(1f)]
    EnemySwordSwing = 103,
}
