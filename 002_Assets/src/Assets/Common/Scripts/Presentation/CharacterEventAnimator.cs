using System.Collections;
using UnityEngine;
using ZensaLor;

[ExecuteInEditMode]
public class CharacterEventAnimator : MonoBehaviour {

	[System.Serializable]
	public class CharacterEventBinding {
		public CharacterEvent	_characterEvent;
		public AnimationClip	_animationClip;
		public bool				_mustWaitUntilComplete;
		public float			_crossFadeIdleAtPercent = 0.95f;

		/// <summary>
		/// Cached on first read. Assigning a different _animationClip later does not change the
		/// returned name.
		/// </summary>
		private string _animationClipName;
		public string AnimationClipName {
			get {
				if(_animationClipName == null)
					_animationClipName = _animationClip.name;
				return _animationClipName;
			}
		}
	}

	public enum CharacterEvent {
		Walk,
		Run,
		Jump,
		JumpDouble,
		JumpWallLeft,
		JumpWallRight,
		Land,
		Attack,
		AttackCharge,
		AttackDropSlash,
		AttackUppercut,
		KnockedBack,
		MidAir,
		FallOver,
		Defend,
		Idle,
		Die
	}

	public delegate bool IsGroundedDelegate();

	private CharacterEventBinding		_currentCharacterEventBinding;
	private System.Action<CharacterEvent> _onEventCompleteCallBack;
	private IsGroundedDelegate			_isGroundedDelegate;

	public Animation					_target;
	public AnimationClip				_animationMidAirLoop;
	public CharacterEventBinding[]		_characterEventBindings;
	[SerializeField] AnimationClip		_loopingAnimationClip;	// overridden by current anim

	public void Initialize(IsGroundedDelegate isGroundedDelegate, System.Action<CharacterEvent> OnEventComplete) {
		_onEventCompleteCallBack = OnEventComplete;
		_isGroundedDelegate = isGroundedDelegate;
	}

	/// <summary>
	/// The first binding for an event wins, so duplicate bindings are never reached.
	/// </summary>
	protected virtual CharacterEventBinding GetBindingForEvent(CharacterEvent characterEvent) {
		foreach(CharacterEventBinding binding in _characterEventBindings) {
			if(binding._characterEvent == characterEvent)
				return binding;
		}
		return null;
	}

	public bool LastCharacterEventIs(CharacterEvent characterEvent) {
		return _currentCharacterEventBinding != null && _currentCharacterEventBinding._characterEvent == characterEvent;
	}

	public bool IsHandlingAnyEvent {
		get {
			// enabled is checked too, because StopAllEventsInternal disables the component.
			return _target.enabled && _target.isPlaying;
		}
	}

	public bool IsHandlingEvent(CharacterEvent characterEvent) {
		return _currentCharacterEventBinding != null && _currentCharacterEventBinding._characterEvent == characterEvent && _target.IsPlaying(_currentCharacterEventBinding.AnimationClipName);
	}

	public void StopAllEvents() {
		var binding = GetBindingForEvent(CharacterEvent.Idle);

		if (binding != null) {
			_target.Play(binding._animationClip.name);
			// stop the animation next frame, to force an animation update once (to make sure the update loop has the target animation as first animation internally, e.g. the idle)
			ActionUtils.CallNextFrame(this, StopAllEventsInternal);
		} else {
			StopAllEventsInternal();
		}
	}

	/// <summary>
	/// Stops both local coroutines and CoroutineManager ones so no pending fade restarts an
	/// animation after the stop.
	/// </summary>
	private void StopAllEventsInternal() {
		StopAllCoroutines();
		CoroutineManager.StopAllCoroutines(this);
		_target.Stop();
		_target.enabled = false;
	}

	public virtual void HandleEvent(CharacterEvent characterEvent) {
		// sanity check
		if(_target == null) {
			Log.Warning(this, "Cannot play {0} on a null target", characterEvent);
			return;
		}

		// check if the last event is currently playing and we should wait
		if(_currentCharacterEventBinding != null && _currentCharacterEventBinding._mustWaitUntilComplete && _target.IsPlaying(_currentCharacterEventBinding.AnimationClipName)) {
			// abort
			Log.Warning(this, "Tried to play {0} while still playing {1}, ignoring", characterEvent, _currentCharacterEventBinding._characterEvent);
			return;
		}

		// otherwise, find the one we want, and play it
		CharacterEventBinding selectedBinding = GetBindingForEvent(characterEvent);
		if(selectedBinding == null) {
			Log.Warning(this, "Found no binding for event {0}, ignoring", characterEvent);
			return;
		}

		// Other events keep the previous looping clip. Die clears it so nothing fades back after
		// dying.
		switch(characterEvent) {
			case CharacterEvent.Die:
				_loopingAnimationClip = null;
				break;
			case CharacterEvent.Walk:
			case CharacterEvent.Run:
			case CharacterEvent.Idle:
				_loopingAnimationClip = selectedBinding._animationClip;
				break;
		}

		_currentCharacterEventBinding = selectedBinding;
		PlayAnimationThenIdle(selectedBinding);
	}

	protected virtual bool IsGrounded {
		get {
			// Without a delegate the character counts as always grounded, so events complete right
			// after the first wait.
			return _isGroundedDelegate == null || _isGroundedDelegate();
		}
	}

	private void PlayAnimationThenIdle(CharacterEventBinding characterEventBinding) {
		// Replaying the same clip would restart it and cancel the running completion coroutine.
		if(_target.IsPlaying(characterEventBinding.AnimationClipName)) {
			// do not play twice
			return;
		}

		// enable animation if disabled
		StopAllCoroutines();
		CoroutineManager.StopAllCoroutines(this);
		if(!_target.enabled) {
			_target.enabled = true;
		}

		// default
		if(characterEventBinding._animationClip == _loopingAnimationClip) {
			// Looping clips only cross-fade and never invoke the completion callback.
			_target.CrossFade(characterEventBinding.AnimationClipName);
		}
		else {
			StartCoroutine(PlayAnimationThenIdleCR(characterEventBinding));
		}
	}

	/// <summary>
	/// Example: a 1.0 s clip with _crossFadeIdleAtPercent 0.95 waits 0.95 s before the grounded
	/// check.
	/// </summary>
	IEnumerator PlayAnimationThenIdleCR(CharacterEventBinding characterEventBinding) {
		_target.CrossFade(characterEventBinding.AnimationClipName);

		// skip if played clip is mid air clip (would not get into mid air otherwise)
		if(characterEventBinding._animationClip != _animationMidAirLoop) {

			// NOTE: for just the JUMP unity behaves etc. well, but the mid air transition was choppy for "JumpAndSomethingElse"
			// wait some short time until checking if the hero is not grounded, because we should play the midair transition clip only when in mid air for at least some time
			yield return new WaitForSeconds(characterEventBinding._animationClip.length * characterEventBinding._crossFadeIdleAtPercent);
	
			// if not grounded by now, fade into mid air anim
			if(!IsGrounded && _animationMidAirLoop != null) {
				// fade into mid air
				_target.CrossFade(_animationMidAirLoop.name);
			}
		}

		// then wait until we have "landed" (i.e. became grounded again)
		while(!IsGrounded) {
			// Polls once per frame until grounded. The callback fires before the fade back to the
			// loop.
			yield return new WaitForEndOfFrame();
		}

		// notify...
		if(_onEventCompleteCallBack != null)
			_onEventCompleteCallBack(characterEventBinding._characterEvent);

		// ...and fade into idle (since we landed, we want to idle)
		if(_loopingAnimationClip != null && _loopingAnimationClip != characterEventBinding._animationClip) {	// important to check, since we just might land again before the anim began
			_target.CrossFade(_loopingAnimationClip.name);
		}
	}
}
