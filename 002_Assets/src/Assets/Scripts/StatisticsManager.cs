/*
 * Keeps two counters for each StatisticType, one for the current session and one lifetime total,
 * and stores them through SettingsManager under a key per type. Gameplay events from GameStatus,
 * PlayerController, AttackHit, DoorController, PurchaseManager and the score handler become
 * UpdateStatistic calls, and two game-time stopwatches feed the play-time counters. Statistics
 * with the Total record type are added up, and any other type keeps the larger value. Changes made
 * between BeginUpdate and EndUpdate are collected and announced once through OnStatisticsUpdated.
 * ResetCurrentStatistics folds the session into settings, reloads the totals and raises
 * OnStatisticsReset, and it must run before any update, because every lookup indexes dictionaries
 * that only it fills.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using ZensaLor;

public class StatisticsManager : SingletonMonoBehaviour<StatisticsManager>
{
    /// <summary>
    /// Receives the statistic types changed in one batch; a type updated several times in a batch
    /// appears once per update, because the list keeps duplicates.
    /// </summary>
    public static Action<StatisticType[]> OnStatisticsUpdated;
    public static Action OnStatisticsReset;

    /// <summary>
    /// Session values, set back to zero by ResetCurrentStatistics, which also gives every
    /// StatisticType a key here.
    /// </summary>
    private Dictionary<StatisticType, int> _statisticsCurrent;
    /// <summary>
    /// Lifetime values, loaded from settings at reset and kept current as the session changes, so
    /// readers see totals without a settings lookup.
    /// </summary>
    private Dictionary<StatisticType, int> _statisticsTotal;

    /// <summary>
    /// True between BeginUpdate and EndUpdate; UpdateStatistic reads it to decide whether to
    /// announce its own change at once.
    /// </summary>
    private bool _isUpdatingStatistics;
    /// <summary>
    /// Types changed since the last BeginUpdate, which EndUpdate hands to OnStatisticsUpdated and
    /// then clears.
    /// </summary>
    private List<StatisticType> _updatedStatistics;

    /// <summary>
    /// Times the current unpaused stretch of play; its elapsed time is added to PlayTime at pause
    /// and at game end.
    /// </summary>
    private Stopwatch _playTimeTimer;
    /// <summary>
    /// Times play since the last new game, carrying on across revives, and is offered to
    /// PlayTimeHighest.
    /// </summary>
    private Stopwatch _playTimeTimerHighest;

    /// <summary>
    /// AttackId of the last attack that killed an enemy, used to group several kills made by one
    /// attack; int.MinValue means no kill has been seen since the last reset.
    /// </summary>
    private int _lastAttackId = int.MinValue;

    protected override void Awake()
    {
        base.Awake();

        // Sizing the collections by the enum's member count avoids regrowth, since each type gets
        // exactly one entry.
        int statisticTypesCount = Enum.GetValues(typeof(StatisticType)).Length;

        _statisticsCurrent = new Dictionary<StatisticType, int>(statisticTypesCount);
        _statisticsTotal = new Dictionary<StatisticType, int>(statisticTypesCount);
        _updatedStatistics = new List<StatisticType>(statisticTypesCount);

        Log.Debug(this, "Found {0} statistics", statisticTypesCount);

        // The timers must exist before any handler fires, because GetStatistic reads their
        // IsRunning state; the reset then fills both dictionaries so UpdateStatistic never indexes
        // a missing key.
        WireUpEventHandlers();
        ResetCurrentStatistics();
    }

    /// <summary>
    /// Clearing the dictionaries first leaves the reset nothing to save, so unsaved session values
    /// are discarded instead of merged into settings; totals are then reloaded from settings and
    /// current values start at zero.
    /// </summary>
    public void FlushStatisticsCache()
    {
        _statisticsCurrent.Clear();
        _statisticsTotal.Clear();
        _updatedStatistics.Clear();

        ResetCurrentStatistics();
    }

    public void ResetCurrentStatistics()
    {
        Log.Debug(this, "ResetCurrentStatistics()");

        // Save current stats to settings and clear our cache
        EndUpdate();

        // EndUpdate above closes any open batch and announces its pending changes before the
        // session values they refer to are folded away.
        string statSettingKey = null;
        int statSettingsValue = 0;
        // A reset starts a fresh multi-kill grouping, so the next kill always counts as a new
        // attack.
        _lastAttackId = int.MinValue;

        foreach (KeyValuePair<StatisticType, int> stat in _statisticsCurrent)
        {
            statSettingKey = GetStatisticSettingKey(stat.Key);

            // Highest types keep the larger of the saved and session value, e.g. saved 50 with
            // session 40 stays 50, while session 60 writes 60; all other types add, e.g. saved 10
            // plus session 3 writes 13.
            if (stat.Key.GetStatisticDataRecordType() == StatisticDataRecordType.Highest)
            {
                statSettingsValue = SettingsManager.GetInt(statSettingKey, 0);

                if (statSettingsValue < stat.Value)
                {
                    statSettingsValue = stat.Value;
                }
            }
            else
            {
                statSettingsValue = SettingsManager.GetInt(statSettingKey, 0) + stat.Value;
            }

            SettingsManager.SetInt(statSettingKey, statSettingsValue);
        }

        // Totals are rebuilt from the settings just written, so anything held only in
        // _statisticsTotal, such as an out-of-sync score override, is replaced by the stored
        // value.
        _statisticsCurrent.Clear();
        _statisticsTotal.Clear();

        // Populate all stats from settings
        foreach (StatisticType statisticType in Enum.GetValues(typeof(StatisticType)))
        {
            statSettingKey = GetStatisticSettingKey(statisticType);

            statSettingsValue = SettingsManager.GetInt(statSettingKey, 0);

            // Types missing from settings read as 0, so every enum member gets an entry in both
            // dictionaries.
            _statisticsTotal[statisticType] = statSettingsValue;
            _statisticsCurrent[statisticType] = 0;
        }

        OnStatisticsReset.TryCall();
    }

    /// <summary>
    /// Returns the session value after the update.
    /// </summary>
    public int UpdateStatistic(StatisticType statisticType, int value)
    {
        return UpdateStatistic(statisticType, value, StatisticStoreType.Current);
    }

    /// <summary>
    /// Outside a batch this call opens and closes its own, so subscribers hear of this single
    /// change; inside a caller's batch it only records the type for the caller's EndUpdate.
    /// </summary>
    public int UpdateStatistic(StatisticType statisticType, int value, StatisticStoreType returnValue)
    {
        bool beingUpdatedExternally = !_isUpdatingStatistics;

        if (beingUpdatedExternally)
        {
            BeginUpdate();
        }

        // Both lookups throw KeyNotFoundException if ResetCurrentStatistics has not filled the
        // dictionaries yet.
        int currentValue = _statisticsCurrent[statisticType];
        int totalValue = _statisticsTotal[statisticType];

        StatisticDataRecordType statisticDataRecordType = statisticType.GetStatisticDataRecordType();

        switch (statisticDataRecordType)
        {
            // Total types accumulate in both stores, e.g. current 2 and total 20 with value 3 give
            // 5 and 23.
            case StatisticDataRecordType.Total:
                currentValue = currentValue + value;
                totalValue = totalValue + value;
                Log.Debug(this, "Total statistic {0} updated to Current: {1}, Total: {2}", statisticType, currentValue, totalValue);
                break;
            default:
                // Any other record type replaces the session value and raises the total only when
                // it is exceeded, e.g. total 7 with value 9 becomes 9, while value 4 leaves it at
                // 7.
                currentValue = value;

                if (value > totalValue)
                {
                    totalValue = value;
                }

                Log.Debug(this, "Highest statistic {0} updated to Current: {1}, Total: {2}", statisticType, currentValue, totalValue);
                break;
        }


        _statisticsCurrent[statisticType] = currentValue;
        _statisticsTotal[statisticType] = totalValue;

        _updatedStatistics.Add(statisticType);

        if (beingUpdatedExternally)
        {
            EndUpdate();
        }

        // Only Current selects the session value; every other store type returns the total.
        return returnValue == StatisticStoreType.Current ? currentValue : totalValue;
    }

    /// <summary>
    /// Defaults to the lifetime total.
    /// </summary>
    public int GetStatistic(StatisticType statisticType)
    {
        return GetStatistic(statisticType, StatisticStoreType.Total);
    }

    public int GetStatistic(StatisticType statisticType, StatisticStoreType statisticStoreType)
    {
        // While the play-time timer runs, the elapsed game time not yet added is included on read,
        // e.g. stored 120 with 30.4 s running returns 150.
        if (statisticType == StatisticType.PlayTime && _playTimeTimer.IsRunning)
        {
            switch (statisticStoreType)
            {
                case StatisticStoreType.Current:
                    return _statisticsCurrent[statisticType] + Mathf.RoundToInt(_playTimeTimer.GetElapsedTime(TimeType.GameTime));
                case StatisticStoreType.Total:
                    return _statisticsTotal[statisticType] + Mathf.RoundToInt(_playTimeTimer.GetElapsedTime(TimeType.GameTime));
                default:
                    return 0;
            }
        }
        else if (statisticType == StatisticType.PlayTimeHighest && _playTimeTimerHighest.IsRunning)
        {
            switch (statisticStoreType)
            {
                case StatisticStoreType.Current:
                    // The session figure is the larger of the stored best and the running stretch;
                    // the total stays as stored until the time is recorded through
                    // UpdateStatistic.
                    return Mathf.Max(_statisticsCurrent[statisticType],
                        Mathf.RoundToInt(_playTimeTimerHighest.GetElapsedTime(TimeType.GameTime)));
                case StatisticStoreType.Total:
                    return _statisticsTotal[statisticType];
                default:
                    return 0;
            }
        }
        else
        {
            // In all three branches, store types other than Current and Total return 0.
            switch (statisticStoreType)
            {
                case StatisticStoreType.Current:
                    return _statisticsCurrent[statisticType];
                case StatisticStoreType.Total:
                    return _statisticsTotal[statisticType];
                default:
                    return 0;
            }
        }
    }

    private string GetStatisticSettingKey(StatisticType statisticType)
    {
        // The key is the enum's numeric value, e.g. a member with value 5 maps to STATISTIC_5, so
        // changing the enum numbering would point saved data at different statistics.
        return "STATISTIC_" + ((int)statisticType).ToString();
    }

    public void BeginUpdate()
    {
        _isUpdatingStatistics = true;
        // Clearing here drops changes recorded but not yet announced, so an open batch should be
        // ended before another begins.
        _updatedStatistics.Clear();
    }

    public void EndUpdate()
    {
        _isUpdatingStatistics = false;

        // Nothing is raised for an empty batch or when there are no subscribers; the array is a
        // copy, so subscribers cannot change the list.
        if (OnStatisticsUpdated != null && _updatedStatistics.Count > 0)
        {
            OnStatisticsUpdated(_updatedStatistics.ToArray());
        }

        _updatedStatistics.Clear();
    }

    private void WireUpEventHandlers()
    {
        // StartNew followed by Stop leaves each timer created but not running, so GetStatistic's
        // IsRunning checks are false until a game starts.
        _playTimeTimer = Stopwatch.StartNew();
        _playTimeTimer.Stop();

        _playTimeTimerHighest = Stopwatch.StartNew();
        _playTimeTimerHighest.Stop();

        // These are static events, so the handlers are attached once per instance, in Awake.
        GameStatus.OnGameStart += GameStatus_OnGameStart;
        GameStatus.OnGamePause += GameStatus_OnGamePause;
        GameStatus.OnGameUnpause += GameStatus_OnGameUnpause;
        GameStatus.OnGameEnd += GameStatus_OnGameEnd;
        GameStatus.OnGameExit += GameStatus_OnGameExit;
        
        PlayerController.OnWarpZoneEnter += PlayerController_OnWarpZoneEnter;
        PlayerController.OnDied += PlayerController_OnDied;
        PlayerController.OnPowerupActivated += PlayerController_OnPowerupActivated;
        PlayerController.OnSkillUsed += PlayerController_OnSkillUsed;
        PlayerController.OnMegaJump += PlayerController_OnMegaJump;
        PlayerController.OnManaExpended += PlayerController_OnManaExpended;
        PlayerController.OnManaFull += PlayerController_OnManaFull;

        AttackHit.OnAttackHit += AttackHit_OnAttackHit;

        DoorController.OnDoorSmashed += DoorController_OnDoorSmashed;
        
        PurchaseManager.OnCurrencyBalanceChanged += PurchaseManager_OnCurrencyBalanceChanged;

        ScoreHandlerStatisticsManager.OnScoreHighestOutOfSync += ScoreHandlerStatisticsManager_OnScoreHighestOutOfSync;
    }
    
    /// <summary>
    /// On a revive the PlayTime stretch starts over while the run timer resumes, so the run length
    /// spans revives; a new game restarts both.
    /// </summary>
    private void GameStatus_OnGameStart(bool isRevive)
    {
        if (isRevive)
        {
            UpdateStatistic(StatisticType.RevivesUsed, 1);

            _playTimeTimer.Restart();
            _playTimeTimerHighest.Start();
        }
        else
        {
            _playTimeTimer.Restart();
            _playTimeTimerHighest.Restart();

            UpdateStatistic(StatisticType.GamePlayed, 1);
        }
    }

    private void GameStatus_OnGamePause()
    {
        // Stopping before reading fixes the stretch to add, and unpause restarts the timer from
        // zero, so that stretch is not counted twice; both writes form one batch and one
        // notification.
        BeginUpdate();

        _playTimeTimer.Stop();
        UpdateStatistic(StatisticType.PlayTime, Mathf.RoundToInt(_playTimeTimer.GetElapsedTime(TimeType.GameTime)));

        if (_playTimeTimerHighest != null)
        {
            UpdateStatistic(StatisticType.PlayTimeHighest, Mathf.RoundToInt(_playTimeTimerHighest.GetElapsedTime(TimeType.GameTime)));
        }
        
        EndUpdate();
    }

    private void GameStatus_OnGameUnpause()
    {
        // Restart rather than Start, because the previous stretch was already added to PlayTime at
        // pause.
        _playTimeTimer.Restart();
        _playTimeTimerHighest.Start();
    }    

    private void GameStatus_OnGameEnd()
    {
        // Adds the final stretch and offers the run time to PlayTimeHighest in one batch, then
        // stops both timers so GetStatistic no longer adds live time.
        BeginUpdate();

        UpdateStatistic(StatisticType.PlayTime, Mathf.RoundToInt(_playTimeTimer.GetElapsedTime(TimeType.GameTime)));
        _playTimeTimer.Stop();

        UpdateStatistic(StatisticType.PlayTimeHighest, Mathf.RoundToInt(_playTimeTimerHighest.GetElapsedTime(TimeType.GameTime)));
        _playTimeTimerHighest.Stop();

        EndUpdate();
    }

    private void GameStatus_OnGameExit()
    {
        // Leaving the game saves the session into settings and zeroes the current values.
        ResetCurrentStatistics();
    }
    
    private void PlayerController_OnWarpZoneEnter(bool isCheckPoint, LevelTileArea levelTileArea)
    {
        BeginUpdate();

        // Checkpoints count in the overall checkpoint statistic and, for Castle, Lava or Sky, in a
        // per-area one, while other areas add only the overall count; entries that are not
        // checkpoints count as shortcuts.
        if (isCheckPoint)
        {
            UpdateStatistic(StatisticType.WarpZoneCheckPointReached, 1);

            switch (levelTileArea)
            {
                case LevelTileArea.Castle:
                    UpdateStatistic(StatisticType.WarpZoneCheckPointCastleReached, 1);                        
                    break;
                case LevelTileArea.Lava:
                    UpdateStatistic(StatisticType.WarpZoneCheckPointLavaReached, 1);
                    break;
                case LevelTileArea.Sky:
                    UpdateStatistic(StatisticType.WarpZoneCheckPointSkyReached, 1);
                    break;
                    
                default:                        
                    break;
            }
        }
        else
        {
            UpdateStatistic(StatisticType.WarpZoneShortcutReached, 1);
        }

        EndUpdate();
    }

    private void PlayerController_OnDied(StatisticType statisticType)
    {
        BeginUpdate();
        
        // PlayerDeath is always counted, and when the cause is PlayerDeath itself the early return
        // keeps the final update from counting it twice.
        UpdateStatistic(StatisticType.PlayerDeath, 1);

        if (statisticType == StatisticType.PlayerDeath)
        {
            EndUpdate();
            return;
        }
        
        // Enemy causes also raise PlayerDeathByEnemy and instant-kill causes raise
        // PlayerDeathByInstantKillTrigger, so a lava death adds 1 to PlayerDeath,
        // PlayerDeathByInstantKillTrigger and PlayerDeathByInstantKillTriggerLava in one
        // notification.
        switch (statisticType)
        {
            case StatisticType.PlayerDeathByEnemyZombieDrunkCollision:
            case StatisticType.PlayerDeathByEnemyZombieSamuraiCollision:
            case StatisticType.PlayerDeathByEnemyZombieNinjaCollision:
            case StatisticType.PlayerDeathByEnemyZombieDrunkMolotovAttack:
            case StatisticType.PlayerDeathByEnemyZombieSamuraiSwordSwingAttack:
            case StatisticType.PlayerDeathByEnemyZombieNinjaJumpAttack:
                UpdateStatistic(StatisticType.PlayerDeathByEnemy, 1);
                break;
        }

        switch (statisticType)
        {
            case StatisticType.PlayerDeathByInstantKillTriggerLava:
            case StatisticType.PlayerDeathByInstantKillTriggerWater:
            case StatisticType.PlayerDeathByInstantKillTriggerSpikes:
                UpdateStatistic(StatisticType.PlayerDeathByInstantKillTrigger, 1);
                break;
        }
        
        UpdateStatistic(statisticType, 1);

        EndUpdate();
    }

    private void PlayerController_OnPowerupActivated(ItemType itemType)
    {
        BeginUpdate();

        UpdateStatistic(StatisticType.PowerUpActivated, 1);

        // The per-powerup statistic is found by name: every "Powerup" in the item's name becomes
        // "PowerupActivated", so each powerup item needs a StatisticType member named that way.
        string statisticTypeName = itemType.ToString().Replace("Powerup", "PowerupActivated");
        StatisticType statisticType;

        if (EnumUtil.TryParse(statisticTypeName, out statisticType))
        {
            // The knockback invincibility powerup is counted only in the overall PowerUpActivated
            // figure.
            if (statisticType != StatisticType.PowerupActivatedKnockbackInvincibility)
            {
                UpdateStatistic(statisticType, 1);
            }
        }
        else
        {
            // When no matching member exists the failure is logged, but the overall count above is
            // already recorded.
            Log.Error(this, "Unable to parse powerup activation statistic type named '{0}'", statisticTypeName);
        }

        EndUpdate();
    }

    private void PlayerController_OnMegaJump()
    {
        // Not batched, so this raises its own notification.
        UpdateStatistic(StatisticType.PlayerMegaJumped, 1);
    }

    private void PlayerController_OnSkillUsed(ItemType skillUsed)
    {
        BeginUpdate();
        UpdateStatistic(StatisticType.PlayerSkillUsed, 1);

        // None marks a skill with no statistic of its own; such skills only add to
        // PlayerSkillUsed.
        StatisticType statisticType = StatisticType.None;

        switch (skillUsed)
        {
            case ItemType.SkillJump:
                statisticType = StatisticType.PlayerSkillUsedJump;
                break;
            case ItemType.SkillSwordSwingAttack:
                statisticType = StatisticType.PlayerSkillUsedSwordSwing;
                break;
            case ItemType.SkillDoubleJump:
                statisticType = StatisticType.PlayerSkillUsedDoubleJump;
                break;
            case ItemType.Skill360ChopAttack:
                statisticType = StatisticType.PlayerSkillUsed360Chop;
                break;
            case ItemType.SkillHammerChopAttack:
                statisticType = StatisticType.PlayerSkillUsedHammerChop;
                break;
            case ItemType.SkillDragonDashAttack:
                statisticType = StatisticType.PlayerSkillUsedDragonDash;
                break;
            case ItemType.SkillUppercutAttack:
                statisticType = StatisticType.PlayerSkillUsedUppercut;
                break;
        }

        if (statisticType != StatisticType.None)
        {
            UpdateStatistic(statisticType, 1);
        }

        EndUpdate();
    }

    private void PlayerController_OnManaExpended()
    {
        UpdateStatistic(StatisticType.ManaExpended, 1);
    }

    private void PlayerController_OnManaFull()
    {
        UpdateStatistic(StatisticType.ManaFull, 1);
    }

    private void AttackHit_OnAttackHit(AttackHit attackHit)
    {
        // Only hits on ObstacleEnemy receivers count, and only once the player has attacked that
        // enemy.
        if (!(attackHit.Receiver is ObstacleEnemy))
        {
            return;
        }
        
        // Ignore hits from enemy-against-enemy
        ObstacleEnemy receiver = (ObstacleEnemy) attackHit.Receiver;
        if (!receiver.HasBeenAttackedByPlayer)
        {
            return;
        }
        
        BeginUpdate();

        // A kill whose AttackId differs from the last killing attack starts a new group and
        // becomes the new reference; hits that do not kill never move the reference.
        bool isNewAttack = (_lastAttackId != attackHit.AttackId);

        if (isNewAttack && attackHit.IsKillHit)
        {
            _lastAttackId = attackHit.AttackId;
        }
        
        if (attackHit.IsKillHit)
        {
            // killCount is this session's kill total after the increment, offered to
            // EnemyKilledHighest as a candidate best.
            int killCount = UpdateStatistic(StatisticType.EnemyKilled, 1);
            
            // Update highest count
            UpdateStatistic(StatisticType.EnemyKilledHighest, killCount);

            // For a new attack the count restarts at 1, otherwise it is the session value plus
            // one, so one attack killing three enemies writes 1, 2, 3.
            int killsPerLastAttack = isNewAttack ? 0 : GetStatistic(StatisticType.EnemyKilledLastAttack, StatisticStoreType.Current);
            
            killsPerLastAttack++;
            
            UpdateStatistic(StatisticType.EnemyKilledLastAttack, killsPerLastAttack);

            UpdateEnemyTypeKilledStatistic(receiver._enemyType);
            
            UpdateEnemyKilledByAttackStatistic(attackHit.AttackType);
            
            // A hit set off by another attack also credits that attack's type, so one kill can
            // raise two by-attack statistics.
            if (attackHit.TriggerAttackHit != null)
            {
                UpdateEnemyKilledByAttackStatistic(attackHit.TriggerAttackHit.AttackType);
            }

            // Gibs are counted only for kills.
            if (receiver.LastAttackHitCausedGibs)
            {
                UpdateEnemyTypeGibbedStatistic(receiver._enemyType);
            }
        }
        
        // From here on, counters apply to every qualifying hit, whether it kills or not.
        UpdateStatistic(StatisticType.EnemyAttacked, 1);
        
        // The variant forms are counted under their base zombie type.
        switch (receiver._enemyType)
        {
            case EnemyType.ZombieDrunk:
            case EnemyType.ZombieDrunkMolotov:
                UpdateStatistic(StatisticType.EnemyAttackedZombieDrunk, 1);
                break;
            case EnemyType.ZombieSamurai:
            case EnemyType.ZombieSamuraiArmed:
                UpdateStatistic(StatisticType.EnemyAttackedZombieSamurai, 1);
                break;
            case EnemyType.ZombieNinja:
            case EnemyType.ZombieNinjaJumper:
                UpdateStatistic(StatisticType.EnemyAttackedZombieNinja, 1);
                break;
        }
        
        // Knock-off outcomes are counted on any hit with that attack type, and only the three
        // instant-kill triggers, not ledge knock-offs, also raise the combined
        // EnemyKnockedIntoInstantKillTrigger count.
        StatisticType enemyKilledStatistic = StatisticType.None;
        
        switch (attackHit.AttackType)
        {
            case AttackType.KnockedOffLedge:
                enemyKilledStatistic = StatisticType.EnemyKnockedOffLedge;
                break;
            case AttackType.KnockedIntoInstantKillTriggerSpikes:
                enemyKilledStatistic = StatisticType.EnemyKnockedIntoInstantKillTriggerSpikes;
                break;
            case AttackType.KnockedIntoInstantKillTriggerLava:
                enemyKilledStatistic = StatisticType.EnemyKnockedIntoInstantKillTriggerLava;
                break;
            case AttackType.KnockedIntoInstantKillTriggerWater:
                enemyKilledStatistic = StatisticType.EnemyKnockedIntoInstantKillTriggerWater;
                break;
        }

        if (enemyKilledStatistic != StatisticType.None)
        {
            if (enemyKilledStatistic != StatisticType.EnemyKnockedOffLedge)
            {
                UpdateStatistic(StatisticType.EnemyKnockedIntoInstantKillTrigger, 1);
            }

            UpdateStatistic(enemyKilledStatistic, 1);
        }

        
        switch (attackHit.AttackType)
        {
            // Uppercut hits are counted apart from uppercut kills.
            case AttackType.Uppercut:
                UpdateStatistic(StatisticType.EnemyAttackedByUppercut, 1);
                break;
        }

        EndUpdate();
    }

    /// <summary>
    /// Enemy types not listed add nothing; it runs inside the hit handler's batch.
    /// </summary>
    private void UpdateEnemyTypeKilledStatistic(EnemyType enemyType)
    {
        switch (enemyType)
        {
            case EnemyType.ZombieDrunk:
            case EnemyType.ZombieDrunkMolotov:
                UpdateStatistic(StatisticType.EnemyKilledZombieDrunk, 1);
                break;
            case EnemyType.ZombieSamurai:
            case EnemyType.ZombieSamuraiArmed:
                UpdateStatistic(StatisticType.EnemyKilledZombieSamurai, 1);
                break;
            case EnemyType.ZombieNinja:
            case EnemyType.ZombieNinjaJumper:
                UpdateStatistic(StatisticType.EnemyKilledZombieNinja, 1);
                break;
        }
    }

    /// <summary>
    /// Raises the overall gib count for any enemy, and a per-type count only for the three zombie
    /// families.
    /// </summary>
    private void UpdateEnemyTypeGibbedStatistic(EnemyType enemyType)
    {
        UpdateStatistic(StatisticType.EnemyGibbed, 1);
        
        switch (enemyType)
        {
            case EnemyType.ZombieDrunk:
            case EnemyType.ZombieDrunkMolotov:
                UpdateStatistic(StatisticType.EnemyGibbedZombieDrunk, 1);
                break;
            case EnemyType.ZombieSamurai:
            case EnemyType.ZombieSamuraiArmed:
                UpdateStatistic(StatisticType.EnemyGibbedZombieSamurai, 1);
                break;
            case EnemyType.ZombieNinja:
            case EnemyType.ZombieNinjaJumper:
                UpdateStatistic(StatisticType.EnemyGibbedZombieNinja, 1);
                break;
        }
    }

    /// <summary>
    /// Opens no batch of its own, so a call made outside one raises its own notification; attack
    /// types not listed add nothing, and both hammer chop variants share one statistic.
    /// </summary>
    public void UpdateEnemyKilledByAttackStatistic(AttackType attackType)
    {        
        switch (attackType)
        {
            case AttackType.SwordSwing:
                UpdateStatistic(StatisticType.EnemyKilledBySwordSwing, 1);
                break;
            case AttackType.HammerChop:
            case AttackType.HammerChopBlast:
                UpdateStatistic(StatisticType.EnemyKilledByHammerChop, 1);
                break;
            case AttackType.DragonDash:
                UpdateStatistic(StatisticType.EnemyKilledByDragonDash, 1);
                break;
            case AttackType.Chop360:
                UpdateStatistic(StatisticType.EnemyKilledBy360Chop, 1);
                break;
            case AttackType.Uppercut360:
                UpdateStatistic(StatisticType.EnemyKilledBy360Uppercut, 1);
                break;
            case AttackType.Uppercut:
                UpdateStatistic(StatisticType.EnemyKilledByUppercut, 1);
                break;
            case AttackType.WallJumpAttack:
                UpdateStatistic(StatisticType.EnemyKilledByWallJumpAttack, 1);
                break;
            case AttackType.PowerupFireball:
                UpdateStatistic(StatisticType.EnemyKilledByPowerupFireball, 1);
                break;
            case AttackType.EnemyMolotov:
                UpdateStatistic(StatisticType.EnemyKilledByOwnMolotov, 1);
                break;
            case AttackType.PowerupInvincibilityShield:
                UpdateStatistic(StatisticType.EnemyKilledByPowerupInvincibilityShield, 1);
                break;
            case AttackType.PowerupBomb:
                UpdateStatistic(StatisticType.EnemyKilledByPowerupBomb, 1);
                break;
        }
    }

    /// <summary>
    /// Maps a weapon item to its kill statistic; weapons not listed add nothing, and no batch is
    /// opened here.
    /// </summary>
    public void UpdateEnemyKilledWithWeaponStatistic(ItemType weapon)
    {
        switch (weapon)
        {
            case ItemType.WeaponKatana:
                UpdateStatistic(StatisticType.EnemyKilledWithKatana, 1);
                break;
            case ItemType.WeaponSamuraiSword:
                UpdateStatistic(StatisticType.EnemyKilledWithSamuraiSword, 1);
                break;
            case ItemType.WeaponAxe:
                UpdateStatistic(StatisticType.EnemyKilledWithAxe, 1);
                break;
            case ItemType.WeaponSoulDrainer:
                UpdateStatistic(StatisticType.EnemyKilledWithSoulDrainer, 1);
                break;
            case ItemType.WeaponDeflector:
                UpdateStatistic(StatisticType.EnemyKilledWithDeflector, 1);
                break;
            case ItemType.WeaponDasher:
                UpdateStatistic(StatisticType.EnemyKilledWithDasher, 1);
                break;
        }
    }

    private void DoorController_OnDoorSmashed(ObjectTag objectTag)
    {
        // Smashes by anything other than the player or an enemy count only in the overall
        // DoorSmashed figure.
        BeginUpdate();
        
        UpdateStatistic(StatisticType.DoorSmashed, 1);

        switch (objectTag)
        {
            case ObjectTag.Player:
                UpdateStatistic(StatisticType.DoorSmashedByPlayer, 1);
                break;
            case ObjectTag.ObstacleEnemy:
                UpdateStatistic(StatisticType.DoorSmashedByEnemy, 1);
                break;
        }

        EndUpdate();
    }
    
    private void PurchaseManager_OnCurrencyBalanceChanged(CurrencyType currencyType, int newBalance, int changeAmount, CurrencyBalanceChangeReason reason)
    {
        // Only coins and gems with a bought, earned or spent reason map to a statistic; the change
        // amount is passed on as is, and other combinations are ignored.
        StatisticType statisticType = StatisticType.None;

        switch (currencyType)
        {
            case CurrencyType.Coins:
                switch (reason)
                {
                    case CurrencyBalanceChangeReason.CurrencyBought:
                        statisticType = StatisticType.CurrencyCoinsBought;
                        break;

                    case CurrencyBalanceChangeReason.CurrencyEarned:
                        statisticType = StatisticType.CurrencyCoinsEarned;
                        break;

                    case CurrencyBalanceChangeReason.CurrencySpent:
                        statisticType = StatisticType.CurrencyCoinsSpent;
                        break;
                }
                break;

            case CurrencyType.Gems:
                switch (reason)
                {
                    case CurrencyBalanceChangeReason.CurrencyBought:
                        statisticType = StatisticType.CurrencyGemsBought;
                        break;

                    case CurrencyBalanceChangeReason.CurrencyEarned:
                        statisticType = StatisticType.CurrencyGemsEarned;
                        break;

                    case CurrencyBalanceChangeReason.CurrencySpent:
                        statisticType = StatisticType.CurrencyGemsSpent;
                        break;
                }
                break;
        }

        if (statisticType != StatisticType.None)
        {
            UpdateStatistic(statisticType, changeAmount);
        }
    }

    private void ScoreHandlerStatisticsManager_OnScoreHighestOutOfSync(StatisticType scoreStatisticType, int newValue)
    {
        // Overwrites the lifetime value of Highest-type score statistics directly, with no
        // notification and without touching settings or the session value; the reset rebuilds
        // totals from settings, so the override lasts only until the next ResetCurrentStatistics.
        if (scoreStatisticType.GetStatisticDataRecordType() == StatisticDataRecordType.Highest)
        {
            _statisticsTotal[scoreStatisticType] = newValue;
        }
    }
}
