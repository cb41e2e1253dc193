using System;
using System.Drawing;
using System.Windows.Forms;
using IxviRen;
using LogView.Properties;

namespace MideTec
{
    /// <summary>
    /// Lists the vehicles a detector reports, newest first, with their speed, length, class and
    /// lane; at most the logger's buffer size of them are kept.
    /// </summary>
    public class VehicleProfile : Form
    {
        private readonly Detector _det;
        private readonly int _maxRows;
        private readonly ListView lvVehicles;

        public VehicleProfile(Detector det, LogViewSettings settings)
        {
            _det = det;
            _maxRows = Math.Max(10, ((LogViewSettings)System.Configuration.SettingsBase.Synchronized(settings)).LoggerBufferSize);
            lvVehicles = new ListView { Name = "lvVehicles", Dock = DockStyle.Fill, View = View.Details, FullRowSelect = true };
            foreach (string c in new[] { "Time", "Speed [km/h]", "Length [m]", "Class", "Lane" })
                lvVehicles.Columns.Add(c, 100);
            SuspendLayout();
            Controls.Add(lvVehicles);
            ClientSize = new Size(520, 300);
            Icon = MideTec.Properties.Resources.tbicon;
            ResumeLayout(false);
            _det.NewTLSData += Det_NewTLSData;
            FormClosed += (s, e) => _det.NewTLSData -= Det_NewTLSData;
        }

        private void Det_NewTLSData(object sender, TLSDataDecoded tdd)
        {
            if (tdd.vehicles == null || tdd.vehicles.Length == 0)
                return;
            try { BeginInvoke((MethodInvoker)(() => AddVehicles(tdd.vehicles))); }
            catch (InvalidOperationException) { }
        }

        private void AddVehicles(Vehicle[] vehicles)
        {
            foreach (Vehicle v in vehicles)
            {
                lvVehicles.Items.Insert(0, new ListViewItem(new[] {
                    DateTime.Now.ToLongTimeString(), v.v_speed.ToString(), (v.v_length / 100.0).ToString("F2"),
                    v.Class.ToString(), v.LanePositionString }));
            }
            while (lvVehicles.Items.Count > _maxRows)
                lvVehicles.Items.RemoveAt(lvVehicles.Items.Count - 1);
        }
    }
}
