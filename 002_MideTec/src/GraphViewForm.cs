using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using IxviRen;
using LorbeTec;
using MideTec.Properties;

namespace MideTec
{
    /// <summary>
    /// Live graph of a detector's parameters on GraphView: the checked parameters are polled at
    /// the settings' GraphViewPollingRate and each value received is drawn; Save writes the graph's
    /// data (GraphView's GraphData) to a file.
    /// </summary>
    public class GraphViewForm : Form
    {
        public delegate void BeginRunningDelegate(object sender);
        public delegate void EndRunningDelegate(object sender);
        /// <summary>Raised when the graph starts drawing, and when it stops.</summary>
        public event BeginRunningDelegate BeginRunning;
        public event EndRunningDelegate EndRunning;

        private readonly Detector _det;
        private readonly UserLevelManager _ulm;
        private readonly CheckedListBox clbParams;
        private readonly Panel panelGraph;
        private readonly Button btnStartStop;
        private readonly Button btnSave;
        private string _saveTo;
        private GraphView.GraphView _graph;
        private SelbeFenTimer _timer;
        private int _pollMs;
        private volatile bool _running;
        private readonly List<ushort> _polled = new List<ushort>();

        public COMPort Port { get { return _det.Port; } }

        public GraphViewForm(Detector det, UserLevelManager ulm)
        {
            _det = det;
            _ulm = ulm;
            clbParams = new CheckedListBox { Name = "clbParams", Dock = DockStyle.Left, Width = 180, CheckOnClick = true };
            btnStartStop = new Button { Name = "btnStartStop", Dock = DockStyle.Bottom, Text = Resources.String42 };
            btnSave = new Button { Name = "btnSave", Dock = DockStyle.Bottom, Text = Resources.String502 };
            panelGraph = new Panel { Name = "panelGraph", Dock = DockStyle.Fill, BackColor = Color.Black };
            var left = new Panel { Dock = DockStyle.Left, Width = 180 };
            left.Controls.Add(clbParams);
            left.Controls.Add(btnStartStop);
            left.Controls.Add(btnSave);
            clbParams.Dock = DockStyle.Fill;
            SuspendLayout();
            Controls.Add(panelGraph);
            Controls.Add(left);
            ClientSize = new Size(800, 400);
            Icon = Resources.tbicon;
            ResumeLayout(false);

            if (det.IniFile != null)
                foreach (DetParam dp in det.IniFile)
                    if (!dp.isArray)
                        clbParams.Items.Add(dp);
            btnStartStop.Click += (s, e) => { if (_running) StopGraph(); else StartGraph(); };
            btnSave.Click += (s, e) => SaveGraph();
            Load += (s, e) => Cursor = Cursors.Default;
            FormClosed += (s, e) => StopGraph();
        }

        private void StartGraph()
        {
            var settings = (MideTecSettings)MideTecSettings.Synchronized(MideTecSettings.Default);
            _pollMs = Math.Max(100, settings.GraphViewPollingRate);
            _polled.Clear();
            _polled.AddRange(clbParams.CheckedItems.Cast<DetParam>().Select(p => p.paramID));
            if (_polled.Count == 0)
                return;
            if (_graph != null)
                _graph.Close();
            _graph = new GraphView.GraphView(panelGraph, Color.Black);
            _graph.WriteGraphDataRequest += WriteGraphData;
            Color[] colors = { Color.Yellow, Color.Cyan, Color.Lime, Color.Orange, Color.Magenta, Color.White };
            for (int i = 0; i < _polled.Count; i++)
            {
                DetParam dp = _det.IniFile.GetParamByID(_polled[i]);
                _graph.AddSet(_polled[i], colors[i % colors.Length], dp.ToString(), 20 + 40 * i, dp.isBit);
            }
            _det.ParamValueUpdate += Det_ParamValueUpdate;
            _graph.Start();
            _running = true;
            btnStartStop.Text = Resources.String127;
            clbParams.Enabled = false;
            _timer = new SelbeFenTimer(Poll);
            _timer.ExpireIn(_pollMs);
            if (BeginRunning != null)
                BeginRunning(this);
        }

        private void StopGraph()
        {
            if (!_running)
                return;
            _running = false;
            _det.ParamValueUpdate -= Det_ParamValueUpdate;
            if (_timer != null)
                _timer.Dispose();
            btnStartStop.Text = Resources.String42;
            clbParams.Enabled = true;
            if (EndRunning != null)
                EndRunning(this);
        }

        private void SaveGraph()
        {
            if (_graph == null)
                return;
            using (var dlg = new SaveFileDialog { Filter = "Graph data (*.graph)|*.graph|*.*|*.*", FileName = "Graph_" + _det.IDOfDetector + ".graph" })
            {
                if (dlg.ShowDialog(this) != DialogResult.OK)
                    return;
                _saveTo = dlg.FileName;
            }
            _graph.SaveData();
        }

        private void WriteGraphData(object sender, GraphView.GraphData data)
        {
            using (var fs = System.IO.File.Create(_saveTo))
                new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter().Serialize(fs, data);
        }

        private void Poll(object state)
        {
            if (!_running)
                return;
            foreach (ushort id in _polled)
                _det.GetValueByUniqueID(id, _pollMs);
            _timer.ExpireIn(_pollMs);
        }

        private void Det_ParamValueUpdate(object sender, DetParamValue dpv)
        {
            if (!_running || !_polled.Contains(dpv.detParam.paramID))
                return;
            try
            {
                BeginInvoke((MethodInvoker)(() =>
                {
                    if (dpv.detParam.isBit)
                        _graph.AddBinaryValue(dpv.detParam.paramID, dpv.ValueForGraph);
                    else
                        _graph.AddValue(dpv.detParam.paramID, dpv.ValueForGraph);
                }));
            }
            catch (InvalidOperationException) { }
        }
    }
}
