/*
 * Shows the match setup screen: the chosen weapon, game mode and preloaded power-ups, each with
 * its icon and cost. The view is redrawn on show and whenever a child panel closes. Each child
 * panel is opened with a callback as its context. When that panel closes, the callback refreshes
 * this screen and opens the Store if it receives an item type. Play charges for the setup first
 * and starts the game only if the charge succeeds.
 */
using System;
using System.Linq;
using UnityEngine;
using System.Collections.Generic;

public class MenuPageScrollMatchSetup : MenuPageScroll
{
	public UISprite _notifierNumber;
	public UIAlign _containerContents;
	public MenuPageSetupWeapons _panelWeapons;
	public MenuPageSetupGameMode _panelGameMode;
	public MenuPageSetupPowerUps _panelPowerUps;
	public Vector2 _iconMaxDimensions;
	public UISprite _iconWeapon;
	public UISprite _iconGameMode;
	public ButtonPowerupIcons _iconPowerups;
	public UILabel _labelWeaponCost;
	public UILabel _labelPowerupsComingSoon;
	public UILabel _labelPowerupsCost;
	public Transform _containerButtonWeapons;
	public Transform _containerButtonGameMode;
	public Transform _containerButtonPowerUps;

	protected override void OnBeforeShow(MenuPageStackDirection direction)
	{
		base.OnBeforeShow(direction);

		// The store badge shows how many items are currently affordable.
		NGUIExtensions.ShowNotifierNumber(_notifierNumber, MenuPageScrollStore.GetCurrentlyAffordableItemsNotifierNumber());

		Refresh();
	}

	private void Refresh()
	{ 
		int amount = 0;
		CurrencyType currencyType = CurrencyType.Coins;
		_iconWeapon.ChangeSprite(MatchSetup.MatchWeapon.GetIcon(0), _iconMaxDimensions);
		MenuPageSetupWeapons.GetCostForWeapon(MatchSetup.MatchWeapon, out currencyType, out amount);

		// A zero cost reads as free. Otherwise the key names the currency, for example Coins gives
		// "LABEL_CURRENCY_UNCOLORED_COINS", formatted with the amount.
		if(amount == 0)
			_labelWeaponCost.LocalizeText("COST_FREE");
		else
			_labelWeaponCost.LocalizeText("LABEL_CURRENCY_UNCOLORED_" + currencyType.ToString().ToUpper(), false, false, amount);

		Dictionary<CurrencyType, int> currencyDeductions = null;
		String priceLabelText = String.Empty;
		MenuPageSetupPowerUps.GetCostForPowerups(MatchSetup.PreLoadedPowerUps, out currencyDeductions, out priceLabelText);
		// The power-up cost label is blank when nothing would be deducted.
		_labelPowerupsCost.text = currencyDeductions.Count == 0? String.Empty: priceLabelText;

		_iconGameMode.ChangeSprite(MatchSetup.GameMode.GetIcon(0), _iconMaxDimensions);
		_iconGameMode.ChangeSprite(MatchSetup.GameMode.GetIcon(0), _iconMaxDimensions);

		// When power-up slots are disabled, a "coming soon" label shows and the icons turn grey.
		_labelPowerupsComingSoon.gameObject.SetActive(!PowerupButtonController.PowerupSlotsEnabled);
		_iconPowerups.Color = PowerupButtonController.PowerupSlotsEnabled ? Color.white : Color.grey;

		// Empty slots are skipped. Each icon index is one less than the purchased upgrade level,
		// floored at 0: level 0 or 1 gives icon 0, level 3 gives icon 2.
		IconType[] icons = MatchSetup.PreLoadedPowerUps
			.Where(i => i != ItemType.None)
			.Select(i => i.GetIcon(Mathf.Max(0, PurchaseManager.instance.GetPurchasedUpgradeLevel(i) - 1))).ToArray();

		_iconPowerups.SetIcons(icons);
	}

	private void OnChildDialogHidden(object context)
	{
		Refresh();

		if(context is ItemType)
			MenuPageManager.ShowMenu("Store", true, context);

	}

	private object GetChildContextMenuCallback()
	{
		// The callback is returned as object so it can travel as a panel's context; each panel
		// receives its own new delegate.
		Action<object> childContextMenuCallback = delegate(object context)
		{
			OnChildDialogHidden(context);
		};

		return childContextMenuCallback;
	}

	private void ButtonPlay_Click()
	{
		// The game starts only if the charge callback reports success.
		MatchSetup.TryChargeForMatchSetup(false, result =>
		{
			if(result)
				GameStatus.instance.StartGame();
		});
	}

	private void ButtonHome_Click()
	{
		GameStatus.instance.ExitGame();
	}

	private void ButtonStore_Click()
	{
		// If a visit-store mission task is incomplete, the store opens at that task's item.
		if(MissionManager.instance.HasAnIncompleteVisitStoreTask)
			MenuPageManager.ShowMenu("Store", true, MissionManager.instance.VisitStoreTaskItemType);
		else
			MenuPageManager.ShowMenu("Store", true, null);
	}

	private void ButtonWeapons_Click()
	{
		// Each panel opens at its button container's x and at the negated y of the contents
		// container.
		_panelWeapons.Show(MenuPageStackDirection.Forward, onShowCompleteHandler: null, context: GetChildContextMenuCallback(),
			offset: new Vector2(_containerButtonWeapons.localPosition.x, -_containerContents.transform.localPosition.y));
	}

	private void ButtonGameMode_Click()
	{
		_panelGameMode.Show(MenuPageStackDirection.Forward, onShowCompleteHandler: null, context: GetChildContextMenuCallback(),
            offset: new Vector2(_containerButtonGameMode.localPosition.x, -_containerContents.transform.localPosition.y));
	}

	private void ButtonPowerUps_Click()
	{
		_panelPowerUps.Show(MenuPageStackDirection.Forward, onShowCompleteHandler: null, context: GetChildContextMenuCallback(),
            offset: new Vector2(_containerButtonPowerUps.localPosition.x, -_containerContents.transform.localPosition.y));
	}
}
