/*
 * Wraps a scene object as an IAttackHitSender whose hit points are float.MaxValue and which always
 * counts as grounded; look angle and position are read from the object's transform on each access.
 */
using UnityEngine;

// A lava/water/spike trigger or a ledge as the sender of an instant-kill hit.
public class AttackHitSenderInstantKillTrigger : IAttackHitSender
{
    private readonly GameObject _gameObject;

    /// <summary>
    /// Reads collider.gameObject at once, so the collider must not be null.
    /// </summary>
    public AttackHitSenderInstantKillTrigger(Collider collider) : this(collider.gameObject) { }
    public AttackHitSenderInstantKillTrigger(GameObject gameObject) { _gameObject = gameObject; }

    public float LookAngle { get { return _gameObject.transform.eulerAngles.y; } }
    public float HitPoints { get { return float.MaxValue; } }
    public bool IsGrounded { get { return true; } }
    public Vector3 GetWorldCenterPosition() { return _gameObject.transform.position; }
    public GameObject gameObject { get { return _gameObject; } }
}
