using System.Collections.Generic;

namespace IxviRen
{
    /// <summary>
    /// A byte that represents status of the TLS system. Use it to query what is new, or what is absent from the previous status
    /// LastCleared, etc... this guy should be treated as an immutable instance variable within detector or tlscontroller...
    /// </summary>
    public class TLSStatus
    {
        public enum StatusBits: byte { HWFault=0x80, SyncFault=0x40, Queue=0x20, WrongWayDriver=0x10, USNotification=0x08, IR2Notification=0x04, IR1Notification=0x02, RadarNotification=0x01 };
        
        /// <summary>
        /// default constructor yields an initialized to clear object
        /// </summary>
        public TLSStatus()
        {
            _statusByte = 0x00;
        }        

        public byte AsByteValue
        {
            set
            {
                _statusByte = value;
            }
            get
            {
                return _statusByte;
            }
        }

        /// <summary>
        /// Convenience method that returns entire status byte as a hex string with 0x prepending
        /// </summary>
        public string AsHexString
        {
            get
            {
                return "0x" + _statusByte.ToString("X2");
            }
        }

        /// <summary>
        /// true if the status is clear
        /// </summary>
        public bool IsClear
        {
            get
            {
                return (_statusByte == 0x00);
            }
        }

        #region dissect the byte        
        
        public bool HWFault
        {
            get
            {
                return ((_statusByte & (byte)StatusBits.HWFault) != 0x00);
            }
        }

        public bool SyncFault
        {
            get
            {
                return ((_statusByte & (byte)StatusBits.SyncFault) != 0x00);
            }
        }

        public bool Queue
        {
            get
            {
                return ((_statusByte & (byte)StatusBits.Queue) != 0x00);
            }            
        }

        public bool WrongWayDriver
        {
            get
            {
                return ((_statusByte & (byte)StatusBits.WrongWayDriver) != 0x00);
            }
        }

        public bool UtrasonicNotification
        {
            get
            {
                return ((_statusByte & (byte)StatusBits.USNotification) != 0x00);
            }
        }

        public bool IR2Notification
        {
            get
            {
                return ((_statusByte & (byte)StatusBits.IR2Notification) != 0x00);
            }
        }

        public bool IR1Notification
        {
            get
            {
                return ((_statusByte & (byte)StatusBits.IR1Notification) != 0x00);
            }
        }

        public bool RadarNotification
        {
            get
            {
                return ((_statusByte & (byte)StatusBits.RadarNotification) != 0x00);
            }
        }
        #endregion

        private byte _statusByte;
    }
}
