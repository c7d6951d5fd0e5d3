using UnityEngine;

namespace ZensaLor
{
    /// <summary>
    /// This Stopwatch can be used to measure both real time and / or game time ( i.e. this Stopwatch can be paused by pausing the game ).
    /// Heavily based on https://msdn.microsoft.com/en-us/library/system.diagnostics.stopwatch(v=vs.110).aspx
    /// </summary>
    /// <remarks>
    /// Only works on the main thread ( this is either not a limitation or is unavoidable as Unity only allows access to its thread unsafe API on the main thread )
    /// </remarks>
    public class Stopwatch
    {
        private float _timeStartReal;
        private float _timeElapsedReal;
        private float _timeStartGame;
        private float _timeElapsedGame;
        /// <summary>
        /// A new Stopwatch is stopped and has zero elapsed time until Start is called.
        /// </summary>
        private bool _hasStopped = true;

        /// <summary>
        /// Instances come from StartNew or from subclasses.
        /// </summary>
        protected Stopwatch() { }

        /// <returns>A new stopwatch the timiniung property of which has been started</returns>
        public static Stopwatch StartNew()
        {
            Stopwatch s = new Stopwatch();
            s.Start();
            return s;
        }

        /// <summary>
        /// Start timing. This method has no effect if this Stopwatch is already timing. 
        /// Precision is limited by Time.timeSinceLevelLoad and Time.realtimeSinceStartup.
        /// </summary>
        public virtual void Start() 
        {
            if( !IsRunning )
            {
                _timeStartGame = Time.timeSinceLevelLoad;
                // Game time comes from Time.timeSinceLevelLoad, and real time from the corrected
                // startup clock.
                _timeStartReal = CorrectRealTimeSinceStartup();
                _hasStopped = false;
            }
        }

        /// <summary>
        /// Stop timing, adding the time since the last start to the elapsed time.
        /// This method has no effect if this Stopwatch is not timing.
        /// </summary>
        public virtual void Stop()
        {
            if( IsRunning )
            {
                // Each Stop adds the segment just finished, so repeated Start/Stop cycles sum
                // their running periods.
                _hasStopped = true;
                _timeElapsedGame += Time.timeSinceLevelLoad - _timeStartGame;
                _timeElapsedReal += CorrectRealTimeSinceStartup() - _timeStartReal;
            }
        }

        /// <summary>
        /// Resets the elapsed time to 0 and starts timing.
        /// </summary>
        public virtual void Restart()
        {
            // Unlike Start, this ignores the current state and always zeroes the totals and runs
            // again.
            _timeStartGame = Time.timeSinceLevelLoad;
            _timeStartReal = CorrectRealTimeSinceStartup();
            _timeElapsedGame = 0f;
            _timeElapsedReal = 0f;
            _hasStopped = false;
        }

        /// <summary>
        /// While Time.time is still 0, the start reading is taken as 0 instead of
        /// realtimeSinceStartup.
        /// </summary>
        private float CorrectRealTimeSinceStartup()
        {
            // http://answers.unity3d.com/questions/772810/problem-with-unitys-time-methodstimetimesincelevel.html
            return Time.time > 0 ? Time.realtimeSinceStartup : 0f;
        }

        /// <summary>
        /// Gets the total elapsed time measured by the current instance.
        /// </summary>
        /// <returns>The total elapsed time, in seconds, measured by the current instance.</returns>
        public float GetElapsedTime( TimeType timeType )
        {
            // When stopped, only the accumulated totals are reported. When running, the open
            // segment is added.
            if( _hasStopped )
            {
                if( timeType == TimeType.RealTime )
                {
                    return _timeElapsedReal;
                }

                return _timeElapsedGame;
            }

            if ( timeType == TimeType.RealTime )
            {
                return _timeElapsedReal + Time.realtimeSinceStartup - _timeStartReal;
            }
         
            return _timeElapsedGame + Time.timeSinceLevelLoad - _timeStartGame;
        }

        /// <summary>
        /// Gets a value indicating whether the Stopwatch timer is running.
        /// </summary>
        public virtual bool IsRunning
        { 
            get 
            { 
                return !_hasStopped; 
            } 
        }
    }
}
