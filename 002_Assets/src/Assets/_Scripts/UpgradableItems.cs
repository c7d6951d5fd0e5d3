// Define which powerups or skills are available to the player

using System.Linq;

/// <summary>
/// This class defines the available items in game 
/// for example in the shop. It scans ItemType enums through
/// ItemTypeCategory Skill and Powerup
/// and adds all of the available once to one list
/// it can then refresh the list and make 
/// all available powerups or skills selectable
/// </summary>
public abstract class UpgradableItem
{
    /// <summary>
    /// Filled by Refresh with the entries of Items that are purchased and accepted by
    /// OnItemIsPurchasedCheck, kept in Items order.
    /// </summary>
    private ItemType[] _itemsAvailable;

    private static UpgradableItemPowerup _upgradableItemPowerup;
    private static UpgradableItemSkill _upgradableItemSkill = null;
    /// <summary>
    /// True only while RefreshAll runs, so an instance created inside it skips its constructor
    /// Refresh and is refreshed once by RefreshAll instead.
    /// </summary>
    private static bool _isRefreshingAll;

    public abstract ItemType[] Items { get; }

    // Constructor
    public UpgradableItem()
    {
        // Refresh reads the abstract Items here. In C#, derived field initializers run before the
        // base constructor, so the subclass's item array is already set.
        if (!_isRefreshingAll)
        {
            // Determine initial listing of available items in the store
            Refresh();
        }

        // Every instance subscribes, so any successful purchase of an ItemType refreshes it;
        // purchases of other object types are ignored.
        PurchaseManager.OnTryPurchase += PurchaseManager_OnTryPurchase;
    }

    private void PurchaseManager_OnTryPurchase(object item, bool succesful)
    {
        if (succesful && item is ItemType)
        {
            Refresh();
        }
    }

    /// <summary>
    /// The hook runs for every item, purchased or not, so subclasses can reset their flags for
    /// unpurchased items. An unpurchased item is never kept, and a purchased one is kept only when
    /// the hook returns true. With the base hook, nothing is ever available.
    /// </summary>
    public void Refresh()
    {
        _itemsAvailable = Items.Where((itemType) => 
        {
            if (PurchaseManager.instance.GetIsPurchased(itemType))
            {
                return OnItemIsPurchasedCheck(itemType, true);
            }
            else
            {
                OnItemIsPurchasedCheck(itemType, false);
                return false;
            }
        }).ToArray();
    }

    protected virtual bool OnItemIsPurchasedCheck(ItemType upgradableItems, bool isPurchased)
    {
        return false;
    }

    public bool IsItemAvailable(ItemType itemType)
    {
        return ItemsAvailable.Contains(itemType);
    }

    // Define which item to purchase next when Go Mad icon is clicked
    public virtual ItemType GetNextItemToPurchase()
    {
        // Uses the available count as an index into Items, which names the next item when
        // purchases follow list order. With two of five skills available it returns Items[2],
        // SkillHammerChopAttack; with all five available it returns None.
        if (ItemsAvailable.Length == Items.Length)
        {
            return ItemType.None;
        }
        else if(ItemsAvailable.Length == 0)
        {
            return Items[0];
        }

        return Items[ItemsAvailable.Length];
    }

    // Determine the last item user purchased
    public virtual ItemType GetLastItemPurchased()
    {
        // Returns the last available item in Items order, which need not be the most recent
        // purchase.
        if(ItemsAvailable.Length == 0)
        {
            return ItemType.None;
        }

        return ItemsAvailable[ItemsAvailable.Length - 1];
    }

    #region Properties

    public ItemType[] ItemsAvailable
    {
        get { return _itemsAvailable; }
    }

    #endregion // Properties
    #region Statics

    /// <summary>
    /// Refreshes the skill instance, then the powerup instance. If either doesn't exist yet, it is
    /// created here and refreshed only once, by the explicit call.
    /// </summary>
    public static void RefreshAll()
    {
        _isRefreshingAll = true;

        Skill.Refresh();
        Powerup.Refresh();

        _isRefreshingAll = false;
    }

    /// <summary>
    /// Created on first access; outside RefreshAll, the constructor refreshes it and subscribes it
    /// to purchases.
    /// </summary>
    public static UpgradableItemSkill Skill
    {
        get
        {
            if(_upgradableItemSkill == null)
            {
                _upgradableItemSkill = new UpgradableItemSkill();
            }

            return _upgradableItemSkill;
        }
    }

    public static UpgradableItemPowerup Powerup
    {
        get
        {
            if (_upgradableItemPowerup == null)
            {
                _upgradableItemPowerup = new UpgradableItemPowerup();
            }

            return _upgradableItemPowerup;
        }
    }

    #endregion // Statics
}

/// <summary>
/// Skills available
/// </summary>
public class UpgradableItemSkill : UpgradableItem
{
    // Skills available
    private ItemType[] _upgradableItems = new ItemType[]
    {
        ItemType.SkillDoubleJump,
        ItemType.Skill360ChopAttack,
        ItemType.SkillHammerChopAttack,
        ItemType.SkillDragonDashAttack,
        ItemType.SkillUppercutAttack
    };

    #region Properties

    public bool CanDoubleJump { get; private set; }
    public bool CanHammerChop { get; private set; }
    public bool CanDragonDash { get; private set; }
    public bool CanUppercut { get; private set; }
    public bool Can360Chop { get; private set; }

    #endregion //Properties

    /// <summary>
    /// Sets the matching skill's flag to whether it is purchased and returns that value, so a
    /// purchased skill counts as available. Item types outside the five skills return false and
    /// change no flag.
    /// </summary>
    protected override bool OnItemIsPurchasedCheck(ItemType purchasedItem, bool isPurchased)
    {
        switch (purchasedItem)
        {
            case ItemType.SkillDoubleJump:
                CanDoubleJump = isPurchased;
                break;
            case ItemType.SkillHammerChopAttack:
                CanHammerChop = isPurchased;
                break;
            case ItemType.SkillDragonDashAttack:
                CanDragonDash = isPurchased;
                break;
            case ItemType.SkillUppercutAttack:
                CanUppercut = isPurchased;
                break;
            case ItemType.Skill360ChopAttack:
                Can360Chop = isPurchased;
                break;
            default:
                return false;
        }

        return isPurchased;
    }

    #region Properties

    public override ItemType[] Items
    {
        get { return _upgradableItems; }
    }

    #endregion //Properties
}

/// <summary>
/// Powerups available
/// </summary>
public class UpgradableItemPowerup : UpgradableItem
{
    // Powerups available
    private ItemType[] _upgradableItems = new ItemType[]
    {
        ItemType.PowerupBomb,
        ItemType.PowerupBrain,
        ItemType.PowerupCharacterMorph,
        ItemType.PowerupFireball,
        ItemType.PowerupInvincibilityShield,
        ItemType.PowerupMagnet,
        ItemType.PowerupStrengthBoost
    };

    #region Properties

    public int BombLevel { get; private set; }
    public int BrainLevel { get; private set; }
    public int CharacterMorphLevel { get; private set; }
    public int FireballLevel { get; private set; }
    public int InvincibilityShieldLevel { get; private set; }
    public int MagnetLevel { get; private set; }
    public int StrengthBoostLevel { get; private set; }

    #endregion //Properties

    protected override bool OnItemIsPurchasedCheck(ItemType purchasedItem, bool isPurchased)
    {
        // The upgrade level is read and stored for every listed powerup whether or not it is
        // purchased. Only isPurchased decides availability.
        int level = PurchaseManager.instance.GetPurchasedUpgradeLevel(purchasedItem);
        switch(purchasedItem)
        {
            case ItemType.PowerupBomb:
                BombLevel = level;
                break;
            case ItemType.PowerupBrain:
                BrainLevel = level;
                break;
            case ItemType.PowerupCharacterMorph:
                CharacterMorphLevel = level;
                break;
            case ItemType.PowerupFireball:
                FireballLevel = level;
                break;
            case ItemType.PowerupInvincibilityShield:
                InvincibilityShieldLevel = level;
                break;
            case ItemType.PowerupMagnet:
                MagnetLevel = level;
                break;
            case ItemType.PowerupStrengthBoost:
                StrengthBoostLevel = level;
                break;
            default:
                return false;
        }

        return isPurchased;
    }

    #region Properties

    public override ItemType[] Items
    {
        get { return _upgradableItems; }
    }

    #endregion //Properties

    /// <summary>
    /// Powerups take no part in the next-item or last-item purchase logic, so both methods always
    /// return None.
    /// </summary>
    public override ItemType GetLastItemPurchased()
    {
        // Powerups aren't purchased
        return ItemType.None;
    }

    public override ItemType GetNextItemToPurchase()
    {
        // Powerups aren't purchased
        return ItemType.None;
    }

    // Determine if powerup is unlocked and not Locked (PURCHASED - NOT PURCHASABLE)
    public bool IsPowerupUnlockedForPickupType(ItemType pickupType)
    {
        // Maps a pickup to its powerup and reports whether that powerup is available. Any pickup
        // type without a mapping counts as unlocked.
        ItemType powerupType = ItemType.None;

        switch (pickupType)
        {
            case ItemType.PickupCharacterMorph:
                powerupType = ItemType.PowerupCharacterMorph;
                break;
            case ItemType.PickupInvincibilityShield:
                powerupType = ItemType.PowerupInvincibilityShield;
                break;
            case ItemType.PickupMagnet:
                powerupType = ItemType.PowerupMagnet;
                break;
            case ItemType.PickupStrengthBoost:
                powerupType = ItemType.PowerupStrengthBoost;
                break;
            case ItemType.PickupFireball:
                powerupType = ItemType.PowerupFireball;
                break;
            case ItemType.PickupBomb:
                powerupType = ItemType.PowerupBomb;
                break;
            default:
                return true;
        }

        return IsItemAvailable(powerupType);
    }
}
