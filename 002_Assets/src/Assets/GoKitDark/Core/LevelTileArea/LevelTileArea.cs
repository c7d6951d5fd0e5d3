/*
 * Names level tile areas. Castle, Lava and Sky link to an ItemType through an attribute; Tutorial
 * and Secret have none.
 */
using UnityEngine;

public enum LevelTileArea
{
    None = 0,

    [LevelTileArea(ItemType.LevelAreaCastle)]
    Castle = 1,
    [LevelTileArea(ItemType.LevelAreaLava)]
    Lava = 2,
    [LevelTileArea(ItemType.LevelAreaSky)]
    Sky = 3,
    Tutorial = 4,
    Secret = 5,
}
