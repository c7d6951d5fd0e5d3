/*
 * Runs the game's play session as a single shared controller: starting, pausing, resuming,
 * reviving, restarting, ending and exiting a run. Two private flags, playing and paused, sit
 * behind property setters that raise the static events only when a flag actually changes. Every
 * public entry point ends up in StartGame or ResetScene, and these set up or tear down the level
 * generator, player, score, menus and time scale. AllowRevive carries state between ending a run
 * and calling ReviveGame, and it also decides how much of the scene ResetScene clears.
 */
using UnityEngine;
using ZensaLor;
using System;

/// <summary>
/// Contains static information and central controls to manage the state of the game.
/// </summary>
public class GameStatus : SingletonMonoBehaviour<GameStatus>
{

#pragma warning disable 67
    public static Action<bool> OnGameStart;
    public static Action OnGamePause;
    public static Action OnGameUnpause;
    public static Action OnGameEnd;
    public static Action OnGameExit;
#pragma warning restore 67

    public bool IsGamePaused
    {
        get { return _isGamePaused; }
        // Pause and unpause events fire only while a game is playing and only when the value
        // changes, so setting the same value twice raises nothing.
        private set
        {
            if (IsGamePlaying)
            {
                if (_isGamePaused && !value) { OnGameUnpause.TryCall(); }
                if (!_isGamePaused && value) { OnGamePause.TryCall(); }
            }
            _isGamePaused = value;
        }
    }

    public bool IsGamePlaying
    {
        get { return _isGamePlaying; }
        private set
        {
            if (_isGamePlaying && !value) { OnGameEnd.TryCall(); }
            // The current AllowRevive is passed to listeners. StartGame sets this property before
            // it clears AllowRevive, so handlers receive true when the start is a revive.
            if (!_isGamePlaying && value) { OnGameStart.TryCall<bool>(AllowRevive); }
            _isGamePlaying = value;
            // Leaving the playing state clears the pause flag directly, so no unpause event fires
            // on the way out.
            if (!_isGamePlaying) { _isGamePaused = false; }
        }
    }
    private bool _isGamePlaying;
    private bool _isGamePaused;

    public AffordableItemTracker AffordableItemTracker { get; private set; }

    /// <summary>
    /// Reports 0 unless a game is playing, no tutorial is active and a difficulty flow exists.
    /// </summary>
    public float Difficulty { get { return IsGamePlaying && TutorialController.instance.TutorialTypeCurrent == TutorialController.TutorialType.None && _difficultyFlow != null ? _difficultyFlow.Difficulty : 0f; } }
    public bool AllowRevive { get; private set; }
    private DifficultyFlow _difficultyFlow;

    private Timer _sessionStartEventDelayTimer;

    public ItemType _levelType = ItemType.LevelMain;

    protected override void Awake()
    {
        base.Awake();
        // Subscribes to a static event, so the handler keeps firing across scenes for as long as
        // this instance exists.
        TutorialController.OnTutorialComplete += TutorialController_OnTutorialComplete;
        UpgradableItem.RefreshAll();
    }

    void LateUpdate()
    {
        // The flow is only advanced during play. It is still advanced while paused, because
        // IsGamePlaying stays true then.
        if (IsGamePlaying && _difficultyFlow != null) { _difficultyFlow.LateUpdate(); }
    }

    void OnApplicationPause(bool didPause)
    {
        // Pauses the game when the application is sent to the background mid-run, and only if it
        // is not already paused.
        if (didPause && IsGamePlaying && !IsGamePaused) { PauseGame(); }
    }

    public void StartGame() { StartGame(true); }
    private void StartGame(bool isNewGame)
    {
        MenuPageManager.HideAllMenus("HUD", "Menu");

        bool constrainAffordableItemTracker = MissionManager.instance.MissionTags.Contains(MissionTag.AffordableItemTrackerOff);
        AffordableItemTracker = new AffordableItemTracker(MenuPageScrollStore.GetAvailableStoreItemTypes(), constrainAffordableItemTracker);
        MissionManager.instance.EnsureCorrectGameModeMissionLoaded();
        // At this point IsGamePaused still holds its earlier value, so resuming from pause passes
        // false here.
        TutorialController.instance.ShowNextTutorial(!IsGamePaused);

        int qualityLevel = QualitySettings.GetQualityLevel();
        if (PerformanceManager.QualityLevelIndex != qualityLevel)
        {
            QualitySettings.SetQualityLevel(PerformanceManager.QualityLevelIndex, true);
        }
        // A new game resets everything. A revive rewinds the level to its last compound tile. A
        // plain resume (unpause) only restarts generation and running.
        if (isNewGame)
        {
            ZombitsuScoreManager.instance.Reset(true);
            StatisticsManager.instance.ResetCurrentStatistics();
            StartDifficultyFlow(MissionManager.instance.StartDifficulty);
            LevelGenerator.instance.Reset();
            LevelGenerator.instance.StartGenerating();
            PlayerController.instance.Reset(true);
            PlayerController.instance.StartRunning();
        }
        else if (AllowRevive)
        {
            ZombitsuScoreManager.instance.ResumeGame();
            LevelGenerator.instance.ResetToLastCompoundLevelTile();
            LevelGenerator.instance.StartGenerating();
            PlayerController.instance.StartRunning();
        }
        else
        {
            ZombitsuScoreManager.instance.ResumeGame();
            LevelGenerator.instance.StartGenerating();
            PlayerController.instance.StartRunning();
        }
        MenuPageManager.ShowMenu("HUD");
        Time.timeScale = 1f;
        // Paused is cleared before playing is set. On a resume, playing is already true, so the
        // unpause event fires. On a fresh start, playing is false, so only the start event fires.
        IsGamePaused = false;
        IsGamePlaying = true;
        AllowRevive = false;
        LogSessionStart();
        AnalyticsManager.SetSuperProperty("TotalGamesPlayed", StatisticsManager.instance.GetStatistic(StatisticType.GamePlayed, StatisticStoreType.Total));
    }

    private void LogSessionStart()
    {
        bool logSessionStart = _sessionStartEventDelayTimer == null;
        // SessionStart is logged on the first call, and again only after the real-time delay has
        // run out. The timer is restarted on every call, so the gap is measured from the latest
        // game start.
        if (_sessionStartEventDelayTimer != null && _sessionStartEventDelayTimer.IsFinished(TimeType.RealTime))
        {
            logSessionStart = true;
        }
        if (logSessionStart)
        {
            AnalyticsManager.LogEvent("SessionStart");
        }
        // 12 × 60 × 60 = 43200 seconds.
        float delay = 12f * 60 * 60; // 12 hours
        if (_sessionStartEventDelayTimer == null)
        {
            _sessionStartEventDelayTimer = Timer.StartNew(delay);
        }
        else
        {
            _sessionStartEventDelayTimer.Restart();
        }
    }

    public void UnpauseGame()
    {
        // Unpausing re-enters StartGame(false), which takes the resume branch unless a revive is
        // pending.
        if (IsGamePaused) { StartGame(false); }
    }

    public void PauseGame()
    {
        if (!_isGamePaused)
        {
            Time.timeScale = 0f;
            LevelGenerator.instance.StopGenerating();
            PlayerController.instance.StopRunning();
            TutorialController.instance.HideTutorials();
            MenuPageManager.ShowMenu("Paused", true);
            // Set last, so pause listeners run after time, generation and running have already
            // stopped.
            IsGamePaused = true;
        }
    }

    public void RestartGame()
    {
        // isRestart is true, so no game-over results or Mission menu are shown before the new game
        // starts.
        EndGame(false, true);
        StartGame(true);
    }

    public void EndGame(bool allowRevive)
    {
        // Returns early when nothing is running and no revive is pending. If tutorials remain, the
        // run is restarted instead of ended.
        if (!AllowRevive && !IsGamePlaying) { return; }
        if (TutorialController.instance.IsEnabled && TutorialController.instance.HasRemainingTutorials)
        {
            RestartGame();
            return;
        }
        EndGame(allowRevive, false);
    }

    public void ExitGame()
    {
        ResetScene(false, false);
        SettingsManager.Save(true);
        MenuPageManager.ShowMenu("Main");
        OnGameExit.TryCall();
    }

    public void ReviveGame()
    {
        if (AllowRevive) { StartGame(false); }
    }

    private void EndGame(bool allowRevive, bool isRestart)
    {
        ResetScene(allowRevive, isRestart);
        // Game-over results and the leaderboard save happen only for a final end, not for a
        // restart or a death that can still be revived.
        if (!isRestart && !allowRevive)
        {
            var playerDeathAnalyticsData = PlayerController.instance.PlayerDeathAnalyticsData;
            MenuPageScrollGameOver.SetGameOverResults(
                ScoreManager.instance.GetScore(ScoreType.Points),
                ScoreManager.instance.GetScore(ScoreType.ZombieKills),
                StatisticsManager.instance.GetStatistic(StatisticType.PickedUpCoin, StatisticStoreType.Current),
                StatisticsManager.instance.GetStatistic(StatisticType.EnemyKilled, StatisticStoreType.Current) * 2,
                StatisticsManager.instance.GetStatistic(StatisticType.PickedUpGem, StatisticStoreType.Current),
                StatisticsManager.instance.GetStatistic(StatisticType.RevivesUsed, StatisticStoreType.Current),
                playerDeathAnalyticsData);
            ZombitsuScoreManager.instance.TrySaveHighScoreToLeaderboard();
        }
        if (!isRestart) { MenuPageManager.ShowMenu("Mission"); }
    }

    private void ResetScene(bool allowRevive, bool isGameRestart)
    {
        // The earlier value is captured before it is overwritten, because it decides below whether
        // the menus are hidden.
        bool previousAllowReviveValue = AllowRevive;
        AllowRevive = allowRevive;
        // Raises OnGameEnd if a game was playing. Because playing is now false, the next line
        // raises no pause event.
        IsGamePlaying = false;
        IsGamePaused = false;
        Time.timeScale = 1f;
        LevelGenerator.instance.StopGenerating();
        // When a revive is allowed, the level is kept so that ReviveGame can rewind to its last
        // compound tile.
        if (!allowRevive) { LevelGenerator.instance.Reset(); }
        PlayerController.instance.StopRunning();
        PlayerController.instance.Reset(false);
        CameraFollow.instance.UpdateManual(Vector3.zero);
        if (isGameRestart || !previousAllowReviveValue)
        {
            MenuPageManager.HideAllMenus("HUD", "Menu"); // Allow sword/complete/failed panel to show if starting new game from old game
        }
    }

    private void StartDifficultyFlow(float startDifficulty)
    {
        // The previous flow is destroyed before it is replaced, so at most one flow is held at a
        // time.
        if (_difficultyFlow != null) { _difficultyFlow.Destroy(); }
        _difficultyFlow = new DifficultyFlowLinearPerlin(startDifficulty);
    }

    private void TutorialController_OnTutorialComplete(TutorialController.TutorialType tutorialType)
    {
        // Once the last tutorial finishes, difficulty restarts from 0 for the real run.
        if (!TutorialController.instance.HasRemainingTutorials) { StartDifficultyFlow(0f); }
    }
}
