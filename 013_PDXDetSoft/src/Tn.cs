/*
 * Represents one radio detector node, identified by its MAC address, on the base-station side. It
 * parses the detector's node info, status and parameter pages from incoming frames, and sends
 * requests and firmware frames back through the bsPollerEvent poller. Incoming data arrives
 * through newRfData and podOccupancyStatusChange. Callers invoke work repeatedly to advance a
 * firmware-update state machine held in _smStatus and, when no update runs, to send the head job
 * of tnJobList. Service replies from the detector move the same state machine, so work and
 * checkRfDataServiceInfo share _smStatus and the fwLoader in _fw. Status changes reach TelmeTro
 * consumers through StatusUpdate and PODStatus, and tnJobElement carries one queued page request
 * or parameter write.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Threading;
using System.Security.Cryptography;
using System.IO;
using PD_X_DetSoft.Properties;

namespace PD_X_DetSoft
{
    /// <summary>
    /// Implements TelmeTro.IParkingOccupancyDetector for a single detector; each instance keeps its
    /// own log file, job queue and firmware loader.
    /// </summary>
    public class tn : TelmeTro.IParkingOccupancyDetector
    {
        /// <summary>
        /// High-water mark of tnJobList.Count; it only ever grows, and once it passes 100 addJob
        /// sets alert.
        /// </summary>
        private int jobQueueMax;
        /// <summary>
        /// Set by addJob when the queue backlog exceeded 100 entries; this class never sets it back
        /// to false.
        /// </summary>
        private volatile Boolean alert = false;
        private volatile Boolean warning = false;

        internal Event_OnApplicationInfo OnApplicationInfo;
        
        /// <summary>
        /// States driven by work and checkRfDataServiceInfo: StartUp waits for node info, idle and
        /// the terminal firmware states serve the job queue, and the remaining fw states walk
        /// through an upload.
        /// </summary>
        internal enum TeTnStatus
        {
            idle, waitResetSwap, fwReadyToLoad, fwLoad, fwFirsRunLoaded, fwCheck,
            loadFwAndReboot, fwUploadSuccess, fwSwapEmpty, fwInvalid, fwMissingFrames, fwTransmissionError, StartUp
        }

        private TelmeTro.Location _location = default(TelmeTro.Location);
        public TelmeTro.Location location { get { return _location;} }

        internal macAdresse _mac;
        internal String _name;

        /// <summary>
        /// Count of received frames and status messages; resetStatus sets it back to 0.
        /// </summary>
        internal int _rxCnt;

        /// <summary>
        /// Identity of the detector taken from the getNodeInfo reply; its valid flag gates firmware
        /// loading, and clearing it makes checkNodeInfoValid request the info again.
        /// </summary>
        private TsDetNodeInfo _nodeInfo;
        internal int _listPos;
        /// <summary>
        /// Set true by refresh and by the parsing code whenever shown data changes; this class
        /// never clears it.
        /// </summary>
        internal bool _listRefresh;
        internal double _rssi;
        internal double _srssi;
        /// <summary>
        /// Last decoded detector status; podOccupancyStatusChange compares the new status with it
        /// before replacing it.
        /// </summary>
        internal TsDetStatusFlags status;
        internal byte _rfMsgCnt;
        private logFile _tnLogFile;
        private iniFileHelp _iniFileHelp;
        internal Event_OnUserDataJob onUserDataJob;

        private parameterView _parameterView;
        internal string _typInfo;
        internal Boolean _rfTraceOff;

        public BaseStation.ResourceEvent localResourceStatus = BaseStation.ResourceEvent.Unknown;

        internal event Event_BsPoller bsPollerEvent;
        internal event Event_Bs bsEvent;


        /// <summary>
        /// Every instance begins in StartUp, so work obtains node info before it serves any job.
        /// </summary>
        internal TeTnStatus _smStatus = TeTnStatus.StartUp;
        /// <summary>
        /// Created anew by each successful path through loadFw; the firmware states of work and
        /// checkRfDataServiceInfo dereference it, and those states are only entered after loadFw.
        /// </summary>
        private fwLoader _fw;
        private System.Windows.Forms.FileDialog fileDialog;
        internal Event_isSnifferOn isSnifferOn;

        internal Event_onPrint onPrint;
        /// <summary>
        /// MinValue marks that no contact has happened yet; refreshContactTime checks this before
        /// computing a span.
        /// </summary>
        internal DateTime timeLastContact = DateTime.MinValue;
        /// <summary>
        /// MaxValue marks that fewer than two contacts happened; toLastContactTime then returns
        /// "unknown".
        /// </summary>
        internal TimeSpan spanLastContact = TimeSpan.MaxValue;

        /// <summary>
        /// FIFO of pending page requests and parameter writes; doOwnJob only ever works on element
        /// 0.
        /// </summary>
        private List<tnJobElement> tnJobList = new List<tnJobElement>();

        /// <summary>
        /// Guards additions and removals in addJob and delJob; a Mutex must be released by the same
        /// thread that acquired it.
        /// </summary>
        private Mutex mutexTnJobList = new Mutex();

        /// <summary>
        /// Time the machine entered fwCheck; work measures the ten-minute verdict timeout from it.
        /// </summary>
        private DateTime smLastChange;

        private PD_X_DetSoftSettings _settings = new PD_X_DetSoftSettings();

        private Boolean _initialStatusUpdateCompleted = false;

        public bool InitialStatusUpdateCompleted
        {
            get
            {
                return _initialStatusUpdateCompleted;
            }
        }

        /// <summary>
        /// Only sets the flag; nothing in this class clears it again.
        /// </summary>
        public void InitialUpdateCompleted()
        {
            _initialStatusUpdateCompleted = true;
        }

        /// <summary>
        /// Replaces the ini binding that showParamerterView, checkRfDataPage and the page-history
        /// calls use.
        /// </summary>
        internal void setInifile(iniFileHelp ini)
        {
            _iniFileHelp = ini;
        }

        /// <summary>
        /// Runs on its own thread: builds a text of family, device, pdid and hardware revision and
        /// shows it modally, so the thread ends when the dialog closes.
        /// </summary>
        private void eigenschaftenFormThread()
        {
            PodEigenschaften form = new PodEigenschaften();
            String str = "";

            str += "typ=" + _nodeInfo.family + "\n";
            str += "device=" + _nodeInfo.device + "\n";
            str += "pdId=" + _nodeInfo.pdid + "\n";
            str += "hwRev=" + _nodeInfo.hwRev + "\n";
            form.setCaption("Properties " + _mac.ToString());
            form.addData(str);

            form.ShowDialog();
        }

        public void showEigenschaftenForm()
        {
            // A new thread is created per call, so several property windows can be open at once;
            // such threads are foreground threads and keep the process alive while their dialog is
            // open.
            Thread thread = new Thread(eigenschaftenFormThread);
            thread.Start();
        }

        /// <summary>
        /// True only while a loader exists and reports an active upload.
        /// </summary>
        internal Boolean isFwUploadOn()
        {
            if (null == _fw) return false;
            return _fw.UpLoadActive;
        }

        /// <summary>
        /// Returns the state name plus loader detail for the states that have it; in
        /// fwUploadSuccess, for example, the state name is followed by a space and the duration in
        /// parentheses.
        /// </summary>
        internal string toInfoString()
        {
            String retVal = "";
            retVal += _smStatus.ToString() + " ";
            if (_smStatus == TeTnStatus.fwLoad)
            {
                retVal += _fw.toInfoString();

            }
            else if (_smStatus == TeTnStatus.fwMissingFrames)
            {
                retVal += _fw.toResendInfoString();
            }
            else if (_smStatus == TeTnStatus.fwUploadSuccess)
            {
                retVal += "(" + _fw.getDuration() + ")";
            }
            return retVal;
        }

        /// <summary>
        /// Drops all queued jobs and forces idle, which also leaves any firmware state the machine
        /// was in.
        /// </summary>
        internal void abortOperation()
        {
            tnJobList.Clear();
            _smStatus = TeTnStatus.idle;
            refresh();
        }

        /// <summary>
        /// Refuses while node info is unknown, because loadFw validates the image against it.
        /// Otherwise it opens a file dialog at the last firmware folder, or at the executable's
        /// folder on first use. The chosen file goes to loadFirmware_FileOk.
        /// </summary>
        internal void loadFirmwareDialog()
        {
            if (!_nodeInfo.valid)
            {
                MessageBox.Show("Detektor ist noch unbekannt! Es kann zur Zeit keine Firmware geladen werden");
                return;
            }
            fileDialog = new System.Windows.Forms.OpenFileDialog();
            if (PD_X_DetSoftSettings.Default.lastFwPfad == "") //Pfad initialisieren falls noch nicht bekannt
            {
                fileDialog.InitialDirectory = Path.GetDirectoryName(Application.ExecutablePath);
            }
            else
            {
                fileDialog.InitialDirectory = PD_X_DetSoftSettings.Default.lastFwPfad;
            }

            fileDialog.FileName = "PD-X_ENC.txt";

            fileDialog.FileOk += new System.ComponentModel.CancelEventHandler(loadFirmware_FileOk);
            // Modal; loadFirmware_FileOk runs from inside this call when the user confirms a file.
            fileDialog.ShowDialog();

        }

        /// <summary>
        /// Only flags the list for redraw; the state changes in this class go through it or set
        /// _listRefresh directly.
        /// </summary>
        private void refresh()
        {
            _listRefresh = true;
        }

        /// <summary>
        /// Returns an empty string on success; otherwise it returns one line "mac; reason" ending
        /// in a newline. On success the loader enters upload mode and the state becomes
        /// fwReadyToLoad, so the next work call starts the update.
        /// </summary>
        internal string loadFw(String file)
        {
            if (!_nodeInfo.valid)
            {
                return _mac.ToString() + "; Unknown detector" + Environment.NewLine;
            }

            _fw = new fwLoader();
            _fw.loadFromFile(file, _mac);

            // validateFw checks the image against the node info and returns an empty string when
            // it fits.
            String valResult = _fw.validateFw(_nodeInfo);
            if (valResult == "")
            {
                _fw.uploadBegin();
                _smStatus = TeTnStatus.fwReadyToLoad;
                refresh();
                return "";
            }
            else
            {
                return _mac.ToString() + "; " + valResult + Environment.NewLine;
            }
        }

        /// <summary>
        /// Stores the chosen folder in the settings before loading, so it is kept even when
        /// validation fails; a non-empty result is shown to the user.
        /// </summary>
        private void loadFirmware_FileOk(object sender, System.ComponentModel.CancelEventArgs e)
        {
            PD_X_DetSoftSettings.Default.lastFwPfad = Path.GetDirectoryName(fileDialog.FileName);
            PD_X_DetSoftSettings.Default.Save();
            String result = loadFw(fileDialog.FileName);
            if (result != "")
            {
                MessageBox.Show(result);
            }
        }

        /// <summary>
        /// Forgets the node identity: closes the parameter view, marshalling Close to its UI thread
        /// when needed, clears timeRequest and drops the ini binding. showParamerterView then
        /// refuses until a new node info frame rebuilds the binding. Called from the constructor,
        /// after a successful firmware upload and at the start of analyseNodeInfoFrame.
        /// </summary>
        internal void nodeInfoInvalid()
        {
            _nodeInfo.valid = false;
            if (_parameterView != null)
            {
                if (_parameterView.InvokeRequired)
                {
                    // Invoke blocks until the UI thread has closed the form, so the reference is
                    // cleared only afterwards.
                    _parameterView.Invoke(new MethodInvoker(
                        delegate ()
                        {
                            _parameterView.Close();
                        }));
                    _parameterView = null;
                }
                else
                {
                    _parameterView.Close();
                    _parameterView = null;
                }
            }
            _nodeInfo.timeRequest = DateTime.MinValue;
            _iniFileHelp = null;
        }

        internal String getJobListLen()
        {
            return tnJobList.Count.ToString();
        }



        /// <summary>
        /// Handles at most the head job per call: getPage sends a page request and setParam sends a
        /// parameter write. The job is removed only once the poller reports the frame submitted;
        /// otherwise it is retried on the next call. Returns true when a job was handled or
        /// attempted, and false on an empty queue, an unknown job type or an exception.
        /// </summary>
        internal Boolean doOwnJob()
        {
            Boolean removeDone = false; //dieser Job wurde abgearbeitet
            Boolean returnVal = false;
            try
            {
                if (tnJobList.Count > 0)
                {
                    rfFrame retRf;
                    pdTls tls;

                    switch (tnJobList[0].jobEvent)
                    {
                        case TeTnEvent.getPage:
                            retRf = new rfFrame(_mac, TeRfFrameTyp.RfFrameTypeGetPage, new byte[] { tnJobList[0].getPage() });
                            tls = new pdTls(true, retRf._rawFrame);
                            // The poller handler runs synchronously and fills tls, so
                            // RfFrameSubmitted can be read right after the call; bsPollerEvent
                            // must have a subscriber, or the call throws and the catch makes the
                            // method return false.
                            bsPollerEvent(new PollerEvent(this, TePdPollerEvent.txRxFrame, tls, "set Rf Frame getPage" + tnJobList[0].getPage()));
                            if (tls.RfFrameSubmitted)
                            {
                                removeDone = true;
                            }
                            bsEvent(this, TePdBsEvent.tnInfo, new object[] { _mac, "request page=" + tnJobList[0].getPage() }, null);
                            break;
                        case TeTnEvent.setParam:
                            ushort uid = tnJobList[0].getUid();
                            long uidValue = tnJobList[0].getUidValue();
                            // Big-endian packing: two uid bytes, then the low 32 bits of the
                            // value; uid 0x1234 with value 0x00ABCDEF gives 12 34 00 AB CD EF.
                            byte[] txData = new byte[] { ((byte)(uid >> 8)), (byte)uid, (byte)((uidValue >> 24)), (byte)((uidValue >> 16)), (byte)((uidValue >> 8)), (byte)(uidValue) };
                            retRf = new rfFrame(_mac, TeRfFrameTyp.RfFrameTypeSetParamByUid, txData);
                            tls = new pdTls(true, retRf._rawFrame);
                            bsPollerEvent(new PollerEvent(this, TePdPollerEvent.txRxFrame, tls, "set Rf Frame setParamByUid: " + uid + " val:" + uidValue));
                            if (tls.RfFrameSubmitted)
                            {
                                removeDone = true;
                            }
                            break;
                        default:
                            return false;
                    }

                    if (removeDone)
                    {
                        delJob();
                    }
                    returnVal = true;
                }
            }
            catch (ArgumentException)
            {

            }
            catch
            {

            }
            // On any exception returnVal stays false and delJob has not run, so the caller sees no
            // work done and the job stays at the head of the queue.
            if (returnVal)
            {
                refresh();
            }
            return returnVal;
        }

        /// <summary>
        /// Called repeatedly; each call performs at most one send step for the current state.
        /// fwReadyToLoad sends service message 5 and waits in waitResetSwap for the detector's
        /// answer. fwLoad sends one image frame per call, then service message 6; fwCheck waits up
        /// to ten minutes for the verdict, and fwMissingFrames resends reported frames. States
        /// without an action here, such as waitResetSwap, just refresh and return true.
        /// </summary>
        internal Boolean work()
        {
            switch (_smStatus)
            {
                case TeTnStatus.StartUp:
                    {
                        // Stays in StartUp until a node info reply arrives; each call sends
                        // another request.
                        if (checkNodeInfoValid())
                        {
                            _smStatus = TeTnStatus.idle;
                        }
                        break;
                    }
                case TeTnStatus.fwReadyToLoad:
                    {
                        if (OnApplicationInfo != null)
                        {
                            OnApplicationInfo("FwUpdate;Start;" + _mac.ToString());
                        }
                        // Service message 5 is the reset swap request; the state advances only
                        // once the frame was submitted, otherwise the request is repeated on the
                        // next call.
                        rfFrame RfFrame = new rfFrame(_mac, TeRfFrameTyp.RfFrameTypeServiceMsg, new byte[] { 5 });
                        pdTls tls = new pdTls(true, RfFrame._rawFrame);
                        bsPollerEvent(new PollerEvent(this, TePdPollerEvent.txRxFrame, tls, "set Rf Frame Reset Swap Request"));
                        if (tls.RfFrameSubmitted)
                        {
                            _smStatus = TeTnStatus.waitResetSwap;
                        }
                    }
                    break;
                case TeTnStatus.fwLoad:
                    {
                        // Frames go out strictly in order; the loader's position advances only
                        // after the current frame was submitted.
                        if (!_fw.isLastUpladFrameSended())
                        {
                            rfFrame RfFrame = _fw.getCurrentUpladFrame();
                            pdTls tls = new pdTls(true, RfFrame._rawFrame);
                            bsPollerEvent(new PollerEvent(this, TePdPollerEvent.txRxFrame, tls, "set Rf FW Frame"));
                            if (tls.RfFrameSubmitted)
                            {
                                _fw.currentUpladFrameSended();
                            }
                        }
                        else
                        {
                            // After the last frame, service message 6 asks the detector to load
                            // the image if complete, and smLastChange starts the fwCheck timeout.
                            rfFrame RfFrame = new rfFrame(_mac, TeRfFrameTyp.RfFrameTypeServiceMsg, new byte[] { 6 });
                            pdTls tls = new pdTls(true, RfFrame._rawFrame);
                            bsPollerEvent(new PollerEvent(this, TePdPollerEvent.txRxFrame, tls, "set Rf Frame - Load if complete"));
                            if (tls.RfFrameSubmitted)
                            {
                                if (OnApplicationInfo != null)
                                {
                                    OnApplicationInfo("FwUpdate;Start test Fw Complete and Correct;" + _mac.ToString());
                                }
                                smLastChange = DateTime.Now;
                                _smStatus = TeTnStatus.fwCheck;
                            }

                        }
                    }
                    break;
		
				case TeTnStatus.fwMissingFrames:
                    {
                        // getNextReSendFrame yields null once every reported missing frame has
                        // been resent.
                        rfFrame RfFrame = _fw.getNextReSendFrame();
                        if (RfFrame != null)
                        {
                            pdTls tls = new pdTls(true, RfFrame._rawFrame);
                            bsPollerEvent(new PollerEvent(this, TePdPollerEvent.txRxFrame, tls, "set Rf Frame - ReSend FW Frame"));
                            if (tls.RfFrameSubmitted)
                            {
                                _fw.currentReSendFrameSended();
                            }
                        }
                        else
                        {
                            RfFrame = new rfFrame(_mac, TeRfFrameTyp.RfFrameTypeServiceMsg, new byte[] { 6 });
                            // Unlike the other sends, this one goes out as user data with a
                            // leading byte 3, and the state moves to fwCheck whether or not the
                            // request was acknowledged.
                            pdTls tls = new pdTls(pdTls.TlsFkt.UserData, RfFrame._rawFrame);
                            tls.addPreData(new byte[] { 3 });
                            bsPollerEvent(new PollerEvent(this, TePdPollerEvent.txRxFrame, tls, "set rf frame: fwLoadIfCompleteAndValid"));
                            if (tls.ValidAkn)
                            {
                                _fw.currentUpladFrameSended();
                            }
                            if (OnApplicationInfo != null)
                            {
                                OnApplicationInfo("FwUpdate;Start check Fw Complete and Correct after missing Frames;" + _mac.ToString());
                            }
                            smLastChange = DateTime.Now;
                            _smStatus = TeTnStatus.fwCheck;
                        }
                    }
                    break;
                case TeTnStatus.fwCheck:
                    {
                        // Ten minutes without a verdict from checkRfDataServiceInfo ends the
                        // upload as fwTransmissionError; entering fwCheck at 12:00 times out on
                        // the first call after 12:10.
                        TimeSpan maxCheckTime = new TimeSpan(0, 10, 0);
                        if (smLastChange + maxCheckTime < DateTime.Now)
                        {
                            if (OnApplicationInfo != null)
                            {
                                OnApplicationInfo("FwUpdate;TimeOut: no Answer from fw check;" + _mac.ToString());
                            }
                            _fw.uploadEnd();
                            _smStatus = TeTnStatus.fwTransmissionError;
                            _fw.transmissionEnd();
                        }
                    }
                    break;
                // Only these states serve the job queue, so page requests and parameter writes
                // wait during StartUp and during an upload.
                case TeTnStatus.idle:
                case TeTnStatus.fwUploadSuccess:
                case TeTnStatus.fwInvalid:
                case TeTnStatus.fwTransmissionError:
                case TeTnStatus.fwSwapEmpty:
                    return doOwnJob();
                default:
                    break;
            }

            refresh();
            return true;
        }

        /// <summary>
        /// Reacts to service messages from the detector. Data byte 4 clears node info, so
        /// checkNodeInfoValid requests it again. In waitResetSwap or fwCheck, the first data byte
        /// selects the next firmware state. _data[0] is read, so a valid service frame must carry
        /// at least one data byte.
        /// </summary>
        private void checkRfDataServiceInfo(ref rfFrame frame)
        {
            if (frame.isValid)
            {
                if (frame.info.typ == TeRfFrameTyp.RfFrameTypeServiceMsg)
                {
                    if (frame._data[0] == 0x04 ) // sender was resetet! 
                    {
                        _nodeInfo.valid = false; // Request NodeInfo again
                    }
                    switch (_smStatus)
                    {
                        case TeTnStatus.waitResetSwap:
                            if (frame._data[0] == 5) // wait for Reset Swap
                            {
                                _fw.resetTransmission();
                                _smStatus = TeTnStatus.fwLoad;
                            }
                            break;
                        case TeTnStatus.fwCheck:
                            {
                            // Each missing-frames report counts toward the loader's give-up limit;
                            // until it is reached, the reported frames are recorded and work
                            // resends them.
                            if (frame._data[0] == 7)
                            {//missing Frames
                                if (_fw.giveUp())
                                {
                                    if (OnApplicationInfo != null)
                                    {
                                        OnApplicationInfo("FwUpdate;Error;" + _mac.ToString());
                                    }
                                    _fw.uploadEnd();
                                    _smStatus = TeTnStatus.fwTransmissionError;
                                    _fw.transmissionEnd();
                                }
                                else
                                {
                                    _fw.analyseMissingFrames(ref frame._data);
                                    _smStatus = TeTnStatus.fwMissingFrames;
                                    if (OnApplicationInfo != null)
                                    {
                                        OnApplicationInfo("FwUpdate;Missing;" + _fw.getAnzMissing() + ";" + _mac.ToString());
                                    }
                                }
                            }
                            else if (frame._data[0] == 9)
                            {//complete but not valid
                                if (OnApplicationInfo != null)
                                {
                                    OnApplicationInfo("FwUpdate;Invalid;" + _mac.ToString());
                                }
                                _fw.uploadEnd();
                                _smStatus = TeTnStatus.fwInvalid;
                                _fw.transmissionEnd();
                            }
                            else if (frame._data[0] == 6)
                            {//complete and valid
                                if (OnApplicationInfo != null)
                                {
                                    OnApplicationInfo("FwUpdate;Success;" + _mac.ToString());
                                }

                                // Reset NodeInfo
                                byte[] outp = new byte[] { 2, 8, 0, 0, 0 };
                                // The last three bytes of outp receive the MAC, so the message is
                                // 2, 8 followed by the address; node info is then forgotten, so
                                // the info of the new firmware is requested again.
                                _mac.ToByteArray(ref outp, outp.Length - 3);
                                if (onUserDataJob != null)
                                {
                                    onUserDataJob(outp, "Reset NodeInfo", null);
                                }
                                nodeInfoInvalid();

                                _fw.uploadEnd();
                                _smStatus = TeTnStatus.fwUploadSuccess;
                                _fw.transmissionEnd();
                            }
                            else if (frame._data[0] == 10)
                            {
                                _fw.uploadEnd();
                                _smStatus = TeTnStatus.fwSwapEmpty;
                                _fw.transmissionEnd();
                            }
                            }break;

                    }
                }
            }
        }

        /// <summary>
        /// Needs the ini binding created by analyseNodeInfoFrame. The view is created once,
        /// subscribed to eventHandler and reused on later calls; nodeInfoInvalid closes it and
        /// clears the reference.
        /// </summary>
        internal void showParamerterView()
        {
            if (_iniFileHelp == null)
            {
                MessageBox.Show("Noch keine Information über den Detektor erhalten. Bitte versuchen Sie es später nocheinmal.");
                return;
            }
            if (_iniFileHelp._iniFileLoaded)
            {
                if (_parameterView == null)
                {
                    _parameterView = new parameterView(_mac.ToString() + " (" + _typInfo + ")");
                    _parameterView.tnEvent += eventHandler;
                    _parameterView.loadParameterView(ref _iniFileHelp);
                }
                _parameterView.Show();
                _parameterView.setFocus();
            }

        }

        internal void showActualNnLogFile()
        {
            _tnLogFile.showActualNnLogFile();
        }

        /// <summary>
        /// Clears the receive counter and sets status to null; the constructor assigns a fresh
        /// status right after calling it.
        /// </summary>
        internal void resetStatus()
        {
            _rxCnt = 0;
            refresh();
            {
                status = null;
            }
        }
        
        /// <summary>
        /// Appends under the mutex and updates the high-water mark; exceptions are swallowed, and
        /// the release after the try runs even then.
        /// </summary>
        private void addJob(tnJobElement job)
        {
            mutexTnJobList.WaitOne();
            try
            {
                tnJobList.Add(job);
                if (tnJobList.Count > jobQueueMax)
                {
                    jobQueueMax = tnJobList.Count;
                }
            }
            catch
            {

            }
            mutexTnJobList.ReleaseMutex();
            if (jobQueueMax > 100)
            {
                alert = true;
            }
        }

        /// <summary>
        /// Removes the head job under the mutex; RemoveAt on an empty list throws
        /// ArgumentOutOfRangeException, which the catch swallows.
        /// </summary>
        private void delJob()
        {
            mutexTnJobList.WaitOne();
            try
            {
                tnJobList.RemoveAt(0);
                if (tnJobList.Count > jobQueueMax)
                {
                    jobQueueMax = tnJobList.Count;
                }
            }
            catch
            {

            }
            mutexTnJobList.ReleaseMutex();
        }

        /// <summary>
        /// Entry point for the parameter view and the log file: closeParamView and newLogFile are
        /// acted on at once, and every other event is queued for doOwnJob with its data and
        /// callback.
        /// </summary>
        internal void eventHandler(Object sender, TeTnEvent bsEvent, object[] data, Event_BsCallBack callBack)
        {
            if (bsEvent == TeTnEvent.closeParamView) //do not put to joblist
            {
                if (_parameterView != null)
                {
                    _parameterView.Close();
                }
            }
            else if (bsEvent == TeTnEvent.newLogFile) //do not put to joblist
            {                
                _iniFileHelp.resetPageHistory();
            }
            else
            {
                addJob(new tnJobElement(sender, bsEvent, data, callBack));
                refresh();
            }
        }

        /// <summary>
        /// nodeInfoInvalid runs while no view exists, and resetStatus nulls status before a fresh
        /// TsDetStatusFlags is assigned. The log header gains frame column headers only above the
        /// User level, matching the detail lines newRfData and checkRfDataPage write at those
        /// levels.
        /// </summary>
        internal tn(macAdresse mac)
        {
            _mac = mac;
            nodeInfoInvalid();
            resetStatus();

            timeLastContact = DateTime.MinValue;
            spanLastContact = TimeSpan.MaxValue;

            _typInfo = "unknown";
            status = new TsDetStatusFlags();

            String head = "";
            head += "Logfile; PD-X; Tn;" + _mac.ToString() + Environment.NewLine;
            if (IxviRen.UserLevelManager.userLevel > IxviRen.UserLevel.User)
            {
                head += rfFrame.toLogFileHeadStringTypPage() + Environment.NewLine;
                head += rfFrame.toLogFileHeadStringTypService() + Environment.NewLine;
                head += rfFrame.toLogFileHeadStringTypSetUid() + Environment.NewLine;
            }

            _tnLogFile = new logFile("PD-X_", mac, head);
            _tnLogFile.tnEvent += eventHandler;
        }

        /// <summary>
        /// Handles one received radio frame: updates contact time and counter, then lets
        /// checkRfDataServiceInfo move the firmware state machine. It stores the RSSI values, logs
        /// the frame above User level and decodes parameter pages. checkNodeInfoValid runs last, so
        /// a reset reported by service data byte 4 leads to a node info request within the same
        /// call.
        /// </summary>
        internal void newRfData(rfFrame frame)
        {
            int invalidInfoNeedle = 0;
            refreshContactTime();
            DateTime _frameRecvTime = DateTime.Now;

            _rxCnt++;
            if ((invalidInfoNeedle & (frame.macAddress._mac == new macAdresse(2L)._mac ? 1 : 0)) != 0)
            {
                nodeInfoInvalid();
            }
            checkRfDataCamTrigger(ref frame, _frameRecvTime);
            checkRfDataServiceInfo(ref frame);
            _rssi = frame._RSSI;
            _srssi = frame._SRSSI;
            refresh();
            if (IxviRen.UserLevelManager.userLevel > IxviRen.UserLevel.User)
            {
                _tnLogFile.logLn(_frameRecvTime, frame.toLogFileString());
            }
            checkRfDataPage(ref frame);
            checkNodeInfoValid();
        }

        /// <summary>
        /// Only at Engineer level: a valid getPage frame whose first data byte is 0x32 raises
        /// makePicture when picture-on-trigger is enabled in the shared settings, passing a
        /// MAC-based name and the receive time.
        /// </summary>
        private void checkRfDataCamTrigger(ref rfFrame frame, DateTime now)
        {
            if (IxviRen.UserLevelManager.userLevel == IxviRen.UserLevel.Engineer)
            {
                PD_X_DetSoftSettings settings = (PD_X_DetSoftSettings)PD_X_DetSoftSettings.Synchronized(_settings);
                if (frame.isValid)
                {
                    if (frame.info.typ == TeRfFrameTyp.RfFrameTypeGetPage)
                    {
                        if (frame._data[0] == 0x32)
                        {
                            if (pdContainer._settings._cam.pictureOnTriggerOn)
                            {
                                bsEvent(this, TePdBsEvent.makePicture, new object[] { "Trigger-MAC-" + _mac.ToString(), now }, null);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// When node info is unknown, it sends request 2, 0x07 followed by three MAC bytes and
        /// waits synchronously on the poller. On a valid reply it parses the data and returns true
        /// whether or not analyseNodeInfoFrame accepted it; otherwise it returns false. Returns
        /// true at once when node info is already valid.
        /// </summary>
        private Boolean checkNodeInfoValid()
        {
            if (!_nodeInfo.valid)
            {
                pdTls tls = new pdTls(pdTls.TlsFkt.UserData, new byte[] { 2, 0x07 });
                byte[] mac = new byte[3];
                _mac.ToByteArray(ref mac, 0);
                tls.addPosData(mac);
                bsPollerEvent(new PollerEvent(this, TePdPollerEvent.txRxFrame, tls, "getNodeInfo"));
                if (tls.ValidLf)
                {
                    analyseNodeInfoFrame(tls.rxData);
                    return true;
                }
                return false;
            }
            return true;
        }

        /// <summary>
        /// Accepts the reply only if it holds a non-zero byte and at least 7 bytes; a null frame
        /// leaves frameIsEmpty false and takes the else branch. Example: 08 00 01 02 05 00 03 gives
        /// family 8, device 0 ("PD-X"), pdid 258, customer 5 and hwRev 3. valid is set last, so an
        /// exception midway leaves the info invalid.
        /// </summary>
        private void analyseNodeInfoFrame(byte[] nodeFrame)
        {
            // set to true by the loop below as soon as any byte of the frame is non-zero,
            // i.e. the frame carries usable information
            Boolean frameIsEmpty = false;
            
            try
            {
                // Mark the frame as usable if there is any non-zero byte
                if (nodeFrame != null)
                {
                    for (int i = 0; i < nodeFrame.Length; ++i)
                    {
                        if (nodeFrame[i] > 0)
                        {
                            frameIsEmpty = true;
                        }
                    }
                }
                // Interpret the frame if frame is not empty and the frame has the correct length (minimum 7 bytes required)
                if (frameIsEmpty && nodeFrame.Length >= 7)
                {
                    nodeInfoInvalid();
                    _nodeInfo.family = nodeFrame[0];
                    _nodeInfo.device = nodeFrame[1];
                    _nodeInfo.pdid = (UInt16)(nodeFrame[2] << 8);
                    _nodeInfo.pdid += nodeFrame[3];
                    _nodeInfo.customerId = nodeFrame[4];
                    _nodeInfo.hwRev = (UInt16)(nodeFrame[5] << 8);
                    _nodeInfo.hwRev += nodeFrame[6];
                    _nodeInfo.timeOfInfo = DateTime.Now;
                    // Only family 7 or 8 with device 0 sets a type name; other combinations keep
                    // the previous _typInfo.
                    switch (_nodeInfo.family)
                    {
                        case 7:
                            switch (_nodeInfo.device)
                            {
                                case 0:
                                    _typInfo = "PD-BS1";
                                    break;
                                default:
                                    break;
                            }
                            break;
                        case 8:
                            switch (_nodeInfo.device)
                            {
                                case 0:
                                    _typInfo = "PD-X";
                                    break;
                                default:
                                    break;
                            }
                            break;
                        default:
                            break;
                    }
                    _iniFileHelp = new iniFileHelp();
                    _iniFileHelp.bindIniFile(_nodeInfo.family, _nodeInfo.device, _nodeInfo.pdid);

                    String str = "; " + _mac.ToString() + "; TLS; " + nodeInfoToString();
                    if (onPrint != null)
                    {
                        onPrint(str);
                    }

                    if (OnApplicationInfo != null)
                    {
                        OnApplicationInfo("NodeInfo;" + str + ";");
                    }

                    _nodeInfo.valid = true;
                    _listRefresh = true;
                }
                else
                {
                    if (OnApplicationInfo != null)
                    {
                        OnApplicationInfo("NodeInfo; TLS; nicht verwendbar;" + tnListForm.byteArr2Str(nodeFrame) + ";" + _mac.ToString());
                    }
                }
            }
            catch
            {
                if (OnApplicationInfo != null)
                {
                    OnApplicationInfo("NodeInfo; TLS; catch;" + _mac.ToString());
                }
            }
        }

        /// <summary>
        /// Parses the frame as a parameter page against the current ini binding. Valid pages
        /// refresh the parameter view and, above User level, are logged, with the page description
        /// written only when checkPageNew reports the page as new. With the sniffer on, non-host
        /// getPage frames with first byte 0x32 or 0x36 replace status from data byte 6, so they
        /// need at least seven data bytes.
        /// </summary>
        private void checkRfDataPage(ref rfFrame frame)
        {
            paramPage page = new paramPage(frame, ref _iniFileHelp);

            if (page._pageValid)
            {
                if (_parameterView != null)
                {
                    _parameterView.update();
                }
                // Write paramPage data to a file
                // Only for higher user levels (no one else needs these files)
                if (IxviRen.UserLevelManager.userLevel > IxviRen.UserLevel.User)
                {
                    var _pageHistoryIsNew = _iniFileHelp.checkPageNew(page._pageNr);
                    if (_pageHistoryIsNew)
                    {
                        // trace wo aenderungen gemacht wurden
                        _tnLogFile.logLn(DateTime.Now, ";;;PageEnc;" + page.DescriptionToString());
                    }

                    _tnLogFile.logLn(DateTime.Now, ";;;PageEnc;" + page.ToString());
                }
            }

            if (isSnifferOn != null)
            {
                if (isSnifferOn())
                {//sniffer On
                    if (frame.info.typ == TeRfFrameTyp.RfFrameTypeGetPage && frame.info.isHost == false)
                    {
                        if (frame._data[0] == 0x32 || frame._data[0] == 0x36)
                        {
                            status = new TsDetStatusFlags(frame._data[6]);
                            _listRefresh = true;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Keeps the gap between this contact and the previous one; on the first contact only the
        /// time is stored and spanLastContact stays MaxValue.
        /// </summary>
        private void refreshContactTime()
        {
            // Set contact time
            DateTime now = DateTime.Now;
            if (timeLastContact != DateTime.MinValue)
            {
                spanLastContact = now - timeLastContact;
            }
            timeLastContact = now;
            
            if (defines.simulateLastContactTime)
            {
                // With the simulation flag the stored time is pushed two days back, so after the
                // second contact toLastContactTime shows ">day".
                timeLastContact = now - TimeSpan.Parse("2.00:00:00");
            }
        }

        /// <summary>
        /// Formats the time since the last contact: more than 24 hours gives "&gt;day", at least
        /// one hour gives hours and remaining minutes, e.g. 2 h 5 min gives "2h 5'", and under an
        /// hour only minutes, e.g. "45'". Before a span exists it returns "unknown".
        /// </summary>
        internal String toLastContactTime()
        {
            String retVal = "";
            TimeSpan now = DateTime.Now - timeLastContact;

            if (spanLastContact != TimeSpan.MaxValue)
            {
                if (now.TotalHours > 24)
                {
                    retVal += ">day";
                }
                else if ((int)now.TotalHours > 0)
                {
                    Int32 iHoure = (Int32)now.TotalHours;
                    retVal += iHoure;
                    retVal += "h ";
                    retVal += ((Int32)now.TotalMinutes - (iHoure * 60));
                    retVal += "'";
                }
                else
                {
                    retVal += (Int32)now.TotalMinutes;
                    retVal += "'";
                }
            }
            else
            {
                retVal = "unknown";
            }


            return retVal;
        }

        /// <summary>
        /// Decodes a status message: byte 11 is the status, byte 13 the message counter, and bytes
        /// 14 and 15 the two RSSI values in half units, so 80 gives 40.0. data needs at least 16
        /// bytes, and both RSSI values at zero mark the status invalid.
        /// </summary>
        internal Boolean podOccupancyStatusChange(byte[] data)
        {
            _rxCnt++;
            refreshContactTime();
            TsDetStatusFlags retStatus = new TsDetStatusFlags(data[11]);
            _rfMsgCnt = data[13];
            _srssi = data[14] / 2.0;
            _rssi = data[15] / 2.0;
            if ((_srssi == 0) && (_rssi == 0))
            {
                retStatus.valid = false;
            }
            _tnLogFile.logLn(DateTime.Now, "Status Information; " + retStatus.toStatusString());

            // Play a sound on a status change of the detector
            if (pdContainer._settings._cam.soundOn)
            {
                // Compared with the previous status before it is replaced below; a sound plays
                // only when the main occupancy flag changes.
                if (retStatus.main != status.main)
                {
                    Sound snd = new Sound();
                    snd.paly(retStatus.main);
                }
            }

            // Below Technician only bit 0x10 of the status byte decides whether StatusUpdate
            // fires, while higher levels compare all bits. The return value always compares the
            // full byte, so a change from 0x11 to 0x13 with unchanged validity returns true at
            // User level but raises no event.
            var mask = (IxviRen.UserLevelManager.userLevel >= IxviRen.UserLevel.Technician) ? (byte)0xff : (byte)0x10;
            bool isInvalid = status.valid != retStatus.valid;
            bool changed = status.toByte() != retStatus.toByte();
            bool hasStatusChanged = (status.toByte() & mask) != (retStatus.toByte() & mask);
            // Create the copy that is used for evaluation
            status = retStatus;

            // StatusUpdate receives PODStatus, which already reflects the new status because it
            // was assigned just before.
            if ((isInvalid || hasStatusChanged) && StatusUpdate != null) {
                StatusUpdate(this, PODStatus);
            }

            refresh();
            return isInvalid | changed;
        }

        /// <summary>
        /// Closes the log file and the parameter view in separate try blocks, so a failure in one
        /// does not skip the other.
        /// </summary>
        internal void Close()
        {
            try
            {
                if (_tnLogFile != null)
                {
                    _tnLogFile.Close();
                }
            }
            catch { }

            try
            {
                if (_parameterView != null)
                {
                    _parameterView.Close();
                }
            }
            catch { }
        }

        /// <summary>
        /// Used in the node info line sent to onPrint and OnApplicationInfo.
        /// </summary>
        private String nodeInfoToString()
        {
            String retVal = "";
            retVal += "family=" + _nodeInfo.family + ", dev=" + _nodeInfo.device + ", pdid=" + _nodeInfo.pdid + ", kunde="
                + _nodeInfo.customerId + ", hwRev=" + _nodeInfo.hwRev + ", time=" + _nodeInfo.timeOfInfo.ToLongTimeString();
            return retVal;
        }

        internal void debugResetPageHistory()
        {
            _iniFileHelp.resetPageHistory();
        }

        public TelmeTro.PODStatusByte PODStatus
        {
            get
            {
                // Readers take 0x02 as occupied and 0x01 as free (as BaseStation.ConvertStatus);
                // while the status is invalid they receive a default status byte.
                if (status.valid)
                    return new TelmeTro.PODStatusByte((byte)(status.main ? 0x02 : 0x01));
                else
                {
                    return new TelmeTro.PODStatusByte();
                }
            }
        }

        public event TelmeTro.PODStatusUpdateDelegate StatusUpdate;

        /// <summary>
        /// No location data is provided for this detector: GPS data is empty, HasValidGPSData is
        /// false and ParentCIK is null, while BHFamily is fixed at 8.
        /// </summary>
        public TelmeTro.GPSData LatLongRot { get { return new TelmeTro.GPSData(); } }
        public Boolean HasValidGPSData { get { return false; } }
        public String name { get { return _name; } }
        /// <summary>
        /// Uses the cloud string form of the MAC, not the ToString form used in logs and window
        /// captions.
        /// </summary>
        public String mac { get { return _mac.StringForCloud(); } }
        public String ParentCIK { get { return null; } }
        public int BHFamily { get { return 8; } }
    }


    /// <summary>
    /// One queued request. The getters unbox data by position: getPage needs an int at data[0],
    /// getUid a ushort at data[0] and getUidValue a long at data[1]. Any other boxed type throws
    /// InvalidCastException, which doOwnJob swallows.
    /// </summary>
    internal class tnJobElement
    {
        private object sender;
        private object[] data;
        private DateTime time;
        private TeTnEvent _jobEvent;
        private Event_BsCallBack callBack;
        private Boolean _jobSuccessful;

        internal TeTnEvent jobEvent { get { return _jobEvent; } }

        internal Boolean jobSuccessful { get { return _jobSuccessful; } }

        internal tnJobElement(object Sender, TeTnEvent JobEvent, object[] Data, Event_BsCallBack CallBack)
        {
            _jobSuccessful = false;
            _jobEvent = JobEvent;
            sender = Sender;
            data = Data;
            callBack = CallBack;
            time = DateTime.Now;
        }

        /// <summary>
        /// Values above 255 throw ArgumentOutOfRangeException, which doOwnJob catches as an
        /// ArgumentException, so the job is not removed.
        /// </summary>
        internal byte getPage()
        {
            int retvar = (int)data[0];
            if (retvar > 255)
            {
                throw new System.ArgumentOutOfRangeException();
            }
            return (byte)retvar;
        }

        internal UInt16 getUid()
        {
            return (UInt16)data[0];
        }

        internal long getUidValue()
        {
            return (Int64)data[1];
        }
    }
}
