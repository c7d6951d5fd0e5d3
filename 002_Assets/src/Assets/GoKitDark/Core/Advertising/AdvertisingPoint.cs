/// <summary>
/// Places in the game at which an advertisement can be requested.
/// </summary>
public enum AdvertisingPoint
{
    game_launch = 0,
    main_menu = 1,
    pause_menu = 2,
    level_complete = 3,
    more_games = 4,
    in_game = 5,
    game_relaunch = 6,
}
