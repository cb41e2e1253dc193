using System.Linq;
using System.IO.Ports;

namespace IxviRen
{
    /// <summary>
    /// The COMPortSettings class contains serial data encoding parameters, name of the port and scanning limits
    /// for finding a detector that's connected on the specified port.
    /// </summary>
    public class COMPortSettings
    {
        /// <summary>
        /// The name of the COM port as assigned by the OS 
        /// </summary>
        public string COMPortName;

        /// <summary>
        /// The data rate at which the port is configured to communicate
        /// </summary>
        public int baud;

        /// <summary>
        /// The starting <see cref="VDS.CHANNEL"/> number to use for self-scanning when this instance of COMPortSettings is passed to <see cref="TLS.SetPort"/>.
        /// Referred to as the channel in the detector protocol spec.
        /// </summary>
        public int ScanFrom;

        /// <summary>
        /// The ending <see cref="VDS.CHANNEL"/> number to use for self-scanning when this instance of COMPortSettings is passed to <see cref="TLS.SetPort"/>
        /// Referred to as the channel in the detector protocol spec.
        /// </summary>
        public int ScanTo;

        /// <summary>
        /// The default timeout in ms for commands sent to a detector.  The VDS classes may set additional timeouts while querying the detectors for data.
        /// </summary>
        public int DefaultTimeout;

        /// <summary>
        /// The default number of retry attempts for commands sent to a detector.  The VDS classes may host additional retry attempts while querying the detectors for data.
        /// </summary>
        public int DefaultRetries;

        /// <summary>
        /// The encoding of <see cref="System.IO.Ports.Parity"/> for the serial port .NET class.  
        /// </summary>
        /// <remarks>
        /// This should nearly always be System.IO.Ports.Parity.Even, as that is both the most common and the default setting of the serial port subsystem. The "parity error" 
        /// serial port status bit is set by the subsystem when it receives information (hardware interrupt from driver-level 8250 class serial chip) that  one character receievd has had its last 
        /// bit with an incompatible value, ie an odd character parity-based character when Even is specified as the Parity.
        /// We have not tried any other parity settings other than Even ourselves, so these other options, such as "Mark", may or may not be required, but this property is
        /// available just in case something else is indeed required.
        /// </remarks>
        public Parity parity;

        /// <summary>
        /// Unused.
        /// </summary>
        public string CIK;

        /// <summary>
        /// A constructor that takes a string containing a COM port
        /// </summary>
        /// <param name="portName"></param>

        public COMPortSettings(string portName)
            : this()
        {
            // Calls the parameterless constructor first, so every default is set before the name.
            // string.Copy throws ArgumentNullException for a null portName.
            this.COMPortName = string.Copy(portName);
        }

        /// <summary>
        /// A constructor that sets some initialized options needed sometimes.
        /// </summary>

        public COMPortSettings()
        {
            // DefaultRetries is not set here and stays 0, so retries are not enabled by default.
            COMPortName = string.Empty;
            baud = 9600;
            ScanFrom = 1;
            // Scanning covers channels 1 to 20 inclusive unless the caller changes them.
            ScanTo = 20;
            DefaultTimeout = 400;
            parity = Parity.Even;
            CIK = string.Empty;

        }
    }
}
