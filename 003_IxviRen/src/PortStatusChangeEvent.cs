/*
 * Carries event data for a change in a port's state: the port name and its new status (closed,
 * open or disconnected), both set once by assembly-internal code and read-only afterwards.
 */
using System;

namespace IxviRen
{
    public class PortStatusChangeEvent : EventArgs
    {
        public enum NewStatus : byte
        {
            Closed = 0x00,
            Open = 0x01,
            Disconnected = 0x02
        }

        private NewStatus _newStatus;
        private string _name;

        public string PortName
        {
            get { return _name; }
        }

        public NewStatus newStatus
        {
            get { return _newStatus; }
        }

        internal PortStatusChangeEvent(string name, NewStatus ns)
        {
            _newStatus = ns;
            _name = name;
        }
    }
}
