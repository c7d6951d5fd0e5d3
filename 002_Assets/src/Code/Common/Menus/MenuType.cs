// Global types
public enum MenuType
{
    /// <summary>
    /// None is listed first, so it is the zero default of any unset MenuType.
    /// </summary>
    None,
    Main,
    Options,
    LevelSelect,
    CustomizeLevel,
    Credits,
    BuyCoins,
    Loading,
    Unpaused,
    Paused,
    GameOver,
    MessageNotEnoughCoins,
    MessageInvalidCombination,
    MessagePreviewItem,
    Nag,
    PromptJoinEmailList
}
