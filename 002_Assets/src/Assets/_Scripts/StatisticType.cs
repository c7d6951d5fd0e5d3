/*
 * Pairs a statistic type with its store, and reads a record-type attribute off StatisticType enum
 * fields by reflection.
 */
using System;

/// <summary>
/// Statistic Store/Type pair struct
/// used when the statistic is passed along
/// will always know what store it is in
/// </summary>
public struct StatisticStoreAndTypePair
{
    public readonly StatisticType StatisticType;
    public readonly StatisticStoreType StatisticStoreType;

    public StatisticStoreAndTypePair(StatisticType statisticType, StatisticStoreType statisticStoreType)
    {
        this.StatisticType = statisticType;
        this.StatisticStoreType = statisticStoreType;
    }
}

[AttributeUsage(AttributeTargets.Field, AllowMultiple = false)]
public class StatisticTypeAttribute : Attribute
{
    public readonly StatisticDataRecordType StatisticDataRecordType;

    public StatisticTypeAttribute(StatisticDataRecordType statisticDataRecordType)
    {
        this.StatisticDataRecordType = statisticDataRecordType;
    }
}

public static class StatisticTypeExtensions
{
    /// <summary>
    /// Finds the enum field named by the value and returns its attribute's record type, or Total
    /// when the field has none. The reflection runs on every call, with no caching.
    /// </summary>
    public static StatisticDataRecordType GetStatisticDataRecordType(this StatisticType val)
    {
        StatisticTypeAttribute[] attributes = (StatisticTypeAttribute[])val.GetType().GetField(val.ToString()).GetCustomAttributes(typeof(StatisticTypeAttribute), false);

        return attributes.Length > 0 ? attributes[0].StatisticDataRecordType : StatisticDataRecordType.Total;
    }
}
