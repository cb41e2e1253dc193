/*
 * Shows and records traffic-detector data in one window, in the mode fixed at construction: polled
 * logger, raw sniffer, passive listener on a port, or one of two cloud modes fed by a base
 * station. OnLoad builds the per-window dictionaries, reads the settings, lays out the controls
 * for the mode and calls the matching Play method, which subscribes to the data events. Data
 * usually arrives on other threads and is marshalled to the GUI thread, formatted into one line,
 * appended to the rich text box and written through AddToLogFileStreamWriter or
 * AddToSnifferStreamWriter, which open one file per device, or per port, and per day. The Running
 * and FileCaptureOn bits in _basicState tie the Play, Pause and Save buttons to the status bar and
 * to whether files are written. In logger mode, vehicle records can also go to an ODBC database
 * and into a history dictionary that a background worker reads, under a shared mutex, to send
 * messages to the cloud forwarders.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Configuration;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;

using System.ComponentModel;
using IxviRen;
using ElraLia;
using LorbeTec;
using TelmeTro;
using VLCInt;
using VideoStream;
using LogView.Properties;

namespace LogView
{
    public partial class Logger : Form
    {
        /// <summary>
        /// When set, _det_TLSDataArrived only adjusts the speed through it and shows the record
        /// when Display allows it, with no database or cloud output; HandleNewTrafficDataCB then
        /// divides vehicle timestamps by 1000 instead of 400.
        /// </summary>
        private SYSAZA1_AsSpeedReference _SYSAZA1RefSpeedCalculator;

        #region variables
        /// <summary>
        /// Direction marker that AddSnifferDataCB passes to FormatRawSnifferData; it appears
        /// between the timestamp and the hex bytes of the line.
        /// </summary>
        private string _direction = "mary";

        /// <summary>
        /// Line limit of the rich text box in LOGGER mode; AddTextToTextBoxCB drops the first line
        /// once Lines.Length exceeds it. Read in OnLoad and again after the properties dialog
        /// closes.
        /// </summary>
        private int _loggerBufferSize;

        /// <summary>
        /// Line limit used by AddTextToTextBoxCB in every mode except LOGGER, so passive and cloud
        /// windows are also trimmed by the sniffer buffer size.
        /// </summary>
        private int _snifferBufferSize;
        /// <summary>
        /// Flags enum, so Running and FileCaptureOn combine in _basicState; UpdateStatusBarText
        /// appends the file path only when the value equals both bits together.
        /// </summary>
        [Flags]
        private enum LogSiState
        {
            Running = 0x1,
            FileCaptureOn = 0x2
        }

        /// <summary>
        /// Starts at 0, with neither bit set. Play methods and ToggleSave set bits with |=, while
        /// the pause paths clear them with ^=, which flips the bit, so they depend on it having
        /// been set before.
        /// </summary>
        private LogSiState _basicState;
        /// <summary>
        /// Day of month of the last sniffer write. Since real days run from 1 to 31, the value 0
        /// makes the next AddToSnifferStreamWriterCB call open a new file; CloseOutputFiles resets
        /// it to 0 for that reason.
        /// </summary>
        private int _dayOfLastWrite;
        /// <summary>
        /// Created only in LOGGER mode; PlayLogger, PauseLogger, OnFormClosing,
        /// btnReleaseSemaphore_Click and cbTick_CheckedChanged use it.
        /// </summary>
        private TLSPoller _poller;
        /// <summary>
        /// LOGGER by default from the private constructor; the constructors that take a mode
        /// overwrite it before OnLoad reads it.
        /// </summary>
        private LoggerMode _mode;
        /// <summary>
        /// LOGGER mode only: first fires 200 after OnLoad, then GetQueueSizeTimer re-arms it with
        /// 50 on each call, so the queue-size label keeps being refreshed.
        /// </summary>
        private SelbeFenTimer _diagTimer;

        /// <summary>
        /// Interval in milliseconds, built from the minutes setting: 15 minutes gives 60 * 1000 *
        /// 15 = 900000, and cbAutoLogAll_CheckedChanged divides by 60000 to get 15 back.
        /// </summary>
        int _captureTimeInterval;

        #region members for passive logger

        /// <summary>
        /// PASSIVE_LOGGER mode: detectors keyed by detector ID, filled by
        /// _passiveLogger_NewDetectorFoundCB; the data handlers ignore IDs that are not in it yet.
        /// </summary>
        Dictionary<int, Detector> _detectorByID;

        #endregion members for passive logger

        #region Dictionary
        /// <summary>
        /// Last vehicle timestamp per detector, overwritten for every vehicle in
        /// HandleNewTrafficDataCB.
        /// </summary>
        Dictionary<Detector, uint> _dictLlastTimeStamp;
        Dictionary<Detector, TLSStatus> _dictLastTLSStatus;
        /// <summary>
        /// Outer key is the customer ID, inner key the vehicle class. InitializeTLSVehicleBitmaps
        /// fills customers 0 and 29; UpdateGrid falls back to customer 0 and, as last resort, its
        /// class 6 image.
        /// </summary>
        Dictionary<int, Dictionary<int, Bitmap>> _dictVehicleBitmapsByCustomerID;
        /// <summary>
        /// Running average speed per detector, shown in grid column 0. UpdateGrid creates entries
        /// with a 5-minute window, dataGridViewLogger_CellPainting with the default constructor,
        /// and the Reset button column resets them.
        /// </summary>
        Dictionary<Detector, Average> _dictAvgSpeed;
        Dictionary<IBaseStation, DateTime> _dictLastCloudDevLogWrite;
        #endregion Dictionary

        #region instance variable for logger
        /// <summary>
        /// Built from the logger path and day-folder settings in OnLoad and rebuilt after the
        /// properties dialog; ActualPath is where new log streams are opened and what the status
        /// bar and the open-folder command use.
        /// </summary>
        LoggerPath _loggerPath;
        /// <summary>
        /// Created each time the auto-capture check box is ticked; _settings_PropertyChanged
        /// updates its interval when the setting changes.
        /// </summary>
        AllParamsLogger _apl;
        #endregion instance variable for logger

        #region instance variable for sniffer
        /// <summary>
        /// Base sniffer folder; _actualSnifferPath adds the day folder when that setting is on.
        /// </summary>
        private string _snifferPath;
        #endregion instance variable for sniffer
        #endregion variables

        
        #region properties
        /// <summary>
        /// Null when the window was built from a base station instead of a port.
        /// </summary>
        public COMPort Port
        {
            get
            {
                return _comPort;
            }
        }

        public LoggerMode Mode
        {
            get
            {
                return _mode;
            }
        }
        /// <summary>
        /// Evaluated on every read. With LoggerDayFolder on it returns the sniffer path plus a
        /// folder named LOGS_ followed by two-digit year, month and day, creating it if needed;
        /// with the setting off, or if building the folder throws, it returns the plain sniffer
        /// path. The day-folder flag is the logger setting, shared with the sniffer.
        /// </summary>
        private string _actualSnifferPath
        {
            get
            {
                // day folder LOGS_yyMMdd below the sniffer path, used if day folders are enabled
                string strDay = @"LOGS_" + DateTime.Now.ToString("yyMMdd");
                // Joined with a backslash, so a sniffer path that already ends in one gives a
                // doubled separator, which DirectoryInfo accepts.
                DirectoryInfo t_di = new DirectoryInfo(_snifferPath + @"\" + strDay);

                try
                {
                    if (_lvSettings.LoggerDayFolder)
                    {
                        if (!t_di.Exists) t_di.Create();
                    }
                    else
                        t_di = null;
                }
                catch (System.Exception)
                {
                    t_di = null;
                }

                if (t_di != null)
                    return t_di.FullName;
                else
                    return _snifferPath;
            }
        }
        #endregion properties

        #region event and delegate
        /// <summary>
        /// Raised with tab index 1 from logger and passive windows and 3 from sniffer windows; the
        /// settings are reloaded right after the event returns, so only changes saved by the
        /// handler before it returns are picked up.
        /// </summary>
        public delegate void PropertiesDialogRequest(object sender, int Tabindex);
        public event PropertiesDialogRequest PropertiesDialogRequestEvent;
        #endregion event and delegate


        #region Constructors
        /// <summary>
        /// Sets the defaults that all public constructors share, since each one chains to it,
        /// directly or through another constructor.
        /// </summary>
        Logger()
        {
            _comPort = null;
            _mode = LoggerMode.LOGGER;

            InitializeComponent();
            // Both lines require a '$' in String55: without one, IndexOf returns -1 and
            // Substring(0, -1) throws during construction.
            _stringOFF = LogView.Properties.Resources.String55.Substring(0, LogView.Properties.Resources.String55.IndexOf('$')); // erster String in der Resource ist OFF
            _stringON = LogView.Properties.Resources.String55.Substring(LogView.Properties.Resources.String55.IndexOf('$') + 1); //     zweiter String in der Resource ist ON



            // The video button keeps its playing state in Tag; btnVideo_Click casts it to bool, so
            // it has to hold a bool before the first click.
            btnVideo.Tag = false;
            _loggerPath = null;
            _sysaza1SyncPulseGenerator = null;
            _lvSettings = new Properties.LogViewSettings();
            // -1 makes UpdateGrid use a 5-minute average; comboBoxAverageTime and the custom text
            // box replace it with a number of minutes.
            _avgSpeedTimeInterval = -1; // means average speed over 5 minutes
            // Stays 0 until the first message from the primary arrives; E5 acknowledgements are
            // attributed to this destination ID.
            _passiveLoggerDestinationIDOfLastRequest = 0;
            _logFileNameHandler = new LogfileNameHandler();
        }

        public Logger(COMPort p)
            : this()
        {
            _comPort = p;
        }

        /// <summary>
        /// Chains to Logger(COMPort), so the port is set first and the mode then overwrites the
        /// LOGGER default.
        /// </summary>
        public Logger(COMPort p, LoggerMode mode)
            : this(p)
        {
            _mode = mode;
        }

        public Logger(COMPort p, LoggerMode mode, UserLevelManager ulm)
            : this(p, mode)
        {
        }

        /// <summary>
        /// Leaves _comPort null; used for the cloud modes, where OnLoad builds the Tag from the
        /// base station name and serial number.
        /// </summary>
        public Logger(IBaseStation baseStation, LoggerMode mode)
            : this()
        {
            _baseStation = baseStation;
            _mode = mode;
        }
        #endregion Constructors

        #region eventhandler

        /// <summary>
        /// Everything here runs before any Play method subscribes to data, so handlers that fire
        /// afterwards find the dictionaries, bitmaps, buffer sizes and paths already set.
        /// </summary>
        protected override void OnLoad(EventArgs e)
        {
            #region init
            base.OnLoad(e);

            _dictLlastTimeStamp = new Dictionary<Detector, uint>();
            _dictLastTLSStatus = new Dictionary<Detector, TLSStatus>();
            _dictVehicleBitmapsByCustomerID = new Dictionary<int, Dictionary<int, Bitmap>>();
            _dictAvgSpeed = new Dictionary<Detector, Average>();
            _dictLastCloudDevLogWrite = new Dictionary<IBaseStation, DateTime>();

            InitializeTLSVehicleBitmaps();
            loggerAutoscroll.Checked = true;
            _dayOfLastWrite = 0;

            #region settings
            // Buffer sizes and the sniffer path are read once here; later they change only through
            // the properties button, and only the capture interval through
            // _settings_PropertyChanged.
            LogViewSettings settings = (LogViewSettings)SettingsBase.Synchronized(_lvSettings);
            settings.PropertyChanged += new PropertyChangedEventHandler(_settings_PropertyChanged);
            
            _loggerBufferSize = settings.LoggerBufferSize;
            _snifferBufferSize = settings.SnifferBufferSize;
            _snifferPath = settings.SnifferPath;

            #endregion settings

            #region common to logger, sniffer and passiveLogger
            // Null when the window was built from a base station, in which case there is no port
            // status to watch.
            if (_comPort != null)
            {
                _comPort.PortStatusUpdate += new COMPort.PortStatusUpdateDelegate(_comPort_PortStatusUpdate);
            }

            // Header for the text box; the file header below is the same except that its time
            // column is wider, to hold milliseconds.
            lblcolumnLabels.Text =          "Adr|   Time   |  v   |  L | Class | Pos | occupancy | timegap | Stat |  Counter  | Sync\r\n" +
                                            "   | hh:mm:ss |[km/h]| [m]| [TLS] | LMR |    [s]    |   [s]   |      |           | timer";

            // Written as the last header line of every new logger or passive log file by
            // PrepareOutputStreams and PrepareOutputStreamsPassiveLogger.
            _logfileColumnDescriptor = "Adr|   Time     |  v   |  L | Class | Pos | occupancy | timegap | Stat |  Counter  | Sync\r\n" +
                                       "   |hh:mm:ss.fff|[km/h]| [m]| [TLS] | LMR |    [s]    |   [s]   |      |           | timer";

            Localize();
            // File capture starts on at load whenever SnifferAutoSave is set, whatever the mode;
            // LoggerAutoSave is only consulted by the Save button.
            if (settings.SnifferAutoSave)
            {
                _basicState |= LogSiState.FileCaptureOn;
            }

            // Built for every mode, because the cloud modes also open their files below
            // ActualPath.
            _loggerPath = new LoggerPath(settings.LoggerPath, settings.LoggerDayFolder);
            #endregion common to Logger and Sniffer and PassiveLogger

            switch (_mode)
            {
                case LoggerMode.SNIFFER:
                    #region sniffer stuff

                    // hides everything that is not only related to sniffer
                    cbRawSniffer.Text = "Raw Sniffer";
                    cbRawSniffer.Visible = true;
                    lbQueueSize.Visible = false;
                    lbQueueSizeOutput.Visible = false;
                    btnReleaseSemaphore.Visible = false;

                    hp.SetHelpKeyword(this,                        "/snifferview.htm");
                    hp.SetHelpKeyword(rtbLoggerOutput,          "/snifferview.htm");


                    // The sniffer has no grid and no column header, so the text box moves up by
                    // the label height and grows by the same amount: with a 30-pixel label, Y
                    // drops by 30 and Height rises by 30.
                    lblcolumnLabels.Visible = false;
                    dataGridViewLogger.Visible = false;
                    var p = rtbLoggerOutput.Location;
                    var s = rtbLoggerOutput.Size;
                    p.Y = p.Y - lblcolumnLabels.Size.Height;
                    s.Height = s.Height + lblcolumnLabels.Size.Height;
                    rtbLoggerOutput.Location = p;
                    rtbLoggerOutput.Size = s;

                    // Derived from the hidden grid's size, which is the designer size here since
                    // no columns were added in this mode.
                    MinimumSize = new Size(dataGridViewLogger.Width + 34, dataGridViewLogger.Height + 200);
                    // Every mode stores a FormTypePosNSize in Tag; LocationPositionChangedHandler
                    // casts Tag to it on each move or resize.
                    Tag = new FormTypePosNSize(FormTypePosNSize.FormTypeEnum.Sniffer, Size, Location, _comPort.Path);

                    PlaySniffer();
                    #endregion sniffer stuff
                    break;
                case LoggerMode.LOGGER:
                    
                    #region logger stuff
                    
                    #region prepare TLS polling stuff

                    // Its IntervalExpired event sends the sync message to one online detector of
                    // the sync-capable family.
                    _sysaza1SyncPulseGenerator = new SYSAZA1SyncPulse(150 * 1000);
                    _sysaza1SyncPulseGenerator.IntervalExpired += new SYSAZA1SyncPulse.IntervalExpiredDelegate(_sysaza1SyncPulseGenerator_IntervalExpired);
                    #endregion prepare TLS polling stuff)
                   
                    #region allParams stuff
                    _captureTimeInterval = 60*1000*settings.SaveAllParamsPerDetectorInterval;// unit = minutes
                    #endregion allParams stuff

                    // hide everything that is related to sniffer only
                    cbRawSniffer.Visible = false;

                    #region visibility of various ctrls
                    // The callback re-arms the timer itself, so it fires once after 200 and then
                    // every 50 until OnFormClosing stops it.
                    _diagTimer = new SelbeFenTimer(new TimerCallback(GetQueueSizeTimer));
                    _diagTimer.ExpireIn(200);

                    // Only these two user levels see the queue-size output, the semaphore button
                    // and the tick check box.
                    if ((int)UserLevelManager.userLevel == 197 ||
                        (int)UserLevelManager.userLevel == 231)
                    {
                        btnReleaseSemaphore.Visible = true;
                        lbQueueSize.Visible = true;
                        lbQueueSizeOutput.Visible = true;
                        cbTick.Visible = true;
                    }
                    else
                    {
                        btnReleaseSemaphore.Visible = false;
                        lbQueueSize.Visible = false;
                        lbQueueSizeOutput.Visible = false;
                        cbTick.Visible = false;
                    }
                    #endregion visibility of various ctrls

                    #region Cloud Uploader stuff

                    // The worker is created but not started; loggerToolStripButtonCloud_Click
                    // starts it when forwarding to the cloud is switched on.
                    _cloudWorkerThread = NewCloudWorker();

                    // The history dictionary, its running index and the mutex are shared by
                    // AddToCloudProcessor, which writes them on the data path, and by the cloud
                    // worker thread, which reads them through ComposeMessage.
                    _trafficDataHistoricValues = new Dictionary<int, TrafficDataItem>();
                    _trafficDataHistoricValuesIndex = 0;
                    _trafficDataHistoricValuesDictionaryAccessMutex = new Mutex(false);
                    #endregion Cloud Uploader stuff
                   
                    btnReleaseSemaphore.Enabled = true;

                    // The handler enlarges the window when the text box becomes shorter than 100
                    // pixels.
                    dataGridViewLogger.SizeChanged += new System.EventHandler(dataGridViewLogger_SizeChanged);

                    hp.SetHelpKeyword(this,                        "/logger.htm");
                    hp.SetHelpKeyword(rtbLoggerOutput,          "/logger.htm");

                    // The grid takes the text box size as a start; PrepareGridAndGetHeight then
                    // adds columns and detector rows and returns the height by which label and
                    // text box are moved down.
                    dataGridViewLogger.Size = rtbLoggerOutput.Size;
                    int tdataGridHeight = PrepareGridAndGetHeight();

                    UpdateLabelAndRTBPositionAndSize(tdataGridHeight);
                                        
                    #region videostream stuff

                    // Created hidden; btnVideo_Click shows it, and closing it stops playback
                    // through _videoStreamWindow_FormClosing.
                    _videoStreamWindow = new VideoStream.VideoStream();
                    _videoStreamWindow.FormClosing += new FormClosingEventHandler(_videoStreamWindow_FormClosing);
                    _videoStreamWindow.Visible = false;

                    // VLCHelper needs a native library. When it is missing, the video button is
                    // disabled, shown only above user level 161, and _vlcVideo stays null so that
                    // all later video calls are skipped.
                    try
                    {
                        _vlcVideo = new VLCHelper(_loggerPath, _videoStreamWindow.panelHandle);
                    }
                    catch (System.DllNotFoundException)
                    {
                        btnVideo.Visible = (int)UserLevelManager.userLevel > 161;
                        btnVideo.Enabled = false;
                        _vlcVideo = null;
                    }
                    catch (System.Exception ex)
                    {
                        // After any other failure _vlcVideo is not assigned and keeps its previous
                        // value, null for a new window.
                        MessageBox.Show(ex.Message, "Other error, just click OK");
                    }
                    #endregion videostream stuff

                    #region init TLS Poller and Detector Tag/Grid Binding
                    // after all detectors are setup, create the poller
                    _poller = new TLSPoller(_comPort);
                    _poller.DetectorRemoved += new TLSPoller.DetectorRemovedEventHandler(_poller_DetectorRemoved);
                    // Same filter as PrepareGridAndGetHeight over the same list, so each detector
                    // polled here has its grid row in det.Tag, which HandleNewTrafficDataCB and
                    // UpdateGrid cast without checking.
                    foreach (Detector det in _comPort.detectorList)
                    {
                        if (det.OnlineStatus == DetectorOnlineStatus.Online && !(det.ToString().Contains("N/A")) && !det.isUnknown)
                        {
                            if (_vlcVideo != null)
                            {
                                _vlcVideo.AddDetector(det);
                            }
                            _poller.AddDetector(det);
                            
                            // after all the tlsSetup is done, we can initialize the device
                            if (det.Camera != null)
                               det.Camera.Initialize();

                            // Subscribes to online status, traffic data, parse errors and the
                            // status-bit events; RemoveDetectorEventHandler undoes all of these.
                            AddDetectorEventHandler(det);
                        }
                    }
                    #endregion

                    MinimumSize = new Size(dataGridViewLogger.Width + 34, dataGridViewLogger.Height + 200);
                    Tag = new FormTypePosNSize(FormTypePosNSize.FormTypeEnum.Logger, Size, Location, _comPort.Path);

                    // Starts the poller; detector data then arrives through _det_TLSDataArrived.
                    PlayLogger();
                    
                    #endregion logger stuff
                    break;

                case LoggerMode.PASSIVE_LOGGER:
                    #region PassiveLogger stuff

                    // hides everything that is not only related to sniffer
                    lbQueueSize.Visible = false;
                    lbQueueSizeOutput.Visible = false;
                    btnReleaseSemaphore.Visible = false;

                    /* fill this dictionary in 
                        _dictDetectorByID, this dictionary is available to both instances;

                        1. look up in dictionary,
                        2. add detector to dictionary if not yet available
                        3. add rawdata to detector 
                        4. created CompleteVehicleRecord in detector
                        5. add new row for this detector in grid
                        6. update controls in this row
                     */
                    _detectorByID = new Dictionary<int, Detector>();// dictionary that hold DetectorIDs in key, Detector in value
                    // Only NewDetectorFound is subscribed here; PlayPassiveLogger attaches the
                    // data events, so they can be detached on pause while new detectors still get
                    // rows.
                    _passiveLogger = new PassiveLogger(_comPort); // do this to receive async data from passiveLogging port
                    _passiveLogger.NewDetectorFound += new PassiveLogger.NewDetectorFoundDelegate(_passiveLogger_NewDetectorFound);
                    

                    dataGridViewLogger.SizeChanged += new System.EventHandler(dataGridViewLogger_SizeChanged);

                    hp.SetHelpKeyword(this,                        "/passiveLogger.htm");
                    hp.SetHelpKeyword(rtbLoggerOutput,          "/passiveLogger.htm");


                    // Adds rows for the detectors that are already online in the port's list;
                    // detectors reported later get their rows from
                    // _passiveLogger_NewDetectorFoundCB.
                    int dataGridHeight = PrepareGridAndGetHeight();

                    UpdateLabelAndRTBPositionAndSize(dataGridHeight);

                    // In passive mode this check box gates the display of primary requests and E5
                    // acknowledgements in the text box; the log file gets them either way.
                    cbRawSniffer.Text = "Show Primary";
                    cbRawSniffer.Enabled = true;
                    cbRawSniffer.Visible = true;
                    cbRawSniffer.Checked = true;

                    #region videostream stuff

                    _videoStreamWindow = new VideoStream.VideoStream();
                    _videoStreamWindow.FormClosing += new FormClosingEventHandler(_videoStreamWindow_FormClosing);
                    _videoStreamWindow.Visible = false;

                    // Unlike logger mode, only a missing native library is caught here; any other
                    // exception from VLCHelper leaves OnLoad.
                    try
                    {
                        _vlcVideo = new VLCHelper(_loggerPath, _videoStreamWindow.panelHandle);
                    }
                    catch(System.DllNotFoundException)
                    {
                        btnVideo.Visible = (int)UserLevelManager.userLevel > 161;
                         btnVideo.Enabled = false;
                        _vlcVideo = null;
                    }

                    #endregion videostream stuff

                    MinimumSize = new Size(dataGridViewLogger.Width + 34, dataGridViewLogger.Height + 200);
                    Tag = new FormTypePosNSize(FormTypePosNSize.FormTypeEnum.PassiveLogger, Size, Location, _comPort.Path);

                    PlayPassiveLogger();
                    
                    #endregion PassiveLogger stuff
                    break;

                case LoggerMode.CLOUD_BS2P:
                    #region CLOUD stuff
                    // hides everything that is not only related to sniffer
                    _ListOfSubscribedPODs = new List<IParkingOccupancyDetector>();

                    lblcolumnLabels.Text = "Adr|   Time   |  POD           |    POD    |   POD    |    new \r\n" +
                                            "   | hh:mm:ss |  name          | unique ID | Location |   status  ";
                    _captureTimeInterval = 60 * 1000 * settings.SaveAllParamsPerDetectorInterval;// unit = minutes
                    cbRawSniffer.Visible = false;
                    btnReleaseSemaphore.Visible = false;
                    btnReleaseSemaphore.Enabled = false;
                    lbQueueSize.Visible = false;
                    lbQueueSizeOutput.Visible = false;
                    dataGridViewLogger.Visible = false;

                    // Passing 0 leaves label and text box where they are and only recomputes the
                    // text box size; the lines below then place the box 6 pixels under the label.
                    UpdateLabelAndRTBPositionAndSize(0);
                    // no grid, thus we have to move up the RTB
                    p = rtbLoggerOutput.Location;
                    s = rtbLoggerOutput.Size;
                    p.Y = lblcolumnLabels.Location.Y + lblcolumnLabels.Size.Height + 6;
                    // The height follows the window: a 600-pixel window gives a 475-pixel text
                    // box.
                    s.Height = this.Height - (125);
                    rtbLoggerOutput.Location = p;
                    rtbLoggerOutput.Size = s;

                    MinimumSize = new Size(dataGridViewLogger.Width + 34, dataGridViewLogger.Height + 200);
                    // The Tag key is the port path when there is a port, otherwise the base
                    // station name and serial number, or "<no ID>" when the serial number is null.
                    if (_comPort != null)
                    {
                        Tag = new FormTypePosNSize(FormTypePosNSize.FormTypeEnum.Sniffer, Size, Location, _comPort.Path);
                    }
                    else if (_baseStation != null)
                    {
                        Tag = new FormTypePosNSize(FormTypePosNSize.FormTypeEnum.Logger, Size, Location, _baseStation.name +
                            "\\" + (_baseStation.SerialNumber != null ? _baseStation.SerialNumber.ToString() : "<no ID>"));
                    }

                    // Subscribes to StatusUpdate of every POD the base station lists at this
                    // moment.
                    PlayPODLogger();
                    #endregion CLOUD stuff
                    break;

                case LoggerMode.CLOUD_BS2T:
                    #region CLOUD stuff
                    
                    // Records the detectors subscribed by PlaySYSAZALogger so that Pause and
                    // OnFormClosing detach the same ones.
                    _ListOfSubscribedElriVan = new List<ITrafficDetector>();

                    lblcolumnLabels.Text = 
                        "Adr|   Time   |  Detector            |  v   |  L  |  Stat |  Counter \r\n" +
                        "   | hh:mm:ss |   Label              |[km/h]| [m] | [TLS] | ";
                    _captureTimeInterval = 60 * 1000 * settings.SaveAllParamsPerDetectorInterval;// unit = minutes
                    cbRawSniffer.Visible = false;
                    btnReleaseSemaphore.Visible = false;
                    btnReleaseSemaphore.Enabled = false;
                    lbQueueSize.Visible = false;
                    lbQueueSizeOutput.Visible = false;
                    dataGridViewLogger.Visible = false;

                    UpdateLabelAndRTBPositionAndSize(0);
                    // no grid, thus we have to move up the RTB
                    p = rtbLoggerOutput.Location;
                    s = rtbLoggerOutput.Size;
                    p.Y = lblcolumnLabels.Location.Y + lblcolumnLabels.Size.Height + 6;
                    s.Height = this.Height - (125);
                    rtbLoggerOutput.Location = p;
                    rtbLoggerOutput.Size = s;

                    MinimumSize = new Size(dataGridViewLogger.Width + 34, dataGridViewLogger.Height + 200);
                    if (_comPort != null)
                    {
                        Tag = new FormTypePosNSize(FormTypePosNSize.FormTypeEnum.Sniffer, Size, Location, _comPort.Path);
                    }
                    else if (_baseStation != null)
                    {
                        Tag = new FormTypePosNSize(FormTypePosNSize.FormTypeEnum.Logger, Size, Location, _baseStation.name +
                            "\\" + (_baseStation.SerialNumber != null ? _baseStation.SerialNumber.ToString() : "<no ID>"));
                    }

                    PlaySYSAZALogger();
                    #endregion CLOUD stuff
                    break;
            }          
            
            #endregion logger stuff

            // Subscribed after the mode switch so that each branch has already stored Tag before
            // moves and resizes are recorded in it.
            LocationChanged += new EventHandler(LocationPositionChangedHandler);
            SizeChanged += new EventHandler(LocationPositionChangedHandler);
        }

        /// <summary>
        /// Each call returns a fresh worker with cancellation enabled; DoWork runs
        /// ProcessTrafficDataForCloud on a thread-pool thread once RunWorkerAsync is called.
        /// </summary>
        private BackgroundWorker NewCloudWorker()
        {
            BackgroundWorker worker = new BackgroundWorker();
            worker.DoWork += new DoWorkEventHandler(ProcessTrafficDataForCloud);
            worker.WorkerSupportsCancellation = true;
            return worker;
        }

        /// <summary>
        /// Loops until cancelled: sleep five minutes, then for each forwarder whose next
        /// transmission time has passed, compose a message from the history under the mutex and
        /// send the date update, the descriptor and the data. Cancellation is only checked at the
        /// top of the loop, so after CancelAsync the worker can still sleep up to five minutes and
        /// do one more pass. A failed send is logged at INFO for that forwarder only; any other
        /// exception ends the worker with a WARNING entry.
        /// </summary>
        private void ProcessTrafficDataForCloud(object sender, DoWorkEventArgs e)
        {
            try
            {
                while (true)
                {
                    if (((BackgroundWorker)sender).CancellationPending)
                        return;

                    // 1000 * 60 * 5 = 300000 milliseconds, five minutes between passes.
                    Thread.Sleep(1000 * 60 *5);

                    // The field is read again on each iteration and tested for null because
                    // loggerToolStripButtonCloud_Click replaces the array from the GUI thread.
                    for (int i = 0; (_cloudForwarder != null) && (i < _cloudForwarder.Length); i++)
                    {
                        DateTime currentTime = DateTime.Now;
                        if (_cloudForwarder[i].nextTransmission < currentTime)
                        {
                            // The mutex and dictionary are passed in so ComposeMessage can read
                            // the history under the same lock AddToCloudProcessor uses for
                            // writing.
                            string mesg=_cloudForwarder[i].ComposeMessage(
                                _trafficDataHistoricValuesDictionaryAccessMutex,
                                _trafficDataHistoricValues,
                                currentTime);

                            try
                            {
                                if (_cloudForwarder[i].DayHasChanged)
                                {
                                    _cloudForwarder[i].SendDateUpdateMessage(_comPort.CIK);
                                }

                                _cloudForwarder[i].SendDescriptorToCloud(_comPort.CIK);// will send only if Descriptor has not yet been transmitted for the day

                                // string.Compare returns 0 for equal strings, so an empty JSON
                                // object "{}" is not sent.
                                if (string.Compare(mesg, "{}") != 0)// only transmit non-empty messages
                                {
                                    _cloudForwarder[i].TrafficDataToCloud(_comPort.CIK, mesg);
                                }
                            }
                            catch (Exception ex)
                            {
                                LogSystem.AddToLog(new LogEntry(Severity.INFO, this,
                                    "Unable to send traffic data to cloud, Exception: " + ex.Message));
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogSystem.AddToLog(new LogEntry(Severity.WARNING, this,
                    ".ProcessTraffDataForCloudThread: Exception = " + ex.Message));
            }
        }

        /// <summary>
        /// Sends the SYSAZA1 sync message to an online detector of the sync capable family.
        /// </summary>
        /// <param name="sender"></param>
        private void _sysaza1SyncPulseGenerator_IntervalExpired(Object sender)
        {
            // The loop keeps the last matching detector in list order, and count > 0 guarantees
            // det was assigned; only that one detector gets the sync message.
            int count = 0;
            Detector det = null;

            foreach (Detector detector in _comPort.detectorList)
            {
                if (detector.BHFamily == (int)Protocol.BHFamily.SYSAZA1_PIR &&
                    detector.OnlineStatus == DetectorOnlineStatus.Online)
                {
                    count++;
                    det = detector;
                }
            }

            // if one was found: send the command to enable it
            if (count > 0)
            {
                det.SendSYSAZA1SyncMessage();
            }
        }
        /// <summary>
        /// Only the capture interval setting is handled, and only in LOGGER mode; the running
        /// AllParamsLogger receives it only while its status is Busy or NotRunning.
        /// </summary>
        void _settings_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "SaveAllParamsPerDetectorInterval":
                    if (_mode == LoggerMode.LOGGER)
                    {                    
                        _captureTimeInterval = 60 * 1000 * _lvSettings.SaveAllParamsPerDetectorInterval;// unit = minutes
                        if (_apl != null && (_apl.LogAllStatus == AllParamsLogger.Status.Busy || _apl.LogAllStatus == AllParamsLogger.Status.NotRunning))
                        {
                            // Converts back to minutes: 900000 / 1000 / 60 = 15.
                            toolTip1.SetToolTip(cbAutoLogAll, @"interval = " + (_captureTimeInterval/1000/60).ToString() + " minutes");
                            _apl.CaptureTimeIntervalMins = _lvSettings.SaveAllParamsPerDetectorInterval;
                        }
                    }
                    break;

                default:
                    break;
            }
        }
        /// <summary>
        /// Re-applies the control texts, help file and context menu for the new UI culture.
        /// </summary>
        public void LanguageHasChanged(object sender, System.Globalization.CultureInfo newCulture)
        {
            Localize();
        }

        /// <summary>
        /// Keeps the size and position in the FormTypePosNSize of the Tag up to date, so the session
        /// saved by the main window reopens this window where it was.
        /// </summary>
        private void LocationPositionChangedHandler(object sender, EventArgs e)
        {
            FormTypePosNSize tag = Tag as FormTypePosNSize;
            tag.FormSize = this.Size;
            tag.FormPosition = this.Location;
        }

        /// <summary>
        /// Grows the window by 30 pixels whenever the grid resizes and leaves the text box under
        /// 100 pixels high.
        /// </summary>
        void dataGridViewLogger_SizeChanged(object sender, EventArgs e)
        {
            if (rtbLoggerOutput.Height < 100)
            {
                this.Size = new Size(this.Width, this.Height + 30);
            }
        }

        /// <summary>
        /// Moves label and text box down by gridHeight, then sizes the box to reach 10 pixels above
        /// the status strip, and narrows it to the window width minus 2.5 times its X offset
        /// (integer maths): with X = 12, 5 * 12 / 2 = 30, so the width is Width - 30.
        /// </summary>
        private void UpdateLabelAndRTBPositionAndSize(int gridHeight)
        {
            Point p = lblcolumnLabels.Location;
            p.Y += gridHeight;
            lblcolumnLabels.Location = p;

            p = rtbLoggerOutput.Location;
            p.Y += gridHeight;
            rtbLoggerOutput.Location = p;

            //size of the window - size of the TopLeftCornerHeaderButton
            int height = statusStripLogger.Location.Y - rtbLoggerOutput.Location.Y;
            // With a gap of 10 pixels or less, the margin is dropped and the box takes the whole
            // gap.
            if ((height - 10) > 0)
            {
                rtbLoggerOutput.Height = height - 10;
            }
            else
            {
                rtbLoggerOutput.Height = height;
            }

            rtbLoggerOutput.Width = this.Width - ((5 * rtbLoggerOutput.Location.X) / 2);

            //set the minimum height to display both the grid and the textbox again
            MinimumSize = new Size(MinimumSize.Width, gridHeight);
        }

        /// <summary>
        /// Traffic messages from a known detector ID are decoded by its Detector, passed to the
        /// video helper and shown like polled data. An E5 message is an acknowledgement without a
        /// source ID, so it is attributed to the destination of the last primary request stored by
        /// _passiveLogger_NewMsgFromPrimary.
        /// </summary>
        private void _passiveLogger_NewTLSData(object sender, TLSDataDecoded tdd)
        {
            Detector det = null;

            if (tdd.content != TLSDataDecoded.typeOfMessage.E5)
            {
                if (_detectorByID.ContainsKey(tdd.ID))
                {
                    det = _detectorByID[tdd.ID];
                    det.ProcessTLSData(tdd);

                    if (_vlcVideo != null)
                    {
                        _vlcVideo.newPassiveTrafficData(det, tdd); 
                    }

                    if (tdd.TLSStatusByte.AsByteValue != 0)// if it is different from Clear, we need to refresh the display
                        det = _detectorByID[tdd.ID];

                    HandleNewTrafficData(det, tdd);
                }
            }
            else // ACK, we don't decode ACK!
            {
                if (_detectorByID.ContainsKey(_passiveLoggerDestinationIDOfLastRequest))
                {
                    det = _detectorByID[_passiveLoggerDestinationIDOfLastRequest];
                    // The file line carries milliseconds after the seconds; the text-box line
                    // below leaves them out and puts a space after the ID.
                    string txt = String.Format("{0,3:D},{1,2:D2}:{2,2:D2}:{3,2:D2}.{4,3:D3},  <- E5{5}",
                            det.IDOfDetector,
                            DateTime.Now.Hour, DateTime.Now.Minute, DateTime.Now.Second, DateTime.Now.Millisecond,
                            Environment.NewLine);
                    string txt2 = String.Format("{0,3:D}, {1,2:D2}:{2,2:D2}:{3,2:D2} ,  <- E5{4}",
                            det.IDOfDetector,
                            DateTime.Now.Hour, DateTime.Now.Minute, DateTime.Now.Second,
                            Environment.NewLine);

                    // Column 5 is the per-detector check box; the text box only shows the line
                    // when it is ticked and Show Primary is on, while the file always gets it.
                    if ((bool)(((DataGridViewRow)(det.Tag)).Cells[5].Value) && cbRawSniffer.Checked)
                    {
                        AddTextToTextBox(txt2, Color.Black);
                    }
                    AddToLogFileStreamWriter(det, txt);// always log
                }
            }
        }

        /// <summary>
        /// Formats a primary request as hex for the file and the text box and stores its
        /// destination ID for the next E5. Requests to IDs not yet in _detectorByID are neither
        /// shown nor logged.
        /// </summary>
        private void _passiveLogger_NewMsgFromPrimary(object sender, byte[] rawData, byte destinationID)
        {
            string txt = string.Empty;
            string txt2 = string.Empty;

            string rawDataString = RawSnifferDataToHexString(rawData);
            txt = String.Format("{0,3:D},{1,2:D2}:{2,2:D2}:{3,2:D2}.{4,3:D3},  -> {5}{6}",
                destinationID,
                DateTime.Now.Hour, DateTime.Now.Minute, DateTime.Now.Second, DateTime.Now.Millisecond,
                rawDataString, Environment.NewLine);
            txt2 = String.Format("{0,3:D}, {1,2:D2}:{2,2:D2}:{3,2:D2} ,  -> {4}{5}",
                destinationID,
                DateTime.Now.Hour, DateTime.Now.Minute, DateTime.Now.Second,
                rawDataString, Environment.NewLine);

            _passiveLoggerDestinationIDOfLastRequest = destinationID;

            if (cbRawSniffer.Checked && 
                _detectorByID.ContainsKey(destinationID) && 
                (bool)(((DataGridViewRow)(_detectorByID[destinationID].Tag)).Cells[5].Value) )
            {
                AddTextToTextBox(txt2, Color.Black);
            }

            if (_detectorByID.ContainsKey(destinationID))
            {
                AddToLogFileStreamWriter(_detectorByID[destinationID], txt);// always log
            }
        }

        /// <summary>
        /// The passive logger raises this on its own thread; Invoke runs the row creation on the
        /// grid's thread and waits until it has finished.
        /// </summary>
        void _passiveLogger_NewDetectorFound(object sender, Detector det)
        {
            if (dataGridViewLogger.InvokeRequired)
            {
                PassiveLoggerNewDetectorFoundDelegate d = new PassiveLoggerNewDetectorFoundDelegate(_passiveLogger_NewDetectorFoundCB);
                dataGridViewLogger.Invoke(d, sender, det);
            }
            else
            {
                _passiveLogger_NewDetectorFoundCB(sender, det);
            }
        }
        delegate void PassiveLoggerNewDetectorFoundDelegate(object sender, Detector det);

        /// <summary>
        /// Adds a row, links it both ways with the detector (det.Tag holds the row, the header
        /// cell's Tag holds the detector), fills the error counters, widens the row headers if the
        /// detector text needs more room, and resizes the grid to fit all rows and columns. A new
        /// ID is then registered, its check box ticked, its log file opened if capture is on, its
        /// status events subscribed, and label and text box moved down by one row height.
        /// </summary>
        private void _passiveLogger_NewDetectorFoundCB(object sender, Detector det)
        {
            dataGridViewLogger.Rows.Add(1);
            // The grid size starts at 2 by 2 pixels for the border and then adds header, row and
            // column sizes.
            Size s = new Size(2, 2);
            int rowIndex = dataGridViewLogger.Rows.Count - 1;
            int colHeaderWidth = dataGridViewLogger.RowHeadersWidth;

            using (Graphics g = dataGridViewLogger.CreateGraphics())
            {
                try
                {
                    DataGridViewRowHeaderCell h = dataGridViewLogger.Rows[rowIndex].HeaderCell;
                    det.Tag = dataGridViewLogger.Rows[rowIndex]; // store row ref to have a quick connection to the most common gui controls
                    h.Tag = det;
                    AddStatistics(det);
                    h.Value = det.ToString();
                    dataGridViewLogger.RowHeadersWidthSizeMode = DataGridViewRowHeadersWidthSizeMode.AutoSizeToAllHeaders;
                    // Measures the header text on one line with a maximum width of 1000 so the row
                    // headers can be widened to the longest name.
                    Size size = DataGridViewCell.MeasureTextPreferredSize(g, det.ToString(), dataGridViewLogger.RowHeadersDefaultCellStyle.Font, 1000F, TextFormatFlags.SingleLine);
                    colHeaderWidth = size.Width;
                    if (colHeaderWidth > dataGridViewLogger.RowHeadersWidth)
                    {
                        dataGridViewLogger.RowHeadersWidth = colHeaderWidth;
                    }

                    s.Height += dataGridViewLogger.ColumnHeadersHeight;
                    foreach (DataGridViewRow row in dataGridViewLogger.Rows)
                    {
                        s.Height += row.Height + row.DividerHeight;
                    }

                    s.Width += dataGridViewLogger.RowHeadersWidth;
                    foreach (DataGridViewColumn column in dataGridViewLogger.Columns)
                    {
                        column.DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleCenter;
                        s.Width += column.Width + column.DividerWidth;
                        column.SortMode = DataGridViewColumnSortMode.NotSortable;
                    }
                    dataGridViewLogger.Size = s;
                }
                catch (IndexOutOfRangeException) { }
            }

            // Only the first report of an ID registers the detector and opens its stream, so a
            // repeated report does not open a second file for the same ID.
            if (!_detectorByID.ContainsKey(det.IDOfDetector))
            {
                _detectorByID.Add(det.IDOfDetector, det);
                ((DataGridViewCheckBoxCell)dataGridViewLogger.Rows[rowIndex].Cells[5]).Value = true;

                if ((_basicState & LogSiState.FileCaptureOn) == LogSiState.FileCaptureOn)
                {
                    PrepareOutputStreamsPassiveLogger(new Detector[] { det });
                    UpdateStatusBarText(_loggerPath.ActualPath);
                }

                SubscribeToDetectorStatusEvents(det);
                // UpdateLabelAndRTBPositionAndSize adds to the current positions, so each new
                // detector moves label and text box down by exactly one row.
                UpdateLabelAndRTBPositionAndSize(dataGridViewLogger.Rows[rowIndex].Height);
            }

            try
            {
                if (_vlcVideo != null)
                {
                    _vlcVideo.AddDetector(det);
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// If the port closes while file capture is on, this clicks the Save button, which through
        /// ToggleSave turns capture off and closes the open files.
        /// </summary>
        void _comPort_PortStatusUpdate(object sender, PortStatusChangeEvent e)
        {
            PortStatusChangeEvent.NewStatus newStatus = e.newStatus;// convert to avoid Warning 422

            if (newStatus == PortStatusChangeEvent.NewStatus.Closed && (_basicState & LogSiState.FileCaptureOn) == LogSiState.FileCaptureOn)
            {
                // Goes through ButtonClick because the port event can arrive on another thread and
                // PerformClick must run on the GUI thread.
                ButtonClick(loggerToolStripButtonSave);
            }
        }
        #endregion eventhandler

        #region methods

        /// <summary>
        /// get the passed tsBtn to raise its Click Event.
        /// </summary>
        /// <param name="tsBtn"></param>
        private void ButtonClick(ToolStripButton btn)
        {
            // Marshals to the form's thread so that PerformClick raises the Click handler exactly
            // as a user click would, including the auto-save prompt.
            if (this.InvokeRequired)
            {
                PerformClickDelegate d = new PerformClickDelegate(ButtonClickCB);
                this.Invoke(d, btn);
            }
            else
            {
                ButtonClickCB(btn);
            }
        }
        private void ButtonClickCB(ToolStripButton tsb)
        {
            tsb.PerformClick();
        }

        //adds an event handler for notification of status changes in the detector
        private void AddDetectorEventHandler(Detector d)
        {
            d.OnlineStatusChanged += new Detector.OnlineStatusChangedEventHandler(_comPort_DetectorOnlineStatusChanged);
            d.NewTLSData += new Detector.NewTLSDataEventHandler(_det_TLSDataArrived);
            d.DataParsingError += new Detector.DataParsingErrorEventHandler(_det_DataParsingError);

            SubscribeToDetectorStatusEvents(d);
        }

        //Removes an event handler for notification of status changes in the detector
        private void RemoveDetectorEventHandler(Detector d)
        {
            if (d != null)
            {
                // Detaching with a new delegate works because delegates compare equal when target
                // and method match, so the handler added earlier is removed.
                d.OnlineStatusChanged -= new Detector.OnlineStatusChangedEventHandler(_comPort_DetectorOnlineStatusChanged);
                d.NewTLSData -= new Detector.NewTLSDataEventHandler(_det_TLSDataArrived);
                d.DataParsingError -= new Detector.DataParsingErrorEventHandler(_det_DataParsingError);

                UnsubscribeFromDetectorStatusEvents(d);
            }
        }

        /// <summary>
        /// One handler per status bit; each writes a red line when the bit is set and a green line
        /// when it clears, to the text box and to the detector's file.
        /// </summary>
        private void SubscribeToDetectorStatusEvents(Detector d)
        {
            d.HardwareFaultStatusChanged += new Detector.TLSHWFaultEventHandler(det_HardwareFaultStatusChanged);
            d.IR1FaultStatusChanged += new Detector.TLSIR1FaultEventHandler(det_IR1FaultStatusChanged);
            d.IR2FaultStatusChanged += new Detector.TLSIR2FaultEventHandler(det_IR2FaultStatusChanged);
            d.QueueStatusChanged += new Detector.TLSQueueEventHandler(det_QueueStatusChanged);
            d.RadarFaultStatusChanged += new Detector.TLSRadarFaultEventHandler(det_RadarFaultStatusChanged);
            d.SyncFaultStatusChanged += new Detector.TLSSyncFaultEventHandler(det_SyncFaultStatusChanged);
            d.USFaultStatusChanged += new Detector.TLSUSFaultEventHandler(det_USFaultStatusChanged);
            d.WrongWayDriverStatusChanged += new Detector.TLSWrongWayDriverEventHandler(det_WrongWayDriverStatusChanged);
        }

        private void UnsubscribeFromDetectorStatusEvents(Detector d)
        {
            if (d != null)
            {
                d.HardwareFaultStatusChanged -= new Detector.TLSHWFaultEventHandler(det_HardwareFaultStatusChanged);
                d.IR1FaultStatusChanged -= new Detector.TLSIR1FaultEventHandler(det_IR1FaultStatusChanged);
                d.IR2FaultStatusChanged -= new Detector.TLSIR2FaultEventHandler(det_IR2FaultStatusChanged);
                d.QueueStatusChanged -= new Detector.TLSQueueEventHandler(det_QueueStatusChanged);
                d.RadarFaultStatusChanged -= new Detector.TLSRadarFaultEventHandler(det_RadarFaultStatusChanged);
                d.SyncFaultStatusChanged -= new Detector.TLSSyncFaultEventHandler(det_SyncFaultStatusChanged);
                d.USFaultStatusChanged -= new Detector.TLSUSFaultEventHandler(det_USFaultStatusChanged);
                d.WrongWayDriverStatusChanged -= new Detector.TLSWrongWayDriverEventHandler(det_WrongWayDriverStatusChanged);
            }
        }

        /// <summary>
        /// Builds "ID,hh:mm:ss.fff, msg: ON-or-OFF" from the two halves of String55. The ID is
        /// passed as a string, so the D specifier is ignored and only the width of 3 applies: ID 5
        /// becomes "  5".
        /// </summary>
        private string ComposeDetectorStatusMessage(Byte IDOfDetector, string msg, bool flagStatus)
        {
            return String.Format("{0,3:D},{1,2:D2}:{2,2:D2}:{3,2:D2}.{4,3:D3}, {5}: {6}{7}", IDOfDetector.ToString(), 
                                                                      DateTime.Now.Hour, 
                                                                      DateTime.Now.Minute, 
                                                                      DateTime.Now.Second, 
                                                                      DateTime.Now.Millisecond, 
                                                                      msg,
                                                                      flagStatus ? _stringON : _stringOFF,
                                                                      Environment.NewLine);
        }

        /// <summary>
        /// Same pattern for all eight status events: the message holds the event's resource text
        /// and the status byte in hex, red when the flag is now set, green when it is cleared.
        /// </summary>
        private void det_WrongWayDriverStatusChanged(object sender, bool newValue)
        {
            Detector det = sender as Detector;
            string txt = ComposeDetectorStatusMessage(det.IDOfDetector, 
                                  String.Format("{0} <{1}>",
                                  Properties.Resources.String120,
                                  det.TLSStatusByte.AsHexString), 
                                  newValue);
            AddTextToTextBox(txt, newValue ? Color.Red : Color.Green);
            AddToLogFileStreamWriter(det, txt);
        }

        /// <summary>
        /// Ultrasonic fault flag, handled in the same way as the wrong-way driver flag.
        /// </summary>
        private void det_USFaultStatusChanged(object sender, bool newValue)
        {
            Detector det = sender as Detector;
            string txt = ComposeDetectorStatusMessage(det.IDOfDetector, 
                                  String.Format("{0} <{1}>",
                                  Properties.Resources.String121,
                                  det.TLSStatusByte.AsHexString), 
                                  newValue);
            AddTextToTextBox(txt, newValue ? Color.Red : Color.Green);
            AddToLogFileStreamWriter(det, txt);
        }

        /// <summary>
        /// Sync fault flag, handled in the same way as the wrong-way driver flag.
        /// </summary>
        private void det_SyncFaultStatusChanged(object sender, bool newValue)
        {
            Detector det = sender as Detector;
            string txt = ComposeDetectorStatusMessage(det.IDOfDetector, 
                                  String.Format("{0} <{1}>",
                                  Properties.Resources.String118,
                                  det.TLSStatusByte.AsHexString), 
                                  newValue);
            AddTextToTextBox(txt, newValue ? Color.Red : Color.Green);
            AddToLogFileStreamWriter(det, txt);
        }

        /// <summary>
        /// Radar fault flag, handled in the same way as the wrong-way driver flag.
        /// </summary>
        private void det_RadarFaultStatusChanged(object sender, bool newValue)
        {
            Detector det = sender as Detector;
            string txt = ComposeDetectorStatusMessage(det.IDOfDetector, 
                                  String.Format("{0} <{1}>",
                                  Properties.Resources.String124,
                                  det.TLSStatusByte.AsHexString), 
                                  newValue);
            AddTextToTextBox(txt, newValue ? Color.Red : Color.Green);
            AddToLogFileStreamWriter(det, txt);
        }

        /// <summary>
        /// Queue flag, handled in the same way; HandleNewTrafficDataCB also prints no vehicle lines
        /// while this flag is set.
        /// </summary>
        private void det_QueueStatusChanged(object sender, bool newValue)
        {
            Detector det = sender as Detector;
            string txt = ComposeDetectorStatusMessage(det.IDOfDetector, 
                                  String.Format("{0} <{1}>",
                                  Properties.Resources.String119,
                                  det.TLSStatusByte.AsHexString), 
                                  newValue);
            AddTextToTextBox(txt, newValue ? Color.Red : Color.Green);
            AddToLogFileStreamWriter(det, txt);
        }

        /// <summary>
        /// IR2 fault flag, handled in the same way as the wrong-way driver flag.
        /// </summary>
        private void det_IR2FaultStatusChanged(object sender, bool newValue)
        {
            Detector det = sender as Detector;
            string txt = ComposeDetectorStatusMessage(det.IDOfDetector, 
                                  String.Format("{0} <{1}>",
                                  Properties.Resources.String122,
                                  det.TLSStatusByte.AsHexString), 
                                  newValue);
            AddTextToTextBox(txt, newValue ? Color.Red : Color.Green);
            AddToLogFileStreamWriter(det, txt);
        }
        /// <summary>
        /// IR1 fault flag, handled in the same way as the wrong-way driver flag.
        /// </summary>
        private void det_IR1FaultStatusChanged(object sender, bool newValue)
        {
            Detector det = sender as Detector;
            string txt = ComposeDetectorStatusMessage(det.IDOfDetector, 
                                  String.Format("{0} <{1}>",
                                  Properties.Resources.String123,
                                  det.TLSStatusByte.AsHexString), 
                                  newValue);
            AddTextToTextBox(txt, newValue ? Color.Red : Color.Green);
            AddToLogFileStreamWriter(det, txt);
        }

        /// <summary>
        /// Hardware fault flag, handled in the same way as the wrong-way driver flag.
        /// </summary>
        private void det_HardwareFaultStatusChanged(object sender, bool newValue)
        {
            Detector det = sender as Detector;
            string txt = ComposeDetectorStatusMessage(det.IDOfDetector, 
                                  String.Format("{0} <{1}>",
                                  Properties.Resources.String117,
                                  det.TLSStatusByte.AsHexString), 
                                  newValue);
            AddTextToTextBox(txt, newValue ? Color.Red : Color.Green);
            AddToLogFileStreamWriter(det, txt);
        }
        
        #region Logging Stuff
        /// <summary>
        /// Returns false without changes when the poller is already running, so a second Play does
        /// not restart polling; otherwise it starts the poller, sets the buttons and the Running
        /// bit, and shows the logger path.
        /// </summary>
        private bool PlayLogger()
        {
            if (_poller.State == TLSPoller.state.Running)
                return false;

            _poller.Run();

            loggerToolStripButtonPlay.Checked = true;
            loggerToolStripButtonPause.Checked = false;
            _basicState |= LogSiState.Running;

            UpdateStatusBarText(_loggerPath.ActualPath);

            return true;
        }

        /// <summary>
        /// Detaching before attaching keeps exactly one subscription per event however often Play
        /// is pressed, since removing a handler that is not attached does nothing. Unlike the other
        /// Play methods it has no early return.
        /// </summary>
        private bool PlayPassiveLogger()
        {
            _passiveLogger.NewTLSData -= new PassiveLogger.NewTLSDataEventHandler(_passiveLogger_NewTLSData);
            _passiveLogger.NewMsgFromPrimary -= new PassiveLogger.NewMsgFromPrimaryDelegate(_passiveLogger_NewMsgFromPrimary);
            _passiveLogger.NewTLSData += new PassiveLogger.NewTLSDataEventHandler(_passiveLogger_NewTLSData);
            _passiveLogger.NewMsgFromPrimary += new PassiveLogger.NewMsgFromPrimaryDelegate(_passiveLogger_NewMsgFromPrimary);

            loggerToolStripButtonPlay.Checked = true;
            loggerToolStripButtonPause.Checked = false;
            _basicState |= LogSiState.Running;

            UpdateStatusBarText(_lvSettings.LoggerPath);

            return true;
        }

        /// <summary>
        /// Stops the poller in LOGGER mode, returning false if it was already stopped; in
        /// PASSIVE_LOGGER mode it detaches the data events. NewDetectorFound stays attached, so
        /// detectors found while paused still get rows.
        /// </summary>
        private bool PauseLogger()
        {
            if (_mode == LoggerMode.LOGGER)
            {
                if (_poller.State == TLSPoller.state.Stopped)
                    return false;

                _poller.Stop();
            }
            else if (_mode == LoggerMode.PASSIVE_LOGGER)
            {
                _passiveLogger.NewTLSData -= new PassiveLogger.NewTLSDataEventHandler(_passiveLogger_NewTLSData);
                _passiveLogger.NewMsgFromPrimary -= new PassiveLogger.NewMsgFromPrimaryDelegate(_passiveLogger_NewMsgFromPrimary);
            }

            loggerToolStripButtonPlay.Checked = false;
            loggerToolStripButtonPause.Checked = true;
            // XOR flips the bit, so this only clears Running because a Play method set it earlier.
            _basicState = _basicState ^ LogSiState.Running;

            UpdateStatusBarText("");

            return true;
        }
        #endregion Logging Stuff
 
        #region Sniffer Stuff
        /// <summary>
        /// The Play button's checked state is the guard, so raw handlers are attached only once.
        /// </summary>
        private bool PlaySniffer()
        {
            if (loggerToolStripButtonPlay.Checked)
                return false;

            _comPort.RawMessageArrived += new COMPort.RawMessageArrivedDelegate(_comPort_RawMessageArrived);
            _comPort.RawMessageSent += new COMPort.RawMessageArrivedDelegate(_comPort_RawMessageSent);
            loggerToolStripButtonPlay.Checked = true;
            loggerToolStripButtonPause.Checked = false;

            _basicState = _basicState | LogSiState.Running;

            UpdateStatusBarText(_lvSettings.SnifferPath);

            return true;
        }

        /// <summary>
        /// Detaches both raw message events; the Pause button's checked state keeps a second call
        /// from doing anything.
        /// </summary>
        private bool PauseSniffer()
        {
            if (loggerToolStripButtonPause.Checked)
                return false;

            _comPort.RawMessageArrived -= new COMPort.RawMessageArrivedDelegate(_comPort_RawMessageArrived);
            _comPort.RawMessageSent -= new COMPort.RawMessageArrivedDelegate(_comPort_RawMessageSent);

            loggerToolStripButtonPlay.Checked = false;
            loggerToolStripButtonPause.Checked = true;

            UpdateStatusBarText("");

            return true;
        }
        #endregion Sniffer Stuff

        #region CLOUD Stuff

        #region general cloud methods

        /// <summary>
        /// Forwards base station traffic to the method that marshals it to the GUI thread and
        /// writes it out.
        /// </summary>
        void sysaza_SYSAZAUpdate(object sender, CloudTrafficData tradata, SYSAZAStatusByte newStatus)
        {
             NewTrafficDataForLogWindowAndFile(sender, tradata, newStatus);
        }
  
        #endregion general cloud methods

        #region POD Stuff

        /// <summary>
        /// Subscribes to every POD the base station lists now and records each one; PODs added to
        /// the base station later are not subscribed until Pause and Play again.
        /// </summary>
        private bool PlayPODLogger()
        {           
            if (loggerToolStripButtonPlay.Checked)
                return false;

            // subscribe to POD data
            foreach (IParkingOccupancyDetector det in _baseStation.PODs)
            {
                _ListOfSubscribedPODs.Add(det);
                det.StatusUpdate += new PODStatusUpdateDelegate(pod_StatusUpdate);
            }

            loggerToolStripButtonPlay.Checked = true;
            loggerToolStripButtonPause.Checked = false;
            _basicState |= LogSiState.Running;

            UpdateStatusBarText(_loggerPath.ActualPath);

            return true;

        }

        /// <summary>
        /// Detaches exactly the recorded PODs and empties the list, so the next Play starts from
        /// the base station's current list.
        /// </summary>
        private bool PausePODLogger()
        {
            if (loggerToolStripButtonPause.Checked)
                return false;

            // unsubscribe to POD data
            foreach (IParkingOccupancyDetector det in _ListOfSubscribedPODs)
            {
                det.StatusUpdate -= new PODStatusUpdateDelegate(pod_StatusUpdate);
            }
            _ListOfSubscribedPODs.Clear();

            loggerToolStripButtonPlay.Checked = false;
            loggerToolStripButtonPause.Checked = true;
            _basicState ^= LogSiState.Running;// toggle; remove one bit

            UpdateStatusBarText("");

            return true;
        }
        #endregion POD Stuff

        #region SYSAZA Stuff

        /// <summary>
        /// As with the PODs, only the ElriVan present at Play are subscribed; the list lets Pause
        /// detach exactly those.
        /// </summary>
        private bool PlaySYSAZALogger()
        {
            // The Play button's checked state prevents a second set of subscriptions.
            if (loggerToolStripButtonPlay.Checked)
                return false;

            // subscribe to SYSAZA data
            foreach (ITrafficDetector det in _baseStation.ElriVan)
            {
                _ListOfSubscribedElriVan.Add(det);
                det.SYSAZAUpdate += new SYSAZAUpdateDelegate(sysaza_SYSAZAUpdate);
            }

            loggerToolStripButtonPlay.Checked = true;
            loggerToolStripButtonPause.Checked = false;

            _basicState |= LogSiState.Running;

            UpdateStatusBarText(_loggerPath.ActualPath);

            return true;

        }

        /// <summary>
        /// Detaches the recorded detectors and clears the list, then flips Running off.
        /// </summary>
        private bool PauseSYSAZALogger()
        {
            if (loggerToolStripButtonPause.Checked)
                return false;

            // unsubscribe to SYSAZA data
            foreach (ITrafficDetector det in _ListOfSubscribedElriVan)
            {
                det.SYSAZAUpdate -= new SYSAZAUpdateDelegate(sysaza_SYSAZAUpdate);
            }
            _ListOfSubscribedElriVan.Clear();

            loggerToolStripButtonPlay.Checked = false;
            loggerToolStripButtonPause.Checked = true;

            _basicState ^= LogSiState.Running;// toggle; remove one bit

            UpdateStatusBarText("");
            return true;
        }
        #endregion SYSAZA Stuff
        #endregion CLOUD Stuff

        /// <summary>
        /// The poller reports removed detectors so their handlers are detached and no further data
        /// from them reaches this window.
        /// </summary>
        private void _poller_DetectorRemoved(object sender, Detector det)
        {
            RemoveDetectorEventHandler(det);
        }

        /// <summary>
        /// Data written to the port is marked "-&gt;", data read from it "&lt;-"; both go to the
        /// text box and then to the sniffer file.
        /// </summary>
        private void _comPort_RawMessageSent(object sender, byte[] msg)
        {
            string txt = FormatRawSnifferData(msg, "->");
            txt += Environment.NewLine;
            AddTextToTextBox(txt, Color.Black);
            AddToSnifferStreamWriter(txt);
        }

        private void _comPort_RawMessageArrived(object sender, byte[] msg)
        {
            string txt = FormatRawSnifferData(msg, "<-");
            txt += Environment.NewLine;
            AddTextToTextBox(txt, Color.Black);
            AddToSnifferStreamWriter(txt);
        }

        /// <summary>
        /// Any online status change produces an Offline or Online line through UpdateTimeout.
        /// </summary>
        private void _comPort_DetectorOnlineStatusChanged(object sender, DetectorOnlineStatus onlineStatus)
        {
            UpdateTimeout(sender as Detector);
        }

        /// <summary>
        /// Without the reference speed calculator, the record is shown, written to the database
        /// when enabled and, if cloud forwarding is on, added to the history. With the calculator,
        /// the speed is adjusted in place and the record is only shown when Display allows it for
        /// this detector ID.
        /// </summary>
        private void _det_TLSDataArrived(object sender, TLSDataDecoded tdd)
        {
            Detector det = sender as Detector;
            if (_SYSAZA1RefSpeedCalculator == null)
            {
                HandleNewTrafficData(det, tdd);
                #region write traffic data to database if switched on

                // Settings are reloaded for every message, so switching the database on or off in
                // the properties takes effect without reopening the window.
                _lvSettings.Reload();
                LogViewSettings settings = (LogViewSettings)SettingsBase.Synchronized(_lvSettings);
                if (settings.UseODBCDatabase && tdd.vehicles.Length != 0)
                { if (tdd.vehicles.Length > 1)
                    {
                        this._comPort = det.Port;
                    }
                    
                    try
                    {
                        if (_dbConnection != null)
                        {
                            WriteToDatabase(det, tdd);
                        }
                        else // try to connect
                        {
                            // _dbConnection is assigned only once the server entry is found, so an
                            // out-of-range PreferredServerIndex throws into the outer catch and the
                            // next block tries again. A failed Connect is retried by DBAccess itself.
                            ServerEntry se = settings.ServerEntries[settings.PreferredServerIndex];
                            _dbConnection = new DBAccess();
                            try
                            {
                                _dbConnection.Connect(se);
                                WriteToDatabase(det, tdd);
                            }
                            catch(Exception)
                            { }
                        }
                    }
                    catch (Exception) { }
                }
                #endregion write traffic data to database
                #region write traffic data for cloud processing to dictionary

                // Set only by loggerToolStripButtonCloud_Click, after it has assigned
                // _cloudForwarder, which AddToCloudProcessor needs.
                if (_processDataForCloud)
                    AddToCloudProcessor(tdd);
                #endregion write traffic data for cloud processing to dictionary
            }
            else
            {
                _SYSAZA1RefSpeedCalculator.SpeedAdjusted(ref tdd);

                if (_SYSAZA1RefSpeedCalculator.Display(det.IDOfDetector))
                {
                    HandleNewTrafficData(det, tdd);
                }
            }
        }

        #region inforamtion layer events
        #region POD Stuff

        /// <summary>
        /// Forwards a POD status change to the method that marshals it to the GUI thread.
        /// </summary>
        void pod_StatusUpdate(object sender, PODStatusByte status)
        {
            NewParkingDataForLogWindowAndFile(sender, status);
        }

        delegate void NewParkingDataForLogWindowAndFileDelegate(object sender, PODStatusByte status);
        /// <summary>
        /// Re-invokes itself on the text box's thread, builds one line per status change and writes
        /// it to the text box and to the base station's file.
        /// </summary>
        private void NewParkingDataForLogWindowAndFile(object sender, PODStatusByte status)
        {
            if (rtbLoggerOutput.InvokeRequired)
            {
                NewParkingDataForLogWindowAndFileDelegate d = new NewParkingDataForLogWindowAndFileDelegate(NewParkingDataForLogWindowAndFile);
                rtbLoggerOutput.Invoke(d, sender, status);
            }
            else
            {
                IParkingOccupancyDetector pod = sender as IParkingOccupancyDetector;

                #region process data as required for log window and file
                string txt = string.Empty;
                string txt1 = string.Empty;

                int x = 0;
                try
                {
                    x = GetRTBTextLength(rtbLoggerOutput);
                }
                catch (ObjectDisposedException)
                {
                    // If the text box was disposed, a new RichTextBox that is not on the form
                    // replaces the field, so later appends don't throw but are no longer shown.
                    rtbLoggerOutput = new RichTextBox();
                    x = rtbLoggerOutput.Text.Length;
                }

                // "--------" stands for an unknown status. Users at level 197 or 231 get the
                // status byte in hex before the text; all users get ", Warning", ", Error" and ",
                // Timeout" appended for those flags.
                string strStatus = "--------";
                if (!status.IsUnknown)
                {
                    if ((int)UserLevelManager.userLevel == 197 || (int)UserLevelManager.userLevel == 231)
                    {
                        if (status.IsOccupied)
                        {
                            strStatus = status.AsHexString + " (" + Properties.Resources.String2 + ")";
                        }
                        else if (status.IsAvailable)
                        {
                            strStatus = status.AsHexString + " (" + Properties.Resources.String3 + ")";
                        }
                        else if (status.NotSet)
                        {
                            strStatus = status.AsHexString + " (" + Properties.Resources.String6 + ")";
                        }
                        else if (status.Unknown)
                        {
                            strStatus = status.AsHexString + " (" + Properties.Resources.String5 + ")";
                        }
                        if (status.Warning)
                        {
                            strStatus += ", Warning";
                        }
                        if (status.Error)
                        {
                            strStatus += ", Error";
                        }
                        if (status.Timeout)
                        {
                            strStatus += ", Timeout";
                        }
                    }
                    else
                    {
                        if (status.IsOccupied)
                        {
                            strStatus = Properties.Resources.String2;
                        }
                        else if (status.IsAvailable)
                        {
                            strStatus = Properties.Resources.String3;
                        }
                        else if (status.NotSet)
                        {
                            strStatus = Properties.Resources.String6;
                        }
                        else if (status.Unknown)
                        {
                            strStatus = Properties.Resources.String5;
                        }
                        if (status.Warning)
                        {
                            strStatus += ", Warning";
                        }
                        if (status.Error)
                        {
                            strStatus += ", Error";
                        }
                        if (status.Timeout)
                        {
                            strStatus += ", Timeout";
                        }
                    }
                }

                // The ID column is always 0. The hour is padded to width 3, so 9 o'clock gives "
                // 09"; the name is padded to 15 characters or " n/a", the MAC to 10 and the
                // location to 9.
                txt = String.Format("{0,3:D},{1,3:D2}:{2,2:D2}:{3,2:D2} , {4}, {5}, {6}, {7}{8}",
                                                          0,
                                                          DateTime.Now.Hour, DateTime.Now.Minute, DateTime.Now.Second,
                                                          pod.name != null ? pod.name.PadRight(15) : " n/a".PadRight(15),
                                                          pod.mac.PadRight(10),
                                                          pod.location.ToString().PadRight(9),
                                                          strStatus,
                                                          Environment.NewLine);
                #endregion process data as required for log window and file

                AddTextToTextBox(txt, Color.Black);
                AddToLogFileStreamWriter(_baseStation, txt);
            }
        }

        #endregion POD Stuff

        #region SYSAZA Stuff

        delegate void NewTrafficDataForLogWindowAndFileDelegate(object sender, CloudTrafficData tradata, SYSAZAStatusByte newStatus);
        /// <summary>
        /// Same marshalling as the POD handler. The record comes as strings by position: 0 to 2
        /// hour, minute and second, 3 class, 4 speed in tenths, 5 counter.
        /// </summary>
        void NewTrafficDataForLogWindowAndFile(object sender, CloudTrafficData tradata, SYSAZAStatusByte status)
        {
            if (rtbLoggerOutput.InvokeRequired)
            {
                NewTrafficDataForLogWindowAndFileDelegate d = new NewTrafficDataForLogWindowAndFileDelegate(NewTrafficDataForLogWindowAndFile);
                rtbLoggerOutput.Invoke(d, sender, tradata, status);
            }
            else
            {
                ITrafficDetector sysaza = sender as ITrafficDetector;

                #region process data as required for log window and file
                string txt = string.Empty;
                string txt1 = string.Empty;

                int x = 0;
                try
                {
                    x = GetRTBTextLength(rtbLoggerOutput);
                }
                catch (ObjectDisposedException)
                {
                    rtbLoggerOutput = new RichTextBox();
                    x = rtbLoggerOutput.Text.Length;
                }

                // "-----" is used when the status is null or unknown; otherwise the status byte in
                // hex.
                string strStatus = "-----";
                if (status != null &&  !status.IsUnknown)
                {
                    strStatus = status.AsHexString;
                }

                // The time parts are strings, so the D2 specifiers are ignored and only the widths
                // pad them: "9" with width 2 becomes " 9". Speed "523" is parsed and divided by
                // 10, giving "52.3" padded to 4.
                txt = String.Format("{0,3:D},{1,3:D2}:{2,2:D2}:{3,2:D2} , {4},  {5} ,{6} , {7} ,{8}{9}",
                                      sysaza.mac,// primary ID
                                      tradata.SYSAZATrafficData[0],// hour
                                      tradata.SYSAZATrafficData[1],// minute
                                      tradata.SYSAZATrafficData[2],// second

                                      sysaza.name != null ? sysaza.name.PadRight(21) : " n/a".PadRight(21),

                                      //Class
                                      tradata.SYSAZATrafficData[3].PadLeft(3),

                                      //Speed
                                      (float.Parse(tradata.SYSAZATrafficData[4]) / 10F).ToString().PadLeft(4),

                                      strStatus,

                                      tradata.SYSAZATrafficData[5].PadLeft(6),

                                      Environment.NewLine);
                #endregion process data as required for log window and file

                AddTextToTextBox(txt, Color.Black);
                AddToLogFileStreamWriter(_baseStation, txt);
            }
        }
        #endregion SYSAZA Stuff
        #endregion inforamtion layer events

        #region database/cloud processing

        /// <summary>
        /// Writes one database row per vehicle in the message and swallows any exception, so a
        /// failure skips the remaining vehicles of that message.
        /// </summary>
        private void WriteToDatabase(Detector det, TLSDataDecoded tdd)
        {
            try
            {
                DateTime dateTime = DateTime.Now;
                if (tdd != null && tdd.vehicles != null && tdd.vehicles.Length != 0)
                {
                    #region calculate start time
                    // The start time goes back from now by the gap plus occupancy of vehicles 1 to
                    // n-1, taken as milliseconds. With v0 = 500/100, v1 = 1200/300 and v2 =
                    // 800/200 (gap/occupancy), the start is now minus 2500.
                    if (tdd.vehicles.Length > 1)
                    {
                        for (int i = 1; i < tdd.vehicles.Length; i++)
                        {
                            dateTime -= new TimeSpan(0, 0, 0, 0, tdd.vehicles[i].v_tgap);
                            dateTime -= new TimeSpan(0, 0, 0, 0, tdd.vehicles[i].v_occupancy);
                        }
                    }

                    #endregion calculate start time

                    // Declared outside the loop, so a vehicle whose lane matches none of the three
                    // cases keeps the previous vehicle's text, starting at "UNKNOWN".
                    string accumulatedLanePosition = "UNKNOWN";
                    for (int i = 0; i < tdd.vehicles.Length; i++)
                    {

                        #region lane position
                        if (tdd.HasLaneInfo)
                        {
                            if (tdd.vehicles[i].LanePosition == LanePosition.Left)
                            {
                                accumulatedLanePosition = "LEFT";
                            }
                            else if (tdd.vehicles[i].LanePosition == LanePosition.Middle)
                            {
                                accumulatedLanePosition = "MIDDLE";
                            }
                            else if (tdd.vehicles[i].LanePosition == LanePosition.Right)
                            {
                                accumulatedLanePosition = "RIGHT";
                            }
                        }
                        #endregion lane position

                        #region write traffic data to database
                        // Per row: length in tenths divided by 10, occupancy and gap divided by
                        // 100, timestamp divided by 400, and a counter of VehicleCounter - (n - i
                        // - 1), so with counter 120 and 3 vehicles the rows get 118, 119 and 120.
                        _dbConnection.AddTrafficData(
                            det.IDOfDetector,
                            dateTime,
                            tdd.vehicles[i].v_speed,
                            tdd.vehicles[i].v_length / 10F,
                            Convert.ToByte(tdd.vehicles[i].v_class),
                            accumulatedLanePosition,
                            tdd.vehicles[i].v_occupancy / 100F,
                            tdd.vehicles[i].v_tgap / 100F,
                            tdd.TLSStatusByte.AsByteValue,
                            tdd.VehicleCounter - (Convert.ToUInt32(tdd.vehicles.Length - i - 1)),
                            tdd.vehicles[i].v_timestamp / (float)400F
                            );
                        #endregion write traffic data to database

                        #region update start time
                        // Advances by this vehicle's gap plus occupancy; in the example, v1 is
                        // stored at now - 1900 and v2 at now - 400.
                        dateTime += new TimeSpan(0, 0, 0, 0, tdd.vehicles[i].v_tgap);
                        dateTime += new TimeSpan(0, 0, 0, 0, tdd.vehicles[i].v_occupancy);
                        #endregion update start time
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// First removes history entries that every forwarder has released, then appends one
        /// TrafficDataItem per vehicle under a running index. FindMinimumDeletionIndex enumerates
        /// _cloudForwarder, which is set whenever _processDataForCloud, the only gate to this
        /// method, is true.
        /// </summary>
        private void AddToCloudProcessor(TLSDataDecoded tdd)
        {
            #region erase expired Cloud traffic data 

            /*
             * Entries up to the smallest history index that all CloudForwarders have released
             * are no longer needed and get erased from the TrafficDataHistoricValues dictionary.
             * Access is guarded by the dictionary mutex, so a running transmission is not corrupted.
             */
            int firstIndexClearedForFutureUpload = FindMinimumDeletionIndex(_cloudForwarder);

            // Keys are collected first because removing entries while enumerating Keys would
            // invalidate the enumerator. With an empty forwarder array the minimum stays
            // int.MaxValue, so every entry is removed.
            List<int> freshList = new List<int>();
            _trafficDataHistoricValuesDictionaryAccessMutex.WaitOne();

            foreach (int i in _trafficDataHistoricValues.Keys)
                if (i <= firstIndexClearedForFutureUpload)
                    freshList.Add(i);
            // A negative index skips the removal loop, so a forwarder with a negative
            // HistoryResetIndex keeps the whole history.
            for (int i = 0; i < freshList.Count && firstIndexClearedForFutureUpload >= 0; i++)
            {
                try
                {
                    _trafficDataHistoricValues.Remove(freshList[i]);
                }
                catch (Exception ex)
                {
                    LogSystem.AddToLog(new LogEntry(Severity.INFO, this,
                        ".AddToCloudProcessor: Remove indices " + freshList[i] + ", Exception" + ex.Message));
                }
            }
            _trafficDataHistoricValuesDictionaryAccessMutex.ReleaseMutex();

            if (freshList.Count > 0)
                LogSystem.AddToLog(new LogEntry(Severity.INFO, this,
                    ".AddToCloudProcessor: Delete indices " +
                    freshList[0] + " to " + freshList[freshList.Count - 1] +
                    ", including"));
            else
                LogSystem.AddToLog(new LogEntry(Severity.INFO, this,
                    ".AddToCloudProcessor: nothing to delete"));
  
            #endregion erase expired Cloud traffic data 

            try
            {
                DateTime dateTime = DateTime.Now;
                if (tdd != null && tdd.vehicles != null && tdd.vehicles.Length != 0)
                {
                    #region calculate start time
                    if (tdd.vehicles.Length > 1)
                    {
                        for (int i = 1; i < tdd.vehicles.Length; i++)
                        {
                            dateTime -= new TimeSpan(0, 0, 0, 0, tdd.vehicles[i].v_tgap);
                            dateTime -= new TimeSpan(0, 0, 0, 0, tdd.vehicles[i].v_occupancy);
                        }
                    }

                    #endregion calculate start time


                    string accumulatedLanePosition = "UNKNOWN";
                    for (int i = 0; i < tdd.vehicles.Length; i++)
                    {

                        #region lane position
                        if (tdd.HasLaneInfo)
                        {
                            if (tdd.vehicles[i].LanePosition == LanePosition.Left)
                            {
                                accumulatedLanePosition = "^--";
                            }
                            else if (tdd.vehicles[i].LanePosition == LanePosition.Middle)
                            {
                                accumulatedLanePosition = "-^-";
                            }
                            else if (tdd.vehicles[i].LanePosition == LanePosition.Right)
                            {
                                accumulatedLanePosition = "--^";
                            }
                        }
                        else
                        { 
                            accumulatedLanePosition = "---";
                        }
                        #endregion lane position

                        #region add data to be forwarded to cloud
                        // The lock is taken per vehicle and released in finally, so a failing Add
                        // cannot leave the cloud worker blocked on the mutex.
                        _trafficDataHistoricValuesDictionaryAccessMutex.WaitOne();
                        try
                        {
                            // The post-increment keeps keys unique and increasing, which the
                            // cut-off comparison in the pruning step relies on. Speed and length
                            // are divided by 10, occupancy and gap by 1000, and the timestamp by
                            // 400.
                            _trafficDataHistoricValues.Add(
                                _trafficDataHistoricValuesIndex++,
                                new TrafficDataItem(
                                    tdd.ID,
                                    CompleteVehicleRecord.Create(
                                        dateTime,
                                        dateTime.ToString("HH:mm:ss"),
                                        (tdd.vehicles[i].v_speed / 10F).ToString(),
                                        (tdd.vehicles[i].v_length / 10F).ToString(),
                                        tdd.vehicles[i].v_class.ToString(),
                                        accumulatedLanePosition,
                                        (tdd.vehicles[i].v_occupancy / 1000F).ToString(),
                                        (tdd.vehicles[i].v_tgap / 1000F).ToString(),
                                        tdd.TLSStatusByte.AsHexString,
                                        (tdd.VehicleCounter - (Convert.ToUInt32(tdd.vehicles.Length - i - 1))).ToString(),
                                        (tdd.vehicles[i].v_timestamp / 400F).ToString()
                                        )
                               ));
                        }
                        catch { }
                        finally
                        {
                            _trafficDataHistoricValuesDictionaryAccessMutex.ReleaseMutex();
                        }
                        #endregion add data to be forwarded to cloud

                        #region update start time
                        dateTime += new TimeSpan(0, 0, 0, 0, tdd.vehicles[i].v_tgap);
                        dateTime += new TimeSpan(0, 0, 0, 0, tdd.vehicles[i].v_occupancy);
                        #endregion update start time
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Returns the smallest HistoryResetIndex. When it is positive, every forwarder is set to
        /// it: indices 40, 25 and 60 give 25 and all three become 25. A zero or negative minimum is
        /// returned without changing the forwarders.
        /// </summary>
        private int FindMinimumDeletionIndex(CloudForwarderDescriptor[] _cloudForwarder)
        {
            int smallestIndex = int.MaxValue;
            foreach (CloudForwarderDescriptor d in _cloudForwarder)
                if (d.HistoryResetIndex < smallestIndex)
                    smallestIndex = d.HistoryResetIndex;
            
            if (smallestIndex > 0)
            { 
                // reset All CloudForwarders such that they will only include items fro future upload
                foreach (CloudForwarderDescriptor d in _cloudForwarder)
                    d.HistoryResetIndex = smallestIndex;
            }
            return smallestIndex;
        }
        #endregion database/cloud processing

        #region outflow of information to text box/stream writer/grid

        #region detector stuff

        /// <summary>
        /// {1,11:T} prints the current time in the long-time pattern padded to 11 characters; the
        /// line is red in the text box and always goes to the file.
        /// </summary>
        private void _det_DataParsingError(object sender, String details)
        {
            Detector det = sender as Detector;
            string txt = string.Format("{0,3:D},{1,11:T},  *** data parsing error: {2}{3}",
                                       det.IDOfDetector,
                                       DateTime.Now,
                                       details,
                                       Environment.NewLine);

            AddTextToTextBox(txt, Color.Red);
            AddToLogFileStreamWriter(det, txt);
        }

        /// <summary>
        /// Adds nine columns in a fixed order that other methods use by index: 0 average speed, 1
        /// volume, 2 vehicle image, 3 status counters, 4 Reset button, 5 show check box, 6 to 8 the
        /// timeout, checksum and packet-length counters filled by AddStatistics. It then adds a row
        /// for each online, named, known detector and returns the height needed to move the text
        /// box below the grid.
        /// </summary>
        private int PrepareGridAndGetHeight()
        {
            Size s = new Size( 2, 2);
            int colHeaderWidth = 0;
            int maxWidth = 0;

            #region Button column
            DataGridViewButtonColumn buttonColumn = new DataGridViewButtonColumn();
            {
                // Every cell of the button column shows the column text, "Reset", instead of a
                // cell value.
                buttonColumn.UseColumnTextForButtonValue = true;
                buttonColumn.Text = "Reset";
            }
            #endregion Button column

            #region Image column
            DataGridViewImageColumn imageColumn = new DataGridViewImageColumn();
            imageColumn.Image = Properties.Resources.no_vehicle;
            #endregion Image column

            #region check column
            DataGridViewCheckBoxColumn checkColumn = new DataGridViewCheckBoxColumn();
            checkColumn.HeaderText = Properties.Resources.String399;
            #endregion check column

            dataGridViewLogger.Visible = true;
            dataGridViewLogger.ColumnHeadersDefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleCenter;
            dataGridViewLogger.Columns.Add("averagespeed", Properties.Resources.String134); // headerText
            dataGridViewLogger.Columns.Add("volume", Properties.Resources.String137);
            dataGridViewLogger.Columns.Add(imageColumn);
            dataGridViewLogger.Columns.Add("status", Properties.Resources.String135);
            dataGridViewLogger.Columns.Add(buttonColumn);
            dataGridViewLogger.Columns.Add(checkColumn);
            dataGridViewLogger.Columns.Add("checksumError", Properties.Resources.String299);
            dataGridViewLogger.Columns.Add("checksumError", Properties.Resources.String300);
            dataGridViewLogger.Columns.Add("checksumError", Properties.Resources.String301);

            #region resize column
            dataGridViewLogger.Columns[0].Width = 70; 
            dataGridViewLogger.Columns[0].AutoSizeMode = DataGridViewAutoSizeColumnMode.None;
            dataGridViewLogger.Columns[1].Width = 70;
            dataGridViewLogger.Columns[1].AutoSizeMode = DataGridViewAutoSizeColumnMode.None;
            dataGridViewLogger.Columns[2].Width = (90); // currently no picture assigned; actual width depends on picture size; 
            dataGridViewLogger.Columns[2].AutoSizeMode = DataGridViewAutoSizeColumnMode.None;
            dataGridViewLogger.Columns[3].Width = 100;
            dataGridViewLogger.Columns[3].AutoSizeMode = DataGridViewAutoSizeColumnMode.None;
            dataGridViewLogger.Columns[4].Width = 60;
            dataGridViewLogger.Columns[4].AutoSizeMode = DataGridViewAutoSizeColumnMode.None;
            dataGridViewLogger.Columns[5].Width = 60;
            dataGridViewLogger.Columns[5].AutoSizeMode = DataGridViewAutoSizeColumnMode.None;
            dataGridViewLogger.Columns[6].Width = 40;
            dataGridViewLogger.Columns[6].AutoSizeMode = DataGridViewAutoSizeColumnMode.None;
            dataGridViewLogger.Columns[7].Width = 40;
            dataGridViewLogger.Columns[7].AutoSizeMode = DataGridViewAutoSizeColumnMode.None;
            dataGridViewLogger.Columns[8].Width = 40;
            dataGridViewLogger.Columns[8].AutoSizeMode = DataGridViewAutoSizeColumnMode.None;
            #endregion resize column

            #region calculate width of labels for detectors
            using (Graphics g = dataGridViewLogger.CreateGraphics())
            {
                // i counts only the rows actually added, so Rows[i] is the row that was just
                // added, as long as the grid starts empty.
                int i = 0;
                foreach (Detector det in _comPort.detectorList)
                {
                    //if an unknown device is on the bus, they will appear in the list because they are detected,
                    //but we don't want to display it in the logger
                    if (det.OnlineStatus == DetectorOnlineStatus.Online && !(det.ToString().Contains("N/A")) && !det.isUnknown)
                    {
                        try
                        {
                            // The row header text is the detector name; its measured width feeds
                            // maxWidth, which becomes the row header width plus 10 once the loop
                            // is done.
                            dataGridViewLogger.Rows.Add();
                            DataGridViewRowHeaderCell h = dataGridViewLogger.Rows[i].HeaderCell;
                            det.Tag = dataGridViewLogger.Rows[i]; // store row ref to have a quick connection to the most common gui controls
                            h.Tag = det;
                            AddStatistics(det); // take over current statistics numbers
                            h.Value = det.ToString();
                            dataGridViewLogger.RowHeadersWidthSizeMode = DataGridViewRowHeadersWidthSizeMode.AutoSizeToAllHeaders;
                            Size size = DataGridViewCell.MeasureTextPreferredSize(g, det.ToString(), dataGridViewLogger.RowHeadersDefaultCellStyle.Font, 1000F, TextFormatFlags.SingleLine);
                            colHeaderWidth = size.Width;
                            if (colHeaderWidth > maxWidth)
                            {
                                maxWidth = colHeaderWidth;
                            }
                            ++i;
                        }
                        catch (IndexOutOfRangeException)
                        {
                            break;
                        }
                    }
                }
            }
            #endregion calculate width of labels for detectors

            // Fixed sizes from here on, so the width summed below matches what is drawn.
            dataGridViewLogger.ColumnHeadersHeight = 24;
            dataGridViewLogger.RowHeadersWidth = maxWidth + 10;
            dataGridViewLogger.RowHeadersWidthSizeMode = DataGridViewRowHeadersWidthSizeMode.DisableResizing;
            dataGridViewLogger.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill;
            s.Height += dataGridViewLogger.ColumnHeadersHeight;
            foreach (DataGridViewRow row in dataGridViewLogger.Rows)
            {
                s.Height += row.Height + row.DividerHeight;
                ((DataGridViewCheckBoxCell)row.Cells[5]).Value = true;
            }

            s.Width += dataGridViewLogger.RowHeadersWidth;
            foreach (DataGridViewColumn column in dataGridViewLogger.Columns)
            {
                column.DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleCenter;
                s.Width += column.Width + column.DividerWidth;
                column.SortMode = DataGridViewColumnSortMode.NotSortable;
            }

            dataGridViewLogger.Size = s;
            dataGridViewLogger.Location = new Point(12, 30);
            // Column 0 with row -1 is the header cell of the average-speed column; the combo box
            // and the custom-interval text box are placed over it, shifted from grid to form
            // coordinates.
            Rectangle columnHeaderCellDisplayRectangle = dataGridViewLogger.GetCellDisplayRectangle(0, -1, false);
            // columnHeaderCellDisplayRectangle is in dataGridViewLogger coordinate system so add the offset of dataGridViewLogger
            columnHeaderCellDisplayRectangle.X += dataGridViewLogger.Location.X;
            columnHeaderCellDisplayRectangle.Y += dataGridViewLogger.Location.Y;
            comboBoxAverageTime.Location = columnHeaderCellDisplayRectangle.Location;
            comboBoxAverageTime.Size = columnHeaderCellDisplayRectangle.Size;
            textBoxCustomTimeInterval.Location = columnHeaderCellDisplayRectangle.Location;
            textBoxCustomTimeInterval.Size = columnHeaderCellDisplayRectangle.Size;
            // add predefined items
            comboBoxAverageTime.Items.Add("Last 5 Minutes");
            comboBoxAverageTime.Items.Add("Last 10 Minutes");
            comboBoxAverageTime.Items.Add("Last Hour");
            comboBoxAverageTime.Items.Add("Custom");

            // Grid height plus its Y of 30 minus the tool strip height: a 95-pixel grid with a
            // 25-pixel tool strip gives 100.
            return s.Height + dataGridViewLogger.Location.Y - toolStrip1.Size.Height;
        }

        /// <summary>
        /// Passes new traffic data of a detector to the GUI thread for display and logging.
        /// </summary>
        /// <param name="det"></param>
        /// <param name="tdd"></param>
        private void HandleNewTrafficData(Detector det, TLSDataDecoded tdd)
        {
            try
            {
                if (this.InvokeRequired)
                {
                    HandleTrafficDataDelegate dlg = new HandleTrafficDataDelegate(HandleNewTrafficDataCB);
                    // Invoke blocks until the GUI thread has handled the record; a form being
                    // disposed is skipped, and an ObjectDisposedException raised during the call
                    // is ignored.
                    if(!this.Disposing)
                        this.Invoke(dlg, det, tdd);
                }
                else
                {
                    HandleNewTrafficDataCB(det, tdd);
                }
            }
            catch (ObjectDisposedException)
            { }
        }

        delegate void HandleTrafficDataDelegate(Detector det, TLSDataDecoded tdd);
        /// <summary>
        /// Re-invokes itself on the form's thread. Only Offline (red) and Online (green) produce
        /// text; any other status appends an empty string to box and file.
        /// </summary>
        private void UpdateTimeout(Detector det)
        {
            try
            {
                if (this.InvokeRequired)
                {
                    UpdateTimeoutDelegate myDelegate = new UpdateTimeoutDelegate(UpdateTimeout);
                    this.Invoke(myDelegate, det);
                }
                else
                {
                    string txt = string.Empty;
                    Color c = Color.Black;
                    // Only Offline and Online produce text; any other status appends an
                    // empty string to box and file.
                    if (det.OnlineStatus == DetectorOnlineStatus.Offline)
                    {
                        txt = String.Format("{0,3:D},{1,11:T},  *** {2}{3}", det.IDOfDetector, DateTime.Now, Properties.Resources.String23, Environment.NewLine);
                        c = Color.Red;
                    }
                    else if (det.OnlineStatus == DetectorOnlineStatus.Online)
                    {
                        txt = String.Format("{0,3:D},{1,11:T},  *** {2}{3}", det.IDOfDetector, DateTime.Now, Properties.Resources.String37, Environment.NewLine);
                        c = Color.Green;
                    }
                    AddTextToTextBox(txt, c);
                    AddToLogFileStreamWriter(det, txt);
                }
            }
            catch (ObjectDisposedException)
            {
            }
        }

        delegate void UpdateTimeoutDelegate(Detector det);

        /// <summary>
        /// Marshals raw bytes to the GUI thread for display only; this path writes nothing to the
        /// sniffer file.
        /// </summary>
        private void AddSnifferDataToTextBox(byte[] data)
        {
            try
            {
                if (this.InvokeRequired)
                {
                    AddSnifferDataDelegate myDelegate = new AddSnifferDataDelegate(AddSnifferDataCB);
                    if (!this.Disposing)
                        this.Invoke(myDelegate, data);
                }
                else
                {
                    AddSnifferDataCB(data);
                }
            }
            catch (ObjectDisposedException)
            { }
        }
        delegate void AddSnifferDataDelegate(byte[] msg);

        private void AddSnifferDataCB(byte[] data)
        {
            string txt = string.Empty;

            int x = rtbLoggerOutput.TextLength;
            txt = FormatRawSnifferData(data, _direction);
            txt += Environment.NewLine;
            AddTextToTextBox(txt, Color.Black);
        }

        /// <summary>
        /// "hh" is the 12-hour clock and milliseconds follow a colon: at 14:05:09.123 with "&lt;-"
        /// and bytes 0A FF this gives "02:05:09:123 &lt;- 0A FF ".
        /// </summary>
        public string FormatRawSnifferData(byte[] data, string direction)
        {
            return DateTime.Now.ToString((@"hh:mm:ss:fff")) + " " + direction + " " + RawSnifferDataToHexString(data);
        }

        /// <summary>
        /// Each byte becomes two upper-case hex digits and a space, so the result has a trailing
        /// space; an empty array gives an empty string.
        /// </summary>
        public string RawSnifferDataToHexString(byte[] data)
        {
            string r = string.Empty;
            int len = data.Length;
            for (int i = 0; i < len; i++)
            {
                r += data[i].ToString("X2");
                r += " ";
            }
            return r;
        }

        /// <summary>
        /// One status line, green when the status byte is clear and red otherwise, to the text box
        /// and the detector's file.
        /// </summary>
        private void DocumentStatusByte(Detector det, TLSStatus status)
        {
            string txt = CreateTLSInfoText(det, status);
            AddTextToTextBox(txt + Environment.NewLine, (status.IsClear ? Color.Green : Color.Red));
            AddToLogFileStreamWriter(det, txt + Environment.NewLine);
        }

        /// <summary>
        /// Refreshes the status counters in the detector's grid row, writes a line for a tick
        /// message, then writes one line per vehicle and updates average speed, image and volume.
        /// The text-box line depends on the row's check box; the file line is always written.
        /// </summary>
        private void HandleNewTrafficDataCB(Detector det, TLSDataDecoded tdd)
        {
            string txt = string.Empty;
            string txt1 = string.Empty;
            string strLaneInfo = string.Empty;

            long rtbTextLength = 0;
            try
            {
                rtbTextLength = GetRTBTextLength(rtbLoggerOutput);
            }
            catch (ObjectDisposedException)
            {
                rtbLoggerOutput = new RichTextBox();
                rtbTextLength = rtbLoggerOutput.Text.Length;
            }

            if (det != null)
            {
                AddNewTLSInfoToGrid((DataGridViewRow)(det.Tag), tdd.TLSStatusByte, det.TLSStatusAccrued);

            }


            // The text-box variant of the tick line puts a space after the ID; the file variant
            // puts none. Both carry milliseconds.
            if (tdd.content == TLSDataDecoded.typeOfMessage.tickValue)
            {
                // log it nevertheless. It is convenient for time synched data analysis
                txt1 = String.Format("{0,3:D},{1,2:D2}:{2,2:D2}:{3,2:D2}.{4,3:D3}, Tick: {5,5}{6}",
                                        tdd.ID,
                                        DateTime.Now.Hour, DateTime.Now.Minute, DateTime.Now.Second, DateTime.Now.Millisecond,
                                        tdd.TickValue,
                                        Environment.NewLine);

                txt = String.Format("{0,3:D}, {1,2:D2}:{2,2:D2}:{3,2:D2}.{4,3:D3}, Tick: {5,5}{6}",
                                        tdd.ID,
                                        DateTime.Now.Hour, DateTime.Now.Minute, DateTime.Now.Second, DateTime.Now.Millisecond,
                                        tdd.TickValue,
                                        Environment.NewLine);
                    
                if ((bool)(((DataGridViewRow)(det.Tag)).Cells[5].Value))
                {
                    AddTextToTextBox(txt, Color.Black);
                }
                
                AddToLogFileStreamWriter(det, txt1);
            }

            UInt32 i;
            // The queue flag is part of the loop condition, so a message with Queue set prints no
            // vehicle lines at all.
            for (i = 0; (i < tdd.vehicles.Length) && !tdd.TLSStatusByte.Queue; i++)
            {
                // The first vehicle of a detector adds the entry; the lines after it overwrite it
                // with the same or a later value.
                if (det != null && !_dictLlastTimeStamp.ContainsKey(det))
                {
                    _dictLlastTimeStamp.Add(det, tdd.vehicles[i].v_timestamp);
                }

                try
                {
                    if (det != null) // otherwise only debugging
                        _dictLlastTimeStamp[det] = tdd.vehicles[i].v_timestamp;
                }
                catch (KeyNotFoundException)
                {

                }

                if (tdd.HasLaneInfo)
                {
                    if (tdd.vehicles[i].LanePosition == LanePosition.Left)
                    {
                        strLaneInfo = "^--";
                    }
                    else if (tdd.vehicles[i].LanePosition == LanePosition.Middle)
                    {
                        strLaneInfo = "-^-";
                    }
                    else if (tdd.vehicles[i].LanePosition == LanePosition.Right)
                    {
                        strLaneInfo = "--^";
                    }
                    else
                    {
                        strLaneInfo = "n/a";
                    }
                }
                else
                {
                    strLaneInfo = "   ";
                }

                // dummy1 of 0 or less means the integer v_speed is shown; otherwise dummy1 is the
                // speed in tenths: 873 shows as 87.3. The class is masked to its low six bits, so
                // 0x61 shows as 33.
                if (tdd.vehicles[i].dummy1 <= 0) // IRD V1 and earlier firmware (e.g. SRD or  bike)
                {
                    // txt goes to the file and carries milliseconds; txt1 goes to the text box
                    // without them. Occupancy and gap are divided by 100 with two decimals, so 154
                    // shows as 1.54.
                    txt = String.Format("{0,3:D},{1,2:D2}:{12,2:D2}:{13,2:D2}.{14,3:D3},  {2,3:D} ,{3,4:N1}, {4,4}  , {9,1} ,  {5,6:N2}   ,  {6,6:N2} , {7,4} , {8,9:G} , {10,6:F3}{11}",
                        tdd.ID,
                        DateTime.Now.Hour,
                        tdd.vehicles[i].v_speed,
                        (tdd.vehicles[i].v_length / 10F),
                        (tdd.vehicles[i].v_class & 0x3F),
                        (tdd.vehicles[i].v_occupancy / 100D),
                        (tdd.vehicles[i].v_tgap / 100D),
                        (tdd.TLSStatusByte.AsHexString),
                        ((tdd.VehicleCounter - (tdd.vehicles.Length - i - 1))),
                        strLaneInfo,
                        (tdd.vehicles[i].v_timestamp / (_SYSAZA1RefSpeedCalculator == null ? 400F : 1000F)),
                        Environment.NewLine,
                        DateTime.Now.Minute,
                        DateTime.Now.Second,
                        DateTime.Now.Millisecond);

                    txt1 = String.Format("{0,3:D}, {1,2:D2}:{12,2:D2}:{13,2:D2} ,  {2,3:D} ,{3,4:N1}, {4,4}  , {9,1} ,  {5,6:N2}   ,  {6,6:N2} , {7,4} , {8,9:G} , {10,6:F3}{11}",
                        tdd.ID,
                        DateTime.Now.Hour,
                        tdd.vehicles[i].v_speed,
                        (tdd.vehicles[i].v_length / 10F),
                        (tdd.vehicles[i].v_class & 0x3F),
                        (tdd.vehicles[i].v_occupancy / 100D),
                        (tdd.vehicles[i].v_tgap / 100D),
                        (tdd.TLSStatusByte.AsHexString),
                        ((tdd.VehicleCounter - (tdd.vehicles.Length - i - 1))),
                        strLaneInfo,
                        (tdd.vehicles[i].v_timestamp / (_SYSAZA1RefSpeedCalculator == null ? 400F : 1000F)),
                        Environment.NewLine,
                        DateTime.Now.Minute,
                        DateTime.Now.Second,
                        DateTime.Now.Millisecond);
                }
                else
                {
                    txt = String.Format("{0,3:D},{1,2:D2}:{12,2:D2}:{13,2:D2}.{14,3:D3},{2,5:F1} ,{3,4:N1}, {4,4}  , {9,1} ,  {5,6:N2}   ,  {6,6:N2} , {7,4} , {8,9:G} , {10,6:F3}{11}",
                        tdd.ID,
                        DateTime.Now.Hour,
                        (tdd.vehicles[i].dummy1 / 10F),
                        (tdd.vehicles[i].v_length / 10F),
                        (tdd.vehicles[i].v_class & 0x3F),
                        (tdd.vehicles[i].v_occupancy / 100D),
                        (tdd.vehicles[i].v_tgap / 100D),
                        (tdd.TLSStatusByte.AsHexString),
                        ((tdd.VehicleCounter - (tdd.vehicles.Length - i - 1))),
                        strLaneInfo,
                        (tdd.vehicles[i].v_timestamp / (_SYSAZA1RefSpeedCalculator == null ? 400F : 1000F)),
                        Environment.NewLine,
                        DateTime.Now.Minute,
                        DateTime.Now.Second,
                        DateTime.Now.Millisecond);

                    txt1 = String.Format("{0,3:D}, {1,2:D2}:{12,2:D2}:{13,2:D2} ,{2,5:F1} ,{3,4:N1}, {4,4}  , {9,1} ,  {5,6:N2}   ,  {6,6:N2} , {7,4} , {8,9:G} , {10,6:F3}{11}",
                        tdd.ID,
                        DateTime.Now.Hour,
                        (tdd.vehicles[i].dummy1 / 10F),
                        (tdd.vehicles[i].v_length / 10F),
                        (tdd.vehicles[i].v_class & 0x3F),
                        (tdd.vehicles[i].v_occupancy / 100D),
                        (tdd.vehicles[i].v_tgap / 100D),
                        (tdd.TLSStatusByte.AsHexString),
                        ((tdd.VehicleCounter - (tdd.vehicles.Length - i - 1))),
                        strLaneInfo,
                        (tdd.vehicles[i].v_timestamp / (_SYSAZA1RefSpeedCalculator == null ? 400F : 1000F)),
                        Environment.NewLine,
                        DateTime.Now.Minute,
                        DateTime.Now.Second,
                        DateTime.Now.Millisecond);
                }

                // Column 5 is the show check box; unticking it hides the detector's lines in the
                // text box but not in the file.
                if ((bool)(((DataGridViewRow)(det.Tag)).Cells[5].Value))  // check box cell at position 5 in DataGridView dataGridViewLogger
                {
                    AddTextToTextBox(txt1, Color.Black);
                }
                AddToLogFileStreamWriter(det, txt);

                // The counter passed for vehicle i is the message counter minus the vehicles that
                // follow it, so the last vehicle gets VehicleCounter.
                UpdateGrid(det, tdd.vehicles[i], tdd.VehicleCounter-(uint)(tdd.vehicles.Length - i - 1));
            }
            AddStatistics(det);
        }

        /// <summary>
        /// Reads TextLength on the text box's own thread, invoking itself there if needed; Invoke
        /// returns object, hence the cast back to int.
        /// </summary>
        private int GetRTBTextLength(RichTextBox rtb)
        {
            if (rtb.InvokeRequired)
            {
                GetRTBTextLengthDelegate myDelegate = new GetRTBTextLengthDelegate(GetRTBTextLength);
                return (int)rtb.Invoke(myDelegate, rtb);
            }
            else
            {
                return rtb.TextLength;
            }
        }
        delegate int GetRTBTextLengthDelegate(RichTextBox rtb);

        /// <summary>
        /// Averaging window in minutes for grid column 0; -1 selects the 5-minute default.
        /// </summary>
        private int _avgSpeedTimeInterval;

        /// <summary>
        /// A null vehicle, as sent by the Reset button, skips speed and image and only refreshes
        /// the volume counter.
        /// </summary>
        private void UpdateGrid(Detector det, Vehicle vehicle, uint lifetimeCounter)
        {
            if (det != null)
            {
                // update speed, image and counter in related gridRow
                DataGridViewRow row = (DataGridViewRow)(det.Tag);

                if(vehicle != null)
                {
                    #region create new Collection when first item is added
                    if (!_dictAvgSpeed.ContainsKey(det))
                    {
                        _dictAvgSpeed.Add(det, new Average(TimeSpan.FromMinutes(5)));
                    }
                    #endregion create new Collection when first item is added

                    #region update average speed 
                    Average avgSpeed = _dictAvgSpeed[det];
                    avgSpeed.AddValue(vehicle.v_speed);

                    // The Average object keeps its own 5-minute window; this only chooses the span
                    // passed to GetAverage, in minutes.
                    if (_avgSpeedTimeInterval == -1) 
                    {
                        // -1 : default value; 5 min checked
                        row.Cells[0].Value = string.Format("{0:F3}", avgSpeed.GetAverage(new TimeSpan(0, 5, 0)));
                    }
                    else
                    {
                        double x = (double)avgSpeed.GetAverage(new TimeSpan(0, _avgSpeedTimeInterval, 0));
                        row.Cells[0].Value = string.Format("{0:F3}", x);
                    }
                    #endregion update average speed 

                    #region update image
                    // Image lookup order: the customer's image for this class, else the customer's
                    // class 0 image, else customer 0's class 6 image; customers without a table
                    // use customer 0, with class 6 as fallback.
                    if (_dictVehicleBitmapsByCustomerID.ContainsKey(det.BHCustomerID))
                    {
                        if (_dictVehicleBitmapsByCustomerID[det.BHCustomerID].ContainsKey(vehicle.v_class))
                        {
                            row.Cells[2].Value = _dictVehicleBitmapsByCustomerID[det.BHCustomerID][vehicle.v_class];
                        }
                        else
                        {
                            try
                            {
                                row.Cells[2].Value = _dictVehicleBitmapsByCustomerID[det.BHCustomerID][0]; //the default image
                            }
                            catch
                            {
                                row.Cells[2].Value = _dictVehicleBitmapsByCustomerID[0][6]; //the default TLS image
                            }
                        }
                    }
                    else // use default customer
                    {
                        if (_dictVehicleBitmapsByCustomerID[0].ContainsKey(vehicle.v_class))
                        {
                            row.Cells[2].Value = _dictVehicleBitmapsByCustomerID[0][vehicle.v_class];
                        }
                        else
                        {
                            row.Cells[2].Value = _dictVehicleBitmapsByCustomerID[0][6]; //the default TLS image
                        }
                    }
                    #endregion update image
                }
                
                #region update counter
                // Cells[1].Tag holds the baseline. It is set to counter - 1 on the first vehicle
                // or when the counter goes below the baseline, so the volume restarts at 1:
                // counter 500 gives baseline 499 and shows 1, counter 501 then shows 2.
                if (row.Cells[1].Tag == null || (uint)(row.Cells[1].Tag) > lifetimeCounter)
                {
                    row.Cells[1].Tag = lifetimeCounter - 1;
                }
                row.Cells[1].Value = lifetimeCounter - (uint)(row.Cells[1].Tag);
                #endregion update counter
            }
        }

        /// <summary>
        /// Skips detectors whose Tag is not a grid row, such as cloud devices or detectors without
        /// a row yet, and fills columns 6 to 8 with the timeout, checksum and packet-length error
        /// counts.
        /// </summary>
        private void AddStatistics(Detector det)
        {
            if (det != null && det.Tag != null && det.Tag.GetType().ToString().Contains("DataGridViewRow"))
            {
                DataGridViewRow row = (DataGridViewRow)(det.Tag);

                if (row != null)
                {
                    row.Cells[6].Value = det.NumberOfTimeOuts.ToString();
                    row.Cells[7].Value = det.chkSumError.ToString();
                    row.Cells[8].Value = det.PaketLengthError.ToString();
                }
            }
        }

        /// <summary>
        /// Column 3 shows eight accrued counters, with a space after the fourth and dashes
        /// elsewhere, e.g. "0-0-1-0 2-0-0-0"; the tooltip lists the texts of the bits set in the
        /// current status byte.
        /// </summary>
        private void AddNewTLSInfoToGrid(DataGridViewRow row, TLSStatus TLSStatusByte, TLSStatusAccrued TLSAccrued)
        {
            string NL = Environment.NewLine;
            row.Cells[3].Value = (TLSAccrued.HWFaults.ToString() + @"-" +
                               TLSAccrued.SyncFaults.ToString() + @"-" +
                               TLSAccrued.Queues.ToString() + @"-" +
                               TLSAccrued.WrongWayDrivers.ToString() + @" " +
                               TLSAccrued.USNotifications.ToString() + @"-" +
                               TLSAccrued.IR2Notifications.ToString() + @"-" +
                               TLSAccrued.IR1Notifications.ToString() + @"-" +
                               TLSAccrued.RadarNotifications.ToString());

            if (TLSStatusByte.AsByteValue == 0)
                row.Cells[3].ToolTipText = Properties.Resources.String149 + NL + Properties.Resources.String150;
            else
            {
                row.Cells[3].ToolTipText = Properties.Resources.String149 +
                               (TLSStatusByte.HWFault ? NL + Properties.Resources.String117 : "") + // white on red
                               (TLSStatusByte.SyncFault ? NL + Properties.Resources.String118 : "") +// white on red
                               (TLSStatusByte.Queue ? NL + Properties.Resources.String119 : "") +// red on dark yellow
                               (TLSStatusByte.WrongWayDriver ? NL + Properties.Resources.String120 : "") +// white on red
                               (TLSStatusByte.UtrasonicNotification ? NL + Properties.Resources.String121 : "") +// red
                               (TLSStatusByte.IR2Notification ? NL + Properties.Resources.String122 : "") +// red
                               (TLSStatusByte.IR1Notification ? NL + Properties.Resources.String123 : "") +// red
                               (TLSStatusByte.RadarNotification ? (NL + Properties.Resources.String124) : "");// red
            }
        }

        /// <summary>
        /// The time argument is already a string, DateTime.Now plus a space, so the T specifier is
        /// ignored and the full default date and time text appears after "ID: ". Queue and
        /// wrong-way driver also get "= ON".
        /// </summary>
        private string CreateTLSInfoText(Detector det, TLSStatus TLSStatusByte)
        {
            string txt;

            if (TLSStatusByte.IsClear)
            {
                txt = string.Format("{0}{1,11:T}{2}",
                    det.IDOfDetector.ToString() + @": ",
                    DateTime.Now + " ",
                    Properties.Resources.String150);
            }
            else
            {
                string stateOn = Properties.Resources.String55.Substring(Properties.Resources.String55.IndexOf('$') + 1);
                txt = string.Format("{0}{1,11:T}{2}{3}{4}{5}{6}{7}{8}{9}",
                    det.IDOfDetector.ToString() + @": ",
                    DateTime.Now + " ",
                    (TLSStatusByte.HWFault ? Properties.Resources.String117 + @", " : string.Empty),
                    (TLSStatusByte.SyncFault ? Properties.Resources.String118 + @", " : string.Empty),


                    (TLSStatusByte.Queue ? Properties.Resources.String119 + @" = " + stateOn + @", " : string.Empty),
                    (TLSStatusByte.WrongWayDriver ? Properties.Resources.String120 + @" = " + stateOn + @", " : string.Empty),

                    (TLSStatusByte.UtrasonicNotification ? Properties.Resources.String121 + @", " : string.Empty),
                    (TLSStatusByte.IR2Notification ? Properties.Resources.String122 + @", " : string.Empty),
                    (TLSStatusByte.IR1Notification ? Properties.Resources.String123 + @", " : string.Empty),
                    (TLSStatusByte.RadarNotification ? Properties.Resources.String124 + @", " : string.Empty));
            }
            return txt;
        }

        /// <summary>
        /// obj is a Detector in logger and passive modes and an IBaseStation in the cloud modes;
        /// each has its own stream in _logFileNameHandler. With capture off, any stream still open
        /// for the device is closed and nothing is written.
        /// </summary>
        private void AddToLogFileStreamWriter(Object obj, string text)
        {
            // gets called anyway, no matter what
            // - if logging/sniffing == off then
            //   - if output streams opened then close them
            //   - return;
            // - else
            //   - if output stream not open 
            //     - open stream with new location, file_type and file_name

            System.IO.StreamWriter stream;

            if ((_basicState & LogSiState.FileCaptureOn) == 0)// 0: if no capturing is requested
            {
                switch (_mode)
                {
                    case LoggerMode.LOGGER:
                    case LoggerMode.PASSIVE_LOGGER:
                        Detector det = obj as Detector;
                        stream = _logFileNameHandler.GetStream(det);// stream != null if a stream still exists
                        if (stream != null && stream.BaseStream != null)
                        {
                            UpdateStatusBarText("");// stream still exists, hence it needs to be closed
                            CloseOutputFiles(new Detector[] { det }, _mode);
                        }
                        return;
                    case LoggerMode.CLOUD_BS2P:
                    case LoggerMode.CLOUD_BS2T:
                        IBaseStation bs = obj as IBaseStation;
                        stream = _logFileNameHandler.GetStream(bs);// stream != null if a stream still exists
                        if (stream != null && stream.BaseStream != null)
                        {
                            UpdateStatusBarText("");// stream still exists, hence it needs to be closed
                            CloseOutputFiles(null, _mode);
                        }
                        return;
                }
            }
            #region var for days

            DateTime dateTimeNow = DateTime.Now;
            stream = _logFileNameHandler.GetStream(obj);

            #endregion var for days

            #region daily ProcessOver Stuff
            // A new file is opened when there is no usable stream, when the device is unknown to
            // the handler, or when the last write was on an earlier calendar date, so the first
            // write after midnight starts a new file.
            if (stream == null ||  stream.BaseStream == null  ||  
                !_logFileNameHandler.DeviceIsKnown(obj) || dateTimeNow.Date > _logFileNameHandler.DTofLastWrite(obj).Date)
                 
                #endregion daily ProcessOver Stuff

            {
                /*
                 * It may be necessary to repeat this procedure: 
                 *  - stream opting for the new day failed (return = null) => we now need to execute the following code
                 *    or
                 *  - the last write is too long ago, likely a day as well  => we now need to execute the following code
                 */
                    Detector det = obj as Detector;
                    if (det != null)
                    {
                        PrepareOutputStreams(new Detector[] { det });
                    }

                    if (obj is IBaseStation)
                    {
                        PrepareOutputStreams(null);
                    }

                UpdateStatusBarText(_loggerPath.ActualPath);
            }

            // Fetched again because PrepareOutputStreams may have replaced the stream just above.
            stream = _logFileNameHandler.GetStream(obj);// in case we had erased it, or the restart day-announcement stream,
                                                        // the PrepareOutputStream call above will have created it anew, otherwise it will be taken from the file
 
            if (stream != null && (_basicState & LogSiState.FileCaptureOn) == LogSiState.FileCaptureOn)
            {
                try
                {                   
                    // The last-write date is recorded before writing, so a failed write still
                    // counts for the day comparison.
                    _logFileNameHandler.UpdateDateOfLastWrite(obj, dateTimeNow);
                    stream.Write(text);
                }
                catch (Exception)
                {
                    Detector det = obj as Detector;
                    if (det != null)
                    {
                        det.IDOfDetector.ToString();
                    }
                }
            }
        }

        /// <summary>
        /// Sniffer writes run on the form's thread and block the caller until done, so file lines
        /// keep the order of the text-box lines.
        /// </summary>
        private void AddToSnifferStreamWriter(string text)
        {
            if (this.InvokeRequired)
            {
                AddToRawStreamDelegate d = new AddToRawStreamDelegate(AddToSnifferStreamWriterCB);
                this.Invoke(d, text);
            }
            else
            {
                AddToSnifferStreamWriterCB(text);
            }
        }
        delegate void AddToRawStreamDelegate(string txt);

        /// <summary>
        /// Write sniffer output to sniffer file
        /// </summary>
        /// <param name="text"></param>
        private void AddToSnifferStreamWriterCB(string text)
        {
            // A new file is opened on the first message of each day of the month, even while
            // capture is off; text is written to it only while FileCaptureOn is set. Errors while
            // opening or writing are ignored.
            DateTime dateTimeNow = System.DateTime.Now;
            if (dateTimeNow.Day != _dayOfLastWrite)    // Process-Over
            {
                // we need to close the previous file and open a new one
                try
                {
                    _dayOfLastWrite = dateTimeNow.Day; // Day-Change detected; reset _dayOfLastWrite
                    if (_comPort.Stream != null)
                    {
                        _comPort.Stream.Flush();
                        _comPort.Stream.Close();
                    }

                    _comPort.Stream = new StreamWriter(_comPort.CreateSnifferFilename(_actualSnifferPath));
                }
                catch (Exception)
                {
                }
            }

            if (_comPort.Stream != null && ((_basicState & LogSiState.FileCaptureOn) == LogSiState.FileCaptureOn))
            {
                try
                {
                    _comPort.Stream.Write(text);
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// Marshals to the text box's thread; any exception from Invoke, for example on a disposed
        /// form, drops the line.
        /// </summary>
        private void AddTextToTextBox(string txt, Color c)
        {
            if (rtbLoggerOutput.InvokeRequired)
            {
                try
                {
                    AddTextToTextBoxDelegate myDelegate = new AddTextToTextBoxDelegate(AddTextToTextBoxCB);
                    rtbLoggerOutput.Invoke(myDelegate, rtbLoggerOutput, txt, c);
                }
                catch
                {
                    return;
                }
            }
            else
            {
                AddTextToTextBoxCB(rtbLoggerOutput, txt, c);
            }
        }
        delegate void AddTextToTextBoxDelegate(RichTextBox rtb, string text, Color c);

        /// <summary>
        /// Trims at most one line per call, so a box above its limit shrinks by one line for each
        /// new append.
        /// </summary>
        private void AddTextToTextBoxCB(RichTextBox rtb, string txt, Color c)
        {
            int TextLength = 0;

            try
            {
                // remove rows more than buffer.lines
                if (rtb.Lines.Length > ((_mode == LoggerMode.LOGGER) ? _loggerBufferSize : _snifferBufferSize))
                {
                    // Lines[0].Length + 1 also removes the line's newline, so the second line
                    // becomes the first.
                    rtb.Select(0, rtb.Lines[0].Length + 1);
                    rtb.SelectedText = string.Empty;
                }

                // append text
                TextLength = rtb.TextLength;
                rtb.AppendText(txt);
                // Selects from the old end to the end of the text so only the appended part is
                // coloured.
                rtb.Select(TextLength, rtb.TextLength);
                rtb.SelectionColor = c;

                if (loggerAutoscroll.Checked)
                {
                    rtb.ScrollToCaret();
                }
            }
            catch (System.AccessViolationException)
            {
            }
            catch (System.ObjectDisposedException)
            {
            }
        }
        #endregion detector stuff
        #endregion outflow of information to text box/stream writer/grid


        /// <summary>
        /// Pauses whatever the current mode subscribes to; both logger modes share PauseLogger,
        /// which checks the mode itself.
        /// </summary>
        private void loggerToolStripButtonPause_Click(object sender, EventArgs e)
        {
            switch (_mode)
            {
                default: break;
                case LoggerMode.LOGGER:
                case LoggerMode.PASSIVE_LOGGER:
                    PauseLogger();
                    break;
                case LoggerMode.SNIFFER:
                    PauseSniffer();
                    break;
                case LoggerMode.CLOUD_BS2P:
                    PausePODLogger();
                    break;
                case LoggerMode.CLOUD_BS2T:
                    PauseSYSAZALogger();
                    break;
            }
        }

        /// <summary>
        /// Each mode has its own Play method with its own guard against double subscription.
        /// </summary>
        private void loggerToolStripButtonPlay_Click(object sender, EventArgs e)
        {
            switch (_mode)
            {
                default: break;
                case LoggerMode.LOGGER:
                    PlayLogger();
                    break;
                case LoggerMode.PASSIVE_LOGGER:
                    PlayPassiveLogger();
                    break;
                case LoggerMode.SNIFFER:
                    PlaySniffer();
                    break;
                case LoggerMode.CLOUD_BS2P:
                    PlayPODLogger();
                    break;
                case LoggerMode.CLOUD_BS2T:
                    PlaySYSAZALogger();
                    break;
            }
        }

        /// <summary>
        /// After the dialog returns, logger and passive windows reload buffer size, log path and
        /// polling rate, and sniffer windows reload sniffer path and buffer size; cloud windows
        /// ignore the button. Streams that are already open keep writing to their folder until they
        /// are reopened.
        /// </summary>
        private void loggerToolStripButtonProperties_Click(object sender, EventArgs e)
        {
            if (_mode == LoggerMode.LOGGER || _mode == LoggerMode.PASSIVE_LOGGER)
            {
                if (PropertiesDialogRequestEvent != null)
                {
                    PropertiesDialogRequestEvent(this, 1);
                    _lvSettings.Reload();
                    LogViewSettings settings = (LogViewSettings)SettingsBase.Synchronized(_lvSettings);
                    _loggerBufferSize = settings.LoggerBufferSize;
                    _loggerPath = new LoggerPath(settings.LoggerPath, settings.LoggerDayFolder);
                    _comPort.ExtendedSettings.TLSPollingInterval = settings.TLSPollingRate;
                }
            }
            else if (_mode == LoggerMode.SNIFFER)
            {
                if (PropertiesDialogRequestEvent != null)
                {
                    PropertiesDialogRequestEvent(this, 3);
                    _lvSettings.Reload();
                    LogViewSettings settings = (LogViewSettings)SettingsBase.Synchronized(_lvSettings);
                    _snifferPath = settings.SnifferPath;
                    _snifferBufferSize = settings.SnifferBufferSize;
                }
            }
        }

        /// <summary>
        /// When capture is on and auto-save is set for this mode, the user can open the properties
        /// first; in every case the click then toggles capture, which turns it off when it was on.
        /// </summary>
        private void loggerToolStripButtonSave_Click(object sender, EventArgs e)
        {
            LogViewSettings settings = (LogViewSettings)SettingsBase.Synchronized(_lvSettings);
            if((_basicState & LogSiState.FileCaptureOn) == LogSiState.FileCaptureOn &&
                    ((settings.LoggerAutoSave && (_mode == LoggerMode.LOGGER || _mode == LoggerMode.PASSIVE_LOGGER)) ||
                     (settings.SnifferAutoSave && _mode == LoggerMode.SNIFFER)))
            {
                if (MessageBox.Show(Properties.Resources.String109, Properties.Resources.String110, MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
                {
                    loggerToolStripButtonProperties.PerformClick();
                }

                ToggleSave();
            }
            else
            {
                ToggleSave();
            }
        }

        /// <summary>
        /// Column 4 resets the detector's average and sets the volume baseline to its lifetime
        /// counter, so the volume shows 0. The average must already exist, which happens when its
        /// row header is painted. A click on column 0's header opens the interval combo box; column
        /// 5 flips the show check box in code.
        /// </summary>
        private void dataGridViewLogger_CellMouseClick(object sender, DataGridViewCellMouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left && e.ColumnIndex == 4)
            {
                // The detector is looked up by row index in the port's list and only used if its
                // own row really is the clicked one, since rows and list positions can differ.
                Detector det = _comPort.detectorList.GetDetectorWithIndex(e.RowIndex);
                if (det == null)
                    return;

                DataGridViewRow row = det.Tag as DataGridViewRow;
                if (row == null || row.Index != e.RowIndex)
                    return;

                _dictAvgSpeed[det].Reset();
                row.Cells[1].Tag = det.LifetimeVehicleCounter;
                UpdateGrid(det, null, det.LifetimeVehicleCounter);
            }
            else if (e.ColumnIndex == 0 && e.RowIndex == -1) // averageSpeed column header
            {
                comboBoxAverageTime.Visible = true;
            }
            else if (e.ColumnIndex == 5 && e.Button == MouseButtons.Left && e.RowIndex >= 0) // checkbox
            {
                // stop updating grid view
                dataGridViewLogger.Rows[e.RowIndex].Cells[e.ColumnIndex].Value = !((bool)dataGridViewLogger.Rows[e.RowIndex].Cells[e.ColumnIndex].Value);
            }
        }

        private delegate void ToggleSaveDelegate();
        /// <summary>
        /// Re-invokes itself on the form's thread. Turning capture off closes all open files of the
        /// mode and clears the bit; turning it on only sets the bit, and files are opened on the
        /// next write. Cloud modes are not toggled here.
        /// </summary>
        private void ToggleSave()
        {
            if (this.InvokeRequired)
            {
                ToggleSaveDelegate d = new ToggleSaveDelegate(ToggleSave);
                this.Invoke(d);
            }
            else
            {
                switch (_mode)
                {
                    default: break;
                    case LoggerMode.LOGGER:
                    case LoggerMode.PASSIVE_LOGGER:
                            if ((_basicState & LogSiState.FileCaptureOn) == LogSiState.FileCaptureOn)
                            {
                                if (_mode == LoggerMode.LOGGER)
                                {
                                    try
                                    {
                                        // LOGGER closes the streams of every detector on the port,
                                        // including those without rows, which is harmless because
                                        // CloseOutputFiles skips detectors without a stream.
                                        CloseOutputFiles(_comPort.detectorList.ToArray(), _mode);
                                    }
                                    catch (Exception ex)
                                    {
                                        MessageBox.Show(Properties.Resources.String4 + @": " + ex.Message, Properties.Resources.String100, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                                    }
                                }
                                else
                                {
                                    Detector[] detArr = new Detector[_detectorByID.Count];
                                    int j = 0;
                                    foreach (Detector det in _detectorByID.Values)
                                    {
                                        detArr[j++] = det;
                                    }
                                    CloseOutputFiles(detArr, LoggerMode.PASSIVE_LOGGER);
                                }
                                    // The bit was tested as set just above, so XOR clears it.
                                    _basicState ^= LogSiState.FileCaptureOn;
                                    UpdateStatusBarText("");
                            }
                            else
                            {
                                _basicState |= LogSiState.FileCaptureOn;
                                loggerToolStripButtonSave.Checked = true;

                                UpdateStatusBarText(_loggerPath.ActualPath);
                            }
                        break;

                    case LoggerMode.SNIFFER:
                        if ((_basicState & LogSiState.FileCaptureOn) == LogSiState.FileCaptureOn)
                        {
                            CloseOutputFiles(null, _mode);
                            _basicState ^= LogSiState.FileCaptureOn;
                            UpdateStatusBarText("");
                        }
                        else
                        {
                            loggerToolStripButtonSave.Checked = true;
                            _basicState |= LogSiState.FileCaptureOn;

                            UpdateStatusBarText(_snifferPath);
                        }
                        break;
                    case LoggerMode.CLOUD_BS2P:
                    case LoggerMode.CLOUD_BS2T:
                        break;
                }
            }
        }

        /// <summary>
        /// The Save button mirrors the capture bit and the label shows running or paused according
        /// to the Play button; the path is appended only when the state equals exactly Running |
        /// FileCaptureOn.
        /// </summary>
        private void UpdateStatusBarText(string path)
        {
            loggerToolStripButtonSave.Checked = (_basicState & LogSiState.FileCaptureOn) == LogSiState.FileCaptureOn;
            toolStripLoggerStatusLabel.Text = loggerToolStripButtonPlay.Checked ? Properties.Resources.String22 : Properties.Resources.String24;
            
            if (_basicState == (LogSiState.Running | LogSiState.FileCaptureOn))
            {
                toolStripLoggerStatusLabel.Text += ",  " +
                                                   Properties.Resources.String26 + 
                                                   " " +
                                                   path;
            }
        }

        /// <summary>
        /// Maps each detector or base station to its open stream and the date of its last write.
        /// </summary>
        private LogfileNameHandler _logFileNameHandler;
        
        /// <summary>
        /// Opens a new AutoFlush stream per device and writes the header: the machine-and-time
        /// line, a device line with single-space separators ("Detector: X Port: Y ..."), and the
        /// column header. The cloud modes use the base station, the prefixes "POD" and "SYSAZA",
        /// and also set FileCaptureOn; they ignore detList, so null is allowed there.
        /// </summary>
        private void PrepareOutputStreams(Detector[] detList)
        {
            switch (_mode)
            {
                default: break;
                case LoggerMode.LOGGER:
                case LoggerMode.PASSIVE_LOGGER:
                    foreach (Detector det in detList)
                    {
                        _logFileNameHandler.Update(det);

                        StreamWriter stream = _logFileNameHandler.MakeStream(det, "LOG", _loggerPath.ActualPath);
                        // AutoFlush sends every write to the file at once, so a crash loses no
                        // logged lines.
                        stream.AutoFlush = true;
                        stream.WriteLine(string.Format(Properties.Resources.String413, Environment.MachineName, DateTime.Now.ToString()));
                        stream.WriteLine(string.Format("Detector:{6}{0}{6}Port:{6}{1}{6}FWVersion:{6}{2}{6}FWRev:{6}{3}{6}DETSoftVersion:{6}{4}{6}Date:{6}{5}",
                            det.ToString(), det.Port != null ? det.Port.ToString() : "?port?", det.FWVersion.ToString(), det.FWRevision.ToString(),
                            Assembly.GetExecutingAssembly().GetName().Version.ToString(), DateTime.Now.ToShortDateString(), " "));
                        stream.WriteLine(_logfileColumnDescriptor);
                    }
                    break;

                case LoggerMode.CLOUD_BS2P:
                    #region PrimaryCloudPack

                    _logFileNameHandler.Update(_baseStation);

                    StreamWriter stream2 = _logFileNameHandler.MakeStream(_baseStation, "POD", _loggerPath.ActualPath);
                    stream2.AutoFlush = true;
                    stream2.WriteLine(string.Format(Properties.Resources.String413, Environment.MachineName, DateTime.Now.ToString()));
                    stream2.WriteLine(string.Format("BaseStation:{4}{0}{4}Port:{4}{1}{4}DETSoftVersion:{4}{2}{4}Date:{4}{3}",
                        _baseStation.name, _baseStation.location == TelmeTro.Location.remote ? _baseStation.key : "(Locally connected)",
                        Assembly.GetExecutingAssembly().GetName().Version.ToString(), DateTime.Now.ToShortDateString(), " "));
                    stream2.WriteLine(lblcolumnLabels.Text);
                    
                    _basicState |= LogSiState.FileCaptureOn;
                    #endregion PrimaryCloudPack
                    break;
                case LoggerMode.CLOUD_BS2T:
                    #region TrafficDataCloudPack

                    _logFileNameHandler.Update(_baseStation);

                    StreamWriter stream3 = _logFileNameHandler.MakeStream(_baseStation, "SYSAZA", _loggerPath.ActualPath);
                    stream3.AutoFlush = true;
                    stream3.WriteLine(string.Format(Properties.Resources.String413, Environment.MachineName, DateTime.Now.ToString()));
                    stream3.WriteLine(string.Format("BaseStation:{4}{0}{4}Port:{4}{1}{4}DETSoftVersion:{4}{2}{4}Date:{4}{3}",
                        _baseStation.name, _baseStation.location == TelmeTro.Location.remote ? _baseStation.key : "(Locally connected)",
                        Assembly.GetExecutingAssembly().GetName().Version.ToString(), DateTime.Now.ToShortDateString(), " "));
                    stream3.WriteLine(lblcolumnLabels.Text);
                    _basicState |= LogSiState.FileCaptureOn;
                    #endregion TrafficDataCloudPack
                    break;
            }
        }

        /// <summary>
        /// The passive variant uses the prefix "LISTEN_LOG", a different header resource, the
        /// window's port rather than the detector's, and no firmware fields; it also sets
        /// FileCaptureOn.
        /// </summary>
        private void PrepareOutputStreamsPassiveLogger(Detector[] detList)
        {
            StreamWriter stream;

            foreach (Detector det in detList)
            {
                _logFileNameHandler.Update(det);
                stream = _logFileNameHandler.MakeStream(det, "LISTEN_LOG", _loggerPath.ActualPath);
                stream.AutoFlush = true;
                stream.WriteLine(string.Format(Properties.Resources.String414, Environment.MachineName, DateTime.Now.ToString()));
                stream.WriteLine(string.Format("Detector:{4}{0}{4}Port:{4}{1}{4}DETSoftVersion:{4}{2}{4}Date:{4}{3}",
                    det.ToString(), _comPort != null ? _comPort.ToString() : "?port?",
                    Assembly.GetExecutingAssembly().GetName().Version.ToString(),
                    DateTime.Now.ToShortDateString(), " "));
                stream.WriteLine(_logfileColumnDescriptor);

                _basicState |= LogSiState.FileCaptureOn;
            }
        }
        /// <summary>
        /// SNIFFER closes the port's stream and resets the day so the next message opens a new
        /// file. Both logger modes also cancel the cloud worker, then flush, close and remove each
        /// detector's stream so the next write opens a new one. Cloud modes close the base station
        /// stream; a closed StreamWriter reports a null BaseStream, which the next
        /// AddToLogFileStreamWriter call treats as no stream and reopens.
        /// </summary>
        private void CloseOutputFiles(Detector[] detList, LoggerMode mode)
        {
            switch (mode)
            {
                default: break;
                case LoggerMode.SNIFFER:
                    if (_comPort != null)
                    {
                        if (_comPort.Stream != null)
                        {
                            try
                            {
                                _comPort.Stream.Flush();
                                _comPort.Stream.Close();
                                _comPort.Stream.Dispose();
                            }
                            catch
                            {

                            }
                            _comPort.Stream = null;
                            _dayOfLastWrite = 0;
                        }
                    }
                    break;
                case LoggerMode.LOGGER:
                case LoggerMode.PASSIVE_LOGGER:
                    if (_cloudWorkerThread != null)
                        _cloudWorkerThread.CancelAsync();

                    if (detList != null)
                    {
                            foreach (Detector det in detList)
                            {
                                StreamWriter stream = _logFileNameHandler.GetStream(det);
                                if (stream != null)
                                {
                                    if (stream.BaseStream != null)
                                    {
                                        try
                                        {
                                            stream.Flush();
                                        }
                                        catch (Exception e)
                                        {
                                            MessageBox.Show(e.Message, @"Error in Logger.CloseOutputFiles()");
                                        }
                                    }
                                    stream.Close();
                                    stream.Dispose();
                                    _logFileNameHandler.RemoveStream(det);
                                }
                            }
                    }
                    break;
                case LoggerMode.CLOUD_BS2P:
                case LoggerMode.CLOUD_BS2T:
                    if (_baseStation != null)
                    {
                        StreamWriter stream = _logFileNameHandler.GetStream(_baseStation);
                        if (stream != null)
                        {
                            if (stream.BaseStream != null)
                            {
                                stream.Flush();
                                stream.Close();
                                stream.Dispose();
                            }
                        }
                    }
                    break;
            }
        }

        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            // The auto-capture check box is disabled while a poll of all parameters runs, from the
            // poll event until AllDataReceived, so the window refuses to close during that time.
            if (cbAutoLogAll.Enabled == false)
            {
                e.Cancel = true;
                return;
            }

            Detector det;
            switch (_mode)
            {
                default: break;
                case LoggerMode.LOGGER:
                    // Files are closed first, then handlers are detached from every detector the
                    // poller holds, and only then is the poller closed and the port close queued,
                    // so no late data reaches closed streams.
                    CloseOutputFiles(_comPort.detectorList.ToArray(), _mode);
                    det = _poller.GetFirstDetector();
                    do
                    {
                        RemoveDetectorEventHandler(det);
                        det = _poller.GetNextDetector(det);
                    } while (det != null);
                    _poller.DetectorRemoved -= new TLSPoller.DetectorRemovedEventHandler(_poller_DetectorRemoved);
                    _poller.Close();

                    _comPort.QueueTask(TaskType.TASK_CLOSE_PORT, null, string.Empty);

                    dataGridViewLogger.SizeChanged -= new System.EventHandler(dataGridViewLogger_SizeChanged);

                    _sysaza1SyncPulseGenerator.IntervalExpired -= new SYSAZA1SyncPulse.IntervalExpiredDelegate(_sysaza1SyncPulseGenerator_IntervalExpired);

                    if(_vlcVideo != null)
                        _vlcVideo.Close();
                    if(_videoStreamWindow != null)
                        _videoStreamWindow.FormClosing -= new FormClosingEventHandler(_videoStreamWindow_FormClosing);
                    
                    _diagTimer.Stop();
                    _diagTimer.Dispose();
                    if (_dbConnection != null)
                    {
                        _dbConnection.Disconnect();
                    }
                    _comPort.PortStatusUpdate -= new COMPort.PortStatusUpdateDelegate(_comPort_PortStatusUpdate);
                    break;

                case LoggerMode.SNIFFER:
                    CloseOutputFiles(null, LoggerMode.SNIFFER);
                    
                    _comPort.RawMessageArrived -= new COMPort.RawMessageArrivedDelegate(_comPort_RawMessageArrived);
                    _comPort.RawMessageSent -= new COMPort.RawMessageArrivedDelegate(_comPort_RawMessageSent);
                    _comPort.PortStatusUpdate -= new COMPort.PortStatusUpdateDelegate(_comPort_PortStatusUpdate);

                    break;
                case LoggerMode.PASSIVE_LOGGER:
                    #region
                    // Copies the values into an array because CloseOutputFiles takes an array and
                    // the dictionary is cleared further down.
                    Detector[] detArr = new Detector[_detectorByID.Count];
                    int j = 0;

                    foreach (Detector d in _detectorByID.Values)
                    {
                        detArr[j++] = d;
                    }
                    // now no writes are issued any more (threads Terminated), thus we can close output streams gracefully
                    CloseOutputFiles(detArr, LoggerMode.PASSIVE_LOGGER);

                    foreach (Detector d in _detectorByID.Values)
                    {
                        UnsubscribeFromDetectorStatusEvents(d);
                    }
                    if(_vlcVideo != null)
                        _vlcVideo.Close();

                    if(_videoStreamWindow != null)
                        _videoStreamWindow.FormClosing -= new FormClosingEventHandler(_videoStreamWindow_FormClosing);
                    _detectorByID.Clear();
                    // unsubscribe to passive logging data events

                    dataGridViewLogger.SizeChanged -= new System.EventHandler(dataGridViewLogger_SizeChanged);

                    _passiveLogger.NewDetectorFound -= new PassiveLogger.NewDetectorFoundDelegate(_passiveLogger_NewDetectorFound);
                    _passiveLogger.NewTLSData -= new PassiveLogger.NewTLSDataEventHandler(_passiveLogger_NewTLSData);
                    _passiveLogger.NewMsgFromPrimary -= new PassiveLogger.NewMsgFromPrimaryDelegate(_passiveLogger_NewMsgFromPrimary);
                    _passiveLogger.Dispose();
                    
                    if (_dbConnection != null)
                    {
                        _dbConnection.Disconnect();
                    }
                    _comPort.PortStatusUpdate -= new COMPort.PortStatusUpdateDelegate(_comPort_PortStatusUpdate);
                    #endregion
                    break;

                case LoggerMode.CLOUD_BS2P:
                    #region
                    // unsubscribe to POD data
                    foreach (IParkingOccupancyDetector pod in _ListOfSubscribedPODs)
                    {
                        pod.StatusUpdate -= new PODStatusUpdateDelegate(pod_StatusUpdate);
                    }
                    CloseOutputFiles(null, LoggerMode.CLOUD_BS2P);
                    #endregion
                    break;

                case LoggerMode.CLOUD_BS2T:
                    #region
                    // unsubscribe to SYSAZA data
                    foreach (ITrafficDetector sysaza in _ListOfSubscribedElriVan)
                    {
                        sysaza.SYSAZAUpdate -= new SYSAZAUpdateDelegate(sysaza_SYSAZAUpdate);
                    }
                    CloseOutputFiles(null, LoggerMode.CLOUD_BS2T);
                    #endregion
                    break;
            }
            
            _basicState ^= LogSiState.FileCaptureOn;
            _lvSettings.PropertyChanged -= new PropertyChangedEventHandler(_settings_PropertyChanged);

            base.OnFormClosing(e);
        }

        /// <summary>
        /// Paints row headers itself: the detector name in LOGGER mode, a centred resource text
        /// with the detector ID in PASSIVE_LOGGER mode. It also creates a missing average entry,
        /// which the Reset click relies on.
        /// </summary>
        private void dataGridViewLogger_CellPainting(object sender, DataGridViewCellPaintingEventArgs e)
        {
            Detector det = null;
            if (!_comPort.IsOpen)
                return;

            if (e.ColumnIndex == -1 && e.RowIndex > -1) //this from headercell
            {
                e.PaintBackground(e.CellBounds, true);

                using (SolidBrush b = new SolidBrush(Color.Black))
                {
                    StringFormat stringFormat = new StringFormat();
                    stringFormat.Alignment = StringAlignment.Near;
                    stringFormat.LineAlignment = StringAlignment.Center;

                    if (_mode == LoggerMode.LOGGER)
                    {
                        if (e.RowIndex < _comPort.detectorList.Count)
                        {
                            det = dataGridViewLogger.Rows[e.RowIndex].HeaderCell.Tag as Detector;
                            if (det != null)
                            {
                                e.Graphics.DrawString(det.ToString(), e.CellStyle.Font, b, e.CellBounds, stringFormat);

                                if (!_dictAvgSpeed.ContainsKey(det))
                                {
                                    _dictAvgSpeed.Add(det, new Average());
                                }
                            }
                        }
                    }
                    else if (_mode == LoggerMode.PASSIVE_LOGGER)
                    {
                        stringFormat.Alignment = StringAlignment.Center;
                        if (e.RowIndex < _detectorByID.Count)
                        {
                            // cell displayed from dictionary runtime retrieved passive detectors 
                            det = dataGridViewLogger.Rows[e.RowIndex].HeaderCell.Tag as Detector;
                            if (det != null)
                            {
                                string strBuf = string.Format(Properties.Resources.String397, det.IDOfDetector);
                                e.Graphics.DrawString(strBuf, e.CellStyle.Font, b, e.CellBounds, stringFormat);
                                if (!_dictAvgSpeed.ContainsKey(det))
                                {
                                    _dictAvgSpeed.Add(det, new Average());
                                }
                            }
                        }
                    }
                }

                // Marks the header as painted so the grid does not draw its default text over the
                // custom one.
                e.Handled = true;
            }
        }

        /// <summary>
        /// uses customer/class to store bitmap matching this bitmaps
        /// </summary>
        private void InitializeTLSVehicleBitmaps()
        {
            #region default vehicle classes
            // Table of customer 0, the default used for every customer without its own table; its
            // class 6 entry is the fallback image in UpdateGrid.
            Dictionary<int, Bitmap> dictBhVehicleClasses = new Dictionary<int, Bitmap>();
            dictBhVehicleClasses.Add(32, Properties.Resources.TLS_car);//car
            dictBhVehicleClasses.Add(6, Properties.Resources.TLS_unknown);//unknown
            dictBhVehicleClasses.Add(33, Properties.Resources.TLS_truck);
            dictBhVehicleClasses.Add(1, Properties.Resources.TLS_car);
            dictBhVehicleClasses.Add(3, Properties.Resources.TLS_truck);
            dictBhVehicleClasses.Add(4, Properties.Resources.TLS_semitrailer);
            dictBhVehicleClasses.Add(5, Properties.Resources.TLS_bus);
            dictBhVehicleClasses.Add(2, Properties.Resources.TLS_car_trailer);
            dictBhVehicleClasses.Add(7, Properties.Resources.TLS_car);
            dictBhVehicleClasses.Add(10, Properties.Resources.TLS_bike);
            dictBhVehicleClasses.Add(11, Properties.Resources.TLS_van);
            dictBhVehicleClasses.Add(8, Properties.Resources.TLS_truck_trailer);//class 8=truck with trailer
            dictBhVehicleClasses.Add(9, Properties.Resources.TLS_semitrailer);
            #endregion

            #region TEST ADDTIONAL ENTRIES
            // Table for customer ID 29, with classes 0 to 6.
            Dictionary<int, Bitmap> dictTestVehicleClasses = new Dictionary<int, Bitmap>();
            dictTestVehicleClasses.Add(0, Properties.Resources.TLS_bike);
            dictTestVehicleClasses.Add(1, Properties.Resources.TLS_car);
            dictTestVehicleClasses.Add(2, Properties.Resources.TLS_truck);
            dictTestVehicleClasses.Add(3, Properties.Resources.TLS_bus);
            dictTestVehicleClasses.Add(4, Properties.Resources.TLS_semitrailer);
            dictTestVehicleClasses.Add(5, Properties.Resources.rickshaw);
            dictTestVehicleClasses.Add(6, Properties.Resources.traktor);
            #endregion

            _dictVehicleBitmapsByCustomerID.Add(0, dictBhVehicleClasses);
            _dictVehicleBitmapsByCustomerID.Add(29, dictTestVehicleClasses);
        }

        /// <summary>
        /// Choices 0 to 2 set the window to 5, 10 or 60 minutes. Choice 3 opens the text box over
        /// the header with a placeholder; Tag = true marks the placeholder so the first key press
        /// clears it. The combo box is hidden in every case.
        /// </summary>
        private void comboBoxAverageTime_SelectedIndexChanged(object sender, EventArgs e)
        {
            switch (comboBoxAverageTime.SelectedIndex)
            {
                case 0: _avgSpeedTimeInterval = 5; break;
                case 1: _avgSpeedTimeInterval = 10; break;
                case 2: _avgSpeedTimeInterval = 60; break;
                case 3:
                    comboBoxAverageTime.Visible = false;
                    textBoxCustomTimeInterval.Visible = true;
                    textBoxCustomTimeInterval.BringToFront();
                    textBoxCustomTimeInterval.TextAlign = HorizontalAlignment.Center;
                    textBoxCustomTimeInterval.Text = @"<Enter time>";
                    textBoxCustomTimeInterval.Tag = true;
                    textBoxCustomTimeInterval.Focus();
                    break;
            }

            comboBoxAverageTime.Visible = false;
        }

        /// <summary>
        /// The first key press after the placeholder clears it. Enter parses the text as whole
        /// minutes, so "15" gives a 15-minute window and "-1" returns to the default; invalid text
        /// shows a message. Either way the box hides and the placeholder is re-armed.
        /// </summary>
        private void textBoxCustomTimeInterval_KeyDown(object sender, KeyEventArgs e)
        {
            if ((bool)textBoxCustomTimeInterval.Tag)
            {
                textBoxCustomTimeInterval.Tag = false;
                textBoxCustomTimeInterval.Text = string.Empty;
            }

            if (e.KeyCode == Keys.Return)
            {
                try
                {
                    _avgSpeedTimeInterval = Convert.ToInt32(textBoxCustomTimeInterval.Text);
                }
                catch (System.FormatException)
                {
                    MessageBox.Show(@"Incorrect Format - try again", @"Error", MessageBoxButtons.OK);
                }
                finally
                {
                    textBoxCustomTimeInterval.Visible = false;
                    textBoxCustomTimeInterval.Tag = true;
                }
            }
        }

        private void comboBoxAverageTime_Leave(object sender, EventArgs e)
        {
            comboBoxAverageTime.Visible = false;
        }

        private void comboBoxAverageTime_KeyDown(object sender, KeyEventArgs e)
        {
            comboBoxAverageTime.Visible = false;
        }

        /// <summary>
        /// Sets texts and visibility: the auto-capture check box only for user level 231 outside
        /// sniffer mode, the video button above level 161. A context menu on the status strip and a
        /// double-click on the tool strip open the current log folder.
        /// </summary>
        private void Localize()
        {
            if (Thread.CurrentThread.CurrentUICulture.Name == "de-DE")
            {
                hp.HelpNamespace =         "Help\\DetSoftHP_de-DE.chm";
            }

            cbAutoLogAll.Text = "Auto-Capture all Params";
            cbAutoLogAll.Visible = false;

            btnVideo.Visible = (int)UserLevelManager.userLevel > 161;

            if ((int)UserLevelManager.userLevel == 231 && _mode != LoggerMode.SNIFFER)
            {
                cbAutoLogAll.Visible = true;
                toolTip1.SetToolTip(cbAutoLogAll, @"not running");
            }
            loggerToolStripButtonPlay.Text = Properties.Resources.String701;
            loggerToolStripButtonPause.Text = Properties.Resources.String702;
            loggerToolStripButtonProperties.Text = Properties.Resources.String703;
            loggerToolStripButtonSave.Text = Properties.Resources.String704;
            loggerAutoscroll.Text = Properties.Resources.String705;

            toolStrip1.MouseDoubleClick += new MouseEventHandler(OpenFolderInExplorer);

            _cmToolStripMenu = new ContextMenuStrip();
            statusStripLogger.ContextMenuStrip = _cmToolStripMenu;
            _cmToolStripMenu.Items.Add(Properties.Resources.String1);
            _cmToolStripMenu.Items[0].Click += new EventHandler(OpenFolderInExplorer);
        }

        /// <summary>
        /// Process.Start on a folder path opens it in the shell. Logger and passive windows open
        /// the logger folder; every other mode, including the cloud modes, opens the sniffer folder
        /// of today.
        /// </summary>
        private void OpenFolderInExplorer(object sender, EventArgs e)
        {
            if (_mode == LoggerMode.LOGGER || _mode == LoggerMode.PASSIVE_LOGGER)
                System.Diagnostics.Process.Start(_loggerPath.ActualPath);
            else
                System.Diagnostics.Process.Start(_actualSnifferPath);
        }

        /// <summary>
        /// Only the sniffer forwards the check box to the port; in passive mode it is only read by
        /// the data handlers.
        /// </summary>
        private void cbRawSniffer_CheckedChanged(object sender, EventArgs e)
        {
            if (_mode == LoggerMode.SNIFFER)
            {
                this._comPort.rawSniffer = cbRawSniffer.Checked;
            }
        }

        private int _passiveLoggerDestinationIDOfLastRequest;

        /// <summary>
        /// Ticking builds a new AllParamsLogger for all detectors on the port, with the day-file
        /// setting and the interval in minutes (900000 / 60000 = 15), wires its events and starts
        /// it; unticking stops it.
        /// </summary>
        private void cbAutoLogAll_CheckedChanged(object sender, EventArgs e)
        {
            LogViewSettings settings = (LogViewSettings)SettingsBase.Synchronized(_lvSettings);

            if (cbAutoLogAll.Checked)
            {
                _apl = new AllParamsLogger(_comPort.detectorList.ToArray(), settings.SaveAllParamsCreateNewFileEveryDay, _captureTimeInterval/60000);
                _apl.GetFolderPathEvent += new AllParamsLogger.GetFolderDelegate(apl_GetFolderPathEvent);
                _apl.ParamDescriptorMissingEvent += new AllParamsLogger.ParamDescriptorsMissingDelegate(apl_ParamDescriptorMissingEvent);
                _apl.PollAllEvent += new AllParamsLogger.PollAllDelegate(apl_PollAllEvent);
                _apl.PollingStartsEvent += new AllParamsLogger.PollingProcessStartsDelegate(apl_PollingStartsEvent);
                _apl.AllDataReceived += new AllParamsLogger.AllDataReceivedDelegate(_apl_AllDataReceived);
                toolTip1.SetToolTip(cbAutoLogAll, @"interval = " + (_captureTimeInterval/60000).ToString() + " minutes");
                _apl.Start();
            }
            else
            {
                toolTip1.SetToolTip(cbAutoLogAll, @"not running");
                _apl.Stop();
            }
        }

        #region AutoLogAll methods

        /// <summary>
        /// Re-enables the check box once all data has arrived, which also allows the window to
        /// close again.
        /// </summary>
        void _apl_AllDataReceived(object sender)
        {
            EnableControl(cbAutoLogAll, true);
        }

        /// <summary>
        /// Lists the IDs separated by commas, so {3, 7, 12} gives "3, 7, 12", and shows the
        /// interval in minutes.
        /// </summary>
        private void apl_PollingStartsEvent(object sender, int[] detIDList, TimeSpan interval)
        {
            string str = string.Empty;
            foreach (int x in detIDList)
            {
                if (str != string.Empty)
                {
                    str += ", ";
                }
                str += x.ToString();
            }
            MessageBox.Show(@"The detectors with the following IDs will be" + Environment.NewLine + @"will be polled every " + _apl.CaptureTimeIntervalMins.ToString() + @" minutes: " + str,
                @"Polling of all Parameters", MessageBoxButtons.OK);
            toolTip1.SetToolTip(cbAutoLogAll, @"interval = " + (_apl.CaptureTimeIntervalMins).ToString() + @" minutes");
        }

        /// <summary>
        /// Disables the check box for the duration of the poll, then runs the supplied poll method
        /// for the detector.
        /// </summary>
        private void apl_PollAllEvent(object sender, Detector det, AllParamsLogger.PollAllFromDetectorDelegate defMethod)
        {
            EnableControl(cbAutoLogAll, false);
            defMethod(det);
        }

        private void apl_ParamDescriptorMissingEvent(object sender, List<Detector> detList)
        {
            /*
             * alert the user and cease polling until descriptors have been delivered.
             * */
            MessageBox.Show(String.Format(Properties.Resources.String415, Environment.NewLine,
                Properties.Resources.String591.Replace("&", " "), Properties.Resources.String580.Replace("&", " ")),
                Properties.Resources.String100, MessageBoxButtons.OK, MessageBoxIcon.Information);
        }

        /// <summary>
        /// Hands the current logger folder to the parameter logger through its callback.
        /// </summary>
        private void apl_GetFolderPathEvent(object sender, AllParamsLogger.SetFolderForAllParamDumpDelegate gfd)
        {
            gfd(_loggerPath.ActualPath);
        }
        #endregion AutoLogAll methods

        delegate void CloseDelegate();

        /// <summary>
        /// Re-invokes itself on the control's thread; Invoke waits until the state is set.
        /// </summary>
        private void EnableControl(Control c, bool enableState)
        {
            if (c.InvokeRequired)
            {
                EnabledControlDelegate myDelegate = new EnabledControlDelegate(EnableControl);
                c.Invoke(myDelegate, c, enableState);
            }
            else
            {
                c.Enabled = enableState;
            }
        }

        delegate void EnabledControlDelegate(Control c, bool chkState);

        /// <summary>
        /// Runs on the timer's thread, so the label text goes through SetControlText; re-arming
        /// with 50 keeps the refresh going.
        /// </summary>
        private void GetQueueSizeTimer(Object arg)
        {
            SetControlText(lbQueueSizeOutput, _comPort.QueueSize.ToString());
            _diagTimer.ExpireIn(50);
        }

        /// <summary>
        /// Tag false means stopped: open the media, show the window, play and set Tag true. A
        /// NullReferenceException, e.g. when no video helper exists, shows a message and leaves Tag
        /// false. Tag true stops playback and hides the window.
        /// </summary>
        private void btnVideo_Click(object sender, EventArgs e)
        {
            Button b = sender as Button;
            if (!(bool)b.Tag)
            {
                try
                {
                    _vlcVideo.OpenMedia("");
                    _videoStreamWindow.Visible = true;
                    _vlcVideo.Play();
                    b.Tag = true;
                }
                catch (NullReferenceException)
                {
                    MessageBox.Show(@"Unable to open video - no video source found", @"Error");
                }
            }
            else
            {
                _vlcVideo.Stop();
                b.Tag = false;
                _videoStreamWindow.Visible = false;
            }
        }

        /// <summary>
        /// Stops playback and resets the video button's state so the next click starts playback
        /// again.
        /// </summary>
        private void _videoStreamWindow_FormClosing(object sender, FormClosingEventArgs e)
        {
            _vlcVideo.Stop();
            btnVideo.Tag = false;
            _videoStreamWindow.Visible = false;
        }

        private delegate void AddControlsDelegate(Control control, Control[] controls);
        /// <summary>
        /// Same marshalling pattern as the helpers below: when the control needs it, the CB variant
        /// runs on its thread through Invoke, which waits for it to finish.
        /// </summary>
        private void AddControls(Control c, Control[] controls)
        {
            if (c.InvokeRequired)
            {
                AddControlsDelegate d = new AddControlsDelegate(AddControlsCB);
                c.Invoke(d, c, controls);
            }
            else
            {
                AddControlsCB(c, controls);
            }
        }
        private void AddControlsCB(Control c, Control[] cs)
        {
            c.Controls.AddRange(cs);
        }

        private delegate Color GetControlBackColorDelegate(Control ctrl);
        /// <summary>
        /// The getters return the CB result through Invoke, which returns object and so needs a
        /// cast back to the value type.
        /// </summary>
        private Color GetControlBackColor(Control c)
        {
            if (c.InvokeRequired)
            {
                GetControlBackColorDelegate f = new GetControlBackColorDelegate(GetControlBackColorCB);
                return (Color)c.Invoke(f, c);
            }
            else
            {
                return GetControlBackColorCB(c);
            }
        }
        private Color GetControlBackColorCB(Control c)
        {
            return c.BackColor;
        }

        private delegate int GetControlLocationYDelegate(Control ctrl);
        private int GetControlLocationY(Control c)
        {
            if (c.InvokeRequired)
            {
                GetControlLocationYDelegate f = new GetControlLocationYDelegate(GetControlLocationYCB);
                return (int)c.Invoke(f, c);
            }
            else
            {
                return GetControlLocationYCB(c);
            }
        }
        private int GetControlLocationYCB(Control c)
        {
            return c.Location.Y;
        }

        private delegate int GetControlLocationXDelegate(Control ctrl);
        private int GetControlLocationX(Control c)
        {
            if (c.InvokeRequired)
            {
                GetControlLocationXDelegate f = new GetControlLocationXDelegate(GetControlLocationXCB);
                return (int)c.Invoke(f, c);
            }
            else
            {
                return GetControlLocationXCB(c);
            }
        }
        private int GetControlLocationXCB(Control c)
        {
            return c.Location.X;
        }

        private delegate int GetControlSizeWidthDelegate(Control ctrl);
        private int GetControlSizeWidth(Control c)
        {
            if (c.InvokeRequired)
            {
                GetControlSizeWidthDelegate f = new GetControlSizeWidthDelegate(GetControlSizeWidthCB);
                return (int)c.Invoke(f, c);
            }
            else
            {
                return GetControlSizeWidthCB(c);
            }
        }
        private int GetControlSizeWidthCB(Control c)
        {
            return c.Size.Width;
        }

        private delegate void BringToFrontDelegate(Control ctrl);
        private void BringToFront(Control c)
        {
            if (c.InvokeRequired)
            {
                BringToFrontDelegate d = new BringToFrontDelegate(BringToFrontCB);
                c.Invoke(d, c);
            }
            else
            {
                BringToFrontCB(c);
            }
        }
        private void BringToFrontCB(Control c)
        {
            c.BringToFront();
        }

        private delegate void SetBackColorDelegate(Control ctrl, Color color);
        private void SetBkgColor(Control ctrl, Color color)
        {
            if (ctrl.InvokeRequired)
            {
                SetBackColorDelegate myDelegate = new SetBackColorDelegate(SetBkgColorCB);
                ctrl.Invoke(myDelegate, ctrl, color);
            }
            else
            {
                SetBkgColorCB(ctrl, color);
            }
        }
        private void SetBkgColorCB(Control ctrl, Color color)
        {
            ctrl.BackColor = color;
        }

        private delegate void SetLocationDelegate(Control ctrl, Point loc);
        private void SetLocation(Control ctrl, Point loc)
        {
            if (ctrl.InvokeRequired)
            {
                SetLocationDelegate myDelegate = new SetLocationDelegate(SetLocationCB);
                ctrl.Invoke(myDelegate, ctrl, loc);
            }
            else
            {
                SetLocationCB(ctrl, loc);
            }
        }
        private void SetLocationCB(Control ctrl, Point loc)
        {
            ctrl.Location = loc;
        }

        private delegate void SetVisibilityDelegate(Control ctrl, bool visible);
        private void SetVisibility(Control ctrl, bool visible)
        {
            if (ctrl.InvokeRequired)
            {
                SetVisibilityDelegate myDelegate = new SetVisibilityDelegate(SetVisibilityCB);
                ctrl.Invoke(myDelegate, ctrl, visible);
            }
            else
            {
                SetVisibilityCB(ctrl, visible);
            }
        }
        private void SetVisibilityCB(Control ctrl, bool visible)
        {
            ctrl.Visible = visible;
        }

        private delegate bool GetVisibilityDelegate(Control ctrl);
        private bool GetVisibility(Control ctrl)
        {
            if (ctrl.InvokeRequired)
            {
                GetVisibilityDelegate myDelegate = new GetVisibilityDelegate(GetVisibilityCB);
                return (bool)ctrl.Invoke(myDelegate, ctrl);
            }
            else
            {
                return GetVisibilityCB(ctrl);
            }
        }
        private bool GetVisibilityCB(Control ctrl)
        {
            return ctrl.Visible;
        }

        private delegate void SetControlTextDelegate(Control c, string text);
        /// <summary>
        /// Re-invokes itself on the control's thread; the copy gives the control its own string
        /// instance.
        /// </summary>
        private void SetControlText(Control c, string text)
        {
            if (c.InvokeRequired)
            {
                try
                {
                    SetControlTextDelegate d = new SetControlTextDelegate(SetControlText);
                    c.Invoke(d, c, text);
                }
                catch (InvalidOperationException)
                {
                    // component was disposed since we made this call, ignore.
                }
            }
            else
            {
                c.Text = string.Copy(text);
            }
        }

        /// <summary>
        /// Sends this fixed byte sequence asynchronously to the first detector the poller holds.
        /// </summary>
        private void btnReleaseSemaphore_Click(object sender, EventArgs e)
        {
            byte[] statement = { 0x10, 0x49, 0x01, 0x4a, 0x16 };
            _poller.GetFirstDetector().SendRawMsgASync(statement);
        }

        /// <summary>
        /// Tick messages requested here are written by HandleNewTrafficDataCB as "Tick" lines.
        /// </summary>
        private void cbTick_CheckedChanged(object sender, EventArgs e)
        {
            _poller.RequestTickValue = cbTick.Checked;
        }

        private delegate void PerformClickDelegate(ToolStripButton btn);


        /// <summary>
        /// On OK, the forwarders are rebuilt from the dialog, one per result entry, and then
        /// forwarding is switched on or off. The worker only reads the forwarder field, so it sees
        /// either the old array, null or the new one.
        /// </summary>
        private void loggerToolStripButtonCloud_Click(object sender, EventArgs e)
        {
            CloudDataFormatConfig cloudConfig = new CloudDataFormatConfig();
            if (cloudConfig.ShowDialog() == DialogResult.OK)
            { // destroy the old forwarder controllers if they exist
                if (_cloudForwarder != null && _cloudForwarder.Length > 0)
                    _cloudForwarder = null;

                _cloudForwarder = new CloudForwarderDescriptor[cloudConfig.result.Length];
                for (int i = 0; i < cloudConfig.result.Length; i++)
                {
                    _cloudForwarder[i] = new CloudForwarderDescriptor(cloudConfig.result[i]);
                }

                if (cloudConfig.ForwardingToCloudIsActive)
                {
                    // RunWorkerAsync throws InvalidOperationException while the worker is still
                    // busy, so it is only started when a worker exists and is idle. A cancelled
                    // worker still in its sleep can't be started again: a new one takes over, and
                    // the old one ends at its next look at its own cancellation.
                    if (_cloudWorkerThread != null && _cloudWorkerThread.IsBusy && _cloudWorkerThread.CancellationPending)
                        _cloudWorkerThread = NewCloudWorker();
                    if (_cloudWorkerThread != null && !_cloudWorkerThread.IsBusy)
                        _cloudWorkerThread.RunWorkerAsync();
                    // Set after the forwarders exist, because AddToCloudProcessor enumerates them
                    // as soon as this flag is true.
                    _processDataForCloud = true;
                }
                else
                {
                    _processDataForCloud = false;

                    // Cancellation takes effect at the worker's next loop start, after its current
                    // sleep.
                    if (_cloudWorkerThread != null)
                        _cloudWorkerThread.CancelAsync();
                }
            }
        }

        /// <summary>
        /// Set only by the base-station constructor; the cloud modes subscribe to its PODs or
        /// detectors and log to one file for it.
        /// </summary>
        private IBaseStation _baseStation;
        private bool _processDataForCloud;

        /// <summary>
        /// Next key in the history dictionary; it only increases, so the keys follow insertion
        /// order.
        /// </summary>
        private int _trafficDataHistoricValuesIndex;
        
        
        private CloudForwarderDescriptor[] _cloudForwarder;
        
        /// <summary>
        /// History of vehicle records keyed by increasing index, written by AddToCloudProcessor and
        /// read by the cloud worker; both access it only while holding the mutex below.
        /// </summary>
        Dictionary<int, TrafficDataItem> _trafficDataHistoricValues;
        /// <summary>
        /// Created unowned in LOGGER mode only; it guards every access to the history dictionary.
        /// </summary>
        System.Threading.Mutex _trafficDataHistoricValuesDictionaryAccessMutex;

        #endregion methods
    }
}
