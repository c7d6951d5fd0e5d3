/*
 * Holds the fixed advertising and analytics wiring the rest of the game reads. It sets which
 * advertising points are cached, names the advertising configuration resource, and provides
 * Android factory methods that build new handler instances on each call.
 */
using System.Collections.Generic;

// Advertising and analytics configuration: the advertising points cached ahead, the configuration file and the Android handlers.
public static partial class SylatroConfiguration
{
    /// <summary>
    /// Readonly stops the field from being reassigned, but any caller can still change the array's
    /// elements.
    /// </summary>
    public static readonly AdvertisingPoint[] ADVERTISINGMANAGER_ADVERTISING_POINTS_TO_CACHE =
    {
        AdvertisingPoint.main_menu, AdvertisingPoint.level_complete, AdvertisingPoint.game_relaunch, AdvertisingPoint.more_games
    };

    public const string ADVERTISINGMANAGER_CONFIGURATION_FILENAME = "AdvertisingConfiguration";
}

public static partial class SylatroConfigurationAndroid
{
    public static List<IAdvertisingHandler> GetAdvertisingHandlers()
    {
        // Each call returns a new list of new handlers with the test bench first, so every caller
        // owns its own instances.
        return new List<IAdvertisingHandler>
        {
            new AdvertisingHandlerTestBench(),
            new AdvertisingHandlerChartboost(),
            new AdvertisingHandlerHeyZap(),
            new AdvertisingHandlerUnityAds(),
            new AdvertisingHandlerVungle(),
            new AdvertisingHandlerAdColony(),
            new AdvertisingHandlerPlayHaven(),
            new AdvertisingHandlerTapForTap(),
            new AdvertisingHandlerOpenClik(),
        };
    }

    public static IAnalyticsHandler[] GetAnalyticsHandlers()
    {
        // Each call also builds a new array of three handlers, with the test bench first.
        return new IAnalyticsHandler[] { new AnalyticsHandlerTestBench(), new AnalyticsHandlerFlurryAndroid(), new AnalyticsHandlerMixPanel() };
    }
}
