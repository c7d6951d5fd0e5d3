/*
 * Fires particle-effect projectiles from the player's center at the nearest live obstacle that
 * lies within Range and has a greater z. FireProjectile checks the in-flight cap and the cooldown,
 * asks FindTarget for a target and tells OnTargetUpdated listeners. It then plays the effect and
 * passes it to the subclass's InitializeProjectile. A target stays in _targetsInFlight until its
 * projectile is destroyed. That list counts toward the cap and keeps a second projectile off the
 * same target. StartPowerup resets this state.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using ZensaLor;

// A powerup that throws projectiles (a named particle effect) at the nearest target ahead of the player, a few at a time.
public abstract class PowerupProjectile : Powerup
{
    public static Action<IAttackHitReceiver> OnTargetUpdated;

    private readonly string _particleEffectName;
    private readonly int _maxProjectiles;
    private readonly float _cooloffSeconds;
    private readonly List<IAttackHitReceiver> _targetsInFlight = new List<IAttackHitReceiver>();
    /// <summary>
    /// This is the Time.time before which no shot fires. StartPowerup sets it to 0, so the first
    /// call after a start can fire at once.
    /// </summary>
    private float _nextFireTime;

    /// <summary>
    /// Defaults to one projectile in flight and a one-second cooldown.
    /// </summary>
    protected PowerupProjectile(string particleEffectName) : this(particleEffectName, 1, 1f) { }

    protected PowerupProjectile(string particleEffectName, int maxProjectiles, float cooloffSeconds)
    {
        _particleEffectName = particleEffectName;
        _maxProjectiles = maxProjectiles;
        _cooloffSeconds = cooloffSeconds;
    }

    protected abstract void InitializeProjectile(ParticleEffectPowerupProjectile projectile, IAttackHitReceiver target, float scorePointsMultiplier);
    protected abstract Type[] TargetableObstacleTypes { get; }

    public override bool IsProjectile { get { return true; } }

    public override void StartPowerup()
    {
        _targetsInFlight.Clear();
        _nextFireTime = 0f;
    }

    public override void StopPowerup()
    {
        OnTargetUpdated.TryCall(null);
    }

    public override void FireProjectile(float scorePointsMultiplier)
    {
        // Example: with max 3 and a 0.5s cooloff, a call at 10.2 after a shot at 10.0 returns
        // here, because the next fire time is 10.5.
        if (_targetsInFlight.Count >= _maxProjectiles || Time.time < _nextFireTime) { return; }
        var player = SingletonMonoBehaviour<PlayerController>.instance;
        var origin = player.GetWorldCenterPosition();
        var target = FindTarget(origin);
        // Listeners hear about every call that passes the gate, including null when nothing is in
        // reach.
        OnTargetUpdated.TryCall(target);
        if (target == null) { return; }
        var projectile = ParticleEffectManager.Play(_particleEffectName, origin, null) as ParticleEffectPowerupProjectile;
        // If the played effect is not a ParticleEffectPowerupProjectile, no target is recorded and
        // no cooldown starts.
        if (projectile == null) { return; }
        _targetsInFlight.Add(target);
        _nextFireTime = Time.time + _cooloffSeconds;
        // Once the projectile is gone, this frees the target, which opens a slot and makes the
        // target selectable again.
        projectile.SetOnDestroyCallback(() => _targetsInFlight.Remove(target));
        InitializeProjectile(projectile, target, scorePointsMultiplier);
    }

    private IAttackHitReceiver FindTarget(Vector3 origin)
    {
        IAttackHitReceiver nearest = null;
        float nearestDistance = float.MaxValue;
        foreach (var obstacle in Obstacle.GetObstaclesInSphere(origin, Range, TargetableObstacleTypes))
        {
            var target = obstacle as IAttackHitReceiver;
            if (target == null || target.IsDead || _targetsInFlight.Contains(target)) { continue; }
            var position = target.GetWorldCenterPosition();
            float distance = Vector3.Distance(origin, position);
            // Only targets with a greater z than the player's center count. On equal distances the
            // first one found is kept.
            if (position.z > origin.z && distance < nearestDistance)
            {
                nearest = target;
                nearestDistance = distance;
            }
        }
        return nearest;
    }

    public static GoSpline CalculateProjectileArc(Vector3 start, Vector3 end)
    {
        // The control point sits above the midpoint by a quarter of the span. For example, from
        // (0,0,0) to (0,0,8) it is (0,2,4).
        var middle = (start + end) * 0.5f + Vector3.up * (Vector3.Distance(start, end) * 0.25f);
        var spline = new GoSpline(new[] { start, middle, end });
        spline.buildPath();
        return spline;
    }
}
