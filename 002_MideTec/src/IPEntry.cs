using System.Drawing;
using System.Net;
using System.Windows.Forms;
using MideTec.Properties;

namespace MideTec
{
    /// <summary>Asks for the address and TCP port of a remote site.</summary>
    public class IPEntry : Form
    {
        private readonly TextBox tbAddress;
        private readonly NumericUpDown nudPort;

        public IPAddress Address { get { IPAddress a; return IPAddress.TryParse(tbAddress.Text.Trim(), out a) ? a : null; } }
        public ushort Port { get { return (ushort)nudPort.Value; } }

        public IPEntry(IPAddress address, ushort port)
        {
            tbAddress = new TextBox { Location = new Point(108, 12), Size = new Size(120, 20), Text = address.ToString() };
            nudPort = new NumericUpDown { Location = new Point(108, 38), Size = new Size(70, 20), Minimum = 1, Maximum = 65535, Value = port };
            var ok = new Button { DialogResult = DialogResult.OK, Location = new Point(72, 70), Size = new Size(75, 23), Text = Resources.String102 };
            var cancel = new Button { DialogResult = DialogResult.Cancel, Location = new Point(153, 70), Size = new Size(75, 23), Text = Resources.String101 };
            SuspendLayout();
            Controls.AddRange(new Control[] {
                new Label { Location = new Point(12, 15), AutoSize = true, Text = "IP address:" },
                new Label { Location = new Point(12, 41), AutoSize = true, Text = "Port:" },
                tbAddress, nudPort, ok, cancel });
            AcceptButton = ok;
            CancelButton = cancel;
            ClientSize = new Size(240, 105);
            FormBorderStyle = FormBorderStyle.FixedToolWindow;
            Text = Resources.String542;
            ResumeLayout(false);
        }
    }
}
