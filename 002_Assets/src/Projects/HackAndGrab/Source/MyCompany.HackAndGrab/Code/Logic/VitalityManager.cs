/*
 * Tracks hit points and mana against fixed maximums set at construction. Setters clamp values to
 * [0, max] and report whether a value was applied. Resetting fills hit points and empties mana.
 */
using UnityEngine;

public class VitalityManager
{
	private float _hitPointsMax;

	private float _manaPointsMax;

	public float ManaPoints { get; private set; }

	public float HitPoints { get; private set; }

	/// <summary>
	/// For example, 30 of a 120 maximum gives 0.25.
	/// </summary>
	public float HitPointsPercent
	{
		get
		{
			return Mathf.Clamp01(HitPoints / _hitPointsMax);
		}
	}

	public float ManaPointsPercent
	{
		get
		{
			return Mathf.Clamp01(ManaPoints / _manaPointsMax);
		}
	}

	private VitalityManager()
	{
	}

	public VitalityManager(float hitPointsMax, float manaPointsMax)
	{
		_hitPointsMax = hitPointsMax;
		_manaPointsMax = manaPointsMax;
	}

	public void Reset()
	{
		ResetHitPoints();
		ResetManaPoints();
	}

	public void ResetHitPoints()
	{
		SetHitPoints(_hitPointsMax, forceUpdate: true);
	}

	/// <summary>
	/// Returns true when the clamped value differs from the current one or forceUpdate is set. For
	/// example, 150 with a maximum of 100 stores 100.
	/// </summary>
	public bool SetHitPoints(float value, bool forceUpdate)
	{
		Log.Debug(this, "Updating Hit points. New value:{0}; orig value:{1};", value, HitPoints);
		value = Mathf.Clamp(value, 0f, _hitPointsMax);
		if (HitPoints != value || forceUpdate)
		{
			HitPoints = value;
			return true;
		}
		return false;
	}

	/// <summary>
	/// Mana resets to zero, unlike hit points, which reset to full.
	/// </summary>
	public void ResetManaPoints()
	{
		SetManaPoints(0f, forceUpdate: true);
	}

	public bool SetManaPoints(float value, bool forceUpdate)
	{
		Log.Debug(this, "Updating Mana points. New value:{0}; orig value:{1};", value, ManaPoints);
		value = Mathf.Clamp(value, 0f, _manaPointsMax);
		if (ManaPoints != value || forceUpdate)
		{
			ManaPoints = value;
			return true;
		}
		return false;
	}

	/// <summary>
	/// Because setters clamp to the maximum, mana can only equal the maximum here, never exceed it.
	/// </summary>
	public bool IsManaFull()
	{
		return ManaPoints >= _manaPointsMax;
	}
}
