/// <summary>
/// Score backends: test bench, cloud prefs, Game Center, Google Play, Parse.
/// </summary>
public enum ScoringSystem
{
    TestBench,
    CloudPrefs,
    IOS_GameCenter,
    Android_GooglePlayGameServices,
    Parse,
}
