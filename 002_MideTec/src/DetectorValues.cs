/*
 * Collects one set of detector settings together with the latest echo and threshold curves. Each
 * setting is written through a property whose setter also raises a matching flag. This lets a
 * caller tell which values have actually been supplied, as opposed to still holding their
 * defaults. The flags can only be raised through those setters and are never cleared afterwards.
 * DistancesValid and AllValid combine the flags to show whether a complete set has been received.
 */
using System;
using System.Windows.Forms.DataVisualization.Charting;

namespace MideTec
{
    public class DetectorValues
    {

        public float rotX { get; set; }
        public float rotY { get; set; }
        

        /// <summary>
        /// Starts with every flag false and every value at zero or false, so nothing counts as set
        /// yet.
        /// </summary>
        public DetectorValues()
        {
            blankingDistanceSet = false;
            syncTxSet = false;
            echoDumpDownSampleSet = false;
            usPermanentSet = false;
            FrontLEDOnSet = false;
            detThresholdSet = false;
            detOnPulsesSet = false;
            detOffPulsesSet = false;
            _bkgd = 0;
            _blkd = 0;
            _sTx = 0;
            _edd = 0;
            _uspm = false;
            _thld = 0;
            _onP = 0;
            _offP = 0;
        }

        private float _bkgd;
        private float _blkd;
        private Int32 _sTx;
        private Int32 _edd;
        private bool _uspm;
        private bool _led;
        private float _thld;
        private byte _onP;
        private byte _offP;

        /// <summary>
        /// Assigning any value raises the flag, even a value equal to the default; setting 0 still
        /// makes blankingDistanceSet true. The other setting properties below work the same way.
        /// </summary>
        public float blankingDistance
        {
            get { return _blkd; }
            set { _blkd = value; blankingDistanceSet = true; }
        }

        public float usDetectionThresholdDistance
        {
            get { return _thld; }
            set { _thld = value; detThresholdSet = true; }
        }

        public bool usPermanent
        {
            get { return _uspm; }
            set { _uspm = value; usPermanentSet = true; }
        }

        public bool FrontLEDOn
        {
            get { return _led; }
            set { _led = value; FrontLEDOnSet = true; }
        }

        public Int32 SyncTX
        {
            get { return _sTx; }
            set { _sTx = value; syncTxSet = true; }
        }

        public Int32 echoDumpDownsample
        {
            get { return _edd; }
            set { _edd = value; echoDumpDownSampleSet = true; }
        }

        public byte detOnPulses
        {
            get { return _onP; }
            set { _onP = value; detOnPulsesSet = true; }
        }

        public byte detOffPulses
        {
            get { return _offP; }
            set { _offP = value; detOffPulsesSet = true; }
        }

        /// <summary>
        /// The flags have private setters, so they can only become true through the matching value
        /// property.
        /// </summary>
        public bool blankingDistanceSet { get; private set; }
        public bool syncTxSet { get; private set; }
        public bool echoDumpDownSampleSet { get; private set; }
        public bool detThresholdSet { get; private set; }

        public bool usPermanentSet { get; private set; }
        public bool FrontLEDOnSet { get; private set; }
        public bool detOnPulsesSet { get; private set; }
        public bool detOffPulsesSet { get; private set; }

        /// <summary>
        /// True only when all eight flags are set: the two distance flags checked by DistancesValid
        /// plus the six listed here.
        /// </summary>
        public bool AllValid
        {
            get
            {
                return DistancesValid &&
                    syncTxSet &&
                    echoDumpDownSampleSet &&
                    usPermanentSet &&
                    FrontLEDOnSet &&
                    detOnPulsesSet &&
                    detOffPulsesSet;
            }
        }
        /// <summary>
        /// Needs only the blanking distance and the detection threshold, so distances can be used
        /// before the other settings arrive.
        /// </summary>
        public bool DistancesValid
        {
            get
            {
                return  blankingDistanceSet &&
                    detThresholdSet;
            }
        }

        /// <summary>
        /// Neither array is checked by the validity flags, and both stay null until they are
        /// assigned.
        /// </summary>
        public DataPoint[] Echo { get; set; }
        public DataPoint[] Thresholdarray {get; set;}

    }
}
