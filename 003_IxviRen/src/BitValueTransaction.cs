namespace IxviRen
{
    /// <summary>
    /// Class used to track how many times a parameter has been set to a specific value
    /// Mainly intended for DetBitParams
    /// </summary>
    class BitValueTransaction
    {
        /// <summary>
        /// Every assignment counts as one more pending update, even when the new value equals the
        /// current one; nothing shown resets the count except the constructor.
        /// </summary>
        public uint hostValue
        {
            get { return _hostValue; }
            set {
                _hostValue = value;
                _numberOfPendingHostValueUpdatesInThisTransaction++;    // if we enter here, increment
            }
        }
        /// <summary>
        /// Reports how many times hostValue has been assigned since this transaction was
        /// constructed.
        /// </summary>
        internal int hostValueCount
        {
            get { return _numberOfPendingHostValueUpdatesInThisTransaction; }

        }
        private bool _initialRead;
        internal bool InitialRead
        {
            get { return _initialRead; }
            set { _initialRead = value; }
        }

        private bool _bitValue;
        internal bool BitValue
        {
            get { return _bitValue; }
        }
        
        private int _numberOfPendingHostValueUpdatesInThisTransaction;
        private uint _hostValue;
        public DetParam theBitParameter;

        public bool TransactionOpen;
        
        /// <summary>
        /// The count starts at zero, so reading hostValueCount before any assignment gives 0.
        /// </summary>
        public BitValueTransaction(DetParam bitParam, bool value, bool initialRead = true)
        {
            theBitParameter = bitParam;
            _bitValue = value;
            _initialRead = initialRead;
            _numberOfPendingHostValueUpdatesInThisTransaction = 0;
        }
    }
}
