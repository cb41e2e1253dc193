/*
 * Holds one log line that does not change after construction: the text, a sender label, an
 * optional category and the local time it was created, rendered as "time: sender: text".
 */
using System;

namespace IxviRen
{
    public class EventLogEntry
    {
        public enum category : byte {NoCategory, Communication, ParamDescriptor, ParamValue};

        private category _category;
        private string _entry;
        private DateTime _entryDT;
        private string _sender;

        public EventLogEntry()
        {
            _entry = System.String.Empty;
            // The timestamp is taken when the entry is built, and the other constructors chain
            // here, so every entry carries its creation time.
            _entryDT = System.DateTime.Now;
            _category = category.NoCategory;
            _sender = System.String.Empty;
        }

        public EventLogEntry(string entry, string sender)
            : this()
        {
            _entry = entry;
            _sender = sender;
        }

        public EventLogEntry(string entry, string sender, category cat)
            : this(entry, sender)
        {
            _category = cat;
        }

        public override string ToString()
        {
            return string.Format("{0}: {1}: {2}", _entryDT.ToString(), _sender, _entry);
        }

        public string ToString(string dateformat)
        {
            // dateformat is a DateTime format string, so "HH:mm:ss" gives for example "14:03:07:
            // sender: text".
            return string.Format("{0}: {1}: {2}", _entryDT.ToString(dateformat), _sender, _entry);
        }

    }
}
