/*
 * Splits the span from start to end into consecutive pieces, one per calendar day, returned as a
 * flat array of from/to pairs. Each piece ends at 23:59:59.999, and the next one starts one
 * millisecond later.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace LorbeTec
{
    public class PeriodsToDays
    {

        public static DateTime[] BreakPeriodIntoDays(DateTime start, DateTime end)
        {

            List<DateTime> livst = new List<DateTime>();

            DateTime from = start;
            DateTime to = new DateTime(start.Year, start.Month, start.Day, 23, 59, 59, 999);

            // Example: 10 Jan 22:00 to 11 Jan 06:00 yields [10 Jan 22:00, 10 Jan 23:59:59.999, 11
            // Jan 00:00, 11 Jan 06:00]. An end that is not after start yields an empty array.
            while (to < end)
            {
                DateTime f = from;
                DateTime t = to;

                livst.Add(f);
                livst.Add(t);

                from = to.AddMilliseconds(1);

                to = to.AddDays(1);

            }

            if (from < end)
            {
                livst.Add(from);
                livst.Add(end);

            }

            return livst.ToArray();

    }

}
}
