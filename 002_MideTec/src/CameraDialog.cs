/*
 * Implements a Windows Forms dialog for a detector's camera: it shows the latest picture, mirrors
 * the camera's status flags and lets the user edit picture dimension, packet size, periodic
 * capture with watermarks, trigger sources and the capture folder. On load it copies the camera's
 * settings into the controls while change tracking is suppressed, then subscribes to camera
 * events. Those handlers update controls through helper pairs that check InvokeRequired and
 * marshal the call with Invoke when needed. Each edit runs GUIChanged, which compares the controls
 * with the camera's current values to set the dirty flag that relabels the OK button, and
 * ApplyValues writes the controls back to the camera. Closing aborts a pending take-and-load and
 * detaches the camera, user-level and paint handlers.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using MideTec.Properties;
using IxviRen;
using System.IO;


namespace MideTec
{
	public class CameraDialog : Form
	{
		/// <summary>
		/// Delegate types for the Invoke-based helpers below; each matches the signature of its *CB
		/// method so a call can be replayed on the control's UI thread.
		/// </summary>
		delegate void CheckRadioButtonDelegate(RadioButton rb, bool isChecked);

		delegate void EnableControlDelegate(Control c, bool enabled);

		private delegate void MakeControlVisibleDelegate(Control c, bool visible);

		private delegate void ProgressUpdateDelegate(ProgressBar pb, int value);

		delegate void SetCheckBoxDelegate(CheckBox c, bool isChecked);

		delegate void SetControlSizeDelegate(Control c, System.Drawing.Size s);

		delegate void SetControlTextDelegate(Control c, string text);

		/// <summary>
		/// Capture intervals in minutes, indexed in the same order as the items FillComboBox adds,
		/// so a combo index maps straight to an interval (index 4 is 60 minutes).
		/// </summary>
		int[] cIntervalsByIndex = new int[10] {
			5,
			10,
			15,
			30,
			60,
			120,
			180,
			360,
			720,
			1440
		};

		private Detector _det;

		private UserLevelManager _ulm;

		private Camera _camera;

		System.Drawing.Image _img;

		/// <summary>
		/// True when any control differs from the camera's current value; it drives the OK button
		/// label and decides whether OK and Cancel apply or just close.
		/// </summary>
		private bool _dirty;

		/// <summary>
		/// Set while the load handler fills the controls so that the CheckedChanged and
		/// SelectedIndexChanged events raised by that filling do not run GUIChanged.
		/// </summary>
		private bool _ignoreChanges;

		/// <summary>
		/// Set when a take-and-load is started and cleared when the picture arrives; if still set
		/// when the dialog closes, the camera operation is aborted.
		/// </summary>
		private bool _initiateCapNLoadPicture;

		private IContainer components;

		private Panel panel1;

		private ProgressBar progBarPicLoad;

		private CheckBox checkBoxOnline;

		private CheckBox checkBoxBusy;

		private CheckBox checkBoxError;

		private CheckBox checkBoxReady;

		private Button buttonTakePic;

		private GroupBox groupBox1;

		private Button buttonInitialize;

		private Button btnReleasePic;

		private Button btnResetComm;

		private Button btnResetCam;

		private Button btnGetStatus;

		private Button btnLoadPic;

		private RadioButton rb160x120;

		private RadioButton rb320x240;

		private RadioButton rb640x480;

		private GroupBox grpDimension;

		private GroupBox grpPaketSize;

		private RadioButton rb128bytes;

		private RadioButton rb64bytes;

		private GroupBox grpPicture;

		private GroupBox grpLocalSettings;

		private CheckBox chkBoxCaptureLocally;

		private Button btnBrowseDirectory;

		private TextBox txtPath;

		private Label lblPath;

		private CheckBox chkBoxWatermarkVehicleData;

		private CheckBox chkBoxWatermarkDetectorID;

		private CheckBox chkBoxWatermarkTimeStamp;

		private CheckBox chkBoxUseWatermark;

		private ComboBox cbIntervals;

		private Button btnOK;

		private Button btnDefault;

		private Button btnCancel;

		private Button btnMore;

		private GroupBox grpTrafficTrigger;

		private CheckBox chkUserWWDAsTrigger;

		private CheckBox chkUseQueueAsTrigger;

		private CheckBox chkUseTrafficAlarmTrigger;

		private ContextMenuStrip contextMenuPicture;

		private HelpProvider helpProvider1;

		private GroupBox groupBox3;

		private CheckBox chkBoxWatermarkSiteName;

		private Button btnTakePicAndLoadIt;

		/// <summary>
		/// Gives the detector's port, or null when no detector is held.
		/// </summary>
		public COMPort Port
		{
			get
			{
				if (_det != null) {
					return _det.Port;
				}
				return null;
			}
		}

		/// <summary>
		/// The detector must be non-null: its camera is read here and Localize builds the window
		/// title from the detector and its port.
		/// </summary>
		public CameraDialog(Detector det, UserLevelManager ulm)
		{
			InitializeComponent();
			_det = det;
			_ulm = ulm;
			_camera = det.Camera;
			Localize();
		}

		/// <summary>
		/// With no camera the dialog shows a message, unhooks itself so it cannot run again, and
		/// closes.
		/// </summary>
		private void CameraDialog_Load(object sender, EventArgs e)
		{
			if (_camera == null) {
				MessageBox.Show(Resources.String265, Resources.String100);
				Load -= CameraDialog_Load;
				Close();
			} else {
				// Suppress dirty tracking until every control reflects the camera; it is
				// re-enabled at the end of this branch.
				_ignoreChanges = true;
				_initiateCapNLoadPicture = false;
				Icon = Resources.tbicon;

				btnMore.Visible = UserLevelManager.userLevel == UserLevel.Engineer;
				_ulm.UserLevelChanged += _ulm_UserLevelChanged;

				this.Cursor = Cursors.Default;
				_dirty = false;

				panel1.BackgroundImageLayout = ImageLayout.Center;
				var icon = Resources.refresh;
				panel1.BackgroundImage = icon.ToBitmap();

				progBarPicLoad.Visible = false;
				progBarPicLoad.Minimum = 0;
				progBarPicLoad.Maximum = 100;
				progBarPicLoad.Value = 0;
				// The take item is added first and the save item second; cam_PictureArrived
				// enables the save item by index 1, so this order must be kept.
				ContextMenu cm = new ContextMenu();
				MenuItem miTakePic = new MenuItem(Resources.String302), miSavePic = new MenuItem(string.Format(Resources.String303, Resources.String250));
				cm.MenuItems.Add(miTakePic);
				cm.MenuItems.Add(miSavePic);
				// Saving stays disabled until a picture exists, either copied from the camera just
				// below or delivered by cam_PictureArrived.
				miSavePic.Enabled = false;
				panel1.ContextMenu = cm;
				miTakePic.Click += buttonTakePic_Click;
				miSavePic.Click += cmPicSave_Click;
				btnTakePicAndLoadIt.Text = Resources.String302;
				btnTakePicAndLoadIt.Click += BtnTakePicAndLoadIt_Click;

				// Handlers are attached before Initialize and QueryCameraSettings so that events
				// those calls raise already reach the controls.
				SetupHandlers(_camera);

				_camera.Initialize(false);

				FillComboBox(_camera.AutoCaptureInterval);

				_camera.QueryCameraSettings();
				UpdateGUIComponents();

				if (null != _camera.MostRecentPicture) {
					// The dialog paints from its own clone, so it keeps a separate copy from the
					// camera's most recent picture.
					_img = (Image)_camera.MostRecentPicture.Clone();
					panel1.Invalidate();
					miSavePic.Enabled = true;
				}

				_ignoreChanges = false;
			}
		}

		/// <summary>
		/// Hides its own button until cam_PictureArrived shows it again, so one capture runs at a
		/// time from this button.
		/// </summary>
		void BtnTakePicAndLoadIt_Click(object sender, EventArgs e)
		{
			((Button)sender).Visible = false;
			_initiateCapNLoadPicture = true;
			_camera.TakeNLoadPicture();
		}

		void cmPicSave_Click(object sender, EventArgs e)
		{
			_camera.StorePictureOnDisk((Bitmap)_img);
		}

		/// <summary>
		/// May be raised from another thread, hence the Invoke-based helpers; non-engineers get the
		/// window shrunk back to 555 wide with the extra button hidden.
		/// </summary>
		void _ulm_UserLevelChanged(object o, UserLevel newLevel)
		{
			if (newLevel == UserLevel.Engineer) {
				MakeControlVisible(btnMore, true);
				SetControlText(btnMore, ">");
			}
			else {
				SetControlSize(this, new System.Drawing.Size(555, this.Size.Height));
				MakeControlVisible(btnMore, false);
			}
		}

		/// <summary>
		/// Fills the ten interval items, then selects the one whose minutes equal the given span. A
		/// span with no match, including zero when capture is off, falls back to index 0; e.g. 120
		/// minutes selects index 5.
		/// </summary>
		void FillComboBox(TimeSpan ts)
		{
			cbIntervals.Items.Add(Resources.String254);
			cbIntervals.Items.Add(Resources.String255);
			cbIntervals.Items.Add(Resources.String256);
			cbIntervals.Items.Add(Resources.String257);
			cbIntervals.Items.Add(Resources.String258);
			cbIntervals.Items.Add(Resources.String259);
			cbIntervals.Items.Add(Resources.String260);
			cbIntervals.Items.Add(Resources.String261);
			cbIntervals.Items.Add(Resources.String262);
			cbIntervals.Items.Add(Resources.String263);

			int i = 0;
			for (int n = 0; n < cIntervalsByIndex.Length; n++) {
				// TotalMinutes is truncated to int, so a span of 59.9 minutes compares as 59 and
				// matches nothing.
				if (cIntervalsByIndex[n] == (int)ts.TotalMinutes) {
					i = n;
					break;
				}
			}

			cbIntervals.SelectedIndex = i;
		}

		void UpdateGUIComponents()	// .. get values from camera
		{
			// Any dimension other than the two named ones shows as 320x240, matching the default
			// branch in ApplyValues.
			switch (_camera.PictureDimension) {
				case Camera.PictureDimensionEnum.Dim_160_120:
					rb160x120.Checked = true;
					break;
				case Camera.PictureDimensionEnum.Dim_640_480:
					rb640x480.Checked = true;
					break;
				default:
					rb320x240.Checked = true;
					break;
			}

			switch (_camera.FrameSize) {
				case Camera.FrameSizeEnum.Size_128_Bytes:
					rb128bytes.Checked = true;
					break;
				default:
					rb64bytes.Checked = true;
					break;
			}

			// A non-zero trigger value turns the master trigger box on and enables the two source
			// boxes; each source box is then set only if its flag bit is present.
			if (_camera.Trigger > 0) {
				this.chkUseTrafficAlarmTrigger.Checked = true;
				UpdateTriggerCheckBoxes(true);

				if ((_camera.Trigger & Camera.TriggerEnum.Queue) == Camera.TriggerEnum.Queue) {
					this.chkUseQueueAsTrigger.Checked = true;
				}
				if ((_camera.Trigger & Camera.TriggerEnum.WWDButton) == Camera.TriggerEnum.WWDButton) {
					this.chkUserWWDAsTrigger.Checked = true;
				}
			}

			this.chkBoxCaptureLocally.Checked = _camera.CapturePeriodically;
			this.chkBoxUseWatermark.Checked = _camera.UseWatermark;
			this.chkBoxWatermarkTimeStamp.Checked = ((_camera.Watermark & Camera.Watermarks.TimeStamp) == Camera.Watermarks.TimeStamp);
			this.chkBoxWatermarkDetectorID.Checked = ((_camera.Watermark & Camera.Watermarks.DeviceID) == Camera.Watermarks.DeviceID);
			// The vehicle-data box is always shown unchecked here and is always disabled in
			// UpdateCheckBoxes.
			this.chkBoxWatermarkVehicleData.Checked = false;
			this.chkBoxWatermarkSiteName.Checked = ((_camera.Watermark & Camera.Watermarks.SiteName) == Camera.Watermarks.SiteName);
			this.txtPath.Text = _camera.CapturedPicturesFolder.FullName;

			this.checkBoxBusy.Checked = _camera.IsBusy;
			this.checkBoxError.Checked = _camera.HasError;
			this.checkBoxOnline.Checked = _camera.IsOnline;
			this.checkBoxReady.Checked = _camera.PictureReady;

			// Enabling depends on the checked states just set, so these calls come after all boxes
			// are filled.
			UpdateCheckBoxes(this.chkBoxCaptureLocally.Checked);
			UpdateCapturePathControls();	
		}

		/// <summary>
		/// Also wired to the use-watermark box, so toggling it re-evaluates which watermark detail
		/// boxes are enabled.
		/// </summary>
		private void chkBoxCaptureLocally_CheckStateChanged(object sender, EventArgs e)
		{
			UpdateCheckBoxes(this.chkBoxCaptureLocally.Checked);
			UpdateCapturePathControls();
			GUIChanged(sender, e);
		}

		void UpdateTriggerCheckBoxes(bool active)
		{
			EnableControl(this.chkUseQueueAsTrigger, active);
			EnableControl(this.chkUserWWDAsTrigger, active);
		}

		/// <summary>
		/// Interval and use-watermark need local capture; the watermark detail boxes need local
		/// capture and the use-watermark box checked.
		/// </summary>
		void UpdateCheckBoxes(bool captureLocally)
		{
			this.cbIntervals.Enabled = captureLocally;
			this.chkBoxUseWatermark.Enabled = captureLocally;
			this.chkBoxWatermarkDetectorID.Enabled = captureLocally && this.chkBoxUseWatermark.Checked;
			this.chkBoxWatermarkTimeStamp.Enabled = captureLocally && this.chkBoxUseWatermark.Checked;
			this.chkBoxWatermarkVehicleData.Enabled = false;
			this.chkBoxWatermarkSiteName.Enabled = captureLocally && this.chkBoxUseWatermark.Checked;
		}
        // monitor camera status too
		void SetupHandlers(Camera cam)
		{
			cam.CameraBusy += cam_CameraBusy;
			cam.CameraError += cam_CameraError;
            cam.CameraOnlineStatusUpdate += cam_CameraOnlineStatusUpdate;
			cam.CameraPictureReady += cam_CameraPictureReady;
            cam.PictureArrived += cam_PictureArrived;
            cam.LoadPictureProgressUpdate += cam_LoadPictureProgressUpdate;
            cam.FrameSizeChanged += cam_FrameSizeChanged;
            cam.PictureDimensionChanged += cam_PictureDimensionChanged;
            cam.TriggerChanged += cam_TriggerChanged;
            panel1.Paint += panel1_Paint;
		}

        /// <summary>
        /// Setting the boxes raises CheckedChanged, which runs GUIChanged against the camera's new
        /// value; the dirty flag is saved first and restored afterwards so a camera-side change
        /// does not alter the user's pending-edit state.
        /// </summary>
        void cam_TriggerChanged(object sender, Camera.TriggerEnum newTrigger)
        {
            bool saveDirty = _dirty;
            SetCheckBox(this.chkUseTrafficAlarmTrigger, newTrigger > 0);
            UpdateTriggerCheckBoxes(newTrigger > 0);
            SetCheckBox(this.chkUseQueueAsTrigger, (newTrigger & Camera.TriggerEnum.Queue) == Camera.TriggerEnum.Queue);
            SetCheckBox(this.chkUserWWDAsTrigger, (newTrigger & Camera.TriggerEnum.WWDButton) == Camera.TriggerEnum.WWDButton);
            _dirty = saveDirty;
            ApplyDirtyStateToButtonLabel(saveDirty);
        }

        /// <summary>
        /// Same save-and-restore of the dirty flag as cam_TriggerChanged, for the picture dimension
        /// radio buttons.
        /// </summary>
        void cam_PictureDimensionChanged( object sender, Camera.PictureDimensionEnum newDim )
        {
            bool saveDirty = _dirty;
            if( newDim == Camera.PictureDimensionEnum.Dim_160_120 )
            {
                CheckRadioButton( rb160x120, true );
            }
            else if( newDim == Camera.PictureDimensionEnum.Dim_640_480 )
            {
                CheckRadioButton( rb640x480, true );
            }
            else
            {
                CheckRadioButton( rb320x240, true );
            }
            _dirty = saveDirty;
            ApplyDirtyStateToButtonLabel( saveDirty );
        }

        /// <summary>
        /// Same save-and-restore of the dirty flag, for the packet size radio buttons.
        /// </summary>
        void cam_FrameSizeChanged( object sender, Camera.FrameSizeEnum framesize )
        {
            bool saveDirty = _dirty;
            if( framesize == Camera.FrameSizeEnum.Size_128_Bytes )
            {
                CheckRadioButton( rb128bytes, true );
            }
            else
            {
                CheckRadioButton( rb64bytes, true );
            }

            _dirty = saveDirty;
            ApplyDirtyStateToButtonLabel( saveDirty );
        }

		/// <summary>
		/// The first update of a load shows the bar and disables the dimension and trigger groups;
		/// a value of -1 resets the bar to 0 and hides it, any other value is shown as the
		/// percentage.
		/// </summary>
		void cam_LoadPictureProgressUpdate(object sender, int percentage)
		{
			if (!progBarPicLoad.Visible) {
				MakeControlVisible(progBarPicLoad, true);
				SetEnableWhilePicLoad(false);
			}
			if (percentage == -1) {
				ProgressUpdate(progBarPicLoad, 0);
				MakeControlVisible(progBarPicLoad, false);
			}
			else {
				ProgressUpdate(progBarPicLoad, percentage);
			}
		}

		/// <summary>
		/// Each helper below runs its *CB counterpart directly on the UI thread, or through Invoke
		/// from another thread, which blocks until the UI thread has run it.
		/// </summary>
		private void MakeControlVisible(Control p, bool visible)
		{
			if (this.InvokeRequired) {
				var del = new MakeControlVisibleDelegate(MakeControlVisibleCB);
				this.Invoke(del, new object[] { p, visible });
			}
			else {
				MakeControlVisibleCB(p, visible);
			}
		}

		private void ProgressUpdate(ProgressBar b, int percentage)
		{
			if (this.InvokeRequired) {
				var del = new ProgressUpdateDelegate(ProgressUpdateCB);
				this.Invoke(del, new object[] { b, percentage });
			}
			else {
				ProgressUpdateCB(b, percentage);
			}
		}

		private void MakeControlVisibleCB(Control p, bool visible)
		{
			p.Visible = visible;
		}

		private void ProgressUpdateCB(ProgressBar pb, int percentage)
		{
			// The bar's range is 0 to 100 as set on load, so percentages outside that range are
			// not accepted by ProgressBar.Value.
			pb.Value = percentage;
		}

		void cam_CameraBusy(object sender, bool IsBusy)
		{
			SetCheckBox(this.checkBoxBusy, IsBusy);
		}

		void cam_CameraError(object sender, bool Error)
		{
			SetCheckBox(this.checkBoxError, Error);
		}
        // update status CheckBox
		void cam_CameraPictureReady(object sender, bool PictureReady)
		{
			SetCheckBox(this.checkBoxReady, PictureReady);
			EnableControl(this.btnLoadPic, PictureReady);
		}

		/// <summary>
		/// The event's value is copied unchanged into the online box.
		/// </summary>
		void cam_CameraOnlineStatusUpdate(object sender, bool Offline)
		{
			SetCheckBox(this.checkBoxOnline, Offline);
		}

		/// <summary>
		/// Clones the image so the camera can keep its own instance; then shows the take-and-load
		/// button again, enables saving, repaints and re-enables the groups disabled during
		/// loading.
		/// </summary>
		void cam_PictureArrived(object sender, Image image)
		{
            // clear flag if wasn't already in order to avoid unpleasant
            // resets of the PictureReady flag
			if (_initiateCapNLoadPicture) {
				_initiateCapNLoadPicture = false;
			}
			_img = (Image)image.Clone();
			MakeControlVisible(btnTakePicAndLoadIt, true);
			panel1.ContextMenu.MenuItems[1].Enabled = true;
			this.panel1.Invalidate();
			SetEnableWhilePicLoad(true);
		}

        // display camera picture
		void panel1_Paint(object sender, PaintEventArgs e)
		{
			// Stretches the whole picture to the panel's current size, so the aspect ratio follows
			// the panel, not the image.
			if (_img != null) {
				e.Graphics.DrawImage(_img, new Rectangle(0, 0, panel1.Width, panel1.Height),
                    new Rectangle(0, 0, _img.Width, _img.Height), GraphicsUnit.Pixel);
			}
		}

		/// <summary>
		/// Removes each of the nine camera handlers added in SetupHandlers; removal by a new
		/// delegate works because delegates to the same method on the same instance compare equal.
		/// </summary>
		void DetachFromEvents(Camera cam)
		{
			cam.CameraBusy -= new Camera.CameraBusyDelegate(cam_CameraBusy);
			cam.CameraError -= new Camera.CameraErrorDelegate(cam_CameraError);
			cam.CameraOnlineStatusUpdate -= new Camera.CameraOnlineStatusUpdateDelegate(cam_CameraOnlineStatusUpdate);
			cam.CameraPictureReady -= new Camera.CameraPictureReadyDelegate(cam_CameraPictureReady);
			cam.PictureArrived -= new Camera.PictureArrivedDelegate(cam_PictureArrived);
			cam.LoadPictureProgressUpdate -= new Camera.LoadPictureProgressUpdateDelegate(cam_LoadPictureProgressUpdate);
            cam.FrameSizeChanged -= new Camera.FrameSizeChangedDelegate(cam_FrameSizeChanged);
            cam.PictureDimensionChanged -= new Camera.PictureDimensionChangedDelegate(cam_PictureDimensionChanged);
            cam.TriggerChanged -= new Camera.TriggerChangedDelegate( cam_TriggerChanged );
		}

		/// <summary>
		/// Runs for every close path, including the early close when no camera exists, so each step
		/// checks or tolerates that case.
		/// </summary>
		protected override void OnClosed(EventArgs e)
		{
			if (_camera != null) {
				if (_initiateCapNLoadPicture) {
					_camera.Abort();
				}
				DetachFromEvents(_camera);
			}
			_ulm.UserLevelChanged -= new UserLevelManager.UserLevelChangedDelegate(_ulm_UserLevelChanged);
			panel1.Paint -= new PaintEventHandler(this.panel1_Paint);
			base.OnClosed(e);
		}

		private void buttonInitialize_Click(object sender, EventArgs e)
		{
			_camera.Initialize();
		}

		private void buttonTakePic_Click(object sender, EventArgs e)
		{
			_initiateCapNLoadPicture = true;
			_camera.TakeNLoadPicture();
		}

		/// <summary>
		/// SetCheckBox asks the form about InvokeRequired, while the other helpers ask the target
		/// control; both belong to the same UI thread here.
		/// </summary>
		private void SetCheckBox(CheckBox c, bool isChecked)
		{
			if (this.InvokeRequired) {
				var del = new SetCheckBoxDelegate(SetCheckBoxCB);
				this.Invoke(del, new object[] { c, isChecked });
			}
			else {
				SetCheckBoxCB(c, isChecked);
			}
		}

		private void SetCheckBoxCB(CheckBox c, bool isChecked)
		{
			c.Checked = isChecked;
		}

		private void CheckRadioButton(RadioButton rb, bool isChecked)
		{
			if (rb.InvokeRequired) {
				var del = new CheckRadioButtonDelegate(CheckRadioButtonCB);
				rb.Invoke(del, new object[] { rb, isChecked });
			}
			else {
				CheckRadioButtonCB(rb, isChecked);
			}
		}

		private void CheckRadioButtonCB(RadioButton rb, bool isChecked)
		{
			rb.Checked = isChecked;
		}

		private void EnableControl(Control c, bool enabled)
		{
			if (c.InvokeRequired) {
				var del = new EnableControlDelegate(EnableControlCB);
				c.Invoke(del, new object[] { c, enabled });
			}
			else {
				EnableControlCB(c, enabled);
			}
		}

		private void EnableControlCB(Control c, bool enabled)
		{
			c.Enabled = enabled;
		}

		private void btnResetCam_Click(object sender, EventArgs e)
		{
			_camera.ResetCamera();
		}

		private void btnResetComm_Click(object sender, EventArgs e)
		{
			_camera.ResetCommunication();
		}

		private void btnReleasePic_Click(object sender, EventArgs e)
		{
			_camera.ClearCameraMemory();
		}

		private void btnGetStatus_Click(object sender, EventArgs e)
		{
			_camera.GetStatus();
		}

		private void btnLoadPic_Click(object sender, EventArgs e)
		{
			_camera.LoadPicture();
		}

		/// <summary>
		/// When dirty, OK applies and stays open, resetting its label on success; only a clean form
		/// closes here.
		/// </summary>
		private void btnOK_Click(object sender, EventArgs e)
		{
			if (_dirty) {
				if (ApplyValues(false)) {
					this.btnOK.Text = Resources.String562;
					_dirty = false;
				}
			}
			else {
				// Nothing changed
				Close();
			}
		}

		/// <summary>
		/// Validates and writes the controls to the camera. A missing folder or an enabled
		/// watermark with no parts both make the result false; dimension and packet size are
		/// written only when the result is true, while the interval, watermark and trigger values
		/// are written either way.
		/// </summary>
		private bool ApplyValues(bool SaveAsDefaults)
		{
			bool result = true;

			DirectoryInfo di = new DirectoryInfo(this.txtPath.Text);
			if (!di.Exists) {
				MessageBox.Show(this.txtPath.Text + ": " + Resources.String900);
				result = false;
			}
			else {
				_camera.CapturedPicturesFolder = di;
			}

			if (chkBoxCaptureLocally.Checked) {
				// SelectedIndex is an index into cIntervalsByIndex, e.g. index 3 gives
				// TimeSpan.FromMinutes(30).
				_camera.AutoCaptureInterval = TimeSpan.FromMinutes(cIntervalsByIndex[cbIntervals.SelectedIndex]);
				_camera.UseWatermark = chkBoxUseWatermark.Checked;
				// The watermark is rebuilt from scratch: the detector-ID bit or zero, then the
				// time-stamp and site-name bits ORed in.
				_camera.Watermark = chkBoxWatermarkDetectorID.Checked ? Camera.Watermarks.DeviceID : 0;
				_camera.Watermark |= chkBoxWatermarkTimeStamp.Checked ? Camera.Watermarks.TimeStamp : 0;
				_camera.Watermark |= Camera.Watermarks.None;
				_camera.Watermark |= chkBoxWatermarkSiteName.Checked ? Camera.Watermarks.SiteName : 0;

				// The camera properties above are already set when this check fails; only
				// dimension, packet size and saving defaults are skipped.
				if (this._camera.Watermark == 0 && this.chkBoxUseWatermark.Checked) {
					MessageBox.Show(Resources.String291);
					result = false;
				}
			}
			else {
				// A zero interval is how GUIChanged later recognises local capture as switched
				// off.
				this._camera.AutoCaptureInterval = TimeSpan.Zero;
			}

			if (result) {
				if (rb160x120.Checked) {
					_camera.PictureDimension = Camera.PictureDimensionEnum.Dim_160_120;
				}
				else if (rb640x480.Checked) {
					_camera.PictureDimension = Camera.PictureDimensionEnum.Dim_640_480;
				}
				else {
					_camera.PictureDimension = Camera.PictureDimensionEnum.Dim_320_240;
				}

				if (rb128bytes.Checked) {
					_camera.FrameSize = Camera.FrameSizeEnum.Size_128_Bytes;
				}
				else {
					_camera.FrameSize = Camera.FrameSizeEnum.Size_64_Bytes;
				}
			}

			if (!chkUseTrafficAlarmTrigger.Checked) {
				_camera.Trigger = Camera.TriggerEnum.None;
			}
			else {
				// Queue and WWD button combine as flags; e.g. both checked gives Queue |
				// WWDButton.
				Camera.TriggerEnum newTrigger = Camera.TriggerEnum.None;
				if (chkUseQueueAsTrigger.Checked) {
					newTrigger = Camera.TriggerEnum.Queue;
				}
				if (chkUserWWDAsTrigger.Checked) {
					newTrigger = newTrigger | Camera.TriggerEnum.WWDButton;
				}

				// If the master trigger box is on but no source is chosen, the master box is
				// unchecked so the form matches the None trigger written below.
				if (newTrigger == Camera.TriggerEnum.None) {
					chkUseTrafficAlarmTrigger.Checked = false;
				}
				_camera.Trigger = newTrigger;
			}

			// Defaults are saved only when every validation above passed.
			if (result & SaveAsDefaults) {
				_camera.SaveAsDefault();
			}
			return result;
		}

		/// <summary>
		/// Runs from the constructor after InitializeComponent, so the texts and states set here
		/// replace the designer values.
		/// </summary>
		private void Localize()
		{
			int margin = 7;
			String useDCHM = Thread.CurrentThread.CurrentUICulture.Name;
			// Only the German UI culture gets a help file here; other cultures keep the designer's
			// help namespace.
			if (useDCHM == "de-DE") {
				helpProvider1.HelpNamespace = @"Help\DetSoftHP_de-DE.chm";
			}
			btnBrowseDirectory.Text = "...";
			btnGetStatus.Text = "get status";
			btnLoadPic.Text = "load pic";
			btnReleasePic.Text = "clr mem";
			btnResetCam.Text = "reset cam";
			btnResetComm.Text = "reset Comm";
			buttonInitialize.Text = "init cam";
			buttonTakePic.Text = "take pic";
			checkBoxBusy.Text = "busy";
			checkBoxError.Text = "error";
			checkBoxOnline.Text = "online";
			checkBoxReady.Text = "pic ready";
			groupBox1.Text = "groupBox1";
			// The 128-byte option is disabled and the whole packet size group hidden, so users can
			// change only the dimension.
			rb128bytes.Enabled = false;
			rb160x120.Enabled = true;
			grpPaketSize.Visible = false;

			grpDimension.Text = Resources.String368;
			grpLocalSettings.Text = Resources.String240;
			grpPaketSize.Text = Resources.String239;
			grpPicture.Text = Resources.String252;
			chkBoxCaptureLocally.Text = Resources.String251;
			chkBoxUseWatermark.Text = Resources.String246;
			chkBoxWatermarkDetectorID.Text = Resources.String248;
			chkBoxWatermarkTimeStamp.Text = Resources.String247;
			chkBoxWatermarkVehicleData.Text = Resources.String249;
			chkBoxWatermarkSiteName.Text = Resources.String690;
			lblPath.Text = Resources.String250;
			// Right-aligns the label to the text box with a 7 pixel gap; e.g. a text box at x=120
			// and a 40 wide label puts the label at x=73.
			Point p = new Point(this.txtPath.Location.X - this.lblPath.Size.Width - margin, this.lblPath.Location.Y);
			this.lblPath.Location = p;

			chkUseTrafficAlarmTrigger.Text = Resources.String288;
			chkUseQueueAsTrigger.Text = Resources.String119;
			chkUserWWDAsTrigger.Text = Resources.String120;

			btnOK.Text = Resources.String562;

			this.Text = Resources.String230 + ": " + _det.ToString() + "(" + _det.Port.ToString() + ")";
		}

		/// <summary>
		/// Starts the same take-and-load as the take-picture button and menu item.
		/// </summary>
		private void panel1_MouseDoubleClick(object sender, MouseEventArgs e)
		{
			_initiateCapNLoadPicture = true;
			_camera.TakeNLoadPicture();
		}

		private void btnMore_Click(object sender, EventArgs e)
		{
			// Toggles between widths 659 and 555, using 600 as the dividing line; e.g. a 555 wide
			// form grows to 659 and the button shows "<".
			if (this.Size.Width < 600) {
				var newSize = new System.Drawing.Size(659, this.Size.Height);
				this.Size = newSize;
				this.btnMore.Text = "<";
			}
			else {
				var newSize = new System.Drawing.Size(555, this.Size.Height);
				this.Size = newSize;
				this.btnMore.Text = ">";
			}
		}

		/// <summary>
		/// Yes applies but leaves the dialog open, No closes without applying, Cancel keeps
		/// editing.
		/// </summary>
		private void btnCancel_Click(object sender, EventArgs e)
		{
			if (_dirty) {
				// Changes have happened in controls
				var dlgResult = MessageBox.Show(
					string.Format(Resources.String292, Environment.NewLine),
					Resources.String293, System.Windows.Forms.MessageBoxButtons.YesNoCancel
					);

				switch (dlgResult) {
					case System.Windows.Forms.DialogResult.Yes:
						ApplyValues(false);
						break;

					case System.Windows.Forms.DialogResult.No:
						Close();
						break;

					case System.Windows.Forms.DialogResult.Cancel:
						// do nothing
						break;
				}
			}
			else {
				// Nothing changed
				Close();
			}
		}

		private void btnSetAsDefault_Click(object sender, EventArgs e)
		{
			if (ApplyValues(true)) {
				this.btnOK.Text = Resources.String562;
				_dirty = false;
			}
		}

		/// <summary>
		/// Recomputes the dirty flag from scratch against the camera's current values; each later
		/// test runs only while nothing differs yet, so the first difference found decides.
		/// </summary>
		private void GUIChanged(object sender, EventArgs e)
		{
			if (_ignoreChanges)
				return;

			_dirty = false;

			switch (_camera.PictureDimension) {
				case Camera.PictureDimensionEnum.Dim_160_120:
					_dirty |= !rb160x120.Checked;
					break;
				case Camera.PictureDimensionEnum.Dim_320_240:
					_dirty |= !rb320x240.Checked;
					break;
				case Camera.PictureDimensionEnum.Dim_640_480:
					_dirty |= !rb640x480.Checked;
					break;
			}

			if (!_dirty) {
				// Either packet size radio mismatching the camera's frame size counts as a change.
				if ((rb64bytes.Checked && (_camera.FrameSize == Camera.FrameSizeEnum.Size_128_Bytes)) ||
					(rb128bytes.Checked && (_camera.FrameSize == Camera.FrameSizeEnum.Size_64_Bytes))
					) {
					_dirty = true;
				}
			}

			if (!_dirty) {
				_dirty |= (chkUseTrafficAlarmTrigger.Checked != ((_camera.Trigger != Camera.TriggerEnum.None)) ? true : false);
			}
			if (!_dirty) {
				_dirty |= (chkUseTrafficAlarmTrigger.Checked &&
					(chkUseQueueAsTrigger.Checked != (((_camera.Trigger & Camera.TriggerEnum.Queue) == Camera.TriggerEnum.Queue) ? true : false)));
			}
			if (!_dirty) {
				_dirty |= (chkUseTrafficAlarmTrigger.Checked &&
					(chkUserWWDAsTrigger.Checked != (((_camera.Trigger & Camera.TriggerEnum.WWDButton) == Camera.TriggerEnum.WWDButton) ? true : false)));
			}
			if (!_dirty) {
				// Capture on with a non-positive camera interval, or off with a positive one,
				// counts as a change.
				if ((chkBoxCaptureLocally.Checked && (_camera.AutoCaptureInterval <= TimeSpan.Zero)) ||
					(!chkBoxCaptureLocally.Checked && (_camera.AutoCaptureInterval > TimeSpan.Zero))) {
					_dirty = true;
				}
			}
			if (!_dirty) {
				// Compares the chosen interval only when capture is on and an item is selected; a
				// SelectedIndex of -1 is skipped rather than used as an index.
				_dirty = chkBoxCaptureLocally.Checked && cbIntervals.SelectedIndex >= 0 &&
					TimeSpan.FromMinutes(cIntervalsByIndex[cbIntervals.SelectedIndex]) != _camera.AutoCaptureInterval;
			}
			if (!_dirty) {
				// Each watermark part box is compared with its bit in the camera's Watermark
				// flags.
				_dirty |= (chkBoxUseWatermark.Checked != ((_camera.Watermark != Camera.Watermarks.None) ? true : false));
				_dirty |= (chkBoxWatermarkDetectorID.Checked != (((_camera.Watermark & Camera.Watermarks.DeviceID) == Camera.Watermarks.DeviceID))) ? true : false;
				_dirty |= (chkBoxWatermarkTimeStamp.Checked != (((_camera.Watermark & Camera.Watermarks.TimeStamp) == Camera.Watermarks.TimeStamp))) ? true : false;
				_dirty |= (chkBoxWatermarkVehicleData.Checked != (((_camera.Watermark & Camera.Watermarks.VehicleData) == Camera.Watermarks.VehicleData))) ? true : false;
				_dirty |= (chkBoxWatermarkSiteName.Checked != (((_camera.Watermark & Camera.Watermarks.SiteName) == Camera.Watermarks.SiteName))) ? true : false;
			}
			if (!_dirty) {
				// The folder text is compared as an exact string with the camera folder's full
				// name.
				_dirty = _camera.CapturedPicturesFolder.FullName != this.txtPath.Text;
			}

			ApplyDirtyStateToButtonLabel(_dirty);
		}

		/// <summary>
		/// Marshals through SetControlText because it is also called from camera event handlers.
		/// </summary>
		private void ApplyDirtyStateToButtonLabel(bool formIsDirty)
		{
			if (formIsDirty)
				SetControlText(btnOK, Resources.String289);
			else
				SetControlText(btnOK, Resources.String562);
		}

		private void SetControlText(Control c, string text)
		{
			if (c.InvokeRequired) {
				var del = new SetControlTextDelegate(SetControlTextCB);
				c.Invoke(del, new object[] { c, text });
			}
			else {
				SetControlTextCB(c, text);
			}
		}

		private void SetControlTextCB(Control c, string text)
		{
			if (c != null) {
				c.Text = text;
			}
		}

		private void SetControlSize(Control c, System.Drawing.Size s)
		{
			if (c.InvokeRequired) {
				var del = new SetControlSizeDelegate(SetControlSizeCB);
				c.Invoke(del, new object[] { c, s });
			}
			else {
				SetControlSizeCB(c, s);
			}
		}

		private void SetControlSizeCB(Control c, System.Drawing.Size s)
		{
			c.Size = s;
		}

		private void chkUseTrafficAlarmTrigger_CheckedChanged(object sender, EventArgs e)
		{
			UpdateTriggerCheckBoxes(this.chkUseTrafficAlarmTrigger.Checked);
			UpdateCapturePathControls();
			GUIChanged(sender, e);
		}

		/// <summary>
		/// The folder controls are usable when local capture is on, or when the trigger box is both
		/// checked and enabled.
		/// </summary>
		private void UpdateCapturePathControls()
		{
			this.txtPath.Enabled = this.chkBoxCaptureLocally.Checked || (this.chkUseTrafficAlarmTrigger.Checked && this.chkUseTrafficAlarmTrigger.Enabled);
			this.lblPath.Enabled = this.txtPath.Enabled;
			this.btnBrowseDirectory.Enabled = this.txtPath.Enabled;
		}

		private void btnBrowseDirectory_Click(object sender, EventArgs e)
		{
			// Starts browsing from the current path text; the text box is changed only when the
			// user confirms with OK, which then raises GUIChanged through TextChanged.
			FolderBrowserDialog fbd = new FolderBrowserDialog();
			if (txtPath.Text != null) {
				fbd.SelectedPath = txtPath.Text;
			}
			fbd.ShowNewFolderButton = true;
			fbd.Description = Resources.String250;
			if (fbd.ShowDialog() == System.Windows.Forms.DialogResult.OK) {
				txtPath.Text = fbd.SelectedPath;
			}
		}

		private void cbIntervals_SelectedIndexChanged(object sender, EventArgs e)
		{
			GUIChanged(sender, e);
		}

		/// <summary>
		/// Disables or re-enables the dimension and trigger groups around a picture load so those
		/// settings are not changed mid-transfer.
		/// </summary>
		private void SetEnableWhilePicLoad(bool enable)
		{
			if (grpDimension.InvokeRequired || grpTrafficTrigger.InvokeRequired) {
				var del = new EnableControlDelegate(EnableControlCB);
				grpDimension.Invoke(del, new object[] { grpDimension, enable });
				grpTrafficTrigger.Invoke(del, new object[] { grpTrafficTrigger, enable });
			}
			else {
				EnableControlCB(grpDimension, enable);
				EnableControlCB(grpTrafficTrigger, enable);
			}
		}

		/// <summary>
		/// Disposes the designer component container along with the form.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null)) {
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Builds the control tree from the form's resources and wires the control events; Load is
		/// hooked to CameraDialog_Load here, and most radio and check boxes report to GUIChanged.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MideTec.CameraDialog));
			this.panel1 = new System.Windows.Forms.Panel();
			this.progBarPicLoad = new System.Windows.Forms.ProgressBar();
			this.checkBoxOnline = new System.Windows.Forms.CheckBox();
			this.checkBoxBusy = new System.Windows.Forms.CheckBox();
			this.checkBoxError = new System.Windows.Forms.CheckBox();
			this.checkBoxReady = new System.Windows.Forms.CheckBox();
			this.buttonTakePic = new System.Windows.Forms.Button();
			this.groupBox1 = new System.Windows.Forms.GroupBox();
			this.btnLoadPic = new System.Windows.Forms.Button();
			this.btnGetStatus = new System.Windows.Forms.Button();
			this.btnReleasePic = new System.Windows.Forms.Button();
			this.btnResetComm = new System.Windows.Forms.Button();
			this.btnResetCam = new System.Windows.Forms.Button();
			this.buttonInitialize = new System.Windows.Forms.Button();
			this.rb160x120 = new System.Windows.Forms.RadioButton();
			this.rb320x240 = new System.Windows.Forms.RadioButton();
			this.rb640x480 = new System.Windows.Forms.RadioButton();
			this.grpDimension = new System.Windows.Forms.GroupBox();
			this.grpPaketSize = new System.Windows.Forms.GroupBox();
			this.rb128bytes = new System.Windows.Forms.RadioButton();
			this.rb64bytes = new System.Windows.Forms.RadioButton();
			this.grpPicture = new System.Windows.Forms.GroupBox();
			this.grpLocalSettings = new System.Windows.Forms.GroupBox();
			this.groupBox3 = new System.Windows.Forms.GroupBox();
			this.chkBoxWatermarkSiteName = new System.Windows.Forms.CheckBox();
			this.chkBoxUseWatermark = new System.Windows.Forms.CheckBox();
			this.chkBoxWatermarkDetectorID = new System.Windows.Forms.CheckBox();
			this.chkBoxWatermarkTimeStamp = new System.Windows.Forms.CheckBox();
			this.chkBoxWatermarkVehicleData = new System.Windows.Forms.CheckBox();
			this.cbIntervals = new System.Windows.Forms.ComboBox();
			this.chkBoxCaptureLocally = new System.Windows.Forms.CheckBox();
			this.btnMore = new System.Windows.Forms.Button();
			this.btnBrowseDirectory = new System.Windows.Forms.Button();
			this.txtPath = new System.Windows.Forms.TextBox();
			this.lblPath = new System.Windows.Forms.Label();
			this.btnOK = new System.Windows.Forms.Button();
			this.btnDefault = new System.Windows.Forms.Button();
			this.btnCancel = new System.Windows.Forms.Button();
			this.grpTrafficTrigger = new System.Windows.Forms.GroupBox();
			this.chkUserWWDAsTrigger = new System.Windows.Forms.CheckBox();
			this.chkUseQueueAsTrigger = new System.Windows.Forms.CheckBox();
			this.chkUseTrafficAlarmTrigger = new System.Windows.Forms.CheckBox();
			this.contextMenuPicture = new System.Windows.Forms.ContextMenuStrip(this.components);
			this.helpProvider1 = new System.Windows.Forms.HelpProvider();
			this.btnTakePicAndLoadIt = new System.Windows.Forms.Button();
			this.groupBox1.SuspendLayout();
			this.grpDimension.SuspendLayout();
			this.grpPaketSize.SuspendLayout();
			this.grpPicture.SuspendLayout();
			this.grpLocalSettings.SuspendLayout();
			this.groupBox3.SuspendLayout();
			this.grpTrafficTrigger.SuspendLayout();
			this.SuspendLayout();
			// 
			// panel1
			// 
			resources.ApplyResources(this.panel1, "panel1");
			this.panel1.Name = "panel1";
			this.panel1.MouseDoubleClick += new System.Windows.Forms.MouseEventHandler(this.panel1_MouseDoubleClick);
			// 
			// progBarPicLoad
			// 
			resources.ApplyResources(this.progBarPicLoad, "progBarPicLoad");
			this.progBarPicLoad.Name = "progBarPicLoad";
			// 
			// checkBoxOnline
			// 
			resources.ApplyResources(this.checkBoxOnline, "checkBoxOnline");
			this.checkBoxOnline.Name = "checkBoxOnline";
			this.checkBoxOnline.UseVisualStyleBackColor = true;
			// 
			// checkBoxBusy
			// 
			resources.ApplyResources(this.checkBoxBusy, "checkBoxBusy");
			this.checkBoxBusy.Name = "checkBoxBusy";
			this.checkBoxBusy.UseVisualStyleBackColor = true;
			// 
			// checkBoxError
			// 
			resources.ApplyResources(this.checkBoxError, "checkBoxError");
			this.checkBoxError.Name = "checkBoxError";
			this.checkBoxError.UseVisualStyleBackColor = true;
			// 
			// checkBoxReady
			// 
			resources.ApplyResources(this.checkBoxReady, "checkBoxReady");
			this.checkBoxReady.Name = "checkBoxReady";
			this.checkBoxReady.UseVisualStyleBackColor = true;
			// 
			// buttonTakePic
			// 
			resources.ApplyResources(this.buttonTakePic, "buttonTakePic");
			this.buttonTakePic.Name = "buttonTakePic";
			this.buttonTakePic.UseVisualStyleBackColor = true;
			this.buttonTakePic.Click += new System.EventHandler(this.buttonTakePic_Click);
			// 
			// groupBox1
			// 
			this.groupBox1.Controls.Add(this.btnLoadPic);
			this.groupBox1.Controls.Add(this.btnGetStatus);
			this.groupBox1.Controls.Add(this.btnReleasePic);
			this.groupBox1.Controls.Add(this.btnResetComm);
			this.groupBox1.Controls.Add(this.btnResetCam);
			this.groupBox1.Controls.Add(this.buttonInitialize);
			this.groupBox1.Controls.Add(this.checkBoxOnline);
			this.groupBox1.Controls.Add(this.checkBoxBusy);
			this.groupBox1.Controls.Add(this.buttonTakePic);
			this.groupBox1.Controls.Add(this.checkBoxError);
			this.groupBox1.Controls.Add(this.checkBoxReady);
			resources.ApplyResources(this.groupBox1, "groupBox1");
			this.groupBox1.Name = "groupBox1";
			this.groupBox1.TabStop = false;
			// 
			// btnLoadPic
			// 
			resources.ApplyResources(this.btnLoadPic, "btnLoadPic");
			this.btnLoadPic.Name = "btnLoadPic";
			this.btnLoadPic.UseVisualStyleBackColor = true;
			this.btnLoadPic.Click += new System.EventHandler(this.btnLoadPic_Click);
			// 
			// btnGetStatus
			// 
			resources.ApplyResources(this.btnGetStatus, "btnGetStatus");
			this.btnGetStatus.Name = "btnGetStatus";
			this.btnGetStatus.UseVisualStyleBackColor = true;
			this.btnGetStatus.Click += new System.EventHandler(this.btnGetStatus_Click);
			// 
			// btnReleasePic
			// 
			resources.ApplyResources(this.btnReleasePic, "btnReleasePic");
			this.btnReleasePic.Name = "btnReleasePic";
			this.btnReleasePic.UseVisualStyleBackColor = true;
			this.btnReleasePic.Click += new System.EventHandler(this.btnReleasePic_Click);
			// 
			// btnResetComm
			// 
			resources.ApplyResources(this.btnResetComm, "btnResetComm");
			this.btnResetComm.Name = "btnResetComm";
			this.btnResetComm.UseVisualStyleBackColor = true;
			this.btnResetComm.Click += new System.EventHandler(this.btnResetComm_Click);
			// 
			// btnResetCam
			// 
			resources.ApplyResources(this.btnResetCam, "btnResetCam");
			this.btnResetCam.Name = "btnResetCam";
			this.btnResetCam.UseVisualStyleBackColor = true;
			this.btnResetCam.Click += new System.EventHandler(this.btnResetCam_Click);
			// 
			// buttonInitialize
			// 
			resources.ApplyResources(this.buttonInitialize, "buttonInitialize");
			this.buttonInitialize.Name = "buttonInitialize";
			this.buttonInitialize.UseVisualStyleBackColor = true;
			this.buttonInitialize.Click += new System.EventHandler(this.buttonInitialize_Click);
			// 
			// rb160x120
			// 
			resources.ApplyResources(this.rb160x120, "rb160x120");
			this.rb160x120.Name = "rb160x120";
			this.rb160x120.TabStop = true;
			this.rb160x120.UseVisualStyleBackColor = true;
			this.rb160x120.CheckedChanged += new System.EventHandler(this.GUIChanged);
			// 
			// rb320x240
			// 
			resources.ApplyResources(this.rb320x240, "rb320x240");
			this.rb320x240.Name = "rb320x240";
			this.rb320x240.TabStop = true;
			this.rb320x240.UseVisualStyleBackColor = true;
			this.rb320x240.CheckedChanged += new System.EventHandler(this.GUIChanged);
			// 
			// rb640x480
			// 
			resources.ApplyResources(this.rb640x480, "rb640x480");
			this.rb640x480.Name = "rb640x480";
			this.rb640x480.TabStop = true;
			this.rb640x480.UseVisualStyleBackColor = true;
			this.rb640x480.CheckedChanged += new System.EventHandler(this.GUIChanged);
			// 
			// grpDimension
			// 
			this.grpDimension.Controls.Add(this.rb160x120);
			this.grpDimension.Controls.Add(this.rb640x480);
			this.grpDimension.Controls.Add(this.rb320x240);
			resources.ApplyResources(this.grpDimension, "grpDimension");
			this.grpDimension.Name = "grpDimension";
			this.grpDimension.TabStop = false;
			// 
			// grpPaketSize
			// 
			this.grpPaketSize.Controls.Add(this.rb128bytes);
			this.grpPaketSize.Controls.Add(this.rb64bytes);
			resources.ApplyResources(this.grpPaketSize, "grpPaketSize");
			this.grpPaketSize.Name = "grpPaketSize";
			this.grpPaketSize.TabStop = false;
			// 
			// rb128bytes
			// 
			resources.ApplyResources(this.rb128bytes, "rb128bytes");
			this.rb128bytes.Name = "rb128bytes";
			this.rb128bytes.TabStop = true;
			this.rb128bytes.Text = MideTec.Properties.Resources.String245;
			this.rb128bytes.UseVisualStyleBackColor = true;
			this.rb128bytes.CheckedChanged += new System.EventHandler(this.GUIChanged);
			// 
			// rb64bytes
			// 
			resources.ApplyResources(this.rb64bytes, "rb64bytes");
			this.rb64bytes.Name = "rb64bytes";
			this.rb64bytes.TabStop = true;
			this.rb64bytes.Text = MideTec.Properties.Resources.String244;
			this.rb64bytes.UseVisualStyleBackColor = true;
			this.rb64bytes.CheckedChanged += new System.EventHandler(this.GUIChanged);
			// 
			// grpPicture
			// 
			this.grpPicture.Controls.Add(this.btnTakePicAndLoadIt);
			this.grpPicture.Controls.Add(this.grpPaketSize);
			this.grpPicture.Controls.Add(this.progBarPicLoad);
			this.grpPicture.Controls.Add(this.panel1);
			resources.ApplyResources(this.grpPicture, "grpPicture");
			this.grpPicture.Name = "grpPicture";
			this.helpProvider1.SetShowHelp(this.grpPicture, ((bool)(resources.GetObject("grpPicture.ShowHelp"))));
			this.grpPicture.TabStop = false;
			// 
			// grpLocalSettings
			// 
			this.grpLocalSettings.Controls.Add(this.groupBox3);
			this.grpLocalSettings.Controls.Add(this.cbIntervals);
			this.grpLocalSettings.Controls.Add(this.chkBoxCaptureLocally);
			resources.ApplyResources(this.grpLocalSettings, "grpLocalSettings");
			this.grpLocalSettings.Name = "grpLocalSettings";
			this.grpLocalSettings.TabStop = false;
			// 
			// groupBox3
			// 
			this.groupBox3.Controls.Add(this.chkBoxWatermarkSiteName);
			this.groupBox3.Controls.Add(this.chkBoxUseWatermark);
			this.groupBox3.Controls.Add(this.chkBoxWatermarkDetectorID);
			this.groupBox3.Controls.Add(this.chkBoxWatermarkTimeStamp);
			this.groupBox3.Controls.Add(this.chkBoxWatermarkVehicleData);
			resources.ApplyResources(this.groupBox3, "groupBox3");
			this.groupBox3.Name = "groupBox3";
			this.groupBox3.TabStop = false;
			// 
			// chkBoxWatermarkSiteName
			// 
			resources.ApplyResources(this.chkBoxWatermarkSiteName, "chkBoxWatermarkSiteName");
			this.chkBoxWatermarkSiteName.Name = "chkBoxWatermarkSiteName";
			this.helpProvider1.SetShowHelp(this.chkBoxWatermarkSiteName, ((bool)(resources.GetObject("chkBoxWatermarkSiteName.ShowHelp"))));
			this.chkBoxWatermarkSiteName.UseVisualStyleBackColor = true;
			this.chkBoxWatermarkSiteName.CheckedChanged += new System.EventHandler(this.GUIChanged);
			// 
			// chkBoxUseWatermark
			// 
			resources.ApplyResources(this.chkBoxUseWatermark, "chkBoxUseWatermark");
			this.chkBoxUseWatermark.Name = "chkBoxUseWatermark";
			this.chkBoxUseWatermark.Text = MideTec.Properties.Resources.String246;
			this.chkBoxUseWatermark.UseVisualStyleBackColor = true;
			this.chkBoxUseWatermark.CheckedChanged += new System.EventHandler(this.chkBoxCaptureLocally_CheckStateChanged);
			// 
			// chkBoxWatermarkDetectorID
			// 
			resources.ApplyResources(this.chkBoxWatermarkDetectorID, "chkBoxWatermarkDetectorID");
			this.chkBoxWatermarkDetectorID.Name = "chkBoxWatermarkDetectorID";
			this.chkBoxWatermarkDetectorID.Text = MideTec.Properties.Resources.String248;
			this.chkBoxWatermarkDetectorID.UseVisualStyleBackColor = true;
			this.chkBoxWatermarkDetectorID.CheckedChanged += new System.EventHandler(this.GUIChanged);
			// 
			// chkBoxWatermarkTimeStamp
			// 
			resources.ApplyResources(this.chkBoxWatermarkTimeStamp, "chkBoxWatermarkTimeStamp");
			this.chkBoxWatermarkTimeStamp.Name = "chkBoxWatermarkTimeStamp";
			this.chkBoxWatermarkTimeStamp.Text = MideTec.Properties.Resources.String247;
			this.chkBoxWatermarkTimeStamp.UseVisualStyleBackColor = true;
			this.chkBoxWatermarkTimeStamp.CheckedChanged += new System.EventHandler(this.GUIChanged);
			// 
			// chkBoxWatermarkVehicleData
			// 
			resources.ApplyResources(this.chkBoxWatermarkVehicleData, "chkBoxWatermarkVehicleData");
			this.chkBoxWatermarkVehicleData.Name = "chkBoxWatermarkVehicleData";
			this.chkBoxWatermarkVehicleData.Text = MideTec.Properties.Resources.String249;
			this.chkBoxWatermarkVehicleData.UseVisualStyleBackColor = true;
			this.chkBoxWatermarkVehicleData.CheckedChanged += new System.EventHandler(this.GUIChanged);
			// 
			// cbIntervals
			// 
			this.cbIntervals.FormattingEnabled = true;
			resources.ApplyResources(this.cbIntervals, "cbIntervals");
			this.cbIntervals.Name = "cbIntervals";
			this.cbIntervals.SelectedIndexChanged += new System.EventHandler(this.cbIntervals_SelectedIndexChanged);
			// 
			// chkBoxCaptureLocally
			// 
			resources.ApplyResources(this.chkBoxCaptureLocally, "chkBoxCaptureLocally");
			this.chkBoxCaptureLocally.Name = "chkBoxCaptureLocally";
			this.chkBoxCaptureLocally.Text = MideTec.Properties.Resources.String251;
			this.chkBoxCaptureLocally.UseVisualStyleBackColor = true;
			this.chkBoxCaptureLocally.CheckedChanged += new System.EventHandler(this.chkBoxCaptureLocally_CheckStateChanged);
			// 
			// btnMore
			// 
			resources.ApplyResources(this.btnMore, "btnMore");
			this.btnMore.Name = "btnMore";
			this.btnMore.UseVisualStyleBackColor = true;
			this.btnMore.Click += new System.EventHandler(this.btnMore_Click);
			// 
			// btnBrowseDirectory
			// 
			resources.ApplyResources(this.btnBrowseDirectory, "btnBrowseDirectory");
			this.btnBrowseDirectory.Name = "btnBrowseDirectory";
			this.btnBrowseDirectory.UseVisualStyleBackColor = true;
			this.btnBrowseDirectory.Click += new System.EventHandler(this.btnBrowseDirectory_Click);
			// 
			// txtPath
			// 
			resources.ApplyResources(this.txtPath, "txtPath");
			this.txtPath.Name = "txtPath";
			this.txtPath.TextChanged += new System.EventHandler(this.GUIChanged);
			// 
			// lblPath
			// 
			resources.ApplyResources(this.lblPath, "lblPath");
			this.lblPath.Name = "lblPath";
			// 
			// btnOK
			// 
			this.btnOK.DialogResult = System.Windows.Forms.DialogResult.OK;
			resources.ApplyResources(this.btnOK, "btnOK");
			this.btnOK.Name = "btnOK";
			this.btnOK.Text = Resources.String102;
			this.btnOK.UseVisualStyleBackColor = true;
			this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
			// 
			// btnDefault
			// 
			this.btnDefault.DialogResult = System.Windows.Forms.DialogResult.OK;
			resources.ApplyResources(this.btnDefault, "btnDefault");
			this.btnDefault.Name = "btnDefault";
			this.btnDefault.Text = Resources.String264;
			this.btnDefault.UseVisualStyleBackColor = true;
			this.btnDefault.Click += new System.EventHandler(this.btnSetAsDefault_Click);
			// 
			// btnCancel
			// 
			this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			resources.ApplyResources(this.btnCancel, "btnCancel");
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.Text = Resources.String101;
			this.btnCancel.UseVisualStyleBackColor = true;
			this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
			// 
			// grpTrafficTrigger
			// 
			this.grpTrafficTrigger.Controls.Add(this.chkUserWWDAsTrigger);
			this.grpTrafficTrigger.Controls.Add(this.chkUseQueueAsTrigger);
			this.grpTrafficTrigger.Controls.Add(this.chkUseTrafficAlarmTrigger);
			resources.ApplyResources(this.grpTrafficTrigger, "grpTrafficTrigger");
			this.grpTrafficTrigger.Name = "grpTrafficTrigger";
			this.grpTrafficTrigger.TabStop = false;
			// 
			// chkUserWWDAsTrigger
			// 
			resources.ApplyResources(this.chkUserWWDAsTrigger, "chkUserWWDAsTrigger");
			this.chkUserWWDAsTrigger.Name = "chkUserWWDAsTrigger";
			this.chkUserWWDAsTrigger.UseVisualStyleBackColor = true;
			this.chkUserWWDAsTrigger.CheckedChanged += new System.EventHandler(this.GUIChanged);
			// 
			// chkUseQueueAsTrigger
			// 
			resources.ApplyResources(this.chkUseQueueAsTrigger, "chkUseQueueAsTrigger");
			this.chkUseQueueAsTrigger.Name = "chkUseQueueAsTrigger";
			this.chkUseQueueAsTrigger.UseVisualStyleBackColor = true;
			this.chkUseQueueAsTrigger.CheckedChanged += new System.EventHandler(this.GUIChanged);
			// 
			// chkUseTrafficAlarmTrigger
			// 
			resources.ApplyResources(this.chkUseTrafficAlarmTrigger, "chkUseTrafficAlarmTrigger");
			this.chkUseTrafficAlarmTrigger.Name = "chkUseTrafficAlarmTrigger";
			this.chkUseTrafficAlarmTrigger.UseVisualStyleBackColor = true;
			this.chkUseTrafficAlarmTrigger.CheckedChanged += new System.EventHandler(this.chkUseTrafficAlarmTrigger_CheckedChanged);
			// 
			// contextMenuPicture
			// 
			this.contextMenuPicture.Name = "contextMenuPicture";
			resources.ApplyResources(this.contextMenuPicture, "contextMenuPicture");
			// 
			// helpProvider1
			// 
			resources.ApplyResources(this.helpProvider1, "helpProvider1");
			// 
			// btnTakePicAndLoadIt
			// 
			resources.ApplyResources(this.btnTakePicAndLoadIt, "btnTakePicAndLoadIt");
			this.btnTakePicAndLoadIt.Name = "btnTakePicAndLoadIt";
			this.btnTakePicAndLoadIt.UseVisualStyleBackColor = true;
			// 
			// CameraDialog
			// 
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.grpTrafficTrigger);
			this.Controls.Add(this.grpLocalSettings);
			this.Controls.Add(this.btnMore);
			this.Controls.Add(this.btnCancel);
			this.Controls.Add(this.btnDefault);
			this.Controls.Add(this.grpPicture);
			this.Controls.Add(this.btnOK);
			this.Controls.Add(this.grpDimension);
			this.Controls.Add(this.txtPath);
			this.Controls.Add(this.btnBrowseDirectory);
			this.Controls.Add(this.groupBox1);
			this.Controls.Add(this.lblPath);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
			this.helpProvider1.SetHelpKeyword(this, resources.GetString("$this.HelpKeyword"));
			this.helpProvider1.SetHelpNavigator(this, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("$this.HelpNavigator"))));
			this.Name = "CameraDialog";
			this.helpProvider1.SetShowHelp(this, ((bool)(resources.GetObject("$this.ShowHelp"))));
			this.Load += new System.EventHandler(this.CameraDialog_Load);
			this.groupBox1.ResumeLayout(false);
			this.groupBox1.PerformLayout();
			this.grpDimension.ResumeLayout(false);
			this.grpDimension.PerformLayout();
			this.grpPaketSize.ResumeLayout(false);
			this.grpPaketSize.PerformLayout();
			this.grpPicture.ResumeLayout(false);
			this.grpLocalSettings.ResumeLayout(false);
			this.grpLocalSettings.PerformLayout();
			this.groupBox3.ResumeLayout(false);
			this.groupBox3.PerformLayout();
			this.grpTrafficTrigger.ResumeLayout(false);
			this.grpTrafficTrigger.PerformLayout();
			this.ResumeLayout(false);
			this.PerformLayout();

		}
	}
}
