/// <summary>
/// Lists the icons, grouped by region into skills, pickups and packs, social, level areas,
/// powerups, weapons and game modes. Values are implicit and count up from None = 0, so inserting a
/// member shifts every later value by one. Only the two game mode icons carry a
/// ZombitsuIconColorTint attribute, each with a pair of hex color strings. Map sits outside the
/// regions, after GameModeEndless.
/// </summary>
public enum IconType
{
    None,

    Error,
    AchievementUnlocked,

    #region item type
    #region skill
    Skill360ChopAttack,
    Skill360UppercutAttack,
    SkillDoubleJump,
    SkillDragonDashAttack,
    SkillHammerChopAttack,
    SkillUppercutAttack,
    SkillWallJumpAttack,
    SkillWallRun,
    #endregion
    #region pickup
    ZombieHead,
    ZombieHeadBloody,

    Coin,
    CoinDoubler,
    CoinPackSmall,
    CoinPackMedium,
    CoinPackLarge,
    CoinPackHuge,
    CoinPackMassive,

    Gem,
    GemPackSmall,
    GemPackMedium,
    GemPackLarge,
    GemPackHuge,
    GemPackMassive,

    XP,
    XPAlt,
    Mana,
    PowerUp,
    TV,
    #endregion
    #region social
    FacebookColored,
    #endregion
    #region misc
    LevelAreaCastle,
    LevelAreaSky,
	LevelAreaLava,
	
    PowerupFireball,
    PowerupBrain,
    PowerupBrainBomb,
    PowerupBomb,
    PowerupMagnet,
    PowerupStrengthBoost,
    PowerupInvincibilityShield,
    
    WeaponSamuraiSword,
    WeaponAxe,
    WeaponDeflector,
    WeaponDasher,
    WeaponSoulDrainer,
    WeaponKatana,

    [ZombitsuIconColorTint("#000000FF", "#202020FF")]
    GameModeArcade,
    [ZombitsuIconColorTint("#000000FF", "#202020FF")]
    GameModeEndless,
    #endregion
    #endregion

	Map,
}
