/*
 * Handles the detector menu actions of the tree window and the callbacks of the batch job that
 * walks remote sites. For a remote site, the reply listing its COM port names is turned into a
 * chain of queued GUITask objects. The chain opens the matching port, runs a scan and then a
 * firmware upload or voltage check for each detector ID, closes the port, disconnects and moves on
 * to the next site. Detector and port events then mark the current task as succeeded or failed and
 * add text to the batch manager's feedback. Each menu handler first takes a per-port lock from
 * GUIDialogPermissionManager, then shows a dialog or starts a long detector operation. The lock is
 * released on cancel or early failure here, or later by a completion handler. The handlers share
 * _remotesiteBatchManager, _currentTask, _PORTState and the application settings.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows.Forms;
using HistoryView;
using IxviRen;
using LogView;
using MideTec.Properties;
using LorbeTec;
using System.IO;
using System.Resources;
using System.Reflection;
using GraphView;
using TelmeTro;
using System.Drawing;

namespace MideTec
{
    public partial class FormTree : Form, IMessageFromChildForm
    {
        #region RemoteSite Firmware Upload

        /// <summary>
        /// Adds the upload percentage to the batch feedback while a remote-site upload runs. It
        /// does nothing when no batch is active; the remainder argument is not shown in the text.
        /// </summary>
        private void guiTask_Port_ProgressUpdate(object sender, int percentage, int remainder)
        {
            if (_remotesiteBatchManager != null)
                _remotesiteBatchManager.AddFeedback(percentage.ToString() + "% complete, ", true);
        }

        /// <summary>
        /// Runs when a batch firmware upload ends. It reports the result text and reason, and moves
        /// the detector's GUITask to a completed state so the task chain can go on.
        /// </summary>
        private void guiTask_det_FirmwareUploadDone(object sender, FirmwareUploadEvent result)
        {
            Detector det = sender as Detector;

            // Both handlers are detached first, so a later upload on the same detector or port
            // does not call this batch handler again.
            det.Port.ProgressUpdate -= new COMPort.ProgressUpdateDelegate(guiTask_Port_ProgressUpdate);
            det.FirmwareUploadDone -= new Detector.FirmwareUploadDoneEventHandler(guiTask_det_FirmwareUploadDone);

            if (_remotesiteBatchManager != null)
            {
                // The result enum's name and the reason string are written on a fresh line after
                // the percentage updates.
                _remotesiteBatchManager.AddFeedback(Environment.NewLine + result.Result.ToString() + result.Reason);

                // The detector's Tag holds the GUITask that started the upload. Only SUCCESS
                // counts as success; every other result marks the task failed.
                GUITask det_gui = (sender as Detector).Tag as GUITask;
                if (result.Result == FirmwareUploadEvent.FirmwareUploadResult.SUCCESS)
                    det_gui.State = GUITaskState.State_CompleteSuccess;
                else
                    det_gui.State = GUITaskState.State_CompleteFailed;
            }
            else
                throw new ELRIVANException("Fatal error: _remotesiteBatchUploader == null in 'guiTask_det_FirmwareUploadDone()' event handler");
        }

        /// <summary>
        /// One-shot reply to the request for the remote site's COM port names. It builds the task
        /// chain for the port the batch is aimed at, then always queues the disconnect and the move
        /// to the next site.
        /// </summary>
        void guiTask_portToRemoteSite_COMPortNamesReceived(object sender, string[] PortNames)
        {
            IPPort ppRemote = sender as IPPort;

            // The handler is detached at once, so a repeated reply from the same IPPort cannot
            // queue a second set of tasks.
            ppRemote.RemotePortNamesReceived -= new IPPort.RemotePortNamesReceivedDelegate(guiTask_portToRemoteSite_COMPortNamesReceived);

            // When the remote site returns no port names, only the disconnect and the rescan are
            // queued.
            if (PortNames != null && PortNames.Length > 0)
            {
                // The list starts with a resource prefix, and each name is followed by ", ". For
                // the names COM1 and COM2 the text ends "COM1, COM2" once the last two characters
                // are cut off below.
                StringBuilder sbufPortNames = new StringBuilder(Properties.Resources.String461);
                foreach (string p in PortNames)
                    sbufPortNames.Append(p + ", ");

                // remove trailing comma
                sbufPortNames.Remove(sbufPortNames.Length - 2, 2);

                // The port list is reported before matching. A missing batch manager is treated as
                // fatal here, because the matching step below reads its CurrentCOMPortName.
                if (_remotesiteBatchManager != null)
                    _remotesiteBatchManager.AddFeedback(Environment.NewLine + sbufPortNames.ToString());
                else
                    throw new ELRIVANException("Fatal error: _remotesiteBatchUploader == null in 'guiTask_portToRemoteSite_COMPortNamesReceived()' event handler");

                // The match is a case-sensitive string.Compare. If the same name appears twice in
                // the reply, a second open/close group is queued for it.
                foreach (string pN in PortNames)
                    if (string.Compare(pN, _remotesiteBatchManager.CurrentCOMPortName) == 0)
                    {
                        // The list stays empty for a job type not handled in the switch.
                        List<GUITask> tasks = new List<GUITask>();

                        // Both builders return the same layout: one pair per detector ID, with the
                        // scan at the even index and the job task at the odd index that follows
                        // it.
                        switch (_remotesiteBatchManager.OurJob)
                        {
                            case RemoteSiteBatchManager.JobType.firmwareUpload:
                                tasks = BuildFirmwareUploadTaskList(_ixviRen.GetRemotePortByName(ppRemote, pN));
                                break;
                            case RemoteSiteBatchManager.JobType.sysaza1VoltageCheck:
                                tasks = BuildCheckVoltageTaskList(_ixviRen.GetRemotePortByName(ppRemote, pN));
                                break;
                        }

                        // work in on-failure bypasses for each uploadFW "group"
                        for (int j = 0; j < tasks.Count - 2; j += 2)
                        {
                            // The loop that sets these links steps by two, and each scan and job
                            // task gets its fallback from the scan of the next pair. With three
                            // IDs there are six tasks: j=0 links tasks 0 and 1 to task 2, and j=2
                            // links tasks 2 and 3 to task 4. The loop stops at j=4, so the last
                            // pair keeps the links its builder gave it. A failed detector is
                            // skipped rather than ending the whole site.
                            tasks[j].NextTaskOnFail = tasks[j + 2];
                            tasks[j + 1].NextTaskOnFail = tasks[j + 2];
                            tasks[j + 1].NextTaskOnSuccess = tasks[j + 2];
                        }

                        // The open-port task is given the first scan task as its follow-up (fourth
                        // constructor argument). The chain built above therefore starts once the
                        // remote port is open.
                        GUITask t1 = new GUITask(null, 1000, null, tasks[0], GUITaskType.OPEN_PORT, _ixviRen.GetRemotePortByName(ppRemote, pN));
                        GUITask t2 = new GUITask(null, 1000, null, null, GUITaskType.CLOSE_PORT, _ixviRen.GetRemotePortByName(ppRemote, pN));
                        // Open and close are queued in this order, after the chain is linked, with
                        // a 1000 ms value each like the other batch tasks.
                        AddTaskToTaskQueue(t1);
                        AddTaskToTaskQueue(t2);
                    }
            }

            // The disconnect and rescan tasks are queued whether or not any port name came or
            // matched, so the remote session is always closed and scanning resumes.
            GUITask tDisconnect = new GUITask(null, 1000, null, null, GUITaskType.DISCONNECT_FROM_REMOTE_SITE, ppRemote);
            // The disconnect takes the remote IPPort itself as its argument, not one of its COM
            // ports.
            AddTaskToTaskQueue(tDisconnect);

            // Scanning resumes after the standard scan interval, not the 1000 ms used for the
            // tasks inside a site.
            GUITask tRestartScanning = new GUITask(null, cStandardGUIScanInterval, null, null, GUITaskType.GOTO_NEXT_REMOTE_SITE, null);
            AddTaskToTaskQueue(tRestartScanning);
        }

        /// <summary>
        /// Makes one scan/upload pair per detector ID in the batch's current set, in the set's
        /// order. Every upload uses the same firmware file.
        /// </summary>
        private List<GUITask> BuildFirmwareUploadTaskList(COMPort port)
        {
            List<GUITask> tasks = new List<GUITask>();

            // An empty ID set gives an empty list.
            foreach (int id in _remotesiteBatchManager.CurrentSetOfDetectorIDs)
            {
                // The upload task is made first, so the scan can name it as its follow-up. Its
                // argument array is port, detector ID, firmware file.
                GUITask t2a2 = new GUITask(null, 1000, null, null, GUITaskType.UPLOAD_FIRMWARE_BATCH, new object[] { port, id, _remotesiteBatchManager.CurrentFirmwareFile });
                // The scan covers a range of one address (from id to id), and its last argument is
                // true. It leads to the upload only through the fourth constructor argument;
                // failure links are added later by the caller.
                GUITask t2a1 = new GUITask(null, 1000, null, t2a2, GUITaskType.SCAN_PORT_CUSTOMRANGE, new object[] { port, id, id, true });
                tasks.Add(t2a1);
                tasks.Add(t2a2);
            }

            return tasks;
        }

        /// <summary>
        /// Same layout as the firmware list, with the voltage check as the second task of each
        /// pair; the scan reaches it through a descriptor load.
        /// </summary>
        private List<GUITask> BuildCheckVoltageTaskList(COMPort port)
        {
            // Only the scan and the check go into the list. The descriptor-load task sits between
            // them and is reachable only through the scan.
            List<GUITask> tasks = new List<GUITask>();

            foreach (int id in _remotesiteBatchManager.CurrentSetOfDetectorIDs)
            {
                // The voltage check's argument array is port then detector ID, like the upload's
                // but without a file.
                GUITask t2a2 = new GUITask(null, 1000, null, null, GUITaskType.CHECK_SYSAZA1_VOLTAGE_BATCH, new object[] { port, id });
                // The check reads the voltages by their descriptors, so these are loaded once the
                // detector is found; without them the check reports it and the batch goes on.
                GUITask load = new GUITask(null, 1000, t2a2, t2a2, GUITaskType.READ_INIFILE_BY_PORT_AND_DETECTORID, new object[] { id, port });
                // After a scan, control goes to the descriptor load, not straight to the check.
                GUITask t2a1 = new GUITask(null, 1000, null, load, GUITaskType.SCAN_PORT_CUSTOMRANGE, new object[] { port, id, id, true });
                tasks.Add(t2a1);
                tasks.Add(t2a2);
            }

            return tasks;
        }

        #endregion

        #region GUI Events

        /// <summary>
        /// Watches the remote connection during a batch. Only connectionLost is handled; other
        /// changes leave the handlers attached.
        /// </summary>
        void guiTask_portToRemoteSite_ConnectionUpdate(object sender, ConnectionUpdateEvent e)
        {
            IPPort ppRemote = sender as IPPort;

            // On loss, all three remote-port handlers are detached, so a later reconnect to this
            // IPPort starts with no stale subscriptions.
            if (e.Change == ConnectionUpdateEvent.ChangeEnum.connectionLost)
            {
                ppRemote.RemotePortNamesReceived -= new IPPort.RemotePortNamesReceivedDelegate(guiTask_portToRemoteSite_COMPortNamesReceived);
                ppRemote.ConnectionUpdate -= new IPPort.ConnectionUpdateDelegate(guiTask_portToRemoteSite_ConnectionUpdate);
                ppRemote.LoginResult -= new IPPort.LoginResultDelegate(guiTask_portToRemoteSite_LoginResult);

                if (_remotesiteBatchManager != null)
                    _remotesiteBatchManager.AddFeedback(Environment.NewLine + Properties.Resources.String462);

                // Only the move to the next site is queued. No disconnect task is added, since the
                // link is already gone.
                GUITask tDisconnect = new GUITask(null, cStandardGUIScanInterval, null, null, GUITaskType.GOTO_NEXT_REMOTE_SITE, null);
                AddTaskToTaskQueue(tDisconnect);
            }
        }

        /// <summary>
        /// Login outcome for a remote site. On success the handlers stay attached, so the port-name
        /// reply and any later connection loss are still handled.
        /// </summary>
        void guiTask_portToRemoteSite_LoginResult(object sender, bool success)
        {
            IPPort ppRemote = sender as IPPort;

            // A failed login is cleaned up like a lost connection: detach all three handlers,
            // report, and go on to the next site after the standard interval.
            if (!success)
            {
                ppRemote.RemotePortNamesReceived -= new IPPort.RemotePortNamesReceivedDelegate(guiTask_portToRemoteSite_COMPortNamesReceived);
                ppRemote.ConnectionUpdate -= new IPPort.ConnectionUpdateDelegate(guiTask_portToRemoteSite_ConnectionUpdate);
                ppRemote.LoginResult -= new IPPort.LoginResultDelegate(guiTask_portToRemoteSite_LoginResult);

                if (_remotesiteBatchManager != null)
                    _remotesiteBatchManager.AddFeedback(Environment.NewLine + Properties.Resources.String463);

                GUITask tDisconnect = new GUITask(null, cStandardGUIScanInterval, null, null, GUITaskType.GOTO_NEXT_REMOTE_SITE, null);
                AddTaskToTaskQueue(tDisconnect);
            }
            else
                if (_remotesiteBatchManager != null)
                    _remotesiteBatchManager.AddFeedback("established.");
        }

        /// <summary>
        /// Collects the voltage-check result when the detector signals a finished process. It acts
        /// only while the current task is a CHECK_SYSAZA1_VOLTAGE_BATCH task; at any other time it
        /// returns and stays subscribed.
        /// </summary>
        private void guiTask_det_ProcessDone(object sender, TaskType task)
        {
            Detector det = sender as Detector;

            // The task argument is not checked here. Any finished process during a voltage-check
            // task produces the report line.
            if (_currentTask != null && _currentTask.TaskType == GUITaskType.CHECK_SYSAZA1_VOLTAGE_BATCH)
            {
                det.ProcessDone -= new Detector.ProcessDoneEventHandler(guiTask_det_ProcessDone);
                det.OnlineStatusChanged -= new Detector.OnlineStatusChangedEventHandler(guiTask_det_OnlineStatusChanged);

                // Builds one semicolon-separated line: port, detector ID, firmware label, then the
                // values of parameters 737 to 743. The label uses integer division: FWVersion 205
                // with FWRevision 3 gives 205/100=2 and 205%100=5, so the text is "2V5R3", with no
                // zero padding.
                string result = string.Format("{0};{1};FW {2};{3};{4};{5};{6};{7};{8};{9}",
                    det.Port.ToString(),
                    det.IDOfDetector,
                    ((det.FWVersion / 100).ToString() + "V" + (det.FWVersion % 100).ToString() + "R" + det.FWRevision.ToString()),
                    det.DetParamValues[737],
                    det.DetParamValues[738],
                    det.DetParamValues[739],
                    det.DetParamValues[740],
                    det.DetParamValues[741],
                    det.DetParamValues[742],
                    det.DetParamValues[743]);

                if (_remotesiteBatchManager != null)
                    _remotesiteBatchManager.AddFeedback("; " + result);

                // Marking the task complete lets the task queue move on to the next pair in the
                // chain.
                _currentTask.State = GUITaskState.State_CompleteSuccess;
            }
        }

        /// <summary>
        /// Ends a running voltage check when its detector drops out. All other status changes are
        /// ignored and keep the handlers attached.
        /// </summary>
        private void guiTask_det_OnlineStatusChanged(object sender, DetectorOnlineStatus newStatus)
        {
            Detector det = sender as Detector;

            // Both detector handlers are detached whatever the current task is, so a detector that
            // went offline stops feeding this batch code.
            if (newStatus == DetectorOnlineStatus.Offline)
            {
                det.ProcessDone -= new Detector.ProcessDoneEventHandler(guiTask_det_ProcessDone);
                det.OnlineStatusChanged -= new Detector.OnlineStatusChangedEventHandler(guiTask_det_OnlineStatusChanged);

                if (_remotesiteBatchManager != null)
                    _remotesiteBatchManager.AddFeedback("detector went offline!");

                // Only going offline ends the voltage check, as failed.
                if (_currentTask != null && _currentTask.TaskType == GUITaskType.CHECK_SYSAZA1_VOLTAGE_BATCH)
                    _currentTask.State = GUITaskState.State_CompleteFailed;
            }
        }

        /// <summary>
        /// Reloads the parameter descriptors of the selected detector. The LoadDetParDescFile lock
        /// is taken here and released in ManageParamDescriptorLoadProcessCompletion.
        /// </summary>
        private void toolStripMenuItemDetectorReloadParameterDescriptor_Click(object sender, EventArgs e)
        {
            Detector det = treeView1.SelectedNode.Tag as Detector;
            GUIFunctionManager.Functions lockStatus;

            // If another dialog holds the lock, nothing is queued and only the lock status is
            // shown.
            if (det.Port.GUIDialogPermissionManager.checkAndUse(GUIFunctionManager.Functions.LoadDetParDescFile, out lockStatus))
            {
                // The argument order is detector ID, then port.
                // ManageParamDescriptorLoadProcessCompletion reads an optional third element from
                // this same array.
                GUITask t1 = new GUITask(null, 50, null, null, GUITaskType.READ_INIFILE_BY_PORT_AND_DETECTORID, new object[] { det.IDOfDetector, det.Port });
                AddTaskToTaskQueue(t1);
                // The cached descriptor file for this firmware ID and family is removed from the
                // manager right after the read is queued.
                IniFileManager im = det.Port.IniFileManager;
                im.RemoveIniFile(im.IniFileFor(det.FWPDID, det.BHFamily));
            }
            else
                DisplayErrorMessage(lockStatus, det.Port);
        }

        /// <summary>
        /// Common end of a descriptor load, whether it was started from the menu, by Change ID, or
        /// as a queued task. The success flag decides the task state and whether a waiting dialog
        /// opens.
        /// </summary>
        private void ManageParamDescriptorLoadProcessCompletion(Detector det, bool success)
        {
            // The lock is released first, on success and failure alike, so a reload can be started
            // again even after a failed read.
            det.Port.GUIDialogPermissionManager.Release(GUIFunctionManager.Functions.LoadDetParDescFile);
            // IniFile_Reload is set only by the Change ID handler. In that case the Change ID
            // dialog goes on here once the read has ended, whatever the success flag.
            if (_PORTState.StateByPort(det.Port) == PortState.States.IniFile_Reload)
            {
                _PORTState.ClearState(det.Port);
                this.ChangeIDCB(det);
            }
            // The current task is completed only when it is a descriptor-read task, so loads
            // started from a menu do not touch an unrelated queued task.
            if (_currentTask != null &&
                _currentTask.TaskType == GUITaskType.READ_INIFILE_BY_PORT_AND_DETECTORID)
            {
                // A dialog that waited for the descriptors (ReadDescriptorsFirst) opens now.
                object[] arg = (object[])_currentTask.TaskArg;
                // A third argument is an EventHandler, called through BeginInvoke so it runs after
                // this handler returns. The detector's node is selected first, so the re-run menu
                // handler reads the same detector from the selection.
                if (success && arg.Length > 2)
                    BeginInvoke((MethodInvoker)delegate { SelectNode(FindDetector(det.Port, det.IDOfDetector)); ((EventHandler)arg[2])(this, EventArgs.Empty); });
                // The queue sees failure when the descriptors are not complete. In the voltage
                // batch, the load task's links still lead to the check in that case.
                _currentTask.State = success ? GUITaskState.State_CompleteSuccess : GUITaskState.State_CompleteFailed;
            }
        }

        /// <summary>
        /// Completion event of a detector operation. It clears the progress UI for every task type,
        /// but only TASK_READINIFILE goes on to the descriptor-load bookkeeping.
        /// </summary>
        void im_ProcessCompleteEventHandler(object sender, TaskType task)
        {
            Detector det = sender as Detector;
            RemoveProgressBar();
            SetCursor(Cursors.Default);
            // A read that ends without complete descriptors opens no waiting dialog.
            if (task == TaskType.TASK_READINIFILE)
                this.ManageParamDescriptorLoadProcessCompletion(det,
                    det.Port.IniFileManager.IniFileStatus(det.FWPDID, det.BHFamily) == IniFile.Status.IsFull);
        }

        /// <summary>
        /// Opens the ID change for the selected detector. It needs full descriptors, and reads them
        /// first if they are missing. The EditDetectorID lock is held for the whole path.
        /// </summary>
        private void toolStripMenuItemDetectorChangeID_Click(object sender, EventArgs e)
        {
            Detector det = treeView1.SelectedNode.Tag as Detector;
            GUIFunctionManager.Functions lockStatus;
            // If the lock is busy, only the lock status is shown.
            if (det.Port.GUIDialogPermissionManager.checkAndUse(GUIFunctionManager.Functions.EditDetectorID, out lockStatus))
            {
                // A firmware version of 0 stops the dialog. The lock is given back at once, since
                // nothing else will release it.
                if (det.FWVersion == 0)
                {
                    MessageBox.Show(Properties.Resources.String113, Properties.Resources.String100);
                    det.Port.GUIDialogPermissionManager.Release(GUIFunctionManager.Functions.EditDetectorID);
                }
                else if (det.Port.IniFileManager.IniFileStatus(det.FWPDID, det.BHFamily) !=
                    IniFile.Status.IsFull)
                {
                    // Loading needs its own lock. Both locks are held at once while the read runs.
                    if (det.Port.GUIDialogPermissionManager.checkAndUse(GUIFunctionManager.Functions.LoadDetParDescFile, out lockStatus))
                    {
                        // The port state marks this read as coming from Change ID, so the
                        // completion handler continues with ChangeIDCB.
                        _PORTState.SetState(det.Port, PortState.States.IniFile_Reload);
                        // A false return means the read never started. Both locks are released and
                        // the reload state stays as set.
                        if (!det.Port.IniFileManager.ReadIniFile(det))
                        {
                            MessageBox.Show(string.Format(Properties.Resources.String25, det.Port), Properties.Resources.String36);
                            det.Port.GUIDialogPermissionManager.Release(GUIFunctionManager.Functions.EditDetectorID);
                            det.Port.GUIDialogPermissionManager.Release(GUIFunctionManager.Functions.LoadDetParDescFile);
                        }
                        else
                        {
                            this.Cursor = Cursors.WaitCursor;
                            SetupProgressBar(Resources.String63);
                        }
                    }
                    else
                    {
                        // If the load lock is busy, the Change ID lock is given back so the menu
                        // is not left locked.
                        DisplayErrorMessage(lockStatus, det.Port);
                        det.Port.GUIDialogPermissionManager.Release(GUIFunctionManager.Functions.EditDetectorID);
                    }
                }
                else
                    this.ChangeIDCB(det);
            }
            else
                DisplayErrorMessage(lockStatus, det.Port);
        }

        /// <summary>
        /// Opens the configuration dialog for the selected detector, modally. When descriptors must
        /// be read first, the handler returns and is run again as the callback once loading has
        /// finished.
        /// </summary>
        private void toolStripMenuItemDetectorConfigureWWD_Click(object sender, EventArgs e)
        {
            Detector det = treeView1.SelectedNode.Tag as Detector;
            COMPort port = FindOwningPort(treeView1.SelectedNode);
            // The handler passes itself as the callback. If ReadDescriptorsFirst returns true, the
            // dialog is not opened on this call.
            if (ReadDescriptorsFirst(det, toolStripMenuItemDetectorConfigureWWD_Click))
                return;

            // The dialog is shown modally and disposed once it closes. No lock is taken on this
            // path.
            frmConfigureWWD ffeCreator = new frmConfigureWWD();
            ffeCreator.detector = det;
            ffeCreator.Location = WindowPosAndSize.GetLocation(this, ffeCreator);
            ffeCreator.Text = Resources.String644 + ", " + Resources.String248 +
                    ": " + det.IDOfDetector.ToString() + " " + Resources.String394 + " " + port.ToString();
            ffeCreator.Icon = Resources.WWD;
            ffeCreator.ShowDialog();
            ffeCreator.Dispose();
        }

        /// <summary>
        /// Switches the selected detector between forced offline and online.
        /// </summary>
        private void toolStripMenuItemDetectorOnline_Click(object sender, EventArgs e)
        {
            Detector det = treeView1.SelectedNode.Tag as Detector;
            COMPort port = FindOwningPort(treeView1.SelectedNode);
            // Synchronized wraps the shared settings object for access from more than one thread.
            MideTec.Properties.MideTecSettings dsAppSettings =
                (MideTec.Properties.MideTecSettings)System.Configuration.SettingsBase.Synchronized(_dsAppSettings);

            if (det != null)
            {
                // Acts as a toggle. A detector the user took offline (ForcedOffline, which answers
                // and timeouts leave alone) is brought Online. Any other state is forced offline,
                // its timeout stats are reset, and the port pings it (its boot-handler info).
                if (det.OnlineStatus == DetectorOnlineStatus.ForcedOffline)
                {
                    det.OnlineStatus = DetectorOnlineStatus.Online;
                }
                else if (port != null && port.IsOpen)
                {
                    GUIFunctionManager.Functions lockStatus;

                    // The SetDetectorOnline lock is held only while the change is made and the
                    // info request is queued, then released at once.
                    if (port.GUIDialogPermissionManager.checkAndUse(GUIFunctionManager.Functions.SetDetectorOnline, out lockStatus))
                    {
                        det.OnlineStatus = DetectorOnlineStatus.ForcedOffline;
                        det.ResetTimoutStats();

                        // The TLS scan-request setting is passed to the queued task as a string.
                        port.QueueTask(TaskType.TASK_GETBHINFO, det, dsAppSettings.UseTLSScanRequest.ToString());
                        port.GUIDialogPermissionManager.Release(GUIFunctionManager.Functions.SetDetectorOnline);
                    }
                    else
                        DisplayErrorMessage(lockStatus, port);
                }
                // The node image and menus are refreshed on every path, including when the port is
                // closed and nothing changed.
                UpdateDetectorImage(treeView1.SelectedNode);
                UpdateMenuAvailability();
            }
        }

        /// <summary>
        /// Asks for a firmware file for the selected detector, starts the upload, and remembers the
        /// folder the file came from.
        /// </summary>
        private void toolStripMenuItemDetectorUploadFirmware_Click(object sender, EventArgs e)
        {
            COMPort port = FindOwningPort(treeView1.SelectedNode);
            Detector det = treeView1.SelectedNode.Tag as Detector;

            MideTec.Properties.MideTecSettings dsAppSettings =
                (MideTec.Properties.MideTecSettings)System.Configuration.SettingsBase.Synchronized(_dsAppSettings);
            // Start folder, in order: the stored FirmwarePath, then a "Firmware" folder next to
            // the running assembly if it exists, then the user's Personal folder.
            string s = dsAppSettings.FirmwarePath;
            if (s == string.Empty)
            {
                Assembly a = Assembly.GetExecutingAssembly();
                s = Path.Combine(Path.GetDirectoryName(a.Location), "Firmware");
                if (!(new DirectoryInfo(s)).Exists)
                    s = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            }

            // Passing null as the file name means no file is preselected, and the "choose file"
            // title is used.
            string lastFirmwareUploadFolder = InitiateUploadFirmware(det, s, null);

            // The folder is saved only when a file was chosen and the folder differs from the
            // stored path. Cancelling returns an empty string and keeps the old setting.
            if (!string.IsNullOrEmpty(lastFirmwareUploadFolder) &&
                string.Compare(lastFirmwareUploadFolder, dsAppSettings.FirmwarePath) != 0)
            {
                dsAppSettings.FirmwarePath = lastFirmwareUploadFolder;
                dsAppSettings.Save();
            }
        }

        /// <summary>
        /// Opens the firmware update dialog for the selected cloud device. The using block disposes
        /// it when the modal dialog closes.
        /// </summary>
        private void toolStripMenuItemPortalDeviceUploadFirmware_Click(object sender, EventArgs e)
        {
            MideTec.Properties.MideTecSettings dsAppSettings =
                (MideTec.Properties.MideTecSettings)System.Configuration.SettingsBase.Synchronized(_dsAppSettings);
            // The tree node's Tag is cast with "as", so a non-CloudDevice tag reaches the dialog
            // as null.
            using (CDFWUpdate updateDlg = new CDFWUpdate(treeView1.SelectedNode.Tag as CloudDevice, dsAppSettings))
            {
                updateDlg.ShowDialog();
            }

        }

        /// <summary>
        /// Shows the file dialog and starts the upload. It returns the chosen file's folder, or an
        /// empty string when nothing was uploaded. The UploadFirmware lock stays held after a
        /// started upload and is released here only when the dialog is cancelled.
        /// </summary>
        private string InitiateUploadFirmware(Detector det, string firmwarePath, string firmwareFileName)
        {
            string lastFirmwareUploadFolder = string.Empty;
            OpenFileDialog openFW = new OpenFileDialog();

            // With no detector selected, only a message is shown and the empty folder is returned.
            if (det == null)
            {
                MessageBox.Show(Resources.String114, Resources.String8);
            }
            else if (det.BHFamily != (int)Protocol.BHFamily.POD && det.BHFamily != (int)Protocol.BHFamily.TLS && det.Port.BaudRate != 9600)
            {
                // Reached when the family is neither POD nor TLS and the port runs at a baud rate
                // other than 9600. The {0} in the message is filled with a line break.
                MessageBox.Show(string.Format(Properties.Resources.String385,Environment.NewLine),Properties.Resources.String100);
            }
            else
            {
                GUIFunctionManager.Functions lockStatus;

                // The lock is taken only after the detector and baud-rate checks pass, so those
                // early exits hold nothing.
                if (det.Port.GUIDialogPermissionManager.checkAndUse(GUIFunctionManager.Functions.UploadFirmware, out lockStatus))
                {
                    // A preselected file name changes the title to another resource text; both
                    // titles end with the detector ID and the port.
                    if (firmwareFileName == null)
                        openFW.Title = Resources.String9 + " " + Resources.String392 + " " + Resources.String248 + " "
                            + det.IDOfDetector
                            + " " + Resources.String394 + " " + det.Port.ToString();
                    else
                        openFW.Title = Resources.String393 + " " + Resources.String248 + " "
                            + det.IDOfDetector
                            + " " + Resources.String394 + " " + det.Port.ToString();
                    openFW.Multiselect = false;
                    // The filter resource holds a "<type>" marker. Its index is kept, and the six
                    // marker characters are removed so that the detector type can be inserted in
                    // the same place.
                    string filter = Resources.String10;
                    int i = filter.IndexOf("<type>");
                    string filter1 = filter.Remove(i, 6);
                    // With a known type string, the filter is narrowed to the type from the
                    // family/type table. An index outside the table falls back to the String416
                    // filter. With "N/A", engineers get String416 directly, and other users still
                    // go through the table lookup.
                    if (det.FWDetectorTypeStr != "N/A")
                    {
                        try
                        {
                            filter = filter1.Insert(i, Protocol.DetTypStringByFamily[det.BHFamily, det.BHDetType]);
                        }
                        catch (IndexOutOfRangeException)
                        {
                            filter = Resources.String416;
                        }
                    }
                    else if (UserLevelManager.userLevel == UserLevel.Engineer)
                        filter = Resources.String416;
                    else
                    {
                        try
                        {
                            filter = filter1.Insert(i, Protocol.DetTypStringByFamily[det.BHFamily, det.BHDetType]);
                        }
                        catch (IndexOutOfRangeException)
                        {
                            filter = Resources.String416;
                        }
                    }
                    // The filter always ends up holding either the inserted type or the String416
                    // fallback.
                    openFW.Filter = filter;
                    openFW.InitialDirectory = firmwarePath;
                    if (firmwareFileName != null)
                        openFW.FileName = firmwareFileName;

                    if (openFW.ShowDialog() == DialogResult.OK)
                    {
                        // The detector's camera is paused before the upload starts.
                        if (det.Camera != null)
                            det.Camera.Pause();

                        FileInfo fi = new FileInfo(openFW.FileName);
                        lastFirmwareUploadFolder = fi.DirectoryName;
                        SetupProgressBarCB(Resources.String11, false, System.Drawing.Color.Gray, true);
                        SetCursor(Cursors.WaitCursor);
                        // Both handlers are attached before UploadFirmware is called, so no early
                        // progress or completion event is missed.
                        det.FirmwareUploadDone += new Detector.FirmwareUploadDoneEventHandler(det_FirmwareUploadDone);
                        det.Port.ProgressUpdate += new COMPort.ProgressUpdateDelegate(ProgressUpdateEventHandler);
                        det.UploadFirmware(openFW.FileName);
                        // The detector's tree node is stored for use after the upload ends.
                        _uploadFirmwareNode = FindDetector(det.Port, det.IDOfDetector);
                    }
                    else
                    {
                        // On cancel the lock is released here, because no completion event will
                        // come to release it.
                        det.Port.GUIDialogPermissionManager.Release(GUIFunctionManager.Functions.UploadFirmware);
                    }
                }
                else
                    DisplayErrorMessage(lockStatus, det.Port);
            }
            // The file dialog is disposed on every path, including when no dialog was shown.
            openFW.Dispose();

            return lastFirmwareUploadFolder;

        }

        /// <summary>
        /// Saves the selected detector's data to a file chosen by the user. The BackupIniFiles lock
        /// stays held while the backup runs and is released here only on cancel or a missing file.
        /// </summary>
        private void toolStripMenuItemDetectorBackup_Click(object sender, EventArgs e)
        {
            // The check is on the full type name containing "Detector", so any tag class whose
            // name contains that text passes.
            if (treeView1.SelectedNode.Tag.GetType().ToString().Contains("Detector"))
            {
                Detector det = treeView1.SelectedNode.Tag as Detector;
                GUIFunctionManager.Functions lockStatus;
                MideTec.Properties.MideTecSettings dsAppSettings =
                    (MideTec.Properties.MideTecSettings)System.Configuration.SettingsBase.Synchronized(_dsAppSettings);

                // The dialog starts in the stored BackupPath if that folder still exists,
                // otherwise in the user's Personal folder.
                if (det.Port.GUIDialogPermissionManager.checkAndUse(GUIFunctionManager.Functions.BackupIniFiles, out lockStatus))
                {
                    SaveFileDialog fn = new SaveFileDialog();
                    if (dsAppSettings != null && dsAppSettings.BackupPath != null &&
                        System.IO.Directory.Exists(dsAppSettings.BackupPath))
                        fn.InitialDirectory = dsAppSettings.BackupPath;
                    else
                        fn.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
                    // The suggested file name has a unique suffix in the starting folder, with the
                    // "sysaza" extension.
                    fn.FileName = det.CreateUniqueFilename("Backup_" + det.FWDetectorTypeStr + "_", fn.InitialDirectory, "sysaza");
                    // The dialog is shown outside the try block, so the FileNotFoundException
                    // handler covers only the start of the backup.
                    DialogResult result = fn.ShowDialog();
                    try
                    {
                        if (result == DialogResult.OK)
                        {
                            SetupProgressBar(Resources.String347);
                            // Progress and completion handlers are attached before
                            // BackupDetectorData starts.
                            det.ProgressUpdateEvent += new Detector.ProgressUpdateDelegate(ProgressUpdateNoTimeEventHandler);
                            det.BackupComplete += new Detector.BackupCompleteDelegate(det_BackupComplete);
                            det.BackupDetectorData(fn.FileName);
                            // The folder is remembered as soon as the backup has been started, not
                            // when it finishes.
                            dsAppSettings.BackupPath = Path.GetDirectoryName(fn.FileName);
                            dsAppSettings.Save();
                        }
                        else
                            det.Port.GUIDialogPermissionManager.Release(GUIFunctionManager.Functions.BackupIniFiles);
                    }
                    catch (System.IO.FileNotFoundException)
                    {
                        MessageBox.Show(Resources.String72, Resources.String100);
                        // A value of -1 is passed to the progress handler after the missing-file
                        // message, and the lock is released.
                        ProgressUpdateNoTimeEventHandler(this, -1);
                        det.Port.GUIDialogPermissionManager.Release(GUIFunctionManager.Functions.BackupIniFiles);
                    }
                    finally
                    {
                        fn.Dispose();
                    }
                }
                else
                    DisplayErrorMessage(lockStatus, det.Port);
            }
        }

        /// <summary>
        /// Restores detector data from a file. The LoadIniFiles lock is held while the restore
        /// runs. An ELRIVANException whose message holds '#' selects a resource message by number.
        /// </summary>
        private void toolStripMenuItemDetectorRestore_Click(object sender, EventArgs e)
        {
            if (treeView1.SelectedNode.Tag.GetType().ToString().Contains("Detector"))
            {
                Detector det = treeView1.SelectedNode.Tag as Detector;
                OpenFileDialog fn = new OpenFileDialog();
                GUIFunctionManager.Functions lockStatus;
                MideTec.Properties.MideTecSettings dsAppSettings =
                    (MideTec.Properties.MideTecSettings)System.Configuration.SettingsBase.Synchronized(_dsAppSettings);
                // The dialog object is created before the lock check but shown and disposed only
                // inside it.
                if (det.Port.GUIDialogPermissionManager.checkAndUse(GUIFunctionManager.Functions.LoadIniFiles, out lockStatus))
                {
                    if (dsAppSettings != null && dsAppSettings.BackupPath != null &&
                        System.IO.Directory.Exists(dsAppSettings.BackupPath))
                        fn.InitialDirectory = dsAppSettings.BackupPath;
                    else
                        fn.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
                    // The two filter resources are joined into one filter string.
                    String filter = Resources.String349 + "|" + Resources.String372;
                    int i = filter.IndexOf("<type>");
                    // The "<type>" marker is replaced by the detector's type string with trailing
                    // spaces removed, so the filter matches files of this type.
                    filter = filter.Remove(i, 6).Insert(i, det.FWDetectorTypeStr.TrimEnd(' '));
                    fn.Filter = filter;
                    DialogResult result = fn.ShowDialog();
                    try
                    {
                        if (result == DialogResult.OK)
                        {
                            SetupProgressBar(Resources.String347);
                            det.ProgressUpdateEvent += new Detector.ProgressUpdateDelegate(ProgressUpdateNoTimeEventHandler);
                            det.RestoreComplete += new Detector.RestoreCompleteDelegate(det_RestoreComplete);
                            // The user level manager is passed to the restore along with the file.
                            det.RestoreDetectorDataFromFile(fn.FileName, _userLevelManager);
                            dsAppSettings.BackupPath = Path.GetDirectoryName(fn.FileName);
                            dsAppSettings.Save();
                        }
                        else
                            det.Port.GUIDialogPermissionManager.Release(GUIFunctionManager.Functions.LoadIniFiles);
                    }
                    catch (System.IO.FileNotFoundException)
                    {
                        MessageBox.Show(Resources.String72, Resources.String100);
                        det.Port.GUIDialogPermissionManager.Release(GUIFunctionManager.Functions.LoadIniFiles);
                    }
                    catch (ELRIVANException tx)
                    {
                        // The text before the first '#' is a resource number. For the message
                        // "12#detail" the lookup key is "String12" in the "MideTec" resources.
                        if (tx.Message != null && tx.Message.Contains("#"))
                        {
                            try
                            {
                                ResourceManager rm =
                                    new ResourceManager("MideTec", Assembly.GetExecutingAssembly());
                                // Split gives at least one element, so index 0 always exists once
                                // the message contains '#'.
                                string errorMsg = tx.Message.Split('#')[0];
                                MessageBox.Show(rm.GetString("String" + errorMsg), Resources.String100);
                            }
                            catch (Exception)
                            {
                                // If the resource lookup or the message box throws, the generic
                                // String352 text is shown instead. The progress handler then gets
                                // -1 in both cases.
                                MessageBox.Show(Resources.String352, Resources.String100);
                            }
                            ProgressUpdateNoTimeEventHandler(this, -1);
                        }
                        // The restore lock is released for every ELRIVANException, whether or not the
                        // message held a '#'.
                        det.Port.GUIDialogPermissionManager.Release(GUIFunctionManager.Functions.LoadIniFiles);
                    }
                    finally
                    {
                        fn.Dispose();
                    }
                }
                else
                    DisplayErrorMessage(lockStatus, det.Port);
            }
        }
        #endregion
    }
}
