using System;
using System.IO.Ports;

namespace IxviRen
{
    /// <summary>
    /// A data class for storing common setting for the <see cref="TLS"/> class
    /// </summary>
    public class COMPortSettingsTemplate
    {

        // Title
        /// <summary>
        /// Each COMPortSettingsTemplate must have a unique profile name to identify it
        /// </summary>
        public string ProfileName;
        /// <summary>
        /// Serial port setting for the baud rate corresponding to <see cref="COMPortSettings.baud"/>
        /// </summary>
        public int baud;
        /// <summary>
        /// Serial port setting for the starting <see cref="VDS.CHANNEL"/> as corresponding to <see cref="COMPortSettings.ScanFrom"/>
        /// </summary>
        public int ScanFrom;
        /// <summary>
        /// Serial port setting for the ending <see cref="VDS.CHANNEL"/> as corresponding to <see cref="COMPortSettings.ScanTo"/>
        /// </summary>
        public int ScanTo;
        /// <summary>
        /// The default timeout for serial commands to the detectors, corresponding to <see cref="COMPortSettings.DefaultTimeout"/>
        /// </summary>
        public int DefaultTimeout;
        /// <summary>
        /// Recommended number of times to retry the serial interface after <see cref="DefaultTimeout"/> to the detectors, corresponding to <see cref="COMPortSettings.DefaultRetries"/>
        /// </summary>
        public int DefaultRetries;
        /// <summary>
        /// Parity of the serial port communication scheme, corresponding to <see cref="SerialPort.Parity"/>
        /// </summary>
        public Parity parity;
        /// <summary>
        /// Unused by commercial software
        /// </summary>
        public string CIK;

        /// <summary>
        /// A constructor that sets the profile name.
        /// </summary>
        /// <param name="profileName"></param>

        public COMPortSettingsTemplate(string profileName)
            : this()
        {
            // The parameterless constructor runs first to set defaults. String.Copy throws
            // ArgumentNullException on a null profileName, so a profile always gets a non-null
            // name.
            this.ProfileName = String.Copy(profileName);
        }

        /// <summary>
        /// A constructor that sets some initialized options needed sometimes.
        /// </summary>

        public COMPortSettingsTemplate()
        {
            // Defaults match those of COMPortSettings, so a new template copied field by field
            // yields the same port settings. DefaultRetries stays 0 and CIK stays null here,
            // whereas COMPortSettings sets CIK to an empty string.
            ProfileName = String.Empty;
            baud = 9600;
            ScanFrom = 1;
            // The scan range is inclusive, channels 1 through 20.
            ScanTo = 20;
            DefaultTimeout = 400;
            parity = Parity.Even;
        }
    }
}
