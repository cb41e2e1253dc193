/*
 * Drives the main window of a detector tool: a tree of serial ports, remote sites reached over
 * TCP, and cloud accounts with their portals, base-station devices, PODs and traffic detectors.
 * Menu and double-click handlers act on the selected node's Tag. Some act at once; others queue
 * GUITask objects, and a task can name the task that follows it, so reads, writes and scans run in
 * a fixed order. Scanners, remote sites, portals, devices and PODs report through events, often on
 * other threads, and their handlers marshal onto the window with Invoke or BeginInvoke before
 * touching the tree. Settings are changed through the synchronized MideTecSettings wrapper and
 * saved after each change.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using System.Diagnostics;
using System.IO.Ports;
using System.Globalization;
using System.Threading;
using IxviRen;
using LorbeTec;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using MideTec;
using TelmeTro;
using LogView;
using System.Net.NetworkInformation;
using HistogramView;
using HistoryView;
using MideTec.Properties;
using ParamGridView;
using VideoStream;

namespace MideTec
{
    public partial class FormTree : Form, IMessageFromChildForm
    {
        #region command line argument handling

        /// <summary>
        /// The detector library. It can be enumerated for its ports (RestoreSession does so), looks
        /// ports up by name and holds the remote sites added here.
        /// </summary>
        private SelbeFenLib _ixviRen;

        /// <summary>
        /// Per-port state; a finished or aborted scan clears its port's entry through ClearState.
        /// </summary>
        private PortState _PORTState;
        private GUITask _currentTask = null;
        /// <summary>
        /// Pending GUI tasks wait in this queue; _currentTask holds the task being processed now,
        /// and null means nothing is running.
        /// </summary>
        private List<GUITask> _taskQueue = new List<GUITask>();
        /// <summary>
        /// The open IPEntry dialog while a remote site is being chosen; null at all other times,
        /// since the click handler disposes and clears it before connecting.
        /// </summary>
        private IPEntry _connectToRemoteSite = null;
        /// <summary>
        /// The open cloud sign-in dialog while it is shown; null before and after, as the handler
        /// disposes and clears it as soon as the dialog closes.
        /// </summary>
        private frmUsernamePassword _getCloudCredentialsDlg = null;
        /// <summary>
        /// Signed-in cloud interfaces keyed by user name, the same string that keys the account's
        /// top-level tree node. Signing in again as that user overwrites the entry, and
        /// disconnecting removes it by the node's Name.
        /// </summary>
        private Dictionary<string, CloudSingleton> _CloudsByUsername = new Dictionary<string, CloudSingleton>();

        /// <summary>
        /// The batch created from the last CSV file taken, or null when CreateInstance could not
        /// make one.
        /// </summary>
        private RemoteSiteBatchManager _remotesiteBatchManager = null;
        /// <summary>
        /// Path given on the command line; null or empty means the window loads nothing extra at
        /// startup.
        /// </summary>
        private string _commandlinearg = null;

        #endregion

        #region GUI definitions / form level variables

        /// <summary>
        /// Period of the main timer that calls timerCB, also passed as the number of the first
        /// GUITask of a remote-site batch.
        /// </summary>
        private const int cStandardGUIScanInterval = 100; // in ms
        private UserLevelManager _userLevelManager;

        public MideTecSettings _dsAppSettings; 
        public LogView.Properties.LogViewSettings _lvSettings;

        /// <summary>
        /// Child windows this window keeps track of; a camera dialog takes itself out of the list
        /// when it is disposed.
        /// </summary>
        public List<Form> _kidforms = new List<Form>();
        private Dictionary<COMPort, LogView.Logger> _snifferByPort = new Dictionary<COMPort, LogView.Logger>();
        private Dictionary<COMPort, LogView.Logger> _loggerByPort = new Dictionary<COMPort, LogView.Logger>();
        /// <summary>
        /// The open AddDetector dialog of each port, so a port never gets a second one; the entry
        /// goes when the dialog closes, whatever its result.
        /// </summary>
        private Dictionary<COMPort, AddDetector> _addDetDlgByPort = new Dictionary<COMPort, AddDetector>();

        private TreeNode _selectedNodeBackup = null;

        private UpdateChecker _detSoftUpdateChecker;

        #endregion

        #region 'main thread level' variables for function / task handling

        /// <summary>
        /// Mode of the main view; the constructor starts it as NormalState.
        /// </summary>
        private DETSoftFunction _mainViewState;

        private SelbeFenTimer _timer;
        private Mutex _mutex;

        /// <summary>
        /// Calls treeViewAnimUpdate every 125 ms once the window has loaded.
        /// </summary>
        private SelbeFenTimer _guiTimer;
        /// <summary>
        /// Built once in the constructor around UpdateCursorCB.
        /// </summary>
        private UpdateCursorDelegate UpdateCursor4Invoke;

        #endregion

        private TreeNode _uploadFirmwareNode = null;                // when in 'uploading firmware' mode, this is the node for the 'upolad' - dialog

        /// <summary>
        /// Reserves GUI functions: checkAndUse reports in its out value why a function cannot be
        /// taken, and each successful call needs a matching Release.
        /// </summary>
        private GUIFunctionManager _globalFunctionManager;
        private IxviRen.EventLog _eventLog;

        private FirmwareFileInformation _ffi;

        /// <summary>
        /// RemoveNode takes a node out of this manager before it takes it out of the tree.
        /// </summary>
        private AniManager _aniManager;

        #region Form controls

        private IContainer components;
        private ToolStripSeparator toolStripSeparator5;
        private ToolStripMenuItem toolStripMenuItemDetectorVehicleProfile;
        private ToolStripMenuItem toolStripMenuItemDetectorVideo;
        private TreeView treeView1;
        private ContextMenuStrip contextMenuPort;
        private MenuStrip menuTreeForm;
        private ToolStripMenuItem toolStripMenuItemFile;
        private ToolStripMenuItem toolStripMenuItemFileOpen;
        private ToolStripMenuItem toolStripMenuItemFileSave;
        private ToolStripMenuItem toolStripMenuItemFileExit;
        private ToolStripMenuItem toolStripMenuItemView;
        private ToolStripMenuItem toolStripMenuItemViewScanForPorts;
        private ToolStripMenuItem toolStripMenuItemViewAddRemoteSite;
        private ToolStripMenuItem toolStripMenuItemViewUserLevel;
        private ToolStripMenuItem toolStripMenuItemPort;
        private ToolStripMenuItem toolStripMenuItemDetector;
        private ToolStripSeparator toolStripSeparator1;
        private ContextMenuStrip contextMenuDetector;
        private ToolStripMenuItem toolStripMenuItemPortOpen;
        private ToolStripMenuItem toolStripMenuItemPortClose;
        private ToolStripMenuItem toolStripMenuItemPortRange;
        private ToolStripMenuItem toolStripMenuItemPortScan;
        private ToolStripMenuItem toolStripMenuItemPortDelete;
        private ToolStripMenuItem toolStripMenuItemPortSettings;
        private ToolStripMenuItem toolStripMenuItemPortLogger;
        private ToolStripSeparator toolStripSeparator3;
        private ToolStripMenuItem toolStripMenuItemDetectorGraphview;
        private ToolStripMenuItem toolStripMenuItemDetectorOnline;
        private ToolStripMenuItem toolStripMenuItemDetectorChangeID;
        private ToolStripMenuItem toolStripMenuItemDetectorDelete;
        private ToolStripSeparator toolStripSeparator2;
        private ToolStripMenuItem toolStripMenuItemDetectorPrint;
        private ToolStripMenuItem toolStripMenuItemDetectorUploadFirmware;
        private StatusStrip statusStrip1;
        private ToolStripStatusLabel toolStripStatusLabel1;
        private ToolStripProgressBar toolStripProgressBar1;
        private ToolStripButton toolStripCancelButton;
        private ToolStripMenuItem toolStripMenuItemEdit;
        private ToolStripMenuItem toolStripMenuItemEditCut;
        private ToolStripMenuItem toolStripMenuItemEditCopy;
        private ToolStripMenuItem toolStripMenuItemEditPaste;
        private ToolStripMenuItem toolStripMenuItemEditDelete;
        private ToolStripMenuItem toolStripMenuItemViewArrange;
        private ToolStripMenuItem toolStripMenuItemFileProperties;
        private ToolStripMenuItem toolStripMenuItemHelp;
        private ToolStripMenuItem toolStripMenuItemHelpContents;
        private ToolStripMenuItem toolStripMenuItemHelpAbout;
        private ToolStripMenuItem toolStripMenuItemDetectorAutoconfig;
        private ToolStripSeparator toolStripSeparator4;
        private ToolStripMenuItem toolStripMenuItemSniffer;
        private ToolStripMenuItem toolStripMenuItemDetectorProperties;
        private ToolStripStatusLabel toolStripStatusLabel2;
        private ToolStripMenuItem toolStripMenuItemViewUserlevelChange;
        private ToolStripMenuItem toolStripMenuItemDetectorReloadDefFile;
        private ToolStripMenuItem toolStripMenuItemPortRAC;
        private ToolStripMenuItem toolStripMenuItemDetectorRAC;
        private ToolStripMenuItem toolStripMenuItemViewLanguage;
        private ToolStripStatusLabel toolStripStatusLabel3;
        private ToolStripMenuItem toolStripMenuItemViewLanguageChange;
        private ToolStripMenuItem toolStripMenuItemViewSiteSetup;
        private ToolStripMenuItem toolStripMenuItemBaudRate;
        private ToolStripMenuItem toolStripMenuItemBaudRate9600;
        private ToolStripMenuItem toolStripMenuItemBaudRate19200;
        private ToolStripMenuItem toolStripMenuItemBaudRate38400;
        private HelpProvider HPMainForm;
        private ToolStripMenuItem toolStripMenuItemPortAddDetector;
        private ContextMenuStrip contextMenuRemoteSite;
        private ToolStripMenuItem toolStripMenuItemIPConnect;
        private ToolStripMenuItem toolStripMenuItemIPDisconnect;
        private ToolStripMenuItem toolStripMenuItemIPGetCOMPorts;
        private ToolStripMenuItem toolStripMenuItemDetectorBackup;
        private ToolStripMenuItem toolStripMenuItemDetectorRestore;
        private ContextMenuStrip contextMenuUnconfiguredDetector;
        private ToolStripMenuItem toolStripMenuUnconfiguredDetectorAutoConfig;
        private ToolStripMenuItem toolStripMenuUnconfiguredDetectorOtherOperations;
        private ToolStripMenuItem textToolStripMenuItem;
        private ToolStripMenuItem toolStripMenuItemPortSetToID1;
        private ToolStripMenuItem toolStripMenuItemBaudRate2400;
        private ToolStripMenuItem toolStripMenuItemDetectorRWParam;
        private ToolStripMenuItem toolStripMenuItemHelpCheckForUpdates;
        private ToolStripMenuItem toolStripMenuItemHelpLicense;
        private ToolStripMenuItem toolStripMenuItemDetectorChangeType;
        private ToolStripMenuItem toolStripMenuItemDetectorW0;
        private ToolStripMenuItem toolStripMenuItemDetectorW1;
        private ToolStripMenuItem toolStripMenuItemDetectorW2;
        private ToolStripMenuItem toolStripMenuItemDetectorW4;
        private ToolStripMenuItem toolStripMenuItemDetectorW3;
        private ToolStripMenuItem toolStripMenuItemDetectorCheckSYSAZA1Voltages;
        private ToolStripMenuItem toolStripMenuItemPortProperties;
        private ContextMenuStrip contextMenuTDA1;
        private ToolStripMenuItem toolStripMenuItemTDA1Config;
        private ToolStripMenuItem toolStripMenuItemTDA1DetectorAccess;
        private ToolStripMenuItem toolStripMenuItemOpenTDA1;
        private ToolStripMenuItem toolStripMenuItemDetectorW5;
        private ToolStripMenuItem toolStripMenuItemViewAddRemoteSiteCloud;
        private ToolStripMenuItem toolStripMenuItemViewAddRemoteSiteOutstation;
        private ContextMenuStrip contextMenuPortal;
        private ToolStripMenuItem toolstripMenuItemPortalGetDevices;
        private ContextMenuStrip contextMenuBaseStation;
        private ToolStripMenuItem toolStripMenuItemPortalDeviceGetDataports;
        private ToolStripMenuItem toolStripMenuItemPortalDeviceAutoupdate;
        private ToolStripMenuItem toolStripMenuItemPortalDeviceUpdateStatus;
        private ToolStripSeparator toolStripSeparator6;
        private ToolStripMenuItem toolStripMenuItemPortalDeviceAddDetector;
        private ToolStripMenuItem toolStripMenuItemPortalDeviceAddDetectorsFromFile;
        private ContextMenuStrip contextMenuPOD1;
        private ToolStripMenuItem toolStripMenuItemPortalDevicePOD1Rename;
        private ToolStripMenuItem toolStripMenuItemPortalDevicePOD1Delete;
        private TextBox tbDragTarget;
        private ToolStripSeparator toolStripSeparator7;
        private ToolStripMenuItem toolStripMenuItemViewMapView;
        private ToolStripMenuItem toolStripMenuItemPortalDeviceStartLogger;
        private ToolStripMenuItem toolStripMenuItemBaseStationPDBSSettings;
        private ToolStripMenuItem toolStripMenuItemDetectorGetPODs;
        private ToolStripMenuItem toolStripMenuItemDetectorSetCIK;
        private ToolStripMenuItem toolStripMenuItemDetectorStartLogger;
        private ToolStripMenuItem toolstripMenuItemPortalAddDevice;
        private ToolStripMenuItem toolstripMenuItemPortalRename;
        private ToolStripMenuItem toolstripMenuItemPortalDelete;
        private ToolStripMenuItem toolStripMenuItemPortalDeviceRename;
        private ToolStripMenuItem toolStripMenuItemPortalDeviceDelete;
        private ContextMenuStrip contextMenuCloud;
        private ToolStripMenuItem toolStripMenuItemCloudRefreshPortalList;
        private ToolStripMenuItem toolStripMenuItemCloudAddPortal;
        private ToolStripMenuItem toolStripMenuItemCloudDisconnect;
        private ToolStripSeparator toolStripSeparator8;
        private ToolStripMenuItem toolStripMenuItemCloudObjectRawJson;
        private ToolStripSeparator toolStripSeparator9;
        private ToolStripMenuItem toolStripMenuitemPortalViewRawJson;
        private ToolStripSeparator toolStripSeparator10;
        private ToolStripMenuItem toolStripMenuItemCloudPODViewRawJson;
        private ToolStripSeparator toolStripSeparator11;
        private ToolStripMenuItem toolStripMenuItemCloudViewRawJson;
        private ToolStripMenuItem toolStripMenuItemPortalDeviceSortPODs;
        private ToolStripMenuItem toolStripMenuItemDetectorSortPODs;
        private ToolStripMenuItem toolStripMenuItemCloudObjectViewJobList;
        private ToolStripMenuItem toolStripMenuItemCloudPODCopyRIDToClipboard;
        private ToolTip toolTip1;
        private ToolStripMenuItem toolStripMenuItemCloudObjectCopyCIKToClipboard;
        private ToolStripMenuItem toolStripMenuItemPortalDeviceLongPollInfo;
        private ToolStripSeparator toolStripSeparator12;
        private ToolStripMenuItem toolStripMenuItemCloudPODViewOnMap;
        private ToolStripMenuItem toolStripMenuItemPortalDeviceProperties;
        private ToolStripSeparator toolStripSeparator13;
        private ToolStripMenuItem toolStripMenuItemCloudDeleteAccount;
        private ToolStripMenuItem toolStripMenuItemViewLogView;
        private ToolStripMenuItem toolStripMenuItemViewCheckVideo;
        private ToolStripMenuItem toolstripMenuItemPortalAddDeviceBS2P;
        private ToolStripMenuItem toolstripMenuItemPortalAddDeviceBS2T;
        private ToolStripSeparator toolStripSeparator14;
        private ToolStripMenuItem toolStripMenuItemCloudUserProperties;
        private ToolStripMenuItem toolStripMenuItemPortalDeviceViewOnMap;
        private ToolStripMenuItem toolStripMenuItemCloudObjectViewHistory;
        private ToolStripMenuItem toolStripMenuItemCloudObjectExportHistory;
        private ToolStripMenuItem viewHToolStripMenuItem;
        private ToolStripMenuItem toolStripMenuItemPortAssignCIK;
        private ToolStripMenuItem toolStripMenuItemDetectorChangeSIM;
        private ToolStripMenuItem toolStripMenuItemPortalDeviceAutoUpdateToEasyPark;
        private ToolStripMenuItem toolStripMenuItemDetectorConfigureWWD;
        private ToolStripMenuItem toolStripMenuItemDetectorS1;
        private ToolStripMenuItem toolStripMenuItemPortalDeviceUploadFirmware;
        private ToolStripMenuItem toolStripMenuItemDetectorS2;
        private ToolStripMenuItem toolStripMenuItemPortResetSyncTimer;

        #endregion

        #region Culture Keys

        public IxviRen.EventLog EventLogger { get { return _eventLog; } }

        private string _mainThreadCulture;
        private string _assemblyCompany;
        public string AssemblyCompany { get { return _assemblyCompany; } }

        public event DetectorPreDeleteDelegate DetectorPreDelete;
        public event COMPortPreRemoveDelegate COMPortPreRemove;

        /// <summary>
        /// Sets the new UI culture on this thread, then relabels the language menu and the rest of
        /// the window; a null culture changes nothing. It is subscribed in the constructor before
        /// ApplyLanguageFromSettings, which relies on this handler to set the culture on its
        /// fallback path.
        /// </summary>
        private void FormTree_LanguageHasChanged(object sender, CultureInfo newCulture)
        {
            if (newCulture != null)
            {
                Thread.CurrentThread.CurrentUICulture = newCulture;
                UpdateLanguageMenu();
                Localize();
            }
        }


        private void UpdateLanguageMenu()
        {
            // Example: with de-DE in force the item reads the resource text, a colon and "Deutsch
            // (Deutschland)".
            this.toolStripMenuItemViewLanguage.Text = Resources.String198 + ": " + Thread.CurrentThread.CurrentUICulture.NativeName;
        }

        private void menuTreeViewLanguageChange_Click(object sender, EventArgs e)
        {
            GUIFunctionManager.Functions res;
            // The settings dialog is reserved through the function manager; when it cannot be
            // taken, res says why and the error is shown instead.
            if(_globalFunctionManager.checkAndUse( GUIFunctionManager.Functions.GUIFunc_DisplaySettings, out res) )
            {
                // The dialog edits the settings through their synchronized wrapper.
                MideTecSettings mySettings = (MideTecSettings)MideTecSettings.Synchronized(_dsAppSettings);
                // String.Format copies the old culture as text and turns null into an empty
                // string. A null culture afterwards then counts as changed from "", and the event
                // carries null, which FormTree_LanguageHasChanged ignores.
                string oldAppCulture = String.Format("{0}", mySettings.Culture);
                SettingsDialog display = new SettingsDialog( mySettings );
                display.Location = WindowPosAndSize.GetLocation(this, display);
                display.tabControl.SelectTab(4); // tabpage labelled "Managers and Settings"
                if (display.ShowDialog() == DialogResult.OK)
                {
                    // Reloads the stored settings once the dialog has been accepted.
                    _dsAppSettings.Reload();
                    
                    // The event is raised only when the culture text changed and someone listens;
                    // an unchanged culture leaves the window's texts as they are.
                    if (oldAppCulture != mySettings.Culture && LanguageHasChanged != null)
                    {
                        LanguageHasChanged(this, mySettings.Culture != null ? new CultureInfo(mySettings.Culture) : null);
                    }
                }
                // Released whether the dialog ended with OK or not, since checkAndUse reserved the
                // function; without it the function would stay reserved.
                _globalFunctionManager.Release(GUIFunctionManager.Functions.GUIFunc_DisplaySettings);
                display.Dispose();
            }
            else
                DisplayErrorMessage(res, null);            
        }

        // apply language from settings
        private void ApplyLanguageFromSettings()
        {
            CultureInfo cultureFromSettings = null;
            try
            {
                _dsAppSettings.Reload();
                // GetCulture gives null when the settings hold no culture, and en-US is used then;
                // an ArgumentException from reading the culture also ends at en-US.
                cultureFromSettings = SettingsDialog.GetCulture((MideTecSettings)MideTecSettings.Synchronized(_dsAppSettings));
                if (cultureFromSettings == null)
                {
                    cultureFromSettings = new CultureInfo("en-US");
                }
                Thread.CurrentThread.CurrentUICulture = cultureFromSettings;
            }
            catch (ArgumentException)
            {
                // On this path the thread's culture is not set here; the event below, handled by
                // FormTree_LanguageHasChanged, sets it.
                cultureFromSettings = new CultureInfo("en-US");
            }
            if (LanguageHasChanged != null)
            {
                LanguageHasChanged(this, cultureFromSettings);
            }
        }

        #endregion

        #region construction and start

        /// <summary>
        /// Builds the main window on the detector library, its settings and the user level, wires
        /// the events the pieces expect and lists the serial ports. commandlinearg is a
        /// remote-site batch CSV or a saved session, read in treeView1_Load.
        /// </summary>
        public FormTree(SelbeFenLib ixviRen, MideTecSettings appSettings, LogView.Properties.LogViewSettings lvSettings, string commandlinearg)
        {
            _ixviRen = ixviRen;
            _dsAppSettings = appSettings;
            _lvSettings = lvSettings;
            _commandlinearg = commandlinearg;
            // The user level manager comes from the library; its UserLevelChanged is wired below
            // so the menus follow level changes.
            _userLevelManager = _ixviRen.GetUserLevelManager();
            _PORTState = new PortState();
            _mutex = new Mutex();
            _globalFunctionManager = new GUIFunctionManager();
            _eventLog = new IxviRen.EventLog();
            _aniManager = new AniManager();
            _mainViewState = DETSoftFunction.NormalState;
            UpdateCursor4Invoke = new UpdateCursorDelegate(UpdateCursorCB);
            // Reads the assembly's company attribute once; an assembly without one gives an empty
            // string.
            var company = (System.Reflection.AssemblyCompanyAttribute)Attribute.GetCustomAttribute(typeof(FormTree).Assembly, typeof(System.Reflection.AssemblyCompanyAttribute));
            _assemblyCompany = company != null ? company.Company : string.Empty;

            // Controls exist only after InitializeComponent, so every line below that touches the
            // window or its controls must come after it.
            InitializeComponent();
            // Tag records the window kind together with its stored size and location.
            Tag = new FormTypePosNSize(FormTypePosNSize.FormTypeEnum.MainView, _dsAppSettings.TreeWindowSize, _dsAppSettings.TreeWindowLocation);
            Size = WindowPosAndSize.GetSize(this, this, _dsAppSettings.TreeWindowSize);
            // The stored place is used only when at least one coordinate is positive: (-5, 200)
            // counts, while (0, 0) and (-5, -5) keep the default start position. Even then it
            // passes through Utils.GetValidLocation first.
            if (_dsAppSettings.TreeWindowLocation.X > 0 || _dsAppSettings.TreeWindowLocation.Y > 0)
            {
                StartPosition = FormStartPosition.Manual;
                Location = Utils.GetValidLocation(this, _dsAppSettings.TreeWindowLocation, 100);
            }

            LanguageHasChanged += FormTree_LanguageHasChanged;
            // Moving and resizing share one handler.
            LocationChanged += LocationPositionChangedHandler;
            SizeChanged += LocationPositionChangedHandler;
            Resize += FormTree_Resize;
            treeView1.KeyDown += treeView1_KeyDown;
            // The tree fills the window: a file dropped on the window lands on it.
            treeView1.AllowDrop = true;
            treeView1.DragEnter += tbDragTarget_DragEnter;
            treeView1.DragDrop += tbDragTarget_DragDrop;
            tbDragTarget.DragEnter += tbDragTarget_DragEnter;
            tbDragTarget.DragDrop += tbDragTarget_DragDrop;
            _userLevelManager.UserLevelChanged += _userLevelManager_UserLevelChanged;

            // The stored language is applied before Localize and before the ports are listed, so
            // the first texts already use that culture.
            ApplyLanguageFromSettings();
            Localize();
            treeView1.ImageList = LoadTreeImageList(_dsAppSettings.TreeViewIconSize);
            // Sets the default baud rate from the settings, then lists the serial ports.
            SetDefaultBaudRateOnLocalPorts(_dsAppSettings.DefaultBaudRate);
            ScanForComPorts();

            // The checker reports through three events: UpdateAvailable waits for the user's
            // answer, UpdateFeedback only informs, and the download event stores the installer
            // path.
            _detSoftUpdateChecker = UpdateChecker.CreateUpdateChecker(_dsAppSettings.UpdateCheckURL);
            _detSoftUpdateChecker.UpdateAvailable += _detSoftUpdateChecker_UpdateAvailable;
            _detSoftUpdateChecker.UpdateFeedback += _detSoftUpdateChecker_UpdateFeedback;
            _detSoftUpdateChecker.NewDETSoftDownloadComplete += _detSoftUpdateChecker_NewDETSoftDownloadComplete;

        }

        /// <summary>
        /// Starts the GUI task pump and the tree animation, reopens the ports open at the last
        /// exit, then takes the command-line argument: a CSV
        /// file starts the remote-site batch, any other file is a saved session.
        /// </summary>
        private void treeView1_Load(object sender, EventArgs e)
        {
            // Both timers Invoke on the window, so they start once its handle exists.
            _timer = new SelbeFenTimer(timerCB, cStandardGUIScanInterval);
            // The animation timer runs at 125 ms, apart from the 100 ms main timer.
            _guiTimer = new SelbeFenTimer(treeViewAnimUpdate, 125);
            // Ports open at the last exit, by name; a name the library no longer knows, or a port
            // already open, is skipped.
            string[] openPorts = _dsAppSettings.OpenPorts;
            if (openPorts != null)
                foreach (string name in openPorts)
                {
                    COMPort p = _ixviRen.GetPortByName(name);
                    if (p != null && !p.IsOpen)
                        OpenCOMPort(p);
                }

            _detSoftUpdateChecker.CheckForUpdate(true);
            if (string.IsNullOrEmpty(_commandlinearg))
                return;
            // The extension test ignores case, so "sites.CSV" starts a batch too; any other file,
            // whatever its extension, is read as a session.
            if (System.IO.Path.GetExtension(_commandlinearg).ToLowerInvariant() == ".csv")
                StartRemoteSiteBatch(_commandlinearg);
            else
                RestoreSession(_commandlinearg);
        }

        /// <summary>
        /// Runs the remote-site batch of a CSV file over its sites in turn: a firmware upload when
        /// the first line's fifth column names a firmware file that exists, else a SYSAZA1 voltage
        /// check.
        /// </summary>
        private void StartRemoteSiteBatch(string csv)
        {
            // A null manager means the file could not be taken as a batch, and nothing else
            // happens.
            _remotesiteBatchManager = RemoteSiteBatchManager.CreateInstance(csv);
            if (_remotesiteBatchManager == null)
                return;
            // The file is read here only for its first line; the manager parses it fully in
            // OpenAndParseCSVFile.
            string[] lines = System.IO.File.ReadAllLines(csv);
            // Fields are split on the current culture's list separator, e.g. "," under en-US and
            // ";" under de-DE. An empty file gives one empty field, so it falls to the voltage
            // check.
            string[] first = (lines.Length > 0 ? lines[0] : string.Empty).Split(new[] { CultureInfo.CurrentCulture.TextInfo.ListSeparator }, StringSplitOptions.None);
            // Example: a first line of five fields whose fifth is the path of an existing file
            // selects the firmware upload; four fields, or a fifth naming a missing file, select
            // the voltage check.
            _remotesiteBatchManager.OurJob = first.Length > 4 && System.IO.File.Exists(first[4]) ? RemoteSiteBatchManager.JobType.firmwareUpload : RemoteSiteBatchManager.JobType.sysaza1VoltageCheck;
            // Subscribed before parsing, so any feedback raised while the file is parsed also
            // reaches the log.
            _remotesiteBatchManager.FeedbackAvailable += new RemoteSiteBatchManager.FeedbackAvailableDelegate(_remotesiteBatchUploader_FeedbackAvailable);
            _remotesiteBatchManager.OpenAndParseCSVFile();
            frmLogWindow.OpenLogWindow();
            // Only the opening of the current site is queued; with no entries nothing is queued
            // and only the log window opens.
            if (_remotesiteBatchManager.NumberOfEntries > 0)
                AddTaskToTaskQueue(new GUITask(null, cStandardGUIScanInterval, null, null, GUITaskType.OPEN_REMOTE_SITE, _remotesiteBatchManager.Site));
        }

        /// <summary>A CSV file dragged onto the window is taken as a remote-site batch.</summary>
        private void tbDragTarget_DragEnter(object sender, DragEventArgs e)
        {
            // GetData returns null for drags that carry no file list, and such drags are refused.
            string[] files = e.Data.GetData(DataFormats.FileDrop) as string[];
            // Exactly one file is accepted: two CSV files, or one file of another type, show the
            // no-drop cursor.
            e.Effect = files != null && files.Length == 1 && System.IO.Path.GetExtension(files[0]).ToLowerInvariant() == ".csv" ? DragDropEffects.Copy : DragDropEffects.None;
        }

        /// <summary>Only what DragEnter accepted is dropped: one CSV file.</summary>
        private void tbDragTarget_DragDrop(object sender, DragEventArgs e)
        {
            // Windows Forms raises DragDrop only after DragEnter set an effect other than None, so
            // the cast and index [0] meet the one-file list checked there.
            StartRemoteSiteBatch(((string[])e.Data.GetData(DataFormats.FileDrop))[0]);
        }

        private void _remotesiteBatchUploader_FeedbackAvailable(object sender, string message)
        {
            // Each batch message is logged at INFO_L1 under the source RemoteSiteBatch.
            LogSystem.AddToLog(new LogEntry(Severity.INFO_L1, "RemoteSiteBatch", message));
        }

        /// <summary>A newer version was found: the user decides whether it is downloaded.</summary>
        private bool _detSoftUpdateChecker_UpdateAvailable(object sender, UpdateChecker.UpdateCheckResult result)
        {
            // Invoke rather than BeginInvoke: the checker needs the answer as its return value, so
            // the calling thread waits while the box is open on the window's thread.
            return (DialogResult)Invoke(new ShowMessageBoxDelegate(MessageBox.Show), result.ToString(), Properties.Resources.String473, MessageBoxButtons.YesNo) == DialogResult.Yes;
        }

        private void _detSoftUpdateChecker_UpdateFeedback(object sender, UpdateChecker.UpdateCheckResult result)
        {
            // BeginInvoke posts the message without making the checker wait.
            BeginInvoke(new ShowMessageBoxDelegate(MessageBox.Show), result.ToString(), Properties.Resources.String473, MessageBoxButtons.OK);
        }

        private void _detSoftUpdateChecker_NewDETSoftDownloadComplete(object sender, string installerFilenameFullPath)
        {
            // The installer's full path is saved to the settings at once, through the synchronized
            // wrapper.
            var appsettings = (MideTecSettings)MideTecSettings.Synchronized(_dsAppSettings);
            appsettings.PathToNewDETSoftInstaller = installerFilenameFullPath;
            appsettings.Save();
        }

        private void toolStripMenuItemHelpCheckForUpdates_Click(object sender, EventArgs e)
        {
            _detSoftUpdateChecker.CheckForUpdate(false);
        }

        /// <summary>
        /// Reads a session saved by File > Save and queues its ports' opening, their detectors'
        /// scans and the windows' places.
        /// </summary>
        private void RestoreSession(string filename)
        {
            SessionInfo info;
            // The file is opened read-only and closed once the SessionInfo has been deserialized,
            // before any port is touched.
            using (var fs = new System.IO.FileStream(filename, System.IO.FileMode.Open, System.IO.FileAccess.Read))
                info = (SessionInfo)new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter().Deserialize(fs);
            // Only ports the library knows and the session lists as open are restored; other saved
            // ports are ignored.
            foreach (COMPort p in _ixviRen)
            {
                if (!info.listOfOpenPorts.Contains(p.Path))
                    continue;
                if (!p.IsOpen)
                    OpenCOMPort(p);
                // listOfDetectorsbyPort is keyed by the same Path. Each saved detector gets a
                // quiet single-address scan: RS485ID 12 gives the range 12 … 12 with no progress
                // bar. The array follows ScanPortForDetectors' parameter order.
                foreach (DetectorSessionInfo d in info.listOfDetectorsbyPort[p.Path])
                    AddTaskToTaskQueue(new GUITask(null, 200, null, null, GUITaskType.SCAN_PORT_CUSTOMRANGE, new object[] { p, d.RS485ID, d.RS485ID, true }));
            }
            // Queued after all the scans.
            AddTaskToTaskQueue(new GUITask(null, 1000, null, null, GUITaskType.RESTORE_FORMS, info));
        }

        private void toolStripMenuItemFileOpen_Click(object sender, EventArgs e)
        {
            using (var dlg = new OpenFileDialog())
            {
                dlg.Filter = Resources.String406;
                if (dlg.ShowDialog() == DialogResult.OK)
                    RestoreSession(dlg.FileName);
            }
        }

        #endregion

        #region ports and scanning

        /// <summary>Scans the port's own range (COMPort.ScanFrom … ScanTo) with a progress bar.</summary>
        private void ScanPortForDetectors(COMPort p)
        {
            ScanPortForDetectors(p, p.ScanFrom, p.ScanTo, false);
        }

        /// <summary>
        /// Probes the addresses firstID … lastID with RENVINEX pings (a TLS ping scan gets no
        /// answer from a detector that is not yet polled). Found detectors join the port's list
        /// and the tree; quietMode shows no progress bar. The scan ends the current scan task.
        /// </summary>
        private void ScanPortForDetectors(COMPort p, int firstID, int lastID, bool quietMode)
        {
            // One scanner per call; its events are wired here and unwired in scanner_ScanComplet.
            Scanner scanner = new Scanner(p, firstID, lastID);
            scanner.ScanMode = Scanner.ScanModeEnum.RENVINEX;
            scanner.DetectorFound += scanner_DetectorFound;
            // Address conflicts and unknown devices use the same handler as found detectors, so
            // they also get a node under the port.
            scanner.AddressConflict += scanner_DetectorFound;
            scanner.UnknownFound += scanner_DetectorFound;
            scanner.ScanComplet += scanner_ScanComplet;
            // An aborted scan runs the same cleanup as a finished one.
            scanner.ScanAbort += scanner_ScanComplet;
            if (!quietMode)
            {
                scanner.ScanProgressUpdate += ProgressUpdateEventHandler;
                SetupProgressBarCB(Properties.Resources.String63, true, System.Drawing.Color.Gray, true);
                // The cancel button's Tag holds the scanner it stops; quiet scans set none, so
                // they cannot be cancelled from the status bar.
                toolStripCancelButton.Tag = scanner;
            }
            SetCursor(Cursors.WaitCursor);
            scanner.BeginScan();
        }

        private void scanner_DetectorFound(object sender, Detector det)
        {
            COMPort p = det.Port;
            // A detector already listed under that ID is kept and the new object is dropped. For
            // example, scanning address 5 again reuses the listed detector 5 instead of adding a
            // second one.
            if (p.detectorList.GetDetectorWithID(det.IDOfDetector) == null)
                AddDetector(det);
            else
                det = p.detectorList.GetDetectorWithID(det.IDOfDetector);
            // The node is added only when the port itself is in the tree.
            TreeNode[] owner = FindCOMPortInTree(p);
            if (owner != null)
                AddDetectorToCOMPortNode(owner, det, det.ToString());
        }

        private void scanner_ScanComplet(object sender)
        {
            Scanner scanner = sender as Scanner;
            // Every event is unwired, including ProgressUpdate, which a quiet scan never added;
            // removing a handler that is not attached does nothing. After this the scanner no
            // longer calls back here.
            scanner.DetectorFound -= scanner_DetectorFound;
            scanner.AddressConflict -= scanner_DetectorFound;
            scanner.UnknownFound -= scanner_DetectorFound;
            scanner.ScanComplet -= scanner_ScanComplet;
            scanner.ScanAbort -= scanner_ScanComplet;
            scanner.ScanProgressUpdate -= ProgressUpdateEventHandler;
            COMPort p = scanner.port;
            // Gives back the port's refresh reservation and clears its state, on success and on
            // abort alike.
            p.GUIDialogPermissionManager.Release(GUIFunctionManager.Functions.Refresh_button);
            _PORTState.ClearState(p);
            // Cleared only when the button still points to this scanner, so the cancel target of a
            // different scan survives.
            if (toolStripCancelButton.Tag == scanner)
                toolStripCancelButton.Tag = null;
            RemoveProgressBar();
            SetCursor(Cursors.Default);
            // _currentTask is read once into t, and only a scan task is marked done, so a scan
            // ending while another kind of task is current leaves that task alone.
            GUITask t = _currentTask;
            if (t != null && (t.TaskType == GUITaskType.SCAN_PORT || t.TaskType == GUITaskType.SCAN_PORT_CUSTOMRANGE))
                t.State = GUITaskState.State_CompleteSuccess;
        }

        /// <summary>Finds the node of detector id under its port's node, or null.</summary>
        private TreeNode FindDetector(COMPort port, byte id)
        {
            TreeNode[] owner = FindCOMPortInTree(port);
            if (owner == null)
                return null;
            // Detector nodes are keyed by the ID as decimal text, e.g. ID 12 under "12". Only the
            // direct children of the first matching port node are searched.
            TreeNode[] nodes = owner[0].Nodes.Find(id.ToString(), false);
            return nodes.Length > 0 ? nodes[0] : null;
        }

        private void RemoveNode(TreeNode tn)
        {
            if (tn == null)
                return;
            // On another thread the call is repeated on the tree's thread with Invoke, which waits
            // until the node is gone.
            if (treeView1.InvokeRequired)
                treeView1.Invoke(new RemoveNodeDelegate(RemoveNode), new object[] { tn });
            else
            {
                // The node leaves _aniManager before it leaves the tree.
                _aniManager.Remove(tn);
                tn.Remove();
            }
        }

        /// <summary>Redraws the detector's node after its data changed.</summary>
        private void RefreshNode(COMPort sourcePort, Detector detector)
        {
            if (treeView1.InvokeRequired)
            {
                treeView1.Invoke(new RefreshNodeDelegate(RefreshNode), new object[] { sourcePort, detector });
                return;
            }
            // A detector without a node, for instance one whose port is not in the tree, is
            // skipped.
            TreeNode tn = FindDetector(sourcePort, detector.IDOfDetector);
            if (tn != null)
            {
                // The node's text and image are both renewed from the detector.
                tn.Text = detector.ToString();
                UpdateDetectorImage(tn);
            }
        }

        private void ShowDelayMsgCB(string text, int waitTime)
        {
            toolStripStatusLabel1.Visible = true;
            toolStripStatusLabel1.Text = text;
            // A Windows Forms Timer needs a positive Interval, so a waitTime of 0 or less becomes
            // 1 ms.
            var t = new System.Windows.Forms.Timer { Interval = Math.Max(waitTime, 1) };
            // The label is hidden only if it still shows this text, so a newer message set in the
            // meantime stays visible. The timer stops and disposes itself after its one tick.
            t.Tick += (s, e) => { t.Stop(); t.Dispose(); if (toolStripStatusLabel1.Text == text) toolStripStatusLabel1.Visible = false; };
            t.Start();
        }

        /// <summary>Adds a detector by its ID without a scan (AddDetector dialog).</summary>
        private void toolStripMenuItemPortAddDetector_Click(object sender, EventArgs e)
        {
            COMPort p = FindOwningPort(treeView1.SelectedNode);
            // Nothing happens without a port, or while an AddDetector dialog for this port is
            // still open.
            if (p == null || _addDetDlgByPort.ContainsKey(p))
                return;
            var dlg = new AddDetector(p);
            dlg.Location = WindowPosAndSize.GetLocation(this, dlg);
            _addDetDlgByPort.Add(p, dlg);
            // The single-ID scan is queued only on OK, and only if the port is still open once the
            // dialog has closed; ID 9 queues a scan of 9 … 9 with the progress bar.
            if (dlg.ShowDialog(this) == DialogResult.OK && p.IsOpen)
                AddTaskToTaskQueue(new GUITask(null, 200, null, null, GUITaskType.SCAN_PORT_CUSTOMRANGE, new object[] { p, (int)dlg.DetectorID, (int)dlg.DetectorID, false }));
            _addDetDlgByPort.Remove(p);
            dlg.Dispose();
        }

        /// <summary>
        /// Gives the port's only detector (or the selected one) address 1 through the task queue:
        /// its descriptors are read, the address is written, and address 1 is scanned.
        /// </summary>
        private void toolStripMenuItemPortSetToID1_Click(object sender, EventArgs e)
        {
            COMPort p = FindOwningPort(treeView1.SelectedNode);
            Detector det = treeView1.SelectedNode.Tag as Detector;
            // With no detector selected, a port that holds exactly one detector uses that one.
            if (det == null && p != null && p.detectorList.Count == 1)
                det = p.detectorList.GetFirstDetector();
            // Stops when the detector already has address 1, or another detector on the port does,
            // since two detectors would then share the address.
            if (det == null || !p.IsOpen || det.IDOfDetector == 1 || p.detectorList.GetDetectorWithID(1) != null)
                return;
            // The old node goes at once; the final scan adds the detector back under ID 1.
            RemoveNode(FindDetector(p, det.IDOfDetector));
            // Built in reverse because each GUITask names the task that follows it. The queued
            // read runs first, then the write of address 1, then the scan of 1 … 1. Example:
            // detector 7 alone on its port loses node 7, has its descriptors read, is told its
            // address is 1, and address 1 is scanned.
            GUITask scan = new GUITask(null, 1000, null, null, GUITaskType.SCAN_PORT_CUSTOMRANGE, new object[] { p, 1, 1, false });
            GUITask write = new GUITask(null, 0, null, scan, GUITaskType.SET_PARAMVALUE_BY_PORT_AND_DETECTORID,
                new object[] { det.IDOfDetector, p, (int)Protocol.UniqueIDs.cDeviceAddress, 1 });
            AddTaskToTaskQueue(new GUITask(null, 0, null, write, GUITaskType.READ_INIFILE_BY_PORT_AND_DETECTORID, new object[] { det.IDOfDetector, p }));
        }

        private void treeView1_MouseDoubleClick(object sender, MouseEventArgs e)
        {
            // GetNodeAt gives null over blank space, and the double click is ignored there.
            TreeNode tn = treeView1.GetNodeAt(e.Location);
            if (tn == null)
                return;
            // Selected first because both handlers act on the selected node.
            treeView1.SelectedNode = tn;
            // A detector opens its properties, and a closed port opens; an open port or any other
            // node does nothing.
            if (tn.Tag is Detector)
                toolStripMenuItemDetectorProperties_Click(sender, e);
            else if (tn.Tag is COMPort && !((COMPort)tn.Tag).IsOpen)
                toolStripMenuItemPortOpen_Click(sender, e);
        }

        #endregion

        #region detector, user level and site

        /// <summary>
        /// Change type W0 … W5, S1, S2: writes the type's number into the detector's application
        /// byte through the GUI task queue (its descriptors are read first when they are not yet
        /// there, since the write needs them), then reads the detector's descriptors again.
        /// </summary>
        private void ChangeDetectorType(int type)
        {
            Detector det = treeView1.SelectedNode.Tag as Detector;
            // Only a detector on an open port can change type.
            if (det == null || det.Port == null || !det.Port.IsOpen)
                return;
            // Last in the chain: reads the descriptors again once the new type is written.
            GUITask read = new GUITask(null, 500, null, null, GUITaskType.READ_INIFILE_BY_PORT_AND_DETECTORID, new object[] { det.IDOfDetector, det.Port });
            GUITask write = new GUITask(null, 0, null, read, GUITaskType.SET_PARAMVALUE_BY_PORT_AND_DETECTORID,
                new object[] { det.IDOfDetector, det.Port, (int)Protocol.UniqueIDs.cIDApplicationByte, type });
            // Head of the chain: first read, then the write of the type number into the
            // application byte, then the second read.
            AddTaskToTaskQueue(new GUITask(null, 0, null, write, GUITaskType.READ_INIFILE_BY_PORT_AND_DETECTORID, new object[] { det.IDOfDetector, det.Port }));
        }

        /// <summary>
        /// Menu items map to type numbers: W0 … W5 are 0 … 5, S1 is 6 and S2 is 7.
        /// </summary>
        private void toolStripMenuItemDetectorW0_Click(object sender, EventArgs e) { ChangeDetectorType(0); }
        private void toolStripMenuItemDetectorW1_Click(object sender, EventArgs e) { ChangeDetectorType(1); }
        private void toolStripMenuItemDetectorW2_Click(object sender, EventArgs e) { ChangeDetectorType(2); }
        private void toolStripMenuItemDetectorW3_Click(object sender, EventArgs e) { ChangeDetectorType(3); }
        private void toolStripMenuItemDetectorW4_Click(object sender, EventArgs e) { ChangeDetectorType(4); }
        private void toolStripMenuItemDetectorW5_Click(object sender, EventArgs e) { ChangeDetectorType(5); }
        private void toolStripMenuItemDetectorS1_Click(object sender, EventArgs e) { ChangeDetectorType(6); }
        private void toolStripMenuItemDetectorS2_Click(object sender, EventArgs e) { ChangeDetectorType(7); }

        private void toolStripMenuItemDetectorChangeSIM_Click(object sender, EventArgs e)
        {
            Detector det = treeView1.SelectedNode.Tag as Detector;
            if (det == null)
                return;
            using (var dlg = new frmConfigureBS2Modem(det))
            {
                dlg.Location = WindowPosAndSize.GetLocation(this, dlg);
                dlg.ShowDialog(this);
            }
        }

        /// <summary>Reads the SYSAZA1 voltages and shows them with their state against the limits.</summary>
        private void toolStripMenuItemDetectorCheckSYSAZA1Voltages_Click(object sender, EventArgs e)
        {
            Detector det = treeView1.SelectedNode.Tag as Detector;
            // A detector without a VoltageStatus object has nothing to read.
            if (det == null || det.VoltageStatus == null)
                return;
            // Subscribed before ReadVoltages so the reply is caught; the handler unsubscribes
            // after one update, so each click gives one message.
            det.VoltageStatus.SYSAZA1VoltageStatusUpdate += VoltageStatus_SYSAZA1VoltageStatusUpdate;
            det.VoltageStatus.ReadVoltages();
        }

        private void VoltageStatus_SYSAZA1VoltageStatusUpdate(object sender, SYSAZA1VoltageStatus.Status status)
        {
            var vs = sender as SYSAZA1VoltageStatus;
            vs.SYSAZA1VoltageStatusUpdate -= VoltageStatus_SYSAZA1VoltageStatusUpdate;
            // The message box is posted with BeginInvoke, so the update may arrive on any thread.
            BeginInvoke((MethodInvoker)(() => MessageBox.Show(this, string.Format("{0}{1}Supply {2} mV, Sys {3} mV, IR {4} mV",
                status, Environment.NewLine, vs.nVoltageSupply, vs.nVoltageSys, vs.nVoltageIR), Properties.Resources.String577)));
        }

        private void _userLevelManager_UserLevelChanged(object o, UserLevel newLevel)
        {
            UpdateUserLevelMenu(newLevel);
        }

        /// <summary>Shows the level in the View menu and applies what it allows to the menus.</summary>
        private void UpdateUserLevelMenu(UserLevel uL)
        {
            // Posted with BeginInvoke from other threads, so the level manager does not wait for
            // the menus.
            if (InvokeRequired)
            {
                BeginInvoke(new UpdateUserLevelMenuDelegate(UpdateUserLevelMenu), uL);
                return;
            }
            toolStripMenuItemViewUserLevel.Text = uL.ToString();
            // Menu availability depends on the selected node, so it is recomputed only when a node
            // is selected.
            if (treeView1.SelectedNode != null)
                UpdateMenuAvailability();
        }

        /// <summary>Applies a technician or engineer key; a key that does not decode is refused.</summary>
        private void toolStripMenuItemViewUserlevelChange_Click(object sender, EventArgs e)
        {
            using (var dlg = new frmUsernamePassword(Properties.Resources.String155, string.Empty, string.Empty, string.Empty, Properties.Resources.String102, Properties.Resources.String101))
            {
                // The key is typed in the first field and trimmed; a key that ApplyKey rejects
                // brings up an error box.
                if (dlg.ShowDialog(this) == DialogResult.OK && !_userLevelManager.ApplyKey(dlg.Username.Trim()))
                    MessageBox.Show(this, Properties.Resources.String155, Properties.Resources.String100);
            }
        }

        /// <summary>Shows the user level in force and the keys' state.</summary>
        private void menuTreeHelpLicense_Click(object sender, EventArgs e)
        {
            var f = new frmRawTextOnly();
            f.Text = toolStripMenuItemHelpLicense.Text;
            // Shows only whether each key is set ("yes" or "no"), never the key itself, below the
            // current level.
            f.tbRawJson.Text = string.Format("{0}{1}Technician key: {2}{1}Engineer key: {3}", UserLevelManager.userLevel, Environment.NewLine,
                _userLevelManager.TechKey != null ? "yes" : "no", _userLevelManager.EngKey != null ? "yes" : "no");
            f.Show(this);
        }

        private void menuTreeViewSiteSetup_Click(object sender, EventArgs e)
        {
            var dlg = new SiteSetup(_ixviRen);
            dlg.Location = WindowPosAndSize.GetLocation(this, dlg);
            dlg.Show(this);
        }

        private void cdlg_Disposed(object sender, EventArgs e)
        {
            // Unhooks itself, drops the dialog from _kidforms and, when it had a port, gives back
            // that port's CameraDialog reservation.
            var cdlg = sender as CameraDialog;
            cdlg.Disposed -= new EventHandler(cdlg_Disposed);
            _kidforms.Remove(cdlg);
            if (cdlg.Port != null)
                cdlg.Port.GUIDialogPermissionManager.Release(GUIFunctionManager.Functions.CameraDialog);
        }

        #endregion

        #region remote sites

        /// <summary>Connects to a remote site (IPEntry, then its password) and lists it in the tree.</summary>
        private void toolStripMenuItemViewAddRemoteSite_Click(object sender, EventArgs e)
        {
            // The dialog starts at the loopback address with the default remote-site port from the
            // settings.
            _connectToRemoteSite = new IPEntry(System.Net.IPAddress.Loopback, _dsAppSettings.RemoteSiteDefaultPort);
            _connectToRemoteSite.Location = WindowPosAndSize.GetLocation(this, _connectToRemoteSite);
            // A dialog closed with OK but without an address counts as cancelled.
            bool ok = _connectToRemoteSite.ShowDialog(this) == DialogResult.OK && _connectToRemoteSite.Address != null;
            // The end point is built before Dispose, because it reads the dialog's Address and
            // Port.
            var endPoint = ok ? new System.Net.IPEndPoint(_connectToRemoteSite.Address, _connectToRemoteSite.Port) : null;
            _connectToRemoteSite.Dispose();
            _connectToRemoteSite = null;
            if (!ok)
                return;
            string password;
            // The password is asked only after an address was chosen; cancelling here ends before
            // any socket is made.
            using (var pw = new frmUsernamePassword(string.Empty, Properties.Resources.String542, string.Empty, string.Empty, Properties.Resources.String102, Properties.Resources.String101))
            {
                if (pw.ShowDialog(this) != DialogResult.OK)
                    return;
                password = pw.Password;
            }
            // An IPv4 TCP socket; Connect blocks the window until it succeeds or throws, and a
            // SocketException shows its message and adds nothing.
            var socket = new System.Net.Sockets.Socket(System.Net.Sockets.AddressFamily.InterNetwork, System.Net.Sockets.SocketType.Stream, System.Net.Sockets.ProtocolType.Tcp);
            try
            {
                socket.Connect(endPoint);
            }
            catch (System.Net.Sockets.SocketException ex)
            {
                MessageBox.Show(this, ex.Message, Properties.Resources.String100);
                return;
            }
            // Once connected, the library adds the site with the password; its node is keyed and
            // labelled by the site's text.
            IPPort site = _ixviRen.AddRemoteSite(socket, password);
            site.SetEndPoint(endPoint);
            TreeNode node = treeView1.Nodes.Add(site.ToString(), site.ToString());
            node.Tag = site;
            // Both events are wired before SendQueryChallange, so neither the login result nor the
            // port list can arrive unheard.
            site.RemotePortNamesReceived += remoteSite_RemotePortNamesReceived;
            site.LoginResult += remoteSite_LoginResult;
            site.SendQueryChallange();
        }

        /// <summary>A site that refuses the password is told so and leaves the tree.</summary>
        private void remoteSite_LoginResult(object sender, bool success)
        {
            if (InvokeRequired)
            {
                // Posted to the window's thread when raised elsewhere.
                BeginInvoke(new IPPort.LoginResultDelegate(remoteSite_LoginResult), sender, success);
                return;
            }
            IPPort site = (IPPort)sender;
            // Unhooked on either outcome; a site that logged in keeps its node and waits for its
            // port names.
            site.LoginResult -= remoteSite_LoginResult;
            if (success)
                return;
            site.RemotePortNamesReceived -= remoteSite_RemotePortNamesReceived;
            // Found by its Tag: once the site is disconnected its name (the node's key) changes.
            string name = site.ToString();
            // Walks backwards because RemoveAt shifts the later nodes down; every top-level node
            // tagged with this site goes.
            for (int i = treeView1.Nodes.Count - 1; i >= 0; i--)
                if (treeView1.Nodes[i].Tag == site)
                    treeView1.Nodes.RemoveAt(i);
            // The site leaves the library after its nodes, and the name taken earlier titles the
            // message.
            _ixviRen.RemoveRemoteSite(site);
            MessageBox.Show(this, Properties.Resources.String463, name);
        }

        /// <summary>Lists the remote site's serial ports under its node once it has logged in.</summary>
        private void remoteSite_RemotePortNamesReceived(object sender, string[] PortNames)
        {
            if (InvokeRequired)
            {
                BeginInvoke(new IPPort.RemotePortNamesReceivedDelegate(remoteSite_RemotePortNamesReceived), sender, PortNames);
                return;
            }
            IPPort site = sender as IPPort;
            TreeNode[] owner = FindRemotePort(site);
            // An unknown sender, a site no longer in the tree or a null list changes nothing.
            if (owner == null || owner.Length == 0 || PortNames == null)
                return;
            foreach (string name in PortNames)
            {
                // Names the library cannot resolve for this site are skipped.
                COMPort p = _ixviRen.GetRemotePortByName(site, name);
                // Port nodes are keyed by Path, so a repeated list adds no duplicates; each new
                // node starts with the closed-port icon.
                if (p == null || owner[0].Nodes.ContainsKey(p.Path))
                    continue;
                TreeNode tn = owner[0].Nodes.Add(p.Path, name);
                tn.ImageIndex = tn.SelectedImageIndex = (int)TreeViewIcons.PORT_CLOSED;
                tn.Tag = p;
            }
            owner[0].Expand();
        }

        private void toolStripMenuItemIPConnect_Click(object sender, EventArgs e)
        {
            IPPort site = treeView1.SelectedNode.Tag as IPPort;
            // Connects only when not yet connected, and a failed Connect sends nothing; the
            // challenge then repeats the login.
            if (site != null && (site.Connected || site.Connect()))
                site.SendQueryChallange();
        }

        private void toolStripMenuItemIPGetCOMPorts_Click(object sender, EventArgs e)
        {
            IPPort site = treeView1.SelectedNode.Tag as IPPort;
            // Asks the site for its ports and passes the answer to the same handler as the event;
            // this runs on the window's thread, so no marshaling happens.
            if (site != null)
                remoteSite_RemotePortNamesReceived(site, site.GetPortNames());
        }

        private void toolStripMenuItemIPDisconnect_Click(object sender, EventArgs e)
        {
            TreeNode node = treeView1.SelectedNode;
            IPPort site = node.Tag as IPPort;
            if (site == null)
                return;
            // Unhooked first, so a port list that arrives later is not handled.
            site.RemotePortNamesReceived -= remoteSite_RemotePortNamesReceived;
            // Each port under the site's node is closed before the connection ends.
            foreach (TreeNode c in node.Nodes)
            {
                COMPort p = c.Tag as COMPort;
                if (p != null)
                    CheckAndClosePort(p);
            }
            site.Disconnect();
            _ixviRen.RemoveRemoteSite(site);
            node.Remove();
        }

        #endregion

        #region cloud

        private void AddPODToTreeNode(TreeNode tn, GUIPod pod)
        {
            // POD nodes are keyed by MAC; a MAC already under tn is skipped.
            if (!tn.Nodes.ContainsKey(pod.mac))
                tn.Nodes.Add(pod.mac, pod.mac).Tag = pod;
        }

        private void RemovePODFromTree(GUIPod pod)
        {
            // Searches the whole tree, but removes only nodes tagged with a GUIPod, not other
            // nodes that share the key.
            foreach (TreeNode tn in treeView1.Nodes.Find(pod.mac, true))
                if (tn.Tag is GUIPod)
                    tn.Remove();
        }

        /// <summary>The cloud device a cloud node stands for: its own, or its parent's for a POD.</summary>
        private CloudDevice SelectedCloudDevice()
        {
            TreeNode tn = treeView1.SelectedNode;
            // A POD node stands for its base station, found as its parent: a POD under device X
            // gives X.
            if (tn.Tag is GUIPod)
                tn = tn.Parent;
            return tn.Tag as CloudDevice;
        }

        private CloudPOD SelectedCloudPOD()
        {
            GUIPod pod = treeView1.SelectedNode.Tag as GUIPod;
            CloudDevice device = SelectedCloudDevice();
            // Maps the selected GUIPod to the device's CloudPOD through the MAC; null when the
            // node is not a POD or the device has no POD with that MAC.
            return pod != null && device != null ? device.FindPODbyMAC(pod.mac) : null;
        }

        /// <summary>Asks one line of text; null when cancelled.</summary>
        private string AskText(string label, string preset)
        {
            // Uses the credentials dialog's first field for the text, preset to preset.
            using (var dlg = new frmUsernamePassword(label, string.Empty, preset, string.Empty, Properties.Resources.String102, Properties.Resources.String101))
                return dlg.ShowDialog(this) == DialogResult.OK ? dlg.Username : null;
        }

        private void ShowText(string caption, string text)
        {
            var f = new frmRawTextOnly();
            f.Text = caption;
            f.tbRawJson.Text = text;
            f.Show(this);
        }

        /// <summary>Signs in to the cloud (UsernamePasswordDlg) and lists the user's portals.</summary>
        private void toolStripMenuItemViewAddRemoteSiteCloud_Click(object sender, EventArgs e)
        {
            // The user field is preset with the last stored cloud user name.
            _getCloudCredentialsDlg = new frmUsernamePassword(Properties.Resources.String513, Properties.Resources.String514, _dsAppSettings.CloudUsername, string.Empty, Properties.Resources.String102, Properties.Resources.String101);
            string user = null, password = null;
            // A cancelled dialog leaves user null, and the method ends below.
            if (_getCloudCredentialsDlg.ShowDialog(this) == DialogResult.OK)
            {
                user = _getCloudCredentialsDlg.Username;
                password = _getCloudCredentialsDlg.Password;
            }
            _getCloudCredentialsDlg.Dispose();
            _getCloudCredentialsDlg = null;
            if (user == null)
                return;
            // A sign-in error of any type is shown, and nothing is saved or added.
            CloudSingleton cloud = CloudSingleton.GetCloudInterface();
            try
            {
                cloud.SignIn(user, password);
            }
            catch (Exception ex)
            {
                MessageBox.Show(this, ex.Message, Properties.Resources.String100);
                return;
            }
            // The user name is stored only after a successful sign-in.
            var appsettings = (MideTecSettings)MideTecSettings.Synchronized(_dsAppSettings);
            appsettings.CloudUsername = user;
            appsettings.Save();
            // A node left from an earlier sign-in as the same user is replaced; only top-level
            // nodes are searched.
            foreach (TreeNode old in treeView1.Nodes.Find(user, false))
                old.Remove();
            _CloudsByUsername[user] = cloud;
            TreeNode node = treeView1.Nodes.Add(user, user);
            node.Tag = cloud;
            AddPortalsToTree(cloud, node);
        }

        private void AddPortalsToTree(CloudSingleton cloud, TreeNode cloudNode)
        {
            foreach (Portal portal in cloud.Portals)
            {
                // Portals already under the node are skipped, so a refresh neither duplicates
                // nodes nor subscribes a portal's handlers twice.
                if (cloudNode.Nodes.ContainsKey(portal.ResourceID))
                    continue;
                cloudNode.Nodes.Add(portal.ResourceID, portal.ToString()).Tag = portal;
                portal.DeviceAddedToPortal += portal_DeviceAddedToPortal;
                portal.DeviceRemovedFromPortal += portal_DeviceRemovedFromPortal;
            }
            cloudNode.Expand();
        }

        private void portal_DeviceAddedToPortal(object sender, CloudDevice device)
        {
            if (InvokeRequired)
            {
                // Invoke makes the portal wait until the tree has been updated on the window's
                // thread.
                Invoke(new AddCloudDevicetoTreeDelegate(portal_DeviceAddedToPortal), sender, device);
                return;
            }
            // Every node keyed by the portal's ResourceID, anywhere in the tree, gets the device
            // once; the device's resource events are wired only when a node for it is added.
            foreach (TreeNode portalNode in treeView1.Nodes.Find(((Portal)sender).ResourceID, true))
                if (!portalNode.Nodes.ContainsKey(device.ResourceID))
                {
                    portalNode.Nodes.Add(device.ResourceID, device.ToString()).Tag = device;
                    device.ResourceAdded += device_ResourceAdded;
                    device.ResourceRemoved += device_ResourceRemoved;
                    portalNode.Expand();
                }
        }

        private void portal_DeviceRemovedFromPortal(object sender, CloudDevice device)
        {
            if (InvokeRequired)
            {
                // Uses the same delegate type as adding, since both handlers share the signature.
                Invoke(new AddCloudDevicetoTreeDelegate(portal_DeviceRemovedFromPortal), sender, device);
                return;
            }
            device.ResourceAdded -= device_ResourceAdded;
            device.ResourceRemoved -= device_ResourceRemoved;
            foreach (TreeNode tn in treeView1.Nodes.Find(device.ResourceID, true))
                tn.Remove();
        }

        /// <summary>A POD or a traffic detector found among the device's dataports gets its node under the device.</summary>
        private void device_ResourceAdded(object sender, Dataport dataport)
        {
            if (InvokeRequired)
            {
                Invoke(new AddDataportToCloudDeviceDelegate(device_ResourceAdded), sender, dataport);
                return;
            }
            CloudPOD pod = dataport as CloudPOD;
            if (pod == null)
            {
                // Of the non-POD dataports only a CloudSYSAZA gets a node, keyed by its Alias and
                // labelled with its name; all others are ignored.
                foreach (TreeNode tn in treeView1.Nodes.Find(((CloudDevice)sender).ResourceID, true))
                    if (dataport is CloudSYSAZA && !tn.Nodes.ContainsKey(dataport.Alias))
                        tn.Nodes.Add(dataport.Alias, dataport.name).Tag = dataport;
                return;
            }
            foreach (TreeNode tn in treeView1.Nodes.Find(((CloudDevice)sender).ResourceID, true))
            {
                // A new GUIPod wraps the POD for each device node, and each wrapper gets its own
                // queued GPS lookup.
                var guiPod = new GUIPod(pod);
                AddPODToTreeNode(tn, guiPod);
                AddTaskToTaskQueue(new GUITask(null, 0, null, null, GUITaskType.CLOUD_GET_GPS_LOCATION_OF_POD, new object[] { sender, guiPod }));
            }
            // Removing before adding keeps exactly one subscription even when the same POD is
            // reported again.
            pod.StatusUpdate -= pod_StatusUpdate;
            pod.StatusUpdate += pod_StatusUpdate;
        }

        /// <summary>A POD or traffic detector that left the device's list loses its node.</summary>
        private void device_ResourceRemoved(object sender, Dataport dataport)
        {
            if (InvokeRequired)
            {
                Invoke(new AddDataportToCloudDeviceDelegate(device_ResourceRemoved), sender, dataport);
                return;
            }
            // The key matches the one used when adding: the MAC for a POD, the Alias otherwise.
            // RemoveByKey does nothing when no node has it.
            foreach (TreeNode tn in treeView1.Nodes.Find(((CloudDevice)sender).ResourceID, true))
                tn.Nodes.RemoveByKey(dataport is CloudPOD ? ((CloudPOD)dataport).mac : dataport.Alias);
        }

        /// <summary>A POD's node shows its status as its icon.</summary>
        private void pod_StatusUpdate(object sender, PODStatusByte status)
        {
            if (InvokeRequired)
            {
                BeginInvoke(new UpdateTreeViewPODIconDelegate(pod_StatusUpdate), sender, status);
                return;
            }
            // Precedence runs timeout, error, warning, occupied, available, then the plain icon. A
            // status with both Error and IsOccupied set shows the error icon.
            TreeViewIcons icon = status.Timeout ? TreeViewIcons.PARKING_SD_TIMEOUT : status.Error ? TreeViewIcons.PARKING_SD_ERROR
                : status.Warning ? TreeViewIcons.PARKING_SD_WARNING : status.IsOccupied ? TreeViewIcons.PARKING_SD_OCCUPIED
                : status.IsAvailable ? TreeViewIcons.PARKING_SD_AVAILABLE : TreeViewIcons.PARKING_SD;
            // Every POD node for that MAC changes icon, wherever it is in the tree.
            foreach (TreeNode tn in treeView1.Nodes.Find(((IParkingOccupancyDetector)sender).mac, true))
                if (tn.Tag is GUIPod)
                    tn.ImageIndex = tn.SelectedImageIndex = (int)icon;
        }

        private void toolStripMenuItemCloudRefreshPortalList_Click(object sender, EventArgs e)
        {
            TreeNode node = treeView1.SelectedNode;
            CloudSingleton cloud = node.Tag as CloudSingleton;
            if (cloud == null)
                return;
            // Portals are reloaded from the cloud, and then only the new ones are added under the
            // node.
            cloud.RefreshPortals();
            AddPortalsToTree(cloud, node);
        }

        private void toolStripMenuItemCloudAddPortal_Click(object sender, EventArgs e)
        {
            // Adding a portal is handled as a refresh of the portal list.
            toolStripMenuItemCloudRefreshPortalList_Click(sender, e);
        }

        private void toolStripMenuItemCloudDisconnect_Click(object sender, EventArgs e)
        {
            TreeNode node = treeView1.SelectedNode;
            CloudSingleton cloud = node.Tag as CloudSingleton;
            if (cloud == null)
                return;
            cloud.SignOut();
            // The node's Name is the user name that keys _CloudsByUsername.
            _CloudsByUsername.Remove(node.Name);
            node.Remove();
        }

        /// <summary>Signs out and forgets the stored user name.</summary>
        private void toolStripMenuItemCloudDeleteAccount_Click(object sender, EventArgs e)
        {
            // Disconnects first, then blanks the stored user name, so the next sign-in dialog
            // starts empty.
            toolStripMenuItemCloudDisconnect_Click(sender, e);
            var appsettings = (MideTecSettings)MideTecSettings.Synchronized(_dsAppSettings);
            appsettings.CloudUsername = string.Empty;
            appsettings.Save();
        }

        private void toolStripMenuItemCloudUserProperties_Click(object sender, EventArgs e)
        {
            CloudSingleton cloud = treeView1.SelectedNode.Tag as CloudSingleton;
            if (cloud == null)
                return;
            // The user name and connection status come first, then one line per portal with its
            // name, ID, role and domain, each separated by two spaces.
            var sb = new System.Text.StringBuilder(treeView1.SelectedNode.Name + Environment.NewLine + cloud.connectionStatus + Environment.NewLine);
            foreach (Portal p in cloud.Portals)
                sb.AppendLine(p.ToString() + "  " + p.portalID + "  " + p.Role + "  " + p.Domain);
            ShowText(Properties.Resources.String589, sb.ToString());
        }

        private void toolstripMenuItemPortalGetDevices_Click(object sender, EventArgs e)
        {
            Portal portal = treeView1.SelectedNode.Tag as Portal;
            // Fetching the devices runs as a queued task.
            if (portal != null)
                AddTaskToTaskQueue(new GUITask(null, 0, null, null, GUITaskType.CLOUD_GETDEVICES, portal));
        }

        private void AddDeviceToPortal(string model)
        {
            Portal portal = treeView1.SelectedNode.Tag as Portal;
            if (portal == null)
                return;
            using (var dlg = new frmUsernamePassword(Properties.Resources.String682, Properties.Resources.String514, string.Empty, string.Empty, Properties.Resources.String102, Properties.Resources.String101))
            {
                if (dlg.ShowDialog(this) != DialogResult.OK)
                    return;
                // Example: model BS2-P with "1234" in the first field names the device "BS2-P
                // 1234". The two empty strings are passed as they are.
                AddTaskToTaskQueue(new GUITask(null, 0, null, null, GUITaskType.CLOUD_ADDNEWDEVICETOPORTAL,
                    new object[] { portal, dlg.Username, dlg.Password, model + " " + dlg.Username, string.Empty, string.Empty, model }));
            }
        }

        private void toolstripMenuItemPortalAddDeviceBS2P_Click(object sender, EventArgs e) { AddDeviceToPortal("BS2-P"); }

        private void toolstripMenuItemPortalAddDeviceBS2T_Click(object sender, EventArgs e) { AddDeviceToPortal("BS2-T"); }

        private void toolstripMenuItemPortalRename_Click(object sender, EventArgs e)
        {
            Portal portal = treeView1.SelectedNode.Tag as Portal;
            // Nothing happens on cancel or empty input; the node then shows the text RenamePortal
            // returns.
            string name = portal != null ? AskText(Properties.Resources.String552, portal.name) : null;
            if (!string.IsNullOrEmpty(name))
                treeView1.SelectedNode.Text = CloudSingleton.GetCloudInterface().RenamePortal(portal.portalID, name);
        }

        /// <summary>Takes the portal out of this view; the cloud keeps it.</summary>
        private void toolstripMenuItemPortalDelete_Click(object sender, EventArgs e)
        {
            Portal portal = treeView1.SelectedNode.Tag as Portal;
            if (portal == null)
                return;
            // The handlers go with the node, so the portal's later events do not reach this
            // window.
            portal.DeviceAddedToPortal -= portal_DeviceAddedToPortal;
            portal.DeviceRemovedFromPortal -= portal_DeviceRemovedFromPortal;
            CloudSingleton.GetCloudInterface().Portals.Remove(portal);
            treeView1.SelectedNode.Remove();
        }

        private void toolStripMenuItemPortalDeviceGetDataports_Click(object sender, EventArgs e)
        {
            CloudDevice device = SelectedCloudDevice();
            if (device != null)
                AddTaskToTaskQueue(new GUITask(null, 0, null, null, GUITaskType.CLOUD_GETDATAPORTS, device));
        }

        private void toolStripMenuItemPortalDeviceUpdateStatus_Click(object sender, EventArgs e)
        {
            CloudDevice device = SelectedCloudDevice();
            if (device != null)
                AddTaskToTaskQueue(new GUITask(null, 0, null, null, GUITaskType.CLOUD_UPDATEOCCUPANCYSTATUS, device));
        }

        /// <summary>Switches the device's status long polling on or off.</summary>
        private void toolStripMenuItemPortalDeviceAutoupdate_Click(object sender, EventArgs e)
        {
            CloudDevice device = SelectedCloudDevice();
            if (device == null)
                return;
            // One item toggles polling: active polling is ended, otherwise the _status dataport is
            // polled.
            if (device.AutoStatusUpdateIsActive)
                device.EndLongPolling();
            else
                device.BeginLongPolling("_status");
        }

        /// <summary>
        /// Registers the device's parking area with EasyPark and forwards every POD's status to
        /// it from then on (with the device's status long polling).
        /// </summary>
        private void toolStripMenuItemPortalDeviceAutoUpdateToEasyPark_Click(object sender, EventArgs e)
        {
            CloudDevice device = SelectedCloudDevice();
            if (device == null || device.PODs == null)
                return;
            // Authorization is loaded first, and each POD's GPS data is read before the device's
            // centre is taken from them.
            EasyPark.EasyParkHelper.LoadAuthorization();
            foreach (CloudPOD pod in device.PODs)
                pod.GetGPSData();
            GPSData center = device.GetCenter();
            // The area is registered under the device's serial number at the centre, given as
            // (longitude, latitude).
            string rc = EasyPark.EasyParkHelper.RegisterParkingArea(device.SerialNumber, new PointD(center.Longitude, center.Latitude));
            // A null result ends quietly; any code other than "200" is shown and nothing is
            // forwarded.
            if (rc == null)
                return;
            if (rc != "200")
            {
                MessageBox.Show(this, rc, Properties.Resources.String639);
                return;
            }
            foreach (IParkingOccupancyDetector pod in device.PODs)
            {
                // Removing before adding keeps one forwarding subscription per POD when this item
                // is chosen again.
                pod.StatusUpdate -= EasyPark.EasyParkHelper.ForwardStatus;
                pod.StatusUpdate += EasyPark.EasyParkHelper.ForwardStatus;
            }
            // Status polling is started only if it is not already running.
            if (!device.AutoStatusUpdateIsActive)
                device.BeginLongPolling("_status");
        }

        /// <summary>Adds a POD by its MAC and name to the base station.</summary>
        private void toolStripMenuItemPortalDeviceAddDetector_Click(object sender, EventArgs e)
        {
            CloudDevice device = SelectedCloudDevice();
            if (device == null)
                return;
            using (var dlg = new frmUsernamePassword("MAC", Properties.Resources.String118, string.Empty, string.Empty, Properties.Resources.String102, Properties.Resources.String101))
            {
                // The first field is the MAC, and an empty one adds nothing; the second field goes
                // to AddPOD1 with it.
                if (dlg.ShowDialog(this) == DialogResult.OK && dlg.Username.Length > 0)
                    device.AddPOD1(dlg.Username, dlg.Password);
            }
        }

        private void toolStripMenuItemPortalDeviceSortPODs_Click(object sender, EventArgs e)
        {
            TreeNode node = treeView1.SelectedNode;
            var pods = new List<TreeNode>();
            foreach (TreeNode tn in node.Nodes)
                pods.Add(tn);
            // All children are sorted by text, ordinally and ignoring case: "pod10" comes before
            // "POD9" because '1' sorts before '9'.
            pods.Sort((a, b) => string.Compare(a.Text, b.Text, StringComparison.OrdinalIgnoreCase));
            // The nodes are cleared and added back in the new order; the same TreeNode objects and
            // tags are kept.
            node.Nodes.Clear();
            node.Nodes.AddRange(pods.ToArray());
        }

        private void toolStripMenuItemPortalDeviceRename_Click(object sender, EventArgs e)
        {
            CloudDevice device = SelectedCloudDevice();
            string name = device != null ? AskText(Properties.Resources.String552, device.name) : null;
            if (string.IsNullOrEmpty(name))
                return;
            device.Rename(name);
            // After renaming, the node shows the device's new text.
            treeView1.SelectedNode.Text = device.ToString();
        }

        private void toolStripMenuItemPortalDeviceDelete_Click(object sender, EventArgs e)
        {
            CloudDevice device = SelectedCloudDevice();
            // Deleting needs Yes in the confirmation box.
            if (device == null || MessageBox.Show(this, device.ToString(), Properties.Resources.String307, MessageBoxButtons.YesNo) != DialogResult.Yes)
                return;
            // Its DeviceRemovedFromPortal handler removes the node.
            device.Delete();
        }

        private void toolStripMenuItemPortalDeviceProperties_Click(object sender, EventArgs e)
        {
            CloudDevice device = SelectedCloudDevice();
            // Shows the serial number, model, resource ID and activation status, one per line.
            if (device != null)
                ShowText(device.ToString(), string.Format("SN: {0}{4}Model: {1}{4}RID: {2}{4}Status: {3}", device.SerialNumber, device.model, device.ResourceID, device.activationStatus, Environment.NewLine));
        }

        private void ShowOnMap(ICollection<GUIPod> pods, GUIPod centre)
        {
            // Opens or shows the map view through its menu handler, then looks for it among the
            // open forms; without a map form nothing more happens.
            toolStripMenuItemViewMapView_Click(this, EventArgs.Empty);
            var mv = FindForm(typeof(MapView.MapViewFrm)) as MapView.MapViewFrm;
            if (mv == null)
                return;
            // PODs are added and centred only when there are any; centre then moves the map to
            // that one POD.
            if (pods.Count > 0)
                mv.geoMapAddPODsAndCenter(pods);
            if (centre != null)
                mv.geoMapNavigateToPOD(centre);
        }

        private void toolStripMenuItemPortalDeviceViewOnMap_Click(object sender, EventArgs e)
        {
            CloudDevice device = SelectedCloudDevice();
            if (device == null || device.PODs == null)
                return;
            var pods = new List<GUIPod>();
            // Collects only the GUIPod children of the first node keyed by the device, in tree
            // order.
            foreach (TreeNode tn in treeView1.Nodes.Find(device.ResourceID, true)[0].Nodes)
                if (tn.Tag is GUIPod)
                    pods.Add((GUIPod)tn.Tag);
            ShowOnMap(pods, null);
        }

        private void toolStripMenuItemCloudPODViewOnMap_Click(object sender, EventArgs e)
        {
            GUIPod pod = treeView1.SelectedNode.Tag as GUIPod;
            // A single POD is both added to the map and navigated to.
            if (pod != null)
                ShowOnMap(new List<GUIPod> { pod }, pod);
        }

        private void toolStripMenuItemCloudPODCopyRIDToClipboard_Click(object sender, EventArgs e)
        {
            CloudPOD pod = SelectedCloudPOD();
            if (pod != null)
                Clipboard.SetText(pod.ResourceID);
        }

        private void toolStripMenuItemPortalDevicePOD1Rename_Click(object sender, EventArgs e)
        {
            CloudPOD pod = SelectedCloudPOD();
            string name = pod != null ? AskText(Properties.Resources.String552, pod.name) : null;
            if (!string.IsNullOrEmpty(name))
                AddTaskToTaskQueue(new GUITask(null, 0, null, null, GUITaskType.CLOUD_RENAMEPOD1, new object[] { pod, name }));
        }

        private void toolStripMenuItemPortalDevicePOD1Delete_Click(object sender, EventArgs e)
        {
            CloudPOD pod = SelectedCloudPOD();
            if (pod == null)
                return;
            // The POD is deleted through its base station by MAC, and its node goes at once.
            SelectedCloudDevice().DeletePOD1(pod.mac);
            treeView1.SelectedNode.Remove();
        }

        /// <summary>The raw JSON of the selected portal, device or POD, or the cloud's portals.</summary>
        private void toolStripMenuItemCloudObjectRawJson_Click(object sender, EventArgs e)
        {
            IRawJson o = (treeView1.SelectedNode.Tag as IRawJson) ?? SelectedCloudPOD();
            // Portals, devices and PODs that carry their own raw JSON show it, and a POD node
            // falls back to the device's CloudPOD. For an account node, each portal's JSON is
            // parsed and gathered into one array.
            if (o != null)
                ShowText(o.name, o.RawJson);
            else if (treeView1.SelectedNode.Tag is CloudSingleton)
                ShowText(treeView1.SelectedNode.Text, new JArray(((CloudSingleton)treeView1.SelectedNode.Tag).Portals.ConvertAll(p => JToken.Parse(p.RawJson))).ToString());
        }

        private void toolStripMenuItemCloudObjectCopyCIKToClipboard_Click(object sender, EventArgs e)
        {
            CloudDevice device = SelectedCloudDevice();
            if (device != null)
                Clipboard.SetText(device.key);
        }

        private void toolStripMenuItemCloudObjectExportHistory_Click(object sender, EventArgs e)
        {
            CloudDevice device = SelectedCloudDevice();
            if (device != null)
                new frmExportCloudHistory(device, this).Show(this);
        }

        private void toolStripMenuItemCloudObjectViewHistory_Click(object sender, EventArgs e)
        {
            CloudDevice device = SelectedCloudDevice();
            if (device != null)
                new HistoryView.HVMain(device).Show();
        }

        private void toolStripMenuItemCloudObjectViewJobList_Click(object sender, EventArgs e)
        {
            CloudDevice device = SelectedCloudDevice();
            if (device != null)
                ShowText(Properties.Resources.String578, device.GetJobListDetails().ToString());
        }

        /// <summary>Switches the long polling of the device's _info dataport on or off; its messages show as they arrive.</summary>
        private void toolStripMenuItemCloudObjectLongPollInfo_Click(object sender, EventArgs e)
        {
            CloudDevice device = SelectedCloudDevice();
            if (device == null)
                return;
            // An active _info poll is stopped; otherwise a text window opens and polling starts.
            if (device.AutoInfoUpdateIsActive)
            {
                device.EndLongPolling("_info");
                return;
            }
            var f = new frmRawTextOnly();
            f.Text = device.ToString();
            CloudDevice.ReceiveAndDispatchLongPollInfoDelegate show = (s, message) =>
            {
                // Each message is appended on the text window's thread. BeginInvoke throws
                // InvalidOperationException once the window's handle is gone, and the message is
                // then dropped.
                try { f.BeginInvoke((MethodInvoker)(() => f.tbRawJson.AppendText(message + Environment.NewLine))); }
                catch (InvalidOperationException) { }
            };
            // Closing the window ends the poll.
            f.FormClosed += (s, a) => device.EndLongPolling("_info");
            // Shown before polling starts, so the window's handle exists when the first message
            // arrives.
            f.Show(this);
            device.BeginLongPolling("_info", show);
        }

        #endregion
    }        
}
