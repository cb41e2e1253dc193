/*
 * Keeps nine detector settings. Each property setter stores its value and sets that property's own
 * bit in a shared flags field. isComplete reports whether every one of the nine properties has
 * been assigned at least once since construction. Writing a zero or repeating a value still counts
 * as assigned, and bits are never cleared once set.
 */
using System;

namespace MideTec
{
    class SideMountDetectorParams
    {
        private ushort _masterSlave;
        public ushort MasterSlave
        {
            get { return _masterSlave; }
            set
            {
                _masterSlave = value;
                // The bit is set on every write, whatever the value, so setting MasterSlave to 0
                // still marks it as initialized.
                _valuesInitialized |= ValuesInitialized.masterSlave;
            }
        }

        private float _bkgDistance;
        public float BkgDistance {
            get { return _bkgDistance; }
            set
            {
                _bkgDistance = value;
                _valuesInitialized |= ValuesInitialized.bkgDistance;
            }
        }

        private float _currentBlanking;
        public float CurrentBlanking
        {
            get { return _currentBlanking; }
            set
            {
                _currentBlanking = value;
                _valuesInitialized |= ValuesInitialized.currentBlanking;
            }
        }

        private float _usFrequency;
        public float USFrequency { 
            get { return _usFrequency; }
            set
            {
                _usFrequency = value;
                _valuesInitialized |= ValuesInitialized.usFrequency;
            }
        }

        private bool _permanentMeasurementOn;
        public bool PermanentMeasurementOn {
            get { return _permanentMeasurementOn; }
            set
            {
                _permanentMeasurementOn = value;
                _valuesInitialized |= ValuesInitialized.permanentMeasurementOn;
            }
        }

        private float _usPotiGain;
        public float USPotiGain
        {
            get { return _usPotiGain; }
            set
            {
                _usPotiGain = value;
                _valuesInitialized |= ValuesInitialized.usPotiGain;
            }
        }

        private float _usPotiPower;
        public float USPotiPower {
            get { return _usPotiPower; }
            set
            {
                _usPotiPower = value;
                _valuesInitialized |= ValuesInitialized.usPotiPower;
            }
        }

        private float _usRingDuration;
        public float USRingDuration {
            get { return _usRingDuration; }
            set
            {
                _usRingDuration = value;
                _valuesInitialized |= ValuesInitialized.usRingDuration;
            }
        }

        private ushort _usOffPulse;
        public ushort USOffPUlse {
            get { return _usOffPulse; }
            set
            {
                _usOffPulse = value;
                _valuesInitialized |= ValuesInitialized.usOffPulse;
            }
        }
        /// <summary>
        /// Each member is a distinct single bit, from 0x0001 up to 0x0100, one per settable
        /// property, so the nine setters can be tracked independently in one ushort.
        /// </summary>
        [Flags]
        private enum ValuesInitialized : ushort
        {
            masterSlave = 0x0001,
            bkgDistance = 0x0002,
            currentBlanking = 0x0004,
            usFrequency = 0x0008,
            permanentMeasurementOn = 0x0010,
            usPotiGain = 0x0020,
            usPotiPower = 0x0040,
            usRingDuration = 0x0080,
            usOffPulse = 0x0100
        }
        /// <summary>
        /// The OR of all nine flag bits: 0x0001 + 0x0002 + … + 0x0100 = 0x01FF.
        /// </summary>
        const ushort cComplete = 0x01FF;

        private ValuesInitialized _valuesInitialized;
        /// <summary>
        /// Only the nine flag bits are ever set, so the value can't exceed 0x01FF, and the test is
        /// true only when all nine are set. For example, with everything but USOffPUlse written the
        /// field is 0x00FF, which is below 0x01FF, so the result is false.
        /// </summary>
        public bool isComplete { get { return (ushort)_valuesInitialized >= cComplete; } }
        
        public SideMountDetectorParams()
        {
            // Starting with no bits set means a new instance reports incomplete until every
            // property has been written through its setter.
            _valuesInitialized = 0;
            // The fields are assigned directly rather than through the properties, so these
            // defaults do not count as initialized.
            _masterSlave = 0;
            _bkgDistance = 0.0f;
            _currentBlanking = 0.0f;
            _usFrequency = 0.0f;
            _permanentMeasurementOn = false;
            _usPotiGain = 0.0f;
            _usPotiPower = 0.0f;
            _usRingDuration = 0.0f;
            _usOffPulse = 0;
        }
    }
}
