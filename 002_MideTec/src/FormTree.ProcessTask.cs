/*
 * Runs one queued GUI task at a time on the main tree form. It picks the work by the task's type
 * and unpacks its TaskArg, which is either a single object or an object array whose slot order
 * each case fixes. Short tasks finish here and mark the task CompleteSuccess or CompleteFailed.
 * Tasks that start asynchronous device, scan or upload work attach their event handlers first and
 * leave the task Running, so its end is set outside this method. Remote-site batches move as a
 * chain: a failed connect sets a failure follow-up, which logs the error and queues a step that
 * either queues the next site's connect or ends the batch. Cloud tasks report exceptions through a
 * message box, and most also write them to the log.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.IO.Ports;
using System.Net;
using System.Net.Sockets;
using System.Windows.Forms;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using LogView;
using IxviRen;
using LorbeTec;
using TelmeTro;
using System.Linq;
using VideoStream;



namespace MideTec
{
    public partial class FormTree : Form, IMessageFromChildForm
    {
        /// <summary>
        /// Results flow only through the task's State and NextTaskOnFail and through any new tasks
        /// this method adds to the queue; nothing is returned.
        /// </summary>
        private void ProcessTask(GUITask currentTask)
        {
            // A task that is already Running returns without doing anything, so a task picked up
            // again while its asynchronous work is still out is not started twice. Every other
            // state, including a finished one, is switched to Running and processed again.
            if (currentTask.State == GUITaskState.State_Running)
                return;
            else
                currentTask.State = GUITaskState.State_Running;
            switch (currentTask.TaskType)
            {
                case GUITaskType.SCAN_PORT:
                    {
                    // TaskArg must be the COMPort itself; an argument of another type becomes null
                    // through the as cast and is passed on to the scan as is.
                    IxviRen.COMPort port = (currentTask.TaskArg as IxviRen.COMPort);
                    // Scanning touches the tree view, so off the UI thread the call is marshalled
                    // with a blocking Invoke. The task stays running until the scan's end
                    // (scanner_ScanComplet) completes it.
                    if (this.InvokeRequired)
                    {
                        ScanForDetectorsDelegate dgScanForDetectors = new ScanForDetectorsDelegate(ScanPortForDetectors);
                        this.Invoke(dgScanForDetectors, new object[] { port });
                    }
                    else
                    {
                        ScanPortForDetectors(port);
                    }
                    }
                    break;
                case GUITaskType.SCAN_PORT_CUSTOMRANGE:
                    // TaskArg is a four-slot array: port, first ID, last ID and auto-connect flag.
                    // The ID slots go through Convert, so they may hold any convertible value; for
                    // example the string "5" and a boxed long 5 both become 5.
                    object[] args = (currentTask.TaskArg as object[]);
                    IxviRen.COMPort port1 = (args[0] as IxviRen.COMPort);
                    int ScanIDsFrom = Convert.ToInt32(args[1]);
                    int ScanIDsTo = Convert.ToInt32(args[2]);
                    bool AutoConnect = Convert.ToBoolean(args[3]);

                    // Feedback is written only when a batch manager exists; the scan itself does
                    // not depend on it.
                    if (_remotesiteBatchManager != null)
                        _remotesiteBatchManager.AddFeedback(Environment.NewLine + Properties.Resources.String465 + ScanIDsFrom.ToString());
                    // As in the single-port scan, the call is marshalled with a blocking Invoke
                    // when made off the UI thread, and the four-argument delegate selects the
                    // range overload of ScanPortForDetectors.
                    if (this.InvokeRequired)
                    {
                        ScanForDetectorsCustomRangeDelegate dgScanForDetectorsInRange = new ScanForDetectorsCustomRangeDelegate(ScanPortForDetectors);
                        this.Invoke(dgScanForDetectorsInRange, new object[] { port1, ScanIDsFrom, ScanIDsTo, AutoConnect });
                    }
                    else
                    {
                        ScanPortForDetectors(port1, ScanIDsFrom, ScanIDsTo, AutoConnect);
                    }
                    // No state is set here, so this case also leaves the task Running once the
                    // scan has been started.
                    break;
                case GUITaskType.REMOVE_TREENODE:
                    {
                        // The node's Tag decides the cleanup. Only a Detector that has a port is
                        // detached; any other node, for example one whose Tag is not a Detector,
                        // is just removed from the tree.
                        System.Windows.Forms.TreeNode node = (currentTask.TaskArg as System.Windows.Forms.TreeNode);
                        IxviRen.Detector detector = node.Tag as IxviRen.Detector;
                        if (detector != null && detector.Port != null)
                        {
                            // The detector is taken out of its port's list and both handlers are
                            // detached before the node goes, so neither event reaches
                            // det_OnlineStatusChanged or det_WriteParamSucceeded afterwards.
                            // Removing with a fresh delegate works because C# delegates compare
                            // equal by target and method.
                            detector.Port.detectorList.Remove(detector);
                            detector.OnlineStatusChanged -= new Detector.OnlineStatusChangedEventHandler(det_OnlineStatusChanged);
                            detector.WriteParamSucceeded -= new Detector.WriteParamSucceededEventHandler(det_WriteParamSucceeded);
                        }
                        RemoveNode(node);
                        // Success is set whether or not a detector was attached to the node.
                        currentTask.State = GUITaskState.State_CompleteSuccess;
                    }
                    break;
                case GUITaskType.READ_INIFILE_BY_PORT_AND_DETECTORID:
                    {
                        // TaskArg is [detector ID, port]. The ID goes through Convert.ToInt32,
                        // while the port slot is read with an as cast, so it must hold a COMPort.
                        object[] objArr = (currentTask.TaskArg as object[]);
                        int id = Convert.ToInt32(objArr[0]);
                        COMPort port2 = ((objArr[1] as IxviRen.COMPort));
                        // An ID with no matching detector on this port ends the task as a success,
                        // not a failure.
                        Detector det = port2.detectorList.GetDetectorWithID(id);
                        if (det != null)
                        {
                            // A true result from ReadIniFile shows the wait cursor and progress
                            // bar and leaves the task Running. A false result completes the task
                            // at once, and it is counted as a success.
                            if (det.Port.IniFileManager.ReadIniFile(det))
                            {
                                SetCursor(System.Windows.Forms.Cursors.WaitCursor);
                                SetupProgressBar(Properties.Resources.String63);
                            }
                            else
                            {
                                currentTask.State = GUITaskState.State_CompleteSuccess;
                            }
                        }
                        else
                        {
                            currentTask.State = GUITaskState.State_CompleteSuccess;
                        }
                    }
                    break;
                case GUITaskType.SET_PARAMVALUE_BY_PORT_AND_DETECTORID:
                    {
                        // TaskArg is [detector ID, port, parameter ID, value]. Every slot except
                        // the port goes through Convert.ToInt32, so a value given as "300" and one
                        // given as a boxed 300 produce the same int.
                        object[] objArr = (currentTask.TaskArg as object[]);
                        int id = Convert.ToInt32(objArr[0]);
                        COMPort port2 = (objArr[1] as IxviRen.COMPort);
                        int paramID = Convert.ToInt32(objArr[2]);
                        int value = Convert.ToInt32(objArr[3]);
                        Detector det = port2.detectorList.GetDetectorWithID(id);
                        if (det != null)
                        {
                            // TaskArg is overwritten with the Detector, so from here on the task
                            // no longer carries its original array. det_ProcessDone is attached
                            // before SetRawParamAsync starts, so a completion raised early is not
                            // missed; the task is left Running.
                            currentTask.TaskArg = det;
                            det.ProcessDone += new Detector.ProcessDoneEventHandler(det_ProcessDone);
                            det.SetRawParamAsync(paramID, value);
                        }
                    }
                    break;
                case GUITaskType.CAMERA_QUERY_SETTINGS:
                    {
                        Detector det = (currentTask.TaskArg as Detector);
                        if ((det != null) && (det.Camera != null))
                        {
                            // Camera settings are queried only when the detector's ini file is
                            // fully loaded. A missing or partial ini file shows an error box and
                            // fails the task, while a detector without a camera fails the task
                            // with no message.
                            if ((det.IniFile != null) && (det.IniFile.IniFileStatus == IniFile.Status.IsFull))
                            {
                                // The order matches the parameter write: the ProcessDone handler
                                // is attached before the camera query starts, and the task stays
                                // Running.
                                det.ProcessDone += new Detector.ProcessDoneEventHandler(det_ProcessDone);
                                det.Camera.QueryCameraSettings();
                            }
                            else
                            {
                                System.Windows.Forms.MessageBox.Show(String.Format(Properties.Resources.String369, Environment.NewLine), Properties.Resources.String100, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
                                currentTask.State = GUITaskState.State_CompleteFailed;
                            }
                        }
                        else
                        {
                            currentTask.State = GUITaskState.State_CompleteFailed;
                        }
                    }
                    break;
                case GUITaskType.CAMERA_INITIALIZE:
                    {
                        Detector det = (currentTask.TaskArg as Detector);
                        if ((det != null) && (det.Camera != null))
                        {
                            // Initialization has no ini-file precondition, only a detector with a
                            // camera. It too attaches det_ProcessDone first and leaves the task
                            // Running.
                            det.ProcessDone += new Detector.ProcessDoneEventHandler(det_ProcessDone);
                            det.Camera.Initialize();
                        }
                        else
                        {
                            currentTask.State = GUITaskState.State_CompleteFailed;
                        }
                    }
                    break;
                case GUITaskType.UPLOAD_FIRMWARE:
                    {
                        Detector det = (currentTask.TaskArg as Detector);
                        // newFirmwareFileName must be set and must name an existing file. If
                        // either check fails, the task ends as failed without
                        // InitiateUploadFirmware being called.
                        if ((det != null) && (det.newFirmwareFileName != null))
                        {
                            FileInfo fi = new FileInfo(det.newFirmwareFileName);
                            if (fi.Exists)
                            {
                                // InitiateUploadFirmware receives the file's folder and name
                                // separately and returns a folder. When that folder equals
                                // fi.DirectoryName nothing is saved; otherwise the returned folder
                                // becomes the stored FirmwarePath.
                                String newDirectory = InitiateUploadFirmware(det, fi.DirectoryName, fi.Name);
                                if (newDirectory != fi.DirectoryName)
                                {
                                    // SettingsBase.Synchronized wraps the settings object, so the
                                    // write and the Save go through a thread-safe wrapper. The
                                    // task itself is left Running after InitiateUploadFirmware
                                    // returns.
                                    MideTec.Properties.MideTecSettings dsAppSettingsWrt = ((MideTec.Properties.MideTecSettings)(System.Configuration.SettingsBase.Synchronized(this._dsAppSettings)));
                                    dsAppSettingsWrt.FirmwarePath = newDirectory;
                                    dsAppSettingsWrt.Save();
                                }
                            }
                            else
                            {
                                currentTask.State = GUITaskState.State_CompleteFailed;
                            }
                        }
                        else
                        {
                            currentTask.State = GUITaskState.State_CompleteFailed;
                        }
                    }
                    break;
                case GUITaskType.OPEN_PORT:
                    {
                        IxviRen.COMPort port = null;
                        try
                        {
                            // An as cast yields null rather than throwing, so a TaskArg of the
                            // wrong type reaches the null check below and fails the task there.
                            port = (currentTask.TaskArg as IxviRen.COMPort);
                        }
                        catch
                        {
                            currentTask.State = GUITaskState.State_CompleteFailed;
                        }
                        if (port != null)
                        {
                            // OpenCOMPortCB is called directly, with no Invoke, and the task is
                            // counted as a success as soon as it returns.
                            OpenCOMPortCB(port);
                            currentTask.State = GUITaskState.State_CompleteSuccess;
                        }
                        else
                        {
                            currentTask.State = GUITaskState.State_CompleteFailed;
                        }
                    }
                    break;
                case GUITaskType.CLOSE_PORT:
                    {
                        IxviRen.COMPort port = null;
                        try
                        {
                            port = (currentTask.TaskArg as IxviRen.COMPort);
                        }
                        catch
                        {
                            if (_remotesiteBatchManager != null)
                                _remotesiteBatchManager.AddFeedback(Environment.NewLine + port.ToString() + " not closed, unknown error occured.");
                            currentTask.State = GUITaskState.State_CompleteFailed;
                        }
                        if (port != null)
                        {
                            // RemoveTask(port) runs first, then nine GUI dialog functions are
                            // released on the port's permission manager, and only after that is
                            // the port closed.
                            RemoveTask(port);
                            port.GUIDialogPermissionManager.Release(GUIFunctionManager.Functions.TDA1_Q0_8_COMMUNICATION_MONITOR);
                            port.GUIDialogPermissionManager.Release(GUIFunctionManager.Functions.DPD_Q0_4_COMMUNICATION_MONITOR);
                            port.GUIDialogPermissionManager.Release(GUIFunctionManager.Functions.DET_MEMORY_Q3_0);
                            port.GUIDialogPermissionManager.Release(GUIFunctionManager.Functions.DET_MEMORY_DET_SPECIFIC_Q3_1_Q3_2);
                            port.GUIDialogPermissionManager.Release(GUIFunctionManager.Functions.DET_WATCHDOG);
                            port.GUIDialogPermissionManager.Release(GUIFunctionManager.Functions.SNIFFER);
                            port.GUIDialogPermissionManager.Release(GUIFunctionManager.Functions.PORTLOGGER);
                            port.GUIDialogPermissionManager.Release(GUIFunctionManager.Functions.DETECTOR_GRAPH);
                            port.GUIDialogPermissionManager.Release(GUIFunctionManager.Functions.DETECTOR_VEHICLEPROFILE);

                            port.Close();
                            if (_remotesiteBatchManager != null)
                                _remotesiteBatchManager.AddFeedback(Environment.NewLine + port.ToString() + " closed.");
                            currentTask.State = GUITaskState.State_CompleteSuccess;
                        }
                        else
                        {
                            currentTask.State = GUITaskState.State_CompleteFailed;
                        }
                    }
                    break;
                case GUITaskType.RESTORE_FORMS:
                    {
                        // TaskArg must be a SessionInfo; any other type skips the loop, but the
                        // task still ends as a success.
                        SessionInfo sessionInfo = currentTask.TaskArg as SessionInfo;
                        if (sessionInfo != null)
                        {
                            foreach (FormTypePosNSize formTypePosNSize in sessionInfo.listOfForms)
                            {
                                // The main-view entry positions and sizes this form itself and
                                // needs no port, so the continue skips the port lookup below.
                                if (formTypePosNSize.FormType == FormTypePosNSize.FormTypeEnum.MainView)
                                {
                                    SetFormProperty(this, FormProperty.Location, formTypePosNSize.FormPosition);
                                    SetFormProperty(this, FormProperty.Size, formTypePosNSize.FormSize);
                                    continue;
                                }

                                // PortPath is split on backslashes and its second piece names the
                                // port; for example "Site\COM3" gives "COM3". A path with no
                                // backslash has no second piece and throws. Entries whose port is
                                // unknown or has no tree node are skipped.
                                COMPort port = this._ixviRen.GetPortByName(formTypePosNSize.PortPath.Split('\\')[1]);
                                if (port == null)
                                    continue;

                                TreeNode[] nodes = FindCOMPortInTree(port);
                                if (nodes == null)
                                    continue;

                                // The port's node is selected before any menu click below, so each
                                // click runs with this port's node current in the tree.
                                SelectNode(nodes[0]);

                                switch (formTypePosNSize.FormType)
                                {
                                    case FormTypePosNSize.FormTypeEnum.Graph:
                                        {
                                            // The graph also needs the detector itself selected,
                                            // found by the saved RS485ID cast to a byte. In the
                                            // default unchecked context a value above 255 wraps,
                                            // so 257 becomes 1.
                                            SelectNode(FindDetector(port, (byte)formTypePosNSize.RS485ID));
                                            Form form;

                                            // A NullReferenceException raised while counting,
                                            // clicking or placing skips this graph entry and the
                                            // loop goes on; other exception types are not caught
                                            // here.
                                            try
                                            {
                                                // Open forms are counted before and after the click.
                                                // Only when exactly one form was added, for example
                                                // 3 before and 4 after, is the last entry in
                                                // OpenForms taken as the new form and given the
                                                // saved location and size. Otherwise that entry is
                                                // left unplaced.
                                                int formsOpen = System.Windows.Forms.Application.OpenForms.Count;
                                                PerformClick(toolStripMenuItemDetectorGraphview);
                                                if (System.Windows.Forms.Application.OpenForms.Count == formsOpen + 1)
                                                {
                                                    form = System.Windows.Forms.Application.OpenForms[System.Windows.Forms.Application.OpenForms.Count - 1];

                                                    SetFormProperty(form, FormProperty.Location, formTypePosNSize.FormPosition);
                                                    SetFormProperty(form, FormProperty.Size, formTypePosNSize.FormSize);
                                                }
                                            }
                                            catch (NullReferenceException)
                                            {
                                            }
                                        }
                                        break;
                                    case FormTypePosNSize.FormTypeEnum.Logger:
                                    case FormTypePosNSize.FormTypeEnum.PassiveLogger:
                                        {
                                            // Logger and passive-logger entries both reopen the
                                            // port logger through the same menu item, with the
                                            // same before-and-after form count as the graph.
                                            int formsOpen = System.Windows.Forms.Application.OpenForms.Count;

                                            PerformClick(toolStripMenuItemPortLogger);
                                            if (System.Windows.Forms.Application.OpenForms.Count == formsOpen + 1)
                                            {
                                                Form form = System.Windows.Forms.Application.OpenForms[System.Windows.Forms.Application.OpenForms.Count - 1];

                                                SetFormProperty(form, FormProperty.Location, formTypePosNSize.FormPosition);
                                                SetFormProperty(form, FormProperty.Size, formTypePosNSize.FormSize);
                                            }
                                        }
                                        break;
                                    case FormTypePosNSize.FormTypeEnum.Sniffer:
                                        {
                                            int formsOpen = System.Windows.Forms.Application.OpenForms.Count;

                                            // The sniffer is restored in the same way: click,
                                            // count, then place only the single new form.
                                            PerformClick(toolStripMenuItemSniffer);
                                            if (System.Windows.Forms.Application.OpenForms.Count == formsOpen + 1)
                                            {
                                                Form form = System.Windows.Forms.Application.OpenForms[System.Windows.Forms.Application.OpenForms.Count - 1];

                                                SetFormProperty(form, FormProperty.Location, formTypePosNSize.FormPosition);
                                                SetFormProperty(form, FormProperty.Size, formTypePosNSize.FormSize);
                                            }
                                        }
                                        break;
                                    case FormTypePosNSize.FormTypeEnum.ProfileViewer:
                                        {
                                            // The profile viewer is reopened only at Technician
                                            // level or above; below that level the entry is
                                            // skipped.
                                            if (UserLevelManager.userLevel >= UserLevel.Technician)
                                            {
                                                int formsOpen = System.Windows.Forms.Application.OpenForms.Count;

                                                PerformClick(toolStripMenuItemDetectorVehicleProfile);
                                                if (System.Windows.Forms.Application.OpenForms.Count == formsOpen + 1)
                                                {
                                                    Form form = System.Windows.Forms.Application.OpenForms[System.Windows.Forms.Application.OpenForms.Count - 1];
                                                    SetFormProperty(form, FormProperty.Location, formTypePosNSize.FormPosition);
                                                    SetFormProperty(form, FormProperty.Size, formTypePosNSize.FormSize);

                                                    // When the saved entry had video on, a control named
                                                    // "chkVideo" is ticked. The search covers only the
                                                    // form's first-level controls, not controls nested
                                                    // in panels. Setting Checked raises CheckedChanged
                                                    // if the box was unchecked.
                                                    if (formTypePosNSize.video)
                                                    {
                                                        foreach (Control control in form.Controls)
                                                        {
                                                            if (control.Name == "chkVideo")
                                                            {
                                                                (control as System.Windows.Forms.CheckBox).Checked = true;
                                                            }
                                                        }
                                                    }

                                                }
                                            }
                                        }
                                        break;
                                }
                            }
                        }

                        // The task succeeds even if none of the saved entries could be restored.
                        currentTask.State = GUITaskState.State_CompleteSuccess;
                    }
                    break;
                case GUITaskType.OPEN_REMOTE_SITE:
                    {
                        // goForIt keeps parsing apart from connecting, so a parse failure and a
                        // connect failure each set their own failure follow-up.
                        bool goForIt = false;
                        String host = string.Empty;
                        String username = string.Empty;
                        int port = 0;
                        String dataportname = string.Empty;
                        try
                        {
                            // TaskArg holds [0] host, [1] port as a string, [2] data port name.
                            // Any parse failure queues OPEN_REMOTE_SITE_FAILED_REASON as the fail
                            // follow-up, so the batch still moves on.
                            object[] objArr = (currentTask.TaskArg as object[]);
                            host = (objArr[0] as String);
                            // The port arrives as a string and is parsed, so "8000" gives 8000. A
                            // slot holding a boxed int is not a string, becomes null through the
                            // as cast and makes int.Parse throw.
                            port = int.Parse(objArr[1] as String);
                            dataportname = (objArr[2] as String);

                            goForIt = true;
                        }
                        catch (Exception ex)
                        {
                            // The follow-up carries [host, exception] in the order
                            // OPEN_REMOTE_SITE_FAILED_REASON reads them. host is still empty if
                            // the array itself could not be read.
                            GUITask task = new GUITask(currentTask,
                                cStandardGUIScanInterval, null, null, GUITaskType.OPEN_REMOTE_SITE_FAILED_REASON, new object[] { host, ex });
                            currentTask.NextTaskOnFail = task;
                            currentTask.State = GUITaskState.State_CompleteFailed;
                        }

                        if (goForIt)
                        {
                            try
                            {
                                _remotesiteBatchManager.AddFeedback(Environment.NewLine + "==============" + Environment.NewLine + "Connecting to " + host + "...");
                                // IPAddress.Parse accepts only an address literal, so a host name
                                // throws FormatException and ends in the catch below. The socket
                                // is IPv4 TCP, and Connect blocks this thread until it connects or
                                // throws.
                                IPEndPoint ipEndPoint = new IPEndPoint(IPAddress.Parse(host), port);
                                Socket tcpSocket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                                tcpSocket.Connect(ipEndPoint);

                                if (tcpSocket.Connected)
                                {
                                    // The connected socket is handed to the remote-site list, and
                                    // the three IPPort handlers are attached before
                                    // SendQueryChallange, so a reply cannot arrive before they
                                    // listen. Success here means only that the connection exists
                                    // and the challenge was sent; whatever comes back is handled
                                    // through those events.
                                    IPPort ipPort = _ixviRen.AddRemoteSite(tcpSocket, dataportname);
                                    ipPort.RemotePortNamesReceived += new IPPort.RemotePortNamesReceivedDelegate(
                                        guiTask_portToRemoteSite_COMPortNamesReceived);
                                    ipPort.ConnectionUpdate += new IPPort.ConnectionUpdateDelegate(
                                        guiTask_portToRemoteSite_ConnectionUpdate);
                                    ipPort.LoginResult += new IPPort.LoginResultDelegate(
                                        guiTask_portToRemoteSite_LoginResult);
                                    ipPort.SendQueryChallange();

                                    currentTask.State = GUITaskState.State_CompleteSuccess;
                                }
                                else
                                {
                                    // A Connect that returns without throwing but leaves Connected
                                    // false still counts as a failure. A new Exception with a
                                    // fixed message is built so that the follow-up has something
                                    // to log.
                                    GUITask task = new GUITask(currentTask,
                                        cStandardGUIScanInterval, null, null, GUITaskType.OPEN_REMOTE_SITE_FAILED_REASON,
                                            new object[] { host, new Exception("connect failed - no further information") });
                                    currentTask.NextTaskOnFail = task;
                                    currentTask.State = GUITaskState.State_CompleteFailed;
                                }
                            }
                            catch (Exception ex)
                            {
                                GUITask task = new GUITask(currentTask,
                                        cStandardGUIScanInterval, null, null, GUITaskType.OPEN_REMOTE_SITE_FAILED_REASON, new object[] { host, ex });
                                currentTask.NextTaskOnFail = task;
                                currentTask.State = GUITaskState.State_CompleteFailed;
                            }
                        }
                    }
                    break;
                case GUITaskType.OPEN_REMOTE_SITE_FAILED_REASON:
                    {
                        String host;

                        // TaskArg is [host, exception], as built by OPEN_REMOTE_SITE. The batch
                        // manager records both, then a GOTO_NEXT_REMOTE_SITE task is queued with
                        // null as its first argument and the standard interval, so one failed site
                        // does not halt the batch. This step itself always succeeds.
                        object[] objArr = (currentTask.TaskArg as object[]);
                        host = (objArr[0] as String);
                        Exception e = (objArr[1] as Exception);

                        if (_remotesiteBatchManager != null)
                            _remotesiteBatchManager.AddExceptionInformation(host, e);

                        GUITask BatchConnectTask = new GUITask(null, cStandardGUIScanInterval, null, null, GUITaskType.GOTO_NEXT_REMOTE_SITE, null);
                        AddTaskToTaskQueue(BatchConnectTask);

                        currentTask.State = GUITaskState.State_CompleteSuccess;
                    }
                    break;
                case GUITaskType.DISCONNECT_FROM_REMOTE_SITE:
                    {
                        // host holds a placeholder until the port's address is read, so the error
                        // feedback always has something to print.
                        String host = "<unable to resolve>";
                        try
                        {
                            IPPort ipPort = (currentTask.TaskArg as IPPort);
                            host = ipPort.IPAddress.ToString();
                            if (ipPort != null)
                            {
                                // The connection and login handlers are detached before
                                // Disconnect, and the port is removed from the remote-site list
                                // after it.
                                ipPort.ConnectionUpdate -= new IPPort.ConnectionUpdateDelegate(
                                               guiTask_portToRemoteSite_ConnectionUpdate);
                                ipPort.LoginResult -= new IPPort.LoginResultDelegate(
                                               guiTask_portToRemoteSite_LoginResult);

                                ipPort.Disconnect();
                                _ixviRen.RemoveRemoteSite(ipPort);

                                if(_remotesiteBatchManager!=null)
                                    _remotesiteBatchManager.AddFeedback(Environment.NewLine + "Disconnected from " + host);
                                currentTask.State = GUITaskState.State_CompleteSuccess;
                            }
                            else
                            {
                                if (_remotesiteBatchManager != null)
                                    _remotesiteBatchManager.AddFeedback(Environment.NewLine + "Disconnecting from " + host + ": Error occured");
                                currentTask.State = GUITaskState.State_CompleteFailed;
                            }
                        }
                        catch (Exception e)
                        {
                            if (_remotesiteBatchManager != null)
                                _remotesiteBatchManager.AddFeedback(Environment.NewLine + "Disconnecting from " + host + ": Exception occured: " + e.Message);
                            currentTask.State = GUITaskState.State_CompleteFailed;
                        }
                    }
                    break;
                case GUITaskType.GOTO_NEXT_REMOTE_SITE:
                    {
                        if (_remotesiteBatchManager != null)
                        {
                            // A true result from GoToNextSite means another site is now in Site.
                            // The break leaves the switch at once and skips the end-of-batch steps
                            // below.
                            if (_remotesiteBatchManager.GoToNextSite())
                            {
                                // The next site's connect is delayed by 2500 ms rather than the
                                // standard interval. Site must be an object array in the order
                                // OPEN_REMOTE_SITE reads.
                                GUITask guiTask = new GUITask(null, 2500, null, null, GUITaskType.OPEN_REMOTE_SITE, _remotesiteBatchManager.Site);
                                AddTaskToTaskQueue(guiTask);
                                currentTask.State = GUITaskState.State_CompleteSuccess;
                                break;
                            }

                            // With no site left the batch ends: a closing note is added and the
                            // feedback handler is detached, so later FeedbackAvailable events no
                            // longer reach _remotesiteBatchUploader_FeedbackAvailable.
                            if (_remotesiteBatchManager != null)
                                _remotesiteBatchManager.AddFeedback(Environment.NewLine + "finished - please review log above");

                            _remotesiteBatchManager.FeedbackAvailable -= new RemoteSiteBatchManager.FeedbackAvailableDelegate(
                                _remotesiteBatchUploader_FeedbackAvailable);

                            currentTask.State = GUITaskState.State_CompleteSuccess;
                        }
                        else
                        {
                            // Without a batch manager there is no batch to advance, so the step
                            // fails.
                            currentTask.State = GUITaskState.State_CompleteFailed;
                        }
                    }
                    break;
                case GUITaskType.UPLOAD_FIRMWARE_BATCH:
                    {
                        // TaskArg is [port, detector ID, firmware file]. The ID is unboxed with
                        // (int), so it must be a boxed int; a boxed long or the string "5" throws
                        // InvalidCastException here.
                        object[] objArr = (currentTask.TaskArg as object[]);
                        COMPort port = (objArr[0] as COMPort);
                        int id = (int)objArr[1];
                        String binFile = objArr[2] as String;

                        Detector detector = port.detectorList.GetDetectorWithID(id);

                        if (detector != null)
                        {
                            // Both handlers are attached and the task is stored in detector.Tag
                            // before UploadFirmware starts, and the task is left Running. String11
                            // is printed without its last character, so a text such as "abc:"
                            // shows as "abc".
                            detector.FirmwareUploadDone += new Detector.FirmwareUploadDoneEventHandler(guiTask_det_FirmwareUploadDone);
                            detector.Port.ProgressUpdate += new COMPort.ProgressUpdateDelegate(guiTask_Port_ProgressUpdate);
                            detector.Tag = currentTask;

                            _remotesiteBatchManager.AddFeedback(Properties.Resources.String466);
                            _remotesiteBatchManager.AddFeedback(Environment.NewLine + detector.FWDetectorTypeStr + ": " +
                                Properties.Resources.String11.Remove(Properties.Resources.String11.Length - 1));
                            detector.UploadFirmware(binFile);

                        }
                        else
                        {
                            _remotesiteBatchManager.AddFeedback(Properties.Resources.String466);
                            _remotesiteBatchManager.AddFeedback(Environment.NewLine + "ID " + id +
                                ": that ID not found in the detector list!! ");
                            currentTask.State = GUITaskState.State_CompleteFailed;
                        }
                    }
                    break;
                case GUITaskType.CHECK_SYSAZA1_VOLTAGE_BATCH:
                    {
                        object[] objArr = (currentTask.TaskArg as object[]);
                        COMPort port = (objArr[0] as COMPort);
                        int id = (int)objArr[1];

                        Detector detector = port.detectorList.GetDetectorWithID(id);

                        // The voltage check runs only for a detector of the SYSAZA1_PIR family
                        // whose ini file is fully loaded. Because of the && order, IniFile is read
                        // only after the first two tests pass.
                        if (detector != null && detector.BHFamily == (int)Protocol.BHFamily.SYSAZA1_PIR
                            && detector.IniFile.IniFileStatus == IniFile.Status.IsFull)
                        {
                            // As with the firmware batch, the handlers and detector.Tag are set
                            // before ReadVoltages starts, and the task stays Running.
                            // OnlineStatusChanged is watched as well as ProcessDone.
                            detector.ProcessDone += new Detector.ProcessDoneEventHandler(guiTask_det_ProcessDone);
                            detector.OnlineStatusChanged += new Detector.OnlineStatusChangedEventHandler(guiTask_det_OnlineStatusChanged);
                            detector.Tag = currentTask;

                            _remotesiteBatchManager.AddFeedback(Properties.Resources.String466);
                            _remotesiteBatchManager.AddFeedback(Environment.NewLine + detector.FWDetectorTypeStr + ": " +
                                "Get SYSAZA1 Voltages");
                            detector.VoltageStatus.ReadVoltages();

                        }
                        else
                        {
                            _remotesiteBatchManager.AddFeedback(Properties.Resources.String466);
                            _remotesiteBatchManager.AddFeedback(Environment.NewLine + "But ID " + id +
                                " is not a SYSAZA1-PIR, or has its Parameter Descriptors are not available! ");
                            currentTask.State = GUITaskState.State_CompleteFailed;
                        }
                    }
                    break;
                case GUITaskType.SHOW_DELAY_DIALOG:
                    {
                        // TaskArg is [message, delay], with the delay unboxed by (int). On the
                        // Invoke path it is multiplied by 1000, so 3 becomes 3000. The task
                        // succeeds once the call returns.
                        object[] objArr = (currentTask.TaskArg as object[]);
                        String message = (objArr[0] as String);
                        int delay = (int)objArr[1];

                        if (this.InvokeRequired)
                        {
                            ShowDelayMessageDelegate dgShowDelayMsgCB = new ShowDelayMessageDelegate(ShowDelayMsgCB);
                            this.Invoke(dgShowDelayMsgCB, new object[] { message, delay * 1000 });
                        }
                        else
                        {
                            ShowDelayMsgCB(message, 1000);
                        }
                        currentTask.State = GUITaskState.State_CompleteSuccess;

                    }
                    break;
                case GUITaskType.RELEASE_FUNCTION:
                    {
                        // TaskArg is [port, function]. The function slot is unboxed straight to
                        // the enum, so it must hold that enum or a boxed value of its underlying
                        // type.
                        object[] objArr = currentTask.TaskArg as object[];
                        COMPort port = objArr[0] as COMPort;
                        GUIFunctionManager.Functions function = (GUIFunctionManager.Functions)objArr[1];

                        port.GUIDialogPermissionManager.Release(function);

                        currentTask.State = GUITaskState.State_CompleteSuccess;
                    }
                    break;
                case GUITaskType.TDA1_CONFIGDLG:
                    {
                        // Control.Invoke runs the delegate directly when the caller is already on
                        // the UI thread, so no InvokeRequired test is needed. The call waits for
                        // PerformClickCB to return before success is set.
                        PerformClickDelegate dgPerformClick = new PerformClickDelegate(PerformClickCB);
                        treeView1.Invoke(dgPerformClick, new object[] { toolStripMenuItemTDA1Config });

                        currentTask.State = GUITaskState.State_CompleteSuccess;
                    }
                    break;
                case GUITaskType.CLOUD_GETDATAPORTS:
                    {
                        try
                        {
                            // A null or wrong-typed TaskArg skips the call but still ends as a
                            // success. Only an exception from getDataports fails the task, after
                            // the exception has been logged and shown in a message box.
                            CloudDevice cloudDevice = currentTask.TaskArg as CloudDevice;
                            if (cloudDevice != null)
                            {
                                cloudDevice.getDataports();
                            }

                            currentTask.State = GUITaskState.State_CompleteSuccess;
                        }
                        catch (Exception ex)
                        {
                            LogSystem.AddToLog(new LogEntry(Severity.Error, "MainForm.ProcessTask_CLOUD_GETDATAPORTS", "Exception occured: " + ex.Message));
                            MessageBox.Show(Properties.Resources.String559 + ": " + ex.Message, Properties.Resources.String100, System.Windows.Forms.MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                            currentTask.State = GUITaskState.State_CompleteFailed;
                        }
                    }
                    break;
                case GUITaskType.CLOUD_GETDEVICES:
                    {
                        try
                        {
                            // Success is set only after getDevices returns; an exception is
                            // logged, shown in a message box and fails the task.
                            Portal portal = currentTask.TaskArg as Portal;
                            if (portal != null)
                            {
                                portal.getDevices();

                                currentTask.State = GUITaskState.State_CompleteSuccess;
                            }
                        }
                        catch (Exception ex)
                        {
                            LogSystem.AddToLog(new LogEntry(Severity.Error, "MainForm.ProcessTask_CLOUD_GETDEVICES", "Exception occured: " + ex.Message));
                            MessageBox.Show(Properties.Resources.String569 + ": " + ex.Message, Properties.Resources.String100, System.Windows.Forms.MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                            currentTask.State = GUITaskState.State_CompleteFailed;
                        }
                    }
                    break;
                case GUITaskType.CLOUD_RENAMEPOD1:
                    {
                        // TaskArg is [pod, new name]. The array is read outside the try, so only
                        // an exception from Rename is logged and shown. The break in the catch
                        // leaves the switch exactly as the one after the block would.
                        object[] arguments = currentTask.TaskArg as object[];
                        CloudPOD cloudPOD = arguments[0] as CloudPOD;
                        string name = arguments[1] as string;

                        try
                        {
                            cloudPOD.Rename(name);

                            currentTask.State = GUITaskState.State_CompleteSuccess;
                        }
                        catch (Exception ex)
                        {
                            LogSystem.AddToLog(new LogEntry(Severity.Error, "MainForm.ProcessTask_CLOUD_RENAMEPOD1", "Exception occured: " + ex.Message));
                            MessageBox.Show(Properties.Resources.String570 + ": " + ex.Message, Properties.Resources.String100, System.Windows.Forms.MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                            currentTask.State = GUITaskState.State_CompleteFailed;
                            break;
                        }
                    }
                    break;
                case GUITaskType.CLOUD_READMACLIST:
                    {
                        CloudDevice device = currentTask.TaskArg as CloudDevice;
                        try
                        {
                            device.ReadMacListVariable();

                            currentTask.State = GUITaskState.State_CompleteSuccess;
                        }
                        catch (Exception ex)
                        {
                            LogSystem.AddToLog(new LogEntry(Severity.Error, "MainForm.ProcessTask_CLOUD_READMACLIST", "Exception occured: " + ex.Message));
                            MessageBox.Show(Properties.Resources.String571 + ": " + ex.Message, Properties.Resources.String100, System.Windows.Forms.MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                            currentTask.State = GUITaskState.State_CompleteFailed;
                        }
                    }
                    break;
                case GUITaskType.CLOUD_ADDNEWDEVICETOPORTAL:
                    {
                        // TaskArg is a seven-slot array: portal, serial number, password, friendly
                        // name, hardware version, firmware version and thing code, passed to
                        // AddNewDevice in that order.
                        object[] arguments = currentTask.TaskArg as object[];
                        Portal portal = arguments[0] as Portal;
                        string SN = arguments[1] as string;
                        string password = arguments[2] as string;
                        string friendlyname = arguments[3] as string;
                        string hardwareVersion = arguments[4] as string;
                        string firmwareVersion = arguments[5] as string;
                        string thingCode = arguments[6] as string;

                        try
                        {
                            portal.AddNewDevice(SN, password, friendlyname, hardwareVersion, firmwareVersion, thingCode);

                            currentTask.State = GUITaskState.State_CompleteSuccess;
                            break;
                        }
                        catch (Exception ex)
                        {
                            LogSystem.AddToLog(new LogEntry(Severity.Error, "MainForm.ProcessTask_CLOUD_ADDNEWDEVICETOPORTAL", "Exception occured: " + ex.Message));
                            MessageBox.Show(Properties.Resources.String572 + ": "+ ex.Message, Properties.Resources.String100, System.Windows.Forms.MessageBoxButtons.OK, MessageBoxIcon.Hand);
                            currentTask.State = GUITaskState.State_CompleteFailed;
                        }
                        break;
                    }
                case GUITaskType.CLOUD_GET_GPS_LOCATION_OF_POD:
                    {
                        // TaskArg is [cloud device, pod]. With no device, the case sets no new
                        // state.
                        var tmpObj = currentTask.TaskArg;
                        var arguments = tmpObj as object[];
                        var device = arguments[0] as CloudDevice;
                        var pod = arguments[1] as GUIPod;

                        if (device != null)
                        {
                            GPSData gpsData = new GPSData();

                            try
                            {
                                // A WebException whose message holds "404" means the cloud has no
                                // such sensor. Any WebException fails the task and leaves the
                                // pod's location as it was; other ones are logged.
                                gpsData = device.GetPODLocation(pod.mac);
                            }
                            catch (WebException ex)
                            {
                                currentTask.State = GUITaskState.State_CompleteFailed;
                                // The 404 branch returns from ProcessTask instead of breaking;
                                // because the switch is the method's last statement, both end the
                                // same way. Exceptions other than WebException are not caught
                                // here.
                                if (ex.Message.Contains("404"))
                                {
                                    MessageBox.Show("This POD does not exist in the cloud, update your POD list first","Error",MessageBoxButtons.OK);
                                    return;
                                }
                                LogSystem.AddToLog(new LogEntry(Severity.Error, "MainForm.ProcessTask_CLOUD_GET_GPS_LOCATION_OF_POD", "Exception occured: " + ex.Message));
                                break;
                            }
                            // On success the pod's LatLongRot takes the fetched GPS data and
                            // replaces whatever it held.
                            pod.LatLongRot = gpsData;
                            currentTask.State = GUITaskState.State_CompleteSuccess;
                        }
                        break;
                    }
                case GUITaskType.CLOUD_UPDATEOCCUPANCYSTATUS:
                    {
                        // With no device the case ends at once and sets no state.
                        CloudDevice device = currentTask.TaskArg as CloudDevice;

                        if (device == null)
                        {
                            break;
                        }

                        try
                        {

                            // Status is fetched only for an activated device. Any other activation
                            // status shows an error box and fails the task without calling
                            // GetAndUpdateStatus.
                            if (device.activationStatus == CloudDevice.ActivationStatus.Activated)
                            {
                                device.GetAndUpdateStatus();
                                currentTask.State = GUITaskState.State_CompleteSuccess;
                            }
                            else
                            {
                                MessageBox.Show(Properties.Resources.String558, Properties.Resources.String100, MessageBoxButtons.OK, MessageBoxIcon.Error);
                                currentTask.State = GUITaskState.State_CompleteFailed;
                            }
                        }
                        catch (Exception e)
                        {
                            // Exceptions here are shown in a message box and fail the task, but
                            // unlike the other cloud cases they are not written to the log.
                            MessageBox.Show(Properties.Resources.String573 + ": " + e.Message, Properties.Resources.String100, MessageBoxButtons.OK, MessageBoxIcon.Error);
                            currentTask.State = GUITaskState.State_CompleteFailed;
                        }

                        break;
                    }
                // A queued type with no case here (a follow-up poll, a node selection) ends at
                // once, so its chain and the queue move on.
                default:
                    currentTask.State = GUITaskState.State_CompleteFailed;
                    break;
            }
        }
    }
}
