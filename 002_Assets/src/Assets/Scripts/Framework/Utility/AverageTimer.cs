/*
 * Times repeated runs and keeps their mean. Each Stop hands the elapsed time, read in the unit
 * chosen at construction, to an Averager, whose running average AverageElapsedTime returns.
 */
using System.Diagnostics;

namespace ZensaLor
{
    public class AverageTimer: Stopwatch
    {
        private Averager _averager;
        private TimeType _timeType;

        public AverageTimer(TimeType timeType)
        {
            _timeType = timeType;
            _averager = new Averager();
        }
        
        public override void Stop()
        {
            base.Stop();
            _averager.Add(GetElapsedTime(_timeType));
        }
        
        public float AverageElapsedTime
        {
            get
            {
                return _averager.Average;
            }
        }
    }
}
