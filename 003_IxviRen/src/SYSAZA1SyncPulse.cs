using LorbeTec;
using System;


namespace IxviRen
{
    /// <summary>
    /// A pulse that is send to SYSAZA1
    /// </summary>
    public class SYSAZA1SyncPulse
    {
        private int _intervalTime;
        private SelbeFenTimer _timer;
        
        /// <summary>
        /// A timer function to send a new pulse to SYSAZA1, only send if it has been expired
        /// </summary>
        /// <param name="IntervalInMilliseconds">time period in milliseconds. min allowed is 5000, max is 65535 * 4</param>
        public SYSAZA1SyncPulse(int IntervalInMilliseconds)
        {
            // The accepted range is 5000 to 262140 ms, which is 65535 times 4, although the
            // exception text names 65535.
            if ((IntervalInMilliseconds < 5000) || (IntervalInMilliseconds > 65535 * 4))
                throw new ArgumentException("SYSAZA1 pulse interval value must be between 5000 and 65535 milliseconds");
            _intervalTime = IntervalInMilliseconds;
            _timer = new SelbeFenTimer(timerCB);
            
            // The first pulse always fires after 5 s, whatever interval was requested.
            _timer.ExpireIn(5000); // send first pulse in 5 seconds
        }
        
        /// <summary>
        /// set a new Time interval
        /// </summary>
        /// <param name="NewIntervalMilliseconds">time period in milliseconds. min allowed is 5000, max is 65535</param>
        /// <returns>the old interval time in milliseconds</returns>
        public int SetNewInterval(int NewIntervalMilliseconds)
        {
            // The new value is stored without the range check used in the constructor, and it
            // takes effect only after the next pulse has fired.
            int oldIntervalTime = _intervalTime;
            _intervalTime = NewIntervalMilliseconds;
            return oldIntervalTime;
        }

        /// <summary>
        /// Delegate for the IntervalExpired event
        /// </summary>
        /// <param name="sender">The SYSAZA1SyncPulse object</param>
        public delegate void IntervalExpiredDelegate(object sender);

        /// <summary>
        /// this event is fired at the end of the expired time
        /// </summary>
        public event IntervalExpiredDelegate IntervalExpired;

        private void timerCB(object arg)
        {
            
            if (IntervalExpired != null)
            {
                IntervalExpired(this);
            }
            // Re-arming at 99 % of the interval lets small callback delays be absorbed instead of
            // accumulating. With 10000 ms, the next expiry is set 9900 ms after this callback.
            _timer.ExpireIn(99 * _intervalTime / 100); //ignore small delays, ensures that first in time is also first out
        }

        ~SYSAZA1SyncPulse()
        {
            if (_timer != null)
            {
                _timer.Stop();
                _timer.Dispose();
            }

        }

    }//END class pulse
}
