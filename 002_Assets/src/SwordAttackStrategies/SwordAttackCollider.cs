/*
 * StartAttack finds the config for an AttackType in the inspector array, stops the current attack,
 * clears the destroyed list, creates the new attack through SwordAttackFactory and strikes at
 * once; Update repeats the strike each frame while attacking. Collisions and landing are forwarded
 * to the current attack. Targets come from an overlap sphere of _searchRadius around the player's
 * center, filtered to live receivers other than the player, not yet destroyed in this attack and
 * listed once each.
 */
using System.Collections.Generic;
using UnityEngine;

// The player's sword reach: runs the current SwordAttack against the attackable objects around the player.
public class SwordAttackCollider : MonoBehaviour
{
    public AttackTypeConfig[] _attackTypeConfigs = new AttackTypeConfig[0];
    public LayerMask _rayCastLayerMask;
    public float _searchRadius = 6f;

    private SwordAttack _currentAttack;
    private readonly List<IAttackHitReceiver> _destroyedTargets = new List<IAttackHitReceiver>();

    public bool IsAttacking { get { return _currentAttack != null && !_currentAttack.IsFinished; } }
    public AttackType CurrentAttackType { get { return IsAttacking ? _currentAttack.AttackType : AttackType.None; } }

    public bool StartAttack(AttackType attackType)
    {
        // Takes the first config with the type; with none, false is returned and the current
        // attack keeps going.
        var config = System.Array.Find(_attackTypeConfigs, c => c._attackType == attackType);
        if (config == null) { return false; }
        // Stopping marks the old attack finished, so it gives no more hits.
        StopAttack();
        // The destroyed list covers one attack only.
        _destroyedTargets.Clear();
        _currentAttack = SwordAttackFactory.Create(config, _rayCastLayerMask);
        AttackNearbyTargets();
        return true;
    }

    public void StopAttack()
    {
        if (_currentAttack != null) { _currentAttack.Stop(); }
    }

    public List<AttackHit> OnPlayerGrounded()
    {
        if (!IsAttacking) { return new List<AttackHit>(); }
        // Nearby targets go to the attack on landing; the base SwordAttack returns no hits.
        return _currentAttack.OnPlayerGrounded(FindNearbyTargets());
    }

    public AttackHit OnPlayerCollided(IAttackHitReceiver target)
    {
        return IsAttacking ? _currentAttack.Attack(PlayerCenter, target, true) : null;
    }

    public void OnEnemyDestroyed(ObstacleEnemy obstacleEnemy)
    {
        // Enemies reported here are left out of target searches until the next StartAttack.
        _destroyedTargets.Add(obstacleEnemy);
    }

    void Update()
    {
        if (IsAttacking) { AttackNearbyTargets(); }
    }

    private Vector3 PlayerCenter
    {
        // Falls back to this object's position when there is no player.
        get { var player = SingletonMonoBehaviour<PlayerController>.instance; return player != null ? player.GetWorldCenterPosition() : transform.position; }
    }

    private void AttackNearbyTargets()
    {
        foreach (var target in FindNearbyTargets())
        {
            // Rechecked per target, so no hit follows once the attack has ended or been stopped
            // during the loop.
            if (!IsAttacking) { break; }
            _currentAttack.Attack(PlayerCenter, target, false);
        }
    }

    private List<IAttackHitReceiver> FindNearbyTargets()
    {
        var targets = new List<IAttackHitReceiver>();
        var player = SingletonMonoBehaviour<PlayerController>.instance;
        // No layer mask is given, so colliders on every layer are found; GetComponentInParent also
        // finds receivers on ancestors, and a receiver with several colliders is listed once.
        foreach (var other in Physics.OverlapSphere(PlayerCenter, _searchRadius))
        {
            var target = other.GetComponentInParent<IAttackHitReceiver>();
            if (target == null || target is PlayerController || (object)target == (object)player || targets.Contains(target) || _destroyedTargets.Contains(target) || target.IsDead) { continue; }
            if (target is ObstacleFixedDoor && CurrentAttackType != AttackType.DragonDash) { continue; } // only a dash smashes a door
            targets.Add(target);
        }
        return targets;
    }
}
