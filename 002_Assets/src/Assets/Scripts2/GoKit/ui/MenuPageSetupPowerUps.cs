/*
 * Power-up preload dialog with three drag-drop slots. Show copies MatchSetup's preloaded power-ups
 * into the slots, shows the coming-soon container when slots are disabled and displays the cost;
 * closing writes the slot contents back to MatchSetup.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using ZensaLor;

public class MenuPageSetupPowerUps : MenuPageSetupAbstractPanel
{

	public UnityEngine.GameObject _containerComingSoon;
	public UILabel _labelCost;
	public DragDropPowerupItem[] _dragDropPowerupTargets; 
	
	private ItemType[] _selectedPowerups;

	/// <summary>
	/// Puts offset.x into every LocalPosition configuration of the "Show" animation and places the
	/// panel at x 0, so the animation supplies the horizontal placement. PreLoadedPowerUps needs at
	/// least three entries.
	/// </summary>
	public new void Show(MenuPageStackDirection direction, Action<bool> onShowCompleteHandler, object context, UnityEngine.Vector2 offset)
	{
		if (GoAnimator != null)
		{
			GoAnimator._animations
				.Where(i => i._name == "Show")
				.SelectMany(i => i._configurations)
				.Where(i => i._animationType == GoAnimationType.LocalPosition)
				.ForEach(i => i._vector.x = offset.x);
		}

		_selectedPowerups = MatchSetup.PreLoadedPowerUps;

		_dragDropPowerupTargets[0]._powerup = _selectedPowerups[0];
		_dragDropPowerupTargets[1]._powerup = _selectedPowerups[1];
		_dragDropPowerupTargets[2]._powerup = _selectedPowerups[2];
		_containerComingSoon.SetActive(!PowerupButtonController.PowerupSlotsEnabled);
		Refresh();

		base.Show(direction, onShowCompleteHandler, context, new UnityEngine.Vector2(0f, offset.y));
	}

	public void Refresh()
	{
		// Reads the power-ups back from the slots, so whatever the slots now hold is what gets
		// costed and later saved.
		_selectedPowerups = _dragDropPowerupTargets.Select(i => i._powerup).ToArray();

		Dictionary<CurrencyType, int> cost = null;
		string costDisplay = string.Empty;
		MenuPageSetupPowerUps.GetCostForPowerups(_selectedPowerups, out cost, out costDisplay);

		_labelCost.text = costDisplay;
	}

	public void HideAndShowStoreItem(ItemType storeItem)
	{
		// Set before hiding so the close callback receives the store item.
		CallbackContext = storeItem;
		ButtonHide_Click();
	}

	protected override void ButtonHide_Click()
	{
		MatchSetup.PreLoadedPowerUps = _selectedPowerups;
		base.ButtonHide_Click();
	}

	/// <summary>
	/// None entries are skipped, and a power-up without extra data counts as 100 coins. Example:
	/// two power-ups at 50 coins each plus one without data give Coins = 200. Each currency's
	/// localized label is joined with " + ", and "-" is shown when nothing costs anything.
	/// </summary>
	public static void GetCostForPowerups(ItemType [] powerups, out Dictionary<CurrencyType, int> cost, out string costDisplay)
	{
		cost = new Dictionary<CurrencyType, int>();
		int powerupsCostedCount = 0;
		ItemTypePowerupExtraData data = null;

		foreach(var powerup in powerups)
		{
			if (powerup == ItemType.None)
				continue;

			data = powerup.GetPowerupExtraData();

			if (data == null)
			{
				// If extra powerup data cannot be determined, add 100 coins
				if (!cost.ContainsKey(CurrencyType.Coins))
					cost.Add(CurrencyType.Coins, 100);
				else
					cost[CurrencyType.Coins] += 100;
			}
			else
			{
				if (!cost.ContainsKey(data.PreloadCurrencyType))
					cost.Add(data.PreloadCurrencyType, data.PreloadCost);
				else
					cost[data.PreloadCurrencyType] += data.PreloadCost;
			}
		}

		var sb = new StringBuilder();
		string comma = string.Empty;
		var i = 1;

		foreach (var r in cost)
		{
			sb.Append(LocalizationManager.instance.GetEx("LABEL_CURRENCY_UNCOLORED_" + r.Key.ToString().ToUpper(), false, r.Value).text);

			if (i++ < cost.Count) sb.Append(" + ");
		}

		costDisplay = (cost.Count == 0) ? "-" : sb.ToString();
	}
}
