using System;
using System.Drawing;
using System.Windows.Forms;
using LorbeTec;

namespace MideTec
{
    /// <summary>
    /// Shows the messages of the program's log system as they arrive, all of them or those of
    /// one source. One window at a time: OpenLogWindow brings an open one to the front.
    /// </summary>
    public class frmLogWindow : Form
    {
        private const string AllSources = "*";
        private static frmLogWindow _instance;

        private readonly ComboBox cbSource;
        private readonly TextBox tbLog;
        private string _subscribed;

        public static void OpenLogWindow()
        {
            if (_instance == null || _instance.IsDisposed)
            {
                _instance = new frmLogWindow();
                _instance.Show();
            }
            else
                _instance.Activate();
        }

        private frmLogWindow()
        {
            LogSystem.CreateLogSystem();
            cbSource = new ComboBox { Name = "cbSource", Dock = DockStyle.Top, DropDownStyle = ComboBoxStyle.DropDownList };
            tbLog = new TextBox { Name = "tbLog", Dock = DockStyle.Fill, Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Both, WordWrap = false };
            SuspendLayout();
            Controls.Add(tbLog);
            Controls.Add(cbSource);
            ClientSize = new Size(640, 400);
            Icon = Properties.Resources.tbicon;
            Text = Properties.Resources.String606;
            ResumeLayout(false);

            cbSource.Items.Add(AllSources);
            string[] sources = LogSystem.GetSources();
            if (sources != null)
                cbSource.Items.AddRange(sources);
            cbSource.SelectedIndexChanged += (s, e) => Subscribe((string)cbSource.SelectedItem);
            cbSource.SelectedIndex = 0;
            LogSystem.NewSourceEvent += LogSystem_NewSourceEvent;
            FormClosed += (s, e) => { LogSystem.NewSourceEvent -= LogSystem_NewSourceEvent; Subscribe(null); };
        }

        private void Subscribe(string source)
        {
            if (_subscribed == AllSources)
                LogSystem.UnsubscribeFromAll();
            else if (_subscribed != null)
                LogSystem.RemoveSource(_subscribed, NewEntry);
            _subscribed = source;
            if (source == AllSources)
                LogSystem.SubscribeToAllWith(NewEntry);
            else if (source != null)
                LogSystem.AddSource(source, NewEntry);
        }

        private void LogSystem_NewSourceEvent(object sender, string source)
        {
            BeginInvoke((MethodInvoker)(() => { if (!cbSource.Items.Contains(source)) cbSource.Items.Add(source); }));
        }

        /// <summary>Called on the log system's dispatcher thread.</summary>
        private void NewEntry(string message)
        {
            try { BeginInvoke((MethodInvoker)(() => tbLog.AppendText(message + Environment.NewLine))); }
            catch (InvalidOperationException) { }
        }
    }
}
