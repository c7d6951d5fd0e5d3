/*
 * Identifies ad networks; three members are marked obsolete as errors, so any code that names them
 * fails to compile.
 */
using System;

public enum AdvertisingSystem
{
    None = 0,
    TestBench = 1,
    OpenClik = 2,
    PlayHaven = 3,
    [Obsolete("Do not use this", true)]
    Sylatro = 4,
    Chartboost = 5,
    [Obsolete("Do not use this", true)]
    BCFAds = 6,
    [Obsolete("Do not use this", true)]
    RevMob = 7,
    AdColony = 8,
    UnityAds = 9,
    TapForTap = 10,
    Vungle = 11,
    HeyZap = 12,
}
