/*
 * Drives the animator's look-at IK toward a point half the player's height above the player's
 * world center, unless the player is dead. While CanLookAtPlayer is true the weight factor ramps
 * up and reaches full in one second. Clearing the flag or disabling the component drops it to zero
 * at once.
 */
using UnityEngine;
using ZensaLor;

public class ObstacleEnemyAnimatorIKController : MonoBehaviour
{
	public Animator _animator;

	bool _canLookAtPlayer = false;
	float _lookWeightFactor = 0.0f;
	
	public bool CanLookAtPlayer
	{
		get { return _canLookAtPlayer; }
		set {
			_canLookAtPlayer = value;
			
			if (_canLookAtPlayer == false)
				_lookWeightFactor = 0.0f;
		}
	}	
	
	void OnAnimatorIK(int layerIndex)
	{
		if ((CanLookAtPlayer == false && _lookWeightFactor == 0)
			|| SingletonMonoBehaviour<PlayerController>.instance.IsDead)
		{	
			return;
		}
		
		if (CanLookAtPlayer && _lookWeightFactor < 1)
			_lookWeightFactor = Mathf.Clamp01(_lookWeightFactor + Time.deltaTime * 1.0f);
		else if (CanLookAtPlayer == false && _lookWeightFactor > 0)
			_lookWeightFactor = Mathf.Clamp01(_lookWeightFactor - Time.deltaTime * 0.25f);
		
		Vector3 lookAtPosition = SingletonMonoBehaviour<PlayerController>.instance.GetWorldCenterPosition();
		lookAtPosition.y += SingletonMonoBehaviour<PlayerController>.instance.Height / 2.0f;
		
		// The final look-at weight is capped at 0.8, so even a full ramp blends the aim with the
		// animated head pose.
		_animator.SetLookAtWeight(0.8f * _lookWeightFactor);
		_animator.SetLookAtPosition(lookAtPosition);
	}
	
	void OnDisable()
	{
		_lookWeightFactor = 0;
		_canLookAtPlayer = false;
	}
}
