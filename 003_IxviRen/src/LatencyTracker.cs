/*
 * Records when each transaction ID is sent and, when a response for that ID arrives, measures the
 * round trip and keeps the largest one seen as the maximum latency. PacketSent must come before
 * ResponseReceived for the same ID for a measurement to count, and sending an ID again restarts
 * its clock.
 */
using System;
using System.Collections.Generic;

namespace IxviRen
{
    internal class LatencyTracker
    {
        private bool _initialized;
        private Dictionary<int, System.DateTime> _timesByTXID;
        private bool _waitingForTimeReceived;
        private DateTime _timeSent;
        private DateTime _timeReceived;
        private TimeSpan _maxLatency;
        public int maxLatencyMS
        {
            get
            {
                // Convert.ToInt32 rounds the fractional milliseconds to the nearest whole number.
                return System.Convert.ToInt32(_maxLatency.TotalMilliseconds);
            }
        }
        public TimeSpan maxLatency 
        {
            get
            {
                return _maxLatency;
            }
        }


        public LatencyTracker()
        {
            _waitingForTimeReceived = true;
            _timeSent = DateTime.Now;
            _timeReceived = DateTime.Now;
            // The 10000 ms default is reported until the first measured response replaces it, and
            // a reset falls back to it.
            _maxLatency = new TimeSpan(0, 0, 0, 0, 10000);
            _initialized = false;
            _timesByTXID = new Dictionary<int,DateTime>();
            
        }
        public void PacketSent(int TXID)
        {
            _waitingForTimeReceived = true;
            if (_timesByTXID.ContainsKey(TXID))
            {
                _timesByTXID[TXID] = DateTime.Now;
            }
            else
            {
                _timesByTXID.Add(TXID, System.DateTime.Now);
            }
        }
        public void ResponseReceived(int TXID)
        {
            _timeReceived = DateTime.Now;
            if (_timesByTXID.ContainsKey(TXID))
            {
                _timeSent = _timesByTXID[TXID];
                _timesByTXID.Remove(TXID);
                _waitingForTimeReceived = false;
                // The first measurement always replaces the default, even if shorter, so 40 ms
                // replaces 10000 ms; after that only a longer round trip, such as 55 ms, raises
                // the maximum.
                if ((_timeReceived - _timeSent) > _maxLatency || (!_initialized))
                {
                    _initialized = true;
                    _maxLatency = _timeReceived - _timeSent;
                }
            }
            else
            {
                // A response with no recorded send time, with more than 10 IDs still pending,
                // empties the table and restores the default.
                if (_timesByTXID.Count > 10)
                {
                    _timesByTXID.Clear();
                    _maxLatency = new TimeSpan(0, 0, 0, 0, 10000);
                    _initialized = false;
                }
                _waitingForTimeReceived = true;
            }
        }
    }
}
