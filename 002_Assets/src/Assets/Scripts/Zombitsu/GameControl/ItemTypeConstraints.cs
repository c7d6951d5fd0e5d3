/// <summary>
/// Extension methods on ItemType that lock certain items behind a condition and supply a localized
/// explanation. Only fireball, invincibility shield and arcade mode are constrainable. The fireball
/// stays locked while its level is below 1. The shield is locked when its level is exactly 4 and
/// the magnet level is below 3. Arcade mode is locked until it is purchased. GetConstraintMessage
/// returns an empty string for unlocked items and for every other type.
/// </summary>
public static class  ItemTypeConstraints
{
    public static bool GetIsConstrainable(this ItemType itemType)
    {
        switch(itemType)
        {
        case ItemType.PowerupInvincibilityShield:
        case ItemType.PowerupFireball:
        case ItemType.GameModeArcade:
            return true;
        default:
            return false;
        }
    }

    public static bool GetIsConstrained(this ItemType itemType)
    {
        switch(itemType)
        {
        case ItemType.PowerupFireball:
            return UpgradableItem.Powerup.FireballLevel < 1;
        case ItemType.PowerupInvincibilityShield:
            return UpgradableItem.Powerup.InvincibilityShieldLevel == 4 && UpgradableItem.Powerup.MagnetLevel < 3;
        case ItemType.GameModeArcade:
            return !PurchaseManager.instance.GetIsPurchased(itemType);
        default:
            return false;
        }
    }

    public static string GetConstraintMessage(this ItemType itemType)
    {
        if (!GetIsConstrained(itemType)) { return string.Empty; }
        switch(itemType)
        {
        case ItemType.PowerupFireball:
            return LocalizationManager.instance.Get("ITEM_POWERUP_FIREBALL_MESSAGE_UNLOCK_CONSTRAINT");
        case ItemType.PowerupInvincibilityShield:
            return LocalizationManager.instance.Get("ITEM_POWERUP_INVINCIBILITY_SHIELD_MESSAGE_UNLOCK_CONSTRAINT");
        case ItemType.GameModeArcade:
            return LocalizationManager.instance.Get("ITEM_GAME_MODE_ARCADE_MESSAGE_UNLOCK_CONSTRAINT");
        default:
            return string.Empty;
        }
    }
}
