namespace TelmeTro
{
    /// <summary>
    /// Status byte of a parking occupancy detector as the base station reports it. Bits 0 and 1
    /// hold the state (0 not set, 1 available, 2 occupied, 3 unknown), bits 2 to 4 are
    /// diagnostics, bit 5 warning, bit 6 error, bit 7 timeout. Until a value is set the status
    /// itself is unknown (IsUnknown).
    /// </summary>
    public class PODStatusByte
    {
        public enum StatusBits : byte { Available = 0x01, Occupied = 0x02, Warning = 0x20, Error = 0x40, Timeout = 0x80 };

        private byte _statusByte;
        private bool _isUnknown;

        public PODStatusByte()
        {
            _isUnknown = true;
        }

        public PODStatusByte(byte value)
        {
            _statusByte = value;
        }

        public byte AsByteValue
        {
            get { return _statusByte; }
            set { _statusByte = value; _isUnknown = false; }
        }

        public string AsHexString
        {
            get { return "0x" + _statusByte.ToString("X2"); }
        }

        public void ChangeToUnknownStatus()
        {
            _isUnknown = true;
        }

        public bool IsUnknown { get { return _isUnknown; } }
        public bool NotSet { get { return (_statusByte & 0x03) == 0x00; } }
        public bool IsAvailable { get { return (_statusByte & 0x03) == (byte)StatusBits.Available; } }
        public bool IsOccupied { get { return (_statusByte & 0x03) == (byte)StatusBits.Occupied; } }
        public bool Unknown { get { return (_statusByte & 0x03) == 0x03; } }
        public bool Warning { get { return (_statusByte & (byte)StatusBits.Warning) != 0; } }
        public bool Error { get { return (_statusByte & (byte)StatusBits.Error) != 0; } }
        public bool Timeout { get { return (_statusByte & (byte)StatusBits.Timeout) != 0; } }
    }
}
