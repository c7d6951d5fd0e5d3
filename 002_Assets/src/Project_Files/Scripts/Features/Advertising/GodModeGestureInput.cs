/*
 * Watches swipes raised through the static SwipeInput.OnSwipe delegate and compares the recent run
 * of swipes with a sequence parsed from SettingsManager.GodModeGestureSequence. OnEnable parses
 * the setting and subscribes, or switches the object off when the parsed sequence is empty. Each
 * swipe either extends the recorded run or restarts it when too much time has passed since the
 * previous swipe. An exact match sets a static flag, readable through GodModeEnabled, and
 * deactivates the object, which unsubscribes it through OnDisable.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.Linq;

[RequireComponent(typeof(SwipeInput))]
public class GodModeGestureInput : MonoBehaviour
{
    /// <summary>
    /// Seconds allowed between consecutive swipes, measured with Time.realtimeSinceStartup; a
    /// longer gap discards the recorded swipes before the new one is added.
    /// </summary>
    public float _maxSwipeInterval = 3.0f;

    /// <summary>
    /// Static, so the flag outlives this component and stays true after the object deactivates
    /// itself.
    /// </summary>
    private static bool _godModeEnabled = false;
    private List<SwipeDirection> _configuredGestureSequence = new List<SwipeDirection>();
    private List<SwipeDirection> _recordedGestureSequence = new List<SwipeDirection>();
    /// <summary>
    /// Starting at float.MinValue makes the first swipe's gap huge, so the first check always takes
    /// the clearing branch.
    /// </summary>
    private float _lastSwipeGestureDetected = float.MinValue;
	
	void OnEnable()
    {
        // ProcessConfiguredGestureSequence clears and refills this same list and returns it, so
        // the field keeps the same list instance.
        _configuredGestureSequence = ProcessConfiguredGestureSequence(SettingsManager.GodModeGestureSequence);

        if (_configuredGestureSequence.Count == 0)
        {
            // With no usable sequence the object is switched off, and the early return skips the
            // subscription.
            gameObject.SetActive(false);
            return;
        }

        SwipeInput.OnSwipe += SwipeInput_OnSwipe;
        _recordedGestureSequence.Clear();
    }

    void OnDisable()
    {
        SwipeInput.OnSwipe -= SwipeInput_OnSwipe;
    }

    /// <summary>
    /// Case-insensitive: the text is uppercased, then each U, D, L or R becomes one direction and
    /// any other character is skipped, e.g. "uuDx" gives Up, Up, Down. Null or empty input yields
    /// an empty list.
    /// </summary>
    private List<SwipeDirection> ProcessConfiguredGestureSequence(string sequence)
    {
        _configuredGestureSequence.Clear();

        if (string.IsNullOrEmpty(sequence))
        {
            return _configuredGestureSequence;
        }

        sequence = sequence.ToUpper();
        const char UP = 'U';
        const char DOWN = 'D';
        const char LEFT = 'L';
        const char RIGHT = 'R';

        char[] chars = sequence.ToCharArray();
        foreach (char c in chars)
        {
            if (c == UP)
            {
                _configuredGestureSequence.Add(SwipeDirection.Up);
            }
            else if (c == DOWN)
            {
                _configuredGestureSequence.Add(SwipeDirection.Down);
            }
            else if (c == LEFT)
            {
                _configuredGestureSequence.Add(SwipeDirection.Left);
            }
            else if (c == RIGHT)
            {
                _configuredGestureSequence.Add(SwipeDirection.Right);
            }
        }

        return _configuredGestureSequence;
    }

    private void SwipeInput_OnSwipe(SwipeDirection swipeDirection)
    {
        Log.Debug(this, "Swiped {0}", swipeDirection);

        // If the max swipe interval was crossed clear the recorderd gesture sequence
        if (Time.realtimeSinceStartup - _lastSwipeGestureDetected > _maxSwipeInterval)
        {
            Log.Debug(this, "Swiped detected after max swipe interval, starting over");
            _recordedGestureSequence.Clear();
        }
        // Stamped after the check so the gap is measured from the previous swipe to this one.
        _lastSwipeGestureDetected = Time.realtimeSinceStartup;

        _recordedGestureSequence.Add(swipeDirection);

        // The recorded run must equal the configured one from its first swipe, e.g. with "UD",
        // swipes Down, Up, Down inside the interval give [Down, Up, Down], which never matches.
        if (_configuredGestureSequence.SequenceEqual(_recordedGestureSequence))
        {
            EnableGodMode();
        }
    }

    private void EnableGodMode()
    {
        Log.Debug(this, "God mode gesture sequence detected, may the IDDQD be with you!");

        // Deactivating the object after setting the flag runs OnDisable, so no further swipes are
        // recorded.
        _godModeEnabled = true;
        gameObject.SetActive(false);
        AnalyticsManager.LogEvent("God Mode Enabled");
        MessageBox.Show("May the IDDQD be with you!", "PWNED!");
    }

    public static bool GodModeEnabled
    {
        get
        {
            return GodModeGestureInput._godModeEnabled;
        }
    }
}
