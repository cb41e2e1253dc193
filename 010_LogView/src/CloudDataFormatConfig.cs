using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace LogView
{
    /// <summary>
    /// Dialog for the logger's cloud forwarding: one line per forwarding configuration, each a
    /// comma-separated element for CloudForwarderDescriptor (the interval in minutes, or in hours
    /// with a trailing "h", 0 for every vehicle, then the fields to send), and whether forwarding is
    /// on. After OK, result holds the non-empty lines.
    /// </summary>
    public class CloudDataFormatConfig : Form
    {
        public string[] result;
        public bool ForwardingToCloudIsActive;

        private CheckBox _cbActive;
        private TextBox _tbDescriptors;

        public CloudDataFormatConfig()
        {
            Text = "Cloud data format";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            StartPosition = FormStartPosition.CenterParent;
            ClientSize = new System.Drawing.Size(420, 250);

            _cbActive = new CheckBox { Text = "Forward traffic data to the cloud", Checked = true, AutoSize = true, Location = new System.Drawing.Point(12, 12) };
            var hint = new Label
            {
                Text = "One line per message: interval in minutes (2h = hours, 0 = every vehicle), then the fields " +
                       "V speed, L length, C count, CL class, P position, O occupancy, G gap, STAT status, LTC counter. " +
                       "Example: 15,V,L,C,CL",
                Location = new System.Drawing.Point(12, 38),
                Size = new System.Drawing.Size(396, 48)
            };
            _tbDescriptors = new TextBox { Multiline = true, ScrollBars = ScrollBars.Vertical, Location = new System.Drawing.Point(12, 90), Size = new System.Drawing.Size(396, 110) };
            var ok = new Button { Text = "OK", DialogResult = DialogResult.OK, Location = new System.Drawing.Point(252, 212) };
            var cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Location = new System.Drawing.Point(333, 212) };
            ok.Click += new EventHandler(ok_Click);
            AcceptButton = ok;
            CancelButton = cancel;
            Controls.AddRange(new Control[] { _cbActive, hint, _tbDescriptors, ok, cancel });
        }

        private void ok_Click(object sender, EventArgs e)
        {
            var lines = new List<string>();
            foreach (string line in _tbDescriptors.Lines)
            {
                string element = line.Replace(" ", "").Trim(',');
                if (element.Length > 0)
                    lines.Add(element);
            }
            result = lines.ToArray();
            ForwardingToCloudIsActive = _cbActive.Checked;
        }
    }
}
