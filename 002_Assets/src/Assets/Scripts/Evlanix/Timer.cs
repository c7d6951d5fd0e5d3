using System.Linq;
using UnityEngine;

namespace ZensaLor
{
    /// <summary>
    /// Countdown timer based on Stopwatch
    /// </summary>
    /// <remarks>
    /// A timer that automatically handles paused time if the timeType is game and not real.
    /// Only works on the main thread ( this is either not a limitation or is unavoidable as Unity only allows access to its thread unsafe API on the main thread )
    /// </remarks>
    public class Timer
    {
        /// <summary>
        /// The time base is chosen for each query through TimeType, so one Timer can be read in
        /// game time or in real time.
        /// </summary>
        private TimeType _timeType;
        private float _duration;
        private Stopwatch _stopwatch;

        ///////////////////////////////////////////////////////////////////////////////
        // Constructors
        /////////////////////////////////////////////////////////////////////////////
        protected Timer( float duration )
        {
            _duration = duration;
            // The stopwatch is already running here, so the Start call in StartNew has no effect.
            _stopwatch = Stopwatch.StartNew();
        }
        
        /// <summary>
        /// Inits and starts a timer
        /// </summary>
        /// <param name="duration">The amount of time, in seconds, to countdown</param>
        /// <returns>The timer</returns>
        public static Timer StartNew( float duration )
        {
            Timer t = new Timer( duration );
            t.Start();
            return t;
        }
        /////////////////////////////////////////////////////////////////////////////
        // APIs
        /////////////////////////////////////////////////////////////////////////////
        /// <summary>
        /// ( Resumes ) Starts the timer countdown
        /// </summary>
        public void Start()
        {
            _stopwatch.Start();
        }
        /// <summary>
        /// Pauses the timer countdown
        /// </summary>
        public void Stop()
        {
            _stopwatch.Stop();
        }

        public void Restart()
        {
            // Zeroes elapsed time and runs again. Duration is unchanged.
            _stopwatch.Restart();
        }

        /// <summary>
        /// Gets the remaining time, in seconds.
        /// </summary>
        /// <returns>Remaing seconds</returns>
        public float GetRemainingTime( TimeType timeType )
        {
            // Clamped at 0, so the value never goes negative after expiry. Duration 4 with 1
            // second elapsed gives 3.
            return Mathf.Max( Duration - _stopwatch.GetElapsedTime( timeType ), 0.0f );
        }

        /// <summary>
        /// Gets whether or not the timer has completed its countdown
        /// </summary>
        /// <returns>True, if the timer countdown is finished.</returns>
        public bool IsFinished( TimeType timeType )
        {
            // Exact comparison holds because Mathf.Max returns exactly 0.0 once elapsed time
            // reaches Duration.
            return GetRemainingTime( timeType ) == 0.0f;
        }

        /// <summary>
        /// Gets the percent of the timer countdown complete as a normalized float ( between 0 and 1 ).
        /// </summary>
        /// <returns></returns>
        public float PercentFinished( TimeType timeType )
        {
            float elapsed = _stopwatch.GetElapsedTime( timeType );
            // Checked before dividing, so a zero or negative Duration always reports 1. Duration 4
            // with 1 second elapsed gives 0.25.
            if( elapsed >= Duration )
            {
                return 1.0f;
            }

            return Mathf.Clamp01( elapsed / _duration );
        }

        /////////////////////////////////////////////////////////////////////////////
        // Properties
        /////////////////////////////////////////////////////////////////////////////
        /// <summary>
        /// Gets the total duration in seconds of this timer ( the original countdown value )
        /// </summary>
        public float Duration { get { return _duration; } }
        /// <summary>
        /// Get the amount of time that has been elapsed
        /// </summary>
        public float GetElapsedTime( TimeType timeType ) { return _stopwatch.GetElapsedTime( timeType ); }
        /// <summary>
        /// Gets whether or not this timer is currently active ( running ) 
        /// </summary>
        public bool IsRunning { get { return _stopwatch.IsRunning; } }
    }
}
