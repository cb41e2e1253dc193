/*
 * Wraps a System.Threading.Timer so one callback can be scheduled as a one-shot, as a repeating
 * poll or at a clock time. Every scheduling method takes _padlock and calls Timer.Change. On
 * ObjectDisposedException it builds a fresh, stopped timer through Instantiate and calls itself
 * again outside the lock, so calls made after Dispose reschedule on a new timer instead of
 * failing. _pollingInterval is the shared state: the Change overloads set it, and the ExpireIn
 * overloads and TimerStart reuse it as the repeat period when it is positive.
 */
using System;
using System.Linq;
using System.Threading;

namespace LorbeTec
{
  public class SelbeFenTimer
  {
    readonly object _padlock;

    public enum Delay
    {
      Immediately = 0,
      ExpireIn50ms = 50,
      ExpireIn250ms = 250,
      ExpireIn500ms = 500,
      ExpireIn1s = 1000, 
      ExpireIn2s = 2000,
      ExpireIn5s = 5000,
      ExpireIn10s = 10000
    }

    public enum PointInTime
    {
      Noon,
      Midnight
    }

    TimerCallback _timerCBDelegate;
    /// <summary>
    /// A value of 0 or below means fire once; a positive value is the repeat period in ms.
    /// </summary>
    int _pollingInterval;
    public bool abort;
    System.Threading.Timer _timer;

    public int PollingInterval
    {
      get { return _pollingInterval; }
      set { _pollingInterval = value; }
    }

    public SelbeFenTimer(TimerCallback m)
    {
      _padlock = new object();
      _pollingInterval = 0;
      _timerCBDelegate = new TimerCallback(m);
      Instantiate();
    }

    void Instantiate()
    {
      // Due time and period of -1 create the timer stopped, so nothing fires until a Change,
      // ExpireIn, ExpireOn or TimerStart call.
      _timer = new System.Threading.Timer(_timerCBDelegate, null, -1, -1);
    }

    public SelbeFenTimer(TimerCallback m, int Exp) : this(m)
    {
      _timer.Change(Exp, -1);
      // Setting -1 keeps later ExpireIn calls one-shot unless Change later sets a period.
      _pollingInterval = -1;
    }

    public void Change(int dueTime, int period)
    {
      var collideWithDispose = false;
      
      lock (_padlock)
      {
        try
        {
                    _timer.Change(dueTime >= 0 ? dueTime : -1, 
                                  period >= 0 ? period : -1);
        }
        catch (ObjectDisposedException)
        {
          Instantiate();
          collideWithDispose = true;
        }
      }
      
      // Assigned outside the lock and without clamping, so a negative period is stored as given
      // and then treated as no repeat.
      _pollingInterval = period;

      // The retry runs after the lock is released, against the timer Instantiate just created.
      if (collideWithDispose)
        Change(dueTime, period);
    }

    public void Change(TimeSpan dueTimeSpan, TimeSpan duePeriodSpan)
    {
      var collideWithDispose = false;

      lock (_padlock)
      {
        try
        {
          var mmsec = -1L;
          var pmsec = -1L;

          // Spans that are negative or longer than uint.MaxValue - 1 ms stay -1, which
          // Timer.Change treats as infinite; a 1 s due time, for example, becomes 1000.
          if (dueTimeSpan.TotalMilliseconds <= uint.MaxValue - 1 && dueTimeSpan.TotalMilliseconds >= 0)
            mmsec = Convert.ToInt64(dueTimeSpan.TotalMilliseconds);

          if (duePeriodSpan.TotalMilliseconds <= uint.MaxValue - 1 && duePeriodSpan.TotalMilliseconds >= 0)
            pmsec = Convert.ToInt64(duePeriodSpan.TotalMilliseconds);

          // A period above int.MaxValue ms still reaches the timer as a long, but it is recorded
          // as -1 so ExpireIn does not reuse it.
          if (pmsec > int.MaxValue)
            _pollingInterval = -1;
          else
            _pollingInterval = Convert.ToInt32(pmsec);

          _timer.Change(mmsec, pmsec);
        }
        catch (ObjectDisposedException)
        {
          Instantiate();
          collideWithDispose = true;
        }
      }

      if (collideWithDispose)
        Change(dueTimeSpan, duePeriodSpan);
    }

    public void Dispose()
    {
      // After this, any scheduling call hits ObjectDisposedException and recreates the timer, so
      // the previous schedule is not carried over.
      _timer.Dispose();
    }

    public void ExpireIn(int dueTime)
    {
      var collideWithDispose = false;
      lock (_padlock)
      {
        try
        {
          // The due time fires once unless a positive polling interval is set; with 500 ms stored,
          // for example, ExpireIn(2000) fires at 2 s and then every 500 ms.
          _timer.Change(dueTime >= 0 ? dueTime : -1,
                        _pollingInterval > 0 ? _pollingInterval : -1);
        }
        catch (ObjectDisposedException)
        {
          Instantiate();
          collideWithDispose = true;
        }
      }

      if (collideWithDispose)
        ExpireIn(dueTime);
    }

    public void ExpireIn(double dueTime)
    {
      var collideWithDispose = false;
      lock (_padlock)
      {
        try
        {
          // Convert.ToInt64 rounds the double to the nearest whole millisecond.
          _timer.Change(dueTime >= 0 ? Convert.ToInt64(dueTime) : -1, 
                        _pollingInterval > 0 ? _pollingInterval : -1);
        }
        catch (ObjectDisposedException)
        {
          Instantiate();
          collideWithDispose = true;
        }
      }

      if (collideWithDispose)
        ExpireIn(dueTime);
    }

    public void ExpireIn(TimeSpan dueTime)
    {
      var collideWithDispose = false;
      lock (_padlock)
      {
        try
        {
          if (_pollingInterval <= 0)
            _timer.Change(dueTime >= TimeSpan.Zero
                            ? dueTime
                            : new TimeSpan(0, 0, 0, 0, -1), new TimeSpan(0, 0, 0, 0, -1));
          else
            _timer.Change(dueTime >= TimeSpan.Zero
                            ? dueTime
                            : new TimeSpan(0, 0, 0, 0, -1), new TimeSpan(0, 0, 0, 0, _pollingInterval));
        }
        catch (ObjectDisposedException)
        {
          Instantiate();
          collideWithDispose = true;
        }
      }

      if (collideWithDispose)
        ExpireIn(dueTime);
    }

    public void ExpireIn(Delay delay)
    {
      var collideWithDispose = false;
      lock (_padlock)
      {
        try
        {
          _timer.Change((int)delay, _pollingInterval > 0 ? _pollingInterval : -1);
        }
        catch (ObjectDisposedException)
        {
          Instantiate();
          collideWithDispose = true;
        }
      }

      if (collideWithDispose)
        ExpireIn(delay);
    }

    public void Stop()
    {
      var collideWithDispose = false;
      lock (_padlock)
      {
        try
        {
          _timer.Change(-1, -1);
        }
        catch (ObjectDisposedException)
        {
          Instantiate();
          collideWithDispose = true;
        }
      }
      if (collideWithDispose)
        Stop();
    }

    public void ExpireNow()
    {
      var collideWithDispose = false;
      lock (_padlock)
      {
        try
        {
          _timer.Change(0, -1);
        }
        catch (ObjectDisposedException)
        {
          Instantiate();
          collideWithDispose = true;
        }
      }
      if (collideWithDispose)
        ExpireNow();
    }

    public void ExpireOn(DateTime expirationTime)
    {
      // Times already past are rejected before any delay is computed.
      if (expirationTime.CompareTo(DateTime.Now) < 0)
        throw new ArgumentException("Expiration must be in the future not more than 24 hours from DateTime.Now");

      TimeSpan ts1;

      try
      {
        ts1 = expirationTime.Subtract(DateTime.Now);
      }
      catch (ArgumentException)
      {
        throw (new ArgumentException("Expiration time cannot be set more than 24 hours in the future"));
      }

      var collideWithDispose = false;
      lock (_padlock)
      {
        try
        {
          _timer.Change(Convert.ToInt32(ts1.TotalMilliseconds), -1);
        }
        catch (ObjectDisposedException)
        {
          Instantiate();
          collideWithDispose = true;
        }
      }
      if (collideWithDispose)
        ExpireOn(expirationTime);
    }

    public void ExpireOn(PointInTime pit)
    {
      int expTime;

      switch(pit)
      {
        case PointInTime.Noon:
          // Before today's noon the delay runs to it, otherwise to tomorrow's noon; at 13:00, for
          // example, it is 23 h = 82,800,000 ms.
          if (DateTime.Now.CompareTo(DateTime.Today.AddHours(12.0)) < 0)
            expTime = Convert.ToInt32(DateTime.Today.AddHours(12.0).Subtract(DateTime.Now).TotalMilliseconds);
          else
            expTime = Convert.ToInt32(DateTime.Today.AddDays(1.0).AddHours(12.0).Subtract(DateTime.Now).TotalMilliseconds);
          break;
        case PointInTime.Midnight:
          // Midnight means the start of the next day, so at 18:00 the delay is 6 h = 21,600,000
          // ms.
          expTime = Convert.ToInt32(DateTime.Today.AddHours(24.0).Subtract(DateTime.Now).TotalMilliseconds);
          break;
        default:
          // An unlisted enum value yields -1, which leaves the timer stopped.
          expTime = -1;
          break;
      }

      var collideWithDispose = false;

      lock (_padlock)
      {
        try
        {
          _timer.Change(expTime, -1);
        }
        catch (ObjectDisposedException)
        {
          Instantiate();
          collideWithDispose = true;
        }
      }
      if(collideWithDispose)
        ExpireOn(pit);
    }

    public void TimerStart()
    {
      // Does nothing unless a positive polling interval is set; the first tick then comes one
      // interval after the call.
      if (_pollingInterval > 0)
      {
        var collideWithDispose = false;
        lock (_padlock)
        {
          try
          {
            _timer.Change(_pollingInterval, _pollingInterval);
          }
          catch (ObjectDisposedException)
          {
            Instantiate();
            collideWithDispose = true;
          }
        }
        if (collideWithDispose)
          TimerStart();
      }
    }
  }
}
