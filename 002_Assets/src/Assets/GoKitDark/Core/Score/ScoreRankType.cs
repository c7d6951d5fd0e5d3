/// <summary>
/// Whose scores a leaderboard query covers: friends or global.
/// </summary>
public enum ScoreRankType
{
    None,
    Friend,
    Global,
}
