/*
 * Combinable bit flags, each one power of two. KnockIntoWater fills 64, the gap between Magnet and
 * VisitStore. That leaves 4096 as the next free bit for a new tag.
 */
using System;
using UnityEngine;

[Flags]
public enum MissionTag
{
    None = 0,

    Spikes = 1,
    Door = 2,
    Tightrope = 4,
    Shortcut = 8,
    [HideInInspector]
    AffordableItemTrackerOff = 16,
    Magnet = 32,
    [HideInInspector]
    VisitStore = 128,
    [HideInInspector]
    BoostZombieSpawnRate = 256,
    [HideInInspector]
    ItemNotifierNumbersOff = 512,
    StrengthBoost = 1024,
    KnockIntoWater = 64,
    [HideInInspector]
    SkipTask = 2048,
}
