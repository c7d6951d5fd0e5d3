/// <summary>
/// Store platforms a build targets; numbering starts at 1, so default(DeploymentPlatform) names no
/// member.
/// </summary>
public enum DeploymentPlatform
{
    iOSAppStore = 1,
    AndroidGooglePlay = 2,
    AndroidAmazon = 3,
}
