/*
 * Supplies mission JSON by index, from the bundled text assets or from a settings override, and
 * caches reward data for the numbered missions. TryGetMissionJson is the single lookup:
 * MissionManager calls it to load missions, and BuildMissionRewardDataArray calls it for indexes
 * 0, 1, 2 and so on until one has no JSON. MissionRewards stays null until
 * RebuildMissionRewardData has run. In editor debug builds it can also check every mission file
 * for validity and duplicate Ids.
 */
using UnityEngine;
using System.Collections.Generic;
using ZensaLor;

/// <summary>
/// Start also runs in edit mode, where ValidateAllNow only warns because it needs play mode.
/// </summary>
[ExecuteInEditMode]
public class MissionMap : MonoBehaviour {
  public bool _autoValidate = true;
  public TextAsset[] _missions;
  public TextAsset _missionArcade;
  public bool _rebuildMissionRewardData;
  public bool _sort;
  public bool _validateAllNow;

  private MissionRewardData[] _missionRewardDataArray;

  #region Unity callbacks

  private void Start() {
    if (_autoValidate && UnityEngine.Debug.isDebugBuild && Application.isEditor) ValidateAllNow();
  }

  #endregion

  #region Public interface

  /// <summary>
  /// Lookup order is a non-empty settings override unless forceLocal is set, then the arcade asset
  /// for -1, then _missions[index]. With five files, index 4 returns file text and index 5 returns
  /// false unless an override exists under MISSION_HCM_006.
  /// </summary>
  public bool TryGetMissionJson(int index, bool forceLocal, out string missionJson, out bool isSylatroMissionUpdate) {
    var settingsKey = GetMissionUpdateSettingKey(index);
    var settingsJson = SettingsManager.GetString(settingsKey, null);
    var hasSylatroUpdate = !string.IsNullOrEmpty(settingsJson) && !forceLocal;

    if (hasSylatroUpdate) {
      isSylatroMissionUpdate = true;
      missionJson = settingsJson;

      return true;
    }

    if (index == MissionManager.ARCADE_MISSION_INDEX_ID) {
      isSylatroMissionUpdate = false;
      missionJson = _missionArcade.text;
      return true;
    }

    if (index + 1 <= _missions.Length) {
      isSylatroMissionUpdate = false;
      missionJson = _missions[index].text;

      return true;
    }

    isSylatroMissionUpdate = false;
    missionJson = null;
    return false;
  }

  public void RebuildMissionRewardData() {
    Stopwatch stopwatch = ZensaLor.Stopwatch.StartNew();
    _missionRewardDataArray = BuildMissionRewardDataArray();
    Log.Debug(this, "Took {0} seconds to rebuild mission reward data...", stopwatch.GetElapsedTime(TimeType.RealTime));
  }

  #endregion

  #region Private

  /// <summary>
  /// Builds each file plus the arcade asset as a Mission and logs an error naming both files when
  /// two valid missions share an Id. Invalid files are reported in the log and on screen, and each
  /// mission and its tasks are disposed afterwards.
  /// </summary>
  private void ValidateAllNow() {
    if (!Application.isPlaying) {
      Log.Warning(this, "You must be in play mode to validate missions!");
      return;
    }

    var dict = new Dictionary<string, string>();

    var missionsList = new List<TextAsset>(_missions);
    missionsList.Add(_missionArcade);

    foreach (var mission in missionsList) {
      var m = new Mission(mission);

      if (m.IsValid) {
        if (dict.ContainsKey(m.Id)) Log.Error(this, "Mission file '{0}' uses the Id of '{1}', but it is already used by the file '{2}'", mission.name, m.Id, dict[m.Id]);
        else dict.Add(m.Id, mission.name);
      }
      else {
        Log.Error(this, "Mission file {0} is invalid", mission.name);
        MenuPageNotificationWindow.ShowNotificationMessage("ERROR", string.Format("Failed to load json for '{0}'", mission.name), IconType.Error);
      }

      foreach (MissionTask task in m.Tasks) task.Dispose(true);

      m.Dispose();
    }
  }

  /// <summary>
  /// Because overrides are checked first, an override for the index after the last file extends the
  /// array past _missions; the arcade mission is never included, as the loop starts at 0.
  /// </summary>
  private MissionRewardData[] BuildMissionRewardDataArray() {
    List<MissionRewardData> rewardList = new List<MissionRewardData>();

    int i = 0;
    string json = null;
    bool ignore = false;

    while (TryGetMissionJson(i, false, out json, out ignore)) {
      rewardList.Add(new MissionRewardData(json, i));
      i++;
    }

    Log.Debug(this, "Rebuilt mission reward data for {0} missions", rewardList.Count);

    return rewardList.ToArray();
  }

  private string GetMissionUpdateSettingKey(int index) {
    return index == MissionManager.ARCADE_MISSION_INDEX_ID ? "MISSION_HCM_ARCADE" : string.Format("MISSION_HCM_{0:000}", index + 1);
  }

  #endregion

  #region Public interface

  /// <summary>
  /// Counts only bundled numbered files, not overrides or the arcade asset.
  /// </summary>
  public bool HasMissions {
    get { return _missions.Length > 0; }
  }

  public MissionRewardData[] MissionRewards {
    get { return _missionRewardDataArray; }
  }

  #endregion
}
