/// <summary>
/// Broad obstacle classes, numbered 0 to 5: enemy, pickups, player and building.
/// </summary>
public enum ObstacleType
{
    None = 0,
    Enemy = 1,
    PickupPowerup = 2,
    PickupCoin = 3,
    Player = 4,
    Building = 5
}
