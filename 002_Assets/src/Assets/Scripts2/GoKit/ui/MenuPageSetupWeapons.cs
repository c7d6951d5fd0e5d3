/*
 * Weapon picker for MatchSetup.MatchWeapon; weapons tied to a skill prompt a yes/no purchase of
 * that skill when it isn't yet bought.
 */
using System;

public class MenuPageSetupWeapons : MenuPageSetupAbstractTilePanel
{
	override protected ItemType SelectedItem
	{
		get { return MatchSetup.MatchWeapon; }
		set { MatchSetup.MatchWeapon = value; }
	}

	override protected void ButtonItem_Click(ItemType item)
	{
		var skill = GetSkillForWeaponType(item);
		Action<bool> callback = null;
		// Declared before assignment so the delegate can pass itself to the purchase call; a true
		// result starts a purchase attempt.
		callback = delegate(bool result) 
		{
			if(result)
			{
				SingletonMonoBehaviour<PurchaseManager>.instance.TryPurchaseOrPromptForCurrencyPack(skill, 1, callback);
			}
		};

		if(skill != ItemType.None && !SingletonMonoBehaviour<PurchaseManager>.instance.GetIsPurchased(skill))
		{
			
			var skillItemType = skill.GetData();

			MessageBox.Show(LocalizationManager.instance.GetEx("MENU_GAME_SETUP_UNLOCK_SKILL", false, item.GetName(), skillItemType.Levels[0].Name).text,
			                LocalizationManager.instance.GetEx("MENU_GAME_SETUP_SKILL_LOCKED", false, skillItemType.Levels[0].Name).text,
			                MessageBoxButtonStyle.YesNo, callback, null, null, skillItemType.Levels[0].Icon);
		}

		// Runs in every case, locked skill or not, so the weapon is stored and the dialog closes.
		base.ButtonItem_Click(item);
	}

	private ItemType GetSkillForWeaponType(ItemType weapon)
	{
		switch (weapon)
		{
			case ItemType.WeaponDasher:
				return ItemType.SkillDragonDashAttack;
			case ItemType.WeaponAxe:
				return ItemType.SkillHammerChopAttack;
			default:
				return ItemType.None;
		}
	}

	/// <summary>
	/// Currency and cost come from the weapon's first level.
	/// </summary>
	public static void GetCostForWeapon(ItemType weapon, out CurrencyType currencyType, out int cost)
	{
		var weaponItemType = weapon.GetData();

		currencyType = weaponItemType.Levels[0].CurrencyType;
		cost = weaponItemType.Levels[0].Cost;
	}
}
