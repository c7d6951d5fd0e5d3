/*
 * Shows the reward of the next mission on the game-over screen, with a button to buy it. Refresh
 * asks MissionManager for the next reward, caches it, and fills the base layout. When there is no
 * next reward, it shows a completion message and no button. While enabled, it listens for purchase
 * attempts and refreshes with animation once the shown reward is owned.
 */
using System;
using UnityEngine;

public class ButtonGameOverMissionNextReward : ButtonGameOverBase
{
	/// <summary>
	/// Null after Refresh means there is no next reward, and clicks are then ignored.
	/// </summary>
	private MissionRewardData _nextMissionRewardData;

	private void OnEnable()
	{
		// Subscribed in OnEnable and removed in OnDisable, so a disabled button gets no purchase
		// callbacks.
		PurchaseManager.OnTryPurchase += new Action<object, bool>(this.PurchaseManager_OnTryPurchase);
	}

	private void OnDisable()
	{
		PurchaseManager.OnTryPurchase -= new Action<object, bool>(this.PurchaseManager_OnTryPurchase);
	}

	private void PurchaseManager_OnTryPurchase(object item, bool success)
	{
		Log.Error(this, "PurchaseManager_OnTryPurchase({0}, {1})", new object[]
		{
			item,
			success
		});
		// Only successful ItemType purchases count. Upgradable rewards must be owned at the
		// reward's level; other items just need to be owned.
		if (success && item is ItemType && this._nextMissionRewardData != null)
		{
			bool isUpgradable = this._nextMissionRewardData.RewardItem.GetIsUpgradable();
			if ((isUpgradable && SingletonMonoBehaviour<PurchaseManager>.instance.GetIsPurchased(this._nextMissionRewardData.RewardItem, this._nextMissionRewardData.RewardItemLevel)) || (!isUpgradable && SingletonMonoBehaviour<PurchaseManager>.instance.GetIsPurchased(this._nextMissionRewardData.RewardItem)))
			{
				this.Refresh(true);
			}
		}
	}

	public void Refresh(bool animate)
	{
		this._nextMissionRewardData = SingletonMonoBehaviour<MissionManager>.instance.GetNextMissionRewardItem();
		this.SetNextUnlockItem(this._nextMissionRewardData, animate);
	}

	private void Button_Click()
	{
		if (this._nextMissionRewardData == null)
		{
			return;
		}
		// Upgradable items are bought at the reward level; all other items at level 1.
		SingletonMonoBehaviour<PurchaseManager>.instance.TryPurchaseOrPromptForCurrencyPack(this._nextMissionRewardData.RewardItem, this._nextMissionRewardData.RewardItem.GetIsUpgradable() ? this._nextMissionRewardData.RewardItemLevel : 1, null);
	}

	private void SetNextUnlockItem(MissionRewardData missionRewardData, bool animate)
	{
		if (missionRewardData != null)
		{
			string headerTop = "MENU_GAME_OVER_NEXT_UNLOCK_HEADER";
			string subheaderTop = SingletonMonoBehaviour<LocalizationManager>.instance.GetEx("MENU_GAME_OVER_NEXT_UNLOCK_MISSION", false, new object[]
			{
				missionRewardData.MissionNumber + 1
			}).text;
			string headerBottom = missionRewardData.RewardItem.GetName(0);
			// The level line appears only for a reward level above 0.
			string subheaderBottom = (missionRewardData.RewardItemLevel <= 0) ? string.Empty : SingletonMonoBehaviour<LocalizationManager>.instance.GetEx("LABEL_REWARD_LEVEL", true, new object[]
			{
				missionRewardData.RewardItemLevel
			}).text;
			// Turns the level into an index clamped at zero. Level 3 gives index 2, and levels 0
			// and 1 both give 0.
			int levelIndex = Mathf.Max(0, missionRewardData.RewardItemLevel - 1);
			IconType icon = missionRewardData.RewardItem.GetIcon(levelIndex);
			this._icon.color = icon.GetTintDark();
			string key = "LABEL_CURRENCY_" + missionRewardData.RewardItem.GetCurrencyType(levelIndex).ToString().ToUpper();
			// Two lines: the button caption, then the localized cost at the same level index as
			// the icon.
			string buttonText = SingletonMonoBehaviour<LocalizationManager>.instance.Get("MENU_GAME_OVER_NEXT_UNLOCK_BUTTON") + "\n" + SingletonMonoBehaviour<LocalizationManager>.instance.GetEx(key, false, new object[]
			{
				missionRewardData.RewardItem.GetCost(levelIndex)
			}).text;
			this.Refresh(headerTop, subheaderTop, headerBottom, subheaderBottom, buttonText, icon, animate);
		}
		else
		{
			// Null subheaders and null button text become empty labels, so the base hides the
			// button.
			this.Refresh("MENU_GAME_OVER_NEXT_UNLOCK_HEADER_COMPLETE", null, "MENU_GAME_OVER_NEXT_UNLOCK_FOOTER_COMPLETE", null, null, IconType.ZombieHeadBloody, animate);
		}
	}
}
