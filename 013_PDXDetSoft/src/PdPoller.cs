/*
 * Drives serial-port communication with a base station on a background thread. The constructor
 * creates a BaseStation, subscribes eventHandler to its pdPollerEvent and then starts work(),
 * which calls baseStation.work() in a loop until Close clears jobPollingRun. A txRxFrame event
 * puts the current fcb toggle bit into the telegram, waits the polling interval, sends it through
 * send and has the telegram check the reply; fcb flips only after a valid, confirmed reply. send
 * records timing maxima that pollerInfoToString reports and resets, and every sent and received
 * frame is passed to onComData.
 */
using System;
using System.Threading;
using System.ServiceProcess;
using System.Drawing;
using System.Runtime.InteropServices;
using IxviRen;

namespace PD_X_DetSoft
    {
    internal class PdPoller
        {
        /// <summary>
        /// Toggle bit handed to each telegram in finalizeTxData; starts false, is cleared by a
        /// resetTls event and flips after each confirmed exchange.
        /// </summary>
        private bool fcb;
        /// <summary>
        /// All in milliseconds: _pollingInterval is the pause before each send, _pollingTimeOut the
        /// wait for the first reply byte, _pollingInterleavingTimeOut the wait for each later byte.
        /// </summary>
        private int _pollingInterval;
        private int _pollingTimeOut;
        private int _pollingInterleavingTimeOut;
        private bool _pollingInterleavingTimeOutSet;
        private bool _debugMsgOn;
        private bool _isStartUp;
        private DateTime lastAutoRefreshTime;
        /// <summary>
        /// Largest measured times since the last pollerInfoToString call: delay to the first reply
        /// byte, gap between reply bytes, and time between two sends.
        /// </summary>
        private TimeSpan _maxAnswerTimeOutDebug;
        private TimeSpan _maxInterleavingDebug;
        private DateTime _lastTxTimeDebug;
        private TimeSpan _pollingIntervallIstDebug;
        private TimeSpan _maxPollingIntervallDebug;
        private System.IO.Ports.SerialPort _com;
        public event Event_DetSoft detSoftEvent;
        public Event_OnComData onComData;
        public Event_OnApplicationInfo onApplicationInfo;
        private logHelper _logHelper;
        /// <summary>
        /// Count of unanswered requests; noAnswer sets the status back to initTls once it exceeds
        /// _noReplayCntMax.
        /// </summary>
        private int _noReplayCnt;
        private int _noReplayCntMax;
        private int _wrongReplayCnt;
        private int _wrongReplayCntMax;
        internal BaseStation baseStation;
        private bool _lastFcb;
        private Status _status;                         // internal status
        private DateTime _lastApplicationInfoLog;
        private DateTime _lastAutoPicture;
        private Thread jobPolling;
        /// <summary>
        /// volatile so the polling thread sees Close clearing it without a lock.
        /// </summary>
        private volatile bool jobPollingRun;
        private BsDump bsDump;
        private bool bsDumpRequest;
        private bool setNetWorkTime;
        private bool isGetNetWorkTime;

        public PdPoller()
            {
            }
        /// <summary>
        /// Header row matching the semicolon-separated columns of pollerInfoToString; sent once
        /// through onApplicationInfo during construction.
        /// </summary>
        private string pollerInfoHeadLineToString()
            {
            string ret;
            ret = "AppInfo;";
            ret += "_maxRxTime[ms];";
            ret += "_maxInterleaving[ms];";
            ret += "_maxPollingIntervall[ms];";
            return ret;
            }
        public BaseStation getBs()
            {
            return baseStation;
            }
        /// <summary>
        /// Reports the three maxima in milliseconds with one decimal, e.g. AppInfo;12.5;3.0;250.4;,
        /// then resets them so each report covers only the time since the previous one.
        /// </summary>
        private string pollerInfoToString()
            {
            string ret;
            ret = "AppInfo;" + String.Format("{0:0.0}", _maxAnswerTimeOutDebug.TotalMilliseconds) + ";";
            ret += String.Format("{0:0.0}", _maxInterleavingDebug.TotalMilliseconds) + ";";
            ret += String.Format("{0:0.0}", _maxPollingIntervallDebug.TotalMilliseconds) + ";";
            _maxAnswerTimeOutDebug = TimeSpan.Zero;
            _maxInterleavingDebug = TimeSpan.Zero;
            _maxPollingIntervallDebug = TimeSpan.Zero;
            return ret;
            }
        public PdPoller(System.IO.Ports.SerialPort com, Event_OnApplicationInfo OnApplicationInfo, Detector det)
            : this()
            {
            // handlers
            this.baseStation = new BaseStation(OnApplicationInfo,det);
            // Routes the base station's pdPollerEvent requests into eventHandler, which performs
            // the serial exchanges.
            this.baseStation.pdPollerEvent += new Event_PdPoller(eventHandler);
            // The cloud queue is started only for the RF bridge family; other families just log
            // that it was skipped.
            if (det.BHFamily == (int)Protocol.BHFamily.PDBS_RFBridge)
                {
                LorbeTec.LogSystem.AddToLog(new LorbeTec.LogEntry(LorbeTec.Severity.DEBUG, "PdPoller.PdPoller", "Starting cloud thread"));
                this.baseStation.StartCloudQueue();
                }
            else
                LorbeTec.LogSystem.AddToLog(new LorbeTec.LogEntry(LorbeTec.Severity.DEBUG, "PdPoller.PdPoller", "bhFamily = " + det.BHFamily + " cloud thread not started"));
            this.onApplicationInfo += OnApplicationInfo;         // damit wird die Notetbook-Application, die das Event 'UpdateLogFile'
            this.lastAutoRefreshTime = DateTime.MinValue;
            this._isStartUp = true;
            // angemeldet hatte über den Funktionspointer -> 'SafeLogfile' informiert

            // init
            _com = com;
            // Example timing: a frame waits 50 ms, then the reply has 200 ms to start and at most
            // 70 ms between bytes, so a reply that stops early ends about 70 ms after its last
            // byte.
            _pollingInterval = 50;
            _pollingTimeOut = 200;
            _pollingInterleavingTimeOut = 70;

            // Both checks use greater-than, so a restart comes on the 6th unanswered request and
            // on the 11th repeated request.
            _noReplayCntMax = 5;
            _wrongReplayCnt = 0;
            _wrongReplayCntMax = 10;
            _debugMsgOn = true;
            // A write blocking longer than one second throws, which send's catch turns into an
            // empty reply.
            _com.WriteTimeout = 1000;

            _maxAnswerTimeOutDebug = TimeSpan.Zero;
            _maxInterleavingDebug = TimeSpan.Zero;
            _lastTxTimeDebug = DateTime.Now;
            _pollingIntervallIstDebug = TimeSpan.Zero;
            _maxPollingIntervallDebug = TimeSpan.Zero;
            _lastApplicationInfoLog = DateTime.MinValue;
            _lastAutoPicture = DateTime.MinValue;

            if (this.onApplicationInfo != null)
                {
                this.onApplicationInfo(pollerInfoHeadLineToString() + Environment.NewLine);
                }

            // polling
            bsDumpRequest = false;
            setNetWorkTime = false;
            isGetNetWorkTime = false;

            // The thread is started last, after every field that send reads has been set.
            jobPollingRun = true;
            jobPolling = new Thread(new ThreadStart(work));
            jobPolling.Start();
            }

        #region external fuctions
        public void setLocation(Point point, Point rfData)
            {
            this.baseStation.setLocation(point, rfData);
            }
        #endregion

        #region private functions
        /// <summary>
        /// Closing the form stops polling and closes the base station through Close.
        /// </summary>
        private void _tnListForm_FormClosing(object sender, System.Windows.Forms.FormClosingEventArgs e)
            {
            // handler zum Beenden der tnList
            this.Close();
            }
        /// <summary>
        /// Flips _lastFcb and counts the repeat; after more than _wrongReplayCntMax repeats the
        /// status is set back to initTls and the restart is reported.
        /// </summary>
        private void repeatRequest()
            {
            if (null != onComData && _debugMsgOn)
                this.onComData(">----- Repeat Request FCB", null);

            _lastFcb = !_lastFcb;

            // bei mehrfach wiederholtem Fehler TLS-Com neu initialisieren
            _wrongReplayCnt++;
            if (_wrongReplayCnt > _wrongReplayCntMax)
                {
                if (onApplicationInfo != null)
                    this.onApplicationInfo("restart Tls Com (_wrongReplayCntMax)" + Environment.NewLine);
                if (null != onComData && _debugMsgOn)
                    this.onComData(">----- Reset Com (_wrongReplayCnt > _wrongReplayCntMax)", null);
                _status = Status.initTls;
                }
            }
        /// <summary>
        /// For the first _noReplayCntMax missing answers the request is repeated; after that the
        /// status goes to initTls instead and repeatRequest is not called.
        /// </summary>
        private void noAnswer()
            {
            _noReplayCnt++;

            // bei mehrmals keiner Antwort: Neuinitialisierung starten
            if (_noReplayCnt > _noReplayCntMax)
                {
                _status = Status.initTls;
                if (onApplicationInfo != null)
                    onApplicationInfo("Tls Komunikation neu starten weil mehrmals keine Antwort (_noReplayCntMax)" + Environment.NewLine);
                }
            else
                {
                // bei jedem ersten Fehler wird der Auftrag wiederholt
                repeatRequest();
                }
            }
        /// <summary>
        /// In txRxFrame the order matters: the toggle bit must be set into the telegram before
        /// getTxData is read, and checkRxData must run before its validity flags are used.
        /// </summary>
        private void eventHandler(PollerEvent data)
            {
            switch (data.EventTyp)
                {
                case TePdPollerEvent.txRxFrame:
                    data.tls.finalizeTxData(fcb);
                    Thread.Sleep(this._pollingInterval);

                    // Frame descriptions are forwarded only at user level 231.
                    if ((int)IxviRen.UserLevelManager.userLevel == 231)
                        if (null != onComData)
                            onComData(data.Beschreibung, null);

                    data.tls.rxRaw = send(data.tls.getTxData(), data.tls.rxLen);
                    data.tls.checkRxData();
                    // The remaining RF queue size is passed on only when the reply carried a valid
                    // value.
                    if (data.tls.RfQueueRestSizeValid)
                        {
                        this.baseStation.setRfQueRestLen(data.tls.RfQueueRestSize);
                        if ((int)UserLevelManager.userLevel == 231)
                            {
                            if (onComData != null)
                                onComData("RfQueueSize=;" + data.tls.RfQueueRestSize + ";", null);
                            }
                        }
                    // | binds tighter than &&, so this reads (ValidLf or ValidAkn) and Fcv; a
                    // failed exchange keeps fcb, so the next frame goes out with the same bit.
                    if (data.tls.ValidLf | data.tls.ValidAkn && data.tls.Fcv)
                        {
                        // nur wenn der gesamt Navigationsvorgang uberhaupt funktioniert wird der FCB (hin-her Toggle Bit) neu gesetzt
                        // also nur bei korrektem Ablauf
                        fcb = !fcb;
                        }
                    break;
                case TePdPollerEvent.resetTls:
                    {
                    // Restarts the toggle sequence so the next telegram goes out with fcb false.
                    fcb = false;
                    break;
                    }
                case TePdPollerEvent.close:
                    {
                    if (this.detSoftEvent != null)
                        {
                        this.detSoftEvent(this, TeDetSoftEvent.close);
                        }
                    break;
                    }
                case TePdPollerEvent.toggleLogger:
                    {
                    // The first toggle opens a logger window and subscribes its print to
                    // onComData; the next unsubscribes and closes it, and _logHelper_Disposed then
                    // clears the field so a later toggle opens a new window.
                    if (this._logHelper == null)
                        {
                        _logHelper = new logHelper("ComLogger");
                        onComData += new Event_OnComData(_logHelper.print);
                        _logHelper.Disposed += new EventHandler(_logHelper_Disposed);
                        _logHelper.Show();
                        }
                    else
                        {
                        onComData -= new Event_OnComData(_logHelper.print);
                        _logHelper.Close();
                        }
                    break;
                    }
                default:
                    break;
                }
            }
        /// <summary>
        /// Also runs when the user closes the window directly; removing a delegate that is no
        /// longer subscribed does nothing, so the second unsubscribe after a toggle has no effect.
        /// </summary>
        private void _logHelper_Disposed(object sender, EventArgs e)
            {
            if (this._logHelper != null)
                {
                onComData -= new Event_OnComData(this._logHelper.print);
                this._logHelper = null;
                }
            }
        // die Polling-Loop der Kommunikation
        private void work()
            {
            // The flag is checked only between calls, so Close takes effect once the current
            // baseStation.work() call returns.
            while (this.jobPollingRun)
                {
                this.baseStation.work();
                }
            }
        #endregion

        #region private communication functions (TLS)
        /// <summary>
        /// send-Funktion: sendet den TLS und liest die Antwort
        /// </summary>
        /// <param name="tx">
        /// Byte-Array eines TLS.
        /// </param>
        /// <param name="rxLen"></param>
        /// <returns></returns>
        private byte[] send(byte[] tx, int rxLen)
            {
            // Time since the previous send started, kept as the polling period maximum.
            _pollingIntervallIstDebug = DateTime.Now - _lastTxTimeDebug;
            if (_pollingIntervallIstDebug > _maxPollingIntervallDebug)
                _maxPollingIntervallDebug = _pollingIntervallIstDebug;
            _lastTxTimeDebug = DateTime.Now;

            // Sized for the full expected reply and shrunk below to the bytes actually read; if a
            // step before the write throws, it is returned at full length with all bytes zero.
            byte[] rx = new byte[rxLen];
            try
                {
                // Drops stale bytes so an old reply cannot be read as the answer to this telegram.
                // DiscardInBuffer, not ReadExisting: Mono's ReadExisting waits for data when there
                // is none. The threshold is left as the port was opened with (1): Mono's SerialPort
                // throws on setting it.
                _com.DiscardInBuffer();       // vorher evtl. vorhandene Daten vom Bus entleeren
                // The first reply byte may take up to _pollingTimeOut.
                _com.ReadTimeout = _pollingTimeOut;
                int j = 0;
                _pollingInterleavingTimeOutSet = false;

                // Outgoing frames are logged with '>', replies further down with '<'.
                if (null != onComData)
                    onComData(">", tx);

                DateTime t2 = DateTime.Now;
                try
                    {
                    _com.Write(tx, 0, tx.Length);
                    DateTime t1 = DateTime.Now;
                    // Reads exactly rxLen bytes unless a read throws; any extra bytes stay in the
                    // buffer until the next DiscardInBuffer.
                    for (; j < rxLen; j++)
                        {
                        rx[j] = (byte)_com.ReadByte();

                        // After the first byte the timeout drops to the shorter interleaving value
                        // and the answer delay is recorded; each later byte records its gap to the
                        // previous one.
                        if (!_pollingInterleavingTimeOutSet)
                            {
                            TimeSpan ts = DateTime.Now - t1;
                            if (ts > _maxAnswerTimeOutDebug)
                                _maxAnswerTimeOutDebug = ts;
                            // erstes empfangenes Byte, Time-Out für weitere empfangene
                            //   Bytes setzen;
                            _com.ReadTimeout = _pollingInterleavingTimeOut;
                            _pollingInterleavingTimeOutSet = true;
                            t2 = DateTime.Now;
                            }
                        else
                            {
                            TimeSpan ts = DateTime.Now - t2;
                            if (ts > _maxInterleavingDebug)
                                _maxInterleavingDebug = ts;
                            t2 = DateTime.Now;
                            }
                        }
                    }
                catch (System.ServiceProcess.TimeoutException)
                    {
                    // Example: rxLen 8, only 5 bytes arrive, the sixth read throws with j = 5, so
                    // the reply is cut to 5 bytes; the general catch below truncates the same way
                    // for any other read or write failure.
                    Array.Resize(ref rx, j);
                    }
                catch (Exception _x)
                    {
                    ;
                    Array.Resize(ref rx, j);
                    }
                }
            catch (Exception)
                { ;}
            if (null != onComData)
                onComData("<", rx);
            return rx;
            }
        #endregion

        private enum Status : byte
            {
            initTls = 0,
            resetCom,
            resetTlsRfData,
            rqRfFrame,
            rqRfStatus,
            checkJob,
            tnJob,
            dumpBs,
            }

        /// <summary>
        /// Only stops the loop and closes the base station; it does not wait for the polling thread
        /// to end.
        /// </summary>
        public void Close()
            {
            // Close Helper Instances
            try
                {
                jobPollingRun = false;
                }
            catch (ArgumentException)
                { }
            try
                {
                this.baseStation.Close();
                }
            catch
                { }
            }
        }
    }
