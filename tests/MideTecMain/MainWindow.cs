using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using DetectorSim;
using IxviRen;
using MideTec;
using MideTecTests;

namespace MideTecMain
{
    /// <summary>
    /// The main window as Program.Main starts it, beside the detector simulator (stubs/DetectorSim)
    /// on a pseudo-terminal linked as /dev/ttyUSB&lt;n&gt; (root, and libptymodem.so preloaded as
    /// tests/run does). Menu items are run through FormTree's own handlers on the selected node;
    /// dialogs are answered by UI timers.
    /// </summary>
    internal sealed class MainWindow : IDisposable
    {
        public readonly Simulator Sim;
        public readonly string Link;
        public readonly FormTree Form;
        public readonly MideTec.Properties.MideTecSettings Settings = new MideTec.Properties.MideTecSettings();

        public MainWindow(string simInput, Action<MideTec.Properties.MideTecSettings> settings = null, string commandLine = null, string link = null)
        {
            Link = link ?? Enumerable.Range(700, 200).Select(n => "/dev/ttyUSB" + n).First(p => !File.Exists(p));
            Sim = new Simulator(SimInput.Parse(simInput), -1, Link, null);
            Settings.UpdateCheckURL = "http://127.0.0.1:1/Version.txt";
            Settings.OpenPorts = new[] { "none" };
            Settings.ScanPortOnOpen = false;
            Settings.Culture = "en-US";
            if (settings != null)
                settings(Settings);
            // The window reloads its settings from the user's file at its start.
            Settings.Save();
            // Mono has no WMI: the port-name lookup at the start reports that in a message box.
            using (Answer("MessageBoxForm", f => f.DialogResult = DialogResult.OK))
                Form = new FormTree(SelbeFenLib.GetSelbeFenLib(), Settings, new LogView.Properties.LogViewSettings(), commandLine);
            Form.Show();
            SimDetectors.Pump(() => Form.Visible, "main window");
        }

        public TreeView Tree { get { return (TreeView)Field("treeView1"); } }

        public object Field(string name)
        {
            return typeof(FormTree).GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).GetValue(Form);
        }

        public TreeNode PortNode
        {
            get { return Tree.Nodes[0].Nodes.Cast<TreeNode>().FirstOrDefault(n => n.Text == Link); }
        }

        public COMPort Port { get { return (COMPort)PortNode.Tag; } }

        /// <summary>Selects the node and runs the menu item's Click handler, as a click does.</summary>
        public void Click(TreeNode node, string handler)
        {
            if (node != null)
                Tree.SelectedNode = node;
            typeof(FormTree).GetMethod(handler, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public)
                .Invoke(Form, new object[] { Form, EventArgs.Empty });
        }

        public TreeNode[] DetectorNodes { get { return PortNode.Nodes.Cast<TreeNode>().Where(n => n.Tag is Detector).ToArray(); } }

        /// <summary>Waits until no GUI task is queued or running.</summary>
        public void WaitIdle(int ms = 15000)
        {
            // The task timer takes a task off the queue just before it makes it current, so one
            // look can fall between the two: idle is what two looks in a row agree on.
            int idle = 0;
            SimDetectors.Pump(() => (idle = Field("_currentTask") == null && ((System.Collections.ICollection)Field("_taskQueue")).Count == 0 ? idle + 1 : 0) >= 2, "idle task queue", ms);
        }

        /// <summary>
        /// Runs answer on each form of the given type name that opens while the returned timer is
        /// alive (a dialog's own message loop keeps the timer running).
        /// </summary>
        public static System.Windows.Forms.Timer Answer(string formType, Action<Form> answer)
        {
            var t = new System.Windows.Forms.Timer { Interval = 50 };
            t.Tick += (s, e) =>
            {
                foreach (Form f in Application.OpenForms.Cast<Form>().ToArray())
                    if (f.GetType().Name == formType && f.Visible && f.Tag as string != "answered")
                    {
                        f.Tag = "answered";
                        answer(f);
                    }
            };
            t.Start();
            return t;
        }

        public void Dispose()
        {
            using (Answer("MessageBoxForm", f => f.DialogResult = DialogResult.Cancel))
                Form.Close();
            Form.Dispose();
            Sim.Dispose();
        }
    }
}
