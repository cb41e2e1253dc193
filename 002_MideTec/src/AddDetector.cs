using System.Drawing;
using System.Windows.Forms;
using IxviRen;
using MideTec.Properties;

namespace MideTec
{
    /// <summary>Asks for the ID of a detector to add to a port by hand.</summary>
    public class AddDetector : Form
    {
        private readonly NumericUpDown nudID;

        public COMPort Port { get; private set; }
        public byte DetectorID { get { return (byte)nudID.Value; } }

        public AddDetector(COMPort port)
        {
            Port = port;
            nudID = new NumericUpDown { Location = new Point(108, 12), Size = new Size(60, 20), Minimum = 1, Maximum = 250, Value = 1 };
            var ok = new Button { DialogResult = DialogResult.OK, Location = new Point(12, 44), Size = new Size(75, 23), Text = Resources.String102 };
            var cancel = new Button { DialogResult = DialogResult.Cancel, Location = new Point(93, 44), Size = new Size(75, 23), Text = Resources.String101 };
            SuspendLayout();
            Controls.AddRange(new Control[] { new Label { Location = new Point(12, 15), AutoSize = true, Text = "Detector ID:" }, nudID, ok, cancel });
            AcceptButton = ok;
            CancelButton = cancel;
            ClientSize = new Size(184, 80);
            FormBorderStyle = FormBorderStyle.FixedToolWindow;
            Text = Resources.String331 + ": " + port;
            ResumeLayout(false);
        }
    }
}
