/*
 * Manages the form's device tree and the status-strip progress display, and keeps every control
 * change on the UI thread. Most operations come in pairs: a public-facing method checks
 * InvokeRequired and, when called from a worker thread, marshals a matching "CB" method through
 * Invoke; otherwise it calls that method directly. Nodes are located by their Name key, which is a
 * port path, an IPPort string or a detector ID. Each node's Tag holds its device object.
 * UpdateDetectorImageCB and UpdateMenuAvailabilityCB read that Tag to pick icons and to decide
 * which menus and menu items are shown or enabled.
 */
using System;
using System.Windows.Forms;
using IxviRen;

namespace MideTec
{

    public partial class FormTree : System.Windows.Forms.Form, IMessageFromChildForm
    {
        /// <summary>
        /// Cancels the scan whose Scanner was stored in the cancel button's Tag. The Tag is cleared
        /// afterwards, so a second click finds null and does nothing. Any exception from the cancel
        /// is swallowed, so a click never raises an error.
        /// </summary>
        public void toolStripCancelButton_Click(object sender, System.EventArgs e)
        {
            try
            {
                // find the active scanner
                Scanner scanner = toolStripCancelButton.Tag as Scanner;
                if (scanner != null)
                {
                    scanner.Cancel();
                    // Cleared only after Cancel returns; if Cancel throws, the Tag keeps the
                    // scanner and a later click retries it.
                    toolStripCancelButton.Tag = null;
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Looks up a remote IP port by the string form of the IPPort, searching the whole tree.
        /// Unlike FindNodeInTreeByKey, it returns every match, or an empty array, without checking
        /// for exactly one.
        /// </summary>
        System.Windows.Forms.TreeNode[] FindRemotePort(IPPort port)
        {
     		if(this.InvokeRequired)
            {
         		FindOwnerDelegate del = new FindOwnerDelegate(FindNodeCB);
                // Invoke blocks until FindNodeCB has run on the UI thread and hands back its
                // result as object, so it is cast back to a node array.
                return this.Invoke(del, new object[] {port.ToString(), true}) as System.Windows.Forms.TreeNode[];
            }
         	return FindNodeCB(port.ToString(),true);
        }
        
        /// <summary>
        /// COM port nodes are keyed by the port's full Path, so the lookup goes through
        /// FindNodeInTreeByKey and gets its exactly-one rule.
        /// </summary>
        System.Windows.Forms.TreeNode[] FindCOMPortInTree(COMPort port)
        {
            return FindNodeInTreeByKey(port.Path);
        }
        
        /// <summary>
        /// Runs on the UI thread only; called directly or through SelectNode's Invoke.
        /// </summary>
        private void SelectNodeCB(TreeNode tn){
 			treeView1.SelectedNode = tn;
        }
        
        /// <summary>
        /// Selecting a node can be requested from any thread; the check is made on treeView1, and
        /// the marshalled call waits for the selection to finish.
        /// </summary>
        private void SelectNode(TreeNode tn){
        	if(treeView1.InvokeRequired)
            {
         		SelectNodeDelegate del = new SelectNodeDelegate(SelectNodeCB);
                treeView1.Invoke(del, new object[] {tn});
            }
         	else
                SelectNodeCB(tn);
        }
        
        /// <summary>
        /// Fires a menu item's click handler on the UI thread, whatever thread asks for it, so the
        /// handler's control access is thread-correct.
        /// </summary>
        private void PerformClick(System.Windows.Forms.ToolStripMenuItem tsmi){
        	if(treeView1.InvokeRequired)
            {
         		PerformClickDelegate del = new PerformClickDelegate(PerformClickCB);
                treeView1.Invoke(del, new object[] {tsmi});
            }
         	else
                PerformClickCB(tsmi);
        }
        private void PerformClickCB(System.Windows.Forms.ToolStripMenuItem tsmi){
        	tsmi.PerformClick();
        }
        
        /// <summary>
        /// Returns a one-element array holding the node whose Name equals path, searched
        /// recursively. If no node matches, or several nodes share the key, it returns null.
        /// Callers such as AddDetectorToCOMPortNode can therefore index [0] after a null check.
        /// </summary>
        System.Windows.Forms.TreeNode[] FindNodeInTreeByKey(string path)
        {
            // Who owns the port
            System.Windows.Forms.TreeNode[] owner = null;
            // use the full path as the key so there is no confusion with different
            // ports that have the same node name
            if(this.InvokeRequired)
            {
         		FindOwnerDelegate del = new FindOwnerDelegate(FindNodeCB);
                owner = this.Invoke(del, new object[] {path, true}) as System.Windows.Forms.TreeNode[];
            }
            else
         		owner = FindNodeCB(path,true);

            // we should find only one... if we find more than one, then something is
            // badly wrong!
            if (owner == null || owner.Length != 1) return null;

            // Here owner.Length is exactly 1.
            return owner;
        }

        
        /// <summary>
        /// TreeNodeCollection.Find matches on each node's Name (the key given to Nodes.Add), not on
        /// its display Text. With searchchildren true it searches all levels; with false it
        /// searches only the root nodes. It returns an empty array, never null, when nothing
        /// matches.
        /// </summary>
        System.Windows.Forms.TreeNode[] FindNodeCB(string name, bool searchchildren)
        {
            return treeView1.Nodes.Find(name, searchchildren);
        }


        /// <summary>
        /// Adds a detector under the first node of owner and then expands that node. On a worker
        /// thread these are two separate blocking Invokes, run in that order. The returned node is
        /// null when the detector was already listed; the port node is still expanded in that case.
        /// owner must be non-null and non-empty, because both steps read owner[0].
        /// </summary>
        System.Windows.Forms.TreeNode AddDetectorToCOMPortNode(System.Windows.Forms.TreeNode[] owner,
        Detector det, string name)
        {
            System.Windows.Forms.TreeNode r;
            // add the detector to the owner
            if (this.InvokeRequired)
            {
         		AddDetectorToCOMPortDelegate del =
                                  new AddDetectorToCOMPortDelegate(InsertDetectorCB);
         		ExpandNodeDelegate del2 = new ExpandNodeDelegate(ExpandNodeCB);
                r = (System.Windows.Forms.TreeNode)this.Invoke(del, new object[]{owner, det, name});
                this.Invoke(del2, new object[]{owner});
            }
            else
            {
                r = InsertDetectorCB(owner,det, name);
                ExpandNodeCB(owner);
            }
         	return r;
        }

        /// <summary>
        /// Adds a child under COMPortNode[0], keyed by the detector's ID as a string and showing
        /// name as its text. The duplicate check searches only the direct children (searchchildren
        /// false), so an ID already present under this port makes the method return null without
        /// changes. The same ID under another port is not detected.
        /// </summary>
        System.Windows.Forms.TreeNode InsertDetectorCB(System.Windows.Forms.TreeNode[] COMPortNode,
                                           Detector det, string name)
        {
            // let's be very sure the detector is not already listed in the tree (more
            // likely if we match the unknown detector)
            if (COMPortNode[0].Nodes.Find(det.IDOfDetector.ToString(), false).Length == 0)
            {
               // The ID key set here is what later Find calls match on. The name argument is only
               // the visible label.
               System.Windows.Forms.TreeNode tn = COMPortNode[0].Nodes.Add(det.IDOfDetector.ToString(), name);
               // The Tag is what UpdateDetectorImageCB and UpdateMenuAvailabilityCB cast back to
               // Detector, so it must be set before the image update below.
               tn.Tag = det;
               // update the tree image
               UpdateDetectorImage(tn);

                // Nodes of the three base-station families also get registered with the animation
                // manager, with an interval of 500 and the listed image indexes as frames. Other
                // families keep the static image set above.
                if (det.BHFamily == (int)Protocol.BHFamily.PDBS_RFBridge || det.BHFamily == (int)Protocol.BHFamily.BS2_Traffic || det.BHFamily == (int)Protocol.BHFamily.BS2_Parking)
                {
                    _aniManager.Add(tn, treeView1, 500, new int[] { 16, 17, 15, 18 });
                }
               return tn;
            }
            return null;
        }

        /// <summary>
        /// Null nodes are ignored. Non-null nodes are always sent through this.Invoke, even when
        /// the caller is already on the UI thread.
        /// </summary>
        void UpdateDetectorImage(System.Windows.Forms.TreeNode tn){
        	if(tn != null){
        		UpdateImageDelegate del = new UpdateImageDelegate(UpdateDetectorImageCB);
        		this.Invoke(del, new object[]{tn});
        	}
        }
        /// <summary>
        /// Picks a node's icon from its Detector Tag in three stages. First comes OnlineStatus.
        /// Within that, the base-station families are checked before the firmware type string, so a
        /// base station whose type string contains "SYSAZA1" still gets the base image. The
        /// isUnknown check at the end overrides whatever was chosen. The Tag must be a Detector; a
        /// status matching none of the three branches leaves the node's current image unless
        /// isUnknown is set.
        /// </summary>
        private void UpdateDetectorImageCB(System.Windows.Forms.TreeNode tn){
            Detector D = tn.Tag as Detector;

            // set up the tree images here
            if (D.OnlineStatus == DetectorOnlineStatus.Offline)
            {
                // Only bit 0 of Commissioned is tested. For example, a value of 3 gives 3 & 1 = 1
                // and takes this branch, while 2 gives 0 and takes the else branch.
                if ((D.Commissioned & 1) == 1)
                {
                    if (D.BHFamily == (int)Protocol.BHFamily.PDBS_RFBridge || D.BHFamily == (int)Protocol.BHFamily.BS2_Traffic || D.BHFamily == (int)Protocol.BHFamily.BS2_Parking)
                    {
                        tn.ImageIndex = (int)TreeViewIcons.PARKING_BS;
                        tn.SelectedImageIndex = (int)TreeViewIcons.PARKING_BS;
                    }
                    else if (D.FWDetectorTypeStr.Contains("SYSAZA1"))
                    {
                        tn.ImageIndex = (int)TreeViewIcons.DETECTOR_SYSAZA1_COMMISSIONED;
                        tn.SelectedImageIndex = (int)TreeViewIcons.DETECTOR_SYSAZA1_COMMISSIONED;
                    }
                    else if (D.BHFamily == (int)Protocol.BHFamily.POD)
                    {
                        // The POD family has its own image only for the Offline status. Under
                        // Online or ForcedOffline, a POD falls through to the default detector
                        // image of that branch.
                        tn.ImageIndex = (int)TreeViewIcons.PARKING_SD;
                        tn.SelectedImageIndex = (int)TreeViewIcons.PARKING_SD;
                    }
                    else
                    {
                        tn.ImageIndex = (int)TreeViewIcons.DETECTOR_SYSAZA3_COMMISSIONED;
                        tn.SelectedImageIndex = (int)TreeViewIcons.DETECTOR_SYSAZA3_COMMISSIONED;
                    }
                }
                else
                {
                    // The commissioned and uncommissioned branches differ only in their SYSAZA1 image
                    // (6 or 3) and their default image (11 or 8).
                    if (D.BHFamily == (int)Protocol.BHFamily.PDBS_RFBridge || D.BHFamily == (int)Protocol.BHFamily.BS2_Traffic || D.BHFamily == (int)Protocol.BHFamily.BS2_Parking)
                    {
                        tn.ImageIndex = (int)TreeViewIcons.PARKING_BS;
                        tn.SelectedImageIndex = (int)TreeViewIcons.PARKING_BS;
                    }
                    else if (D.FWDetectorTypeStr.Contains("SYSAZA1"))
                    {
                        tn.ImageIndex = (int)TreeViewIcons.DETECTOR_SYSAZA1;
                        tn.SelectedImageIndex = (int)TreeViewIcons.DETECTOR_SYSAZA1;
                    }
                    else if (D.BHFamily == (int)Protocol.BHFamily.POD)
                    {
                        tn.ImageIndex = (int)TreeViewIcons.PARKING_SD;
                        tn.SelectedImageIndex = (int)TreeViewIcons.PARKING_SD;
                    }
                    else
                    {
                        tn.ImageIndex = (int)TreeViewIcons.DETECTOR_SYSAZA3;
                        tn.SelectedImageIndex = (int)TreeViewIcons.DETECTOR_SYSAZA3;
                    }
                }
            }
            else if (D.OnlineStatus == DetectorOnlineStatus.Online)
            {
                // Same three-way choice as the Offline branch, but without a POD case and without
                // a commissioned split.
                if(D.BHFamily == (int)Protocol.BHFamily.PDBS_RFBridge || D.BHFamily == (int)Protocol.BHFamily.BS2_Traffic || D.BHFamily == (int)Protocol.BHFamily.BS2_Parking){
                    tn.ImageIndex = (int)TreeViewIcons.PARKING_BS_OFFLINE;
                    tn.SelectedImageIndex = (int)TreeViewIcons.PARKING_BS_OFFLINE;
                }
                else if (D.FWDetectorTypeStr.Contains("SYSAZA1"))
                {
                    tn.ImageIndex = (int)TreeViewIcons.DETECTOR_SYSAZA1_OFFLINE;
                    tn.SelectedImageIndex = (int)TreeViewIcons.DETECTOR_SYSAZA1_OFFLINE;
                }
                else
                {
                    tn.ImageIndex = (int)TreeViewIcons.DETECTOR_SYSAZA3_OFFLINE;
                    tn.SelectedImageIndex = (int)TreeViewIcons.DETECTOR_SYSAZA3_OFFLINE;
                }
            }
            else if (D.OnlineStatus == DetectorOnlineStatus.ForcedOffline)
            {
                if (D.BHFamily == (int)Protocol.BHFamily.PDBS_RFBridge || D.BHFamily == (int)Protocol.BHFamily.BS2_Traffic || D.BHFamily == (int)Protocol.BHFamily.BS2_Parking)
                {
                    tn.ImageIndex = (int)TreeViewIcons.PARKING_BS_OFFLINE;
                    tn.SelectedImageIndex = (int)TreeViewIcons.PARKING_BS_OFFLINE;
                }
                else if (D.FWDetectorTypeStr.Contains("SYSAZA1"))
                {
                    tn.ImageIndex = (int)TreeViewIcons.DETECTOR_SYSAZA1_FORCEDOFFLINE;
                    tn.SelectedImageIndex = (int)TreeViewIcons.DETECTOR_SYSAZA1_FORCEDOFFLINE;
                }
                else
                {
                    tn.ImageIndex = (int)TreeViewIcons.DETECTOR_SYSAZA3_FORCEDOFFLINE;
                    tn.SelectedImageIndex = (int)TreeViewIcons.DETECTOR_SYSAZA3_FORCEDOFFLINE;
                }
            }
        	// Runs after the status branches and whatever the status was, so an address-conflict
        	// detector always shows this icon, including one whose status matched none of the
        	// branches.
        	if(D.isUnknown)
        	{
                tn.ImageIndex = (int)TreeViewIcons.ADDRESS_CONFLICT;
                tn.SelectedImageIndex = (int)TreeViewIcons.ADDRESS_CONFLICT;
        	}
        }

        /// <summary>
        /// Sets a port node's image from any thread; the check is on treeView1 and the Invoke waits
        /// for completion.
        /// </summary>
        private void UpdatePortImage(System.Windows.Forms.TreeNode tn, int ImageIndex)
        {
            if (treeView1.InvokeRequired)
            {
                UpdatePortImageDelegate del = new UpdatePortImageDelegate(UpdatePortImageCB);
                treeView1.Invoke(del, new object[] { tn, ImageIndex });
            }
            else
                UpdatePortImageCB(tn,ImageIndex);
        }

        /// <summary>
        /// Both the normal and the selected image get the same index, so the icon does not change
        /// when the node is selected. A null node is ignored.
        /// </summary>
        private void UpdatePortImageCB(System.Windows.Forms.TreeNode tn, int ImageIndex)
        {
            // update the COM Port tree image to the reset image
            if (tn != null)
            {
                tn.ImageIndex = ImageIndex;
                tn.SelectedImageIndex = ImageIndex;
            }
        }
        
        /// <summary>
        /// Thread-safe entry for every progress update. A value of -1 hides the progress controls,
        /// and a negative remainder hides the time label. If the form is disposed while a worker is
        /// still reporting, Invoke throws ObjectDisposedException; it is logged and dropped rather
        /// than propagated.
        /// </summary>
        private void UpdateProgressBar(int value, int remainder){
        	if(this.InvokeRequired){
        		UpdateProgressBarDelegate del = new UpdateProgressBarDelegate(UpdateProgressBarCB);
                try
                {
                    // Blocking Invoke, so the worker waits until the bar is updated.
                    this.Invoke(del, new object[] { value, remainder });
                }
                catch (System.ObjectDisposedException)
                {
                    EventLogger.Add(this, "can't update progress bar - application closing");
                }
        	}
        	else
        		UpdateProgressBarCB(value, remainder);
        }
        
        /// <summary>
        /// A value of -1 is checked before clamping, because clamping would otherwise turn it into
        /// Minimum and leave the bar visible. Other values are clamped into the bar's range, since
        /// setting Value out of range throws. With Maximum 100, for example, 150 shows as 100 and
        /// -5 shows as Minimum.
        /// </summary>
        private void UpdateProgressBarCB(int value, int remainder){
            // hide the bar and exit if value == -1
            if (value == -1)
                {
                // Hides the bar, the cancel button and both labels together; SetupProgressBarCB
                // makes them visible again.
                toolStripProgressBar1.Visible=false;
                toolStripCancelButton.Visible = false;
                toolStripStatusLabel1.Visible = false;
                toolStripStatusLabel2.Visible = false;
                return;
                }

            // sanity check value
        	if(value > toolStripProgressBar1.Maximum)
        		value = toolStripProgressBar1.Maximum;
            if(value<toolStripProgressBar1.Minimum)
				value = toolStripProgressBar1.Minimum;

            // set the value of the progress bar
			toolStripProgressBar1.Value = value;
        	// now the label and time remaining
            if (remainder < 0)
            {
                // A negative remainder (ProgressUpdateNoTimeEventHandler passes -1) hides the time
                // label and leaves its text unchanged.
                toolStripStatusLabel2.Visible = false;
            }
            else
            {
            	toolStripStatusLabel2.Visible = true;
            	// remainder is in seconds, shown as minutes:seconds with at least two digits each.
            	// For example, 125 gives 125 / 60 = 2 and 125 % 60 = 5, so "02:05". 3725 gives
            	// "62:05", because minutes are not wrapped into hours.
            	toolStripStatusLabel2.Text = String.Format("{0:D2}:{1:D2}", remainder / 60, remainder % 60 );
            }
        }
        
        /// <summary>
        /// Expands only the first node of the array; the caller must pass a non-empty array.
        /// </summary>
        void ExpandNodeCB(System.Windows.Forms.TreeNode[] owner){        	
        	owner[0].Expand();
        }
        
        /// <summary>
        /// A value of 0 hides the label, but the text is still written ("00:00"). Any non-zero
        /// value, for example 90, shows "01:30".
        /// </summary>
        private void UpdateRemainingTimeCB(int value)
        {
            if (value == 0)
                toolStripStatusLabel2.Visible = false;
            else
                toolStripStatusLabel2.Visible = true;
            toolStripStatusLabel2.Text = string.Format("{0:D2}:{1:D2}", value / 60, value % 60);
        }


        /// <summary>
        /// Rebuilds menu state from any thread. The parameterless delegate is invoked with no
        /// arguments. An ObjectDisposedException, which occurs when the form is already gone, is
        /// caught and ignored.
        /// </summary>
        private void UpdateMenuAvailability(){
        	try
        	{
                if (treeView1.InvokeRequired)
                {
        		    UpdatePortMenuAvailabilityDelegate del = new UpdatePortMenuAvailabilityDelegate(UpdateMenuAvailabilityCB);
        		    this.Invoke(del);
                }
                else
                    UpdateMenuAvailabilityCB();
        	}
        	catch(System.ObjectDisposedException){
                // ignore error - app is closing
        	}
        }

        /// <summary>
        /// Sets the main menus and the tree's context menu from the type of the selected node's
        /// Tag. The first matching case wins, in this order: IPPort, CloudSingleton, Portal,
        /// CloudDevice, GUIPod, TDA1 COMPort, a node owned by a port, or none. Items a case does
        /// not touch keep whatever state an earlier call left them in. Only the port case has a
        /// nested detector case, which ends with return.
        /// </summary>
        private void UpdateMenuAvailabilityCB()
        {
            // While a cloud device is being picked, menus are left exactly as they are.
            if (_mainViewState == DETSoftFunction.PickCloudDevice)
                return;

            // if the main view hasn't been switched to the tree already, do so here
            if (_mainViewState == DETSoftFunction.NormalState)
                menuTreeForm.Visible = true;

            // Each flag tests a single level, so at most one of them is true. IsTechOrAdmin is
            // true only for Technician, and the code writes (IsTechOrAdmin || IsAdmin) wherever
            // both levels qualify. Both flags are false when _userLevelManager is null, although
            // the level itself is read from the static UserLevelManager.userLevel.
            bool IsAdmin = _userLevelManager != null && IxviRen.UserLevelManager.userLevel == UserLevel.Engineer;
            bool IsTechOrAdmin = _userLevelManager != null && IxviRen.UserLevelManager.userLevel == UserLevel.Technician;

            
            // Reset first, so any case that does not assign a context menu (for example the final
            // no-port case) leaves the tree with none.
            treeView1.ContextMenuStrip = null;

            // initial menu state
            if (treeView1.SelectedNode == null)
                treeView1.SelectedNode = treeView1.Nodes[0];

            // P comes from the selected node. It is used only by the port case and the nested
            // detector case, after the Tag-type cases before it have failed.
            COMPort P = FindOwningPort(treeView1.SelectedNode);
            toolStripMenuItemFileOpen.Enabled = true;
            toolStripMenuItemFileSave.Enabled = true;
            toolStripMenuItemViewMapView.Visible = true;

            // Catch remote port and unsupported port
            if (treeView1.SelectedNode.Tag != null && treeView1.SelectedNode.Tag.GetType().ToString() == "IxviRen.IPPort")
            {
                // its a remote IP port
                toolStripMenuItemPort.Enabled = true;
                toolStripMenuItemDetector.Enabled = false;
                // The Port main menu and the tree's right-click menu share the same strip in this
                // case.
                toolStripMenuItemPort.DropDown = contextMenuRemoteSite;
                treeView1.ContextMenuStrip = contextMenuRemoteSite;
                // control the visibility of individiual menu items
                IPPort R = treeView1.SelectedNode.Tag as IPPort;

                // can't connect again if already connected
                toolStripMenuItemIPConnect.Visible = false;
                // can't get comports if not connected
                toolStripMenuItemIPGetCOMPorts.Visible = false;
                // Disconnect is usable only while the remote port reports Connected.
                toolStripMenuItemIPDisconnect.Enabled = R.Connected;
            }
            else if (treeView1.SelectedNode.Tag != null && treeView1.SelectedNode.Tag.GetType().ToString() == "TelmeTro.CloudSingleton")
            {
                // The separator is shown only for Engineer, and the raw-JSON item for Technician
                // or Engineer.
                treeView1.ContextMenuStrip = contextMenuCloud;
                toolStripSeparator11.Visible = IsAdmin;
                toolStripMenuItemCloudViewRawJson.Visible = (IsTechOrAdmin || IsAdmin);
                toolStripMenuItemViewMapView.Enabled = true;
            }
            else if (treeView1.SelectedNode.Tag != null && treeView1.SelectedNode.Tag.GetType().ToString() == "TelmeTro.Portal")
            {
                // Portal nodes disable both the Port and Detector main menus and use only the
                // right-click menu.
                toolStripMenuItemDetector.Enabled = false;
                toolStripMenuItemPort.Enabled = false;
                treeView1.ContextMenuStrip = contextMenuPortal;
                // control the visibility of individiual menu items
                toolStripSeparator9.Visible = IsAdmin;
                toolStripMenuitemPortalViewRawJson.Visible = (IsTechOrAdmin || IsAdmin);
                toolStripMenuItemViewMapView.Enabled = true;
            }
            else if (treeView1.SelectedNode.Tag != null && treeView1.SelectedNode.Tag.GetType().ToString() == "TelmeTro.CloudDevice")
            {
                // Cloud devices reuse the Port main menu with the base-station strip, which is
                // also the tree's context menu.
                toolStripMenuItemPort.Enabled = true;
                toolStripMenuItemPort.DropDown = contextMenuBaseStation;
                toolStripMenuItemDetector.Enabled = false;
                treeView1.ContextMenuStrip = contextMenuBaseStation;
                // control the visibility of individiual menu items
                TelmeTro.CloudDevice CD = treeView1.SelectedNode.Tag as TelmeTro.CloudDevice;
                if (CD != null)
                {
                    // Sorting PODs needs at least one device and a model of exactly "BS2-P".
                    toolStripMenuItemPortalDeviceSortPODs.Visible = CD.NumberOfDevices > 0 && CD.model == "BS2-P";
                    toolStripMenuItemPortalDeviceUpdateStatus.Enabled = CD.NumberOfDevices > 0;

                    // Auto status polling needs at least one device and the Activated status; the
                    // check mark mirrors whether polling is running now.
                    bool CanAutoPollComputedStatus = CD.NumberOfDevices > 0 && CD.activationStatus == TelmeTro.CloudDevice.ActivationStatus.Activated; 
                    toolStripMenuItemPortalDeviceAutoupdate.Enabled = CanAutoPollComputedStatus; 
                    toolStripMenuItemPortalDeviceAutoupdate.Checked = CD.AutoStatusUpdateIsActive;

                    // Offered only for model "BS2-P" while auto status update is off; visibility
                    // follows the enabled state, so the item disappears rather than greying out.
                    toolStripMenuItemPortalDeviceAutoUpdateToEasyPark.Enabled = CD.model == "BS2-P" && !CD.AutoStatusUpdateIsActive;
                    toolStripMenuItemPortalDeviceAutoUpdateToEasyPark.Visible = toolStripMenuItemPortalDeviceAutoUpdateToEasyPark.Enabled;

                    bool canStartLogger = CD.NumberOfDevices > 0 && CD.activationStatus == TelmeTro.CloudDevice.ActivationStatus.Activated;
                    toolStripMenuItemPortalDeviceStartLogger.Enabled = canStartLogger;

                    toolStripSeparator8.Visible = true;
                    toolStripMenuItemCloudObjectRawJson.Visible = (IsTechOrAdmin || IsAdmin);
                    bool canViewHistory = IsTechOrAdmin || IsAdmin;
                    toolStripMenuItemCloudObjectViewJobList.Visible = (IsTechOrAdmin || IsAdmin);
                    toolStripMenuItemCloudObjectViewJobList.Enabled = CD.activationStatus == TelmeTro.CloudDevice.ActivationStatus.Activated;
                    toolStripMenuItemCloudObjectViewHistory.Enabled = canViewHistory;
                    toolStripMenuItemCloudObjectViewHistory.Visible = canViewHistory;
                    // always show History Export for Onboarding support
                    toolStripMenuItemCloudObjectExportHistory.Enabled = true;

			        // With bool operands, | gives the same result as ||. The separator follows
			        // this item's visibility.
			        toolStripMenuItemPortalDeviceLongPollInfo.Enabled = IsAdmin | IsTechOrAdmin;
                    toolStripMenuItemPortalDeviceLongPollInfo.Visible = toolStripMenuItemPortalDeviceLongPollInfo.Enabled;
			        toolStripMenuItemPortalDeviceLongPollInfo.Checked = CD.AutoInfoUpdateIsActive;
			        toolStripSeparator12.Visible = toolStripMenuItemPortalDeviceLongPollInfo.Visible;
                }
            }
            else if (treeView1.SelectedNode.Tag != null && treeView1.SelectedNode.Tag.GetType().ToString() == "TelmeTro.GUIPod") 
            {
                treeView1.ContextMenuStrip = contextMenuPOD1;
                toolStripSeparator10.Visible = true;
                toolStripMenuItemCloudPODViewRawJson.Visible = (IsTechOrAdmin || IsAdmin);
                toolStripMenuItemCloudPODCopyRIDToClipboard.Visible = true;
                toolStripMenuItemViewMapView.Enabled = true;
            }
            else if (treeView1.SelectedNode.Tag != null && treeView1.SelectedNode.Tag is IxviRen.COMPort &&
                     (treeView1.SelectedNode.Tag as IxviRen.COMPort).IsTDA1 )
            {
                // TDA1 menu
                toolStripMenuItemPort.Enabled = true;
                contextMenuTDA1.Enabled = true; 
                contextMenuTDA1.Visible = true;
                treeView1.ContextMenuStrip = contextMenuTDA1;

                toolStripMenuItemTDA1Config.Visible = true;
                toolStripMenuItemTDA1Config.Enabled = true;
                toolStripMenuItemTDA1DetectorAccess.Visible = true;
                toolStripMenuItemTDA1DetectorAccess.Enabled = true;
            }

            else if (P != null)
            {
                // status set some responsibility includes knowing if the port is open
                toolStripMenuItemPort.Enabled = true;
                // The port main menu and its strip are enabled together, but the tree's context
                // menu is set only in the nested cases below.
                toolStripMenuItemPort.DropDown = contextMenuPort;
            	contextMenuPort.Enabled = toolStripMenuItemPort.Enabled;
                // control the visibility of individual menu items
                toolStripMenuItemPortOpen.Enabled = !P.IsOpen;
                // Open and Close are mutually exclusive through P.IsOpen; scanning also needs the
                // port open.
                toolStripMenuItemPortClose.Enabled = P.IsOpen;
                toolStripMenuItemPortRange.Enabled = true;
                toolStripMenuItemPortScan.Enabled = P.IsOpen;
                toolStripMenuItemPortDelete.Enabled = true;
                toolStripMenuItemPortSettings.Enabled = false;
                // Resolving address conflicts needs an open port and a detector list that reports
                // an unknown entry.
                toolStripMenuItemPortRAC.Enabled = P.IsOpen && P.detectorList != null && P.detectorList.HasUnknown;
                toolStripMenuItemPortAddDetector.Visible = IsAdmin;
                toolStripMenuItemPortResetSyncTimer.Visible = true;
                // Needs a non-null detector list with at least one detector.
                toolStripMenuItemPortResetSyncTimer.Enabled = P.detectorList != null && P.detectorList.Count > 0;
                // The logger and the sniffer both need the port open and attached.
                toolStripMenuItemPortLogger.Enabled = P.IsOpen && P.PortIsAttached;
                toolStripMenuItemSniffer.Enabled  = P.IsOpen && P.PortIsAttached;

                // Detectors aren't allowed without a selected Detector
                toolStripMenuItemDetector.Enabled = false;
                contextMenuDetector.Enabled = true;
                
                toolStripMenuItemViewSiteSetup.Visible = IsAdmin;
                // baudrate stuff
                toolStripMenuItemBaudRate.Visible = false;
                toolStripMenuItemBaudRate2400.Visible = true;
                toolStripMenuItemBaudRate2400.Enabled = !P.IsOpen;
                toolStripMenuItemBaudRate9600.Visible = true;
                toolStripMenuItemBaudRate9600.Enabled = !P.IsOpen;
                toolStripMenuItemBaudRate19200.Visible = IsAdmin;
                toolStripMenuItemBaudRate19200.Enabled = !P.IsOpen;
                toolStripMenuItemBaudRate38400.Visible = IsAdmin;
                toolStripMenuItemBaudRate38400.Enabled = !P.IsOpen;
                // over-ride the detector selected behavior below
                toolStripMenuItemDetectorVehicleProfile.Visible = IsAdmin;
                // Assigning a CIK needs an attached local port and a Technician or Engineer user.
                toolStripMenuItemPortAssignCIK.Enabled = (P.PortIsAttached && P.IsLocal && (IsTechOrAdmin || IsAdmin));
                toolStripMenuItemPortSetToID1.Visible = IsAdmin;
                toolStripMenuItemPortProperties.Enabled = P.IsLocal;

                // if a detector is selected
                // this also sets the context menu string
                if (treeView1.SelectedNode.Parent != null && treeView1.SelectedNode.Parent.Tag == P)
                {
                    // Assigned before the Detector cast. A child of the port whose Tag is not a
                    // Detector therefore still gets the detector context menu, and skips the item
                    // updates below.
                    treeView1.ContextMenuStrip = contextMenuDetector;
                    Detector D = treeView1.SelectedNode.Tag as Detector;

                    if (D != null)
                    {
                        // some status flags
                        bool isUnknown = D.isUnknown;
                        bool isNA = D.ToString().Contains("N/A");
                        bool isNone = D.BHDetType == 0xff;
                        bool offline = D.OnlineStatus == DetectorOnlineStatus.ForcedOffline;
                        bool commissioned = (D.Commissioned & 1) == 1;
                        // NCD is true for a detector that is known, not "N/A", not type 0xff,
                        // ForcedOffline and without commissioned bit 0. For example, Commissioned
                        // 2, ForcedOffline and BHDetType 5 give NCD true.
                        bool NCD = !isUnknown && !isNA && offline && !commissioned && !isNone;
                        bool isPodBase = D.BHFamily == (int)Protocol.BHFamily.PDBS_RFBridge || D.BHFamily == (int)Protocol.BHFamily.BS2_Parking;
                        bool isOtherBase = D.BHFamily == (int)Protocol.BHFamily.BS2_Traffic;
                        bool portAttached = D.Port.PortIsAttached;

      					// first set the appropriate stuff

                        // detector branch
              				toolStripMenuItemDetector.Enabled = true;
              				// Such a detector gets the reduced unconfigured menu, unless the user
              				// is Engineer or the detector is a base station. The same choice is
              				// used for both the main menu and the context menu.
              				toolStripMenuItemDetector.DropDown = NCD && ! IsAdmin && !(isPodBase || isOtherBase) ? contextMenuUnconfiguredDetector : contextMenuDetector;
                            treeView1.ContextMenuStrip = NCD && !IsAdmin && !(isPodBase || isOtherBase) ? contextMenuUnconfiguredDetector : contextMenuDetector;
        					// sort the base/pod stuff out
                            toolStripMenuItemDetectorGetPODs.Visible = isPodBase;
                            toolStripMenuItemDetectorStartLogger.Visible = isPodBase || isOtherBase;
        					// The logger can start only once D.Tag has been set.
        					toolStripMenuItemDetectorStartLogger.Enabled = D.Tag != null;
                            toolStripMenuItemBaseStationPDBSSettings.Visible = (isPodBase || isOtherBase) && IsAdmin;
                            toolStripMenuItemBaseStationPDBSSettings.Enabled = isPodBase || isOtherBase;
                            toolStripMenuItemDetectorSetCIK.Visible = false;
                            // The separator appears when at least one of the three items above it
                            // is visible.
                            toolStripSeparator7.Visible = toolStripMenuItemDetectorGetPODs.Visible || toolStripMenuItemDetectorStartLogger.Visible || toolStripMenuItemBaseStationPDBSSettings.Visible;
        					// plenty happen regardless of other selections
                            toolStripMenuItemDetectorGraphview.Visible = true;
                            // Most detector actions share the same guard: the detector is
                            // ForcedOffline, the port is open, the detector is known, not "N/A"
                            // and not type 0xff, and its port is attached.
                            toolStripMenuItemDetectorGraphview.Enabled = offline && P.IsOpen && !isUnknown && !isNA && !isNone && portAttached;
                            toolStripMenuItemDetectorVideo.Visible = D.ToString().Contains("SYSAZA4") &&  !isNone && !(isPodBase || isOtherBase);
                            toolStripMenuItemDetectorOnline.Visible = true;

                            toolStripMenuItemDetectorOnline.Enabled = P.IsOpen && !isUnknown && !isNA;
                            // The check mark appears when the detector is ForcedOffline; the item
                            // is usable whenever the port is open and the detector is known and
                            // not "N/A".
                            toolStripMenuItemDetectorOnline.Checked = offline && P.IsOpen && !isUnknown && !isNA ;
                            toolStripMenuItemDetectorChangeID.Visible = true;
                            toolStripMenuItemDetectorChangeID.Enabled = offline && P.IsOpen && !isUnknown && !isNA && !isNone && portAttached;
                            // Shown for detectors whose customer ID is 32, or for any Engineer.
                            toolStripMenuItemDetectorConfigureWWD.Visible = (D.BHCustomerID == 32) || IsAdmin;
                            // These admin-only defaults are overridden below. Both company cases
                            // set Change Type visible and enabled again, and they show or hide the
                            // W items themselves.
                            toolStripMenuItemDetectorChangeType.Enabled = toolStripMenuItemDetectorChangeType.Visible = IsAdmin;
                            toolStripMenuItemDetectorW0.Enabled = toolStripMenuItemDetectorW0.Visible = IsAdmin;
                            toolStripMenuItemDetectorW1.Enabled = toolStripMenuItemDetectorW1.Visible = IsAdmin;
                            toolStripMenuItemDetectorW2.Enabled = toolStripMenuItemDetectorW2.Visible = IsAdmin;
                            toolStripMenuItemDetectorW3.Enabled = toolStripMenuItemDetectorW3.Visible = IsAdmin;
                            toolStripMenuItemDetectorW4.Enabled = toolStripMenuItemDetectorW4.Visible = IsAdmin;
                            toolStripMenuItemDetectorW5.Enabled = toolStripMenuItemDetectorW5.Visible = IsAdmin;
                            toolStripMenuItemDetectorS1.Enabled = toolStripMenuItemDetectorS1.Visible = IsAdmin;
                            toolStripMenuItemDetectorS2.Enabled = toolStripMenuItemDetectorS2.Visible = IsAdmin;

                            // With a company name containing "BRARORO", W0 to W5 are shown and
                            // enabled by family, and families other than 0, 1 and 4 hide Change
                            // Type.
                            if (AssemblyCompany.Contains("BRARORO"))
                            {
								toolStripMenuItemDetectorChangeType.Enabled = toolStripMenuItemDetectorChangeType.Visible = true;
                                toolStripMenuItemDetectorW0.Visible = true;
                                toolStripMenuItemDetectorW1.Visible = true;
                                toolStripMenuItemDetectorW2.Visible = true;
                                toolStripMenuItemDetectorW3.Visible = true;
                                toolStripMenuItemDetectorW4.Visible = true;
                                toolStripMenuItemDetectorW5.Visible = true;

                                switch (D.BHFamily)
                                {
                                    case 0:
                                    case 1:
                                        toolStripMenuItemDetectorW0.Enabled = true;
                                        toolStripMenuItemDetectorW1.Enabled = true;
                                        toolStripMenuItemDetectorW2.Enabled = true;
                                        toolStripMenuItemDetectorW3.Enabled = false;
                                        toolStripMenuItemDetectorW4.Enabled = true;
                                        toolStripMenuItemDetectorW5.Enabled = true;
                                        break;
                                    case 4:
                                        toolStripMenuItemDetectorW0.Enabled = true;
                                        toolStripMenuItemDetectorW1.Enabled = false;
                                        toolStripMenuItemDetectorW2.Enabled = false;
                                        toolStripMenuItemDetectorW3.Enabled = true;
                                        toolStripMenuItemDetectorW4.Enabled = false;
                                        toolStripMenuItemDetectorW5.Enabled = false;
                                        break;
                                    default:
                                        toolStripMenuItemDetectorChangeType.Visible = false;
                                        break;
                                }
                            }
                            else
                            {
								toolStripMenuItemDetectorChangeType.Enabled = toolStripMenuItemDetectorChangeType.Visible = true;
                                toolStripMenuItemDetectorW0.Enabled = toolStripMenuItemDetectorW0.Visible = true;
                                toolStripMenuItemDetectorW1.Visible = false;
                                toolStripMenuItemDetectorW2.Visible = false;
                                toolStripMenuItemDetectorW3.Visible = false;
                                toolStripMenuItemDetectorW4.Visible = false;
                                toolStripMenuItemDetectorW5.Visible = false;

                                // This switch only turns S1 and S2 on. For family 0 or 1, S2 keeps
                                // its Engineer-based state, and for family 4, S1 does.
                                switch (D.BHFamily)
                                {
                                    case 0:
                                    case 1:
                                        toolStripMenuItemDetectorS1.Enabled = toolStripMenuItemDetectorS1.Visible = true;
                                        break;
                                    case 4: 
                                        toolStripMenuItemDetectorS2.Enabled = toolStripMenuItemDetectorS2.Visible = true;
                                        break;
                                    default: 
                                        toolStripMenuItemDetectorS1.Enabled = toolStripMenuItemDetectorS1.Visible = true;
                                        toolStripMenuItemDetectorS2.Enabled = toolStripMenuItemDetectorS2.Visible = true;
                                        break;
                                }
                            }
                            // special case allows RAC for online unconfigured detectors
                            // hide for PODs and pods allow it for grid detectors, and bases do not
                            toolStripMenuItemDetectorRAC.Visible = !(isPodBase || isOtherBase);
                            // The item is usable only for an unknown detector on an attached port
                            // whose type is not 0xff.
                            toolStripMenuItemDetectorRAC.Enabled = isUnknown && !isNone && portAttached;
                            toolStripMenuItemDetectorDelete.Visible = true;
                            toolStripMenuItemDetectorDelete.Enabled = P.IsOpen && portAttached;
                            // Backup needs the detector ForcedOffline, an INI file whose status is
                            // IsFull, and an attached port. Restore copies the same enabled state.
                            toolStripMenuItemDetectorBackup.Enabled = offline && D.IniFile != null && D.IniFile.IniFileStatus == IniFile.Status.IsFull && portAttached;
                            toolStripMenuItemDetectorRestore.Enabled =  toolStripMenuItemDetectorBackup.Enabled;
                            toolStripMenuItemDetectorReloadDefFile.Visible = true;
                            toolStripMenuItemDetectorReloadDefFile.Enabled = offline && !isUnknown && !isNA && !isNone && portAttached;
                            toolStripMenuItemDetectorPrint.Visible = false;
                            toolStripMenuItemDetectorPrint.Enabled = offline && P.IsOpen && !isUnknown && !isNA;
                            toolStripMenuItemDetectorAutoconfig.Visible = !(isPodBase || isOtherBase);
                            toolStripMenuItemDetectorAutoconfig.Enabled = offline && !isUnknown && !isNA && !isNone && !(isPodBase || isOtherBase) && portAttached;
                            toolStripMenuItemDetectorUploadFirmware.Visible = !(isPodBase || isOtherBase);
                            toolStripMenuItemDetectorUploadFirmware.Enabled = offline && P.IsOpen && !isUnknown && !isNone && portAttached;
                            toolStripMenuItemDetectorChangeSIM.Visible = isPodBase || isOtherBase;
                            // The SIM item is always enabled but is visible only for base
                            // stations.
                            toolStripMenuItemDetectorChangeSIM.Enabled = true;

                            toolStripMenuItemDetectorProperties.Visible = true;
                            toolStripMenuItemDetectorProperties.Enabled = !isUnknown && !isNone && portAttached;
                            toolStripMenuItemDetectorVehicleProfile.Visible = ((IsAdmin | IsTechOrAdmin) && toolStripMenuItemDetectorVehicleProfile.Enabled && !(isPodBase || isOtherBase));
                            toolStripMenuItemDetectorVehicleProfile.Enabled = !isUnknown && !isNA && !isNone && !(isPodBase || isOtherBase) && portAttached;
                            // The separator follows the vehicle-profile item's visibility.
                            toolStripSeparator5.Visible = toolStripMenuItemDetectorVehicleProfile.Visible;
                            toolStripMenuItemDetectorRWParam.Visible = IsAdmin && portAttached;
                            // Needs a "SYSAZA1" detector type, an attached port, a
                            // non-base-station family, and either a matching assembly company,
                            // Engineer or Technician.
                            toolStripMenuItemDetectorCheckSYSAZA1Voltages.Visible = (AssemblyCompany.Contains("BRARORO") || IsAdmin || IsTechOrAdmin) && D.ToString().Contains("SYSAZA1") && !(isPodBase || isOtherBase) && portAttached;
                       	// Returns early once a detector's menus are set, skipping the remaining
                       	// cases.
                       	return;
                    }
                }
                else
                {
                    // other things can be disabled if conditions aren't fulfilled
        			treeView1.ContextMenuStrip = contextMenuPort;
        		    return;
                }
            }
            else
            {
            	// No recognised Tag type and no owning port: the port and detector menus are all
            	// disabled, and the tree keeps no context menu.
            	contextMenuPort.Enabled = false;
            	toolStripMenuItemPort.Enabled = false;
                contextMenuDetector.Enabled = false;
                toolStripMenuItemDetector.Enabled = false;
            }
        }
        
        /// <summary>
        /// Forwards progress events with a percentage and remaining seconds; it may be raised from
        /// any thread, because UpdateProgressBar marshals.
        /// </summary>
        private void ProgressUpdateEventHandler(System.Object sender, int percentage, int remainder){
            UpdateProgressBar(percentage, remainder);
        }
        
        private void ProgressUpdateNoTimeEventHandler(System.Object sender, int percentage){
            // -1 as the remainder hides the time label while the bar stays visible.
            UpdateProgressBar(percentage,-1);
        }

        /// <summary>
        /// Keeps the tree as wide as the form and 24 pixels shorter. For example, a height of 300
        /// gives a tree of 276. At a height of 24 or less, the tree keeps its previous height to
        /// avoid a zero or negative value.
        /// </summary>
        private void FormTree_Resize(object sender, System.EventArgs e)
        {
            treeView1.Width = Width;
            if (Height > 24)
                treeView1.Height = Height - 24;
        }

        private void SetupProgressBarCB(string LabelText, bool EnableCancel, System.Drawing.Color color, bool EnableRemainder)
        {
            // Stretches the bar from its own left edge to the tree's width. A progress display
            // must be set up here before UpdateProgressBar calls can make it visible again after a
            // -1 hide.
            toolStripProgressBar1.Width = treeView1.Width - toolStripProgressBar1.Bounds.Left;
            toolStripStatusLabel1.Visible = true;
            toolStripStatusLabel1.Text = LabelText;
            toolStripStatusLabel2.Visible = EnableRemainder;
            // The bar restarts at 0 and the time label at "00:00", so nothing from a previous run
            // stays on screen.
            toolStripStatusLabel2.Text = "00:00";
            toolStripProgressBar1.Visible = true;
            toolStripProgressBar1.Value = 0;
            toolStripCancelButton.Visible = EnableCancel;
            toolStripCancelButton.Text = MideTec.Properties.Resources.String101;
            toolStripCancelButton.BackColor = color;
        }


        /// <summary>
        /// Always sets up a bar without a cancel button or time label, with a gray button color;
        /// callers cannot change these settings.
        /// </summary>
        private void SetupProgressBar(string LabelText)
        {
            if (this.InvokeRequired)
            {
                SetupProgressBarDelegate del = new SetupProgressBarDelegate(SetupProgressBarCB);
                this.Invoke(del, new object[] { LabelText, false, System.Drawing.Color.Gray, false });
            }
            else
                SetupProgressBarCB(LabelText, false, System.Drawing.Color.Gray, false);
        }

    }
}
