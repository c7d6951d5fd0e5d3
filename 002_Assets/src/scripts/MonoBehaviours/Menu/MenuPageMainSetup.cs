/*
 * Runs a modal match setup dialog that shows the chosen weapon, game mode and preloaded powerups
 * with their costs, and opens a sub-panel for each. Each sub-panel gets a callback from
 * GetChildContextMenuCallback. When a sub-panel hides, OnChildDialogHidden refreshes the summary,
 * and a non-null context from it closes this dialog too. OnAfterHide then calls the Action<object>
 * this page was shown with. It passes true after a successful Play, otherwise the last child
 * context, which is null after a plain close. HasFocus is false while any sub-panel shows.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using ZensaLor;

public class MenuPageMainSetup : MenuPageModalDialog
{
    #region Exposed Fields (ordered by name)

    [SerializeField]
    public MenuPageSetupWeapons _panelWeapons;
    [SerializeField]
    public MenuPageSetupGameMode _panelGameMode;
    [SerializeField]
    public MenuPageSetupPowerUps _panelPowerUps;

    [SerializeField]
    public Vector2 _iconMaxDimensions;

    [SerializeField]
    public UISprite _iconWeapon;
    [SerializeField]
    public UISprite _iconGameMode;
    [SerializeField]
    public ButtonPowerupIcons _iconPowerups;

    [SerializeField]
    public UILabel _labelWeaponCost;
    [SerializeField]
    public UILabel _labelPowerupsComingSoon;
    [SerializeField]
    public UILabel _labelPowerupsCost;

    [SerializeField]
    public Transform _containerButtonWeapons;
    [SerializeField]
    public Transform _containerButtonGameMode;
    [SerializeField]
    public Transform _containerButtonPowerUps;
    #endregion

    #region Public Fields (ordered by name)
    #endregion

    #region Private Fields (ordered by name)

    /// <summary>
    /// Set true only by a successful Play charge; decides what OnAfterHide passes back to the
    /// caller.
    /// </summary>
    private bool _result;
    #endregion

    #region Private Fields (ordered by name)
    /// <summary>
    /// Latest context from a closing sub-panel. OnAfterHide forwards it when _result is false and
    /// then clears it.
    /// </summary>
    private object _childCallbackContext;
    #endregion

    #region Unity Methods
    #endregion

    #region Public Methods
    #endregion

    #region Private Methods
    /// <summary>
    /// Rebuilds every icon and label from MatchSetup's static state. A weapon cost of 0 shows the
    /// free text; otherwise the key is built from the currency, for example Coins →
    /// LABEL_CURRENCY_UNCOLORED_COINS formatted with the cost.
    /// </summary>
    private void Refresh()
    {
        int cost = 0;
        CurrencyType currencyType = CurrencyType.Coins;

        // refresh weapon icon
        _iconWeapon.ChangeSprite(MatchSetup.MatchWeapon.GetIcon(), _iconMaxDimensions);

        // refresh weapon cost label
        MenuPageSetupWeapons.GetCostForWeapon(MatchSetup.MatchWeapon, out currencyType, out cost);
        if (cost == 0)
        {
            _labelWeaponCost.LocalizeText("COST_FREE");
        }
        else
        {
            _labelWeaponCost.LocalizeText(
                "LABEL_CURRENCY_UNCOLORED_" + currencyType.ToString().ToUpper(),
                false,
                false,
                cost);
        }

        // refresh powerups cost label
        Dictionary<CurrencyType, int> currencyCost = null;
        string cachedUsedItemNames = string.Empty;
        MenuPageSetupPowerUps.GetCostForPowerups(MatchSetup.PreLoadedPowerUps, out currencyCost, out cachedUsedItemNames);

        // The powerup label shows the used item names only when at least one currency cost was
        // returned.
        _labelPowerupsCost.text = currencyCost.Count == 0 ? string.Empty : cachedUsedItemNames;

        // refresh game mode icon
        _iconGameMode.ChangeSprite(MatchSetup.GameMode.GetIcon(), _iconMaxDimensions);

        _iconGameMode.ChangeSprite(MatchSetup.GameMode.GetIcon(), _iconMaxDimensions);

        // refresh powerups + "coming soon" notice
        _labelPowerupsComingSoon.gameObject.SetActive(!PowerupButtonController.PowerupSlotsEnabled);
        _iconPowerups.Color = PowerupButtonController.PowerupSlotsEnabled ? Color.white : Color.grey;

        // Skips empty slots. Each icon uses the purchased upgrade level minus one, clamped at 0:
        // level 3 gives icon level 2, and level 0 gives 0.
        IconType[] iconTypes = MatchSetup.PreLoadedPowerUps.Where(i => i != ItemType.None).Select(
            i => i.GetIcon(Mathf.Max(0, SingletonMonoBehaviour<PurchaseManager>.instance.GetPurchasedUpgradeLevel(i) - 1))).ToArray();

        _iconPowerups.SetIcons(iconTypes);
    }

    /// <summary>
    /// Called by a sub-panel on hide. Any non-null context (for example an ItemType to buy) closes
    /// this dialog so the context reaches the main page.
    /// </summary>
    private void OnChildDialogHidden(object context)
    {
        _childCallbackContext = context;

        Refresh();

        if (_childCallbackContext != null)
        {
            ButtonHide_Click();
        }
    }

    private object GetChildContextMenuCallback()
    {
        Action<object> action = context => OnChildDialogHidden(context);
        return action;
    }
    #endregion

    #region Base Implementations
    protected override void OnBeforeShow(MenuPageStackDirection direction)
    {
        base.OnBeforeShow(direction);
        Refresh();
    }

    protected override void OnAfterHide(MenuPageStackDirection direction)
    {
        base.OnAfterHide(direction);

        MenuPageManager.HideToolbars(false);

        // Context is cast directly, so the dialog must be shown with an Action<object> context, as
        // MenuPageMain and MenuPageMainTester do.
        Action<object> callback = (Action<object>)Context;
        // After Play this passes a boxed true. After a close triggered by a sub-panel, it passes
        // that panel's context, such as an ItemType.
        ActionUtils.TryCall(callback, _result ? (object)_result : _childCallbackContext);
        _childCallbackContext = null;
    }
    #endregion

    #region UI Events
    private void ButtonPlay_Click()
    {
        // The dialog closes with true only if the charge succeeds; on failure it stays open.
        MatchSetup.TryChargeForMatchSetup(false, result =>
        {
            if (result)
            {
                MenuPageManager.HideToolbars(false);
                _result = true;
                Hide(MenuPageStackDirection.Forward);
            }
        });
    }

    private void ButtonHide_Click()
    {
        MenuPageManager.HideToolbars(false);
        _result = false;
        Hide(MenuPageStackDirection.Forward);
    }

    private void ButtonWeapons_Click()
    {
        // Offsets the panel to the X position of its own button; the other two buttons do the
        // same.
        _panelWeapons.Show(MenuPageStackDirection.Forward,
            onShowCompleteHandler: null,
            context: GetChildContextMenuCallback(),
            offset: new Vector2(_containerButtonWeapons.localPosition.x, 0f));
    }

    private void ButtonGameMode_Click()
    {
        _panelGameMode.Show(MenuPageStackDirection.Forward,
            onShowCompleteHandler: null,
            context: GetChildContextMenuCallback(),
            offset: new Vector2(_containerButtonGameMode.localPosition.x, 0f));
    }
    private void ButtonPowerUps_Click()
    {
        _panelPowerUps.Show(MenuPageStackDirection.Forward,
            onShowCompleteHandler: null,
            context: GetChildContextMenuCallback(),
            offset: new Vector2(_containerButtonPowerUps.localPosition.x, 0f));
    }
    #endregion

    /// <summary>
    /// A sub-panel in front takes focus from this dialog.
    /// </summary>
    public override bool HasFocus
    {
        get { return base.HasFocus && !_panelWeapons.IsShowing && !_panelGameMode.IsShowing && !_panelPowerUps.IsShowing; }
    }
}
