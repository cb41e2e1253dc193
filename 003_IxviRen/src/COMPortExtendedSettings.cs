namespace IxviRen
{
    /// <summary>
    /// Holds polling settings kept apart from the basic serial parameters in COMPortSettings.
    /// </summary>
    public class COMPortExtendedSettings
    {
        private int _TLSPollingInterval;
        /// <summary>
        /// How often the <see cref="TLS"/> class should screen for incoming RS232 vehicle data, in milliseconds
        /// </summary>
        public int TLSPollingInterval
        {
            get { return _TLSPollingInterval; }
            // Values below 50 ms, including zero and negatives, are raised to 50, so the interval
            // is never under 50 ms once set through this property.
            set
            {
                _TLSPollingInterval = value;
                if (_TLSPollingInterval < 50)
                    _TLSPollingInterval = 50;
            }
        }


        /// <summary>
        /// Simple constructor initializing the TLSPollingInterval to optimal value most often used when needed
        /// </summary>

        public COMPortExtendedSettings()
        {
            // Set through the field, not the property, so the 50 ms floor is not applied here.
            _TLSPollingInterval = 2000;
        }

    }
}
