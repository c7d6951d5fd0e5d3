/*
 * Tracks one mission step defined in JSON, a task whose completion is decided by an NCalc
 * expression that is re-evaluated when game statistics change, an item purchase succeeds or the
 * current menu changes. The constructor parses the data, builds the expression, finds which
 * statistic names it mentions, pushes their values in as parameters and evaluates once silently to
 * set the progress counters. After that, StatisticsManager, PurchaseManager and MenuPageManager
 * events lead into TryComplete, which marks the task complete, persists that through
 * SettingsManager and notifies the parent Mission. Progress counts, per-mission statistic totals
 * and the reward and skip flags are persisted under keys built from the task Id.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class MissionTask : IDisposable
{
	#region Constants
	/// <summary>
	/// Names of the custom functions an expression may call. EvaluateFunction answers them, and the
	/// constructor searches the raw expression text for them to decide which manager events to
	/// subscribe to.
	/// </summary>
	private const string FUNCTION_NAME_IS_TRIGGER_STATISTIC = "IsTriggerStatistic";
	private const string FUNCTION_NAME_IS_ITEM_PURCHASED = "IsItemPurchased";
	private const string FUNCTION_NAME_IS_CURRENT_MENU = "IsCurrentMenu";
	#endregion

	#region Private Properties
	/// <summary>
	/// Localized format string that DescriptionRemainder fills with the remaining event count.
	/// </summary>
	private string _descriptionRemainder;
	/// <summary>
	/// Null until first read, then cached from settings; _wasSkipped follows the same pattern.
	/// </summary>
	private bool? _hasPlayerBeenRewarded = null;
	private bool? _wasSkipped = null;
	private Mission _parent;
	/// <summary>
	/// int.MinValue means either never evaluated or a false single-action result;
	/// SpansMultipleGames treats any negative value as false.
	/// </summary>
	private int _eventsRemaining = int.MinValue;
	private int _eventsRequired = int.MinValue;
	/// <summary>
	/// Number of true evaluations for a counted task, persisted so progress survives restarts.
	/// </summary>
	private int _eventsOccured = 0;
	/// <summary>
	/// True only during the constructor's first evaluation, so that a true result at that point is
	/// not counted as a new event.
	/// </summary>
	private bool _isLoading = false;
	private NCalc.Expression _expression;
	/// <summary>
	/// Last global Total seen per statistic. Each read moves it forward, so
	/// GetBaselineStatisticIncrease returns only the growth since the previous read.
	/// </summary>
	private Dictionary<StatisticType, int> _baselineStatistics = new Dictionary<StatisticType, int>();
	/// <summary>
	/// Running per-mission totals, loaded from settings on first use and then kept in memory.
	/// </summary>
	private Dictionary<StatisticType, int> _missionTotalStatisticOccurances = new Dictionary<StatisticType, int>();
	/// <summary>
	/// Parameter names each statistic feeds in the expression, filled by SetTriggerStatistics.
	/// </summary>
	private Dictionary<StatisticType, StatisicStoreTypeInUse> _triggerStatistics;
	/// <summary>
	/// Maps quoted statistic names found in the expression to their enum values, for
	/// IsTriggerStatistic.
	/// </summary>
	private Dictionary<string, StatisticType> _triggerStatisticsStringNameLookupMap;
	/// <summary>
	/// Shared by every task and built once by BuildStatisticTypeDictionary.
	/// </summary>
	private static Dictionary<string, StatisticStoreAndTypePair> _statisticTypeStoreDictionary;
	/// <summary>
	/// Non-null only while an evaluation runs in response to specific statistics, so
	/// IsTriggerStatistic can tell which ones fired.
	/// </summary>
	private StatisticType[] _updatedStatistics;
	#endregion

	#region Constructor
	/// <summary>
	/// Builds the task from its JSON entry; index makes the Id unique within the parent mission.
	/// IsValid stays false unless one of the two success points is reached, and an expression with
	/// syntax errors throws FormatException out of the constructor.
	/// </summary>
	public MissionTask(Mission parent, int index, Hashtable jsonData)
	{
		IsValid = false;

		// key is reassigned inside each lookup call, so when a lookup throws it still holds the
		// name of the JSON field being read, which the catch logs.
		string key = null;
		string expressionText = null;

		_parent = parent;

		try
		{
			Hashtable details = jsonData.GetValueAsHashtable(key = "Details");
			Description = details.GetLocalizedSubItemValueAsString(key = "Description", LocalizationManager.instance.CurrentLanguage);
			_descriptionRemainder = LocalizationManager.instance.Get("MISSION_TASK_DESCRIPTION_TOGO");
			Id = string.Format("{0}_{1}", parent.Id, index);

			IsComplete = SettingsManager.GetInt(this.GetIsCompleteSettingKey(), 0) != 0;

			Hashtable config = jsonData.GetValueAsHashtable(key = "Config");
			_eventsRequired = Mathf.Max(0, config.GetValueAsInteger(key = "EventsRequired"));

			Achievement = config.GetValueAsEnum<AchievementType>(key = "Achievement");

			// Completed tasks stop here: no expression is built and no events are subscribed, so
			// they are valid but inert and _eventsRemaining stays int.MinValue.
			if (IsComplete)
			{
				IsValid = true;

				Log.Debug(this, "Succesfully loaded complete mission task {0} ('{1}')", Id, Description);

				return;
			}
			else
			{
				CanBeSkipped = (bool)config[key = "CanBeSkipped"];
				Icon = config.GetValueAsEnum<IconType>(key = "Icon");
				expressionText = (string)config[key = "Expression"];

				// Subscriptions depend on a plain substring search of the expression text, so only
				// tasks that mention these functions hear about purchases or menu changes.
				if (expressionText.Contains(FUNCTION_NAME_IS_ITEM_PURCHASED))
				{
					Log.Debug(this, "{0} is watching for item purchases", Id);
					PurchaseManager.OnTryPurchase += PurchaseManager_OnTryPurchase;
				}

				if (expressionText.Contains(FUNCTION_NAME_IS_CURRENT_MENU))
				{
					Log.Debug(this, "{0} is watching menus", Id);
					MenuPageManager.OnCurrentMenuChanged += MenuPageManager_OnCurrentMenuChanged;
				}
			}
		}
		catch (Exception exception)
		{
			if (key != null)
			{
				Log.Error(this, "Error parsing mission task json on key '{0}':\n{1}", key, exception);
			}
			else
			{
				Log.Error(this, "Error parsing mission task json: {0}", exception);
			}

			return;
		}

		// The handlers must be attached before the first Evaluate so the custom functions and
		// parameters resolve.
		_expression = new NCalc.Expression(expressionText);
		_expression.EvaluateFunction += this.Expression_EvaluateFunction;
		_expression.EvaluateParameter += this.Expression_EvaluateParameter;

		// Only counted tasks use the EventsOccured setting; single-action tasks start at 0.
		if (_eventsRequired > 0)
		{
			_eventsOccured = SettingsManager.GetInt(this.GetEventsOccuredSettingKey(), 0);
		}

		if (_expression.HasErrors())
		{
			throw new FormatException(string.Format("Error parsing mission task '{0}' expression: {1} ({2})", Id, _expression.Error, expressionText));
		}

		// Registers the statistics the expression names. _updatedStatistics then holds all of
		// them, so during the loading evaluation IsTriggerStatistic answers true for every quoted
		// statistic name.
		SetTriggerStatistics(expressionText, StatisticTypeStoreDictionary);
		_updatedStatistics = _triggerStatistics.Keys.ToArray();

		// Passing false writes current values into the expression parameters without evaluating or
		// completing.
		UpdateStatistics(_updatedStatistics, false);

		// This evaluation only sets _eventsRemaining and _eventsOccured. It never completes the
		// task, even when nothing remains.
		try
		{
			_isLoading = true;
			EvaluateExpression(_expression);
		}
		catch (Exception exception)
		{
			Log.Error(this, "Error parsing mission task '{0}' expression: {1}", Id, exception);

			return;
		}
		finally
		{
			// Reset in finally so that later evaluations count events and IsTriggerStatistic sees
			// only real updates, even if this evaluation threw.
			_isLoading = false;
			_updatedStatistics = null;
		}

		// Statistic events are subscribed only after loading succeeded; any early return above
		// leaves the task without them and with IsValid false.
		StatisticsManager.OnStatisticsUpdated += this.StatisticsManager_OnStatisticsUpdated;
		StatisticsManager.OnStatisticsReset += this.StatisticsManager_OnStatisticsReset;

		IsValid = true;

		Log.Debug(this, "Succesfully loaded incomplete mission task {0} ('{1}')", Id, Description);
	}
	#endregion

	#region Public Properties..

	public bool IsValid { get; private set; }
	public bool IsComplete { get; private set; }
	public string Id { get; private set; }
	/// <summary>
	/// With EventsRequired 0 the task completes on its first true evaluation instead of counting
	/// events.
	/// </summary>
	public bool IsSingleActionTask { get { return _eventsRequired == 0; } }
	public AchievementType Achievement { get; private set; }
	public IconType Icon { get; private set; }
	public bool CanBeSkipped { get; private set; }

	/// <summary>
	/// A completed task returns 1 and an incomplete single-action task returns 0; otherwise it is
	/// occurred over required, e.g. 3 of 10 gives 0.3.
	/// </summary>
	public float PercentComplete
	{
		get
		{
			if (IsComplete)
			{
				return 1;
			}

			return IsSingleActionTask ? 0 : (float)_eventsOccured / (float)_eventsRequired;
		}
	}

	public string Description { get; private set; }

	/// <summary>
	/// Formats _eventsRemaining with N0, e.g. 1250 becomes 1,250 under an English culture.
	/// </summary>
	public string DescriptionRemainder
	{
		get
		{
			return string.Format(_descriptionRemainder, _eventsRemaining.ToString("N0"));
		}
	}
	#endregion

	#region Private Global Event Handling..
	/// <summary>
	/// After a reset every statistic the task tracks is re-read and the expression re-evaluated.
	/// </summary>
	private void StatisticsManager_OnStatisticsReset()
	{
		UpdateStatistics(_triggerStatistics.Keys.ToArray(), true);
	}

	/// <summary>
	/// Dispose() here removes the handlers and the saved progress keys but keeps the completion
	/// flag.
	/// </summary>
	private void StatisticsManager_OnStatisticsUpdated(StatisticType[] updatedStatistics)
	{
		if (IsComplete)
		{
			Log.Warning(this, "Statistics updated on completed mission task {0} ({1})", Id, Description);

			this.Dispose();
		}
		else
		{
			UpdateStatistics(updatedStatistics, true);
		}
	}

	/// <summary>
	/// Matching is a case-insensitive substring search of the parsed expression text, so the task
	/// re-evaluates only when the purchased item's name appears in its expression.
	/// </summary>
	private void PurchaseManager_OnTryPurchase(object item, bool successful)
	{
		Log.Debug(this, "{0} detected {1} item purchase of {2}", Id, successful ? "successful" : "unsuccessful", item);

		if (successful == true && item is ItemType && _expression.ParsedExpression.ToString().IndexOf(item.ToString(), StringComparison.CurrentCultureIgnoreCase) > -1)
		{
			TryComplete();
		}
	}

	/// <summary>
	/// Every menu change re-evaluates; the expression's IsCurrentMenu call decides whether the new
	/// menu is the right one.
	/// </summary>
	private void MenuPageManager_OnCurrentMenuChanged(MenuPage menuPage, string name)
	{
		TryComplete();
	}
	#endregion

	/// <summary>
	/// Copies fresh statistic values into the expression parameters. Then, if evaluateExpression is
	/// true and at least one updated statistic is used by the expression, it tries to complete the
	/// task.
	/// </summary>
	private void UpdateStatistics(StatisticType[] updatedStatistics, bool evaluateExpression)
	{
		bool expressionUsesUpdatedStatistic = false;
		StatisicStoreTypeInUse sTypeInUse = null;
		foreach (StatisticType updatedStatistic in updatedStatistics)
		{
			// PlayTime is always tracked for TotalPlayTime. Its mission total is advanced and
			// persisted, but it is never written into the parameters and never causes an
			// evaluation by itself.
			if (updatedStatistic == StatisticType.PlayTime)
			{
				int missionTotalStat = GetMissionTotalStatistic(updatedStatistic);

				SettingsManager.SetInt(this.GetMissionTotalStatisticOccurancesSettingKey(updatedStatistic), missionTotalStat);
				continue;
			}

			// Statistics the expression does not mention are skipped.
			if (!_triggerStatistics.TryGetValue (updatedStatistic, out sTypeInUse))
				continue;
				
			expressionUsesUpdatedStatistic = true;

			// Each store kind is written under the exact name that appeared in the expression,
			// e.g. a statistic X used as XTotal gets its Total value under "XTotal".
			if (sTypeInUse.UsesCurrent)
				_expression.Parameters [sTypeInUse.StatisticKeyCurrent] = StatisticsManager.instance.GetStatistic (updatedStatistic, StatisticStoreType.Current);

			if (sTypeInUse.UsesTotal)
				_expression.Parameters [sTypeInUse.StatisticKeyTotal] = StatisticsManager.instance.GetStatistic (updatedStatistic, StatisticStoreType.Total);

			if (sTypeInUse.UsesMissionTotal)
			{
				// The mission total is persisted on every update so that progress made during this
				// mission survives a restart.
				int missionTotalStat = GetMissionTotalStatistic(updatedStatistic);

				SettingsManager.SetInt(this.GetMissionTotalStatisticOccurancesSettingKey(updatedStatistic), missionTotalStat);

				_expression.Parameters [sTypeInUse.StatisticKeyMissionTotal] = missionTotalStat;
					
			}
		}

		if (evaluateExpression && expressionUsesUpdatedStatistic)
		{
			// Set only for the duration of TryComplete so that IsTriggerStatistic can check which
			// statistics fired.
			_updatedStatistics = updatedStatistics;

			TryComplete();

			_updatedStatistics = null;
		}
	}

	// Can be called for silent completions, or skipped missions.
	public void TryComplete(bool skip = false)
	{
		// A task that is already complete returns at once. With skip true the expression is not
		// evaluated; otherwise completion needs EvaluateExpression to report that nothing remains.
		if (IsComplete)
		{
			return;
		}

		if (skip || EvaluateExpression(_expression))
		{
			IsComplete = true;
			// Snapshots the play time accumulated during this mission. Once IsComplete is true,
			// the TotalPlayTime getter returns this stored value instead of a live one.
			TotalPlayTime = GetMissionTotalStatistic(StatisticType.PlayTime);
			
			if (skip)
			{
				WasSkipped = true;
			}

			// With this setting saved, the next construction of the task takes the early completed
			// path.
			SettingsManager.SetInt(this.GetIsCompleteSettingKey(), 1);

			_parent.FireOnMissionTaskComplete(this);
		}
	}

	/// <summary>
	/// Evaluates the expression and turns the result into progress counters, returning true when no
	/// events remain. For counted tasks a bool result counts one event per true evaluation, while
	/// an int result is taken directly as the number of events remaining.
	/// </summary>
	private bool EvaluateExpression(NCalc.Expression expression)
	{
		object result = expression.Evaluate();
		Type resultType = result.GetType();

		// Starts at 0, so a result that is neither bool nor int counts as complete.
		_eventsRemaining = 0;

		Log.Debug(this, "Mission task {0} expression evaluated to: {1}", Id, result);

		if (resultType == typeof(bool))
		{
			if (_eventsRequired > 0)
			{
				// Example: with 5 required and 4 occurred, a true result outside loading gives 5
				// occurred and 0 remaining, so the method returns true.
				if ((bool)result && !_isLoading)
				{
					_eventsOccured++;

					SettingsManager.SetInt(this.GetEventsOccuredSettingKey(), _eventsOccured);
				}

				_eventsRemaining = Mathf.Max(0, _eventsRequired - _eventsOccured);
			}
			else
			{
				// A false single-action result sets the int.MinValue marker, which makes
				// SpansMultipleGames false.
				_eventsRemaining = ((bool)result) ? 0 : int.MinValue;
			}
		}

		if (resultType == typeof(int))
		{
			// Example: 10 required and a result of 3 give 3 remaining and 7 occurred; a negative
			// result counts as 0 remaining.
			_eventsRemaining = Mathf.Max(0, (int)result);
			_eventsOccured = Mathf.Max(0, _eventsRequired - _eventsRemaining);
		}

		Log.Debug(this, "{0}: Events remaining: {1}", Description, EventsRemaining);

		return _eventsRemaining == 0;
	}

	/// <summary>
	/// Removes the baseline and mission-total keys for every statistic this instance has read, plus
	/// the event counter. The completion, skip, reward and play-time keys are removed only when
	/// deleteIsCompleteSetting is true.
	/// </summary>
	private void ClearSavedPreferences(bool deleteIsCompleteSetting)
	{
		foreach(StatisticType baselineStat in _baselineStatistics.Keys)
		{
			SettingsManager.DeleteKey(this.GetMissionStatisticBaselineSettingKey(baselineStat));
			SettingsManager.DeleteKey(this.GetMissionTotalStatisticOccurancesSettingKey(baselineStat));
		}

		SettingsManager.DeleteKey(this.GetEventsOccuredSettingKey());

		if (deleteIsCompleteSetting)
		{
			SettingsManager.DeleteKey(this.GetWasSkippedSettingKey());
			SettingsManager.DeleteKey(this.GetIsCompleteSettingKey());
			SettingsManager.DeleteKey(this.GetHasPlayerBeenRewardedSettingKey());
			SettingsManager.DeleteKey(this.GetTotalPlayTimeSettingKey());
		}
	}

	/// <summary>
	/// Returns this mission's running total for a statistic: the persisted total on first use, plus
	/// the growth of the global Total since the previous read. Each call advances the baseline, so
	/// two calls in a row add the growth once. Example: with 20 saved, no saved baseline and a
	/// Total of 500, the first call returns 20; if the Total later reads 530, the next call returns
	/// 50.
	/// </summary>
	private int GetMissionTotalStatistic(StatisticType statisticType)
	{
		int missionTotalStat = 0;

		// Add mission baseline increases: e.g. the player might play a segment or two of another mission
		// which would add to their PlayTime total stat, even though it's not supposed to be tracked for this mission.
		int missionBaselineToCurrentIncrease = GetBaselineStatisticIncrease(statisticType);

		if (!_missionTotalStatisticOccurances.TryGetValue(statisticType, out missionTotalStat))
		{
			missionTotalStat = SettingsManager.GetInt(this.GetMissionTotalStatisticOccurancesSettingKey(statisticType), 0);
			missionTotalStat += missionBaselineToCurrentIncrease;

			_missionTotalStatisticOccurances.Add(statisticType, missionTotalStat);
		}
		else
		{
			missionTotalStat += missionBaselineToCurrentIncrease;

			_missionTotalStatisticOccurances[statisticType] = missionTotalStat;
		}

		return missionTotalStat;
	}

	/// <summary>
	/// Returns how much the global Total grew since this task last read it, never negative. On the
	/// first read it compares against a saved baseline, or against the current value when none is
	/// saved, which gives 0.
	/// </summary>
	private int GetBaselineStatisticIncrease(StatisticType statisticType)
	{
		int currentStat = StatisticsManager.instance.GetStatistic(statisticType, StatisticStoreType.Total);
		int baselineStat = 0;

		if (!_baselineStatistics.TryGetValue(statisticType, out baselineStat))
		{
			string baselineStatSettingsKey = this.GetMissionStatisticBaselineSettingKey(statisticType);
			baselineStat = SettingsManager.GetInt(baselineStatSettingsKey, currentStat);

			// A saved baseline equal to the current value adds nothing, so its key is deleted.
			if (currentStat == baselineStat)
			{
				SettingsManager.DeleteKey(baselineStatSettingsKey);
			}
		}

		// Stored even when the Total went down, so later growth is measured from the lower value.
		_baselineStatistics[statisticType] = currentStat;

		return Mathf.Max(0, currentStat - baselineStat);
	}

	/// <summary>
	/// Scans the expression text for every name built by BuildStatisticTypeDictionary and records
	/// which store kinds each statistic uses. One statistic can gain several names, e.g. both
	/// XCurrent and XTotal. Matching is by substring of the raw text.
	/// </summary>
	private void SetTriggerStatistics(string expression, Dictionary<string, StatisticStoreAndTypePair> statisticTypeStoreDictionary)
	{
		_triggerStatistics = new Dictionary<StatisticType, MissionTask.StatisicStoreTypeInUse>();
		_triggerStatisticsStringNameLookupMap = new Dictionary<string, StatisticType>();

		// -- PlayTime
		_triggerStatistics.Add (StatisticType.PlayTime, new StatisicStoreTypeInUse (null, null, "PlayTimeMissionTotal" ));

		// PlayTime is always registered, so it is part of the constructor's initial update list
		// and of resets, which keeps TotalPlayTime current.
		foreach (KeyValuePair<string, StatisticStoreAndTypePair> keyValuePair in statisticTypeStoreDictionary) 
		{
			if (keyValuePair.Value.StatisticStoreType == StatisticStoreType.Current 
				&& expression.Contains(keyValuePair.Key)) 
			{
				Log.Debug (this, "Found Expression Variable: {0}, with value: {1}", keyValuePair.Key, StatisticsManager.instance.GetStatistic (keyValuePair.Value.StatisticType, StatisticStoreType.Current));

				// Merges into an existing entry because Dictionary.Add throws on a duplicate key.
				if(_triggerStatistics.ContainsKey(keyValuePair.Value.StatisticType))
				{
					_triggerStatistics[keyValuePair.Value.StatisticType].SetCurrent (keyValuePair.Key);
				}
				else
				{
					_triggerStatistics.Add (keyValuePair.Value.StatisticType, new StatisicStoreTypeInUse (keyValuePair.Key, null, null));
				}
			}

			if (keyValuePair.Value.StatisticStoreType == StatisticStoreType.Total 
				&& expression.Contains(keyValuePair.Key)) 
			{
				Log.Debug (this, "Found Expression Variable: {0}, with value: {1}", keyValuePair.Key, StatisticsManager.instance.GetStatistic (keyValuePair.Value.StatisticType, StatisticStoreType.Total));

				if(_triggerStatistics.ContainsKey(keyValuePair.Value.StatisticType))
				{
					_triggerStatistics[keyValuePair.Value.StatisticType].SetTotal (keyValuePair.Key);
				}
				else
				{
					_triggerStatistics.Add (keyValuePair.Value.StatisticType, new StatisicStoreTypeInUse (null, keyValuePair.Key, null));
				}
			}

			if (keyValuePair.Value.StatisticStoreType == StatisticStoreType.MissionTotal 
				&& expression.Contains(keyValuePair.Key)) 
			{
				// Logging this value calls GetMissionTotalStatistic, which also advances the
				// baseline and caches the total.
				Log.Debug (this, "Found Expression Variable: {0}, with value: {1}", keyValuePair.Key, GetMissionTotalStatistic(keyValuePair.Value.StatisticType));

				if(_triggerStatistics.ContainsKey(keyValuePair.Value.StatisticType))
				{
					_triggerStatistics[keyValuePair.Value.StatisticType].SetMissionTotal (keyValuePair.Key);
				}
				else
				{
					_triggerStatistics.Add (keyValuePair.Value.StatisticType, new StatisicStoreTypeInUse (null, null, keyValuePair.Key));
				}
			}
		}

		string statisticTypeName = null;
		// A statistic name in single quotes, as passed to IsTriggerStatistic, registers the
		// statistic with no parameter names. Its updates still count as used and so trigger
		// evaluation.
		foreach(StatisticType statType in Enum.GetValues(typeof(StatisticType))) 
		{
			statisticTypeName = statType.ToString ();
			if (expression.Contains (string.Format("'{0}'", statisticTypeName)))
			{
				if(!_triggerStatistics.ContainsKey(statType))
					_triggerStatistics.Add (statType, new StatisicStoreTypeInUse (null, null, null));
				
				_triggerStatisticsStringNameLookupMap.Add (statisticTypeName, statType);
			}
		}
		
	}

	public int EventsRemaining
	{
		get { return _eventsRemaining; }
	}

	// Determines if the task is for viewing again in the next game, after leaving the game, etc.
	public bool SpansMultipleGames
	{
		get
		{
			// Negative only for int.MinValue, meaning a single-action task whose last result was
			// false, or a task never evaluated, such as one loaded as already complete.
			return _eventsRemaining >= 0;
		}
	}

	/// <summary>
	/// Keys combine the task Id with the statistic's numeric enum value, so they follow the enum
	/// value rather than its name.
	/// </summary>
	private string GetMissionStatisticBaselineSettingKey(StatisticType statisticType)
	{
		return string.Format("{0}_Baseline_{1}", this.Id, ((int)statisticType).ToString());
	}

	private string GetMissionTotalStatisticOccurancesSettingKey(StatisticType statisticType)
	{
		return string.Format("{0}_MTOccured_{1}", this.Id, ((int)statisticType).ToString());
	}

	private string GetEventsOccuredSettingKey()
	{
		return string.Format("{0}_EventsOccured", this.Id);
	}

	private string GetIsCompleteSettingKey()
	{
		return string.Format("{0}_IsComplete", this.Id);
	}

	private string GetHasPlayerBeenRewardedSettingKey()
	{
		return string.Format("{0}_Rewarded", this.Id);
	}

	private string GetWasSkippedSettingKey()
	{
		return string.Format("{0}_WasSkipped", this.Id);
	}

	private string GetTotalPlayTimeSettingKey()
	{
		return string.Format("{0}_TotalPlayTime", this.Id);
	}

	// Rewards are distributed seperately to completion, as they're deferred until the
	// player views the completed mission, not when it's completed. Experience, coins and
	// equipment is given when the player has started the mission as the initial payment,
	// but only once they're paid the rest of the "bounty" once they do the mission is it
	// marked as "rewarded".
	public bool HasPlayerBeenRewarded
	{
		get
		{
			// Read from settings once; any nonzero value counts as true.
			if (!_hasPlayerBeenRewarded.HasValue)
			{
				_hasPlayerBeenRewarded = SettingsManager.GetInt(this.GetHasPlayerBeenRewardedSettingKey(), 0) == 0 ? false : true;
			}

			return _hasPlayerBeenRewarded.Value;
		}

		set
		{
			// The setter updates the cache and writes 1 or 0.
			_hasPlayerBeenRewarded = value;
			SettingsManager.SetInt(this.GetHasPlayerBeenRewardedSettingKey(), value == false ? 0 : 1);
		}
	}

	public bool WasSkipped
	{
		get
		{
			// Same lazy pattern; TryComplete sets it to true for skipped tasks.
			if (!_wasSkipped.HasValue)
			{
				_wasSkipped = SettingsManager.GetInt(this.GetWasSkippedSettingKey(), 0) == 0 ? false : true;
			}

			return _wasSkipped.Value;
		}

		set
		{
			_wasSkipped = value;
			SettingsManager.SetInt(this.GetWasSkippedSettingKey(), value == false ? 0 : 1);
		}
	}

	public int TotalPlayTime
	{
		get
		{
			// Completed tasks report the snapshot stored by TryComplete. Incomplete ones compute
			// the live mission total, which also advances the PlayTime baseline.
			if (IsComplete)
			{
				return SettingsManager.GetInt(this.GetTotalPlayTimeSettingKey(), 0);
			}

			return GetMissionTotalStatistic(StatisticType.PlayTime);
		}

		private set
		{
			// Only writes the setting, without changing any cached total.
			SettingsManager.SetInt(this.GetTotalPlayTimeSettingKey(), value);
		}
	}

	private void Expression_EvaluateFunction(string functionName, NCalc.FunctionArgs functionArgs)
	{
		// A null result leaves functionArgs.Result unset, so NCalc handles the name as it would
		// without this handler.
		object result = this.EvaluateFunction(functionName, functionArgs);
		if (result != null)
		{
			functionArgs.Result = result;
		}
	}

	private object EvaluateFunction(string functionName, NCalc.FunctionArgs functionArgs)
	{
		// Arguments are evaluated before use. IsItemPurchased takes an optional second argument as
		// an upgrade level, which must evaluate to an int for the cast.
		if(functionName == FUNCTION_NAME_IS_TRIGGER_STATISTIC)
		{
			return IsTriggerStatistic(functionArgs.Parameters[0].Evaluate().ToString (), _updatedStatistics);
		}
		if (functionName == FUNCTION_NAME_IS_ITEM_PURCHASED)
		{
			if (functionArgs.Parameters.Length == 2)
			{
				return IsItemPurchased(functionArgs.Parameters[0].Evaluate().ToString(), (int)functionArgs.Parameters[1].Evaluate());
			}

			return IsItemPurchased(functionArgs.Parameters[0].Evaluate().ToString());
		}
		if (functionName == FUNCTION_NAME_IS_CURRENT_MENU)
		{
			return IsCurrentMenu(functionArgs.Parameters[0].Evaluate().ToString());
		}

		return null;
	}

	private void Expression_EvaluateParameter(string parameterName, NCalc.ParameterArgs parameterArgs)
	{
		// Same rule as for functions: a null result leaves the name unresolved by this handler.
		object result = this.EvaluateParameter(parameterName, parameterArgs);
		if (result != null)
		{
			parameterArgs.Result = result;
		}
	}

	private object EvaluateParameter(string parameterName, NCalc.ParameterArgs parameterArgs)
	{
		if (parameterName == "EventsRequired")
		{
			return _eventsRequired;
		}

		if (parameterName == "EventsRemaining")
		{
			return _eventsRemaining;
		}

		// Can always be evaluated, even if there's no game in progress.
		if (parameterName == "CoinsSpawnedThisSequence")
		{
			return ObstaclePlacementManager.CoinsSpawnedThisSequence;
		}

		if (parameterName == "CoinsPickedUpThisSequence")
		{
			return ObstaclePlacementManager.CoinsPickedUpThisSequence;
		}

		if (parameterName == "PlayerHitPoints")
		{
			return PlayerController.instance == null ? 0 : PlayerController.instance.HitPoints;
		}

		// With no player instance, every remaining name, including unknown ones, evaluates to
		// false. With a player, unknown names fall through to null.
		if (PlayerController.instance == null)
		{
			return false;
		}

		if (parameterName == "IsPlayerJumping")
		{
			return PlayerController.instance.IsJumping;
		}

		if (parameterName == "IsPlayerJumpingDouble")
		{
			return PlayerController.instance.IsJumpingDouble;
		}

		if (parameterName == "IsPlayerGrounded")
		{
			return PlayerController.instance.IsGrounded;
		}

		if (parameterName == "IsPlayerAttacking")
		{
			// Read from a static member rather than the instance, but still reached only when a
			// player exists.
			return PlayerController.SwordAttackCollider.IsAttacking;
		}

		if (parameterName == "IsPlayerAttackingDragonDash")
		{
			return PlayerController.instance.IsAttackingDragonDash;
		}

		if (parameterName == "IsPlayerAttackingSwordSwing")
		{
			return PlayerController.instance.IsAttackingSwordSwing;
		}

		if (parameterName == "IsPlayerAttackingHammerChop")
		{
			return PlayerController.instance.IsAttackingHammerChop;
		}

		if (parameterName == "IsPlayerAttackingUppercut")
		{
			return PlayerController.instance.IsAttackingUppercut;
		}

		if (parameterName == "IsPlayerAttacking360Chop")
		{
			return PlayerController.instance.IsAttacking360Chop;
		}

		if (parameterName == "IsPlayerAttacking360Uppercut")
		{
			return PlayerController.instance.IsAttacking360Uppercut;
		}

		return null;
	}

	private bool IsItemPurchased(string itemTypeName)
	{
		ItemType itemType = ItemType.None;

		// A name that does not parse to an ItemType gives false.
		if (itemTypeName.TryParse<ItemType>(out itemType))
		{
			return PurchaseManager.instance.GetIsPurchased(itemType);
		}

		return false;
	}

	private bool IsItemPurchased(string itemTypeName, int upgradeLevel)
	{
		ItemType itemType = ItemType.None;

		if (itemTypeName.TryParse<ItemType>(out itemType))
		{
			return PurchaseManager.instance.GetIsPurchased(itemType, upgradeLevel);
		}

		return false;
	}

	private bool IsCurrentMenu(string menuName)
	{
		// Exact, case-sensitive comparison with the current menu name.
		return MenuPageManager.CurrentMenuName == menuName;
	}

	private bool IsTriggerStatistic(string statisticTypeName, StatisticType[] updatedStatistics)
	{
		// True only while updates are being processed, or during the constructor's loading
		// evaluation. The name must be a quoted name found by SetTriggerStatistics, and its
		// statistic must be among the updated ones.
		if (updatedStatistics == null)
			return false;

		StatisticType statType = StatisticType.None;

		if (_triggerStatisticsStringNameLookupMap.TryGetValue(statisticTypeName, out statType) 
			&& updatedStatistics.Contains (statType)) 
		{
			return true;
		}

		return false;
	}

	private static Dictionary<string, StatisticStoreAndTypePair> StatisticTypeStoreDictionary
	{
		get
		{
			// Built lazily on the first task construction and shared by all tasks afterwards.
			if (_statisticTypeStoreDictionary == null)
			{
				_statisticTypeStoreDictionary = BuildStatisticTypeDictionary();
			}

			return _statisticTypeStoreDictionary;
		}
	}


	private static Dictionary<string, StatisticStoreAndTypePair> BuildStatisticTypeDictionary()
	{
		// Three entries per StatisticType: its name plus "Current", "Total" or "MissionTotal",
		// each mapped to the statistic and store kind.
		Dictionary<string, StatisticStoreAndTypePair> statStoreTypes = new Dictionary<string, StatisticStoreAndTypePair>();

		foreach(StatisticType statType in Enum.GetValues(typeof(StatisticType))) 
		{
			statStoreTypes.Add (statType.ToString() + "Current", new StatisticStoreAndTypePair(statType, StatisticStoreType.Current));
			statStoreTypes.Add (statType.ToString() + "Total", new StatisticStoreAndTypePair(statType, StatisticStoreType.Total));
			statStoreTypes.Add (statType.ToString() + "MissionTotal", new StatisticStoreAndTypePair(statType, StatisticStoreType.MissionTotal));
		}

		return statStoreTypes;
	}

	public void Dispose()
	{
		// This form keeps the completion, skip, reward and play-time settings.
		Dispose(false);
	}

	public void Dispose(bool deleteIsCompleteSetting)
	{
		// Saved progress is cleared only for completed tasks; an incomplete task keeps it so a
		// later load can resume.
		if (IsComplete)
		{
			ClearSavedPreferences(deleteIsCompleteSetting);
		}

		_parent = null;

		// Removing a handler that was never added has no effect, so all four are removed
		// unconditionally.
		StatisticsManager.OnStatisticsUpdated -= this.StatisticsManager_OnStatisticsUpdated;
		StatisticsManager.OnStatisticsReset -= this.StatisticsManager_OnStatisticsReset;
		PurchaseManager.OnTryPurchase -= this.PurchaseManager_OnTryPurchase;
		MenuPageManager.OnCurrentMenuChanged -= this.MenuPageManager_OnCurrentMenuChanged;
	}

	/// <summary>
	/// Holds the expression parameter names under which one statistic's Current, Total and
	/// mission-total values are supplied; a null name means that store kind is unused.
	/// </summary>
	private class StatisicStoreTypeInUse 
	{
		private string _statisticKeyCurrent;
		private string _statisticKeyTotal;
		private string _statisticKeyMissionTotal;

		public StatisicStoreTypeInUse(string statisticKeyCurrent, string statisticKeyTotal, string statisticKeyMissionTotal) 
		{
			_statisticKeyCurrent = statisticKeyCurrent;
			_statisticKeyTotal = statisticKeyTotal;
			_statisticKeyMissionTotal = statisticKeyMissionTotal;
		}

		public void SetCurrent(string statisticKey)
		{
			_statisticKeyCurrent = statisticKey;
		}
		public void SetTotal(string statisticKey)
		{
			_statisticKeyTotal = statisticKey;
		}
		public void SetMissionTotal(string statisticKey)
		{
			_statisticKeyMissionTotal = statisticKey;
		}

		public bool UsesCurrent 
		{
			get { return this.StatisticKeyCurrent != null; }
		}
		public string StatisticKeyCurrent
		{
			get { return _statisticKeyCurrent; }
		}
		public bool UsesTotal 
		{
			get { return this.StatisticKeyTotal != null; }
		}
		public string StatisticKeyTotal
		{
			get { return _statisticKeyTotal; }
		}
		public bool UsesMissionTotal 
		{
			get { return this.StatisticKeyMissionTotal != null; }
		}
		public string StatisticKeyMissionTotal
		{
			get { return _statisticKeyMissionTotal; }
		}

		public override string ToString ()
		{
			return string.Format ("[StatisicStoreTypeInUse: UsesCurrent={0}, StatisticKeyCurrent={1}, UsesTotal={2}, StatisticKeyTotal={3}, UsesMissionTotal={4}, StatisticKeyMissionTotal={5}]", UsesCurrent, StatisticKeyCurrent, UsesTotal, StatisticKeyTotal, UsesMissionTotal, StatisticKeyMissionTotal);
		}	
	}
}
