using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using IxviRen;
using MideTec.Properties;

namespace MideTec
{
    /// <summary>
    /// Common part of the family configuration dialogs (SYSAZA1Config, SYSAZA2Config,
    /// SideMountConfig): one row per detector parameter, filled from the detector as its values
    /// arrive; Start writes every row in the parameter's own format and, once the detector has
    /// acknowledged all of them (or refused one), raises AutoConfigCompleted.
    /// </summary>
    public class DetectorConfigForm : Form
    {
        public delegate void AutoConfigCompletedDelegate(object sender, AutoConfigResult acr);
        public event AutoConfigCompletedDelegate AutoConfigCompleted;

        protected readonly Detector _det;
        private readonly COMPort _port;
        private readonly Dictionary<ushort, TextBox> _fields = new Dictionary<ushort, TextBox>();
        private readonly HashSet<ushort> _pending = new HashSet<ushort>();
        private int _y = 12;
        private volatile bool _writing;
        protected readonly Button btnStart;
        protected readonly Label lblStatus;

        public COMPort Port { get { return _port; } }

        /// <summary>Parameters the detector does not know throw ELRIVANException from AddParam.</summary>
        protected DetectorConfigForm(Detector det, COMPort port, string title)
        {
            _det = det;
            _port = port;
            btnStart = new Button { Name = "btnStart", Size = new Size(90, 23), Text = Resources.String42 };
            lblStatus = new Label { Name = "lblStatus", Size = new Size(340, 30) };
            FormBorderStyle = FormBorderStyle.FixedToolWindow;
            Icon = Resources.tbicon;
            Text = title + ": " + det.ToString() + " (" + port + ")";
            btnStart.Click += (s, e) => WriteAll();
            _det.ParamValueUpdate += Det_ParamValueUpdate;
            _det.WriteParamSucceeded += Det_WriteParamSucceeded;
            _det.WriteParamFailed += Det_WriteParamFailed;
            _det.ParamValueOutOfRange += Det_ParamValueOutOfRange;
            FormClosed += (s, e) =>
            {
                _det.ParamValueUpdate -= Det_ParamValueUpdate;
                _det.WriteParamSucceeded -= Det_WriteParamSucceeded;
                _det.WriteParamFailed -= Det_WriteParamFailed;
                _det.ParamValueOutOfRange -= Det_ParamValueOutOfRange;
            };
        }

        /// <summary>A row for an input that is no detector parameter.</summary>
        protected TextBox AddInput(string name, string label, string value)
        {
            var tb = new TextBox { Name = name, Text = value };
            AddRow(label, tb);
            return tb;
        }

        /// <summary>A row for a detector parameter; its value is requested from the detector.</summary>
        protected TextBox AddParam(Protocol.UniqueIDs id, string label)
        {
            var tb = new TextBox { Name = "tb" + (ushort)id };
            _fields[(ushort)id] = tb;
            AddRow(label, tb);
            _det.GetValueByUniqueID((ushort)id, 0);
            return tb;
        }

        private void AddRow(string label, Control c)
        {
            Controls.Add(new Label { Text = label, Location = new Point(12, _y + 3), AutoSize = true });
            c.Location = new Point(220, _y);
            c.Size = new Size(130, 20);
            Controls.Add(c);
            _y += 26;
        }

        /// <summary>Puts the Start button and the status line below the rows.</summary>
        protected void FinishLayout()
        {
            btnStart.Location = new Point(260, _y + 6);
            lblStatus.Location = new Point(12, _y + 36);
            Controls.Add(btnStart);
            Controls.Add(lblStatus);
            ClientSize = new Size(364, _y + 72);
        }

        /// <summary>Called before the values are written, e.g. to compute some from others.</summary>
        protected virtual void BeforeWrite() { }

        /// <summary>Called on the UI thread after the detector acknowledged every value.</summary>
        protected virtual void Written() { }

        private void WriteAll()
        {
            BeforeWrite();
            lock (_pending)
            {
                _pending.Clear();
                foreach (ushort id in _fields.Keys)
                    _pending.Add(id);
            }
            _writing = true;
            btnStart.Enabled = false;
            lblStatus.Text = string.Empty;
            foreach (var kv in _fields)
                _det.SetFormattedParamAsync(kv.Key, kv.Value.Text.Trim());
        }

        private void Det_ParamValueUpdate(object sender, DetParamValue dpv)
        {
            TextBox tb;
            if (_fields.TryGetValue(dpv.detParam.paramID, out tb))
                OnUI(() => { if (!_writing) tb.Text = dpv.ToString(); });
        }

        private void Det_WriteParamSucceeded(object sender, ushort paramID)
        {
            bool done;
            lock (_pending)
                done = _pending.Remove(paramID) && _pending.Count == 0;
            if (done)
                OnUI(() => { Written(); Complete(true, string.Empty); });
        }

        private void Det_WriteParamFailed(object sender, ushort paramID, byte[] rawMessage)
        {
            bool mine;
            lock (_pending)
            {
                mine = _pending.Contains(paramID);
                _pending.Clear();
            }
            if (mine)
                OnUI(() => Complete(false, string.Format(Resources.String69, _det.ToString(), _det.IniFile.GetParamByID(paramID), _fields[paramID].Text, "-")));
        }

        /// <summary>A value outside the parameter's limits is not sent: the run ends with the limits.</summary>
        private void Det_ParamValueOutOfRange(object sender, DetParamValueOutOfRange e)
        {
            bool mine;
            lock (_pending)
            {
                mine = _pending.Contains(e.ParamDescriptor.paramID);
                _pending.Clear();
            }
            if (mine)
                OnUI(() => Complete(false, OutOfRangeText(e)));
        }

        /// <summary>The parameter and its limits in the parameter's units, or the detector's own comment.</summary>
        internal static string OutOfRangeText(DetParamValueOutOfRange e)
        {
            DetParam dp = e.ParamDescriptor;
            Func<long, string> units = raw => dp.paramHasScale ? ((raw + dp.scaleOffset) * (double)dp.scaleMultiplier / dp.scaleDivisor).ToString(dp.floatFactorFormat) : raw.ToString();
            return dp + ": " + (e.customMessage ?? string.Format(Resources.String174, units(dp.minValue), units(dp.maxValue), Resources.String100));
        }

        private void Complete(bool success, string reason)
        {
            _writing = false;
            btnStart.Enabled = true;
            lblStatus.Text = success ? Resources.String95 : reason;
            if (AutoConfigCompleted != null)
                AutoConfigCompleted(this, new AutoConfigResult(_port, new List<Detector> { _det }, success, reason));
        }

        private void OnUI(Action a)
        {
            try { BeginInvoke((MethodInvoker)(() => a())); }
            catch (InvalidOperationException) { }
        }
    }
}
