/*
 * Top-level item groups, explicitly numbered 0 to 7: none, level, weapon, upgradable skill,
 * pickup, powerup, IAP helper and game mode.
 */
using UnityEngine;

public enum ItemTypeCategory
{
    #region none
    None = 0,
    #endregion
    #region level
    Level = 1,
    #endregion
    #region weapon
    Weapon = 2,
    #endregion
    #region skills
    UpgradableItemSkill = 3,
    #endregion
    #region pickup
    Pickup = 4,
    #endregion
    #region powerup
    Powerup = 5,
    #endregion
    #region IAP helper
    IAPHelper = 6,
    #endregion
    #region game mode
    GameMode = 7,
    #endregion
}
