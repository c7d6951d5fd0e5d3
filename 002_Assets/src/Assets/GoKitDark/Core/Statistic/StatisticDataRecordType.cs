/// <summary>
/// How a statistic is recorded: as a running total or a highest value.
/// </summary>
public enum StatisticDataRecordType
{
    Total,
    Highest,
}
