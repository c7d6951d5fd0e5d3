/// <summary>
/// Which store a statistic value belongs to: mission total, total or current.
/// </summary>
public enum StatisticStoreType
{
    MissionTotal,
    Total,
    Current
}
