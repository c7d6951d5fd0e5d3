/*
 * Extends startup: initializes purchase extensions and sets the TotalGamesPlayed analytics
 * property, either at once or on the first statistics reset. A new install grants 200 coins and 10
 * gems. An upgrade from any version below 1.3.0 resets the dragon dash tutorial.
 */
using UnityEngine;
using System;
using ZensaLor;

public class Startup : StartupBase
{
	protected override void Start()
	{
		base.Start();
		PurchaseManagerExtensions.Initialize();
		if (StatisticsManager.instance != null)
		{
			SetTotalGamesPlayedSuperProperty();
		}
		else
		{
			StatisticsManager.OnStatisticsReset += StatisticsManager_OnStatisticsReset;
		}
	}

	private void StatisticsManager_OnStatisticsReset()
	{
		// Unsubscribes first, so the property is set at most once through this path.
		StatisticsManager.OnStatisticsReset -= StatisticsManager_OnStatisticsReset;
		SetTotalGamesPlayedSuperProperty();
	}

	private void SetTotalGamesPlayedSuperProperty()
	{
		int gamesPlayedTotal = StatisticsManager.instance.GetStatistic(StatisticType.GamePlayed, StatisticStoreType.Total);
		AnalyticsManager.SetSuperProperty("TotalGamesPlayed", gamesPlayedTotal);
	}

	protected override void OnNewInstall()
	{
		base.OnNewInstall();
		PurchaseManager.instance.IncrementCurrencyBalance(CurrencyType.Coins, 200, CurrencyBalanceChangeReason.CurrencyEarned);
		PurchaseManager.instance.IncrementCurrencyBalance(CurrencyType.Gems, 10, CurrencyBalanceChangeReason.CurrencyEarned);
	}

	protected override void OnUpgradeInstall(string oldVersion, string currentVersion)
	{
		base.OnUpgradeInstall(oldVersion, currentVersion);
		CheckDragonDashTutorial(oldVersion);
	}

	private void CheckDragonDashTutorial(string oldVersion)
	{
		// System.Version needs a parseable version string, and comparison is numeric per
		// component.
		bool didUpgradeFrom_1_2_0 = new Version(oldVersion) < new Version("1.3.0");
		if (didUpgradeFrom_1_2_0)
		{
			// Waits until the tutorial controller exists before resetting that tutorial.
			ActionUtils.CallWhenTrue(this, () => TutorialController.instance != null,
			() => TutorialController.instance.ResetTutorial(TutorialController.TutorialType.DragonDashAttack));
		}
	}

	protected override float GetGameLoadProgress()
	{
		return LevelGenerator.ObjectPreloadProgress;
	}
}
