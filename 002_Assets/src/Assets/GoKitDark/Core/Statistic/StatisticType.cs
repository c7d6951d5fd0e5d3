/// <summary>
/// Enumerates tracked statistics in numbered bands with gaps between them. Members marked with the
/// StatisticType attribute carry StatisticDataRecordType.Highest. Inside a band, values follow
/// implicitly from its first explicit number, so inserting a member shifts every later one. For
/// example, adding a member after PlayerDeath = 200 would move
/// PlayerDeathByEnemyZombieNinjaJumpAttack from 212 to 213. The 900s are set one by one: attacks
/// take 900, 902 and 904, kills 901, 903 and 905, the disarm 906, and gibs 907 to 909. None is -1,
/// so SessionTime starts at 0.
/// </summary>
public enum StatisticType
{
    None = -1,

    #region misc
    SessionTime,
    PlayTime,
    [StatisticType(StatisticDataRecordType.Highest)]
    PlayTimeHighest,
    GamePlayed,

    WarpZoneCheckPointReached = 4,
    WarpZoneCheckPointCastleReached = 5,
    WarpZoneCheckPointLavaReached = 6,
    WarpZoneCheckPointSkyReached = 7,
    WarpZoneShortcutReached = 8,
    ManaFull = 9,
    ManaExpended = 10,
    RevivesUsed = 11,
    #endregion
    #region hit combo
    HitCombo = 100,
    [StatisticType(StatisticDataRecordType.Highest)]
    HitComboHighest = 101,
    #endregion
    #region points
    Points = 102,
    [StatisticType(StatisticDataRecordType.Highest)]
    PointsHighest = 103,
    #endregion

    #region death
    PlayerDeath = 200,
    PlayerDeathByFall,
    PlayerDeathByEnemy,
    PlayerDeathByEnemyZombieDrunkCollision,
    PlayerDeathByEnemyZombieSamuraiCollision,
    PlayerDeathByEnemyZombieNinjaCollision,
    PlayerDeathByInstantKillTrigger,
    PlayerDeathByInstantKillTriggerLava,
    PlayerDeathByInstantKillTriggerWater,
    PlayerDeathByInstantKillTriggerSpikes,
    PlayerDeathByEnemyZombieDrunkMolotovAttack,
    PlayerDeathByEnemyZombieSamuraiSwordSwingAttack,
    PlayerDeathByEnemyZombieNinjaJumpAttack,
    #endregion
    #region skill
    PlayerSkillUsed = 300,
    PlayerSkillUsedJump,
    PlayerSkillUsedSwordSwing,
    PlayerSkillUsedDoubleJump,
    PlayerSkillUsed360Chop,
    PlayerSkillUsedHammerChop,
    PlayerSkillUsedDragonDash,
    PlayerSkillUsedUppercut,
    #endregion
    #region pickup
    PowerUpActivated = 400,

    PickedUpHealth = 401,
    PickedUpCoin = 402,
    PickedUpMana = 403,
    PickedUpPlayerMorph = 404,
    PickedUpInvincibilityShield = 405,

    PickedUpHealthWithEnemy = 406,
    PickedUpCoinWithEnemy = 407,
    PickedUpManaWithEnemy = 408,
    PickedUpPlayerMorphWithEnemy = 409,
    PickedUpInvincibilityShieldWithEnemy = 410,

    PickedUpMagnet = 411,
    PickedUpMagnetWithEnemy = 412,
    PickedUpStrengthBoost = 413,
    PickedUpStrengthBoostWithEnemy = 414,
    PickedUpPowerup = 415,
    PickedUpPowerupWithEnemy = 416,
    PickedUpFireball = 417,
    PickedUpFireballWithEnemy = 418,
    PickedUpMegaCoin = 419,
    PickedUpMegaCoinWithEnemy = 420,
    PickedUpGem = 421,
    PickedUpGemWithEnemy = 422,
    PickedUpBomb = 423,
    PickedUpBombWithEnemy = 424,
    PickedUpSamuraiSword = 425,
    #endregion

    #region powerup
    PowerupActivatedInvincibilityShield = 450,
    PowerupActivatedCharacterMorph = 451,
    PowerupActivatedStrengthBoost = 452,
    PowerupActivatedKnockbackInvincibility = 453,
    PowerupActivatedMagnet = 454,
    PowerupActivatedFireball = 455,
    PowerupActivatedBrain = 456,
    PowerupActivatedBomb = 457,
    #endregion

    #region misc 2
    DoorSmashed = 500,
    DoorSmashedByPlayer,
    DoorSmashedByEnemy,
    TightRopeWalkComplete,
    PlayerMegaJumped,
    #endregion

    #region enemy
    EnemyAttacked = 600,
    EnemyKilled,
    [StatisticType(StatisticDataRecordType.Highest)]
    EnemyKilledHighest,
    [StatisticType(StatisticDataRecordType.Highest)]
    EnemyKilledLastAttack,
    EnemyGibbed,

    EnemyKnockedOffLedge = 700,
    EnemyKnockedIntoInstantKillTrigger,
    EnemyKnockedIntoInstantKillTriggerSpikes,
    EnemyKnockedIntoInstantKillTriggerLava,
    EnemyKnockedIntoInstantKillTriggerWater,

    EnemyKilledBySwordSwing = 750,
    EnemyKilledByHammerChop,
    EnemyKilledByDragonDash,
    EnemyKilledByDragonDashWhileJumping,
    EnemyKilledBy360Chop,
    EnemyKilledBy360Uppercut,
    EnemyKilledByUppercut,
    EnemyKilledByWallJumpAttack,
    EnemyKilledByPowerupFireball,
    EnemyKilledByPowerupInvincibilityShield,
    EnemyKilledByPowerupBomb,
    EnemyKilledByOwnMolotov,

    EnemyKilledWithKatana = 780,
    EnemyKilledWithSamuraiSword,
    EnemyKilledWithAxe,
    EnemyKilledWithSoulDrainer,
    EnemyKilledWithDeflector,
    EnemyKilledWithDasher,

    EnemyAttackedByUppercut = 806,

    //attack
    EnemyAttackedZombieDrunk = 900,
    EnemyAttackedZombieSamurai = 902,
    EnemyAttackedZombieNinja = 904,

    //kill
    EnemyKilledZombieDrunk = 901,
    EnemyKilledZombieSamurai = 903,
    EnemyKilledZombieNinja = 905,

    //gibbed
    EnemyGibbedZombieNinja = 908,
    EnemyGibbedZombieDrunk = 907,
    EnemyGibbedZombieSamurai = 909,

    //special
    EnemyDisarmedZombieSamurai = 906,
    #endregion

    #region currency
    CurrencyCoinsEarned = 1000,
    CurrencyCoinsBought = 1001,
    CurrencyCoinsSpent = 1002,
    CurrencyGemsEarned = 1003,
    CurrencyGemsBought = 1004,
    CurrencyGemsSpent = 1005,
    #endregion
}
