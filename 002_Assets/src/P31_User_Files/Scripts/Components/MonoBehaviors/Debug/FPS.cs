/*
 * Shows the frame rate on a UILabel by registering a handler with PerformanceManager in Start. The
 * label text holds current and target frame rate, time scale and difficulty, and optionally the
 * level index and name. The label turns the low colour when the current rate is below the trigger.
 * Start disables the GameObject when there is no label, or when the display is debug-only and the
 * build is not.
 */
using System;
using UnityEngine;

[RequireComponent(typeof(UILabel))]
[ExecuteInEditMode]
public class FPS : MonoBehaviour
{
	#region Fields and properties
	public UILabel _uiLabel;

	public bool _showLevelName;
	public float _frameRateLowTrigger = 40f;
	public Color _frameRateLowColor = Color.red;
	public Color _frameRateOKColor = Color.white;
	public bool _onlyShowInDebugBuild = true;
	#endregion


	#region Init
	public void Awake()
	{
		if (_uiLabel == null)
			_uiLabel = GetComponent<UILabel>();
	}

	public void Start()
	{
		if (_uiLabel == null)
		{
			Log.Warning(this, "No UILabel found to output fps to");
			gameObject.SetActive(false);
			return;
		}

		if (_onlyShowInDebugBuild && !Debug.isDebugBuild)
		{
			gameObject.SetActive(false);
			return;
		}

		// Plain assignment replaces any handler already set, so only the last FPS component to
		// start receives updates.
		PerformanceManager.OnFrameRateUpdated = PerformanceManager_OnFrameRateUpdated;
	}
	#endregion


	#region Event handlers
	void PerformanceManager_OnFrameRateUpdated(float frameRateCurrent, float frameRateAverage)
	{
		if (_showLevelName)
			_uiLabel.text = GetFrameRateString(frameRateCurrent) + string.Format(" - {0}/{1}: {2}", Application.loadedLevel, Application.levelCount - 1, Application.loadedLevelName);
		else
			_uiLabel.text = GetFrameRateString(frameRateCurrent);

		var frameRateColor = _frameRateOKColor;

		if (frameRateCurrent < _frameRateLowTrigger)
			frameRateColor = _frameRateLowColor;

		// The colour is written only when it differs from the current one.
		if (_uiLabel.color != frameRateColor)
			_uiLabel.color = frameRateColor;
	}

	string GetFrameRateString(float frameRate)
	{
		// Produces text like "58.31/60fps - 1.00x - 0.50%" from frame rate, target, time scale and
		// difficulty.
		return String.Format("{0:f2}/{1}fps - {2:f2}x - {3:f2}%", frameRate, PerformanceManager.TargetFrameRate, Time.timeScale, GameStatus.instance.Difficulty);
	}
	#endregion
}
