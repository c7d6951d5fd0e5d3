/*
 * Keeps an object invincible for _invincibleTime seconds after StartTimer, optionally flashing its
 * renderer by swapping in a flashing shader and ping-ponging its alpha. StopTimer, called by the
 * delayed action or directly, restores the shader and colour.
 */
using UnityEngine;
using ZensaLor;

public class InvincibilityTimer : MonoBehaviour {

	public float	_invincibleTime = 2f;
	public Material	_flashingShaderMaterial;
	public bool		_flashOpacity = true;	// gui flashing is true, hero visual is false
	public float	_flashSpeed = 0.4f;
	public float	_minOpacity = 0.5f;
	public Renderer _target;

	private bool _isRunning;
	private Shader _originalShader;
	private Color _originalColor;
	private AbstractGoTween _fadeTween;

	public void Awake() {
		if(_flashOpacity) {
			_originalShader = _target.material.shader;
			_originalColor = _flashingShaderMaterial.color;
		}
	}

	public void StartTimer() {
		// A restart while running only cancels the pending delayed StopTimer, so the full time
		// starts again; the shader and tween stay as they are.
		if(_isRunning) {
			CoroutineManager.StopAllCoroutines(this);
		}else{
			if(_flashOpacity) {
				_target.sharedMaterial.shader = _flashingShaderMaterial.shader;
				StartFadeTween(_flashSpeed);
			}
		}
		_isRunning = true;
		ActionUtils.CallDelayed(this, _invincibleTime, StopTimer);
	}

	private void StopFadeTween() {
		if(_fadeTween != null) {
			_fadeTween.destroy();
		}
		_fadeTween = null;
	}

	private void StartFadeTween(float time) {
		Color newColor = _originalColor;
		newColor.a = _minOpacity;
		// Iterations of -1 loop forever, each leg taking the given time, until StopFadeTween
		// destroys the tween.
		_fadeTween = Go.to(_target.material, time, new GoTweenConfig()
					.materialColor(newColor, "_Color", false)	// is non-relative
					.setIterations(-1, GoLoopType.PingPong));
	}

	public void StopTimer() {
		if(!_isRunning)
			return;
		_isRunning = false;
		CoroutineManager.StopAllCoroutines(this);
		if(_flashOpacity) {
			_target.sharedMaterial.shader = _originalShader;
			StopFadeTween();
			_target.material.color = _originalColor;
		}
	}

	public bool IsRunning {
		get {
			return _isRunning;
		}
	}
}
