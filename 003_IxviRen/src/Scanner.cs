using System;
using System.Collections.Generic;
using System.Threading;
using System.Globalization;
using LorbeTec;


namespace IxviRen
{
    #region Scanner Class

    /// <summary>
    /// Scanning a serial port for connected (VIP) devices
    /// </summary>
    public class Scanner
    {
        #region EventHandlerDelegate Types

		/// <summary>
		/// Delegate to trigger DetectorFound
		/// </summary>
		/// <param name="sender">this Object</param>
		/// <param name="det">the detector that was found</param>
		public delegate void DetectorFoundEventHandler(object sender, Detector det);

        /// <summary>
        /// Delegate to trigger AddressConflict
        /// </summary>
        /// <param name="sender">this object</param>
        /// <param name="det">the detector with the conflicting address</param>
		public delegate void AddressConflictEventHandler(object sender, Detector det);

        /// <summary>
        /// Delegate to trigger ScanComplet
        /// </summary>
        /// <param name="sender">this object</param>
		public delegate void ScanCompletEventHandler(object sender);

        /// <summary>
        /// Delegate to trigger ScanAbort
        /// </summary>
        /// <param name="sender">this object</param>
        public delegate void ScanAbortDelegate(object sender);

        /// <summary>
        /// Delegate to trigger ScanProgressUpdate
        /// </summary>
        /// <param name="sender">this Object</param>
        /// <param name="percentage">0..100</param>
        /// <param name="remainder">remaining time in seconds</param>
		public delegate void ScanProgressUpdateEventHandler(object sender, int percentage, int remainder);

        /// <summary>
        /// Delegate  to trigger UnknownFound eventhandler
        /// </summary>
        /// <param name="sender">This object</param>
        /// <param name="det">the detector that sent an incomplete message</param>
        public delegate void UnknownFoundEventHandler(object sender, Detector det);

        /// <summary>
        /// Delegate to trigger NoDeviceFound eventhandler
        /// </summary>
        /// <param name="sender">This object</param>
        /// <param name="det">the detector that did not respond</param>
        public delegate void NoDeviceFoundDelegate(object sender, Detector det);

        /// <summary>
        /// Type of scan
        /// </summary>
        public enum ScanModeEnum : byte
        {
            /// <summary>
            /// RENVINEX ping scan
            /// </summary>
            RENVINEX = 0,
            /// <summary>
            /// TLS ping scan
            /// </summary>
            TLS = 1
        }
        #endregion

        #region Events

        /// <summary>
        /// Fired when a detector responded to the scan
        /// </summary>
        public event DetectorFoundEventHandler DetectorFound;
        /// <summary>
        /// Fired when more than one device answered on the same address
        /// </summary>
        public event AddressConflictEventHandler AddressConflict;
        /// <summary>
        /// Fired when the scan has finished or was cancelled
        /// </summary>
        public event ScanCompletEventHandler ScanComplet;
        /// <summary>
        /// Fired when the scan was aborted because of a port error
        /// </summary>
        public event ScanAbortDelegate ScanAbort;
        /// <summary>
        /// Fired for every address that is probed
        /// </summary>
        public event ScanProgressUpdateEventHandler ScanProgressUpdate;
        /// <summary>
        /// Fired when an incomplete message was received
        /// </summary>
        public event UnknownFoundEventHandler UnknownFound;
        /// <summary>
        /// Fired when no device responded on an address
        /// </summary>
        public event NoDeviceFoundDelegate NoDeviceFound;
        #endregion

        #region Function Members

        private Scanner()
        {
            ScanMode = ScanModeEnum.TLS;
            FirstID = 1;
            LastID = 20;
            Retries = 0;
            _port = null;
            _timer = new SelbeFenTimer(timerExpired);
            _startTime = DateTime.Now;
            DetectorList = new List<Detector>();
            // The UI culture of the creating thread is recorded so that timer callbacks running on
            // other threads can be switched to match it.
            _mainThreadCulture = Thread.CurrentThread.CurrentUICulture.Name;
        }

        /// <summary>
        /// Constructor requiring only and mandatory a connected/open serial port as parameter
        /// </summary>
        /// <param name="port">the serial communication port to use</param>
        public Scanner(COMPort port)
            : this()
        {
            _port = port;
            // A port error aborts the scan through this handler.
            this._port.PortStatusUpdate += new COMPort.PortStatusUpdateDelegate(_port_PortStatusUpdate);
        }

        /// <summary>
        /// Constructor with port + mandatory networkaddress range to scan
        /// </summary>
        /// <param name="port">port + type of port to use for scanning</param>
        /// <param name="First">optional ID address range: starting point for ping, default is 1</param>
        /// <param name="Last">optional ID address range: ending point of ping, default is 20</param>
        public Scanner(COMPort port, int First, int Last)
            : this(port)
        {
            FirstID = First;
            LastID = Last;
        }


        void _port_PortStatusUpdate(object sender, PortStatusChangeEvent e)
        {
            PortStatusChangeEvent.NewStatus stat = e.newStatus;
            switch (stat)
            {
                case PortStatusChangeEvent.NewStatus.Closed:
                    this.Abort();
                    break;
                default:
                    break;
            }
        }
        /// <summary>
        /// Begin the probing the network for devices by sending out ping responses for address ID
        /// </summary>
		public void BeginScan()
		{
            this._startTime = DateTime.Now;
            _currentID = FirstID;
            // Port events are attached on each BeginScan and detached on completion, Cancel or
            // Abort. Without that balance, repeated scans would receive duplicate callbacks.
            AttachToPortEvents(this._port);
            DetectorList.Clear();

            try
            {
                // The first probe starts immediately. If a previous scan disposed the timer, a
                // fresh timer is created, but no probe is started in that call.
                _timer.ExpireNow();
            }
            catch (ObjectDisposedException e)
            {
                _timer = new SelbeFenTimer(timerExpired);
            }//close try catch

		} //END method BeginScan



        private void timerExpired(object arg)
        {
            // Localized text raised from this callback then follows the culture of the thread that
            // created the scanner.
            if (String.Compare(_mainThreadCulture, Thread.CurrentThread.CurrentUICulture.Name) != 0)
            {
                Thread.CurrentThread.CurrentUICulture = new CultureInfo(_mainThreadCulture);
            }

            // The address range is exhausted, so the timer is disposed and a later BeginScan needs
            // the recovery path above.
            if (_currentID > LastID)
            {
                _timer.Dispose();
                DetachFromPortEvents(this._port);
                if (ScanComplet != null)
                {
                    ScanComplet(this);
                }
            }
            else
            {
                int remainder = 10;
                int percentage = 0;
                int progress = _currentID - FirstID;
                if (progress > 0)
                {
                    // The remaining time is extrapolated from the average time per address so far.
                    // For example, 10 s for 5 of 20 addresses gives 10*(19-5)/5 = 28 s. Before the
                    // first address has completed, the default of 10 s is used.
                    remainder = (int)(DateTime.Now - _startTime).TotalSeconds * (LastID - FirstID - progress) / progress;
                }
                // A range of a single address would divide by zero, so the divisor is forced to 1.
                percentage = 100 * (_currentID - FirstID) / (LastID - FirstID == 0 ? 1 : (LastID - FirstID)); //division check in case of one address 1+1-1
                if (ScanProgressUpdate != null)
                {
                    ScanProgressUpdate(this, percentage, remainder);
                }

                Detector det = new Detector(_currentID, this._port);


                // Each address gets a new Detector in scan mode. Its result handler re-arms the
                // timer, so the next address is probed only after a reply or a timeout for this
                // one.
                det.scanMode = true;
                _probed = det;
                det.OnlineStatusChanged += new Detector.OnlineStatusChangedEventHandler(det_OnlineStatusChanged);

                if (ScanMode == ScanModeEnum.RENVINEX)
                    this._port.PingDetector(det); // response, detectorFound-> det_OnlineStatusChanged
                else
                    det.SendRawMsgASync(det.ComposeTLSPing());
                              

                // The ID is advanced after sending, so the next timer expiry probes the following
                // address.
                _currentID++;

            }
        }


        /// <summary>
        /// Stops the scan and fires ScanComplet
        /// </summary>
        public void Cancel()
        {
            DetachFromPortEvents(this._port);
            _timer.Stop();
            this._port.PortStatusUpdate -= new COMPort.PortStatusUpdateDelegate(_port_PortStatusUpdate);
            if (ScanComplet != null)
            {
                ScanComplet(this);
            }

        }

        private void Abort()
        {
            DetachFromPortEvents(this._port);
            try
            {
                _timer.Stop();
            }
            catch (ObjectDisposedException e)
            {

            }//close try catch
            this._port.PortStatusUpdate -= new COMPort.PortStatusUpdateDelegate(_port_PortStatusUpdate);
            if (ScanAbort != null)
            {
                ScanAbort(this);
            }
        }


        #region Callback Functions

		private void _port_DetectorFound(object sender, Detector det)
		{
            // A probed detector may be reported twice (timeout and empty reply); only the first report moves the scan on.
            if (det != _probed) return;
            _probed = null;
            // Unsubscribing first keeps the same detector from advancing the scan twice through
            // both the port event and its own status change.
            det.OnlineStatusChanged -= new Detector.OnlineStatusChangedEventHandler(det_OnlineStatusChanged); //prevent multiple calls on online status

            DetectorList.Add(det);
            if (DetectorFound != null)
            {
                DetectorFound(this, det);
            }
            // Scan mode is cleared only for detectors that were found and kept.
            det.scanMode = false;
            _timer.ExpireNow();
        }

        /// <summary>
        /// Continues the scan when the online status of a probed detector changes
        /// </summary>
        /// <param name="sender">the probed detector</param>
        /// <param name="newStatus">the new online status</param>
        private void det_OnlineStatusChanged(object sender, DetectorOnlineStatus newStatus)
        {
            Detector det = sender as Detector;
            if (det != _probed) return;
            _probed = null;
            det.OnlineStatusChanged -= new Detector.OnlineStatusChangedEventHandler(det_OnlineStatusChanged); //prevent multiple calls on online status
            
            // Any status change of the probed detector moves the scan on to the next address.
            _timer.ExpireNow();
        }

        /// <summary>
        /// Handles an address collision reported by the port
        /// </summary>
        /// <param name="sender">The port</param>
        /// <param name="det">the detector with the conflicting address</param>
        private void _port_AddressConflict(object sender, Detector det)
        {
            if (det != _probed) return;
            _probed = null;
            det.OnlineStatusChanged -= new Detector.OnlineStatusChangedEventHandler(det_OnlineStatusChanged); //prevent multiple calls on online status
            // Conflicting detectors are still listed, but they are marked as unknown.
            det.MakeUnknown();
            DetectorList.Add(det);
            if (AddressConflict != null)
            {
                AddressConflict(this, det);
            }
            _timer.ExpireNow();
        }

        /// <summary>
        /// Handles an incomplete message reported by the port
        /// </summary>
        /// <param name="sender">The port</param>
        /// <param name="det">the detector that sent the message</param>
        private void _port_IncompleteMessageReceived(object sender, Detector det)
        {
            if (det != _probed) return;
            _probed = null;
            det.OnlineStatusChanged -= new Detector.OnlineStatusChangedEventHandler(det_OnlineStatusChanged); //prevent multiple calls on online status
            if (UnknownFound != null)
            {
                UnknownFound(this, det);
            }
            _timer.ExpireNow();
        }

        void _port_NoResponseFromThisDetector(object sender, Detector det)
        {
            if (det != _probed) return;
            _probed = null;
            det.OnlineStatusChanged -= new Detector.OnlineStatusChangedEventHandler(det_OnlineStatusChanged); //prevent multiple calls on online status
            if (NoDeviceFound != null)
            {
                NoDeviceFound(this, det);
            }
            _timer.ExpireNow();
        }
        #endregion

        private void AttachToPortEvents(COMPort port)
        {
            _port.DetectorFound += new COMPort.DetectorFoundDelegate(_port_DetectorFound);
            _port.IncompleteMessageReceived += new COMPort.IncompleteMsgReceivedDelegate(_port_IncompleteMessageReceived);
            _port.AddressConflict += new COMPort.AddressConflictEventHandler(_port_AddressConflict);
            _port.NoResponseFromThisDetector +=new COMPort.NoResponseFromThisDetectorEventHandler(_port_NoResponseFromThisDetector);
        }

        private void DetachFromPortEvents(COMPort port)
        {
            _port.DetectorFound -= new COMPort.DetectorFoundDelegate(_port_DetectorFound);
            _port.IncompleteMessageReceived -= new COMPort.IncompleteMsgReceivedDelegate(_port_IncompleteMessageReceived);
            _port.AddressConflict -= new COMPort.AddressConflictEventHandler(_port_AddressConflict);
            _port.NoResponseFromThisDetector -= new COMPort.NoResponseFromThisDetectorEventHandler(_port_NoResponseFromThisDetector);
        }

        ~Scanner()
        {
            Console.WriteLine("output");
        }
        #endregion

        #region Member Variables
        #region Public

        /// <summary>
        /// A collection of detectors as a result of the scan that can be formatted in the GUI
        /// </summary>
        public List<Detector> DetectorList;

        /// <summary>
        /// The first ID to try in the scan (default is 1)
        /// </summary>
        public int FirstID;
        /// <summary>
        /// The last ID to try in the scan (default is 20)
        /// </summary>
        public int LastID;
        /// <summary>
        /// If more than one retry is required in RENVINEX (default is 0)
        /// </summary>
        public int Retries;
        /// <summary>
        /// Either RENVINEX or TLS scan 
        /// </summary>
        public ScanModeEnum ScanMode;
        
        /// <summary>
        /// Copy of reference to the serial port used for the scan
        /// </summary>
        public COMPort port { get { return _port; } }

        #endregion //public memberdata

        #region Private

        private COMPort _port;								//The serial port being used for this scan
		private int _currentID;								//The current ID being queried on this scan
		private SelbeFenTimer _timer;
	    private DateTime _startTime;
        private string _mainThreadCulture;
        private Detector _probed;
        #endregion //private memberdata
        #endregion //Member Variables
    }
    #endregion //Scanner Class
}//end namespace IxviRen
