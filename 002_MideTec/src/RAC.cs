using System;
using System.Drawing;
using System.Windows.Forms;
using IxviRen;
using MideTec.Properties;

namespace MideTec
{
    /// <summary>
    /// Resolve address conflict: detectors answering under one ID (conflictAddress) are moved to
    /// the free IDs from targetAddress on; range, a power of two, is how many IDs they may take.
    /// </summary>
    public class RAC : Form
    {
        private Label lblConflict;
        private Label lblTarget;
        private Label lblRange;
        private NumericUpDown nudConflict;
        private NumericUpDown nudTarget;
        private ComboBox cbRange;
        private Button btnOK;
        private Button btnCancel;

        public int conflictAddress { get { return (int)nudConflict.Value; } }
        public int targetAddress { get { return (int)nudTarget.Value; } }
        public int range { get { return (int)cbRange.SelectedItem; } }

        /// <param name="det">the detector in conflict, or null when a port is selected</param>
        public RAC(Detector det)
        {
            InitializeComponent();
            Text = Resources.String184;
            Icon = Resources.tbicon;
            btnOK.Text = Resources.String102;
            btnCancel.Text = Resources.String101;
            for (int r = 1; r <= 128; r *= 2)
                cbRange.Items.Add(r);
            cbRange.SelectedItem = 8;
            if (det != null)
                nudConflict.Value = Math.Max(1, Math.Min(250, (int)det.IDOfDetector));
            nudTarget.ValueChanged += (s, e) => LimitRange();
            cbRange.SelectedIndexChanged += (s, e) => LimitRange();
            LimitRange();
        }

        /// <summary>The new IDs must stay within 1..250: the first ID is lowered when the range would end above.</summary>
        private void LimitRange()
        {
            if (nudTarget.Value + range - 1 > 250)
                nudTarget.Value = 250 - range + 1;
        }

        private void InitializeComponent()
        {
            this.lblConflict = new Label { Location = new Point(12, 15), AutoSize = true, Text = "Conflicting ID:" };
            this.lblTarget = new Label { Location = new Point(12, 41), AutoSize = true, Text = "First new ID:" };
            this.lblRange = new Label { Location = new Point(12, 67), AutoSize = true, Text = "Number of IDs:" };
            this.nudConflict = new NumericUpDown { Name = "nudConflict", Location = new Point(138, 12), Size = new Size(60, 20), Minimum = 1, Maximum = 250, Value = 1, TabIndex = 0 };
            this.nudTarget = new NumericUpDown { Name = "nudTarget", Location = new Point(138, 38), Size = new Size(60, 20), Minimum = 1, Maximum = 250, Value = 100, TabIndex = 1 };
            this.cbRange = new ComboBox { Name = "cbRange", Location = new Point(138, 64), Size = new Size(60, 21), DropDownStyle = ComboBoxStyle.DropDownList, TabIndex = 2 };
            this.btnOK = new Button { Name = "btnOK", DialogResult = DialogResult.OK, Location = new Point(42, 96), Size = new Size(75, 23), TabIndex = 3 };
            this.btnCancel = new Button { DialogResult = DialogResult.Cancel, Location = new Point(123, 96), Size = new Size(75, 23), TabIndex = 4 };
            this.SuspendLayout();
            this.AcceptButton = this.btnOK;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new Size(212, 131);
            this.Controls.AddRange(new Control[] { lblConflict, lblTarget, lblRange, nudConflict, nudTarget, cbRange, btnOK, btnCancel });
            this.FormBorderStyle = FormBorderStyle.FixedToolWindow;
            this.Name = "RAC";
            this.ResumeLayout(false);
        }
    }
}
