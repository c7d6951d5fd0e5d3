/// <summary>
/// Enemy kinds: plain zombies and their armed, jumping or molotov variants.
/// </summary>
public enum EnemyType
{
    ZombieDrunk = 0,
    ZombieSamurai = 1,
    ZombieNinja = 2,
    ZombieNinjaJumper = 3,
    ZombieDrunkMolotov = 4,
    ZombieSamuraiArmed = 5,
}
