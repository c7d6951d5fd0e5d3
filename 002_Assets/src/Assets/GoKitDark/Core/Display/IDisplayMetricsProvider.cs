/// <summary>
/// Exposes screen width, height and DPI, each in a hard and a soft variant.
/// </summary>
public interface IDisplayMetricsProvider
{
    int ScreenWidthHard { get; }
    int ScreenHeightHard { get; }
    int ScreenWidthSoft { get; }
    int ScreenHeightSoft { get; }
    float ScreenDPIHard { get; }
    float ScreenDPISoft { get; }
}
