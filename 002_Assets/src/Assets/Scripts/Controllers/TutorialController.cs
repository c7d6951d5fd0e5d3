/*
 * Picks which tutorial step to show next, shows it, and stores which tutorials are finished in the
 * settings so progress survives restarts. Awake loads the completed list, builds the ordered
 * _remainingTutorials queue from it, and hands every TutorialStep the two callbacks that report
 * hide and completion back here. ShowNextTutorial takes the head of the queue, waits in a
 * coroutine until the level generator reports the matching tutorial tile, then shows the step.
 * When a step finishes, its callbacks clear _tutorialStepCurrent, move the type from remaining to
 * completed, save, and start the next step.
 */
using ZensaLor;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class TutorialController : SingletonMonoBehaviour<TutorialController> {
    /// <summary>
    /// Raised when a step finishes all of its iterations; SkipCurrentTutorial does not raise it.
    /// </summary>
    public static Action<TutorialType> OnTutorialComplete;

    /// <summary>
    /// Steps are matched to a TutorialType by GetTutorialStep, and the first step with that type
    /// wins.
    /// </summary>
    public TutorialStep[] _tutorials;
    public bool _disableOnDebugBuild;
    /// <summary>
    /// Only applies on debug builds, and only on the first Awake of the process, because
    /// _isFirstRun is static.
    /// </summary>
    public bool _resetOnFirstRun = true;
    public Color _colorHighlight = Color.white;
    public float _durationFadeIn = 1.0f;
    public float _durationFadeOut = 1.0f;
    public float _durationHighlight = 1.5f;
    public float _delayBetweenTutorials = 2.0f;
    public float _delayTutorialInitial = 2.0f;

    /// <summary>
    /// Ordered queue; index 0 is the next tutorial to show. Only RebuildIncompleteTutorialsList
    /// sets its order.
    /// </summary>
    private List<TutorialType> _remainingTutorials;
    /// <summary>
    /// Kept in step with the saved "TUTORIALS_COMPLETE" setting; every change is saved at once.
    /// </summary>
    private List<TutorialType> _completedTutorials;
    /// <summary>
    /// Set while a step is waiting for its tile as well as while it is visible; the step's hide
    /// callback clears it.
    /// </summary>
    private TutorialStep _tutorialStepCurrent;
    /// <summary>
    /// Static, so it outlives this instance and the debug reset runs only once per process.
    /// </summary>
    private static bool _isFirstRun = true;

    private bool IsFirstTutorial {
        get;
        set;
    }

    protected override void Awake() {
        base.Awake();

        IsFirstTutorial = true;
        _remainingTutorials = new List<TutorialType>();
        // The completed list must be loaded before the rebuild, because
        // AddIncompleteTutorialToList checks it.
        _completedTutorials = LoadCompleteTutorials();
        RebuildIncompleteTutorialsList(_remainingTutorials);

        PlayerController.OnDied += PlayerController_OnDied;

        // Without these callbacks a finished step would never clear _tutorialStepCurrent or
        // advance the queue.
        foreach (TutorialStep tutorialStep in _tutorials) {
            tutorialStep.SetCallBackHandlers(OnTutorialStepCompleteInternal, OnTutorialStepHideInternal);
        }

        if (Debug.isDebugBuild && _isFirstRun && _resetOnFirstRun) {
            ResetTutorials();
        }
        _isFirstRun = false;
    }

    /// <summary>
    /// Death hides the current step without completing it, so it is shown again the next time
    /// ShowNextTutorial runs.
    /// </summary>
    private void PlayerController_OnDied(StatisticType playerDeathType) {
        HideTutorials();
    }

    public void HideTutorials() {
        // Stops any coroutine still polling for a level tile, so a hidden step cannot pop up again
        // later.
        StopAllCoroutines();
        ZensaLor.CoroutineManager.StopAllCoroutines(this);
        IsFirstTutorial = _remainingTutorials.Count > 0;
        if (_tutorialStepCurrent != null) {
            // An immediate hide completes at once, and the step's hide callback sets
            // _tutorialStepCurrent to null.
            _tutorialStepCurrent.Hide(true, false);
        }
    }

    public void ShowNextTutorial(bool refresh = false) {
        Log.Debug(this, "ShowNextTutorial(refresh = {0})", refresh);

        HideTutorials();

        // Pass true after the skill list or the saved progress changes, so the queue matches them
        // again.
        if (refresh) {
            RebuildIncompleteTutorialsList(_remainingTutorials);
        }

        if (IsEnabled) {
            ShowNextTutorial(_remainingTutorials, TutorialType.None);
        }
    }

    /// <summary>
    /// Fixed order: Turn, Jump, Attack, Mana, then one tutorial for each skill in the order of
    /// Skill.ItemsAvailable. Example: with Turn and Jump saved as done, the queue starts Attack,
    /// Mana.
    /// </summary>
    private void RebuildIncompleteTutorialsList(List<TutorialType> incompleteTutorials) {
        incompleteTutorials.Clear();

        if (Debug.isDebugBuild) {
            foreach (TutorialType tutorialType in _completedTutorials) {
                Log.Debug(this, "Found completed tutorial {0}", tutorialType);
            }
        }

        AddIncompleteTutorialToList(incompleteTutorials, TutorialType.Turn);
        AddIncompleteTutorialToList(incompleteTutorials, TutorialType.Jump);
        AddIncompleteTutorialToList(incompleteTutorials, TutorialType.Attack);
        AddIncompleteTutorialToList(incompleteTutorials, TutorialType.Mana);

        // MUST be in the added order that the items are added to the Skill.ItemsAvailable enumerable
        foreach (ItemType skillType in UpgradableItem.Skill.ItemsAvailable) {
            // Items with no case here add no tutorial.
            switch (skillType) {
                case ItemType.SkillDoubleJump:
                    AddIncompleteTutorialToList(incompleteTutorials, TutorialType.DoubleJump);
                    break;

                case ItemType.SkillHammerChopAttack:
                    AddIncompleteTutorialToList(incompleteTutorials, TutorialType.HammerChopAttack);
                    break;

                case ItemType.SkillDragonDashAttack:
                    AddIncompleteTutorialToList(incompleteTutorials, TutorialType.DragonDashAttack);
                    break;

                case ItemType.SkillWallJumpAttack:
                    AddIncompleteTutorialToList(incompleteTutorials, TutorialType.WallJumpAttack);
                    break;

                case ItemType.SkillUppercutAttack:
                    AddIncompleteTutorialToList(incompleteTutorials, TutorialType.UppercutAttack);
                    break;

                case ItemType.Skill360ChopAttack:
                    AddIncompleteTutorialToList(incompleteTutorials, TutorialType.Chop360Attack);
                    break;
            }
        }

        Log.Debug(this, "Found {0} incomplete tutorials {1}",
            incompleteTutorials.Count, incompleteTutorials.ToStringEx()
        );

        IsFirstTutorial = incompleteTutorials.Count > 0;
    }

    /// <summary>
    /// Types with no unlock check here, such as Turn or WallJumpAttack, count as available.
    /// </summary>
    private bool IsTutorialAvailableYet(TutorialType tutorialType) {
        switch (tutorialType) {
            case TutorialType.DragonDashAttack:
                return UpgradableItem.Skill.CanDragonDash;
                
            case TutorialType.DoubleJump:
                return UpgradableItem.Skill.CanDoubleJump;
                
            case TutorialType.HammerChopAttack:
                return UpgradableItem.Skill.CanHammerChop;

            case TutorialType.UppercutAttack:
                return UpgradableItem.Skill.CanUppercut;

            case TutorialType.Chop360Attack:
                return UpgradableItem.Skill.Can360Chop;
        }

        return true;
    }

    /// <summary>
    /// When no step is set up for the head type, that type is dropped from the in-memory queue
    /// without being saved as completed, and the search moves on to the next type.
    /// </summary>
    private void ShowNextTutorial(List<TutorialType> incompleteTutorials, TutorialType tutorialTypeLastCompleted) {
        if (incompleteTutorials.Count > 0) {
            TutorialStep nextTutorialStep = GetTutorialStep(incompleteTutorials[0]);

            if (nextTutorialStep == null) {
                incompleteTutorials.RemoveAt(0);
                ShowNextTutorial(incompleteTutorials, tutorialTypeLastCompleted);
            } else {
                StartCoroutine(ShowTutorialWhenOnCorrectLevelTile(nextTutorialStep));
            }
        } else {
            Log.Debug(this, "No more tutorials left to display");
        }
    }

    private void AddIncompleteTutorialToList(List<TutorialType> list, TutorialType tutorialType) {
        if (!HasCompletedTutorial(tutorialType)) {
            Log.Debug(this, "Found incomplete tutorial {0}", tutorialType);
            list.Add(tutorialType);
        }
    }

    private bool HasCompletedTutorial(TutorialType tutorialType) {
        return _completedTutorials.Contains(tutorialType);
    }

    /// <summary>
    /// Counts as completed and is saved, but OnTutorialComplete is not raised.
    /// </summary>
    public void SkipCurrentTutorial() {
        if (_tutorialStepCurrent != null) {
            StopAllCoroutines();

            TutorialType tutorialType = _tutorialStepCurrent.TutorialType;
            Log.Debug(this, "Skipping tutorial for {0}", tutorialType);

            _tutorialStepCurrent.Hide(true, false);
            _remainingTutorials.Remove(tutorialType);
            _completedTutorials.Add(tutorialType);
            SaveCompleteTutorials(_completedTutorials);
            ShowNextTutorial(_remainingTutorials, tutorialType);
        }
    }

    /// <summary>
    /// Called from TutorialStep.OnHideComplete after the step's hide callback, so
    /// _tutorialStepCurrent is already null here.
    /// </summary>
    private void OnTutorialStepCompleteInternal(TutorialType tutorialType) {
        IsFirstTutorial = false;
        ActionUtils.TryCall(OnTutorialComplete, tutorialType);
        Log.Debug(this, "Completed tutorial {0}", tutorialType);
        _remainingTutorials.Remove(tutorialType);
        _completedTutorials.Add(tutorialType);
        SaveCompleteTutorials(_completedTutorials);
        ShowNextTutorial(_remainingTutorials, tutorialType);
    }

    private void OnTutorialStepHideInternal() {
        _tutorialStepCurrent = null;
    }

    private TutorialStep GetTutorialStep(TutorialType tutorialType) {
        return _tutorials
                 .Where(tutorialStep => tutorialStep.TutorialType == tutorialType)
                 .FirstOrDefault();
    }

    private void ShowTutorial(TutorialStep tutorialStep, float delay) {
        _tutorialStepCurrent = tutorialStep;
        Log.Debug(this, "Showing next tutorial {0} in {1} seconds", tutorialStep.TutorialType, delay);

        ActionUtils.CallDelayed(this, delay, () => {
            ShowTutorialStepImmediate(tutorialStep);
        });
    }

    private IEnumerator ShowTutorialWhenOnCorrectLevelTile(TutorialStep tutorialStep) {
        Log.Debug(this, "Waiting to show tutorial {0} until on correct level tile", tutorialStep.TutorialType);
        // Set before the wait, so TutorialTypeCurrent reports the type and HideTutorials can
        // cancel it while the step is still hidden.
        _tutorialStepCurrent = tutorialStep;
        TutorialType waitingForTutorialType = tutorialStep.TutorialType == TutorialType.Mana
            ? TutorialType.Attack // there is no tutorial marker for this so just trigger on Attack
            : tutorialStep.TutorialType; 
        // Polls four times a second. The loop ends only when the tile matches or the coroutine is
        // stopped.
        while (LevelGenerator.instance.CurrentTutorialType != waitingForTutorialType) {
            yield return new WaitForSeconds(0.25f);
        }
        ShowTutorialStepImmediate(tutorialStep);
    }

    private void ShowTutorialStepImmediate(TutorialStep tutorialStep) {
        Log.Debug(this, "Showing tutorial {0} now", tutorialStep.TutorialType);
        tutorialStep.Show(_durationFadeIn, _durationFadeOut, _durationHighlight, _colorHighlight);
    }

    private List<TutorialType> LoadCompleteTutorials() {
        string tutorialsComplete = SettingsManager.GetString("TUTORIALS_COMPLETE", string.Empty);
        return EnumUtil.EnumStringListToEnumList<TutorialType>(tutorialsComplete);
    }

    private void SaveCompleteTutorials(List<TutorialType> completedTutorials) {
        string tutorialsComplete = EnumUtil.EnumListToEnumStringList(completedTutorials);
        SettingsManager.SetString("TUTORIALS_COMPLETE", tutorialsComplete);
    }

    /// <summary>
    /// Writes IsEnabled = true, which turns tutorials back on even if the player had switched them
    /// off.
    /// </summary>
    public void ResetTutorial(TutorialType tutorialType) {
        IsFirstTutorial = true;

        _completedTutorials.Remove(tutorialType);
        SaveCompleteTutorials(_completedTutorials);
        RebuildIncompleteTutorialsList(_remainingTutorials);

        IsEnabled = true;
    }

    public void ResetTutorials() {
        IsFirstTutorial = true;

        _completedTutorials.Clear();
        SaveCompleteTutorials(_completedTutorials);
        RebuildIncompleteTutorialsList(_remainingTutorials);

        IsEnabled = true;
    }

    public TutorialType TutorialTypeCurrent {
        get {
            return _tutorialStepCurrent != null 
                ? _tutorialStepCurrent.TutorialType 
                : TutorialType.None;
        }
    }

    public bool HasRemainingTutorials {
        get {
            return _remainingTutorials.Count > 0;
        }
    }

    public bool IsAnyTutorialShowing {
        get { 
            return _tutorialStepCurrent != null && _tutorialStepCurrent.IsVisible;
        }
    }

    /// <summary>
    /// True when the type is not in the queue and its skill check passes. Example: a DoubleJump
    /// that is not queued but cannot be used yet returns false.
    /// </summary>
    public bool IsTutorialComplete(TutorialType tutorialType) {
        return !_remainingTutorials.Contains(tutorialType) && IsTutorialAvailableYet(tutorialType);
    }

    /// <summary>
    /// Stored as 1 or 0; a missing key reads as enabled. Setting false also hides the current step.
    /// </summary>
    public bool IsEnabled {
        get {
            return SettingsManager.GetInt("TOTORIALCONTROLLER_ISENABLED", 1) == 1;
        }
        set {
            SettingsManager.SetInt("TOTORIALCONTROLLER_ISENABLED", value ? 1 : 0);
            if (!value) {
                HideTutorials();
            }
        }
    }

    protected override void OnDestroy() {
        base.OnDestroy();
        // Matches the subscription in Awake, so a destroyed controller gets no death events.
        PlayerController.OnDied -= PlayerController_OnDied;
    }

    /// <summary>
    /// The display order comes from RebuildIncompleteTutorialsList, not from these numbers.
    /// </summary>
    public enum TutorialType {
        None = 0,
        Turn = 1,
        Jump = 8,
        Attack = 9,
        Mana = 10,
        DoubleJump = 2,
        HammerChopAttack = 3,
        DragonDashAttack = 4,
        WallJumpAttack = 5,
        UppercutAttack = 6,
        Chop360Attack = 7,
    }
}
