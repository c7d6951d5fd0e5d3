/*
 * Turns enemy hits into combo counts and score points and reports kill counts, while the figures
 * themselves live in StatisticsManager and ScoreManager. A qualifying hit extends the running
 * combo when it lands within a delay window that widens as the combo grows, and otherwise starts a
 * new one. A coroutine waits for the window to lapse and then awards a combo bonus. Hit handling
 * runs inside a StatisticsManager batch, and kill updates coming back through OnStatisticsUpdated
 * are passed on to ScoreManager. Reset clears combo state between games and, unless resuming,
 * takes a snapshot of the previous best kill count before ScoreManager is reset.
 */
using System;
using System.Linq;
using UnityEngine;
using System.Collections;
using ZensaLor;

public class ZombitsuScoreManager : SingletonMonoBehaviour<ZombitsuScoreManager>
{
    public static Action<int> OnKillCountUpdated;
    public static Action<int, int> OnComboCountUpdated;
    public static Action<int, int> OnComboEnded;

    public float _comboDelayTimeMax = 1.0f;
	public float _comboDelayTimeInitial = 0.3f;
    
    /// <summary>
    /// The current combo window in seconds, kept between _comboDelayTimeInitial and
    /// _comboDelayTimeMax.
    /// </summary>
    private float _comboDelayTimeCurrent;
    /// <summary>
    /// Measures real time since the last counted hit, which is compared against the combo window.
    /// </summary>
    private Stopwatch _comboStopWatch;

    /// <summary>
    /// The best kill count as it stood before the current game, used by IsHighscoreKillCount.
    /// </summary>
    private int _lastGameHighScoreKillCount;

    private FriendsLeaderboardCache _friendsLeaderboardCache;

    protected override void Awake()
    {
        base.Awake();

        _comboDelayTimeCurrent = _comboDelayTimeInitial;
        _comboStopWatch = Stopwatch.StartNew();
        _friendsLeaderboardCache = new FriendsLeaderboardCache();

        AttackHit.OnAttackHit += AttackHit_OnAttackHit;
        StatisticsManager.OnStatisticsUpdated += StatisticsManager_OnStatisticsUpdated;

        _lastGameHighScoreKillCount = 0;
        // A multiplier of 1 leaves points unchanged until something else sets it.
        ScoreMultiplier = 1;

        Log.Debug(this, "Highscore: {0}", HighscoreKillCount);
    }

    private void StatisticsManager_OnStatisticsUpdated(StatisticType[] statisticTypes)
    {
        if (statisticTypes.Contains(StatisticType.EnemyKilled))
        {
            // Killed enemy
            int oldKillCount = KillCount;

            // Send score update
            SingletonMonoBehaviour<ScoreManager>.instance.SetScoreValue(ScoreType.ZombieKills, KillCount);
            
            // KillCount is read after the kill was recorded, so both ScoreManager and subscribers
            // receive the updated session count.
            OnKillCountUpdated.TryCall(oldKillCount);
        }
    }

    private void AttackHit_OnAttackHit(AttackHit attackHit)
    {
        // Hits on enemies the player has not attacked and hits on the player are ignored, while
        // receivers of any other type still count.
        if (attackHit.Receiver is ObstacleEnemy && !((ObstacleEnemy)attackHit.Receiver).HasBeenAttackedByPlayer)
        {
            return;
        }

        if (attackHit.Receiver is PlayerController)
        {
            return;
        }

        SingletonMonoBehaviour<StatisticsManager>.instance.BeginUpdate();

        // A hit within the window extends the combo, and HitComboHighest is offered the new length
        // as a candidate best.
        if (_comboStopWatch.GetElapsedTime(TimeType.RealTime) <= _comboDelayTimeCurrent)
        {                             
            ComboLast++;

            if (attackHit.IsKillHit)
            {
                ComboLastKills++;
            }

            SingletonMonoBehaviour<StatisticsManager>.instance.UpdateStatistic(
                StatisticType.HitCombo,
                1);

            SingletonMonoBehaviour<StatisticsManager>.instance.UpdateStatistic(
                StatisticType.HitComboHighest,
                ComboLast);
		}
		else
		{                
            // Outside the window a new combo of length 1 starts.
            _comboDelayTimeCurrent = _comboDelayTimeInitial;

            SingletonMonoBehaviour<StatisticsManager>.instance.UpdateStatistic(
                StatisticType.HitCombo,
                1);
            
            ComboLast = 1;
            ComboLastKills = attackHit.IsKillHit ? 1 : 0;
		}

        // The window grows by 0.05 s per combo hit, e.g. with the defaults a length of 4 gives 0.3
        // + 0.2 = 0.5 s, and from length 14 on it stays at the 1.0 s cap.
        _comboDelayTimeCurrent = Mathf.Clamp(_comboDelayTimeInitial * 1.0f + (ComboLast * 0.05f), _comboDelayTimeInitial, _comboDelayTimeMax);
        OnComboCountUpdated.TryCall(ComboLast, ComboLastKills);

        _comboStopWatch.Restart();
        // Restarting the coroutine on every hit leaves only one timer pending, measured from this
        // latest hit; stopping by name works because it was also started by name.
        StopCoroutine("ComboEndedTimer");
        StartCoroutine("ComboEndedTimer");

        // Hit points and, on a kill, the enemy's kill points are both scaled by ScoreMultiplier.
        float scorePoints = attackHit.ScorePoints*ScoreMultiplier;

        if (attackHit.IsKillHit && attackHit.Receiver is ObstacleEnemy)
        {
            scorePoints += ((ObstacleEnemy) attackHit.Receiver)._killScorePoints*ScoreMultiplier;
        }

        IncrementScorePoints(scorePoints);

        SingletonMonoBehaviour<StatisticsManager>.instance.EndUpdate();
    }

    private void IncrementScorePoints(float increment)
    {
        // The cast truncates, e.g. 2.9 points become 2.
        int incrementInt = (int) increment;

        // Send score update
        SingletonMonoBehaviour<ScoreManager>.instance.IncrementScoreValue(ScoreType.Points, incrementInt);
            
        long longValue = SingletonMonoBehaviour<ScoreManager>.instance.GetScore(ScoreType.Points).Value;
        int intValue = longValue.ClampToInt();

        // Points adds the increment, while PointsHighest is offered the running score clamped to
        // int.
        SingletonMonoBehaviour<StatisticsManager>.instance.UpdateStatistic(
            StatisticType.Points,
            incrementInt);
                        
        SingletonMonoBehaviour<StatisticsManager>.instance.UpdateStatistic(
            StatisticType.PointsHighest,
            intValue);
    }

	IEnumerator ComboEndedTimer()
	{
        while (_comboStopWatch.GetElapsedTime(TimeType.RealTime) < _comboDelayTimeCurrent)
		{
			yield return null;
		}

        // Once the window lapses, the bonus is the combo length times ScoreMultiplier, e.g. a
        // 5-hit combo at multiplier 2 gives 10 points.
        float scorePoints = ComboLast * ScoreMultiplier;

        IncrementScorePoints(scorePoints);

        OnComboEnded.TryCall(ComboLast, ComboLastKills);
    }

    /// <summary>
    /// Clears the combo and refreshes the friends leaderboard; ScoreManager scores are reset only
    /// when resetKillsHighScore is true.
    /// </summary>
    public void Reset(bool resetKillsHighScore = true)
    {
        ComboLast = 0;
        
        _comboStopWatch.Restart();
        StopCoroutine("ComboEndedTimer");

        _friendsLeaderboardCache.Refresh();

        OnKillCountUpdated.TryCall(0);

        if (resetKillsHighScore)
        {
            // Save the high score for display after the game ends (we default to this if this is not a high score
            // and its unclear how many kills we did in that particular game)
            _lastGameHighScoreKillCount = HighscoreKillCount;

            // Reset scores for new game
            SingletonMonoBehaviour<ScoreManager>.instance.Reset();
        }
    }

    public void ResumeGame()
    {
        // Resuming keeps scores and the previous-best snapshot and clears only the combo.
        Reset(false);
    }

    public void TrySaveHighScoreToLeaderboard()
	{
		// Nothing is saved for a game without kills, points included.
		if (KillCount == 0)
		{
			return;
		}

        SingletonMonoBehaviour<ScoreManager>.instance.TrySaveHighScore(ScoreType.ZombieKills);
        SingletonMonoBehaviour<ScoreManager>.instance.TrySaveHighScore(ScoreType.Points);
    }

    public int ComboLast { get; private set; }
    public int ComboLastKills { get; private set; }    
    
    public int ComboBest
    {
        get
        {
            return SingletonMonoBehaviour<StatisticsManager>.instance.GetStatistic(
            StatisticType.HitComboHighest,
            StatisticStoreType.Current);
        }
    }

    public int ComboTotal
    {
        get
        {
            return SingletonMonoBehaviour<StatisticsManager>.instance.GetStatistic(
            StatisticType.HitCombo,
            StatisticStoreType.Current);  
        }
    }    

    public int KillCount
    {
        get
        {
            return SingletonMonoBehaviour<StatisticsManager>.instance.GetStatistic(
            StatisticType.EnemyKilled,
            StatisticStoreType.Current);
        }
    }

    public int CoinCount
    {
        get
        {
            return SingletonMonoBehaviour<StatisticsManager>.instance.GetStatistic(
            StatisticType.PickedUpCoin,
            StatisticStoreType.Current);
        }
    }

    public int GemCount
    {
        get
        {
            return SingletonMonoBehaviour<StatisticsManager>.instance.GetStatistic(
            StatisticType.PickedUpGem,
            StatisticStoreType.Current);
        }
    }

    public int HighscoreKillCount
    {
        get
        {
            return SingletonMonoBehaviour<StatisticsManager>.instance.GetStatistic(
            StatisticType.EnemyKilledHighest,
            StatisticStoreType.Total);
        }
    }

    public int LastGameHighscoreKillCount
    {
        get
        {
            return _lastGameHighScoreKillCount;
        }   
    }
    
    public bool IsHighscoreKillCount
    {
        get
        {
            // True only when both counts are positive and this session beats the previous best,
            // e.g. 35 kills against 30; with no previous best it stays false.
            return KillCount > 0 && LastGameHighscoreKillCount > 0 && KillCount > LastGameHighscoreKillCount;
        }
    }

    public float ScoreMultiplier { get; set; }

    public FriendsLeaderboardCache FriendsLeaderboardCache { get { return _friendsLeaderboardCache; } }
}
