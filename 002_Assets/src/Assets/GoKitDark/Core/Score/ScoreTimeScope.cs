/// <summary>
/// Time window for a leaderboard query: week, all time or today.
/// </summary>
public enum ScoreTimeScope
{
    None,
    Week,
    AllTime,
    Today,
}
