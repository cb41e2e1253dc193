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

using MideTec.TimeSampling;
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

        private DetSoftLib _ixviRen;

        private PortState _PORTState;
        private GUITask _currentTask = GUITask.taskNone;
        /// <summary>
        /// Pending GUI tasks wait in this queue; _currentTask holds the task being processed now,
        /// and taskNone means nothing is running.
        /// </summary>
        private List<GUITask> _taskQueue = new List<GUITask>();
        private IPEntry _connectToRemoteSite = null;
        private UsernamePasswordDlg _getCloudCredentialsDlg = null;
        /// <summary>
        /// One cloud session is kept per username, so logging in again with the same name can reuse
        /// the existing entry instead of adding a second one.
        /// </summary>
        private Dictionary<string, CloudSingleton> _CloudsByUsername = new Dictionary<string, CloudSingleton>();

        private RemoteSiteBatchManager _remotesiteBatchManager = null;
        private string _commandlinearg = null;

        #endregion

        #region GUI definitions / form level variables

        /// <summary>
        /// Interval of the GUI scan timer in milliseconds, i.e. about ten scans per second.
        /// </summary>
        private const int cStandardGUIScanInterval = 100; // in ms
        private UserLevelManager _userLevelManager;

        public MideTecSettings _dsAppSettings; 
        public LogView.Properties.LogViewSettings _lvSettings;

        public List<Form> _kidforms = new List<Form>();
        /// <summary>
        /// Each COM port has at most one sniffer, one logger and one add-detector dialog, because
        /// dictionary keys are unique per port.
        /// </summary>
        private Dictionary<COMPort, LogView.Logger> _snifferByPort = new Dictionary<COMPort, LogView.Logger>();
        private Dictionary<COMPort, LogView.Logger> _loggerByPort = new Dictionary<COMPort, LogView.Logger>();
        private Dictionary<COMPort, AddDetector> _addDetDlgByPort = new Dictionary<COMPort, AddDetector>();

        /// <summary>
        /// Keeps the previously selected tree node so the selection can be put back after a
        /// temporary change.
        /// </summary>
        private TreeNode _selectedNodeBackup = null;

        private UpdateChecker _detSoftUpdateChecker;

        #endregion

        #region 'main thread level' variables for function / task handling

        private DETSoftFunction _mainViewState;

        private DetSoftTimer _timer;
        private Mutex _mutex;

        private DetSoftTimer _guiTimer;
        private delegate void UpdateCursorDelegate(Cursor cursor);
        /// <summary>
        /// Cursor changes from other threads have to be marshalled to the UI thread through Invoke;
        /// this delegate is the target for that call.
        /// </summary>
        private UpdateCursorDelegate UpdateCursor4Invoke;

        #endregion

        /// <summary>
        /// Non-null only while firmware is being uploaded; it holds the node the upload dialog
        /// belongs to.
        /// </summary>
        private TreeNode _uploadFirmwareNode = null;                // when in 'uploading firmware' mode, this is the node for the 'upolad' - dialog

        private GUIFunctionManager _globalFunctionManager;
        private EventLog _eventLog;

        private FirmwareFileInformation _ffi;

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

        public EventLog EventLogger { get { return _eventLog; } }

        private string _mainThreadCulture;
        private string _assemblyCompany;
        public string AssemblyCompany { get { return _assemblyCompany; } }

        public event LanguageChangedDelegate LanguageHasChanged;
        public event DetectorPreDeleteDelegate DetectorPreDelete;
        public event COMPortPreRemoveDelegate COMPortPreRemove;

        /// <summary>
        /// Handles this form's own LanguageHasChanged event. The UI culture is set on the current
        /// thread before the menu and controls are relocalized, because the resource lookups in
        /// UpdateLanguageMenu and Localize read that thread's culture.
        /// </summary>
        private void FormTree_LanguageHasChanged(object sender, CultureInfo newCulture)
        {
            // A null culture means no language was chosen, so the current language and texts are
            // left as they are.
            if (newCulture != null)
            {
                Thread.CurrentThread.CurrentUICulture = newCulture;
                UpdateLanguageMenu();
                Localize();
            }
        }


        /// <summary>
        /// The caption combines a localized label with the culture's native name, e.g. a German
        /// culture shows "Deutsch", so the entry stays readable in any language.
        /// </summary>
        private void UpdateLanguageMenu()
        {
            this.toolStripMenuItemViewLanguage.Text = Resources.String198 + ": " + Thread.CurrentThread.CurrentUICulture.NativeName;
        }

        private void menuTreeViewLanguageChange_Click(object sender, EventArgs e)
        {
            GUIFunctionManager.Functions res;
            // Only one caller may hold the display-settings function at a time; when it is already
            // in use, the refusal reason in res is shown instead of opening a second dialog.
            if(_globalFunctionManager.checkAndUse( GUIFunctionManager.Functions.GUIFunc_DisplaySettings, out res) )
            {
                // The dialog works on a synchronized wrapper of the shared settings object, since
                // the settings may also be read from other threads such as the timers.
                MideTecSettings mySettings = (MideTecSettings)MideTecSettings.Synchronized(_dsAppSettings);
                // The old culture is copied to a string before the dialog runs, because the dialog
                // edits these same settings and a direct comparison afterwards would see only the
                // new value. String.Format turns a null culture into an empty string, so a
                // null-to-set change is still detected.
                string oldAppCulture = String.Format("{0}", mySettings.Culture);
                SettingsDialog display = new SettingsDialog( mySettings );
                display.Location = WindowPosAndSize.GetLocation(this, display);
                // Index 4 is a position in the dialog's tab order, so adding, removing or
                // reordering tabs changes which page opens here.
                display.tabControl.SelectTab(4); // tabpage labelled "Managers and Settings"
                if (display.ShowDialog() == DialogResult.OK)
                {
                    // Reload discards the in-memory settings and rereads the stored ones, so the
                    // culture compared below is the one the dialog saved, not any unsaved edit.
                    _dsAppSettings.Reload();
                    
                    // Listeners are told only when the culture string actually changed; pressing
                    // OK without a language change raises no event. The null check avoids calling
                    // an event with no subscribers.
                    if (oldAppCulture != mySettings.Culture && LanguageHasChanged != null)
                    {
                        // A null culture is passed through as null rather than built into a
                        // CultureInfo; the handler in this form ignores null, leaving the current
                        // language in place. A non-empty name that is not a known culture makes
                        // the CultureInfo constructor throw here.
                        LanguageHasChanged(this, mySettings.Culture != null ? new CultureInfo(mySettings.Culture) : null);
                    }
                }
                // The display-settings function is released on both the OK and the cancel paths,
                // so another caller can take it after the dialog closes. It is reached only if the
                // dialog code above does not throw.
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
                cultureFromSettings = SettingsDialog.GetCulture((MideTecSettings)MideTecSettings.Synchronized(_dsAppSettings));
                // No culture in the settings falls back to US English.
                if (cultureFromSettings == null)
                {
                    cultureFromSettings = new CultureInfo("en-US");
                }
                // The thread culture is set here, and the handler sets it again; the second
                // assignment has no further effect but keeps the handler usable on its own.
                Thread.CurrentThread.CurrentUICulture = cultureFromSettings;
            }
            catch (ArgumentException)
            {
                cultureFromSettings = new CultureInfo("en-US");
            }
            // Without subscribers no window is relocalized; only the thread culture set above
            // takes effect, and only when no exception was caught.
            if (LanguageHasChanged != null)
            {
                LanguageHasChanged(this, cultureFromSettings);
            }
        }

        #endregion
    }        
}
