/*
 * Handles the tree view's port, logger, sniffer, detector and file-save menu actions, each acting
 * on whatever object sits in the selected node's Tag (a COMPort, Detector or base station). Port
 * status events drive the port lifecycle: on open the tree icon changes, GUI handlers are attached
 * and either a detector scan runs or a TDA1 configuration task is queued, while close and
 * disconnect tear the port GUI down. Logger and sniffer windows are kept one per port in
 * _loggerByPort and _snifferByPort; each window's permission is claimed with checkAndUse when it
 * opens and released in lg_Disposed, which also saves its window geometry. The sync-timer item
 * toggles a System.Threading.Timer kept in the port's own Tag. Saving a session writes open ports,
 * their detectors and open forms to a file with BinaryFormatter.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Configuration;
using System.Globalization;
using System.IO;
using System.IO.Ports;
using System.Runtime.Serialization.Formatters.Binary;
using System.Windows.Forms;
using TelmeTro;
using MideTec.Properties;
using IxviRen;
using LorbeTec;
using EasyPark;
using HistoryView;
using LogView;
using LogView.Properties;
using ParamGridView;
using PD_X_DetSoft;

namespace MideTec
{
    public partial class FormTree : Form, IMessageFromChildForm
  {

      #region configure tdx timer Sync clocks 

      /// <summary>
      /// Acts as a toggle: if the port's Tag already holds a timer, it is stopped and removed;
      /// otherwise, when detectors exist, the user picks either a timer that sends every minute or
      /// one reset sent now.
      /// </summary>
      private void toolStripMenuItemPortResetSyncTimer_Click(object sender, EventArgs e)
      {
          // If the selected node is not a port, the cast gives null and the click does nothing.
          var port = treeView1.SelectedNode.Tag as COMPort;
          if(port != null) {

              // The check compares the full type name, so any other object in port.Tag is not
              // treated as a timer and is overwritten when a new timer is stored below.
              if(port.Tag != null && port.Tag.GetType().ToString()=="System.Threading.Timer") {

                  MessageBox.Show("Stopping TDCx Sync AutoTimer");
                  var t = port.Tag as System.Threading.Timer;
                  // Change(-1, -1) sets both due time and period to infinite, so no further
                  // callbacks are scheduled before the timer is disposed.
                  t.Change(-1,-1);
                  t.Dispose();
                  port.Tag = null;
                  return;
              }



              // With a null or empty detector list, nothing is sent and no timer is started.
              if(port.detectorList !=null && port.detectorList.Count > 0) {


                 if(MessageBox.Show("Send periodically?","Option",MessageBoxButtons.YesNo)==DialogResult.Yes) {
                    int dueTime =0 ;
                    var timercallback = new System.Threading.TimerCallback(autoSyncSendResetTimer);
                    // The timer state is the first detector in the list, not a SYSAZA3 one; the
                    // callback searches from it for a SYSAZA3 or SYSAZA3E detector on every tick.
                    var arg1 = port.detectorList.GetFirstDetector();
                    // dueTime lines the first tick up with the next whole minute: at 12.345 s past
                    // the minute it is 60000 - 12000 - 345 = 47655 ms, and the 60000 ms period
                    // keeps later ticks near each minute boundary.
                    System.Threading.Timer t = new System.Threading.Timer(timercallback,arg1,
                        dueTime= ( (60000 - (DateTime.Now.Second *1000)) - DateTime.Now.Millisecond),
                        60000 );
                    // Shows the delay in seconds, for example 47655 / 1000f gives 47.655.
                    MessageBox.Show("OK, resetting in " + (dueTime / 1000f).ToString() + "seconds");
                    // Keeping the timer in port.Tag is what lets the next click find it and stop
                    // it.
                    port.Tag = t ;

                 // In periodic mode nothing is sent right away; the first reset goes out when
                 // dueTime expires.
                 return;
                 }
                     // One-shot path: find a SYSAZA3-family detector on the port and send the
                     // reset once.
                     var det = port.detectorList.GetFirstDetector();
                    int k = port.detectorList.Count;
                    // The search walks the list at most Count steps from the first detector, so it
                    // ends even if GetNextDetector wraps around. If no SYSAZA3 or SYSAZA3E detector is
                    // found, det is left on some other family and the check below sends nothing.
                    while (det.BHFamily != (int)Protocol.BHFamily.SYSAZA3X_Overhead && det.BHFamily !=(int)Protocol.BHFamily.SYSAZA3X_SideMount && k > 0) {
                        det = port.detectorList.GetNextDetector(det);
                        k--;
                    }
                    if (det != null) {
                        if (det.BHFamily == (int)Protocol.BHFamily.SYSAZA3X_Overhead || det.BHFamily == (int)Protocol.BHFamily.SYSAZA3X_SideMount) /// is a SyncSYSAZA3
                        {
                            det.SendSYSAZA3SyncTimerResetMessage();
                        }
                    }
              }
          }
      }

      /// <summary>
      /// Timer callback. It runs on a thread-pool thread, not the UI thread, and repeats the
      /// one-shot search on every tick, starting from the detector given when the timer was created
      /// and reaching the list through that detector's Port.
      /// </summary>
      private void autoSyncSendResetTimer(object state)
      {
          var timerArg = state as Detector;
          var port = timerArg.Port;
          var det = timerArg;
          // k limits the walk to Count steps, so a list with no SYSAZA3 detector ends the loop
          // instead of cycling forever.
          int k = port.detectorList.Count;
          while(det.BHFamily != (int)Protocol.BHFamily.SYSAZA3X_Overhead && det.BHFamily != (int)Protocol.BHFamily.SYSAZA3X_SideMount && k > 0)
          {
              det = port.detectorList.GetNextDetector(det);
              k--;
          }
          if(det != null) {
              if(det.BHFamily == (int)Protocol.BHFamily.SYSAZA3X_Overhead || det.BHFamily == (int)Protocol.BHFamily.SYSAZA3X_SideMount)
              {
                  det.SendSYSAZA3SyncTimerResetMessage();
              }
          }
      }
#endregion



        /// <summary>
        /// Reacts to a port's status change. Disconnected warns the user and then tears down the
        /// port GUI the same way Closed does; Open sets up the GUI and starts detector discovery.
        /// </summary>
        void p_PortStatusUpdate(object sender, PortStatusChangeEvent e)
        {
            COMPort p = sender as COMPort;
            // Settings are read through a synchronized wrapper, since status events and timers can
            // touch them from threads other than the UI thread.
            var settings = (MideTecSettings)SettingsBase.Synchronized(_dsAppSettings);

            TreeNode[] node;
            switch (e.newStatus)
            {
                case PortStatusChangeEvent.NewStatus.Disconnected:
                    MessageBox.Show(string.Format(Resources.String340, p.Path), Resources.String36,
                                     MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                    ClosePortGUI(p);
                    break;
                case PortStatusChangeEvent.NewStatus.Closed:
                    ClosePortGUI(p);
                    break;
                case PortStatusChangeEvent.NewStatus.Open:
                    // The port is put into the Scan_Port state before any scan or TDA1 task
                    // starts.
                    _PORTState.SetState(p, PortState.States.Scan_Port);

                    // FindCOMPortInTree returns an array of matches; only the first node's icon is
                    // changed to the open-port image.
                    node = FindCOMPortInTree(p);
                    if (node != null)
                    {
                        UpdatePortImage(node[0], (int)TreeViewIcons.PORT_OPEN);
                    }

                    // GUI handlers are attached before the extended settings are applied and
                    // before any scan or TDA1 task is started.
                    AttacheGUIToPortEvents(p);
                    SetCOMPortExtendedSettings(p, settings);
                    UpdateMenuAvailability();

                    // TDA1 ports are never scanned here; instead a TDA1_CONFIGDLG GUITask is
                    // queued, whatever ScanPortOnOpen is set to. Other ports are scanned only when
                    // ScanPortOnOpen is set.
                    if (settings.ScanPortOnOpen && !p.IsTDA1)
                    {
                        ScanPortForDetectors(p);
                    }
                    else
                        if (p.IsTDA1)
                        {
                            var z = new GUITask(null, 1000, null, null, GUITaskType.TDA1_CONFIGDLG, p);
                            _taskQueue.Add(z);
                        }
                    break;
            }
        }

        /// <summary>
        /// Subscribes this form to the port's ini-file progress and completion events and to its
        /// user-decision requests; each call adds the handlers again, so it must be paired with
        /// DetachGUIFromPortEvents.
        /// </summary>
        private void AttacheGUIToPortEvents(COMPort p)
        {
            p.IniFileManager.ProgressUpdate += ProgressUpdateEventHandler;
            p.IniFileManager.ProcessComplete += im_ProcessCompleteEventHandler;
            p.UserDecisionNeeded += p_UserDecisionNeeded;
        }

        /// <summary>
        /// Removes exactly the three handlers added by AttacheGUIToPortEvents.
        /// </summary>
        private void DetachGUIFromPortEvents(COMPort p)
        {
            p.IniFileManager.ProgressUpdate -= ProgressUpdateEventHandler;
            p.IniFileManager.ProcessComplete -= im_ProcessCompleteEventHandler;
            p.UserDecisionNeeded -= p_UserDecisionNeeded;
        }

        /// <summary>
        /// Answers a port's question with a modal Yes/No box; it returns true only for Yes and
        /// blocks the caller until the user replies.
        /// </summary>
        bool p_UserDecisionNeeded(object sender, string message)
        {
            return (MessageBox.Show(message, Resources.String307, MessageBoxButtons.YesNo, MessageBoxIcon.Question) ==
                DialogResult.Yes);
        }

        /// <summary>
        /// Replaces the port's ExtendedSettings with a new object each time; the only value filled
        /// in is the TLS polling interval, which comes from the LogView settings.
        /// </summary>
        private void SetCOMPortExtendedSettings(COMPort p, MideTecSettings settings)
        {
            if (p != null)
            {
                p.ExtendedSettings = new COMPortExtendedSettings();

                // A new LogViewSettings instance is created on each call, so the polling rate
                // reflects the stored value at that moment.
                var lvSettings = (LogViewSettings)SettingsBase.Synchronized(new LogViewSettings());
                p.ExtendedSettings.TLSPollingInterval = lvSettings.TLSPollingRate;
            }
        }

        /// <summary>
        /// TaskType.TASK_NONE means "stop every open port's task"; any other value stops only ports
        /// whose current task matches it. Stopping works by queueing an exitTask, so the task ends
        /// later, not by the time this returns.
        /// </summary>
        private void StopTaskOnComports(TaskType task)
        {
            // With no ports registered there is nothing to cancel.
            if (_ixviRen.NumberOfPorts == 0)
            {
                return;
            }

            // Closed ports are skipped; a matching open port gets TASK_CANCEL queued behind its
            // current work.
            foreach (string pName in _ixviRen.GetPortNames())
            {
                COMPort p = _ixviRen.GetPortByName(pName);

                if (p != null && p.IsOpen)
                {
                    if (task == TaskType.TASK_NONE || (task == p.CurrentTask))
                    {
                        p.QueueTask(TaskType.TASK_CANCEL, null, (string)null);
                    }
                }
            }
        }

        /// <summary>
        /// Returns true as soon as any registered port, open or closed, reports a current task
        /// other than TASK_NONE.
        /// </summary>
        private bool AnyTasksRunning()
        {
            if (_ixviRen.NumberOfPorts == 0)
            {
                return false;
            }

            foreach (string pName in _ixviRen.GetPortNames())
            {
                COMPort p = _ixviRen.GetPortByName(pName);

                if (p != null && p.CurrentTask != TaskType.TASK_NONE)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Applies the default baud rate only to closed ports; open ports keep the rate they were
        /// opened with.
        /// </summary>
        private void SetDefaultBaudRateOnLocalPorts(int defaultBaudRate)
        {
            foreach (string pName in _ixviRen.GetPortNames())
            {
                COMPort p = _ixviRen.GetPortByName(pName);

                if (p != null && !p.IsOpen)
                {
                    p.BaudRate = defaultBaudRate;
                }
            }
        }

        private void toolStripMenuItemBaudRate2400_Click(object sender, EventArgs e)
        {
            SetBaudRateTo(2400);
        }

        private void toolStripMenuItemBaudRate9600_Click(object sender, EventArgs e)
        {
            SetBaudRateTo(9600);
        }

        private void toolStripMenuItemBaudRate19200_Click(object sender, EventArgs e)
        {
            SetBaudRateTo(19200);
        }

        private void toolStripMenuItemBaudRate38400_Click(object sender, EventArgs e)
        {
            SetBaudRateTo(38400);
        }

        /// <summary>
        /// Changes the baud rate of the port that owns the selected node and makes it the default
        /// for later ports. A null or open port leaves the menu, the port and the settings
        /// unchanged.
        /// </summary>
        private void SetBaudRateTo(ushort BaudRate)
        {
            COMPort p = FindOwningPort(treeView1.SelectedNode);

            //can't change open port baud rates
            if (p == null || p.IsOpen)
            {
                return;
            }

            // The menu check marks are updated before the port and the default setting are
            // changed.
            UpdateBaudRateMenuItem(BaudRate);

            p.BaudRate = BaudRate;

            var settings = (MideTecSettings)SettingsBase.Synchronized(_dsAppSettings);

            settings.DefaultBaudRate = BaudRate;
        }

        /// <summary>
        /// Exactly one of the four items is checked when baud is 2400, 9600, 19200 or 38400; any
        /// other value leaves all of them unchecked.
        /// </summary>
        private void UpdateBaudRateMenuItem(int baud)
        {
            toolStripMenuItemBaudRate2400.Checked = (baud == 2400);
            toolStripMenuItemBaudRate9600.Checked = (baud == 9600);
            toolStripMenuItemBaudRate19200.Checked = (baud == 19200);
            toolStripMenuItemBaudRate38400.Checked = (baud == 38400);
        }

        private void toolStripMenuItemTDA1Config_Click(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Opens at most one logger per port: a second click only focuses the existing window. A
        /// port with no detectors gets an Unknown-mode logger under the FormPortLoggerEmpty
        /// permission; a list containing unknown detectors gets an error and no window; otherwise a
        /// Port-mode logger opens. Closed ports get nothing.
        /// </summary>
        private void toolStripMenuItemPortLogger_Click(object sender, EventArgs e)
        {
            GUIFunctionManager.Functions f;

            COMPort p = FindOwningPort(treeView1.SelectedNode);
            var appsettings = (MideTecSettings)SettingsBase.Synchronized(_dsAppSettings);

            if (p != null && _loggerByPort.ContainsKey(p) && _loggerByPort[p] != null)
            {
                var control = _loggerByPort[p];
                control.Focus();

                return;
            }

            Logger lg = null;
            if (p != null && p.IsOpen)
            {
                if (p.detectorList.Count == 0)
                {
                    // checkAndUse claims the function for this port; lg_Disposed releases it
                    // according to the logger's mode. When the claim is refused, f tells
                    // DisplayErrorMessage why.
                    if (p.GUIDialogPermissionManager.checkAndUse(GUIFunctionManager.Functions.FormPortLoggerEmpty, out f))
                    {
                        lg = new Logger(p, LoggerMode.Unknown,_userLevelManager);
                        lg.Text = Resources.String5 + p.ToString() + " " + Resources.String396;
                        lg.Icon = Resources.tbicon;
                        LanguageHasChanged += lg.LanguageHasChanged;
                    }
                    else
                    {
                        DisplayErrorMessage(f, p);
                    }
                }
                else
                {
                    if (p.detectorList.HasUnknown)
                    {
                        MessageBox.Show(string.Format(Resources.String400, Environment.NewLine),
                                        Resources.String100, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                    else
                    {
                        if (p.GUIDialogPermissionManager.checkAndUse(GUIFunctionManager.Functions.FormPortLogger, out f))
                        {
                            lg = new Logger(p, LoggerMode.Port,_userLevelManager);
                            lg.Text = Resources.String5 + p.ToString();
                            lg.Icon = Resources.tbicon;
                            LanguageHasChanged += lg.LanguageHasChanged;
                        }
                        else
                        {
                            DisplayErrorMessage(f, p);
                        }
                    }
                }

                // The new logger is tracked in _kidforms and _loggerByPort; lg_Disposed removes it
                // from both when the window goes away.
                if (lg != null)
                {
                    lg.Owner = this;
                    lg.Size = WindowPosAndSize.GetSize(this, lg, appsettings.LoggerWindowSize);
                    lg.Location = WindowPosAndSize.GetLocation(this, lg, appsettings.LoggerWindowLocation);
                    lg.PropertiesDialogRequestEvent += lg_PropertiesDialogRequestEvent;
                    lg.Icon = Resources.tbicon;
                    lg.Disposed += lg_Disposed;
                    lg.Show();

                    _kidforms.Add(lg);
                    if (_loggerByPort.ContainsKey(p))
                    {
                        _loggerByPort[p] = lg;
                    }
                    else
                    {
                        _loggerByPort.Add(p, lg);
                    }

                    // Focus goes back to the tree form after the logger window is shown.
                    this.Focus();
                }
            }
        }

       
        

        /// <summary>
        /// Opens a map logger for a base station: through the pdContainer in a selected detector's
        /// Tag, or directly from the selected node's Tag.
        /// </summary>
        private void toolStripMenuItemPortalDeviceStartLogger_Click(object sender, EventArgs e)
        {
           IBaseStation b;
            var det = treeView1.SelectedNode.Tag as Detector;
            if(det!=null ) { /// BS2-T

                b=(det.Tag as pdContainer).GetBaseStation(); 
            }
            else {
                b=(IBaseStation)treeView1.SelectedNode.Tag; /// BS2-R 
            }
            if (b == null)
            {
                return;
            }
            var appsettings = (MideTecSettings)SettingsBase.Synchronized(_dsAppSettings);
            Logger lg=null;
            // Only V1 and V2022 base stations have a map logger mode; any other family gets the
            // message in the else branch.
            // A local station (013's BaseStation, family 7) is a BS2-P: PODs and no ElriVan.
            if (b.BHFamily == (int)Protocol.BHFamily.PDBS_RFBridge ) { 
                 lg = new Logger(b, LoggerMode.PD3Map);

            }
            if (b.BHFamily == (int)Protocol.BHFamily.BS2_Parking) {
                lg = new Logger(b, LoggerMode.PD3Map);
            }
            // No per-port logger dictionary or permission is used for these map loggers;
            // lg_Disposed only saves their window geometry.
            if (lg != null)
             {

                LanguageHasChanged += lg.LanguageHasChanged;
                lg.Owner = this;
                lg.Size = WindowPosAndSize.GetSize(this, lg, appsettings.LoggerWindowSize);
                lg.Location = WindowPosAndSize.GetLocation(this, lg, appsettings.LoggerWindowLocation);
                lg.PropertiesDialogRequestEvent += lg_PropertiesDialogRequestEvent;
                // Local stations are titled with the station name and the detector's port, cloud
                // stations with the station name and owner; other locations keep the logger's
                // default title.
                if(b.location == TelmeTro.Location.local) {
                    lg.Text =  string.Format(Resources.String414, b.name, det.Port.ToString());    
                }
                else if(b.location == TelmeTro.Location.cloud){
                    lg.Text =  string.Format(Resources.String414, b.name, b.ownerName);    
                }

                lg.Icon = Resources.tbicon;
                lg.Disposed += lg_Disposed;
                lg.Show();
                this.Focus();
            }
            else
                {
                    MessageBox.Show("Unable To Open Logger for BS2-T, dev.model = " + b.BHFamily.ToString(), "Problem");
                }
        }

        /// <summary>
        /// Opens the settings dialog on the tab the logger asked for. Loggers without a port are
        /// ignored, and the port's Options permission must be free.
        /// </summary>
        private void lg_PropertiesDialogRequestEvent(object sender, int Tabindex)
        {
            Logger lg = sender as Logger;

            var settings = (MideTecSettings)SettingsBase.Synchronized(_dsAppSettings);

            GUIFunctionManager.Functions f;

            COMPort p = lg.Port;

            if (p == null)
            {
                return;
            }

            if (p.GUIDialogPermissionManager.checkAndUse(GUIFunctionManager.Functions.Options, out f))
            {
                var sd = new SettingsDialog(settings);
                sd.Location = WindowPosAndSize.GetLocation(this, sd);
                sd.tabControl.SelectedIndex = Tabindex;
                sd.Tag = p;
                sd.ShowDialog();
                // Reloading after the modal dialog closes makes this form see any values the
                // dialog stored.
                _dsAppSettings.Reload();

                // The Options claim is released only on the path that acquired it.
                p.GUIDialogPermissionManager.Release(GUIFunctionManager.Functions.Options);
            }
            else
            {
                DisplayErrorMessage(f, lg.Port);
            }
        }

        /// <summary>
        /// Cleans up after any logger window: it unhooks the events, releases the permission
        /// claimed for its mode, drops it from the per-port map and saves its position and size.
        /// </summary>
        private void lg_Disposed(object sender, EventArgs e)
        {
            var settings = (MideTecSettings)SettingsBase.Synchronized(_dsAppSettings);

            Logger lg = (Logger)sender;
            lg.Disposed -= lg_Disposed;
            LanguageHasChanged -= lg.LanguageHasChanged;
            // Port and Unknown loggers share the logger geometry keys; the sniffer and both map
            // modes store theirs under the sniffer keys.
            switch (lg.Mode)
            {
                case LoggerMode.Port:
                    {
                        lg.Port.GUIDialogPermissionManager.Release(GUIFunctionManager.Functions.FormPortLogger);
                        _loggerByPort.Remove(lg.Port);
                        settings.LoggerWindowLocation = lg.Location;
                        settings.LoggerWindowSize = lg.Size;
                        break;
                    }

                case LoggerMode.Unknown:
                    {
                        lg.Port.GUIDialogPermissionManager.Release(GUIFunctionManager.Functions.FormPortLoggerEmpty);
                        _loggerByPort.Remove(lg.Port);
                        settings.LoggerWindowLocation = lg.Location;
                        settings.LoggerWindowSize = lg.Size;

                        break;

                    }
                case LoggerMode.PortSniffer:
                    {
                        lg.Port.GUIDialogPermissionManager.Release(GUIFunctionManager.Functions.FormPortSniffer);
                        // Turns off the bus listening that the sniffer switched on when it opened.
                        lg.Port.ProcessInput = false;
                        _snifferByPort.Remove(lg.Port);
                        settings.SnifferWindowLocation = lg.Location;
                        settings.SnifferWindowSize = lg.Size;
                        break;
                    }
                case LoggerMode.PD2TMMap:
                case LoggerMode.PD3Map:
                    {
                        settings.SnifferWindowLocation = lg.Location;
                        settings.SnifferWindowSize = lg.Size;
                        break;
                    }
                default:
                    {
                        break;
                    }
            }
            // Settings are saved once for every mode, including the default branch that changes
            // nothing.
            settings.Save();

            // Keeps _kidforms limited to windows that are still alive.
            _kidforms.Remove(lg);
            lg = null;
        }

        /// <summary>
        /// Opens one sniffer per port, focusing an existing one on repeat clicks; unlike the
        /// logger, it does not require the port to be open.
        /// </summary>
        private void toolStripMenuItemPortSniffer_Click(object sender, EventArgs e)
        {
            GUIFunctionManager.Functions f;

            COMPort p = FindOwningPort(treeView1.SelectedNode);
            var appsettings = (MideTecSettings)SettingsBase.Synchronized(_dsAppSettings);

            if (p != null && _snifferByPort.ContainsKey(p) && _snifferByPort[p] != null)
            {
                var control = _snifferByPort[p];
                control.Focus();

                return;
            }

            if (p != null)
            {
                if (p.GUIDialogPermissionManager.checkAndUse(GUIFunctionManager.Functions.FormPortSniffer, out f))
                {
                    var lg = new Logger(p, LoggerMode.PortSniffer);
                    lg.Text = Resources.String6 + p.ToString();
                    lg.Owner = this;
                    lg.Location = WindowPosAndSize.GetLocation(this, lg, appsettings.SnifferWindowLocation);
                    lg.Size = WindowPosAndSize.GetSize(this, lg, appsettings.SnifferWindowSize);
                    lg.Icon = Resources.tbicon;
                    lg.Disposed += lg_Disposed;
                    lg.PropertiesDialogRequestEvent += lg_PropertiesDialogRequestEvent;
                    lg.Show();
                    // The sniffer hears the bus: frames are assembled also outside the program's own requests.
                    p.ProcessInput = true;

                    _kidforms.Add(lg);

                    this.Focus();
                    if (!_snifferByPort.ContainsKey(p))
                    {
                        _snifferByPort.Add(p, lg);
                    }
                    else
                    {
                        _snifferByPort[p] = lg;
                    }
                }
                else
                {
                    DisplayErrorMessage(f, p);
                }
            }
        }

        

        private void toolStripMenuItemPortProperties_Click(object sender, System.EventArgs e)
        {
            // This uses the global Options permission rather than a per-port one, so only one
            // settings dialog opens at a time; the claim is released on every path that leaves
            // this block.
            if (_globalFunctionManager.checkAndUse(GUIFunctionManager.Functions.Options))
            {
                var settings = (MideTecSettings)SettingsBase.Synchronized(_dsAppSettings);

                string oldLanguage = settings.Culture;

                var sd = new SettingsDialog(settings, _userLevelManager);
                sd.Location = WindowPosAndSize.GetLocation(this, sd);

                COMPort p = FindOwningPort(treeView1.SelectedNode);

                // The dialog opens on the serial tab and is preset with the selected port when
                // there is one.
                sd.tabControl.SelectTab("tabPropertiesSerial");

                if (p != null)
                {
                    sd.PresetComport(p);
                }

                if (sd.ShowDialog() == DialogResult.OK)
                {
                    _dsAppSettings.Reload();

                    sd.Dispose();

                    // Only closed ports get the new extended settings; open ports keep theirs
                    // until they are reopened.
                    foreach (COMPort port in _ixviRen)
                    {
                        if (!port.IsOpen)
                        {
                            SetCOMPortExtendedSettings(port, settings);
                        }
                    }

                    if (oldLanguage != settings.Culture)
                    {
                        CultureInfo c;
                        // An empty or unrecognised culture name makes CultureInfo throw, and
                        // CultureNotFoundException derives from ArgumentException; both cases
                        // clear the stored Culture and return before the tree icons are rebuilt.
                        try
                        {
                            c = new CultureInfo(settings.Culture);
                        }
                        catch (ArgumentNullException)
                        {
                            settings.Culture = "";
                            sd.Dispose();
                            _globalFunctionManager.Release(GUIFunctionManager.Functions.Options);
                            return;
                        }
                        catch (ArgumentException)
                        {
                            settings.Culture = "";
                            sd.Dispose();
                            _globalFunctionManager.Release(GUIFunctionManager.Functions.Options);
              
                            return;
                        }
                        // Only the UI thread's UI culture changes; LanguageHasChanged lets
                        // subscribed child windows, such as the loggers, redraw in the new
                        // language.
                        System.Threading.Thread.CurrentThread.CurrentUICulture = c;

                        if (LanguageHasChanged != null)
                        {
                            LanguageHasChanged(this, c);
                        }
                    }

                    // The tree image list is rebuilt after every OK, so an icon size change takes
                    // effect straight away.
                    ImageList tvImages = LoadTreeImageList(settings.TreeViewIconSize);
                    treeView1.ImageList = tvImages;
                    treeView1.Invalidate();
                }
                sd.Dispose();
                _globalFunctionManager.Release(GUIFunctionManager.Functions.Options);
            }
        }

        /// <summary>
        /// Opens a profile window for the selected detector; its title is built from the detector
        /// and the parent node's Tag.
        /// </summary>
        private void toolStripMenuItemDetectorVehicleProfile_Click(object sender, EventArgs e)
        {
            var det = treeView1.SelectedNode.Tag as Detector;
          
            // Detectors whose display name contains "SYSAZA1" get the IR profile window; all others
            // get the vehicle profile window.
            if (det.ToString().Contains("SYSAZA1") ) {
                var ip = new IrProfile(det, _lvSettings)
                {
                    Text = string.Format(Resources.String207, det.ToString(), treeView1.SelectedNode.Parent.Tag),
                    Owner = this
                };

                ip.Disposed += ip_Disposed;
                ip.Show();
                _kidforms.Add(ip);
            }
            else
            {
                var vp = new VehicleProfile(det, _lvSettings)
                {
                    Text = string.Format(Resources.String207, det.ToString(), treeView1.SelectedNode.Parent.Tag),
                    Owner = this
                };

                vp.Disposed += vp_Disposed;
                vp.Show();
                _kidforms.Add(vp);
            }

           


        }

        /// <summary>
        /// Unhooks the handler and removes the closed IR profile from _kidforms.
        /// </summary>
        private void ip_Disposed(object sender, EventArgs e)
        {
            var ip = sender as IrProfile;
            ip.Disposed -= ip_Disposed;

            _kidforms.Remove(ip);
            ip = null;
        }

        /// <summary>
        /// Unhooks the handler and removes the closed vehicle profile from _kidforms.
        /// </summary>
        private void vp_Disposed(object sender, EventArgs e)
        {
            var vp = sender as VehicleProfile;
            vp.Disposed -= vp_Disposed;

            _kidforms.Remove(vp);
            vp = null;
        }

        private void toolStripMenuItemDetectorRWParam_Click(object sender, EventArgs e)
        {
            TreeNode n = treeView1.SelectedNode;

            // The full type-name comparison lets through only an exact IxviRen.Detector, not a
            // subclass.
            if (n.Tag != null && n.Tag.GetType().ToString() == "IxviRen.Detector")
            {
                var det = n.Tag as Detector;
                // This handler is passed to ReadDescriptorsFirst, and when that call returns true
                // the dialog is not opened on this click.
                if (ReadDescriptorsFirst(det, toolStripMenuItemDetectorRWParam_Click))
                    return;

                var rw = new ReadWriteParamValueDlg(det)
                {
                    Text = string.Format("Read/Write Parameter Values " + Resources.String351, det.ToString(), det.Port)
                };

                // The read/write dialog is not added to _kidforms; its Disposed handler only
                // unhooks itself.
                rw.Disposed += RWParamValueDlg_Disposed;
                rw.Show();
            }
        }

        private void RWParamValueDlg_Disposed(object sender, EventArgs e)
        {
            var fm = sender as ReadWriteParamValueDlg;
            fm.Disposed -= RWParamValueDlg_Disposed;
        }

        /// <summary>
        /// Saves the current session: the open ports with their detectors and all open forms,
        /// written to the chosen file with BinaryFormatter.
        /// </summary>
        private void toolStripMenuItemFileSave_Click(object sender, EventArgs e)
        {
            var saveFileDialog1 = new System.Windows.Forms.SaveFileDialog();
            saveFileDialog1.Filter = Resources.String406;
            var settings = (LogViewSettings)SettingsBase.Synchronized(_lvSettings);
            if (Directory.Exists(settings.LoggerPath))
            {
                saveFileDialog1.InitialDirectory = settings.LoggerPath;
            }
            else
            {
                saveFileDialog1.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            }

            DialogResult returnValue = System.Windows.Forms.DialogResult.Abort;
            FileInfo currentfile = null;
            returnValue = saveFileDialog1.ShowDialog();
            if (returnValue == DialogResult.Cancel || returnValue == DialogResult.Abort)
            {
                return;
            }
            currentfile = new FileInfo(saveFileDialog1.FileName);
            // Any existing file is deleted first because the FileStream below uses
            // FileMode.CreateNew, which throws if the file already exists.
            if (currentfile.Exists)
            {
                currentfile.Delete();
            }

            // Cancel and Abort have already returned above, so this test always passes here.
            if (returnValue != System.Windows.Forms.DialogResult.Abort && returnValue != System.Windows.Forms.DialogResult.Cancel)
            {
                var info = new SessionInfo();

                COMPort p = null;
                
                // collect session info
                foreach (TreeNode n in treeView1.Nodes)
                {
                    foreach (TreeNode c in n.Nodes)
                    {
                        if (c.Tag.GetType().ToString() == "IxviRen.COMPort")
                        {
                            if (((COMPort)c.Tag).IsOpen)
                            {
                                info.AddPort(p = (COMPort)c.Tag);

                                // detectors
                                foreach (TreeNode subC in c.Nodes)
                                {
                                    if (subC.Tag.GetType().ToString() == "IxviRen.Detector" && p != null)
                                    {
                                        info.AddDetectorToPort(p, ((Detector)subC.Tag).IDOfDetector);
                                    }
                                }
                            }
                        }
                        else if (c.Tag.GetType().ToString() == "IPPort")
                        {
                            bool connected = ((IPPort)c.Tag).Connected;
                        }
                    }
                }

                // Every open form of the application is recorded, this form included.
                foreach (Form f in Application.OpenForms)
                {
                    info.AddForm(f);
                }

                FileStream fs = new FileStream(saveFileDialog1.FileName, FileMode.CreateNew);

                // construct a BinaryFormatter and use it to serialize the data to the stream
                BinaryFormatter formatter = new BinaryFormatter();

                // The whole SessionInfo object graph is written in one call, so every type
                // reachable from it must be serializable.
                formatter.Serialize(fs, info);

                // close the stream
                fs.Dispose();
            }
        }
    }
}
