using System;

public static class LoggableClassTypes
{
	public static bool CanLogForClass(Type classType)
	{
		if (classType.FullName == "SwipeInput") { return false; }
		if (classType.FullName == "ComboInput") { return false; }
		if (classType.FullName == "ObstacleEnemy") { return false; }
		if (classType.FullName == "SwordAttackCollider") { return false; }
		if (classType.FullName == "SwordAttack") { return false; }
		if (classType.FullName == "SwordAnimator") { return false; }
		if (classType.FullName == "PlayerController") { return false; }
		if (classType.FullName == "FootstepAudioPlayer") { return false; }
		if (classType.FullName == "TapInput") { return false; }
		if (classType.FullName == "AttackHit") { return false; }
		if (classType.FullName == "SettingsManager") { return false; }
		if (classType.FullName == "SettingsUpdateManager") { return false; }
		if (classType.FullName == "SylatroMultiLevelGameObjectManager") { return false; }
		if (classType.FullName == "AdvertisingManager") { return false; }
		if (classType.FullName == "PurchaseManager") { return false; }
		if (classType.FullName == "LevelTileFilterStandard") { return false; }
		if (classType.FullName == "LevelTileFilterQuickPlay") { return false; }
		if (classType.FullName == "LevelTileFilterTutorial") { return false; }
		if (classType.FullName == "LevelTileFilter") { return false; }
		if (classType.FullName == "LevelGenerator") { return false; }
		if (classType.FullName == "TutorialController") { return false; }
		if (classType.FullName == "AnimatorStateEventSender") { return false; }
		if (classType.FullName == "CameraFollow") { return false; }
		if (classType.FullName == "ObstaclePlacementManager") { return false; }
		if (classType.FullName == "ObstaclePickup") { return false; }
		if (classType.FullName == "ObstaclePickupCoin") { return false; }
		if (classType.FullName == "UnityEngine.CharacterController") { return false; }
		if (classType.FullName == "UnityEngine.CapsuleCollider") { return false; }
		if (classType.FullName == "StatisticsManager") { return false; }
		if (classType.FullName == "AnalyticsManager") { return false; }
		if (classType.FullName == "MissionManager") { return false; }
		if (classType.FullName == "Mission") { return false; }
		if (classType.FullName == "MissionMap") { return false; }
		if (classType.FullName == "MissionRewardData") { return false; }
		if (classType.FullName == "MissionTask") { return false; }
		if (classType.FullName == "MenuPageButtonEx") { return false; }
		if (classType.FullName == "RendererBakeReferenceStore") { return false; }
		if (classType.FullName == "ItemTypeDataStore") { return false; }
		if (classType.FullName == "ItemTypeData") { return false; }
		if (classType.FullName == "StoreProductTestBench") { return false; }
		if (classType.FullName == "ProductStoreHandlerTestBench") { return false; }
		if (classType.FullName == "ScoreManager") { return false; }
		if (classType.FullName == "ZombitsuScoreManager") { return false; }
		if (classType.FullName == "ScoreHandlerParse") { return false; }
		if (classType.FullName == "ParseManager") { return false; }
		if (classType.FullName == "LocalizationManager") { return false; }
		if (classType.FullName == "JoinMailingListManager") { return false; }
		if (classType.FullName == "AtlasReferenceMap") { return false; }
		if (classType.FullName == "MenuPageManager") { return false; }
		if (classType.FullName == "MenuPageManager+MenuPageReference") { return false; }
		if (classType.FullName == "VitalityManager") { return false; }
		if (classType.FullName == "PerformanceManager") { return false; }
		return true;
	}
}
