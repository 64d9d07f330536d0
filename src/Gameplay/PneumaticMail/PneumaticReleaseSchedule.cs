using System;

namespace _Project.Develop.Runtime.Gameplay.PneumaticMail
{
    /// <summary>Deterministic pacing for machine-controlled tube ejection.</summary>
    public sealed class PneumaticReleaseSchedule
    {
        /// <summary>
        /// _remaining is the time left to the next release; it goes negative when a tick covers
        /// several intervals.
        /// </summary>
        private double _remaining,_interval;

        public long Released{get;private set;}

        public void Reset(double initialDelay,double interval)
        {
            // A zero delay is allowed, but the interval must be positive or the loop in Tick would
            // never advance.
            if(double.IsNaN(initialDelay)||double.IsInfinity(initialDelay)||initialDelay<0||double.IsNaN(interval)||double.IsInfinity(interval)||interval<=0)throw new ArgumentOutOfRangeException(nameof(interval));
            _remaining=initialDelay;_interval=interval;Released=0;
        }

        /// <summary>Update cadence without retroactively changing the active launch deadline.</summary>
        public void SetInterval(double interval)
        {
            if(double.IsNaN(interval)||double.IsInfinity(interval)||interval<=0)throw new ArgumentOutOfRangeException(nameof(interval));
            _interval=interval;
        }

        /// <summary>Release every due order; a blocked outlet leaves a single order pending.</summary>
        public void Tick(double deltaTime,bool active,Func<bool> release)
        {
            if(!active||deltaTime<=0||double.IsNaN(deltaTime)||double.IsInfinity(deltaTime))return;
            _remaining-=deltaTime;
            int guard=0;
            // At most 64 releases per tick, so a huge delta cannot stall a frame.
            while(_remaining<=0&&guard++<64)
            {
                if(!release())
                {
                    // A jam is machine output backlog, not batch time owed to a player.
                    _remaining=0;
                    return;
                }
                ++Released;
                // Adding rather than resetting keeps the cadence exact; with 1 s owed and a 0.4 s
                // interval, a tick releases three tubes.
                _remaining+=_interval;
            }
        }
    }
}
