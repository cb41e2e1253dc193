using System;

namespace IxviRen
{
    /// <summary>
    /// Result byte of a Welrano frame: bit 0 means traffic data follows, and bits 6 and 7 give the
    /// lane.
    /// </summary>
    class WelranoErgebnisbyte
    {
        public enum StatusBits : byte {
            TrafficDataAvailable = 0x01,
            Middle =  0x40,
            Right  =  0x80,
            PositionFilter = 0xC0,
        };

        byte _ergebnisByte;
        public byte AsByteValue { get { return _ergebnisByte; } set { _ergebnisByte = value; } }

        public bool TrafficDataFound { get { return (_ergebnisByte & (byte)StatusBits.TrafficDataAvailable) > 0; } }

        public LanePosition Position 
        {
            get
            {
                // Bit 6 gives Middle and bit 7 Right; with both set, Middle is returned.
                if ((_ergebnisByte & 0x40) > 0)
                    return LanePosition.Middle;

                if ((_ergebnisByte & 0x80) > 0)
                    return LanePosition.Right;

                return LanePosition.Left;
            }
        }

        public WelranoErgebnisbyte()
        {
            _ergebnisByte = 0x00;
        }

        public String AsHexString
        {
            get { return "0x" + _ergebnisByte.ToString("X2"); }
        }
    }
}
