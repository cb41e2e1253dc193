using System.Drawing;
using System.Windows.Forms;
using IxviRen;
using MideTec.Properties;

namespace MideTec
{
    /// <summary>
    /// Asks for a detector's new ID. On OK, Tag holds the text entered; the caller converts and
    /// checks it (1 to 250, free on the port) before writing it to the detector.
    /// </summary>
    public class ChangeDetectorID : Form
    {
        private Label lblID;
        private TextBox tbID;
        private Button btnOK;
        private Button btnCancel;

        public ChangeDetectorID(Detector det)
        {
            InitializeComponent();
            Text = Resources.String583 + ": " + det.ToString();
            tbID.Text = det.IDOfDetector.ToString();
            btnOK.Text = Resources.String102;
            btnCancel.Text = Resources.String101;
            Icon = Resources.tbicon;
            btnOK.Click += (s, e) => Tag = tbID.Text.Trim();
        }

        private void InitializeComponent()
        {
            this.lblID = new Label();
            this.tbID = new TextBox();
            this.btnOK = new Button();
            this.btnCancel = new Button();
            this.SuspendLayout();
            this.lblID.Location = new Point(12, 15);
            this.lblID.AutoSize = true;
            this.lblID.Text = "ID (1-250):";
            this.tbID.Location = new Point(108, 12);
            this.tbID.Name = "tbID";
            this.tbID.Size = new Size(60, 20);
            this.tbID.TabIndex = 0;
            this.btnOK.DialogResult = DialogResult.OK;
            this.btnOK.Location = new Point(12, 44);
            this.btnOK.Name = "btnOK";
            this.btnOK.Size = new Size(75, 23);
            this.btnOK.TabIndex = 1;
            this.btnCancel.DialogResult = DialogResult.Cancel;
            this.btnCancel.Location = new Point(93, 44);
            this.btnCancel.Size = new Size(75, 23);
            this.btnCancel.TabIndex = 2;
            this.AcceptButton = this.btnOK;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new Size(184, 80);
            this.Controls.AddRange(new Control[] { this.lblID, this.tbID, this.btnOK, this.btnCancel });
            this.FormBorderStyle = FormBorderStyle.FixedToolWindow;
            this.Name = "ChangeDetectorID";
            this.ResumeLayout(false);
        }
    }
}
