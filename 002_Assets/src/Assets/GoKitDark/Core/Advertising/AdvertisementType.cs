/// <summary>
/// Kinds of advertisement: interstitial, banner, video and the more-games listing.
/// </summary>
public enum AdvertisementType
{
    Interstitial = 0,
    Banner = 1,
    Video = 2,
    MoreGames = 3,
}
