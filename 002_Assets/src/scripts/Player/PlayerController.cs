/*
 * Drives a character that runs forward on its own. Each frame, Update applies hand-integrated
 * gravity, a constant forward speed (raised during a dragon dash) and tilt-based sideways speed
 * through the CharacterController. It then clamps X, tracks landings and fall distance, and ticks
 * the powerup manager. Combo input reaches skills through two hooks set in Awake:
 * GetComboSequenceMatch decides whether a combo counts, and ComboInput_OnComboEntered rechecks
 * CanPerformSkill and performs the jump or attack. Health and mana live in a VitalityManager that
 * damage, pickups, kills and timed mana powerups change, each change raising a static percent
 * event. Death stops running and schedules EndGame by name; Reset cancels that call and restores
 * the start state, fully only for a new game.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using ZensaLor;

// The runner: taps and combos -> jump/attack/skills, tilt steering, health and mana, powerup slots, death -> GameStatus.EndGame, camera follow.
// (The game's own PlayerController was not in the repo; written from its callers.)
[RequireComponent(typeof(CharacterController))]
public class PlayerController : SingletonMonoBehaviour<PlayerController>, IAttackHitReceiver, IAttackHitSender
{
    /// <summary>
    /// Labels both mana and hit point changes; OnHitPointsPercentChanged reuses Reset, Pickup and
    /// Damage from this enum.
    /// </summary>
    public enum ManaPercentChangeReason { Reset, Pickup, PickupDuringPowerup, Combo, Damage, DamageDuringPowerup, PowerupUsedTimed }

    /// <summary>
    /// Static events, so listeners subscribe without holding a reference to the instance.
    /// </summary>
    public static Action<ItemType> OnSkillUsed;
    public static Action<bool> OnJump;
    /// <summary>
    /// Carries the fall distance measured from the highest point in the air, raised only on the
    /// frame of landing.
    /// </summary>
    public static Action<float> OnGrounded;
    /// <summary>
    /// Carries the reason chosen by GetDeathReason, the fall check in Update or the instant-death
    /// trigger.
    /// </summary>
    public static Action<StatisticType> OnDied;
    public static Action OnHurt;
    public static Action<float, ManaPercentChangeReason> OnManaPercentChanged;
    public static Action<float, ManaPercentChangeReason> OnHitPointsPercentChanged;
    public static Action OnManaFull;
    public static Action OnManaExpended;
    public static Action<ItemType> OnPowerupPickedUp;
    public static Action<ItemType> OnPowerupActivated;
    public static Action<float> OnPowerupPercentChanged;
    public static Action OnMegaJump;
    public static Action<bool, LevelTileArea> OnWarpZoneEnter;
    public static Action OnWarpZoneLightsOutEnter;
    public static Action<bool> OnWarpZoneExit;

    /// <summary>
    /// Each static accessor returns null while no instance exists, so callers must check before
    /// use.
    /// </summary>
    public static PowerupManager PowerupManager { get { return instance == null ? null : instance._powerupManager; } }
    public static WeaponManager WeaponManager { get { return instance == null ? null : instance._weaponManager; } }
    public static SwordAttackCollider SwordAttackCollider { get { return instance == null ? null : instance._swordAttackCollider; } }
    public static TiltInput TiltInput { get { return instance == null ? null : instance._tiltInput; } }

    public float _speedRunning = 12f;
    /// <summary>
    /// Converted by Jump into a launch speed of sqrt(2 * gravity * height): with gravity 30 and
    /// height 3 that is sqrt(180), about 13.4 units per second.
    /// </summary>
    public float _jumpHeight = 3f;
    public float _megaJumpHeight = 12f;
    public float _gravity = 30f;
    public float _hammerChopDropSpeed = 40f;
    /// <summary>
    /// Multiplies _speedRunning while a dash lasts: 12 * 2.5 = 30 units per second for
    /// _dragonDashDuration seconds.
    /// </summary>
    public float _dragonDashSpeedMultiplier = 2.5f;
    public float _dragonDashDuration = 0.6f;
    public float _positionXMax = 3f;
    /// <summary>
    /// A landing whose fall distance is at least this plays FallOver instead of Land.
    /// </summary>
    public float _rollDropHeightTrigger = 4f;
    /// <summary>
    /// Checked every frame, including while airborne, so a long drop kills before any landing
    /// happens.
    /// </summary>
    public float _deathFallDistance = 25f;
    public float _hitPointsMax = 3f;
    public float _manaPointsMax = 5f;
    /// <summary>
    /// Mana points added per kill by a player attack, against the 5-point maximum.
    /// </summary>
    public float _manaPerKill = 0.25f;
    public float _endGameDelay = 1.5f;
    public Transform _shoulders;

    private PowerupManager _powerupManager;
    private WeaponManager _weaponManager;
    private SwordAttackCollider _swordAttackCollider;
    private TiltInput _tiltInput;
    private CharacterEventAnimator _characterEventAnimator;
    private FootstepAudioPlayer _footstepAudioPlayer;
    private InvincibilityTimer _invincibilityTimer;
    private SwordController _swordController;
    private CharacterController _characterController;
    private VitalityManager _vitality;
    private Odometer _odometer;
    /// <summary>
    /// Captured once in Awake; every Reset and warp returns the character here.
    /// </summary>
    private Vector3 _startPosition;
    /// <summary>
    /// Vertical speed integrated by hand in Update, since the CharacterController applies no
    /// gravity of its own.
    /// </summary>
    private float _velocityY;
    /// <summary>
    /// Highest Y reached since leaving the ground; FallDistance is measured down from it and it is
    /// reset by landing, Jump and MoveTo.
    /// </summary>
    private float _highestAirY;
    private bool _isRunning;
    /// <summary>
    /// Time.time until which dash speed applies; 0 means no dash is active.
    /// </summary>
    private float _dragonDashUntil;
    /// <summary>
    /// Rope currently walked; while it reports IsWalking, Update lets the rope move the character
    /// instead of normal movement.
    /// </summary>
    private ObstacleFixedTightRope _tightRope;
    /// <summary>
    /// Starts far in the past so TimeSinceLastHammerChop is large before the first chop.
    /// </summary>
    private float _lastHammerChopTime = -100f;
    /// <summary>
    /// Preset slots applied by the next new-game Reset and then cleared.
    /// </summary>
    private ItemType[] _powerupSlotsNextGame;

    public bool IsGrounded { get; private set; }
    public bool IsDead { get; private set; }
    public bool IsRespawning { get; private set; }
    public bool IsJumping { get; private set; }
    public bool IsJumpingDouble { get; private set; }
    /// <summary>
    /// False while dead or while the shield or knockback invincibility powerup is running.
    /// </summary>
    public bool IsAttackable { get { return !IsDead && (_powerupManager == null || !_powerupManager.IsInvincible); } }
    public bool IsAttacking { get { return _swordAttackCollider != null && _swordAttackCollider.IsAttacking; } }
    public bool IsAttackingDragonDash { get { return IsAttackingWith(AttackType.DragonDash); } }
    public bool IsAttackingHammerChop { get { return IsAttackingWith(AttackType.HammerChop); } }
    public bool IsAttackingSwordSwing { get { return IsAttackingWith(AttackType.SwordSwing); } }
    public bool IsAttackingUppercut { get { return IsAttackingWith(AttackType.Uppercut); } }
    public bool IsAttacking360Chop { get { return IsAttackingWith(AttackType.Chop360); } }
    public bool IsAttacking360Uppercut { get { return IsAttackingWith(AttackType.Uppercut360); } }
    public float TimeSinceLastHammerChop { get { return Time.time - _lastHammerChopTime; } }
    public float FallDistance { get; private set; }
    public float DistanceTravelled { get { return _odometer == null ? 0f : _odometer.DistanceTravelled; } }
    public float Height { get { return CharacterController.height; } }
    public float Radius { get { return CharacterController.radius; } }
    public float HitPoints { get { return _vitality.HitPoints; } }
    public float HitPointsPercent { get { return _vitality.HitPointsPercent; } }
    public float ManaPercent { get { return _vitality.ManaPointsPercent; } }
    public float ManaPointsMax { get { return _manaPointsMax; } }
    public float LookAngle { get { return transform.eulerAngles.y; } }
    public ItemType[] PowerupSlots { get { return _powerupManager.Slots; } }
    public bool HasAnEmptyPowerupSlot { get { return _powerupManager.HasAnEmptySlot; } }
    public Dictionary<string, object> PlayerDeathAnalyticsData { get; private set; }

    /// <summary>
    /// Fetched on first use and cached, so Height and Radius work without relying on Awake having
    /// set it.
    /// </summary>
    private CharacterController CharacterController
    {
        get { if (_characterController == null) { _characterController = GetComponent<CharacterController>(); } return _characterController; }
    }

    private bool IsAttackingWith(AttackType attackType)
    {
        return _swordAttackCollider != null && _swordAttackCollider.CurrentAttackType == attackType;
    }

    /// <summary>
    /// VitalityManager is built from the inspector maxima here, so changing _hitPointsMax later has
    /// no effect. Child components may be missing and are guarded where used, except
    /// _powerupManager, which is dereferenced directly and so must exist under this object.
    /// </summary>
    protected override void Awake()
    {
        base.Awake();
        _vitality = new VitalityManager(_hitPointsMax, _manaPointsMax);
        _vitality.Reset();
        _powerupManager = GetComponentInChildren<PowerupManager>();
        _weaponManager = GetComponentInChildren<WeaponManager>();
        _swordAttackCollider = GetComponentInChildren<SwordAttackCollider>();
        _tiltInput = GetComponentInChildren<TiltInput>();
        _characterEventAnimator = GetComponentInChildren<CharacterEventAnimator>();
        _footstepAudioPlayer = GetComponentInChildren<FootstepAudioPlayer>();
        _invincibilityTimer = GetComponentInChildren<InvincibilityTimer>();
        _swordController = GetComponentInChildren<SwordController>();
        if (_characterEventAnimator != null) { _characterEventAnimator.Initialize(() => IsGrounded, null); }
        _startPosition = transform.position;
        _odometer = new Odometer(_startPosition);
        // Registers static ComboInput hooks; OnDestroy clears the same hooks so a destroyed
        // instance is no longer called.
        ComboInput.SetComboAllowedHandler(GetComboSequenceMatch);
        ComboInput.OnComboEntered += ComboInput_OnComboEntered;
        AttackHit.OnAttackHit += AttackHit_OnAttackHit;
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        ComboInput.SetComboAllowedHandler(null);
        ComboInput.OnComboEntered -= ComboInput_OnComboEntered;
        AttackHit.OnAttackHit -= AttackHit_OnAttackHit;
    }

    #region Game control

    /// <summary>
    /// Cancels the pending end of game, stops attacks, timers, animation events and powerups, and
    /// moves back to the start. Hit points are always refilled, while mana, slots, weapons and
    /// distance are restored only when isNewGame is true.
    /// </summary>
    public void Reset(bool isNewGame)
    {
        // Must run before IsDead is cleared, or an EndGame scheduled by the previous Die would end
        // the restarted run.
        CancelInvoke("EndGame");
        IsDead = false;
        IsRespawning = false;
        _dragonDashUntil = 0f;
        if (_swordAttackCollider != null) { _swordAttackCollider.StopAttack(); }
        if (_invincibilityTimer != null && _invincibilityTimer.IsRunning) { _invincibilityTimer.StopTimer(); }
        if (_characterEventAnimator != null) { _characterEventAnimator.StopAllEvents(); }
        _powerupManager.StopPowerup();
        MoveTo(_startPosition);
        _vitality.ResetHitPoints();
        if (isNewGame)
        {
            _vitality.ResetManaPoints();
            // Reset already empties the slots, so when no preset was stored the next line leaves
            // them empty.
            _powerupManager.Reset();
            _powerupManager.SetSlots(_powerupSlotsNextGame);
            // Cleared so a preset applies to one game only.
            _powerupSlotsNextGame = null;
            if (_weaponManager != null) { _weaponManager.Reset(); }
            _odometer = new Odometer(_startPosition);
        }
        // Raised on every Reset, respawns included, so listeners resync with the refilled values.
        OnHitPointsPercentChanged.TryCall(HitPointsPercent, ManaPercentChangeReason.Reset);
        OnManaPercentChanged.TryCall(ManaPercent, ManaPercentChangeReason.Reset);
    }

    /// <summary>
    /// Update does nothing until this sets _isRunning.
    /// </summary>
    public void StartRunning()
    {
        _isRunning = true;
        if (TapInput.instance != null) { TapInput.instance.enabled = true; }
        if (_swordController != null) { _swordController.Unsheeth(true); }
        HandleEvent(CharacterEventAnimator.CharacterEvent.Run);
    }

    /// <summary>
    /// Leaves position and velocity as they are; Update simply stops moving the character.
    /// </summary>
    public void StopRunning()
    {
        _isRunning = false;
        if (TapInput.instance != null) { TapInput.instance.enabled = false; }
    }

    public void WarpToStartPosition(bool isPlayerRespawn)
    {
        MoveTo(_startPosition);
        if (CameraFollow.instance != null) { CameraFollow.instance.Reset(transform.position, isPlayerRespawn); }
        OnWarpZoneExit.TryCall(isPlayerRespawn);
    }

    /// <summary>
    /// Writes the transform directly, bypassing collision, and marks the character grounded so the
    /// next frame does not report a landing.
    /// </summary>
    private void MoveTo(Vector3 position)
    {
        transform.position = position;
        _velocityY = 0f;
        _highestAirY = position.y;
        FallDistance = 0f;
        IsGrounded = true;
        IsJumping = false;
        IsJumpingDouble = false;
    }

    #endregion
    #region Per frame

    /// <summary>
    /// The rope branch returns early: it skips tilt, the X clamp and the fall-death check, and
    /// forces the grounded state.
    /// </summary>
    void Update()
    {
        if (!_isRunning || IsDead) { return; }
        float deltaTime = Time.deltaTime;
        var position = transform.position;
        if (_tightRope != null && _tightRope.IsWalking)
        {
            CharacterController.Move(_tightRope.GetMoveDelta(position, _speedRunning));
            _velocityY = 0f;
            UpdateGrounded(true);
            _odometer.Update(transform.position);
            UpdatePowerup(deltaTime);
            return;
        }
        float speedX = _tiltInput != null ? _tiltInput.CalculatePositionChange(position.x) : 0f;
        // Dash speed is chosen by time alone, so it ends even if the attack was stopped early.
        float speedZ = _speedRunning * (Time.time < _dragonDashUntil ? _dragonDashSpeedMultiplier : 1f);
        // Ends the dash attack once its time is over.
        if (IsAttackingDragonDash && Time.time >= _dragonDashUntil) { _swordAttackCollider.StopAttack(); }
        // At 60 frames per second this lowers the vertical speed by 30 / 60 = 0.5 each frame.
        _velocityY -= _gravity * deltaTime;
        CharacterController.Move(new Vector3(speedX * deltaTime, _velocityY * deltaTime, speedZ * deltaTime));
        position = transform.position;
        // Clamped after the move by writing the transform, so sideways steering can never carry
        // the character past +/- _positionXMax.
        if (Mathf.Abs(position.x) > _positionXMax)
        {
            position.x = Mathf.Clamp(position.x, -_positionXMax, _positionXMax);
            transform.position = position;
        }
        // Uses the grounded flag produced by the Move just made.
        UpdateGrounded(CharacterController.isGrounded);
        _odometer.Update(position);
        // The return skips UpdatePowerup on the death frame; Die has already stopped the powerup.
        if (FallDistance > _deathFallDistance) { Die(StatisticType.PlayerDeathByFall); return; }
        UpdatePowerup(deltaTime);
    }

    void LateUpdate()
    {
        // Runs in LateUpdate so the camera follows the position reached after this frame's
        // movement.
        if (CameraFollow.instance != null && _isRunning) { CameraFollow.instance.UpdateManual(transform.position); }
    }

    /// <summary>
    /// In the air it only tracks the highest point and the running fall distance. The landing work
    /// (clearing jump flags, finishing a hammer chop, playing the animation and footstep, raising
    /// OnGrounded) runs once, on the first grounded frame.
    /// </summary>
    private void UpdateGrounded(bool isGrounded)
    {
        var y = transform.position.y;
        if (!isGrounded)
        {
            _highestAirY = Mathf.Max(_highestAirY, y);
            // Example: a jump from y 0 peaks at 3, and a fall to y -22 gives 25; one more unit
            // below that and Update kills by fall.
            FallDistance = _highestAirY - y;
            IsGrounded = false;
            return;
        }
        // Caps the downward speed at 1 while grounded, so gravity does not pile up yet Move keeps
        // pressing down and the ground contact keeps registering.
        _velocityY = Mathf.Max(_velocityY, -1f);
        if (IsGrounded) { return; }
        IsGrounded = true;
        FallDistance = _highestAirY - y;
        _highestAirY = y;
        IsJumping = false;
        IsJumpingDouble = false;
        // A hammer chop counts as finished when it touches ground; the time feeds
        // TimeSinceLastHammerChop.
        if (IsAttackingHammerChop)
        {
            _lastHammerChopTime = Time.time;
            _swordAttackCollider.OnPlayerGrounded();
        }
        // Example: a jump peaking 3 above the landing spot gives FallDistance 3 < 4, so Land;
        // stepping off a 5-unit ledge gives FallOver.
        HandleEvent(FallDistance >= _rollDropHeightTrigger ? CharacterEventAnimator.CharacterEvent.FallOver : CharacterEventAnimator.CharacterEvent.Land);
        if (_footstepAudioPlayer != null) { _footstepAudioPlayer.PlayFootstep(); }
        OnGrounded.TryCall(FallDistance);
    }

    private void UpdatePowerup(float deltaTime)
    {
        // Sampled before the update because UpdatePowerup may stop the powerup this frame, and
        // that last frame must still drain the mana.
        bool wasUsingManaPowerup = _powerupManager.IsUsingManaPowerup;
        bool hasEnded = _powerupManager.UpdatePowerup(deltaTime);
        if (!wasUsingManaPowerup) { return; }
        OnPowerupPercentChanged.TryCall(_powerupManager.PowerupPercent);
        // Mana mirrors the time left: 40% remaining * 5 = 2 mana points. On the ending frame the
        // percent is 0, so mana drops to 0 and OnManaExpended follows.
        SetMana(_powerupManager.PowerupPercent * _manaPointsMax, ManaPercentChangeReason.PowerupUsedTimed);
        if (hasEnded) { OnManaExpended.TryCall(); }
    }

    public bool IsGroundWithinDistance(float distance)
    {
        // The ray starts 0.1 above the feet and is 0.1 longer, so it reaches exactly distance
        // below the transform without starting inside the ground.
        return IsGrounded || Physics.Raycast(transform.position + Vector3.up * 0.1f, Vector3.down, distance + 0.1f);
    }

    #endregion
    #region Skills

    private ComboInput.ComboSeqeunceMatch GetComboSequenceMatch(ItemType skill)
    {
        // Rejects every combo while stopped or dead, on top of the skill rules.
        return _isRunning && !IsDead && CanPerformSkill(skill) ? ComboInput.ComboSeqeunceMatch.Match : ComboInput.ComboSeqeunceMatch.NoMatch;
    }

    private bool CanPerformSkill(ItemType skill)
    {
        var skills = UpgradableItem.Skill;
        // A hammer chop or dragon dash in progress blocks most other skills.
        bool isBusy = IsAttackingHammerChop || IsAttackingDragonDash;
        switch (skill)
        {
            case ItemType.SkillJump: return IsGrounded && !isBusy;
            case ItemType.SkillDoubleJump: return !IsGrounded && !IsJumpingDouble && !isBusy && skills.CanDoubleJump;
            // When double jump is unlocked, the chop is only allowed after the double jump has
            // been used.
            case ItemType.SkillHammerChopAttack: return !IsGrounded && (IsJumpingDouble || !skills.CanDoubleJump) && !isBusy && skills.CanHammerChop;
            case ItemType.SkillSwordSwingAttack: return IsGrounded && !isBusy;
            case ItemType.SkillWallJumpAttack: return !IsGrounded && !isBusy;
            case ItemType.SkillUppercutAttack: return IsGrounded && !isBusy && skills.CanUppercut;
            case ItemType.Skill360ChopAttack: return IsGrounded && !isBusy && skills.Can360Chop;
            // Only chains out of an uppercut in the air; unlike the other skills it ignores
            // isBusy.
            case ItemType.Skill360UppercutAttack: return !IsGrounded && IsAttackingUppercut && skills.CanUppercut && skills.Can360Chop;
            case ItemType.SkillDragonDashAttack: return IsGrounded && !isBusy && skills.CanDragonDash;
        }
        return false;
    }

    private void ComboInput_OnComboEntered(ItemType skill)
    {
        // Rechecks the same rules as the combo gate, since state may have changed since the gate
        // was asked.
        if (!_isRunning || IsDead || !CanPerformSkill(skill)) { return; }
        switch (skill)
        {
            case ItemType.SkillJump: Jump(false, _jumpHeight); break;
            case ItemType.SkillDoubleJump: Jump(true, _jumpHeight); break;
            case ItemType.SkillSwordSwingAttack: Attack(AttackType.SwordSwing, CharacterEventAnimator.CharacterEvent.Attack); break;
            case ItemType.SkillWallJumpAttack: Attack(AttackType.WallJumpAttack, CharacterEventAnimator.CharacterEvent.Attack); break;
            case ItemType.Skill360ChopAttack: Attack(AttackType.Chop360, CharacterEventAnimator.CharacterEvent.Attack); break;
            case ItemType.SkillUppercutAttack:
                // The jump runs first, so the uppercut starts already airborne.
                Jump(false, _jumpHeight);
                Attack(AttackType.Uppercut, CharacterEventAnimator.CharacterEvent.AttackUppercut);
                break;
            case ItemType.Skill360UppercutAttack: Attack(AttackType.Uppercut360, CharacterEventAnimator.CharacterEvent.AttackUppercut); break;
            case ItemType.SkillHammerChopAttack:
                // Replaces the vertical speed with a fixed dive of 40 units per second, which
                // gravity then speeds up.
                _velocityY = -_hammerChopDropSpeed;
                Attack(AttackType.HammerChop, CharacterEventAnimator.CharacterEvent.AttackDropSlash);
                break;
            case ItemType.SkillDragonDashAttack:
                _dragonDashUntil = Time.time + _dragonDashDuration;
                Attack(AttackType.DragonDash, CharacterEventAnimator.CharacterEvent.AttackCharge);
                break;
        }
        OnSkillUsed.TryCall(skill);
    }

    private void Jump(bool isDoubleJump, float height)
    {
        if (_tightRope != null) { _tightRope.StopWalk(); _tightRope = null; }
        // Replaces any current vertical speed rather than adding to it, so a double jump gives a
        // full fresh jump. The mega jump uses height 12: sqrt(2 * 30 * 12), about 26.8 units per
        // second.
        _velocityY = Mathf.Sqrt(2f * _gravity * height);
        // Fall distance is measured from the launch height or any higher point reached.
        _highestAirY = transform.position.y;
        IsGrounded = false;
        IsJumping = true;
        IsJumpingDouble = isDoubleJump;
        HandleEvent(isDoubleJump ? CharacterEventAnimator.CharacterEvent.JumpDouble : CharacterEventAnimator.CharacterEvent.Jump);
        OnJump.TryCall(isDoubleJump);
    }

    private void Attack(AttackType attackType, CharacterEventAnimator.CharacterEvent characterEvent)
    {
        if (_swordAttackCollider != null) { _swordAttackCollider.StartAttack(attackType); }
        HandleEvent(characterEvent);
    }

    private void HandleEvent(CharacterEventAnimator.CharacterEvent characterEvent)
    {
        // Events are dropped when the animator or its _target is missing.
        if (_characterEventAnimator != null && _characterEventAnimator._target != null) { _characterEventAnimator.HandleEvent(characterEvent); }
    }

    #endregion
    #region Health, mana and powerups

    /// <summary>
    /// Events fire only when SetManaPoints returns true; OnManaFull fires only on the change from
    /// not full to full.
    /// </summary>
    private void SetMana(float manaPoints, ManaPercentChangeReason reason)
    {
        bool wasFull = _vitality.IsManaFull();
        if (!_vitality.SetManaPoints(manaPoints, false)) { return; }
        OnManaPercentChanged.TryCall(ManaPercent, reason);
        if (!wasFull && _vitality.IsManaFull()) { OnManaFull.TryCall(); }
    }

    private void GiveMana(float mana, ManaPercentChangeReason reason)
    {
        if (IsDead) { return; }
        // During a mana powerup the mana shown is driven by the timer, so a pickup adds nothing
        // and only reports the current percent.
        if (_powerupManager.IsUsingManaPowerup)
        {
            OnManaPercentChanged.TryCall(ManaPercent, ManaPercentChangeReason.PickupDuringPowerup);
            return;
        }
        SetMana(_vitality.ManaPoints + mana, reason);
    }

    public void GiveMana(float mana)
    {
        GiveMana(mana, ManaPercentChangeReason.Pickup);
    }

    public void GiveHealth(float hitPoints)
    {
        // The event is raised only when SetHitPoints returns true.
        if (IsDead || !_vitality.SetHitPoints(_vitality.HitPoints + hitPoints, false)) { return; }
        OnHitPointsPercentChanged.TryCall(HitPointsPercent, ManaPercentChangeReason.Pickup);
    }

    /// <summary>
    /// A strength boost is always accepted and restarts its timer. With slots enabled the pickup
    /// fills the first empty slot. Otherwise it needs full mana and no running mana powerup, and
    /// activates at once.
    /// </summary>
    public bool TryPickupPowerup(ItemType powerupType)
    {
        if (IsDead) { return false; }
        if (powerupType == ItemType.PowerupStrengthBoost)
        {
            _powerupManager.StartStrengthBoost();
            OnPowerupPickedUp.TryCall(powerupType);
            return true;
        }
        if (PowerupButtonController.PowerupSlotsEnabled)
        {
            if (!_powerupManager.TryFillSlot(powerupType)) { return false; }
            OnPowerupPickedUp.TryCall(powerupType);
            return true;
        }
        // CreatePowerup returning null rejects types that have no Powerup class.
        if (ManaPercent < 1f || _powerupManager.IsUsingManaPowerup || PowerupManager.CreatePowerup(powerupType) == null) { return false; }
        OnPowerupPickedUp.TryCall(powerupType);
        ActivatePowerup(powerupType);
        return true;
    }

    public bool TryActivatePowerupSlotInSlot(int slot)
    {
        // Needs full mana even though the powerup came from a slot.
        if (IsDead || !_isRunning || ManaPercent < 1f || _powerupManager.IsUsingManaPowerup) { return false; }
        // The slot is emptied here, before activation.
        var powerupType = _powerupManager.TakeSlot(slot);
        if (powerupType == ItemType.None) { return false; }
        ActivatePowerup(powerupType);
        return true;
    }

    private void ActivatePowerup(ItemType powerupType)
    {
        // Replaces whatever powerup was running, knockback invincibility included.
        _powerupManager.StartPowerup(powerupType);
        OnPowerupActivated.TryCall(powerupType);
        OnPowerupPercentChanged.TryCall(1f);
    }

    public void SetPowerupSlotsNextGame(ItemType[] powerupTypes)
    {
        _powerupSlotsNextGame = powerupTypes;
    }

    private void AttackHit_OnAttackHit(AttackHit attackHit)
    {
        // Mana is only given for kills of others made by player-triggered attacks.
        if (attackHit.IsKillHit && attackHit.Receiver != (IAttackHitReceiver)this && attackHit.IsPlayerTriggeredAttack)
        {
            GiveMana(_manaPerKill, ManaPercentChangeReason.Combo);
        }
    }

    #endregion
    #region Attacks on the player

    public bool CanBeAttackedWithAttackHit(AttackHit attackHit)
    {
        // Contact with an enemy does not hurt while any sword attack is running.
        return IsAttackable && !(attackHit.AttackType == AttackType.EnemyCollision && IsAttacking);
    }

    public bool CanBeAttackedWithAttackId(int attackId)
    {
        return IsAttackable;
    }

    /// <summary>
    /// Returns true only when the hit kills. During a mana powerup the hit is absorbed: the powerup
    /// ends, mana drops to 0 and knockback invincibility starts. Otherwise the hit points come off:
    /// 3 minus a 1-point hit leaves 2, and a result at or below 0 dies.
    /// </summary>
    public bool ReceiveAttack(AttackHit attackHit)
    {
        if (IsDead) { return false; }
        if (_powerupManager.IsUsingManaPowerup)
        {
            _powerupManager.StopPowerup();
            SetMana(0f, ManaPercentChangeReason.DamageDuringPowerup);
            OnManaExpended.TryCall();
            StartHurtInvincibility();
            return false;
        }
        _vitality.SetHitPoints(_vitality.HitPoints - attackHit.HitPoints, false);
        OnHitPointsPercentChanged.TryCall(HitPointsPercent, ManaPercentChangeReason.Damage);
        if (_vitality.HitPoints <= 0f)
        {
            Die(GetDeathReason(attackHit));
            return true;
        }
        HandleEvent(CharacterEventAnimator.CharacterEvent.KnockedBack);
        StartHurtInvincibility();
        OnHurt.TryCall();
        return false;
    }

    private void StartHurtInvincibility()
    {
        // Replaces the running powerup; while it runs, IsInvincible makes IsAttackable false. Its
        // length comes from the powerup's own Duration.
        _powerupManager.StartPowerup(ItemType.PowerupKnockbackInvincibility);
        if (_invincibilityTimer != null) { _invincibilityTimer.StartTimer(); }
    }

    /// <summary>
    /// The attack type is checked first, then the sender; the two named enemy types are tested
    /// before the general ObstacleEnemy test, so a matching sender gets the specific reason.
    /// </summary>
    private static StatisticType GetDeathReason(AttackHit attackHit)
    {
        switch (attackHit.AttackType)
        {
            case AttackType.EnemyMolotov: return StatisticType.PlayerDeathByEnemyZombieDrunkMolotovAttack;
            case AttackType.EnemySwordSwing: return StatisticType.PlayerDeathByEnemyZombieSamuraiSwordSwingAttack;
            case AttackType.EnemyJump: return StatisticType.PlayerDeathByEnemyZombieNinjaJumpAttack;
        }
        if (attackHit.Sender is ObstacleEnemySamuraiArmed) { return StatisticType.PlayerDeathByEnemyZombieSamuraiCollision; }
        if (attackHit.Sender is ObstacleEnemyNinjaJumper) { return StatisticType.PlayerDeathByEnemyZombieNinjaCollision; }
        return attackHit.Sender is ObstacleEnemy ? StatisticType.PlayerDeathByEnemyZombieDrunkCollision : StatisticType.PlayerDeathByEnemy;
    }

    private void Die(StatisticType deathReason)
    {
        // Guards against several deaths in one frame, such as a fall and a trigger.
        if (IsDead) { return; }
        IsDead = true;
        _vitality.SetHitPoints(0f, false);
        StopRunning();
        _powerupManager.StopPowerup();
        if (_swordAttackCollider != null) { _swordAttackCollider.StopAttack(); }
        HandleEvent(CharacterEventAnimator.CharacterEvent.Die);
        // Falls back to an empty table when no LevelGenerator exists.
        PlayerDeathAnalyticsData = LevelGenerator.instance != null ? LevelGenerator.instance.GetPlayerDeathAnalyticsData(transform.position) : new Dictionary<string, object>();
        OnDied.TryCall(deathReason);
        // Scheduled by method name, so the string must match EndGame and the CancelInvoke in
        // Reset.
        Invoke("EndGame", _endGameDelay);
    }

    private void EndGame()
    {
        if (GameStatus.instance != null) { GameStatus.instance.EndGame(false); }
    }

    public bool HasBeenAttackedBy(AttackType attackType) { return false; }
    public bool HasBeenAttackedBy(IAttackHitSender sender) { return false; }

    public Vector3 GetWorldCenterPosition()
    {
        return transform.position + Vector3.up * (Height / 2f);
    }

    /// <summary>
    /// Leads along world +Z. Example: 20 units from an attacker at 10 units per second gives 2
    /// seconds, and at a target speed of 12 that aims 24 units ahead.
    /// </summary>
    public Vector3 GetTargetPredictedPosition(IAttackHitSender attacker, float targetSpeed, float attackerSpeed)
    {
        var target = GetWorldCenterPosition();
        if (attackerSpeed <= 0f) { return target; }
        float seconds = Vector3.Distance(attacker.GetWorldCenterPosition(), target) / attackerSpeed;
        return target + Vector3.forward * targetSpeed * seconds;
    }

    #endregion
    #region Triggers

    void OnTriggerEnter(Collider other)
    {
        var objectTag = other.GetObjectTag();
        switch (objectTag)
        {
            case ObjectTag.TriggerTunnel:
            case ObjectTag.TriggerStairs:
                if (CameraFollow.instance != null) { CameraFollow.instance.OnCameraTriggerEnter(objectTag, other.GetInstanceID()); }
                break;
            case ObjectTag.TriggerInstantDeath:
                // Matched case-insensitively on the collider name: LAVA first, then WATER; any
                // other instant-death trigger counts as spikes.
                var name = other.name.ToUpper();
                Die(name.Contains("LAVA") ? StatisticType.PlayerDeathByInstantKillTriggerLava
                    : name.Contains("WATER") ? StatisticType.PlayerDeathByInstantKillTriggerWater : StatisticType.PlayerDeathByInstantKillTriggerSpikes);
                break;
            case ObjectTag.TriggerWarpZoneTakeOff:
            case ObjectTag.TriggerWarpZoneTakeOffSecret:
                if (LevelGenerator.instance == null) { break; }
                OnWarpZoneEnter.TryCall(false, LevelGenerator.instance.CurrentLevelTileArea);
                LevelGenerator.instance.OnWarpZoneTakeOffEnter(objectTag == ObjectTag.TriggerWarpZoneTakeOffSecret);
                break;
            case ObjectTag.TriggerWarpZoneLightsOut:
                OnWarpZoneLightsOutEnter.TryCall();
                break;
            case ObjectTag.TriggerDoorSmash:
                // Doors only open during a dragon dash; the collider is expected to carry a
                // DoorController.
                if (IsAttackingDragonDash) { other.GetComponent<DoorController>().OpenDoors(this, true); }
                break;
            case ObjectTag.ObstacleTightRope:
                var rope = other.GetComponentInCurrentOrParent<ObstacleFixedTightRope>();
                // The rope is kept only if it accepts the walk; Update then follows it until a
                // jump leaves it.
                if (rope != null && !IsDead && rope.TryStartWalk(transform.position)) { _tightRope = rope; }
                break;
            case ObjectTag.ObstacleMegaJump:
                Jump(false, _megaJumpHeight);
                OnMegaJump.TryCall();
                break;
            case ObjectTag.ObstacleEnemy:
                var enemy = other.GetComponentInCurrentOrParent<ObstacleEnemy>();
                if (enemy != null && _swordAttackCollider != null) { _swordAttackCollider.OnPlayerCollided(enemy); }
                break;
            case ObjectTag.ObstaclePickup:
                var pickup = other.GetComponentInCurrentOrParent<ObstaclePickup>();
                // A pickup is only collected while alive and while the pickup allows it.
                if (pickup != null && pickup.CanBePickedUp && !IsDead) { pickup.Pickup(false); }
                break;
        }
    }

    void OnTriggerExit(Collider other)
    {
        OnTriggerExitExternal(other);
    }

    /// <summary>
    /// Public so other colliders can forward their exits, keeping the camera's tunnel and stairs
    /// tracking balanced with the enters.
    /// </summary>
    public void OnTriggerExitExternal(Collider other)
    {
        var objectTag = other.GetObjectTag();
        if ((objectTag == ObjectTag.TriggerTunnel || objectTag == ObjectTag.TriggerStairs) && CameraFollow.instance != null)
        {
            CameraFollow.instance.OnCameraTriggerExit(objectTag, other.GetInstanceID());
        }
    }

    void OnControllerColliderHit(ControllerColliderHit hit)
    {
        // Only contacts below the character set the footstep surface.
        if (_footstepAudioPlayer != null && hit.CollidedBottom() && hit.collider != null) { _footstepAudioPlayer.SetSurfaceType(hit.collider.sharedMaterial); }
    }

    #endregion
}
