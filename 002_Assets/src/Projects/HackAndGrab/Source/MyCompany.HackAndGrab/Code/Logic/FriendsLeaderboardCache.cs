/*
 * Caches the signed-in player's all-time friends points leaderboard. It reloads the leaderboard
 * from ScoreManager only once a real-time timer has run out; the timer restarts on every
 * successful load. Readers always get copies of the cached list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ZensaLor;

public class FriendsLeaderboardCache
{
	public static Action OnCacheUpdated;

	private List<TaskCompletionSource<List<Score>>> _taskCompletionSources = new List<TaskCompletionSource<List<Score>>>();

	private List<Score> _scores;

	private Timer _cacheTimer;

	public void Refresh()
	{
		RefreshAsync();
	}

	/// <summary>
	/// Fails at once when the player is not signed in. The task returned after a load carries the
	/// loader's own result or failure. A failed load leaves the old list and expiry untouched.
	/// </summary>
	public Task<List<Score>> RefreshAsync()
	{
		if (!SingletonMonoBehaviour<ScoreManager>.instance.IsPlayerAuthenticated)
		{
			return TaskExtensions.FromException<List<Score>>(new Exception("Player is not authenticated"));
		}
		if (!HasCacheExpired)
		{
			return Task.FromResult(_scores.ToList());
		}
		return SingletonMonoBehaviour<ScoreManager>.instance.LoadLeaderboardScoresAsync(ScoreType.Points, ScoreRankType.Friend, ScoreTimeScope.AllTime).ContinueWith(delegate(Task<List<Score>> t)
		{
			if (t.IsSuccessful())
			{
				// Timeout in seconds comes from settings, 600 when unset.
				_cacheTimer = ZensaLor.Timer.StartNew(SettingsManager.GetFloat("LEADERBOARD_CACHE_TIMEOUT", 600f));
				_scores = t.Result.ToList();
				ActionUtils.TryCall(OnCacheUpdated);
			}
			return t;
		}, TaskContinuationOptions.ExecuteSynchronously).Unwrap();
	}

	/// <summary>
	/// True before the first successful load, since the timer is only created then.
	/// </summary>
	public bool HasCacheExpired
	{
		get
		{
			return _cacheTimer == null || _cacheTimer.IsFinished(TimeType.RealTime);
		}
	}

	public bool HasCachedLeaderboard
	{
		get
		{
			return _scores != null;
		}
	}

	public List<Score> GetLeaderboard()
	{
		if (!HasCachedLeaderboard)
		{
			return null;
		}
		return _scores.ToList();
	}
}
