/*
 * Shows a detector's identity, firmware and link statistics in a form and keeps them current while
 * it is open. The public constructors store the port and detector and then localize the labels and
 * title, so both must be set before Localize runs. On load the form applies the user level, fills
 * the boxes and arms a timer. Each expiry refreshes the view and re-arms the timer at 500 ms, and
 * it is disposed when the form closes. Dropping a Detector onto the form swaps the shown detector,
 * and pressing Enter in the site-name box can write a new name back to it.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Windows.Forms;
using LorbeTec;
using IxviRen;

// Form to display detector info.

namespace MideTec
{
    public partial class propertiesDetector : Form
    {
        /// <summary>
        /// The detector being shown; a drag-drop can replace it, and every refresh and the
        /// site-name edit act on whichever detector it holds at that moment.
        /// </summary>
        Detector _det;
        COMPort _comport;
        bool _retry;
        SelbeFenTimer _timer;

        /// <summary>
        /// Reads the port from the detector, not from the port passed to the constructor.
        /// </summary>
        public COMPort Port { get { return _det.Port; } }
        /// <summary>
        /// Starts at User, so the two-argument constructor gets the User layout.
        /// </summary>
        UserLevel _ul = UserLevel.User;

        private propertiesDetector():base()
        {
            InitializeComponent();
            AllowDrop = true;
            DragDrop += new DragEventHandler(propertiesDetector_DragDrop);
            textBoxDetPropSiteName.DragDrop +=
                new DragEventHandler(propertiesDetector_DragDrop);
            // The callback may arrive off the UI thread; DisplayDetectorInfo handles that by
            // marshalling.
            _timer = new SelbeFenTimer(new System.Threading.TimerCallback(TimerExpired));
        }
        private void propertiesDetector_DragDrop(object sender, DragEventArgs e)
        {
            // The current detector's runtime type is used as the data format. If the drag carries
            // no data of that type, GetData yields null and the shown detector stays.
            Detector d = (Detector)e.Data.GetData(_det.GetType());
            if (d != null)
            {
                _det = d;
                DisplayDetectorInfo(_det);
            }
        }

        public propertiesDetector(COMPort p, Detector det)
            : this()
        {
            _comport = p;
            _det = det;

            // Localize reads _det and _comport for the title, so it has to follow the two
            // assignments.
            Localize();
        }
        public propertiesDetector(COMPort p, Detector det, UserLevel ul)
            : this(p, det)
        {
            _ul = ul;
        }
        private void Localize()
        {
            // Each label is right-aligned so its right edge sits this many pixels left of its text
            // box. For example, a box at X=150 and a label 90 wide put the label at X=53.
            int margin = 7;
            // Only the German UI culture switches the help file; every other culture keeps the
            // help namespace already set on the provider.
            if (System.Threading.Thread.CurrentThread.CurrentUICulture.Name == "de-DE")
            {
                helpProvider1.HelpNamespace = "Help\\DetSoftHP_de-DE.chm";
            } 
            groupBox1.Text = MideTec.Properties.Resources.String692;  
            groupBox2.Text = MideTec.Properties.Resources.String693;    
            groupBox3.Text = MideTec.Properties.Resources.String427;    

            this.Icon = MideTec.Properties.Resources.tbicon;

            label1.Text = MideTec.Properties.Resources.String680;       
            // Uses the label's width as it stands after its text is set, so the position follows
            // the localized text.
            Point p = new Point(textBoxDetPropBHV.Location.X - label1.Size.Width - margin, label1.Location.Y);
            label1.Location = p;
            label2.Text = MideTec.Properties.Resources.String681;        
            p = new Point(textBoxDetPropHWID.Location.X - label2.Size.Width - margin, label2.Location.Y);
            label2.Location = p;
            label3.Text = MideTec.Properties.Resources.String682;       
            p = new Point(textBoxDetPropSN.Location.X - label3.Size.Width - margin, label3.Location.Y);
            label3.Location = p;
            label4.Text = MideTec.Properties.Resources.String683;     
            p = new Point(textBoxDetPropDevice.Location.X - label4.Size.Width - margin, label4.Location.Y);
            label4.Location = p;
            label5.Text = MideTec.Properties.Resources.String684;       
            p = new Point(textBoxDetPropCusID.Location.X - label5.Size.Width - margin, label5.Location.Y);
            label5.Location = p;
            label6.Text = MideTec.Properties.Resources.String685;     
            p = new Point(textBoxDetPropDetTyp.Location.X - label6.Size.Width - margin, label6.Location.Y);
            label6.Location = p;
            label7.Text = MideTec.Properties.Resources.String686;      
            p = new Point(textBoxDetPropFWV.Location.X - label7.Size.Width - margin, label7.Location.Y);
            label7.Location = p;
            label8.Text = MideTec.Properties.Resources.String687;       
            p = new Point(textBoxDetPropFWRev.Location.X - label8.Size.Width - margin, label8.Location.Y);
            label8.Location = p;
            label9.Text = MideTec.Properties.Resources.String688;      
            p = new Point(textBoxDetPropPDID.Location.X - label9.Size.Width - margin, label9.Location.Y);
            label9.Location = p;
            label10.Text = MideTec.Properties.Resources.String689;       
            p = new Point(textBoxDetPropParamPages.Location.X - label10.Size.Width - margin, label10.Location.Y);
            label10.Location = p;
            label11.Text = MideTec.Properties.Resources.String690 + ":";      
            p = new Point(textBoxDetPropSiteName.Location.X - label11.Size.Width - margin, label11.Location.Y);
            label11.Location = p;
            label12.Text = MideTec.Properties.Resources.String694;       
            p = new Point(textBoxDetPropNoise.Location.X - label12.Size.Width - margin, label12.Location.Y);
            label12.Location = p;

            label13.Text = MideTec.Properties.Resources.String423;   
            p = new Point(tbCreateDate.Location.X - label13.Size.Width - margin, label13.Location.Y);
            label13.Location = p;
            label14.Text = MideTec.Properties.Resources.String421;    
            p = new Point(tbPacketsSent.Location.X - label14.Size.Width - margin, label14.Location.Y);
            label14.Location = p;
            label15.Text = MideTec.Properties.Resources.String422;     
            p = new Point(tbPacketsReceived.Location.X - label15.Size.Width - margin, label15.Location.Y);
            label15.Location = p;
            label16.Text = MideTec.Properties.Resources.String425;      
            p = new Point(tbTimeOuts.Location.X - label16.Size.Width - margin, label16.Location.Y);
            label16.Location = p;
            label17.Text = MideTec.Properties.Resources.String424;       
            p = new Point(tbChecksumErrors.Location.X - label17.Size.Width - margin, label17.Location.Y);
            label17.Location = p;
            label18.Text = MideTec.Properties.Resources.String426;     
            p = new Point(tbCorruptPackets.Location.X - label18.Size.Width - margin, label18.Location.Y);
            label18.Location = p;
                 

            // String691 takes the detector's ID as the first placeholder and the port's text as
            // the second.
            Text = String.Format(MideTec.Properties.Resources.String691,  
                 _det.IDOfDetector, _comport.ToString());
          
        }
        private void propertiesDetector_Load(object sender, EventArgs e)
        {
            // Visibility is applied before the first fill, so hidden fields never flash up.
            UpdateVisibility(_ul);
            DisplayDetectorInfo(_det);
            // The first refresh comes 1 s after load. TimerExpired then takes over at 500 ms.
            _timer.ExpireIn(SelbeFenTimer.Delay.ExpireIn1s);
            KeyDown += new KeyEventHandler(propertiesDetector_KeyDown);
        }
        private void propertiesDetector_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Escape)
            {
                e.Handled = true;
                this.Close();
            }
            // F5 forces an immediate refresh without waiting for the timer.
            if (e.KeyCode == Keys.F5)
            {
                DisplayDetectorInfo(_det);
            }
        }
        private void TimerExpired(object arg)
        {
            DisplayDetectorInfo(_det);
            // Re-arming after each refresh keeps updates coming every 500 ms until OnClosed
            // disposes the timer.
            _timer.ExpireIn(SelbeFenTimer.Delay.ExpireIn500ms);
        }
        private void UpdateVisibility(UserLevel ul)
        {
            // The firmware revision is shown at every level. The noise field appears only for
            // Engineer, and any unlisted level is treated like User.
            switch (ul)
            {
                case UserLevel.Technician:
                    label8.Visible = true;
                    textBoxDetPropFWRev.Visible = true;
                    label12.Visible = false;
                    textBoxDetPropNoise.Visible = false;
                    break;
                case UserLevel.Engineer:
                    label8.Visible = true;
                    textBoxDetPropFWRev.Visible = true;
                    label12.Visible = true;
                    textBoxDetPropNoise.Visible = true;
                    break;
                case UserLevel.User:
                default:
                    label8.Visible = true;
                    textBoxDetPropFWRev.Visible = true;
                    label12.Visible = false;
                    textBoxDetPropNoise.Visible = false;
                    break;
            }
        }
        private void _comport_DetectorFound(object sender, Detector d)
        {
            // The reference comparison means only the detector this form shows triggers a refresh.
            if (d == _det)
            {
                DisplayDetectorInfo(d);
            }
        }
        private delegate void DisplayDetectorInfoDelegate(Detector det);
        private void DisplayDetectorInfo(Detector det)
        {
            // Timer callbacks and other threads go through Invoke so the controls are only touched
            // on the UI thread. Any exception from the marshalled call is swallowed, leaving the
            // boxes as they were.
            if (InvokeRequired)
            {
                try
                {
                    DisplayDetectorInfoDelegate dd = new DisplayDetectorInfoDelegate(DisplayDetectorInfoCB);
                    Invoke(dd, new object[] { det });
                }
                catch { }
            }
            else
            {
                DisplayDetectorInfoCB(det);
            }
        }
        private void DisplayDetectorInfoCB(Detector det)
        {
            textBoxDetPropBHV.Text = det.BHVersion.ToString();
            textBoxDetPropHWID.Text = det.BHHWID.ToString();
            textBoxDetPropSN.Text = det.BHDeviceSNString;
            textBoxDetPropDevice.Text = det.BHDetType.ToString();
            textBoxDetPropCusID.Text = det.BHCustomerID.ToString();
            textBoxDetPropDetTyp.Text = det.FWDetectorTypeStr.ToString();
            // The version is kept as an integer in hundredths, so 123 is shown as "1.23".
            float v = det.FWVersion; v /= 100.0f;
            textBoxDetPropFWV.Text = v.ToString("F2");
            textBoxDetPropFWRev.Text = det.FWRevision.ToString();
            textBoxDetPropPDID.Text = det.FWPDID.ToString();
            textBoxDetPropParamPages.Text = det.FWNumOfPages.ToString();
            // The name the user is typing is left alone.
            if (!textBoxDetPropSiteName.Focused)
                textBoxDetPropSiteName.Text = det.FWSiteName;
            textBoxDetPropNoise.Text = det.BHNoise.ToString();

            // A firmware version of 0 swaps the caption of the firmware group for String697.
            if (det.FWVersion == 0)
            {
                groupBox2.Text = MideTec.Properties.Resources.String697;  
            }

            tbChecksumErrors.Text = det.chkSumError.ToString();
            tbTimeOuts.Text = det.NumberOfTimeOuts.ToString();
            tbCorruptPackets.Text = det.PaketLengthError.ToString();
            tbPacketsSent.Text = det.NumberOfPacketsSentToDetector.ToString();
            tbPacketsReceived.Text = det.NumberOfPacketsReceivedFromDetector.ToString();
            
            tbPacketsSent.Text = det.NumberOfPacketsSentToDetector.ToString();

            tbCreateDate.Text = det.DateInstantiated.ToString();

        }
        private void _det_DetectorOnlineStatusChanged(object sender,
            DetectorOnlineStatus onlineStatus)
        {
            // Only a Retry answer changes state. Cancel leaves _retry as it was.
            if (MessageBox.Show(MideTec.Properties.Resources.String695,  
                MideTec.Properties.Resources.String698, MessageBoxButtons.RetryCancel) == DialogResult.Retry)  
            {
                _retry = true;
            }
        }
        private delegate void SetCursorCBType(Cursor cursor);
        /// <summary>
        /// Target for SetCursorCBType, so the form's cursor can be set through a delegate.
        /// </summary>
        private void SetCursorCB(Cursor cursor)
        {
            Cursor = cursor;
        }
        private delegate void SendQueryCB(COMPort p);
        private void PingDetector()
        {
            // Sends a ping for the detector this form currently shows, over the port given to the
            // constructor.
            _comport.PingDetector(_det);
        }

        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            base.OnClosing(e);
        }

        private void textBoxDetPropSiteName_KeyDown(object sender, KeyEventArgs e)
        {
            // In WinForms Enter and Return are the same key value, so either check matches the
            // same press.
            if (e.KeyCode == Keys.Enter || e.KeyCode == Keys.Return)
            {
                // The refresh rewrites the box while the question is open, so the typed name is kept first.
                string name = textBoxDetPropSiteName.Text;
                // An unchanged name does nothing, so pressing Enter without edits does not prompt.
                if (name != _det.FWSiteName)
                {
                    DialogResult dr = MessageBox.Show(
                        String.Format(MideTec.Properties.Resources.String355, MideTec.Properties.Resources.String690),      
                        MideTec.Properties.Resources.String293, MessageBoxButtons.YesNo);          
                    if (dr == DialogResult.Yes) 
                    {
                        // The name is written only when the detector's ini file reports IsFull.
                        // Otherwise the user is told, and the detector keeps its old name.
                        if (_det.IniFile.IniFileStatus != IniFile.Status.IsFull)
                        {
                            MessageBox.Show(
                                String.Format(MideTec.Properties.Resources.String356,  
                                Environment.NewLine), MideTec.Properties.Resources.String100, MessageBoxButtons.OK);
                            return;
                        }
                        // The new name is stored on the detector before CommittSiteName is called.
                        _det.FWSiteName = name;
                        _det.CommittSiteName();
                    }
                }
            }
        }

        protected override void OnClosed(EventArgs e)
        {
            // Disposing the timer before the base close stops the 500 ms refresh cycle along with
            // the form.
            _timer.Dispose();
            base.OnClosed(e);
        }
    }
}
