using System;

namespace IxviRen
{
    /// <summary>
    /// A reply read from a local or remote port: the bytes, the transaction ID of the request it
    /// answers, the port it came from and the state the transport left it in.
    /// </summary>
    internal class IncomingMsg : Message
    {
        /// <summary>
        /// Flags; nothing (0) means not a single byte arrived.
        /// </summary>
        [Flags]
        internal enum Response : byte
        {
            nothing = 0x00,
            opaque = 0x01,
            checksumError = 0x02,
            complete = 0x04,
            exception = 0x08
        }

        private string _serialPortName;
        private Response _state;

        internal IncomingMsg(string portName, int txId, byte[] data, Response state)
            : base(data, txId)
        {
            _serialPortName = portName;
            _state = state;
        }

        internal string SerialPortName { get { return _serialPortName; } }
        internal bool ChecksumError { get { return (_state & Response.checksumError) == Response.checksumError; } }
        internal bool IsOpaque { get { return (_state & Response.opaque) == Response.opaque; } }
        internal bool IsNothing { get { return _state == Response.nothing; } }
        internal bool IsComplete { get { return (_state & Response.complete) == Response.complete; } }
    }
}
