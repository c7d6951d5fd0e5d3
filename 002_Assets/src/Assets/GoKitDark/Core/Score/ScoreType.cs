public enum ScoreType
{
    None = 0,
    ZombieKills = 1,
    Points = 2
}
