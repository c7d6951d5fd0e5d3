/*
 * An abstract projectile flies along an arc from its spawn point to a hit receiver. Initialize
 * takes a fresh attack id, builds the arc and tweens SplinePosition from 0 to 1 at a fixed speed.
 * Each step re-aims the arc at the target's current center, moves the object and calls a subclass
 * hook. At 1 it runs the end hook and returns to the pool, and OnDestroy fires the optional
 * callback. As attack sender it reports its own position.
 */
using UnityEngine;
using System;
using ZensaLor;

public abstract class ParticleEffectPowerupProjectile : ParticleEffect, IAttackHitSender
{
	public float _metersPerSecond = 10f;

	private GoSpline _spline;
	private float _splinePosition;
	private AbstractGoTween _tween;

	private Vector3 _splineStartPoint;
	private Vector3 _splineEndPoint;
	private Vector3 _splineEndPointOriginal;
	private bool _restrictTargetRecalculation;

	private Action _onDestroyCallback;

	protected int AttackId { get; private set; }
	protected IAttackHitReceiver Target { get; private set; }

	protected void Initialize(IAttackHitReceiver target, bool restrictTargetRecalculation)
	{
		AttackId = AttackIdGenerator.GetNextAttackId();
		Target = target;
		_restrictTargetRecalculation = restrictTargetRecalculation;

		_splineStartPoint = transform.position;
		_splinePosition = 0f;
		_splineEndPointOriginal = target.GetWorldCenterPosition();

		var distance = RecalculateSpline(_splineEndPointOriginal);
		// The duration is fixed from the first distance, e.g. 15 m at 10 m/s gives 1.5 s, so later
		// re-aiming changes the path but not the flight time.
		var duration = distance / _metersPerSecond;

		_tween = Go.to(
			this,
			duration,
			new GoTweenConfig()
				.floatProp("SplinePosition", 1f));
	}

	public void SetOnDestroyCallback(Action callback)
	{
		_onDestroyCallback = callback;
	}

	protected virtual float RecalculateSpline(Vector3 splineEndPoint)
	{
		if (_restrictTargetRecalculation)
		{
			// If the Y value of the target has moved by more than 3m or they've moved more than 8m away
			// from where they started the spline, then don't recalculate their position
			if (Mathf.Abs(_splineEndPointOriginal.y - splineEndPoint.y) > 3f ||
				Vector3.Distance(_splineEndPointOriginal, splineEndPoint) > 8f)
			{
				return Vector3.Distance(_splineStartPoint, _splineEndPoint);
			}
		}

		// The arc is rebuilt only when the end point has changed, so a target that stands still
		// costs no rebuild per step.
		bool updateSpline = _splineEndPoint != splineEndPoint;
		_splineEndPoint = splineEndPoint;

		var distance = Vector3.Distance(_splineStartPoint, _splineEndPoint);

		if (updateSpline)
			_spline = PowerupProjectile.CalculateProjectileArc(_splineStartPoint, _splineEndPoint);

		return distance;
	}

	public float SplinePosition
	{
		get { return _splinePosition; }
		set
		{
			// The final tween value skips the last move and goes to OnSplineEndReached. The stop
			// and destroy after it still run when an override does neither.
			if (value == 1f)
			{
				OnSplineEndReached();
				StopTween();
				Destroy();
				return;
			}

			_splinePosition = value;
			RecalculateSpline(Target.GetWorldCenterPosition());
			var position = _spline.getPointOnPath(_splinePosition);
			transform.position = position;
			OnSplinePositionUpdated();
		}
	}

	protected virtual void OnSplineEndReached()
	{
		StopTween();
		Destroy();
	}

	protected virtual void OnSplinePositionUpdated()
	{
	}

	private void StopTween()
	{
		if (_tween != null)
		_tween.destroy();

		_tween = null;
	}

	protected override void OnDestroy()
	{
		base.OnDestroy();

		StopTween();
		// The callback is cleared after firing, so a reused instance does not fire a stale one.
		_onDestroyCallback.TryCall();
		_onDestroyCallback = null;
		Target = null;
	}

	#region IAttackHitSender

	public float LookAngle { get { return Target.gameObject.transform.eulerAngles.y - 180f; } }
	public float HitPoints { get { return float.MaxValue; } }
	public bool IsGrounded { get { return false; } }
	public Vector3 GetWorldCenterPosition() { return transform.position; }
	GameObject IAttackHitSender.gameObject { get { return gameObject; } }

	#endregion
}
