/*
 * A power ball grows and fades in on Start. While the player keeps dragon dashing, it follows a
 * hand, faces the camera and spins each frame. It then shrinks out and returns to the pool.
 * TweenPosition drives both scale and tint alpha from 0 to 1. Initialize must run before the first
 * LateUpdate, because it sets the hand and the dashing flag.
 */
using UnityEngine;

public class ParticleEffectDragonDashPowerBall : ParticleEffect
{
	public float _tweenInDuration = 5f;
	public float _tweenOutDuration = 5f;
	public float _rotationSpeed = 100f;

	private AbstractGoTween _tween;
	private float _tweenPosition;
	private float _tintColorAlphaMax;
	private Material _material;

	private Vector3 _originalScale = Vector3.zero;

	private bool _isFirstAwakeCall = true;

	private bool _wasDragonDashingLastFrame;
	private Transform _powerBallHand;

	protected override void Awake()
	{
		base.Awake();

		// Awake can run again when the pooled object is reused, so the full scale and alpha are
		// captured only once; reading them later could pick up shrunk values.
		if (_isFirstAwakeCall)
		{
			_originalScale = this.transform.localScale;
			_material = this.renderer.material;
			_tintColorAlphaMax = _material.GetTintColor().a;
			_isFirstAwakeCall = false;
		}
	}

	protected override void Start()
	{
		base.Start();

		TweenIn();
	}

	public void Initialize(Transform powerBallHand)
	{
		_powerBallHand = powerBallHand;

		_wasDragonDashingLastFrame = true;
	}

	private void LateUpdate()
	{
		// Once this is false it stays false, so TweenOut fires only on the first frame after
		// dashing ends.
		bool isDragonDashing = _wasDragonDashingLastFrame && SingletonMonoBehaviour<PlayerController>.instance.IsAttackingDragonDash;

		if (!isDragonDashing && _wasDragonDashingLastFrame)
			TweenOut();

		_wasDragonDashingLastFrame = isDragonDashing;
		
		this.transform.position = _powerBallHand.position;
		this.transform.LookAt(Camera.main.transform, this.transform.up);
		this.transform.Rotate(0, 0, _rotationSpeed * Time.deltaTime, Space.Self);
	}

	private void TweenIn()
	{
		TweenPosition = 0f;
		StopTween();

		_tween = Go.to(
			this,
			_tweenInDuration,
			new GoTweenConfig()
				.floatProp("TweenPosition", 1f));
	}

	private void TweenOut()
	{
		StopTween();

		_tween = Go.to(
			this,
			_tweenOutDuration,
			new GoTweenConfig()
				.floatProp("TweenPosition", 0f)
				.onComplete(delegate(AbstractGoTween tween)
				{
					StopTween();

					Destroy();
				})
			);
	}

	public float TweenPosition
	{
		get { return _tweenPosition; }
		set
		{
			_tweenPosition = value;

			transform.localScale = _originalScale * _tweenPosition;
			_material.SetTintColorAlpha(_tintColorAlphaMax * _tweenPosition);
		}
	}

	private void StopTween()
	{
		if (_tween != null)
			_tween.destroy();
		
		_tween = null;
	}
}
