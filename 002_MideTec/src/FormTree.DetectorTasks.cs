namespace MideTec
{
	using System;
	using System.Drawing;
	using System.IO;
	using System.Windows.Forms;
	using System.Text;
	using System.Security.Cryptography;
	using System.Collections.Generic;
	using System.Diagnostics;

	using MideTec.Properties;
	using IxviRen;
	using LorbeTec;
	using PD_X_DetSoft;
	using TelmeTro;

	public partial class FormTree : System.Windows.Forms.Form, IMessageFromChildForm
	{
		private void toolStripMenuItemBaseStationSettings_Click(object sender, EventArgs e)
		{
			MideTecSettings oSettings = (MideTecSettings)MideTec.Properties.MideTecSettings.Synchronized(_dsAppSettings);

			GUIFunctionManager.Functions denyreason;

			Detector det = treeView1.SelectedNode.Tag as Detector;

			if (det.Port.GUIDialogPermissionManager.checkAndUse(GUIFunctionManager.Functions.PDBaseStation,
					out denyreason))
			{
				pdContainer bsContainer = new pdContainer(det.Port, det);
				// The container takes over the port's serial events while it is open.
				// parking_ContainerDisposed reattaches them and releases the PDBaseStation
				// permission granted by checkAndUse above. Keep both halves paired.
				det.Port.DetachToSerialPortEvents();
				bsContainer.Tag = det;
				bsContainer.FormPositionRequest += new pdContainer.FormPositionRequestDelegate(parking_FormPositionRequest);
				// BS Notifications.
				bsContainer.NewPODFound += new pdContainer.NewPODFoundDelegate(bsContainer_NewPODFound);
				bsContainer.PODRemoved += new pdContainer.PODRemovedDelegate(bsContainer_PODRemoved);
				bsContainer.ContainerDisposed += new pdContainer.ContainerDisposedDelegate(parking_ContainerDisposed);
				// BH Connection Information Key Notification.
				bsContainer.CIKUpdate += new pdContainer.CIKUpdateDelegate(baseStation_CIKUpdate);
				bsContainer.SerialNumberUpdate +=new pdContainer.SNUpdateDelegate(baseStation_SerialNumberUpdate);

				// Uplink Notifications.
				bsContainer.HttpUplinkStatusChanged += new pdContainer.HttpUplinkStatusChangedDelegate(baseStation_HttpUplinkStatusChanged);

				LogSystem.AddToLog(new LogEntry(Severity.Debug, "MainForm.toolStripMenuitemBaseStationSettings_Click", "bsContainer.Start()"));
				bsContainer.Start();

				// det.Tag holds the open container until it closes (parking_ContainerDisposed).
				// DlgGetCIKCloudKeyDlg_disposed checks for this
				// type to pass a new CIK straight to the base station instead of storing it on the
				// detector.
				det.Tag = bsContainer;
			}
			else
			{
				DisplayErrorMessage(denyreason, det.Port);
			}
		}

		/// <summary>
		/// The uplink result only starts or stops the node animation. An unknown sender or a
		/// detector no longer in the tree is ignored.
		/// </summary>
		private void baseStation_HttpUplinkStatusChanged(object sender, bool lastUpdateSucceeded)
		{
			Detector det = sender as Detector;

			if (det != null)
			{
				System.Windows.Forms.TreeNode detectorNode = FindDetector(det.Port, det.IDOfDetector);

				// If the node was found.
				if (detectorNode != null)
				{
					if (lastUpdateSucceeded)
					{
						_aniManager.Start(detectorNode);
					}
					else
					{
						_aniManager.Stop(detectorNode);
					}
				}
			}
		}
        private void baseStation_CIKUpdate(object sender, IBaseStation baseStation)
        {
			// This handler can be raised off the UI thread. It calls itself again through Invoke,
			// so the else branch always runs on the tree view's thread.
			if (this.treeView1.InvokeRequired)
			{
				FormTree.baseStationCIKUpdateDelegate deleg = new FormTree.baseStationCIKUpdateDelegate(baseStation_CIKUpdate);
				this.treeView1.Invoke(deleg, new object[] { sender, baseStation });
			}
			else
			{
				Detector det = sender as Detector;

				if (det != null)
				{
					System.Windows.Forms.TreeNode detectorNode = FindDetector(det.Port, det.IDOfDetector);

					if (detectorNode != null)
					{
						// Display the SN and CIK now.
						if (baseStation.key==null)
						{
							if (baseStation.SerialNumber!=null)
							{
								detectorNode.ToolTipText = "SN: 0x" + baseStation.SerialNumber.ToUpper();
							}
							else
							{
								detectorNode.ToolTipText = null;
							}
							// Image 15 marks a base station without a key and 19 one with a key.
							// ChangeStatic keeps the animation manager's resting image in step
							// with the node image.
							detectorNode.ImageIndex = (int)TreeViewIcons.PARKING_BS;
							detectorNode.SelectedImageIndex = (int)TreeViewIcons.PARKING_BS;
							_aniManager.ChangeStatic(detectorNode, 15);
							// Without a key the uplink animation is stopped whatever state it was
							// in.
							_aniManager.Stop(detectorNode);
						}
						else
						{
							detectorNode.ToolTipText = baseStation.key;
							if (baseStation.SerialNumber!=null)
							{
								// The serial number goes first. For SN "1a2b" and key K the
								// tooltip reads "SN: 0x1A2B, K".
								detectorNode.ToolTipText ="SN: 0x" + baseStation.SerialNumber.ToUpper() +", "+ detectorNode.ToolTipText;
							}
							detectorNode.ImageIndex = (int)TreeViewIcons.PARKING_BS_COMMISSIONED;
							detectorNode.SelectedImageIndex = (int)TreeViewIcons.PARKING_BS_COMMISSIONED;
							_aniManager.ChangeStatic(detectorNode, 19);
						}
					}
				}
			}
        }
        private void baseStation_SerialNumberUpdate(object sender, IBaseStation baseStation)
        {
            // Same pattern as baseStation_CIKUpdate: re-enter through Invoke so the tree is only
            // touched on its own thread.
            if (this.treeView1.InvokeRequired)
			{
				FormTree.baseStationSNUpdateDelegate deleg = new FormTree.baseStationSNUpdateDelegate(baseStation_SerialNumberUpdate);
				this.treeView1.Invoke(deleg, new object[] { sender, baseStation });
			}
			else
			{
				Detector det = sender as Detector;

				if (det != null)
				{
					System.Windows.Forms.TreeNode detectorNode = FindDetector(det.Port, det.IDOfDetector);

					if (detectorNode != null)
					{
						// Display the SN now.
						detectorNode.ToolTipText = "SN: 0x" + baseStation.SerialNumber.ToUpper();
						// The key is appended only when it passes all three checks. Otherwise the
						// tooltip shows the serial number alone.
						if (baseStation.key != null && baseStation.key != string.Empty && baseStation.key != "0000000000000000000000000000000000000000")
						{
							detectorNode.ToolTipText = detectorNode.ToolTipText + ", " + baseStation.key;
						}
					}
				}
			}
        }
		/// <summary>
		/// The base station has received data from a POD.
		/// 
		/// If this is a new one, this will add this POD to the BS tree.
		/// </summary>
		/// <param name="tnPod"></param>
		private void bsContainer_NewPODFound(object sender, PD_X_DetSoft.tn tnPod)
		{
			// The sender is the detector, not the container. The node is looked up by port and
			// detector ID.
			Detector det = sender as Detector;
			if (det != null)
			{
				System.Windows.Forms.TreeNode detectorNode = FindDetector(det.Port, det.IDOfDetector);
				if (detectorNode !=null)
				{
					GUIPod tmpPod = new GUIPod( tnPod);
					if (this.InvokeRequired)
					{
						FormTree.AddPODToTreeNodeDelegate FTUCdeleg = new FormTree.AddPODToTreeNodeDelegate(AddPODToTreeNode);
						this.Invoke(FTUCdeleg, new object[] { detectorNode, tmpPod });
					}
					else
					{
						this.AddPODToTreeNode(detectorNode, tmpPod);
					}
					pod_StatusUpdate(tnPod, tnPod.PODStatus);
					tnPod.StatusUpdate += new PODStatusUpdateDelegate(pod_StatusUpdate);
				}
			}
		}

		/// <summary>
		/// The base station has lost the communication with a POD.
		/// 
		/// Remove this POD from the library.
		/// </summary>
		/// <param name="tnPod"></param>
		private void bsContainer_PODRemoved(object sender, PD_X_DetSoft.tn tnPod)
		{
			Detector det = sender as Detector;

			if (det != null)
			{
				System.Windows.Forms.TreeNode detectorNode = FindDetector(det.Port, det.IDOfDetector);
				if (detectorNode!=null)
				{

					// Only the POD is passed on. RemovePODFromTree gets no detector node, unlike
					// the add path.
					GUIPod tmpPod = new GUIPod(tnPod);
					if (treeView1.InvokeRequired)
					{
						FormTree.RemovePODFromTreeDelegate deleg = new FormTree.RemovePODFromTreeDelegate(RemovePODFromTree);
						treeView1.Invoke(deleg, new object[] { tmpPod });
					}
					else
					{
						this.RemovePODFromTree(tmpPod);
					}
				}
			}
		}

		/// <summary>
		/// Parking System Base Station Settings window requests position from the owner.
		/// </summary>
		/// <param name="frm"></param>
		private void parking_FormPositionRequest(object sender, System.Windows.Forms.Form frm)
		{
			// The size and location come from the saved base station window settings. The title
			// and icon are set here as well, so the owner decides how the container window looks.
			MideTecSettings oSettings;
			oSettings = 
                System.Configuration.SettingsBase.Synchronized(_dsAppSettings) as MideTecSettings;
			frm.Size = WindowPosAndSize.GetSize(this, frm, oSettings.PDBaseSettingsWindowSize);
			frm.Location = WindowPosAndSize.GetLocation(this, frm, oSettings.PDBaseSettingsWindowLocation);
			frm.Text = "Parking Detection System Base Station settings";
			frm.Icon = Resources.parking_bs;
		}

		/// <summary>
		/// The Base Station GUI container is raising this event to signal that the container window wants to be 
		/// closed.
		/// </summary>
		/// <param name="sender"></param>
		private void parking_ContainerDisposed(object sender)
		{
			(sender as pdContainer).FormPositionRequest -= new pdContainer.FormPositionRequestDelegate(parking_FormPositionRequest);
			(sender as pdContainer).NewPODFound -= new pdContainer.NewPODFoundDelegate(bsContainer_NewPODFound);
			(sender as pdContainer).PODRemoved -= new pdContainer.PODRemovedDelegate(bsContainer_PODRemoved);
			(sender as pdContainer).ContainerDisposed -= new pdContainer.ContainerDisposedDelegate(parking_ContainerDisposed);
			(sender as pdContainer).CIKUpdate -= new pdContainer.CIKUpdateDelegate(baseStation_CIKUpdate);
			(sender as pdContainer).SerialNumberUpdate -= new pdContainer.SNUpdateDelegate(baseStation_SerialNumberUpdate);
			(sender as pdContainer).HttpUplinkStatusChanged -= new pdContainer.HttpUplinkStatusChangedDelegate(baseStation_HttpUplinkStatusChanged);
			
            // The detector is recovered from the container's Tag, which was set before Start. Its
            // own Tag lets go of the closed container, so a later CIK is stored on the detector.
            Detector det = (sender as pdContainer).Tag as Detector;
			det.Tag = null;
			det.Port.AttachToSerialPortEvents();
			det.Port.GUIDialogPermissionManager.Release(GUIFunctionManager.Functions.PDBaseStation);
		}

		private void toolStripMenuItemDetectorSetCIK_Click(object sender, EventArgs e)
		{
			// If it is a BH, then allow this change.
			if (treeView1.SelectedNode.Tag.GetType()  == typeof(Detector))
			{
				Detector det = treeView1.SelectedNode.Tag as Detector;
				// det.Tag may be null, a CIK string, a pdContainer, or an object[] that pairs
				// another value with a CIK.
				object tmp = det.Tag;
				// Not supporting BH's that already have a CIK.
				if (tmp != null && tmp.GetType() == typeof(string) && (tmp as string).Length == 40)
				{
					System.Windows.Forms.MessageBox.Show(Resources.String300, Resources.String100);
					return;
				}

				string username = string.Empty;

					DlgGetCIKCloudKey cikDialog = new DlgGetCIKCloudKey(this);
					cikDialog.Tag = treeView1.SelectedNode;
					cikDialog.CloudPresent = _CloudsByUsername != null && _CloudsByUsername.Count > 0;
					cikDialog.Location = WindowPosAndSize.GetLocation(this, cikDialog);
					cikDialog.Disposed += new EventHandler(DlgGetCIKCloudKeyDlg_disposed);
					_kidforms.Add(cikDialog);
					cikDialog.Show();
			}
		}

		/// <summary>
		/// THa Cloud Dialog needs to be destroyed when it closes.
		/// </summary>
		private void DlgGetCIKCloudKeyDlg_disposed(object sender, EventArgs e)
		{
			DlgGetCIKCloudKey cikdlg = sender as DlgGetCIKCloudKey;
			Detector det = (cikdlg.Tag as TreeNode).Tag as Detector;
			string cik = cikdlg.CIK;
			// Only a 40-character CIK is stored. Any other result is dropped, but the dialog is
			// still removed from _kidforms and the view state is reset.
			if (cik != null && cik.Length == 40)
			{
				if ((det.Tag == null) || (det.Tag.GetType() == typeof(string)))
				{
					det.Tag = cik;
				}
				else
				{
					if (det.Tag.GetType() == typeof(pdContainer))
					{
						(det.Tag as pdContainer).GetBaseStation().key = cik;
					}
					else
					{
						// A Tag of any other kind is kept by wrapping it in an object[] with the
						// CIK as its second element.
						det.Tag = new object[] {det.Tag, cik };
					}
				}
			}

			_kidforms.Remove(cikdlg);

			// The normal state and menu availability are restored whether or not a CIK was stored.
			_mainViewState = DETSoftFunction.NormalState;
			UpdateMenuAvailability();

		}

        /// <summary>
        /// Gets raised when a detector task is either erronously
        /// or nomally terminated.
        /// </summary>
        private void det_ProcessDone(object sender, TaskType task)
        {
            if (_currentTask != null)
            {
                Detector det = _currentTask.TaskArg as Detector;
                // Only the detector of the current task completes it. The handler unsubscribes
                // itself, so one task is marked Success at most once.
                if ((det != null) && (sender == det))
                {
                    det.ProcessDone -= new Detector.ProcessDoneEventHandler(det_ProcessDone);
                    _currentTask.State = GUITaskState.State_CompleteSuccess;
                }
            }
        }

		/// <summary>
		/// Signaled when a parameter is updated or get from a detector.
		/// 
		/// GUI is updated accordingly.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="dpv"></param>
		private void det_ParamValueUpdate(object sender, DetParamValue dpv)
		{
			Detector det = sender as Detector;
			if (dpv.detParam != null)
			{
				// The parameter is matched by the text of its name, under either spelling.
				if (dpv.detParam.ToString().Contains("adress") || dpv.detParam.ToString().Contains("address"))
				{
					// The detector's ID was updated.
					// Remove this detector from the tree and resort the tree.

					// Check if SetID failed.
					if (_PORTState.StateByPort(det.Port) == PortState.States.Detector_AwaitingNewID)
					{
						// This clears the WritingOccupied state set by ChangeIDCB and drops the
						// handlers it added, so the next ID change starts clean.
						_PORTState.ClearState(det.Port);
						det.ParamValueUpdate -= new Detector.ParamValueUpdateHandler(det_ParamValueUpdate);
						det.WriteParamFailed -= new Detector.WriteParamFailedEventHandler(det_WriteParamFailed);
					}

					System.Windows.Forms.TreeNode[] tnCOMPort = FindCOMPortInTree(det.Port);
					if (tnCOMPort != null)
					{
						// Detector IDs appear in node text, so every detector node under the port
						// is renamed, not only the changed one. Invoke is called unconditionally
						// here.
						foreach (TreeNode node in tnCOMPort[0].Nodes)
						{
							SetNodeTextDelegate deleg = new SetNodeTextDelegate(SetNodeTextCB);
							this.Invoke(deleg, new object[] { node, ((Detector)(node.Tag)).ToString() });
						}
					}
				}
			}
		}

		private void det_BackupComplete(object sender, bool success)
		{
			Detector det = sender as Detector;
			det.BackupComplete -= new Detector.BackupCompleteDelegate(det_BackupComplete);
			det.ProgressUpdateEvent -= new Detector.ProgressUpdateDelegate(ProgressUpdateNoTimeEventHandler);
			if (det.Port != null)
			{
				// Allow more backup operations.
				det.Port.GUIDialogPermissionManager.Release(GUIFunctionManager.Functions.BackupIniFiles);
			}
		}
		private void det_RestoreComplete(object sender, bool success)
		{
			Detector det = sender as Detector;
			det.ProgressUpdateEvent -= new Detector.ProgressUpdateDelegate(ProgressUpdateNoTimeEventHandler);
			det.RestoreComplete -= new Detector.RestoreCompleteDelegate(det_RestoreComplete);
			if (det.Port != null)
			{
				// Allow restore operations.
				det.Port.GUIDialogPermissionManager.Release(GUIFunctionManager.Functions.LoadIniFiles);
			}
		}

		/// <summary>
		/// Invoked when a firmware upload to a detector  
		/// is complete or some error occured.
		/// 
		/// </summary>
		/// <param name="result"></param>
		private void det_FirmwareUploadDone(object sender, FirmwareUploadEvent result)
		{
			Detector det = sender as Detector;
			// The port is kept in a local because the detector is deleted on the success path
			// before the switch ends.
			COMPort port = det.Port;

			SetCursor(Cursors.Default);

			RemoveProgressBar();

			det.FirmwareUploadDone -= new Detector.FirmwareUploadDoneEventHandler(det_FirmwareUploadDone);

			port.ProgressUpdate -= new COMPort.ProgressUpdateDelegate(ProgressUpdateEventHandler);

			// The UploadFirmware permission is released before the result is examined, so every
			// outcome frees it.
			port.GUIDialogPermissionManager.Release(GUIFunctionManager.Functions.UploadFirmware);

			switch (result.Result)
			{
				case FirmwareUploadEvent.FirmwareUploadResult.FAILED:
					MessageBox.Show(Resources.String15, Resources.String11, MessageBoxButtons.OK);
					if (_currentTask != null && _currentTask.TaskType == GUITaskType.UPLOAD_FIRMWARE)
					{
						_currentTask.State = GUITaskState.State_CompleteFailed;
					}
					break;
				case FirmwareUploadEvent.FirmwareUploadResult.CANCELLED:
					MessageBox.Show(result.Reason, Resources.String11 + " " + Resources.String100);
					if (_currentTask != null && _currentTask.TaskType == GUITaskType.UPLOAD_FIRMWARE)
					{
						_currentTask.State = GUITaskState.State_CompleteFailed;
					}
					RefreshNode(port, det);
					if (det.Camera!=null)
					{
						det.Camera.Resume();
					}
					det.RemoveError();
					break;
				case FirmwareUploadEvent.FirmwareUploadResult.SUCCESS:
					MessageBox.Show(Resources.String16, Resources.String11, MessageBoxButtons.OK);
					if (_currentTask != null && _currentTask.TaskType == GUITaskType.UPLOAD_FIRMWARE)
					{
						_currentTask.State = GUITaskState.State_CompleteSuccess;
					}
					// This follow-up polls the Version ID of the new firmware once the port has
					// been detected again.
					GUITask gtask2 = new GUITask(null, (int) GUITaskPriorities.COM_poll_current_dev_afterFWUpload, null, null,
						GUITaskType.READ_PARAMVALUE_BY_UNIQUEID, new Object[] {det.IDOfDetector, det.Port, Protocol.UniqueIDs.cIDApplicationByte, 1});

					GUITask gtask;

					// If the COM port is a local wave then continue.
					if (det.Port.Path.Contains("Local"))
					{
                        // Clear current detectors, because they have the same IDs.
                        GUITask gtask3 = new GUITask(null, (int)GUITaskPriorities.COM_poll_dev_afterFWUpload, null, gtask2,
                            GUITaskType.READ_INIFILE_BY_PORT_AND_DETECTORID, new Object[] { det.IDOfDetector, det.Port });

						// Each task takes its successor as the fourth argument, so the chain is
						// built from last to first: auto-detect, then clear where applicable, then
						// poll.
						gtask = new GUITask(null, (int) GUITaskPriorities.COM_auto_detect_after_FirmwareUpdateOK, null, gtask3,
							GUITaskType.SCAN_PORT, port);
					}
					else
					{
						gtask = new GUITask(null, (int) GUITaskPriorities.COM_auto_detect_after_FirmwareUpdateOK, null, gtask2,
							GUITaskType.SCAN_PORT, port);
					}
					AddTaskToTaskQueue(gtask);

					// Remove detector.
					DeleteDetector(det);
					// The old detector and its node are removed. Auto-detect will add the device
					// back under its new firmware.
					RemoveNode(_uploadFirmwareNode);
					break;
				case FirmwareUploadEvent.FirmwareUploadResult.TIMEOUT:
					MessageBox.Show(Resources.String206, Resources.String8, MessageBoxButtons.OK);
					if (_currentTask != null && _currentTask.TaskType == GUITaskType.UPLOAD_FIRMWARE)
					{
						_currentTask.State = GUITaskState.State_CompleteFailed;
					}
					if (det.Camera!=null)
					{
						det.Camera.Resume();
					}
					RefreshNode(port, det);
					break;
				default:
					if (_currentTask != null && _currentTask.TaskType == GUITaskType.UPLOAD_FIRMWARE)
					{
						_currentTask.State = GUITaskState.State_CompleteFailed;
					}
					break;
			}
			// Clear this variable anyway because in any case
			// we have removed the detector.
			_uploadFirmwareNode = null;
		}

		/// <summary>
		/// Called when a device has answered to a WriteParam command.
		/// Update GUI accordingly.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="paramID"></param>
		private void det_WriteParamSucceeded(object sender, ushort paramID)
		{
			// A sender that is not a Detector, or a parameter ID missing from its values, is
			// ignored without notice.
			try
			{
				DetParamValue dpv = (sender as Detector).DetParamValues[paramID];
				det_ParamValueUpdate(sender, dpv);
			}
			catch (NullReferenceException)
			{
			}
			catch (KeyNotFoundException)
			{
			}
		}

		private void det_WriteParamFailed(object sender, ushort paramID, byte[] rawMessage)
		{
			Detector det = sender as Detector;
			// Only a write started by ChangeIDCB, which set WritingOccupied, shows the failure
			// message and is cleaned up.
			if (_PORTState.StateByPort(det.Port) == PortState.States.Detector_AwaitingNewID)
			{
				_PORTState.ClearState(det.Port);
				det.ParamValueUpdate -= new Detector.ParamValueUpdateHandler(det_ParamValueUpdate);
				det.WriteParamFailed -= new Detector.WriteParamFailedEventHandler(det_WriteParamFailed);
				MessageBox.Show(Resources.String208, Resources.String100);
			}
		}

		private void det_OnlineStatusChanged(object sender, DetectorOnlineStatus newStatus)
		{
			Detector det = sender as Detector;
			COMPort port = det.Port;
			// Raised on the port's thread: the question and the tree belong to the UI thread.
			if (InvokeRequired)
			{
				BeginInvoke(new Detector.OnlineStatusChangedEventHandler(det_OnlineStatusChanged), sender, newStatus);
				return;
			}
			// A backup holds its lock until it completes.
			bool backup = !port.GUIDialogPermissionManager.checkAndUse(GUIFunctionManager.Functions.BackupIniFiles);
			if (!backup)
				port.GUIDialogPermissionManager.Release(GUIFunctionManager.Functions.BackupIniFiles);

			// This holds only during a backup while the detector answers.
			// The UploadFirmware test adds nothing.
			if (port.CurrentTask != TaskType.TASK_UPLOADFIRMWARE
				&& backup
				&& newStatus != DetectorOnlineStatus.Offline)
			{
				if (MessageBox.Show(
					string.Format(Resources.String353,det.ToString(),port.ToString(),Environment.NewLine ),
					Resources.String100,
					MessageBoxButtons.YesNo) 
					== DialogResult.Yes)
				{
                    // The descriptors are loaded by the firmware's PDID. On failure the load is
                    // completed with false, which falls back to the default PDID.
                    if (port.IniFileManager.LoadParameterDescriptors(det.FWPDID))
					{
						ManageParamDescriptorLoadProcessCompletion(det, true);
					}
					else
					{
						MessageBox.Show(
							string.Format(Resources.String354, det.FWPDID, Environment.NewLine),
							Resources.String100);
						ManageParamDescriptorLoadProcessCompletion(det, false);
					}
				}
				else
				{
					// Load the params using the default PDID value.
					ManageParamDescriptorLoadProcessCompletion(det, false);
				}
				// Status bar.
				RemoveProgressBar();
				SetCursor(Cursors.Default);
			}

			// Refresh image.
			TreeNode tnDetector = FindDetector(det.Port, det.IDOfDetector);
			if (tnDetector != null)
			{
				UpdateDetectorImage(tnDetector);
			}
		}

		/// <summary>
		/// Asynchronous callback after a user has provided a new ID for the 
		/// detector.
		/// Make sure that another detector does not exist with this ID.
		/// 			
		/// This operation is normally performed from a Detector Properties dialog.
		/// </summary>
		/// <param name="det">Detector</param>
		private void ChangeIDCB(Detector det)
		{
			// newID has to fit a byte. For example, "256" throws OverflowException and "abc"
			// throws FormatException, and both show String49.
			int newID = 0;
			bool wasInvalidInput = false;

			if (this.InvokeRequired)
			{
				Invoke(UpdateCursor4Invoke, new Object[] { Cursors.Default });
			}
			else
			{
				this.Cursor = Cursors.Default;
			}

			ChangeDetectorID dlgID = new ChangeDetectorID(det);
			dlgID.Location = WindowPosAndSize.GetLocation(this, dlgID);
			dlgID.ShowDialog();

			if (dlgID.DialogResult == DialogResult.OK)
			{
				try
				{
					newID = Convert.ToByte(dlgID.Tag.ToString());

					// Did they give us the same ID?
					if (det.IDOfDetector == (byte)newID)
					{
						det.Port.GUIDialogPermissionManager.Release(GUIFunctionManager.Functions.EditDetectorID);
						return;
					}

					// IDs must be unique per port, not across all ports.
					Detector detectorWithSameId = det.Port.detectorList.GetDetectorWithID((byte)newID);
					if (detectorWithSameId != null)
					{
						MessageBox.Show(Resources.String46, Resources.String100, MessageBoxButtons.OK);
					}
					else
					{
						// The state is set and the handlers attached before the async write. They
						// are removed again by det_ParamValueUpdate or det_WriteParamFailed when
						// the write answers.
						_PORTState.SetState(det.Port, PortState.States.Detector_AwaitingNewID);
						det.ParamValueUpdate += new Detector.ParamValueUpdateHandler(det_ParamValueUpdate);
						det.WriteParamFailed += new Detector.WriteParamFailedEventHandler(det_WriteParamFailed);
						det.SetRawParamAsync(19, newID);	// Address: 19.
					}
				}
				catch (OverflowException)
				{
					MessageBox.Show(Resources.String49, Resources.String100, MessageBoxButtons.OK);
					wasInvalidInput = true;
				}
				catch (FormatException)
				{
					MessageBox.Show(Resources.String49, Resources.String100, MessageBoxButtons.OK);
					wasInvalidInput = true;
				}
				catch (ArgumentOutOfRangeException)
				{
					MessageBox.Show(Resources.String49, Resources.String100, MessageBoxButtons.OK);
					wasInvalidInput = true;
				}
				finally
				{
					// Allow ChangeDetectorID operation again.
					if (wasInvalidInput)
					{
						_PORTState.ClearState(det.Port);
						det.ParamValueUpdate -= new Detector.ParamValueUpdateHandler(det_ParamValueUpdate);
						det.WriteParamFailed -= new Detector.WriteParamFailedEventHandler(det_WriteParamFailed);
					}
					// The finally block disposes the dialog and releases the EditDetectorID
					// permission on every OK path.
					dlgID.Dispose();
					det.Port.GUIDialogPermissionManager.Release(GUIFunctionManager.Functions.EditDetectorID);
				}

			}
			else
			{
				// A cancelled dialog must also release the permission, or the ID change stays
				// blocked for this port.
				dlgID.Dispose();
				det.Port.GUIDialogPermissionManager.Release(GUIFunctionManager.Functions.EditDetectorID);
			}
		}
		/// <summary>
		/// Invoked when the user wants to delete a detector.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void toolStripMenuItemDetectorDelete_Click(object sender, EventArgs e)
		{


			TreeNode tnDetectorToDelete = treeView1.SelectedNode;
			COMPort portOfthisDetector = FindOwningPort(tnDetectorToDelete);
			// The parent is read before the node is removed, because removing it clears Parent.
			TreeNode tnPort = tnDetectorToDelete.Parent;

			// Search the detector in the port.
			if (tnDetectorToDelete != null && portOfthisDetector != null)
			{
				Detector detToDelete = (tnDetectorToDelete.Tag as Detector);
				if (portOfthisDetector.detectorList != null && portOfthisDetector.detectorList.Count > 0 && portOfthisDetector.detectorList.Contains(detToDelete))
				{
					// The detector is removed from the port list and its handlers before the node
					// loses its Tag.
					DeleteDetector(detToDelete);	// Removes all handlers from det class.
					tnDetectorToDelete.Tag = null;
					tnPort.Nodes.Remove(tnDetectorToDelete);
				}
			}
			if(tnPort.Nodes.Count == 0)
            {
				tnPort.Collapse();
			}
		}

		/// <summary>
		/// Remove detector from port's detectorlist
		/// </summary>
		/// <param name="det">Detector object</param>
		private void DeleteDetector(Detector det)
		{
			// This compares the exact type name, so subclasses of Detector are not added or
			// deleted here.
			if (det != null && det.GetType().ToString() == "IxviRen.Detector")
			{
				if (DetectorPreDelete != null)
				{
					// Subscribers are told before handlers are detached and the detector leaves
					// the list, so they still see it complete.
					DetectorPreDelete.Invoke(this, det);
				}
				COMPort port = det.Port;
				det.WriteParamSucceeded -= new Detector.WriteParamSucceededEventHandler(det_WriteParamSucceeded);
				det.OnlineStatusChanged -= new Detector.OnlineStatusChangedEventHandler(det_OnlineStatusChanged);
				det.RemoveEventHandler(); //remove eventhandlers from dets

				port.detectorList.Remove(det);
				// This only clears the local parameter. Callers keep their own references.
				det = null;
			}
		}



        /// <summary>
        /// Add detector to port's detectorlist
        /// </summary>
        /// <param name="det">Detector object</param>
        private void AddDetector(Detector det)
		{
			if (det != null && det.GetType().ToString() == "IxviRen.Detector")
			{
                // The detector joins the port list before handlers are attached and restrictions
                // are loaded.
                det.Port.detectorList.AddLast(det);

				det.AddEventHandler();
				det.WriteParamSucceeded += new Detector.WriteParamSucceededEventHandler(det_WriteParamSucceeded);
				det.OnlineStatusChanged += new Detector.OnlineStatusChangedEventHandler(det_OnlineStatusChanged);
				// Check for DevUpdate restrictions.
				try
				{
					if (det.LoadRestrictions())
					{
						StringBuilder commaseparatedIDs = new StringBuilder();
						// The restricted IDs are logged as a list, e.g. 3, 7, 12.
						var temp = det.GetRestrictedIDs();
						int[] arr = temp.ToArray();
						for (int i = 0; i < arr.Length; i++)
						{
							commaseparatedIDs.Append(arr[i]);
							if (i < arr.Length - 1)
							{
								commaseparatedIDs.Append(", ");
							}
						}
						_eventLog.Add(this, string.Format("MainForm::AddDetector - detector ({0}) subject to restrictions on uniqueID(s) {1}",det.BHDeviceSNString,commaseparatedIDs));
					}
				}
				catch (System.Security.SecurityException s)
				{
					// The exception message is treated as the path of the restriction file. It is
					// split into file name and folder for the message.
					string restrictionFileName = System.IO.Path.GetFileName(s.Message);
					string dir = System.IO.Path.GetDirectoryName(s.Message);
					MessageBox.Show(
						string.Format(Resources.String442, new object[]{ restrictionFileName, dir, Environment.NewLine,s.InnerException.Message} ),
						Resources.String100);
				}
			}
		}

		/// <summary>
		/// Invoked when the properties dialog needs to be open.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void toolStripMenuItemDetectorProperties_Click(object sender, EventArgs e)
		{
			Detector det = treeView1.SelectedNode.Tag as Detector;

			GUIFunctionManager.Functions denyreason;

			if (det.Port.GUIDialogPermissionManager.checkAndUse(GUIFunctionManager.Functions.DetectorProperties,
				out denyreason)
				)
			{
				propertiesDetector propertiesDlg = 
					new propertiesDetector(det.Port, det, UserLevelManager.userLevel);
				propertiesDlg.Location = WindowPosAndSize.GetLocation(this, propertiesDlg);
				propertiesDlg.Text = string.Format(Resources.String691, det.IDOfDetector, det.Port.ToString());
				propertiesDlg.Owner = this;
				propertiesDlg.Show();
				// pd_Disposed releases the DetectorProperties permission when the dialog goes
				// away. It is one per port.
				propertiesDlg.Disposed += new EventHandler(pd_Disposed);
			}
			else
			{
				DisplayErrorMessage(denyreason, det.Port);
			}
		}

		private void pd_Disposed(object sender, EventArgs e)
		{
			(sender as propertiesDetector).Disposed -= new EventHandler(pd_Disposed);
			(sender as propertiesDetector).Port.GUIDialogPermissionManager.Release(GUIFunctionManager.Functions.DetectorProperties);
		}

		/// <summary>
		/// Invoked when the main menu requests the camera window to be
		/// instantiated.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void toolStripMenuItemDetectorVideo_click(object sender, EventArgs e)
		{
			COMPort port = FindOwningPort(treeView1.SelectedNode);
			Detector det = treeView1.SelectedNode.Tag as Detector;

			if (port != null && det != null)
			{
				GUIFunctionManager.Functions reason;
				if (port.GUIDialogPermissionManager.checkAndUse(GUIFunctionManager.Functions.CameraDialog, out reason))
				{
					// The permission is released before returning, so the camera dialog can be
					// requested again once the ini file is loaded.
					if (det.IniFile.IniFileStatus != IniFile.Status.IsFull)
					{
						System.Windows.Forms.MessageBox.Show(string.Format(Resources.String224, Environment.NewLine), Resources.String100);
						port.GUIDialogPermissionManager.Release(GUIFunctionManager.Functions.CameraDialog);
						return;
					}

					// The title uses the parent node's Tag to show which port the detector is
					// connected to.
					CameraDialog cdlg = new CameraDialog(det, _userLevelManager);
					// Use the parent node of this node to visualize at which port it was connected.
					cdlg.Text = Resources.String230 + " " + 
						string.Format(Resources.String351, 
						det.ToString(),
						treeView1.SelectedNode.Parent.Tag );
					cdlg.Owner = this;
					cdlg.Cursor = Cursors.WaitCursor;
					cdlg.Location = WindowPosAndSize.GetLocation(this, cdlg);
					cdlg.Show();
					// The dialog is tracked in _kidforms. cdlg_Disposed is subscribed to handle
					// its closing.
					cdlg.Disposed += new EventHandler(cdlg_Disposed);
					_kidforms.Add(cdlg);
				}
				else
				{
					DisplayErrorMessage(reason, port);
				}
			}
		}
	}
}
