/// <summary>
/// Scored quantities, each tied to a Google Play Games leaderboard identifier.
/// </summary>
public enum ScoreType
{
    None = 0,
    [GooglePlayGameServicesIdentifier("leaderboard_zombie_kills")]
    ZombieKills = 1,
    [GooglePlayGameServicesIdentifier("leaderboard_points")]
    Points = 2
}
