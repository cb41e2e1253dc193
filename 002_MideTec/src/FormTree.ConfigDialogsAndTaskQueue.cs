/*
 * Handles the tree's context-menu actions for a detector node: they open configuration and graph
 * dialogs, and a mutex-guarded task queue, driven by a timer, runs the queued work. A dialog opens
 * only after the owning port's GUIDialogPermissionManager grants its function through checkAndUse.
 * That permission is handed back by Release, either at once when the dialog cannot be built or
 * later in the dialog's Disposed handler. ReadDescriptorsFirst can defer a click by queueing a
 * descriptor read, and a finished auto-configuration queues a rescan for each detector that took
 * part. timerCB takes one task at a time and follows its success or failure successors, while
 * RemoveTask drops the tasks tied to a given port.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using IxviRen;
using LorbeTec;

namespace MideTec
{
    public partial class FormTree : Form, IMessageFromChildForm
    {
        #region context menu handling
        /// <summary>
        /// Opens the configuration dialog that matches the selected detector's BHFamily. Every
        /// branch first claims a function from the owning port's permission manager. If the claim
        /// fails, DisplayErrorMessage reports the function returned in dummyf. If the dialog cannot
        /// be built, the claim is released here, because no Disposed event will come to release it.
        /// </summary>
        private void toolStripMenuItemDetectorAutoconfig_Click(object sender, EventArgs e)
        {
            // A null port skips the descriptor check and ends in the message box of the outer else
            // branch.
            COMPort p = FindOwningPort(this.treeView1.SelectedNode);
            Detector selected_det = this.treeView1.SelectedNode.Tag as Detector;
            GUIFunctionManager.Functions dummyf;
            // This handler is passed along so it runs again once the descriptors are full, and it
            // returns now so that no dialog opens before then.
            if (p != null && ReadDescriptorsFirst(selected_det, toolStripMenuItemDetectorAutoconfig_Click))
                return;
            // we need to synchronize with GUI settings to get the right default vals 'cause cloning works incorrectly - 
            // for some reason call to this.MideTecGUISettings.Synchronized returns sometimes this.MideTecGUISettings, 
            //                          but more often a clone where both Mounting height and BL width are stripped to gris
            MideTec.Properties.MideTecSettings dsAppSettings_sync = (Properties.MideTecSettings)
                                                                          Properties.MideTecSettings.Synchronized(this._dsAppSettings);
            if (p != null)
            {
                // LAE and LNE share the generic AutoConfig dialog. SYSAZA1 and TDCxU have their own
                // dialogs, and every other family falls through to SideMount.
                if (selected_det.BHFamily == (int)Protocol.BHFamily.SYSAZA4X_Overhead || selected_det.BHFamily == (int)Protocol.BHFamily.SYSAZA4X_SideMount)
                {
                    // checkAndUse both tests and takes the AutoConfig function on this port; the
                    // matching Release is in autoConfig_DlgDisposed.
                    if (p.GUIDialogPermissionManager.checkAndUse(GUIFunctionManager.Functions.AutoConfig, out dummyf))
                    {
                        AutoConfig ac = new AutoConfig(selected_det, p, true);
                        ac.AutoConfigCompleted += new AutoConfig.AutoConfigCompletedDelegate(autoConfig_Completed);
                        ac.Cursor = Cursors.WaitCursor;
                        ac.Location = WindowPosAndSize.GetLocation(this, ac);
                        ac.Show();
                        // Disposed is hooked after Show; the handler unhooks AutoConfigCompleted
                        // and returns the AutoConfig permission when the window goes away.
                        ac.Disposed += new EventHandler(autoConfig_DlgDisposed);
                    }
                    else
                        this.DisplayErrorMessage(dummyf, p);
                }
                else if (selected_det.BHFamily == (int)Protocol.BHFamily.SYSAZA1_PIR)
                {
                    if (p.GUIDialogPermissionManager.checkAndUse(GUIFunctionManager.Functions.SYSAZA1Config, out dummyf))
                    {
                        SYSAZA1Config dlg;
                        // When the synchronized settings are present, the dialog receives them;
                        // otherwise the two-argument constructor is used. In both cases an
                        // ELRIVANException leaves dlg null.
                        if (dsAppSettings_sync != null)
                        {
                           try { dlg = new SYSAZA1Config(selected_det, p, dsAppSettings_sync); }
                            catch (ELRIVANException) { dlg = null; }
                        }
                        else
                            try { dlg = new SYSAZA1Config(selected_det, p);}
                            catch (ELRIVANException) { dlg = null; }
                        // A null dlg means construction threw, so the else branch hands back the
                        // SYSAZA1Config permission taken above.
                        if (dlg != null)
                        {
                            dlg.Location = WindowPosAndSize.GetLocation(this, dlg);
                            dlg.AutoConfigCompleted += new SYSAZA1Config.AutoConfigCompletedDelegate(autoConfig_Completed);
                            dlg.Show();
                            dlg.Disposed += new EventHandler(SYSAZA1PIRConfig_DlgDisposed);
                        }
                        else // if throw exception
                            p.GUIDialogPermissionManager.Release(GUIFunctionManager.Functions.SYSAZA1Config);
                    }
                    else
                        this.DisplayErrorMessage(dummyf, p);
                }
                else if (selected_det.BHFamily == (int)Protocol.BHFamily.TLS)
                {
                    // The TLS family is served by the SYSAZA2Config function and dialog, so its
                    // permission and its Disposed handler are keyed to SYSAZA2Config.
                    if (p.GUIDialogPermissionManager.checkAndUse(GUIFunctionManager.Functions.SYSAZA2Config, out dummyf))
                    {
                        SYSAZA2Config dlg;
                        try { dlg = new SYSAZA2Config(selected_det, p); }
                        catch (ELRIVANException) { dlg = null; }
                        if (dlg != null)
                        {
                            dlg.Location = WindowPosAndSize.GetLocation(this, dlg);
                            dlg.AutoConfigCompleted += new SYSAZA2Config.AutoConfigCompletedDelegate(autoConfig_Completed);
                            dlg.Show();
                            dlg.Disposed += new EventHandler(SYSAZA2PIRUSConfig_DlgDisposed);
                        }
                        else // if throw exception
                            p.GUIDialogPermissionManager.Release(GUIFunctionManager.Functions.SYSAZA2Config); 
                    }
                    else
                        this.DisplayErrorMessage(dummyf, p);
                }
                else // SideMount
                    if (p.GUIDialogPermissionManager.checkAndUse(GUIFunctionManager.Functions.SideMountConfig, out dummyf))
                    {
                        SideMountConfig dlg;

                        // The four side-mount geometry values stored in the settings seed the
                        // dialog, and SideMountParamUpdate writes later edits back through
                        // dlg_SideMountParamUpdate.
                        if (dsAppSettings_sync != null)
                        {
                            try
                            {
                                dlg = new SideMountConfig(selected_det, p, dsAppSettings_sync.SideMount_MountingHeight, dsAppSettings_sync.SideMount_PoleFromBL,
                                                          dsAppSettings_sync.SideMount_BLWidth, dsAppSettings_sync.SideMount_LaneWidth);
                                dlg.SideMountParamUpdate += new SideMountConfig.UpdateParamValuesDelegate(dlg_SideMountParamUpdate);
                            }
                            catch (ELRIVANException) { p.GUIDialogPermissionManager.Release(GUIFunctionManager.Functions.SideMountConfig); dlg = null; }
                        }
                        else
                            try { dlg = new SideMountConfig(selected_det, p); }
                            catch (ELRIVANException) { p.GUIDialogPermissionManager.Release(GUIFunctionManager.Functions.SideMountConfig); dlg = null; }
                        // Unlike the other branches, the SideMountConfig permission is released
                        // inside each catch block, so a null dlg needs no else branch here.
                        if (dlg != null)
                        {
                            dlg.Location = WindowPosAndSize.GetLocation(this, dlg);
                            dlg.AutoConfigCompleted += new SideMountConfig.AutoConfigCompletedDelegate(autoConfig_Completed);
                            dlg.Show();
                            // sideMount_DlgDisposed removes all three handlers hooked on this
                            // dialog and releases SideMountConfig.
                            dlg.Disposed += new EventHandler(sideMount_DlgDisposed);
                        }
                    }
                    else
                        this.DisplayErrorMessage(dummyf, p);

            }
            else
            {
                MessageBox.Show(string.Format(Properties.Resources.String25, selected_det), Properties.Resources.String36, MessageBoxButtons.OK ); // parent COM is null
            }
        }

        /// <summary>
        /// Runs when a SYSAZA2Config dialog is disposed: it detaches the completion handler and
        /// releases the SYSAZA2Config function on the dialog's own port. The as-cast turns any
        /// other sender into a no-op.
        /// </summary>
        private void SYSAZA2PIRUSConfig_DlgDisposed(object sender, EventArgs e)
        {
            SYSAZA2Config dlg = sender as SYSAZA2Config;
            if (dlg != null)
            {
                dlg.AutoConfigCompleted -= new SYSAZA2Config.AutoConfigCompletedDelegate(autoConfig_Completed);
                dlg.Disposed -= new EventHandler(autoConfig_DlgDisposed);
                dlg.Port.GUIDialogPermissionManager.Release(GUIFunctionManager.Functions.SYSAZA2Config);
                // Clearing the local only affects this method's variable; the dialog itself is
                // already being disposed.
                dlg = null;
            }
        }


        /// <summary>
        /// Counterpart of the AutoConfig branch: it unhooks both handlers and releases the
        /// AutoConfig function on the port the dialog reports through its Port property.
        /// </summary>
        private void autoConfig_DlgDisposed(object sender, EventArgs e)
        {
            AutoConfig dlg = sender as AutoConfig;
            if (dlg != null)
            {
                dlg.AutoConfigCompleted -= new AutoConfig.AutoConfigCompletedDelegate(autoConfig_Completed);
                dlg.Disposed -= new EventHandler(autoConfig_DlgDisposed);
                dlg.Port.GUIDialogPermissionManager.Release(GUIFunctionManager.Functions.AutoConfig);
                dlg = null;
            }

        }

        /// <summary>
        /// Counterpart of the SideMount branch: it removes the Disposed, SideMountParamUpdate and
        /// AutoConfigCompleted handlers, then releases SideMountConfig on the dialog's port.
        /// </summary>
        private void sideMount_DlgDisposed(object sender, EventArgs e)
        {
            SideMountConfig dlg = sender as SideMountConfig;
            if (dlg != null)
            {
                dlg.Disposed -= new EventHandler(sideMount_DlgDisposed);
                dlg.SideMountParamUpdate -= new SideMountConfig.UpdateParamValuesDelegate(dlg_SideMountParamUpdate);
                dlg.AutoConfigCompleted -= new SideMountConfig.AutoConfigCompletedDelegate(autoConfig_Completed);
                dlg.Port.GUIDialogPermissionManager.Release(GUIFunctionManager.Functions.SideMountConfig);
                dlg = null;
            }
        }

        /// <summary>
        /// Counterpart of the SYSAZA1_PIR branch: it unhooks its handlers and releases
        /// SYSAZA1Config on the dialog's port.
        /// </summary>
        private void SYSAZA1PIRConfig_DlgDisposed(object sender, EventArgs e)
        {
            SYSAZA1Config dlg = sender as SYSAZA1Config;
            if (dlg != null)
            {
                dlg.Disposed -= new EventHandler(SYSAZA1PIRConfig_DlgDisposed);
                dlg.AutoConfigCompleted -= new SYSAZA1Config.AutoConfigCompletedDelegate(autoConfig_Completed);
                dlg.Port.GUIDialogPermissionManager.Release(GUIFunctionManager.Functions.SYSAZA1Config);
                dlg = null;
            }
        }

        /// <summary>
        /// Stores the four values reported by the side-mount dialog and persists them with Save, so
        /// the next SideMountConfig built from the synchronized settings starts with mounting
        /// height mh, pole distance dtbl, BL width bl and lane width lanew. Nothing is stored when
        /// Synchronized returns null.
        /// </summary>
        private void dlg_SideMountParamUpdate(object sender, float mh, float dtbl, float bl, float lanew)
        {
            Properties.MideTecSettings dsAppSettings_sync = (Properties.MideTecSettings)Properties.MideTecSettings.Synchronized(this._dsAppSettings);
            if (dsAppSettings_sync != null)
            {
                dsAppSettings_sync.SideMount_MountingHeight = mh;
                dsAppSettings_sync.SideMount_PoleFromBL = dtbl;
                dsAppSettings_sync.SideMount_BLWidth = bl;
                dsAppSettings_sync.SideMount_LaneWidth = lanew;
                dsAppSettings_sync.Save();
            }
        }

        /// <summary>
        /// Queues one SCAN_PORT_CUSTOMRANGE task per detector that took part in the
        /// auto-configuration, passing the detector's ID twice as the range bounds. For example,
        /// detectors 3 and 7 give two tasks with ranges 3 to 3 and 7 to 7. A null or empty list
        /// queues nothing. The port sits at index 0 of the argument array, where CanDeleteTask
        /// looks for it.
        /// </summary>
        private void autoConfig_Completed(object sender, AutoConfigResult acr)
        {
            if (acr.ParticipatingDetectors != null && acr.ParticipatingDetectors.Count > 0)
            {
                foreach (Detector d in acr.ParticipatingDetectors)
                {
                    AddTaskToTaskQueue(
                        new GUITask(null, (int)GUIFunctionManager.Functions.DAUConfig, null, null, GUITaskType.SCAN_PORT_CUSTOMRANGE,
                                    new Object[] { acr.port, d.IDOfDetector, d.IDOfDetector, false })
                        );
                }
            }
        }

        /// <summary>
        /// The dialogs that read parameters find the detector's descriptors there: when they are not
        /// loaded yet, they are read first through the task queue (as Change type does), and the
        /// item's handler runs again on the detector once they are (ManageParamDescriptorLoadProcessCompletion).
        /// </summary>
        private bool ReadDescriptorsFirst(Detector det, EventHandler item)
        {
            // When the port's ini file for this FWPDID and BHFamily already has the status IsFull,
            // nothing is queued and false lets the caller go on.
            if (det.Port.IniFileManager.IniFileStatus(det.FWPDID, det.BHFamily) == IniFile.Status.IsFull)
                return false;
            // The argument order is ID, port, handler; CanDeleteTask relies on the COMPort being
            // at index 1 for this task type.
            AddTaskToTaskQueue(new GUITask(null, 0, null, null, GUITaskType.READ_INIFILE_BY_PORT_AND_DETECTORID, new object[] { det.IDOfDetector, det.Port, item }));
            return true;
        }

        /// <summary>
        /// Opens a graph window for the selected detector under the GraphForm permission, restoring
        /// its last saved position and size, and tracks it in _kidforms until it is disposed.
        /// </summary>
        private void toolStripMenuItemDetectorGraph_Click(object sender, EventArgs e)
        {
            COMPort p = FindOwningPort(this.treeView1.SelectedNode);
            Detector selected_detector = this.treeView1.SelectedNode.Tag as Detector;
            GUIFunctionManager.Functions dummyf;
            Properties.MideTecSettings dsAppSettings_sync = (Properties.MideTecSettings) 
                                                                Properties.MideTecSettings.Synchronized(this._dsAppSettings);
            // As with auto-configuration, the click is deferred until the descriptors are full and
            // then replayed through this same handler.
            if (p != null && ReadDescriptorsFirst(selected_detector, toolStripMenuItemDetectorGraph_Click))
                return;
            if (p != null)
            {
                if (p.GUIDialogPermissionManager.checkAndUse(GUIFunctionManager.Functions.GraphForm, out dummyf))
                {
                    GraphViewForm g_dlg = new GraphViewForm(selected_detector, _userLevelManager);
                    // The title is String14 formatted with the detector and the Tag of its parent
                    // tree node.
                    g_dlg.Text = string.Format(Properties.Resources.String14, selected_detector.ToString(),
                                               this.treeView1.SelectedNode.Parent.Tag);
                    g_dlg.Owner = this;
                    // Location and size start from the graph geometry last saved by
                    // graphViewForm_Disposed.
                    g_dlg.Location = WindowPosAndSize.GetLocation(this, g_dlg, dsAppSettings_sync.GraphWindowLocation);
                    g_dlg.Size = WindowPosAndSize.GetSize(this, g_dlg, dsAppSettings_sync.GraphWindowSize);
                    // Both the main form and the graph start with a wait cursor;
                    // graphViewForm_BeginRunning sets the main form back to Default, and
                    // EndRunning sets the wait cursor again.
                    SetCursor(Cursors.WaitCursor);
                    g_dlg.Cursor = Cursors.WaitCursor;
                    g_dlg.BeginRunning += new GraphViewForm.BeginRunningDelegate(graphViewForm_BeginRunning);
                    g_dlg.EndRunning += new GraphViewForm.EndRunningDelegate(graphViewForm_EndRunning);
                    g_dlg.Show();
                    g_dlg.Disposed += new EventHandler(graphViewForm_Disposed);
                    // _kidforms holds the open graph windows; graphViewForm_Disposed removes this
                    // one again.
                    this._kidforms.Add(g_dlg);
                }
                else
                    this.DisplayErrorMessage(dummyf, p);
            }
            else
            {
                MessageBox.Show( Properties.Resources.String12, Properties.Resources.String13, MessageBoxButtons.OK);
            }
        }
        private void graphViewForm_EndRunning(object sender)
        {
            SetCursor(Cursors.WaitCursor);
        }

        private void graphViewForm_BeginRunning(object sender)
        {
            SetCursor(Cursors.Default);
        }

        /// <summary>
        /// Unhooks the graph's three handlers, releases GraphForm, saves the window geometry and
        /// drops the form from _kidforms.
        /// </summary>
        private void graphViewForm_Disposed(object sender, EventArgs e)
        {
            Properties.MideTecSettings dsAppSettings_sync = (Properties.MideTecSettings)
                                                               Properties.MideTecSettings.Synchronized(this._dsAppSettings);
            this.SetCursor(Cursors.Default);
            GraphViewForm dlg = sender as GraphViewForm;
            dlg.Disposed -= new EventHandler(graphViewForm_Disposed);
            dlg.BeginRunning -= new GraphViewForm.BeginRunningDelegate(graphViewForm_BeginRunning);
            dlg.EndRunning -= new GraphViewForm.EndRunningDelegate(graphViewForm_EndRunning);
            // Release sits in a try that swallows every exception, so the geometry is still saved
            // and the form still leaves _kidforms.
            try
            {
                dlg.Port.GUIDialogPermissionManager.Release(GUIFunctionManager.Functions.GraphForm);
            }
            catch (System.Exception)
            {
            }
            dsAppSettings_sync.GraphWindowLocation = dlg.Location;
            dsAppSettings_sync.GraphWindowSize = dlg.Size;
            dsAppSettings_sync.Save();
            this._kidforms.Remove(dlg);
            dlg = null;
        }

        #endregion

        #region Task handling logic

        /// <summary>
        /// The task is added and marked State_Queued under the mutex, so the timer thread never sees
        /// it in an earlier state.
        /// </summary>
        private void AddTaskToTaskQueue(GUITask gt)
        {
            this._mutex.WaitOne();
            this._taskQueue.Add(gt);
            gt.State = GUITaskState.State_Queued;
            this._mutex.ReleaseMutex();
        }

        /// <summary>
        /// One pass of the task scheduler. The current task only changes once it completes: success
        /// follows NextTaskOnSuccess and failure follows NextTaskOnFail, while every other state
        /// keeps the task. A null successor ends the chain, and a later pass then takes the next
        /// queued task.
        /// </summary>
        private void timerCB(object arg)
        {
            int iNextTimerCBInterval = -1;
            // The callback's thread gets the main thread's UI culture, so resources it loads come
            // out in the same language.
            if (string.Compare(this._mainThreadCulture, System.Threading.Thread.CurrentThread.CurrentUICulture.Name) != 0)
            {
                System.Threading.Thread.CurrentThread.CurrentUICulture = new System.Globalization.CultureInfo(this._mainThreadCulture);
            }
            if (this._currentTask != null)
            {
                switch (this._currentTask.State)
                {
                    case GUITaskState.State_CompleteSuccess:
                        this._currentTask = this._currentTask.NextTaskOnSuccess;
                        break;
                    case GUITaskState.State_CompleteFailed:
                        this._currentTask = this._currentTask.NextTaskOnFail;
                        break;
                    case GUITaskState.State_Waiting:
                        break;
                    case GUITaskState.State_Running:
                        break;
                    case GUITaskState.State_NotQueued:
                        break;
                }
                // While a task is current, passes come every 10 ms to watch its state.
                iNextTimerCBInterval = 10;
            }
            else // this._currentTask == null
            {
                this._mutex.WaitOne();
                int len = this._taskQueue.Count;
                this._mutex.ReleaseMutex();
                if (len > 0)
                {
                    this._currentTask = this.GetFirstTaskAndRemoveFromQueue();
                    // A task just taken from the queue sets the next interval from its own
                    // WaitTime; an empty queue falls back to cStandardGUIScanInterval.
                    iNextTimerCBInterval = this._currentTask.WaitTime;
                }
                else
                    iNextTimerCBInterval = cStandardGUIScanInterval;
            }
            // ProcessTask is called on every pass that has a current task whose StartTime has been
            // reached, whatever its state. A successor picked above can therefore run in the same
            // pass.
            if (this._currentTask != null && DateTime.Now >= this._currentTask.StartTime)
            {
                this.ProcessTask(this._currentTask);
            }
            // ExpireIn schedules the next pass and is reached on every path, so the loop never
            // stops by itself.
            this._timer.ExpireIn(iNextTimerCBInterval);
        }

        /// <summary>
        /// Takes the oldest task, which gives first-in first-out order. It reads index 0 without a
        /// count check, so timerCB calls it only after finding the queue non-empty.
        /// </summary>
        private GUITask GetFirstTaskAndRemoveFromQueue()
        {
            GUITask result = null;
            this._mutex.WaitOne();
            result = this._taskQueue[0];
            this._taskQueue.RemoveAt(0);
            this._mutex.ReleaseMutex();
            return result;
        }

        /// <summary>
        /// Drops every queued task that CanDeleteTask ties to port p, all under the mutex.
        /// </summary>
        private void RemoveTask(COMPort p)
        {
            this._mutex.WaitOne();
            for (int i = 0; i < this._taskQueue.Count; i++)
            {
                if (this.CanDeleteTask(this._taskQueue[i], p))
                {
                    this._taskQueue.RemoveAt(i);
                    // Stepping i back makes the loop test the element that moved into slot i. With
                    // [A(p), B(p), C(q)], A is removed, i returns to 0, B is removed, and C stays.
                    i--;
                }
            }
            this._mutex.ReleaseMutex();
            // The current task is not in the queue, so it is neutralised instead: CompleteSuccess
            // with both successors cleared makes the next timerCB pass set it to null.
            if (this.CanDeleteTask(this._currentTask, p))
            {
                this._currentTask.State = GUITaskState.State_CompleteSuccess;
                this._currentTask.NextTaskOnFail = null;
                this._currentTask.NextTaskOnSuccess = null;
            }
        }

        /// <summary>
        /// Each task type stores its port in a different place in TaskArg. Types that take a
        /// Detector reach the port through Detector.Port. Array-based types keep it at index 0,
        /// except READ_INIFILE_BY_PORT_AND_DETECTORID and SET_PARAMVALUE_BY_PORT_AND_DETECTORID, which keep the COMPort at index 1. Task
        /// types not listed are never deleted, and a null task returns false.
        /// </summary>
        private bool CanDeleteTask(GUITask task, COMPort p)
        {
            bool bResult = false;
            if (task != null)
            {
                switch (task.TaskType)
                {
                    case GUITaskType.CAMERA_QUERY_SETTINGS:
                    case GUITaskType.CAMERA_INITIALIZE:
                    case GUITaskType.UPLOAD_FIRMWARE:
                        // Ports are matched by Path, so a different COMPort object with the same
                        // path also counts as a match.
                        if (((Detector)task.TaskArg).Port.Path == p.Path)
                            bResult = true;
                        break;
                    case GUITaskType.SCAN_PORT:
                    case GUITaskType.OPEN_PORT:
                    case GUITaskType.CLOSE_PORT:
                    case GUITaskType.TDA1_CONFIGDLG:
                        if (((COMPort)task.TaskArg).Path == p.Path)
                            bResult = true;
                        break;
                    case GUITaskType.SCAN_PORT_CUSTOMRANGE:
                    case GUITaskType.UPLOAD_FIRMWARE_BATCH:
                    case GUITaskType.CHECK_SYSAZA1_VOLTAGE_BATCH:
                    case GUITaskType.RELEASE_FUNCTION:
                        if (((COMPort)(task.TaskArg as object[])[0]).Path == p.Path)
                            bResult = true;
                        break;
                    case GUITaskType.READ_INIFILE_BY_PORT_AND_DETECTORID:
                    case GUITaskType.SET_PARAMVALUE_BY_PORT_AND_DETECTORID:
                        // The as-cast yields null for a TaskArg that is not an array, and the
                        // result then stays false.
                        Object[] o = task.TaskArg as object[];
                        if (o != null)
                            if (((COMPort)o[1]).Path == p.Path)
                                bResult = true;
                        break;
                }
            }
            return bResult;
        }

        #endregion
    }
}
