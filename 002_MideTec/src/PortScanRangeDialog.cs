/*
 * Lets the user edit a scan range of IDs (first, last and count) for a COM port, keeping three
 * text boxes consistent with each other, and on OK writes the range into the port and its saved
 * settings. The caller sets RangeStart, RangeEnd and Port before the form loads, because Load
 * derives Range from them and fills the boxes. After that, typing in the focused box recomputes
 * the other two values, leaving a box clamps start to end, and every change rewrites all three
 * boxes from the three fields.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace MideTec
{
    public partial class PortScanRangeDialog : Form
    {
        // parameters
        public int RangeStart       = 0;
        public int RangeEnd         = 0;
        /// <summary>
        /// Inclusive count of IDs, always derived from the two ends: start 3 and end 10 give 8.
        /// </summary>
        private int Range           = 0;

        /// <summary>
        /// When null, the Default button does nothing and OK only closes the form.
        /// </summary>
        public IxviRen.COMPort Port = null;

        public PortScanRangeDialog(Point location)
        {
            InitializeComponent();

            Port = null;

            RangeStart  = 0;
            Range       = 0;

            RangeEnd    = 0;

            this.Localize();

            this.Load += new EventHandler(PortScanRangeDialog_Load);
        }
        
        private void Localize()
        {
            // margin between label and field
            int margin = 5;

            this.label1.Text = Properties.Resources.String706;
            // Each label is placed so its right edge sits margin pixels left of its text box,
            // using the label's current width.
            this.label1.Location = new Point(tbFirstID.Location.X - this.label1.Size.Width - margin, label1.Location.Y);

            this.label2.Text = Properties.Resources.String707;
            this.label2.Location = new Point(tbLastID.Location.X - this.label2.Size.Width - margin, label2.Location.Y);;
            
            this.label3.Text = Properties.Resources.String708;
            this.label3.Location = new Point(tbIDRange.Location.X - this.label3.Size.Width - margin, label3.Location.Y);

            this.tbInstructions.Text = Properties.Resources.String709;

            this.Text = Properties.Resources.String711;
            this.Icon = Properties.Resources.tbicon;
        }

        void PortScanRangeDialog_Load(object sender, EventArgs e)
        {
            // Example: RangeStart 1 and RangeEnd 16 give Range 16.
            Range             = RangeEnd - RangeStart + 1;
            
            UpdateTextboxesWithValues();

            if (this.Port != null && this.Port.IsOpen)
            {
                this.buttonOK.Text = Properties.Resources.String40;
            }

            // Handlers are attached only after the first fill, so filling the boxes here runs none
            // of the handlers below.
            this.tbIDRange.TextChanged += new EventHandler(textBox_textChanged);
            this.tbFirstID.TextChanged += new EventHandler(textBox_textChanged);
            this.tbLastID.TextChanged  += new EventHandler(textBox_textChanged);

            this.tbIDRange.LostFocus   += new EventHandler(textBox_LostFocus);
            this.tbFirstID.LostFocus   += new EventHandler(textBox_LostFocus);
            this.tbLastID.LostFocus    += new EventHandler(textBox_LostFocus);

            this.tbIDRange.KeyDown     += new KeyEventHandler(textBox_KeyDown);
            this.tbFirstID.KeyDown     += new KeyEventHandler(textBox_KeyDown);
            this.tbLastID.KeyDown      += new KeyEventHandler(textBox_KeyDown);
        }

        void textBox_KeyDown(object sender, KeyEventArgs e)
        {
            TextBox sourceTextbox = sender as TextBox;
            // Up and Down move focus along first, last, count; Up from the first box or Down from
            // the count box does nothing.
            switch (e.KeyCode)
            {
                case Keys.Escape:
                    this.buttonCancel.PerformClick();
                    break;

                case Keys.Return:
                    this.buttonOK.PerformClick();
                    break;
                
                case Keys.Up:
                    if ((sourceTextbox == this.tbIDRange))
                    {
                        this.tbLastID.Focus();
                        break;
                    }

                    if ((sourceTextbox == this.tbLastID))
                    {
                        this.tbFirstID.Focus();
                        break;
                    }
                    break;
                
                case Keys.Down:
                    if ((sourceTextbox == this.tbFirstID))
                    {
                        this.tbLastID.Focus();
                        break;
                    }

                    if ((sourceTextbox == this.tbLastID))
                    {
                        this.tbIDRange.Focus();
                        break;
                    }
                    break;
            }
        }

        void textBox_LostFocus(object sender, EventArgs e)
        {
            TextBox tx = sender as TextBox;
            
            if (tx == this.tbLastID)
            {
                // Typing in the last box never moves the start, so a start left above the end is
                // fixed here: start 20 and end 10 become start 10 and Range 1.
                if (RangeStart > RangeEnd)          RangeStart = RangeEnd;
                if (RangeStart <= RangeEnd)         Range  = (RangeEnd - RangeStart) + 1;
            }

            UpdateTextboxesWithValues();
        }

        void textBox_textChanged(object sender, EventArgs e)
        {
            TextBox tx = sender as TextBox;
            try
            {
                // Only the focused box drives a recompute; rewriting the other boxes raises this
                // handler again for them, but they are not focused, and for the focused box the
                // equality test skips a second recompute.
                if (tx.Focused)
                {
                         if (tx == this.tbFirstID)
                    {
                        // Empty or non-numeric text throws FormatException, which is caught so the
                        // values stay as they were and the box keeps what was typed.
                        if (RangeStart     != Convert.ToInt32(this.tbFirstID.Text))
                        {
                            RangeStart      = Convert.ToInt32(tx.Text);
                            if (RangeStart > 255)               RangeStart = 255;
                            
                            // Example: end 10 and start typed as 12 give end 12 and Range 1.
                            if (RangeStart > RangeEnd)          RangeEnd   = RangeStart;  // We adapt it to make the range sound
                            
                            Range           = (RangeEnd - RangeStart) + 1;
                        }
                    }
                    else if (tx == this.tbLastID)
                    {
                        if (RangeEnd       != Convert.ToInt32(this.tbLastID.Text))
                        {
                            RangeEnd        = Convert.ToInt32(this.tbLastID.Text);
                            if (RangeEnd < 1)                   RangeEnd   = 1;
                            if (RangeEnd > 255)                 RangeEnd   = 255;

                            // If the new end is below the start, Range keeps its old value until
                            // the box loses focus.
                            if (RangeStart <= RangeEnd)         Range      = (RangeEnd - RangeStart) + 1;
                        }
                    }
                    else if (tx == this.tbIDRange)
                    {
                        if (Range          != Convert.ToInt32(this.tbIDRange.Text))
                        {
                            Range           = Convert.ToInt32(tbIDRange.Text);
                            if (Range < 1)                      Range       = 1;
                            if (Range > 255)                    Range       = 255;
                            
                            // Example: start 1, end 10 and count 12 give start -1, then 1, so end
                            // becomes 12; count 5 leaves start 1 and gives end 5.
                            if (RangeStart + Range + 1 > RangeEnd)
                                                                RangeStart  = RangeEnd - Range + 1;
                            if (RangeStart < 0)                 RangeStart  = 1;
                            
                            RangeEnd = RangeStart + Range - 1;
                        }
                    }
                }

                UpdateTextboxesWithValues();
            }
            catch (FormatException) { return; }
            catch (OverflowException) { return; }
        }

        private void UpdateTextboxesWithValues()
        {
            // Each assignment raises TextChanged for that box.
            tbIDRange.Text = Range.ToString();
            tbFirstID.Text = RangeStart.ToString();
            tbLastID.Text  = RangeEnd.ToString();
        }
        
        private void buttonDefault_Click(object sender, EventArgs e)
        {
            if (Port == null) return;

            // Restores the range already stored in the port.
            RangeStart  = Port.ScanFrom;
            RangeEnd    = Port.ScanTo;
            
            Range = (RangeEnd - RangeStart + 1);
            
            UpdateTextboxesWithValues();
        }

        private void buttonCancel_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        private void buttonOK_Click(object sender, EventArgs e)
        {
            if (this.Port != null)
            {
                // Only the low 8 bits are kept so the values fit a byte.
                this.Port.ScanFrom = (byte)(RangeStart  & 255);
                this.Port.ScanTo   = (byte)(RangeEnd    & 255);

                int i = 0;

                // The first settings entry whose name equals Port.ToString() gets the range and
                // the settings are saved; with no match the port is still changed but nothing is
                // saved.
                IxviRen.Properties.IxviRenSettings locSettings = IxviRen.SelbeFenLib.GetSelbeFenLib().GetSynchronizedSettings();
                for (i = 0; (locSettings != null && locSettings.AllCOMPortSettings != null && i < locSettings.AllCOMPortSettings.Length); i ++)
                {
                    if (String.Compare(locSettings.AllCOMPortSettings[i].COMPortName ,  this.Port.ToString()) == 0)
                    {
                        locSettings.AllCOMPortSettings[i].ScanFrom = this.Port.ScanFrom;
                        locSettings.AllCOMPortSettings[i].ScanTo   = this.Port.ScanTo;

                        locSettings.Save();
                        break;
                    }
                }
            }
            // The form closes even with no port; OK's DialogResult is set on the button itself.
            this.Close();
        }
    }
}
