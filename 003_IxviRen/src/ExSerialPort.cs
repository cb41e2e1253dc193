using System.IO;
using System.IO.Ports;

namespace IxviRen
{
    /// <summary>
    /// Represents a serial port resource. 
    /// Additions: the full constructor sets Dtr/RTS to enable.
    /// Close() Disposes the port if port is not open, as it only does then asserts.
    /// Dispose() Disposes the port handle.
    /// </summary>
    internal class ExSerialPort : SerialPort
    {
        private Stream _baseStream;

        /// <summary>
        /// Initializes a new instance of the SerialPort class and 
        /// sets the TRS Name property without setting the other properties.
        /// </summary>
        /// <param name="name"></param>
        public ExSerialPort(string name)
            : base(name)
        {
        }

        /// <summary>
        /// Initializes a new instance of the SerialPort class using the specified name, baud rate, parity bit, data bits, and stop bit.
        /// </summary>
        /// <param name="name"></param>
        /// <param name="baudRate"></param>
        /// <param name="parity"></param>
        /// <param name="dataBits"></param>
        /// <param name="stopBits"></param>
        
        public ExSerialPort(string name, int baudRate, Parity parity, int dataBits, StopBits stopBits)
            :base(name,baudRate,parity,dataBits,stopBits)
        {
            // Only this constructor enables DTR and RTS; the name-only one leaves the defaults.
            DtrEnable = true;
            RtsEnable = true;
        }

        /// <summary>
        /// added 'fetch the basestream'
        /// </summary>
        public void Open()
        {
            base.Open();
            // Stream is cached after opening so Dispose can release it even after the port state
            // changes.
            _baseStream = this.BaseStream;
        }

        /// <summary>
        /// Closes the port if it is open, otherwise the port is disposed.
        /// </summary>
        public void Close()
        {
            // These methods hide the base members rather than override them, so they run only
            // through an ExSerialPort reference.
            if(IsOpen)
                try{
                    base.Close();
                }
                catch{}
            else
                base.Dispose();
        }

        /// <summary>
        /// Releases the unmanaged resources and optionally releases managed resources
        /// </summary>
        /// <param name="disposing"></param>
        protected override void Dispose(bool disposing)
        {
            // The base stream is disposed before the port; errors are ignored so the port is still
            // released.
            Stream baseStream = _baseStream;
            if (baseStream != null)
            {
                try
                {
                    baseStream.Dispose();
                }
                catch { }
            }
            base.Dispose(disposing);
        }
    }
}
