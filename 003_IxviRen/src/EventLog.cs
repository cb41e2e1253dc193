/*
 * Keeps an ordered, in-memory log of text entries, each stamped with a sender label, and counts
 * how many entries each sender label has produced. Add turns the sender object into that label,
 * wraps the text in an EventLogEntry, appends it and raises the per-sender count. Enumeration
 * walks the entries in the order they were added.
 */
using System;
using System.Collections.Generic;
using System.Collections;

namespace IxviRen
{
    public class EventLog : IEnumerable
    {
        private List<EventLogEntry> _eventList;
        private Dictionary<string, int> _eventSourceList;

        /// <summary>
        /// Returns whether there are any entries stored in this log.
        /// </summary>
        public bool Empty { get { return _eventList.Count == 0; } }

        public EventLog()
        {
            _eventList = new List<EventLogEntry>();
            _eventSourceList = new Dictionary<string, int>();
        }

        public void Add(Object sender, string entry)
        {
            EventLogEntry logEntry;
            string senderString;

            // The sender must be non-null because GetType is called on it. A type whose simple
            // name is Detector is labelled by its BHDeviceSNString instead of by ToString.
            if (sender.GetType().Name == "Detector")
            {
                Detector det = sender as Detector;
                senderString = det.BHDeviceSNString;
            }
            else
                try
                {
                    senderString = sender.ToString();
                }
                catch (ObjectDisposedException)
                {
                    senderString = "No Sender: Sender has been disposed already";
                }

            logEntry = new EventLogEntry(entry, senderString);
            _eventList.Add(logEntry); 
            if (_eventSourceList.ContainsKey(senderString))
                _eventSourceList[senderString] += 1;
            else
                _eventSourceList.Add(senderString,1);
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return _eventList.GetEnumerator();
        }
    }
}
