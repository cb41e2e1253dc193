/*
 * Records numeric samples with their add time and reports the mean of every sample or only of
 * those added within a recent window. A nonzero max age from the constructor makes the plain
 * average use that window.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace LorbeTec
{
  public class Average
  {
    List<object> _valueList;
    List<long> _tickList;
    TimeSpan _maxAge;
    ulong _sum;

    public Average()
    {
      _valueList = new List<object>();
      _tickList = new List<long>();
      _maxAge = TimeSpan.Zero;
    }

    public Average(TimeSpan ts)
    {
      _valueList = new List<object>();
      _tickList = new List<long>();
      _maxAge = ts;
    }

    public void AddValue(object value)
    {
      _tickList.Add(DateTime.Now.Ticks);
      _valueList.Add(value);
      // The unchecked ulong sum wraps, so adding -3 stores 2^64-3, and the long cast in GetAverage
      // turns it back into -3.
      _sum = unchecked(_sum + (ulong)Convert.ToInt64(value));
    }

    public object GetAverage()
    {
      if (_maxAge != TimeSpan.Zero)
        return (GetAverage(_maxAge));

      return (unchecked((long)_sum) / ((double)_valueList.Count));
    }

    public object GetAverage(TimeSpan ts)
    {
      long sum = 0;
      int bottomIndex = 0;
      DateTime tsToGo = DateTime.Now - ts;

      // Scans from newest to oldest for the first sample older than the cutoff; if none is older,
      // bottomIndex stays 0 and every sample counts.
      for (int i = _tickList.Count - 1; i >= 0; i--)
      {
        if (tsToGo.Ticks > _tickList[i])
        {
          bottomIndex = ((i + 1) >= _tickList.Count) ? _tickList.Count -1 : i + 1;
          break;
        }
      }

      for (int i = bottomIndex; i < _valueList.Count; i++)
      {
        sum += Convert.ToInt32(_valueList[i]);
      }

      return (sum / ((double)(_valueList.Count - bottomIndex)));
    }

    public void Reset()
    {
      _valueList.Clear();
      _tickList.Clear();
      _sum = 0;
    }
  }
}
