/*
 * Reads touches, and in the editor the mouse and the "Jump", "Fire1" and d-pad buttons, and turns
 * them into game input events. A touch that begins on a powerup TapInputButton fires
 * OnPowerupButton. Other touches are mapped by screen zone to the Jump or Attack Button, whose
 * state decides double taps on press, long taps on release and a one-shot held-down signal.
 * Results go out through static events: OnTapInput for the classified tap, OnButtonDown and
 * OnButtonUp for raw edges, and OnButtonHeldDown once per held press. The component disables
 * itself in Awake, so Update runs only after something enables it, and disabling it rebuilds both
 * buttons and forgets tracked fingers.
 */
using System;
using ZensaLor;
using UnityEngine;
using System.Collections.Generic;

public class TapInput : SingletonMonoBehaviour<TapInput>
{

    public enum TapButtonType
    {
        None,
        Jump,
        Attack
    }

    public enum PowerupButtonType
    {
        Powerup1,
        Powerup2,
        Powerup3
    }

    public enum TapInputType
    {
        Jump,
        JumpDouble,
        JumpLong,
        Attack,
        AttackDouble,
        AttackLong,
        JumpAndAttack
    }

    /// <summary>
    /// Represents a tap on Jump or Attack
    /// </summary>
    public delegate void OnTapInputDelegate(TapInputType tapInputType);


    public static Action<PowerupButtonType> OnPowerupButton;
    public static Action<TapButtonType> OnButtonDown;
    public static Action<TapButtonType> OnButtonUp;
    public static Action<TapButtonType> OnButtonHeldDown;

    public float _comboTouchDelayMax = .5f;
    public float _doubleTouchDelayMax = .15f;
    public float _longTouchDelayMin = .4f;
    public float _heldDownDelay = 0.3f;
    /// <summary>
    /// Zones are fractions of the screen (x, y, width, height in 0..1) scaled by the screen size
    /// cached in Awake; by default the left half is Jump and the right half is Attack.
    /// </summary>
    public Rect _touchZoneJump = new Rect(0f, 0f, .5f, 1f);
    public Rect _touchZoneAttack = new Rect(.5f, 0f, .5f, 1f);
    /// <summary>
    /// Checked before the Jump and Attack zones; a touch inside any dead zone is ignored.
    /// </summary>
    public Rect[] _touchDeadZones;
    public TapInputButton _buttonPowerup1 = null;
    public TapInputButton _buttonPowerup2 = null;
    public TapInputButton _buttonPowerup3 = null;

    /// <summary>
    /// Current Input Method
    /// </summary>
    public static OnTapInputDelegate OnTapInput;
    /// <summary>
    /// Remembers which button each finger started on, keyed by Touch.fingerId, so the release goes
    /// to that button even if the finger has moved into another zone.
    /// </summary>
    private Dictionary<int, TapButtonType> _touchToTapButtonDictionary;
    private Button _buttonJump;
    private Button _buttonAttack;
    /// <summary>
    /// Captured once in Awake; zone tests keep using these dimensions afterwards.
    /// </summary>
    private Vector2 _screenSize;

    protected override void Awake()
    {
        // Singleton
        base.Awake();
        _screenSize.x = Screen.width;
        _screenSize.y = Screen.height;

        _touchToTapButtonDictionary = new Dictionary<int, TapButtonType>();

        ResetInput();

        // Disable on Default
        enabled = false;

        // Editor-only listener that logs each powerup press.
        if (Application.isEditor) {
            OnPowerupButton += (t) => {
                Log.Debug(this, "Powerup Button {0} Pressed", t);
            };
        }
    }

    /// Reset Current Input
    private void ResetInput() {
        // The buttons are rebuilt rather than reset, so changed inspector delays take effect and
        // any down, held or double-tap timing is lost.
        _buttonJump = new Button(TapButtonType.Jump, _doubleTouchDelayMax, _longTouchDelayMin, _heldDownDelay);
        _buttonAttack = new Button(TapButtonType.Attack, _doubleTouchDelayMax, _longTouchDelayMin, _heldDownDelay);
        _touchToTapButtonDictionary.Clear();
    }

    /// <summary>
    /// A button that is down when the component is disabled gets no OnButtonUp; its state is
    /// discarded along with the rebuilt buttons.
    /// </summary>
    private void OnDisable() {
        ResetInput();
    }

    #region Event Invokers

    /// <summary>
    /// Try calling On Tap Input Method
    /// </summary>
    private void TryOnTapInput(TapInputType tapInputType) {
        Log.Debug(this, "{0}", tapInputType);
        if (OnTapInput != null)
            OnTapInput(tapInputType);
    }
    #endregion

    /// <summary>
    /// Fires at most once per press, because clearing stops the held timer and only OnDown restarts
    /// it.
    /// </summary>
    private void TryFireOnButtonHeldDown(Button button)
    {
        if (button.IsBeingHeldDown)
        {
            button.ClearHeldDownFlag();
            ActionUtils.TryCall(OnButtonHeldDown, button.TapButtonType);
        }
    }

    /// <summary>
    /// Handles button UP/DOWN logic
    /// </summary>
    private void OnButton(Button button, bool down)
    {
        // OnDown runs before the both-down check, so the pressed button already counts as down. If
        // the other button is still held, the press reports JumpAndAttack instead of a single or
        // double tap, and OnButtonDown fires in every case.
        if (down)
        {
            bool isDouble = button.OnDown();

            if (_buttonAttack.IsDown && _buttonJump.IsDown)
            {
                TryOnTapInput(TapInputType.JumpAndAttack);
            }
            else
            {
                switch (button.TapButtonType)
                {
                    case TapButtonType.Attack:
                        TryOnTapInput(isDouble ? TapInputType.AttackDouble : TapInputType.Attack);
                        break;
                    case TapButtonType.Jump:
                        TryOnTapInput(isDouble ? TapInputType.JumpDouble : TapInputType.Jump);
                        break;
                }
            }
            if (OnButtonDown != null)
                OnButtonDown(button.TapButtonType);
        }
        else if (!down)
        {
            // Try Determine Long Tap
            if (button.OnUp())
            {
                // Only long releases produce a tap event; short releases send just OnButtonUp.
                switch (button.TapButtonType)
                {
                    case TapButtonType.Attack:
                        TryOnTapInput(TapInputType.AttackLong);
                        break;
                    case TapButtonType.Jump:
                        TryOnTapInput(TapInputType.JumpLong);
                        break;
                }
            }
            if (OnButtonUp != null)
                OnButtonUp(button.TapButtonType);
        }
    }

    /// <summary>
    /// Determines if the touch is in dead zone, jump zone, or attack zone
    /// </summary>
    private TapButtonType GetTouchedButton(Touch touch)
    {
        // Dead zones win over everything else. Among the play zones Jump is tested first, so where
        // the two rects overlap the touch goes to Jump.
        foreach (Rect touchDeadZone in _touchDeadZones)
        {
            if (IsTouchInZone(touch, touchDeadZone))
                return TapButtonType.None;
        }

        bool isJump = IsTouchInZone(touch, _touchZoneJump);
        if (isJump)
            return TapButtonType.Jump;
        bool isAttack = IsTouchInZone(touch, _touchZoneAttack);
        if (isAttack)
            return TapButtonType.Attack;
        return TapButtonType.None;
    }

    /// <summary>
    /// Scales the normalized zone to pixels and compares it with the touch position, which Unity
    /// reports in pixels from the bottom-left corner.
    /// </summary>
    private bool IsTouchInZone(Touch touch, Rect zone) {
        return (EvlanixMath.IsWithinRange(touch.position.x, zone.xMin * _screenSize.x, zone.xMax * _screenSize.x) &&
                            EvlanixMath.IsWithinRange(touch.position.y, zone.yMin * _screenSize.y, zone.yMax * _screenSize.y));
    }

    /// <summary>
    /// Only Began, Ended and Canceled are handled; Moved and Stationary touches are ignored, so
    /// sliding across zones never switches buttons.
    /// </summary>
    private void ProcessTouch(Touch touch)
    {
        TapButtonType touchedButton = TapButtonType.None;
        switch (touch.phase)
        {
            // Store The Touch in the Dictionary
            case TouchPhase.Began:
                // A touch taken by a powerup button is not stored, so its later end finds no entry
                // and produces no button event.
                if (TryProcessPowerupButtonTouches(touch.position)) {
                    return;
                }
                else {
                    touchedButton = GetTouchedButton(touch);
                    if(touchedButton != TapButtonType.None) {
                        // Removing first avoids the duplicate-key exception Add would throw if a
                        // stale entry for this finger id were still present.
                        _touchToTapButtonDictionary.Remove(touch.fingerId);
                        _touchToTapButtonDictionary.Add(touch.fingerId, touchedButton);
                        OnButton(touchedButton == TapButtonType.Jump ? _buttonJump : _buttonAttack, true);
                    }
                }
                break;
            case TouchPhase.Canceled:
            case TouchPhase.Ended:
                // A touch that began in a dead zone or outside both zones was never stored and is
                // skipped here.
                if (_touchToTapButtonDictionary.TryGetValue(touch.fingerId, out touchedButton)) {
                    _touchToTapButtonDictionary.Remove(touch.fingerId);
                    if (touchedButton != TapButtonType.None) {
                        OnButton(touchedButton == TapButtonType.Jump ? _buttonJump : _buttonAttack, false);
                    }
                }
                break;
        }
    }

    /// <summary>
    /// Handles touches on the powerup buttons
    /// </summary>
    private bool TryProcessPowerupButtonTouches(Vector2 touchPosition) {
        // The assignment inside each condition records the hit, and the else-if chain means a
        // point over several buttons fires only the first of 1, 2, 3.
        bool didHandleTouch = false;
        if (_buttonPowerup1 != null && (didHandleTouch = _buttonPowerup1.HitTest(touchPosition))) {
            ActionUtils.TryCall(OnPowerupButton, PowerupButtonType.Powerup1);
        }
        else if (_buttonPowerup2 != null && (didHandleTouch = _buttonPowerup2.HitTest(touchPosition))) {
            ActionUtils.TryCall(OnPowerupButton, PowerupButtonType.Powerup2);
        }
        else if (_buttonPowerup3 != null && (didHandleTouch = _buttonPowerup3.HitTest(touchPosition))) {
            ActionUtils.TryCall(OnPowerupButton, PowerupButtonType.Powerup3);
        }
        return didHandleTouch;
    }

    /// <summary>
    /// Held-down checks run every frame, after all presses and releases for that frame have been
    /// applied.
    /// </summary>
    public void Update()
    {
        // Get Touch
        if (Input.touchCount > 0)
        {
            foreach (Touch touch in Input.touches)
            {
                ProcessTouch(touch);
            }
        }

        if(Application.isEditor) {
            if(Input.GetMouseButtonDown(0)) {
                // In the editor a mouse click only reaches the powerup buttons; Jump and Attack
                // come from the named input buttons below.
                TryProcessPowerupButtonTouches(Input.mousePosition);
            }

            if (Input.GetButtonDown("Jump"))
            {
                OnButton(_buttonJump, true);
            }
            else if (Input.GetButtonUp("Jump"))
            {
                OnButton(_buttonJump, false);
            }

            if (Input.GetButtonDown("Fire1"))
            {
                OnButton(_buttonAttack, true);
            }
            else if (Input.GetButtonUp("Fire1"))
            {
                OnButton(_buttonAttack, false);
            }

            // Only one d-pad direction is handled per frame, checked in the order left, up, right.
            if (Input.GetButtonDown("DPadLeft"))
            {
                ActionUtils.TryCall(OnPowerupButton, PowerupButtonType.Powerup1);
            }
            else if (Input.GetButtonDown("DPadUp"))
            {
                ActionUtils.TryCall(OnPowerupButton, PowerupButtonType.Powerup2);
            }
            else if (Input.GetButtonDown("DPadRight"))
            {
                ActionUtils.TryCall(OnPowerupButton, PowerupButtonType.Powerup3);
            }
        }

        TryFireOnButtonHeldDown(_buttonJump);
        TryFireOnButtonHeldDown(_buttonAttack);
    }

    /// <summary>
    /// Per-button state. Times use Time.realtimeSinceStartup, so they keep running while
    /// Time.timeScale is zero.
    /// </summary>
    private class Button
    {
        private bool _isDown;
        /// <summary>
        /// Starts far in the past, so the first press is never a double tap.
        /// </summary>
        private float _lastDownTime = -float.MaxValue;
        private float _doubleTouchDelayMax = .1f; //time seconds since last tap to count as a double tap
        private float _longTouchDelayMin = .2f; //time seconds of tap to count as a long tap on release
        private float _heldDownDelay = 0.3f;
        private TapButtonType _tapButtonType;

        private Timer _heldDownTimer;

        public string Name
        {
            get { return _tapButtonType.ToString(); }
        }

        public TapButtonType TapButtonType
        {
            get { return _tapButtonType; }
        }

        public bool IsDown
        {
            get { return _isDown; }
        }

        public float TimeSinceLastDown
        {
            get { return Time.realtimeSinceStartup - _lastDownTime; }
        }

        public bool IsDownAndBelowDoubleTouchDelay
        {
            get { return IsDown && (TimeSinceLastDown <= _doubleTouchDelayMax); }
        }

        /// <summary>
        /// True once the timer has run _heldDownDelay seconds of real time since the press without
        /// being stopped by a release or ClearHeldDownFlag.
        /// </summary>
        public bool IsBeingHeldDown
        {
            get { return _heldDownTimer.IsRunning && _heldDownTimer.IsFinished(TimeType.RealTime); }
        }

        public Button(TapButtonType tapButtonType, float doubleTouchDelayMax, float longTouchDelayMin, float heldDownDelay)
        {
            _tapButtonType = tapButtonType;
            _doubleTouchDelayMax = doubleTouchDelayMax;
            _longTouchDelayMin = longTouchDelayMin;
            _heldDownDelay = heldDownDelay;
            // Started and then stopped at once, so the timer stays idle and reports no hold before
            // the first press.
            _heldDownTimer = Timer.StartNew(_heldDownDelay);
            _heldDownTimer.Stop();
        }

        /// <summary>
        /// The gap is measured from the last down or up, because OnUp also stamps _lastDownTime.
        /// With the default 0.15 limit, a release at 10.00 and a new press at 10.10 give a gap of
        /// 0.10, which counts as a double.
        /// </summary>
        public bool OnDown()
        {
            // Determine if the tap was a double tap
            bool isDouble = (TimeSinceLastDown <= _doubleTouchDelayMax);
            _isDown = true;
            _lastDownTime = Time.realtimeSinceStartup;
            _heldDownTimer.Restart();
            return isDouble;
        }

		/// <summary>
		/// An up with no recorded down is first treated as a press at this moment, so it measures
		/// about zero time. Otherwise the press length is compared with the minimum: a press at 3.0
		/// released at 3.5, with the default 0.4, is a long tap.
		/// </summary>
		public bool OnUp()
		{
			if(IsDown == false)
                OnDown();

			// Determine if the tap was a long tap
			bool isLong = (TimeSinceLastDown >= _longTouchDelayMin);

			// Stamping the release time makes the next press's double-tap gap run from this
			// release.
			_lastDownTime = Time.realtimeSinceStartup;
			_isDown = false;
		    
            _heldDownTimer.Stop();

			return isLong;
		}

        public void ClearHeldDownFlag() 
        {
            _heldDownTimer.Stop();
        }
    }
}
