/*
 * Abstract source of one store row's data. StoreItemDisplay and StoreItemButton read its name,
 * description, cost, currency, state flags and icon, and call Refresh before reading and
 * TryPurchase on click. Subclasses fill in the abstract members. They call OnRefreshItemDisplay
 * when outside events change their state, which runs the single callback the display registered.
 */
using UnityEngine;
using ZensaLor;
using System;

public abstract class StoreItemWrapper
{
    /// <summary>
    /// Holds one callback; SetOnDisaplyRefresh replaces any earlier one.
    /// </summary>
    private Action _refreshItemDisplayCallback;

    public string IconBackgroundSpriteName { get; protected set; }

    public Vector2? IconMaxDimensions { get; protected set; }

    public abstract string Name { get; }

    public abstract string Description { get; }

    public virtual bool IsEarnItem { get { return false; } }

    public virtual bool IsUpgradable { get { return false; } }

    public virtual bool IsConsumable { get { return false; } }

    public virtual bool IsLockedByConstraint { get { return false; } }

    public abstract CurrencyType CurrencyType { get; }

    public abstract int Cost { get; }

    public virtual int UpgradeLevels { get { return 0; } }

    public virtual int UpgradeLevel { get { return 0; } }

    /// <summary>
    /// With the default zero levels this is true, so non-upgradable items count as fully upgraded.
    /// </summary>
    public bool IsFullyUpgraded
    {
        get
        {
            return UpgradeLevel == UpgradeLevels;
        }
    }

    /// <summary>
    /// A plain item counts once purchased; an upgradable one also needs every level.
    /// </summary>
    public bool IsPurchasedAndFullyUpgraded
    {
        get
        {
            return IsPurchased && (!IsUpgradable || IsFullyUpgraded);
        }
    }

    public abstract bool IsPurchased { get; }

    public abstract IconType Icon { get; }

    public void SetOnDisaplyRefresh(Action callback)
    {
        _refreshItemDisplayCallback = callback;
    }

    protected void OnRefreshItemDisplay()
    {
        _refreshItemDisplayCallback.TryCall();
    }

    /// <summary>
    /// Level and UpgradableItemSkill get a 55×55 bound, and the next helper gives those same two
    /// categories a background sprite. So the bound is set exactly when StoreItemDisplay uses the
    /// background branch.
    /// </summary>
    protected void SetIconMaxDimensionsForItemTypeCategory(ItemTypeCategory itemTypeCategory)
    {
        switch (itemTypeCategory)
        {
            case ItemTypeCategory.Level:
                IconMaxDimensions = new Vector2(55f, 55f);
                break;
            case ItemTypeCategory.UpgradableItemSkill:
                IconMaxDimensions = new Vector2(55f, 55f);
                break;
            default:
                IconMaxDimensions = null;
                break;
        }
    }

    protected void SetIconBackgroundSpriteNameForItemTypeCategory(ItemTypeCategory itemTypeCategory)
    {
        switch (itemTypeCategory)
        {
            case ItemTypeCategory.Level:
            case ItemTypeCategory.UpgradableItemSkill:
                IconBackgroundSpriteName = "Reward Container";
                break;
            default:
                IconBackgroundSpriteName = null;
                break;
        }
    }

    /// <summary>
    /// No-op by default; subclasses that cache data reload it here.
    /// </summary>
    public virtual void Refresh()
    { }

    public abstract void TryPurchase();
}
