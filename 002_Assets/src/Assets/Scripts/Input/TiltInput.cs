/*
 * Turns the accelerometer's x axis into a signed sideways speed for the player and rotates this
 * object toward the tilt. GetTiltInput smooths the reading with a JitterFilter and maps its
 * magnitude through _accelerometerRange to the range -1..1. CalculatePositionChange scales that by
 * _tiltMaxAcceleration, optionally through an accelerate curve. StartTiltLock can override the
 * reading with a fixed tilt, blended toward the live input as a GoKit tween raises
 * InputOverrideLockPercent to 1; the override ends when the tween completes or when the last
 * output leaves the locked side's full-tilt range. Start must run before the other methods,
 * because it creates the filter and reads the position limit from PlayerController.
 */
using UnityEngine;
using ZensaLor;

/// <summary>
/// Class used to read accelerometer and output a charater controller position
/// </summary>
public class TiltInput : MonoBehaviour {
#region Properties
    public float _turnMaxPositionAngle = 45f;
    public float _tiltMaxAcceleration = 1f;
    public int _jitterFilterDepth = 6;
    public bool _useInterpolator = false;
    public float _interpolatorFactor = 1f;
    public Vector2 _accelerometerRange;
    public GoEaseType _tiltLockEaseType = GoEaseType.ExpoOut;
    public float _tiltLockBlendDuration = 1f;
    public float _tiltLockBlendDelay = .2f;
    public float _tiltLockValue = .7f;
#endregion

    public float InputOverrideLockPercent { get; set; }
    private bool IsInputOverrideLockOn { get { return _inputOverrideLockTween != null; } }
    private float _inputOverrideLockValue = 0f;
    private AbstractGoTween _inputOverrideLockTween;
    private float _tiltMaxPosition;
    private JitterFilter _accelerometerInputJitterFilter;
    private float _lastTiltInput;
    private float _lastAcceleration;

    public void Start() {
        _tiltMaxPosition = PlayerController.instance._positionXMax;
        _accelerometerInputJitterFilter = new JitterFilter(_jitterFilterDepth, Input.acceleration.x);
    }

    /// <summary>
    /// Returns a speed, not a position. The caller's current x plus this frame's movement is used
    /// only to return 0 when the result would pass ±_tiltMaxPosition. While Time.timeScale is 0,
    /// the last speed is returned and nothing is recomputed.
    /// </summary>
    public float CalculatePositionChange(float positionCurrent) {
        if (Time.timeScale == 0) {
            return _lastAcceleration;
        }
        float tiltInput = GetTiltInput();

        _lastAcceleration = _useInterpolator ? GetAccelerateInterpolator(tiltInput * _tiltMaxAcceleration) : tiltInput * _tiltMaxAcceleration;

        float characterRotation = _useInterpolator ? GetAccelerateInterpolator(tiltInput) : tiltInput;
        // An output of ±1 turns the object by ±_turnMaxPositionAngle degrees around Y.
        transform.rotation = Quaternion.Euler(0, characterRotation * _turnMaxPositionAngle, 0);

        _lastTiltInput = tiltInput;
        float result = positionCurrent + (_lastAcceleration * Time.deltaTime);

        if ((result < 0f && result < -_tiltMaxPosition) || (result > 0f && result > _tiltMaxPosition))
            return 0;
        else
            return _lastAcceleration;
    }

    /// <summary>
    /// Applies the curve to the magnitude and then restores the sign, so left and right tilt
    /// respond symmetrically.
    /// </summary>
    private float GetAccelerateInterpolator(float value) {
        if (value < 0) {
            return Interpolators.getAccelerateInterpolation(Mathf.Abs(value), _interpolatorFactor) * -1;
        }
        return Interpolators.getAccelerateInterpolation(value, _interpolatorFactor);
    }

    public float GetTiltInput() {
        float accelerometerInput = _accelerometerInputJitterFilter.GetFilteredValue(Input.acceleration.x);
        float absoluteInput = Mathf.Abs(accelerometerInput);

        float rawInput = 0;

        // Example with range (0.1, 0.5): a filtered -0.3 gives (0.3 - 0.1) / 0.4 = 0.5 and then
        // -0.5; magnitudes above 0.5 give ±1, and those below the range give 0.
        if (EvlanixMath.IsWithinRange(absoluteInput, _accelerometerRange)) {
            rawInput = Mathf.Clamp01((absoluteInput - _accelerometerRange.x) / (_accelerometerRange.y - _accelerometerRange.x));
        } else if (absoluteInput > _accelerometerRange.y) {
            rawInput = 1f;
        }
        if (accelerometerInput < 0f)
            rawInput = rawInput * -1f;
        if(IsInputOverrideLockOn) {
            return GetLockedInputValue(rawInput);
        }
        return rawInput;
    }

    /// <summary>
    /// Blends from the lock value toward the live input as InputOverrideLockPercent rises: lock -1,
    /// input 0.2 and percent 0.5 give -1 - (-1.2 * 0.5) = -0.4.
    /// </summary>
    private float GetLockedInputValue(float currentInput) {
        if (TryStopInputOverrideLock(currentInput))
            return CurrentInput;
        var rawDif = (_inputOverrideLockValue - currentInput);
        var inputValue = _inputOverrideLockValue - (rawDif * InputOverrideLockPercent);
        return inputValue;
    }

    /// Simulates setting of accelerometerInput using the the tilt lock values
    public void StartTiltLock(bool lockLeft, float tiltToAngle = 0f) {
        // A zero angle means a full lock. Otherwise the angle is taken as a fraction of
        // _turnMaxPositionAngle, so 22.5 of 45 gives 0.5, negated for a left lock.
        tiltToAngle = tiltToAngle == 0 ? _turnMaxPositionAngle : Mathf.Abs(tiltToAngle);
        float tiltLockValue = tiltToAngle / _turnMaxPositionAngle;
        tiltLockValue = lockLeft ? -tiltLockValue : tiltLockValue;
        // Any earlier lock tween is destroyed and the percent starts at 0, so the output holds at
        // the lock value through the blend delay.
        StopInputOverride();
        InputOverrideLockPercent = 0;
        _inputOverrideLockValue = tiltLockValue;
        _inputOverrideLockTween = Go.to(this, _tiltLockBlendDuration, new GoTweenConfig()
            .floatProp("InputOverrideLockPercent", 1, true)
            .setEaseType(GoEaseType.ExpoOut)
            .setDelay(_tiltLockBlendDelay)
            .onComplete(OnInputOverrideLockComplete));
    }

    /// <summary>
    /// Uses CurrentInput, the previous output, which during a lock is itself the blended value.
    /// Once it is no longer at full tilt on the locked side, the lock is cancelled and that
    /// previous value is returned for this frame.
    /// </summary>
    private bool TryStopInputOverrideLock(float currentInput) {
        if (_inputOverrideLockValue < 0 && !IsFullTiltLeft ||
           _inputOverrideLockValue > 0 && !IsFullTiltRight)
        {
            StopInputOverride();
            return true;
        }
        return false;
    }

    public void OnInputOverrideLockComplete(AbstractGoTween tween) {
        // Only drops the tween reference, which turns the lock off; GetTiltInput returns raw input
        // again from then on.
        _inputOverrideLockTween = null;
    }

    public void StopInputOverride() {
        if(_inputOverrideLockTween != null)
            _inputOverrideLockTween.destroy();
        _inputOverrideLockTween = null;
        InputOverrideLockPercent = 0f;
        _inputOverrideLockValue = 0f;
    }

    public float CurrentInput
    {
        get { return _lastTiltInput; }
    }

    public bool IsFullTiltRight
    {
        get { return CurrentInput >= _tiltLockValue; }
    }

    public bool IsFullTiltLeft
    {
        get { return CurrentInput <= -_tiltLockValue; }
    }

    public bool IsTiltingRight {
        get { return CurrentInput > 0; }
    }

    public bool IsTiltingLeft {
        get { return CurrentInput < 0; }
    }
}
