/*
 * Keeps three powerup slots, at most one running Powerup built by CreatePowerup, and a separate
 * strength-boost timer that raises the score multiplier. StartPowerup replaces the running
 * powerup. UpdatePowerup, called once per frame by its owner, ticks the boost timer, fires
 * projectiles and counts timed powerups down to their stop. CreatePowerup also serves as the
 * validity check, so the slots only ever hold types it can build. Slot changes are announced with
 * the live slot array.
 */
using System;
using UnityEngine;
using ZensaLor;

// The player's powerups: three slots, the running powerup (Powerups.cs) with its timer, projectile firing and score multiplier.
public class PowerupManager : MonoBehaviour
{
    public static Action<ItemType[]> OnPowerupSlotsChanged;

    public InvincibilityShieldCollider _invincibilityShieldCollider;
    public PickupMagnetCollider _pickupMagnetCollider;
    public Color _powerupHaloColor = new Color(1f, 0.8f, 0.2f, 1f);
    public Color _knockBackHaloColor = new Color(1f, 0.2f, 0.2f, 1f);
    public float _strengthBoostScoreMultiplier = 2f;
    public float _strengthBoostDuration = 20f;

    /// <summary>
    /// Fixed at three entries; the same array is handed out by Slots and the event, so holders see
    /// later changes.
    /// </summary>
    private readonly ItemType[] _slots = new ItemType[] { ItemType.None, ItemType.None, ItemType.None };
    private Powerup _powerup;
    /// <summary>
    /// Kept after a stop while _remaining drops to 0, so PowerupPercent reads 0 rather than a stale
    /// value.
    /// </summary>
    private float _duration;
    private float _remaining;
    private float _strengthBoostRemaining;

    public ItemType CurrentPowerup { get; private set; }
    public bool IsUsingPowerup { get { return CurrentPowerup != ItemType.None; } }
    public bool IsUsingProjectilePowerup { get { return _powerup != null && _powerup.IsProjectile; } }
    public bool IsUsingManaPowerup { get { return _powerup != null && _powerup.UseMana; } }
    public bool IsInvincible { get { return CurrentPowerup == ItemType.PowerupInvincibilityShield || CurrentPowerup == ItemType.PowerupKnockbackInvincibility; } }
    public float ScorePointMultiplier { get { return _strengthBoostRemaining > 0f ? _strengthBoostScoreMultiplier : 1f; } }
    /// <summary>
    /// Example: a 10-second powerup with 4 seconds left gives 0.4; an untimed or never-started one
    /// gives 0.
    /// </summary>
    public float PowerupPercent { get { return _duration > 0f ? Mathf.Clamp01(_remaining / _duration) : 0f; } }
    public ItemType[] Slots { get { return _slots; } }
    public bool HasAnEmptySlot { get { return Array.IndexOf(_slots, ItemType.None) >= 0; } }

    public float GetPowerupDurationRemaining()
    {
        return IsUsingPowerup ? _remaining : 0f;
    }

    /// <summary>
    /// Builds a new instance on every call; the strength boost and any other type return null.
    /// </summary>
    public static Powerup CreatePowerup(ItemType powerupType)
    {
        switch (powerupType)
        {
            case ItemType.PowerupFireball: return new PowerupFireball();
            case ItemType.PowerupInvincibilityShield: return new PowerupInvincibilityShield();
            case ItemType.PowerupKnockbackInvincibility: return new PowerupKnockbackInvincibility();
            case ItemType.PowerupMagnet: return new PowerupMagnet();
            case ItemType.PowerupBomb: return new PowerupBomb();
            case ItemType.PowerupCharacterMorph: return new PowerupCharacterMorph();
        }
        return null;
    }

    public bool TryFillSlot(ItemType powerupType)
    {
        // Fills the first empty slot; a fresh instance is built only to validate the type and then
        // discarded.
        int slot = Array.IndexOf(_slots, ItemType.None);
        if (slot < 0 || CreatePowerup(powerupType) == null) { return false; }
        _slots[slot] = powerupType;
        OnPowerupSlotsChanged.TryCall(_slots);
        return true;
    }

    public ItemType TakeSlot(int slot)
    {
        // Out-of-range indexes return None; the event fires only when something was actually
        // taken.
        if (slot < 0 || slot >= _slots.Length) { return ItemType.None; }
        var powerupType = _slots[slot];
        _slots[slot] = ItemType.None;
        if (powerupType != ItemType.None) { OnPowerupSlotsChanged.TryCall(_slots); }
        return powerupType;
    }

    public void SetSlots(ItemType[] powerupTypes)
    {
        for (int i = 0; i < _slots.Length; i++)
        {
            // Example: [Fireball, StrengthBoost] becomes [Fireball, None, None]: the invalid and
            // the missing entries become None.
            _slots[i] = powerupTypes != null && i < powerupTypes.Length && CreatePowerup(powerupTypes[i]) != null ? powerupTypes[i] : ItemType.None;
        }
        OnPowerupSlotsChanged.TryCall(_slots);
    }

    public void StartStrengthBoost()
    {
        _strengthBoostRemaining = _strengthBoostDuration;
    }

    public bool StartPowerup(ItemType powerupType)
    {
        var powerup = CreatePowerup(powerupType);
        // An invalid type leaves the running powerup untouched.
        if (powerup == null) { return false; }
        StopPowerup();
        _powerup = powerup;
        CurrentPowerup = powerupType;
        _duration = _remaining = powerup.Duration;
        powerup.StartPowerup();
        return true;
    }

    public void StopPowerup()
    {
        if (_powerup == null) { return; }
        var powerup = _powerup;
        // Cleared before the powerup's own StopPowerup runs, so a call back into this method finds
        // nothing running.
        _powerup = null;
        CurrentPowerup = ItemType.None;
        _remaining = 0f;
        powerup.StopPowerup();
    }

    public void Reset()
    {
        StopPowerup();
        _strengthBoostRemaining = 0f;
        SetSlots(null);
    }

    // Advances the running powerup; returns true on the frame it runs out.
    public bool UpdatePowerup(float deltaTime)
    {
        // The boost counts down even when no powerup is running.
        if (_strengthBoostRemaining > 0f) { _strengthBoostRemaining -= deltaTime; }
        if (_powerup == null) { return false; }
        // Projectiles are fired every frame, whether or not the powerup is timed.
        if (_powerup.IsProjectile) { _powerup.FireProjectile(ScorePointMultiplier); }
        if (!_powerup.IsTimed) { return false; }
        _remaining -= deltaTime;
        if (_remaining > 0f) { return false; }
        StopPowerup();
        return true;
    }
}
