using System;
using System.Drawing;
using System.Windows.Forms;
using IxviRen;
using LogView.Properties;
using LorbeTec;

namespace MideTec
{
    /// <summary>
    /// IR profile of a SYSAZA1: the voltages of its IR channels, polled every second, one row per
    /// poll, newest first; at most the logger's buffer size of rows are kept.
    /// </summary>
    public class IrProfile : Form
    {
        private static readonly ushort[] Channels = {
            (ushort)Protocol.UniqueIDs.cSYSAZA1PIRVoltageIR, (ushort)Protocol.UniqueIDs.cSYSAZA1PIRVoltageIR1,
            (ushort)Protocol.UniqueIDs.cSYSAZA1PIRVoltageIR2, (ushort)Protocol.UniqueIDs.cSYSAZA1PIRVoltageIR3,
            (ushort)Protocol.UniqueIDs.cSYSAZA1PIRVoltageIR4 };

        private readonly Detector _det;
        private readonly int _maxRows;
        private readonly ListView lvProfile;
        private readonly string[] _row = new string[Channels.Length + 1];
        private readonly SelbeFenTimer _timer;

        public IrProfile(Detector det, LogViewSettings settings)
        {
            _det = det;
            _maxRows = Math.Max(10, ((LogViewSettings)System.Configuration.SettingsBase.Synchronized(settings)).LoggerBufferSize);
            lvProfile = new ListView { Name = "lvProfile", Dock = DockStyle.Fill, View = View.Details, FullRowSelect = true };
            lvProfile.Columns.Add("Time", 90);
            foreach (string c in new[] { "IR", "IR1", "IR2", "IR3", "IR4" })
                lvProfile.Columns.Add(c + " [V]", 70);
            SuspendLayout();
            Controls.Add(lvProfile);
            ClientSize = new Size(460, 300);
            Icon = MideTec.Properties.Resources.tbicon;
            ResumeLayout(false);
            _det.ParamValueUpdate += Det_ParamValueUpdate;
            _timer = new SelbeFenTimer(Poll);
            Load += (s, e) => _timer.ExpireIn(10);
            FormClosed += (s, e) => { _timer.Dispose(); _det.ParamValueUpdate -= Det_ParamValueUpdate; };
        }

        private void Poll(object state)
        {
            try
            {
                foreach (ushort id in Channels)
                    _det.GetValueByUniqueID(id, 900);
                BeginInvoke((MethodInvoker)AddRow);
            }
            catch (ELRIVANException) { return; }
            catch (InvalidOperationException) { return; }
            _timer.ExpireIn(1000);
        }

        private void Det_ParamValueUpdate(object sender, DetParamValue dpv)
        {
            int i = Array.IndexOf(Channels, dpv.detParam.paramID);
            if (i >= 0)
                lock (_row)
                    _row[i + 1] = dpv.ToString();
        }

        private void AddRow()
        {
            lock (_row)
            {
                _row[0] = DateTime.Now.ToLongTimeString();
                lvProfile.Items.Insert(0, new ListViewItem((string[])_row.Clone()));
            }
            while (lvProfile.Items.Count > _maxRows)
                lvProfile.Items.RemoveAt(lvProfile.Items.Count - 1);
        }
    }
}
