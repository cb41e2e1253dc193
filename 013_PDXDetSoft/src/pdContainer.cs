/*
 * Ties one detector to one serial port and relays what happens on its base station to the owner,
 * always with the detector as sender. Start loads the settings, opens the application log and
 * creates the poller. It then hooks four base-station events and asks the owner to place the
 * detector list form. The poller can send close, start or restart commands back, which tear down
 * or rebuild the poller. Stop unhooks the same four events and sends a close to the base station.
 * _isRunning makes repeated Start or Stop calls do nothing.
 */
using System;
using System.Windows.Forms;
using System.Reflection;
using LorbeTec;
using IxviRen;
using ParamGridView;
using TelmeTro;

namespace PD_X_DetSoft
{
    public class pdContainer
    {
        /// <summary>
        /// Raised once per Start, with the detector as sender and the base station's tnListForm as
        /// the form.
        /// </summary>
        public delegate void FormPositionRequestDelegate(object sender, System.Windows.Forms.Form  frm);
        public event FormPositionRequestDelegate FormPositionRequest;
        private COMPort _port;
        private Detector _det;
        private PdPoller _pdPoller;
        public delegate void NewBaseStationFoundDelegate(object sender, BaseStation bs);
        public event NewBaseStationFoundDelegate NewBaseStationFound;
        public event NewPODFoundDelegate NewPODFound;
        public event PODRemovedDelegate PODRemoved;
        public event ContainerDisposedDelegate ContainerDisposed;
        public event CIKUpdateDelegate CIKUpdate;
        public event HttpUplinkStatusChangedDelegate HttpUplinkStatusChanged;
        
        public delegate void HttpUplinkStatusChangedDelegate(object sender, bool lastUpdateSucceeded);
        public delegate void SNUpdateDelegate(object sender, TelmeTro.IBaseStation bs);
        public event SNUpdateDelegate SerialNumberUpdate;        
        
        private logFile _appLogFile;
        private logHelper _logHelper;
        public object Tag;

        /// <summary>
        /// Static, so every container shares one settings object, and each Start replaces it with a
        /// freshly loaded one.
        /// </summary>
        public static settings _settings;
        private bool _isRunning;

        public TelmeTro.HttpDataAPI httpDataAPI;

        public delegate void NewPODFoundDelegate(object sender, tn pod);
        public delegate void PODRemovedDelegate(object sender, tn pod);
        public delegate void CIKUpdateDelegate(object sender, TelmeTro.IBaseStation bs);
        public delegate void ContainerDisposedDelegate(object sender);
               

        public pdContainer(COMPort port, Detector det)
        {
            _port = port;
            _det = det;
            _isRunning = false;
        }

       
        /// <summary>
        /// Handles commands that the poller raises. close shuts the poller, drops it and tells the
        /// owner that the container is gone. start builds a poller only when none exists and hooks
        /// this same handler, so later commands come back here. Unlike Start, this path does not
        /// hook the base-station events.
        /// </summary>
        void _pdPoller_detSoftEvent(object sender, TeDetSoftEvent Event)
        {
            switch (Event)
            {
                case TeDetSoftEvent.close:
                    if (_pdPoller != null) _pdPoller.Close();
                    _pdPoller = null;
                    if (ContainerDisposed != null)
                        ContainerDisposed(this);
                    break;
                case TeDetSoftEvent.start:                   
                    if (_pdPoller == null)
                    {
                        _pdPoller = new PdPoller(_port.thePort,  new Event_OnApplicationInfo(addAppLog), _det);                        
                        _pdPoller.detSoftEvent += new Event_DetSoft(_pdPoller_detSoftEvent);
                    }
                    break;
                // close must run first so that start finds _pdPoller null and builds a fresh one.
                // In the reverse order, start would keep the old poller and close would then shut
                // it, leaving none.
                case TeDetSoftEvent.restart:
                    _pdPoller_detSoftEvent(this, TeDetSoftEvent.close);
                    _pdPoller_detSoftEvent(this, TeDetSoftEvent.start);                   
                    break;
            }
        }

        /// <summary>
        /// Returns null before Start or after a close command has dropped the poller.
        /// </summary>
        public BaseStation GetBaseStation()
        {
            if (_pdPoller != null)
                return _pdPoller.getBs();
            return null;
        }

        // log-event
        public void addAppLog(String info)
        {
            // Failures are swallowed, including the null log file before Start, so logging never
            // interrupts the caller.
            try
            {
                _appLogFile.logLn(DateTime.Now, info);
            }
            catch 
            {
            }
        }

       

        // Methods
        public void Start()
        {
            // A second Start returns before anything is reloaded or resubscribed.
            if (_isRunning)
                return; // Double initiation?

            _settings = new settings();
            _settings.Load();

            // The log header carries the program name and the executing assembly's version.
            _appLogFile = new logFile("AppLogFile_",
                                        null,
                                        "PD-X Test Software" +
                                        "\nVersion; " + Assembly.GetExecutingAssembly().GetName().Version.ToString() +
                                        ";\n");
                                                                                    
            // The poller receives addAppLog as its callback for application messages, so they land
            // in the same log file.
            _pdPoller = new PdPoller(_port.thePort, 
                                    new Event_OnApplicationInfo(addAppLog), 
                                    _det);
                        
#region Check Events BS
            // Stop removes exactly these four handlers. Removing a newly built delegate works
            // because delegates compare equal by target and method.
            _pdPoller.getBs().ResourceChanged += new BaseStation.ResourceChangedDelegate(pdContainer_ResourceChanged);
            _pdPoller.getBs().CIKUpdate += new BaseStation.CIKUpdateDelegate(pdContainer_CIKUpdate);
            _pdPoller.getBs().SerialNumberUpdate += new BaseStation.SNUpdateDelegate(pdContainer_SerialNumberUpdate);
            _pdPoller.getBs().HttpUplinkStatusChanged += new BaseStation.HttpUplinkStatusChangedDelegate(pdContainer_HttpUplinkStatusChanged);
#endregion
           
            _pdPoller.detSoftEvent += new Event_DetSoft(_pdPoller_detSoftEvent);

            // The owner places and titles the container's window, the detector list.
            if (FormPositionRequest != null)
                FormPositionRequest(_det, _pdPoller.getBs().tnListForm);
           
            // Set only after every step above succeeds, so an exception here leaves the container
            // not running and Start can be called again.
            _isRunning = true;
        }
                
        public void Stop()
        {
            if (!_isRunning) return;
            if (_pdPoller != null)
                try
                {
                    // Any exception during teardown is swallowed, and _isRunning is still cleared
                    // afterwards.
                    BaseStation bs = _pdPoller.getBs();
                    if (bs != null)
                    {                        
                        bs.ResourceChanged -= new BaseStation.ResourceChangedDelegate(pdContainer_ResourceChanged);
                        bs.CIKUpdate -= new BaseStation.CIKUpdateDelegate(pdContainer_CIKUpdate);
                        bs.SerialNumberUpdate -= new BaseStation.SNUpdateDelegate(pdContainer_SerialNumberUpdate);
                        bs.HttpUplinkStatusChanged -=new BaseStation.HttpUplinkStatusChangedDelegate(pdContainer_HttpUplinkStatusChanged);
                    }                    
                                         
                    // Sends a close event to the base station after its handlers are detached.
                    if (_pdPoller != null)
                        bs.eventHandler(this, TePdBsEvent.close, null,null);
                }
                catch
                {
                }
            _isRunning = false;
        }

       
        /// <summary>
        /// Logs every resource change. A new pod gets its status updates logged and is announced
        /// through NewPODFound. A deleted pod is announced through PODRemoved. Other event kinds
        /// are only logged.
        /// </summary>
        void pdContainer_ResourceChanged(object sender, tn resource, BaseStation.ResourceEvent re)
        {
            _appLogFile.logLn(DateTime.Now, "DebugResourceChange;" + resource.mac + ";" + re.ToString());
            if (re == BaseStation.ResourceEvent.New)            
                resource.StatusUpdate += new PODStatusUpdateDelegate(resource_StatusUpdate);
            
            if ((re == BaseStation.ResourceEvent.New) && (NewPODFound != null))              
                NewPODFound(_det, resource);
                
            if ((re == BaseStation.ResourceEvent.Delete) && (PODRemoved != null))
                PODRemoved(_det, resource );                
        }

        /// <summary>
        /// The cik string is not passed on. Subscribers get the base station itself, and the cast
        /// throws if the sender is not an IBaseStation.
        /// </summary>
        void pdContainer_CIKUpdate(object sender, string cik)
        {            
            if(CIKUpdate != null)
                CIKUpdate(_det, (TelmeTro.IBaseStation)sender);
        }

        void pdContainer_SerialNumberUpdate(object sender, string SN)
        {                   
            if (SerialNumberUpdate != null)
                SerialNumberUpdate(_det, (TelmeTro.IBaseStation)sender);
        }


        void pdContainer_HttpUplinkStatusChanged(object sender, bool lastUpdateSucceeded)
        {
            if (HttpUplinkStatusChanged != null)
                HttpUplinkStatusChanged(_det, lastUpdateSucceeded);
        }

        /// <summary>
        /// Logs the pod's mac and its raw status byte. Errors, including a sender that is not a tn,
        /// are swallowed.
        /// </summary>
        void resource_StatusUpdate(object sender, PODStatusByte newStatus)
        {
            try
            {
                tn pod = (tn)sender;
                _appLogFile.logLn(DateTime.Now, "DebugStatusUpdate;" + pod.mac + ";" + newStatus.AsByteValue);
            }
            catch { }
        }
    }    
}
