/*
 * Holds one log record: its severity, source name, message text, and the local time at which the
 * entry was created.
 */
using System;

namespace LorbeTec
{
    public class LogEntry
    {
        public Severity severity;
        public string source;
        public string message;
        public DateTime PITRaised;

        public LogEntry()
        {
            this.severity = Severity.NotSet;
            this.source = string.Empty;
            this.message = string.Empty;
            this.PITRaised = DateTime.Now;
        }

        /// <summary>
        /// The source object is stored as its ToString() text, so a null source throws before the
        /// entry is created.
        /// </summary>
        public LogEntry(Severity sev, object src, string msg) : this(sev, src.ToString(), msg)
        {
        }

        public LogEntry(Severity sev, string srcName, string msg)
        {
            this.severity = sev;
            this.source = srcName;
            this.message = msg;
            this.PITRaised = DateTime.Now;
        }
    }
}
