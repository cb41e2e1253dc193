/*
 * Runs the serial-port side of the main tree window: it sets menu text from localized resources,
 * opens and closes COM ports through _ixviRen, builds and refreshes the tree nodes for local
 * ports, and starts port scans and address-conflict repairs by queueing GUI tasks. Port nodes hang
 * under the root node treeView1.Nodes[0], are keyed by the port's Path and carry the COMPort in
 * Tag, and later lookups rely on that key and tag. Dialogs and scans are guarded by each port's
 * GUIDialogPermissionManager, where checkAndUse claims a function and Release frees it again. Work
 * that touches the tree from another thread is marshalled to the UI thread with Invoke before the
 * tree is changed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Configuration;
using System.Management;
using System.Windows.Forms;
using System.Security.Cryptography;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using IxviRen;
using LorbeTec;


using System.Threading;
using GraphView;
using PD_X_DetSoft;
using MapView;
using ParamGridView;
using LogView;
using VLCInt;
using VideoStream;
using HistoryView;
using HistogramView;
using System.ComponentModel.Design;
using EasyPark;

namespace MideTec
{
    public partial class FormTree : Form, IMessageFromChildForm
    {
        /// <summary>
        /// Sets the help file and all menu captions for the current UI culture; calling it again
        /// after a language switch rewrites every caption. The language and user-level menus are
        /// rebuilt first, and the port items "add detector" and "set to ID 1" are hidden again on
        /// every call.
        /// </summary>
        private void Localize()
        {
            // The culture name is stored in _mainThreadCulture as a side effect of the test; only
            // an exact "de-DE" match changes the help file, and any other culture keeps the
            // HelpNamespace already set.
            if ((_mainThreadCulture = System.Threading.Thread.CurrentThread.CurrentUICulture.Name) == "de-DE")
                HPMainForm.HelpNamespace = "Help\\DetSoftHP_de-DE.chm";

            UpdateLanguageMenu();
            UpdateUserLevelMenu(UserLevelManager.userLevel);

            toolStripMenuItemFile.Text = Properties.Resources.String500;
            toolStripMenuItemEdit.Text = Properties.Resources.String520;
            toolStripMenuItemPort.Text = Properties.Resources.String560;
            toolStripMenuItemDetector.Text = Properties.Resources.String580;
            toolStripMenuItemPortAddDetector.Text = Properties.Resources.String331;
            toolStripMenuItemPortAddDetector.Visible = false;
            toolStripMenuItemIPConnect.Text = Properties.Resources.String342;
            toolStripMenuItemIPDisconnect.Text = Properties.Resources.String343;
            toolStripMenuItemIPGetCOMPorts.Text = Properties.Resources.String344;
            toolStripMenuUnconfiguredDetectorAutoConfig.Text = Properties.Resources.String587;
            toolStripMenuUnconfiguredDetectorOtherOperations.Text = Properties.Resources.String358;
            toolStripMenuItemPortSetToID1.Text = Properties.Resources.String367;
            toolStripMenuItemPortSetToID1.Visible = false;

            // The root node may not exist yet when this runs before ScanForComPorts has built the
            // tree, so its caption is only renamed when present.
            if ((treeView1.Nodes != null) && (treeView1.Nodes.Count > 0))
                treeView1.Nodes[0].Text = Properties.Resources.String1;

            toolStripMenuItemFileOpen.Text = Properties.Resources.String501;
            toolStripMenuItemFileSave.Text = Properties.Resources.String502;
            toolStripMenuItemFileProperties.Text = Properties.Resources.String503;
            toolStripMenuItemFileExit.Text = Properties.Resources.String504;

            toolStripMenuItemEditCut.Text = Properties.Resources.String521;
            toolStripMenuItemEditCopy.Text = Properties.Resources.String522;
            toolStripMenuItemEditPaste.Text = Properties.Resources.String523;
            toolStripMenuItemEditDelete.Text = Properties.Resources.String524;

            toolStripMenuItemView.Text = Properties.Resources.String540;
            toolStripMenuItemViewScanForPorts.Text = Properties.Resources.String541;
            toolStripMenuItemViewAddRemoteSite.Text = Properties.Resources.String542;
            toolStripMenuItemViewAddRemoteSiteCloud.Text = Properties.Resources.String117;
            toolStripMenuItemViewAddRemoteSiteOutstation.Text = Properties.Resources.String608;
            toolStripMenuItemViewSiteSetup.Text = Properties.Resources.String222;
            toolStripMenuItemViewArrange.Text = Properties.Resources.String543;
            toolStripMenuItemViewLanguageChange.Text = Properties.Resources.String155;
            toolStripMenuItemViewUserlevelChange.Text = Properties.Resources.String155;
            toolStripMenuItemViewMapView.Text = Properties.Resources.String605;
            toolStripMenuItemViewLogView.Text = Properties.Resources.String606;
            toolStripMenuItemViewCheckVideo.Text = Properties.Resources.String607;

            toolStripMenuItemPortOpen.Text = Properties.Resources.String561;
            // Shortcut hints are literal key names and are not taken from the resources, so they
            // read the same in every language.
            toolStripMenuItemPortOpen.ShortcutKeyDisplayString = "O";
            toolStripMenuItemPortClose.Text = Properties.Resources.String562;
            toolStripMenuItemPortClose.ShortcutKeyDisplayString = "C";
            toolStripMenuItemPortRange.Text = Properties.Resources.String563;
            toolStripMenuItemPortScan.Text = Properties.Resources.String564;
            toolStripMenuItemPortScan.ShortcutKeyDisplayString = "S";
            toolStripMenuItemPortDelete.Text = Properties.Resources.String565;
            toolStripMenuItemPortDelete.ShortcutKeyDisplayString = "Del";
            toolStripMenuItemPortRAC.Text = Properties.Resources.String184;
            toolStripMenuItemPortSettings.Text = Properties.Resources.String566;
            toolStripMenuItemPortLogger.Text = Properties.Resources.String567;
            toolStripMenuItemPortLogger.ShortcutKeyDisplayString = "L";
            toolStripMenuItemSniffer.Text = Properties.Resources.String568;
            toolStripMenuItemPortAssignCIK.Text = Properties.Resources.String611;
            toolStripMenuItemPortResetSyncTimer.Text = Properties.Resources.String653;
            toolStripMenuItemPortProperties.Text = Properties.Resources.String589;

            toolStripMenuItemDetectorGetPODs.Text = Properties.Resources.String30;
            toolStripMenuItemBaseStationPDBSSettings.Text = Properties.Resources.String21;
            toolStripMenuItemBaseStationPDBSSettings.ShortcutKeyDisplayString = "B";
            toolStripMenuItemDetectorStartLogger.Text = Properties.Resources.String567;
            toolStripMenuItemDetectorSetCIK.Text = Properties.Resources.String301;
            toolStripMenuItemDetectorGraphview.Text = Properties.Resources.String581;
            toolStripMenuItemDetectorGraphview.ShortcutKeyDisplayString = "G";
            toolStripMenuItemDetectorVideo.Text = Properties.Resources.String230;
            toolStripMenuItemDetectorOnline.Text = Properties.Resources.String582;
            toolStripMenuItemDetectorChangeID.Text = Properties.Resources.String583;
            toolStripMenuItemDetectorConfigureWWD.Text = Properties.Resources.String640;
            toolStripMenuItemDetectorChangeType.Text = Properties.Resources.String484;
            toolStripMenuItemDetectorRAC.Text = Properties.Resources.String184;
            toolStripMenuItemDetectorDelete.Text = Properties.Resources.String584;
            toolStripMenuItemDetectorDelete.ShortcutKeyDisplayString = "Del";
            toolStripMenuItemDetectorBackup.Text = Properties.Resources.String345;
            toolStripMenuItemDetectorRestore.Text = Properties.Resources.String346;
            toolStripMenuItemDetectorReloadDefFile.Text = Properties.Resources.String591;
            toolStripMenuItemDetectorPrint.Text = Properties.Resources.String585;
            toolStripMenuItemDetectorAutoconfig.Text = Properties.Resources.String587;
            toolStripMenuItemDetectorUploadFirmware.Text = Properties.Resources.String588;
            toolStripMenuItemDetectorChangeSIM.Text = Properties.Resources.String636;
            toolStripMenuItemDetectorVehicleProfile.Text = Properties.Resources.String286;
            toolStripMenuItemDetectorRWParam.Text = Properties.Resources.String576;
            toolStripMenuItemDetectorCheckSYSAZA1Voltages.Text = Properties.Resources.String577;
            toolStripMenuItemDetectorSortPODs.Text = Properties.Resources.String575;
            toolStripMenuItemDetectorProperties.Text = Properties.Resources.String589;
            toolStripMenuItemDetectorProperties.ShortcutKeyDisplayString = "Shift + Enter";

            toolStripMenuItemDetectorW0.Text = Properties.Resources.String485;
            toolStripMenuItemDetectorW1.Text = Properties.Resources.String486;
            toolStripMenuItemDetectorW2.Text = Properties.Resources.String487;
            toolStripMenuItemDetectorW4.Text = Properties.Resources.String488;
            toolStripMenuItemDetectorW5.Text = Properties.Resources.String23;

            toolStripMenuItemDetectorS1.Text = Properties.Resources.String651;
            toolStripMenuItemDetectorS2.Text = Properties.Resources.String652;

            toolStripMenuItemCloudRefreshPortalList.Text = Properties.Resources.String548;
            toolStripMenuItemCloudAddPortal.Text = Properties.Resources.String549;
            toolStripMenuItemCloudDisconnect.Text = Properties.Resources.String550;
            toolStripMenuItemCloudViewRawJson.Text = Properties.Resources.String593;
            toolStripMenuItemCloudDeleteAccount.Text = Properties.Resources.String599;
            toolstripMenuItemPortalGetDevices.Text = Properties.Resources.String29;
            toolstripMenuItemPortalAddDevice.Text = Properties.Resources.String551;
            toolstripMenuItemPortalRename.Text = Properties.Resources.String552;
            toolstripMenuItemPortalDelete.Text = Properties.Resources.String553;
            toolStripMenuitemPortalViewRawJson.Text = Properties.Resources.String593;
            toolstripMenuItemPortalAddDeviceBS2P.Text = Properties.Resources.String609;
            toolstripMenuItemPortalAddDeviceBS2T.Text = Properties.Resources.String610;
            toolStripMenuItemPortalDeviceGetDataports.Text = Properties.Resources.String30;
            toolStripMenuItemPortalDeviceAddDetector.Text = Properties.Resources.String118;
            toolStripMenuItemPortalDeviceAddDetectorsFromFile.Text = Properties.Resources.String121;
            toolStripMenuItemPortalDeviceSortPODs.Text = Properties.Resources.String575;
            toolStripMenuItemPortalDeviceUpdateStatus.Text = Properties.Resources.String37;
            toolStripMenuItemPortalDeviceAutoupdate.Text = Properties.Resources.String109;
            toolStripMenuItemPortalDeviceAutoUpdateToEasyPark.Text = Properties.Resources.String639;
            toolStripMenuItemPortalDeviceStartLogger.Text = Properties.Resources.String567;
            toolStripMenuItemPortalDeviceViewOnMap.Text = Properties.Resources.String598;
            toolStripMenuItemPortalDeviceRename.Text = Properties.Resources.String554;
            toolStripMenuItemPortalDeviceDelete.Text = Properties.Resources.String555;
            toolStripMenuItemCloudObjectRawJson.Text = Properties.Resources.String593;
            toolStripMenuItemCloudObjectViewJobList.Text = Properties.Resources.String578;
            toolStripMenuItemCloudObjectViewHistory.Text = Properties.Resources.String612;
            toolStripMenuItemCloudObjectExportHistory.Text = Properties.Resources.String613;
            toolStripMenuItemCloudObjectCopyCIKToClipboard.Text = Properties.Resources.String596;
            toolStripMenuItemPortalDeviceLongPollInfo.Text = Properties.Resources.String597;
            toolStripMenuItemPortalDeviceUploadFirmware.Text = Properties.Resources.String588;
            toolStripMenuItemPortalDeviceProperties.Text = Properties.Resources.String589;
            toolStripMenuItemCloudPODViewOnMap.Text = Properties.Resources.String598;
            toolStripMenuItemPortalDevicePOD1Rename.Text = Properties.Resources.String135;
            toolStripMenuItemPortalDevicePOD1Delete.Text = Properties.Resources.String137;
            toolStripMenuItemCloudPODViewRawJson.Text = Properties.Resources.String593;
            toolStripMenuItemCloudPODCopyRIDToClipboard.Text = Properties.Resources.String579;

            toolStripMenuItemHelp.Text = Properties.Resources.String600;
            toolStripMenuItemHelpContents.Text = Properties.Resources.String601;
            toolStripMenuItemHelpCheckForUpdates.Text = Properties.Resources.String473;
            toolStripMenuItemHelpAbout.Text = Properties.Resources.String602;
        }


        /// <summary>
        /// Marshals the open onto the UI thread with a blocking Invoke when called from a worker
        /// thread, because OpenCOMPortCB changes tree icons and may show a message box.
        /// </summary>
        private void OpenCOMPort(COMPort p)
        {
            // open the com port
            // register port status event handlers
            if (this.InvokeRequired)
            {
                OpenCOMPortDelegate d = new OpenCOMPortDelegate(OpenCOMPortCB);
                Invoke(d, new object[] { p });
            }
            else
                OpenCOMPortCB(p);
        }

        /// <summary>
        /// Attaches the status handler and sets the form as Owner before asking _ixviRen to open
        /// the port, so the handler is already in place for any status update raised during the
        /// open. If the open fails, the handler is detached again (a new delegate for the same
        /// target and method compares equal, so -= removes it), the selected node is shown as
        /// unavailable and the port is flagged IsRemoved. The icon change goes to
        /// treeView1.SelectedNode, so it assumes the selected node belongs to p. A null port does
        /// nothing.
        /// </summary>
        private void OpenCOMPortCB(COMPort p)
        {
            if (p != null)
            {
                p.PortStatusUpdate += new COMPort.PortStatusUpdateDelegate(p_PortStatusUpdate);

                p.Owner = this;

                if (!_ixviRen.OpenPort(p))
                {
                    MessageBox.Show(Properties.Resources.String17, Properties.Resources.String100);
                    p.PortStatusUpdate -= new COMPort.PortStatusUpdateDelegate(p_PortStatusUpdate);
                    treeView1.SelectedNode.ImageIndex = (int)TreeViewIcons.PORT_UNAVAILABLE;
                    treeView1.SelectedNode.SelectedImageIndex = (int)TreeViewIcons.PORT_UNAVAILABLE;
                    p.IsRemoved = true;
                }
            }
        }

        /// <summary>
        /// Same open sequence as OpenCOMPortCB but through OpenTDA1Port; with a non-null port it
        /// runs on the calling thread without Invoke, so it expects to be called on the UI thread,
        /// as the menu handler does.
        /// </summary>
        private void OpenTDA1COMPort(COMPort p)
        {
            // open the TDA1 com port
            // register port status event handlers
            if (p != null)
            {
                p.PortStatusUpdate += new COMPort.PortStatusUpdateDelegate(p_PortStatusUpdate); ;

                p.Owner = this;

                if (!_ixviRen.OpenTDA1Port(p))
                {
                    MessageBox.Show(Properties.Resources.String17, Properties.Resources.String100);
                    p.PortStatusUpdate -= new COMPort.PortStatusUpdateDelegate(p_PortStatusUpdate);
                    treeView1.SelectedNode.ImageIndex = (int)TreeViewIcons.PORT_UNAVAILABLE;
                    treeView1.SelectedNode.SelectedImageIndex = (int)TreeViewIcons.PORT_UNAVAILABLE;
                    p.IsRemoved = true;
                }
            }
            else // p == null
            {
                if (this.InvokeRequired)
                {
                    OpenTDA1COMPortDelegate d = new OpenTDA1COMPortDelegate(OpenTDA1COMPort);

                    Invoke(d, new object[] { p });
                }
                else
                {
                    if (!_ixviRen.OpenTDA1Port(p))
                    {
                        MessageBox.Show(Properties.Resources.String17, Properties.Resources.String100);
                        p.PortStatusUpdate -= new COMPort.PortStatusUpdateDelegate(p_PortStatusUpdate);
                        treeView1.SelectedNode.ImageIndex = (int)TreeViewIcons.PORT_UNAVAILABLE;
                        treeView1.SelectedNode.SelectedImageIndex = (int)TreeViewIcons.PORT_UNAVAILABLE;
                        p.IsRemoved = true;
                    }
                }
            }
        }

        /// <summary>
        /// FindOwningPort turns the selected node (a port, or a node below one) into its COMPort. A
        /// menu click already runs on the UI thread, so the callback is called directly.
        /// </summary>
        private void toolStripMenuItemPortOpen_Click(object sender, EventArgs e)
        {
            COMPort p = FindOwningPort(treeView1.SelectedNode);

            if (p != null)
                OpenCOMPortCB(p);
        }

        private void toolStripMenuItemOpenTDA1_Click(object sender, EventArgs e)
        {
            COMPort p = FindOwningPort(treeView1.SelectedNode);

            if (p != null)
                OpenTDA1COMPort(p);
        }

        /// <summary>
        /// Animations for the selected node's child nodes are removed from _aniManager before the
        /// port closes, so none keep running on nodes that belong to a closed port.
        /// </summary>
        private void toolStripMenuItemPortClose_Click(object sender, EventArgs e)
        {
            COMPort p = FindOwningPort(treeView1.SelectedNode);

            if (p != null)
            {
                foreach (TreeNode t in treeView1.SelectedNode.Nodes)
                {
                    _aniManager.Remove(t);
                }
                CheckAndClosePort(p);
            }
        }

        /// <summary>
        /// Does nothing for a port that is not open. Otherwise it drops the port's pending GUI
        /// tasks, frees nine dialog and button permissions so they can be claimed again after a
        /// reopen, stops the pdContainer attached to each base-station-family detector (PDBS RF
        /// bridge, BS2 traffic, BS2 parking), and closes the port last. PortScanRange is not among
        /// the released permissions.
        /// </summary>
        private void CheckAndClosePort(COMPort port)
        {
            if (!port.IsOpen)
                return;
            RemoveTask(port);
            port.GUIDialogPermissionManager.Release(GUIFunctionManager.Functions.FE_W0dialog);
            port.GUIDialogPermissionManager.Release(GUIFunctionManager.Functions.Refresh_button);
            port.GUIDialogPermissionManager.Release(GUIFunctionManager.Functions.C_W1dialog);
            port.GUIDialogPermissionManager.Release(GUIFunctionManager.Functions.C_W2dialog);
            port.GUIDialogPermissionManager.Release(GUIFunctionManager.Functions.A_dialog);
            port.GUIDialogPermissionManager.Release(GUIFunctionManager.Functions.A_dialog2);
            port.GUIDialogPermissionManager.Release(GUIFunctionManager.Functions.RAC_button);
            port.GUIDialogPermissionManager.Release(GUIFunctionManager.Functions.Portrestore);
            port.GUIDialogPermissionManager.Release(GUIFunctionManager.Functions.Portbackup);

            foreach (Detector d in port.detectorList)
            {
                // Only these three families are checked, and only when the detector's Tag really
                // holds a pdContainer.
                if (d.BHFamily == (int)Protocol.BHFamily.PDBS_RFBridge || d.BHFamily == (int)Protocol.BHFamily.BS2_Traffic || d.BHFamily == (int)Protocol.BHFamily.BS2_Parking)
                {
                    if (d.Tag is pdContainer)
                        (d.Tag as pdContainer).Stop();
                }
            }
            port.Close();
        }

        /// <summary>
        /// Lets the user pick a custom ID range to scan on the selected port. If the node is not a
        /// port or below one, the parent node's text is tried as a port name. The PortScanRange
        /// permission is held while the dialog is open, and the dialog starts with the port's
        /// current ScanFrom and ScanTo.
        /// </summary>
        private void toolStripMenuItemPortRange_Click(object sender, EventArgs e)
        {
            COMPort p = FindOwningPort(treeView1.SelectedNode);
            // SettingsBase.Synchronized wraps the application settings in a thread-safe wrapper
            // before they are changed and saved below.
            MideTec.Properties.MideTecSettings settings = (MideTec.Properties.MideTecSettings)SettingsBase.Synchronized(_dsAppSettings);

            if (p == null)
                if (treeView1.SelectedNode.Parent != null)
                    p = _ixviRen.GetPortByName(treeView1.SelectedNode.Parent.Text);

            if (p != null)
            {
                GUIFunctionManager.Functions Rejection;

                if (p.GUIDialogPermissionManager.checkAndUse(GUIFunctionManager.Functions.PortScanRange, out Rejection))
                {
                    PortScanRangeDialog portScanDialog = new PortScanRangeDialog(this.Location);
                    portScanDialog.Location = WindowPosAndSize.GetLocation(this, portScanDialog);
                    portScanDialog.Port = p;
                    portScanDialog.RangeStart = p.ScanFrom;
                    portScanDialog.RangeEnd = p.ScanTo;
                    portScanDialog.Text = Properties.Resources.String3 + portScanDialog.Port.ToString();

                    portScanDialog.Disposed += new EventHandler(portScanDialog_Disposed);

                    // On OK the chosen range is saved to the settings even when the port is
                    // closed; a scan is queued only when the port is open and the Refresh_button
                    // permission can be claimed.
                    if (portScanDialog.ShowDialog() == DialogResult.OK)
                    {
                        if (p.IsOpen)
                        {
                            if (p.GUIDialogPermissionManager.checkAndUse(GUIFunctionManager.Functions.Refresh_button))
                            {
                                // The task carries the port, the start and end IDs and a false
                                // flag as an object array.
                                GUITask t = new GUITask(null, 200, null, null, GUITaskType.SCAN_PORT_CUSTOMRANGE, new object[] { p, portScanDialog.RangeStart, portScanDialog.RangeEnd, false });
                                AddTaskToTaskQueue(t);
                            }
                            else
                                MessageBox.Show(string.Format(Properties.Resources.String361, Environment.NewLine), Properties.Resources.String100);
                        }
                        settings.ScanPortEndID = portScanDialog.RangeEnd;
                        settings.ScanPortStartID = portScanDialog.RangeStart;
                        settings.Save();
                    }

                    // Disposing the dialog right after also fires portScanDialog_Disposed, which
                    // releases PortScanRange once more and unsubscribes itself.
                    p.GUIDialogPermissionManager.Release(GUIFunctionManager.Functions.PortScanRange);

                    portScanDialog.Dispose();
                }
                else
                    DisplayErrorMessage(Rejection, p);
            }
            else
                MessageBox.Show(Properties.Resources.String4, Properties.Resources.String100);
        }

        /// <summary>
        /// Runs when a range dialog is disposed. It frees that dialog's port permission and
        /// detaches the handler, so the dialog keeps no reference back to the form.
        /// </summary>
        private void portScanDialog_Disposed(object sender, EventArgs e)
        {
            PortScanRangeDialog psr = sender as PortScanRangeDialog;
            psr.Port.GUIDialogPermissionManager.Release(GUIFunctionManager.Functions.PortScanRange);

            psr.Disposed -= new EventHandler(portScanDialog_Disposed);
        }

        private void toolStripMenuItemPortScan_Click(object sender, EventArgs e)
        {
            COMPort p = FindOwningPort(treeView1.SelectedNode);
            // FindOwningPort can return null; then there is no port to scan.
            if (p == null)
                return;
            // Refresh_button is claimed before a full scan is queued; if it is already in use, a
            // resource message is shown, formatted with a line break.
            if (p.GUIDialogPermissionManager.checkAndUse(GUIFunctionManager.Functions.Refresh_button))

            {
                GUITask t = new GUITask(null, 0, null, null, GUITaskType.SCAN_PORT, p);
                AddTaskToTaskQueue(t);
            }
            else
                MessageBox.Show(string.Format(Properties.Resources.String361, Environment.NewLine), Properties.Resources.String100);
        }

        /// <summary>
        /// Removes the selected port from the tree and from _ixviRen. The node text is looked up
        /// first as a port name, then the parent's text, so a detector node under a port also
        /// deletes that port. COMPortPreRemove subscribers are told before the port is closed and
        /// removed.
        /// </summary>
        private void toolStripMenuItemPortDelete_Click(object sender, EventArgs e)
        {
            TreeNode node = treeView1.SelectedNode;

            COMPort p = _ixviRen.GetPortByName(node.Text);

            if (p == null)
                if (node.Parent != null)
                {
                    node = node.Parent;
                    p = _ixviRen.GetPortByName(node.Text);
                }

            if (p != null)
            {
                if (COMPortPreRemove != null)
                    COMPortPreRemove(this, p);

                if (p.IsOpen)
                    p.Close();

                _ixviRen.RemovePort(p);
                node.Remove();
            }
        }

        /// <summary>
        /// Builds the tree from scratch: a root computer node, then one closed-port node per known
        /// port, with the port's Path as key, its name as text and the COMPort in Tag. With no
        /// ports, a single placeholder node keyed "dummyNode" is added instead; the port-scan
        /// handler later removes it by that key. The Port and Detector menus share the context
        /// menus' dropdowns, and finally port captions are replaced by their full device names.
        /// </summary>
        private void ScanForComPorts()
        {
            // Scan for COM ports
            TreeNode RootNode = treeView1.Nodes.Add(Properties.Resources.String1);
            RootNode.ImageIndex = (int)TreeViewIcons.COMPUTER;
            RootNode.SelectedImageIndex = (int)TreeViewIcons.COMPUTER;

            if (_ixviRen.NumberOfPorts > 0)
            {
                foreach (string name in _ixviRen.GetPortNames())
                {
                    TreeNode tempNode = RootNode.Nodes.Add(_ixviRen.GetPortByName(name).Path, name);
                    tempNode.ImageIndex = (int)TreeViewIcons.PORT_CLOSED;
                    tempNode.SelectedImageIndex = (int)TreeViewIcons.PORT_CLOSED;
                    // Menu states are updated only when ports exist, and the placeholder branch
                    // leaves them as they are.
                    tempNode.Tag = _ixviRen.GetPortByName(name);
                }
                UpdateMenuAvailability();
            }
            else
            {
                TreeNode tempNode = RootNode.Nodes.Add("dummyNode", Properties.Resources.String211);
                tempNode.ImageIndex = (int)TreeViewIcons.EMPTY;
                tempNode.SelectedImageIndex = (int)TreeViewIcons.EMPTY;
            }
            RootNode.Expand();

            toolStripMenuItemPort.DropDown = contextMenuPort;
            toolStripMenuItemDetector.DropDown = contextMenuDetector;

            GetElaborateComportNames();

        }
        
        /// <summary>
        /// Replaces bare port captions with the full Plug and Play device names read over WMI from
        /// Win32_PnPEntity. Every device name containing "(COM" is collected; then each port node
        /// whose caption appears in parentheses in one of those names takes that full name. For
        /// example, a node "COM3" and a device "USB Serial Port (COM3)" give the caption "USB
        /// Serial Port (COM3)", while "(COM1)" does not match "(COM10)" because of the closing
        /// parenthesis. A node already renamed no longer matches, so repeated calls leave it
        /// unchanged.
        /// </summary>
        private void GetElaborateComportNames()
        {
            // The checkpoint string records the last stage reached, so the error box names where a
            // failure happened.
            string checkpoint = "00_start";

            try
            {
                ManagementClass mc = new ManagementClass("Win32_PnPEntity");

                ManagementObjectCollection moc = mc.GetInstances();
                List<string> elaboratePortNames = new List<string>();

                checkpoint = "01_start";

                foreach (ManagementObject mo in moc)
                {
                    // A device whose Name cannot be read (for example a null value, where ToString
                    // throws) is skipped so the rest of the list is still read.
                    try
                    {
                        string portName = mo.GetPropertyValue("Name").ToString();
                        if (portName.Contains("(COM"))
                        {
                            elaboratePortNames.Add(portName);
                        }
                    }
                    catch (Exception)
                    {
                    }
                }

                checkpoint = "02_start";

                String[] _allPorts = _ixviRen.GetPortNames();

                if (elaboratePortNames.Count > 0 && _allPorts.Length > 0)
                {
                    checkpoint = "03_start";
                    foreach (string portName in _allPorts)
                    {
                        checkpoint = "04_start";
                        // Only the first matching node is renamed, and the first matching device
                        // name wins because of the break.
                        TreeNode[] nodes = FindCOMPortInTree(_ixviRen.GetPortByName(portName));
                        if (nodes != null && nodes.Length > 0)
                        {
                            foreach (string ports in elaboratePortNames)
                            {
                                checkpoint = "05_start";
                                if (ports.Contains("(" + nodes[0].Text + ")"))
                                {
                                    checkpoint = "06_start";
                                    nodes[0].Text = ports;
                                    break;
                                }
                            }
                        }
                    }
                }

            }
            catch(Exception ex)
            {
                MessageBox.Show(ex.ToString() + ": at" + checkpoint);
            }
        }

        /// <summary>
        /// Marshals the close handling onto the UI thread with a blocking Invoke when called from
        /// another thread.
        /// </summary>
        private void ClosePortGUI(COMPort p)
        {
            if (this.InvokeRequired)
            {
                ClosePortDelegate d = new ClosePortDelegate(ClosePortGUICB);
                Invoke(d, new object[] { p });
            }
            else
                ClosePortGUICB(p);
        }

        /// <summary>
        /// Brings the GUI back to the closed state of a port. If the port is busy, a cancel task is
        /// queued and the thread waits 500 ms (blocking the UI for that time) before the GUI is
        /// detached from the port's events and its stored state is cleared. A
        /// NullReferenceException there is logged rather than stopping the rest, so the status
        /// handler is still removed and the node still changes.
        /// </summary>
        private void ClosePortGUICB(COMPort p)
        {
            if (p != null)
            {
                TreeNode[] tDrops;

                try
                {
                    if (p.CurrentTask != TaskType.TASK_NONE)
                    {
                        p.QueueTask(TaskType.TASK_CANCEL, null);
                        Thread.Sleep(500);
                    }

                    DetachGUIFromPortEvents(p);
                    _PORTState.ClearState(p);
                }
                catch (NullReferenceException ex)
                {
                    _eventLog.Add(this, "ClosePortEvent Handler " + ex.Message);
                }

                p.PortStatusUpdate -= new COMPort.PortStatusUpdateDelegate(p_PortStatusUpdate );

                // set icon to the port to the port node

                tDrops = treeView1.Nodes.Find(p.Path, true);

                if (tDrops.Length > 0)
                {
                    tDrops[0].ImageIndex = (int)TreeViewIcons.PORT_CLOSED;
                    tDrops[0].SelectedImageIndex = (int)TreeViewIcons.PORT_CLOSED;
                    tDrops[0].Nodes.Clear();
                    tDrops[0].Collapse();
                }

                UpdateMenuAvailability();
            }
        }

        /// <summary>
        /// Brings the tree in line with a fresh port list. Each new port name reuses a node keyed
        /// "Local\\" plus the name when one exists, else a new node keyed by the port's Path is
        /// added; either way it gets the closed icon and its COMPort, and an open port is closed.
        /// Ports that have disappeared are kept as unavailable nodes with their children cleared.
        /// The method assumes the root from ScanForComPorts exists at Nodes[0].
        /// </summary>
        private void toolStripMenuItemViewScanForNewPorts_Click(object sender, EventArgs e)
        {
            string[] newPorts = _ixviRen.RefreshPortList();

            TreeNode root = treeView1.Nodes[0];
            TreeNode tDrop = null;
            TreeNode[] tNodes = null;

            if (newPorts.Length > 0)
            {
                // Add new nodes
                foreach (string s in newPorts)
                {
                    tNodes = root.Nodes.Find("Local\\" + s, true);

                    if (tNodes.Length > 0)
                        tDrop = tNodes[0];
                    else
                        tDrop = root.Nodes.Add(_ixviRen.GetPortByName(s).Path, s);

                    tDrop.ImageIndex = (int)TreeViewIcons.PORT_CLOSED;
                    tDrop.SelectedImageIndex = (int)TreeViewIcons.PORT_CLOSED;
                    tDrop.Tag = _ixviRen.GetPortByName(s);

                    COMPort p = tDrop.Tag as COMPort;

                    if (p != null)
                        if (p.IsOpen)
                            p.Close();
                }
            }

            string[] deletedPorts = _ixviRen.DeletedPorts();

            if (deletedPorts.Length > 0)
            {
                //Mark deleted ports
                foreach (string s in deletedPorts)
                {
                    tNodes = root.Nodes.Find("Local\\" + s, true);

                    if (tNodes.Length > 0)
                    {
                        tNodes[0].ImageIndex = (int)TreeViewIcons.PORT_UNAVAILABLE;
                        tNodes[0].SelectedImageIndex = (int)TreeViewIcons.PORT_UNAVAILABLE;
                        tNodes[0].Nodes.Clear();
                        tNodes[0].Collapse();
                    }
                }
            }

            // With more than one child under the root, the placeholder is no longer needed; for
            // example a placeholder plus one new port gives a count of 2, so the placeholder is
            // removed.
            if (root.Nodes.Count > 1)
            {
                //Delete dummyNode
                foreach (TreeNode t in root.Nodes.Find("dummyNode", true))
                {
                    t.Remove();
                }
            }

            GetElaborateComportNames();
            UpdateMenuAvailability();
        }

        /// <summary>
        /// Resolves an ID conflict on a port. A node whose key contains "COM" is taken as the port
        /// itself; any other node is treated as a detector, and its port comes from FindOwningPort.
        /// The dialog's permission is released as soon as the dialog closes, before any task is
        /// queued.
        /// </summary>
        private void toolStripMenuItemPortRAC_Click(object sender, EventArgs e)
        {
            COMPort p= null;
            Detector selectedDetector = null;
            int portCode=0,detID=0,detRange=0;

            if (treeView1.SelectedNode.Name.Contains("COM"))
                p = treeView1.SelectedNode.Tag as COMPort;
            else
            {
                p = FindOwningPort(treeView1.SelectedNode);
                selectedDetector = treeView1.SelectedNode.Tag as Detector;
            }

            if (p != null)
            {
                GUIFunctionManager.Functions Rejection;
                if (p.GUIDialogPermissionManager.checkAndUse(GUIFunctionManager.Functions.RAC_button, out Rejection))
                {
                    RAC rac = new RAC(selectedDetector);
                    rac.Location = WindowPosAndSize.GetLocation(this, rac);

                    DialogResult r = rac.ShowDialog();

                    p.GUIDialogPermissionManager.Release(GUIFunctionManager.Functions.RAC_button);

                    if (r == DialogResult.OK)
                    {
                        detID = rac.conflictAddress;
                        portCode = rac.targetAddress;
                        // The dialog's range becomes a power-of-two exponent; for example range 8
                        // gives log2 = 3, so detRange = 3. Convert.ToInt32 rounds to the nearest
                        // integer, so range 6 (log2 about 2.585) also gives 3.
                        detRange = Convert.ToInt32(Math.Log(rac.range, 2)); //convert range into number of range byte

                        // The conflicting detector already known on the port is reused; otherwise
                        // a new Detector with that ID is created for the conflict task.
                        if (p.detectorList.GetDetectorWithID(detID) == null)
                            selectedDetector = new Detector(detID, p);
                        else
                            selectedDetector = p.detectorList.GetDetectorWithID(detID);

                        // Its tree node is removed now; the node is passed on to the NOT_ASSIGNED
                        // task below.
                        TreeNode tDrop = FindDetector(selectedDetector.Port, (byte)detID);
                        if (tDrop != null)
                            tDrop.Remove();

                        // The conflict task gets the target address and the range exponent as two
                        // bytes, so both values must fit in a byte.
                        byte[] portCodeAndRange = { (byte)portCode, (byte)detRange };
                        p.QueueTask(TaskType.TASK_RESOLVEADDRESSCONFLICT, selectedDetector, portCodeAndRange);

                        // After the move, the new addresses are rescanned from portCode to
                        // portCode + 2^detRange; with portCode 16 and detRange 3 that is 16 to 24.
                        // Convert.ToByte throws for 256 or more, so the exponent must stay at 7 or
                        // below here.
                        GUITask t = new GUITask(null, 200, null, null, GUITaskType.SCAN_PORT_CUSTOMRANGE, new object[] { p, portCode, portCode + Convert.ToByte(Math.Pow(2, detRange)), false });
                        AddTaskToTaskQueue(t);

                        if (tDrop != null)
                        {
                            t = new GUITask(null, 200, null, null, GUITaskType.NOT_ASSIGNED, tDrop);
                            AddTaskToTaskQueue(t);
                        }
                    }

                    rac.Dispose();
                }
                else
                    DisplayErrorMessage(Rejection, p);
            }
        }

        /// <summary>
        /// Runs the detector's key assignment only when the selected node holds a Detector; any
        /// other selection does nothing.
        /// </summary>
        private void toolStripMenuItemPortAssignCIK_Click(object sender, EventArgs e)
        {
            // The detector menu's own item stays hidden: a selected base station gets its key here.
            if (treeView1.SelectedNode.Tag is Detector)
                toolStripMenuItemDetectorSetCIK_Click(sender, e);
        }

    }
}
