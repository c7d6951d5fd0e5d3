/*
 * Sphere trigger that, while shown, attacks each enemy it touches and smashes doors. Activate
 * stores the damage, grows the sphere from zero with a 0.3 second tween and enables a magnet child
 * only at shield level 5. Deactivate shrinks it with another 0.3 second tween, whose completion
 * hides both objects. Both tweens animate the ColliderRadius property, and each one first stops
 * the other. The shield also acts as the attack sender, with fixed stance values.
 */
using UnityEngine;

public class InvincibilityShieldCollider : MonoBehaviour, IAttackHitSender
{
    public SphereCollider _colliderInvincibilityShieldMagnet;

    private float _colliderRadius;
    private AbstractGoTween _tween;
    /// <summary>
    /// Damage per contact until Activate replaces it.
    /// </summary>
    private float _hitPoints = 4;
    private bool _isInstantKill;
    
    #region MonoBehaviour Functions

    void OnTriggerEnter(Collider other)
    {
        if (other.GetObjectTag() == ObjectTag.ObstacleEnemy)
        {
            ObstacleEnemy obstacleEnemy = other.GetComponent<ObstacleEnemy>();

            // Scaled by the player's current fall distance.
            float fallHitPointMultiplier = AttackHit.CalculateFallHitPointMultiplier(SingletonMonoBehaviour<PlayerController>.instance.FallDistance);

            // Instant kill deals damage equal to the enemy's own hit points.
            float hitPoints = _isInstantKill ? obstacleEnemy.HitPoints : _hitPoints;

            float scorePointsMultiplier = PlayerController.PowerupManager.ScorePointMultiplier;

            // A fresh attack id for each trigger entry, so each contact counts as a separate
            // attack.
            AttackHit.NewAttack(obstacleEnemy, 
                                this, 
                                AttackIdGenerator.GetNextAttackId(), 
                                AttackType.PowerupInvincibilityShield, 
                                ItemType.None, 
                                hitPoints, 
                                fallHitPointMultiplier,
                                scorePointsMultiplier);
        }
        else if (other.GetObjectTag() == ObjectTag.TriggerDoorSmash)
        {
            DoorController door = other.GetComponent<DoorController>();
            door.OpenDoors(this, true);
        }
    }

    #endregion

    #region Collider Control Functions
    
    private SphereCollider SphereCollider { get { return (SphereCollider)collider; } }

    public void Activate(float colliderRadius, float hitPoints, bool isMagnetized)
    {
        _hitPoints = hitPoints;

        StartShowTween(colliderRadius);
        gameObject.SetActive(true);

        // Level 5 gives instant kills and turns on the magnet child; other levels turn it off.
        _isInstantKill = UpgradableItem.Powerup.InvincibilityShieldLevel == 5;
        _colliderInvincibilityShieldMagnet.gameObject.SetActive(_isInstantKill);
    }

    public void Deactivate()
    {
        // The shield stays active and keeps hitting during the 0.3 s shrink; it only hides once
        // the tween completes.
        StartHideTween();
    }

    private void DeactivateInternal()
    {
        _colliderInvincibilityShieldMagnet.gameObject.SetActive(false);
        gameObject.SetActive(false);
    }

    public float ColliderRadius
    {
        get { return _colliderRadius; }
        set
        {
            _colliderRadius = value;
            // Scale is twice the radius and the local y offset equals the radius. For example,
            // radius 1.75 gives scale 3.5 and y 1.75, so the sphere grows upward from the parent's
            // origin.
            transform.localScale = Vector3.one * 2 * _colliderRadius;

            Vector3 position = SingletonMonoBehaviour<PlayerController>.instance.transform.position;
            position.y += _colliderRadius;
            
            transform.SetLocalPosition(y: _colliderRadius);
        }
    }
    private void StartShowTween(float colliderRadius)
    {
        StopTween();
        ColliderRadius = 0.0f;
        // Starts from zero, and BackOut overshoots slightly before settling. The property is found
        // by its name string, so renaming ColliderRadius means changing this string and the one in
        // StartHideTween.
        _tween = Go.to(this, 0.3f, new GoTweenConfig().floatProp("ColliderRadius", colliderRadius).setEaseType(GoEaseType.BackOut));
        Go.addTween(_tween);
    }

    private void StartHideTween()
    {
        StopTween();
        _tween = Go.to(this, 0.3f, new GoTweenConfig()
            .floatProp("ColliderRadius", 0.0f)
            .setEaseType(GoEaseType.BackIn)
            .onComplete(tween => DeactivateInternal()));
        Go.addTween(_tween);        
    }

    private void StopTween()
    {
        // Destroying the running tween keeps a grow and a shrink from both writing ColliderRadius.
        // It also drops a pending hide callback when the shield is shown again.
        if (_tween != null) _tween.destroy();
        _tween = null;
    }
    #endregion

    #region IAttackHitSender Interface Implementation
    public float LookAngle { get { return float.MinValue; } }
    /// <summary>
    /// Fixed values reported to the attack system in place of the player's own.
    /// </summary>
    public float HitPoints { get { return float.MaxValue; } }
    public bool IsGrounded { get { return true; } }

    public Vector3 GetWorldCenterPosition()
    {
        return transform.position;
    }

    GameObject IAttackHitSender.gameObject { get { return gameObject; } }
    #endregion
}
