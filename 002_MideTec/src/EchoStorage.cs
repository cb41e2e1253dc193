/*
 * Keeps timestamped byte arrays in insertion order and returns them by position or by time. The
 * time lookup expects entries added in ascending time order: it estimates a position from the
 * overall time span, then steps toward the requested time.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Linq;

namespace MideTec
{
    public class Echo
    {
        public DateTime TimeStamp { get; }
        public byte[] Values { get; }

        public Echo(DateTime ts, byte[] srcValues)
        {
            this.TimeStamp = ts;
            this.Values = new byte[srcValues.Length];
            // Copies the input so later changes to the caller's buffer don't alter the stored
            // echo.
            Buffer.BlockCopy(srcValues, 0, this.Values, 0, srcValues.Length);
        }
    }

    public class EchoStorage : IEnumerable
    {
        public List<Echo> ListOfSeries { get; }

        public EchoStorage()
        {
            this.ListOfSeries = new List<Echo>();

        }


        public void AddNewEcho(DateTime dt, byte[] echo)
        {
            this.ListOfSeries.Add(new Echo(dt, echo));
        }


        public byte[] GetAt(DateTime td)
        {
            //first guess depends in start and end and the number we have in the list
            double span = (ListOfSeries[ListOfSeries.Count - 1].TimeStamp - ListOfSeries[0].TimeStamp).TotalSeconds;
            // Scales elapsed time by the entry count; for example, 5 entries spanning 0 to 10 s
            // with td at 4 s gives 4/10*5 = 2.
            int firstGuess = span == 0 ? 0 : Convert.ToInt32((
                (td - this.ListOfSeries[0].TimeStamp).TotalSeconds /
                span) *
                ListOfSeries.Count);
            // Estimates past either end restart at the first entry and walk forward from there.
            if (firstGuess > ListOfSeries.Count - 1 || firstGuess < 0)
            {
                firstGuess = 0;
            }
            int guess = firstGuess;
            if (ListOfSeries[guess].TimeStamp > td)
            {
                while (guess > 0 && ListOfSeries[guess].TimeStamp > td)
                {
                    guess--;
                }
            }
            else
            {
                // Stops at the first entry not earlier than td, or at the last entry.
                while (guess < ListOfSeries.Count - 1 && ListOfSeries[guess].TimeStamp < td)
                {
                    guess++;
                }
            }
            return ListOfSeries[guess].Values;

        }


        public byte[] GetAt(int index)
        {
            if (index >= 0 && index < ListOfSeries.Count)
            {
                return ListOfSeries[index].Values;
            }
            // Out-of-range indexes yield null instead of throwing.
            return null;
        }


        System.Collections.IEnumerator IEnumerable.GetEnumerator()
        {
            return ListOfSeries.GetEnumerator();
        }
    }
}
