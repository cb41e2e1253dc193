using System;
using System.IO;
using System.IO.Ports;
using System.Reflection;
using System.Threading;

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
        private static readonly bool _onMono = Type.GetType("Mono.Runtime") != null;
        private int _receivedBytesThreshold = 1;

        /// <summary>
        /// Mono does not implement the threshold (its setter throws); there the reader thread
        /// started by Open applies it.
        /// </summary>
        public new int ReceivedBytesThreshold
        {
            get { return _onMono ? _receivedBytesThreshold : base.ReceivedBytesThreshold; }
            set { if (_onMono) _receivedBytesThreshold = value; else base.ReceivedBytesThreshold = value; }
        }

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
            // Mono declares DataReceived but never raises it; there a reader thread raises it
            // while bytes are waiting, as long as the port is open.
            if (_onMono)
            {
                Thread reader = new Thread(RaiseDataReceived);
                reader.IsBackground = true;
                reader.Start();
            }
        }

        private void RaiseDataReceived()
        {
            MethodInfo raise = typeof(SerialPort).GetMethod("OnDataReceived", BindingFlags.NonPublic | BindingFlags.Instance,
                                                            null, new Type[] { typeof(SerialDataReceivedEventArgs) }, null);
            object args = Activator.CreateInstance(typeof(SerialDataReceivedEventArgs), BindingFlags.NonPublic | BindingFlags.Instance,
                                                   null, new object[] { SerialData.Chars }, null);
            while (IsOpen)
            {
                try
                {
                    if (BytesToRead >= _receivedBytesThreshold)
                        raise.Invoke(this, new object[] { args });
                }
                catch (Exception)
                {
                    // the port was closed under the reader, or a handler failed; the loop ends
                    // once the port is closed
                }
                Thread.Sleep(1);
            }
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
