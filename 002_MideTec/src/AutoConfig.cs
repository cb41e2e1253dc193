/*
 * Runs the automatic commissioning dialog for the overhead detectors on one COMPort. It lists the
 * answering detectors, completes their ini files and reads their current settings, then drives a
 * timer-paced state machine that writes roles, ultrasonic frequency, application bytes and IR
 * masks, logging its progress to the text box and a log file. A SelbeFenTimer calls timerCB, which
 * invokes AutoConfigCallback with _TXstate; the step function chosen by AssignUniqueParamIDs
 * clears _TXstate, sends one command to the detector at _currentDetIndex and names the next state.
 * The timer is re-armed by the step itself or by the detector event handlers here, and ResetTimer
 * ignores calls while _TXstate is TX_None, so the next state must be set before re-arming. Answers
 * collect in per-detector dictionaries where 0 (0xff for sync alarms) means no answer yet, and
 * polling steps repeat until no such placeholder remains.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Windows.Forms;
using System.IO;
using System.Drawing.Drawing2D;
using IxviRen;
using LorbeTec;
using System.Globalization;
using System.Threading;
using MideTec.Properties;


namespace MideTec
{
    public partial class AutoConfig : Form
    {
        /// <summary>
        /// Detector given operation mode 0 in the role steps while the others get 1; it also
        /// decides whose application byte and trigger speed are shown on the form. AddDetectors
        /// sets it to the lowest detector ID, and checkedListBoxAutoConfigDetectors_ItemCheck
        /// replaces it with whichever item gets checked.
        /// </summary>
        private Detector _master;
        #region Private member variables
        /// <summary>
        /// Source of the detector list, the IniFileManager and the current task; the form reads it
        /// and hands it back inside AutoConfigResult.
        /// </summary>
        private COMPort _port;
        /// <summary>
        /// Delay passed to ResetTimer after most writes and inquiries, against 250 for quick steps;
        /// the sync waits use ResetTimer(1000) for each counted tick.
        /// </summary>
        private int TXTimerIntervalProcess { get { return 2000; } }
        private int TXTimerShort { get { return 250; } }
        /// <summary>
        /// Number of 1000 ticks counted by _syncCheckWaitCount before the slave sync flags are
        /// polled; with 25 the progress bar moves 4 percent per tick.
        /// </summary>
        private int SecondsDelayForSyncCheck { get { return 25; } }
        /// <summary>
        /// Same count for the final check of all sync flags after the application bytes are
        /// written.
        /// </summary>
        private int SecondsDelayForFinalSyncCheck { get { return 25; } }
        /// <summary>
        /// Path used by OpenLogFile; defaults to a fresh name from CreateLogFilename in the
        /// Personal folder and can be changed by buttonSelectPath_Click only before a run starts.
        /// </summary>
        private string _logFilename;
        /// <summary>
        /// Largest background distance found by the two older step functions; it is the only input
        /// of their common frequency formula, so it is reset to 0 before each read.
        /// </summary>
        private uint _largestBkgDist;
        /// <summary>
        /// Common target frequency chosen by AutoConfigCBRev42ff: seeded with 100, lowered to the
        /// smallest target read back, capped at 16 when tunnel mode is on, and replaced when a
        /// detector's restricted lower limit wins.
        /// </summary>
        private int _lowestUSFrequency;
        /// <summary>
        /// Time the readiness wait started; the wait gives up after one minute in the older step
        /// functions and after 90 seconds in AutoConfigCBRev42ff.
        /// </summary>
        private DateTime _before;
        /// <summary>
        /// Set once Cancel has been confirmed, so OnClosing does not ask the same question again
        /// while the run is still marked in progress.
        /// </summary>
        private bool _exitConfirmed;
        /// <summary>
        /// Only consulted in the Start handler, where it lets a list with mixed firmware continue
        /// unless its lowest version and revision are both old.
        /// </summary>
        private bool _allowDifferentFWOnSegment;       
        /// <summary>
        /// Null until OpenLogFile succeeds; OutputLogCB mirrors each log line into it while it is
        /// non-null.
        /// </summary>
        private StreamWriter _logStream;
        /// <summary>
        /// Counts 1000 ticks in TX_ReadSlaveSync and TX_ReadAllSyncFinalTest; reset to 0 in the
        /// all-master step and again before the final check.
        /// </summary>
        private int _syncCheckWaitCount;
        /// <summary>
        /// UI culture of the thread that built the form, captured in Localize; timerCB copies it
        /// onto the timer thread so resource strings logged from there use the same language.
        /// </summary>
        private string _mainThreadCulture;

        #region AutoConfig State Machine


        /// <summary>
        /// Step names shared by the three step functions; each handles its own subset and its
        /// default branch ignores the rest, while TX_None stops the chain because ResetTimer does
        /// nothing in that state.
        /// </summary>
        enum AutoConfigTXState { TX_None, TX_Invoke, TX_FirstState, TX_CloseInvoke, TX_ResetOpDat, TX_ResetNoInitVars, TX_SetMasterSlaveConfiguration, TX_SetAllMaster, TX_SetStartingUSFrequency, TX_ResetUSBackground, TX_ResetUSFlashBackground, TX_LaunchUSBackgroundMeasurement, TX_WaitForUSBkgMeasurementComplete, TX_ReadUSBkgDistances, TX_ReadUSFrequencyTarget, TX_ReadUSFrequencyActual, TX_SetMaxDistance, TX_SetCommonFrequency, TX_ReadSlaveSync, TX_ReadAllSyncFinalTest, TX_SetAppData, TX_SetvFactor, TX_SetBlanking, TX_ReadBlanking, TX_ReadIniFile, TX_Verify, TX_WriteIRMask, TX_Complete, TX_ResetDetector, TX_GetvFactor, TX_GetAppData };
        /// <summary>
        /// Position in checkedListBoxAutoConfigDetectors.Items of the detector the next step
        /// addresses. Steps read it with a post-increment and compare it with Items.Count to decide
        /// whether to repeat the state or move on and reset it to 0; polling states wrap it back to
        /// 0 instead.
        /// </summary>
        private int _currentDetIndex;
        /// <summary>
        /// Next step for timerCB. Each step function clears it on entry, so events arriving during
        /// a step cannot re-arm the timer with the old state, and sets it again before it or an
        /// event calls ResetTimer.
        /// </summary>
        private AutoConfigTXState _TXstate;
        /// <summary>
        /// Run lifecycle: AC_NotStarted until Start passes its checks, AC_InProgress during the
        /// run, then one of the ending values, after which the start button closes the form.
        /// </summary>
        public  enum AutoConfigState {AC_NotStarted, AC_InProgress, AC_Completed_Success, AC_Completed_Failed, AC_AbortedByUser };
        /// <summary>
        /// Read by both buttons and by OnClosing to decide whether to start, close, open the log or
        /// ask for confirmation.
        /// </summary>
        private AutoConfigState _ACState;
        /// <summary>
        /// Limit for background distance inquiries per detector in AutoConfigCBRev42ff; the counter
        /// is checked before it is increased, so a detector is asked 11 times (counts 0 to 10)
        /// before the run ends as failed.
        /// </summary>
        private const int cMaxRetries = 10;
        #endregion


        #region Delegates
        private delegate void UpdateCursorDelegate(Cursor cursor);
        /// <summary>
        /// Marshals cursor changes from timer or event threads onto the UI thread.
        /// </summary>
        private UpdateCursorDelegate UpdateCursor4Invoke;
        private delegate void UpdateProgressBarDelegate(int value);
        /// <summary>
        /// Marshals progress bar values onto the UI thread; -1 hides the bar.
        /// </summary>
        private UpdateProgressBarDelegate UpdateProgress4Invoke;
        private delegate void ApplicationByteUpdateDelegate(byte appByte);
        private delegate void vCorrectionByteUpdateDelegate(byte vFactor);
        private delegate void sampleAutoConfigDelegate(AutoConfigTXState t);
        /// <summary>
        /// Step function picked by AssignUniqueParamIDs from the first listed detector's firmware;
        /// timerCB invokes it with _TXstate, and the Start handler calls it once directly for the
        /// first step.
        /// </summary>
        private sampleAutoConfigDelegate AutoConfigCallback;
        #endregion

        #region Unique IDs of Autoconfig Params
        /// <summary>
        /// Parameter IDs that differ between firmware generations. AssignUniqueParamIDs fills them,
        /// the step functions write and query through them, and d_ParamValueUpdate compares
        /// incoming IDs against them; a field not assigned for the firmware keeps 0.
        /// </summary>
        private ushort _uniqueIDUSOperationMode;
        private ushort _uniqueIDUSOperationFlag;
        private ushort _uniqueIDUSStateManager;
        private ushort _uniqueIDUSBackgroundValue;
        private ushort _uniqueIDApplikationByte;
        private ushort _uniqueIDvFaktor;
        private ushort _uniqudIDIRChannelMask;
        private ushort _uniqueIDUSFrequencyTarget;
        private ushort _uniqueIDSyncFlag;
        #endregion
        /// <summary>
        /// Set while TX_GetAppData reads the detectors, so radio buttons changed by the answers do
        /// not raise the class-count messages in radioButtonLaneInfoOn_CheckedChanged and
        /// rbTLSLengthOn_CheckedChanged.
        /// </summary>
        private bool _suppressLengthRadioButtonHandler;
        private bool _suppressSyncTimerRadioButtonHandler;
        /// <summary>
        /// Keeps rbAnyRadioButtonChanged from writing programmatic radio button changes back into
        /// _appBitList and _irChannelMask.
        /// </summary>
        private bool _suppressRadioButtonUpdate;
        /// <summary>
        /// Tells OutputLogCB whether the previous text ended its line, so a timestamp is added only
        /// at the start of a line.
        /// </summary>
        private bool _previousNewline; 

        /// <summary>
        /// Form height minus log box height, measured in Load; AutoConfig_SizeChanged keeps this
        /// difference so the log box grows with the form.
        /// </summary>
        private int _heightOffset;
        /// <summary>
        /// Distance from the form's bottom edge to the button row, kept constant on resize.
        /// </summary>
        private int _YPostOffsetButtons;

        #region Dictionaries for each Commission Parameter, one entry per detector       
        /// <summary>
        /// One entry per listed detector, filled from detector answers; the polling steps add a 0
        /// entry for a detector and treat 0 as no answer yet.
        /// </summary>
        private Dictionary<Detector, uint> _bkgDist;
        /// <summary>
        /// Readiness per detector during the background measurement wait; d_ParamValueUpdate sets
        /// true when the state manager parameter reports 3.
        /// </summary>
        private Dictionary<Detector, bool> _detReady;
        private Dictionary<Detector, uint> _usFreq;
        private Dictionary<Detector, uint> _blankingDist;
        /// <summary>
        /// Inquiry count per detector for the background distance read, compared with cMaxRetries.
        /// </summary>
        private Dictionary<Detector, uint> _retryCounter;
        /// <summary>
        /// Target and actual frequency per detector, converted from the reported period as
        /// round(500000 / period).
        /// </summary>
        private Dictionary<Detector, int> _usFrequencyTarget;
        private Dictionary<Detector, int> _usFrequencyActual;
        /// <summary>
        /// Application byte read from each detector and later edited from the radio buttons; its
        /// bits 0x01, 0x10 and 0x80 are carried into the byte AutoConfigCBRev42ff writes.
        /// </summary>
        private Dictionary<Detector, byte> _appBitList;
        /// <summary>
        /// notSet when the application byte write is sent, setTrue when it succeeds or its failure
        /// is ignored; TX_SetAppData waits until no notSet remains.
        /// </summary>
        private Dictionary<Detector, TriState> _appBitWrittenSuccess;
        /// <summary>
        /// Sync flag per detector; 0xff marks a detector asked but not yet answered, 0 means in
        /// sync and any other value is reported as an alarm.
        /// </summary>
        private Dictionary<Detector, byte> _syncAlarm;
        /// <summary>
        /// IR channel mask per detector in which a set bit corresponds to an unchecked checkbox;
        /// read in TX_GetAppData, edited through the checkboxes and written in TX_WriteIRMask.
        /// </summary>
        private Dictionary<Detector, byte> _irChannelMask;
        #endregion
        /// <summary>
        /// Detectors whose ini file exists but is not full; entries are removed as IniFileManager
        /// completes them.
        /// </summary>
        private List<Detector> _listOfDetectorsThatNeedInifile;
        /// <summary>
        /// Detectors with a restriction on parameter 173, collected by
        /// GetUSFrequencyFromRestriction and named in the log.
        /// </summary>
        private List<Detector> _listOfDetectorsWithUSRestriction;
        
        /// <summary>
        /// Write outcome of the application byte; notSet is the waiting value.
        /// </summary>
        private enum TriState { notSet = -1, setFalse = 0, setTrue = 1 };
        /// <summary>
        /// Largest and smallest NumClasses among listed detectors; they start at 0 and 8 and are
        /// narrowed in AddDetectors, and only _minNumClasses == 2 is tested, to show notes about
        /// the length and lane options.
        /// </summary>
        private int _maxNumClasses;
        private int _minNumClasses;

        /// <summary>
        /// Exposes the port the form was built with.
        /// </summary>
        public COMPort Port { 
            get 
            { 
                return _port;
            }
        }
        /// <summary>
        /// Created in Load with timerCB as callback and disposed in OnClosing; ResetTimer swallows
        /// the ObjectDisposedException of calls made after that.
        /// </summary>
        private SelbeFenTimer timer;
        #endregion

        #region Delegate Methods
        /// <summary>
        /// Delegate types used with Invoke to run UI updates on the form's thread when called from
        /// timer or detector event threads.
        /// </summary>
        private delegate void UpdateButtonsDelegate(bool success, string msg);
        private delegate void OutputLogDelegate(string text, bool newline);
        private delegate void RadioButtonUpdateDelegate(byte value);
        private delegate void SetupProgressBarDelegate();
        private delegate void ShowIRMaskControlsDelegate(bool show);
        private delegate void SetIRMaskCheckboxesDelegate(byte mask);
        private delegate void SetControlTextDelegate(Control c, string text);
        private delegate void SetControlTagDelegate(Control c, object o);

        #endregion

        /// <summary>
        /// Writes the v correction value into its text box; it touches the control directly, so it
        /// must run on the UI thread.
        /// </summary>
        private void vCorrectiveFactorUpdateCB(byte value)
        {
            textBoxAutoConfigVCorrection.Text = value.ToString();
        }

        /// <summary>
        /// Raised with the port, the listed detectors and a success flag when the start button is
        /// pressed after the state left AC_NotStarted, and with false when a running configuration
        /// is cancelled.
        /// </summary>
        public delegate void AutoConfigCompletedDelegate(object sender, AutoConfigResult acr);
        public event AutoConfigCompletedDelegate AutoConfigCompleted;

        /// <summary>
        /// Failure flag of AutoConfigCBRev42ff, reset to true in the all-master step; once false
        /// the later steps branch to TX_Complete, which reports failure and clears the commissioned
        /// bits.
        /// </summary>
        private bool _success = true;
        /// <summary>
        /// Remembers the last value sent so d_WriteParamFailed can include it in its error message.
        /// </summary>
        private lastWritten _lastWritten = new lastWritten();
        /// <summary>
        /// Only value is read from outside; the detector and parameter IDs are kept alongside it.
        /// </summary>
        private class lastWritten
        {
            private long detID;
            private long uniqueID;
            public long value;

            public lastWritten()
            {
                detID = 0;
                uniqueID = 0;
                value = 0;
            }

            /// <summary>
            /// Widens the int IDs and value into the long fields.
            /// </summary>
            public void set(int id, int parID, long val)
            {
                detID = id;
                uniqueID = parID;
                value = val;

            }
        }

        #region Constructors
        /// <summary>
        /// Collections are built here, but the timer, detector list, parameter IDs and ini check
        /// wait for AutoConfig_Load; Localize runs after InitializeComponent because it positions
        /// labels relative to designer panels.
        /// </summary>
        public AutoConfig(Detector det, COMPort p)
        {
            InitializeComponent();
            Localize();
            _suppressRadioButtonUpdate = false;
            _previousNewline = true;
            this._master = det;
            this._port = p;
            _logFilename = null;
            _largestBkgDist = 0;
            _lowestUSFrequency = 0;
            _syncCheckWaitCount = 0;
            _allowDifferentFWOnSegment = false;
            _maxNumClasses = 0;
            _minNumClasses = 8;
            _bkgDist = new Dictionary<Detector, uint>();
            _detReady = new Dictionary<Detector, bool>();
            _usFreq = new Dictionary<Detector, uint>();
            _blankingDist = new Dictionary<Detector, uint>();
            _retryCounter = new Dictionary<Detector, uint>();
            _usFrequencyTarget = new Dictionary<Detector, int>();
            _usFrequencyActual = new Dictionary<Detector, int>();
            _appBitList = new Dictionary<Detector, byte>();
            _appBitWrittenSuccess = new Dictionary<Detector, TriState>();
            _syncAlarm = new Dictionary<Detector, byte>();
            _irChannelMask = new Dictionary<Detector, byte>();
            _listOfDetectorsThatNeedInifile = new List<Detector>();
            _listOfDetectorsWithUSRestriction = new List<Detector>();


        }

        /// <summary>
        /// Same as the two-argument constructor, plus the permission used by the Start handler's
        /// firmware check.
        /// </summary>
        public AutoConfig(Detector det, COMPort p, bool AllowDifferentFirmwareOnSegment) : this(det, p)
        {
            _allowDifferentFWOnSegment = AllowDifferentFirmwareOnSegment;
        }
        #endregion

        /// <summary>
        /// Load order matters: AddDetectors fills the list and subscribes the detectors, item 0
        /// then picks the parameter IDs and step function, and only afterwards
        /// EnsureIniFileAvailability arms the timer that calls AutoConfigCallback.
        /// </summary>
        private void AutoConfig_Load(object sender, EventArgs e)
        {
            _exitConfirmed = false;
            // The resource text holds two captions joined by '$'; the part before goes to the km/h
            // button and the part after to the mph button, so "A$B" yields "A" and "B".
            radioButtonAutoconfigKph.Text = Resources.String56.Substring(0, Resources.String56.IndexOf('$'));
            radioButtonMph.Text = Resources.String56.Substring(Resources.String56.IndexOf('$') + 1);
            // Same split for the shared off and on captions of each on/off pair.
            string tmpOff = Resources.String55.Substring(0, Resources.String55.IndexOf('$'));
            string tmpOn = Resources.String55.Substring(Resources.String55.IndexOf('$') + 1);
            rbWWDAutoResetOff.Text = tmpOff;
            rbWWDAutoResetOn.Text = tmpOn;
            rbTLSCode9Off.Text = tmpOff;
            rbTLSCode9On.Text = tmpOn;
            rbTLSLengthOff.Text = tmpOff;
            rbTLSLengthOn.Text = tmpOn;
            rbLaneInfoOff.Text = tmpOff;
            rbLaneInfoOn.Text = tmpOn;
            rbTunnelOn.Text = tmpOn;
            rbTunnelOff.Text = tmpOff;
            // Tunnel mode is not read from the detectors and starts off at each opening.
            rbTunnelOn.Checked = false;
            rbTunnelOff.Checked = true;
            this.Icon = Properties.Resources.tbicon;
            this.buttonAutoConfigStart.Text = Properties.Resources.String42;

            // Cached delegates for marshaling cursor and progress updates.
            UpdateCursor4Invoke = new UpdateCursorDelegate(UpdateCursorCB);
            UpdateProgress4Invoke = new UpdateProgressBarDelegate(UpdateProgressBarCB);
            // The timer must exist before EnsureIniFileAvailability calls ResetTimer.
            timer = new SelbeFenTimer(timerCB);
            AddDetectors();
           
            #region Select original instrument and hide radio button if unique instrument selected
            try
            {
                // Item 0 starts checked; on an empty list SetItemChecked throws
                // ArgumentOutOfRangeException, caught below, and no parameter IDs are assigned.
                checkedListBoxAutoConfigDetectors.SetItemChecked(0, true);
                Detector det = checkedListBoxAutoConfigDetectors.Items[0] as Detector;
                if (det != null)
                {
                    // Customer ID 15 hides the application byte options; 30 and 31 shrink the list
                    // and show the trigger speed group, each with its own title.
                    if (det.BHCustomerID == 15)
                    {
                        rbWWDAutoResetOff.Visible = false;
                        rbWWDAutoResetOn.Visible = false;
                        rbTLSCode9Off.Visible = false;
                        rbTLSCode9On.Visible = false;
                        rbTLSLengthOff.Visible = false;
                        rbTLSLengthOn.Visible = false;
                        rbLaneInfoOff.Visible = false;
                        rbLaneInfoOn.Visible = false;
                        label6.Visible = false;
                        label7.Visible = false;
                        label9.Visible = false;
                        label10.Visible = false;
                    }
                    else
                      if (det.BHCustomerID == 30)
                      {
                          checkedListBoxAutoConfigDetectors.Size = new Size(152, 109);
                          gbTooFastForCurve.Visible = true;
                          gbTooFastForCurve.Text = Resources.String537;
                          label11.Visible = true;
                          label12.Visible = true;
                          tbTriggerVMax.Visible = true;
                      }
                      else
                          if (det.BHCustomerID == 31)
                          {
                              checkedListBoxAutoConfigDetectors.Size = new Size(152, 109);
                              gbTooFastForCurve.Visible = true;
                              gbTooFastForCurve.Text = Resources.String538;
                              label11.Visible = true;
                              label12.Visible = true;
                              tbTriggerVMax.Visible = true;
                          }
                    // Only item 0 is passed, so its firmware decides the IDs and the step function
                    // for the whole list.
                    AssignUniqueParamIDs(det);            
    
                }
            }
            catch (IndexOutOfRangeException)
            {
                // Reached when the detector list is empty.
                MessageBox.Show(Resources.String147, Resources.String100, MessageBoxButtons.OK);
            }
            catch (ArgumentOutOfRangeException)
            {
                MessageBox.Show(Resources.String147, Resources.String100, MessageBoxButtons.OK);
            }
            #endregion
            // Default log path in the user's Personal folder with the first unused name of the
            // day.
            _logFilename = CreateLogFilename(Environment.GetFolderPath(Environment.SpecialFolder.Personal));
            this.textBoxCommissionLogPath.Text = _logFilename;
            // Measured after layout so AutoConfig_SizeChanged can keep the log box and buttons
            // anchored to the bottom.
            _heightOffset = this.Height - textBoxAutoConfigEventLog.Height;
            _YPostOffsetButtons = this.Height - buttonAutoConfigStart.Location.Y;
            // May remove detectors without an ini file and starts the pre-start chain of ini file
            // loading and application byte reading.
            EnsureIniFileAvailability();
        }

        /// <summary>
        /// Sets captions from the resources and right-aligns each label 7 pixels left of its panel:
        /// a panel at x 200 with a label 80 wide puts the label at 113.
        /// </summary>
        private void Localize()
        {
            int pad = 7;
            // The assignment inside the condition also stores the culture name for timerCB; only
            // de-DE switches the help file.
            if (( _mainThreadCulture = System.Threading.Thread.CurrentThread.CurrentUICulture.Name) == "de-DE")
            {
                helpProvider1.HelpNamespace = "Help\\DetSoftHP_de-DE.chm";
            }
            groupBox1.Text = Resources.String66;
            label1.Text = Resources.String50;
            label2.Text = Resources.String58;
            label3.Text = Resources.String60;
            label4.Text = Resources.String54 ;
            label4.Location = new Point(panel1.Location.X - label4.Size.Width - pad, label4.Location.Y);
            label10.Text = Resources.String51; 
            label10.Location = new Point(panel2.Location.X - label10.Size.Width - pad, label10.Location.Y);          
            label6.Text = Resources.String52;
            label6.Location = new Point(panel3.Location.X - label6.Size.Width - pad, label6.Location.Y);
            label7.Text = Resources.String53;
            label7.Location = new Point(panel4.Location.X - label7.Size.Width - pad, label7.Location.Y);
            label8.Text = Resources.String57;
            // label1 gets a caption but stays hidden.
            label1.Visible = false;
            label9.Text = Resources.String65;
            label9.Location = new Point(panel5.Location.X - label9.Size.Width - pad, label9.Location.Y);

            label5.Text = Resources.String468;
            label5.Location = new Point(panel5.Location.X - label5.Size.Width - pad, label5.Location.Y);

            // Too fast for curvature part :
            label11.Text = Resources.String535;
            label12.Text = Resources.String536;
            // Default title; Load overwrites it for customers 30 and 31.
            gbTooFastForCurve.Text = Resources.String537;
        }

        /// <summary>
        /// Sorts detectors into those whose ini file must still be completed and those without one,
        /// then sets the first state: TX_ReadIniFile when loading is needed, TX_GetAppData
        /// otherwise, or AC_Completed_Failed when no detector remains.
        /// </summary>
        private void EnsureIniFileAvailability()
        {
            if (_listOfDetectorsThatNeedInifile != null)
            {
                // Cleared so a repeated call does not keep stale entries.
                _listOfDetectorsThatNeedInifile.Clear();
            }
            else
            {
                _listOfDetectorsThatNeedInifile = new List<Detector>();
            }
            // Iterates a copy from GetDetectorList, so removing items from the list box inside the
            // loop does not disturb the enumeration.
            foreach (Detector det in GetDetectorList())
            {
                if (det.IniFile != null)
                {
                    IniFile.Status status = det.IniFile.IniFileStatus;
                    // Anything short of IsFull is loaded before the run can start.
                    if (det.IniFile.IniFileStatus != IniFile.Status.IsFull)
                    {
                        _listOfDetectorsThatNeedInifile.Add(det); 
                    }
                }
                else
                {
                    // We don't have this ini file and we don't have the firmware to download it.
                    // Remove it from the list - we cannot configure it.
                    checkedListBoxAutoConfigDetectors.Items.Remove(det);
                }
            }
            if (checkedListBoxAutoConfigDetectors.Items.Count > 0)
            {
                if (_listOfDetectorsThatNeedInifile.Count > 0)
                {
                    _currentDetIndex = 0;                       // start with first detector
                    _TXstate = AutoConfigTXState.TX_ReadIniFile;
                    // These handlers stay attached until IniFileManager_ProcessComplete finds each
                    // file full or OnClosing removes them.
                    _port.IniFileManager.ProgressUpdate += new IniFileManager.ProgressUpdateDelegate(IniFileManager_ProgressUpdate);
                    _port.IniFileManager.ProcessComplete += new IniFileManager.ProcessCompleteDelegate(IniFileManager_ProcessComplete);
                    // Arms the first TX_ReadIniFile step, which starts the load.
                    ResetTimer(TXTimerShort);
                    // we will reset the cursor and this will update the progress bar
                    SetupProgressBar();
                }
                else
                {
                    // No loading needed: hide the progress bar and go straight to reading
                    // application bytes.
                    this.Cursor = Cursors.Default;
                    UpdateProgressBar(-1);
                    _currentDetIndex = 0;                       // start with first detector
                    _TXstate = AutoConfigTXState.TX_GetAppData; // and getting Application Byte
                    ResetTimer(TXTimerShort);
                }
            }
            else
            {
                // With no detector left the state is already final, so the start button will only
                // close the form.
                _ACState = AutoConfigState.AC_Completed_Failed;
            }
        }

        void IniFileManager_ProcessComplete(object sender, TaskType task)
        {
            // Index-based loop because entries are removed while scanning; i advances only when
            // nothing was removed at i.
            int i = 0;
            while (i < _listOfDetectorsThatNeedInifile.Count)
            {
                if (_listOfDetectorsThatNeedInifile[i].IniFile.IniFileStatus == IniFile.Status.IsFull)
                {
                    _listOfDetectorsThatNeedInifile.RemoveAt(i);
                }
                else
                {
                    i++;
                }
            }
            if (_listOfDetectorsThatNeedInifile.Count == 0)
            {
                // Removing a new delegate instance works because delegates compare equal by target
                // and method.
                _port.IniFileManager.ProgressUpdate -= new IniFileManager.ProgressUpdateDelegate(IniFileManager_ProgressUpdate);
                _port.IniFileManager.ProcessComplete -= new IniFileManager.ProcessCompleteDelegate(IniFileManager_ProcessComplete);
                UpdateCursor(Cursors.Default);
                UpdateProgressBar(-1);
                _currentDetIndex = 0;                       // start with first detector
                _TXstate = AutoConfigTXState.TX_GetAppData; // and getting Application Byte
                Output(Resources.String269, true);
            }
            else
            {
                // Another file is still missing: back to TX_ReadIniFile, which loads the first
                // remaining entry.
                _TXstate = AutoConfigTXState.TX_ReadIniFile;
                UpdateProgressBar(0);
            }
            // Re-arms the timer in both branches.
            ResetTimer(TXTimerShort);
        }

        /// <summary>
        /// Forwards ini file load progress to the bar.
        /// </summary>
        void IniFileManager_ProgressUpdate(object sender, int percentage, int remainder)
        {
            UpdateProgressBar(percentage);
        }

        /// <summary>
        /// The box has only an OK button, and OK matches none of the branches in
        /// HandleParamWriteFailedDialogResponse, so no state change follows from here.
        /// </summary>
        private void ShowInfo(string p)
        {
            DialogResult result = MessageBox.Show(p);
            HandleParamWriteFailedDialogResponse(result);
            
        }

        /// <summary>
        /// Marshals onto the UI thread when called from a timer or event thread.
        /// </summary>
        private void UpdateCursor(Cursor cursor)
        {
            if (this.InvokeRequired)
            {
                UpdateCursorDelegate d = new UpdateCursorDelegate(UpdateCursorCB);
                this.Invoke(d, new object[] { cursor });
            }
            else
            {
                UpdateCursorCB(cursor);
            }
        }

        private void UpdateCursorCB(Cursor cursor)
        {
        
            this.Cursor = cursor;
        }

        /// <summary>
        /// Stores a detector's reported parameter in the matching dictionary; the polling steps
        /// pick these values up on their next tick. Periods become frequencies as round(500000 /
        /// period): 31250 gives 16 and 16667 gives 30.
        /// </summary>
        private void d_ParamValueUpdate(object sender, DetParamValue dpv)
        {
            Detector det = sender as Detector;
            double freq= 0.0;
            int period = 0;
            if (dpv.detParam.paramID == _uniqueIDUSStateManager)
            {
                // Status 3 marks the background measurement of this detector as done.
                byte status = (byte)dpv.RawValue;
                if (status == 3)
                {
                    _detReady[det] = true;
                    Output(String.Format(Resources.String81, det.ToString()), true);
                }
            }
            else  if (dpv.detParam.paramID == _uniqueIDUSBackgroundValue)
            {
                // The dictionary indexer adds the key when it is missing.
                _bkgDist[det] = Convert.ToUInt32(dpv.RawValue); 
            }
            else if (dpv.detParam.paramID == 172)
            {
                // Parameter 172 arrives as a period and is stored as the target frequency.
                period = Convert.ToInt32(dpv.RawValue);
                freq = Math.Round(500000.0f / period, 0);
                _usFrequencyTarget[det] = Convert.ToInt32(freq);
            }
            else if (dpv.detParam.paramID == 174)
            {
                // Same conversion for parameter 174 into the actual frequency.
                period = Convert.ToInt32(dpv.RawValue);
                freq = Math.Round(500000.0f / period, 0);
                _usFrequencyActual[det] = Convert.ToInt32(freq);
            }
            else if (dpv.detParam.paramID == 190)
            {
                // Parameter 190 fills the blanking distances polled by TX_ReadBlanking.
                _blankingDist[det] = Convert.ToUInt32(dpv.RawValue); 
            }
            else if (dpv.detParam.paramID == 248)
            {
                // Parameter 248 equals _uniqueIDSyncFlag in the newer firmware branch; any answer
                // replaces the 0xff placeholder.
                _syncAlarm[det] = Convert.ToByte(dpv.RawValue);
            }
            else if (dpv.detParam.paramID == _uniqudIDIRChannelMask)
            {
                if (_irChannelMask.ContainsKey(det))
                {
                    _irChannelMask[det] = Convert.ToByte(dpv.RawValue); 
                }
                else
                {
                    _irChannelMask.Add(det, Convert.ToByte(dpv.RawValue)); 
                }                
            }
                    
            else
                if (dpv.detParam.paramID == _uniqueIDApplikationByte)
                {
                    // Each answer updates _appBitList, but only the master's byte is shown on the
                    // form, and not while TX_SetAppData is writing.
                    byte val = (byte)dpv.RawValue;
                    _appBitList[det] = val;
                    if (det == _master && _TXstate != AutoConfigTXState.TX_SetAppData)
                    {
                        this.UpdateCursor(Cursors.Default);
                        RadioButtonUpdate(val);
                    }
                }
                else
                    if (dpv.detParam.paramID == 111)
                    {
                        // Parameter 111 holds the trigger speed in km/h; the box shows it in the
                        // selected unit (100 appears as 62 in mph) and the Tag keeps the km/h
                        // value.
                        byte val = (byte)dpv.RawValue;
                        float valMph = val * 0.6213712f;
                        if (det == _master && _TXstate != AutoConfigTXState.TX_SetAppData && tbTriggerVMax.Visible)
                        {
                            SetControlText(tbTriggerVMax, String.Format("{0:F0}", (radioButtonAutoconfigKph.Checked) ? val : valMph));
                            SetControlTag(tbTriggerVMax, val);
                        }
                    }
                    else
                        if (dpv.detParam.paramID == _uniqueIDvFaktor)
                        {
                            // Stores the v factor on the detector and shows it.
                            det.vFactor = (byte)dpv.RawValue;
                            SetControlText(textBoxAutoConfigVCorrection, det.vFactor.ToString());
                        }
                
        }

        /// <summary>
        /// Does nothing while _TXstate is TX_None, which is how a finished or aborted run stops; a
        /// disposed timer is ignored.
        /// </summary>
        private void ResetTimer(int p)
        {
            if (_TXstate != AutoConfigTXState.TX_None)
            {
                try
                {
                    timer.ExpireIn(p);                 
                }
                catch (ObjectDisposedException)
                {
                }
            }
        }

        /// <summary>
        /// Lists answering (also user-offline), known detectors of family 0 or 2. Their cameras are paused until
        /// OnClosing, and their events are subscribed until UnsubscribeFromEventHandlers. The
        /// lowest IDOfDetector becomes the initial master and selection; masterID starts at 0xff,
        /// so a detector with ID 0xff is never chosen here.
        /// </summary>
        private void AddDetectors()
        {
            byte masterID = 0xff;
            foreach (Detector det in _port.detectorList)
            {
                if ( det.OnlineStatus != DetectorOnlineStatus.Offline && !det.isUnknown)
                {
                    // Only the two overhead families are listed; other detectors on the port are
                    // left out.
                    if (det.BHFamily == (int)Protocol.BHFamily.SYSAZA3X_Overhead || det.BHFamily == (int)Protocol.BHFamily.SYSAZA4X_Overhead)
                    {
                        checkedListBoxAutoConfigDetectors.Items.Add(det);
                        if (det.Camera != null)
                        {
                            det.Camera.Pause();
                        }
                        if (masterID > det.IDOfDetector)
                        {
                            masterID = det.IDOfDetector;
                            _master = det;                         
                            // Selects the item just added, so the selection ends on the lowest-ID
                            // detector.
                            checkedListBoxAutoConfigDetectors.SelectedIndex = checkedListBoxAutoConfigDetectors.Items.Count - 1;
                        }
                        // Tracks the class count range across the listed detectors.
                        if (det.NumClasses > _maxNumClasses)
                        {
                            _maxNumClasses = det.NumClasses;
                        }
                        if (det.NumClasses < _minNumClasses)
                        {
                            _minNumClasses = det.NumClasses;
                        }
                        det.ParamValueUpdate += new Detector.ParamValueUpdateHandler(d_ParamValueUpdate);
                        det.WriteParamSucceeded += new Detector.WriteParamSucceededEventHandler(d_WriteParamSucceeded);
                        det.WriteParamFailed += new Detector.WriteParamFailedEventHandler(d_WriteParamFailed);
                        det.RawResponseMessage += new Detector.RawResponseMessageEventHandler(d_RawResponseMessage);

                    }
                }
            }
        }

        /// <summary>
        /// Raw messages get no WriteParamSucceeded, so the steps that send them are re-armed from
        /// here. In the acknowledgement states the first byte must be 0xE5 or 0xff; any other value
        /// throws ELRIVANException.
        /// </summary>
        private void d_RawResponseMessage(object sender, byte[] rawMessage)
        {
            switch (_TXstate)
            {
                case AutoConfigTXState.TX_Invoke:
                case AutoConfigTXState.TX_CloseInvoke:
                case AutoConfigTXState.TX_ResetOpDat:
                case AutoConfigTXState.TX_ResetNoInitVars:
                case AutoConfigTXState.TX_ResetUSFlashBackground:
                case AutoConfigTXState.TX_LaunchUSBackgroundMeasurement:
                    {
                        if (rawMessage == null)
                        {
                            throw new ELRIVANException("AutoconfigState: no response");
                        }
                        if (rawMessage[0] == 0xE5 || rawMessage[0] == 0xff)
                        {
                            ResetTimer(TXTimerShort);
                        }
                        else
                        {
                            throw new ELRIVANException("AutoconfigState.TX_Invoke: incorrect response");
                        }
                    }
                    break;
                // These steps re-arm the timer themselves or through write events, so their raw
                // answers are ignored.
                case AutoConfigTXState.TX_FirstState:
                case AutoConfigTXState.TX_SetAllMaster:
                case AutoConfigTXState.TX_SetStartingUSFrequency:
                case AutoConfigTXState.TX_ResetUSBackground:
                case AutoConfigTXState.TX_WaitForUSBkgMeasurementComplete:
                    break;
                case AutoConfigTXState.TX_ReadUSBkgDistances:
                    // Byte 1 names the detector; bytes 8 and 9 form the distance high byte first,
                    // so 0x13 and 0x88 give 5000.
                    Detector det = _port.detectorList.GetDetectorWithID(rawMessage[1]);
                    if (!_bkgDist.ContainsKey(det))         // create missing pair for direction sign
                    {
                        _bkgDist.Add(det, (uint)(rawMessage[8] * 256 + rawMessage[9]));
                    }
                    else
                    {
                        _bkgDist[det] = (uint)(rawMessage[8] * 256 + rawMessage[9]);
                    }
                    ResetTimer(TXTimerShort);
                    break;
                // Role writes of the older step functions continue from their raw answer.
                case AutoConfigTXState.TX_SetMasterSlaveConfiguration:
                    ResetTimer(TXTimerShort);
                    break;
                default:
                    break;
            } 
        }

        /// <summary>
        /// Continues the step chain after a successful write: marks application bytes as written
        /// and re-arms with TXTimerIntervalProcess, except for parameter 420, which returns before
        /// re-arming.
        /// </summary>
        private void d_WriteParamSucceeded(object sender, ushort paramID)
        {
            Detector det =  sender as Detector;
            if (paramID == _uniqueIDApplikationByte && _appBitWrittenSuccess.ContainsKey(det))
            {
                _appBitWrittenSuccess[det] = TriState.setTrue;
            }
            if (paramID == 420)
            {
                return;
            }
            else if (paramID == _uniqudIDIRChannelMask)
            {
                // Completes the log line that TX_WriteIRMask left open without a newline.
                Output("success", true);
            }
            ResetTimer(TXTimerIntervalProcess);
        }

        /// <summary>
        /// Shows which parameter failed and lets the user abort, retry or ignore; bytes 4 and 5 of
        /// the answer identify the parameter and its reported value starts at byte 6.
        /// </summary>
        private void d_WriteParamFailed(object sender, ushort paramID, byte[] rawMessage)
        {
            Detector det = sender as Detector;
            try
            {
                ushort pid = (sender as Detector).IniFile.GetUniqueID(rawMessage[4], rawMessage[5]);
                DetParam param = (sender as Detector).IniFile.GetParamByID(pid);
                int index = 6;
                // The message combines the parameter ID, the last written value and the value the
                // detector reported.
                string msg = string.Format(Resources.String69, (sender as Detector).ToString(), param.paramID, _lastWritten.value, param.ExtractValueFromMsg(rawMessage, ref index, sender as Detector));
                DialogResult result = MessageBox.Show(msg, Resources.String100, MessageBoxButtons.AbortRetryIgnore);
                Output(msg + " (" + Resources.String129 + result.ToString() + ")", true);
                HandleParamWriteFailedDialogResponse(result);

                // Abort ends the run as failed; the button update is marshaled when needed.
                if (result == DialogResult.Abort)
                {
                    if (this.InvokeRequired)
                    {
                        UpdateButtonsDelegate d = new UpdateButtonsDelegate(CloseLogAndUpdateButtons);
                        this.Invoke(d, new object[] { false, Resources.String130 });
                    }
                    else
                    {
                        CloseLogAndUpdateButtons(false, Resources.String130);
                    }
                    _ACState = AutoConfigState.AC_Completed_Failed;
                }
                else
                    if (result == DialogResult.Ignore)
                    {
                        // Ignore counts the application byte as written so TX_SetAppData stops
                        // waiting for it.
                        if (_appBitWrittenSuccess != null && _appBitWrittenSuccess.ContainsKey(det) && paramID == _uniqueIDApplikationByte)
                        {
                            _appBitWrittenSuccess[det] = TriState.setTrue;
                        }
                    }
                // TX_WriteIRMask waits on a write event, so a failed mask write must re-arm the
                // timer to move on.
                if (paramID == _uniqudIDIRChannelMask)
                {
                    ResetTimer(TXTimerIntervalProcess);
                }
            }
            catch (NullReferenceException)
            {
                // A missing ini file or a short answer leaves only a generic message.
                ShowInfo(string.Format(Resources.String70, (sender as Detector).ToString()));
            }
            catch (IndexOutOfRangeException)
            {
                ShowInfo(string.Format(Resources.String70, (sender as Detector).ToString()));

            }
        }

        /// <summary>
        /// Retry restarts the whole run from the first state and the first detector, Abort sets
        /// TX_None so no further step runs, and Ignore re-arms the timer to continue with the next
        /// state the step already chose.
        /// </summary>
        private void HandleParamWriteFailedDialogResponse(DialogResult dr)
        {
            if (dr == DialogResult.Retry)
            {
                _TXstate = AutoConfigTXState.TX_FirstState;
                _currentDetIndex = 0;
                ResetTimer(TXTimerIntervalProcess);
            }
            else if (dr == DialogResult.Abort)
            {
                _TXstate = AutoConfigTXState.TX_None;
               
            }
            else if (dr == DialogResult.Ignore)
            {
                ResetTimer(TXTimerIntervalProcess);
            }
        }

        /// <summary>
        /// Locks the log path once a run has started; the dialog opens only while the port is idle.
        /// </summary>
        private void buttonSelectPath_Click(object sender, EventArgs e)
        {
            if (_ACState != AutoConfigState.AC_NotStarted)
            {
                buttonAutoConfigChosePath.Enabled = false;
                return;
            }
            SaveFileDialog saveOrigInstrumentFileDlog = new SaveFileDialog();
            FileInfo fileInfo = new FileInfo(_logFilename);

            if (_port != null && _port.CurrentTask == TaskType.TASK_NONE)
            {
                saveOrigInstrumentFileDlog.Title =     Resources.String43;
                saveOrigInstrumentFileDlog.Filter =    Resources.String44;
                saveOrigInstrumentFileDlog.InitialDirectory = fileInfo.DirectoryName;
                saveOrigInstrumentFileDlog.FileName = fileInfo.Name;

                if (saveOrigInstrumentFileDlog.ShowDialog() == DialogResult.OK)
                {
                    _logFilename = saveOrigInstrumentFileDlog.FileName;
                    textBoxCommissionLogPath.Text = saveOrigInstrumentFileDlog.FileName;
                    
                }
            }
        }

        /// <summary>
        /// Before a run this validates and starts; once the state has left AC_NotStarted it raises
        /// AutoConfigCompleted and closes the form.
        /// </summary>
        private void buttonRunAutoconfigProcess_Click(object sender, EventArgs e)
        {
            if (_ACState !=  AutoConfigState.AC_NotStarted)
            {
                if (AutoConfigCompleted != null)
                {
                    AutoConfigCompleted(this, new AutoConfigResult(_port, GetDetectorList(), _ACState == AutoConfigState.AC_Completed_Success, string.Empty));
                }
                this.Close();
                return;
            }
            if (!OpenLogFile())
            {
                return;
            }
            // Stays disabled until CloseLogAndUpdateButtons re-enables it at the end of the run.
            if (this.buttonAutoConfigStart.Text == Resources.String42)
            {
                this.buttonAutoConfigStart.Enabled = false;
            }
            // 0xffff and 255 mark values not yet taken; the first detector's version and revision
            // become the reference while the lowest ones are tracked.
            ushort FWVersion = 0xffff;
            ushort lowestFWVersion = 0xffff;
            byte FWRevision = 255;
            byte lowestFWRevision = 255;
            foreach (Detector det in checkedListBoxAutoConfigDetectors.Items)
            {
                if (FWVersion == 0xffff)
                {
                    FWVersion = det.FWVersion;
                }


                if (FWRevision == 255)
                {
                    FWRevision = det.FWRevision;
                }
                if (lowestFWVersion > det.FWVersion)
                {
                    lowestFWVersion = det.FWVersion;
                }

                if (lowestFWRevision > det.FWRevision)
                {
                    lowestFWRevision = det.FWRevision;
                }
                // Any mismatch against the first detector marks the run failed before it starts.
                if (FWVersion != det.FWVersion || FWRevision != det.FWRevision || _ACState == AutoConfigState.AC_Completed_Failed)
                {
                    _ACState = AutoConfigState.AC_Completed_Failed;
                }
            }
            if (_ACState == AutoConfigState.AC_Completed_Failed)
            {
                // && binds before ||, so the start is refused when mixing is not allowed, or when
                // the lowest version is below 101 and the lowest revision below 104; with mixing
                // allowed, lowest 150 revision 2 passes while lowest 100 revision 50 does not.
                if (!_allowDifferentFWOnSegment || lowestFWVersion < 101 && lowestFWRevision < 104)
                {
                    MessageBox.Show(Resources.String125, Resources.String100, MessageBoxButtons.OK);
                    CloseLogAndUpdateButtons(false, Resources.String125);
                    return;
                }
            }

            // The trigger speed is parsed in the selected unit and kept in km/h in the Tag: 50 mph
            // gives 80.47, later written as the byte 80. The value must lie strictly between 0 and
            // 255 km/h.
            if (tbTriggerVMax.Visible)
            {
                try
                {
                    float valMetric = (float)System.Convert.ToSingle(tbTriggerVMax.Text) * ((radioButtonAutoconfigKph.Checked) ? 1.0f : 1.609344f);
                    if (valMetric >= 255 || valMetric <= 0)
                    {
                        throw new ArgumentOutOfRangeException(Resources.String544);
                    }
                    tbTriggerVMax.Tag = valMetric;
                }
                catch (Exception x)
                {
                    // Parse errors land here too and stop the start.
                    MessageBox.Show(x.Message, Resources.String100, MessageBoxButtons.OK);
                    CloseLogAndUpdateButtons(false, Resources.String125);
                    return;
                }
            }
            // A detector that requires a program version above 4 stops the start.
            if ((checkedListBoxAutoConfigDetectors.Items[0] as Detector).MinDetSoftVersion > 4)
            {
                MessageBox.Show(Resources.String133, Resources.String100, MessageBoxButtons.OK);
                CloseLogAndUpdateButtons(false, Resources.String133);
                _ACState = AutoConfigState.AC_Completed_Failed;
                return;
            }
            // Log header with machine, time, program version and each detector's identity.
            Output(String.Format(Resources.String94, Environment.MachineName, DateTime.Now.ToString()), true);
            Output("Detsoft Version: " + System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString(), true);
            Output(Resources.String71, true);
            foreach (Detector det in checkedListBoxAutoConfigDetectors.Items)
            {
                Output(det.ToString(), true);
                Output("    HW-ID:  " + det.BHHWID.ToString(), true);
                Output("    S/N:    " + det.BHDeviceSNString, true);
                // Version 150 prints as 1.50.
                Output("    FW Ver: " + (det.FWVersion / 100.0f).ToString("F2") + " (Rev " + det.FWRevision.ToString() + ")", true);
            }
            tbTriggerVMax.Enabled = false;
            // The first step runs directly on the UI thread; it sets the next state, which the
            // timer then picks up.
            _currentDetIndex = 0;                                   // start with first detector
            _TXstate = AutoConfigTXState.TX_FirstState;             // and setting Operation Mode
            _ACState = AutoConfigState.AC_InProgress;
            AutoConfigCallback(_TXstate);
            ResetTimer(TXTimerShort);
        }

        /// <summary>
        /// Opens the log file, replacing an existing one; each expected failure shows a message and
        /// returns false so the Start handler stops before anything is sent.
        /// </summary>
        private bool OpenLogFile()
        {
            bool success = true;
            try
            {
                _logStream = new StreamWriter(_logFilename);
            }
            catch (UnauthorizedAccessException)
            {
                MessageBox.Show(Resources.String27, Resources.String100, MessageBoxButtons.OK);
                success = false;
            }
            catch (DirectoryNotFoundException)
            {
                MessageBox.Show(Resources.String72, Resources.String100, MessageBoxButtons.OK);
                success = false;
            }
            catch (System.IO.IOException ioe)
            {
                MessageBox.Show(ioe.ToString(), Resources.String100, MessageBoxButtons.OK);
                success = false;
            }
            catch (System.Security.SecurityException)
            {
                MessageBox.Show(Resources.String27, Resources.String100, MessageBoxButtons.OK);
                success = false;
            }
            catch (ArgumentNullException)
            {
                MessageBox.Show(Resources.String82, Resources.String100, MessageBoxButtons.OK);

                success = false;
            }
            return success;
        }

        /// <summary>
        /// After a run the Cancel button opens the log in the system Notepad and leaves the form
        /// open; during a run it asks before aborting; before a run it closes the form.
        /// </summary>
        private void buttonCancel_Click(object sender, EventArgs e)
        {
            
            if (_ACState == AutoConfigState.AC_Completed_Failed   || _ACState == AutoConfigState.AC_Completed_Success)   
            {
                try
                {
                        System.Diagnostics.Process.Start(Environment.GetFolderPath(Environment.SpecialFolder.System) + "\\notepad.exe",
                                                        _logFilename);

                }

                catch (System.IO.FileNotFoundException)
                {
                    MessageBox.Show(Resources.String128, Resources.String100);
                }
                catch (InvalidOperationException)
                {
                }
                catch (System.ComponentModel.Win32Exception){}
            }

            // A confirmed abort marks the run aborted, closes the log with a note, clears the
            // commissioned bit of each listed detector, reports failure and closes without a
            // second prompt.
            if ( _ACState == AutoConfigState.AC_InProgress
                && MessageBox.Show(Resources.String131, Resources.String132, MessageBoxButtons.YesNo, MessageBoxIcon.Warning) == DialogResult.Yes)
            {
                _ACState = AutoConfigState.AC_AbortedByUser;

                _exitConfirmed = true;

                if (_logStream != null)
                {
                    Output(Resources.String357, true);
                    _logStream.Flush();
                    _logStream.Close();
                    _logStream = null;
                }
                foreach (Detector det in checkedListBoxAutoConfigDetectors.Items)
                {
                    det.SetCommissionedBit(false);
                }
                if (AutoConfigCompleted != null)
                {
                    AutoConfigCompleted(this, new AutoConfigResult(_port, this.GetDetectorList(), false, Resources.String357));
                }
                this.Close();
            }
            if (_ACState == AutoConfigState.AC_NotStarted)
            {
                this.Close();
            }

        }

        /// <summary>
        /// Marshals to OutputLogCB; newline false leaves the line open for a following fragment.
        /// </summary>
        private void Output(string p, bool newline = true)
        {
            OutputLogDelegate d = new OutputLogDelegate(OutputLogCB);
            if (this.InvokeRequired)
            {                
                this.Invoke(d, new object[] { p, newline });
            }
            else
            {
                OutputLogCB(p, newline);
            }
            
        }

        /// <summary>
        /// Output("Writing...", false) followed by Output("success") gives one line "hh:mm:ss &gt;
        /// Writing...success"; "hh" is a 12-hour clock. The caret moves to the end so the box
        /// scrolls to the newest line.
        /// </summary>
        private void OutputLogCB(string text, bool newline)
        {
            text = _previousNewline ? DateTime.Now.ToString("hh:mm:ss > ") + text : text;
            _previousNewline = newline;
            textBoxAutoConfigEventLog.AppendText(text + (newline ? Environment.NewLine : ""));
            textBoxAutoConfigEventLog.Select(textBoxAutoConfigEventLog.TextLength, 0);
            textBoxAutoConfigEventLog.ScrollToCaret();
            if (_logStream != null)
            {
                _logStream.Write(text + (newline ? Environment.NewLine : ""));
            }
        }

        /// <summary>
        /// Step function for firmware 100 below revision 41. Order: the GetDOItCode message to each
        /// detector, roles, background reset, measurement launch, readiness wait via parameter 4,
        /// raw background reads, common frequency, application byte, closing message, complete.
        /// </summary>
        private void AutoConfigCB(AutoConfigTXState txstate)
        {
            int freqvalue = 0;
            int bkgvalue = 0;
            Detector det = null;
            
            // TX_None means nothing is scheduled.
            if (txstate == AutoConfigTXState.TX_None)
            {
                return;
            }
            // Cleared first so an exception leaves the chain stopped and events during the step
            // cannot re-arm with the old state.
            _TXstate = AutoConfigTXState.TX_None;
            switch (txstate)
            {
                case AutoConfigTXState.TX_Invoke:
                case AutoConfigTXState.TX_FirstState:
                    // Post-increment: with three detectors indexes 0, 1 and 2 are used, and after
                    // the third the index equals Items.Count, so the next state is taken and the
                    // index returns to 0.
                    det = (Detector)checkedListBoxAutoConfigDetectors.Items[_currentDetIndex++];
                    det.SendRawMsgASync(det.GetDOItCode());
                        if (_currentDetIndex == checkedListBoxAutoConfigDetectors.Items.Count)
                        {
                            _TXstate = AutoConfigTXState.TX_SetMasterSlaveConfiguration;
                            _currentDetIndex = 0;
                        }

                        else
                        {
                            _TXstate = AutoConfigTXState.TX_Invoke;
                        }             
                    break;
                case AutoConfigTXState.TX_SetMasterSlaveConfiguration:
                    det =   (Detector)checkedListBoxAutoConfigDetectors.Items[_currentDetIndex++];
                    // The master gets operation mode 0, every other detector 1.
                    if (det == _master)
                    {
                        _lastWritten.set(det.IDOfDetector, _uniqueIDUSOperationMode, 0);
                        Output(string.Format(Resources.String74, det.ToString()), true);
                        det.SetRawParamAsync(_uniqueIDUSOperationMode, 0);                       
                    }
                    else
                    {
                        _lastWritten.set(det.IDOfDetector, _uniqueIDUSOperationMode, 1);
                        Output(string.Format(Resources.String75, det.ToString()), true);
                        det.SetRawParamAsync(_uniqueIDUSOperationMode, 1);   
                    }

                    if (_currentDetIndex == checkedListBoxAutoConfigDetectors.Items.Count)
                    {
                        _TXstate = AutoConfigTXState.TX_ResetUSFlashBackground;
                        _currentDetIndex = 0;
                    }
                    else
                    {
                        _TXstate = AutoConfigTXState.TX_SetMasterSlaveConfiguration;
                    }
                    break;

                case AutoConfigTXState.TX_ResetUSFlashBackground:
                    det = (Detector)checkedListBoxAutoConfigDetectors.Items[_currentDetIndex++];
                    // AddChecksum completes the message before it is sent.
                    byte[] resetBackgroundTemperatureMsg = new byte[] { 0xff, det.IDOfDetector, 0x0b, 0x04, 0x0b, 0x00, 0x0a, 0x00, 0x00 };
                    det.AddChecksum(resetBackgroundTemperatureMsg);
                    det.SendRawMsgASync(resetBackgroundTemperatureMsg);
                    Output(string.Format(Resources.String77, det.ToString()), true);
                    
                    if (_currentDetIndex == checkedListBoxAutoConfigDetectors.Items.Count)
                    {
                        _TXstate = AutoConfigTXState.TX_LaunchUSBackgroundMeasurement;
                        _currentDetIndex = 0;
                    }
                    else
                    {
                        _TXstate = AutoConfigTXState.TX_ResetUSFlashBackground;
                    }
                    break;

                case AutoConfigTXState.TX_LaunchUSBackgroundMeasurement:

                    det = (Detector)checkedListBoxAutoConfigDetectors.Items[_currentDetIndex++];
                    // Writes value 2 to parameter 3 on each detector in turn.
                    _lastWritten.set(det.IDOfDetector, 3, 0x02);
                    det.SetRawParamAsync(3, 2);
                    Output(string.Format(Resources.String78, det.ToString()), true);            
                    if (_currentDetIndex == checkedListBoxAutoConfigDetectors.Items.Count)
                    {
                        _TXstate = AutoConfigTXState.TX_WaitForUSBkgMeasurementComplete;
                        _currentDetIndex = 0;
                        // Readiness bookkeeping restarts once each detector has been told to
                        // measure.
                        _detReady.Clear();
                        _before = DateTime.Now;
                    }
                    else
                    {
                        _TXstate = AutoConfigTXState.TX_LaunchUSBackgroundMeasurement;
                    }
                    break;

                // One visit per tick: registers the detector as not ready, fails after more than a
                // minute if any detector is still not ready, otherwise asks the next not-ready
                // detector, and moves on once all report ready.
                case AutoConfigTXState.TX_WaitForUSBkgMeasurementComplete:
                    det = (Detector)checkedListBoxAutoConfigDetectors.Items[_currentDetIndex++];
                    if (!_detReady.ContainsKey(det))
                    {
                        _detReady.Add(det, false);
                    }
                    TimeSpan elapsed = DateTime.Now - _before;
                    if (elapsed.TotalMinutes > 1 && _detReady.ContainsValue(false))
                    {
                        int counter = 0;
                        string s = ": ";

                        // Walks the first _detReady.Count listed detectors and collects the IDs
                        // still not ready, e.g. ": 3, 5, " trimmed to ": 3, 5".
                        for (int i = 0; i < _detReady.Count; i++)
                        {
                            Detector d = (Detector)checkedListBoxAutoConfigDetectors.Items[i]; 
                            if (_detReady.ContainsKey(d))
                            {
                                if (!_detReady[d])
                                {
                                    s = s + d.IDOfDetector.ToString() + ", ";
                                    counter++;
                                }
                            }
                        }
                        s = s.Substring(0, s.Length - 2);
                        throw new ELRIVANException(String.Format(Resources.String111, s));
                    }
                    else
                    if (_detReady.ContainsValue(false))
                    {
                        // Skips ready detectors, wrapping at the list end; at least one entry is
                        // false, so the loop ends.
                        while (_detReady[det])
                        {
                            if (_currentDetIndex == checkedListBoxAutoConfigDetectors.Items.Count)
                            {
                                _currentDetIndex = 0;
                            }
                            det = (Detector)checkedListBoxAutoConfigDetectors.Items[_currentDetIndex++];
                        }
                        Output(string.Format(Resources.String79, det.ToString()), true);
                        // The answer reaches d_ParamValueUpdate, which sets _detReady when the
                        // status is 3.
                        SendInquiryforParamValueByID(det, 4, 100);
                        _TXstate = AutoConfigTXState.TX_WaitForUSBkgMeasurementComplete;
                    }
                    else
                    {
                        _TXstate = AutoConfigTXState.TX_ReadUSBkgDistances;
                        ResetTimer(TXTimerIntervalProcess);
                        _currentDetIndex = 0;
                        _largestBkgDist = 0;
                    }
                    if (_currentDetIndex == checkedListBoxAutoConfigDetectors.Items.Count)
                    {
                        _currentDetIndex = 0;
                    }
                    break;

                // Sends the raw background read; d_RawResponseMessage fills _bkgDist from the
                // answer. While any entry is still 0 the request is sent again; once all are set
                // the distances are logged in thousandths and the largest is kept.
                case AutoConfigTXState.TX_ReadUSBkgDistances:
                    det = (Detector)checkedListBoxAutoConfigDetectors.Items[_currentDetIndex++];
                    byte[] readBackgroundTemperatureMsg = new byte[] { 0xff, det.IDOfDetector, 0x55, 0x01, 0x15, 0x00 };

                    det.AddChecksum(readBackgroundTemperatureMsg);
                    det.SendRawMsgASync(readBackgroundTemperatureMsg);
                    if (!_bkgDist.ContainsKey(det))         // create missing pair for direction sign
                    {
                        _bkgDist.Add(det, 0);
                    }
                    if (_bkgDist.ContainsValue(0))
                    {
                        _TXstate = AutoConfigTXState.TX_ReadUSBkgDistances;
                        readBackgroundTemperatureMsg = new byte[] { 0xff, det.IDOfDetector, 0x55, 0x01, 0x15, 0x00 };
                        det.AddChecksum(readBackgroundTemperatureMsg);
                        det.SendRawMsgASync(readBackgroundTemperatureMsg);

                    }
                    else
                    {
                        foreach (Detector d in checkedListBoxAutoConfigDetectors.Items)
                        {
                            Output(string.Format(Resources.String80, d.ToString(), (_bkgDist[d] / 1000.0f).ToString()), true);
                            if (_bkgDist[d] > _largestBkgDist)
                            {
                                _largestBkgDist = _bkgDist[d];
                            }
                        }
                        _TXstate = AutoConfigTXState.TX_SetCommonFrequency;
                        ResetTimer(TXTimerIntervalProcess);
                        _currentDetIndex = 0;
                    }
                    if (_currentDetIndex == checkedListBoxAutoConfigDetectors.Items.Count)
                    {
                        _currentDetIndex = 0;
                    }
                    break;

                case AutoConfigTXState.TX_SetCommonFrequency:
                    det = (Detector)checkedListBoxAutoConfigDetectors.Items[_currentDetIndex++];
                    // f = 307.5 / (largest / 500 + 0.25), rounded and limited to 16..30; the
                    // period 500000 / f is limited to 16667..31250. Largest 8000 gives 307.5 /
                    // 16.25 = 18.9, so 19 and period 26315; largest 5000 gives 30 and period
                    // 16666, raised to 16667.
                    freqvalue = Convert.ToUInt16(307.5 / ((_largestBkgDist / 500.0) + 0.25));
                    if (freqvalue > 30)
                    {
                        freqvalue = 30;
                    }
                    if (freqvalue < 16)
                    {
                        freqvalue = 16;
                    }
                    bkgvalue = 500000 / freqvalue;
                    if (bkgvalue < 16667)
                    {
                        bkgvalue = 16667;
                    }

                    if (bkgvalue > 31250)                               // avoid detecting background echo
                    {
                        bkgvalue = 31250;
                    }
                    _lastWritten.set(det.IDOfDetector, 2, bkgvalue);
                    det.SetRawParamAsync(2, bkgvalue);
                    Output(string.Format(Resources.String76, det.ToString(), freqvalue.ToString("N0")), true);

                    _TXstate = AutoConfigTXState.TX_SetCommonFrequency;
                    if (_currentDetIndex == checkedListBoxAutoConfigDetectors.Items.Count)
                    {
                        _currentDetIndex = 0;
                        _TXstate = AutoConfigTXState.TX_SetAppData;
                        
                    }
                    break;

                case AutoConfigTXState.TX_SetAppData:
                    det = (Detector)checkedListBoxAutoConfigDetectors.Items[_currentDetIndex++];

                    int val = 0;
                    // Bits: 2 for radioButtonMph, 4 for rbTLSLengthOn, 8 for rbWWDAutoResetOn,
                    // 0x20 for rbTLSCode9On and 0x80 for rbLaneInfoOn; mph with lane info gives
                    // 0x82. AutoConfigCBRev42ff uses 0x40 for lane info.
                    val += radioButtonMph.Checked ? 2 : 0;
                    val += rbTLSLengthOn.Checked ? 4 : 0;
                    val += rbWWDAutoResetOn.Checked ? 8 : 0;
                    val += rbTLSCode9On.Checked ? 0x20 : 0;
                    val += rbLaneInfoOn.Checked ? 0x80 : 0;
                    _lastWritten.set(det.IDOfDetector, 8, val);
                    Output(string.Format(Resources.String83, det.ToString()), true);
                    Output(string.Format(Resources.String84, (radioButtonMph.Checked)? Resources.String92: Resources.String91), true);
                    Output(string.Format(Resources.String85, (rbWWDAutoResetOn.Checked)? Resources.String89: Resources.String90), true);
                    Output(string.Format(Resources.String86, (rbTLSCode9On.Checked) ?  Resources.String89: Resources.String90), true);
                    Output(string.Format(Resources.String87, (rbTLSLengthOn.Checked) ?  Resources.String89: Resources.String90), true);
                    Output(string.Format(Resources.String88, (rbLaneInfoOn.Checked) ?  Resources.String89: Resources.String90), true);
                    _TXstate = AutoConfigTXState.TX_SetAppData;
                    det.SetRawParamAsync(8, val);

                    if (_currentDetIndex == checkedListBoxAutoConfigDetectors.Items.Count)
                    {
                        _currentDetIndex = 0;
                        _TXstate = AutoConfigTXState.TX_CloseInvoke;
                    }

                    break;

                case AutoConfigTXState.TX_CloseInvoke:
                    det = (Detector)checkedListBoxAutoConfigDetectors.Items[_currentDetIndex++];
                    // Closing message per detector; after the last one the chain moves to
                    // TX_Complete.
                    byte[] closingMsg = new byte[] { 0xff, det.IDOfDetector, 0xb1, 0x02, 0x01, 0x08, 0x00 };
                    det.AddChecksum(closingMsg);
                    det.SendRawMsgASync(closingMsg);
                    if (_currentDetIndex == checkedListBoxAutoConfigDetectors.Items.Count)
                    {
                        _TXstate = AutoConfigTXState.TX_Complete;
                        _currentDetIndex = 0;
                        ResetTimer(TXTimerShort);
                    }
                    else
                    {
                        _TXstate = AutoConfigTXState.TX_CloseInvoke;
                    }
                    break;
 
                // Success path: log closed, button turned green.
                case AutoConfigTXState.TX_Complete:
                    _ACState = AutoConfigState.AC_Completed_Success;
                    CloseLogAndUpdateButtons(true, Resources.String95);
                    _TXstate = AutoConfigTXState.TX_None;
                   
                    break;

                case AutoConfigTXState.TX_Verify:
                    _bkgDist.Clear();
                    int verifyCount = Convert.ToInt32(textBoxCommissionLogPath.Text);
                    for (int n = 0; n < verifyCount; n++)
                    {
                        _bkgDist.Add(new Detector(100 + n), (uint)(5000 + n * 5));
                    }

                    break;
                // Reads the application byte of the selected detector; the state stays
                // TX_GetAppData and nothing here re-arms the timer.
                case AutoConfigTXState.TX_GetAppData:
                    det = (Detector)checkedListBoxAutoConfigDetectors.Items[checkedListBoxAutoConfigDetectors.SelectedIndex];
                    SendInquiryforParamValueByID(det, 8, 100);
                    _TXstate = AutoConfigTXState.TX_GetAppData;
                    break;

                case AutoConfigTXState.TX_GetvFactor:
                    det = (Detector)checkedListBoxAutoConfigDetectors.Items[checkedListBoxAutoConfigDetectors.SelectedIndex];
                    SendInquiryforParamValueByID(det, 7, 100);
                    _TXstate = AutoConfigTXState.TX_GetvFactor;
                    break;

                // Walks the list and starts a load for each detector whose ini file is not full;
                // TX_GetAppData follows after the last.
                case AutoConfigTXState.TX_ReadIniFile:
                    if (_currentDetIndex == checkedListBoxAutoConfigDetectors.Items.Count)
                    {
                        _currentDetIndex = 0;
                        _TXstate = AutoConfigTXState.TX_GetAppData;
                        ResetTimer(TXTimerShort);
                    }
                    else
                    {
                        det = (Detector)checkedListBoxAutoConfigDetectors.Items[_currentDetIndex++];
                        if (_port.IniFileManager.IniFileStatus(det.FWPDID, det.BHFamily) != IniFile.Status.IsFull)
                        {
                            _TXstate = AutoConfigTXState.TX_ReadIniFile;
                            // IniFileManager_ProcessComplete re-arms the timer when the load ends.
                            _port.IniFileManager.ReadIniFile(det);
                        }
                        else
                        {
                            _TXstate = AutoConfigTXState.TX_ReadIniFile;
                            ResetTimer(TXTimerShort);
                        }
                    }
                    break;
                case AutoConfigTXState.TX_ResetDetector:
                    det = (Detector)checkedListBoxAutoConfigDetectors.Items[_currentDetIndex++];
                    // Value 16 to parameter 3 on each detector; the last one leads to TX_Complete
                    // after TXTimerIntervalProcess.
                    _lastWritten.set(det.IDOfDetector, 3, 0x10);
                    det.SetRawParamAsync(3, 16);

                        Output(det.ToString() + Resources.String126, true);
                        if (_currentDetIndex == checkedListBoxAutoConfigDetectors.Items.Count)
                        {
                            _TXstate = AutoConfigTXState.TX_Complete;
                            ResetTimer(TXTimerIntervalProcess);
                        }
                        else
                        {
                            _TXstate = AutoConfigTXState.TX_ResetDetector;
                        }
                    break;
                case AutoConfigTXState.TX_SetBlanking:
                    det = (Detector)checkedListBoxAutoConfigDetectors.Items[_currentDetIndex++];
                    // Blanking is the background distance minus 4500, raised to at least 800 and
                    // forced to 800 for customer 29: 6000 gives 1500, 5000 gives 800.
                    bkgvalue = (int)_bkgDist[det];
                    
                    bkgvalue =  bkgvalue - 4500;

                    if (bkgvalue < 800 || det.BHCustomerID == 29)
                    {
                        bkgvalue = 800;                     // minimum in HW2.2
                    }
                    DetParam param = det.IniFile.GetParamByID(15);
                    // Log value in the parameter's units: raw times multiplier over divisor plus
                    // offset, with 0 scale fields read as 1; multiplier 1, divisor 10 and offset 0
                    // turn 1500 into 150.00.
                    float blankingOutput = ( (bkgvalue * ((param.scaleMultiplier == 0) ? 1L : param.scaleMultiplier)) / ((param.scaleDivisor == 0) ? 1L : param.scaleDivisor) )
                        + param.scaleOffset;
                    _lastWritten.set(det.IDOfDetector, 15, bkgvalue);
                    det.SetRawParamAsync(15, bkgvalue);
                    Output(string.Format(Resources.String76, det.ToString(), blankingOutput.ToString("F2") + " " + param.paramUnits), true);
                    _TXstate = AutoConfigTXState.TX_SetBlanking;
                    if (_currentDetIndex == checkedListBoxAutoConfigDetectors.Items.Count)
                    {
                        _currentDetIndex = 0;
                        _TXstate = AutoConfigTXState.TX_SetAppData;
                        
                    }
                    break;
                case AutoConfigTXState.TX_SetvFactor:
                    det = (Detector)checkedListBoxAutoConfigDetectors.Items[_currentDetIndex++];
                    // Convert.ToByte throws for text that is not a number from 0 to 255.
                    bkgvalue = System.Convert.ToByte(textBoxAutoConfigVCorrection.Text);

                    _lastWritten.set(det.IDOfDetector, 7, bkgvalue);
                    Output(string.Format(Resources.String93, det.ToString(), bkgvalue.ToString()), true);
                    _TXstate = AutoConfigTXState.TX_SetvFactor;
                    det.SetRawParamAsync(7, bkgvalue);
                    if (_currentDetIndex == checkedListBoxAutoConfigDetectors.Items.Count)
                    {
                        _currentDetIndex = 0;
                        _TXstate = AutoConfigTXState.TX_Complete;
                    }
                    break;

                default:
                    break;
            }
        }

        /// <summary>
        /// Step function for firmware 100 revision 41. Order: the GetDOItCode message, two reset
        /// messages, roles, a starting frequency of 16, background reset, measurement launch,
        /// readiness wait on the state manager parameter, background reads, common frequency,
        /// application byte, detector reset, complete.
        /// </summary>
        private void AutoConfigCBRev41(AutoConfigTXState txstate)
        {
            int freqvalue=0;
            int bkgvalue = 0;
            Detector det = null;
            
            if (txstate == AutoConfigTXState.TX_None)
            {
                return;
            }
            _TXstate = AutoConfigTXState.TX_None;
            switch (txstate)
            {
                case AutoConfigTXState.TX_Invoke:
                case AutoConfigTXState.TX_FirstState:
                    det = (Detector)checkedListBoxAutoConfigDetectors.Items[_currentDetIndex++];
                    det.SendRawMsgASync(det.GetDOItCode());
                    if (_currentDetIndex == checkedListBoxAutoConfigDetectors.Items.Count)
                    {
                        _TXstate = AutoConfigTXState.TX_ResetOpDat;
                        _currentDetIndex = 0;
                    }
                    else
                    {
                        _TXstate = AutoConfigTXState.TX_Invoke;
                    }
                    break;

                case AutoConfigTXState.TX_ResetOpDat:
                    det = (Detector)checkedListBoxAutoConfigDetectors.Items[_currentDetIndex++];
                    // Reset message per detector, completed by AddChecksum before sending.
                    byte[] resetMsg1 = new byte[] { 0xff, det.IDOfDetector, 0xb1, 0x02, 0x01, 0x02, 0x00 };
                    det.AddChecksum(resetMsg1);
                    det.SendRawMsgASync(resetMsg1);
                    if (_currentDetIndex == checkedListBoxAutoConfigDetectors.Items.Count)
                    {
                        _TXstate = AutoConfigTXState.TX_ResetNoInitVars;
                        _currentDetIndex = 0;
                    }
                    else
                    {
                        _TXstate = AutoConfigTXState.TX_ResetOpDat;
                    }
                    break;

                case AutoConfigTXState.TX_ResetNoInitVars:
                    det = (Detector)checkedListBoxAutoConfigDetectors.Items[_currentDetIndex++];
                    byte[] resetMsg2 = new byte[] { 0xff, det.IDOfDetector, 0xb1, 0x02, 0x01, 0x04, 0x00 };
                    det.AddChecksum(resetMsg2);
                    det.SendRawMsgASync(resetMsg2);

                    if (_currentDetIndex == checkedListBoxAutoConfigDetectors.Items.Count)
                    {
                        _TXstate = AutoConfigTXState.TX_SetMasterSlaveConfiguration;
                        _currentDetIndex = 0;
                    }
                    else
                    {
                        _TXstate = AutoConfigTXState.TX_ResetNoInitVars;
                    }
                    break;

                case AutoConfigTXState.TX_SetMasterSlaveConfiguration:
                    det = (Detector)checkedListBoxAutoConfigDetectors.Items[_currentDetIndex++];
                    if (det == _master)
                    {
                        _lastWritten.set(det.IDOfDetector, _uniqueIDUSOperationMode, 0);
                        Output(string.Format(Resources.String74, det.ToString()), true);
                        det.SetRawParamAsync(_uniqueIDUSOperationMode, 0);                       
                    }
                    else
                    {
                        _lastWritten.set(det.IDOfDetector, _uniqueIDUSOperationMode, 1);
                        Output(string.Format(Resources.String75, det.ToString()), true);
                        det.SetRawParamAsync(_uniqueIDUSOperationMode, 1);   
                    }

                    if (_currentDetIndex == checkedListBoxAutoConfigDetectors.Items.Count)
                    {
                        _TXstate = AutoConfigTXState.TX_SetStartingUSFrequency;
                        _currentDetIndex = 0;
                    }
                    else
                    {
                        _TXstate = AutoConfigTXState.TX_SetMasterSlaveConfiguration;
                    }
                    break;

                case AutoConfigTXState.TX_SetStartingUSFrequency:
                    // 500000 / 16 = 31250, the period written to parameter 2.
                    freqvalue = 16;
                    bkgvalue = 500000 / freqvalue;
                    det = (Detector)checkedListBoxAutoConfigDetectors.Items[_currentDetIndex++];

                    _lastWritten.set(det.IDOfDetector, 2, bkgvalue);
                    Output(string.Format(Resources.String76, det.ToString(), freqvalue.ToString()), true);
                    det.SetRawParamAsync(2, bkgvalue);
                    if (_currentDetIndex == checkedListBoxAutoConfigDetectors.Items.Count)
                    {
                        _TXstate = AutoConfigTXState.TX_ResetUSBackground;
                        _currentDetIndex = 0;
                    }
                    else
                    {
                        _TXstate = AutoConfigTXState.TX_SetStartingUSFrequency;
                    }
                    break;

                case AutoConfigTXState.TX_ResetUSBackground:
                    det = (Detector)checkedListBoxAutoConfigDetectors.Items[_currentDetIndex++];
                    // Writes 0 to parameter 5 on each detector before the measurement.
                    _lastWritten.set(det.IDOfDetector, 5, 0);
                    det.SetRawParamAsync(5, 0);
                    Output(string.Format(Resources.String77, det.ToString()), true);
                    if (_currentDetIndex == checkedListBoxAutoConfigDetectors.Items.Count)
                    {
                        _TXstate = AutoConfigTXState.TX_LaunchUSBackgroundMeasurement;
                        _currentDetIndex = 0;
                    }
                    else
                    {
                        _TXstate = AutoConfigTXState.TX_ResetUSBackground;
                    }
                    break;

                case AutoConfigTXState.TX_LaunchUSBackgroundMeasurement:

                    det = (Detector)checkedListBoxAutoConfigDetectors.Items[_currentDetIndex++];
                    _lastWritten.set(det.IDOfDetector, 3, 0x02);
                    det.SetRawParamAsync(3, 2);
                    Output(string.Format(Resources.String78, det.ToString()), true);            
                    if (_currentDetIndex == checkedListBoxAutoConfigDetectors.Items.Count)
                    {
                        _TXstate = AutoConfigTXState.TX_WaitForUSBkgMeasurementComplete;
                        _currentDetIndex = 0;
                        _detReady.Clear();
                        _before = DateTime.Now;
                    }
                    else
                    {
                        _TXstate = AutoConfigTXState.TX_LaunchUSBackgroundMeasurement;
                    }
                    break;

                case AutoConfigTXState.TX_WaitForUSBkgMeasurementComplete:
                    det = (Detector)checkedListBoxAutoConfigDetectors.Items[_currentDetIndex++];
                    if (!_detReady.ContainsKey(det))
                    {
                        _detReady.Add(det, false);
                    }
                    // Same one-minute readiness wait as AutoConfigCB, but the inquiry uses
                    // _uniqueIDUSStateManager.
                    TimeSpan elapsed = DateTime.Now - _before;
                    if (elapsed.TotalMinutes > 1 && _detReady.ContainsValue(false))
                    {
                        int counter = 0;
                        string s = ": ";

                        for (int i = 0; i < _detReady.Count; i++)
                        {
                            Detector d = (Detector)checkedListBoxAutoConfigDetectors.Items[i];
                            if (_detReady.ContainsKey(d))
                            {
                                if (!_detReady[d])
                                {
                                    s = s + d.IDOfDetector.ToString() + ", ";
                                    counter++;
                                }
                            }
                        }
                        s = s.Substring(0, s.Length - 2);
                        throw new ELRIVANException(String.Format(Resources.String111, s));
                    }
                    else
                        if (_detReady.ContainsValue(false))
                        {
                            while (_detReady[det])
                            {
                                if (_currentDetIndex == checkedListBoxAutoConfigDetectors.Items.Count)
                                {
                                    _currentDetIndex = 0;
                                }
                                det = (Detector)checkedListBoxAutoConfigDetectors.Items[_currentDetIndex++];
                            }
                            Output(string.Format(Resources.String79, det.ToString()), true);
                            SendInquiryforParamValueByID(det, _uniqueIDUSStateManager, 100);
                            _TXstate = AutoConfigTXState.TX_WaitForUSBkgMeasurementComplete;
                        }
                        else
                        {
                            _TXstate = AutoConfigTXState.TX_ReadUSBkgDistances;
                            ResetTimer(TXTimerIntervalProcess);
                            _currentDetIndex = 0;
                            _largestBkgDist = 0;
                        }
                    if (_currentDetIndex == checkedListBoxAutoConfigDetectors.Items.Count)
                    {
                        _currentDetIndex = 0;
                    }
                    break;

                case AutoConfigTXState.TX_ReadUSBkgDistances:
                    det = (Detector)checkedListBoxAutoConfigDetectors.Items[_currentDetIndex++];
                    byte[] readBackgroundMsg = new byte[] { 0xff, det.IDOfDetector, 0x55, 0x01, 0x15, 0x00 };
                    det.AddChecksum(readBackgroundMsg);
                    det.SendRawMsgASync(readBackgroundMsg);
                    if (!_bkgDist.ContainsKey(det))         // create missing pair for direction sign
                    {
                        _bkgDist.Add(det, 0);
                    }
                    // Keeps re-sending the raw read while any detector still shows the 0
                    // placeholder.
                    if (_bkgDist.ContainsValue(0))
                    {
                        _TXstate = AutoConfigTXState.TX_ReadUSBkgDistances;
                        readBackgroundMsg = new byte[] { 0xff, det.IDOfDetector, 0x55, 0x01, 0x15, 0x00 };
                        det.AddChecksum(readBackgroundMsg);
                        det.SendRawMsgASync(readBackgroundMsg);


                    }
                    else
                    {
                        foreach (Detector d in checkedListBoxAutoConfigDetectors.Items)
                        {
                            Output(string.Format(Resources.String80, d.ToString(), (_bkgDist[d] / 1000.0f).ToString()), true);
                            if (_bkgDist[d] > _largestBkgDist)
                            {
                                _largestBkgDist = _bkgDist[d];
                            }
                        }
                        _TXstate = AutoConfigTXState.TX_SetCommonFrequency;
                        ResetTimer(TXTimerIntervalProcess);
                        _currentDetIndex = 0;
                    }
                    if (_currentDetIndex == checkedListBoxAutoConfigDetectors.Items.Count)
                    {
                        _currentDetIndex = 0;
                    }
                    break;

                case AutoConfigTXState.TX_SetCommonFrequency:
                    det = (Detector)checkedListBoxAutoConfigDetectors.Items[_currentDetIndex++];
                    // Same frequency formula as AutoConfigCB: a largest distance of 8000 gives 19.
                    freqvalue = Convert.ToUInt16(307.5 / ((_largestBkgDist / 500.0) + 0.25));
                    if (freqvalue > 30)
                    {
                        freqvalue = 30;
                    }
                    if (freqvalue < 16)
                    {
                        freqvalue = 16;
                    }
                    bkgvalue = 500000 / freqvalue;
                    if (bkgvalue < 16667)
                    {
                        bkgvalue = 16667;
                    }

                    if (bkgvalue > 31250)                               // avoid detecting background echo
                    {
                        bkgvalue = 31250;
                    }
                    _lastWritten.set(det.IDOfDetector, 2, bkgvalue);
                    det.SetRawParamAsync(2, bkgvalue);
                    Output(string.Format(Resources.String76, det.ToString(), freqvalue.ToString("N0")), true);

                    _TXstate = AutoConfigTXState.TX_SetCommonFrequency;
                    if (_currentDetIndex == checkedListBoxAutoConfigDetectors.Items.Count)
                    {
                        _currentDetIndex = 0;
                        _TXstate = AutoConfigTXState.TX_SetAppData;
                        
                    }
                    break;

                case AutoConfigTXState.TX_SetAppData:
                    det = (Detector)checkedListBoxAutoConfigDetectors.Items[_currentDetIndex++];

                    int val = 0;

                    val += radioButtonMph.Checked ? 2 : 0;
                    val += rbTLSLengthOn.Checked ? 4 : 0;
                    val += rbWWDAutoResetOn.Checked ? 8 : 0;
                    val += rbTLSCode9On.Checked ? 0x20 : 0;
                    val += rbLaneInfoOn.Checked ? 0x80 : 0;
                    _lastWritten.set(det.IDOfDetector, 8, val);
                    Output(string.Format(Resources.String83, det.ToString()), true);
                    Output(string.Format(Resources.String84, (radioButtonMph.Checked) ? Resources.String92 : Resources.String91), true);
                    Output(string.Format(Resources.String85, (rbWWDAutoResetOn.Checked)? Resources.String89: Resources.String90), true);
                    Output(string.Format(Resources.String86, (rbTLSCode9On.Checked) ? Resources.String89 : Resources.String90), true);
                    Output(string.Format(Resources.String87, (rbTLSLengthOn.Checked) ? Resources.String89 : Resources.String90), true);
                    Output(string.Format(Resources.String88, (rbLaneInfoOn.Checked) ? Resources.String89 : Resources.String90), true);
                    _TXstate = AutoConfigTXState.TX_SetAppData;
                    // After the last application byte the detectors are reset with parameter 3 =
                    // 16.
                    det.SetRawParamAsync(8, val);

                        if (_currentDetIndex == checkedListBoxAutoConfigDetectors.Items.Count)
                        {
                            _currentDetIndex = 0;
                            _TXstate = AutoConfigTXState.TX_ResetDetector;
                        }

                    break;

                case AutoConfigTXState.TX_ResetDetector:
                    det = (Detector)checkedListBoxAutoConfigDetectors.Items[_currentDetIndex++];
                    _lastWritten.set(det.IDOfDetector, 3, 0x10);
                    det.SetRawParamAsync(3, 16);

                        Output(det.ToString() + Resources.String126, true);
                        if (_currentDetIndex == checkedListBoxAutoConfigDetectors.Items.Count)
                        {
                            _TXstate = AutoConfigTXState.TX_Complete;
                            ResetTimer(TXTimerIntervalProcess);
                        }
                        else
                        {
                            _TXstate = AutoConfigTXState.TX_ResetDetector;
                        }
                    break;
                case AutoConfigTXState.TX_Complete:
                    _ACState = AutoConfigState.AC_Completed_Success;
                    CloseLogAndUpdateButtons(true, Resources.String95);
                    _TXstate = AutoConfigTXState.TX_None;
                   
                    break;
                case AutoConfigTXState.TX_GetAppData:
                    det =  (Detector)checkedListBoxAutoConfigDetectors.Items[checkedListBoxAutoConfigDetectors.SelectedIndex];
                    SendInquiryforParamValueByID(det, _uniqueIDApplikationByte, 100);
                    _TXstate = AutoConfigTXState.TX_GetAppData;
                    break;

                case AutoConfigTXState.TX_GetvFactor:
                    det =  (Detector)checkedListBoxAutoConfigDetectors.Items[checkedListBoxAutoConfigDetectors.SelectedIndex];
                    SendInquiryforParamValueByID(det, _uniqueIDvFaktor, 100);
                    _TXstate = AutoConfigTXState.TX_GetvFactor;
                    break;

                case AutoConfigTXState.TX_ReadIniFile:
                    if (_currentDetIndex == checkedListBoxAutoConfigDetectors.Items.Count)
                    {
                        _currentDetIndex = 0;
                        _TXstate = AutoConfigTXState.TX_GetAppData;
                        ResetTimer(TXTimerShort);
                    }
                    else
                    {
                        det = (Detector)checkedListBoxAutoConfigDetectors.Items[_currentDetIndex++];
                        if (_port.IniFileManager.IniFileStatus(det.FWPDID, det.BHFamily) != IniFile.Status.IsFull)
                        {
                            _TXstate = AutoConfigTXState.TX_ReadIniFile;
                            _port.IniFileManager.ReadIniFile(det);
                        }
                        else
                        {
                            _TXstate = AutoConfigTXState.TX_ReadIniFile;
                            ResetTimer(TXTimerShort);
                        }
                    }
                    break;

                case AutoConfigTXState.TX_CloseInvoke:
                    det = (Detector)checkedListBoxAutoConfigDetectors.Items[_currentDetIndex++];
                    // Here the closing sequence leads to TX_SetCommonFrequency rather than to
                    // TX_Complete.
                    byte[] closingMsg = new byte[] { 0xff, det.IDOfDetector, 0xb1, 0x02, 0x01, 0x05, 0x00 };
                    det.AddChecksum(closingMsg);
                    det.SendRawMsgASync(closingMsg);
                    if (_currentDetIndex == checkedListBoxAutoConfigDetectors.Items.Count)
                    {
                        _TXstate = AutoConfigTXState.TX_SetCommonFrequency;
                        _currentDetIndex = 0;
                        ResetTimer(TXTimerShort);
                    }
                    else
                    {
                        _TXstate = AutoConfigTXState.TX_CloseInvoke;
                    }
                    break;

                case AutoConfigTXState.TX_SetBlanking:
                    det = (Detector)checkedListBoxAutoConfigDetectors.Items[_currentDetIndex++];
                    // Same blanking rule as AutoConfigCB: 6000 gives 1500.
                    bkgvalue = (int)_bkgDist[det];
                    bkgvalue =  bkgvalue - 4500;

                    if (bkgvalue < 800 || det.BHCustomerID == 29)
                    {
                        bkgvalue = 800;                     // minimum in HW2.2
                    }
                    DetParam param = det.IniFile.GetParamByID(15);
                    float blankingOutput = ((bkgvalue * ((param.scaleMultiplier == 0) ? 1L : param.scaleMultiplier) / (((param.scaleDivisor == 0) ? 1L : param.scaleDivisor)) + param.scaleOffset));
                    _lastWritten.set(det.IDOfDetector, 15, bkgvalue);
                    det.SetRawParamAsync(15, bkgvalue);
                    Output(string.Format(Resources.String76, det.ToString(), blankingOutput.ToString("F2") + " " + param.paramUnits ), true);
                    _TXstate = AutoConfigTXState.TX_SetBlanking;
                    if (_currentDetIndex == checkedListBoxAutoConfigDetectors.Items.Count)
                    {
                        _currentDetIndex = 0;
                        _TXstate = AutoConfigTXState.TX_SetAppData;
                    }
                    break;

                case AutoConfigTXState.TX_SetvFactor:
                    det = (Detector)checkedListBoxAutoConfigDetectors.Items[_currentDetIndex++];
                    // Convert.ToByte throws for text that is not a number from 0 to 255.
                    bkgvalue = System.Convert.ToByte(textBoxAutoConfigVCorrection.Text);

                    _lastWritten.set(det.IDOfDetector, 7, bkgvalue);
                    Output(string.Format(Resources.String93, det.ToString(), bkgvalue.ToString()), true);
                    _TXstate = AutoConfigTXState.TX_SetvFactor;
                    det.SetRawParamAsync(7, bkgvalue);   
                    if (_currentDetIndex == checkedListBoxAutoConfigDetectors.Items.Count)
                    {
                        _currentDetIndex = 0;
                        _TXstate = AutoConfigTXState.TX_Complete;
                    }
                    break;
                default:
                    break;
            }
         }

        /// <summary>
        /// Step function for every firmware other than 100 up to revision 41. Order: operation mode 0 on
        /// every detector, a 25 s wait, slave sync flags, background measurement launch, wait for
        /// ready, target frequencies and the lowest of them, actual frequencies, common target
        /// write, background distances, blanking, master/slave roles, IR masks, application bytes,
        /// a 25 s wait, final sync check on all detectors, complete. Once _success is false, the
        /// role and IR-mask steps jump to TX_Complete. TX_ReadIniFile and TX_GetAppData run before
        /// Start.
        /// </summary>
        private void AutoConfigCBRev42ff(AutoConfigTXState txstate)
        {
            int freqvalue=0;
            int bkgvalue = 0;
            Detector det = null;

            if (txstate == AutoConfigTXState.TX_None)
            {
                return;
            }
            _TXstate = AutoConfigTXState.TX_None;
            switch (txstate)
            {
                case AutoConfigTXState.TX_FirstState:
                case AutoConfigTXState.TX_SetAllMaster:
                    // Phase one: operation mode 0 on each detector, one per 2000 tick; _success
                    // and the wait counter are reset here, at the start of a run or after Retry.
                    if (_currentDetIndex < checkedListBoxAutoConfigDetectors.Items.Count)
                    {
                        _syncCheckWaitCount = 0;
                        _success = true;
                        _TXstate = AutoConfigTXState.TX_SetAllMaster;
                        det = (Detector)checkedListBoxAutoConfigDetectors.Items[_currentDetIndex++];
                        _lastWritten.set(det.IDOfDetector, _uniqueIDUSOperationMode, 0);
                        Output(string.Format(Resources.String74, det.ToString()), true);
                        det.SetRawParamAsync(_uniqueIDUSOperationMode, 0);
                        ResetTimer(TXTimerIntervalProcess);

                    }
                    else
                    {
                        // After the last write the progress bar starts and the slave sync wait
                        // begins with a cleared _syncAlarm.
                        _currentDetIndex = 0;
                        Output(Resources.String177, true);
                        SetupProgressBar();
                        UpdateProgressBar(_syncCheckWaitCount);
                        _syncAlarm.Clear();
                        _TXstate = AutoConfigTXState.TX_ReadSlaveSync;
                        this.ResetTimer(1000);
                    }
                    
                    break;

                case AutoConfigTXState.TX_ReadSlaveSync:
                    // Counts SecondsDelayForSyncCheck ticks of 1000: tick 5 of 25 shows 20
                    // percent.
                    if (_syncCheckWaitCount < SecondsDelayForSyncCheck)
                    {
                        _syncCheckWaitCount++;
                        UpdateProgressBar(_syncCheckWaitCount * 100 / SecondsDelayForSyncCheck);
                        _TXstate = AutoConfigTXState.TX_ReadSlaveSync;
                        this.ResetTimer(1000);
                    }
                    else
                    {
                        UpdateProgressBar(-1);
                        // Complete when each detector except the master has answered (Items.Count
                        // - 1 entries, none still 0xff); with a single detector this holds as soon
                        // as the wait ends.
                        if (_syncAlarm.Count == checkedListBoxAutoConfigDetectors.Items.Count - 1 && !_syncAlarm.ContainsValue(0xff))
                        {
                            bool alarm = false;
                            List<Detector> syncAlarmList = new List<Detector>();
                            foreach (Detector d in _syncAlarm.Keys)
                            {
                                // Non-short-circuit OR; once set, alarm stays true.
                                if (_syncAlarm[d] != 0 | alarm)
                                {
                                    alarm = true;
                                }
                                if (_syncAlarm[d] != 0)
                                {
                                    Output(String.Format(Resources.String172, d.ToString()), true);
                                    syncAlarmList.Add(d);
                                }
                                else
                                {
                                    Output(String.Format(Resources.String173, d.ToString()), true);
                                }
                            }
                            if (alarm)
                            {
                                if (syncAlarmList.Count == 1)
                                {
                                    Output(String.Format(Resources.String178, syncAlarmList[0].ToString()), true);
                                }
                                else
                                if (syncAlarmList.Count > 1)
                                {
                                    // Builds an ID list such as "3, 5" for the message naming
                                    // several detectors and the master.
                                    string s = string.Empty;
                                    foreach (Detector d in syncAlarmList)
                                    {
                                        if (s != string.Empty)
                                        {
                                            s += ", ";
                                        }
                                        s += d.IDOfDetector.ToString();
                                    }
                                    Output(String.Format(Resources.String179, s, _master.IDOfDetector.ToString()), true);
                                }
                                _success = false;
                            }
                            
                            
                            // A sync alarm skips the measurement; the role step then sees _success
                            // false and goes to TX_Complete, which reports failure.
                            if (_success)
                            {
                                _TXstate = AutoConfigTXState.TX_LaunchUSBackgroundMeasurement;
                            }
                            else
                            {
                                _TXstate = AutoConfigTXState.TX_SetMasterSlaveConfiguration;
                            }
                            _currentDetIndex = 0;
                            ResetTimer(TXTimerShort);
                        }
                        else
                        {
                            // Polling: the master is skipped with an immediate tick, each slave
                            // gets a 0xff placeholder and is asked while any placeholder remains;
                            // answers arrive through d_ParamValueUpdate.
                            if (_currentDetIndex == checkedListBoxAutoConfigDetectors.Items.Count)
                            {
                                _currentDetIndex = 0;
                            }
                            det = (Detector)checkedListBoxAutoConfigDetectors.Items[_currentDetIndex++];

                            if (det != _master)
                            {
                                if (!_syncAlarm.ContainsKey(det))
                                {
                                    _syncAlarm.Add(det, 0xff);
                                }
                                if (_syncAlarm.ContainsValue(0xff))
                                {

                                    SendInquiryforParamValueByID(det, _uniqueIDSyncFlag, 100);
                                }
                                _TXstate = AutoConfigTXState.TX_ReadSlaveSync;
                                ResetTimer(TXTimerIntervalProcess);
                            }
                            else
                            {
                                _TXstate = AutoConfigTXState.TX_ReadSlaveSync;
                                ResetTimer(0);
                            }
                        }

                    }
                    break;

                case AutoConfigTXState.TX_LaunchUSBackgroundMeasurement:
                    if (_currentDetIndex < checkedListBoxAutoConfigDetectors.Items.Count)
                    {
                        det = (Detector)checkedListBoxAutoConfigDetectors.Items[_currentDetIndex++];
                        // Parameter 260 = 1 on each detector, 2000 apart.
                        _lastWritten.set(det.IDOfDetector, 260, 0x01);
                        det.SetRawParamAsync(260, 1);
                        Output(string.Format(Resources.String78, det.ToString()), true);
                        _TXstate = AutoConfigTXState.TX_LaunchUSBackgroundMeasurement;
                        ResetTimer(TXTimerIntervalProcess);
                    }
                    else
                    {
                        // All launched: the readiness wait starts now.
                        _currentDetIndex = 0;
                        _detReady.Clear();
                        _before = DateTime.Now;
                        _TXstate = AutoConfigTXState.TX_WaitForUSBkgMeasurementComplete;
                        ResetTimer(TXTimerShort);
                    }
                    break;
                   
                case AutoConfigTXState.TX_WaitForUSBkgMeasurementComplete:
                    if (_currentDetIndex == checkedListBoxAutoConfigDetectors.Items.Count)
                    {
                        _currentDetIndex = 0;
                    }
                    det = (Detector)checkedListBoxAutoConfigDetectors.Items[_currentDetIndex++];
                    if (!_detReady.ContainsKey(det))
                    {
                        _detReady.Add(det, false);
                    }
                    TimeSpan elapsed = DateTime.Now - _before;
                    // Same readiness wait as the older step functions but with 90 seconds and a
                    // 2000 tick per inquiry; the timeout also sets _success false before throwing.
                    if (elapsed.TotalSeconds > 90 && _detReady.ContainsValue(false))
                    {
                        int counter = 0;
                        string s = ": ";

                        for (int i = 0; i < _detReady.Count; i++)
                        {
                            Detector d = (Detector)checkedListBoxAutoConfigDetectors.Items[i];
                            if (_detReady.ContainsKey(d))
                            {
                                if (!_detReady[d])
                                {
                                    s = s + d.IDOfDetector.ToString() + ", ";
                                    counter++;
                                }
                            }
                        }
                        s = s.Substring(0, s.Length - 2);
                        _success = false;
                        throw new ELRIVANException(String.Format(Resources.String111, s));
                    }
                    else
                    if (_detReady.ContainsValue(false))
                    {
                        while (_detReady[det])
                        {
                            if (_currentDetIndex == checkedListBoxAutoConfigDetectors.Items.Count)
                            {
                                _currentDetIndex = 0;
                            }
                            det = (Detector)checkedListBoxAutoConfigDetectors.Items[_currentDetIndex++];
                        }
                        Output(string.Format(Resources.String79, det.ToString()), true);
                        SendInquiryforParamValueByID(det, _uniqueIDUSStateManager, 100);
                        _TXstate = AutoConfigTXState.TX_WaitForUSBkgMeasurementComplete;
                        ResetTimer(TXTimerIntervalProcess);
                    }
                    else
                    {
                       // 100 is the starting value the smallest target must undercut.
                       _currentDetIndex = 0;
                        _lowestUSFrequency = 100;
                        _usFrequencyTarget.Clear();
                        _TXstate = AutoConfigTXState.TX_ReadUSFrequencyTarget;
                        ResetTimer(TXTimerShort);
                    }
                    break;

                // Polls parameter 172 until each detector has a non-zero target, then logs each,
                // finds the lowest and counts how many share it: targets 20, 18 and 18 give 18
                // shared by 2.
                case AutoConfigTXState.TX_ReadUSFrequencyTarget:
                    if (_currentDetIndex == checkedListBoxAutoConfigDetectors.Items.Count)
                    {
                        _currentDetIndex = 0;
                    }
                    det = (Detector)checkedListBoxAutoConfigDetectors.Items[_currentDetIndex++];
                    
                    if (!_usFrequencyTarget.ContainsKey(det))
                    {
                        _usFrequencyTarget.Add(det, 0);
                    }
                    
                    if (_usFrequencyTarget.ContainsValue(0))
                    {
                        SendInquiryforParamValueByID(det, 172, 100);
                        _TXstate = AutoConfigTXState.TX_ReadUSFrequencyTarget;
                        ResetTimer(TXTimerShort);
                    }
                    else
                    {
                        Detector detLowestPeriod = null;
                        int countLowestPeriod = 1;
                        foreach (Detector d in checkedListBoxAutoConfigDetectors.Items)
                        {
                            Output(String.Format(Resources.String166, d.ToString(), d.DetParamValues[172].ToString()),true);
                            if (_usFrequencyTarget[d] < _lowestUSFrequency)
                            {
                                _lowestUSFrequency = _usFrequencyTarget[d];
                                detLowestPeriod = d;
                                countLowestPeriod = 1;
                            }
                            else if (_lowestUSFrequency == _usFrequencyTarget[d])
                            {
                                countLowestPeriod++;
                            }
                        }
                        if (countLowestPeriod < 2)
                        {
                            Output(String.Format(Resources.String168, detLowestPeriod.ToString(), _lowestUSFrequency), true);
                        }
                        else
                        {
                            Output(String.Format(Resources.String176, countLowestPeriod, _lowestUSFrequency),true);
                        }
                        // With tunnel mode on, a common frequency above 16 is lowered to 16.
                        if (_lowestUSFrequency > 16 && rbTunnelOn.Checked)
                        {
                            Output(Resources.String469, true);
                            _lowestUSFrequency = 16;
                        }
                        _usFrequencyActual.Clear();
                        _currentDetIndex = 0;
                        _TXstate = AutoConfigTXState.TX_ReadUSFrequencyActual;
                        ResetTimer(TXTimerIntervalProcess);
                    }

                    break;

                    
                // Polls parameter 174 the same way, then compares the actual frequencies and logs
                // one mismatch message at the first difference; the run continues in both cases.
                case AutoConfigTXState.TX_ReadUSFrequencyActual:
                    if (_currentDetIndex == checkedListBoxAutoConfigDetectors.Items.Count)
                    {
                        _currentDetIndex = 0;
                    }
                    det = (Detector)checkedListBoxAutoConfigDetectors.Items[_currentDetIndex++];
                    
                    if (!_usFrequencyActual.ContainsKey(det))
                    {
                        _usFrequencyActual.Add(det, 0);
                    }
                    
                    if (_usFrequencyActual.ContainsValue(0))
                    {
                        SendInquiryforParamValueByID(det, 174, 100);
                        _TXstate = AutoConfigTXState.TX_ReadUSFrequencyActual;
                        ResetTimer(TXTimerShort);
                    }
                    else
                    {
                        int actualPeriod = 0;

                        foreach (Detector d in checkedListBoxAutoConfigDetectors.Items)
                        {
                            Output(String.Format(Resources.String167, d.ToString(), d.DetParamValues[174].ToString()), true);
                            try
                            {
                                if (actualPeriod == 0)
                                {
                                    actualPeriod = _usFrequencyActual[d];
                                }
                                else if (actualPeriod != _usFrequencyActual[d])
                                {
                                    Output(Resources.String171, true);
                                    

                                    break;
                                }
                            }
                            catch (KeyNotFoundException)
                            {
                                _TXstate = AutoConfigTXState.TX_ReadUSFrequencyActual;
                                ResetTimer(TXTimerShort);
                            }
                        }
                     
                        _TXstate = AutoConfigTXState.TX_SetCommonFrequency;
                        _currentDetIndex = 0;
                        ResetTimer(TXTimerIntervalProcess);
                    }
                    break;

                // Writes the common frequency to each detector's _uniqueIDUSFrequencyTarget,
                // converted to raw by that detector's DoubleToRaw; after the last one the
                // background distances are cleared and read.
                case AutoConfigTXState.TX_SetCommonFrequency:

                    if (_currentDetIndex == checkedListBoxAutoConfigDetectors.Items.Count)
                    {
                        _currentDetIndex = 0;
                        _TXstate = AutoConfigTXState.TX_ReadUSBkgDistances;
                        _bkgDist.Clear();
                        Output(Resources.String359, true);
                        ResetTimer(TXTimerShort);
                    }
                    else
                    {
                        det = (Detector)checkedListBoxAutoConfigDetectors.Items[_currentDetIndex++];

                        bkgvalue = (int)(det.DetParamValues[_uniqueIDUSFrequencyTarget].DoubleToRaw(_lowestUSFrequency));

                        // If the raw value is below the largest restricted lower limit, the limit
                        // is written instead and the logged frequency recomputed: a limit of 20000
                        // gives 500000 / 20000 = 25.
                        int usFrequencyFromRestriction = GetUSFrequencyFromRestriction(checkedListBoxAutoConfigDetectors.Items);
                        if ( bkgvalue < usFrequencyFromRestriction)
                        {
                            bkgvalue = usFrequencyFromRestriction;
                            int bkgValueAsLimits = System.Convert.ToInt32(bkgvalue);
                            double freq = Math.Round(500000.0f / bkgValueAsLimits,0);
                            _lowestUSFrequency = System.Convert.ToInt32(freq);
                            if (_listOfDetectorsWithUSRestriction.Count == 1)
                            {
                                Output(String.Format(Resources.String428, _listOfDetectorsWithUSRestriction[0].IDOfDetector.ToString(), _lowestUSFrequency), true);
                            }
                            else
                                if (_listOfDetectorsWithUSRestriction.Count > 1 )
                                {
                                    Output(String.Format(Resources.String429, MakeDetectorIDListString(_listOfDetectorsWithUSRestriction), _lowestUSFrequency), true);
                                }
                        }

                        _lastWritten.set(det.IDOfDetector, _uniqueIDUSFrequencyTarget, bkgvalue);
                        det.SetRawParamAsync(_uniqueIDUSFrequencyTarget, bkgvalue);

                        Output(string.Format(Resources.String76, det.ToString(), _lowestUSFrequency.ToString("N0")), true);

                        _TXstate = AutoConfigTXState.TX_SetCommonFrequency;
                        ResetTimer(TXTimerShort);
                    }
                    break;

                // Polls parameter 169 for each detector until no 0 entry remains; once all are
                // known each distance is written back to parameter 169 as text and logged.
                case AutoConfigTXState.TX_ReadUSBkgDistances:
                    if (_currentDetIndex == checkedListBoxAutoConfigDetectors.Items.Count)
                    {
                        _currentDetIndex = 0;
                    }
                    det = (Detector)checkedListBoxAutoConfigDetectors.Items[_currentDetIndex++];
                    
                    if (!_bkgDist.ContainsKey(det))
                    {
                        _bkgDist.Add(det, 0);
                    }
                    
                    if (_bkgDist.ContainsValue(0))
                    {
                        if (!_retryCounter.ContainsKey(det))
                        {
                            _retryCounter.Add(det, 0);
                        }
                        // More than cMaxRetries inquiries for one detector ends the run as failed.
                        if (_retryCounter[det] > cMaxRetries)
                        {
                            Output(String.Format(Resources.String360, det.ToString(), Environment.NewLine), true);
                            _TXstate = AutoConfigTXState.TX_Complete;
                            _success = false;
                        }
                        else
                        {
                            _retryCounter[det]++;
                            SendInquiryforParamValueByID(det, 169, 0);
                            _TXstate = AutoConfigTXState.TX_ReadUSBkgDistances;
                        }
                        ResetTimer(TXTimerShort);
                    }
                    else
                    {
                        foreach (Detector d in checkedListBoxAutoConfigDetectors.Items)
                        {
                            // "#.##" drops a leading zero and trailing zeros: 5230 becomes "5.23",
                            // 400 becomes ".4", 5000 becomes "5"; the decimal separator follows
                            // the current culture.
                            d.SetFormattedParamAsync(169, (_bkgDist[d] / 1000.0f).ToString("#.##"));
                            Output(string.Format(Resources.String80, d.ToString(), (_bkgDist[d] / 1000.0f).ToString("#.##")), true);
                        }
                        _TXstate = AutoConfigTXState.TX_ReadBlanking;
                        _currentDetIndex = 0;
                        ResetTimer(TXTimerShort);
                    }
                    break;

                // Polls parameter 190 until each detector has a non-zero blanking distance, then
                // logs them.
                case AutoConfigTXState.TX_ReadBlanking:
                    if (_currentDetIndex == checkedListBoxAutoConfigDetectors.Items.Count)
                    {
                        _currentDetIndex = 0;
                    }
                    det = (Detector)checkedListBoxAutoConfigDetectors.Items[_currentDetIndex++];
                    
                    if (!_blankingDist.ContainsKey(det))
                    {
                        _blankingDist.Add(det, 0);
                    }
                    
                    if (_blankingDist.ContainsValue(0))
                    {
                        SendInquiryforParamValueByID(det, 190, 100);
                        _TXstate = AutoConfigTXState.TX_ReadBlanking;
                        ResetTimer(TXTimerShort);
                    }
                    else
                    {
                        foreach (Detector d in checkedListBoxAutoConfigDetectors.Items)
                        {
                            Output(String.Format(Resources.String212, d.ToString(), d.DetParamValues[190].ToString()), true);
                        }
                        _TXstate = AutoConfigTXState.TX_SetMasterSlaveConfiguration;
                        _currentDetIndex = 0;
                        ResetTimer(TXTimerShort);
                    }
                    break;

                // Final roles: master 0, others 1, one per 2000 tick; afterwards IR masks on
                // success, otherwise TX_Complete.
                case AutoConfigTXState.TX_SetMasterSlaveConfiguration:
                    if (_currentDetIndex == checkedListBoxAutoConfigDetectors.Items.Count)
                    {
                        if (_success)
                        {
                            _TXstate = AutoConfigTXState.TX_WriteIRMask;
                        }
                        else
                        {
                            _TXstate = AutoConfigTXState.TX_Complete;
                        }
                        _currentDetIndex = 0;
                        ResetTimer(TXTimerShort);
                    }
                    else
                    {
                        det = (Detector)checkedListBoxAutoConfigDetectors.Items[_currentDetIndex++];
                        if (det == _master)
                        {
                            _lastWritten.set(det.IDOfDetector, _uniqueIDUSOperationMode, 0);
                            Output(string.Format(Resources.String74, det.ToString()), true);
                            det.SetRawParamAsync(_uniqueIDUSOperationMode, 0);
                        }
                        else
                        {
                            _lastWritten.set(det.IDOfDetector, _uniqueIDUSOperationMode, 1);
                            Output(string.Format(Resources.String75, det.ToString()), true);
                            det.SetRawParamAsync(_uniqueIDUSOperationMode, 1);
                        }
                        _TXstate = AutoConfigTXState.TX_SetMasterSlaveConfiguration;
                        ResetTimer(TXTimerIntervalProcess);
                    }
                    break;

                // Writes the stored mask where supported; the log line stays open until
                // d_WriteParamSucceeded adds "success" and re-arms the timer, while unsupported
                // detectors get a note and a 2000 tick.
                case AutoConfigTXState.TX_WriteIRMask:
                    if (_currentDetIndex == checkedListBoxAutoConfigDetectors.Items.Count)
                    {
                        if (_success)
                        {
                            _TXstate = AutoConfigTXState.TX_SetAppData;
                        }
                        else
                        {
                            _TXstate = AutoConfigTXState.TX_Complete;
                        }
                        _currentDetIndex = 0;
                        ResetTimer(TXTimerShort);
                    }
                    else
                    {
                        det = (Detector)checkedListBoxAutoConfigDetectors.Items[_currentDetIndex++];
                        if (DetectorSupportsIRMasking(det))
                        {
                            Output("Writing IR Mask " + GetIRMask(det) + " to detector " + det.ToString() + " ...", false);
                            _TXstate = AutoConfigTXState.TX_WriteIRMask;
                            det.SetRawParamAsync(_uniqudIDIRChannelMask, _irChannelMask[det]);
                        }
                        else
                        {
                            Output("Detector " + det.ToString() + " does not support this feature.", true);
                            _TXstate = AutoConfigTXState.TX_WriteIRMask;
                            ResetTimer(TXTimerIntervalProcess);
                        }
                    }
                    break;

                // Writes one application byte per tick and marks it notSet until a write event
                // answers.
                case AutoConfigTXState.TX_SetAppData:
                    if (_currentDetIndex < checkedListBoxAutoConfigDetectors.Items.Count)
                    {
                        det = (Detector)checkedListBoxAutoConfigDetectors.Items[_currentDetIndex++];
                        if (_appBitWrittenSuccess.ContainsKey(det))
                        {
                            _appBitWrittenSuccess[det] = TriState.notSet;
                        }
                        else
                        {
                            _appBitWrittenSuccess.Add(det, TriState.notSet);
                        }

                        // Detector types 0, 1, 2 and 11 get an extra note when length or lane
                        // information is switched on.
                        bool lengthClasses = (det.BHDetType == 0 || det.BHDetType == 1 || det.BHDetType == 2 || (det.BHDetType == 11));
                        int val = 0;                                // initialize

                        // Bits 0x01, 0x10 and 0x80 come from the byte read from the detector, the
                        // rest from the form: read 0x91 with km/h, length on and the others off
                        // gives 0x01 + 0x04 + 0x10 + 0x80 = 0x95.
                        val += _appBitList[det] & 1;                // retain custom bits
                        val += radioButtonMph.Checked ? 2 : 0;
                        val += rbTLSLengthOn.Checked ? 4 : 0;
                        val += rbWWDAutoResetOn.Checked ? 8 : 0;
                        val += _appBitList[det] & 0x10;             // retain custom bits
                        val += rbTLSCode9On.Checked ? 0x20 : 0;
                        val += rbLaneInfoOn.Checked ? 0x40 : 0;
                        val += _appBitList[det] & 0x80;             // retain custom bits
                        _lastWritten.set(det.IDOfDetector, 8, val);
                        Output(string.Format(Resources.String83, det.ToString()), true);
                        Output(string.Format(Resources.String84, (radioButtonMph.Checked) ? Resources.String92 : Resources.String91), true);
                        Output(string.Format(Resources.String85, (rbWWDAutoResetOn.Checked) ? Resources.String89 : Resources.String90), true);
                        Output(string.Format(Resources.String86, (rbTLSCode9On.Checked) ? Resources.String89 : Resources.String90), true);
                        Output(String.Format(Resources.String470,(rbTunnelOn.Checked)? Resources.String89 : Resources.String90), true);
                        if (lengthClasses)
                        {
                            if (rbTLSLengthOn.Checked || rbLaneInfoOn.Checked)
                            {
                                Output(String.Format(Resources.String366, Environment.NewLine), true);
                            }
                        }
                        Output(string.Format(Resources.String87, (rbTLSLengthOn.Checked) ? Resources.String89 : Resources.String90), true);
                        Output(string.Format(Resources.String88, (rbLaneInfoOn.Checked) ? Resources.String89 : Resources.String90), true);
                        det.SetRawParamAsync(_uniqueIDApplikationByte, val);
                        // Customers 30 and 31 also get the trigger speed in km/h from the Tag,
                        // rounded to a byte.
                        if (det.BHCustomerID == 30 || det.BHCustomerID == 31)
                        {
                            if (det.BHCustomerID == 30)
                            {
                                Output(String.Format(Resources.String545, tbTriggerVMax.Text, label12.Text), true);
                            }
                            else
                            {
                                Output(String.Format(Resources.String546, tbTriggerVMax.Text, label12.Text), true);
                            }
                            det.SetRawParamAsync(111, System.Convert.ToByte(tbTriggerVMax.Tag));
                        }
                        _TXstate = AutoConfigTXState.TX_SetAppData;
                    }
                    else
                    {
                        // After the last write the step repeats every 250 until each write has an
                        // outcome; a setFalse fails the run, otherwise the final sync wait starts.
                        if (_appBitWrittenSuccess.ContainsValue(TriState.notSet))
                        {
                            _TXstate = AutoConfigTXState.TX_SetAppData;
                        }
                        else
                            if (_appBitWrittenSuccess.ContainsValue(TriState.setFalse))
                            {
                                _success = false;
                                _TXstate = AutoConfigTXState.TX_Complete;
                            }
                            else
                            {
                                _currentDetIndex = 0;
                                Output(Resources.String177, true);
                                SetupProgressBar();
                                UpdateProgressBar(_syncCheckWaitCount);
                                _syncAlarm.Clear();
                                _syncCheckWaitCount = 0;
                                _TXstate = AutoConfigTXState.TX_ReadAllSyncFinalTest;
                                this.ResetTimer(1000);
                            }
                        ResetTimer(TXTimerShort);
                    }
                    break;

                case AutoConfigTXState.TX_ReadAllSyncFinalTest:
                    // Same wait and evaluation as TX_ReadSlaveSync, but the master is polled too,
                    // so all Items.Count detectors must answer; the result only changes _success
                    // before TX_Complete.
                    if (_syncCheckWaitCount < SecondsDelayForFinalSyncCheck)
                    {
                        _syncCheckWaitCount++;
                        UpdateProgressBar(_syncCheckWaitCount * 100 / SecondsDelayForFinalSyncCheck);
                        _TXstate = AutoConfigTXState.TX_ReadAllSyncFinalTest;
                        this.ResetTimer(1000);
                    }
                    else
                    {
                        UpdateProgressBar(-1);
                        if (_syncAlarm.Count == checkedListBoxAutoConfigDetectors.Items.Count && !_syncAlarm.ContainsValue(0xff))
                        {
                            bool alarm = false;
                            List<Detector> syncAlarmList = new List<Detector>();
                            foreach (Detector d in _syncAlarm.Keys)
                            {
                                if (_syncAlarm[d] != 0 | alarm)
                                {
                                    alarm = true;
                                }
                                if (_syncAlarm[d] != 0)
                                {
                                    Output(String.Format(Resources.String172, d.ToString()), true);
                                    syncAlarmList.Add(d);
                                }
                                else
                                {
                                    Output(String.Format(Resources.String173, d.ToString()), true);
                                }
                            }
                            if (alarm)
                            {
                                if (syncAlarmList.Count == 1)
                                {
                                    Output(String.Format(Resources.String178, syncAlarmList[0].ToString()), true);
                                }
                                else
                                if (syncAlarmList.Count > 1)
                                {
                                    string s = string.Empty;
                                    foreach (Detector d in syncAlarmList)
                                    {
                                        if (s != string.Empty)
                                        {
                                            s += ", ";
                                        }
                                        s += d.IDOfDetector.ToString();
                                    }
                                    Output(String.Format(Resources.String179, s, _master.IDOfDetector.ToString()), true);
                                }
                                _success = false;
                            }


                            _TXstate = AutoConfigTXState.TX_Complete;
                            _currentDetIndex = 0;
                            ResetTimer(TXTimerShort);
                        }
                        else
                        {
                            if (_currentDetIndex == checkedListBoxAutoConfigDetectors.Items.Count)
                            {
                                _currentDetIndex = 0;
                            }
                            det = (Detector)checkedListBoxAutoConfigDetectors.Items[_currentDetIndex++];
                            if (!_syncAlarm.ContainsKey(det))
                            {
                                _syncAlarm.Add(det, 0xff);
                            }
                            if (_syncAlarm.ContainsValue(0xff))
                            {

                                SendInquiryforParamValueByID(det, _uniqueIDSyncFlag, 100);
                            }
                            _TXstate = AutoConfigTXState.TX_ReadAllSyncFinalTest;
                            ResetTimer(TXTimerIntervalProcess);

                        }
                    }
                    break;
                
                // Reports the result, writes the commissioned bit of each listed detector from
                // _success, and stops the chain.
                case AutoConfigTXState.TX_Complete:
                    if (_success)
                    {
                        _ACState = AutoConfigState.AC_Completed_Success;
                        CloseLogAndUpdateButtons(true, Resources.String95);
                    }
                    else
                    {
                        _ACState = AutoConfigState.AC_Completed_Failed;
                        CloseLogAndUpdateButtons(false, Resources.String180);
                    }
                    foreach (Detector d in checkedListBoxAutoConfigDetectors.Items)
                    {
                        d.SetCommissionedBit(_success);
                    }
                    _TXstate = AutoConfigTXState.TX_None;
                   
                    break;
                // Before the start: asks each online detector for its application byte, its IR
                // mask when supported and parameter 111 for customers 30 and 31; an offline
                // detector ends the dialog as failed through TX_Complete. After the last one the
                // selected detector's values are shown and the suppress flags released.
                case AutoConfigTXState.TX_GetAppData:
                    if (_currentDetIndex == checkedListBoxAutoConfigDetectors.Items.Count)
                    {
                        _currentDetIndex = 0;
                        _TXstate = AutoConfigTXState.TX_None;
                        // Calling the selection handler directly fills the radio buttons and IR
                        // checkboxes from the collected answers.
                        checkedListBoxAutoConfigDetectors_SelectedIndexChanged(null, null);
                        _suppressLengthRadioButtonHandler = false;
                        _suppressSyncTimerRadioButtonHandler = false;
                        _suppressRadioButtonUpdate = false;
                    }
                    else
                    {
                        _suppressLengthRadioButtonHandler = true;
                        _suppressSyncTimerRadioButtonHandler = true;
                        _suppressRadioButtonUpdate = true;
                        det = (Detector)checkedListBoxAutoConfigDetectors.Items[_currentDetIndex++];
                        if (det.OnlineStatus != DetectorOnlineStatus.Offline)
                        {
                            SendInquiryforParamValueByID(det, _uniqueIDApplikationByte, 100);
                            if (DetectorSupportsIRMasking(det))
                            {
                                SendInquiryforParamValueByID(det, _uniqudIDIRChannelMask, 100);
                            }
                            if (det.BHCustomerID == 30 || det.BHCustomerID == 31)
                            {
                                SendInquiryforParamValueByID(det, 111, 100);
                            }
                            _TXstate = AutoConfigTXState.TX_GetAppData;
                        }
                        else
                        {
                             MessageBox.Show(string.Format(Resources.String253, det.ToString()), Resources.String100);
                            _ACState = AutoConfigState.AC_Completed_Failed;
                            _success = false;
                            CloseLogAndUpdateButtons(false, Resources.String180);
                            _TXstate = AutoConfigTXState.TX_Complete;
                        }
                    }
                    // When the list is done _TXstate is TX_None, so this call does nothing and the
                    // chain stops.
                    ResetTimer(TXTimerShort);
                    break;
                
                case AutoConfigTXState.TX_GetvFactor:
                    det =  (Detector)checkedListBoxAutoConfigDetectors.Items[checkedListBoxAutoConfigDetectors.SelectedIndex];
                    SendInquiryforParamValueByID(det, _uniqueIDvFaktor, 100);
                    _TXstate = AutoConfigTXState.TX_GetvFactor;
                    break;

                // Starts loading the first detector still missing its ini file; no timer is armed
                // here, IniFileManager_ProcessComplete re-arms it.
                case AutoConfigTXState.TX_ReadIniFile:
                    if (_listOfDetectorsThatNeedInifile.Count > 0 && _listOfDetectorsThatNeedInifile[0].IniFile.IniFileStatus != IniFile.Status.IsFull)
                    {
                        Output(string.Format(Resources.String298, _listOfDetectorsThatNeedInifile[0].ToString()), true); 
                        _port.IniFileManager.ReadIniFile(_listOfDetectorsThatNeedInifile[0]);
                    }
                    break;

                case AutoConfigTXState.TX_CloseInvoke:
                    det = (Detector)checkedListBoxAutoConfigDetectors.Items[_currentDetIndex++];
                    byte[] closingMsg = new byte[] { 0xff, det.IDOfDetector, 0xb1, 0x02, 0x01, 0x05, 0x00 };
                    det.AddChecksum(closingMsg);
                    det.SendRawMsgASync(closingMsg);
                    if (_currentDetIndex == checkedListBoxAutoConfigDetectors.Items.Count)
                    {
                        _TXstate = AutoConfigTXState.TX_SetCommonFrequency;
                        _currentDetIndex = 0;
                        ResetTimer(TXTimerShort);
                    }
                    else
                    {
                        _TXstate = AutoConfigTXState.TX_CloseInvoke;
                    }
                    break;

                // Same blanking rule as AutoConfigCB: 6000 gives 1500.
                case AutoConfigTXState.TX_SetBlanking:
                    det = (Detector)checkedListBoxAutoConfigDetectors.Items[_currentDetIndex++];
                    bkgvalue = (int)_bkgDist[det];
                    bkgvalue =  bkgvalue - 4500;

                    if (bkgvalue < 800 || det.BHCustomerID == 29)
                    {
                        bkgvalue = 800;                     // minimum in HW2.2
                    }
                    DetParam param = det.IniFile.GetParamByID(15);
                    float blankingOutput = ((bkgvalue * ((param.scaleMultiplier == 0) ? 1L : param.scaleMultiplier) / (((param.scaleDivisor == 0) ? 1L : param.scaleDivisor)) + param.scaleOffset));
                    _lastWritten.set(det.IDOfDetector, 15, bkgvalue);
                    det.SetRawParamAsync(15, bkgvalue);
                    Output(string.Format(Resources.String76, det.ToString(), blankingOutput.ToString("F2") + " " + param.paramUnits ), true);
                    _TXstate = AutoConfigTXState.TX_SetBlanking;
                    if (_currentDetIndex == checkedListBoxAutoConfigDetectors.Items.Count)
                    {
                        _currentDetIndex = 0;
                        _TXstate = AutoConfigTXState.TX_SetAppData;
                    }
                    break;

                case AutoConfigTXState.TX_SetvFactor:
                    det = (Detector)checkedListBoxAutoConfigDetectors.Items[_currentDetIndex++];
                    bkgvalue = System.Convert.ToByte(textBoxAutoConfigVCorrection.Text);

                    _lastWritten.set(det.IDOfDetector, 7, bkgvalue);
                    Output(string.Format(Resources.String93, det.ToString(), bkgvalue.ToString()), true);
                    _TXstate = AutoConfigTXState.TX_SetvFactor;
                    det.SetRawParamAsync(7, bkgvalue);   
                    if (_currentDetIndex == checkedListBoxAutoConfigDetectors.Items.Count)
                    {
                        _currentDetIndex  = 0;
                        _TXstate = AutoConfigTXState.TX_Complete;
                    }
                    break;

                case AutoConfigTXState.TX_Invoke:
                    det = (Detector)checkedListBoxAutoConfigDetectors.Items[_currentDetIndex++];
                    det.SendRawMsgASync(det.GetDOItCode());
                    if (_currentDetIndex == checkedListBoxAutoConfigDetectors.Items.Count)
                    {
                        _TXstate = AutoConfigTXState.TX_ResetOpDat;
                        _currentDetIndex = 0;
                    }
                    else
                    {
                        _TXstate = AutoConfigTXState.TX_Invoke;
                    }
                    break;

                case AutoConfigTXState.TX_ResetOpDat:
                    det = (Detector)checkedListBoxAutoConfigDetectors.Items[_currentDetIndex++];
                    byte[] resetOpDatMsg = new byte[] { 0xff, det.IDOfDetector, 0xb1, 0x02, 0x01, 0x02, 0x00 };
                    det.AddChecksum(resetOpDatMsg);
                    det.SendRawMsgASync(resetOpDatMsg);
                    if (_currentDetIndex == checkedListBoxAutoConfigDetectors.Items.Count)
                    {
                        _TXstate = AutoConfigTXState.TX_ResetNoInitVars;
                        _currentDetIndex = 0;
                    }
                    else
                    {
                        _TXstate = AutoConfigTXState.TX_ResetOpDat;
                    }
                    break;

                case AutoConfigTXState.TX_ResetNoInitVars:
                    det = (Detector)checkedListBoxAutoConfigDetectors.Items[_currentDetIndex++];
                    byte[] resetNoInitVarsMsg = new byte[] { 0xff, det.IDOfDetector, 0xb1, 0x02, 0x01, 0x04, 0x00 };
                    det.AddChecksum(resetNoInitVarsMsg);
                    det.SendRawMsgASync(resetNoInitVarsMsg);
                    if (_currentDetIndex == checkedListBoxAutoConfigDetectors.Items.Count)
                    {
                        _TXstate = AutoConfigTXState.TX_SetMasterSlaveConfiguration;
                        _currentDetIndex = 0;
                    }
                    else
                    {
                        _TXstate = AutoConfigTXState.TX_ResetNoInitVars;
                    }
                    break;

                // Same starting frequency 16, period 31250, as AutoConfigCBRev41.
                case AutoConfigTXState.TX_SetStartingUSFrequency:
                    freqvalue = 16;
                    bkgvalue = 500000 / freqvalue;
                    det = (Detector)checkedListBoxAutoConfigDetectors.Items[_currentDetIndex++];

                    _lastWritten.set(det.IDOfDetector, 2, bkgvalue);
                    Output(string.Format(Resources.String76, det.ToString(), freqvalue.ToString()), true);
                    det.SetRawParamAsync(2, bkgvalue);
                    if (_currentDetIndex == checkedListBoxAutoConfigDetectors.Items.Count)
                    {
                        _TXstate = AutoConfigTXState.TX_ResetUSBackground;
                        _currentDetIndex = 0;
                    }
                    else
                    {
                        _TXstate = AutoConfigTXState.TX_SetStartingUSFrequency;
                    }
                    break;

                case AutoConfigTXState.TX_ResetUSBackground:
                    det = (Detector)checkedListBoxAutoConfigDetectors.Items[_currentDetIndex++];
                    _lastWritten.set(det.IDOfDetector, 5, 0);
                    det.SetRawParamAsync(5, 0);
                    Output(string.Format(Resources.String77, det.ToString()), true);
                    if (_currentDetIndex == checkedListBoxAutoConfigDetectors.Items.Count)
                    {
                        _TXstate = AutoConfigTXState.TX_LaunchUSBackgroundMeasurement;
                        _currentDetIndex = 0;
                    }
                    else
                    {
                        _TXstate = AutoConfigTXState.TX_ResetUSBackground;
                    }
                    break;

                case AutoConfigTXState.TX_ResetDetector:
                    det = (Detector)checkedListBoxAutoConfigDetectors.Items[_currentDetIndex++];
                    _lastWritten.set(det.IDOfDetector, 3, 0x10);
                    det.SetRawParamAsync(3, 16);
                    Output(det.ToString() + Resources.String126, true);
                    if (_currentDetIndex == checkedListBoxAutoConfigDetectors.Items.Count)
                    {
                        _TXstate = AutoConfigTXState.TX_Complete;
                        ResetTimer(TXTimerIntervalProcess);
                    }
                    else
                    {
                        _TXstate = AutoConfigTXState.TX_ResetDetector;
                    }
                    break;

                default:
                    break;
            }
         }

        /// <summary>
        /// Builds the mask text from IR7 down to IR1, '0' for a set bit and '1' for a clear one:
        /// mask 0x05 gives "1-1-1-1-0-1-0".
        /// </summary>
        private string GetIRMask(Detector det)
        {
            byte mask = _irChannelMask[det];
            string s = "In driving direction, left (IR7)   ";
            for (int bit = 6; bit >= 0; bit--)
            {
                s += ((mask & Convert.ToByte(Math.Pow(2, bit))) > 0) ? "0-" : "1-";
            }
            s = s.TrimEnd(new char[] { '-' });
            return s + "   right (IR1)";
        }

        /// <summary>
        /// Shows or hides the seven IR checkboxes and their labels, re-invoking itself on the UI
        /// thread when needed.
        /// </summary>
        private void ShowIRMaskControls(bool show)
        {
            if (cbIR1.InvokeRequired)
            {
                ShowIRMaskControlsDelegate d = new ShowIRMaskControlsDelegate(ShowIRMaskControls);
                cbIR1.Invoke(d, new object[] { show });
            }
            else
            {
                CheckBox[] cbArray = new CheckBox[] { cbIR1, cbIR2, cbIR3, cbIR4, cbIR5, cbIR6, cbIR7 };

                foreach (CheckBox cb in cbArray)
                {
                    cb.Visible = show;
                }
                label13.Visible = show;
                label14.Visible = show;
            }
        }

        /// <summary>
        /// Joins detector IDs with ", " and drops the final separator: 3 and 5 give "3, 5".
        /// </summary>
        private string MakeDetectorIDListString(List<Detector> _listOfDetectorsWithUSRestriction)
        {
            string s = string.Empty;
            foreach (Detector det in _listOfDetectorsWithUSRestriction)
            {
                s += det.IDOfDetector.ToString() + ", ";
            }
            return  s.Substring(0,s.Length - 2); 
        }

        /// <summary>
        /// Timer callback; the UI culture is aligned first so resource strings used by the step
        /// match the form's language.
        /// </summary>
        private void timerCB(object arg)
        {
            if (String.Compare(_mainThreadCulture, System.Threading.Thread.CurrentThread.CurrentUICulture.Name) != 0)
            {
                System.Threading.Thread.CurrentThread.CurrentUICulture = new CultureInfo(_mainThreadCulture);
            }
            try
            {
                // Invoke runs the step on the UI thread and rethrows its exceptions here. A
                // ELRIVANException, such as the readiness timeout, ends the run as failed. The step
                // had already set _TXstate to TX_None, so the timer is not re-armed.
                this.Invoke(AutoConfigCallback, new object[] { _TXstate });
            }
            // Mono's Invoke hands the step's exception on inside a TargetInvocationException.
            catch (Exception e) when (e.GetBaseException() is ELRIVANException)
            {
                // Reports the failure, closes the log through the UI thread and marks the run
                // failed.
                Exception x = e.GetBaseException();
                MessageBox.Show(x.Message, "Error");
                UpdateButtonsDelegate d = new UpdateButtonsDelegate(CloseLogAndUpdateButtons);
                this.Invoke(d, new object[] { false, x.Message });
                _ACState = AutoConfigState.AC_Completed_Failed;
                MessageBox.Show(x.Message, Resources.String100, MessageBoxButtons.OK);
            }

        }

        /// <summary>
        /// Writes the closing line before closing the file, then turns the start button into a
        /// green or red close button and disables the path button; the Start handler treats the
        /// next click as close.
        /// </summary>
        private void CloseLogAndUpdateButtons(bool success, string closingstatement)
        {
            if (_logStream != null)
            {
                Output(closingstatement, true);
                _logStream.Close();
                _logStream.Dispose();
            }
            this.buttonAutoConfigStart.Text =   success ? Resources.String41 : Resources.String562;
            this.buttonAutoConfigStart.BackColor = (success) ? Color.LightGreen : Color.Red;
            this.buttonAutoConfigStart.Enabled = true;
            this.buttonAutoConfigCancel.Text = Resources.String127;
            this.buttonAutoConfigChosePath.Enabled = false;
        }

        /// <summary>
        /// Shows the selected detector's stored application byte and IR mask; the suppress flag
        /// stops rbAnyRadioButtonChanged from writing these programmatic changes back.
        /// </summary>
        private void checkedListBoxAutoConfigDetectors_SelectedIndexChanged(object sender, EventArgs e)
        {
            _suppressRadioButtonUpdate = true;
            Detector det = checkedListBoxAutoConfigDetectors.SelectedItem as Detector;
            if (_appBitList.ContainsKey(det))
            {
                RadioButtonUpdate(_appBitList[det]);
            }
            if (DetectorSupportsIRMasking(det))
            {
                ShowIRMaskControls(true);
                if (_irChannelMask.ContainsKey(det))
                {
                    SetIRMaskCheckboxes(_irChannelMask[det]);
                }
            }
            else
            {
                ShowIRMaskControls(false);
            }
            _suppressRadioButtonUpdate = false;
        }

        /// <summary>
        /// Firmware 150 from revision 8 or any later version, an overhead family, and detector type
        /// 3 to 8: 150 revision 7 is refused, 151 revision 0 accepted.
        /// </summary>
        private bool DetectorSupportsIRMasking(Detector det)
        {
            return ((det.FWVersion == 150 && det.FWRevision >= 8 || det.FWVersion > 150) && (det.BHFamily == (int)Protocol.BHFamily.SYSAZA3X_Overhead || det.BHFamily == (int)Protocol.BHFamily.SYSAZA4X_Overhead) && (det.BHDetType >= 3 && det.BHDetType <= 8));
        }

        /// <summary>
        /// A checkbox is checked when its bit is clear: mask 0x05 leaves IR1 and IR3 unchecked.
        /// </summary>
        private void SetIRMaskCheckboxes(byte mask)
        {
            if (this.InvokeRequired)
            {
                SetIRMaskCheckboxesDelegate d = new SetIRMaskCheckboxesDelegate(SetIRMaskCheckboxes);
                this.Invoke(d, new object[] { mask });
            }
            else
            {
                cbIR1.Checked = ((mask & 1) == 0);
                cbIR2.Checked = ((mask & 2) == 0);
                cbIR3.Checked = ((mask & 4) == 0);
                cbIR4.Checked = ((mask & 8) == 0);
                cbIR5.Checked = ((mask & 16) == 0);
                cbIR6.Checked = ((mask & 32) == 0);
                cbIR7.Checked = ((mask & 64) == 0);
            }
        }

        /// <summary>
        /// Keeps at most one checked item and makes it _master; the check does not limit which
        /// detectors are configured, since the steps walk all items.
        /// </summary>
        private void checkedListBoxAutoConfigDetectors_ItemCheck(object sender, ItemCheckEventArgs e)
        {
            if (e.NewValue == CheckState.Checked)
            {
                _master = (Detector)checkedListBoxAutoConfigDetectors.Items[e.Index];
                // A copy: unchecking the others changes CheckedIndices while it is walked.
                foreach (int i in new System.Collections.ArrayList(checkedListBoxAutoConfigDetectors.CheckedIndices))
                {
                    if (e.Index != i)
                    {
                        checkedListBoxAutoConfigDetectors.SetItemChecked(i, false);
                    }
                }
            }
        }



        /// <summary>
        /// The steps poll the dictionaries filled by d_ParamValueUpdate rather than waiting on this
        /// call.
        /// </summary>
        private void SendInquiryforParamValueByID(Detector det, ushort id, int maxAge)
        {
            det.GetValueByUniqueID(id, 1);
        }


        /// <summary>
        /// While a run is active and not yet confirmed, closing must be confirmed; afterwards
        /// cameras paused in AddDetectors resume, the handlers are detached and the timer disposed,
        /// so later ResetTimer calls land in its disposed-timer catch.
        /// </summary>
        protected override void OnClosing(CancelEventArgs e)
        {
            if (_ACState == AutoConfigState.AC_InProgress && !_exitConfirmed)
            {
                if (MessageBox.Show(Resources.String131, Resources.String132, MessageBoxButtons.YesNo, MessageBoxIcon.Exclamation) == DialogResult.No)
                {

                    e.Cancel = true;
                    return;
                }
                else
                {
                    if (_logStream != null)
                    {
                        _logStream.Close();
                    }
                }
            }
            foreach (Detector d in GetDetectorList())
            {
                if (d.Camera != null)
                {
                    d.Camera.Resume();
                }
            }
            UnsubscribeFromEventHandlers();
            if (_port.IniFileManager != null)
            {
                _port.IniFileManager.ProgressUpdate -= new IniFileManager.ProgressUpdateDelegate(IniFileManager_ProgressUpdate);
                _port.IniFileManager.ProcessComplete -= new IniFileManager.ProcessCompleteDelegate(IniFileManager_ProcessComplete);
            }
            timer.Dispose();
            base.OnClosing(e);
        }

        /// <summary>
        /// Detaches the four handlers AddDetectors attached to each listed detector.
        /// </summary>
        private void UnsubscribeFromEventHandlers()
        {
            foreach (Detector det in checkedListBoxAutoConfigDetectors.Items)
            {
                det.ParamValueUpdate -= new Detector.ParamValueUpdateHandler(d_ParamValueUpdate);
                det.WriteParamSucceeded -= new Detector.WriteParamSucceededEventHandler(d_WriteParamSucceeded);
                det.WriteParamFailed -= new Detector.WriteParamFailedEventHandler(d_WriteParamFailed);
                det.RawResponseMessage -= new Detector.RawResponseMessageEventHandler(d_RawResponseMessage);
            }
        }
              
        /// <summary>
        /// Marshals bar setup onto the UI thread.
        /// </summary>
        private void SetupProgressBar()
        {
            if (this.InvokeRequired)
            {
                SetupProgressBarDelegate d = new SetupProgressBarDelegate(SetupProgressBarCB);
                this.Invoke(d);
            }
            else
            {
                SetupProgressBarCB();
            }
        }

        /// <summary>
        /// Stretches the bar to the status strip width minus equal margins and places it 35 pixels
        /// plus the strip height above the form's bottom.
        /// </summary>
        private void SetupProgressBarCB()
        {

            progressBar1.Width = statusStrip1.Width - (2 * progressBar1.Location.X);
            progressBar1.Location = new Point(progressBar1.Location.X, ((this.Height - 35) - statusStrip1.Height));
            progressBar1.Visible = true;
            progressBar1.Value = 0;
        }

        private void UpdateProgressBar(int value)
        {
            if (this.InvokeRequired)
            {
                UpdateProgressBarDelegate d = new UpdateProgressBarDelegate(UpdateProgressBarCB);
                this.Invoke(d, new object[] { value });
            }
            else
            {
                UpdateProgressBarCB(value);
            }
        }
        private void SetControlText(Control c, string text)
        {
            if (c.InvokeRequired)
            {
                SetControlTextDelegate d = new SetControlTextDelegate(SetControlText);
                c.Invoke(d, new object[] { c, text });
            }
            else
            {
                c.Text = text;
            }
        }

        private void SetControlTag(Control c, object o)
        {
            if (c.InvokeRequired)
            {
                SetControlTagDelegate d = new SetControlTagDelegate(SetControlTag);
                c.Invoke(d, new object[] { c, o });
            }
            else
            {
                c.Tag = o;
            }
        }

        /// <summary>
        /// -1 hides the bar; other values re-place it and set the value, which must lie within the
        /// bar's range.
        /// </summary>
        private void UpdateProgressBarCB(int value)
        {
            if (value == -1)
            {
                progressBar1.Visible = false;
            }
            else
            {
                progressBar1.Width = statusStrip1.Width - (2 * progressBar1.Location.X);
                progressBar1.Location = new Point(progressBar1.Location.X, ((this.Height - 35) - statusStrip1.Height));
                progressBar1.Visible = true;
                progressBar1.Value = value;
            }
        }

        /// <summary>
        /// Picks AUTOCONFIG_LOG_yyMMdd_NNN.txt in the folder with the first unused three-digit
        /// counter: with _000 and _001 present it returns _002.
        /// </summary>
        public string CreateLogFilename(string path)
        {
            int i = 0;
            FileInfo newFile = null;

            DirectoryInfo dir = new DirectoryInfo(path);
            if (!dir.Exists)
            {
                MessageBox.Show(Resources.String900, Resources.String100, MessageBoxButtons.OK);
            }
            else
            {
                DateTime time = DateTime.Now;
                while (true)
                {
                    string timeString = time.ToString("yyMMdd");
                    newFile = new FileInfo(dir + "\\AUTOCONFIG_LOG_" + timeString + "_" + i.ToString("D3") + ".txt");
                    if (!newFile.Exists)
                    {
                        break;
                    }
                    i++;
                }
            }
            return newFile.ToString();
        }

        /// <summary>
        /// Sets each on/off pair from the application byte: 0x26 selects mph, length on, WWD auto
        /// reset off, code 9 on and lane info off.
        /// </summary>
        private void RadioButtonUpdate(byte value)
        {

            if (this.InvokeRequired)
            {
                RadioButtonUpdateDelegate d = new RadioButtonUpdateDelegate(RadioButtonUpdate);
                this.Invoke(d, new object[] { value });
            }
            else
            {
                radioButtonAutoconfigKph.Checked = (value & 2) == 0;
                radioButtonMph.Checked = (value & 2) > 0;
                rbTLSLengthOff.Checked =     (value & 4) == 0;
                rbTLSLengthOn.Checked =      (value & 4) > 0;
                rbWWDAutoResetOff.Checked =  (value & 8) == 0;
                rbWWDAutoResetOn.Checked =   (value & 8) > 0;
                rbTLSCode9Off.Checked =      (value & 0x20) == 0;
                rbTLSCode9On.Checked =       (value & 0x20) > 0;
                rbLaneInfoOff.Checked =  (value & 0x40) == 0;
                rbLaneInfoOn.Checked =   (value & 0x40) > 0;
            }
        }

       
        /// <summary>
        /// The firmware of the first listed detector alone selects the parameter IDs and the step
        /// function used for all detectors. Firmware 100 below revision 41 gets AutoConfigCB,
        /// revision 41 AutoConfigCBRev41; every other version goes through the else branch. _uniqueIDSyncFlag and _uniqudIDIRChannelMask
        /// are only assigned there.
        /// </summary>
        private void AssignUniqueParamIDs(Detector det)
        {
            // Both firmware 100 branches use the same small IDs and differ only in the step
            // function.
            if (det.FWVersion == 100 && det.FWRevision < 41)
            {
                _uniqueIDUSOperationMode = 1;
                _uniqueIDUSOperationFlag = 3;
                _uniqueIDUSStateManager = 4;
                _uniqueIDUSBackgroundValue = 5;
                _uniqueIDvFaktor = 7;
                _uniqueIDApplikationByte = 8;
                _uniqueIDUSFrequencyTarget = 2;
                AutoConfigCallback = new sampleAutoConfigDelegate(AutoConfigCB);
            }
            else if (det.FWVersion == 100 && det.FWRevision == 41)
            {
                _uniqueIDUSOperationMode = 1;
                _uniqueIDUSOperationFlag = 3;
                _uniqueIDUSStateManager = 4;
                _uniqueIDUSBackgroundValue = 5;
                _uniqueIDvFaktor = 7;
                _uniqueIDApplikationByte = 8;
                _uniqueIDUSFrequencyTarget = 2;

                AutoConfigCallback = new sampleAutoConfigDelegate(AutoConfigCBRev41);
            }
            else
            {
                // These values match literal checks elsewhere: 248 in d_ParamValueUpdate and 173
                // in GetUSFrequencyFromRestriction.
                _uniqueIDUSOperationMode = 198;
                _uniqueIDUSOperationFlag = 0x1C;
                _uniqueIDUSStateManager = 204;
                _uniqueIDUSBackgroundValue = 167;
                _uniqueIDvFaktor = 123;
                _uniqueIDApplikationByte = 32;
                _uniqueIDUSFrequencyTarget = 173;
                _uniqueIDSyncFlag = 248;
                _uniqudIDIRChannelMask = 90;

                AutoConfigCallback = new sampleAutoConfigDelegate(AutoConfigCBRev42ff);
            }

        }

        /// <summary>
        /// Lane information also switches length on, with the length handler's message suppressed;
        /// lists whose smallest class count is 2 get a note.
        /// </summary>
        private void radioButtonLaneInfoOn_CheckedChanged(object sender, EventArgs e)
        {
            if (!_suppressSyncTimerRadioButtonHandler && rbLaneInfoOn.Checked)
            {
                _suppressLengthRadioButtonHandler = true;
                rbTLSLengthOn.Checked = true;
                _suppressLengthRadioButtonHandler = false;

                if (_minNumClasses == 2)
                {
                    MessageBox.Show( String.Format(Resources.String409, Environment.NewLine), Resources.String64, MessageBoxButtons.OK, MessageBoxIcon.Information);  
                }
            }
        }

        /// <summary>
        /// Shows a note when length is switched on and a listed detector has only 2 classes.
        /// </summary>
        private void rbTLSLengthOn_CheckedChanged(object sender, EventArgs e)
        {
            if (_suppressLengthRadioButtonHandler)
            {
                return;
            }
            if (rbTLSLengthOn.Checked && _minNumClasses == 2)
            {
                MessageBox.Show( String.Format(Resources.String408, Environment.NewLine), Resources.String64, MessageBoxButtons.OK, MessageBoxIcon.Information);  
            }
        }


        /// <summary>
        /// Writes radio button and checkbox changes into the selected detector's entries, so the
        /// write steps use the edited values; nothing is stored for detectors whose values were
        /// never read.
        /// </summary>
        private void rbAnyRadioButtonChanged(object sender, EventArgs e)
        {
            Detector det = checkedListBoxAutoConfigDetectors.SelectedItem as Detector;
            if (det == null || _suppressRadioButtonUpdate)
            {
                return;
            }
            if (_appBitList.ContainsKey(det))
            {
                _appBitList[det] = GetAppByteFromRadioButtons(_appBitList[det]);
            }
            if (_irChannelMask.ContainsKey(det))
            {
                _irChannelMask[det] = GetIRChannelMaskByteFromCheckboxes();
            }
        }

        /// <summary>
        /// Starts from the stored byte, sets or clears 2, 4, 8, 0x20 and 0x40 from the buttons, and
        /// sets 0x10 and 0x80: 0x00 with only mph on becomes 0x92.
        /// </summary>
        private byte GetAppByteFromRadioButtons(byte initial)
        {
            int val = initial;                                    // initialize
            
            val |= (initial & 1);                           // retain custom bits
            val = (radioButtonMph.Checked) ? (val |= 2) : (val &= 0xfd);
            val = (rbTLSLengthOn.Checked) ? val |= 4 : val &= 0xfb;
            val = (rbWWDAutoResetOn.Checked) ? val |= 8 : val &= 0xf7;
            val |= 0x010;                                   // enforce Continuous time and Code 9 in display
            val = (rbTLSCode9On.Checked) ? val |= 0x20 : val &= 0xdf;
            val = (rbLaneInfoOn.Checked) ? val |= 0x40 : val &= 0xbf;
            val |= 0x80;
            return Convert.ToByte(val);
        }
        
        /// <summary>
        /// An unchecked box sets its bit: all checked gives 0, all unchecked 0x7F.
        /// </summary>
        private byte GetIRChannelMaskByteFromCheckboxes()
        {
            return Convert.ToByte(0x00 + (cbIR1.Checked ? 0x00 : 0x01) + (cbIR2.Checked ? 0x00 : 0x02) + (cbIR3.Checked ? 0x00 : 0x04) + (cbIR4.Checked ? 0x00 : 0x08)
                            + (cbIR5.Checked ? 0x00 : 0x10) + (cbIR6.Checked ? 0x00 : 0x20) + (cbIR7.Checked ? 0x00 : 0x40));
        }

        /// <summary>
        /// Keeps the log box height and the button row at fixed distances from the bottom; if the
        /// start button would leave the primary screen, a fixed layout is used instead.
        /// </summary>
        private void AutoConfig_SizeChanged(object sender, EventArgs e)
        {
            textBoxAutoConfigEventLog.Height = this.Height - _heightOffset;
            buttonAutoConfigCancel.Location = new Point(buttonAutoConfigCancel.Location.X, this.Height - _YPostOffsetButtons);
            buttonAutoConfigDefault.Location = new Point(buttonAutoConfigDefault.Location.X, this.Height - _YPostOffsetButtons);
            buttonAutoConfigStart.Location = new Point(buttonAutoConfigStart.Location.X, this.Height - _YPostOffsetButtons);

            if (this.buttonAutoConfigStart.Location.Y + this.buttonAutoConfigStart.Height > System.Windows.Forms.Screen.PrimaryScreen.Bounds.Height
                || this.buttonAutoConfigStart.Location.X + this.buttonAutoConfigStart.Width > System.Windows.Forms.Screen.PrimaryScreen.Bounds.Width)
            {
                buttonAutoConfigDefault.Location = new Point(315, 400);
                buttonAutoConfigCancel.Location = new Point(396, 400);
                buttonAutoConfigStart.Location = new Point(477, 400);
                textBoxAutoConfigEventLog.Location = new Point(30, 268);
                textBoxAutoConfigEventLog.Size = new Size(523, 123);
            } 
            
        }


        /// <summary>
        /// Returns the largest first restriction limit of parameter 173 among the listed detectors,
        /// 0 when none has one, and records the restricted detectors without duplicates.
        /// </summary>
        private int GetUSFrequencyFromRestriction(ListBox.ObjectCollection objectCollection)
        {
            int limit = 0;
            foreach (Detector det in objectCollection)
            {

                List<int> restrictedIDs = det.GetRestrictedIDs();
                if (restrictedIDs != null && restrictedIDs.Contains(173))
                {
                    if (!_listOfDetectorsWithUSRestriction.Contains(det))
                    {
                        _listOfDetectorsWithUSRestriction.Add(det);
                    }
                    List<long> limits = det.GetLimitsOfRestrictedValue(173);
                    if (limit < limits[0])
                    {
                        limit = System.Convert.ToInt32(limits[0]);
                    }
                }
            }
            return limit;
        }

        /// <summary>
        /// Copies the list box items so callers may change the list box while iterating.
        /// </summary>
        private List<Detector> GetDetectorList()
        {
            List<Detector> s = new List<Detector>();
            foreach (Detector d in checkedListBoxAutoConfigDetectors.Items)
            {
                s.Add(d);
            }
            return s;
        }

        /// <summary>
        /// Shows the click position in the title bar.
        /// </summary>
        private void AutoConfig_MouseClick(object sender, MouseEventArgs e)
        {
            this.Text = String.Format("X = {0}, Y = {1}", e.X, e.Y);
        }

        /// <summary>
        /// Switches the trigger speed label and redisplays the Tag value in the chosen unit, 100
        /// km/h as 62 mph; a null Tag converts to 0, and one Convert.ToSingle cannot read shows
        /// "not set".
        /// </summary>
        private void radioButtonAutoconfigKph_CheckedChanged(object sender, EventArgs e)
        {
            if (radioButtonAutoconfigKph.Checked)
            {
                label12.Text = Resources.String539;
                try
                {
                    SetControlText(tbTriggerVMax, String.Format("{0:F0}", System.Convert.ToSingle(tbTriggerVMax.Tag)));
                }
                catch (Exception) 
                {
                    SetControlText(tbTriggerVMax, "not set");
                }
            }
            else
            {
                label12.Text = Resources.String536;
                try
                {
                    SetControlText(tbTriggerVMax, String.Format("{0:F0}", System.Convert.ToSingle(tbTriggerVMax.Tag) * 0.6213712f));
                }
                catch (Exception)
                {
                    SetControlText(tbTriggerVMax, "not set");
                }
                
            }
        }
    }
}
