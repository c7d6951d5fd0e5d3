/*
 * Builds a mission from JSON: details, level config, rewards and tasks, each task constructed with
 * this mission and its index. A parse error is logged with the key being read and leaves the
 * mission invalid. Otherwise the mission is valid only when the task count equals
 * MissionManager.MISSION_TASK_MIN_MAX and every task is valid. Tasks report completion through
 * FireOnMissionTaskComplete, which refreshes IsComplete, sends analytics and raises the static
 * events. Whether the reward was given is stored in settings per mission Id and cached after first
 * access.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using ZensaLor;
using UnityEngine;

public class Mission : IDisposable
{
	public static Action<MissionTask> OnMissionTaskComplete;

	public static Action<Mission> OnMissionComplete;

	private string _missionSettingUpdateId;

	/// <summary>
	/// Null until HasPlayerBeenRewarded is first read or written; after that it mirrors the stored
	/// setting.
	/// </summary>
	private bool? _hasPlayerBeenRewarded;

	public bool IsLocalMission => true;

	public bool IsValid { get; private set; }

	public bool IsComplete { get; private set; }

	public string Id { get; private set; }

	public string Name { get; private set; }

	public int TaskSkipCost { get; private set; }

	public LevelTileArea StartArea { get; private set; }

	public float StartDifficulty { get; private set; }

	public bool ResequenceTilesOnPlayerDeath { get; private set; }

	public int AreaLength { get; private set; }

	public int RequiredPlayerLevel { get; private set; }

	public IList<ItemType> RequiredPlayerSkills { get; private set; }

	public IList<EnemyType> AllowedEnemyTypes { get; private set; }

	public IList<LevelTileArea> AllowedLevelTileAreas { get; private set; }

	public IList<MissionTask> Tasks { get; private set; }

	public bool HasRewardItem => RewardItem != ItemType.None;

	public ItemType RewardItem { get; private set; }

	public int RewardItemLevel { get; private set; }

	public bool HasRewardCurrency => RewardCurrencyAmount > 0;

	public int RewardCurrencyAmount { get; private set; }

	public CurrencyType RewardCurrencyType { get; private set; }

	public MissionTag MissionTags { get; private set; }

	public ItemType[] ItemTypeTags { get; private set; }

	public bool HasAnIncompleteVisitStoreTask { get; private set; }

	public ItemType VisitStoreTaskItemType { get; private set; }

	public bool HasAnIncompleteSkipTaskTask { get; private set; }

	/// <summary>
	/// The first read loads the setting, where any nonzero value means rewarded. Writes update both
	/// the cache and the setting, stored as 1 or 0.
	/// </summary>
	public bool HasPlayerBeenRewarded
	{
		get
		{
			if (!_hasPlayerBeenRewarded.HasValue)
			{
				_hasPlayerBeenRewarded = SettingsManager.GetInt(GetHasPlayerBeenRewardedSettingKey()) != 0;
			}
			return _hasPlayerBeenRewarded.Value;
		}
		set
		{
			_hasPlayerBeenRewarded = value;
			SettingsManager.SetInt(GetHasPlayerBeenRewardedSettingKey(), value ? 1 : 0);
		}
	}

	/// <summary>
	/// Takes the largest task play time rather than the sum: tasks of 30, 120 and 90 seconds give
	/// 120. With no tasks it returns 0.
	/// </summary>
	public int TotalPlayTime
	{
		get
		{
			int totalPlayTime = 0;
			for (int i = 0; i < Tasks.Count; i++)
			{
				MissionTask missionTask = Tasks[i];
				totalPlayTime = Mathf.Max(totalPlayTime, missionTask.TotalPlayTime);
			}
			return totalPlayTime;
		}
	}

	public Mission(TextAsset textAsset)
		: this(textAsset.text)
	{
	}

	/// <summary>
	/// IsValid and IsComplete start false and are only set after parsing and the task-count check
	/// both pass.
	/// </summary>
	public Mission(string jsonText)
	{
		IsValid = false;
		IsComplete = false;
		// Each read assigns its key name here first, so the catch block can report which key
		// failed.
		string key = null;
		// flag is raised by any invalid task and flag2 by any incomplete task; they become IsValid
		// and IsComplete at the end.
		bool flag = false;
		bool flag2 = false;
		_missionSettingUpdateId = SettingsManager.SettingUpdateId;
		try
		{
			Hashtable hashtable = MiniJsonExtensions.hashtableFromJson(jsonText);
			Hashtable valueAsHashtable = hashtable.GetValueAsHashtable(key = "Details", true);
			Id = (string)valueAsHashtable[key = "Id"];
			Name = valueAsHashtable.GetLocalizedSubItemValueAsString(key = "Name", SingletonMonoBehaviour<LocalizationManager>.instance.CurrentLanguage);
			Hashtable valueAsHashtable2 = hashtable.GetValueAsHashtable(key = "Config", true);
			// Negative costs are raised to 0.
			TaskSkipCost = Mathf.Max(0, valueAsHashtable2.GetValueAsInteger(key = "TaskSkipCost"));
			StartArea = valueAsHashtable2.GetValueAsEnum(key = "StartArea", LevelTileArea.None);
			// Given as a percentage: 45 becomes 0.45, and 150 is clamped to 1.
			StartDifficulty = Mathf.Clamp01(valueAsHashtable2.GetValueAsFloat(key = "StartDifficulty") / 100f);
			// Direct unboxing, so a missing or non-boolean value throws and is logged under this
			// key.
			ResequenceTilesOnPlayerDeath = (bool)valueAsHashtable2[key = "ResequenceTilesOnPlayerDeath"];
			AreaLength = valueAsHashtable2.GetValueAsInteger(key = "AreaLength");
			RequiredPlayerLevel = valueAsHashtable2.GetValueAsInteger(key = "RequiredPlayerLevel");
			RequiredPlayerSkills = valueAsHashtable2.GetValueAsEnumArray<ItemType>(key = "RequiredPlayerSkills", true).ToList().AsReadOnly();
			AllowedEnemyTypes = valueAsHashtable2.GetValueAsEnumArray<EnemyType>(key = "AllowedEnemyTypes", true).ToList().AsReadOnly();
			AllowedLevelTileAreas = valueAsHashtable2.GetValueAsEnumArray<LevelTileArea>(key = "AllowedLevelTileAreas", true).ToList().AsReadOnly();
			MissionTags = valueAsHashtable2.GetValueAsIntEnumFlags<MissionTag>(key = "MissionTags", false);
			ItemTypeTags = valueAsHashtable2.GetValueAsEnumArray<ItemType>(key = "ItemTypeTags", false);
			// Empty text means no item reward. Text that does not parse, or that names
			// ItemType.None, aborts the whole mission.
			string rewardItemText = (string)valueAsHashtable2[key = "RewardItem"];
			if (!string.IsNullOrEmpty(rewardItemText))
			{
				RewardItem rewardItem = new RewardItem(rewardItemText);
				if (!rewardItem.IsValid || rewardItem.ItemType == ItemType.None)
				{
					throw new FormatException($"Invalid RewardItem {rewardItemText}");
				}
				RewardItem = rewardItem.ItemType;
				RewardItemLevel = rewardItem.ItemLevel;
			}
			else
			{
				RewardItem = ItemType.None;
				RewardItemLevel = 0;
			}
			// When present, the text must parse as a currency reward, or the mission is rejected.
			string rewardCurrencyText = (string)valueAsHashtable2[key = "RewardCurrency"];
			if (!string.IsNullOrEmpty(rewardCurrencyText))
			{
				RewardItem rewardCurrency = new RewardItem(rewardCurrencyText);
				if (!rewardCurrency.IsValid || !rewardCurrency.IsCurrency)
				{
					throw new FormatException($"Invalid reward currency {rewardCurrencyText}");
				}
				RewardCurrencyType = rewardCurrency.CurrencyType;
				RewardCurrencyAmount = rewardCurrency.Quantity;
			}
			else
			{
				RewardCurrencyAmount = 0;
			}
			// A mission with neither reward kind is rejected.
			if (!HasRewardItem && !HasRewardCurrency)
			{
				throw new FormatException("A mission must have a RewardItem and/or a RewardCurrency value");
			}
			// If the list is empty, reading Tasks[0] below throws and is logged under the key
			// "Tasks".
			ArrayList arrayList = (ArrayList)hashtable[key = "Tasks"];
			List<MissionTask> list = new List<MissionTask>(arrayList.Count);
			for (int i = 0; i < arrayList.Count; i++)
			{
				list.Add(new MissionTask(this, i, (Hashtable)arrayList[i]));
				if (!list[i].IsValid)
				{
					flag = true;
				}
				if (!list[i].IsComplete)
				{
					flag2 = true;
				}
			}
			Tasks = list.AsReadOnly();
			// Only the first task's state decides the store and skip hints.
			if (!Tasks[0].IsComplete)
			{
				// Priority is the VisitStore tag, then the SkipTask tag, then the first item tag
				// costing more than 1. If none match, both hints stay false.
				if (MissionTags.Contains(MissionTag.VisitStore))
				{
					HasAnIncompleteVisitStoreTask = true;
					VisitStoreTaskItemType = ItemType.None;
				}
				else if (MissionTags.Contains(MissionTag.SkipTask))
				{
					HasAnIncompleteSkipTaskTask = true;
				}
				else
				{
					ItemType[] itemTypeTags = ItemTypeTags;
					foreach (ItemType itemType in itemTypeTags.Where((ItemType item) => item.GetCost() > 1))
					{
						HasAnIncompleteVisitStoreTask = true;
						VisitStoreTaskItemType = itemType;
						break;
					}
				}
			}
			else
			{
				VisitStoreTaskItemType = ItemType.None;
				HasAnIncompleteVisitStoreTask = false;
				HasAnIncompleteSkipTaskTask = false;
			}
		}
		catch (Exception ex)
		{
			if (key != null)
			{
				Log.Error(this, "Error parsing mission json on key '{0}':\n{1}", key, ex);
			}
			else
			{
				Log.Error(this, "Error parsing mission json: {0}", ex);
			}
			return;
		}
		// Runs after the try block, so a wrong count leaves the mission invalid even when every
		// task parsed.
		if (Tasks.Count != MissionManager.MISSION_TASK_MIN_MAX)
		{
			Log.Error(this, "Mission failed to load due to having {0} tasks instead of {1}", Tasks.Count, MissionManager.MISSION_TASK_MIN_MAX);
		}
		else
		{
			IsValid = !flag;
			IsComplete = !flag2;
			if (IsValid)
			{
				Log.Debug(this, "Succesfully loaded {0} mission {1} with {2} tasks", IsComplete ? "complete" : "incomplete", Name, Tasks.Count);
			}
			else
			{
				Log.Error(this, "Mission {0} failed to load due to invalid tasks", Name);
			}
		}
	}

	/// <summary>
	/// IsComplete is recomputed from all tasks before the given task is checked. A call for an
	/// incomplete task still updates it, then returns without logging or events.
	/// </summary>
	public void FireOnMissionTaskComplete(MissionTask missionTask)
	{
		IsComplete = Tasks.Where((MissionTask task) => !task.IsComplete).FirstOrDefault() == null;
		if (!missionTask.IsComplete)
		{
			return;
		}
		// Once the first task is done, the store and skip hints no longer apply.
		if (Tasks[0].IsComplete)
		{
			HasAnIncompleteSkipTaskTask = false;
			HasAnIncompleteVisitStoreTask = false;
			VisitStoreTaskItemType = ItemType.None;
		}
		Log.Debug(this, "Mission task '{0}' ({1}) completed in {2} seconds", missionTask.Id, missionTask.Description, missionTask.TotalPlayTime);
		LogMissionTaskComplete(missionTask);
		ActionUtils.TryCall(OnMissionTaskComplete, missionTask);
		// The mission event follows the task event, so task listeners run first on the final task.
		if (IsComplete)
		{
			Log.Debug(this, "Mission '{0}' completed in {1} seconds", Name, TotalPlayTime);
			LogMissionComplete(this);
			ActionUtils.TryCall(OnMissionComplete, this);
		}
	}

	/// <summary>
	/// For example, Id "m01" gives the key "m01_Rewarded".
	/// </summary>
	private string GetHasPlayerBeenRewardedSettingKey()
	{
		return $"{Id}_Rewarded";
	}

	public override string ToString()
	{
		return $"[Mission: IsValid={IsValid}, Id={Id}, Name={Name}, TaskSkipCost={TaskSkipCost}, StartArea={StartArea}, StartDifficulty={StartDifficulty}, ResequenceTilesOnPlayerDeath={ResequenceTilesOnPlayerDeath}, AreaLength={AreaLength}, RequiredPlayerLevel={RequiredPlayerLevel}, RequiredPlayerSkills={RequiredPlayerSkills.ToStringEx()}, AllowedEnemyTypes={AllowedEnemyTypes.ToStringEx()}, AllowedLevelTileAreas={AllowedLevelTileAreas.ToStringEx()}, RewardItem={RewardItem}, RewardCurrencyType={RewardCurrencyType}, RewardCurrencyAmount={RewardCurrencyAmount}, MissionTags=[{MissionTags}]]";
	}

	/// <summary>
	/// True when any task is complete but its reward has not yet been given.
	/// </summary>
	public bool HasUnrewardedTasks
	{
		get
		{
			MissionTask unrewardedTask = Tasks.Where((MissionTask task) => task.IsComplete && !task.HasPlayerBeenRewarded).FirstOrDefault();
			return unrewardedTask != null;
		}
	}

	/// <summary>
	/// Each task is told whether the whole mission was both completed and rewarded.
	/// </summary>
	public void Dispose()
	{
		for (int i = 0; i < Tasks.Count; i++)
		{
			MissionTask missionTask = Tasks[i];
			missionTask.Dispose(IsComplete && HasPlayerBeenRewarded);
		}
	}

	/// <summary>
	/// Coins earned add the lifetime total, coins picked up in the current store, 2 per current
	/// kill, and the mission reward if it is still unpaid. For example, 500 + 40 + 10 kills × 2 +
	/// 100 gives 660. Gems follow the same rule without the kill bonus.
	/// </summary>
	private void LogMissionComplete(Mission mission)
	{
		string name = $"Mission Complete: {mission.Id}";
		Dictionary<string, object> dictionary = new Dictionary<string, object>();
		dictionary.Add("TotalPlayTime", SingletonMonoBehaviour<StatisticsManager>.instance.GetStatistic(StatisticType.PlayTime));
		dictionary.Add("MissionPlayTime", mission.TotalPlayTime);
		dictionary.Add("TotalKills", SingletonMonoBehaviour<StatisticsManager>.instance.GetStatistic(StatisticType.EnemyKilled));
		dictionary.Add("HighestKills", SingletonMonoBehaviour<StatisticsManager>.instance.GetStatistic(StatisticType.EnemyKilledHighest));
		int statistic = SingletonMonoBehaviour<StatisticsManager>.instance.GetStatistic(StatisticType.CurrencyCoinsEarned);
		int statistic2 = SingletonMonoBehaviour<StatisticsManager>.instance.GetStatistic(StatisticType.CurrencyGemsEarned);
		statistic += SingletonMonoBehaviour<StatisticsManager>.instance.GetStatistic(StatisticType.PickedUpCoin, StatisticStoreType.Current);
		statistic2 += SingletonMonoBehaviour<StatisticsManager>.instance.GetStatistic(StatisticType.PickedUpGem, StatisticStoreType.Current);
		statistic += SingletonMonoBehaviour<StatisticsManager>.instance.GetStatistic(StatisticType.EnemyKilled, StatisticStoreType.Current) * 2;
		if (!mission.HasPlayerBeenRewarded && mission.HasRewardCurrency)
		{
			if (mission.RewardCurrencyType == CurrencyType.Coins)
			{
				statistic += mission.RewardCurrencyAmount;
			}
			else if (mission.RewardCurrencyType == CurrencyType.Gems)
			{
				statistic2 += mission.RewardCurrencyAmount;
			}
		}
		dictionary.Add("TotalCurrencyCoinsEarned", statistic);
		dictionary.Add("TotalCurrencyCoinsSpent", SingletonMonoBehaviour<StatisticsManager>.instance.GetStatistic(StatisticType.CurrencyCoinsSpent));
		dictionary.Add("TotalCurrencyGemsEarned", statistic2);
		dictionary.Add("TotalCurrencyGemsSpent", SingletonMonoBehaviour<StatisticsManager>.instance.GetStatistic(StatisticType.CurrencyGemsSpent));
		AnalyticsManager.LogEvent(name, dictionary);
	}

	/// <summary>
	/// Sends one analytics event per completed task, including whether it was skipped.
	/// </summary>
	private void LogMissionTaskComplete(MissionTask missionTask)
	{
		string name = $"Mission Task Complete: {missionTask.Id}";
		Dictionary<string, object> dictionary = new Dictionary<string, object>();
		dictionary.Add("TotalPlayTime", SingletonMonoBehaviour<StatisticsManager>.instance.GetStatistic(StatisticType.PlayTime));
		dictionary.Add("TaskPlayTime", missionTask.TotalPlayTime);
		dictionary.Add("TotalKills", SingletonMonoBehaviour<StatisticsManager>.instance.GetStatistic(StatisticType.EnemyKilled));
		dictionary.Add("HighestKills", SingletonMonoBehaviour<StatisticsManager>.instance.GetStatistic(StatisticType.EnemyKilledHighest));
		dictionary.Add("WasSkipped", missionTask.WasSkipped);
		AnalyticsManager.LogEvent(name, dictionary);
	}
}
