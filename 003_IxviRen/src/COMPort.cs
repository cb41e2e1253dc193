/*
 * Wraps one serial port, local or reached through a tunnel, and runs every request to the
 * detectors on it as a queued task. Callers enqueue tasks under a mutex. A BackgroundWorker loop
 * dequeues them one at a time, hands each to its handler, and the handler sends through the
 * transport layer and reports results through events. Open must succeed before tasks are queued,
 * because it creates the detector list, transaction ID manager, INI file manager, task queue and
 * worker, and subscribes to the transport layer's events. Each outgoing request carries a
 * transaction ID that maps back to its detector, so transport callbacks can update that detector's
 * counters and online status. The handlers share _incomingMsg and _someResponse as scratch state
 * between sending and decoding, which relies on the single worker running one task at a time.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Threading;
using System.Collections.Generic;
using System.IO;                     //for file access
using System.IO.Ports;
using System.Globalization;
using System.Windows.Forms;
using IxviRen.Properties;
using LorbeTec;
using Management = System.Management;

namespace IxviRen
{
    /// <summary>
    /// Enumerating a COMPort yields the detectors in its current detector list. That list is
    /// created by Open and set to null when a non-empty list is torn down after the transport
    /// reports Closed, so enumeration only works while the port is open.
    /// </summary>
    public class COMPort : IEnumerable
    {
        private SelbeFenLib      _dsl;
        //transient variables
        private byte[]          _incomingMsg;
        private bool            _removed;
        private string          _portName;
        private BackgroundWorker _workerthread;
        /// <summary>
        /// Guards _taskQueue2 between callers on other threads and the worker. Every access pairs
        /// WaitOne with ReleaseMutex on the same thread, as a Mutex requires, because only the
        /// thread that acquired it may release it.
        /// </summary>
        private Mutex           _taskQueueMutex;
        /// <summary>
        /// Maps the transaction ID attached to each outgoing message back to its Detector. Handlers
        /// take an ID with NewID before sending and Release it afterwards, and the transport
        /// callbacks look IDs up with GetByID. It is set to null when the transport reports Closed,
        /// so a Release that runs after that throws NullReferenceException, which the handlers
        /// catch.
        /// </summary>
        private TransactionIDManager _transactionIDManager;
        /// <summary>
        /// Does the actual sending and receiving. It is created once in the constructor and kept
        /// across Open and Close, so the same COMPort can be reopened. It stays null if the
        /// constructor caught an IOException.
        /// </summary>
        private COMPortTRX      _TransportLayer;
        private DetectorList    _detectorList;
        private System.Windows.Forms.Form _owner;
        private IniFileManager  _iniFileManager;
        /// <summary>
        /// Primary scan range 1 to 20 and secondary range 20 to 28, both set in the constructor.
        /// ScanFrom and ScanTo return the secondary pair while _useTemporaryScanRange is set, but
        /// their setters always write the primary pair.
        /// </summary>
        private byte            _scanFrom;
        private byte            _scanTo;
        private byte            _scanFromSecondary;
        private byte            _scanToSecondary;
        private bool            _useTemporaryScanRange;
        /// <summary>
        /// Set when an opaque or incomplete packet arrives, and reset at the start of each task. In
        /// scan mode HandleTimeout reads it to tell partial data from silence: some bytes followed
        /// by a timeout is reported as an address conflict instead of a missing detector.
        /// </summary>
        private bool            _someResponse;
        private StreamWriter    _stream;
        private bool            _portIsOpen;
        internal bool           portIsTDA1;
        /// <summary>
        /// While true, RunWorkerCompleted restarts the worker, so a cancellation from TASK_CANCEL
        /// or SendDisconnectNotice only ends the current DoWork loop. Close clears it so that the
        /// worker stays stopped.
        /// </summary>
        private bool            _restartWorkerThread;
        /// <summary>
        /// Written by the worker and read from other threads through CurrentTask and SendAsync. It
        /// is volatile so those reads see the latest value, and it is TASK_NONE between tasks.
        /// </summary>
        private volatile TaskType _currentTask;
        private Queue<COMPortTaskArgs> _taskQueue2;
        //shared settings with other classes
        internal IxviRenSettings LibSettings;
        /// <summary>
        /// Set by Open(log, dsl) and null until then. Transport log messages are only recorded when
        /// it is set.
        /// </summary>
        internal EventLog              EventLog;
        private GUIFunctionManager     _guiDialogPermissionManager;
        /// <summary>
        /// Name of the UI culture captured in Open on the calling thread. The worker applies it
        /// before each task so that text produced on the worker uses the same culture.
        /// </summary>
        private string _mainThreadCulture;
        private FirmwareData _firmwareData;
        //port settings
        public object Tag;
        public COMPortExtendedSettings ExtendedSettings;
        public int BaudRate;
        public Parity parity;
        /// <summary>
        /// DTO and DRT default to 400 and 3. Most requests pass them as the third and second
        /// OutgoingMessage arguments, and DRT is also the default threshold for HandleTimeout.
        /// </summary>
        public int DTO;
        public int DRT;
        public string CIK;
        /// <summary>
        /// Selects which transport sniffer stream feeds RawMessageArrived. True forwards
        /// RawSnifferMessageArrived and false forwards SnifferMessageArrived; the other stream is
        /// dropped.
        /// </summary>
        public bool rawSniffer;
        /// <summary>
        /// Used only when opening a local port, where they are passed to ExSerialPort. The
        /// constructor does not set them, so they keep their type defaults unless assigned before
        /// Open.
        /// </summary>
        internal int Databits;
        internal StopBits Stopbits;
        /// <summary>
        /// Queue count written by the enqueuer and the worker so it can be read without the mutex.
        /// It can lag the real count; NumberOfTasksInTaskQueue takes the mutex for an exact value.
        /// </summary>
        public volatile int QueueSize;

        //properties
        public bool IsRemoved
        {
            get { return _removed; }
            set { _removed = value; }
        }
        public bool IsLocal
        {
            // Decided from the transport layer's ToString (Path) containing "Local". It throws if
            // the constructor could not create the transport.
            get { return (this.Path.Contains("Local")); }
        }
        public bool IsOpen
        {
            get { return _portIsOpen; }
        }
        public bool IsTDA1
        {
            get { return portIsTDA1; }
        }
        /// <summary>
        /// Only a local port exposes its SerialPort; a tunnelled port or a missing transport gives
        /// null.
        /// </summary>
        public SerialPort thePort
        {
            get 
            {
                if ( (_TransportLayer != null) && (IsLocal) )
                {
                    return _TransportLayer.thePort;
                }
                else 
                {
                    return null;
                }
            }
        }
        public bool PortIsAttached
        {
            get
            {
                // True only when a transport exists and it reports that a serial handler is
                // assigned.
                return ((_TransportLayer != null) && (_TransportLayer.SerialHandlerAssigned));
            }
        }
        public IniFileManager IniFileManager
        {
            get { return _iniFileManager; }
        }
        public int LocalPortLatency
        {
            // Reads the transport directly, with no null check on _TransportLayer.
            get { return _TransportLayer.localPortLatency; }
            
        }
        public StreamWriter Stream
        {
            get { return _stream; }
            // A null assignment is ignored, so once a stream is set it cannot be cleared through
            // this property.
            set { if (value != null) { _stream = value; }}
        }
        public TaskType CurrentTask { get { return _currentTask; } }
        /// <summary>
        /// Reading returns the secondary start while the temporary range is active; writing always
        /// changes the primary start.
        /// </summary>
        public byte ScanFrom 
        {
            get
            {
                if (!_useTemporaryScanRange)
                {
                    return _scanFrom;
                }
                else
                {
                    return _scanFromSecondary;
                }
            }
            set { _scanFrom = value; }
        }
        public byte ScanTo
        {
            get
            {
                if (!_useTemporaryScanRange)
                {
                    return _scanTo;
                }
                else
                {
                    return _scanToSecondary;
                }
            }
            set { _scanTo = value; }
        }

        public bool UseTemporaryScanRange
        {
            get { return _useTemporaryScanRange; }
            set { _useTemporaryScanRange = value; }
        }
        public GUIFunctionManager GUIDialogPermissionManager
        {
            get { return _guiDialogPermissionManager; }
        }

        public System.Windows.Forms.Form Owner
        {
            get { return _owner; }
            // Null is ignored here as well; Close clears _owner directly.
            set { if (value != null) { _owner = value; } }
        }
        /// <summary>
        /// Parses the first run of digits in the port name. For "COM12" the loop gives 0*10+1 = 1,
        /// then 1*10+2 = 12. For "COM3x5" it stops at 'x' and returns 3, and a name without digits
        /// returns 0.
        /// </summary>
        public int PortNumber
        {
            get 
            {
                char[] chars = _portName.ToCharArray();
                int portnr = 0;
                bool startfound = false;    //in case there are more than 2 digits...

                //numerical value is only the integer at the end of the string
                foreach (char n in chars)
                {
                    if (char.IsDigit(n))
                    {
                        startfound = true;
                        portnr = (portnr * 10) + Convert.ToInt32(n.ToString(),10);
                    }
                    else
                    {
                        if (startfound) break;
                    }
                }
                return portnr;
            }
        }
        public DetectorList detectorList
        {
            get { return _detectorList; }
            set { _detectorList = value; }
        }

        public int NumberOfTasksInTaskQueue
        {
            get 
            {
                // Takes the queue mutex for an exact count. Both the mutex and the queue are
                // created by the first successful Open, so calling this earlier throws
                // NullReferenceException.
                _taskQueueMutex.WaitOne();
                int tmp = _taskQueue2.Count;
                _taskQueueMutex.ReleaseMutex();
                return tmp;
            }
        }
        public string Path
        {
            // The transport layer's description of the port; IsLocal searches it for "Local".
            get { return _TransportLayer.ToString(); }
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return _detectorList.GetEnumerator();
        }

        //events
        public delegate void DetectorFoundDelegate(object sender, Detector d);
        /// <summary>
        /// Raised by GetBHInfo each time a boot-handler info reply decodes as complete or
        /// BHInfoOnly.
        /// </summary>
        public event DetectorFoundDelegate DetectorFound;

        public delegate void ProgressUpdateDelegate(
                            object sender,
                            int percentage,
                            int remainder);
        /// <summary>
        /// Not raised here directly; LoadFirmware's progress handler passes it to
        /// FirmwareData.UpdateProgress together with the transport's segment index.
        /// </summary>
        public event ProgressUpdateDelegate ProgressUpdate;

        public delegate void IncompleteMsgReceivedDelegate(object sender, Detector det);
        /// <summary>
        /// Raised by GetBHInfo when the reply decodes to a result that is neither complete,
        /// BHInfoOnly nor noResult.
        /// </summary>
        public event IncompleteMsgReceivedDelegate IncompleteMessageReceived;

        public delegate void RawMessageArrivedDelegate(object sender, byte[] msg);
        public delegate void RawMessageSentDelegate(object sender, byte[] msg);
        public event RawMessageArrivedDelegate RawMessageSent;
        public event RawMessageArrivedDelegate RawMessageArrived;

        /// <summary>
        /// The getter throws when no transport exists, while the setter silently does nothing in
        /// that case.
        /// </summary>
        public       bool ProcessInput 
        {
            get
            {
                if (_TransportLayer != null)
                {
                    return _TransportLayer.ProcessInput;
                }
                else throw new Exception("not instantiated yet!");
            }
            set
            {
                if (_TransportLayer != null)
                {
                    _TransportLayer.ProcessInput = value;
                }
            }
        }

        public delegate bool UserDecisionNeededDelegate(object sender, string message);
        public event     UserDecisionNeededDelegate UserDecisionNeeded;

        /// <summary>
        /// Raised for transport Open and Closed status changes, by Close, by TransportLayerClosed
        /// and by SendDisconnectNotice, so a single close can be reported more than once.
        /// </summary>
        public delegate void PortStatusUpdateDelegate(object sender, PortStatusChangeEvent e);
        public event PortStatusUpdateDelegate PortStatusUpdate;

        //events declared by SelbeFenLib
        internal delegate void AddressConflictEventHandler(object sender, Detector det);
        internal delegate void COMPortEventHandler(object sender, COMPortEventArgs e);
        internal delegate void FirmwareUploadDoneEventHandler(object sender, FirmwareUploadEvent result);
        internal delegate void NoResponseFromThisDetectorEventHandler(object sender, Detector det);
        internal delegate void ProcessCompleteDelegate(object sender, TaskType task);
        /// <summary>
        /// Most of these are raised inside the task handlers, so they run on the worker thread.
        /// Subscribers that touch Windows Forms controls must marshal to the UI thread.
        /// </summary>
        internal event AddressConflictEventHandler AddressConflict;
        internal event ProcessCompleteDelegate ProcessComplete;
        internal event COMPortEventHandler COMPortDataHasArrived;
        internal event FirmwareUploadDoneEventHandler FirmwareUploadDone;
        internal event NoResponseFromThisDetectorEventHandler NoResponseFromThisDetector;

        //constructor
        internal COMPort(string Name, IPPort Tunnel)
        {
            // Defaults: 9600 baud, even parity, DTO 400, DRT 3 and scan range 1 to 20, with the
            // port closed and worker restarts allowed.
            BaudRate    = 9600; 
            parity      = Parity.Even; 
            DTO         = 400; 
            DRT         = 3;
            portIsTDA1  = false;
            _portName   = Name;
            EventLog    = null;
            //initialize other attributes
            _scanFrom               = 1;
            _scanTo                 = 20;
            _scanFromSecondary      = 20;
            _scanToSecondary        = 28;
            _useTemporaryScanRange  = false;
            _someResponse           = false;
            _currentTask            = TaskType.TASK_NONE;
            _portIsOpen             = false;
            _restartWorkerThread    = true;


            // A COMPortTRX built with the tunnel reaches a port on another PC; without a tunnel it
            // drives a local port. An IOException returns early, leaving both _TransportLayer and
            // _guiDialogPermissionManager null, so a later Open fails when it calls ClearAll.
            try
            {
                if (Tunnel != null)
                {
                    //Port on remote PC
                    _TransportLayer = new COMPortTRX(Tunnel,Name);
                }
                else
                {
                    //Local port
                    _TransportLayer = new COMPortTRX(Name);
                }
            }
            catch(IOException)
            {
                return; //constructor failed: COMPort does not exists or is no longer available
            }
            if (_guiDialogPermissionManager == null) _guiDialogPermissionManager = new GUIFunctionManager();
        }

        /// <summary>
        /// Queues a boot-handler info request with no payload. The worker runs it through
        /// GetBHInfo, which raises DetectorFound, NoResponseFromThisDetector or
        /// IncompleteMessageReceived depending on the reply.
        /// </summary>
        public void PingDetector(Detector det)
        {
            QueueTask(TaskType.TASK_GETBHINFO, det, (byte[])null);
        }
        /// <summary>
        /// Returns the first unused name CAPTURE_yyMMdd_NNN.txt in path, counting NNN up from 000.
        /// If _000 and _001 already exist for today, the result is _002. Throws ELRIVANException
        /// when the directory does not exist.
        /// </summary>
        public string CreateSnifferFilename(string path)
        {
            int i = 0;
            System.IO.FileInfo fi;
            System.IO.DirectoryInfo di;

            di = new System.IO.DirectoryInfo(path);
            if (! di.Exists)
            {
                throw new ELRIVANException("invalid directory - does not exist");
            }

            // The time is read once, so every candidate name in the loop uses the same date even
            // if the loop crosses midnight.
            DateTime rightnow = DateTime.Now;
            for (;;)
            {
                String today = rightnow.ToString("yyMMdd");

                fi = new System.IO.FileInfo(di + "\\CAPTURE_" + today + "_" + i.ToString("D3") + ".txt");
                if (fi.Exists == false)
                {
                    break;
                }
                i++;
            }
            return fi.ToString(); 
        }
        public override string ToString()
        {
            return _portName;
        }
        /// <summary>
        /// Stores the log and library references that handlers use, then runs the regular Open.
        /// </summary>
        internal bool Open(EventLog log, SelbeFenLib dsl)
        {
            EventLog = log;
            _dsl     = dsl;
            return Open();
        }
        internal bool Open()
        {
            //remember the culture under which the main thread was started
            _mainThreadCulture = System.Threading.Thread.CurrentThread.CurrentUICulture.Name;
            bool converged = false;

            //already open?    
            if (_portIsOpen)
            {
                // A second Open on a port that is already open returns false without touching any
                // state, the same result as a failed open.
                return converged; //(not converged)
            }
            // The port is marked open before the attempt; each failure branch below resets the
            // flag and drops the INI file manager.
            _portIsOpen = true;
            
            //create detector list
            _detectorList = new DetectorList();
            //sharing items
            _transactionIDManager = new TransactionIDManager();
            //clear GUI dialog permission
            _guiDialogPermissionManager.ClearAll();
            //create or recreate the inifilemanager
            _iniFileManager = new IniFileManager(this);
            if (_iniFileManager != null)
            {
                _iniFileManager.LoadParameterDescriptors();
            }
            //open port
            if ( (_TransportLayer == null) || (_TransportLayer.portLocation == COMPortTRX.PortLocation.LocalPort) )
            {
                //open a local port
                ExSerialPort sp = new ExSerialPort(this._portName, this.BaudRate, this.parity, this.Databits, this.Stopbits);
                //attach event handlers for the layer that handles port lifetime and sniffer events
                AttachToTransportLayerEvents();
                // A local port hands the transport an ExSerialPort built from BaudRate, parity,
                // Databits and Stopbits. Event handlers are attached before opening so that status
                // events raised during the open are caught. On failure they are detached again so
                // that a later Open does not subscribe twice.
                converged = _TransportLayer.Open(sp);
                if (! converged)
                {
                    DetachFromTransportLayerEvents();
                    sp = null;
                    _portIsOpen = false;
                    _iniFileManager = null;
                }
            }
            else
            {
                //open a remote port physically connected to another PC
                _TransportLayer.BaudRate = this.BaudRate;
                //attach event handlers for the layer that handles port lifetime and sniffer events
                AttachToTransportLayerEvents();
                // A tunnelled port only forwards the baud rate; parity, data bits and stop bits
                // are not passed on.
                converged = _TransportLayer.Open();
                if (! converged)
                {
                    DetachFromTransportLayerEvents();
                    _portIsOpen = false;
                    _iniFileManager = null;
                }
            }
            // After a successful open the queue is created or emptied. Any worker from an earlier
            // open is disposed, and a newly created BackgroundWorker with cancellation support and
            // both handlers is started.
            if (converged)
            {
                if (_taskQueueMutex == null) _taskQueueMutex = new Mutex();
                //task queue
                if (_taskQueue2 == null) _taskQueue2 = new Queue<COMPortTaskArgs>();
                else _taskQueue2.Clear();

                //worker thread for sending tasks and processing responses
                if (_workerthread != null)
                {
                    _workerthread.Dispose();
                    _workerthread = null;
                }
                if ((_workerthread == null) || ((_workerthread != null) && _workerthread.CancellationPending))
                {
                    _workerthread = new BackgroundWorker();
                    _workerthread.WorkerSupportsCancellation = true;
                    _workerthread.DoWork += new DoWorkEventHandler(workerthread_DoWork);
                    _workerthread.RunWorkerCompleted += new RunWorkerCompletedEventHandler(workerthread_RunWorkerCompleted);
                }
                if (! _workerthread.IsBusy)
                {
                    _workerthread.RunWorkerAsync();
                }
                _restartWorkerThread = true;   //ensure thread is never stopped, except by COMPort.Close()
            }

            return converged;
        }
        /// <summary>
        /// Subscribes this object to ten transport events. DetachFromTransportLayerEvents removes
        /// the same ten, and the two are paired: Open attaches, and a failed open or
        /// TransportLayerClosed detaches. Attaching twice without detaching would deliver every
        /// event twice.
        /// </summary>
        private void AttachToTransportLayerEvents()
        {
            _TransportLayer.SnifferMessageSent      += new COMPortTRX.SnifferMessageSentDelegate(_TransportLayer_SnifferMessageSent);
            _TransportLayer.SnifferMessageArrived   += new COMPortTRX.SnifferMessageArrivedDelegate(_TransportLayer_SnifferMessageArrived);
            _TransportLayer.RawSnifferMessageArrived+= new COMPortTRX.RawSnifferMessageArrivedDelegate(_TransportLayer_RawSnifferMessageArrived);
            _TransportLayer.ChecksumErrorOccured    += new COMPortTRX.ChecksumErrorOccuredDelegate(_TransportLayer_ChecksumErrorOccured);
            _TransportLayer.IncompletePacketReceived+= new COMPortTRX.IncompletePacketReceivedDelegate(_TransportLayer_IncompletePacketReceived);
            _TransportLayer.PortStatusChange        += new COMPortTRX.PortStatusChangedDelegate(_TransportLayer_PortStatusChange);
            _TransportLayer.EventLogEvent           += new COMPortTRX.EventLogEventDelegate(_TransportLayer_EventLogEvent);
            _TransportLayer.NoResponseReceived      += new COMPortTRX.NoResponseReceivedDelegate(_TransportLayer_NoResponseReceived);
            _TransportLayer.GoodPacketArrived       += new COMPortTRX.GoodPacketArrivedDelegate(_TransportLayer_GoodPacketArrived);
            _TransportLayer.PacketSent              += new COMPortTRX.PacketSentDelegate(_TransportLayer_PacketSent);
        }
        /// <summary>
        /// Removing with newly created delegates works because delegates for the same method and
        /// target compare equal.
        /// </summary>
        private void DetachFromTransportLayerEvents()
        {
            _TransportLayer.SnifferMessageSent       -= new COMPortTRX.SnifferMessageSentDelegate(_TransportLayer_SnifferMessageSent);
            _TransportLayer.SnifferMessageArrived    -= new COMPortTRX.SnifferMessageArrivedDelegate(_TransportLayer_SnifferMessageArrived);
            _TransportLayer.RawSnifferMessageArrived -= new COMPortTRX.RawSnifferMessageArrivedDelegate(_TransportLayer_RawSnifferMessageArrived);
            _TransportLayer.ChecksumErrorOccured     -= new COMPortTRX.ChecksumErrorOccuredDelegate(_TransportLayer_ChecksumErrorOccured);
            _TransportLayer.IncompletePacketReceived -= new COMPortTRX.IncompletePacketReceivedDelegate(_TransportLayer_IncompletePacketReceived);
            _TransportLayer.PortStatusChange         -= new COMPortTRX.PortStatusChangedDelegate(_TransportLayer_PortStatusChange);
            _TransportLayer.EventLogEvent            -= new COMPortTRX.EventLogEventDelegate(_TransportLayer_EventLogEvent);
            _TransportLayer.NoResponseReceived       -= new COMPortTRX.NoResponseReceivedDelegate(_TransportLayer_NoResponseReceived);
            _TransportLayer.GoodPacketArrived        -= new COMPortTRX.GoodPacketArrivedDelegate(_TransportLayer_GoodPacketArrived);
            _TransportLayer.PacketSent               -= new COMPortTRX.PacketSentDelegate(_TransportLayer_PacketSent);
        }
        /// <summary>
        /// Only a local port has a DataReceived handler to detach. Tunnelled or missing transports
        /// return false; otherwise the transport's result is returned.
        /// </summary>
        public bool DetachToSerialPortEvents()
        {
            if ( (_TransportLayer != null) && (_TransportLayer.portLocation == COMPortTRX.PortLocation.LocalPort) )
            {
                return _TransportLayer.DetachHandlerToDataReceivedEvent();
            }
            else
            {
                return false;
            }
        }
        public bool AttachToSerialPortEvents()
        {
            if ( (_TransportLayer != null) && (_TransportLayer.portLocation == COMPortTRX.PortLocation.LocalPort) )
            {
                return _TransportLayer.AttachHandlerToDataReceivedEvent();
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Each transport callback is first matched to this port's transport by sender, then the
        /// transaction ID is looked up. An ID that is unknown or already released gives null and is
        /// ignored.
        /// </summary>
        void _TransportLayer_NoResponseReceived(object sender, int TransactionID)
        {
            if (sender == _TransportLayer)
            {
                Detector det = _transactionIDManager.GetByID(TransactionID);
                if (det != null)
                {
                    det.AddTimout();                    
                }
            }
        }

        void _TransportLayer_EventLogEvent(object sender, string msg)
        {
            if (EventLog != null)
            {
                EventLog.Add(sender, msg);
            }
        }
        /// <summary>
        /// Open only sets the flag and forwards the event. Closed closes the transport once,
        /// because a Close that already cleared _portIsOpen skips it, then forwards the event and
        /// tears down the per-open state. Disconnected is ignored here; SendDisconnectNotice
        /// reports that status itself.
        /// </summary>
        void _TransportLayer_PortStatusChange(object sender, PortStatusChangeEvent newStatus)
        {
            if (sender == this._TransportLayer)
            {
                switch (newStatus.newStatus)
                {
                    case PortStatusChangeEvent.NewStatus.Open:
                        _portIsOpen = true;
                        if (PortStatusUpdate != null) 
                        {
                            PortStatusUpdate.Invoke(this, newStatus);
                        }
                        break;

                    case PortStatusChangeEvent.NewStatus.Closed:
                        if (_portIsOpen == true)
                        {
                            _portIsOpen = false;
                            _TransportLayer.Close();
                        }
                        if (PortStatusUpdate != null) 
                        {
                            PortStatusUpdate.Invoke(this, newStatus);
                        }
                        // TransportLayerClosed raises PortStatusUpdate Closed again, so
                        // subscribers receive this status twice.
                        TransportLayerClosed();
                        break;

                    case PortStatusChangeEvent.NewStatus.Disconnected:
                        break;
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// Only records that some bytes arrived; HandleTimeout uses this in scan mode.
        /// </summary>
        void _TransportLayer_IncompletePacketReceived(object sender, byte[] data)
        {
            if (sender == _TransportLayer)
            {
                _someResponse = true;
            }
        }
        /// <summary>
        /// During a scan, a checksum error on a detector's transaction is treated as an address
        /// conflict. Outside a scan it is only counted on the detector.
        /// </summary>
        void _TransportLayer_ChecksumErrorOccured(object sender, int TransactionID)
        {
            if (sender == _TransportLayer)
            {
                Detector det = _transactionIDManager.GetByID(TransactionID);
                if (det != null)
                {
                    if (det.scanMode)
                    {
                        SendAddressConflictNotification(det);
                    }
                    else
                    {
                        det.AddCheckSumError();
                    }
                }
            }
        }
        /// <summary>
        /// Forwarded only while rawSniffer is true; the decoded sniffer stream below is forwarded
        /// only while it is false.
        /// </summary>
        void _TransportLayer_RawSnifferMessageArrived(object sender, byte[] data)
        {
            if (RawMessageArrived != null)
            {
                if (this.rawSniffer != false)
                {
                    RawMessageArrived.Invoke(this, data);
                }
            }
       }
        
        void _TransportLayer_SnifferMessageArrived(object sender, byte[] data)
        {
            if (RawMessageArrived != null)
            {
                if (this.rawSniffer != true)
                {
                    RawMessageArrived.Invoke(this, data);
                }
            }
        }
        
        void _TransportLayer_SnifferMessageSent(object sender, byte[] data)
        {
            if (RawMessageSent != null)
            {
                RawMessageSent.Invoke(this, data);
            }
        }
        /// <summary>
        /// Counts packets per detector. A transaction released before the callback arrives is not
        /// counted.
        /// </summary>
        void _TransportLayer_PacketSent(object sender, int TransactionID)
        {
            if (sender == _TransportLayer)
            {
                Detector det = _transactionIDManager.GetByID(TransactionID);
                if (det != null)
                {
                    det.IncrementNumberOfPacketsSentToDetector();
                }
            }
        }

        void _TransportLayer_GoodPacketArrived(object sender, int TransactionID)
        {
            if (sender == _TransportLayer)
            {
                Detector det = _transactionIDManager.GetByID(TransactionID);
                if (det != null)
                {
                    det.IncrementNumberOfPacketsReceivedFromDetector();
                }
            }
        }
        /// <summary>
        /// Restarts are disabled before cancelling, so the cancelled worker's RunWorkerCompleted
        /// does not start it again. The worker checks for cancellation only at the top of its loop,
        /// so a running task finishes first. PortStatusUpdate Closed is raised even when the port
        /// was not open.
        /// </summary>
        public void Close()
        {
            _restartWorkerThread = false;
            if ((_workerthread != null) && (_workerthread.IsBusy))
            {
                try
                {
                    _workerthread.CancelAsync();
                }
                catch
                {
                    _workerthread = null;
                }
            }
            // If the transport's Close throws, PORT_EXCEPTION is reported. With no subscriber the
            // raise itself throws NullReferenceException, which is swallowed.
            if (_portIsOpen)
            {
                try
                {
                    _portIsOpen = false;
                    _TransportLayer.Close();
                }
                catch (Exception )
                {
                    try
                    {
                        COMPortDataHasArrived(this, new COMPortEventArgs(MessageType.PORT_EXCEPTION));
                    }
                    catch (NullReferenceException)
                    {
                    }
                }
            }
            if (PortStatusUpdate != null)
            {
                PortStatusUpdate.Invoke(this, new PortStatusChangeEvent(this.ToString(), PortStatusChangeEvent.NewStatus.Closed));
            }
            _owner = null;
        }
        /// <summary>
        /// Runs after the transport reports Closed. It detaches the transport handlers, drops the
        /// transaction ID and INI managers, and has each detector remove the handlers others
        /// attached to it. The list is cleared and set to null only if it has entries; an empty
        /// list is kept.
        /// </summary>
        private void TransportLayerClosed()
        {
            //detach handlers for events delivered by TransportLayer
            DetachFromTransportLayerEvents();

            //dispose objects
            //port stuff
            _transactionIDManager = null;
            //lists
            _iniFileManager = null;

            //detach all handlers attached by others and clear the list
            if (_detectorList.Count > 0)
            {
                foreach (Detector det in _detectorList)
                {
                    det.RemoveEventHandler();
                }
                _detectorList.Clear();
                _detectorList = null;
            }
            
            if (PortStatusUpdate != null)
            {
                PortStatusUpdate.Invoke(this, new PortStatusChangeEvent(this.ToString(), PortStatusChangeEvent.NewStatus.Closed));
            }
        }
        /// <summary>
        /// Runs when DoWork returns, which happens only after a cancellation. e.Result is either
        /// unset or the boxed long returned by a WriteParam or WriteRawMsg task, so the cast yields
        /// null and DET_DONE is raised without a detector.
        /// </summary>
        private void workerthread_RunWorkerCompleted(Object sender, RunWorkerCompletedEventArgs e)
        {
            _currentTask = TaskType.TASK_NONE;
            //raise events for any open windows listening
            try
            {
                if (COMPortDataHasArrived != null)
                {
                    COMPortDataHasArrived(this, new COMPortEventArgs(MessageType.DET_DONE, e.Result as Detector));
                }
            }
            catch (Exception x)
            {
                EventLog.Add(this, System.DateTime.Now.ToString("ss:fff ") + "workerthread_RunWorkerComplete: " + x.Message);
            }
            // Restarting here keeps the queue served after a TASK_CANCEL. RunWorkerAsync throws
            // InvalidOperationException while the worker is still busy, and that case is only
            // logged.
            if (_restartWorkerThread)
            {
                try
                {
                    _workerthread.RunWorkerAsync();
                }
                catch(InvalidOperationException x)
                {
                    EventLog.Add(this, x.Message);
                }
            }
        }
        
        /// <summary>
        /// Polls the queue, sleeping 1 ms when it is empty. The task is dequeued and the mutex
        /// released before the task runs, so callers can enqueue while a long task such as a
        /// firmware upload is sending. Each task runs synchronously and is followed by DET_DONE
        /// carrying its detector and task type.
        /// </summary>
        private void workerthread_DoWork(object sender, DoWorkEventArgs e)
        {
            BackgroundWorker biw = sender as BackgroundWorker;
            Detector det = null;
            TaskType thisTask = TaskType.TASK_NONE;
            bool notify_userinterface = false;

            while (!biw.CancellationPending)
            {
                _taskQueueMutex.WaitOne();
                // QueueSize takes the count before the dequeue, so while a task runs it still
                // includes that task.
                if ((QueueSize = _taskQueue2.Count) > 0)
                {
                    // The culture is applied anew for every task because the worker is restarted
                    // after cancellations, and the restarted worker may run on another pool
                    // thread.
                    Thread.CurrentThread.CurrentUICulture = new CultureInfo(_mainThreadCulture);
                    COMPortTaskArgs args = _taskQueue2.Dequeue();
                    _taskQueueMutex.ReleaseMutex();

                    _currentTask = args.Task;
                    _someResponse = false;          //start with a clean presumption
                    switch (args.Task)
                    {
                        case TaskType.TASK_UPLOADFIRMWARE:
                            det = LoadFirmware(biw, args);
                            notify_userinterface = true;
                            thisTask = TaskType.TASK_UPLOADFIRMWARE;
                            break;

                        case TaskType.TASK_GETBHINFO:
                            GetBHInfo(biw, args);
                            det = args.Detector;
                            notify_userinterface = true;
                            thisTask = TaskType.TASK_GETBHINFO;
                            break;

                        case TaskType.TASK_READINIFILE:
                            det = ReadIniFile(biw, args);
                            notify_userinterface = true;
                            thisTask = TaskType.TASK_READINIFILE;
                            break;

                        case TaskType.TASK_GETPAGE:
                            det = GetPage(biw, args);
                            notify_userinterface = true;
                            thisTask = TaskType.TASK_GETPAGE;
                            break;

                        case TaskType.TASK_WRITEPARAM:
                            e.Result = WriteParam(biw, args);
                            det = args.Detector;
                            notify_userinterface = true;
                            thisTask = TaskType.TASK_WRITEPARAM;
                            break;

                        case TaskType.TASK_SENDMSGRAW:
                            e.Result = WriteRawMsg(biw, args);
                            det = args.Detector;
                            notify_userinterface = true;
                            thisTask = TaskType.TASK_SENDMSGRAW;
                            break;
                            
                        case TaskType.TASK_SENDBROADCASTMSGRAW:
                            WriteBroadcastMsg(biw, args);
                            notify_userinterface = true;
                            thisTask = TaskType.TASK_SENDBROADCASTMSGRAW;
                            break;

                        case TaskType.TASK_RESOLVEADDRESSCONFLICT:
                            det = ResolveAddressConflict(biw, args);
                            notify_userinterface = true;
                            thisTask = TaskType.TASK_RESOLVEADDRESSCONFLICT;
                            break;

                        // An unknown task type is only logged; it still
                        // raises the finish event with the detector of the previous task, because
                        // det is not cleared between iterations.
                        default:
                            if (EventLog != null)
                            {
                                EventLog.Add(this, "unkown command: " + args.Task.ToString());
                            }
                            notify_userinterface = true;
                            break;
                    }
                    // Resetting _currentTask before raising DET_DONE lets SendAsync accept writes
                    // from inside the DET_DONE handlers.
                    if (notify_userinterface)
                    {
                        _currentTask = TaskType.TASK_NONE;    //start a new task, now the GUI can also create tasks
                        //notify user interface
                        if (COMPortDataHasArrived != null)
                        {
                            COMPortDataHasArrived(this, new COMPortEventArgs(MessageType.DET_DONE, det, thisTask));
                        }
                    }

                }
                else
                {
                    // Each branch releases the mutex exactly once before it sleeps or sends, so
                    // callers never wait behind a running task.
                    _taskQueueMutex.ReleaseMutex();
                    Thread.Sleep(1);
                }
            }
        }

        /// <summary>
        /// TASK_CANCEL is never queued. It cancels the worker, which RunWorkerCompleted restarts
        /// while _restartWorkerThread is set, and empties the queue. Any other task is wrapped
        /// according to the runtime type of data. Before Open the mutex is null, so WaitOne throws.
        /// </summary>
        private void QueueTaskInternally(TaskType task, Detector det, object data)
        {
            if (task == TaskType.TASK_CANCEL)
            {
                if ((_workerthread != null) && (_workerthread.IsBusy))
                {
                    _workerthread.CancelAsync();
                }
                //delete any tasks remaining in the queue
                if ((_taskQueue2 != null) && (_taskQueue2.Count > 0))
                {
                    ClearTaskQueue();
                }
            }
            else
            {
                _taskQueueMutex.WaitOne();
                // Runtime type names are compared as text: "String" and "Byte[]" are the Type.Name
                // values of string and byte[]. Null goes to the string constructor, and anything
                // else goes to the (task, data) constructor.
                if ((data == null) || (data.GetType().Name == "String"))
                {
                    _taskQueue2.Enqueue(new COMPortTaskArgs(task, det, (string)data));
                }
                else if (data.GetType().Name == "Byte[]")
                {
                    _taskQueue2.Enqueue(new COMPortTaskArgs(task, det, (byte[])data));
                }
                else
                {
                    // this must be a COMPortTaskArgs object
                    _taskQueue2.Enqueue(new COMPortTaskArgs(task, data));
                }
                // Updated while still holding the mutex, so it matches the queue at the moment of
                // enqueue.
                QueueSize = _taskQueue2.Count;
                _taskQueueMutex.ReleaseMutex();
            }
        }

        /// <summary>
        /// Empties pending tasks only; a task the worker has already dequeued keeps running.
        /// </summary>
        public void ClearTaskQueue()
        {
            _taskQueueMutex.WaitOne();
            _taskQueue2.Clear();
            _taskQueueMutex.ReleaseMutex();
        }
        /// <summary>
        /// The byte[] and string overloads give a null argument a definite overload; inside
        /// QueueTaskInternally both kinds of null end up in the string constructor.
        /// </summary>
        public void QueueTask(TaskType task, Detector det, byte[] msg)
        {
            QueueTaskInternally(task, det, msg);
        }
        public void QueueTask(TaskType task, Detector det, string data)
        {
            QueueTaskInternally(task, det, data);
        }
        public void QueueTask(TaskType task, object data)
        {
            QueueTaskInternally(task, null, data);
        }
        /// <summary>
        /// Sends args.Data with a new transaction ID. Success needs the reply to match the request
        /// over the shorter of the two lengths and to name the same detector ID, and it is reported
        /// as DET_WRITEPARAM_SUCCESS or DET_WRITEPARAM_FAILED with the reply bytes. A detector in
        /// its grace period is skipped without any event. Every path returns 0.
        /// </summary>
        private long WriteParam(BackgroundWorker worker, COMPortTaskArgs args)
        {
            OutgoingMessage msg;
            IncomingMsg incomingmsg;
            int trxID;
            Detector det = args.Detector;

            //test for existence of detector and in grace period
            if (det.WithinGracePeriod) return 0;
            //only act if detector is not in grace period

            trxID = _transactionIDManager.NewID(det);

            // DRT and DTO are the second and third OutgoingMessage arguments, as in the other
            // detector requests.
            msg = new OutgoingMessage(args.Data, DRT, DTO);
            msg.AddTransactionID(trxID);
            try
            {
                incomingmsg = _TransportLayer.Send(msg);
                _incomingMsg = incomingmsg.AsByteArray;

                // CheckResponse may throw TimeoutException for an empty reply from a detector that
                // is not scanning. That lands in the catch below just like a transport timeout.
                CheckResponse(incomingmsg);

            }
            catch (TimeoutException)
            {
                HandleTimeout(det);
                _incomingMsg = null;
            }
            catch (NullReferenceException)
            {
                // A NullReferenceException here is treated as no reply: _incomingMsg is cleared
                // and the write reports failure below.
                _incomingMsg = null;
            }
            try
            {
                _transactionIDManager.Release(trxID);
            }
            catch (NullReferenceException)
            {/*message was null, IDManager returned null as detector object has been removed*/  }

            if (COMPortDataHasArrived != null)
            {
                // A null reply makes CompareBuffer false, so a timed-out write reports
                // DET_WRITEPARAM_FAILED with null data. A 5-byte reply to a 7-byte request is
                // compared on its first 5 bytes only.
                if (CompareBuffer(_incomingMsg, args.Data) && (ExtractDetectorIDFromMsg(_incomingMsg) == det.IDOfDetector))
                {
                    COMPortDataHasArrived(this, new COMPortEventArgs(MessageType.DET_WRITEPARAM_SUCCESS, det, _incomingMsg));
                    return 0;   //sucess
                }
                else
                {
                    COMPortDataHasArrived(this, new COMPortEventArgs(MessageType.DET_WRITEPARAM_FAILED, det, _incomingMsg));
                }
            }
            return 0;   //indirectly writing failure, because an id difference means something else was addressed
        }

        /// <summary>
        /// Sent with 0 and 0 for the two OutgoingMessage settings and without a transaction ID, so
        /// no detector's counters or status change. The reply is not examined.
        /// </summary>
        private void WriteBroadcastMsg(BackgroundWorker worker, COMPortTaskArgs args)
        {
            OutgoingMessage msg = new OutgoingMessage(args.Data, 0, 0);
            _TransportLayer.Send(msg);
            return;
        }
        /// <summary>
        /// Uses the same send pattern as WriteParam, but the reply is forwarded as DET_RAWDATA
        /// whatever it contains, including null after a timeout. A Complete reply carries no
        /// detector ID, so the ID check is skipped for it.
        /// </summary>
        private long WriteRawMsg(BackgroundWorker worker, COMPortTaskArgs args)
        {
            OutgoingMessage msg;
            IncomingMsg incomingmsg;
            int trxID, idInResponse;
            Detector det = args.Detector;

            //test for existence of detector and in grace period
            if (det.WithinGracePeriod) return 0;
            //only continue if detector is not in grace period
            trxID = _transactionIDManager.NewID(det);
            msg = new OutgoingMessage(args.Data, DRT, DTO);
            msg.AddTransactionID(trxID);
            try
            {
                incomingmsg = _TransportLayer.Send(msg);
                _incomingMsg = incomingmsg.AsByteArray;
                CheckResponse(incomingmsg);
            }
            catch (TimeoutException)
            {
                HandleTimeout(det);
                _incomingMsg = null;
            }
            catch (NullReferenceException)
            {
                _incomingMsg = null;
            }
            try
            {
                _transactionIDManager.Release(trxID);
            }
            catch (NullReferenceException)
            {/*message was null, IDManager returned null as detector object has been removed*/  }

            // After a timeout _incomingMsg is null. IsE5Answer then returns false and the
            // extracted ID is -1, so the mismatch line is logged for that case too.
            if (!IsE5Answer(_incomingMsg))
            {
                idInResponse = ExtractDetectorIDFromMsg(_incomingMsg);
                if (idInResponse != det.IDOfDetector)
                {
                    if (EventLog != null)
                    {
                        EventLog.Add(this, "COMPort.WriteRawMsg: ID of sender " + det.IDOfDetector + " != ID of requestee!!" + idInResponse);
                    }
                }
            }

 
            if (COMPortDataHasArrived != null)
            {
                COMPortDataHasArrived(this, new COMPortEventArgs(MessageType.DET_RAWDATA, det, _incomingMsg));
            }

            return 0;
        }
        /// <summary>
        /// True only for a non-empty buffer whose first byte is Protocol.Responses.Complete; null
        /// or empty input gives false.
        /// </summary>
        private bool IsE5Answer(byte[] msg)
        {
 	        bool result = false;
            if ( (msg != null) && (msg.Length > 0))
            {
                if (msg[0] == (byte)Protocol.Responses.Complete) result = true;
            }

            return result;
		}

        /// <summary>
        /// The first byte decides where the ID sits: byte 1 for getPage and normal requests, byte 5
        /// for bootHandler requests, and byte 2 for an opaque response. A normal request starting
        /// {normal, 7, ...} gives 7. Complete responses, unknown types (which are logged), null
        /// buffers and buffers too short for the index all give -1.
        /// </summary>
        private int ExtractDetectorIDFromMsg(byte[] msg)
        {
            int id = -1;
            try
            {
                switch (msg[0])
                {
                    case (byte)Protocol.requests.getPage:
                        id = msg[1];
                        break;

                    case (byte)Protocol.requests.normal:
                        id = msg[1];
                        break;

                    case (byte)Protocol.requests.bootHandler:
                        id = msg[5];
                        break;

                    case (byte)Protocol.Responses.OpaqueResponse:
                        id = msg[2];
                        break;

                    case (byte)Protocol.Responses.Complete:
                        id = -1;
                        break;
                    default:
                        if (EventLog != null)
                        {
                            EventLog.Add(this, "Cannot extract detector ID from unknown messge type" + msg[0].ToString("X2"));
                        }
                        break;
                }
            }
            catch (IndexOutOfRangeException)
            {
                id = -1;
            }
            catch (NullReferenceException)
            {
                id = -1;
            }
            return id;
        }
        /// <summary>
        /// Compares only over the shorter length: {1,2,3} and {1,2} count as equal, and an empty
        /// buffer matches any non-null one. Null on either side gives false.
        /// </summary>
        private bool CompareBuffer(byte[] buf1, byte[] buf2)
        {
            if ((buf1 == null) || (buf2 == null)) return false;
            int i = 0;
            int len = buf1.Length < buf2.Length ? buf1.Length : buf2.Length;  //determine shortest length

            for (i = 0; (i < len); i++)
            {
                if (buf1[i] == buf2[i] ) 
                {
                }
                else
                {
                    return false;
                }
            }
            return true;
        }
        
        /// <summary>
        /// A set-parameter message is queued as a parameter write (its echo tells success) only
        /// while the port is idle, or while it is reading a page or writing a parameter. During a
        /// scan, INI read or firmware upload it is refused and false is returned, so no extra
        /// traffic is mixed into those sequences.
        /// </summary>
        internal bool SendAsync(Detector det, object data)
        {
            if ((CurrentTask == TaskType.TASK_NONE) ||
                (CurrentTask == TaskType.TASK_GETPAGE) ||
                (CurrentTask == TaskType.TASK_WRITEPARAM) )
            {
                // data is cast to byte[], so null passes through but any other type throws
                // InvalidCastException before anything is queued.
                this.QueueTask(TaskType.TASK_WRITEPARAM, det, (byte[])data);
                return true;
            }
            return false;
        }

        /// <summary>
        /// The target detector is found from the ID inside msg, looked up in this port's list. If
        /// no detector has that ID, nothing is queued. A NullReferenceException, for example from a
        /// null list or a null msg, is swallowed.
        /// </summary>
        internal void SendAsyncRaw(Detector det, byte[] msg)
        {
            try
            {
                Detector target;

                //get target and check if it's ok to go
                target = _detectorList.GetDetectorWithID(this.ExtractDetectorIDFromMsg(msg));
                if (target != null)
                {
                    this.QueueTask(TaskType.TASK_SENDMSGRAW, target, msg);
                }
            }
            catch (NullReferenceException)
            {
            }
        }

        /// <summary>
        /// args.DataString holds the page index as text and is parsed with Convert.ToUInt16, so
        /// text that is not a number or a value above 65535 throws out of this method uncaught. The
        /// reply is forwarded as DET_PARAMVALUESPAGE only when its detector ID matches the request.
        /// </summary>
        private Detector GetPage(BackgroundWorker worker, COMPortTaskArgs args)
        {
            OutgoingMessage msg;
            IncomingMsg incomingmsg;
            int trxID;
            Detector det = args.Detector;

            //test for existence of detector and in grace period
            if (det.WithinGracePeriod) 
            {
                return det;
            }
            //only continue if detector is not in grace period

            int pageindex = Convert.ToUInt16(args.DataString);
            trxID = _transactionIDManager.NewID(det);
            msg = new OutgoingMessage(det.ComposeGetPageMsg(pageindex), DRT, DTO);
            msg.AddTransactionID(trxID);
            try
            {
            incomingmsg = _TransportLayer.Send(msg);
            _incomingMsg = incomingmsg.AsByteArray;

            CheckResponse(incomingmsg);
            if (COMPortDataHasArrived != null)
            {
                int idInResponse = ExtractDetectorIDFromMsg(_incomingMsg);
                
                // A reply from a different detector ID is only logged, so subscribers never
                // receive another detector's page as this one's.
                if (det.IDOfDetector != idInResponse)
                {
                    EventLog.Add(this, 
                        "GetPage Response: ID of sender " + det.IDOfDetector + " != ID of requestee!!" + idInResponse);
                }
                else
                {
                    COMPortDataHasArrived(this, 
                        new COMPortEventArgs(MessageType.DET_PARAMVALUESPAGE, 
                                            det, 
                                            _incomingMsg)); 
                }
            }
            }
            catch (TimeoutException)
            {
                HandleTimeout(det);
                _incomingMsg = null;
            }
            catch(NullReferenceException)
            {
                _incomingMsg = null;
            }
            try
            {
                _transactionIDManager.Release(trxID);
            }
            catch (NullReferenceException)
            {/*message was null, IDManager returned null as detector object has been removed*/  }
            return det;
        }
        /// <summary>
        /// SendBHInfoMsg leaves the reply in _incomingMsg (null after a timeout) for DecodeBHInfo
        /// to classify. On complete or BHInfoOnly, an Offline detector that is not scanning goes
        /// Online with DET_ONLINESTATUS_UPDATE, and DetectorFound is raised in either case.
        /// noResult raises NoResponseFromThisDetector, and any other result raises
        /// IncompleteMessageReceived.
        /// </summary>
        private void GetBHInfo(BackgroundWorker worker, COMPortTaskArgs args)
        {
            Detector    det = args.Detector;

            if (det.WithinGracePeriod) return;
            //only continue if detector is not in grace period

            Detector.IncomingMsgResult r = Detector.IncomingMsgResult.noResult;
            SendBHInfoMsg(det);
            r = det.DecodeBHInfo(_incomingMsg);
            if ((r == Detector.IncomingMsgResult.complete)
                || (r == Detector.IncomingMsgResult.BHInfoOnly))
            {
                if ((det.OnlineStatus == DetectorOnlineStatus.Offline) && (!det.scanMode))
                {
                    det.OnlineStatus = DetectorOnlineStatus.Online;
                    //Send notification for detectors removed by scan
                    if (COMPortDataHasArrived != null)
                    {
                        COMPortDataHasArrived(this, new COMPortEventArgs(MessageType.DET_ONLINESTATUS_UPDATE, det));
                    }
                }
                //send notification for detectors discovered by scan
                if (DetectorFound != null)
                {
                    DetectorFound(this, det);
                }
            }
            else if (r == Detector.IncomingMsgResult.noResult)
            {
                if (this.NoResponseFromThisDetector != null)
                {
                    NoResponseFromThisDetector(this, det);
                }
            }
            else
            {   //no error: Detector.IncomingMsgResult.in_progress
                if (this.IncompleteMessageReceived != null)
                {
                    IncompleteMessageReceived(this, det);
                }
            }
        }
        /// <summary>
        /// The reply is cleared before sending so that a failure leaves null, not the previous
        /// task's bytes. Returns the second reply byte, or 0 for no reply, a reply shorter than two
        /// bytes, or a detector in its grace period.
        /// </summary>
        private int SendBHInfoMsg(Detector det)
        {
            if (!det.WithinGracePeriod)
            {
                OutgoingMessage msg;
                IncomingMsg incomingmsg;

                int trxID = _transactionIDManager.NewID(det);
                msg = new OutgoingMessage(det.ComposeGetBHInfoMsg(), 0, DTO);
                msg.AddTransactionID(trxID);
                try
                {
                    //for writing and reading
                    _incomingMsg = null;            //indicate no response
                    incomingmsg = _TransportLayer.Send(msg);
                    _incomingMsg = incomingmsg.AsByteArray;
                    CheckResponse(incomingmsg);
                }
                catch (TimeoutException)
                {
                    HandleTimeout(det, 1);
                    _incomingMsg = null;
                }
                catch (NullReferenceException)
                {
                    _incomingMsg = null;
                }
                try
                {
                    _transactionIDManager.Release(trxID);
                }
                catch (NullReferenceException)
                {/*message was null, IDManager returned null as detector object has been removed*/  }
                try
                {
                    if(_incomingMsg != null)
                    {
                        return _incomingMsg[1];
                    }
                    else
                    {
                        return 0;
                    }
                }
                catch (IndexOutOfRangeException)
                {
                    return 0;
                }
            }
            else
            {
                return 0;
            }
        }

        /// <summary>
        /// Uses DRT as the threshold when the caller gives none.
        /// </summary>
        private void HandleTimeout(Detector det)
        {
            int defaulttimeoutthreshold = DRT;
            HandleTimeout(det, defaulttimeoutthreshold);
        }
        /// <summary>
        /// ForcedOffline detectors are never changed. In scan mode a timeout after some bytes means
        /// an address conflict and clears the flag, while silence raises NoResponseFromThisDetector
        /// so the scan moves on. Outside scan mode the detector is marked timed out and Offline,
        /// and both NoResponseFromThisDetector and DET_ONLINESTATUS_UPDATE are raised.
        /// </summary>
        private void HandleTimeout(Detector det, int timeoutthreshold)
        {
            if (det != null)
            {
                if (det.OnlineStatus == DetectorOnlineStatus.ForcedOffline)
                {
                    //Do not alter the state of a forced offline detector
                    return;
                }
                else if (det.scanMode)
                {/*anybody who responded gets marked directly by Send.Port
                   therefore at this point a timeout indicates a missed detector!*/
                    if (_someResponse)
                    {
                        _someResponse = false;
                        SendAddressConflictNotification(det);
                    }
                    //in case no one responded we have to move on
                    else if (NoResponseFromThisDetector != null)
                    {
                        NoResponseFromThisDetector(this, det);
                    }
                }
                else
                {
                    det.lastRequestTimedOut = true;
                    det.OnlineStatus = DetectorOnlineStatus.Offline;
                    if (NoResponseFromThisDetector != null)
                    {
                        NoResponseFromThisDetector(this, det);
                    }
                    if (COMPortDataHasArrived != null)
                    {
                        COMPortDataHasArrived(this, new COMPortEventArgs(MessageType.DET_ONLINESTATUS_UPDATE, det));
                    }
                }
            }
        }
        /// <summary>
        /// Takes the detector out of scan mode and marks it Online on this port before raising
        /// AddressConflict, so handlers see it as a live detector on this port.
        /// </summary>
        private void SendAddressConflictNotification(Detector det)
        {
            det.OnlineStatus = DetectorOnlineStatus.Online;
            det.scanMode = false;
            det.Port = this;
            if (AddressConflict != null)
            {
                AddressConflict(this, det);           
            }
        }

        /// <summary>
        /// args.Data must hold at least two bytes, which are passed to the randomAddress
        /// instruction. The message is sent with 0 and 0 and no transaction ID, and no reply is
        /// read.
        /// </summary>
        private Detector ResolveAddressConflict(BackgroundWorker worker, COMPortTaskArgs args)
        {
            OutgoingMessage msg;
            Detector det = args.Detector;
            byte[] tmp = det.RunInstruction(Protocol.instructions.randomAddress, new byte[] { args.Data[0], args.Data[1] });

            msg = new OutgoingMessage(tmp, 0, 0);
            _TransportLayer.Send(msg);
            //no need to wait for a response after address conflict has been resolved
            return det;
        }

        /// <summary>
        /// Works in two phases. First a page-info request is sent for each of FWNumOfPages pages,
        /// each reply forwarded as DET_NEWPAGEINFO, with a null-data DET_NEWPAGEINFO at the end.
        /// Then, if the matching INI file lists exactly that many pages, a parameter-info request
        /// is sent for every parameter on each mapped page and each reply is forwarded as
        /// DET_INIFILEDATA.
        /// </summary>
        private Detector ReadIniFile(BackgroundWorker worker, COMPortTaskArgs args)
        {
            OutgoingMessage msg;
            IncomingMsg incomingmsg;
            int trxID;
            Detector det = args.Detector;

            //test for in grace period
            if (det.WithinGracePeriod) return det;
            //only continue if detector is not in grace period

            DateTime starttime = DateTime.Now;
            int trueinidex = 0;
            trxID = 0;
            IniFile inifile = null;

            try
            {
                // progress is 0 during page info, rises per page during parameter info, and
                // returns to -1 at the end.
                det.progress = 0; //signal "in progress" to cache log system
                // Every loop checks CancellationPending, so a TASK_CANCEL stops the read after the
                // current request and suppresses the final events.
                for (int currPage = 0; (currPage < det.FWNumOfPages) && (!worker.CancellationPending); currPage++)
                {
                    byte[] tmp = det.ComposeGetPageInfoMsg(currPage);
                    msg = new OutgoingMessage(tmp, DRT, DTO);
                    trxID = _transactionIDManager.NewID(det);
                    msg.AddTransactionID(trxID);
                    incomingmsg = _TransportLayer.Send(msg);

                    _incomingMsg = incomingmsg.AsByteArray;

                    CheckResponse(incomingmsg);

                    // A timeout thrown between NewID and this Release skips it; the Release after
                    // the catches covers that last ID.
                    _transactionIDManager.Release(trxID);
                    if (COMPortDataHasArrived != null && !worker.CancellationPending)
                    {
                        COMPortDataHasArrived(this, new COMPortEventArgs(MessageType.DET_NEWPAGEINFO, det, _incomingMsg));
                    }

                }

                det.progress = -1;  //signal "Not in progress"
                //notify event subscribers that all messages have been handled
                if (COMPortDataHasArrived != null && !worker.CancellationPending)
                {
                    COMPortDataHasArrived(this, new COMPortEventArgs(MessageType.DET_NEWPAGEINFO, det, null));
                }


                //only load descriptors if the number of pages in the BHInfo correspond to the set of firmwares known to DET-Soft
                //WithinGracePeriod is already checked at the beginning of ReadIniFile
                inifile = _iniFileManager.IniFileFor(det.FWPDID, det.BHFamily);
                // A page-count mismatch throws ELRIVANException, which the catch below logs before
                // returning without the final events.
                if (inifile.ListOfPages.Count == det.FWNumOfPages)
                {
                    for (int index = 0; (index < det.FWNumOfPages) && (!worker.CancellationPending); index++)
                    {
                        trueinidex = inifile.PageNrFromIndex(index);
                        if (trueinidex != -1)
                        {
                            int parammax;

                            // Integer arithmetic: with 4 pages, index 0 to 3 gives 25, 50, 75 and
                            // 100; with 3 pages it gives 33, 66 and 100.
                            det.progress = 100 * (index + 1) / det.FWNumOfPages; //signal "in progress" to cache log system

                            //notify application that detector is about to be refreshed
                            if (COMPortDataHasArrived != null && !worker.CancellationPending)
                            {
                                COMPortDataHasArrived(this, new COMPortEventArgs(MessageType.DET_PROGRESS_UPDATE, det));
                            }

                            //start at 0 if no parameter 0 gets nr 0, etc.
                            parammax = inifile.ParamsOnPage(trueinidex);

                            //possibly handle case where parameters on the page are more than parammax;
                            //by returning a poorly formatted INI file
                            for (int par = 0; (par < parammax) && (!worker.CancellationPending); par++)
                            {
                                //request parameter information belonging to the current index
                                //(which is determined by page index  of the page info
                                //and the parameter index of the parameter info)
                                //reminder: parnr indicates which parameter to get
                                byte[] tmpret = det.GetParamInfo(trueinidex, par);
                                msg = new OutgoingMessage(tmpret, DRT, DTO);
                                trxID = _transactionIDManager.NewID(det);
                                msg.AddTransactionID(trxID);
                                incomingmsg = _TransportLayer.Send(msg);
                                _incomingMsg = incomingmsg.AsByteArray;
                                CheckResponse(incomingmsg);
                                _transactionIDManager.Release(trxID);

                                //notify subscribers
                                if (COMPortDataHasArrived != null && !worker.CancellationPending)
                                {
                                    COMPortDataHasArrived(this, new COMPortEventArgs(MessageType.DET_INIFILEDATA, det, _incomingMsg));
                                }
                            }
                        }//else page not on ini file, no parameter info
                    }//initial for
                }
                else
                {
                    // The message carries both counts, so the log shows which side differs.
                    throw new ELRIVANException(
                        "Unable to load descriptor data: <Number of Pages that can be loaded> " 
                        + inifile.ListOfPages.Count
                        + " != <Number of pages in BHInfo> "
                        + det.FWNumOfPages);
                }
            }
            catch (TimeoutException)
            {
                HandleTimeout(det);
                _incomingMsg = null;
            }
            catch (NullReferenceException)
            {
                _incomingMsg = null;
            }
            catch (ELRIVANException x)
            {
                // The page counts differ: the descriptors are not complete, so they are neither
                // marked read nor saved. The task still ends with DET_DONE.
                if (EventLog != null)
                    EventLog.Add(this, x.Message);
                return det;
            }
            try
            {
                _transactionIDManager.Release(trxID); //in case TimeoutException was thrown
            }
            catch (NullReferenceException)
            {/*message was null, IDManager returned null as detector object has been removed*/  }

            det.progress = -1;  //signal "Not in progress"
            // A timeout or a NullReferenceException still reaches this point, so a read that
            // stopped early is reported complete as well unless it was cancelled. ProcessComplete
            // uses the detector as its sender.
            if (!worker.CancellationPending)
            {
                if (COMPortDataHasArrived != null && !worker.CancellationPending)
                {
                    COMPortDataHasArrived(this, new COMPortEventArgs(MessageType.DET_INIFILEDATA, det, null));
                }

                //notify event subscribers that all messages have been handled
                if (ProcessComplete != null)
                {
                    ProcessComplete(det, TaskType.TASK_READINIFILE);
                }
            }

            return det;
        }

        /// <summary>
        /// Upload sequence: check boot state, enter the boot handler if the application answered,
        /// kill the application, erase it, stream the segments, flush, release and launch. Each
        /// step sets bufferString to a "code#text" message first, because a ELRIVANException
        /// carries that string and the catch splits it into the error position and the text.
        /// </summary>
        private Detector LoadFirmware(BackgroundWorker worker, COMPortTaskArgs args)
        {
            // trxID starts at 0 so the Release calls have a value even if no request was numbered
            // yet.
            int trxID = 0;
            bool detectorAnswering = true;
            string bufferString = String.Empty;
            byte[] eatmsg;
            OutgoingMessage request; //dummy, response not actually needed
            IncomingMsg reply;
            //load firmwarefile: each line is a string; 
            //each string contains a complete message
            //but a message may consist of several strings
            Detector det = args.Detector;
            // The firmware file named by args.DataString is read before the try, so exceptions
            // from Read are not turned into FirmwareUploadDone events.
            _firmwareData = new FirmwareData(args.DataString, det);
            _firmwareData.Read();

            try
            {
                //Send BHInfo message to be sure if detector is in boot mode, send "Run" message if necessary
                SendBHInfoMsg(det);
                // No reply, or one shorter than 20 bytes, counts as the application not answering,
                // and the step that enters the boot handler is skipped.
                if ((_incomingMsg == null) || (_incomingMsg.Length < 20))
                {
                    detectorAnswering = false;
                }

                // If Check fails, nothing is sent and no FirmwareUploadDone is raised; only
                // ProcessComplete follows.
                if (_firmwareData.Check())
                {
                    _firmwareData.ConvertToBinary();
                    if (_firmwareData.FirmwareDataBinary == null)
                    {
                        bufferString = "925#Exception converting firmware file to binary, see 'DET-Soft Log.txt' for details";
                        throw new ELRIVANException(bufferString);
                    }
                    else
                    {
                        if (detectorAnswering)
                        {
                            bufferString = "923#RunInstruction to enter Boothandler mode did not receive 'E5' response";
                            System.Threading.Thread.Sleep(50);
                            // The boot-handler instruction goes through AddToSendQueue with false
                            // and settings 5 and 100. A timeout is expected here and ignored, with
                            // 50 ms pauses before and after.
                            eatmsg = det.RunInstruction(Protocol.instructions.bootHandler, null);
                            request = new OutgoingMessage(eatmsg, 5, 100);
                            try
                            {
                                reply = _TransportLayer.AddToSendQueue(request, false);
                            }
                            catch (TimeoutException)
                            {
                                //it's ok
                            }

                            System.Threading.Thread.Sleep(50);
                        }

                        bufferString = "902#Detector did not respond to Kill Application command";
                        eatmsg = det.ComposeKillApplicationMsg();
                        request = new OutgoingMessage(eatmsg, 6, 10000);
                        trxID = _transactionIDManager.NewID(det);
                        request.AddTransactionID(trxID);

                        // The kill reply is judged from the transport's IncomingSerialPortMsg. If
                        // it is missing or does not start with Complete, a plain TimeoutException
                        // is thrown; its message has no numeric code, so the timeout catch reports
                        // position 0 with the whole message as text.
                        reply = _TransportLayer.AddToSendQueue(request, true);
                        if (_TransportLayer.IncomingSerialPortMsg == null)
                        {
                            throw new TimeoutException();
                        }
                        else if (_TransportLayer.IncomingSerialPortMsg[0] != (byte)Protocol.Responses.Complete)
                        {
                            throw new TimeoutException();
                        }


                        // Try 3 times and continue, only throw exceptions at start and end sections
                        for (int i = 0; i < 3; ++i)
                        {
                            // Up to three erase attempts are made, stopping at the first reply
                            // that starts with Complete. A timed-out attempt clears reply and
                            // moves on, and after three failures the check below throws with code
                            // 903.
                            bufferString = "903#Detector did not respond to Erase Application command";
                            byte erasePagesCount = 0x01;
                            // For one specific firmware file name the erase count byte is 0x0d
                            // instead of 0x01.
                            if (args.DataString.Contains("SYSAZA-3-8-F-B-45-001V00R041C000N001_ENC.txt"))
                            {
                                erasePagesCount = 0x0d;
                            }
                            request = new OutgoingMessage(det.ComposeEraseApplicationMsg(erasePagesCount), 0, 20000);
                            trxID = _transactionIDManager.NewID(det);
                            request.AddTransactionID(trxID);
                            try
                            {
                                reply = _TransportLayer.Send(request);
                            }
                            catch (TimeoutException)
                            {
                                //it's ok
                                reply = null;
                            }

                            try
                            {
                                _transactionIDManager.Release(trxID);
                            }
                            catch (NullReferenceException)
                            { }

                            // A Send that timed out leaves no reply, so the kill's reply is not
                            // taken for the erase's; after three such tries the upload fails.
                            _incomingMsg = (reply != null) ? reply.AsByteArray : null;
                            if ((_incomingMsg != null)
                                && (_incomingMsg[0] == (byte)Protocol.Responses.Complete))
                            {
                                break;
                            }
                        }
                        if ((_incomingMsg == null)
                            || (_incomingMsg[0] != (byte)Protocol.Responses.Complete))
                        {
                            throw new ELRIVANException(bufferString);
                        }

                        System.Threading.Thread.Sleep(75);
                        _firmwareData.StarTime = DateTime.Now;
                        // Subscribed only for the segment phase. Every exit path unsubscribes
                        // again at the end, and removing a handler that is not attached does
                        // nothing.
                        _TransportLayer.SimpleProgressUpdate += new COMPortTRX.SimpleProgressUpdateDelegate(_TransportLayer_SimpleProgressUpdate);

                        // Segments are sent one position at a time through AddToSendQueue with
                        // false. A null reply is accepted; only a reply not starting with Complete
                        // aborts with code 904. Each segment is followed by
                        // FirmwareUploadSleepTimeBetweenSegments of sleep.
                        while ((_firmwareData.Position < _firmwareData.Length) && (!worker.CancellationPending))
                        {
                            bufferString = "904#Detector did not respond to write firmware page command";
                            request = new OutgoingMessage(det.ComposeWriteSegmentMsg(_firmwareData.AtCurrentPosition), 2, 15000);
                            trxID = _transactionIDManager.NewID(det);
                            request.AddTransactionID(trxID);
                            reply = _TransportLayer.AddToSendQueue(request, false);
                            try
                            {
                                _transactionIDManager.Release(trxID);
                            }
                            catch (NullReferenceException)
                            { }

                            if (reply != null)
                            {
                                _incomingMsg = reply.AsByteArray;
                                if (_incomingMsg[0] != (byte)Protocol.Responses.Complete)
                                {
                                    throw new ELRIVANException(bufferString);
                                }
                            }

                            System.Threading.Thread.Sleep(_TransportLayer.FirmwareUploadSleepTimeBetweenSegments);
                            _firmwareData.Position++;
                        }
                    }

                    // A cancelled upload stops streaming, reports CANCELLED with position 15, and
                    // sends neither release nor launch.
                    if (worker.CancellationPending)
                    {
                        if (FirmwareUploadDone != null)
                        {
                            FirmwareUploadDone(det, new FirmwareUploadEvent(FirmwareUploadEvent.FirmwareUploadResult.CANCELLED, "Firmware Upload has been cancelled by user", 15));
                        }
                    }
                    else
                    {
                        //upload has succeeded
                        //always send a last, dummy message to get all segments send over to detector
                        //as the protocol is concerned sendbunch will throw an timeout exception if not all segments have been delivered,
                        //therefore a LAST segment *is* required
                        reply = _TransportLayer.SendBunchOfMessagesAtOnce(null);
                        // A null reply is accepted. A reply that does not start with Complete
                        // throws with the 904 text still in bufferString, because bufferString has
                        // not been changed since the segment loop.
                        if ((reply != null) && (reply.AsByteArray[0] != (byte)Protocol.Responses.Complete))
                        {
                            throw new ELRIVANException(bufferString);
                        }
                        System.Threading.Thread.Sleep(100);
                        
                        bufferString = "905#Unable to release application in detector";
                        // Release uses settings 1 and DTO. A null reply makes the AsByteArray
                        // access throw NullReferenceException, which is only logged and raises no
                        // FirmwareUploadDone.
                        request = new OutgoingMessage(det.ComposeReleaseApplicationMsg(), 1, DTO);
                        trxID = _transactionIDManager.NewID(det);
                        request.AddTransactionID(trxID);
                        reply = _TransportLayer.Send(request); 
                        try
                        {
                            _transactionIDManager.Release(trxID);
                        }
                        catch (NullReferenceException) 
                        {   //reply was null, IDManager returned null as detector object has been removed
                        }
                        _incomingMsg = reply.AsByteArray;
                        if (_incomingMsg[0] != (byte)Protocol.Responses.Complete)
                        {
                            throw new ELRIVANException(bufferString);
                        }

                        System.Threading.Thread.Sleep(50);

                        bufferString = "906#Unable to launch application in detector, try power cycle";
                        // Launch waits with settings 1 and 1000. Failure reports code 906, whose
                        // text asks for a power cycle.
                        request = new OutgoingMessage(det.ComposeLaunchApplicationMsg(), 1, 1000);
                        trxID = _transactionIDManager.NewID(det);
                        request.AddTransactionID(trxID);
                        reply = _TransportLayer.Send(request);
                        _incomingMsg = reply.AsByteArray;
                        try
                        {
                            _transactionIDManager.Release(trxID);
                        }
                        catch (NullReferenceException)
                        {   //reply was null, IDManager returned null as detector object has been removed
                        }
                        if (_incomingMsg[0] != (byte)Protocol.Responses.Complete)
                        {
                            throw new ELRIVANException(bufferString);
                        }

                        System.Threading.Thread.Sleep(50);

                        // Success is reported as SUCCESS with position 16, after progress has been
                        // reset to -1.
                        det.progress = -1;
                        //notify parent/mom that this detector has successfully received a new firmware upload
                        if (FirmwareUploadDone != null)
                        {
                            FirmwareUploadDone(det, new FirmwareUploadEvent(FirmwareUploadEvent.FirmwareUploadResult.SUCCESS, "Firmware Upload completed successfully", 16));
                        }
                        //remove event handlers
                        _TransportLayer.SimpleProgressUpdate -= new COMPortTRX.SimpleProgressUpdateDelegate(_TransportLayer_SimpleProgressUpdate);
                    }
                }
            }
            catch (ELRIVANException x)
            {
                det.AddError(x);
                // The message must be "code#text": the leading number becomes the position
                // reported with FAILED. Every ELRIVANException in this method is built from such
                // a string.
                string[] results = x.Message.Split(new char[] { '#' });
                int position = Convert.ToInt32(results[0]);
                if (FirmwareUploadDone != null)
                {
                    // For "903#Detector did not respond to Erase Application command" this reports
                    // FAILED with position 903 and the text after the '#'.
                    FirmwareUploadDone(det, new FirmwareUploadEvent(FirmwareUploadEvent.FirmwareUploadResult.FAILED, results[1], position));
                }
                _TransportLayer.SimpleProgressUpdate -= new COMPortTRX.SimpleProgressUpdateDelegate(_TransportLayer_SimpleProgressUpdate);
            }
            catch (TimeoutException x)
            {
                det.AddError(x);

                // Timeouts may carry a "code#text" message. One without a numeric prefix, such as
                // the default TimeoutException text, gets position 0 and is reported with its
                // whole message.
                string[] results = x.Message.Split(new char[] {'#'});
                int position;
                try
                {
                    position = Convert.ToInt32(results[0]);
                }
                catch(FormatException)
                {
                    position = 0;
                }

                if (FirmwareUploadDone != null)
                {
                    if (results.Length > 1)
                    {
                        FirmwareUploadDone(det, new FirmwareUploadEvent(FirmwareUploadEvent.FirmwareUploadResult.TIMEOUT, results[1], position));
                    }
                    else
                    {
                        FirmwareUploadDone(det, new FirmwareUploadEvent(FirmwareUploadEvent.FirmwareUploadResult.TIMEOUT, results[0], position));
                    }
                }
                _TransportLayer.SimpleProgressUpdate -= new COMPortTRX.SimpleProgressUpdateDelegate(_TransportLayer_SimpleProgressUpdate);
            }
            catch (NullReferenceException)
            {
                // This case is only logged; no FirmwareUploadDone is raised, although
                // ProcessComplete still follows.
                this.EventLog.Add(this,"suffered NullReferenceException in COMPort.LoadFirmware()");
            }

            // Unsubscribing again here is harmless even when a catch already did it, because
            // removing an absent handler changes nothing.
            _TransportLayer.SimpleProgressUpdate -= new COMPortTRX.SimpleProgressUpdateDelegate(_TransportLayer_SimpleProgressUpdate);
            //notify parent/mom that this RunWorkerAsync has ended
            if (_transactionIDManager != null)
            {
                // All transaction IDs are cleared after an upload, whatever the outcome, unless
                // the manager was already dropped by a close.
                _transactionIDManager.Clear();
            }
            if (ProcessComplete != null)
            {
                ProcessComplete(det, TaskType.TASK_UPLOADFIRMWARE);
            }
            return det;
        }
 
        /// <summary>
        /// Passes the transport's segment index and the ProgressUpdate event to FirmwareData, which
        /// computes and raises the progress.
        /// </summary>
        void _TransportLayer_SimpleProgressUpdate(object sender, int currentMessageIndex)
        {
            _firmwareData.UpdateProgress(ProgressUpdate, this, currentMessageIndex);
        }

        /// <summary>
        /// Cancels the worker without clearing _restartWorkerThread, so RunWorkerCompleted starts
        /// it again; only Close keeps it stopped. It throws if no worker was ever created.
        /// </summary>
        internal void SendDisconnectNotice()
        {
            //cancel workerthread, but get it back for elegant destruction in COMPort.Close
            _workerthread.CancelAsync();
            if (PortStatusUpdate != null)
            {
                PortStatusUpdate.Invoke(this, new PortStatusChangeEvent(_portName, PortStatusChangeEvent.NewStatus.Disconnected));
            }
        }

        /// <summary>
        /// Passes straight through to the transport's ReleaseSemaphore and returns its result.
        /// </summary>
        public bool ReleaseTXRXSemaphore()
        {
            return _TransportLayer.ReleaseSemaphore();
        }

        /// <summary>
        /// Applies the reply's flags in order: checksum error, opaque, nothing, complete. A null
        /// detector lookup in the first three is swallowed. In the complete branch a null detector
        /// propagates as NullReferenceException, which each caller catches as no reply.
        /// </summary>
        private void CheckResponse(IncomingMsg msg)
        {
            if (msg.ChecksumError == true) //port has flagged checksumerror, not the transportlayer
            {
                try
                {
                    Detector det = _transactionIDManager.GetByID(msg.TransactionID);
                    if (det.scanMode)
                    {
                        SendAddressConflictNotification(det);
                    }
                    else
                    {
                        det.AddCheckSumError();
                    }
                }
                catch (NullReferenceException)
                {
                }
            }
            // Opaque data means some device answered, which HandleTimeout uses to tell a conflict
            // from silence during a scan.
            if (msg.IsOpaque == true)
            {
                _someResponse = true;
            }
            // An empty reply outside scan mode counts a timeout and throws TimeoutException out of
            // CheckResponse, so the caller's timeout catch runs. In scan mode it passes silently.
            if (msg.IsNothing == true)
            {
                try
                {
                    Detector det = _transactionIDManager.GetByID(msg.TransactionID);
                    if (!det.scanMode)
                    {/*anybody who responded gets marked directly by Send.Port
                       therefore at this point a timeout indicates a missed detector!*/
                        det.AddTimout();
                        throw new TimeoutException();
                    }
                }
                catch (NullReferenceException)
                {
                }
            }
            // A complete reply brings an Offline detector back Online and reports it;
            // ForcedOffline is left unchanged.
            if (msg.IsComplete == true)
            {
                Detector det = _transactionIDManager.GetByID(msg.TransactionID);
                if (det.OnlineStatus == DetectorOnlineStatus.Offline)
                {
                    det.OnlineStatus = DetectorOnlineStatus.Online;
                    if (COMPortDataHasArrived != null)
                    {
                        COMPortDataHasArrived(this, new COMPortEventArgs(MessageType.DET_ONLINESTATUS_UPDATE, det));
                    }
                }
            }
        }

        /// <summary>
        /// Queries WMI Win32_PnPEntity for device names containing "(COM". It returns the first
        /// name that contains this port's name in parentheses, such as "USB Serial Port (COM3)" for
        /// COM3, or the plain port name when there is no match. Devices whose Name cannot be read
        /// are skipped.
        /// </summary>
        public string ToEnhancedString()
        {
            Management.ManagementClass  mgmtClass     = new Management.ManagementClass("Win32_PnPEntity");
            Management.ManagementObjectCollection mgmtObjects   =   mgmtClass.GetInstances();
            var namestrings = new List<string>();
            
            foreach ( Management.ManagementObject mgmtObject in  mgmtObjects)
            {
                try
                {
                    object fieldValue = mgmtObject.GetPropertyValue("Name");

                    string    fieldData   = fieldValue.ToString();
                    if (fieldData.Contains("(COM") == true)
                    {
                        namestrings.Add(fieldData);
                    }
                }
                catch (Exception) 
                {
                    //Windows Management stuff was not valid for this device
                    //This occurs regularly and should be ignored
                }
            }

            foreach (string str in namestrings)
            {
                // The closing parenthesis keeps COM1 from matching a device listed as "(COM12)".
                if (str.Contains("(" + this.ToString() + ")") == true )
                    return  string.Copy(str) ;
            }

            return this.ToString();
        }
    }
}
