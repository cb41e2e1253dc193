namespace TelmeTro
{
    /// <summary>
    /// Status byte of a traffic detector reached through the cloud; unknown until a value is set.
    /// </summary>
    public class SYSAZAStatusByte
    {
        private byte _statusByte;
        private bool _isUnknown = true;

        public byte AsByteValue
        {
            get { return _statusByte; }
            set { _statusByte = value; _isUnknown = false; }
        }

        public string AsHexString
        {
            get { return "0x" + _statusByte.ToString("X2"); }
        }

        public bool IsUnknown { get { return _isUnknown; } }
    }
}
