/*
 * Test component driven by Inspector checkboxes: Update checks each flag, clears it before acting
 * so one tick fires once, and calls the purchase, mission and statistics managers. Within one
 * frame the actions run in a fixed order: reset, currency, single purchase, task completion,
 * statistic, purchase listing, then all skills.
 */
using UnityEngine;
using System.Collections.Generic;

public class MissionUITest : MonoBehaviour
{
	#region Fields

	public ItemType _itemType;
	/// <summary>
	/// Used as a quantity or a level only for consumable or upgradable items; other items ignore
	/// it.
	/// </summary>
	public int _purchaseItemQuantityOrUpgradeLevel = 1;
	public bool _purchaseItemType;
	public bool _purchaseAllSkills;
	public bool _completeAllTasksNow;
	public StatisticType _statisticType = StatisticType.PickedUpMana;
	public bool _incrementStatistic;
	public bool _listPurchases;
	public CurrencyType _currencyType;
	public int _currencyAmount = 0;
	public bool _incrementCurrency;
	public bool _resetAllSettingsNow;
	
	#endregion // Fields



	void Update()
	{
		// Reset all settings
		if( _resetAllSettingsNow ) {
			_resetAllSettingsNow = false;

			SettingsManager.ResetGame();
		}
		// Increment currency balance
		if( _incrementCurrency ) {
			_incrementCurrency = false;

			SingletonMonoBehaviour<PurchaseManager>.instance.IncrementCurrencyBalance( _currencyType, _currencyAmount, CurrencyBalanceChangeReason.CurrencyBought );
		}

		// Test purchase item type
		if( _purchaseItemType ) {
            _purchaseItemType = false;

            // Consumable or upgradable items take the count or level overload; any other item is
            // just marked purchased.
            if ( _itemType.GetIsConsumable() || _itemType.GetIsUpgradable() ) {
                SingletonMonoBehaviour<PurchaseManager>.instance.SetIsPurchased( _itemType, _purchaseItemQuantityOrUpgradeLevel );
            } else {
                SingletonMonoBehaviour<PurchaseManager>.instance.SetIsPurchased( _itemType );
            }
			
			// Tell the Mission view to refresh itself
			if ( PurchaseManager.OnTryPurchase != null ) {
				PurchaseManager.OnTryPurchase( _itemType, true );
			}
		}

		// Anonymous complete all tasks
		if( _completeAllTasksNow ) {
			_completeAllTasksNow = false;

			// Forces every task of the current mission through TryComplete with true.
			foreach( var task in SingletonMonoBehaviour<MissionManager>.instance.CurrentMission.Tasks ) {
				task.TryComplete( true );
			}
		}

		// Init cumulative statistic
		if( _incrementStatistic ) {
			_incrementStatistic = false;

			// Adds exactly 1 to the selected statistic on each tick.
			SingletonMonoBehaviour<StatisticsManager>.instance.UpdateStatistic( _statisticType, 1 );
		}

		// List purchases
		if( _listPurchases ) {
			_listPurchases = false;

			// Skips unpurchased items. The consumable check comes first, so an item that is both
			// consumable and upgradable is logged as consumable.
			foreach( ItemType itemType in System.Enum.GetValues(typeof(ItemType)) ) {
				bool isPurchased = SingletonMonoBehaviour<PurchaseManager>.instance.GetIsPurchased( itemType );
				if( !isPurchased ) {
					continue;
				}

				if( itemType.GetIsConsumable() ) {
					Log.Debug( this, "Consumable item {0} is purchased with {1} items in the inventory", itemType, SingletonMonoBehaviour<PurchaseManager>.instance.GetInventoryQuantity( itemType ) );
				}
				else if( itemType.GetIsUpgradable() ) {
					Log.Debug( this, "Upgradable item {0} is purchased and at level {1}", itemType, SingletonMonoBehaviour<PurchaseManager>.instance.GetPurchasedUpgradeLevel( itemType ) );
				}
				else {
					Log.Debug( this, "Standard item {0} is purchased", itemType );
				}
			}
		}

		// Purchase all skills
		if ( _purchaseAllSkills ) {
			_purchaseAllSkills = false;

			foreach ( var skillItemType in UpgradableItem.Skill.Items ) {
				Log.Debug( this, "Purchasing Skill: {0}", skillItemType );
				SingletonMonoBehaviour<PurchaseManager>.instance.SetIsPurchased( skillItemType );
				// Refresh runs after each skill inside the loop, not once at the end.
				UpgradableItem.Skill.Refresh();
			}
		}
	}
}
