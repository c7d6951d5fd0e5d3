/*
 * Combinable flags for an obstacle spawn point. Location groups use the low bits, followed by
 * probability, required skill, secret, forced enemy and mission tag bits.
 */
using System;
using UnityEngine;

[Flags]
public enum ObstacleSpawnPointFlag
{
    None = 0,

    #region spawn locations
    Group1 = 1,
    Group2 = 2,
    Group3 = 4,
    Group4 = 8,
    /// <summary>
    /// AllGroups is 1|2|4|8 = 15, so a fifth group would not be part of it.
    /// </summary>
    [HideInInspector]
    AllGroups = 15,
    #endregion
    
    Probability100 = 64,
    RequiresDragonDash = 1024,
    RequiresHammerChop = 2048,
    
    FlagSecret = 65536,

    ForceZombieNinja = 131072,

    MissionTagKnockIntoSpikes = 4194304,
    MissionTagKnockIntoWater = 8388608,
    MissionTagKnockIntoDoor = 16777216,
}
