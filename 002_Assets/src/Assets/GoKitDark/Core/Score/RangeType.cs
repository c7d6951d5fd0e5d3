/// <summary>
/// Score range kinds, explicitly numbered 0 to 3, with None as 0.
/// </summary>
public enum RangeType
{
    None = 0,
    AllTime = 1,
    Weekly = 2,
    AdHoc = 3
}
