/*
 * Drives one base station over an RS-485 poller and mirrors its detector nodes into a local list
 * window and, for one device family, into a cloud data API. work() is a state machine that the
 * caller runs repeatedly: it resets and initialises the link, polls for data frames, runs one
 * queued job from bsJobList, then lets each node do its own work until the 500 ms poll interval
 * lapses. Requests from the list form, from the nodes and from this class itself all enter through
 * eventHandler, which handles some at once and queues the rest for doOwnJob. Once started, a
 * one-shot timer runs TimerExpired about every 500 ms; it reads cloud access data and the CIK
 * through queued jobs, then sends per-node status changes that newData places in a mutex-guarded
 * queue. All bus traffic goes through the pdPollerEvent subscriber, which is invoked without a
 * null check.
 */
namespace PD_X_DetSoft
{
    using TelmeTro;
    using IxviRen;
    using LorbeTec;
    using Newtonsoft.Json;
    using PD_X_DetSoft.Properties;
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using System.Text;
    using System.Threading;
    using System.Windows.Forms;

    /// <summary>
    /// Implements IBaseStation for a single local base station; its nodes are tn objects, created
    /// lazily from incoming frames or added by jobs.
    /// </summary>
    public class BaseStation : IBaseStation
    {
        /// <summary>
        /// Holds one PODStatusByte per node, added in searchTnBuildIfNotExist when the node is
        /// first created.
        /// </summary>
        internal Dictionary<tn, PODStatusByte> _statusByteByPODDict;
        /// <summary>
        /// Local node list in display order; list indexes coming from the form and from jobs are
        /// indexes into this list.
        /// </summary>
        private List<tn> tnList;
        /// <summary>
        /// Round-robin position used by the TnJob state; clearLokalTnList puts it back to 0 so it
        /// stays inside the emptied list.
        /// </summary>
        private int actualTn;
        internal tnListForm tnListForm;
        /// <summary>
        /// Current state of work(); smStatusOld holds the last state shown, so the GUI is refreshed
        /// only when the state changes.
        /// </summary>
        private BsStatus smStatus;
        private BsStatus smStatusOld;
        /// <summary>
        /// Bus address put into every frame this class builds; it comes from det.IDOfDetector in
        /// the constructor.
        /// </summary>
        private byte rs485Adr;
        private byte tlsStatus;
        private string lastUpLoadFile;
        private DateTime netWorkTimeNextCheck;
        private TimeSpan netWorkTimeCheckInterval;
        private DateTime autoPictureNextCheck;
        private DateTime dataPollingNextCheck;
        private TimeSpan dataPollingCheckIntervall;
        /// <summary>
        /// FIFO of pending jobs. eventHandler appends, doOwnJob takes element 0, and the mutex
        /// guards add and remove.
        /// </summary>
        private List<bsJobElement> bsJobList;
        private Mutex mutexBsJobList;
        private BsDump bsDump;
        /// <summary>
        /// Remaining RF queue length last reported by a non-data frame; the flag stays false until
        /// the first such report, so the GUI omits the number until then.
        /// </summary>
        private int rfQueRestSize;
        private bool rfQueRestSizeValid;
        private string LoadTnListPfad;
        /// <summary>
        /// Largest job-queue length seen so far; once it passes 100, addJob sets alert, and nothing
        /// in this class clears it.
        /// </summary>
        private int jobQueueMax;
        private volatile bool alert;
        private volatile bool warning;
        /// <summary>
        /// Count of consecutive polls without a valid reply; diagnosRxNotReceived forces a reset
        /// once it passes 10.
        /// </summary>
        private int noAnserFromBs;
        private int tlsResetCnt;
        /// <summary>
        /// When true, shell text from the station is not printed to the list window, though it is
        /// still passed to onApplicationInfo.
        /// </summary>
        private bool shellInfoOff;
        private PD_X_DetSoftSettings settings;
        private DateTime statusPageNextCheck;
        private TimeSpan statusPageCheckInterval;
        private bool bsRevisionKnown;
        /// <summary>
        /// Last HTTP link state reported, kept so HttpUplinkStatusChanged fires only on a change.
        /// </summary>
        private bool _httpLinkEstablished;
        private picViewer pictureViewer;
        private HttpDataAPI _httpDataAPI;
        /// <summary>
        /// One-shot timer driving TimerExpired; each run re-arms it for 500 ms, and the close event
        /// stops and disposes it.
        /// </summary>
        private System.Threading.Timer _timer;
        /// <summary>
        /// Guards _queueWithPODsForCloudUpdate, which newData fills on the polling side and
        /// TimerExpired drains on the timer thread.
        /// </summary>
        private Mutex _mutexForPODStatusChangeToCloudQueue;
        private Queue<tn> _queueWithPODsForCloudUpdate;
        /// <summary>
        /// Semicolon-separated access data read from the station; fields 0 and 2 are parsed for
        /// vendor and serial number.
        /// </summary>
        private string _cloudAccessString;
        /// <summary>
        /// Cloud key, 40 characters when valid; volatile because the timer thread writes it and
        /// other threads read it through key.
        /// </summary>
        private volatile string _cik;
        private string _serialNumber;
        private int _bhFamily;
        private bool InTimer;
        /// <summary>
        /// Seconds between cloud message-queue checks while no status update is pending.
        /// </summary>
        private const int SyncIntervalMaxTimeSpan = 30;
        /// <summary>
        /// Next time a cloud message-queue check is allowed; the first one comes 35 s after
        /// construction.
        /// </summary>
        private DateTime _timeForSync;
        /// <summary>
        /// Earliest time for the next CIK activation attempt; it starts 23 s after construction and
        /// is then spaced by 20 to 39 s.
        /// </summary>
        private DateTime _timeForCIKCheck;
        /// <summary>
        /// State of the cloud sequence NotSet, SNVendorRetrieved, CIKValid or CIKInvalid;
        /// DontUseCloud makes TimerExpired do nothing.
        /// </summary>
        private CloudStatus _cloudStatus;
        private Point _rfDataPos;
        public Event_OnApplicationInfo onApplicationInfo;
        private bool snifferOn;
        /// <summary>
        /// Carries every frame exchange and poller command; the subscriber fills the frame's reply
        /// fields before returning, and callers read them right after the call.
        /// </summary>
        internal event Event_PdPoller pdPollerEvent;

        /// <summary>
        /// Raised with the node and event when a node's local resource status changes; only
        /// tnResourceChange handling raises it.
        /// </summary>
        public event ResourceChangedDelegate ResourceChanged;

        public event CIKUpdateDelegate CIKUpdate;

        /// <summary>
        /// Raised once the serial number has been parsed from the cloud access data.
        /// </summary>
        public event SNUpdateDelegate SerialNumberUpdate;

        /// <summary>
        /// Raised with the new state whenever the HTTP link state flips between established and
        /// lost.
        /// </summary>
        public event HttpUplinkStatusChangedDelegate HttpUplinkStatusChanged;

        /// <summary>
        /// Always returns the default Location value.
        /// </summary>
        public TelmeTro.Location location
        {
            get { return default(TelmeTro.Location); }
        }

        /// <summary>
        /// Shows the placeholder "&lt;wait&gt;" until the cloud access data has been read and the
        /// serial number parsed from it.
        /// </summary>
        public string SerialNumber
        {
            get
            {
                if (_serialNumber == null)
                    return "<wait>";
                return _serialNumber;
            }
        }

        /// <summary>
        /// The setter accepts a value only while no CIK is held (null or empty) and only if it has
        /// exactly 40 characters; other values are ignored, so an existing CIK is never overwritten
        /// here.
        /// </summary>
        public string key
        {
            get { return _cik; }
            set
            {
                if ((_cik == null || (_cik is string && _cik == string.Empty)))
                {
                    try
                    {
                        string tmpKey = value;
                        if (tmpKey != null && tmpKey.Length == 40)
                            _cik = string.Copy(tmpKey);
                        else
                            return;
                    }
                    catch { }
                }
            }
        }

        /// <summary>
        /// Returns null, not an empty collection, when there are no nodes; otherwise returns a new
        /// list with the same node objects.
        /// </summary>
        public System.Collections.Generic.ICollection<TelmeTro.IParkingOccupancyDetector> PODs
        {
            get
            {
                if (tnList != null && tnList.Count > 0)
                {
                    List<IParkingOccupancyDetector> list = new List<IParkingOccupancyDetector>();
                    foreach (tn tn in tnList)
                        list.Add(tn);
                    return list;
                }
                return null;
            }
        }

        public System.Collections.Generic.ICollection<TelmeTro.ITrafficDetector> ElriVan
        {
            get { return null; }
        }

        public string name
        {
            get { return "LocalBS"; }
        }

        public string ownerName
        {
            get { return "Local"; }
        }

        public string model
        {
            get { return "BS2-P"; }
        }

        /// <summary>
        /// Device family taken from the Detector in the constructor; the cloud sequence is enabled
        /// only for PDBS_RFBridge.
        /// </summary>
        public int BHFamily
        {
            get { return _bhFamily; }
            set { _bhFamily = value; }
        }

        /// <summary>
        /// Fed by the form's sniffer toggle; nodes read the flag back through isSnifferOn, wired in
        /// searchTnBuildIfNotExist.
        /// </summary>
        private void onSnifferModeChange(bool on)
        {
            this.snifferOn = on;
        }

        private bool isSnifferOn()
        {
            return this.snifferOn;
        }

        /// <summary>
        /// Called for every non-data frame with the remaining RF queue length, which also makes
        /// that number visible in the status text.
        /// </summary>
        public void setRfQueRestLen(int size)
        {
            this.rfQueRestSize = size;
            this.rfQueRestSizeValid = true;
            this.refreshBsGuiInfo();
        }

        /// <summary>
        /// Shows the state name; in TnJob with a known queue length the number is appended, for
        /// example "TnJob, 0" in red when the queue is full, otherwise blue.
        /// </summary>
        public void refreshBsGuiInfo()
        {
            Color colBusy = Color.Blue;
            string info = this.smStatus.ToString();
            if (this.rfQueRestSizeValid && this.smStatus == BsStatus.TnJob)
            {
                if (this.rfQueRestSize == 0)
                {
                    colBusy = Color.Red;
                }
                info = info + ", " + this.rfQueRestSize.ToString();
            }
            this.tnListForm.setBsGuiStatusInfo(info, colBusy);
        }

        /// <summary>
        /// Node frames pass through here so each carries this station's bus address; any valid
        /// acknowledge or reply counts as a live link, anything else counts towards the reset
        /// threshold.
        /// </summary>
        private void eventHandlerDirectPoller(PollerEvent data)
        {
            data.tls.Rs485Adr = this.rs485Adr;
            this.pdPollerEvent(data);
            if (data.tls.ValidAkn || data.tls.ValidLf)
            {
                this.diagnosRxReceived();
            }
            else
            {
                this.diagnosRxNotReceived();
            }
        }

        /// <summary>
        /// Appends under the mutex and updates the high-water mark; exceptions are swallowed, so
        /// the mutex is always released.
        /// </summary>
        private void addJob(bsJobElement job)
        {
            this.mutexBsJobList.WaitOne();
            try
            {
                this.bsJobList.Add(job);
                if (this.bsJobList.Count > this.jobQueueMax)
                {
                    this.jobQueueMax = this.bsJobList.Count;
                }
                if (this.jobQueueMax > 100)
                {
                    this.alert = true;
                }
            }
            catch { }
            this.mutexBsJobList.ReleaseMutex();
        }

        /// <summary>
        /// Removes the head job; on an empty list the exception is swallowed and nothing changes.
        /// </summary>
        private void delJob()
        {
            this.mutexBsJobList.WaitOne();
            try
            {
                this.bsJobList.RemoveAt(0);
            }
            catch { }
            this.mutexBsJobList.ReleaseMutex();
        }

        /// <summary>
        /// Dispatcher for requests from the form, the nodes and this class. Display, firmware,
        /// picture, logger and resource-status events run at once on the caller's thread;
        /// everything else is queued as a bsJobElement and run later, one per OwnJob step, by
        /// doOwnJob, which then invokes the callback.
        /// </summary>
        internal void eventHandler(object sender, TePdBsEvent bsEvent, object[] data, Event_BsCallBack callBack)
        {
            switch (bsEvent)
            {
                // Stops the cloud timer before disposing it, then passes close on to the poller;
                // TimerExpired ignores the ObjectDisposedException this can cause when it re-arms.
                case TePdBsEvent.close:
                    if (_timer != null)
                    {
                        _timer.Change(Timeout.Infinite, Timeout.Infinite);
                        _timer.Dispose();
                    }
                    pdPollerEvent(new PollerEvent(this, TePdPollerEvent.close, null, null));
                    return;

                case TePdBsEvent.showParameterList:
                    // data[0] is a node list index; there is no range check.
                    this.tnList[(int)data[0]].showParamerterView();
                    return;

                // Loads the file into each node in turn; each node returns text describing any
                // failure, and non-empty collected text means at least one node refused, so a
                // message box lists the details.
                case TePdBsEvent.loadFwToAll:
                {
                    string txt = "";
                    // Remembered so the debug test loop in doOwnJob can repeat the same upload.
                    this.lastUpLoadFile = (string)data[0];
                    this.info("Start load new FW to all. File: " + this.lastUpLoadFile);
                    for (int i = 0; i < this.tnList.Count; i++)
                    {
                        txt = txt + this.tnList[i].loadFw(this.lastUpLoadFile);
                    }
                    if (txt != "")
                    {
                        MessageBox.Show("Nicht alle Detektoren haben die neue FW angenommen!" + Environment.NewLine + Environment.NewLine + "Weitere Infos:" + Environment.NewLine + txt, "Fehler");
                    }
                    return;
                }
                case TePdBsEvent.showTnList:
                    this.tnList[(int)data[0]].showActualNnLogFile();
                    return;

                case TePdBsEvent.tnInfo:
                    this.tnListForm.print(UserLevel.Engineer, "; " + ((macAdresse)data[0]).ToString() + "; " + ((string)data[1]));
                    return;

                // Drops every pending job first so the reset is the next job to run; doOwnJob then
                // puts the state machine into Reset.
                case TePdBsEvent.resetBs:
                    this.info("manuell reset bsJobs");
                    this.bsJobList.Clear();
                    this.addJob(new bsJobElement(sender, bsEvent, data, callBack));
                    return;

                // Pictures are taken at once using the camera settings; data[0] is a label and
                // data[1] a timestamp for the saved file.
                case TePdBsEvent.makePicture:
                {
                    httpPicture picture = new httpPicture(pdContainer._settings._cam.camIp, pdContainer._settings._cam.isAxis);
                    picture.onPicture += new Event_Picture(this.callBackOnPicture);
                    picture.savePicture((string)data[0], (DateTime)data[1]);
                    return;
                }
                case TePdBsEvent.toggleLogger:
                    this.pdPollerEvent(new PollerEvent(this, TePdPollerEvent.toggleLogger, null, null));
                    return;

                // The stored status is compared first, so ResourceChanged fires only on a real
                // change; for example, repeated Offline events during a long outage are reported
                // once.
                case TePdBsEvent.tnResourceChange:
                {
                    tn Tn = (tn)data[0];
                    ResourceEvent re = (ResourceEvent)data[1];

                    if (Tn.localResourceStatus != re)
                    {
                        if (ResourceChanged != null)
                            ResourceChanged(this, Tn, re);

                        Tn.localResourceStatus = re;
                    }

                    return;
                }

                // Every other event, including ones this class raises for itself such as adTn,
                // setCik or getNetWorkTime, waits in the job queue.
                default:
                    this.addJob(new bsJobElement(sender, bsEvent, data, callBack));
                    break;
            }
        }

        /// <summary>
        /// Pictures are shown only when the viewer exists, which the constructor creates only for
        /// engineers with a camera picture option on.
        /// </summary>
        private void callBackOnPicture(Bitmap pic)
        {
            if (this.pictureViewer != null)
            {
                this.pictureViewer.Fkt_onPicture(pic);
                this.pictureViewer.ShowInvoked();
            }
        }

        /// <summary>
        /// Queues a station time read at most once per hour while auto update is on; the first
        /// check runs at once because the next-check time starts at DateTime.MinValue.
        /// </summary>
        private void observeNetWorkTime()
        {
            if (!PD_X_DetSoftSettings.Default.autoUpDateNetworkTime)
            {
                return;
            }
            if (DateTime.Now > this.netWorkTimeNextCheck)
            {
                this.eventHandler(this, TePdBsEvent.getNetWorkTime, null, null);
                this.netWorkTimeNextCheck = DateTime.Now + this.netWorkTimeCheckInterval;
            }
        }

        /// <summary>
        /// Takes an interval picture when the camera setting is on and the interval string, parsed
        /// as a TimeSpan, has elapsed.
        /// </summary>
        private void observeTestPictures()
        {
            if (pdContainer._settings._cam.pictureOnIntervallOn && (DateTime.Now >= this.autoPictureNextCheck))
            {
                this.eventHandler(this, TePdBsEvent.makePicture, new object[] { "INTERVALL", DateTime.Now }, null);
                this.autoPictureNextCheck = DateTime.Now + TimeSpan.Parse(pdContainer._settings._cam.autoIntervallStr);
            }
        }

        /// <summary>
        /// Queues a read of the station pages every ten minutes while the setting is on, starting
        /// immediately.
        /// </summary>
        private void observeBsStatusPage()
        {
            if (!this.settings.observeBS1xStatusPage)
            {
                return;
            }
            if (DateTime.Now > this.statusPageNextCheck)
            {
                this.eventHandler(this, TePdBsEvent.logBsPages, null, null);
                this.statusPageNextCheck = DateTime.Now + this.statusPageCheckInterval;
            }
        }

        /// <summary>
        /// Runs the head job of the queue, marks it successful if its handler reported success,
        /// invokes its callback and removes it, so every job runs once and is never retried. The
        /// periodic observers and the list refresh then run whether or not a job was present.
        /// </summary>
        private void doOwnJob()
        {
            bool triedAndSucceded = false;
            try
            {
                // The list is read without the mutex; addJob may append concurrently, but only
                // this method removes entries.
                if (this.bsJobList.Count > 0)
                {
                    var jobEvent = this.bsJobList[0].jobEvent;

                    switch (jobEvent)
                    {
                        case TePdBsEvent.setNetWorkTime:
                            triedAndSucceded = this.setNetworkTime();
                            break;
                        case TePdBsEvent.getNetWorkTime:
                            triedAndSucceded = this.getNetworkTime();
                            break;
                        case TePdBsEvent.dumpRfQueue:
                            triedAndSucceded = this.startDumpRfQueue();
                            break;
                        // Each node is reported as deleted and the local list cleared before the
                        // station is told to reset its status; nodes reappear as new data frames
                        // arrive.
                        case TePdBsEvent.resetStatus:
                            for (int i = 0; i < this.tnList.Count; i++)
                                eventHandler(this, TePdBsEvent.tnResourceChange, new object[] { tnList[i], ResourceEvent.Delete }, null);
                            this.clearLokalTnList();
                            triedAndSucceded = this.resetStatus();
                            break;
                        case TePdBsEvent.resetRfQueue:
                            triedAndSucceded = this.resetRfQueue();
                            if (triedAndSucceded)
                            {
                                this.info("Reset RfQueue successful.");
                            }
                            break;
                        case TePdBsEvent.resetTlsQueue:
                            triedAndSucceded = this.resetTlsQueue();
                            if (triedAndSucceded)
                            {
                                this.info("Reset TlsQueue successful.");
                            }
                            break;
                        // Same local clean-up as resetStatus, followed by the command that removes
                        // all nodes on the station.
                        case TePdBsEvent.removeAllTn:
                            for (int i = 0; i < this.tnList.Count; i++)
                                eventHandler(this, TePdBsEvent.tnResourceChange, new object[] { tnList[i], ResourceEvent.Delete }, null);
                            this.clearLokalTnList();
                            triedAndSucceded = this.removeAllTn();
                            break;
                        // Loads a stored MAC list from the job's path and queues one adTn job per
                        // entry, so the adds run on later OwnJob steps.
                        case TePdBsEvent.loadTnList:
                            tnStoreElement macList = new tnStoreElement();
                            triedAndSucceded = macList.load(this.bsJobList[0].getPfad());
                            for (int i = 0; i < macList.mac.Length; i++)
                            {
                                eventHandler(this, TePdBsEvent.adTn, new object[] { macList.mac[i] }, null);
                            }
                            break;
                        case TePdBsEvent.adTn:
                            triedAndSucceded = this.addTn(this.bsJobList[0]);
                            break;
                        case TePdBsEvent.removeTnByListIndex:
                            triedAndSucceded = this.removeTn(this.bsJobList[0]);
                            break;
                        // Only changes a local flag and sets no success, so the job is removed
                        // without being marked successful.
                        case TePdBsEvent.setShellInfo:
                            this.shellInfoOff = this.bsJobList[0].getBoolean();
                            break;
                        // Sends a remove for the matching node, then queues resetStatus after a
                        // success so the local list is rebuilt from later frames; triedAndSucceded
                        // is then set true, whatever the outcome.
                        case TePdBsEvent.removeTnByMacAdresse:
                            try
                            {
                                macAdresse mac = new macAdresse(this.bsJobList[0].getMacAdrString());

                                for (int i = 0; i < this.tnList.Count; i++)
                                {
                                    if (this.tnList[i]._mac.Equals(mac))
                                    {
                                        triedAndSucceded = this.removeTn(mac);
                                    }
                                    if (triedAndSucceded)
                                    {
                                        eventHandler(this, TePdBsEvent.resetStatus, null, null);
                                    }
                                }
                                triedAndSucceded = true;
                            }
                            catch { }
                            break;
                        // Only switches the state machine; work() sends the reset frame when it
                        // next runs.
                        case TePdBsEvent.resetBs:
                            this.smStatus = BsStatus.Reset;
                            break;
                        case TePdBsEvent.TnEigenschaftenAnzeigen:
                            if (this.bsJobList[0] != null)
                            {
                                this.tnList[this.bsJobList[0].getSelectedTnIndex()].showEigenschaftenForm();
                                triedAndSucceded = true;
                            }
                            break;
                        case TePdBsEvent.logBsPages:
                            this.logBsPages();
                            triedAndSucceded = true;
                            break;
                        // Asks the station for its cloud access data; the reply bytes are stored
                        // in the job so bs_JobEventGetCloudAccessDataFromBS can parse them in the
                        // callback.
                        case TePdBsEvent.getCloudAccessData:
                            {
                                pdTls txFrame = new pdTls(this.rs485Adr, pdTls.TlsFkt.UserData, new byte[] { 0x05, 0x02 });
                                pdPollerEvent(new PollerEvent(this, TePdPollerEvent.txRxFrame, txFrame, "getCloudAccessData"));
                                if (txFrame.ValidLf)
                                {
                                    this.bsJobList[0].setCloudAccesData(txFrame.rxData);
                                    this.bsJobList[0].jobWasSuccessful();
                                    triedAndSucceded = true;
                                }
                            }
                            break;
                        // Reads the CIK stored in the station; bs_JobEventSeekCIKinFlashOfBS
                        // decides from it whether the CIK is valid.
                        case TePdBsEvent.getCik:
                            {
                                pdTls txFrame = new pdTls(this.rs485Adr, pdTls.TlsFkt.UserData, new byte[] { 0x05, 0x00 });
                                pdPollerEvent(new PollerEvent(this, TePdPollerEvent.txRxFrame, txFrame, "getCloudCik"));
                                if (txFrame.ValidLf)
                                {
                                    this.bsJobList[0].setCloudCik(txFrame.rxData);
                                    this.bsJobList[0].jobWasSuccessful();
                                    triedAndSucceded = true;
                                }
                            }
                            break;
                        // Payload is two command bytes followed by the CIK as ASCII; a
                        // 40-character CIK gives a 42-byte payload.
                        case TePdBsEvent.setCik:
                            {
                                String cik = this.bsJobList[0].getCloudCik();
                                byte[] CIKBytes = (new ASCIIEncoding()).GetBytes(cik);
                                byte[] buff = new byte[CIKBytes.Length + 2];
                                Buffer.BlockCopy(CIKBytes, 0, buff, 2, CIKBytes.Length);
                                buff[0] = 0x05;
                                buff[1] = 0x01;
                                pdTls txFrame = new pdTls(this.rs485Adr, pdTls.TlsFkt.UserData, buff);
                                pdPollerEvent(new PollerEvent(this, TePdPollerEvent.txRxFrame, txFrame, "setCloudCik"));
                                if (txFrame.ValidAkn)
                                {
                                    this.bsJobList[0].jobWasSuccessful();
                                    triedAndSucceded = true;
                                }
                            }
                            break;
                    }
                    // Jobs whose handlers mark success themselves are also covered here, so the
                    // callback always sees the final outcome.
                    if (triedAndSucceded)
                    {
                        this.bsJobList[0].jobWasSuccessful();
                    }
                    this.bsJobList[0].tryCallBack();
                    this.delJob();
                }
                else if (defines.debugOn && this.tnListForm.getTestOn())
                {
                    // With the queue empty and the debug test mode on, the last firmware file is
                    // loaded again into every node, but only when no node is still uploading.
                    string restart = "";
                    bool canRestart = true;
                    for (int i = 0; i < this.tnList.Count; i++)
                    {
                        if (this.tnList[i].isFwUploadOn())
                        {
                            canRestart = false;
                        }
                    }
                    if (canRestart)
                    {
                        for (int j = 0; j < this.tnList.Count; j++)
                        {
                            restart += this.tnList[j].loadFw(this.lastUpLoadFile);
                        }
                        this.info("Test restart FW Update " + restart);
                    }
                }
            }
            catch
            {
                // A failing job is logged and dropped without its callback, so the queue cannot
                // stall on it.
                this.info("Error Catch doOwnJob() ");
                this.delJob();
            }
            // Periodic checks queue new jobs instead of doing bus work here, so they run on later
            // OwnJob steps.
            this.observeNetWorkTime();
            this.observeBsStatusPage();
            if (IxviRen.UserLevelManager.userLevel == IxviRen.UserLevel.Engineer)
            {
                this.observeTestPictures();
            }

            // Called once per OwnJob step, which keeps the list window in step with node data.
            refreshList();
        }

        /// <summary>
        /// Requests one station page, logs its number with the raw reply bytes as decimal text, and
        /// returns whether the reply was a valid page.
        /// </summary>
        private bool logBsPage(byte pageNr)
        {
            pdTls txFrame = new pdTls(this.rs485Adr, pdTls.TlsFkt.GetRenvinexPage);
            txFrame.buildGetPage(pageNr);
            this.pdPollerEvent(new PollerEvent(this, TePdPollerEvent.txRxFrame, txFrame, "get Bs Page"));
            String info = "BsAdr;" + this.rs485Adr + ";page;" + pageNr + ";";
            this.tnListForm.print(UserLevel.Engineer, "; " + info);
            this.tnListForm.setInfoLable(UserLevel.Engineer, info);
            if (this.onApplicationInfo != null)
            {
                onApplicationInfo(info + logHelper.byteArr2DecStr(txFrame.rxRaw, ';'));
            }
            return (txFrame.ValidRenvinexPage);
        }

        /// <summary>
        /// The first page is asked for only until one read of it succeeds; the remaining pages are
        /// read on every call, and any failure makes the result false.
        /// </summary>
        private bool logBsPages()
        {
            bool ret = true;
            if (!this.bsRevisionKnown)
            {
                if (!this.logBsPage(0x64))
                    ret = false;
                if (ret)
                    this.bsRevisionKnown = true;
            }
            if (!this.logBsPage(0x08))
                ret = false;
            if (!this.logBsPage(101))
                ret = false;
            if (!this.logBsPage(0x66))
                ret = false;
            return ret;
        }

        /// <summary>
        /// Sends a user-data command and succeeds only on an acknowledge; the same pattern is used
        /// by resetTlsQueue, resetStatus and removeAllTn.
        /// </summary>
        private bool resetRfQueue()
        {
            pdTls txFrame = new pdTls(this.rs485Adr, pdTls.TlsFkt.UserData, new byte[] { 2, 1 });
            this.pdPollerEvent(new PollerEvent(this, TePdPollerEvent.txRxFrame, txFrame, "reset Rf Queue"));
            if (txFrame.ValidAkn)
            {
                return true;
            }
            return false;
        }

        private bool resetTlsQueue()
        {
            pdTls txFrame = new pdTls(this.rs485Adr, pdTls.TlsFkt.UserData, new byte[] { 2, 0 });
            this.pdPollerEvent(new PollerEvent(this, TePdPollerEvent.txRxFrame, txFrame, "reset Tls Queue"));
            if (txFrame.ValidAkn)
            {
                return true;
            }
            return false;
        }

        private bool resetStatus()
        {
            pdTls txFrame = new pdTls(this.rs485Adr, pdTls.TlsFkt.UserData, new byte[] { 2, 2 });
            this.pdPollerEvent(new PollerEvent(this, TePdPollerEvent.txRxFrame, txFrame, "reset Pd Status"));
            if (txFrame.ValidAkn)
            {
                return true;
            }
            return false;
        }

        private bool removeAllTn()
        {
            pdTls txFrame = new pdTls(this.rs485Adr, pdTls.TlsFkt.UserData, new byte[] { 2, 6 });
            this.pdPollerEvent(new PollerEvent(this, TePdPollerEvent.txRxFrame, txFrame, "remove all Tn"));
            if (txFrame.ValidAkn)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// The node MAC is sent as three bytes followed by two fixed bytes; success is recorded on
        /// the job itself and read back as the result.
        /// </summary>
        private bool addTn(bsJobElement job)
        {
            byte[] macByte = new byte[3];
            job.getMacAdr().ToByteArray(ref macByte, 0);
            pdTls txFrame = new pdTls(this.rs485Adr, pdTls.TlsFkt.UserData, new byte[] { 2, 4, macByte[0], macByte[1], macByte[2], 0xff, 0xff });
            this.pdPollerEvent(new PollerEvent(this, TePdPollerEvent.txRxFrame, txFrame, "add Tn"));
            if (txFrame.ValidAkn)
            {
                job.jobWasSuccessful();
            }
            return job.jobSuccessful;
        }

        /// <summary>
        /// Takes the MAC of the node at the job's selected list index, so the index must still be
        /// valid when the job runs.
        /// </summary>
        private bool removeTn(bsJobElement job)
        {
            byte[] macByte = new byte[3];
            tnList[job.getSelectedTnIndex()]._mac.ToByteArray(ref macByte, 0);
            pdTls txFrame = new pdTls(this.rs485Adr, pdTls.TlsFkt.UserData, new byte[] { 2, 5, macByte[0], macByte[1], macByte[2], 0xff, 0xff });
            this.pdPollerEvent(new PollerEvent(this, TePdPollerEvent.txRxFrame, txFrame, "remove Tn"));
            if (txFrame.ValidAkn)
            {
                job.jobWasSuccessful();
            }
            return job.jobSuccessful;
        }

        /// <summary>
        /// Same frame as the job-based overload, built from a given MAC; it returns the acknowledge
        /// result without touching a job.
        /// </summary>
        private bool removeTn(macAdresse mac)
        {
            byte[] macByte = new byte[3];
            mac.ToByteArray(ref macByte, 0);
            pdTls txFrame = new pdTls(this.rs485Adr, pdTls.TlsFkt.UserData, new byte[] { 2, 5, macByte[0], macByte[1], macByte[2], 0xff, 0xff });
            this.pdPollerEvent(new PollerEvent(this, TePdPollerEvent.txRxFrame, txFrame, "remove Tn"));
            if (txFrame.ValidAkn)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Reads the station clock; rxRaw[6] to rxRaw[11] hold the two-digit year, month, day,
        /// hour, minute and second. The result is always true, so the job counts as done even
        /// without a reply.
        /// </summary>
        private bool getNetworkTime()
        {
            pdTls txFrame = new pdTls(this.rs485Adr, pdTls.TlsFkt.UserData, new byte[] { 4, 1 });
            this.pdPollerEvent(new PollerEvent(this, TePdPollerEvent.txRxFrame, txFrame, "getNetworkTime"));
            if (txFrame.ValidLf)
            {
                string.Concat(new object[] { txFrame.rxRaw[8], ".", txFrame.rxRaw[7], ".", txFrame.rxRaw[6], " ", txFrame.rxRaw[9], ":", txFrame.rxRaw[10], ":", txFrame.rxRaw[11] });
                DateTime newTime = DateTime.MinValue;
                try
                {
                    // The century comes from the PC clock: the current year rounded down to a
                    // hundred, plus the two-digit byte.
                    int year = DateTime.Now.Year;
                    year = year / 100;
                    year = year * 100;
                    year += txFrame.rxRaw[6];
                    // Out-of-range fields make the DateTime constructor throw, which leads to the
                    // "Time Format incorrect!" branch with the raw bytes logged.
                    newTime = new DateTime(year, txFrame.rxRaw[7], txFrame.rxRaw[8], txFrame.rxRaw[9], txFrame.rxRaw[10], txFrame.rxRaw[11]);
                    DateTime now = DateTime.Now;
                    // Tolerance of one minute either way; for example, a station clock 90 s behind
                    // triggers a correction when auto update is on.
                    TimeSpan diff = TimeSpan.Parse("00:01:00");
                    TimeSpan ts = now - newTime;
                    string difference = string.Format("{0:0.0}", ts.TotalSeconds);
                    if (IxviRen.UserLevelManager.userLevel == IxviRen.UserLevel.User)
                    {
                        this.tnListForm.print(UserLevel.User, "; BS Time " + newTime.ToLongTimeString() + " " + newTime.ToShortDateString());
                    }
                    else
                    {
                        this.tnListForm.print(UserLevel.Engineer, "; BS Time " + newTime.ToLongTimeString() + " " + newTime.ToShortDateString() + " (difference to PC " + difference + "s)");
                    }
                    this.tnListForm.setInfoLable(UserLevel.User, "BS Time " + newTime.ToLongTimeString() + " " + newTime.ToShortDateString());
                    if (onApplicationInfo != null)
                    {
                        onApplicationInfo("Time;BS;" + newTime.ToLongTimeString() + ";PC;" + now.ToLongTimeString() + ";Date;BS;" + newTime.ToShortDateString() + ";PC;" + now.ToShortDateString() + ";dif BS to PC;" + difference + "s");
                    }
                    if (newTime < (now - diff) || newTime > (now + diff))
                    {
                        if (onApplicationInfo != null)
                        {
                            onApplicationInfo("Networktime more then " + diff.ToString() + " incorrect ;Master;" +
                                now.ToShortDateString() + ";" + now.ToLongTimeString() + ";Slave;" + newTime.ToShortDateString() + ";" + newTime.ToLongTimeString() + ";" + Environment.NewLine);
                        }
                        if (PD_X_DetSoftSettings.Default.autoUpDateNetworkTime)
                        {
                            this.info("Auto update network time necessary.");
                            // The correction is queued as a job, so it runs on a later OwnJob step
                            // rather than inside this read.
                            this.eventHandler(this, TePdBsEvent.setNetWorkTime, null, null);
                        }
                        else
                        {
                            this.info("Auto update network off!");
                        }
                    }
                    else
                    {
                        this.info("Auto update network not necessary.");
                        if (!PD_X_DetSoftSettings.Default.autoUpDateNetworkTime)
                        {
                            this.info("Auto update network off!");
                        }
                    }
                }
                catch
                {
                    string index = "Time Format incorrect!";
                    this.tnListForm.print(UserLevel.Engineer, "; " + index);
                    this.tnListForm.setInfoLable(UserLevel.Engineer, index);
                    if (onApplicationInfo != null)
                    {
                        onApplicationInfo(index + ";" + logHelper.byteArr2Str(txFrame.rxRaw, ';'));
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Only starts the dump: work() then reads the RF queue entry by entry in the DumpRfQueue
        /// state.
        /// </summary>
        private bool startDumpRfQueue()
        {
            this.bsDump = new BsDump();
            this.smStatus = BsStatus.DumpRfQueue;
            return true;
        }

        /// <summary>
        /// Sends the PC clock as six bytes (two-digit year, month, day, hour, minute, second) after
        /// two command bytes; each field is checked against the range the frame allows and set to a
        /// default, with a log entry, if outside it.
        /// </summary>
        private bool setNetworkTime()
        {
            DateTime now = DateTime.Now;
            if (this.onApplicationInfo != null)
            {
                onApplicationInfo("Time;used time to setTime;" + now.ToShortDateString() + ";" + now.ToLongTimeString() + ";");
            }
            byte yy = (byte)(now.Year % 100);
            if (yy > 99)
            {
                if (this.onApplicationInfo != null)
                {
                    onApplicationInfo("Error;Zeitformat Jahr (" + yy.ToString() + ") zurück gestellt auf 0.");
                }
                yy = 0;
            }
            byte mm = (byte)now.Month;
            if (mm < 1 || mm > 12)
            {
                if (this.onApplicationInfo != null)
                {
                    onApplicationInfo("Error;Zeitformat Monat (" + mm.ToString() + ") zurück gestellt auf 1.");
                }
                mm = 1;
            }
            byte dd = (byte)now.Day;
            if (dd < 1 || dd > 31)
            {
                if (this.onApplicationInfo != null)
                {
                    onApplicationInfo("Error;Zeitformat Tag (" + dd.ToString() + ") zurück gestellt auf 1.");
                }
                dd = 1;
            }
            byte hh = (byte)now.Hour;
            if (hh > 23)
            {
                if (this.onApplicationInfo != null)
                {
                    onApplicationInfo("Error;Zeitformat Stunde (" + hh.ToString() + ") zurück gestellt auf 0.");
                }
                hh = 0;
            }
            byte mi = (byte)now.Minute;
            if (mi > 59)
            {
                if (this.onApplicationInfo != null)
                {
                    onApplicationInfo("Error;Zeitformat Minute (" + mi.ToString() + ") zurück gestellt auf 0.");
                }
                mi = 0;
            }
            byte ss = (byte)now.Second;
            if (ss > 59)
            {
                if (this.onApplicationInfo != null)
                {
                    onApplicationInfo("Error;Zeitformat Sekunde (" + ss.ToString() + ") zurück gestellt auf 0.");
                }
                ss = 0;
            }
            pdTls txFrame = new pdTls(this.rs485Adr,
                pdTls.TlsFkt.UserData,
                new byte[] { 4, 0, yy, mm, dd, hh, mi, ss });

            // Success is an acknowledge from the station; the result is logged either way.
            this.pdPollerEvent(new PollerEvent(this, TePdPollerEvent.txRxFrame, txFrame, "Set network time"));

            if (txFrame.ValidAkn)
            {
                this.info("Set network time done.");
                return true;
            }
            this.info("Coud not set network time!");

            return false;
        }

        /// <summary>
        /// Writes the message to the engineer log, the info label and, if subscribed, the
        /// application info sink.
        /// </summary>
        private void info(string msg)
        {
            this.tnListForm.print(UserLevel.Engineer, "; " + msg);
            this.tnListForm.setInfoLable(UserLevel.Engineer, msg);
            if (this.onApplicationInfo != null)
            {
                onApplicationInfo(msg);
            }
        }

        /// <summary>
        /// After the 11th consecutive miss the counter restarts, the state moves to Reset, and
        /// every node is marked offline; the message is logged only when the state was not already
        /// Reset.
        /// </summary>
        private void diagnosRxNotReceived()
        {
            this.noAnserFromBs++;
            if (this.noAnserFromBs > 10)
            {
                this.noAnserFromBs = 0;
                if (this.smStatus != BsStatus.Reset)
                {
                    this.info("Bad communication to basis station. Reset communication.");
                }
                this.smStatus = BsStatus.Reset;
                for (int i = 0; i < this.tnList.Count; i++)
                {
                    eventHandler(this, TePdBsEvent.tnResourceChange, new object[] { tnList[i], ResourceEvent.Offline }, null);
                }
                this.tlsResetCnt++;
                this.warning = true;
            }
        }

        /// <summary>
        /// Any valid reply clears the miss count, so only consecutive misses lead to a reset.
        /// </summary>
        private void diagnosRxReceived()
        {
            this.noAnserFromBs = 0;
        }

        /// <summary>
        /// Runs one step of the link state machine and always returns true. A typical cycle is Data
        /// (repeated while frames keep arriving), then OwnJob on an empty acknowledge, then TnJob
        /// until the poll interval ends, then Data again.
        /// </summary>
        public bool work()
        {
            pdTls txFrame = null;
            bool ok = true;
            switch (this.smStatus)
            {
                // Sends a link reset until it is acknowledged, then tells the poller the link was
                // reset and moves to Init.
                case BsStatus.Reset:
                    {
                        txFrame = new pdTls(this.rs485Adr, pdTls.TlsFkt.RES, null);
                        this.pdPollerEvent(new PollerEvent(this, TePdPollerEvent.txRxFrame, txFrame, "Reset Tls"));
                        if (txFrame.ValidAkn)
                        {
                            this.pdPollerEvent(new PollerEvent(this, TePdPollerEvent.resetTls, null, "Reset Tls"));
                            this.smStatus = BsStatus.Init;
                        }
                        break;
                    }
                // On a valid reply the first data byte is kept as the link status and every node
                // is marked online; otherwise the link goes back to Reset and every node is marked
                // offline.
                case BsStatus.Init:
                    {
                        txFrame = new pdTls(this.rs485Adr, pdTls.TlsFkt.RQS, null);
                        this.pdPollerEvent(new PollerEvent(this, TePdPollerEvent.txRxFrame, txFrame, "Init Tls"));
                        if (txFrame.ValidLf)
                        {
                            this.tlsStatus = txFrame.rxData[0];
                            this.smStatus = BsStatus.Data;
                            for (int i = 0; i < this.tnList.Count; i++)
                            {
                                eventHandler(this, TePdBsEvent.tnResourceChange, new object[] { tnList[i], ResourceEvent.Online }, null);
                            }
                        }
                        else
                        {
                            this.smStatus = BsStatus.Reset;
                            for (int i = 0; i < this.tnList.Count; i++)
                            {
                                eventHandler(this, TePdBsEvent.tnResourceChange, new object[] { tnList[i], ResourceEvent.Offline }, null);
                            }
                        }
                        break;
                    }
                case BsStatus.Data:
                    {
                        // Each data poll restarts the 500 ms window that the OwnJob and TnJob
                        // steps may use before the next poll.
                        txFrame = new pdTls(this.rs485Adr, pdTls.TlsFkt.ExtendedData, null);
                        this.pdPollerEvent(new PollerEvent(this, TePdPollerEvent.txRxFrame, txFrame, "getData"));
                        this.dataPollingNextCheck = DateTime.Now + this.dataPollingCheckIntervall;
                        // An acknowledge with no data means the station has nothing queued, so the
                        // bus is free for a job; a data reply keeps the state in Data so the next
                        // frame is fetched at once.
                        if (txFrame.ValidAkn)
                        {
                            this.diagnosRxReceived();
                            this.smStatus = BsStatus.OwnJob;
                        }
                        else if (txFrame.ValidLf)
                        {
                            // Each data frame is handled by newData, which may create nodes and
                            // queue cloud updates.
                            this.diagnosRxReceived();
                            this.newData(txFrame);
                        }
                        else
                        {
                            this.diagnosRxNotReceived();
                        }
                        break;
                    }
                // Picks the next state before running the job, so a job that sets smStatus itself
                // (reset, dump) overrides this choice.
                case BsStatus.OwnJob:
                    {
                        if (DateTime.Now > this.dataPollingNextCheck)
                        {
                            this.smStatus = BsStatus.Data;
                        }
                        else
                        {
                            this.smStatus = BsStatus.TnJob;
                        }
                        this.doOwnJob();
                        break;
                    }
                // Gives each node a turn until the poll window ends; a node keeps its turn while
                // its work() returns true.
                case BsStatus.TnJob:
                    {
                        int txCount = 0;
                        bool allTxAttempted = false;

                        #region zyklische TN Abfrage

                        // Ends once every node has returned false once. For example, with three
                        // nodes each returning false at once, txCount reaches 3 and the loop exits
                        // early; with no nodes it waits out the window.
                        while ((DateTime.Now < this.dataPollingNextCheck) && !allTxAttempted)
                        {
                            if (this.tnList.Count > 0)
                            {
                                if (this.tnList[this.actualTn].work() == false)
                                {
                                    this.actualTn++;
                                    txCount++;

                                    if (this.actualTn >= this.tnList.Count)
                                        this.actualTn = 0;
                                    if (txCount >= this.tnList.Count)
                                        allTxAttempted = true;
                                }
                            }
                        }

                        #endregion

                        this.smStatus = BsStatus.Data;
                        break;
                    }
                // Requests the entry at the dump's current index and moves to the next one only on
                // a valid reply, so a missed reply repeats the same index.
                case BsStatus.DumpRfQueue:
                    {
                        txFrame = new pdTls(this.rs485Adr, pdTls.TlsFkt.UserData, new byte[] { 2, 3, (byte)this.bsDump.giveNextIndex() });
                        this.pdPollerEvent(new PollerEvent(this, TePdPollerEvent.txRxFrame, txFrame, "dump RfQueue"));
                        if (txFrame.ValidLf)
                        {
                            this.bsDump.addData(txFrame.rxRaw);
                            this.tnListForm.setProgress("Read PD-BS1 Message Queue ", this.bsDump.giveLoadStatus());
                            this.bsDump.incIndex();
                            if (this.bsDump.isEnd())
                            {
                                this.tnListForm.hideProgress();
                                this.smStatus = BsStatus.Data;
                            }
                        }
                        break;
                    }
            }
            // The GUI is refreshed only on a state change, not on every step.
            if (this.smStatusOld != this.smStatus)
            {
                this.smStatusOld = this.smStatus;
                this.refreshBsGuiInfo();
            }
            return ok;
        }

        /// <summary>
        /// Arms the timer once for 500 ms; TimerExpired re-arms itself, so this starts the cloud
        /// loop.
        /// </summary>
        internal void StartCloudQueue()
        {
            if (_timer != null)
                _timer.Change(500, Timeout.Infinite);
        }

        /// <summary>
        /// Time of the last full list refresh; refreshList redraws all rows once a minute.
        /// </summary>
        private DateTime lastRefresh = DateTime.MinValue;

        /// <summary>
        /// Sets up state, timers, cloud mode and the list form, and wires the form's events to this
        /// instance. The station starts in Reset, so the first work() call resets the link.
        /// </summary>
        public BaseStation(Event_OnApplicationInfo OnApplicationInfo, Detector det)
        {
            this.settings = new PD_X_DetSoftSettings();
            this.smStatus = BsStatus.Reset;
            this.smStatusOld = this.smStatus;
            this.rs485Adr = det.IDOfDetector;
            _bhFamily = det.BHFamily;
            _cik = null;
            InTimer = false;
            _cloudAccessString = null;
            _statusByteByPODDict = new Dictionary<tn, PODStatusByte>();
            _mutexForPODStatusChangeToCloudQueue = new Mutex();
            _queueWithPODsForCloudUpdate = new Queue<tn>();
            _httpLinkEstablished = false;
            // Created without a due time, so it does not fire until StartCloudQueue arms it.
            _timer = new System.Threading.Timer(new TimerCallback(TimerExpired));
            _timeForCIKCheck = DateTime.Now + TimeSpan.FromSeconds(23);
            _timeForSync = DateTime.Now + TimeSpan.FromSeconds(35);
            _serialNumber = null;
            _cloudStatus = CloudStatus.DontUseCloud;
            // Only the PDBS_RFBridge family takes part in the cloud sequence; for others, and on
            // any error reading the family, the state stays DontUseCloud.
            try
            {
                if (det.BHFamily == (int)Protocol.BHFamily.PDBS_RFBridge)
                    _cloudStatus = CloudStatus.NotSet;
            }
            catch { _cloudStatus = CloudStatus.DontUseCloud; }

            // Starting at DateTime.MinValue makes the time check and the first data poll due at
            // once.
            this.netWorkTimeNextCheck = DateTime.MinValue;
            this.netWorkTimeCheckInterval = TimeSpan.Parse("01:00:00");

            this.dataPollingNextCheck = DateTime.MinValue;
            this.dataPollingCheckIntervall = TimeSpan.Parse("00:00:00.500");

            this.statusPageNextCheck = DateTime.MinValue;
            this.statusPageCheckInterval = TimeSpan.Parse("00:10:00");
            this.bsRevisionKnown = false;

            this.autoPictureNextCheck = DateTime.MinValue;
            // The viewer is created, shown and hidden at once, so callBackOnPicture can later show
            // it.
            if (IxviRen.UserLevelManager.userLevel == IxviRen.UserLevel.Engineer)
            {
                if (pdContainer._settings._cam.pictureOnIntervallOn || pdContainer._settings._cam.pictureOnTriggerOn)
                {
                    this.pictureViewer = new picViewer();
                    this.pictureViewer.Show();
                    this.pictureViewer.HideInvoked();
                }
            }

            this.onApplicationInfo += OnApplicationInfo;
            this.tnList = new List<tn>();
            this.actualTn = 0;
            this.tnListForm = new tnListForm();
            // Form actions come back through the same dispatcher as the nodes' requests.
            this.tnListForm.bsEvent += new Event_Bs(this.eventHandler);

            this.mutexBsJobList = new Mutex();
            this.bsJobList = new List<bsJobElement>();
            this.jobQueueMax = 0;
            this.alert = false;
            this.tnListForm.onSnifferModeChange += new Event_OnSnifferModeChange(this.onSnifferModeChange);
            this.tnListForm.onShowHistory += new Event_OnShowHistory(this.onShowHistroy);
            this.tnListForm.onTraceRfDataOnOff += new Event_OnTraceRfDataOnOff(this.onTraceRfDataOnOff);
            this.tnListForm.onLoadFirmware += new Event_OnLoadFirmware(this.loadFirmware);
            this.tnListForm.onAbort += new Event_OnAbort(this.abort);
            this.tnListForm.onSaveTnListToDisk += new Event_OnSaveTnListToDisk(this.saveTnListToDisk);
            this.tnListForm.Show();
            // The form is always created and shown but hidden for levels below Technician.
            if (IxviRen.UserLevelManager.userLevel < UserLevel.Technician)
            {
                this.tnListForm.Visible = false;
            }
            // The caption arrays hold one more entry than buildInfoLine returns (16 versus 15, or
            // 9 versus 8), the leading "Nr" column; both must be changed together.
            if (IxviRen.UserLevelManager.userLevel > UserLevel.User)
            {
                this.tnListForm.setCaptions(new string[] { "Nr", "Address", "Type", "Status", "RxCnt[#]", "Rssi[dB]", "Srssi[dB]", "Δ Contact", "night", "main", "us", "mag", "ir", "ls", "info", "Tasks" });
            }
            else
            {
                this.tnListForm.setCaptions(new string[] { "Nr", "Address", "Type", "Status", "RxCnt[#]", "Rssi[dB]", "Srssi[dB]", "Δ Contact", "info" });
            }
            this.info("Start");
            if (IxviRen.UserLevelManager.userLevel > UserLevel.User)
            {
                if (pdContainer._settings._cam.pictureOnIntervallOn)
                {
                    this.info("Picture on intervall on!");
                }
                else
                {
                    this.info("Picture on intervall off!");
                }
                if (pdContainer._settings._cam.pictureOnTriggerOn)
                {
                    this.info("Picture on trigger on!");
                }
                else
                {
                    this.info("Picture on trigger off!");
                }
            }
            // Debug option that creates one node right away, which also raises its New and Online
            // events.
            if (defines.addDumyTn)
            {
                this.searchTnBuildIfNotExist(new macAdresse(10L));
            }
            this.refreshBsGuiInfo();
        }

        /// <summary>
        /// Accepts either a 40-character string or a two-element object array whose second element
        /// is a string; anything else gives null.
        /// </summary>
        private string GetCIKFromDetectorTag(Detector det)
        {
            string retVal = null;
            if (det.Tag is string && (det.Tag as string).Length == 40)
                retVal = det.Tag as string;
            else if (det.Tag is object[] && (det.Tag as object[]).Length == 2 &&
                (det.Tag as object[])[1].GetType() == typeof(string))
                retVal = (det.Tag as object[])[1] as string;
            return retVal;
        }

        /// <summary>
        /// Runs on a thread-pool thread, one step of the cloud state machine per tick. Only
        /// CIKValid sends data; the other states queue jobs that work() runs on the polling thread,
        /// and their callbacks then move the state on. The timer is re-armed at the end, so ticks
        /// never overlap.
        /// </summary>
        private void TimerExpired(object state)
        {
            LogSystem.AddToLog(new LogEntry(Severity.Debug, "bs.TimerExpired", "Current status: " + _cloudStatus.ToString()));
            tn queuedTn = null;

            if (_httpDataAPI == null)
            {
                // Created on the first tick, so the API URL setting is read only once the cloud
                // loop runs.
                _httpDataAPI = new HttpDataAPI(TelmeTro.Properties.TelmeTroSettings.Default.DataApiUrl, 3);
            }

            // The queue is shared with the polling side (AddToQueueForStatusUpdateToCloud), so
            // every access holds this mutex. One entry is taken per tick, and only in the CIKValid
            // state, since only the CIKValid branch uses it.
            _mutexForPODStatusChangeToCloudQueue.WaitOne();
            if (_cloudStatus == CloudStatus.CIKValid && _queueWithPODsForCloudUpdate.Count > 0)
            {
                queuedTn = _queueWithPODsForCloudUpdate.Dequeue();
            }
            _mutexForPODStatusChangeToCloudQueue.ReleaseMutex();
            // Remembers whether the node came from the change queue, so a failed send can put it
            // back.
            bool takenFromQueue = queuedTn != null;
            bool sentToCloud = false;

            switch (_cloudStatus)
            {
                // The job check prevents queuing a second read while one is still pending, since a
                // tick comes every 500 ms but jobs wait for the polling side.
                case CloudStatus.NotSet:
                    if (!JobListContains(TePdBsEvent.getCloudAccessData))
                    {
                        this.eventHandler(this, TePdBsEvent.getCloudAccessData, null, bs_JobEventGetCloudAccessDataFromBS);
                    }
                    break;
                // Once the serial number is known, the CIK stored on the station is read; its
                // callback moves to CIKValid or CIKInvalid.
                case CloudStatus.SNVendorRetrieved:
                    if (!JobListContains(TePdBsEvent.getCik))
                    {
                        this.eventHandler(this, TePdBsEvent.getCik, null, bs_JobEventSeekCIKinFlashOfBS);
                    }
                    break;
                // Every tick here drops the CIK, reports the link as down and notifies subscribers
                // with null.
                case CloudStatus.CIKInvalid:
                    CheckAndUpdateConnectivityStatus(false);
                    _cik = null;
                    if (CIKUpdate != null)
                        CIKUpdate(this, null);

                    if (_timeForCIKCheck < DateTime.Now)
                    {
                        // Adds 20 s plus a 0 to 19 s spread from the tick count, so attempts come
                        // 20 to 39 s apart.
                        _timeForCIKCheck = DateTime.Now + TimeSpan.FromSeconds(20 + DateTime.Now.Ticks % 20);
                        // Vendor and serial are the text after the first :" in fields 0 and 2,
                        // with the closing quote removed; for example sn:"0x1A2B" becomes "1a2b".
                        string[] wertePaare = _cloudAccessString.Split(';');
                        string vendor = wertePaare[0].Substring(wertePaare[0].IndexOf(":\"") + 2).TrimEnd('"');
                        string model = "BS2-P";
                        string sn = wertePaare[2].Substring(wertePaare[2].IndexOf(":\"") + 2).TrimEnd('"');
                        if (sn.StartsWith("0x"))
                            sn = sn.Substring(2);
                        sn = sn.ToLower();

                        // A 40-character reply is taken as a new CIK and written to the station by
                        // a setCik job; bs_JobEventStoreNewCIK then moves to CIKValid.
                        string retVal = _httpDataAPI.activate(vendor, model, sn);
                        if (retVal != null && retVal.Length == 40)
                        {
                            _cik = retVal;
                            LogSystem.AddToLog(new LogEntry(Severity.Debug, "bs.TimerExpired", "CloudStatus.CIKInvalid: CIK obtained"));
                            eventHandler(this, TePdBsEvent.setCik, new object[] { _cik }, bs_JobEventStoreNewCIK);
                        }
                        else if (retVal == null)
                            LogSystem.AddToLog(new LogEntry(Severity.Debug, "bs.TimerExpired", "CloudStatus.CIKInvalid: attempt failed, retVal = null"));
                        else
                            LogSystem.AddToLog(new LogEntry(Severity.Debug, "bs.TimerExpired", "CloudStatus.CIKInvalid: attempt failed, retVal = " + retVal));
                    }
                    break;
                case CloudStatus.CIKValid:
                    // Queued status changes take priority; with the queue empty, a node whose
                    // initial status has not yet been sent is chosen.
                    if (queuedTn != null || (queuedTn = GetNextPODThatNeedsInitialStatusSentToCloud()) != null)
                    {
                        try
                        {
                            // Main flag set gives 0x02, otherwise 0x01, so the parameter reads
                            // {cmd:setParam,ref:name,<mac>:{status:0x02}} for an occupied lot.
                            string parameter = "{cmd:setParam,ref:name," + queuedTn._mac.StringForCloud() + ":{status:" + string.Format("0x{0:X2}{1}", ConvertStatus(queuedTn.status), "}") + "}";
                            String retVal = _httpDataAPI.readWrite(_cik, "_input", parameter, "_msgQueue");
                            LogSystem.AddToLog(new LogEntry(Severity.Debug, "bs.TimerExpired_CIKValid", "CloudStatus.CIKValid, Update to cloud: " + parameter));

                            // An "unauthorized" reply means the CIK was rejected, so the next tick
                            // starts CIKInvalid handling.
                            if (retVal != null && retVal.Contains("unauthorized"))
                            {
                                _cloudStatus = CloudStatus.CIKInvalid;
                                if (CIKUpdate != null)
                                    CIKUpdate(this, null);
                            }
                            else if (retVal != null)
                            {
                                CheckAndUpdateConnectivityStatus(true);
                                queuedTn.InitialUpdateCompleted();
                                sentToCloud = true;
                                // The cloud asks for a node-list sync; after a sync that got a
                                // reply, the message is deleted so it is not handled again.
                                if (retVal.Contains("checkUidList"))
                                {
                                    if (GetMACListFromCloudAndSync())
                                    {
                                        retVal = _httpDataAPI.write(_cik, "_input", "{cmd:delMsg,msgId:current}");
                                    }
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            LogSystem.AddToLog(new LogEntry(Severity.Error, "bs.TimerExpired", "CloudStatus.CIKValid, Exception occured: " + ex.Message));
                        }
                        // A null reply, a rejection or an exception leaves sentToCloud false, so a
                        // queued node goes back to the end of the queue.
                        if (takenFromQueue && !sentToCloud)
                            AddToQueueForStatusUpdateToCloud(queuedTn);
                    }
                    else if (_timeForSync < DateTime.Now)
                    {
                        // Only when no node needs sending, and at most every 30 s, is the cloud
                        // message queue checked.
                        LogSystem.AddToLog(new LogEntry(Severity.Debug, "bs.TimerExpired", "CloudStatus.CIKValid, checking job list in cloud"));
                        CheckJobListFromCloud();
                        _timeForSync = DateTime.Now + TimeSpan.FromSeconds(SyncIntervalMaxTimeSpan);
                    }
                    break;
                case CloudStatus.DontUseCloud:
                    break;
            }
            // After the close event the timer is disposed, and the re-arm is skipped without
            // error.
            try
            { _timer.Change(500, Timeout.Infinite); }
            catch (ObjectDisposedException) { }
        }

        private byte ConvertStatus(TsDetStatusFlags status)
        {
            if (status.main)
                return 0x02;
            return 0x01;
        }

        /// <summary>
        /// Returns the first node in list order whose initial status has not been sent; if the list
        /// changes during the scan, the exception is caught and null returned.
        /// </summary>
        private tn GetNextPODThatNeedsInitialStatusSentToCloud()
        {
            try
            {
                for (int i = 0; i < this.tnList.Count; i++)
                {
                    if (!this.tnList[i].InitialStatusUpdateCompleted)
                    {
                        return this.tnList[i];
                    }
                }
            }
            catch (ArgumentOutOfRangeException) { }
            catch (NullReferenceException) { }
            return null;
        }

        /// <summary>
        /// Checks whether a job of this type is already queued, to avoid duplicates from repeated
        /// timer ticks.
        /// </summary>
        private bool JobListContains(TePdBsEvent tePdBsEvent)
        {
            for (int i = 0; i < this.bsJobList.Count; i++)
            {
                if (this.bsJobList[i].jobEvent == tePdBsEvent)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Matches both the job type and the MAC value, so the same add or remove is not queued
        /// twice for one node.
        /// </summary>
        private bool JobListContains(TePdBsEvent tePdBsEvent, macAdresse mac)
        {
            for (int i = 0; i < this.bsJobList.Count; i++)
            {
                if (this.bsJobList[i].jobEvent == tePdBsEvent && this.bsJobList[i].getMacAdr()._mac == mac._mac)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Records the state and raises HttpUplinkStatusChanged only when it differs from the last
        /// one, so repeated successes or failures give one event.
        /// </summary>
        private void CheckAndUpdateConnectivityStatus(bool connectionEstablished)
        {
            if (_httpLinkEstablished == connectionEstablished)
                return;

            _httpLinkEstablished = connectionEstablished;
            if (HttpUplinkStatusChanged != null)
            {
                LogSystem.AddToLog(new LogEntry(Severity.Debug, "bs.CheckAndUpdateConnectivityStatus", "HTTP connection established"));
                HttpUplinkStatusChanged(this, _httpLinkEstablished);
            }
        }

        /// <summary>
        /// Callback of the setCik job. It runs only if CIKUpdate has subscribers; it then sets
        /// CIKValid, publishes the CIK and syncs the node list with the cloud. An empty CIK is
        /// logged and raised as an exception.
        /// </summary>
        private void bs_JobEventStoreNewCIK(bsJobElement job)
        {
            if (CIKUpdate != null)
            {
                _cloudStatus = CloudStatus.CIKValid;
                CIKUpdate(this, _cik);
                if (_cik != String.Empty)
                {
                    LogSystem.AddToLog(new LogEntry(Severity.Debug, "bs.bs_JobEventStoreNewCIK", "getting MAC list from cloud and sync local POD list"));
                    this.GetMACListFromCloudAndSync();
                    LogSystem.AddToLog(new LogEntry(Severity.Debug, "bs.bs_JobEventStoreNewCIK", "Local POD list synchronisation complete"));
                }
                else
                {
                    LogSystem.AddToLog(new LogEntry(Severity.Error, "bs.bs_JobEventStoreNewCIK", "Invalid CIK received (" + _cik + ")"));
                    throw new System.Exception("bs.bs_JobEventStoreNewCIK: Invalid CIK received: " + _cik);
                }
            }
        }

        /// <summary>
        /// Callback of the getCik job; a failed read leaves the state unchanged, so the next tick
        /// queues another read.
        /// </summary>
        private void bs_JobEventSeekCIKinFlashOfBS(bsJobElement job)
        {
            if (job.jobSuccessful)
            {
                _cik = job.getCloudCik();
                // A CIK equal to this constant sets CIKInvalid, which leads to activation through
                // the HTTP API.
                if (string.Compare(_cik, "0000000000000000000000000000000000000000") == 0)
                {
                    _cloudStatus = CloudStatus.CIKInvalid;
                }
                else
                    if (_cik.Length == 40 && CIKUpdate != null)
                    {
                        _cloudStatus = CloudStatus.CIKValid;
                        CIKUpdate(this, _cik);
                    }
            }
        }

        /// <summary>
        /// Callback of the getCloudAccessData job: keeps the access string, takes the serial number
        /// from field 2 and moves on to reading the CIK.
        /// </summary>
        private void bs_JobEventGetCloudAccessDataFromBS(bsJobElement job)
        {
            if (job.jobSuccessful)
            {
                _cloudAccessString = job.getCloudAccesData();
                var temp = _cloudAccessString.Split(';');
                _serialNumber = temp[2].Substring(temp[2].IndexOf(":\"") + 2).TrimEnd('"');
                _cloudStatus = CloudStatus.SNVendorRetrieved;
                if (SerialNumberUpdate != null)
                    SerialNumberUpdate(this, _serialNumber);
            }
        }

        /// <summary>
        /// Reads the cloud node list and aligns the local list with it by queuing add and remove
        /// jobs. Returns true once any reply is handled, even an unauthorized one; exceptions are
        /// logged and thrown again with a timestamp.
        /// </summary>
        private bool GetMACListFromCloudAndSync()
        {
            bool gotReply = false;
            String retVal;
            try
            {
                retVal = _httpDataAPI.read(_cik, "_uidList");
                if (retVal != null && retVal.Contains("unauthorized"))
                {
                    _cloudStatus = CloudStatus.CIKInvalid;
                }
                else if (retVal != null && retVal.Length > 0)
                {
                    // The reply begins with the _uidList= prefix, which is cut off before the rest
                    // is parsed as JSON.
                    retVal = retVal.Substring("_uidList=".Length);
                    ProcessNewPODList(retVal);
                }
                else if (retVal.Length == 0 && tnList.Count > 0)
                {
                    // An empty list while nodes exist locally queues removal of all nodes on the
                    // station followed by a status reset.
                    eventHandler(this, TePdBsEvent.removeAllTn, null, null);
                    eventHandler(this, TePdBsEvent.resetStatus, null, null);
                }
                gotReply = true;
            }
            catch (Exception ex)
            {
                LogSystem.AddToLog(new LogEntry(Severity.Error, "bs.GetMACListFromCloudAndSync", "Exception: " + ex.Message));
                throw new System.Exception(DateTime.Now.ToString("ss:fff ") + ": bs.GetMACListFromCloudAndSync(): " + ex.Message);
            }
            return gotReply;
        }

        /// <summary>
        /// Reads the cloud message queue, updates the link state from the reply and runs a
        /// node-list sync when asked; errors are logged and reported as link lost.
        /// </summary>
        private void CheckJobListFromCloud()
        {
            try
            {
                var retVal = _httpDataAPI.read(_cik, "_msgQueue");
                if (retVal.Contains("unauthorized"))
                {
                    _cloudStatus = CloudStatus.CIKInvalid;
                    CheckAndUpdateConnectivityStatus(false);
                    return;
                }
                else
                {
                    CheckAndUpdateConnectivityStatus(true);
                    if (retVal.Contains("checkUidList"))
                    {
                        if (GetMACListFromCloudAndSync())
                        {
                            retVal = _httpDataAPI.write(_cik, "_input", "{cmd:delMsg,msgId:current}");
                            if (retVal != null && retVal.Contains("unauthorized"))
                                _cloudStatus = CloudStatus.CIKInvalid;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogSystem.AddToLog(new LogEntry(Severity.Error, "bs.CheckJobListFromCloud", "Exception: " + ex.Message));
                CheckAndUpdateConnectivityStatus(false);
                return;
            }
        }

        /// <summary>
        /// Parses the JSON object whose keys are node MACs and computes both differences against
        /// the local list. For example, cloud keys 1A and 2B with local nodes 0x1A and 0x3C queue
        /// adding 0x2B and removing 0x3C.
        /// </summary>
        private void ProcessNewPODList(string macList)
        {
            bool podExists = false;
            string mac = string.Empty;
            List<String> macsThatMustBeAdded = new List<string>();
            List<String> macsThatMustBeDeleted = new List<string>();
            Dictionary<String, string> macListByCloud = new Dictionary<string, string>();

            // deserialize macList contained in JSON string 
            try
            {
                macListByCloud = JsonConvert.DeserializeObject<Dictionary<String, String>>(macList);
                foreach (string macFromCloudList in macListByCloud.Keys)
                {
                    // Cloud keys may lack the 0x prefix, while local node MAC strings are compared
                    // with it, so keys are normalised first.
                    mac = macFromCloudList.StartsWith("0x") ? macFromCloudList : "0x" + macFromCloudList;
                    for (int i = 0; i < tnList.Count && !podExists; i++)
                    {
                        if (String.Compare(tnList[i].mac, mac) == 0)
                            podExists = true;
                    }
                    if (!podExists)
                        macsThatMustBeAdded.Add(mac);

                    podExists = false;
                }

                // Second pass: a local node with no matching cloud key is scheduled for removal.
                foreach (tn PodInLocalDB in tnList)
                {
                    foreach (string macFromCloudList in macListByCloud.Keys)
                    {
                        mac = macFromCloudList.StartsWith("0x") ? macFromCloudList : "0x" + macFromCloudList;
                        if (String.Compare(PodInLocalDB.mac, mac) == 0)
                        {
                            podExists = true;
                            break;
                        }
                    }
                    if (!podExists)
                        macsThatMustBeDeleted.Add(PodInLocalDB.mac);

                    podExists = false;
                }
            }
            catch (Exception ex)
            {
                throw new System.Exception("BS.ProcessNewPodList - Error occurd: " + ex.Message);
            }

            #region perform cloud sync
            // Changes go through the job queue, and a MAC already waiting for the same action is
            // skipped, since syncs can repeat before the jobs run.
            if (macsThatMustBeAdded.Count > 0)
            {
                foreach (String macAddressToBeAdded in macsThatMustBeAdded)
                {
                    if (!JobListContains(TePdBsEvent.adTn, new macAdresse(macAddressToBeAdded)))
                        eventHandler(this, TePdBsEvent.adTn, new object[] { new macAdresse(macAddressToBeAdded) }, null);
                }
            }
            if (macsThatMustBeDeleted.Count > 0)
            {
                foreach (String macAddressToBeDeleted in macsThatMustBeDeleted)
                {
                    if (!JobListContains(TePdBsEvent.removeTnByMacAdresse, new macAdresse(macAddressToBeDeleted)))
                        eventHandler(this, TePdBsEvent.removeTnByMacAdresse, new object[] { new macAdresse(macAddressToBeDeleted) }, null);
                }
            }
            #endregion
        }

        /// <summary>
        /// Builds one row of text for the list window; engineers get the full status breakdown and
        /// the node's job-queue length, other users a short row.
        /// </summary>
        private string[] buildInfoLine(tn Tn)
        {
            string[] retVal = null;
            if (IxviRen.UserLevelManager.userLevel > UserLevel.User)
            {
                retVal = new string[]{
                    Tn._mac.ToString(),
                    Tn._typInfo,
                    Tn.status.toExtendedStatusString(),
                    Tn._rxCnt.ToString(),
                    String.Format("{0:0.0}",Tn._rssi),
                    String.Format("{0:0.0}",Tn._srssi),
                    Tn.toLastContactTime(),
                    Tn.status.ToNightStr(),
                    Tn.status.ToMainStr(),
                    Tn.status.ToUsStr(),
                    Tn.status.ToMagStr(),
                    Tn.status.ToIrStr(),
                    Tn.status.ToLsStr(),
                    Tn.toInfoString(),
                    Tn.getJobListLen()};
            }
            else
            {
                retVal = new string[]{
                    Tn._mac.ToString(),
                    Tn._typInfo,
                    Tn.status.toExtendedStatusString(),
                    Tn._rxCnt.ToString(),
                    String.Format("{0:0.0}",Tn._rssi),
                    String.Format("{0:0.0}",Tn._srssi),
                    Tn.toLastContactTime(),
                    Tn.toInfoString()};
            }
            return retVal;
        }

        /// <summary>
        /// Writes all node MACs to the given path; the same format is read back by the loadTnList
        /// job.
        /// </summary>
        private bool saveTnListToDisk(string pfad)
        {
            tnStoreElement tnStore = new tnStoreElement();
            tnStore.add(this.tnList);
            return (tnStore.save(pfad));
        }

        /// <summary>
        /// listIndex is a row index from the form and is used without a range check.
        /// </summary>
        private void abort(int listIndex)
        {
            this.tnList[listIndex].abortOperation();
        }

        private void loadFirmware(int listIndex)
        {
            this.tnList[listIndex].loadFirmwareDialog();
        }

        /// <summary>
        /// Positions the list window; the RF data position is only stored.
        /// </summary>
        public void setLocation(Point point, Point rfData)
        {
            this.tnListForm.setLocation(point);
            _rfDataPos = rfData;
        }

        /// <summary>
        /// Finds a node by MAC or creates it. A new node is wired to this instance's dispatcher and
        /// poller, added to the form and the status map, and announced as New and then Online.
        /// </summary>
        private tn searchTnBuildIfNotExist(macAdresse mac)
        {
            tn Tn;
            for (int i = 0; i < this.tnList.Count; i++)
            {
                if (this.tnList[i]._mac.Equals(mac))
                {
                    return this.tnList[i];
                }
            }
            Tn = new tn(mac);
            Tn.OnApplicationInfo = this.onApplicationInfo;
            Tn.bsPollerEvent += new Event_BsPoller(this.eventHandlerDirectPoller);
            Tn.bsEvent += new Event_Bs(this.eventHandler);
            // The row position returned by the form is added to the node's _listPos; refreshList
            // uses it to redraw that row.
            Tn._listPos += this.tnListForm.addLine(buildInfoLine(Tn));
            Tn.isSnifferOn += new Event_isSnifferOn(this.isSnifferOn);
            Tn.onPrint += Fkt_onPrint;
            this.tnList.Add(Tn);
            this._statusByteByPODDict.Add(Tn, new PODStatusByte());

            eventHandler(this, TePdBsEvent.tnResourceChange, new object[] { Tn, ResourceEvent.New }, null);
            eventHandler(this, TePdBsEvent.tnResourceChange, new object[] { Tn, ResourceEvent.Online }, null);

            return Tn;
        }

        /// <summary>
        /// Redraws rows whose node flagged a change, or all rows once a minute, then shows how many
        /// lots lack the main flag: green when at least one is free, otherwise red.
        /// </summary>
        public void refreshList()
        {
            bool alwaysRefresh = false;
            int mainLotCnt = 0;

            if ((DateTime.Now - this.lastRefresh) > TimeSpan.Parse("00:01:00"))
            {
                this.lastRefresh = DateTime.Now;
                alwaysRefresh = true;
            }

            for (int i = 0; i < tnList.Count; i++)
            {
                if (tnList[i]._listRefresh || alwaysRefresh)
                {
                    tnList[i]._listRefresh = false;
                    this.tnListForm.refreshLine(tnList[i]._listPos, this.buildInfoLine(tnList[i]));
                }

                if (tnList[i].status.main)
                {
                    mainLotCnt++;
                }

            }
            // With no nodes the count is shown as unknown in gray, not as zero free lots.
            int all = tnList.Count;
            if (all == 0)
            {
                this.tnListForm.setInfo("unknown", Color.Gray);
            }
            else
            {
                int free = all - mainLotCnt;
                if (free > 0)
                {
                    this.tnListForm.setInfo(free.ToString() + " lot(s) free", Color.Green);
                }
                else
                {
                    this.tnListForm.setInfo(free.ToString() + " lot(s) occupied", Color.Red);
                }
            }

        }

        /// <summary>
        /// An index of -1 means no row is selected, so nothing happens.
        /// </summary>
        public void onShowParameter(int listIndex)
        {
            if (listIndex > -1)
            {
                this.tnList[listIndex].showParamerterView();
            }
        }

        public void onTraceRfDataOnOff(int listIndex, bool off)
        {
            if (listIndex > -1)
            {
                this.tnList[listIndex]._rfTraceOff = off;
            }
        }

        public void onShowHistroy(int listIndex)
        {
            if (listIndex > -1)
            {
                this.tnList[listIndex].showActualNnLogFile();
            }
        }

        /// <summary>
        /// Empties only the local list and window; nodes on the station are not affected, and nodes
        /// reappear when their frames arrive.
        /// </summary>
        public void clearLokalTnList()
        {
            this.actualTn = 0;
            this.tnList.Clear();
            this.tnListForm.eraseAllTn();
        }

        /// <summary>
        /// Handles a reply from a data poll. A plain data frame carries a node status with the MAC
        /// at byte 8; any other frame carries the remaining RF queue length at byte 6 and an RF
        /// frame from byte 7 up to the last two bytes.
        /// </summary>
        public void newData(pdTls data)
        {
            if (data.getRxFunktion() == pdTls.TlsFkt.Data)
            {
                macAdresse mac = new macAdresse(data.rxRaw, 8);
                tn Tn = searchTnBuildIfNotExist(mac);

                // Only a real change of occupancy status is queued for the cloud; repeated
                // identical frames send nothing.
                if (Tn.podOccupancyStatusChange(data.rxRaw))
                {
                    AddToQueueForStatusUpdateToCloud(Tn);
                }

                if (!Tn._rfTraceOff)
                {
                    this.tnListForm.print(UserLevel.User, "; " + Tn._mac.ToString() + "; Status Information; " + Tn.status.toStatusString(), Tn.spanLastContact);
                }
                return;
            }

            // The RF frame is the reply without its first seven and last two bytes; for example, a
            // 20-byte reply gives 11 bytes, copied from indexes 7 to 17.
            byte[] rawData = new byte[data.rxRaw.Length - 9];
            this.setRfQueRestLen(data.rxRaw[6]);

            int i, index = 7;
            for (i = index; i < (data.rxRaw.Length - 2); i++)
            {
                rawData[i - index] = data.rxRaw[i];
            }
            rfFrame rfData = new rfFrame(DateTime.Now, rawData);
            // A valid RF frame updates or creates the node named by its MAC; invalid ones are
            // examined as shell text or user data.
            if (rfData.isValid)
            {
                tn Tn = this.searchTnBuildIfNotExist(rfData.macAddress);
                Tn.newRfData(rfData);
                if (!Tn._rfTraceOff)
                {
                    this.tnListForm.print(UserLevel.Engineer, rfData.toLogWindowInfoString(), Tn.spanLastContact);

                }
            }
            else if (data.ReturnFkt == pdTls.TlsFkt.ShellData)
            {
                string infoStr = data.toShellText();
                if (!this.shellInfoOff)
                {
                    this.tnListForm.print(UserLevel.Engineer, infoStr, true);
                }
                if (onApplicationInfo != null)
                {
                    onApplicationInfo(("shell;\"" + infoStr + "\""));
                }
            }
            else if (data.RxFkt == pdTls.TlsFkt.UserData)
            {
                // A two-byte user-data reply of 2 and 9 is logged and answered with a status reset
                // of the station; other user data is only logged.
                if (data.rxData.Length == 2)
                {
                    if (data.rxData[0] == 2 && data.rxData[1] == 9)
                    {
                        this.tnListForm.print(UserLevel.Engineer, "; PdBufferCtrResetGui");
                        eventHandler(this, TePdBsEvent.resetStatus, null, null);
                    }
                    else
                    {
                        this.tnListForm.print(UserLevel.Engineer, rfData.toLogWindowInfoString());
                    }
                }
                else
                {
                    this.tnListForm.print(UserLevel.Engineer, rfData.toLogWindowInfoString());
                }
            }
            else
            {
                this.tnListForm.print(UserLevel.Engineer, rfData.toLogWindowInfoString());
            }
        }

        /// <summary>
        /// Runs on the polling thread; TimerExpired takes entries under the same mutex.
        /// </summary>
        private void AddToQueueForStatusUpdateToCloud(tn Tn)
        {
            _mutexForPODStatusChangeToCloudQueue.WaitOne();
            _queueWithPODsForCloudUpdate.Enqueue(Tn);
            _mutexForPODStatusChangeToCloudQueue.ReleaseMutex();
        }

        public void setProgress(string txt, double prozent)
        {
            this.tnListForm.setProgress(txt, prozent);
        }

        public void hideProgress()
        {
            this.tnListForm.hideProgress();
        }

        public void setInfoLable(string txt)
        {
            this.tnListForm.setInfoLable(UserLevel.Engineer, txt);
        }

        /// <summary>
        /// Closes the list window, marks each node offline and closes it, then closes the picture
        /// viewer and ignores errors from that.
        /// </summary>
        public void Close()
        {
            this.info("Close");
            this.tnListForm.Close();
            for (int i = 0; i < this.tnList.Count; i++)
            {
                eventHandler(this, TePdBsEvent.tnResourceChange, new object[] { tnList[i], ResourceEvent.Offline }, null);
                this.tnList[i].Close();
            }
            try
            {
                if (this.pictureViewer != null)
                {
                    this.pictureViewer.Close();
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Finds or creates the node for the MAC, so a debug call on an unknown MAC also adds it to
        /// the list.
        /// </summary>
        public void debugSetnodeInfoInvalid(long mac)
        {
            this.searchTnBuildIfNotExist(new macAdresse(mac)).nodeInfoInvalid();
        }

        public void infoMsg(string txt)
        {
            this.tnListForm.print(UserLevel.Engineer, txt);
        }

        public void debugResetPageHistory(long mac)
        {
            this.searchTnBuildIfNotExist(new macAdresse(mac)).debugResetPageHistory();
        }

        private void Fkt_onPrint(string txt)
        {
            this.tnListForm.print(UserLevel.Engineer, txt);
        }

        /// <summary>
        /// States of work(); Offline is declared but never set by this class, which starts in
        /// Reset.
        /// </summary>
        private enum BsStatus
        {
            Offline,
            Reset,
            Init,
            Data,
            OwnJob,
            TnJob,
            DumpRfQueue
        }

        /// <summary>
        /// Values passed with ResourceChanged; each node's last value is kept in
        /// localResourceStatus so only changes are reported.
        /// </summary>
        public enum ResourceEvent
        {
            Unknown,
            New,
            Delete,
            Online,
            Offline
        }

        public delegate void ResourceChangedDelegate(object sender, tn resource, ResourceEvent re);

        public delegate void CIKUpdateDelegate(object sender, string cik);

        public delegate void SNUpdateDelegate(object sender, string SN);

        /// <summary>
        /// The flag is true when the HTTP link is now up and false when it is lost.
        /// </summary>
        public delegate void HttpUplinkStatusChangedDelegate(object sender, bool lastUpdateSucceeded);
    }
}
