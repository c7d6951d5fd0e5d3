/*
 * Filters logging by class: a fixed set of types returns false and every other type returns true.
 */
using System;

public static class LoggableClassTypes
{
	/// <summary>
	/// The checks compare exact Type identity, so a subclass of a listed type still returns true
	/// unless it is listed itself. A null argument matches nothing and also returns true.
	/// </summary>
	public static bool CanLogForClass(Type classType)
	{
		// The checks are independent and their order does not matter. The first match returns
		// false.
		if (classType == typeof(SwipeInput)) { return false; }
		if (classType == typeof(ComboInput)) { return false; }
		if (classType == typeof(ObstacleEnemy)) { return false; }
		if (classType == typeof(SwordAttackCollider)) { return false; }
		if (classType == typeof(SwordAttack)) { return false; }
		if (classType == typeof(SwordAnimator)) { return false; }
		if (classType == typeof(PlayerController)) { return false; }
		if (classType == typeof(FootstepAudioPlayer)) { return false; }
		if (classType == typeof(TapInput)) { return false; }
		if (classType == typeof(AttackHit)) { return false; }
		if (classType == typeof(SettingsManager)) { return false; }
		if (classType == typeof(SettingsUpdateManager)) { return false; }
		if (classType == typeof(SylatroMultiLevelGameObjectManager)) { return false; }
		if (classType == typeof(AdvertisingManager)) { return false; }
		if (classType == typeof(PurchaseManager)) { return false; }
		if (classType == typeof(LevelTileFilterStandard)) { return false; }
		if (classType == typeof(LevelTileFilterQuickPlay)) { return false; }
		if (classType == typeof(LevelTileFilterTutorial)) { return false; }
		// The LevelTileFilter base type and its three variants are each listed separately, because
		// of the exact-type comparison.
		if (classType == typeof(LevelTileFilter)) { return false; }
		if (classType == typeof(LevelGenerator)) { return false; }
		if (classType == typeof(TutorialController)) { return false; }
		if (classType == typeof(AnimatorStateEventSender)) { return false; }
		if (classType == typeof(CameraFollow)) { return false; }
		if (classType == typeof(ObstaclePlacementManager)) { return false; }
		if (classType == typeof(ObstaclePickup)) { return false; }
		if (classType == typeof(ObstaclePickupCoin)) { return false; }
		// Unity engine component types can be excluded the same way as game classes.
		if (classType == typeof(UnityEngine.CharacterController)) { return false; }
		if (classType == typeof(UnityEngine.CapsuleCollider)) { return false; }
		if (classType == typeof(StatisticsManager)) { return false; }
		if (classType == typeof(AnalyticsManager)) { return false; }
		if (classType == typeof(MissionManager)) { return false; }
		if (classType == typeof(Mission)) { return false; }
		if (classType == typeof(MissionMap)) { return false; }
		if (classType == typeof(MissionRewardData)) { return false; }
		if (classType == typeof(MissionTask)) { return false; }
		if (classType == typeof(MenuPageButtonEx)) { return false; }
		if (classType == typeof(RendererBakeReferenceStore)) { return false; }
		if (classType == typeof(ItemTypeDataStore)) { return false; }
		if (classType == typeof(ItemTypeData)) { return false; }
		if (classType == typeof(StoreProductTestBench)) { return false; }
		if (classType == typeof(ProductStoreHandlerTestBench)) { return false; }
		if (classType == typeof(ScoreManager)) { return false; }
		if (classType == typeof(ZombitsuScoreManager)) { return false; }
		if (classType == typeof(ScoreHandlerParse)) { return false; }
		if (classType == typeof(ParseManager)) { return false; }
		if (classType == typeof(LocalizationManager)) { return false; }
		if (classType == typeof(JoinMailingListManager)) { return false; }
		if (classType == typeof(AtlasReferenceMap)) { return false; }
		if (classType == typeof(MenuPageManager)) { return false; }
		// A nested type is a distinct Type from its enclosing class, so it needs its own entry.
		if (classType == typeof(MenuPageManager.MenuPageReference)) { return false; }
		if (classType == typeof(VitalityManager)) { return false; }
		if (classType == typeof(PerformanceManager)) { return false; }
		// Any type not matched above may log.
		return true;
	}
}
