using System;
using System.Collections.Generic;

namespace IxviRen
{
    internal class TransactionIDManager
    {
        internal TransactionIDManager()
        {
            int seed = DateTime.Now.Millisecond;
            _random = new Random(seed);
            _detectorByTransaction = new Dictionary<int, Detector>();
        }

        /// <summary>
        /// Takes a detector, returns a random unique int, adds it to its pool
        /// </summary>
        /// <param name="det"></param>
        /// <returns></returns>
        internal int NewID(Detector det)
        {
            int txID;
            do
            {
                txID = _random.Next(Int32.MaxValue);
            } while (_detectorByTransaction.ContainsKey(txID));//if there is a collision, do again

            _detectorByTransaction.Add(txID, det);
            return txID;
        }

        /// <summary>
        /// Takes an ID, returns the associated detector, if its still in the list. Returns null if not
        /// </summary>
        /// <param name="TXID"></param>
        /// <returns></returns>
        internal Detector GetByID(int TXID)
        {

            if (_detectorByTransaction.ContainsKey(TXID))
            {
                return _detectorByTransaction[TXID];
            }
            return null;
        }

        /// <summary>
        /// Removes the TXID/detector pair by ID
        /// </summary>
        /// <param name="TXID"></param>
        internal void Release(int TXID)
        {
            if (_detectorByTransaction.ContainsKey(TXID))
            {
                _detectorByTransaction.Remove(TXID);//remove from pool
            }
        }

        /// <summary>
        /// Dumps whole dictionary
        /// </summary>
        internal void Clear()
        {
            _detectorByTransaction.Clear();
        }

        private Dictionary<int, Detector> _detectorByTransaction;
        private Random _random;
    }
}
