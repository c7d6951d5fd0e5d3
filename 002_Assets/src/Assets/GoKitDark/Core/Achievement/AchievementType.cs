/// <summary>
/// Achievements, each tagged with a name, amount, currency, item and flag; Zombie Hunter also
/// carries a Google Play Games identifier.
/// </summary>
public enum AchievementType
{
    [AchievementTypeAttribute("None", 0, CurrencyType.Coins, ItemType.None, false)]
    None = 0,
    [AchievementTypeAttribute("Zombie Hunter", 500, CurrencyType.Coins, ItemType.None, false)]
    [GooglePlayGameServicesIdentifier("achievement_zombie_hunter")]
    ZombieHunter = 1,
}
