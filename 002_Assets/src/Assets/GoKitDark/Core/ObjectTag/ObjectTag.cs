/*
 * Tags game objects by role, such as player, obstacle, trigger or collider range.
 */
using UnityEngine;

public enum ObjectTag
{
    None,

    Player,
    ObstacleEnemy,
    Obstacle,
    Floor,
    Weapon,

    ColliderAudibleRange,
    ColliderVisibleRange,

    TriggerTunnel,
    TriggerInstantDeath,
    TriggerWarpZoneTakeOff,
    TriggerWarpZoneTakeOffSecret = 21,
    /// <summary>
    /// Numbering restarts at 11 here, so the implicit members that follow run from 12 to 20. One
    /// more implicit member before ObstacleMegaJump would reuse 21, which
    /// TriggerWarpZoneTakeOffSecret already holds.
    /// </summary>
    TriggerStairs = 11,
    ObstacleSlide,
    ObstacleWallRun,
    TriggerDoorSmash,
    ObstacleNonInteractive,
    ObstaclePickup,
    TriggerWarpZoneLightsOut,
    ColliderPickupMagnet,
    ObstacleTightRope,

    ColliderInvincibilityShieldMagnet,
    ObstacleMegaJump = 22,

    ColliderSwordAttack = 23
}
