/*
 * Keeps one local high score per ScoreType as a string in SettingsManager and reports results
 * through callbacks, most of them deferred by ActionUtils.CallNextFrame. Authentication always
 * succeeds, and leaderboard features report as unsupported. Saving reads the stored value first
 * and writes only when the new score is not lower. Loading parses each requested type and drops
 * entries that are missing or not numeric.
 */
using UnityEngine;
using System.Collections.Generic;
using ZensaLor;

public class ScoreHandlerCloudPrefs : IScoreHandler
{
	private const string KEY_HIGHSCORE_CACHE = "HIGHSCORE_CACHE_{0}";
	/// <summary>
	/// Passed as the default to SettingsManager.GetString so that an absent key can be told apart
	/// from a stored value.
	/// </summary>
	private const string KEY_NOT_FOUND = "KEY_NOT_FOUND"; //value to compare off since HIGHSCORE_CACHE should never have this value!

	#region IScoreHandler implementation
	
	public ScoreHandlerCloudPrefs ()
	{
		
	}
	
	public ScoringSystem ScoringSystem
	{
		get
		{
			return ScoringSystem.CloudPrefs;
		}
	}
	
	public bool ShouldLoadHandler
	{
		get
		{
			return true;
		}
	}
	
	public void Setup ()
	{
		
	}
	
	public void Teardown ()
	{
		
	}
	
	public void AuthenticatePlayer (bool silent,  System.Action playerAuthenticatedCallback, System.Action<string> playerNotAuthenticatedCallback)
	{
		ActionUtils.CallNextFrame (this, () => 
		{
			ActionUtils.TryCall(playerAuthenticatedCallback);
		});
	}
	
	public bool IsAvailable
	{
		get
		{
			return true;
		}
	}
	
	public bool IsPlayerAuthenticated
	{
		get
		{
			return true;
		}
	}
	
	public string PlayerId
	{
		get
		{
			return string.Empty;
		}
	}
	
	public string PlayerName
	{
		get
		{ 
			return string.Empty;
		}
	}

	public bool SupportsScoreRanks
	{
		get
		{ 
			return false;
		}
	}
	
	public bool CanShowLeaderboard
	{
		get
		{
			return false;
		}
	}
	
	public bool SupportsRankFriends
	{
		get
		{
			return false;
		}
	}

	public void LoadHighScores (ScoreType[] scoreTypes, System.Action<List<Score>, Dictionary<ScoreType, string>> loadHighScoresCompleteCallback)
	{
		// The settings are read right away; only the callback waits a frame, and its error map is
		// always null.
		List<Score> highScores = LoadHighScoresFromSettingsManager(scoreTypes);
		ActionUtils.CallNextFrame (this, () => 
		{
			ActionUtils.TryCall(loadHighScoresCompleteCallback, highScores, null);
		});
	}
	
	public void SaveHighScore (Score score, System.Action saveHighScoreSucceededCallBack, System.Action<string> saveHighScoreFailedCallBack)
	{		
		string scoreAsString = LoadHighScoreFromSettingsManager(score.ScoreType);
		
		long currentScore = 0;
		// A missing or unparseable value counts as 0, so with nothing saved a score of 120 is
		// written but -5 is not.
		if(scoreAsString == KEY_NOT_FOUND || !long.TryParse(scoreAsString, out currentScore))
		{
			currentScore = 0;
		}
		
		// Only a strictly higher saved value blocks the write: saved 500 with a new 300 logs a
		// warning, while a new 500 rewrites the same value.
		if(currentScore > score.Value)
		{
			Log.Warning(this, "High score {0} is not greater than the saved value of {1} not saving", score, currentScore);
		}
		else
		{
			string cacheKey = GetCacheKeyFromScoreType(score.ScoreType);
			SettingsManager.SetString(cacheKey, score.Value.ToString());
		}

		// Success is reported next frame even when the score was not written.
		ActionUtils.CallNextFrame (this, saveHighScoreSucceededCallBack);
	}
	
	public void ShowLeaderboard (ScoreType scoreType)
	{
		Log.Error(this, "Invalid Call: ShowLeaderboard()");
	}
	
	public bool CanLoadGetLeaderboardScores
	{
		get
		{
			return false;
		}
	}
	
	public void LoadLeaderboardScores (ScoreType scoreType, ScoreRankType scoreRankType, ScoreTimeScope scoreTimeScope, System.Action<List<Score>> loadLeaderboardScoresSucceededCallBack, System.Action<string> loadLeaderboardScoresFailedCallBack)
	{
		Log.Error(this, "Invalid call: LoadLeaderboardScores()");
		// This failure callback runs immediately, not on the next frame.
		ActionUtils.TryCall(loadLeaderboardScoresFailedCallBack, "This system does not support retrieving Leaderboard Scores");
	}
	
	#endregion
	
	private List<Score> LoadHighScoresFromSettingsManager(ScoreType[] scoreTypes)
	{
		List<Score> scores = new List<Score>();
		
		foreach(ScoreType scoreType in scoreTypes)
		{
			string value = LoadHighScoreFromSettingsManager(scoreType);
			// Missing keys are skipped silently, so the returned list can be shorter than
			// scoreTypes.
			if(value != KEY_NOT_FOUND)
			{
				long myScore = 0;
				if(long.TryParse(value, out myScore))
				{
					var newScore = new Score(scoreType, myScore);
					Log.Debug(this, "Loaded high score {0} from settings manager", newScore);
					scores.Add(newScore);
				}
				else
				{
					Log.Error(this, "Unable to read high score value for {0}, expected number but got '{1}. Deleting invalid value.'", scoreType, value);
					// Once the value is deleted, later loads skip this type and a later save
					// compares against 0.
					SettingsManager.DeleteKey(GetCacheKeyFromScoreType(scoreType));
				}
			}
		}
		
		return scores;
	}
	
	private string LoadHighScoreFromSettingsManager(ScoreType scoreType)
	{
		string cacheKey = GetCacheKeyFromScoreType(scoreType);
		return SettingsManager.GetString(cacheKey, KEY_NOT_FOUND);
	}
	
	private string GetCacheKeyFromScoreType(ScoreType scoreType)
	{
		// The key is "HIGHSCORE_CACHE_" followed by the score type's ToString text.
		return string.Format(KEY_HIGHSCORE_CACHE, scoreType);
	}

}
