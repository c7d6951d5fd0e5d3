/// <summary>
/// Warp zone roles with explicit values: TakeOff 1, Landing 2, TakeOffMissionComplete 3.
/// </summary>
public enum WarpZoneType
{
    None,
    TakeOff,
    TakeOffMissionComplete = 3,
    Landing = 2
}
