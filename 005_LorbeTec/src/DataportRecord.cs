/*
 * Pairs a timestamp with a text record; the two-string constructor passes the first string, parsed
 * as a long, to UnixTime.FromUnixTime.
 */
using System;

namespace LorbeTec
{
  public class DataportRecord
  {
    public DateTime timestamp;
    public string record;

    public DataportRecord()
    {
      timestamp = DateTime.MinValue;
      record = String.Empty;
    }

    public DataportRecord(string record1, string record2)
    {
      timestamp = UnixTime.FromUnixTime(Convert.ToInt64(record1));
      record = record2;
    }
  }
}
