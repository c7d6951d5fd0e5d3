/*
 * Extends a score with the best earlier value, so a running score can report when it beats that
 * record. Static helpers copy a score, or merge a current score with a stored high score, taking
 * the larger record and one source's ranks.
 */
using System;
using System.Collections.Generic;

public class CurrentScore : Score
{
    public CurrentScore(ScoreType scoreType, long value, long highScore) : this(scoreType, value, highScore, string.Empty, string.Empty) { }

    public CurrentScore(ScoreType scoreType, long value, long highScore, string playerId, string playerName) : base(scoreType, value, playerId, playerName)
        {
            HighScore = highScore;
            // A new score counts as scored only when above zero. SetValue and IncrementValue mark
            // it scored for any value, including zero.
            HasScored = value > 0;
        }

    public long HighScore { get; private set; }

    /// <summary>
    /// Needs a positive record and a strict win: with HighScore 100, a value of 100 gives false and
    /// 101 gives true. HighScore is never raised, so later changes still compare against the
    /// original record.
    /// </summary>
    public bool IsHighScore { get { return HighScore > 0 && Value > HighScore; } }

    public bool HasScored { get; private set; }

    private static long GetMaxHighscoreValue(Score a, Score b)
    {
        long aMaxValue = 0;
        long bMaxValue = 0;
        // A CurrentScore contributes the larger of its record and its value, a plain score
        // contributes its value, and null contributes 0.
        aMaxValue = a == null ? 0 : a is CurrentScore ? Math.Max(((CurrentScore)a).HighScore, a.Value) : a.Value;
        bMaxValue = b == null ? 0 : b is CurrentScore ? Math.Max(((CurrentScore)b).HighScore, b.Value) : b.Value;
        return Math.Max(aMaxValue, bMaxValue);
    }

    private static long GetMaxScoreValue(Score a, Score b)
    {
        long aMaxValue = 0;
        long bMaxValue = 0;
        aMaxValue = a == null ? 0 : a.Value;
        bMaxValue = b == null ? 0 : b.Value;
        return Math.Max(aMaxValue, bMaxValue);
    }

    public static CurrentScore MakeCopy(Score score)
    {
        CurrentScore currentScore = new CurrentScore(score.ScoreType, score.Value, score is CurrentScore ? ((CurrentScore)score).HighScore : 0, score.PlayerId, score.PlayerName);
        if (score.Ranks != null)
        {
            currentScore.Ranks = new Dictionary<ScoreRankType, ScoreRank>(score.Ranks);
        }
        return currentScore;
    }

    public static CurrentScore MergeScores(ScoreType scoreType, Score score, Score highScore, string playerId, string playerName)
    {
        // Example: score is a CurrentScore with value 50 and HighScore 80, and highScore is a
        // plain score of 120. The result has value 50 and HighScore 120.
        long maxHighScore = GetMaxHighscoreValue(score, highScore);
        long scoreValue = score == null ? 0 : score.Value;
        CurrentScore currentScore = new CurrentScore(scoreType, scoreValue, maxHighScore, playerId, playerName);

        // The Ranks field is only really used when showing the high score leaderboard rank, so override it with only the highscore's Ranks when it exists
        if (highScore != null && highScore.Ranks != null && highScore.Ranks.Count > 0)
        {
            currentScore.Ranks = new Dictionary<ScoreRankType, ScoreRank>(highScore.Ranks);
        }
        else if (score != null && score.Ranks != null && score.Ranks.Count > 0)
        {
            currentScore.Ranks = new Dictionary<ScoreRankType, ScoreRank>(score.Ranks);
        }
        return currentScore;
    }


    public bool SetValue(long newValue)
    {
        Value = newValue;
        HasScored = true;
        return IsHighScore;
    }

    public bool IncrementValue(long increment)
    {
        Value += increment;
        HasScored = true;
        return IsHighScore;
    }

    public override string ToString()
    {
        return string.Format("[Score: ScoreType={0}, Value={1}, PlayerId={2}, PlayerName={3}, Ranks={4}, HighScore={5}, IsHighScore={6}, HasScored={7}]", ScoreType, Value, PlayerId, PlayerName, GetRanksToString(), HighScore, IsHighScore, HasScored);
    }
}
