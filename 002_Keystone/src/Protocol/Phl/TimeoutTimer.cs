/*
 * Runs a single-shot timeout. Start or Restart disposes any armed timer under the shared lock and
 * arms a new non-repeating one, Stop disarms it, and the expiring timer raises Elapsed once.
 * _timer marks the one live timer, and SetTimeout takes effect at the next Start.
 */
using System;
using System.Timers;

namespace Keystone.Protocol.Phl
{
    /// <summary>
    /// One-shot receive timer over System.Timers, in milliseconds. Each Start arms a fresh timer, so
    /// a tick of a stopped timer is never reported.
    /// </summary>
    internal class TimeoutTimer : ITimer
    {
        private readonly object _lock = new object();
        private Timer _timer;
        private int _timeout = 1000;

        public event Action Elapsed;

        public void SetTimeout(int timeout)
        {
            _timeout = timeout;
        }

        public void Start()
        {
            lock (_lock)
            {
                Stop();
                // An interval of zero or less becomes 1 ms, since the Timer constructor rejects
                // non-positive intervals; for example, SetTimeout(0) fires after about 1 ms.
                Timer timer = new Timer(Math.Max(1, _timeout)) { AutoReset = false };
                timer.Elapsed += (s, e) =>
                {
                    lock (_lock)
                    {
                        // A tick from a timer that Stop or a later Start has already replaced
                        // finds _timer changed and is dropped; clearing _timer here makes a
                        // following Stop do nothing.
                        if (timer != _timer)
                            return;
                        _timer = null;
                    }
                    timer.Dispose();
                    if (Elapsed != null) Elapsed();
                };
                _timer = timer;
                timer.Start();
            }
        }

        public void Stop()
        {
            lock (_lock)
            {
                if (_timer == null)
                    return;
                _timer.Stop();
                _timer.Dispose();
                _timer = null;
            }
        }

        public void Restart()
        {
            Start();
        }
    }
}
