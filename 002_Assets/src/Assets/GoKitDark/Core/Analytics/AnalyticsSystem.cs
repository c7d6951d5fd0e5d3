/// <summary>
/// Analytics backends to report to, with Flurry split by platform.
/// </summary>
public enum AnalyticsSystem
{
    TestBench = 0,
    IOS_Flurry = 1,
    Android_Flurry = 2,
    MixPanel = 3,
}
