/*
 * Edits three wrong-way-driver thresholds of a Detector and sends a separate activate-trigger
 * command. Each threshold is kept three ways: the value shown in its box, the last value read from
 * or confirmed by the detector, and the first value received after the dialog opened (-1 until
 * then). Load requests all three; update and write-success events copy them into the fields and
 * refresh the boxes, and each box change recomputes the dirty flag against the detector values. OK
 * parses and writes the boxes, Cancel can restore the first-received values, and closing is
 * refused while the flag is set.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Text;
using System.Globalization;
using System.Threading;
using System.Windows.Forms;
using LorbeTec;
using IxviRen;

namespace MideTec
{
    /// <summary>
    /// Dialog for the detector's wrong-way-driver alarm settings. Values arrive from detector
    /// events and are marshalled to the UI thread (BeginInvoke for values and confirmations, so the
    /// port thread never waits on the dialog). While the form is dirty, OK
    /// writes the values and stays open; once the detector confirms them, OK changes its text and
    /// closes the form on the next click.
    /// </summary>
    public class frmConfigureWWD : Form
    {
        /// <summary>
        /// Working copies: written by detector events and by OK's parsing, shown in the boxes by
        /// UpdateTextBoxesCB and sent by ApplyValuesToDetector.
        /// </summary>
        private int _nMinQuietTimeSeconds; // values to show in the textboxes
        private int _nMinAvgSpeedinKPH;
        private int _nMinSpeedWWDinKPH;

        /// <summary>
        /// Last values read from or confirmed by the detector; AnyTBIsDirty compares the boxes
        /// against these.
        /// </summary>
        private int _nOriginalMinQuietTimeSeconds; // values that are copied from the detector into class
        private int _nOriginalMinAvgSpeedinKPH;
        private int _nOriginalMinSpeedWWDinKPH;

        /// <summary>
        /// First value received per parameter, kept for Cancel's restore offer; -1 means none has
        /// arrived yet, and Cancel only offers a restore when all three are set.
        /// </summary>
        private int _nInitialMinQuietTimeSeconds;
        private int _nInitialMinAvgSpeedinKPH;
        private int _nInitialMinSpeedWWDinKPH;

        /// <summary>
        /// True while the boxes differ from the detector values or after an out-of-range reply;
        /// OnClosing refuses to close while it is set, and btnCancel_Click clears it before
        /// closing.
        /// </summary>
        private bool _dirtyFlag;

        /// <summary>
        /// Created in Load; its callback re-enables the activate button once the delay armed by a
        /// successful activate write runs out.
        /// </summary>
        private LorbeTec.SelbeFenTimer _timer;
        private delegate void EnableControlDelegate(Control c, bool state);
        private delegate void SetControlTextDelegate(Control c, string text);
        private delegate void ShowOutOfRangeErrorDelegate(object sender, DetParamValueOutOfRange e);
        private delegate void UpdateTextBoxesDelegate();

        /// <summary>
        /// Set through the detector property; it must be assigned before the form loads, since Load
        /// subscribes to its events and requests values from it.
        /// </summary>
        private Detector _det;
        /// <summary>
        /// Culture that the timer thread and event handlers switch to before reading resource
        /// strings; Load replaces it with the UI culture of the thread showing the form.
        /// </summary>
        private System.Globalization.CultureInfo _uiCulture;

        private System.ComponentModel.IContainer components;
        private Button btnOK;
        private Button btnCancel;
        private Label lblMinQuietTime;
        private Label lblMinSpeed;
        private Label lblMinWWDSpeed;
        private TextBox tbMinQuietTime;
        private TextBox tbMinSpeed;
        private TextBox tbMinWWDSpeed;
        private Label lblSeconds;
        private Label lblKph;
        private Label lblKph2;
        private HelpProvider HPWWDConfigFrm;
        private Button btnActivateWWD;

        /// <summary>
        /// Setting this only changes the working field; the box shows it at the next
        /// UpdateTextBoxes call, and detector events overwrite it.
        /// </summary>
        public int nMinQuiteTimeSeconds
        {
            get { return _nMinQuietTimeSeconds; }
            set { _nMinQuietTimeSeconds = value; }
        }

        public int nMinAvgSpeedinKPH
        {
            get { return _nMinAvgSpeedinKPH; }
            set { _nMinAvgSpeedinKPH = value; }
        }

        public int nMinSpeedWWDinKPH
        {
            get { return _nMinSpeedWWDinKPH; }
            set { _nMinSpeedWWDinKPH = value; }
        }

        public Detector detector
        {
            set { _det = value; }
        }

        public frmConfigureWWD()
        {
            InitializeComponent();
            this.Load += new EventHandler(ConfigureWWD_Load);
            _nMinQuietTimeSeconds = 0;
            _nMinAvgSpeedinKPH = 0;
            _nMinSpeedWWDinKPH = 0;
            _nInitialMinQuietTimeSeconds = -1;
            _nInitialMinAvgSpeedinKPH = -1;
            _nInitialMinSpeedWWDinKPH = -1;
            _dirtyFlag = false;
            _uiCulture = new CultureInfo("en-US");
        }

        /// <summary>
        /// Events are attached and the timer created before the three read requests go out, so
        /// replies arriving on the detector's thread find the handlers and the timer already in
        /// place.
        /// </summary>
        private void ConfigureWWD_Load(object sender, EventArgs e)
        {
            Localize();
            AttachToEvents();
            _uiCulture = new System.Globalization.CultureInfo(Thread.CurrentThread.CurrentUICulture.Name);
            _timer = new LorbeTec.SelbeFenTimer(new System.Threading.TimerCallback(TimerExpired));
            // Replies arrive through ParamValueUpdate, which fills the fields, labels and boxes.
            _det.GetValueByUniqueID((ushort)IxviRen.Protocol.UniqueIDs.cWWDQuietTimeBeforeReadyForWWD, 10);
            _det.GetValueByUniqueID((ushort)IxviRen.Protocol.UniqueIDs.cWWDMinimumAvgSpeedNormalTrafficForTrigger, 10);
            _det.GetValueByUniqueID((ushort)IxviRen.Protocol.UniqueIDs.cWWDMinimumSpeedForTrigger, 10);
        }

        /// <summary>
        /// Runs on a timer thread, so its culture is set first for the resource lookup and both
        /// control updates go through Invoke.
        /// </summary>
        private void TimerExpired(object state)
        {
            Thread.CurrentThread.CurrentUICulture = _uiCulture;
            SetControlEnabledThreadSafe(btnActivateWWD, true);
            SetControlTextThreadSafe(btnActivateWWD, MideTec.Properties.Resources.String646);
        }

        private void AttachToEvents()
        {
            _det.ParamValueUpdate += new Detector.ParamValueUpdateHandler(Detector_ParamValueUpdate);
            _det.WrongWayDriverStatusChanged += new Detector.TLSWrongWayDriverEventHandler(_det_WrongWayDriverStatusChanged);
            _det.ParamValueOutOfRange += new Detector.ParamOutOfRangeEventHandler(_det_ParamValueOutOfRange);
            _det.WriteParamFailed += new Detector.WriteParamFailedEventHandler(_det_WriteParamFailed);
            _det.WriteParamSucceeded += new Detector.WriteParamSucceededEventHandler(_det_WriteParamSucceeded);
        }

        /// <summary>
        /// Removing a newly created delegate works because delegates with the same target and
        /// method compare equal; this runs only from OnClosing once a close is not cancelled.
        /// </summary>
        private void DetachFromEvents()
        {
            _det.ParamValueUpdate -= new Detector.ParamValueUpdateHandler(Detector_ParamValueUpdate);
            _det.WrongWayDriverStatusChanged -= new Detector.TLSWrongWayDriverEventHandler(_det_WrongWayDriverStatusChanged);
            _det.ParamValueOutOfRange -= new Detector.ParamOutOfRangeEventHandler(_det_ParamValueOutOfRange);
            _det.WriteParamFailed -= new Detector.WriteParamFailedEventHandler(_det_WriteParamFailed);
            _det.WriteParamSucceeded -= new Detector.WriteParamSucceededEventHandler(_det_WriteParamSucceeded);
        }

        /// <summary>
        /// Handles write confirmations. The activate command shows the busy text, disables the
        /// button and arms the timer that restores it. A value confirmation reads the cached value,
        /// makes it both the working and the last-detector value and refreshes the boxes, so
        /// AnyTBIsDirty then clears the dirty flag unless another box still differs.
        /// </summary>
        private void _det_WriteParamSucceeded(object sender, ushort paramID)
        {
            // The fields are the UI thread's too (OK parses the boxes into them): they change there.
            if (InvokeRequired) { BeginInvoke((MethodInvoker)(() => _det_WriteParamSucceeded(sender, paramID))); return; }
            switch ((IxviRen.Protocol.UniqueIDs)paramID)
            {
                case IxviRen.Protocol.UniqueIDs.cWWDActivateTrigger:
                    SetControlTextThreadSafe(btnActivateWWD, MideTec.Properties.Resources.String647);
                    SetControlEnabledThreadSafe(btnActivateWWD, false);
                    // TimerExpired restores the idle text and re-enables the button when this
                    // expires.
                    _timer.ExpireIn(2000);
                    break;

                case IxviRen.Protocol.UniqueIDs.cWWDQuietTimeBeforeReadyForWWD:
                    // Quiet time passes through Convert.ToSingle first so a fractional value still
                    // converts; Convert.ToInt32 of a float rounds to the nearest integer with ties
                    // to even, so 2.5 gives 2 and 3.5 gives 4.
                    _nMinQuietTimeSeconds = Convert.ToInt32(Convert.ToSingle(_det.DetParamValues[(ushort)IxviRen.Protocol.UniqueIDs.cWWDQuietTimeBeforeReadyForWWD].ToString()));
                    _nOriginalMinQuietTimeSeconds = _nMinQuietTimeSeconds;
                    UpdateTextBoxes();
                    break;

                case IxviRen.Protocol.UniqueIDs.cWWDMinimumAvgSpeedNormalTrafficForTrigger:
                    _nMinAvgSpeedinKPH = Convert.ToInt32(_det.DetParamValues[(ushort)IxviRen.Protocol.UniqueIDs.cWWDMinimumAvgSpeedNormalTrafficForTrigger].ToString());
                    _nOriginalMinAvgSpeedinKPH = _nMinAvgSpeedinKPH;
                    UpdateTextBoxes();
                    break;

                case IxviRen.Protocol.UniqueIDs.cWWDMinimumSpeedForTrigger:
                    _nMinSpeedWWDinKPH = Convert.ToInt32(_det.DetParamValues[(ushort)IxviRen.Protocol.UniqueIDs.cWWDMinimumSpeedForTrigger].ToString());
                    _nOriginalMinSpeedWWDinKPH = _nMinSpeedWWDinKPH;
                    UpdateTextBoxes();
                    break;
            }
        }

        /// <summary>
        /// Only a failed activate command is handled: it reports the failure and re-enables the
        /// button so the user can retry. A failed threshold write changes nothing here, so the
        /// boxes still differ from the detector values and the dialog stays dirty.
        /// </summary>
        private void _det_WriteParamFailed(object sender, ushort paramID, byte[] rawMessage)
        {
            IxviRen.Protocol.UniqueIDs paramUniqueID = (IxviRen.Protocol.UniqueIDs)paramID;

            switch (paramUniqueID)
            {
                case IxviRen.Protocol.UniqueIDs.cWWDActivateTrigger: 
                    MessageBox.Show(string.Format(MideTec.Properties.Resources.String69,_det.IDOfDetector, _det.IniFile.GetParamByID(paramID), "1", "0") );
                    SetControlTextThreadSafe(btnActivateWWD, MideTec.Properties.Resources.String647);
                    SetControlEnabledThreadSafe(btnActivateWWD, true);
                    break;
            }
        }

        /// <summary>
        /// True shows the busy text without touching Enabled; false re-enables the button and
        /// restores its idle text.
        /// </summary>
        private void _det_WrongWayDriverStatusChanged(object sender, bool newValue)
        {
            if (newValue)
            {
                SetControlTextThreadSafe(btnActivateWWD, MideTec.Properties.Resources.String647);
            }
            else
            {
                EnableControlDelegate d = new EnableControlDelegate(EnableControlCB);
                this.Invoke(d, new object[] { btnActivateWWD, true });
                SetControlTextThreadSafe(btnActivateWWD, MideTec.Properties.Resources.String646);
            }
        }

        /// <summary>
        /// Invoke blocks the calling thread until the UI thread has set the text; called from the
        /// UI thread it runs inline.
        /// </summary>
        private void SetControlTextThreadSafe(Control c, string text)
        {
            SetControlTextDelegate s = new SetControlTextDelegate(SetControlTextCB);
            
            this.Invoke(s, new object[] { c, text });
        }

        private void SetControlTextCB(Control c, string text)
        {
            c.Text = text;
        }

        private void SetControlEnabledThreadSafe(Control c, bool enabled)
        {
            EnableControlDelegate d = new EnableControlDelegate(EnableControlCB);
            this.Invoke(d, new object[] { c, enabled });
        
        }

        private void EnableControlCB(Control c, bool state)
        {
            c.Enabled = state;
        }

        /// <summary>
        /// The first update for each parameter also fills its Initial field; later ones move only
        /// the working and last-detector values. Each label shows the detector value in parentheses
        /// before the unit. UpdateTextBoxes rewrites all three boxes from the working fields, so an
        /// unsaved edit in any box is replaced.
        /// </summary>
        private void Detector_ParamValueUpdate(object sender, DetParamValue dpv)
        {
            if (InvokeRequired) { BeginInvoke((MethodInvoker)(() => Detector_ParamValueUpdate(sender, dpv))); return; }
            switch (dpv.detParam.paramID)
            {
                case (ushort)IxviRen.Protocol.UniqueIDs.cWWDMinimumAvgSpeedNormalTrafficForTrigger:
                    _nMinAvgSpeedinKPH = Convert.ToInt32(_det.DetParamValues[(ushort)IxviRen.Protocol.UniqueIDs.cWWDMinimumAvgSpeedNormalTrafficForTrigger].ToString());
                    _nOriginalMinAvgSpeedinKPH = _nMinAvgSpeedinKPH;
                    // -1 marks a value not yet received, so only the first update becomes the
                    // restore point.
                    if (_nInitialMinAvgSpeedinKPH == -1)
                    {
                        _nInitialMinAvgSpeedinKPH = _nOriginalMinAvgSpeedinKPH;
                    }
                    SetControlTextThreadSafe(lblKph, string.Format("({0}) {1}",_nOriginalMinAvgSpeedinKPH.ToString(),MideTec.Properties.Resources.String539));
                    UpdateTextBoxes();
                    break;

                case (ushort)IxviRen.Protocol.UniqueIDs.cWWDQuietTimeBeforeReadyForWWD:
                        _nMinQuietTimeSeconds = Convert.ToInt32((Convert.ToSingle(_det.DetParamValues[(ushort)IxviRen.Protocol.UniqueIDs.cWWDQuietTimeBeforeReadyForWWD].ToString())));
                        _nOriginalMinQuietTimeSeconds = _nMinQuietTimeSeconds;
                        if (_nInitialMinQuietTimeSeconds == -1)
                        {
                            _nInitialMinQuietTimeSeconds = _nOriginalMinQuietTimeSeconds;
                        }
                        // Resource lookups follow the thread's CurrentUICulture, so it is set
                        // before String437 is read.
                        System.Threading.Thread.CurrentThread.CurrentUICulture = _uiCulture;
                        SetControlTextThreadSafe(lblSeconds, string.Format("({0}) {1}", _nOriginalMinQuietTimeSeconds.ToString(), MideTec.Properties.Resources.String437));
                        UpdateTextBoxes();
                        break;

                case (ushort)IxviRen.Protocol.UniqueIDs.cWWDMinimumSpeedForTrigger:
                    _nMinSpeedWWDinKPH = Convert.ToInt32(_det.DetParamValues[(ushort)IxviRen.Protocol.UniqueIDs.cWWDMinimumSpeedForTrigger].ToString());
                    _nOriginalMinSpeedWWDinKPH = _nMinSpeedWWDinKPH;
                    if (_nInitialMinSpeedWWDinKPH == -1)
                    {
                        _nInitialMinSpeedWWDinKPH = _nOriginalMinSpeedWWDinKPH;
                    }
                    SetControlTextThreadSafe(lblKph2, string.Format("({0}) {1}",_nOriginalMinSpeedWWDinKPH.ToString(), MideTec.Properties.Resources.String539));
                    UpdateTextBoxes();
                    break;
            }
        }

        /// <summary>
        /// Each label is moved so its right edge sits OFFSET pixels left of its box: with the box
        /// at X 200 and the label 120 wide, the label goes to X 73. The German help file is chosen
        /// only for the de-DE culture.
        /// </summary>
        private void Localize()
        {
            const int OFFSET = 7;
            if (Thread.CurrentThread.CurrentUICulture.Name == "de-DE")
            {
                HPWWDConfigFrm.HelpNamespace = "Help\\DetSoftHP_de-DE.chm";
            }
            lblMinQuietTime.Text = MideTec.Properties.Resources.String641;
            lblMinQuietTime.Location = new Point(tbMinQuietTime.Location.X - lblMinQuietTime.Width - OFFSET, lblMinQuietTime.Location.Y);
            lblSeconds.Text = MideTec.Properties.Resources.String437;

            lblMinSpeed.Text = MideTec.Properties.Resources.String642;
            lblMinSpeed.Location = new Point(tbMinSpeed.Location.X - lblMinSpeed.Width - OFFSET, lblMinSpeed.Location.Y);
            lblKph.Text = MideTec.Properties.Resources.String539;

            lblMinWWDSpeed.Text = MideTec.Properties.Resources.String643;
            lblMinWWDSpeed.Location = new Point(tbMinWWDSpeed.Location.X - lblMinWWDSpeed.Width - OFFSET, lblMinWWDSpeed.Location.Y);
            lblKph2.Text = MideTec.Properties.Resources.String539;

            btnActivateWWD.Text = MideTec.Properties.Resources.String646;
            btnCancel.Text = MideTec.Properties.Resources.String101;
            btnOK.Text = MideTec.Properties.Resources.String289;
        }

        /// <summary>
        /// Through UpdateTextBoxesCB this also recomputes the OK text and the dirty flag via
        /// AnyTBIsDirty.
        /// </summary>
        private void UpdateTextBoxes()
        {
            UpdateTextBoxesDelegate d = new UpdateTextBoxesDelegate(UpdateTextBoxesCB);
            this.Invoke(d);
        }

        private void UpdateTextBoxesCB()
        {
            // Each assignment raises TextChanged, which recomputes the flag on half-updated boxes;
            // the call at the end settles it once all three are written.
            tbMinQuietTime.Text = _nMinQuietTimeSeconds.ToString();
            tbMinSpeed.Text = _nMinAvgSpeedinKPH.ToString();
            tbMinWWDSpeed.Text = _nMinSpeedWWDinKPH.ToString();
            btnOK.Text = AnyTBIsDirty();
        }


        /// <summary>
        /// Parsing stops at the first box that fails; an empty box is skipped and keeps its
        /// previous field value, which ApplyValuesToDetector still sends. The form stays open after
        /// writing because the dirty flag is still set and OnClosing would cancel a close.
        /// </summary>
        private void btnOK_Click(object sender, EventArgs e)
        {
            if (!_dirtyFlag) // text boxes not changed, close without changing anything
            {
                Close();
                return;
            }
            bool retVal = true;
            if (tbMinQuietTime.Text.Length > 0)
            {
                // TryParse writes directly into the field and sets it to 0 when the text is not a
                // whole number.
                retVal = Int32.TryParse(tbMinQuietTime.Text, out _nMinQuietTimeSeconds);
            }
            if (retVal && tbMinSpeed.Text.Length > 0)
            {
                retVal = Int32.TryParse(tbMinSpeed.Text, out _nMinAvgSpeedinKPH);
            }
            if (retVal && tbMinWWDSpeed.Text.Length > 0)
            {
                retVal = Int32.TryParse(tbMinWWDSpeed.Text, out _nMinSpeedWWDinKPH);
            }
            
            if (!retVal)
            {
                MessageBox.Show(MideTec.Properties.Resources.String650);
                return;
            }
            ApplyValuesToDetector();
        }

        /// <summary>
        /// Events are detached only when the close goes ahead, so a refused close keeps the dialog
        /// receiving detector replies.
        /// </summary>
        protected override void OnClosing(CancelEventArgs e)
        {
            e.Cancel = _dirtyFlag;
            if (!e.Cancel)
            {
                DetachFromEvents();
            }
            base.OnClosing(e);
        }

        /// <summary>
        /// The button stays disabled until a write result, the timer or a status change re-enables
        /// it.
        /// </summary>
        private void btnActivateWWD_Click(object sender, EventArgs e)
        {
            if (_det != null)
            {
                btnActivateWWD.Enabled = false;
                _det.SetFormattedParamAsync((ushort)Protocol.UniqueIDs.cWWDActivateTrigger, "true");
            }
        }

        /// <summary>
        /// All three values are sent every time, whether or not they changed. The speeds go as raw
        /// bytes: the cast keeps the low eight bits, so 300 is sent as 44.
        /// </summary>
        private void ApplyValuesToDetector()
        {
            _det.SetFormattedParamAsync((ushort)IxviRen.Protocol.UniqueIDs.cWWDQuietTimeBeforeReadyForWWD, _nMinQuietTimeSeconds.ToString());
            _det.SetRawParamAsync((ushort)IxviRen.Protocol.UniqueIDs.cWWDMinimumAvgSpeedNormalTrafficForTrigger, (byte)_nMinAvgSpeedinKPH);
            _det.SetRawParamAsync((ushort)IxviRen.Protocol.UniqueIDs.cWWDMinimumSpeedForTrigger, (byte)_nMinSpeedWWDinKPH);
        }

        /// <summary>
        /// Invoke waits until the message box is dismissed, so the detector's calling thread is
        /// held until then.
        /// </summary>
        private void _det_ParamValueOutOfRange(object sender, DetParamValueOutOfRange e)
        {
            ShowOutOfRangeErrorDelegate d = new ShowOutOfRangeErrorDelegate(ShowOutOfRangeError);
            this.Invoke(d, new object[] { sender, e });
        }

        /// <summary>
        /// Maps the parameter to its label text and box; any other parameter keeps the placeholder
        /// name and no box is focused. The dirty flag is set so OK and closing stay blocked until
        /// AnyTBIsDirty runs again on the next box change or refresh.
        /// </summary>
        private void ShowOutOfRangeError(object sender, DetParamValueOutOfRange e)
        {
            string paramName = "no name";
            TextBox tbox = null;
            switch ((IxviRen.Protocol.UniqueIDs)e.ParamDescriptor.paramID)
            {
                case IxviRen.Protocol.UniqueIDs.cWWDMinimumAvgSpeedNormalTrafficForTrigger:
                    paramName = MideTec.Properties.Resources.String642;
                    tbox = tbMinSpeed;
                    break;
                case IxviRen.Protocol.UniqueIDs.cWWDQuietTimeBeforeReadyForWWD:
                    paramName = MideTec.Properties.Resources.String641;
                    tbox = tbMinQuietTime;
                    break;
                case IxviRen.Protocol.UniqueIDs.cWWDMinimumSpeedForTrigger:
                    paramName = MideTec.Properties.Resources.String643;
                    tbox = tbMinWWDSpeed;
                    break;
            }
            try
            {
                _dirtyFlag = true;
                long divisor;
                long minRange;
                long maxRange;

                divisor = e.ParamDescriptor.scaleDivisor;
                // Raw limits are scaled by multiplier over divisor in integer arithmetic,
                // truncating: min 0, max 2555, multiplier 1, divisor 10 give 0 to 255. A zero
                // divisor shows the raw limits unscaled.
                minRange = divisor != 0 ? e.ParamDescriptor.minValue * e.ParamDescriptor.scaleMultiplier / divisor : e.ParamDescriptor.minValue;
                maxRange = divisor != 0 ? e.ParamDescriptor.maxValue * e.ParamDescriptor.scaleMultiplier / divisor : e.ParamDescriptor.maxValue;

                MessageBox.Show(paramName + ": " + string.Format(MideTec.Properties.Resources.String174,minRange, maxRange, MideTec.Properties.Resources.String100));
                if (tbox != null)
                {
                    tbox.SelectAll();
                    tbox.Focus();
                }

            }
            catch // to protect from an issue if MessageBox strings are undefined
            {
                MessageBox.Show("One of the parameters is outside the allowable range", "Error");
            }
        }

        private void tbTextBoxChanged(object sender, EventArgs e)
        {
            btnOK.Text = AnyTBIsDirty();
        }

        /// <summary>
        /// The three TryParse calls use the non-short-circuit |, so all three boxes are parsed
        /// every time before || adds the comparisons. A box that is empty or not a whole number
        /// counts as changed. Example: detector values 30, 50, 20 with boxes 30, 55, 20 give dirty
        /// and the OK text String289; boxes 30, 50, 20 give clean and String562.
        /// </summary>
        private string AnyTBIsDirty()
        {
            int quietTime = 0;
            int minSpeed = 0;
            int minWWDSpeed = 0;
            string retVal = "";

            if (!int.TryParse(tbMinQuietTime.Text, out quietTime) |
                !int.TryParse(tbMinSpeed.Text, out minSpeed) |
                !int.TryParse(tbMinWWDSpeed.Text, out minWWDSpeed) ||
                quietTime != _nOriginalMinQuietTimeSeconds ||
                minSpeed != _nOriginalMinAvgSpeedinKPH ||
                minWWDSpeed != _nOriginalMinSpeedWWDinKPH
                )
            {
                retVal = MideTec.Properties.Resources.String289;
                _dirtyFlag = true;
            }
            else
            {
                retVal = MideTec.Properties.Resources.String562;
                _dirtyFlag = false;
            }
            return retVal;
        }

        /// <summary>
        /// A dirty dialog offers to write the boxes through OK, then closes whatever the answer,
        /// without waiting for the detector's reply. A clean dialog whose working values differ
        /// from the first ones received, as after an earlier write in this session, offers to send
        /// those first values back. The flag is cleared so OnClosing lets the close through.
        /// </summary>
        private void btnCancel_Click(object sender, EventArgs e)
        {
            if (_dirtyFlag)
            {
                if (MessageBox.Show(MideTec.Properties.Resources.String649, MideTec.Properties.Resources.String297, MessageBoxButtons.YesNo) == DialogResult.Yes)
                {
                    btnOK.PerformClick();
                }
            }
            else if (_nInitialMinQuietTimeSeconds != -1 && _nInitialMinAvgSpeedinKPH != -1 && _nInitialMinSpeedWWDinKPH != -1 &&
                     (_nMinQuietTimeSeconds != _nInitialMinQuietTimeSeconds ||
                     _nMinAvgSpeedinKPH != _nInitialMinAvgSpeedinKPH ||
                     _nMinSpeedWWDinKPH != _nInitialMinSpeedWWDinKPH))
            {
                if (MessageBox.Show(string.Format(MideTec.Properties.Resources.String648,Environment.NewLine),MideTec.Properties.Resources.String297, MessageBoxButtons.YesNo) == DialogResult.Yes)
                {
                    _nMinQuietTimeSeconds = _nInitialMinQuietTimeSeconds;
                    _nMinAvgSpeedinKPH = _nInitialMinAvgSpeedinKPH;
                    _nMinSpeedWWDinKPH = _nInitialMinSpeedWWDinKPH;
                    ApplyValuesToDetector();
                }
            }
            _dirtyFlag = false;
            this.Close();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the controls from the form's resources; all three boxes share tbTextBoxChanged,
        /// so every edit recomputes the dirty flag, and btnCancel carries DialogResult.Cancel.
        /// </summary>
        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(frmConfigureWWD));
            this.btnOK = new Button();
            this.btnCancel = new Button();
            this.lblMinQuietTime = new Label();
            this.lblMinSpeed = new Label();
            this.lblMinWWDSpeed = new Label();
            this.tbMinQuietTime = new TextBox();
            this.tbMinSpeed = new TextBox();
            this.tbMinWWDSpeed = new TextBox();
            this.lblSeconds = new Label();
            this.lblKph = new Label();
            this.lblKph2 = new Label();
            this.HPWWDConfigFrm = new HelpProvider();
            this.btnActivateWWD = new Button();
            this.SuspendLayout();
            // 
            // btnOK
            // 
            resources.ApplyResources(this.btnOK, "btnOK");
            this.btnOK.Name = "btnOK";
            this.btnOK.UseVisualStyleBackColor = true;
            this.btnOK.Click += new EventHandler(this.btnOK_Click);
            // 
            // btnCancel
            // 
            this.btnCancel.DialogResult = DialogResult.Cancel;
            resources.ApplyResources(this.btnCancel, "btnCancel");
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.UseVisualStyleBackColor = true;
            this.btnCancel.Click += new EventHandler(this.btnCancel_Click);
            // 
            // lblMinQuietTime
            // 
            resources.ApplyResources(this.lblMinQuietTime, "lblMinQuietTime");
            this.lblMinQuietTime.Name = "lblMinQuietTime";
            // 
            // lblMinSpeed
            // 
            resources.ApplyResources(this.lblMinSpeed, "lblMinSpeed");
            this.lblMinSpeed.Name = "lblMinSpeed";
            // 
            // lblMinWWDSpeed
            // 
            resources.ApplyResources(this.lblMinWWDSpeed, "lblMinWWDSpeed");
            this.lblMinWWDSpeed.Name = "lblMinWWDSpeed";
            // 
            // tbMinQuietTime
            // 
            resources.ApplyResources(this.tbMinQuietTime, "tbMinQuietTime");
            this.tbMinQuietTime.Name = "tbMinQuietTime";
            this.tbMinQuietTime.TextChanged += new EventHandler(this.tbTextBoxChanged);
            // 
            // tbMinSpeed
            // 
            resources.ApplyResources(this.tbMinSpeed, "tbMinSpeed");
            this.tbMinSpeed.Name = "tbMinSpeed";
            this.tbMinSpeed.TextChanged += new EventHandler(this.tbTextBoxChanged);
            // 
            // tbMinWWDSpeed
            // 
            resources.ApplyResources(this.tbMinWWDSpeed, "tbMinWWDSpeed");
            this.tbMinWWDSpeed.Name = "tbMinWWDSpeed";
            this.tbMinWWDSpeed.TextChanged += new EventHandler(this.tbTextBoxChanged);
            // 
            // lblSeconds
            // 
            resources.ApplyResources(this.lblSeconds, "lblSeconds");
            this.lblSeconds.Name = "lblSeconds";
            // 
            // lblKph
            // 
            resources.ApplyResources(this.lblKph, "lblKph");
            this.lblKph.Name = "lblKph";
            // 
            // lblKph2
            // 
            resources.ApplyResources(this.lblKph2, "lblKph2");
            this.lblKph2.Name = "lblKph2";
            // 
            // HPWWDConfigFrm
            // 
            resources.ApplyResources(this.HPWWDConfigFrm, "HPWWDConfigFrm");
            // 
            // btnActivateWWD
            // 
            resources.ApplyResources(this.btnActivateWWD, "btnActivateWWD");
            this.btnActivateWWD.Name = "btnActivateWWD";
            this.HPWWDConfigFrm.SetShowHelp(this.btnActivateWWD, (bool)resources.GetObject("btnActivateWWD.ShowHelp"));
            this.btnActivateWWD.UseVisualStyleBackColor = true;
            this.btnActivateWWD.Click += new EventHandler(this.btnActivateWWD_Click);
            // 
            // frmConfigureWWD
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = AutoScaleMode.Font;
            this.Controls.Add(this.tbMinWWDSpeed);
            this.Controls.Add(this.tbMinSpeed);
            this.Controls.Add(this.tbMinQuietTime);
            this.Controls.Add(this.lblMinWWDSpeed);
            this.Controls.Add(this.lblMinSpeed);
            this.Controls.Add(this.lblKph2);
            this.Controls.Add(this.lblKph);
            this.Controls.Add(this.lblSeconds);
            this.Controls.Add(this.lblMinQuietTime);
            this.Controls.Add(this.btnActivateWWD);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.btnOK);
            this.HPWWDConfigFrm.SetHelpKeyword(this, resources.GetString("$this.HelpKeyword"));
            this.HPWWDConfigFrm.SetHelpNavigator(this, (HelpNavigator)resources.GetObject("$this.HelpNavigator"));
            this.Name = "frmConfigureWWD";
            this.HPWWDConfigFrm.SetShowHelp(this, (bool)resources.GetObject("$this.ShowHelp"));
            this.ShowInTaskbar = false;
            this.ResumeLayout(false);
            this.PerformLayout();
        }

    }
}
