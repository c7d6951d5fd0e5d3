/*
 * Implements the score handler on top of the local StatisticsManager instead of an online service.
 * Authentication always succeeds on the next frame, and stored highs are read from the
 * highest-kill and highest-point statistics. Leaderboard features report as unsupported. Saving
 * never writes a statistic itself: a score above the stored high is announced through
 * OnScoreHighestOutOfSync so a subscriber can update it.
 */
using ZensaLor;
using System;
using System.Collections.Generic;

public class ScoreHandlerStatisticsManager : IScoreHandler
{
	/// <summary>
	/// Raised with the mapped statistic and the new value when a saved score beats the stored
	/// highest.
	/// </summary>
	public static Action<StatisticType, int> OnScoreHighestOutOfSync;

	public ScoringSystem ScoringSystem { get { return ScoringSystem.CloudPrefs; } }
	public bool ShouldLoadHandler { get { return true; } }

	public void Setup()
	{
	}

	public void Teardown()
	{
	}

	public void AuthenticatePlayer(bool silent, Action playerAuthenticatedCallback, Action<string> playerNotAuthenticatedCallback)
	{
		// silent is ignored, and the failure callback is never called; success is reported on the
		// next frame rather than inside this call.
		ActionUtils.CallNextFrame(this, () =>
		{
			ActionUtils.TryCall(playerAuthenticatedCallback);
		});
	}

	public bool IsAvailable { get { return true; } }
	public bool CanShowLeaderboard { get { return false; } }
	public bool SupportsRankFriends { get { return false; } }
	public bool IsPlayerAuthenticated { get { return true; } }
	public string PlayerId { get { return string.Empty; } }
	public string PlayerName { get { return string.Empty; } }
	public bool SupportsScoreRanks { get { return false; } }

	public void LoadHighScores(ScoreType[] scoreTypes, Action<List<Score>, Dictionary<ScoreType, string>> loadHighScoresCompleteCallback)
	{
		var highScores = new List<Score>();
		// Reading waits until the StatisticsManager singleton exists. The requested scoreTypes are
		// ignored: the list always holds ZombieKills then Points, and the dictionary argument is
		// null.
		ActionUtils.CallWhenTrue(this, () => SingletonMonoBehaviour<StatisticsManager>.instance != null, () =>
		{
			highScores.Add(new Score(ScoreType.ZombieKills, SingletonMonoBehaviour<StatisticsManager>.instance.GetStatistic(StatisticType.EnemyKilledHighest, StatisticStoreType.Total)));
			highScores.Add(new Score(ScoreType.Points, SingletonMonoBehaviour<StatisticsManager>.instance.GetStatistic(StatisticType.PointsHighest, StatisticStoreType.Total)));

			ActionUtils.TryCall(loadHighScoresCompleteCallback, highScores, null);
		});
	}

	public void SaveHighScore(Score score, Action saveHighScoreSucceededCallBack, Action<string> saveHighScoreFailedCallBack)
	{
		var statisticType = StatisticType.None;
		switch (score.ScoreType)
		{
			case ScoreType.ZombieKills:
				statisticType = StatisticType.EnemyKilledHighest;
				break;
			case ScoreType.Points:
				statisticType = StatisticType.PointsHighest;
				break;
			// Any other score type returns here without calling either callback.
			default:
				return;
		}

		// Unlike LoadHighScores, this assumes the StatisticsManager singleton already exists.
		var highestStat = SingletonMonoBehaviour<StatisticsManager>.instance.GetStatistic(statisticType, StatisticStoreType.Total);
		// The upper bound keeps the int cast in range. For example, a value of 12 against a stored
		// 10 raises the event with 12, while a value of 10 only logs the warning.
		if ((score.Value > highestStat) && (score.Value <= int.MaxValue))
		{
			ActionUtils.TryCall(OnScoreHighestOutOfSync, statisticType, (int)score.Value);
		}
		else
		{
			Log.Warning(this, "High score {0} is not greater than the saved value of {1} not saving", score, highestStat);
		}
		// Success is reported on the next frame in both branches, even when nothing was raised;
		// the failure callback is never called.
		ActionUtils.CallNextFrame(this, saveHighScoreSucceededCallBack);
	}

	public void ShowLeaderboard(ScoreType scoreType)
	{
		Log.Error(this, "Invalid Call: ShowLeaderboard()");
	}

	public bool CanLoadGetLeaderboardScores { get { return false; } }

	public void LoadLeaderboardScores(ScoreType scoreType, ScoreRankType scoreRankType, ScoreTimeScope scoreTimeScope, Action<List<Score>> loadLeaderboardScoresSucceededCallBack, Action<string> loadLeaderboardScoresFailedCallBack)
	{
		Log.Error(this, "Invalid call: LoadLeaderboardScores()");
		ActionUtils.TryCall(loadLeaderboardScoresFailedCallBack, "This system does not support retrieving Leaderboard Scores");
	}
}
