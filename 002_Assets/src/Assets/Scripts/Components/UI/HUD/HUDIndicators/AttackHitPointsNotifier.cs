/*
 * Pooled floating label that shows the score points of one attack hit. Notify sets it up, and
 * Update then moves it along a ballistic arc in NGUI screen space, offset from the hit target's
 * projected position. It fades as it falls and returns itself to the pool when done. For the
 * attack types listed in FollowAttackHitReceiver the label keeps following the receiver; for other
 * types it stays where it started. Hide and OnDisable share _wasManuallyDisabled, so the pool
 * return runs once whichever path comes first.
 */
using System;
using UnityEngine;

public class AttackHitPointsNotifier : PoolableObject
{
	public UILabel _labelPoints;

	public Vector2 _velocityYRange = new Vector2(20.0f, 30.0f);
	public Vector2 _velocityXRange = new Vector2(20.0f, 30.0f);
	public float _gravity = 9.81f;

	private Vector3 _targetWorldPosition;
	private Vector2 _screenPositionOffset;
	private Vector2 _velocity;
	private float _velocityYOriginal;

    private bool _wasManuallyDisabled;
    private AttackHit _attackHit;

    /// <summary>
    /// Static, so it alternates across all instances: successive hits drift left, then right.
    /// </summary>
    private static bool _moveLeft;

	public void Notify(AttackHit attackHit)
	{
        _attackHit = attackHit;
		_screenPositionOffset = Vector2.zero;
		// The vertical speed is sqrt(2·h·g), the launch speed that reaches height h under gravity
		// g; h = 25 and g = 9.81 give about 22.1.
		_velocity = new Vector2(UnityEngine.Random.Range(_velocityXRange.x, _velocityXRange.y) * (AttackHitPointsNotifier._moveLeft ? -1.0f : 1.0f), Mathf.Sqrt(2.0f * UnityEngine.Random.Range(_velocityYRange.x, _velocityYRange.y) * _gravity));
		_velocityYOriginal = _velocity.y;
        _moveLeft = !_moveLeft;

	    _labelPoints.alpha = 1.0f;
	    _labelPoints.text = _attackHit.ScorePoints.ToString("N0");
        _wasManuallyDisabled = false;
        gameObject.SetActive(true);

	    // Running Update at once places the label over the receiver before its first frame and
	    // captures the target position.
	    Update();

        // For attack types that do not follow, the reference is dropped, so later updates keep the
        // position captured above.
        if (_attackHit != null && FollowAttackHitReceiver(_attackHit) == false)
        {
            _attackHit = null;
        }
	}

    private bool FollowAttackHitReceiver(AttackHit attackHit)
	{
        switch (attackHit.AttackType)
		{
			case AttackType.HammerChop:
			case AttackType.SwordSwing:
            case AttackType.HammerChopBlast:
            case AttackType.DragonDash:
            case AttackType.Uppercut:
            case AttackType.Chop360:
				return true;
		}
		return false;
	}

	private void Update()
	{
        // Without a hit to follow, the last known position is kept.
        _targetWorldPosition = _attackHit != null ? _attackHit.Receiver.GetWorldCenterPosition() : _targetWorldPosition;

	    // A target with a smaller z than the player's center is behind the player, and the label
	    // is removed.
	    if (_targetWorldPosition.z < SingletonMonoBehaviour<PlayerController>.instance.GetWorldCenterPosition().z)
		{
	        Hide();
		}

	    var screenTargetPosition = NGUIExtensions.WorldToNGUIScreenPoint(_targetWorldPosition);

        _velocity.y -= _gravity * Time.deltaTime;
		_velocity.y = Mathf.Max(_velocity.y, -_gravity);

        _screenPositionOffset.y += _velocity.y;
		_screenPositionOffset.x += _velocity.x * Time.deltaTime;
        transform.SetLocalPosition(screenTargetPosition.x + _screenPositionOffset.x, screenTargetPosition.y + _screenPositionOffset.y, float.PositiveInfinity);

		if (_velocity.y < 0.0f)
		{
			// Alpha falls from 1 in proportion to the downward speed relative to the launch speed.
			_labelPoints.alpha = 1.0f - Mathf.Clamp01(_velocity.y / (-_velocityYOriginal));
		}

		// Removed once the label has dropped below its start by the launch speed's magnitude.
		if (_screenPositionOffset.y <= -_velocityYOriginal)
		{
	        Hide();
		}
	}

    private void Hide()
    {
        _wasManuallyDisabled = true;
        _attackHit = null;
        ObjectPoolController.Destroy(gameObject);
    }

    private void OnDisable()
    {
        // Covers disabling from outside; the flag set in Hide keeps Hide from running a second
        // time.
        if (_wasManuallyDisabled == false)
        {
            Hide();
        }
    }
}
