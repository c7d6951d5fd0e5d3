/*
 * Turns Jump and Attack presses from TapInput into combo skills. Awake collects every ItemType in
 * the UpgradableItemSkill category together with its combo string, sorts them longest first, and
 * subscribes to TapInput's down and held-down events. Each tap appends "A" or "B" to a recorded
 * sequence, and the end of that sequence is matched against the combo list. A matched skill is
 * reported through OnComboEntered and the current sequence through OnComboSequenceChanged. An
 * optional static handler decides whether a found combo may fire, and a delayed call clears the
 * sequence when no tap follows within _maxTapInterval.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ZensaLor;
using UnityEngine;
 
public class ComboInput : SingletonMonoBehaviour<ComboInput>
{
    #region Nested
    /// <summary>
    /// Answer from the allowed handler: NoMatch makes the search move on to the next, shorter
    /// combo, while MatchButNotReady ends the search without firing or recording the tap.
    /// </summary>
    public enum ComboSeqeunceMatch
    {
        NoMatch,
        Match,
        MatchButNotReady
    }

    class ComboData
    {
        public ComboData(ItemType skill)
        {
            Skill = skill;
            Sequence = skill.GetComboSequence();
        }
        public ItemType Skill { get; private set; }
        public string Sequence { get; private set; }
    }

    /// <summary>
    /// Orders combos by sequence length, with a null or empty sequence counting as 0; each property
    /// returns a new comparer.
    /// </summary>
    class ComboDataComparer : IComparer<ComboData>
    {
        private bool _sortAscending;

        private ComboDataComparer(bool sortAscending)
        {
            _sortAscending = sortAscending;
        }

        public int Compare(ComboData x, ComboData y)
        {
            int xLength = (string.IsNullOrEmpty(x.Sequence) ? 0 : x.Sequence.Length);
            int yLength = (string.IsNullOrEmpty(y.Sequence) ? 0 : y.Sequence.Length);
            return _sortAscending ? xLength.CompareTo(yLength) : yLength.CompareTo(xLength);
        }

        public static ComboDataComparer AscendingComparer
        {
            get { return new ComboDataComparer(true); }
        }

        public static ComboDataComparer DescendingComparer
        {
            get { return new ComboDataComparer(false); }
        }
    }
    #endregion

    public static Action<ItemType> OnComboEntered;
    public static Action<string> OnComboSequenceChanged;

    public float _maxTapInterval = 0.5f;	// Max amount of time between taps
	public float _comboHistoryMaxTime = 5.0f;	// Max amount of time until tap history is reset (if no taps are performed)
    /// <summary>
    /// When false, a tap that no combo's sequence starts with resets the recorded sequence and
    /// reports ItemType.None instead of extending the sequence.
    /// </summary>
    public bool _allowComboFusion = true;

	private string _recordedComboSequence;
	private List<ComboData> _comboDataList;
    /// <summary>
    /// When null, every combo found counts as Match in both input handlers.
    /// </summary>
    private static Func<ItemType, ComboSeqeunceMatch> _comboAllowedHandler;

    public static void SetComboAllowedHandler(Func<ItemType, ComboSeqeunceMatch> comboAllowedHandler) { _comboAllowedHandler = comboAllowedHandler; }
    
	protected override void Awake()
	{
        base.Awake();

        // Setup ComboData
        _comboDataList = ((ItemType[])Enum.GetValues(typeof(ItemType)))
                            .Where(item => item.GetCategory() == ItemTypeCategory.UpgradableItemSkill)
                            .Select(item => new ComboData(item))
                            .ToList();
        // Longest first, so GetComboSequenceMatch prefers a longer combo over a shorter one that
        // ends the same string: with combos "ABA" and "A", taps "AB" then "A" give "ABA".
        _comboDataList.Sort(ComboDataComparer.DescendingComparer);

        TapInput.OnButtonDown += TapInput_OnButtonDown;
        TapInput.OnButtonHeldDown += TapInput_OnButtonHeldDown;
	}

    /// <summary>
    /// Held-down presses use lowercase "a" or "b" and match only a combo whose whole sequence is
    /// that letter, whatever was tapped before. On a match the sequence is briefly set to the
    /// letter for listeners and then cleared, which also cancels the pending delayed clear.
    /// </summary>
    private void TapInput_OnButtonHeldDown(TapInput.TapButtonType tapButtonType)
    {
        string tap = string.Empty;
        switch (tapButtonType)
        {
            case TapInput.TapButtonType.Attack:
                tap = "b";
                break;
            case TapInput.TapButtonType.Jump:
                tap = "a";
                break;
        }

        ComboData matchedComboData = null;
        foreach (ComboData comboData in _comboDataList)
        {
            if (comboData.Sequence == tap)
            {
                matchedComboData = comboData;
                break;
            }
        }
        if (matchedComboData == null)
            return;

        if (_comboAllowedHandler == null || _comboAllowedHandler(matchedComboData.Skill) == ComboSeqeunceMatch.Match)
        {
            ActionUtils.TryCall(OnComboEntered, matchedComboData.Skill);
            _recordedComboSequence = tap;
            ActionUtils.TryCall(OnComboSequenceChanged, _recordedComboSequence);
            CoroutineManager.StopAllCoroutines(this);
            ClearComboSequence();
        }
        
    }

    /// <summary>
    /// Each press tests the recorded sequence plus the new letter, then restarts the clear timer,
    /// so the sequence survives only _maxTapInterval seconds of real time after the last press.
    /// </summary>
    private void TapInput_OnButtonDown(TapInput.TapButtonType tapButtonType)
    {
        string tap = string.Empty;
        switch (tapButtonType)
        {
            case TapInput.TapButtonType.Attack:
                tap = "B";
                break;
            case TapInput.TapButtonType.Jump:
                tap = "A";
                break;
        }

        // Are combos enabled?
        if (_allowComboFusion == false && DoesAComboBeginWithSequence(_recordedComboSequence + tap) == false)
        {
            _recordedComboSequence = string.Empty;
            ActionUtils.TryCall(OnComboSequenceChanged, _recordedComboSequence);
            ActionUtils.TryCall(OnComboEntered, ItemType.None);
        }
        else
        {
            ItemType matchedItemType = ItemType.None;
            ComboSeqeunceMatch comboSequenceMatch = GetComboSequenceMatch(_recordedComboSequence + tap, out matchedItemType);
            // On NoMatch the letter is recorded without notifying OnComboSequenceChanged; on
            // MatchButNotReady it is dropped.
            if(comboSequenceMatch == ComboSeqeunceMatch.NoMatch)
                _recordedComboSequence += tap;	// Record tap

            // Only process a combo if allowed!
            if (comboSequenceMatch == ComboSeqeunceMatch.Match)
            {
                ActionUtils.TryCall(OnComboEntered, matchedItemType);
                // The matched combo stays in the recorded sequence, so later taps are matched
                // against a string that still contains it.
                _recordedComboSequence += tap;	// Record tap
                ActionUtils.TryCall(OnComboSequenceChanged, _recordedComboSequence);
            }
        }
        Log.Debug(this, "Combo Sequence: {0}", _recordedComboSequence);
        // Replaces any pending clear with a fresh one.
        CoroutineManager.StopAllCoroutines(this);
        ActionUtils.CallDelayed(this, _maxTapInterval, TimeType.RealTime, ClearComboSequence);	// Wait for more taps, if timeout then clear the history
    }

	/// Clear the Recorded Combo Sequence
	public void ClearComboSequence()
	{
		// Stopping coroutines first keeps a pending delayed clear from running afterwards;
		// listeners always receive the empty sequence.
		CoroutineManager.StopAllCoroutines(this);
		_recordedComboSequence = string.Empty;
        ActionUtils.TryCall(OnComboSequenceChanged, _recordedComboSequence);
	}

    private bool DoesAComboBeginWithSequence(string sequence)
    {
        foreach (ComboData comboData in _comboDataList)
        {
            if (comboData.Sequence.StartsWith(sequence))
                return true;
        }
        return false;
    }

    /// Find a matching combo
    private ComboSeqeunceMatch GetComboSequenceMatch(string sequence, out ItemType itemTypeMatch)
    {
        // itemTypeMatch is overwritten by every combo whose sequence ends the string. So when the
        // handler rejects all candidates, the NoMatch result comes with the last rejected skill,
        // which is the shortest, rather than None.
        itemTypeMatch = ItemType.None;
        // Loop through list of combos
        foreach (ComboData comboData in _comboDataList)
        {
            // Does the tap string contain a valid variation of this combo?
            if (sequence.EndsWith(comboData.Sequence))
            {
                itemTypeMatch = comboData.Skill;
                if (_comboAllowedHandler != null) {
                    ComboSeqeunceMatch match = _comboAllowedHandler(comboData.Skill);
                    // If a match has been found, stop
                    if (match != ComboSeqeunceMatch.NoMatch)
                        return match;
                }
                else
                    return ComboSeqeunceMatch.Match;
            }
        }

        // No combo matches were found
        return ComboSeqeunceMatch.NoMatch;
    }
}
