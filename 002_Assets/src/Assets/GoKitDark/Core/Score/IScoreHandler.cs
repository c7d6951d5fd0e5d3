/*
 * Contract for a score and leaderboard backend named by ScoringSystem. Authentication, leaderboard
 * loading and high score saving report back through success and failure callbacks. Capability
 * flags tell which features apply.
 */
using System;
using System.Collections.Generic;

public interface IScoreHandler
{
    ScoringSystem ScoringSystem { get; }
    bool ShouldLoadHandler { get; }

    void Setup();
    void Teardown();
    void AuthenticatePlayer(bool silent, Action playerAuthenticatedCallback, Action<string> playerNotAuthenticatedCallback);

    bool IsAvailable { get; }
    bool IsPlayerAuthenticated { get; }
    string PlayerId { get; }
    string PlayerName { get; }
    bool SupportsScoreRanks { get; }
    bool CanShowLeaderboard { get; }
    bool CanLoadGetLeaderboardScores { get; }

    void LoadLeaderboardScores(ScoreType scoreType, ScoreRankType scoreRankType, ScoreTimeScope scoreTimeScope, Action<List<Score>> loadLeaderboardScoresSucceededCallBack, Action<string> loadLeaderboardScoresFailedCallBack);
    /// <summary>
    /// Loads several score types at once. A single callback receives the scores together with a
    /// string map keyed by ScoreType.
    /// </summary>
    void LoadHighScores(ScoreType[] scoreTypes, Action<List<Score>, Dictionary<ScoreType, string>> loadHighScoresComplateCallback);
    void SaveHighScore(Score score, Action saveHighScoreSucceededCallBack, Action<string> saveHighScoreFailedCallBack);
    void ShowLeaderboard(ScoreType scoreType);
}
