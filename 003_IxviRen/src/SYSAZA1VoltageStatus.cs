using System;
using System.Linq;
using System.Reflection;
using System.Xml.Serialization;
using System.IO;


namespace IxviRen
{
    /// <summary>
    /// The XML serializer class for voltage limit values
    /// </summary>
    public class SYSAZA1VoltageLimits
    {
        /// <summary>
        /// Upper critical limit of the Supply-Voltage (5..35VDC)
        /// </summary>
        public uint nVoltageSupplyTop_critical = 35000;
        /// <summary>
        /// Upper degraded limit of the Supply-Voltage (5..35VDC)
        /// </summary>
        public uint nVoltageSupplyTop_degraded = 35000;
        /// <summary>
        /// Lower degraded limit of the Supply-Voltage (5..35VDC)
        /// </summary>
        public uint nVoltageSupplyBottom_degraded = 5000;
        /// <summary>
        /// Lower critical limit of the Supply-Voltage (5..35VDC)
        /// </summary>
        public uint nVoltageSupplyBottom_critical = 5000;
        /// <summary>
        /// Upper critical limit of the Voltage for 4.6V-Source
        /// </summary>
        public uint nVoltageSys46Top_critical = 4800;
        /// <summary>
        /// Upper degraded limit of the Voltage for 4.6V-Source
        /// </summary>
        public uint nVoltageSys46Top_degraded = 4700;
        /// <summary>
        /// Lower degraded limit of the Voltage for 4.6V-Source
        /// </summary>
        public uint nVoltageSys46Bottom_degraded = 4500;
        /// <summary>
        /// Lower critical limit of the Voltage for 4.6V-Source
        /// </summary>
        public uint nVoltageSys46Bottom_critical = 4400;
        /// <summary>
        /// Upper critical limit of the "AN1_Infrared_power_level"-Voltage
        /// </summary>
        public uint nVoltageIRTop_critical = 4200;
        /// <summary>
        /// Upper degraded limit of the "AN1_Infrared_power_level"-Voltage
        /// </summary>
        public uint nVoltageIRTop_degraded = 4100;
        /// <summary>
        /// Lower degraded limit of the "AN1_Infrared_power_level"-Voltage
        /// </summary>
        public uint nVoltageIRBottom_degraded = 3900;
        /// <summary>
        /// Lower critical limit of the "AN1_Infrared_power_level"-Voltage
        /// </summary>
        public uint nVoltageIRBottom_critical = 3800;
        /// <summary>
        /// Upper critical limit for AN1...AN8_Offset_Voltage
        /// </summary>
        public uint nVoltageIRnTop_critical = 1950;
        /// <summary>
        /// Upper degraded limit for AN1...AN8_Offset_Voltage
        /// </summary>
        public uint nVoltageIRnTop_degraded = 1850;
        /// <summary>
        /// Lower degraded limit for AN1...AN8_Offset_Voltage
        /// </summary>
        public uint nVoltageIRnBottom_degraded = 1750;
        /// <summary>
        /// Lower critical limit for AN1...AN8_Offset_Voltage
        /// </summary>
        public uint nVoltageIRnBottom_critical = 1650;

    }

    /// <summary>
    /// Controls the state of local voltage values
    /// </summary>
    public class SYSAZA1VoltageStatus
    {
        /// <summary>
        /// Delegate  to trigger SYSAZA1VoltageStatusUpdate eventhandler
        /// </summary>
        /// <param name="sender">This object</param>
        /// <param name="status">The latest SYSAZA voltage status</param>
        public delegate void SYSAZA1VoltageStatusUpdateDelegate(object sender, Status status);

        /// <summary>
        /// Can be timed checked if Detector.FWversion is much higher than the internally served limits
        /// </summary>
        public int nVoltageSupply;
        /// <summary>
        /// Can be timed checked if Detector.FWversion is much higher than the internally served limits
        /// </summary>
        public int nVoltageSys;
        /// <summary>
        /// Can be timed checked if Detector.FWversion is much higher than the internally served limits
        /// </summary>
        public int nVoltageIR;
        /// <summary>
        /// Can be timed checked if Detector.FWversion is much higher than the internally served limits
        /// </summary>
        public int nVoltOffsetIR1;
        /// <summary>
        /// Can be timed checked if Detector.FWversion is much higher than the internally served limits
        /// </summary>
        public int nVoltOffsetIR2;
        /// <summary>
        /// Can be timed checked if Detector.FWversion is much higher than the internally served limits
        /// </summary>
        public int nVoltOffsetIR3;
        /// <summary>
        /// Can be timed checked if Detector.FWversion is much higher than the internally served limits
        /// </summary>
        public int nVoltOffsetIR4;
        /// <summary>
        /// Triggered by change of detectorVoltageStatus
        /// </summary>
        public event SYSAZA1VoltageStatusUpdateDelegate SYSAZA1VoltageStatusUpdate;

        private Detector _det;

        /// <summary>
        /// Instance variable
        /// </summary>
        public Status detectorVoltageStatus;

        private static SYSAZA1VoltageLimits _staticVoltageLimits;
        /// <summary>
        /// States of detectorVoltageStatus
        /// </summary>
        public enum Status : byte
        {
            /// <summary>
            /// Detector has not replied
            /// </summary>
            N_A, //Detector has not replied
            /// <summary>
            /// Voltages are OK, no need for inspection
            /// </summary>
            ok, //Voltages are OK, no need for inspection
            /// <summary>
            /// Detector should be inspected
            /// </summary>
            degraded, //detector should be inspected
            /// <summary>
            /// Detector should be replaced
            /// </summary>
            replace,  //detector should be replaced
            /// <summary>
            /// Unable to read limits from internal XML
            /// </summary>
            noLimits //unable to read limits form internal XML
        }

        /// <summary>
        /// Creates the voltage status for the given detector
        /// </summary>
        /// <param name="det">The detector whose voltages are checked</param>
        public SYSAZA1VoltageStatus(Detector det)
        {
            _det = det;
            nVoltageSupply = 0;
            nVoltageSys = 0;
            nVoltageIR = 0;
            nVoltOffsetIR1 = 0;
            nVoltOffsetIR2 = 0;
            nVoltOffsetIR3 = 0;
            nVoltOffsetIR4 = 0;
            detectorVoltageStatus = Status.N_A;
            
        }

        /// <summary>
        /// Requests the voltage values from the detector
        /// </summary>
        public void ReadVoltages()
        {
            // These handlers stay subscribed only until the process completes or the online status
            // changes. Both of those paths remove all three handlers.
            _det.OnlineStatusChanged += new Detector.OnlineStatusChangedEventHandler(_det_OnlineStatusChanged);
            _det.ParamValueUpdateAll += new Detector.ParamValueUpdateHandler(_det_ParamValueUpdate);
            _det.ProcessDone += new Detector.ProcessDoneEventHandler(_det_ProcessDone);
            // This starts the read at parameter 738, the system voltage.
            _det.GetValueByUniqueID(738, 0);
        }

        /// <summary>
        /// remove EventHandler from earlier call
        /// </summary>
        /// <param name="sender">This object</param>
        /// <param name="task">Current finalized task</param>
        private void _det_ProcessDone(object sender, TaskType task)
        {
            // Only the end of the page read that ReadVoltages started completes the check.
            if (task != TaskType.TASK_GETPAGE)
                return;
            _det.OnlineStatusChanged -= new Detector.OnlineStatusChangedEventHandler(_det_OnlineStatusChanged);
            _det.ParamValueUpdateAll -= new Detector.ParamValueUpdateHandler(_det_ParamValueUpdate);
            _det.ProcessDone -= new Detector.ProcessDoneEventHandler(_det_ProcessDone);
            ReadLimitsFromXMLFile();
            detectorVoltageStatus = CheckVoltages();
            if (SYSAZA1VoltageStatusUpdate != null)
                SYSAZA1VoltageStatusUpdate(this, detectorVoltageStatus);
        }

        /// <summary>
        /// Returns the new detectorVoltageStatus of the one configured vehicle detector
        /// </summary>
        /// <returns>current detector voltage status</returns>
        private Status CheckVoltages()
        {
            // Once the limits could not be loaded, no thresholds are evaluated.
            if (detectorVoltageStatus == Status.noLimits)
                return Status.noLimits;
            // N_A is used here as the marker for no limit exceeded yet, and it is turned into ok
            // at the end.
            Status result = Status.N_A;
            // The limit fields are uint, so each comparison converts both operands to long. A
            // negative reading therefore still compares below the lower limit.
            if (this.nVoltageSys < _staticVoltageLimits.nVoltageSys46Bottom_degraded ||
                this.nVoltageSys > _staticVoltageLimits.nVoltageSys46Top_degraded)
            {
                result = Status.degraded;
            }
            if (this.nVoltageIR < _staticVoltageLimits.nVoltageIRBottom_degraded ||
                this.nVoltageIR > _staticVoltageLimits.nVoltageIRTop_degraded)
            {
                result = Status.degraded;
            }
            if (this.nVoltOffsetIR1 < _staticVoltageLimits.nVoltageIRnBottom_degraded ||
                this.nVoltOffsetIR1 > _staticVoltageLimits.nVoltageIRnTop_degraded)
            {
                result = Status.degraded;
            }
            if (this.nVoltOffsetIR2 < _staticVoltageLimits.nVoltageIRnBottom_degraded ||
                this.nVoltOffsetIR2 > _staticVoltageLimits.nVoltageIRnTop_degraded)
            {
                result = Status.degraded;
            }
            if (this.nVoltOffsetIR3 < _staticVoltageLimits.nVoltageIRnBottom_degraded ||
                this.nVoltOffsetIR3 > _staticVoltageLimits.nVoltageIRnTop_degraded)
            {
                result = Status.degraded;
            }
            if (this.nVoltOffsetIR4 < _staticVoltageLimits.nVoltageIRnBottom_degraded ||
                this.nVoltOffsetIR4 > _staticVoltageLimits.nVoltageIRnTop_degraded)
            {
                result = Status.degraded;
            }
            
            // Critical checks run only while the result is not yet replace, so the first critical
            // hit is final. A critical violation overrides degraded.
            if (result == Status.N_A || result == Status.degraded)
            {
                if (this.nVoltageSys < _staticVoltageLimits.nVoltageSys46Bottom_critical ||
                    this.nVoltageSys > _staticVoltageLimits.nVoltageSys46Top_critical)
                {
                    result = Status.replace;
                }
            }
            if (result == Status.N_A || result == Status.degraded)
            {
                if (this.nVoltageIR < _staticVoltageLimits.nVoltageIRBottom_critical ||
                    this.nVoltageIR > _staticVoltageLimits.nVoltageIRTop_critical)
                {
                    result = Status.replace;
                }
            }
            if (result == Status.N_A || result == Status.degraded)
            {
                if (this.nVoltOffsetIR1 < _staticVoltageLimits.nVoltageIRnBottom_critical ||
                    this.nVoltOffsetIR1 > _staticVoltageLimits.nVoltageIRnTop_critical)
                {
                    result = Status.replace;
                }
            }
            if (result == Status.N_A || result == Status.degraded)
            {
                if (this.nVoltOffsetIR2 < _staticVoltageLimits.nVoltageIRnBottom_critical ||
                    this.nVoltOffsetIR2 > _staticVoltageLimits.nVoltageIRnTop_critical)
                {
                    result = Status.replace;
                }
            }
            if (result == Status.N_A || result == Status.degraded)
            {
                if (this.nVoltOffsetIR3 < _staticVoltageLimits.nVoltageIRnBottom_critical ||
                    this.nVoltOffsetIR3 > _staticVoltageLimits.nVoltageIRnTop_critical)
                {
                    result = Status.replace;
                }
            }
            if (result == Status.N_A || result == Status.degraded)
            {
                if (this.nVoltOffsetIR4 < _staticVoltageLimits.nVoltageIRnBottom_critical ||
                    this.nVoltOffsetIR4 > _staticVoltageLimits.nVoltageIRnTop_critical)
                {
                    result = Status.replace;
                }
            }
            if (result == Status.N_A)
                return Status.ok;
            return result;


        }

        /// <summary>
        /// Stores received raw voltage values
        /// </summary>
        /// <param name="sender">This object</param>
        /// <param name="dpv">The received parameter value</param>
        private void _det_ParamValueUpdate(object sender, DetParamValue dpv)
        {
            ushort pID = dpv.detParam.paramID;
            //if firmware version is 100 or lower
            if (_det.FWVersion <= 100)
                pID--;
            switch (pID)
            {
                case 737: //Address 0x02E1
                    // Raw values are truncated to 16 bits before they are stored.
                    this.nVoltageSupply = (ushort)dpv.RawValue;
                    break;
                case 738: //Address 0x2E2
                    this.nVoltageSys = (ushort)dpv.RawValue;
                    break;
                case 739: //Address 0x2E3
                    this.nVoltageIR = (ushort)dpv.RawValue;
                    break;
                case 740: //Address 0x2E4
                    this.nVoltOffsetIR1 = (ushort)dpv.RawValue;
                    break;
                case 741: //Address 0x2E5
                    this.nVoltOffsetIR2 = (ushort)dpv.RawValue;
                    break;
                case 742: //Address 0x2E6
                    this.nVoltOffsetIR3 = (ushort)dpv.RawValue;
                    break;
                case 743: //Address 0x2E7
                    this.nVoltOffsetIR4 = (ushort)dpv.RawValue;
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Has to be connected to Detector because first request has to be issued from external class
        /// </summary>
        /// <param name="sender">This object</param>
        /// <param name="newStatus">The new online status of the detector</param>
        private void _det_OnlineStatusChanged(object sender, DetectorOnlineStatus newStatus)
        {
            _det.OnlineStatusChanged -= new Detector.OnlineStatusChangedEventHandler(_det_OnlineStatusChanged);
            _det.ParamValueUpdateAll -= new Detector.ParamValueUpdateHandler(_det_ParamValueUpdate);
            _det.ProcessDone -= new Detector.ProcessDoneEventHandler(_det_ProcessDone);
        }


        /// <summary>
        /// Limits are loaded once per process and shared by all instances. Any read or parse
        /// failure, including an unknown XML element, falls back to writing and using a default
        /// file.
        /// </summary>
        private void ReadLimitsFromXMLFile()
        {
            if (_staticVoltageLimits != null)
                return;
            string path = Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);
            XmlSerializer serializer = new XmlSerializer(typeof(SYSAZA1VoltageLimits));
            // Unknown nodes or attributes throw from inside Deserialize. The catch below then
            // turns that into a rewrite of the defaults.
            serializer.UnknownNode += new XmlNodeEventHandler(serializer_UnknownNode);
            serializer.UnknownAttribute += new XmlAttributeEventHandler(serializer_UnknownAttribute);
            try
            {
                // If parsing throws, the stream is not disposed here.
                FileStream f = new FileStream(Path.Combine(path, "SYSAZA1voltagelimits.xml"), FileMode.Open);
                _staticVoltageLimits = (SYSAZA1VoltageLimits)serializer.Deserialize(f);
                f.Dispose();
            }
            catch
            {
                CreateAndWriteDefaultFile(serializer, path);
            }

        }

        void serializer_UnknownAttribute(object sender, XmlAttributeEventArgs e)
        {
            throw new System.Security.SecurityException("unknown attribute in line " + e.LineNumber);
        }

        void serializer_UnknownNode(object sender, XmlNodeEventArgs e)
        {
            throw new System.Security.SecurityException("unknown node in line " + e.LineNumber);
        }

        private void CreateAndWriteDefaultFile( XmlSerializer serializer , string exePath)
        {
            // Defaults are assigned before writing, so the in-memory limits are usable even if the
            // write fails.
            _staticVoltageLimits = new SYSAZA1VoltageLimits();
            string s = Path.Combine(exePath, "SYSAZA1voltagelimits.xml");
            try
            {
                TextWriter writer = new StreamWriter(s);
                serializer.Serialize(writer, _staticVoltageLimits);
                serializer = null;
                writer.Dispose();
            }
            catch (System.Security.SecurityException e)
            {
                this.detectorVoltageStatus = Status.noLimits;
                throw new System.Security.SecurityException("no access rights? can't write to " + s);
            }//close try catch

                
        }
    }//END SYSAZA1VoltageStatus
}
