/*
 * While enabled, rotates the transform by _rotationAmount relative to its current local Euler
 * angles, with easing and looping. The tween is removed on disable, so each enable starts a fresh
 * rotation from wherever the transform is.
 */
using UnityEngine;

public class Rotate : MonoBehaviour {

	public float _duration;
	public Vector3 _rotationAmount;
	public GoEaseType _easeType;
	public int _iterations = -1;
	public GoLoopType _loopType = GoLoopType.PingPong;

	private AbstractGoTween _tween;

	private void OnEnable()
	{
		_tween = Go.to(transform.transform, _duration, new GoTweenConfig().localEulerAngles(_rotationAmount, true).setEaseType(_easeType).setIterations(_iterations, _loopType));
	}

	private void OnDisable()
	{
		Go.removeTween(_tween);
	}

}
