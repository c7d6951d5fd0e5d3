/*
 * Pooled, flashing HUD marker pinned above the source of an attack. Awake records the scale,
 * starts the flash timer and subscribes to the events that end it; Initialize, called after
 * spawning, sets the parent, scale and source. Each frame, when the timer expires, the marker gets
 * a random tilt and scale jitter, and it always tracks the source's screen position. Hide
 * unsubscribes and returns the marker to the pool when any of these happens: the source is hidden,
 * its special attack ends, the game ends or exits, the source passes behind the player, or the
 * source is null.
 */
using ZensaLor;
using UnityEngine;

public class AttackSourceNotifier : PoolableObject
{
	public IAttackHitSender _source;
	public float _flashInterval = 0.3f;
	public Vector2 _rotationRange = new Vector2(-15.0f, 15.0f);
    public Vector2 _scaleRange = new Vector2(0.8f, 1.1f);

	private Timer _timer;
	private Vector3 _originalLocalScale;

	protected override void Awake()
	{
	    base.Awake();

		_originalLocalScale = transform.localScale;

	    // The timer is created only once per object.
	    if (_timer == null)
	    {
            _timer = Timer.StartNew(_flashInterval);
	    }

		ObstacleEnemy.OnEndSpecialAttackNotify += ObstacleEnemy_OnEndSpecialAttackNotify;
		Obstacle.OnObstacleHidden += Obstacle_OnObstacleHidden;
        GameStatus.OnGameEnd += Hide;
        GameStatus.OnGameExit += Hide;
	}

    public void Initialize(Transform parent, Vector3 localScale, IAttackHitSender source)
	{
		transform.parent = parent;
        transform.localScale = localScale;
		// Replaces the scale recorded in Awake, so the jitter is relative to the scale passed in
		// here.
		_originalLocalScale = localScale;
        _source = source;
	}

	private void Obstacle_OnObstacleHidden(Obstacle obstacle)
	{
		// Casting both sides to object forces a plain reference comparison between the obstacle
		// and the interface-typed source.
		if ((object)obstacle == (object)_source)
		{
		    Hide();
		}
	}

	private void ObstacleEnemy_OnEndSpecialAttackNotify(IAttackHitSender attackHitSender)
	{
	    if (attackHitSender == _source)
	    {
            Hide();
	    }
	}

    private void Hide()
    {
        Obstacle.OnObstacleHidden -= Obstacle_OnObstacleHidden;
        ObstacleEnemy.OnEndSpecialAttackNotify -= ObstacleEnemy_OnEndSpecialAttackNotify;
        GameStatus.OnGameEnd -= Hide;
        GameStatus.OnGameExit -= Hide;
        _source = null;
        ObjectPoolController.Destroy(gameObject);
    }

	private void Update()
	{
		if (_timer.IsFinished(TimeType.RealTime))
		{
		    var rotation = UnityEngine.Random.Range(_rotationRange.x, _rotationRange.y);
			var scale = UnityEngine.Random.Range(_scaleRange.x, _scaleRange.y);

		    transform.SetEulerAngles(float.PositiveInfinity, float.PositiveInfinity, rotation);
			// With the default range, the size varies between 0.8 and 1.1 times the original
			// scale.
			transform.localScale = _originalLocalScale * scale;

			_timer.Restart();
		}

	    if (_source != null)
	    {
	        var customOffset = 0.0f;
	        var targetPosition = _source.GetWorldCenterPosition();
            
            if (_source is ObstacleEnemy)
            {
                // Half the capsule height moves the target from the enemy's center to its top.
                targetPosition.y += ((CapsuleCollider)_source.gameObject.collider).height / 2.0f;
                // Offsets are in NGUI units and are added after projection.
                customOffset = 10.0f;
            }
            else if (_source is ParticleEffectPowerupMolotov)
            {
                customOffset = 20.0f;
            }

            // A source with a smaller z than the player is behind the player.
            if (targetPosition.z < SingletonMonoBehaviour<PlayerController>.instance.transform.position.z)
            {
                Hide();
                return;
            }

	        var ngui = NGUIExtensions.WorldToNGUIScreenPoint(targetPosition);

            ngui.y += customOffset;

            transform.SetLocalPosition(ngui.x, ngui.y, float.PositiveInfinity);
	    }
	    else
	    {
	        Log.Error(this, "Unable to find target position");
            Hide();
	    }
	}
}
