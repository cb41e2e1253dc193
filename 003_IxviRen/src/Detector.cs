using LorbeTec;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Threading;

namespace IxviRen
{
    public partial class Detector : IEnumerable
    {
        #region events

        public delegate void ParamValueUpdateHandler(object sender, DetParamValue dpv);
        public event ParamValueUpdateHandler ParamValueUpdate;
        // for BS2, occurs when any parameter is returned; needed for inifiles
        // with BIT paramters (many BITs in one byte is singled by this event.
        // it is not essential when setting up IxviRen with another inifile but
        // SYSAZA->BS2 as it is getting more complicated to determine whether we are looking
        // at the BIT parameter or the full byte value.
        internal event ParamValueUpdateHandler ParamValueUpdateAll;

        public delegate void ParamOutOfRangeEventHandler(object sender, DetParamValueOutOfRange e);
        public event ParamOutOfRangeEventHandler ParamValueOutOfRange;

        public delegate void TLSHWFaultEventHandler(object sender, bool newValue);
        public event TLSHWFaultEventHandler HardwareFaultStatusChanged;

        public delegate void TLSSyncFaultEventHandler(object sender, bool newValue);
        public event TLSSyncFaultEventHandler SyncFaultStatusChanged;

        public delegate void TLSQueueEventHandler(object sender, bool newValue);
        public event TLSQueueEventHandler QueueStatusChanged;

        public delegate void TLSWrongWayDriverEventHandler(object sender, bool newValue);
        public event TLSWrongWayDriverEventHandler WrongWayDriverStatusChanged;

        public delegate void TLSUSFaultEventHandler(object sender, bool newValue);
        public event TLSUSFaultEventHandler USFaultStatusChanged;

        public delegate void TLSIR2FaultEventHandler(object sender, bool newValue);
        public event TLSIR2FaultEventHandler IR2FaultStatusChanged;

        public delegate void TLSIR1FaultEventHandler(object sender, bool newValue);
        public event TLSIR1FaultEventHandler IR1FaultStatusChanged;

        public delegate void TLSRadarFaultEventHandler(object sender, bool newValue);
        public event TLSRadarFaultEventHandler RadarFaultStatusChanged;

        public delegate void ParamValuePageUpdateEventHandler(object sender, DetParamValuePage page);
        public event ParamValuePageUpdateEventHandler ParamValuePageUpdate;

        // Summary:
        //     Detector-Firmware upload completed, results are true, or error message
        public delegate void FirmwareUploadDoneEventHandler(object sender, FirmwareUploadEvent result);
        public event FirmwareUploadDoneEventHandler FirmwareUploadDone;

        //monitor idle status of COMPort (e.g. detector communication completed)
        public delegate void ProcessDoneEventHandler(object sender, TaskType task);
        public event ProcessDoneEventHandler ProcessDone;

        public delegate void WriteParamFailedEventHandler(object sender, ushort paramID, byte[] rawMessage);
        public event WriteParamFailedEventHandler WriteParamFailed;

        public delegate void WriteParamSucceededEventHandler(object sender, ushort paramID);
        public event WriteParamSucceededEventHandler WriteParamSucceeded;

        public delegate void RawResponseMessageEventHandler(object sender, byte[] rawMessage);
        public event RawResponseMessageEventHandler RawResponseMessage;

        public delegate void NewTLSDataEventHandler(object sender, TLSDataDecoded tdd);
        public event NewTLSDataEventHandler NewTLSData;

        public delegate void TLSUserDataArrivedEventHandler(object sender, byte[] userdata);
        public event TLSUserDataArrivedEventHandler TLSUserDataArrived;

        public delegate void OnlineStatusChangedEventHandler(object sender, DetectorOnlineStatus newStatus);
        public event OnlineStatusChangedEventHandler OnlineStatusChanged;

        public delegate void DataParsingErrorEventHandler(object sender, string details);
        public event DataParsingErrorEventHandler DataParsingError;

        public event ProgressUpdateDelegate ProgressUpdateEvent;

        public event BackupCompleteDelegate BackupComplete;

        public event RestoreCompleteDelegate RestoreComplete;

        public event DetectorSettingsRetrievedDelegate DetectorSettingsRetrieved;

        public delegate void ProgressUpdateDelegate(object sender, int percentage);

        public delegate void BackupCompleteDelegate(object sender, bool success);

        public delegate void RestoreCompleteDelegate(object sender, bool success);

        public delegate void DetectorSettingsRetrievedDelegate(object sender, BackupData backupdata);

        #endregion events

        internal TLSStateManager tlsStateManager
        {
            get { return _tlsStateManager; }
        }

        private TLSStateManager _tlsStateManager;

        #region param handling

        private List<BitValueTransaction> _bitValueWriteParamTransactionList;
        private System.Threading.Mutex _bitValueTransactionListMutex;

        private bool _isUnknown;
        #endregion param handling

        public byte vFactor
        {
            get { return _vFactor; }
            set { _vFactor = value; }
        }

        public byte NumClasses
        {
            get { return _numClasses; }
            set { _numClasses = value; }
        }
        private byte _vFactor;
        private byte _numClasses;

        private bool _bitFCB;
        private UInt32 _lifetimeVehicleCounter;
        private int _paketLengthError; //UDT
        private int _chkSumError; //UDT
        protected byte[] classList = {2,2,2,3,3,5,5,8,8,2,2,2};

        private ulong _numOfPacketsSentToDetector;
        private ulong _numOfPacketsReceivedFromDetector;
        private DateTime _dateInstantiated;
        private byte _minDetSoftVersion;

        public UInt32 LifetimeVehicleCounter { get { return _lifetimeVehicleCounter; } }
        public int PaketLengthError { get { return _paketLengthError; } }
        public void AddPaketLengthError() { _paketLengthError++; }
        public int chkSumError { get { return _chkSumError; } }

        internal void AddCheckSumError() { _chkSumError++; }
        internal void IncrementNumberOfPacketsSentToDetector() { _numOfPacketsSentToDetector++; }
        public ulong NumberOfPacketsSentToDetector { get { return _numOfPacketsSentToDetector; } }
        internal void IncrementNumberOfPacketsReceivedFromDetector() { _numOfPacketsReceivedFromDetector++; }
        public ulong NumberOfPacketsReceivedFromDetector { get { return _numOfPacketsReceivedFromDetector; } }

        public DateTime DateInstantiated { get { return _dateInstantiated; } }
        public byte MinDetSoftVersion { get { return _minDetSoftVersion; } }

        private int _timeouts;
        private int _retries;
        public int NumberOfTimeOuts { get { return _timeouts; } }
        public void AddTimout() { _timeouts++; }
        public int numberOfRetries { get { return _retries; } set { _retries = value; } }

        private bool _lastRequestTimedOut;
        private TLSStatusAccrued _tlsStatusAccrued;
        private TLSStatus _tlsStatus;

        public bool FCB
        {
            get { return _bitFCB; }
            set { _bitFCB = value; }
        }
        public bool ToggleFCB()
        {
            return _bitFCB = !_bitFCB;
        }

        public bool lastRequestTimedOut { get { return _lastRequestTimedOut; } set { _lastRequestTimedOut = value; } }
        public TLSStatusAccrued TLSStatusAccrued { get { return _tlsStatusAccrued; } }
        public TLSStatus TLSStatusByte { get { return _tlsStatus; } }
        #region miscellaneous
        private Exception m_lastError = null;
        #endregion miscellaneous

        #region Variables
        public Exception LastError { get { return m_lastError; } }

        public void AddError(Exception ex)
        {
            if (m_lastError == null)
            {
                m_lastError = ex;
            }
            else
            {
                m_lastError = new Exception(ex.Message, ex);
            }
        }
        public void RemoveError()
        {
            if (m_lastError != null) m_lastError = m_lastError.InnerException;
        }
        public StreamWriter Stream
        {
            get { return _stream; }
            set { if (value != null) _stream = value; }
        }

        private int _progress;
        internal int progress
        {
            get { return _progress; }
            set
            {
                if (value > 100)
                    _progress = 100;
                else
                    _progress = value;
            }
        }

        private int _remainder;
        internal int remainder
        {
            get { return _remainder; }
            set { _remainder = value; }
        }

        private StreamWriter _stream;
        private COMPort _port;
        public COMPort Port
        {
            get { return _port; }
            set { _port = value; }
        }

        private double _laneWidth;
        public double LaneWidth { get { return _laneWidth; } set { _laneWidth = value; } }

        // for temporarily save values by frontend
        public object Tag;

        // is available for T30, V3, SYSAZA1-PIR
        private Camera _camera;
        public Camera Camera { get { if ((_bhFamily == (int)Protocol.BHFamily.SYSAZA4X_Overhead) || (_bhFamily == (int)Protocol.BHFamily.SYSAZA4X_SideMount)) return _camera; else return null; } }

        // is available for T30, V3, SYSAZA1-PIR
        private SYSAZA1VoltageStatus _sysaza1VoltageStatus;
        public SYSAZA1VoltageStatus VoltageStatus { get { if (_bhFamily == (int)Protocol.BHFamily.SYSAZA1_PIR) return _sysaza1VoltageStatus; else return null; } }

        private bool _scanemode;
        public bool scanMode { get { return _scanemode; } set { _scanemode = value; } }

        private Dictionary<int, DetParamValuePage> _detParamValuePages;
        public Dictionary<int, DetParamValuePage> DetParamValuePages { get { return _detParamValuePages; } set { _detParamValuePages = value; } }

        private Dictionary<int, DetParamValue> _detParamValues;
        public Dictionary<int, DetParamValue> DetParamValues { get { return _detParamValues; } set { _detParamValues = value; } }

        public IniFile IniFile { get { if ((_port != null) && (_port.IniFileManager != null)) return _port.IniFileManager.IniFileFor(this._fwPDID, _bhFamily); else return null; } }

        private EventLog _eventLogger;
        public EventLog EventLogger { get { return _eventLogger; } set { _eventLogger = value; } }

        private byte _ID;
        private int _lastPageNumberQueried;
        protected byte _bhVersion;
        protected byte _bhNoise;
        protected UInt16 _bhHWID;
        protected byte _bhFamily;
        protected byte _bhMfgYear;
        protected byte _bhMfgWeek;
        protected UInt16 _bhUniqueMfgIndex;
        private UInt32 _bhSNRaw;
        protected byte _bhDetType;
        protected byte _bhCustomerID;
        protected string _fwDetTypeStr;
        protected UInt16 _fwVersion;
        protected byte _fwRevision;
        protected UInt16 _fwPDID;
        protected byte _fwMaxPage;
        protected byte _commissioned;
        protected string _fwSiteName;
        public string newFirmwareFileName;

        private TLSDataDecoder _tlsDecoder;
        private WelranoDataDecoder _welranoDecoder;

        public Byte BHVersion { get { return _bhVersion; } }
        public Byte BHNoise { get { return _bhNoise; } }
        public UInt16 BHHWID { get { return _bhHWID; } }
        public Byte BHFamily { get { return _bhFamily; } set { _bhFamily = value; } }
        public Byte BHMfgYear { get { return _bhMfgYear; } set { _bhMfgYear = value; } }
        public Byte BHMfgWeek { get { return _bhMfgWeek; } set { _bhMfgWeek = value; } }
        public UInt16 BHUniqueMfgIndex { get { return _bhUniqueMfgIndex; } set { _bhUniqueMfgIndex = value; } }
        public string BHDeviceSNString { get { return string.Format("{0:D2}-{1:D2}-{2:D2}-{3:D2}-{4:D2}-{5:D3}",
                                                                            _bhHWID, _bhFamily, _bhDetType, _bhMfgYear,
                                                                            _bhMfgWeek, _bhUniqueMfgIndex); } }
        internal UInt64 BHDeviceSNUL
        {
            get
            {
                // The serial number packs each field into fixed decimal places: index takes 3
                // digits, week 2, year 2, det type 2, family 2, and HWID the rest. Example: HWID
                // 1, family 2, type 3, year 15, week 20, index 7 gives 102031520007. The
                // multiplications are done in 64-bit arithmetic, because family and type times
                // their place values can exceed an int.
                UInt64 res = (UInt64)(_bhHWID * 100000000000) +
                       (UInt64)_bhFamily * 1000000000 +
                       (UInt64)_bhDetType * 10000000 +
                       (UInt64)(_bhMfgYear * 100000) +
                       (UInt64)(_bhMfgWeek * 1000) +
                       _bhUniqueMfgIndex;
                return res;
            }
        }

        public UInt32 BHDeviceSN { get { return _bhSNRaw; } }

        byte[] _key
        {
            get
            {
                byte[] buf = new byte[3];
                // The key is the low three bytes of the raw boot-header serial, least significant
                // byte first. ExtractString XORs the string bytes with these three bytes in turn.
                buf[0] = (byte)(_bhSNRaw & 0x000000FF);
                buf[1] = (byte)((_bhSNRaw & 0x0000FF00) >> 8);
                buf[2] = (byte)((_bhSNRaw & 0x00FF0000) >> 16);
                return buf;
            }
        }

        public Byte BHDetType { get { return _bhDetType; } }
        public Byte BHCustomerID { get { return _bhCustomerID; } }
        public string FWDetectorTypeStr { get { return _fwDetTypeStr; } }
        public UInt16 FWVersion { get { return _fwVersion; } }
        public Byte FWRevision { get { return _fwRevision; } }
        public UInt16 FWPDID { get { return _fwPDID; } set { _fwPDID = value; } }
        public Byte FWNumOfPages { get { return _fwMaxPage; } }
        public Byte Commissioned { get { return _commissioned; } }
        public string FWSiteName { get { return _fwSiteName; }
                                   set { string s = value; 
                                       try
                                       { _fwSiteName = s.Substring(0, 10); }
                                       catch (ArgumentOutOfRangeException) {_fwSiteName = new string(s.ToCharArray());} } }
        /// <summary>
        /// For COM port arbitration, need to stay on detector for 500mSec (Protocol.GracePeriod)
        /// </summary>
        internal bool WithinGracePeriod
        {
            get
            {
                // A detector counts as inside the grace period for Protocol.GracePeriod
                // milliseconds after it was last marked offline. _offlineSince is set only when a
                // DET_ONLINESTATUS_UPDATE arrives while the status is Offline.
                if ((DateTime.Now - _offlineSince).TotalMilliseconds < Protocol.GracePeriod)
                    return true;
                else
                    return false;
            }

        }

        #endregion Variables

        #region Constructor
        public Detector(int address)
        {
            _dateInstantiated = DateTime.Now;
            _isUnknown = false;
            _ID = (byte)(address & 0xFF);
            _tlsStateManager = new TLSStateManager(this);
            InitializeComponent();
            _bitValueWriteParamTransactionList = new List<BitValueTransaction>();
            _bitValueTransactionListMutex = new Mutex();
        }

        public Detector(int address, COMPort port)
            : this(address)
        {
            _port = port;
            _eventLogger = port.EventLog;

            _tlsDecoder = new TLSDataDecoder(_eventLogger, this);
            _welranoDecoder = new WelranoDataDecoder(_eventLogger, this);
            newFirmwareFileName = null;
        }
        #endregion Constructor

        ~Detector()
        {
            this.WriteParamSucceeded -= new WriteParamSucceededEventHandler(Detector_WriteParamSucceeded);
        }

        internal string ExtractString(byte[] ba, int start,	int len)
        {
            int i = 0;
            int cnt = 0;
            string s2 = string.Empty;
            string s1 = string.Empty;
            int cntRaw = 0;
            int cntDec = 0;

            try
            {
                // If start + len runs past the buffer, the exception ends the loop and the text
                // built so far is returned, cut short.
                for (cnt = start; cnt < start + len; cnt++)
                {
                    s1 += Convert.ToChar(ba[cnt]).ToString();
                    if (Char.IsLetterOrDigit(Convert.ToChar(ba[cnt]))) cntRaw++;
                    // Byte n of the field is XORed with key[n % 3], so the key repeats every three
                    // bytes. Both the raw and the decoded text are built in the same pass, and the
                    // firmware check below picks which one to return.
                    s2 += Convert.ToChar((ba[cnt] ^ _key[(i++) % 3]))
                       .ToString();
                    if (Char.IsLetterOrDigit(Convert.ToChar((ba[cnt] ^ _key[(i - 1) % 3])))) cntDec++;
                }
            }
            catch (IndexOutOfRangeException)
            {
            }

            // Only firmware version <= 100 with revision < 82, on a family other than 4, gets the
            // plain bytes back. Every other detector gets the XOR-decoded text.
            if ((FWVersion <= 100) && (FWRevision < 82) && (BHFamily != (int)Protocol.BHFamily.SYSAZA1_PIR))
                return s1;
            else
                return s2;
        }

        public void AddEventHandler()
        {
            if (!_COMPortEventsSubscribed && (_port != null))
            {
                _port.COMPortDataHasArrived += new COMPort.COMPortEventHandler( p_COMPortDataHasArrived );
                _COMPortEventsSubscribed = true;
            }
        }

        public void RemoveEventHandler()
        {
            if (_COMPortEventsSubscribed && (_port != null))
            {
                _port.COMPortDataHasArrived -= new COMPort.COMPortEventHandler( p_COMPortDataHasArrived );
                _COMPortEventsSubscribed = false;
            }
        }

        public bool GetParameterValuePage(int n)
        {
            if ((_port.CurrentTask != TaskType.TASK_READINIFILE) && (_port.CurrentTask != TaskType.TASK_UPLOADFIRMWARE))
            {
                _port.QueueTask(TaskType.TASK_GETPAGE, this, n.ToString());
                return true;
            }
            else
            {
                return false;
            }
        }
        
        public void StopGraph()
        {
            _port.QueueTask(TaskType.TASK_CANCEL, this, (byte[])null);
        }

        /// <summary>
        /// _port_DetCOMPortDataHasArrived parses the complete message according to
        /// its general form; detector specific commands are parsed in the protocol-specific functions.
        /// </summary>
        /// <param name="sender">COMPort sending out the event</param>
        /// <param name="e">event arguments: rawdata and Detector sending the message</param>
        public void p_COMPortDataHasArrived(object sender, COMPortEventArgs e)
        {
            // Only messages tagged with another detector's ID are dropped. A null event or a null
            // Detector falls through and is handled as if it were meant for this one, and a null
            // event then fails on the next access.
            if ((e != null) && (e.Detector != null) && (e.Detector.IDOfDetector != _ID))
                return;
            int pageNr = 0;
            int paramNr = 0;
            int dataptr = 0;
            UInt16 uniqueID = 0;
            BitValueTransaction[] dvts = null;
            byte[] msg = e.RawMessage;
            MessageType mType = e.MsgType;
            switch (mType)
            {
                #region param value response
                case MessageType.DET_PARAMVALUESPAGE:
                    if (msg == null)
                        return;
                    try
                    {
                        // The exception carries the page number as a boxed Int32 in ex.param. That
                        // lets listeners get the cached page even when decoding it failed.
                        pageNr = DecodeParamValues(msg);
                    }
                    catch (ELRIVANException ex)
                    {
                        if (DataParsingError != null)
                            DataParsingError.Invoke(this, ex.Message);
                        if ((ParamValuePageUpdate != null) && (ex.param != null) && (ex.param.GetType().ToString() == "System.Int32"))
                        {
                            DetParamValuePage page = _detParamValuePages[(int)ex.param];
                            ParamValuePageUpdate.Invoke(this, page);
                        }
                        return;
                    }
                    try
                    {
                        DetParam dp = null;
                        Int64 input = 0;
                        bool bitValue = false;
                        IniFile iniFile = this.IniFile;
                        DetParamValuePage dpvp = this._detParamValuePages[pageNr];
                        bool bValueWasBitVal = false;
                        UInt32 hostValue = 0;
                        foreach (DetParamValue dpv in dpvp)
                        {
                            // Marking clears InitialRead, so the pending bit writes queued while
                            // the host value was unknown are replayed only once per page response.
                            dvts = FindAndMarkInBitTransactionListByOwnerID(dpv.detParam.paramID);
                            if(dvts.Length > 0)
                            {
                                // Each pending bit is folded into the freshly read host value, and
                                // one write sends the combined result. Several bits queued against
                                // the same host byte therefore cost a single write.
                                hostValue = Convert.ToUInt32(dpv.RawValue);
                                foreach(BitValueTransaction bvt in dvts)
                                {
                                    bValueWasBitVal = true;
                                    UpdateBitValueOwner(ref hostValue, bvt);
                                }
                                //the value was a "host value" now set it to the Detector
                                this.SetRawParamAsync(dpv.detParam.paramID, hostValue);
                            }
                        }
                        // While a bit write is being replayed, the page update and the
                        // per-parameter events are skipped for this response. The write
                        // confirmation later reports the outcome.
                        if(bValueWasBitVal)
                            return;

                        // Pages with no visible parameters reach only handlers whose declaring
                        // type name contains "TestWheel". The check uses only the Method of the
                        // last delegate in the invocation list.
                        if (ParamValuePageUpdate != null)
                            if (iniFile.ListOfPages[iniFile.GetPageIndexFromPageNumber(pageNr)].HasVisibleParameters ||
                                this.ParamValuePageUpdate.Method.ReflectedType.FullName.Contains("TestWheel"))
                                this.ParamValuePageUpdate.Invoke(this, dpvp);

                        foreach (DetParamValue dpv in dpvp)
                        {
                            // always update the underlying "real" parameter
                            // this is used for BS2
                            if (ParamValueUpdateAll != null)
                                ParamValueUpdateAll.Invoke(this, dpv);

                            // Hidden parameters are forwarded only when the last subscribed
                            // handler's type name matches one of these strings. Renaming those
                            // classes changes which updates they receive.
                            if (ParamValueUpdate != null)
                                if (iniFile.IsVisible(dpv.detParam) ||
                                    this.ParamValueUpdate.Method.ReflectedType.Name.Contains("Config") ||
                                    this.ParamValueUpdate.Method.ReflectedType.Name.Contains("BS2Updater") ||
                                    this.ParamValueUpdate.Method.ReflectedType.Name.Contains("Write Param Values"))
                                    this.ParamValueUpdate.Invoke(this, dpv);

                            if ((dpv.detParam.bitDestinationList != null) && (dpv.detParam.bitDestinationList.Count > 0))
                            {
                                input = Convert.ToInt64(dpv.RawValue);
                                foreach (ushort destBIT in dpv.detParam.bitDestinationList)
                                {
                                    dp = iniFile.GetParamByID(destBIT);
                                    // This is the value of the single bit at bitPosition in the
                                    // host value. Example: input 0x0A with bitPosition 3 gives 8,
                                    // so the bit is true.
                                    bitValue = (input & ((Int64)Math.Pow(2, dp.bitPosition))) > 0;
                                    if (iniFile.GetParamByID(destBIT) != null)
                                    {
                                        //since we are dealing with bits here, need to figure out what the parm
                                        //values actually mean in order to update the "full" param value
                                        if (ParamValueUpdateAll != null)
                                            ParamValueUpdateAll.Invoke(this, _detParamValues[destBIT]);

                                        if (ParamValueUpdate != null)
                                            if (iniFile.IsVisible(dp) ||
                                                this.ParamValueUpdate.Method.ReflectedType.Name.Contains("Config") ||
                                                this.ParamValueUpdate.Method.ReflectedType.Name.Contains("BS2Updater") ||
                                                this.ParamValueUpdate.Method.ReflectedType.Name.Contains("Write Param Values"))
                                                this.ParamValueUpdate.Invoke(this, _detParamValues[destBIT]);
                                    }
                                }
                            }
                        }
                        // -1 means no page query is outstanding.
                        if (_lastPageNumberQueried == pageNr) _lastPageNumberQueried = -1;
                    }
                    catch (KeyNotFoundException)
                    {
                        _eventLogger.Add(this, "Page Nr " + pageNr.ToString() + " not in Valuepages Dictionay");
                    }
                    break;
                #endregion param value response
                #region det done message
                case MessageType.DET_DONE:
                    if ((e.LastTask != TaskType.TASK_NONE) && (ProcessDone != null))
                        ProcessDone.Invoke(this, e.LastTask);
                    break;
                #endregion det done message
                #region det writeparam success
                case MessageType.DET_WRITEPARAM_SUCCESS:
                    dataptr = 4;
                    try
                    {
                        // The parameter's page and number start at byte 4, after the 4-byte
                        // header.
                        pageNr = msg[dataptr++];
                        paramNr = msg[dataptr++];
                    }
                    catch (IndexOutOfRangeException)
                    {
                        _eventLogger.Add(this, System.DateTime.Now.ToString() + ": Detector.p_COMPortDataHasArrived, case DET_WRITEPARAM_SUCCESS: Detector ID " +
                            _ID.ToString() + " on Port " + _port.ToString() + "unable to extract PageNr and/or ParamNr from incoming message");
                        return;
                    }
                    catch (NullReferenceException)
                    {
                        _eventLogger.Add(this, System.DateTime.Now.ToString() + ": Detector.p_COMPortDataHasArrived, case DET_WRITEPARAM_SUCCESS: Detector ID " +
                            _ID.ToString() + " on Port " + _port.ToString() + "empty message arrived");
                        return;
                    }
                    uniqueID = this.IniFile.GetUniqueID((byte)pageNr, (byte)paramNr);

                    //each BIT param in the transaction list needs a transaction response here - ALL of them!
                    dvts = GetFirstAndClearFromBitTransactionListByOwnerID(uniqueID);

                    DetParam theParam = this.IniFile.GetParamByID(uniqueID);
                    if (theParam == null)
                    {
                        this._eventLogger.Add( this, System.DateTime.Now.ToString() + ": Detector.p_COMPortDataHasArrived, case DET_WRITEPARAM_SUCCESS: " +
                                                       "parameter with uniqueID " + uniqueID.ToString() + " in response does not match ID " +
                                                       "of open transaction " + (dvts == null?"<no open transaction>":dvts.Length.ToString()));

                        // can happen when a Grapher is open and a different user changes the LEDOn parameter to LEDAlwaysOn.
                        // since the grapher queries a subset of all parameters, upon receiving this message, there will be a 
                        // mismatch between the LEDOn param (it is an indexed BIT) and the almost equal LEDAlwaysOn which
                        // results in an unsuccessful BIT transaction. To resolve the problem, mark this transaction complete
                        // by resending a parameter value - this will also complete the transaction. Could be forced in this
                        // transaction but the state where this can happen is very unlikely (no BSx has an indexed BIT) and
                        // therefore not very tested.
                        break;
                    }
                    // dataptr now points just after page and param number, where the echoed value
                    // starts.
                    object val = theParam.ExtractValueFromMsg(msg, ref dataptr, this);

                    //update the DetParamValue with the new value from the DET, take care of bit parameters too
                    try
                    {
                        this.DetParamValues[uniqueID].RawValue = val;
                        if (theParam.bitDestinationList != null)
                            foreach (ushort destBIT in theParam.bitDestinationList)
                            {
                                short ii = (short)destBIT;
                                // Every bit parameter that maps onto this host value is refreshed
                                // from the confirmed value, so the bit views stay in step with the
                                // full byte.
                                DetParamValues[ii].RawValue = (Convert.ToInt32(val) & Convert.ToInt32(Math.Pow(2, _detParamValues[ii].detParam.bitPosition))) > 0 ? 1 : 0;
                            }
                        if ((dvts != null) && (dvts.Length > 0))
                            foreach (BitValueTransaction bvt in dvts)
                            {
                                if (WriteParamSucceeded != null)
                                    WriteParamSucceeded.Invoke(this, bvt.theBitParameter.paramID);
                                if (ParamValueUpdate != null)
                                    ParamValueUpdate.Invoke(this, DetParamValues[bvt.theBitParameter.paramID]);
                            }
                        else
                        {
                            if (WriteParamSucceeded != null)
                                WriteParamSucceeded.Invoke(this, uniqueID);
                            if (ParamValueUpdate != null)
                                ParamValueUpdate.Invoke(this, DetParamValues[uniqueID]);
                        }
                    }
                    catch (KeyNotFoundException)
                    {
                        _eventLogger.Add(this, System.DateTime.Now.ToString("ss:fff ") + string.Format("DET_WRITE_PARAM_SUCCESS: unable to find param value with key/id {0}", uniqueID.ToString()));
                    }
                    break;
                #endregion write param success
                #region det writeparam failed
                case MessageType.DET_WRITEPARAM_FAILED:
                    try
                    {
                        dataptr = 4;
                        pageNr = msg[dataptr++];
                        paramNr = msg[dataptr++];
                        uniqueID = this.IniFile.GetUniqueID((byte)pageNr, (byte)paramNr);
                        // On failure, every transaction tied to this host ID or to this bit ID is
                        // removed and reported, so none waits for a reply that will never come.
                        dvts = FindAndClearFromBitTransactionListByOwnerID(uniqueID);
                        if((dvts != null) && (dvts.Length > 0))
                            foreach(BitValueTransaction dvt in dvts)
                            {
                                if (WriteParamFailed != null)
                                    WriteParamFailed.Invoke(this, dvt.theBitParameter.paramID, msg);
                            }
                        else if (this.WriteParamFailed != null)
                            this.WriteParamFailed.Invoke(this, uniqueID, msg);
                    }
                    catch (IndexOutOfRangeException)
                    {
                        // A message that is too short or null is still reported, using the invalid
                        // parameter ID, so callers waiting on a write always get an answer.
                        uniqueID = IniFile.InvalidParamID;
                        if (this.WriteParamFailed != null)
                            WriteParamFailed.Invoke(this, uniqueID, msg);
                    }
                    catch (NullReferenceException)
                    {
                        uniqueID = IniFile.InvalidParamID;
                        if (this.WriteParamFailed != null)
                            WriteParamFailed.Invoke(this, uniqueID, msg);
                    }
                    break;
                #endregion writeparam failed
                #region det raw data
                case MessageType.DET_RAWDATA:
                    if (msg == null)
                        break;
                    if (RawResponseMessage != null)
                        RawResponseMessage.Invoke(this, msg);
                    // since the BHEP protocol variable has not yet been parsed, we need to detect  the E5 response here
                    switch(msg[0])
                    {
                        case 0x68: //TLS or Welrano
                        case 0x10: //TLS
                        case 0xE5: //TLS or Welrano
                            break;
                        default:
                            return;
                    }

                    TLSDataDecoded tdd = null;
                    WelranoDataDecoded wdd = null;

                    if (this._bhCustomerID != (byte)Protocol.BHCustomer.Braroro1Welrano)
                        tdd = _tlsDecoder.DecodeTLSTrafficData(msg);
                    else
                    {
                        wdd = _welranoDecoder.DecodeWelranoTrafficData(msg);
                        tdd = WelranoDataDecoder.ConvertToTDD(wdd);
                        // The Welrano counter is added to the stored lifetime count to get a
                        // running total, since ProcessTLSData then replaces that count.
                        tdd.VehicleCounter = _lifetimeVehicleCounter + wdd.VehicleCounter;
                    }
                    // ProcessTLSData has to run before the events are raised, because it updates
                    // the lifetime counter and the status events and decides whether this is a new
                    // vehicle.
                    bool new_VehicleCounter = ProcessTLSData(tdd);

                    if (tdd.content == TLSDataDecoded.typeOfMessage.userData)
                    {
                        if (this.TLSUserDataArrived != null)
                            this.TLSUserDataArrived.Invoke(this, tdd.userData);
                    }
                    else if (new_VehicleCounter && (NewTLSData != null))
                        NewTLSData.Invoke(this, tdd);

                    break;
                #endregion det raw data
                case MessageType.DET_ONLINESTATUS_UPDATE:

                    // set the _offLineSince variable so that we can remain offline for 500mSec (Protocol.GracePeriod) in order
                    // to avoid QUALCOMM slow detachment
                    if (this._detOnline == DetectorOnlineStatus.Offline)
                        this._offlineSince = DateTime.Now;
                    if (this.OnlineStatusChanged != null)
                        OnlineStatusChanged.Invoke(this, this._detOnline);
                    break;
                case MessageType.DET_INIFILEDATA:
                    break;
                case MessageType.DET_NEWPAGEINFO:
                    break;
            }
        }

        private void Detector_WriteParamSucceeded(object sender, ushort paramID)
        {
            try
            {
                Detector dx = sender as Detector;
                DetParamValue dpv = dx.DetParamValues[paramID];
                Detector_ParamValueUpdate(sender, dpv);
            }
            catch (NullReferenceException)
            { return; }
            catch (KeyNotFoundException)
            { return; }

        }
        /// <summary>
        /// the writeparam request has been successful, write back the new address of a 
        /// detector to the Serial.Driver dictionary.
        /// </summary>
        /// <param name="sender">Detector sending out the result</param>
        /// <param name="dpv">the written DetParamValue </param>
        private void Detector_ParamValueUpdate(object sender, DetParamValue dpv)
        {
            // Any parameter whose name contains "adress" or "address" changes the ID this object
            // answers to. That keeps the message filter at the top of p_COMPortDataHasArrived in
            // step after the address is rewritten.
            if ((dpv.detParam.ToString().Contains("adress")) ||
                (dpv.detParam.ToString().Contains("address")))
                this._ID = Convert.ToByte(dpv.RawValue);
        }

        public byte DecodeParamValues(byte[] msg)
        {
            int dataptr = 0;
            int pageNr = 255;
            DetParamValuePage dpvp = null;

            // Only a reply to page request 0x54 addressed to this ID is decoded. For any other
            // message the page is left at 255, and the caller will not find that in the page
            // dictionary.
            if ((msg[0] == 0x5F) &&
                (msg[1] == this._ID) &&
                (msg[2] == 0x54))
            {
                dataptr = 4;
                pageNr = msg[dataptr++];
                try
                {
                    if (this._detParamValuePages.ContainsKey(pageNr))
                    {
                        dpvp = this._detParamValuePages[pageNr];
                        dpvp.Update(msg);
                    }
                }
                catch (ELRIVANException ex)
                {
                    ELRIVANException ex1 = new ELRIVANException("page Nr = " + pageNr + ", " + ex.Message);
                    ex1.param = pageNr;
                    throw ex1;
                }
            }
            return (byte)(pageNr & 0xFF);
        }

        /// <summary>
        /// SetRawParamAsync actually called by all other SetParam functions
        /// sets a raw parameter value (BIT parameters are Int32 with 0 or 1)
        /// </summary>
        /// <param name="paramID">Param To set (Detector specific ParamID)</param>
        /// <param name="value">new parameter value</param>
        public bool SetRawParamAsync(int UniqueID, object value)
        {
            bool res = false;
            bool within = false;
            bool within_restrictions = false;
            DetParam dp = null;
            dp = IniFile.GetParamByID((UInt16)UniqueID);

            try
            {
                // qualify values of boolean
                if ((dp.isBit) && (value.GetType().Name == typeof(Boolean).Name))
                {
                    if ((bool)value == true)
                        value = 1;
                    else if ((bool)value == false)
                        value = 0;
                }

                within = dp.RangeWithinLimits(value);
                if (within)
                {
                    within_restrictions = ValueWithinRestrictions(UniqueID, value);
                    if (within_restrictions)
                    {
                        UInt16 sendID = dp.paramID;
                        if (dp.isBit)
                        {
                            //getrawparam was called
                            sendID = dp.bitSourceID;
                            
                            //first thing to do ist update the "full" value
                            //if we do not have a source value yet, need to query this first
                            //
                            BitValueTransaction dvt = null;
                            DetParam bitParam = IniFile.GetParamByID(dp.bitSourceID);
                            byte bitSetOrClear = ((Convert.ToInt64(value) > 0) ? (byte)1 : (byte)0);
                            sendID = bitParam.paramID;
                            // Until the host value has been read once, its other bits are unknown.
                            // The write is queued as an initial-read transaction, the host's page
                            // is requested, and false is returned; the write is finished when the
                            // page arrives.
                            if (_detParamValues[bitParam.paramID]._notSet)
                            {
                               
                                dvt = new BitValueTransaction(dp, bitSetOrClear == 1?true:false, true);
                                AddToBitTransactionList(dvt);
                                GetParameterValuePage(bitParam.pageNr);
                                return false;
                            }
                            else
                            {
                                UInt32 hostValue = 0;
                                dvt = new BitValueTransaction(dp, bitSetOrClear == 1 ? true:false, false);
                                // If an earlier write to the same host is still waiting for its
                                // reply, its pending value is used as the base, so two quick bit
                                // writes do not cancel each other. Only in that case is no new
                                // transaction added to the list.
                                if(this.GetAndUpdateLatestHostValueIfAny(ref hostValue, dvt) == false)
                                {
                                    hostValue = Convert.ToUInt32(this.DetParamValues[sendID].RawValue);
                                    this.UpdateBitValueOwner(ref hostValue, dvt);
                                    this.AddToBitTransactionList(dvt, hostValue);
                                }
                                value = hostValue;
                            }
                        }
                        byte[] msg = this.ComposeSetParamMsg(sendID, value);

                        res = _port.SendAsync(this, msg);
                    }
                    else
                    {
                        if (ParamValueOutOfRange != null)
                            this.ParamValueOutOfRange.Invoke(this, new DetParamValueOutOfRange(dp, GetCommentForRestrictedValue(UniqueID)));
                    }
                }
                else
                {
                    // out of range for some reason
                    if (ParamValueOutOfRange != null)
                        this.ParamValueOutOfRange.Invoke(this, new DetParamValueOutOfRange(dp));
                }
            }
            catch (IndexOutOfRangeException)
            {
                this._eventLogger.Add(this,
                    System.DateTime.Now.ToString("ss:fff ") +
                    String.Format("unable to set parameter with ID {0} to value {1}", UniqueID.ToString(), value.ToString()));
            }
            catch (NullReferenceException)
            {
                this._eventLogger.Add(this,
                    System.DateTime.Now.ToString("ss:fff ") +
                    String.Format("uniqueID {0} not found in inifile with PDID {1}", UniqueID.ToString(), this.FWPDID.ToString()));
            }
            return res;
        }

        private bool GetAndUpdateLatestHostValueIfAny(ref UInt32 hostValue, BitValueTransaction newBVT)
        {
            bool gotOne = false;
            try
            {
                 _bitValueTransactionListMutex.WaitOne();
                // The list is searched from the newest entry back, so the most recent pending host
                // value is the one built upon.
                for (int i = _bitValueWriteParamTransactionList.Count - 1; i >= 0; i--)
                {
                    if((this._bitValueWriteParamTransactionList[i].theBitParameter.bitSourceID == newBVT.theBitParameter.bitSourceID) &&
                        (this._bitValueWriteParamTransactionList[i].hostValueCount > 0))
                    {
                        UInt32 tHV = this._bitValueWriteParamTransactionList[i].hostValue;
                        this.UpdateBitValueOwner(ref tHV, newBVT);
                        this._bitValueWriteParamTransactionList[i].hostValue = tHV;
                        hostValue = tHV;
                        gotOne = true;
                        break;
                    }
                }
            }
            finally
            {
                _bitValueTransactionListMutex.ReleaseMutex();
            }
            return gotOne;
        }
        private void AddToBitTransactionList(BitValueTransaction bvtp, uint hostValue)
        {
            try
            {
                this._bitValueTransactionListMutex.WaitOne();
                bvtp.hostValue = hostValue;
                _bitValueWriteParamTransactionList.Add(bvtp);
            }
            finally
            {
                this._bitValueTransactionListMutex.ReleaseMutex();
            }
        }
        private void AddToBitTransactionList(BitValueTransaction bvtp)
        {
            try
            {
                this._bitValueTransactionListMutex.WaitOne();
                _bitValueWriteParamTransactionList.Add(bvtp);
            }
            finally
            {
                this._bitValueTransactionListMutex.ReleaseMutex();
            }
        }

        private BitValueTransaction[] GetFirstAndClearFromBitTransactionListByOwnerID(ushort hostuniqueID)
        {
            List<BitValueTransaction> bvts = new List<BitValueTransaction>();
            try
            {
                this._bitValueTransactionListMutex.WaitOne();
                for (int i = 0; i < _bitValueWriteParamTransactionList.Count; i++)
                {
                    BitValueTransaction dvt = _bitValueWriteParamTransactionList[i];
                    if (dvt.theBitParameter.bitSourceID == hostuniqueID)
                    {
                        if (!dvt.InitialRead)
                        {
                            bvts.Add(dvt);
                            _bitValueWriteParamTransactionList.RemoveAt(i);
                            break;
                        }
                    }
                }
            }
            finally
            {
                this._bitValueTransactionListMutex.ReleaseMutex();
            }
            return bvts.ToArray();
        }

        private BitValueTransaction[] FindAndClearFromBitTransactionListByOwnerID(ushort uniqueID, bool delete = true)
        {
            List<BitValueTransaction> bvts = new List<BitValueTransaction>();
            try
            {
                this._bitValueTransactionListMutex.WaitOne();
                for (int i = _bitValueWriteParamTransactionList.Count - 1; i >= 0; i--)
                {
                    BitValueTransaction dvt = _bitValueWriteParamTransactionList[i];
                    // This matches a transaction either through its host ID or directly through
                    // its own bit ID; the bit-ID match applies only when the transaction is past
                    // its initial read.
                    if ((dvt.theBitParameter.bitSourceID == uniqueID) || ((dvt.theBitParameter.paramID == uniqueID) && !dvt.InitialRead))
                    {
                        bvts.Insert(0, dvt);
                        if (delete)
                            _bitValueWriteParamTransactionList.RemoveAt(i);
                    }
                }
            }
            finally
            {
                this._bitValueTransactionListMutex.ReleaseMutex();
            }
            return bvts.ToArray();
        }
        private BitValueTransaction[] FindAndMarkInBitTransactionListByOwnerID(ushort uniqueID)
        {
            List<BitValueTransaction> bvts = new List<BitValueTransaction>();
            try
            {
                this._bitValueTransactionListMutex.WaitOne();
                foreach(BitValueTransaction bvt in _bitValueWriteParamTransactionList)
                {
                    if (bvt.theBitParameter.bitSourceID == uniqueID)
                    {
                        if(bvt.InitialRead)
                        {
                            bvt.InitialRead = false;
                            bvts.Add(bvt);
                        }
                    }
                }
            }
            finally
            {
                this._bitValueTransactionListMutex.ReleaseMutex();
            }
            return bvts.ToArray();
        }

        private void DeleteFromBitTransactionList(BitValueTransaction dvtp )
        {
            try
            {
                this._bitValueTransactionListMutex.WaitOne();
                _bitValueWriteParamTransactionList.Remove(dvtp);
            }
            finally
            {
                this._bitValueTransactionListMutex.ReleaseMutex();
            }
        }

        private bool ValueWithinRestrictions(int UniqueID, object value)
        {
            bool within_restrictions = false;
            if (this._restrictionManager != null)
            {
                Int64 newValue = Convert.ToInt64(value);
                if (this.GetRestrictedIDs().Contains(UniqueID))
                {
                    Int64[] limits = GetLimitsOfRestrictedValue(UniqueID).ToArray();
                    // When a restriction list exists, limits[0] is the first minimum and limits[1]
                    // the first maximum found for this ID, and both ends are allowed. IDs without
                    // a restriction are always accepted.
                    within_restrictions = (newValue >= limits[0]) && (newValue <= limits[1]);
                }
                else
                    within_restrictions = true;
            }
            else
                within_restrictions = true;
            return within_restrictions;
        }

        private void UpdateBitValueOwner(ref UInt32 newValue, BitValueTransaction bvt)
        {
            if(bvt.BitValue)
                newValue = newValue | (uint)Math.Pow(2, bvt.theBitParameter.bitPosition);
            else
                newValue = newValue & ~((uint)Math.Pow(2, bvt.theBitParameter.bitPosition));
        }

        public void BackupDetectorData(string fullFilename)
        {
            // backup will be accomplished with a thread, spwan thread and return
            DetBackupRestore dbr = new DetBackupRestore(this);
            if (this.Camera != null)
                Camera.Pause();
            dbr.BackupRestoreComplete += new DetBackupRestore.OpeartionCompleteDelegate(dbr_BackupRestoreComplete);
            dbr.ProgressUpdateEvent += new DetBackupRestore.ProgressUpdateDelegate(dbr_ProgressUpdateEvent);
            dbr.StartBackup(fullFilename);
        }

        public void RestoreDetectorDataFromFile(string fullFilename, UserLevelManager ulm)
        {
            // restore will be accomplished with a thread, spwan thread and return;
            // for restoration, there are different notifications necessary.
            DetBackupRestore dbr = new DetBackupRestore(this);
            dbr.BackupRestoreComplete += new DetBackupRestore.OpeartionCompleteDelegate(dbr_BackupRestoreComplete);
            dbr.ProgressUpdateEvent += new DetBackupRestore.ProgressUpdateDelegate(dbr_ProgressUpdateEvent);
            dbr.Restore(fullFilename, ulm);
        }

        public void GetAllParamValues()
        {
            DetBackupRestore dbr = new DetBackupRestore(this);
            dbr.BackupRestoreComplete += new DetBackupRestore.OpeartionCompleteDelegate(dbr_BackupRestoreComplete);
            dbr.DetectorSettingsRetrieved += new DetBackupRestore.DetectorSettingsRetrievedDelegate(dbr_DetectorSettingsRetrieved);
            dbr.RetrieveAllParameterValues();
        }


        private void dbr_DetectorSettingsRetrieved(object sender, BackupData backupdata)
        {
            if (DetectorSettingsRetrieved != null)
                DetectorSettingsRetrieved.Invoke(this, backupdata);
        }
        private void dbr_ProgressUpdateEvent(object sender, int percentage)
        {
            if (ProgressUpdateEvent != null)
                ProgressUpdateEvent.Invoke(this, percentage);
        }

        private void dbr_BackupRestoreComplete(object sender, bool backup)
        {
            DetBackupRestore dbr = sender as DetBackupRestore;
            dbr.BackupRestoreComplete -= new DetBackupRestore.OpeartionCompleteDelegate(dbr_BackupRestoreComplete);
            dbr.ProgressUpdateEvent -= new DetBackupRestore.ProgressUpdateDelegate(dbr_ProgressUpdateEvent);
            dbr.DetectorSettingsRetrieved -= new DetBackupRestore.DetectorSettingsRetrievedDelegate(dbr_DetectorSettingsRetrieved);
            // A percentage of -1 tells listeners that the operation has ended.
            if (ProgressUpdateEvent != null)
                ProgressUpdateEvent.Invoke(this, -1);
            if (backup && (BackupComplete != null))
                BackupComplete.Invoke(this, true);
            if (!backup && (RestoreComplete != null))
                RestoreComplete.Invoke(this, true);

            if (Camera != null)
                Camera.Resume();
        }

        /// <summary>
        /// by param name will call up SetRawParamAsync with the Page Number and the param number
        /// calculated from the parameter structure. This function was added in 2015/10 for
        /// support of BS2, which doenst have fixed param numbers like SYSAZA2/SYSAZA3/V3 detectors.
        /// </summary>
        /// <param name="paramName"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        public bool SetParamAsync(string paramName, object value)
        {
            DetParam dp = null;
            bool result = false;

            // Nothing is sent, and false is returned, until the ini file is present and fully
            // loaded. After that, an unknown name throws.
            if((this.IniFile != null) && (this.IniFile.IniFileStatus == IniFile.Status.IsFull))
            { 
                // search for dp for desired paramname
                foreach (DetParam d in IniFile)
                    if (d.ToString() == paramName)
                    {
                        dp = d;
                        result = true;
                        break;
                    }

                if (dp != null)
                {
                    result = SetRawParamAsync(dp.paramID, value);
                }
                else
                {
                    throw new ELRIVANException("name '" + paramName + "' not found");
                }
            }
            return result;
        }


        /// <summary>
        /// Sets a formatted param with a string; convenience function
        /// </summary>
        /// <param name="ParamID"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        public bool SetFormattedParamAsync(int ParamID, string value)
        {
            try
            {
                // we cannot change bit parameters this way, since this function needs to know the general parameter value, not
                // the single bit value for a selected value.
                long longValue = DetParamValues[ParamID].StringToRaw(value);
                return SetRawParamAsync(ParamID, longValue);
            }
            catch (Exception ex)
            {
                this._eventLogger.Add(this,
                    System.DateTime.Now.ToString("ss:fff ") +
                    String.Format("Detector.SetFormattedParamAsync(): unable to set param ID {0} to value {1}, {2}", 
                    ParamID.ToString(), value.ToString(), ex.Message));
                return false;
            }
        }

        /// <summary>
        /// Call this to compose a byte array so that the detector missing parameter can be set to
        /// the new value; detector dependent
        /// </summary>
        /// <param name="paramID">ID of Parameter</param>
        /// <param name="value">value to set</param>
        /// <returns></returns>
        internal byte[] ComposeSetParamMsg(int UniqueID, object value)
        {
            byte[] bufVal;
            int len = 0;
            Type paramType = IniFile.GetParamType(UniqueID);
            if (paramType == typeof(byte))
            {
                bufVal = new byte[1];
                bufVal[0] = Convert.ToByte(value);
            }
            else if (paramType == typeof(char))
            {
                bufVal = new byte[1];
                bufVal[0] = Convert.ToByte(value);
            }
            else if (paramType == typeof(ushort))
            {
                bufVal = new byte[2];
                // Multi-byte values go out most significant byte first. Example: ushort 0x1234 is
                // sent as 0x12, 0x34.
                bufVal[0] = (byte)(Convert.ToUInt16(value) >> 8);
                bufVal[1] = (byte)(Convert.ToUInt16(value) & 0xFF);
            }
            else if (paramType == typeof(short))
            {
                bufVal = new byte[2];
                bufVal[0] = (byte)(Convert.ToInt16(value) >> 8);
                bufVal[1] = (byte)(Convert.ToInt16(value) & 0xFF);
            }
            else if (paramType == typeof(long))
            {
                // Despite the type name, long and ulong parameters are sent as 4 bytes, and the
                // value must fit in 32 bits or Convert throws.
                bufVal = new byte[4];
                bufVal[0] = (byte)(Convert.ToInt32(value) >> 24);
                bufVal[1] = (byte)((Convert.ToInt32(value) >> 16) & 0xFF);
                bufVal[2] = (byte)((Convert.ToInt32(value) >> 8) & 0xFF);
                bufVal[3] = (byte)(Convert.ToInt32(value) & 0xFF);
            }
            else if (paramType == typeof(ulong))
            {
                bufVal = new byte[4];
                bufVal[0] = (byte)(Convert.ToUInt32(value) >> 24);
                bufVal[1] = (byte)((Convert.ToUInt32(value) >> 16) & 0xFF);
                bufVal[2] = (byte)((Convert.ToUInt32(value) >> 8) & 0xFF);
                bufVal[3] = (byte)(Convert.ToUInt32(value) & 0xFF);
            }
            else if (paramType == typeof(byte[]))
            {
                byte[] tv = value as byte[];
                bufVal = new byte[tv.Length];
                System.Buffer.BlockCopy(tv, 0, bufVal, 0, tv.Length);
            }
            else
            {
                throw new ELRIVANException("Detector::SetParam, unknown type 'value' argument");
            }
            // Example: a ushort value gives 5 header bytes + 2 value bytes + 2 = 9 bytes in total.
            byte[] msg = new byte[5 + (Buffer.ByteLength(bufVal)) + 2]; // 5== header, 2 == checksum

            msg[len++] = 0x5F;
            msg[len++] = this._ID;
            msg[len++] = 0x65;
            // The length byte counts the page and param number plus the value bytes. AddChecksum
            // reads it to know how many bytes to sum.
            msg[len++] = (byte)(Buffer.ByteLength(bufVal) + 2);
            msg[len++] = IniFile.GetPageNumberByDetParamID(UniqueID);
            msg[len++] = IniFile.GetParaNumber(UniqueID);
            Buffer.BlockCopy(bufVal, 0, msg, len, Buffer.ByteLength(bufVal));
            len += Buffer.ByteLength(bufVal);
            msg[len] = AddChecksum(msg);
            return msg;
        }

        /// <summary>
        /// Send a message asynchronously; reply will be in event _port_DetCOMPortDataHasArrived
        /// </summary>
        /// <param name="msg"></param>
        public void SendRawMsgASync(byte[] msg)
        {
            _port.SendAsyncRaw(this, msg);
        }

        public DetParamValue GetValueByUniqueID(UInt16 uniqueID)
        {
            return GetValueByUniqueID(uniqueID, -1);
        }

        public DetParamValue GetValueByName(string name)
        {
            if (this.IniFile == null)
                return null;
            if (this.IniFile.IniFileStatus != IxviRen.IniFile.Status.IsFull)
                return null;
            foreach (DetParam dp in this.IniFile.AllParams)
            {
                if (String.Compare(dp.ToString(), name) == 0)
                    return GetValueByUniqueID(dp.paramID, 0);
            }
            return null;
        }


        /// <summary>
        /// Will get the latest value of the parameter from the detector online or current if still valid (maxAge --> mSec)
        /// </summary>
        /// <param name="uniqueID">Unique ID of the parameter</param>
        /// <param name="maxAge">maximum age of the param value IF != -1</param>
        /// <returns>DetParamValue object or null, exception if param ID not recongized</returns>
        public DetParamValue GetValueByUniqueID(UInt16 uniqueID, int maxAge)
        {
            if (this.IniFile == null)
                return null;

            DetParamValuePage dpvp;
            DetParamValue dpv_temp;
            UInt16 sourceID = this.IniFile.InvalidParamID;
            byte pageNr = 0;
            if (this.IniFile != null)
            {
                dpv_temp = null;
                UInt16 realID;
                DetParam bitParam;
                DetParam dp = this.IniFile.GetParamByID(uniqueID);
                if (dp == null)
                    throw new ELRIVANException("uniqueID " + uniqueID.ToString() + "not found in PDID " + this.IniFile.PDID);
                //if the desired parameter is a bit parameter, need to find the source ID 
                //and query the info from the DET first.
                if (dp.dataTypeIndex == 6)
                {
                    bitParam = dp;
                    realID = bitParam.bitSourceID;
                    sourceID = realID;
                    pageNr = this.IniFile.GetPageNumberByDetParamID(bitParam.bitSourceID);
                }
                else
                {
                    // not a bit parameter, we are entitled to the param value
                    pageNr = this.IniFile.GetPageNumberByDetParamID(uniqueID);
                }

                if (!this._detParamValuePages.ContainsKey(pageNr))
                {
                    dpvp = new DetParamValuePage(pageNr, this);
                    this._detParamValuePages.Add(pageNr, dpvp);
                }
                else
                    dpvp = this._detParamValuePages[pageNr];

                // check if we have an up to date response for the requested page
                if (dpvp.NeedsUpdate(maxAge))
                    GetParameterValuePage(pageNr);
                else
                {
                    dpv_temp = _detParamValues[uniqueID];
                    if (ParamValueUpdate != null)
                        ParamValueUpdate.Invoke(this, dpv_temp);
                }
            }
            else
                dpv_temp = null;
            return dpv_temp;
        }

        public DetectorOnlineStatus OnlineStatus { get { return _detOnline; } set { _detOnline = value; } }

        private DateTime _offlineSince;
        private bool _COMPortEventsSubscribed = false;
        private volatile DetectorOnlineStatus _detOnline = DetectorOnlineStatus.Offline;

        #region to string display functions
        public override string ToString()
        {
            return string.Format("{0}, (ID:{1})", _fwDetTypeStr, _ID);
        }


        public byte IDOfDetector { get { return _ID; } set { _ID = value; } }
        #endregion to string display functions

        private void InitializeComponent()
        {
            _bitFCB = false;
            _lifetimeVehicleCounter = 0;
            _timeouts = 0;
            _retries = 5;
            _tlsStatus = new TLSStatus();
            _lastRequestTimedOut = false;
            _scanemode = false;
            _paketLengthError = 0;
            _chkSumError = 0;
            _progress = 0;
            _laneWidth = 3.5;
            _lastPageNumberQueried = -1;
            _COMPortEventsSubscribed = false;

            _tlsStatusAccrued = new TLSStatusAccrued();
            _lastVehicle = null;
            WriteParamSucceeded += new WriteParamSucceededEventHandler(Detector_WriteParamSucceeded);
        }

        /// <summary>
        /// set the detector type to unknown; one consequence is that transaction queries don't send out
        /// the actual message when queried from UploadFirmware, CreateIniFile, ReadLogFile or OpenSerial/BaudRate commands
        /// </summary>
        internal void MakeUnknown()
        {
            _fwDetTypeStr = "<Unknown>";
            _isUnknown = true;
        }

        public bool isUnknown { get { return _isUnknown; } }

        private Vehicle _lastVehicle;
        public Vehicle LastVehicle { get { return this._lastVehicle; } }
        internal Vehicle LastVehicleSet 
        { 
            set {this._lastVehicle = value;} 
        }

        //TLS Protocol commands
        /// <summary>
        /// compose byte array with command "send IO Status byte"
        /// </summary>
        /// <returns>single byte message</returns>
        internal byte[] TLSGetDetStatus()
        {
            byte[] msg = new byte[5];
            int len = 0;
            msg[len++] = 0x10;
            msg[len++] = 0x49;
            msg[len++] = _ID;
            msg[len++] = AddChecksum(msg);
            msg[len] = 0x16;
            return msg;
        }

        internal byte[] TLSQueryTrafficData()
        {
            byte[] msg = new byte[5];
            int len = 0;
            msg[len++] = 0x10;
            // The control byte is built from its flags: FCB in bit 5 (0x20), 0x40 and 0x10, plus
            // function code 0x08. Example: FCB set gives 0x78. The FCB has to alternate between
            // requests; ToggleFCB does that.
            msg[len] = (_bitFCB) ? (byte)(1 << 5) : (byte)0x00;
            msg[len] += 0x08;
            msg[len] += 0x40;
            msg[len++] += 0x10;
            msg[len++] = _ID;
            msg[len++] = AddChecksum(msg);
            msg[len] = 0x16;
            return msg;
        }

        /// <summary>
        /// Sends a TLS packet with the have no traffic for n* 100ms message.
        /// </summary>
        /// <returns></returns>
        internal byte[] ComposeTickRequest()
        {
            byte[] msg = new byte[5];
            int len = 0;

            msg[len++] = 0x10;
            msg[len] = (_bitFCB) ? (byte)(1 << 5) : (byte)0x00;
            msg[len] += 0x04;
            msg[len] += 0x40;
            msg[len++] += 0x10;
            msg[len++] = _ID;
            msg[len++] = AddChecksum(msg);
            msg[len] = 0x16;
            return msg;
        }

        /// <summary>
        /// Sends a TLS frame with a request last full traffic data variable.
        /// But resets the traffic counter
        /// </summary>
        /// <returns></returns>
        internal byte[] WelranoQueryTrafficData()
        {
            byte[] data = { 0x22, 0x5C };
            return ComposeTLSLFRequest(0x0B, data);
        }

        /// <summary>
        /// compose arbitrary TLS link function HDLC message
        /// </summary>
        /// <param name="CBRequest"></param>
        /// <param name="data"></param>
        /// <returns></returns>
        internal byte[] ComposeTLSLFRequest(byte CBRequest, byte[] data)
        {
            byte[] msg = new byte[8 + data.Length];
            int len = 0;
            int chksum = 0;
            try
            {
                msg[len++] = 0x68;
                // The length is given twice, as the 0x68 frame requires. It counts the control
                // byte, the address and the data. The checksum is the low byte of the sum from the
                // control byte up to the end of the data.
                msg[len++] = (byte)(2 + data.Length);
                msg[len++] = (byte)(2 + data.Length);
                msg[len++] = 0x68;
                msg[len] = (byte)(CBRequest & 0x0F);
                msg[len] += (_bitFCB) ? (byte)(1 << 5) : (byte)0x00;
                msg[len] += 0x40;
                msg[len++] += 0x10;
                msg[len++] = _ID;
                Buffer.BlockCopy(data, 0, msg, len, data.Length);
                len += data.Length;
                for (int i = 4; i < len; i++)
                    chksum += msg[i];
                msg[len++] = (byte)(chksum & 0xFF);
                msg[len] = 0x16;
            }
            catch (IndexOutOfRangeException)
            {
                msg = null;
            }
            return msg;
        }

        public void UploadFirmware(string Filename)
        {
            this._port.QueueTask(TaskType.TASK_UPLOADFIRMWARE, this, Filename);
            this._port.FirmwareUploadDone += new COMPort.FirmwareUploadDoneEventHandler(_port_FirmwareUploadDone);
        }

        void _port_FirmwareUploadDone(object sender, FirmwareUploadEvent result)
        {
            this._port.FirmwareUploadDone -= new COMPort.FirmwareUploadDoneEventHandler(_port_FirmwareUploadDone);
            if (FirmwareUploadDone != null)
                FirmwareUploadDone.Invoke(this, result);
        }

        internal byte[] ComposeGetPageInfoMsg(int x)
        {
            byte[] msg = new byte[6];
            int len = 0;
            msg[len++] = 0x5F;
            msg[len++] = _ID;
            msg[len++] = 0x32;
            msg[len++] = 1;
            msg[len++] = (byte)(x & 0xFF);
            msg[len++] = AddChecksum(msg);
            return msg;
        }

        internal byte[] ComposeGetPageMsg(int x)
        {
            byte[] msg = new byte[6];
            int len = 0;
            msg[len++] = 0x5F;
            msg[len++] = _ID;
            msg[len++] = 0x54;
            msg[len++] = 1;
            msg[len++] = Convert.ToByte(x);
            msg[len++] = AddChecksum(msg);
            return msg;
        }

        internal byte[] GetParamInfo(int page, int parnum)
        {
            byte[] msg = new byte[7];
            int len = 0;
            msg[len++] = 0x5F;
            msg[len++] = _ID;
            msg[len++] = 0x43;
            msg[len++] = 2;
            msg[len++] = Convert.ToByte(page);
            msg[len++] = Convert.ToByte(parnum);
            msg[len++] = AddChecksum(msg);
            return msg;
        }

        internal byte[] TLSResetCommunication()
        {
            byte[] msg = new byte[5];
            int len = 0;

            msg[len++] = 0x10;
            msg[len++] = 0x40;
            msg[len++] = _ID;
            msg[len++] = AddChecksum(msg);
            msg[len] = 0x16;
            return msg;
        }

        internal byte[] ComposeTLSPing()
        {
            byte[] msg = new byte[6];
            int len = 0;
            msg[len++] = 0xFF;
            msg[len++] = _ID;
            msg[len++] = 0xAC;
            msg[len++] = 0; //data length == 0

            msg[len] = AddChecksum(msg);
            return msg;
        }

        /// <summary>
        /// Call instruction on detector, usually called form DetController 
        /// </summary>
        /// <param name="instruction"></param>
        /// <returns></returns>
        public byte[] RunInstruction(Protocol.instructions instruction, byte[] param)
        {
            // single charack echoing
            byte[] msg = new byte[6 + ((param == null)?0:param.Length)]; // detSrc, detDest, detCommand, 1 byte, running instruction, (param)
            int dataptr = 0;
            msg[dataptr++] = 0x5F;
            msg[dataptr++] = _ID;
            msg[dataptr++] = 0x76;
            msg[dataptr++] = 1;
            msg[dataptr++] = (byte)instruction;
            if (param != null)
                foreach (byte b in param)
                    msg[dataptr++] = b;
            // The length byte is rewritten once the parameter bytes are known, so that AddChecksum
            // sums the instruction and all of its parameters.
            msg[3] = (byte)(1 + ((param == null) ? 0 : param.Length));
            msg[dataptr++] = AddChecksum(msg);
            return msg;
        }

        internal byte[] ComposeKillApplicationMsg()
        {
            byte[] msg = new byte[5];
            int i = 0;
            msg[i++] = 0x5F;
            msg[i++] = _ID;
            msg[i++] = 0xC9;
            msg[i++] = 0;
            msg[i] = AddChecksum(msg);
            return msg;
        }

        internal byte[] ComposeEraseApplicationMsg(byte cmd)
        {
            byte[] msg = new byte[6];
            int i = 0;
            msg[i++] = 0x5F;
            msg[i++] = _ID;
            msg[i++] = 0xC3;
            msg[i++] = 1;
            msg[i++] = cmd;
            msg[i] = AddChecksum(msg);
            return msg;
        }

        internal byte[] ComposeReleaseApplicationMsg()
        {
            byte[] msg = new byte[5];
            int i = 0;
            msg[i++] = 0x5F;
            msg[i++] = _ID;
            msg[i++] = 0xC6;
            msg[i++] = 0;
            AddChecksum(msg);
            return msg;
        }

        internal byte[] ComposeLaunchApplicationMsg()
        {
            byte[] msg = new byte[5];
            int i = 0;
            msg[i++] = 0x5F;
            msg[i++] = _ID;
            msg[i++] = 0xC7;
            msg[i++] = 0;
            AddChecksum(msg);
            return msg;
        }

        internal byte[] ComposeGetBHInfoMsg()
        {
            byte[] msg = new byte[5];
            int i = 0;
            msg[i++] = 0x5F;
            msg[i++] = _ID;
            msg[i++] = 0x21;
            msg[i++] = 0;
            AddChecksum(msg);
            return msg;
        }

        internal byte[] ComposeWriteSegmentMsg(byte[] data)
        {
            byte[] msg = new byte[data.Length+5];
            int i = 0;
            msg[i++] = 0x5F;
            msg[i++] = _ID;
            msg[i++] = 0xC4;
            msg[i++] = (byte)data.Length;
            Buffer.BlockCopy(data, 0, msg, i, data.Length);
            i += data.Length;
            AddChecksum(msg);
            return msg;
        }

        internal byte[] ComposeTLSLFRequest(byte CBRequest, byte data)
        {
            byte[] ba = new byte[1];
            ba[0] = data;
            return ComposeTLSLFRequest(CBRequest, ba);
        }

        internal static byte[] ComposeSYSAZA1SyncMessage()
        {
            byte[] msg = { 0x68, 0x04, 0x04, 0x68, 0x43, 0xFF, 0x0F, 0x03, 0x54, 0x16 };
            return msg;
        }

        /// <summary>
        /// Sends a broadcast message to all SYSAZA1-PIR detectors to reset their sync cycle time
        /// </summary>
        public void SendSYSAZA1SyncMessage()
        {
            if (this.BHFamily == (int)Protocol.BHFamily.SYSAZA1_PIR)
            {
                byte[] msg = ComposeSYSAZA1SyncMessage();
                _port.QueueTask(TaskType.TASK_SENDBROADCASTMSGRAW, null, msg);
            }
            else
                throw new ELRIVANException("This detector does not support his broadcast message type, only for SYSAZA1-PIR detectors");
        }


        /// <summary>
        /// Sends a Sync Timer reset broadcast for SYSAZA3 and V3 detectors
        /// DO NOT USE THIS BROADCAST wenn SYSAZA2-PIR or SYSAZA2-MAG detectors along for the ride!
        /// </summary>
        public void SendSYSAZA3SyncTimerResetMessage()
        {
            if ((BHFamily == (int)Protocol.BHFamily.SYSAZA3X_Overhead) || (BHFamily == (int)Protocol.BHFamily.SYSAZA3X_SideMount))
            {
                byte[] msg = ComposeSYSAZA1SyncMessage();
                _port.QueueTask(TaskType.TASK_SENDBROADCASTMSGRAW, null, msg);
            }
            else
                throw new ELRIVANException("this detector does not support this broadcast message type");
        }

        /// <summary>
        /// call with complete message, will return expected message length for SYSAZA3/V3 message
        /// </summary>
        /// <param name="buffer">message (complete)</param>
        /// <returns>expected message length</returns>
        internal static int GetMessageLength(byte[] buffer)
        {
            int totMsgLen = 0;
            try
            {
                switch (buffer[0])
                {
                    case 0xE5:
                        totMsgLen = 1;
                        break;
                    case 0x10:
                        totMsgLen = 5;
                        break;
                    case 0x68:
                        // For 0x68 frames, byte 1 holds the data length. Four start and length
                        // bytes plus the checksum and 0x16 add 6. Example: a length of 4 means 10
                        // bytes.
                        totMsgLen = buffer[1] + 6;
                        break;
                    case 0xFF:
                        totMsgLen = buffer[3] + 5;
                        break;
                    case 0x5F:
                        // For 0x5F and 0xFF frames, byte 3 is the payload length. Four header
                        // bytes plus one checksum byte add 5.
                        totMsgLen = buffer[3] + 5;
                        break;
                    default:
                        return 0;
                }
                return totMsgLen;
            }
            catch (IndexOutOfRangeException)
            {
                return 0;
            }
        }

        /// <summary>
        /// Oonly to be used by Detector object, otherwise output along the way to the port
        /// will get .. well it wont be valid because it will miss the checksum byte.
        /// 
        /// benefit: avoids client-side checksum calculation
        /// </summary>
        /// <param name="msg">buffer to valid message</param>
        /// <returns>calculated checksum</returns>
        public byte AddChecksum(byte[] buffer)
        {

            byte dataOffs = 0;
            int nBytesToSum = 0;
            byte cs = 0;
            int i = 0;

            // The checksum is the 8-bit sum of nBytesToSum bytes starting at dataOffs, written
            // into the byte right after them. The 0x5F frames skip the leading 0x5F; 0xFF frames
            // include it.
            switch (buffer[0]) //just to simplify checksum calculation
            {
                case 0x10:
                    dataOffs = 1;
                    nBytesToSum = 3;
                    break;
                case 0x5F:
                    dataOffs = 1;
                    nBytesToSum = buffer[3] + 3;
                    break;
                case 0xFF:
                    dataOffs = 0;
                    nBytesToSum = buffer[3] + 4;
                    break;
                case 0x68:
                    dataOffs = 4;
                    nBytesToSum = buffer[1];
                    break;
                default:
                    switch (buffer[2])
                    {
                        case 0xAB:
                        case 0xB1:
                            dataOffs = 2; //argh sysaza2-pir; evemlgt.inf masked via. FCnt --> final position info is in byte 2
                            nBytesToSum = buffer[3] + 2;
                            break;
                        case 0x21:          
                        case 0x32:                  
                        case 0x43:                  
                        case 0x54:                   
                        case 0xC3:           
                        case 0xC4:            
                        case 0xC6:            
                        case 0xC7:                
                        case 0xC9:              
                            dataOffs = 1;
                            nBytesToSum = buffer[3] + 3;
                            break;

                        case 0xAC:
                            dataOffs = 0;
                            nBytesToSum = buffer[3] + 4;
                            break;
                        default:
                            throw new ELRIVANException("unknown command for Checksum Generation");
                    }
                    break;
            }

            // The loop stops at the end of the buffer. If the buffer is too short for the length
            // it declares, the last index is out of range and the write throws.
            for (i = 0, cs = 0; (i < nBytesToSum) && ((i + dataOffs) < buffer.Length); i++)
                cs += buffer[i + dataOffs];
            buffer[i + dataOffs] = cs;
            return cs;
        }

        /// <summary>
        /// Generate a new, unique filename to store logfiles etc. in the form of
        /// preampleYYMMDD_<detector address>_LFN.txt , where LFN = logfile number
        /// </summary>
        /// <param name="preamble">preample: defaults are UpLftFile, InifileExtract, configfile, etc.</param>
        /// <param name="path">path where file is to be stored</param>
        /// <returns></returns>
        public string CreateUniqueFilename(string preamble, string path)
        {
            return CreateUniqueFilename(preamble, path, "txt");
        }

        /// <summary>
        /// Generate a new, unique filename to store logfiles etc. in the form of
        /// preampleYYMMDD_<detector address>_LFN.extension , where LFN = logfile number
        /// </summary>
        /// <param name="preamble">preample: defaults are UpLftFile, InifileExtract, configfile, etc.</param>
        /// <param name="path">path where file is to be stored</param>
        /// <param name="extension">file extension (different extension than .txt might be desired for backups)</param>
        /// <returns></returns>
        public string CreateUniqueFilename(string preamble, string path, string extension)
        {
            int LFN = 0;
            FileInfo fi;
            DirectoryInfo di = new DirectoryInfo(path);
            if (!di.Exists)
                throw new ELRIVANException("invalid directory - does not exist");
            DateTime now = DateTime.Now;
            do
            {
                string logfileName = now.ToString("yyMMdd");
                fi = new FileInfo( path + 
                    @"\" +
                    preamble +
                    logfileName + "_" +
                    _ID.ToString("D3") + "_" +
                    LFN.ToString("D3") + "." + extension);
                LFN++;
            } while (fi.Exists);
            return fi.ToString();
        }
        public enum IncomingMsgResult
        {
            noResult,       // no data at all
            complete,       // not detector specific  (i.e. "parameter value items page count" message)
            BHInfoOnly,     // requires more read ops
            incomplete,     // something between bootheader and detector specific, message not complete
            chksumError,    // invalid checksum, inclompete message
            resetComm,        // send reset command to detector
        }

        public enum MSMode
        {
            master,
            slave,
        }

        internal IncomingMsgResult DecodeBHInfo(byte[] msg)
        {

            IncomingMsgResult res = IncomingMsgResult.BHInfoOnly;
            Byte cust, len, fs;
            int ptr = 4;
            int i = 0;
            bool sysaza1 = false;


            if (msg == null)
            {
                _paketLengthError++;
                return IncomingMsgResult.noResult;
            }
            try
            {
                _fwDetTypeStr = "N/A";
                _fwVersion = 0;
                _fwRevision = 0;
                _fwPDID = 0;
                _minDetSoftVersion = 0;
                _fwMaxPage = 0;
                _fwSiteName = "N/A";

                _bhVersion = msg[ptr++];
                _bhNoise = msg[ptr++];
                // Multi-byte boot-header fields are big-endian. _bhSNRaw reads four bytes starting
                // at the family byte without moving ptr, so those bytes are read again below as
                // separate fields.
                _bhHWID = Convert.ToUInt16((msg[ptr++] * 256) + msg[ptr++]);
                _bhSNRaw = (UInt32)((msg[ptr] * 0x1000000) + (msg[ptr + 1] * 0x10000) + (msg[ptr + 2] * 0x100) + msg[ptr + 3]);
                _bhFamily = msg[ptr++];
				cust = this._bhFamily;
                // Boot headers before version 2 are treated as family 0. The family byte that was
                // read is kept in cust and restored only when the frame also carries firmware
                // info.
                if (_bhVersion < 2)
                {
                    _bhFamily = 0; //SYSAZA2-PIR
                    sysaza1 = true;
                }

                // One 16-bit field holds the week in its upper 6 bits and a 10-bit index below.
                // Example: 0x52, 0x07 gives week 20 and index 0x207 = 519.
                _bhMfgWeek = (byte)(msg[ptr] >> 2);
                _bhUniqueMfgIndex = (ushort)(((msg[ptr++] & 3) * 256) + msg[ptr++]);
                _bhMfgYear = msg[ptr++];
                _bhDetType = msg[ptr++];
                
                if(this.classList.Length > this._bhDetType)
                    this._numClasses = this.classList[this._bhDetType];
                else
                    this._numClasses = 255;
               
               
                _bhCustomerID = msg[ptr++];
                // msg[3] is the payload length. If it reaches past the customer ID, the firmware
                // part follows.
                if (msg[3] > ptr) //bootinfo frame incldudes main frame informations - this bag does not (We lowered our standards)
                {
                    _fwDetTypeStr = string.Empty;
                    len = msg[ptr++];
                    for (i = ptr; i < ptr + len; i++)
                        _fwDetTypeStr	+= Convert.ToChar(msg[i]);
                    ptr += len;
                    _fwVersion = Convert.ToUInt16((msg[ptr++] * 256) + msg[ptr++]);
                    _fwRevision = msg[ptr++];
                    _fwPDID = Convert.ToUInt16((msg[ptr++] * 256) + msg[ptr++]);
                    _bhFamily = cust;
                    // The ini file must exist, and be full, before the per-parameter value
                    // structures are built.
                    if (!_port.IniFileManager.IniFileExistsFor(_fwPDID, _bhFamily))
                        _port.IniFileManager.MakeNewIniFile(_fwPDID, _bhFamily);
                    if (this.IniFile.IniFileStatus == IxviRen.IniFile.Status.IsFull)
                        this.IniFile.InstantiateParamValueStructures(this);
                    _minDetSoftVersion = msg[ptr++];

                    _fwMaxPage = msg[ptr++];
                    // The commissioned byte is present only from DetSoft version 2 onward, or in
                    // the one firmware 110.99 on family 0. Reading it in any other case would
                    // shift every field after it.
                    if (_minDetSoftVersion >= 2 || (_fwVersion == 110 && _fwRevision == 99 && _bhFamily==(int)Protocol.BHFamily.SYSAZA3X_Overhead))
                        _commissioned = msg[ptr++];

                    _fwSiteName = string.Empty;
                    len = msg[ptr++];
                    for (i = ptr; i < ptr + len; i++)
                        _fwSiteName	+= Convert.ToChar(msg[i]);
                    ptr += len;

                    // create a camera if this is camera (firmware) present at the detector
                    if ((this._bhFamily == (int)Protocol.BHFamily.SYSAZA4X_Overhead) ||
                        (this._bhFamily == (int)Protocol.BHFamily.SYSAZA4X_SideMount))
                    {
                        if (this._camera == null) 
                            _camera = new Camera(this);
                    }
                    // create a sysaza1 voltage status if this is a MXH detector
                    if (this._bhFamily == (int)Protocol.BHFamily.SYSAZA1_PIR)
                    {
                        if (_sysaza1VoltageStatus == null)
                        {
                            try
                            {
                                _sysaza1VoltageStatus = new SYSAZA1VoltageStatus(this);
                            }
                            catch (Exception ex)
                            {
                                this.Port.EventLog.Add(this, ex.Message);
                            }
                        }
                    }

                    // The frame is complete when only the checksum byte is left after the site
                    // name.
                    if (msg.Length - 1 == ptr)
                        res = IncomingMsgResult.complete;
                    else
                        res = IncomingMsgResult.incomplete;
                }
                else if (sysaza1) //need to handle SYSAZA2-PIR with primary custID only
                {
                    _bhSNRaw = 0;
                    _bhMfgWeek = 0;
                    _bhUniqueMfgIndex = 0;
                    _bhMfgYear = 0;
                }
            }
            catch (IndexOutOfRangeException)
            {
                _fwSiteName = "N/A";
                if (_fwDetTypeStr == string.Empty)
                    _fwDetTypeStr = "N/A";

                _paketLengthError++;
                return IncomingMsgResult.incomplete;
            }
            return res;
        }

        public void UpdateBHInfo(Detector det)
        {
            if ((this._ID == det.IDOfDetector) && (this._port.Path == det.Port.Path))
            {
                this._bhVersion = det.BHVersion;
                this._bhNoise = det.BHNoise;
                this._bhHWID = det.BHHWID;
                this._bhSNRaw = det.BHDeviceSN;
                this._bhFamily = det.BHFamily;
                this._bhDetType = det.BHDetType;
                this._numClasses = det.NumClasses;
                this._bhCustomerID = det.BHCustomerID;
                this._fwDetTypeStr = det.FWDetectorTypeStr;
                this._fwVersion = det.FWVersion;
                this._fwRevision = det.FWRevision;
                this._fwPDID = det.FWPDID;
                this._minDetSoftVersion = det.MinDetSoftVersion;
                this._fwMaxPage = det.FWNumOfPages;
                this._commissioned = det.Commissioned;
                this._fwSiteName = det.FWSiteName;
                if (det.Camera != null)
                    det.Camera.Dispose();
            }
        }

        public bool AddCustomDetector(string name)
        {
            this._bhVersion = 0;
            this._bhNoise = 0;
            this._bhHWID = 0;
            this._bhSNRaw = 0;
            this._bhMfgWeek = 0;
            this._bhUniqueMfgIndex = 0;
            this._bhDetType = 0xFF;
            this._numClasses = 1;
            this._bhCustomerID = 0;
            if ((name == null) || (name == string.Empty))
                name = "Custom";
            try
            {
                // Names are cut to 15 characters. Shorter names throw inside Substring and are
                // kept unchanged.
                this._fwDetTypeStr = name.Substring(0, 15);
            }
            catch (Exception)
            {
                this._fwDetTypeStr = name;
            }
            this._fwVersion = 000;
            this._fwRevision = 00;
            this._fwPDID = 0xFFFF;

            if (!this._port.IniFileManager.IniFileExistsFor(this._fwPDID))
                this._port.IniFileManager.MakeNewIniFile(this._fwPDID);
            this.IniFile.UpdateStatus(IxviRen.IniFile.Status.InifileNA);

            this._minDetSoftVersion = 4;
            this._fwMaxPage = 00;
            this._fwSiteName = "site";

            return true;
        }

        internal void DecodeTLSConfig(byte[] msg)
        {
            int i = 0;
            if (msg == null)
                return;
            if (this._ID != msg[1])
                throw new ELRIVANException("unsolicited message from detector");
            for (i = 4; (i < 17) && (i < msg.Length); i++)
                this._fwDetTypeStr += Convert.ToChar(msg[i]);
            // Version digits are read as ASCII at offsets 9, 11 and 12. Example: "1", "0", "5"
            // gives 105.
            this._fwVersion = Convert.ToUInt16((((msg[9] - 48) * 100) + ((msg[11] - 48) * 10) + (msg[12] - 48)));
        }

        public void ResetTimoutStats()
        {
            _timeouts = 0;
            _retries = 5;
            _lastRequestTimedOut = false;
        }


        /// <summary>
        /// Process new TLS Data and return true if a new vehicle counter has been received
        /// as in the Welrano protocol is doesnt incremet like the TLS protocol seems to.
        /// If new Vehicle = true then Detector.LastVehicle has the most recent vehicle read
        /// from detector. For Welrano, it is simulated using TLD and TCD
        /// </summary>
        /// <param name="tcd"></param>
        /// <returns></returns>
        public bool ProcessTLSData(TLSDataDecoded tdd)
        {
            bool bNewVC = true;
            switch (tdd.content)
            {
                    // statusbyteOnly is being sent in response to queryIOStatusByte
                case TLSDataDecoded.typeOfMessage.statusByteOnly:
                    _tlsStatusAccrued.UpdateUsing(tdd.TLSStatusByte);
                    HandleNewStatus(tdd.TLSStatusByte);
                    break;
                case TLSDataDecoded.typeOfMessage.trafficData:
                    //if we receive the same traffic data package, then dont upddate the
                    //Detecotr objectwith the data.
                    //check and see if we have a vehicle counter != 0 then compare; for ALL but
                    // BSx' we need to compare to avoid that vehicles get displayed twice in the
                    // system.
                    if ((this._lifetimeVehicleCounter == tdd.VehicleCounter) && (_bhDetType != 255) && (_bhCustomerID != (byte)Protocol.BHCustomer.Braroro1Welrano) && (_bhCustomerID != 16))
                        bNewVC = false;
                    this._lifetimeVehicleCounter = tdd.VehicleCounter;
                    _tlsStatusAccrued.UpdateUsing(tdd.TLSStatusByte);
                    HandleNewStatus(tdd.TLSStatusByte);
                    break;
                case TLSDataDecoded.typeOfMessage.empty:
                    break;
                case TLSDataDecoded.typeOfMessage.E5:
                    break;
            }
            return bNewVC;
        }

        internal void HandleNewStatus(TLSStatus newStatus)
        {
            TLSStatus trigger = new TLSStatus();
            // XOR with the previous status byte leaves exactly the bits that changed. Each changed
            // bit raises its own event with the new state, in bit order 0 to 7.
            trigger.AsByteValue = (byte)(_tlsStatus.AsByteValue ^ newStatus.AsByteValue);
            _tlsStatus = newStatus;
            // find which bit (value changed)
            for (int i = 0; i < 8; i++)
            {
                if ((Convert.ToInt32(Math.Pow(2, i)) & trigger.AsByteValue) != 0)
                {
                    switch (i)
                    {
                        case 0:
                            if (this.RadarFaultStatusChanged != null)
                                this.RadarFaultStatusChanged.Invoke(this, newStatus.RadarNotification);
                            break;
                        case 1:
                            if (this.IR1FaultStatusChanged != null)
                                this.IR1FaultStatusChanged.Invoke(this, newStatus.IR1Notification);
                            break;
                        case 2:
                            if (this.IR2FaultStatusChanged != null)
                                this.IR2FaultStatusChanged.Invoke(this, newStatus.IR2Notification);
                            break;
                        case 3:
                            if (this.USFaultStatusChanged != null)
                                this.USFaultStatusChanged.Invoke(this, newStatus.UtrasonicNotification);
                            break;
                        case 4:
                            if (this.WrongWayDriverStatusChanged != null)
                                this.WrongWayDriverStatusChanged.Invoke(this, newStatus.WrongWayDriver);
                            break;
                        case 5:
                            if (this.QueueStatusChanged != null)
                                this.QueueStatusChanged.Invoke(this, newStatus.Queue);
                            break;
                        case 6:
                            if (SyncFaultStatusChanged != null)
                                SyncFaultStatusChanged.Invoke(this, newStatus.SyncFault);
                            break;
                        case 7:
                            if (this.HardwareFaultStatusChanged != null)
                                this.HardwareFaultStatusChanged.Invoke(this, newStatus.HWFault);
                            break;
                    }
                }
            }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return _detParamValues.Values.GetEnumerator();
        }

        public byte[] GetDOItCode()
        {
            return this.GetDoItCodeI();
        }

        private byte[] GetDoItCodeI()
        {
            byte[] ba, seed, hostELRIVAN;
            seed = new byte[8];
            int cnt = 0;
            seed[cnt++] = 0x00;
            seed[cnt++] = 0x00;
            seed[cnt++] = 0x00;
            seed[cnt++] = 0x00;
            seed[cnt++] = 0x00;
            seed[cnt++] = 0x00;
            seed[cnt++] = 0x00;
            seed[cnt++] = 0x00;

            // The seed is the 8-byte zero block XORed with the letters of "doit" and then with the
            // big-endian raw serial. Only the first 4 bytes change; the last 4 stay zero.
            for (int i = 0; i < 4; i++)
                seed[i] ^= (byte)"doit"[i];

            cnt = 0;
            seed[cnt++] ^= (byte)((_bhSNRaw >> 24) & 0xFF);
            seed[cnt++] ^= (byte)((_bhSNRaw >> 16) & 0xFF);
            seed[cnt++] ^= (byte)((_bhSNRaw >> 8) & 0xFF);
            seed[cnt++] ^= (byte)((_bhSNRaw >> 0) & 0xFF);

            ba = new byte[seed.Length + 5 + 1];

            byte[] hostELRIVAN2 = {0x5F, _ID, 0x76, (byte)(seed.Length+1), 2 };
            Buffer.BlockCopy(hostELRIVAN2, 0, ba, 0, 5);
            Buffer.BlockCopy(seed, 0, ba, 5, seed.Length);
            this.AddChecksum(ba);
            return ba;
        }

        internal void ReadParameterDescriptorData()
        {
            _port.QueueTask(TaskType.TASK_READINIFILE, this, (byte[])null);
        }



        public void CommittSiteName()
        {
            int[] param = { 228, 229, 230, 231, 232, 233, 234, 235, 236, 237 };
            // Each character of the site name goes to its own parameter, 228 to 237, and then the
            // length goes to 227. A name longer than 10 characters overruns this table; the
            // FWSiteName setter cuts names to 10.
            for (int i = 0; i < this._fwSiteName.Length; i++)
                this.SetFormattedParamAsync(param[i], this._fwSiteName[i].ToString());
            this.SetFormattedParamAsync(227, this._fwSiteName.Length.ToString());
        }


        public void SetCommissionedBit(bool value)
        {
            // Only bit 0 of the commissioned byte is changed; the other bits keep their last read
            // value.
            Int32 newValue = value ? this._commissioned | (1 << 0) : _commissioned & ~(1 << 0);
            this.SetRawParamAsync(420, (byte)(newValue & 0xFF));
        }

        private IxviRen.RestrictionsMgr _restrictionManager;
        public bool LoadRestrictions()
        {
            this._restrictionManager = IxviRen.RestrictionsMgr.GetRestrictionManager(this);
            return (this._restrictionManager != null);
        }

        public System.Collections.Generic.List<int> GetRestrictedIDs()
        {
            if (this._restrictionManager == null) return null;

            System.Collections.Generic.List<int> res = new System.Collections.Generic.List<int>();

            foreach (Restriction r in this._restrictionManager.ListOfRestrictions)
            {
                res.Add(r.UniqueID);
            }
                
            return res;
        }

        public System.Collections.Generic.List<Int64> GetLimitsOfRestrictedValue(int uniqueID)
        {
            if (this._restrictionManager == null) return null;

            System.Collections.Generic.List<Int64> res = new System.Collections.Generic.List<Int64> ();
            foreach (Restriction r in this._restrictionManager.ListOfRestrictions)
            {
                if (r.UniqueID == uniqueID)
                {
                    res.Add(r.MinValueRaw);
                    res.Add(r.MaxValueRaw);
                }
            }

            if (res.Count > 0)
                return res;
            else
                return null;
        }

        private string GetCommentForRestrictedValue(int uniqueID)
        {
            if (this._restrictionManager == null) return null;

            foreach (Restriction r in this._restrictionManager.ListOfRestrictions)
            {
                if (r.UniqueID == uniqueID)
                {
                    return r.Description;
                }
            }
            return null;
        }
    }
}
