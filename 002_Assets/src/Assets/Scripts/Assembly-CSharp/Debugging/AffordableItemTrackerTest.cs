/*
 * Inspector-driven check of AffordableItemTracker. Ticking _testCurrent reuses the existing
 * tracker, while ticking _testNew builds a fresh one from _itemTypes. Either way, any newly
 * affordable items are listed in a message box with their level, cost and currency.
 */
using System.Linq;
using System.Text;
using UnityEngine;

public class AffordableItemTrackerTest : MonoBehaviour
{
	public bool _testCurrent;
	public bool _testNew;
	public ItemType[] _itemTypes;
	public bool _includeAllItemsOnFirstCheck;

	private AffordableItemTracker _affordableItemTracker;

	private void Update()
	{
		if (_testCurrent)
		{
			_testCurrent = false;
			Test(false);
		}
		
		if (_testNew)
		{
			_testNew = false;
			Test(true);
		}
	}

	private void Test(bool testNew)
	{
		// A tracker is created on first use even when _testCurrent was ticked.
		if (_affordableItemTracker == null || testNew)
		{
			_affordableItemTracker = new AffordableItemTracker(_itemTypes.ToList(), _includeAllItemsOnFirstCheck);
		}

		if (_affordableItemTracker.CheckForNewlyAffordableItems())
		{
			var sb = new StringBuilder();

			foreach (ItemType item in _affordableItemTracker.NewlyAffordableItems)
			{
				// Upgradable items show the level after the purchased one, for example purchased
				// level 2 shows L3, and cost and currency are read at index level - 1 = 2. Other
				// items show level 1 and read index 0.
				int level = item.GetIsUpgradable() ? SingletonMonoBehaviour<PurchaseManager>.instance.GetPurchasedUpgradeLevel(item) + 1 : 1;
				sb.AppendFormat("{0} - L{1} - {2}{3}\n", item, level, item.GetCost(level - 1).ToString("N0"), item.GetCurrencyType(level - 1) == CurrencyType.Coins ? "ZBC" : "ZBG");
			}

			MessageBox.Show(sb.ToString(), "Newly Affordable Items");
		}
		else
		{
			MessageBox.Show("No new items are available!", "Newly Affordable Items");
		}
	}
}
