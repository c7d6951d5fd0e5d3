/*
 * Contract for an attack's origin: facing angle, hit points, grounding and world center.
 */
using UnityEngine;

public interface IAttackHitSender
{
    float LookAngle { get; }
    float HitPoints { get; }
    bool IsGrounded { get; }

    Vector3 GetWorldCenterPosition();
    GameObject gameObject { get; }
}
