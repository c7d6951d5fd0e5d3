/*
 * Keeps one active mission loaded, chooses it by game mode, and answers level-generation queries
 * from it, with defaults when none applies. The mission index lives in settings. Index -1 marks
 * the arcade mission, while a separate endless index remembers the last non-arcade one so that
 * switching modes can return to it. Mission JSON comes from MissionMap, which prefers a settings
 * override over the bundled file, and each load attempt rebuilds the allowed tile-area lists.
 * Mission and task completion events grant rewards, unlock achievements and show notifications,
 * and a settings update re-grants missed rewards and reloads an overridden mission.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ZensaLor;

public class MissionManager : SingletonMonoBehaviour<MissionManager> {
  public static int MISSION_TASK_MIN_MAX = 3;
  /// <summary>
  /// Sentinel index for the arcade mission; it is stored in the current index like any other value
  /// and checked wherever a real position in the mission sequence is expected.
  /// </summary>
  public static int ARCADE_MISSION_INDEX_ID = -1;

  public MissionMap _missionMap;

  /// <summary>
  /// Empty read-only defaults returned by the filter properties when no unrewarded mission is
  /// active; an empty enemy list means every enemy type is allowed.
  /// </summary>
  private IList<ItemType> _requiredPlayerSkillsDefault = new List<ItemType>().AsReadOnly();
  private IList<EnemyType> _allowedEnemyTypes = new List<EnemyType>().AsReadOnly();
  /// <summary>
  /// _allowedMissionLevelTileAreas holds every enum area that passes the purchase filter;
  /// _allowedLevelTileAreas holds the current mission's own areas after the same filter, or shares
  /// the first list when the mission names none. Both stay empty until the first rebuild.
  /// </summary>
  private IList<LevelTileArea> _allowedLevelTileAreas = new List<LevelTileArea>().AsReadOnly();
  private IList<LevelTileArea> _allowedMissionLevelTileAreas = new List<LevelTileArea>().AsReadOnly();

  #region General mission properties

  public Mission CurrentMission { get; private set; }

  public int PlayerLevel {
    get { return SettingsManager.GetInt("PLAYER_LEVEL", 1); }
    set { SettingsManager.SetInt("PLAYER_LEVEL", value); }
  }

  public string PlayerLevelName {
    get {
      // Level 3 looks up PLAYER_LEVEL_NAME_3; when the lookup returns the key unchanged, treated
      // here as no entry, the PLAYER_LEVEL_NAME_MAX text is used, so levels past the last named
      // one share that name.
      string key = "PLAYER_LEVEL_NAME_" + PlayerLevel;
      string text = LocalizationManager.instance.Get(key);

      if (key == text) text = LocalizationManager.instance.Get("PLAYER_LEVEL_NAME_MAX");

      return text;
    }
  }

  private int CurrentMissionIndex {
    get { return SettingsManager.GetInt("MISSION_CURRENT_INDEX", 0); }

    // Writing -1 leaves the endless index as it was, so a player on mission 4 who enters arcade
    // still has 4 saved to return to; any other value is copied to the endless index too.
    set {
      SettingsManager.SetInt("MISSION_CURRENT_INDEX", value);

      if (value != ARCADE_MISSION_INDEX_ID) CurrentMissionIndexEndless = value;
    }
  }

  private int CurrentMissionIndexEndless {
    get { return SettingsManager.GetInt("MISSION_CURRENT_INDEX_ENDLESS", 0); }
    set { SettingsManager.SetInt("MISSION_CURRENT_INDEX_ENDLESS", value); }
  }

  #endregion

  #region Unity callbacks

  /// <summary>
  /// Subscribing in Awake lets a level purchase rebuild the tile-area lists even before Start has
  /// run.
  /// </summary>
  protected override void Awake() {
    base.Awake();

    PurchaseManager.OnTryPurchase += PurchaseManager_OnTryPurchase;
  }

  private void Start() {
    // Reward data must be rebuilt first, because the catch-up grant below indexes MissionRewards
    // for every index below the current one.
    _missionMap.RebuildMissionRewardData();
    RewardPreviouslyUnrewardedMissionRewardItems(CurrentMissionIndex);
    // Arcade mode loads the -1 mission; since the setter ignores -1 for the endless index, the
    // saved endless position survives.
    if (MatchSetup.GameMode == ItemType.GameModeArcade) {
      TryLoadMission(ARCADE_MISSION_INDEX_ID, _missionMap);
    }
    else {
      TryLoadMission(CurrentMissionIndex, _missionMap);
    }

    Mission.OnMissionComplete += Mission_OnMissionComplete;
    Mission.OnMissionTaskComplete += Mission_OnMissionTaskComplete;

    SettingsUpdateManager.OnSettingsUpdated += SettingsUpdateManager_OnSettingsUpdated;
  }

  #endregion

  #region Public interface

  /// <summary>
  /// Disposes the active mission and loads mission 0; setting the index to 0 also resets the
  /// endless index through the setter.
  /// </summary>
  public void Reset() {
    CurrentMission.Dispose();

    CurrentMissionIndex = 0;

    TryLoadMission(CurrentMissionIndex, _missionMap);
  }

  #endregion

  #region Private

  /// <summary>
  /// Reward data is rebuilt because an override in settings can change a mission's rewards, and
  /// rewards for missions already passed are then granted if missing.
  /// </summary>
  private void SettingsUpdateManager_OnSettingsUpdated() {
    _missionMap.RebuildMissionRewardData();
    RewardPreviouslyUnrewardedMissionRewardItems(CurrentMissionIndex);

    // if we have loaded a mission, and it has an equivalent update
    // setting, assume it is out of date and reload the mission
    if (CurrentMission != null && SettingsManager.HasKey(GetMissionUpdateSettingKey(CurrentMissionIndex))) {
      Log.Debug(this, "Settings updated and current mission {0} has an update, reloading now...", CurrentMission.Id);
      TryLoadMission(CurrentMissionIndex, _missionMap);
    }
  }

  /// <summary>
  /// Grants any reward item of a mission before the given index that the player does not own yet,
  /// e.g. at index 3 it checks entries 0, 1 and 2. Arcade (-1) is skipped since it has no place in
  /// that sequence, and currency rewards are not revisited.
  /// </summary>
  private void RewardPreviouslyUnrewardedMissionRewardItems(int currentMissionIndex) {
    if (currentMissionIndex == ARCADE_MISSION_INDEX_ID) return;
    for (int i = 0; i < currentMissionIndex; ++i) {
      if (_missionMap.MissionRewards[i].HasRewardItem && !PurchaseManager.instance.GetIsPurchased(_missionMap.MissionRewards[i].RewardItem)) {
        Log.Warning(this, "Found previously unrewarded item {0} for mission at index {1}, rewarding now", _missionMap.MissionRewards[i].RewardItem, i);
        PurchaseManager.instance.SetIsPurchased(_missionMap.MissionRewards[i].RewardItem);
      }
    }
  }

  /// <summary>
  /// Only a successful purchase of a Level-category item changes which tile areas pass the purchase
  /// filter, so only that case rebuilds the lists.
  /// </summary>
  private void PurchaseManager_OnTryPurchase(object item, bool succesful) {
    if (succesful && item is ItemType && ((ItemType)item).GetCategory() == ItemTypeCategory.Level) {
      RebuildAllowedLevelTileAreaLists();
    }
  }

  /// <summary>
  /// HasPlayerBeenRewarded makes a repeat completion of the same mission grant nothing. The item is
  /// granted only when not already owned, currency is added on the first completion, and the flag
  /// is set last.
  /// </summary>
  private void Mission_OnMissionComplete(Mission mission) {
    if (mission.HasPlayerBeenRewarded) return;
    if (mission.HasRewardItem && !PurchaseManager.instance.GetIsPurchased(mission.RewardItem)) PurchaseManager.instance.SetIsPurchased(mission.RewardItem);
    if (mission.HasRewardCurrency) PurchaseManager.instance.IncrementCurrencyBalance(mission.RewardCurrencyType, mission.RewardCurrencyAmount, CurrencyBalanceChangeReason.CurrencyEarned);
    mission.HasPlayerBeenRewarded = true;
  }

  /// <summary>
  /// Unlocks the task's achievement when an achievement manager exists, then shows a completion
  /// notification for every task except one that was skipped while the Mission menu page is open.
  /// </summary>
  private void Mission_OnMissionTaskComplete(MissionTask missionTask) {
    if (AchievementManager.instance != null && missionTask.Achievement != AchievementType.None) {
      AchievementManager.instance.UnlockAchievement(missionTask.Achievement);
    }

    // there are certain tasks, that we immediately flag as complete and do not want to
    // ever show a notification message popup for it completing (as should be implied)
    if (!missionTask.WasSkipped || MenuPageManager.CurrentMenuName != "Mission") {
      MenuPageNotificationWindow.ShowNotificationMessage(
        LocalizationManager.instance.Get("NOTIFICATION_TILE_MISSION_COMPLETE"),
        missionTask.Description,
        missionTask.Icon);
    }
  }

  /// <summary>
  /// Uses the settings override when present and falls back to the bundled file if the override
  /// parses as invalid. Only a valid mission replaces the current one, disposing the old one and
  /// saving the index; on failure the previous mission and index stay. The tile-area lists are
  /// rebuilt in every case.
  /// </summary>
  private void TryLoadMission(int index, MissionMap missionMap) {
    string json = null;
    bool isSylatroMissionUpdate = false;
    if (!_missionMap.HasMissions) {
      Log.Error(this, "Unable to load mission {0}, no missions exist...", index);
    }
    else if (_missionMap.TryGetMissionJson(index, false, out json, out isSylatroMissionUpdate)) {
      if (isSylatroMissionUpdate) Log.Debug(this, "Loading mission index {0} from settings...", index);
      else Log.Debug(this, "Loading mission index {0} from file...", index);

      Mission mission = new Mission(json);

      if (isSylatroMissionUpdate && !mission.IsValid) {
        Log.Error(this, "Unable to load mission at index {0} from settings it is invalid! Falling back to file...", index);
        // forceLocal skips the settings override, so this reads the bundled arcade or numbered
        // file for the same index.
        _missionMap.TryGetMissionJson(index, true, out json, out isSylatroMissionUpdate);
        mission = new Mission(json);
      }

      if (mission.IsValid) {
        // The old mission is disposed only once a valid replacement exists.
        if (CurrentMission != null) CurrentMission.Dispose();

        CurrentMissionIndex = index;
        CurrentMission = mission;
      }
      else {
        Log.Error(this, "Unable to load mission at index {0} it is invalid!", index);
      }
    }
    else {
      Log.Warning(this, "Unable to load mission for index {0}, none exists...", index);
    }

    RebuildAllowedLevelTileAreaLists();
  }

  private string GetMissionUpdateSettingKey(int index) {
    // Index 0 gives MISSION_HCM_001, index 11 gives MISSION_HCM_012, and arcade gives
    // MISSION_HCM_ARCADE; MissionMap builds the same keys to find overrides.
    return index == ARCADE_MISSION_INDEX_ID ? "MISSION_HCM_ARCADE" : string.Format("MISSION_HCM_{0:000}", index + 1);
  }

  private void RebuildAllowedLevelTileAreaLists() {
    // The system list starts from every LevelTileArea value, so it reflects purchases and game
    // mode but no mission.
    _allowedMissionLevelTileAreas = GetFilteredAllowedLevelTileAreaList((LevelTileArea[])Enum.GetValues(typeof(LevelTileArea))).AsReadOnly();

    // A mission that lists no areas uses the system list as is.
    if (CurrentMission != null && CurrentMission.IsValid && CurrentMission.AllowedLevelTileAreas.Count > 0) {
      IList<LevelTileArea> list = GetFilteredAllowedLevelTileAreaList(CurrentMission.AllowedLevelTileAreas);
      _allowedLevelTileAreas = list;
    }
    else {
      _allowedLevelTileAreas = _allowedMissionLevelTileAreas;
    }

    // Logging is limited to debug builds on the foreground thread.
    if (CoroutineManager.IsInForegroundThread && UnityEngine.Debug.isDebugBuild) {
      Log.Debug(this, "Allowed system level tile areas: {0}", _allowedMissionLevelTileAreas.ToStringEx(false));
      Log.Debug(this, "Allowed mission level tile areas: {0}", _allowedLevelTileAreas.ToStringEx(false));
    }
  }

  /// <summary>
  /// Drops None, keeps any purchased area, and in arcade mode also keeps every unpurchased area
  /// except Secret and Tutorial, so arcade still allows Secret or Tutorial once purchased.
  /// </summary>
  private List<LevelTileArea> GetFilteredAllowedLevelTileAreaList(IEnumerable<LevelTileArea> source) {
    return source
      .Where(item => item != LevelTileArea.None && (item.GetIsPurchased() || (MatchSetup.GameMode == ItemType.GameModeArcade && item != LevelTileArea.Secret && item != LevelTileArea.Tutorial)))
      .ToList();
  }

  /// <summary>
  /// First advances past a non-arcade mission that is complete and rewarded. Then in arcade mode it
  /// saves the endless index and loads -1; in endless mode with arcade loaded it reloads the saved
  /// endless index, e.g. back to 4 after an arcade run started from mission 4.
  /// </summary>
  public void EnsureCorrectGameModeMissionLoaded() {
    if (CurrentMission != null && CurrentMission.IsComplete && CurrentMission.HasPlayerBeenRewarded && CurrentMissionIndex != ARCADE_MISSION_INDEX_ID) TryLoadNextMission();
    if (MatchSetup.GameMode == ItemType.GameModeArcade && CurrentMissionIndex != ARCADE_MISSION_INDEX_ID) {
      CurrentMissionIndexEndless = CurrentMissionIndex;
      TryLoadMission(ARCADE_MISSION_INDEX_ID, _missionMap);
    }
    else if (MatchSetup.GameMode == ItemType.GameModeEndless && CurrentMissionIndex == ARCADE_MISSION_INDEX_ID) {
      TryLoadMission(CurrentMissionIndexEndless, _missionMap);
    }
  }

  /// <summary>
  /// If index + 1 has no mission, a warning is logged and the current mission stays.
  /// </summary>
  public void TryLoadNextMission() {
    TryLoadMission(CurrentMissionIndex + 1, _missionMap);
  }

  /// <summary>
  /// Returns the first reward entry at or after the current index with an item the player does not
  /// own. At index 2, with entry 2 paying only currency and entry 3 an unowned item, it returns
  /// entry 3. Returns null in arcade or when none is left.
  /// </summary>
  public MissionRewardData GetNextMissionRewardItem() {
    if (CurrentMissionIndex == ARCADE_MISSION_INDEX_ID) return null;
    foreach (MissionRewardData missionRewardData in _missionMap.MissionRewards) {
      if (missionRewardData.MissionIndex < CurrentMissionIndex) continue;
      if (!missionRewardData.HasRewardItem) continue;
      if (PurchaseManager.instance.GetIsPurchased(missionRewardData.RewardItem)) continue;
      return missionRewardData;
    }

    return null;
  }

  #endregion

  #region Filter methods


  /// <summary>
  /// True while a mission is loaded and its reward is not yet granted; the properties below use the
  /// mission's values only then and otherwise fall back to defaults such as Castle, difficulty 0
  /// and area length 32.
  /// </summary>
  private bool HasValidIncompleteMission {
    get { return CurrentMission != null && !CurrentMission.HasPlayerBeenRewarded; }
  }

  public LevelTileArea StartArea {
    get { return HasValidIncompleteMission ? CurrentMission.StartArea : LevelTileArea.Castle; }
  }

  public float StartDifficulty {
    get { return HasValidIncompleteMission ? CurrentMission.StartDifficulty : 0; }
  }

  public bool ResequenceTilesOnPlayerDeath {
    get { return HasValidIncompleteMission ? CurrentMission.ResequenceTilesOnPlayerDeath : false; }
  }

  public int AreaLength {
    get { return HasValidIncompleteMission ? CurrentMission.AreaLength : 32; }
  }

  public int RequiredPlayerLevel {
    get { return HasValidIncompleteMission ? CurrentMission.RequiredPlayerLevel : 0; }
  }

  public IList<ItemType> RequiredPlayerSkills {
    get { return HasValidIncompleteMission ? CurrentMission.RequiredPlayerSkills : _requiredPlayerSkillsDefault; }
  }

  public IList<EnemyType> AllowedEnemyTypes {
    get { return HasValidIncompleteMission ? CurrentMission.AllowedEnemyTypes : _allowedEnemyTypes; }
  }

  /// <summary>
  /// An empty list, which is the case with no unrewarded mission loaded, allows every enemy type.
  /// </summary>
  public bool IsAllowedEnemyType(EnemyType enemyType) {
    return AllowedEnemyTypes.Count == 0 || AllowedEnemyTypes.Contains(enemyType);
  }

  /// <summary>
  /// Returns the system-wide filtered list while an unrewarded mission is active, and the
  /// mission-specific list otherwise.
  /// </summary>
  public IList<LevelTileArea> AllowedLevelTileAreas {
    get { return (HasValidIncompleteMission ? _allowedMissionLevelTileAreas : _allowedLevelTileAreas); }
  }

  /// <summary>
  /// Unlike the filter properties above, these read from any loaded mission, rewarded or not, and
  /// return empty or None values only when nothing is loaded.
  /// </summary>
  public MissionTag MissionTags {
    get { return CurrentMission != null ? CurrentMission.MissionTags : MissionTag.None; }
  }

  public ItemType[] ItemTypeTags {
    get { return CurrentMission != null ? CurrentMission.ItemTypeTags : new ItemType[0]; }
  }

  public bool HasAnIncompleteVisitStoreTask {
    get { return CurrentMission != null ? CurrentMission.HasAnIncompleteVisitStoreTask : false; }
  }

  public bool HasAnIncompleteSkipTaskTask {
    get { return CurrentMission != null ? CurrentMission.HasAnIncompleteSkipTaskTask : false; }
  }

  public ItemType VisitStoreTaskItemType {
    get { return CurrentMission != null ? CurrentMission.VisitStoreTaskItemType : ItemType.None; }
  }

  #endregion
}
