// Device performance tier and its switches, plus the frame-rate meter (the game's own PerformanceManager was not in the repo;
// written from its callers: static switches read by the level, enemies, HUD and credits, QualityLevelIndex 0 = Low, 1 = High).
using System;
using UnityEngine;
using ZensaLor;

public class PerformanceManager : MonoBehaviour
{
	public static Action<float, float> OnFrameRateUpdated;
	public static Action OnPerformanceSwitchesUpdated;

	public static int QualityLevelIndex { get; private set; }
	public static bool UseLightmaps { get; private set; }
	public static bool ShowPlayerBlobShadow { get; private set; }
	public static bool ShowNPCBlobShadow { get; private set; }
	public static bool ShowSpecialMoveNotifications { get; private set; }
	public static int TargetFrameRate { get { return Application.targetFrameRate > 0 ? Application.targetFrameRate : 60; } }

	public float _updateInterval = 1f;
	private int _frames;
	private float _intervalStart;
	private float _frameRateAverage;

	static PerformanceManager()
	{
		SetQualityLevelIndex(1);
	}

	public static void SetQualityLevelIndex(int qualityLevelIndex)
	{
		QualityLevelIndex = qualityLevelIndex;
		bool high = qualityLevelIndex >= 1;
		UseLightmaps = high;
		ShowPlayerBlobShadow = true;
		ShowNPCBlobShadow = high;
		ShowSpecialMoveNotifications = true;
		OnPerformanceSwitchesUpdated.TryCall();
	}

	void Update()
	{
		_frames++;
		float elapsed = Time.realtimeSinceStartup - _intervalStart;
		if (elapsed < _updateInterval) { return; }
		float frameRate = _frames / elapsed;
		_frameRateAverage = _frameRateAverage > 0f ? (_frameRateAverage + frameRate) * 0.5f : frameRate;
		_frames = 0;
		_intervalStart = Time.realtimeSinceStartup;
		OnFrameRateUpdated.TryCall(frameRate, _frameRateAverage);
	}
}
