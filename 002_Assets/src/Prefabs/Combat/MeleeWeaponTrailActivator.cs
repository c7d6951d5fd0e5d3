/*
 * Turns a weapon trail on while any listed animation clip is playing inside its frame window.
 * Start converts each entry's frame range to seconds against the source Animation. Update then
 * checks the entries in order every frame and sets the trail's Emit flag from the first match.
 */
using System;
using UnityEngine;

public class MeleeWeaponTrailActivator : MonoBehaviour
{
	public MeleeWeaponTrail _target;
	public Animation _source;
	public TrailAnimation[] _trailAnimations;

	[Serializable]
	public class TrailAnimation
	{
		public AnimationClip _animationClip;
		public int _frameStart;
		public int _frameEnd;
		private AnimationState _animationState;
		private Animation _animation;

		private float _startTime;
		private float _endTime;

		public void Initialize(Animation animation)
		{
			float framesPerSecond = _animationClip.frameRate;
			// The frame range becomes seconds from the clip's frame rate, e.g. frames 6 to 12 at
			// 30 fps give 0.2 to 0.4 seconds.
			_startTime = _frameStart / framesPerSecond;
			_endTime = _frameEnd / framesPerSecond;

			_animation = animation;
			_animationState = _animation[_animationClip.name];
		}

		public bool ShouldEmitTrail()
		{
			if (!_animation.IsPlaying(_animationClip.name))
				return false;

			// A start and end frame of zero means the trail emits for the whole clip.
			if (_frameStart == 0 && _frameEnd == 0)
				return true;

			float time = _animationState.time;
			if (time >= _startTime && time <= _endTime)
				return true;

			return false;
		}
		
	}

	public void Start()
	{
		foreach (TrailAnimation trailAnimation in _trailAnimations)
			trailAnimation.Initialize(_source);
	}

	public void Update()
	{
		foreach (TrailAnimation trailAnimation in _trailAnimations)
		{
			if (trailAnimation.ShouldEmitTrail())
			{
				_target.Emit = true;
				return;
			}
		}
		_target.Emit = false;
	}
}
