/*
 * Drives the purchase button on one store row from a StoreItemWrapper. UpdateState picks a
 * DisplayMode from the wrapper's kind and flags, and an overload for that mode sets the collider,
 * background colour, description key, colour and height, and the cost label. Store products show a
 * price string, non-currency wrappers show their own button text, and all other wrappers show a
 * localized cost in their currency. Each route ends with RescaleDescription, which refits the
 * description to its line width. StoreItemDisplay calls Initialize from its Start to route clicks
 * back to it.
 */
using System;
using UnityEngine;

[RequireComponent(typeof(MenuPageButtonColored))]
public class StoreItemButton :
    MonoBehaviour
{
    /// <summary>
    /// Overwritten in Awake by GetComponent, and RequireComponent keeps that component on the
    /// object.
    /// </summary>
    public MenuPageButtonColored _button;
    public Color _colorBackgroundEarn = Color.green;
    public Color _colorBackgroundLocked = Color.red;
    public Color _colorBackgroundDisabled = Color.gray;
    public string _labelKeyLocked;
    public string _labelKeyUnlocked;
    public UISprite _background;
    public UILabel _description;
    public Color _colorDescriptionLocked = Color.white;
    public Color _colorDescriptionLockedByConstraint = Color.red;
    public Color _colorDescriptionUnlocked = Color.white;
    /// <summary>
    /// Local Y of the description when the cost label is visible (Locked, LockedUpgradable, Earn);
    /// the other states use the value below and hide the cost.
    /// </summary>
    public float _positionYDescriptionLocked = 30.5f;
    public float _positionYDescriptionUnlocked = 6.5f;
    public UILabel _cost;

    /// <summary>
    /// Nullable so that the first RescaleDescription call records the description's starting scale
    /// and later calls can restore it.
    /// </summary>
    private Vector3? _descriptionOriginalScale;

    private void Awake()
    {
        _button = GetComponent<MenuPageButtonColored>();
    }

    /// <summary>
    /// StoreItemDisplay passes its unlock handler here, stored as the button's Context.
    /// </summary>
    public void Initialize(Action clickCallback)
    {
        _button.Context = clickCallback;
    }

    /// <summary>
    /// Checks run in a fixed order: store product, then non-currency, then constraint, earn,
    /// upgradable and plain. A constrained item shows LockedByConstraint even if it is also an earn
    /// item. Example: an upgradable item that is purchased at level 2 of 3 gets LockedUpgradable
    /// with the next level's cost. At 3 of 3 it gets Unlocked, and if not purchased it gets Locked
    /// at any level.
    /// </summary>
    public void UpdateState(StoreItemWrapper storeItemWrapper)
    {
        // Store products have only Locked and Unlocked states and show the product's Price string,
        // not a coin amount.
        if (storeItemWrapper is StoreItemWrapperStoreProduct)
        {
            UpdateState(storeItemWrapper.IsPurchased ? DisplayMode.Unlocked : DisplayMode.Locked,
                        ((StoreItemWrapperStoreProduct)storeItemWrapper).StoreProduct.Price);
            RescaleDescription();
            return;
        }
        // Non-currency wrappers skip the mode logic entirely and use their ButtonText.
        if (storeItemWrapper is StoreItemWrapperNonCurrency)
        {
            UpdateState((StoreItemWrapperNonCurrency)storeItemWrapper);
            RescaleDescription();
            return;
        }

        // Locked is the value kept if none of the branches below assigns another.
        var displayMode = DisplayMode.Locked;

        if (storeItemWrapper.IsLockedByConstraint)
        {
            displayMode = DisplayMode.LockedByConstraint;
        }
        else if (storeItemWrapper.IsEarnItem)
        {
            displayMode = storeItemWrapper.IsPurchased ? DisplayMode.Unlocked : DisplayMode.Earn;
        }
        else if (storeItemWrapper.IsUpgradable)
        {
            // The same comparison as the wrapper's IsFullyUpgraded, e.g. level 3 of 3 levels.
            bool isFullyUpgraded = storeItemWrapper.UpgradeLevel == storeItemWrapper.UpgradeLevels;

            if (storeItemWrapper.IsPurchased)
            {
                displayMode = isFullyUpgraded ? DisplayMode.Unlocked : DisplayMode.LockedUpgradable;
            }
            else
            {
                displayMode = DisplayMode.Locked;
            }
        }
        else
        {
            displayMode = storeItemWrapper.IsPurchased ? DisplayMode.Unlocked : DisplayMode.Locked;
        }

        UpdateState(displayMode, storeItemWrapper.Cost, storeItemWrapper.CurrencyType);
        RescaleDescription();
    }

    /// <summary>
    /// Does nothing while lineWidth is 0, since there is then no width to fit.
    /// </summary>
    private void RescaleDescription()
    {
        if (_description.lineWidth == 0)
        {
            return;
        }
        // Set some defaults.
        if (_descriptionOriginalScale == null)
        {
            _descriptionOriginalScale = _description.transform.localScale;
        }
        // Restores the recorded scale first, so repeated refreshes refit from the same start and
        // do not keep shrinking the text.
        _description.transform.localScale = _descriptionOriginalScale.Value;
        var desiredLineWidth = _description.lineWidth;
        // Now temporarily enlarge the description text as much as possible before applying line width.
        _description.lineWidth = 0;
        _descriptionOriginalScale = _description.transform.localScale;
        _description.ScaleTextToFit(new Vector2(desiredLineWidth, float.MaxValue));
        _description.lineWidth = desiredLineWidth;
    }

    /// <summary>
    /// Clickable and drawn in the earn colour, with the pressed colour set to the locked colour.
    /// The cost label is hidden and the description sits at the cost-less height.
    /// </summary>
    private void UpdateState(StoreItemWrapperNonCurrency storeItemWrapper)
    {
        _button._buttonBackgroundColorDown = _colorBackgroundLocked;
        collider.enabled = true;
        _background.color = _colorBackgroundEarn;
        _description.color = _colorDescriptionLocked;
        _description.text = storeItemWrapper.ButtonText;

        float yPosition = _positionYDescriptionUnlocked;
        _description.transform.SetLocalPosition(positionY: yPosition);
        _cost.enabled = false;
        _cost.text = string.Empty;
    }

    private enum DisplayMode
    {
        Locked,
        LockedUpgradable,
        LockedByConstraint,
        Unlocked,
        Earn
    }

    /// <summary>
    /// Overload for real-money products: Locked shows the purchase key with the price string, and
    /// every other mode shows a disabled, purchased look.
    /// </summary>
    private void UpdateState(DisplayMode displayMode, string iapCost)
    {
        switch (displayMode)
        {
            case DisplayMode.Locked:
                collider.enabled = true;
                _background.color = _colorBackgroundLocked;
                _description.color = _colorDescriptionLocked;
                _description.LocalizeText("MENU_STORE_BUTTON_PURCHASE");

                float yPosition1 = _positionYDescriptionLocked;
                _description.transform.SetLocalPosition(positionY: yPosition1);
                _cost.enabled = true;
                _cost.text = iapCost;
                break;
            default:
                collider.enabled = false;
                _background.color = _colorBackgroundDisabled;
                _description.color = _colorDescriptionUnlocked;
                _description.LocalizeText("MENU_STORE_BUTTON_PURCHASED");

                float yPosition4 = _positionYDescriptionUnlocked;
                _description.transform.SetLocalPosition(positionY: yPosition4);
                _cost.enabled = false;
                _cost.text = string.Empty;
                break;
        }
    }

    /// <summary>
    /// Handles all five DisplayMode values. Only Unlocked disables the collider, so every other
    /// state still forwards clicks.
    /// </summary>
    private void UpdateState(DisplayMode displayMode, int cost, CurrencyType currencyType)
    {
        switch (displayMode)
        {
            case DisplayMode.Locked:
                collider.enabled = true;
                _background.color = _colorBackgroundLocked;
                _description.color = _colorDescriptionLocked;
                _description.LocalizeText("MENU_STORE_BUTTON_UNLOCK");

                float yPosition1 = _positionYDescriptionLocked;
                _description.transform.SetLocalPosition(positionY: yPosition1);
                _cost.enabled = true;
                _cost.text = GetLocalizedCost(cost, currencyType);
                break;
            // The collider stays on so a click still reaches TryPurchase; for item types that
            // shows the constraint message.
            case DisplayMode.LockedByConstraint:
                collider.enabled = true;
                _background.color = _colorBackgroundDisabled;
                _description.color = _colorDescriptionLockedByConstraint;
                _description.LocalizeText("MENU_STORE_BUTTON_LOCKED");

                float yPosition2 = _positionYDescriptionUnlocked;
                _description.transform.SetLocalPosition(positionY: yPosition2);
                _cost.enabled = false;
                _cost.text = string.Empty;
                break;
            case DisplayMode.LockedUpgradable:
                collider.enabled = true;
                _background.color = _colorBackgroundLocked;
                _description.color = _colorDescriptionLocked;
                _description.LocalizeText("MENU_STORE_BUTTON_UPGRADE");

                float yPosition3 = _positionYDescriptionLocked;
                _description.transform.SetLocalPosition(positionY: yPosition3);
                _cost.enabled = true;
                _cost.text = GetLocalizedCost(cost, currencyType);
                break;
            case DisplayMode.Unlocked:
                collider.enabled = false;
                _background.color = _colorBackgroundDisabled;
                _description.color = _colorDescriptionUnlocked;
                _description.LocalizeText("MENU_STORE_BUTTON_UNLOCKED");

                float yPosition4 = _positionYDescriptionUnlocked;
                _description.transform.SetLocalPosition(positionY: yPosition4);
                _cost.enabled = false;
                _cost.text = string.Empty;
                break;
            // Only Earn sets the pressed background colour.
            case DisplayMode.Earn:
                _button._buttonBackgroundColorDown = _colorBackgroundLocked;
                collider.enabled = true;
                _background.color = _colorBackgroundEarn;
                _description.color = _colorDescriptionLocked;
                _description.LocalizeText("MENU_STORE_BUTTON_EARN");

                float yPosition5 = _positionYDescriptionLocked;
                _description.transform.SetLocalPosition(positionY: yPosition5);
                _cost.enabled = true;
                _cost.text = GetLocalizedCost(cost, currencyType);
                break;
        }
    }

    /// <summary>
    /// Builds the key from the upper-cased enum name, e.g. CurrencyType.Coins gives
    /// "LABEL_CURRENCY_COINS", passes cost to GetEx and returns the resulting text.
    /// </summary>
    private string GetLocalizedCost(int cost, CurrencyType currencyType)
    {
        return LocalizationManager.instance.GetEx("LABEL_CURRENCY_" + currencyType.ToString().ToUpper(), false, cost).text;
    }
}
