/*
 * Lets the user view and change a BS2 detector's GPRS modem settings (APN, user, password and an
 * optional string) and its SIM PIN. On load the form asks the detector for a parameter page. On
 * the first value update it fills the text boxes from the raw parameter bytes, which are stored
 * reversed and padded to a fixed size. OK encodes each field the same way, sends asynchronous
 * writes and counts the replies still awaited in _numOfResponsesPending, which the write success
 * and failure events count down. Closing is refused while replies are pending and retried through
 * the timer until the count reaches zero or five seconds have passed since the first OK.
 */
using System;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using IxviRen;
using LorbeTec;

namespace MideTec
{
    public partial class frmConfigureBS2Modem : Form
    {

        /// <summary>
        /// The detector whose modem parameters are read and written; its events are subscribed here
        /// and removed only when the form actually closes.
        /// </summary>
        private Detector _ourBS2;
        /// <summary>
        /// Number of write replies still awaited. OnFormClosing cancels the close while it is above
        /// zero; success and failure events both count it down.
        /// </summary>
        private int _numOfResponsesPending;
        /// <summary>
        /// Created in Load; OnFormClosing arms it so AttemptToCloseForm tries to close again while
        /// writes are pending.
        /// </summary>
        private SelbeFenTimer _timer;
        /// <summary>
        /// DateTime.MaxValue means OK has not been clicked yet. It is set only on the first OK
        /// click and never reset, so the five-second limit counts from that first click.
        /// </summary>
        private DateTime _fristCloseTime;

        public Detector det
        {
            get { return _ourBS2; }
        }

        public frmConfigureBS2Modem(Detector det)
        {
            _ourBS2 = det;
            _numOfResponsesPending = 0;

            InitializeComponent();

            Load += new EventHandler(FrmConfigureBS2Modem_Load);
            
            _fristCloseTime = DateTime.MaxValue;
        }

        private void FrmConfigureBS2Modem_Load(object sender, EventArgs e)
        {
            Localize();
            LoadCurrentModemConfig();

            // Localize disabled the PIN box, so this brings it back in line with the checkbox. The
            // configuration itself arrives later, asynchronously.
            tbSIMPIN.Enabled = cbUsePin.Checked;

            
            _timer = new SelbeFenTimer(AttemptToCloseForm);
        }


        private void AttemptToCloseForm(object state)
        {
            // After more than five seconds since the first OK, the wait is given up: the error is
            // shown and the count is forced to zero, so the Close below goes through. Before any
            // OK, _fristCloseTime is MaxValue, the difference is negative and this branch cannot
            // run.
            if (DateTime.Now - _fristCloseTime > TimeSpan.FromSeconds(5))
            {
                MessageBox.Show("Unable to write to BS2, check if connection is o.k.!", "Error");
                _numOfResponsesPending = 0;
            }

            // The timer callback may run off the UI thread, so Close is marshalled through Invoke.
            // Close re-enters OnFormClosing, which either closes the form or re-arms the timer.
            if (InvokeRequired)
            {
                Invoke((MethodInvoker)(()=> {Close(); }));    
            }
            else
            {
                Close();
            }
            
        }

        private void Localize()
        {
            // Each label is right-aligned 7 pixels left of its text box. The label's Width is read
            // after the translated text is set, so labels of any length end at the same gap.
            int spaceBetween = 7;

            // APN - network
            lblAPN.Text = Properties.Resources.String631;
            // resposition label
            lblAPN.Location = new Point(tbAPN.Location.X - spaceBetween - lblAPN.Width, lblAPN.Location.Y);

            // User
            lblUser.Text = Properties.Resources.String632;
            // resposition label
            lblUser.Location = new Point(tbUser.Location.X - spaceBetween - lblUser.Width, lblUser.Location.Y);

            // Password
            lblPassword.Text = Properties.Resources.String633;
            // resposition label
            lblPassword.Location = new Point(tbPassword.Location.X - spaceBetween - lblPassword.Width, lblPassword.Location.Y);

            // SIM PIN
            lblSIMPIN.Text = Properties.Resources.String634;
            // resposition label
            lblSIMPIN.Location = new Point(tbSIMPIN.Location.X - spaceBetween - lblSIMPIN.Width, lblSIMPIN.Location.Y);

            // use PIN checbox
            cbUsePin.Text = Properties.Resources.String635;
            // Load sets this again from the checkbox after Localize returns.
            tbSIMPIN.Enabled = false;

            // Options
            lblOpt.Text = Properties.Resources.String638;
            // resposition label
            lblOpt.Location = new Point(tbOpt.Location.X - spaceBetween - lblOpt.Width, lblOpt.Location.Y);

            // Cancel button
            btnCancel.Text = Properties.Resources.String101;

            // OK button
            btnOK.Text = Properties.Resources.String102;
        }

        private void cbUsePin_CheckedChanged(object sender, EventArgs e)
        {
            tbSIMPIN.Enabled = cbUsePin.Checked;
        }

        private void LoadCurrentModemConfig()
        {
            // The handler is attached before the request is sent so that the reply cannot arrive
            // unhandled; the handler removes itself on first use.
            _ourBS2.ParamValueUpdate += new Detector.ParamValueUpdateHandler(_ourBS2_ParamValueUpdate);
            // Requests the parameter page that holds parameter 100; the values come back through
            // ParamValueUpdate, not as a return value.
            _ourBS2.GetParameterValuePage(_ourBS2.IniFile.GetPageNumberByDetParamID(100));
        }

        private void _ourBS2_ParamValueUpdate(object sender, DetParamValue dpv)
        {
            // The handler detaches itself on the first update, so DisplayModemConfig runs once per
            // load however many updates follow. Invoke blocks the event's thread until the UI
            // thread has filled the controls.
            _ourBS2.ParamValueUpdate -= new Detector.ParamValueUpdateHandler(_ourBS2_ParamValueUpdate);
            var del = new DisplayModemConfigDelegate(DisplayModemConfig);
            this.Invoke(del);
        }

        private delegate void DisplayModemConfigDelegate();

        /// <summary>
        /// Fills the four text boxes and the PIN fields from the detector's raw values. If a raw
        /// value is missing or shorter than its declared size, BlockCopy throws. The message box
        /// then reports it, and the controls not yet filled keep their current text.
        /// </summary>
        private void DisplayModemConfig()
        {
            try
            {
                // dataTypeSize is the fixed byte length of each field; btnOK_Click uses the same
                // sizes to build the writes.
                int tb_APN_Size = _ourBS2.DetParamValues[(int) DetParamID.BS2_ParamID.modem_gprs_apn].detParam.dataTypeSize;
                int tb_USER_Size = _ourBS2.DetParamValues[(int)DetParamID.BS2_ParamID.modem_gprs_user].detParam.dataTypeSize;
                int tb_PASSWD_Size = _ourBS2.DetParamValues[(int)DetParamID.BS2_ParamID.modem_gprs_passwd].detParam.dataTypeSize;
                int tb_OPT_Size = _ourBS2.DetParamValues[(int)DetParamID.BS2_ParamID.modem_gprs_optional].detParam.dataTypeSize;

                byte[] temp_tb_APN = new byte[tb_APN_Size];
                byte[] temp_tb_USER = new byte[tb_USER_Size];
                byte[] temp_tb_PASSWD = new byte[tb_PASSWD_Size];
                byte[] temp_tb_OPT = new byte[tb_OPT_Size];


                byte[] rawAPN = _ourBS2.DetParamValues[(int) DetParamID.BS2_ParamID.modem_gprs_apn].RawValue as byte[];
                byte[] rawUser = _ourBS2.DetParamValues[(int)DetParamID.BS2_ParamID.modem_gprs_user].RawValue as byte[];
                byte[] rawPasswd = _ourBS2.DetParamValues[(int)DetParamID.BS2_ParamID.modem_gprs_passwd].RawValue as byte[];
                byte[] rawOpt = _ourBS2.DetParamValues[(int)DetParamID.BS2_ParamID.modem_gprs_optional].RawValue as byte[];

                Buffer.BlockCopy(rawAPN, 0, temp_tb_APN, 0, tb_APN_Size);
                Buffer.BlockCopy(rawUser, 0, temp_tb_USER, 0, tb_USER_Size);
                Buffer.BlockCopy(rawPasswd, 0, temp_tb_PASSWD, 0, tb_PASSWD_Size);
                Buffer.BlockCopy(rawOpt, 0, temp_tb_OPT, 0, tb_OPT_Size);

                // The stored bytes are last-first, so reversing restores reading order. Example:
                // raw [0,0,0x62,0x61] with size 4 becomes [0x61,0x62,0,0], shown as "ab" followed
                // by two NUL characters.
                Array.Reverse(temp_tb_APN);
                Array.Reverse(temp_tb_USER);
                Array.Reverse(temp_tb_PASSWD);
                Array.Reverse(temp_tb_OPT);

                // convert to ascii

                if (temp_tb_APN != null)
                {
                    tbAPN.Text = Encoding.ASCII.GetString(temp_tb_APN);
                }

                if (temp_tb_USER != null)
                {
                    tbUser.Text = Encoding.ASCII.GetString(temp_tb_USER);
                }

                if (temp_tb_PASSWD != null)
                {
                    tbPassword.Text = Encoding.ASCII.GetString(temp_tb_PASSWD);
                }

                if (temp_tb_OPT != null)
                {
                    tbOpt.Text = Encoding.ASCII.GetString(temp_tb_OPT);
                }

                int simPin = 0;
                // PIN controls change only when pin use is not "0"; otherwise the checkbox and PIN
                // box keep their current state.
                if ((_ourBS2.DetParamValues[(int)DetParamID.BS2_ParamID.modem_pin_use].RawString() != "0"))
                {
                    simPin = Convert.ToInt32(_ourBS2.DetParamValues[(int)DetParamID.BS2_ParamID.modem_pin_code].RawValue);
                    cbUsePin.Checked = true;
                    tbSIMPIN.PasswordChar = '*';
                    // Going through int drops leading zeros; padding to four digits restores them, e.g. 42 shows as 0042.
                    tbSIMPIN.Text = simPin.ToString("D4");
                }
                
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message, "Configure Modem Dlg");
            }
        }

        private void btnOK_Click(object sender, EventArgs e)
        {

            // Sizes are read again so each write has exactly the declared length.
            int tb_APN_Size = _ourBS2.DetParamValues[(int)DetParamID.BS2_ParamID.modem_gprs_apn].detParam.dataTypeSize;
            int tb_USER_Size = _ourBS2.DetParamValues[(int)DetParamID.BS2_ParamID.modem_gprs_user].detParam.dataTypeSize;
            int tb_PASSWD_Size = _ourBS2.DetParamValues[(int)DetParamID.BS2_ParamID.modem_gprs_passwd].detParam.dataTypeSize;
            int tb_OPT_Size = _ourBS2.DetParamValues[(int)DetParamID.BS2_ParamID.modem_gprs_optional].detParam.dataTypeSize;
            
            // Attached on each click; OnFormClosing detaches these handlers once no replies are
            // pending.
            _ourBS2.WriteParamSucceeded += new Detector.WriteParamSucceededEventHandler(_ourBS2_WriteParamSucceeded);
            _ourBS2.WriteParamFailed += new Detector.WriteParamFailedEventHandler(_ourBS2_WriteParamFailed);
            
            // The count restarts at zero for this click; each send below adds exactly the replies
            // it expects.
            _numOfResponsesPending = 0;

            // APN Change
            byte[] tb_APN_Array = Encoding.ASCII.GetBytes(tbAPN.Text);
            byte[] temp_tb_APN = new byte[tb_APN_Size];
            // Text shorter than the field leaves trailing zero bytes as padding, and text longer
            // than the field makes BlockCopy throw. Example: size 4 and "ab" give [0x61,0x62,0,0],
            // sent reversed as [0,0,0x62,0x61].
            Buffer.BlockCopy(tb_APN_Array, 0, temp_tb_APN, 0, tb_APN_Array.Length);
            // Sent last-first, the order in which the detector reports it.
            Array.Reverse(temp_tb_APN);
            _ourBS2.SetRawParamAsync((int)DetParamID.BS2_ParamID.modem_gprs_apn, temp_tb_APN);
            _numOfResponsesPending++;

            // User Change
            tb_APN_Array = Encoding.ASCII.GetBytes(tbUser.Text);
            byte[] temp_tb_USER = new byte[tb_USER_Size];
            Buffer.BlockCopy(tb_APN_Array, 0, temp_tb_USER, 0, tb_APN_Array.Length);
            Array.Reverse(temp_tb_USER);
            _ourBS2.SetRawParamAsync((int)DetParamID.BS2_ParamID.modem_gprs_user, temp_tb_USER);
            _numOfResponsesPending++;

            // Password Change
            tb_APN_Array = Encoding.ASCII.GetBytes(tbPassword.Text);
            byte[] temp_tb_PASSWD = new byte[tb_PASSWD_Size];
            Buffer.BlockCopy(tb_APN_Array, 0, temp_tb_PASSWD, 0, tb_APN_Array.Length);
            Array.Reverse(temp_tb_PASSWD);
            _ourBS2.SetRawParamAsync((int)DetParamID.BS2_ParamID.modem_gprs_passwd, temp_tb_PASSWD);
            _numOfResponsesPending++;

            // Optional Change
            tb_APN_Array = Encoding.ASCII.GetBytes(tbOpt.Text);
            byte[] temp_tb_OPT = new byte[tb_OPT_Size];
            Buffer.BlockCopy(tb_APN_Array, 0, temp_tb_OPT, 0, tb_APN_Array.Length);
            Array.Reverse(temp_tb_OPT);
            _ourBS2.SetRawParamAsync((int)DetParamID.BS2_ParamID.modem_gprs_optional, temp_tb_OPT);
            _numOfResponsesPending++;

            // SIM PIN
            if (cbUsePin.Checked)
            {
                // The PIN code is sent first: a PIN that can't be written (out of range) sends
                // neither write, and no reply is counted.
                try
                {
                    if (_ourBS2.SetFormattedParamAsync((int) DetParamID.BS2_ParamID.modem_pin_code, tbSIMPIN.Text))
                    {
                        _ourBS2.SetFormattedParamAsync((int) DetParamID.BS2_ParamID.modem_pin_use, "1");
                        _numOfResponsesPending += 2;
                    }
                    else
                        MessageBox.Show("PIN Format must be 4 digit number 0000 to 9999", "SIM PIN Format Error");
                }
                catch (Exception)
                {
                    MessageBox.Show("PIN Format must be 4 digit number 0000 to 9999", "SIM PIN Format Error");
                }
            }
            else
            {
                // With the box unchecked only pin use is written; the stored PIN code is left
                // unchanged.
                _ourBS2.SetFormattedParamAsync((int)DetParamID.BS2_ParamID.modem_pin_use, "0");
                _numOfResponsesPending++;
            }

              
            // Only the first OK click starts the five-second clock; later clicks do not extend it.
            if (_fristCloseTime == DateTime.MaxValue)
            {
                _fristCloseTime = DateTime.Now;
            }

            // The wait cursor stays until OnFormClosing lets the form close.
            Cursor = Cursors.WaitCursor;

            
        }

        private void _ourBS2_WriteParamFailed(object sender, ushort paramID, byte[] rawMessage)
        {
            // A failed write still counts as answered, so a failure cannot keep the form open.
            MessageBox.Show(string.Format("error writing parameter {0}", _ourBS2.DetParamValues[paramID].detParam.ToString()), "Write Error");
            _numOfResponsesPending--;
        }

        private void _ourBS2_WriteParamSucceeded(object sender, ushort paramID)
        {
            _numOfResponsesPending--;
        }

        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            // Each timer retry re-enters here through Close, so this check repeats until the count
            // reaches zero.
            if (_numOfResponsesPending > 0)
            {
                e.Cancel = true;
                Cursor = Cursors.WaitCursor;
                // The timer's callback is AttemptToCloseForm, which calls Close again; after five
                // seconds from the first OK it forces the count to zero so the next pass closes.
                _timer.ExpireIn(500);
            }
            else
            {
                // Removing ParamValueUpdate again has no effect if the handler already detached
                // itself, since removing a delegate that is not attached does nothing.
                _ourBS2.ParamValueUpdate -= new Detector.ParamValueUpdateHandler(_ourBS2_ParamValueUpdate);
                _ourBS2.WriteParamSucceeded -= new Detector.WriteParamSucceededEventHandler(_ourBS2_WriteParamSucceeded);
                _ourBS2.WriteParamFailed -= new Detector.WriteParamFailedEventHandler(_ourBS2_WriteParamFailed);

                Cursor = Cursors.Default;

                base.OnFormClosing(e);
            }

        }

    }
}
