/*
 * Identifies item kinds by explicit numbers grouped in bands. LevelMain is 4 and the weapons are
 * in the 50s. Level areas sit at 101 to 103, pickups start at 300 and powerups at 400. IAP helpers
 * are at 500 and game modes at 600. Skills take scattered values from 5 to 9 and from 200 to 203.
 */
using UnityEngine;

public enum ItemType
{
    None = 0,

    LevelMain = 4,
    #region weapon
    WeaponKatana = 51,
    WeaponSamuraiSword = 52,
    WeaponAxe = 53,
    WeaponDeflector = 54,
    WeaponDasher = 55,
    WeaponSoulDrainer = 56,
    #endregion
    #region skill type
    /// <summary>
    /// Skill members carry a SkillComboSequence string, and the strings repeat. SkillJump,
    /// SkillDoubleJump and SkillHammerChopAttack all use "A", so a sequence alone does not pick out
    /// one skill.
    /// </summary>
    [SkillComboSequence("A")]
    SkillJump = 202,

    [SkillComboSequence("A")]
    SkillDoubleJump = 5,

    [SkillComboSequence("B")]
    SkillSwordSwingAttack = 203,

    [SkillComboSequence("A")]
    SkillHammerChopAttack = 6,

    /// <summary>
    /// Lowercase "b" is a different string from the "B" used by SkillSwordSwingAttack and
    /// SkillWallJumpAttack.
    /// </summary>
    [SkillComboSequence("b")]
    SkillDragonDashAttack = 7,

    [SkillComboSequence("B")]
    SkillWallJumpAttack = 8,

    [SkillComboSequence("BA")]
    SkillUppercutAttack = 9,

    [SkillComboSequence("BBBB")]
    Skill360ChopAttack = 200,

    [SkillComboSequence("BAB")]
    Skill360UppercutAttack = 201,
    #endregion

    #region level type
    LevelAreaCastle = 101,
    LevelAreaSky = 102,
    LevelAreaLava = 103,
    #endregion

    #region pickup type
    PickupCoin = 300,

    PickupHealth = 301,

    PickupInvincibilityShield = 302,

    PickupCharacterMorph = 303,

    PickupMana = 304,

    PickupMagnet = 305,

    PickupStrengthBoost = 306,

    PickupCoinMega = 307,

    PickupFireball = 308,

    PickupGem = 309,

    PickupBomb = 310,

    PickupSamuraiSword = 311,
    #endregion

    #region powerup type
    PowerupInvincibilityShield = 400,

    PowerupCharacterMorph = 401,

    PowerupStrengthBoost = 402,

    PowerupKnockbackInvincibility = 403,

    PowerupMagnet = 404,

    PowerupFireball = 405,

    PowerupBrain = 406,

    PowerupBomb = 407,
    #endregion

    #region IAPHelper type
    CoinDoubler = 500,
    Revive = 501,
    #endregion
    #region game mode type
    GameModeEndless = 600,

    GameModeArcade = 601,
    #endregion
}
