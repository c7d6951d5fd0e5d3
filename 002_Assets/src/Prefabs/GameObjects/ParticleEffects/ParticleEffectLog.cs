/*
 * A log hangs kinematic for a delay, then falls under physics. An instant-death floor trigger
 * picks a water or lava splash by collider name, and the next collision plays it. Once the log
 * stops spinning, FixedUpdate sinks it 3 units over two seconds. Game end or warp-zone exit
 * returns it to the pool, and OnDestroy removes those event handlers.
 */
using UnityEngine;
using System;
using ZensaLor;

public class ParticleEffectLog : ParticleEffectShuriken
{
	public GameObject _log;

	public Vector3 _logStartEulerAngles = new Vector3(315, 307, 270);
	public float _gravityDelay = 0.5f;

	private bool _hasHitFloor = false;
	private bool _hasSunkThroughFloor = false;
	private AbstractGoTween _lavaSinkTween;

	private string _particleEffectName;

	protected override void Awake()
	{
		// Cleared before base.Awake runs, so the base Awake sees auto-destruct turned off.
		_autoDestruct = false;

		base.Awake();

		_particleEffectName = null;

		_hasHitFloor = false;
		_hasSunkThroughFloor = false;

		rigidbody.isKinematic = true;
		rigidbody.angularDrag = 0.05f;

		this.CallDelayed(_gravityDelay, StartGravity);
		GameStatus.OnGameEnd += GameStatus_OnGameEnd;
		PlayerController.OnWarpZoneExit += PlayerController_OnWarpZoneExit;
	}

	void PlayerController_OnWarpZoneExit(bool isPlayerRespawn)
	{
		Destroy();
	}

	void GameStatus_OnGameEnd()
	{
		Destroy();
	}

	void OnTriggerEnter(Collider other)
	{
		if (!IsInstantKillTriggerFloorCollision(other))
			return;

		if (other.name.Contains("Water"))
			_particleEffectName = "WaterSplash";
		else if (other.name.Contains("Lava"))
			_particleEffectName = "LavaSplash";
	}

	void OnCollisionEnter(Collision collision)
	{
		// Collisions before a water or lava trigger is entered are ignored, and only the first
		// collision after that plays a splash.
		if (_hasHitFloor || string.IsNullOrEmpty(_particleEffectName))
			return;

		_hasHitFloor = true;

		ParticleEffectManager.Play(_particleEffectName, transform.position);
		
		rigidbody.angularDrag = 10f;
	}

	void FixedUpdate()
	{
		if (!_hasHitFloor)
			return;
		
		if (!_hasSunkThroughFloor)
		{
			// Sinking waits until angular velocity is exactly zero, which the raised drag of 10
			// helps reach.
			if (rigidbody.angularVelocity.sqrMagnitude == 0f)
			{
				_hasSunkThroughFloor = true;

				StartLavaSinkTween();
			}
		}
	}
	
	private void StartLavaSinkTween()
	{
		// Kinematic so physics does not fight the tween, which moves the log down 3 on Y relative
		// to where it settled.
		rigidbody.isKinematic = true;

		_lavaSinkTween = Go.to(
			transform,
			2f,
			new GoTweenConfig()
				.position(new Vector3(0, -3, 0), true)
				.setEaseType(GoEaseType.CircIn));
	}

	private void StopLavaSinkTween()
	{
		if (_lavaSinkTween != null)
			_lavaSinkTween.destroy();
		
		_lavaSinkTween = null;
	}

	private bool IsInstantKillTriggerFloorCollision(Collider other)
	{
		return other.GetObjectTag() == ObjectTag.TriggerInstantDeath &&
					other.gameObject.layer == LayerMask.NameToLayer(ObjectTag.Floor.ToString());
	}

	private void StartGravity()
	{
		rigidbody.isKinematic = false;
		rigidbody.WakeUp();
	}

	protected override void OnDestroy()
	{
		base.OnDestroy();

		StopLavaSinkTween();

		GameStatus.OnGameEnd -= GameStatus_OnGameEnd;
		PlayerController.OnWarpZoneExit -= PlayerController_OnWarpZoneExit;
	}
}
