using System;
using System.Collections.Generic;

namespace IxviRen
{
    /// <summary>
    /// Fault byte of a Welrano frame; each property tests one bit of the raw value.
    /// </summary>
    class WelranoFehlerbyte1
    {
        public enum StatusBits : byte
        {
            WrongWayDriver = 0x80,
            Reset = 0x40,
            Queue = 0x10,
            EquipmentDisconnected = 0x04,
            SensorFault = 0x01
        };

        byte _fehlerByte1;
        public byte AsByteValue { get { return _fehlerByte1; } set { _fehlerByte1 = value; } }

        public bool WrongWayDriver { get { return (_fehlerByte1 & (byte)StatusBits.WrongWayDriver) > 0; } }
        public bool ResetOccurred { get { return (_fehlerByte1 & (byte)StatusBits.Reset) > 0; } }
        public bool Queue { get { return (_fehlerByte1 & (byte)StatusBits.Queue) > 0; } }
        public bool EquipmentDisconnected { get { return (_fehlerByte1 & (byte)StatusBits.EquipmentDisconnected) > 0; } }
        public bool SensorFault { get { return (_fehlerByte1 & (byte)StatusBits.SensorFault) > 0; } }

        /// <summary>
        /// True only when no bit is set, including bits without a named property.
        /// </summary>
        public bool IsClear {
            get
            {
                return (_fehlerByte1) == 0;
            }
        }

        public WelranoFehlerbyte1()
        {
            _fehlerByte1 = 0x00;
        }

        public String AsHexString
        {
            get { return "0x" + _fehlerByte1.ToString("X2"); }
        }
    }
}
