/*
 * Partial class for the main tree window, covering its keyboard shortcuts, mouse clicks, selection
 * changes, shutdown, settings and about dialogs, child-window arrangement, the tree icon list,
 * cross-thread property setters, and the video and map views. Tree nodes carry their model object
 * in Tag (COMPort, Detector, IPPort or CloudDevice), and FindOwningPort turns any node into the
 * serial port it belongs to. Shared state includes _kidforms (the open child forms),
 * _mainViewState (normal, or picking a cloud device), and _selectedNodeBackup, which the next
 * AfterSelect restores. GetMessage enters the cloud-device picking state, left clicks feed the
 * picked key to the dialog, and Escape leaves the state again.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.IO.Ports;
using System.Threading;
using System.Windows.Forms;
using TelmeTro;
using MideTec.Properties;
using IxviRen;
using LorbeTec;
using EasyPark;
using Newtonsoft.Json;
using FormTypePosNSize = IxviRen.FormTypePosNSize;
using Properties_MideTecSettings = MideTec.Properties.MideTecSettings;
using SortOrder = System.Windows.Forms.SortOrder;
using TreeNode = System.Windows.Forms.TreeNode;
using VideoStream;
using VLCInt;

namespace MideTec
{
    public partial class FormTree : Form, IMessageFromChildForm
    {

        /// <summary>
        /// Resolves the serial port for a node: a COMPort tag is returned as is, a Detector tag
        /// yields its Port, and an IPPort tag, any other tag type, a null Tag or the node whose
        /// text equals Resources.String1 all yield null. The node itself must not be null, because
        /// its Text is read first.
        /// </summary>
        private COMPort FindOwningPort(TreeNode node)
        {
            COMPort port = null;

            if (node.Text == Resources.String1 || node.Tag == null)   // Do nothing if the "Serial Ports" is selected (COM1, COM2 are children of this)
                return port;

            // The match is on the exact runtime type name, so a class derived from COMPort or
            // Detector falls through every case and gives null.
            switch (node.Tag.GetType().ToString())
            {
                case "IxviRen.COMPort":
                    port = node.Tag as COMPort;
                    break;
                case "IxviRen.Detector":
                    port = (node.Tag as Detector).Port;
                    break;
                case "IxviRen.IPPort":
                    port = null;
                    break;
            }
            return port;
        }

        private void RemoveProgressBar()
        {
            // Passes -1 for both arguments, leaving the actual removal to UpdateProgressBar.
            UpdateProgressBar(-1, -1);
        }

        /// <summary>
        /// Target of the Invoke in SetCursor, so it always runs on the form's own thread.
        /// </summary>
        private void SetCursorCB(Cursor cursor)
        {
            Cursor = cursor;
        }

        /// <summary>
        /// Sets the node text and also its Name to the detector ID, which makes the node findable
        /// by key. The Name is left unchanged when the Tag is null (the null cast succeeds but
        /// reading IDOfDetector throws NullReferenceException) or when the Tag is some other type
        /// (InvalidCastException).
        /// </summary>
        private void SetNodeTextCB(TreeNode tn, string text)
        {
            tn.Text = text;
            try
            {
                tn.Name = ((Detector)tn.Tag).IDOfDetector.ToString();
            }
            catch (NullReferenceException) { }    // catch the cast fail exception (that is the root node has no detector objects)
            catch (InvalidCastException) { }
        }

        /// <summary>
        /// helper function for a delegate
        /// </summary>
        private bool TreeNodeContainsStringCB(TreeNode tn, string text)
        {
            // String.Contains is an ordinal, case-sensitive match.
            return tn.Text.Contains(text);
        }

        /// <summary>
        /// Dispatches tree-view keystrokes. While a cloud device is being picked, Escape only
        /// leaves that state. Otherwise the F-keys open engineer-only tools and letter keys trigger
        /// the matching context-menu items. Most cases read treeView1.SelectedNode without a null
        /// check, so a node must be selected.
        /// </summary>
        private void treeView1_KeyDown(object sender, KeyEventArgs e)
        {
            // check if window should be closed
            if (_mainViewState == DETSoftFunction.PickCloudDevice && e.KeyCode == Keys.Escape)
            {
                // The dialog was minimized when picking started (see GetMessage), so it is
                // restored and focused before normal state returns.
                var dlg = (DlgGetCIKCloudKey) FindOwnedForm(typeof (DlgGetCIKCloudKey));
                if (dlg != null)
                {
                    dlg.WindowState = FormWindowState.Normal;
                    dlg.Focus();
                }
                _mainViewState = DETSoftFunction.NormalState;
                return;
            }

            var appsettings = (Properties_MideTecSettings)Properties_MideTecSettings.Synchronized(_dsAppSettings);
            switch (e.KeyCode)
            {
                // When the selected node is a port rather than a detector, a placeholder detector
                // built on that port is used. The dialog opens only if an owning port was found.
                case Keys.F12:                                                      //advanced SYSAZA1 pir configuration dialog
                    if (UserLevelManager.userLevel == UserLevel.Engineer)
                    {
                        COMPort pmp = FindOwningPort(treeView1.SelectedNode);  //find the port the detector is attached to  
                        var d = treeView1.SelectedNode.Tag as Detector;
                        if (d == null)
                            d = new Detector(4, pmp);    //make a dummy detector
                        if (pmp != null)
                        {
                            var sysaza = new SYSAZA1Config(d, pmp, appsettings);
                            sysaza.Disposed += SYSAZA1PIRConfig_DlgDisposed;
                            sysaza.Location = WindowPosAndSize.GetLocation(this, sysaza);
                            sysaza.Show();
                        }
                    }
                    break;
                case Keys.F11:                                                          //side mount dialog
                    if (UserLevelManager.userLevel == UserLevel.Engineer)
                    {
                        COMPort pmp = FindOwningPort(treeView1.SelectedNode);
                        var d = treeView1.SelectedNode.Tag as Detector;
                        if (d == null)
                            d = new Detector(4, pmp);
                        if (pmp != null)
                        {
                            try
                            {
                                // Same placeholder-detector handling as F12. The constructor may
                                // throw ELRIVANException, which is reported and ends the handler.
                                var sm = new SideMountConfig(d, pmp, 2.2f, 3.8f, 0.00f, 4.95f);
                                sm.Disposed += sideMount_DlgDisposed;
                                sm.Location = WindowPosAndSize.GetLocation(this, sm);
                                sm.Show();
                            }
                            catch (ELRIVANException ex)
                            {
                                // The exception message is used as a format string, so any {0} in
                                // it becomes a line break.
                                MessageBox.Show(string.Format(ex.Message, Environment.NewLine));
                                return;
                            }
                        }
                    }
                    break;
                case Keys.F10:                                                          //download firmware
                    if (UserLevelManager.userLevel == UserLevel.Engineer)
                    {
                        // Drops any reference to a previous task before queuing the new one.
                        if(_currentTask != null){_currentTask = null;}  //safety 
                        var det = treeView1.SelectedNode.Tag as Detector;
                        try
                        {
                            // Queues a read of the application byte by unique ID. The arguments
                            // are the detector ID, its port, the unique ID and a branch address of
                            // 1 to use on failure. If the selected node is not a detector, det is
                            // null, reading IDOfDetector throws, the catch below swallows it, and
                            // nothing is queued.
                            var dl = new GUITask(null, 200, null, null, GUITaskType.READ_PARAMVALUE_BY_UNIQUEID, new object[]
                            {
                                det.IDOfDetector,
                                det.Port,
                                Protocol.UniqueIDs.cIDApplicationByte,
                                1  // branchTo address in case of failure
                            });
                            AddTaskToTaskQueue(dl);
                        }
                        catch (NullReferenceException) { }
                    }
                    break;
                case Keys.F9:
                    if (UserLevelManager.userLevel == UserLevel.Engineer)
                    {
                        Detector d = treeView1.SelectedNode.Tag as Detector;
                        COMPort p = (d == null) ? null : d.Port;
                        // AutoConfig is opened even when no detector is selected; it then receives
                        // a null detector and a null port.
                        var ac = new AutoConfig(d, p, true);
                        ac.AutoConfigCompleted += autoConfig_Completed;
                        ac.Cursor = Cursors.WaitCursor;
                        ac.Location = WindowPosAndSize.GetLocation(this, ac);
                        ac.Show();
                        ac.Disposed += autoConfig_DlgDisposed;
                        return;     //    a bit unusual, but to allow Delete key be ignored by main window
                    }
                    break;
                case Keys.F8:                                                           //clear commissioned bit
                    if (UserLevelManager.userLevel == UserLevel.Engineer)
                    {
                        var det = treeView1.SelectedNode.Tag as Detector;
                        // Only a detector node is affected; the call is skipped for any other
                        // node.
                        if (det != null) det.SetCommissionedBit(false);
                    }
                    break;
                case Keys.F7:
                    if (UserLevelManager.userLevel == UserLevel.Engineer)
                    {
                        // Engineer-only; creates a video stream form and attaches the empty
                        // closing handler.
                        var test = new VideoStream.VideoStream();
                        test.FormClosing += VideoTestView_FormClosing;
                        return;     //    a bit unusual, but to allow Delete key be ignored by main window
                    }
                    break;
                case Keys.Delete:
                    // The node to select after deletion is chosen before the delete runs: the next
                    // sibling, else the previous sibling, else the parent. For example, deleting
                    // the only detector under a port leaves the port selected.
                    TreeNode NewNode = treeView1.SelectedNode.NextNode;
                    if (NewNode == null) NewNode = treeView1.SelectedNode.PrevNode;
                    if (NewNode == null) NewNode = treeView1.SelectedNode.Parent;

                    if (treeView1.SelectedNode.Tag is Detector)
                    {
                        // PerformClick runs the same handler as the context-menu item,
                        // synchronously, before the new selection is applied.
                        toolStripMenuItemDetectorDelete.PerformClick();
                        treeView1.SelectedNode = NewNode;
                    }
                    else if (treeView1.SelectedNode.Tag is COMPort)
                    {
                        toolStripMenuItemPortDelete.PerformClick();
                        treeView1.SelectedNode = NewNode;
                    }
                    break;
                case Keys.Return:
                    // Only Shift+Return opens detector properties. SuppressKeyPress keeps the key
                    // from also being processed by the tree view.
                    if (e.Shift)
                    {
                        if (treeView1.SelectedNode.Tag is Detector)
                        {
                            toolStripMenuItemDetectorProperties.PerformClick();
                            e.SuppressKeyPress = true;
                        }
                    }
                    break;
                case Keys.O:                            // Open Port
                    if (treeView1.SelectedNode.Tag is COMPort)
                    {
                        toolStripMenuItemPortOpen.PerformClick();
                        e.SuppressKeyPress = true;
                    }
                    break;
                case Keys.C:                            // Close Port
                    if (treeView1.SelectedNode.Tag is COMPort)
                    {
                        // Closing a port can change the tree selection, so the node is remembered
                        // here and AfterSelect puts it back.
                        _selectedNodeBackup = treeView1.SelectedNode;
                        toolStripMenuItemPortClose.PerformClick();
                    }
                    break;
                case Keys.L:                            // View Port Log
                    if (treeView1.SelectedNode.Tag is COMPort)
                    {
                        toolStripMenuItemPortLogger.PerformClick();
                        e.SuppressKeyPress = true;
                    }
                    break;
                case Keys.G:                            // Open Graph window
                    if (treeView1.SelectedNode.Tag is Detector)
                    {
                        toolStripMenuItemDetectorGraphview.PerformClick();
                        e.SuppressKeyPress = true;
                    }
                    break;
                case Keys.S:                            // Scan port
                    if (treeView1.SelectedNode.Tag is COMPort)
                    {
                        toolStripMenuItemPortScan.PerformClick();
                        e.SuppressKeyPress = true;
                    }
                    break;
                case Keys.Escape:
                    // Outside cloud-device picking, Escape cancels the current operation through
                    // the toolbar cancel button.
                    toolStripCancelButton.PerformClick();
                    e.SuppressKeyPress = true;
                    break;
                default:
                    break;
            }
        }


        /// <summary>
        /// Returns the first child form whose exact type matches, or null. Derived types do not
        /// match.
        /// </summary>
        private Form FindOwnedForm(Type type)
        {
            foreach(Form f in _kidforms)
            {
                if (f.GetType() == type)
                {
                    return f;
                }
            }
            return null;
        }

        private void VideoTestView_FormClosing(object sender, FormClosingEventArgs e)
        {

        }

        /// <summary>
        /// Shutdown runs in this order: an optional user veto while tasks are running, then
        /// stopping port tasks, recording which ports are open, closing the ports, saving window
        /// geometry, pointing to a downloaded installer, and disposing the timers.
        /// </summary>
        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            var appsettings = (Properties_MideTecSettings)Properties_MideTecSettings.Synchronized(_dsAppSettings);

            // bevare closing GUI tasks are running!
            if (AnyTasksRunning())
            {
                // Only Retry keeps the window open. Choosing Cancel lets the close continue even
                // though tasks are still running.
                if (DialogResult.Retry == MessageBox.Show(Resources.String18, Resources.String19, MessageBoxButtons.RetryCancel))
                {
                    // Cancelling leaves the form open with its ports, settings and timers untouched.
                    e.Cancel = true;
                    return;
                }
            }

            // shut down all running tasks on comports (this means the command thread, in case it was left alone)
            StopTaskOnComports(0);
            // A fixed one-second pause gives the port threads time to finish before their ports
            // are closed.
            Thread.Sleep(1000); //allow threads to escape

            // Must run before the ports are closed, because it reads IsOpen; afterwards every port
            // would count as closed.
            UpdateOpenPortList();

            foreach (COMPort port in _ixviRen)
            {
                // close all ports
                CheckAndClosePort(port);
            }

            
            appsettings.TreeWindowLocation = Location;
            appsettings.TreeWindowSize = Size;
            appsettings.Save();

            // Only a non-empty installer path triggers the notice and opens Explorer on its
            // folder. The folder path is quoted so that a path containing spaces stays one
            // argument.
            if (!(appsettings.PathToNewDETSoftInstaller == string.Empty) && appsettings.PathToNewDETSoftInstaller != null)
            {
                MessageBox.Show(Resources.String483, Resources.String477, MessageBoxButtons.OK);
                // open the directory of the installer
                var d = System.IO.Path.GetDirectoryName(appsettings.PathToNewDETSoftInstaller);
                Process.Start("explorer.exe", "\"" + d + "\"");

            }

            // The timers are disposed once the close goes ahead.
            _timer.Stop();
            _timer.Dispose();

            _guiTimer.Stop();
            _guiTimer.Dispose();

            // The base call raises the FormClosing event for its subscribers.
            base.OnFormClosing(e);
        }

        /// <summary>
        /// Records which ports are open in the OpenPorts setting. It is called during shutdown
        /// before the ports are closed.
        /// </summary>
        private void UpdateOpenPortList()
        {
            var pl = new System.Collections.Generic.List<string>();
            var appsettings = (Properties_MideTecSettings)Properties_MideTecSettings.Synchronized(_dsAppSettings);

            foreach (COMPort port in _ixviRen)
            {
                if (port.IsOpen)
                {
                    // Each open port is stored by its ToString text, so two open ports give a
                    // two-entry array.
                    pl.Add(port.ToString());
                }
            }
            // The rules are as follows. If some ports are open, OpenPorts is replaced with the
            // names of the open ports, whatever an earlier exit saved. If no port is open,
            // OpenPorts becomes { "none" } unless its first entry is "OpenPorts".
            if (pl.Count > 0)
            {
                appsettings.OpenPorts = pl.ToArray();
            }
            else
            {
                if (appsettings.OpenPorts != null)
                {
                    if (appsettings.OpenPorts[0] != "OpenPorts")
                    {
                        appsettings.OpenPorts = new[] { "none" };   //hack - prevents bug where this gets reset before default value
                    }
                }
            }
        }

        /// <summary>
        /// Detaches the language, user-level and update-checker handlers, then appends any
        /// collected event-log entries to a text file in the user's Personal folder. The
        /// StreamWriter is opened in append mode, so earlier logs are kept.
        /// </summary>
        private void FormTree_FormClosing(object sender, FormClosingEventArgs e)
        {
            LanguageHasChanged -= FormTree_LanguageHasChanged;
            _userLevelManager.UserLevelChanged -= _userLevelManager_UserLevelChanged;
            _detSoftUpdateChecker.UpdateAvailable -= _detSoftUpdateChecker_UpdateAvailable;
            _detSoftUpdateChecker.UpdateFeedback -= _detSoftUpdateChecker_UpdateFeedback;
            _detSoftUpdateChecker.NewDETSoftDownloadComplete -= _detSoftUpdateChecker_NewDETSoftDownloadComplete;
            //logging
            if (_eventLog != null && !_eventLog.Empty)
            {
                var info = new FileInfo(Environment.GetFolderPath(Environment.SpecialFolder.Personal) + "\\DET-Soft Log.txt");
                var sw = new StreamWriter(info.FullName, true);

                foreach (IxviRen.EventLogEntry entry in _eventLog)
                {
                    try
                    {

                        // A failure on one entry skips only that entry; writing continues with the
                        // rest.
                        sw.WriteLine(entry.ToString());
                    }
                    catch 
                    {
                        //ignord exception here
                    }
                }
                sw.Close();
                sw.Dispose();
            }
            //remove eventhandler for treeview LocationChanged and SizeChanged
            LocationChanged -= LocationPositionChangedHandler;
            // Both events share this handler, so both subscriptions are removed.
            SizeChanged -= LocationPositionChangedHandler;
        }

        private void toolStripMenuItemHelpContents_Click(object sender, EventArgs e)
        {
            // Opens the help topic from the main form's help namespace.
            Help.ShowHelp(this, HPMainForm.HelpNamespace, "about_detsoft.htm");
        }

        private void contextMenuDetector_Opening(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Menu item states are recomputed each time the context menu opens, so they match the
            // current node and state.
            UpdateMenuAvailability();
        }

        /// <summary>
        /// Docks this window at the top left of the current screen's working area and stacks all
        /// child forms vertically in the remaining width. With no child forms, nothing moves.
        /// </summary>
        private void menuTreeViewArrange_Click(object sender, EventArgs e)
        {
            Rectangle workArea = Screen.FromControl(this).WorkingArea;
            bool bRoomEnough = true;
            if (_kidforms.Count == 0) return;

            // Below a width of 768 the tree window gets a fixed 200-pixel width instead of a
            // quarter of the area.
            if (workArea.Width < 768)
                bRoomEnough = false;
            Location = new Point(workArea.Left, workArea.Top);
            Size = new Size((bRoomEnough) ? workArea.Width / 4 : 200, workArea.Height);
            for (int icount = 0; icount < _kidforms.Count; icount++)
            {
                // Example with a 1920x1040 area at the origin and 4 child forms: the tree is 480
                // wide, and each child goes to x = 480 with y = 0, 260, 520 and 780 (integer
                // division of 1040 by 4, times the index). In the narrow case each child goes to x
                // = 201.
                SetFormProperty(_kidforms[icount], FormProperty.Location, new Point((bRoomEnough) ? Location.X + Width : 201, workArea.Height / _kidforms.Count * icount));
                // Each child takes the remaining width (1920 - 480 = 1440 in the example) and an
                // equal share of the height.
                SetFormProperty(_kidforms[icount], FormProperty.Size, new Size(workArea.Width - Width, workArea.Height / _kidforms.Count));

            }
        }

        /// <summary>
        /// Applies a size or location to a child form on that form's own thread; Invoke blocks
        /// until the change is done.
        /// </summary>
        private void SetFormProperty(Form f, FormProperty fp, object newValue)
        {
            if (f.InvokeRequired)
            {
                var Invk = new SetFormPropertyDelegate(SetFormPropertyCB);
                f.Invoke(Invk, new object[] { f, fp, newValue });
            }
            else
            {
                SetFormPropertyCB(f, fp, newValue);
            }
        }

        /// <summary>
        /// newValue must be a Size for FormProperty.Size and a Point for FormProperty.Location,
        /// otherwise the cast throws InvalidCastException. Any other property value is ignored.
        /// </summary>
        private void SetFormPropertyCB(Form f, FormProperty fp, object newValue)
        {
            switch (fp)
            {
                case FormProperty.Size:
                    f.Size = (Size)newValue;
                    break;
                case FormProperty.Location:
                    f.Location = (Point)newValue;
                    break;
            }
        }
        
        private void treeView1_NodeMouseClick(object sender, TreeNodeMouseClickEventArgs e)
        {
            switch (e.Button)
            {
                case MouseButtons.Right:
                    // A right click first selects the node under the pointer, so the context menu
                    // that follows acts on that node.
                    treeView1.SelectedNode = treeView1.GetNodeAt(e.Location);
                    UpdateMenuAvailability();
                    break;
                case MouseButtons.Left:
                    // In picking mode, clicking a cloud device hands its key to the CIK dialog and
                    // brings the dialog back. The mode itself stays on until Escape is pressed.
                    if (_mainViewState == DETSoftFunction.PickCloudDevice)
                    {
                        // A clicked node with a null Tag is ignored.
                        if (e.Node.Tag != null && e.Node.Tag.GetType() == typeof (CloudDevice))
                        {
                            var cd = e.Node.Tag as CloudDevice;
                            var dlg = (DlgGetCIKCloudKey) FindOwnedForm(typeof (DlgGetCIKCloudKey));
                            if (dlg != null)
                            {
                                dlg.CIK = cd.key;
                                dlg.WindowState = FormWindowState.Normal;
                                dlg.Focus();
                            }

                        }
                    }
                    break;
            }
        }


        private void treeView1_AfterSelect(object sender, TreeViewEventArgs e)
        {
            // restore the backed up node if it has been saved
            if (_selectedNodeBackup != null)
            {
                // Undoes the selection change caused by closing a port with the C key. The backup
                // is cleared so that later selections are left alone.
                treeView1.SelectedNode = _selectedNodeBackup;
                _selectedNodeBackup = null;
            }
            UpdateMenuAvailability();
            COMPort port = FindOwningPort(treeView1.SelectedNode);
            if (port != null)
            {
                // For a detector node this shows its port's baud rate. Nodes with no serial port
                // leave the menu unchanged.
                UpdateBaudRateMenuItem(port.BaudRate);
            }
        }

        /// <summary>
        /// Sets the window cursor from any thread by marshalling onto the UI thread when needed.
        /// </summary>
        private void SetCursor(Cursor c)
        {
            if (InvokeRequired)
            {
                var Invk = new SetCursorDelegate(SetCursorCB);
                Invoke(Invk, new object[] { c });
            }
            else
            {
                SetCursorCB(c);
            }
        }

        /// <summary>
        /// Same effect as SetCursorCB.
        /// </summary>
        private void UpdateCursorCB(Cursor cursor)
        {
            Cursor = cursor;
        }


        private void menuTreeFileExit_Click(object sender, EventArgs e)
        {
            Close();
        }

        private void toolStripMenuItemFileDetSoftSettings_Click(object sender, EventArgs e)
        {
            // The function manager allows only one settings dialog at a time. Every path that
            // passes this check must call Release, or the function stays locked.
            if (_globalFunctionManager.checkAndUse(GUIFunctionManager.Functions.FileDetSoftSettings))
            {
                var appsettings = (Properties_MideTecSettings)Properties_MideTecSettings.Synchronized(_dsAppSettings);
                // The culture is captured before the dialog runs so that a change can be detected
                // afterwards.
                string oldculture = appsettings.Culture;
                // global function, only one instance allowed!
                var settings = new SettingsDialog(appsettings, _userLevelManager);
                settings.Location = WindowPosAndSize.GetLocation(this, settings);
                if (settings.ShowDialog() == DialogResult.OK)
                {
                    // Reloads the stored settings into _dsAppSettings, which appsettings wraps.
                    _dsAppSettings.Reload();
                    settings.Dispose();
                    foreach (COMPort port in _ixviRen)
                    {
                        if (port.IsOpen) // update ports
                        {
                            // Only open ports get the new extended settings; closed ports keep
                            // their old values.
                            SetCOMPortExtendedSettings(port, appsettings);
                        }
                    }
                    // Check for a changed culture (language) and invoke language changes to all objects/forms/controls!
                    if (oldculture != appsettings.Culture)
                    {
                        System.Globalization.CultureInfo ci;
                        try
                        {
                            ci = new System.Globalization.CultureInfo(appsettings.Culture);
                        }
                        catch (ArgumentNullException) //if cultureinfo can not be parsed
                        {
                            // An invalid culture name clears the Culture setting and leaves early,
                            // so the icon set is not reloaded.
                            appsettings.Culture = "";
                            settings.Dispose();
                            //muss hier release aufgerufen werden damit die globfuncmgr nicht blocked.
                            _globalFunctionManager.Release(GUIFunctionManager.Functions.FileDetSoftSettings);
                            return;

                        }
                        catch (ArgumentException) //if cultureinfo can not be parsed
                        {
                            appsettings.Culture = "";
                            settings.Dispose();
                            //muss hier release aufgerufen werden damit die globfuncmgr nicht blocked.
                            _globalFunctionManager.Release(GUIFunctionManager.Functions.FileDetSoftSettings);
                            return;

                        }
                        // Only the current thread's UI culture changes; LanguageHasChanged
                        // subscribers update their own text.
                        Thread.CurrentThread.CurrentUICulture = ci;
                        if (LanguageHasChanged != null)
                        {
                            LanguageHasChanged.Invoke(this, ci);
                        }
                    }

                    //re-load treeview icon set
                    ImageList myImageList = LoadTreeImageList(appsettings.TreeViewIconSize);
                    treeView1.ImageList = myImageList;
                    treeView1.Invalidate();
                }
                settings.Dispose();
                _globalFunctionManager.Release(GUIFunctionManager.Functions.FileDetSoftSettings);
            }
        }

        private void toolStripMenuItemAbout_Click(object sender, EventArgs e)
        {
            // One about box at a time; the lock is released after the modal box closes.
            if (_globalFunctionManager.checkAndUse(GUIFunctionManager.Functions.FileAbout))
            {
                // global function, only one instance allowed!
                var abox = new AboutBox();
                abox.Location = WindowPosAndSize.GetLocation(this, abox);
                abox.ShowDialog();
                abox.Dispose();
                _globalFunctionManager.Release(GUIFunctionManager.Functions.FileAbout);
            }
        }

        private void DisplayErrorMessage(GUIFunctionManager.Functions f, COMPort p)
        {
            string portstring = string.Empty;
            if(p != null)
            {
                portstring = p.ToString();
            }
            try
            {
                // The message resource name is built from the function value. For example, value 5
                // gives 1005 and the key "StringF1005". The port text fills {0} and is empty when
                // no port is given. A missing resource, or any other failure, shows nothing
                // because the exception is swallowed.
                MessageBox.Show(string.Format(Resources.ResourceManager.GetString("StringF" + (1000 + (int)f).ToString("D4")), portstring), Resources.String100, MessageBoxButtons.OK);
            }
            catch (Exception){}
        }

        private void LocationPositionChangedHandler(object sender, EventArgs e)
        {
                // Requires the form's Tag to hold a FormTypePosNSize; the current size and
                // position are written into it on every move or resize.
                FormTypePosNSize tag = Tag as FormTypePosNSize; // get the Tag of the form (contains FormType, FormSize, FormPosition
                tag.FormSize = this.Size;    //save Size
                tag.FormPosition = this.Location; //save Position
        }

        /// <summary>
        /// Builds the tree icon list at 24 or 32 pixels, with 16 pixels for any other size value.
        /// Registering the list with components ties its disposal to the form.
        /// </summary>
        private ImageList LoadTreeImageList(int iconSize)
        {
            var myImageList = new ImageList(components);
            switch (iconSize)
            {
                case 24:
                    myImageList.ImageSize = new Size(24, 24);
                    break;
                case 32:
                    myImageList.ImageSize = new Size(32, 32);
                    break;
                default:
                    myImageList.ImageSize = new Size(16, 16);
                    break;
            }
            myImageList.TransparentColor = Color.Transparent;

            var al = new System.Collections.ArrayList();
            // Positions in this list are the image indexes used by tree nodes, so inserting or
            // reordering an icon shifts every later index.
            al.AddRange(new Icon[] {
                    Resources.PortableComputer,    //0
                    Resources.empty,       //1
                    Resources.SYSAZA_conflict,   //2
                    Resources.SYSAZA1,           //3
                    Resources.SYSAZA1_offline,   //4
                    Resources.SYSAZA1_forced_offline, //5
                    Resources.SYSAZA1_commissioned, //6
                    Resources.SYSAZA1_status,    //7
                    Resources.SYSAZA3,           //8
                    Resources.SYSAZA3_offline,   //9
                    Resources.SYSAZA3_forced_offline, //10
                    Resources.SYSAZA3_commissioned, //11
                    Resources.port_closed,     //12
                    Resources.port_open,       //13
                    Resources.port_unavailable, //14
                    Resources.BaseStation,     //15
                    Resources.BaseStation_offline,//16
                    Resources.BaseStationAuto1, //17
                    Resources.BaseStationAuto2, //18
                    Resources.BaseStation_commissioned, //19
                    Resources.BaseStation_expired, //20
                    Resources.cloud, //21
                    Resources.Portal, //22
                    Resources.PSD, //23
                    Resources.PSD_available, //24
                    Resources.PSD_occupied, //25
                    Resources.PSD_timeout, //26
                    Resources.PSD_error,  //27
                    Resources.PSD_warning, //28
                    Resources.TLS_green, //29
                    Resources.TLS_orange, //30
                    Resources.TLS_red, //31
                    Resources.TLS_off, //32
                    Resources.cloudNC //33
                });
            foreach (Icon icon in al)
            {
                // Each icon is re-created at the list size, so the best-matching image in the icon
                // is used.
                myImageList.Images.Add(new Icon(icon, myImageList.ImageSize));
            }

            return myImageList;
        }

        /// <summary>
        /// Receives messages from child forms. Only "PickCloudDevice" from the CIK key dialog is
        /// acted on: the dialog is minimized, picking mode starts, and the menus are refreshed.
        /// Every other message is ignored.
        /// </summary>
        public void GetMessage(object sender, string message)
        {
            var formname = sender.GetType().ToString();
            if (formname == "MideTec.DlgGetCIKCloudKey")
            {
                if (message == "PickCloudDevice")
                {
                    (sender as DlgGetCIKCloudKey).WindowState = FormWindowState.Minimized;
                    _mainViewState = DETSoftFunction.PickCloudDevice;
                    UpdateMenuAvailability();
                }
            }
        }

        /// <summary>
        /// Timer callback that moves to the UI thread, advances the tree animations and re-arms
        /// _guiTimer for 125 ms, so it repeats as long as each call reaches the UI thread. If
        /// Invoke fails, the timer is not re-armed and the loop stops. ObjectDisposedException is
        /// also caught here, since it derives from InvalidOperationException.
        /// </summary>
        private void treeViewAnimUpdate(object state)
        {
            if (treeView1.InvokeRequired)
            {
                //invoke to be thread safe
                var ani = new AnimUpdateDelegate(treeViewAnimUpdate);
                try
                {
                    treeView1.Invoke(ani, new[] { state });
                }
                catch (InvalidOperationException)
                {
                    //happens on program exit! (ObjectDisposedException, or on Mono the missing handle)
                }
            }
            else
            {
                _aniManager.Update();
                //retrigger timer
                _guiTimer.ExpireIn(125);
            }
        }

        /// <summary>
        /// Same lookup as FindOwnedForm, except that it also returns null when _kidforms is null or
        /// empty.
        /// </summary>
        private Form FindForm(Type FormType)
        {
            for (int i = 0; _kidforms != null && _kidforms.Count > 0  &&  i < _kidforms.Count; i++)
            {
                if (_kidforms[i].GetType() == FormType)
                {
                    return _kidforms[i];
                }
            }
            
            return null;
        }

        private void toolStripMenuItemViewLogView_Click(object sender, EventArgs e)
        {
            // Opens the log window through frmLogWindow.
            frmLogWindow.OpenLogWindow();
        }

        private void toolStripMenuItemViewCheckVideo_Click(object sender, EventArgs e)
        {
            // The menu item's Tag holds the open video window, so a second click does nothing
            // until vs_FormClosing clears it.
            if (toolStripMenuItemViewCheckVideo.Tag == null)
            {

                var lp = new LoggerPath(Environment.GetFolderPath(Environment.SpecialFolder.Personal), true);
                var vs = new VideoStream.VideoStream();
                toolStripMenuItemViewCheckVideo.Tag = vs;
                vs.FormClosing += vs_FormClosing;
                vs.Visible = true;
                try
                {
                    LogSystem.AddToLog(new LogEntry(Severity.INFO_L1, "MainForm.toolStripMenuItemViewCheckVideo_Click",
                        "instantiating VLCHelper"));
                    var vlch = new VLCHelper(lp, vs.panelHandle);
                    // The VLCHelper is stored on the form so that vs_FormClosing can stop
                    // playback.
                    vs.Tag = vlch;
                    LogSystem.AddToLog(new LogEntry(Severity.INFO_L1, "MainForm.toolStripMenuItemViewCheckVideo_Click",
                        "opening media"));
                    vlch.OpenMedia("");
                    LogSystem.AddToLog(new LogEntry(Severity.INFO_L1, "MainForm.toolStripMenuItemViewCheckVideo_Click",
                        "playing"));
                    vlch.Play();
                }
                catch (Exception ex)
                {
                    MessageBox.Show("Exception: " + ex.Message, "Unable to open video stream");
                    // Closing here raises vs_FormClosing, which also clears the menu Tag, so
                    // another attempt is possible.
                    vs.Close();
                }
            }
        }

        /// <summary>
        /// Stops playback if a VLCHelper is attached, then clears the menu Tag so the menu item can
        /// open a new video window.
        /// </summary>
        private void vs_FormClosing(object sender, FormClosingEventArgs e)
        {
            var vs = sender as VideoStream.VideoStream;
            if (vs != null)
            {
                var vlch = vs.Tag as VLCHelper;
                if (vlch != null)
                {
                    vlch.Stop();
                }
            }
            toolStripMenuItemViewCheckVideo.Tag = null;
        }

        /// <summary>
        /// Only one map view is kept. An existing one is focused; otherwise a new one is shown and
        /// registered in _kidforms until it is disposed. The log entry is written in both cases.
        /// </summary>
        private void toolStripMenuItemViewMapView_Click(object sender, EventArgs e)
        {
            var f =  FindForm(typeof(MapView.MapViewFrm));
            LogSystem.AddToLog(new LogEntry(Severity.INFO_L1, "MainForm.toolStripMenuItemViewMapView_Click", "mapViewopoened"));
            {
                if (f != null)
                {

                    f.Focus();
                    return;
                }
            }

            var mv = new MapView.MapViewFrm();
            mv.Disposed += new EventHandler(mv_Disposed);
            mv.Show();
            _kidforms.Add(mv);
        }

        private void mv_Disposed(object sender, EventArgs e)
        {
            var mv = sender as MapView.MapViewFrm;
            // Removing the disposed form lets FindForm return null, so the next menu click creates
            // a fresh map view.
            _kidforms.Remove(mv);
            
        }
      
           
    }
}
