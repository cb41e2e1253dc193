using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using DetectorSim;
using IxviRen;
using IxviRenDevice;
using MideTec;
using MideTecTests;
using Xunit;

namespace MideTecMain
{
    /// <summary>The main window's detector jobs, from the program's start, against the detector simulator.</summary>
    public class DetectorJobsTests : UITest
    {
        // The address parameter is writable at the User level here (permissions 63).
        private static readonly string TwoDetectors = SimSite.Input(SimSite.Detector(3, 181), SimSite.Detector(5, 181)).Replace("\"permissions\": 42", "\"permissions\": 63");

        /// <summary>Opens the port and scans the detectors at first..last, as the port's menu does.</summary>
        private static MainWindow Scanned(string input, int first, int last)
        {
            var w = new MainWindow(input);
            w.Click(w.PortNode, "toolStripMenuItemPortOpen_Click");
            SimDetectors.Pump(() => w.Port.IsOpen, "open port");
            using (MainWindow.Answer("PortScanRangeDialog", f => { var d = (PortScanRangeDialog)f; d.RangeStart = first; d.RangeEnd = last; d.DialogResult = DialogResult.OK; }))
                w.Click(w.PortNode, "toolStripMenuItemPortRange_Click");
            w.WaitIdle(30000);
            return w;
        }

        private static TreeNode Node(MainWindow w, int id)
        {
            return w.DetectorNodes.Single(n => ((Detector)n.Tag).IDOfDetector == id);
        }

        private static T Get<T>(object o, string field)
        {
            return (T)o.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(o);
        }

        /// <summary>
        /// Answers a file dialog (Mono's DialogForm) with a path, through its own OK button; a
        /// question the dialog asks then (such as a replace prompt) is answered yes.
        /// </summary>
        private static IDisposable AnswerFile(string path)
        {
            var question = MainWindow.Answer("MessageBoxForm", f => { Console.Error.WriteLine("file dialog asks: " + Get<string>(f, "msgbox_text")); f.DialogResult = DialogResult.Yes; });
            var file = MainWindow.Answer("DialogForm", f =>
            {
                var dlg = f.GetType().GetField("owner", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(f);
                ((ComboBox)typeof(FileDialog).GetField("fileNameComboBox", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(dlg)).Text = path;
                ((Button)typeof(FileDialog).GetField("openSaveButton", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(dlg)).PerformClick();
            });
            return new CompositeTimers(question, file);
        }

        private sealed class CompositeTimers : IDisposable
        {
            private readonly IDisposable[] _timers;
            public CompositeTimers(params IDisposable[] timers) { _timers = timers; }
            public void Dispose() { foreach (IDisposable t in _timers) t.Dispose(); }
        }

        /// <summary>Reloads the detector's parameter descriptors through the detector menu and waits for them.</summary>
        private static Detector Reloaded(MainWindow w, int id)
        {
            var det = (Detector)Node(w, id).Tag;
            w.Click(Node(w, id), "toolStripMenuItemDetectorReloadParameterDescriptor_Click");
            w.WaitIdle(30000);
            Assert.Equal(IniFile.Status.IsFull, det.IniFile.IniFileStatus);
            return det;
        }

        [Fact]
        public void OnlineOfflineToggle_ChangesTheStateAndTheNodeImage()
        {
            using (var w = Scanned(TwoDetectors, 3, 3))
            {
                TreeNode n = Node(w, 3);
                var det = (Detector)n.Tag;
                Assert.Equal(DetectorOnlineStatus.Online, det.OnlineStatus);
                bool pinged = false;
                w.Port.DetectorFound += (s, d) => pinged |= d == det;
                w.Click(n, "toolStripMenuItemDetectorOnline_Click");
                Assert.Equal(DetectorOnlineStatus.ForcedOffline, det.OnlineStatus);
                Assert.Equal(10, n.ImageIndex);
                // The port's worker pings it; its answer leaves it offline, as the user chose.
                SimDetectors.Pump(() => pinged, "ping answered");
                w.WaitIdle();
                Assert.Equal(DetectorOnlineStatus.ForcedOffline, det.OnlineStatus);
                w.Click(n, "toolStripMenuItemDetectorOnline_Click");
                Assert.Equal(DetectorOnlineStatus.Online, det.OnlineStatus);
                Assert.Equal(9, n.ImageIndex);
            }
        }

        [Fact]
        public void Properties_ShowTheDetector_DeleteRemovesIt()
        {
            using (var w = Scanned(TwoDetectors, 3, 5))
            {
                TreeNode n = Node(w, 3);
                for (int i = 0; i < 2; i++)
                {
                    // A double click on the node opens it too; closing the dialog frees it for the next time.
                    if (i == 0)
                        typeof(FormTree).GetMethod("treeView1_MouseDoubleClick", BindingFlags.Instance | BindingFlags.NonPublic)
                            .Invoke(w.Form, new object[] { w.Tree, new MouseEventArgs(MouseButtons.Left, 2, n.Bounds.X + 2, n.Bounds.Y + 2, 0) });
                    else
                        w.Click(n, "toolStripMenuItemDetectorProperties_Click");
                    var pd = Application.OpenForms.OfType<propertiesDetector>().Single();
                    SimDetectors.Pump(() => pd.Controls.Find("textBoxDetPropSiteName", true)[0].Text == "North", "site name");
                    pd.Close();
                    pd.Dispose();
                }

                w.Click(n, "toolStripMenuItemDetectorDelete_Click");
                Assert.Null(n.TreeView);
                Assert.Null(w.Port.detectorList.GetDetectorWithID(3));
                Assert.NotNull(w.Port.detectorList.GetDetectorWithID(5));
            }
        }

        [Fact]
        public void ReloadDescriptors_ThenGraphDrawsLiveValuesAndSavesThem()
        {
            File.Delete(SimSite.DescriptorFile(0, 181));
            int first;
            string saved = Path.Combine(Path.GetTempPath(), "graph-" + Guid.NewGuid().ToString("N") + ".graph");
            // The graph draws a parameter with graph information (scale 100 over its range).
            using (var w = Scanned(TwoDetectors.Replace("\"name\": \"mounting height\",", "\"name\": \"mounting height\", \"graph\": [1, 0, 100],")
                .Replace("\"name\": \"lane offset\",", "\"name\": \"lane offset\", \"graph\": [1, 0, 100],"), 3, 3))
            {
                Detector det = Reloaded(w, 3);
                Assert.True(File.Exists(SimSite.DescriptorFile(0, 181)));
                // Graph view is offered for a detector taken offline, which stays so while it answers.
                w.Click(Node(w, 3), "toolStripMenuItemDetectorOnline_Click");
                w.Click(Node(w, 3), "toolStripMenuItemDetectorGraph_Click");
                var g = Application.OpenForms.OfType<GraphViewForm>().Single();
                var list = (CheckedListBox)g.Controls.Find("clbParams", true)[0];
                foreach (int id in new[] { 600, 601 })
                    list.SetItemChecked(list.Items.Cast<DetParam>().ToList().FindIndex(p => p.paramID == id), true);
                ((Button)g.Controls.Find("btnStartStop", true)[0]).PerformClick();
                var graph = Get<GraphView.GraphView>(g, "_graph");
                SimDetectors.Pump(() => graph.AllData.DataSet[600].points.Count >= 2, "graph points");
                first = graph.AllData.DataSet[600].points[0].Y;
                w.Sim.Buses[0].Detectors[0].Data.pages[1].@params[0].value = 700;
                SimDetectors.Pump(() => graph.AllData.DataSet[600].points.Any(pt => pt.Y > first) && graph.AllData.DataSet[601].points.Count >= 2, "new value drawn");
                Assert.Equal(DetectorOnlineStatus.ForcedOffline, det.OnlineStatus);
                using (AnswerFile(saved))
                    ((Button)g.Controls.Find("btnSave", true)[0]).PerformClick();
                g.Close();
                g.Dispose();
            }
            try
            {
                using (var fs = File.OpenRead(saved))
                {
                    var data = (GraphView.GraphData)new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter().Deserialize(fs);
                    Assert.Contains(data.DataSet[600].points, pt => pt.Y == first);
                    Assert.Contains(data.DataSet[600].points, pt => pt.Y > first);
                }
            }
            finally { File.Delete(saved); }
        }

        [Fact]
        public void ChangeID_MovesTheDetector_AnIDInUseIsRefused()
        {
            // Without descriptors the job reads them from the detector first, then asks for the ID.
            File.Delete(SimSite.DescriptorFile(0, 181));
            using (var w = Scanned(TwoDetectors, 3, 5))
            {
                string newID = "5", refused = null;
                var det = (Detector)Node(w, 3).Tag;
                w.Click(Node(w, 3), "toolStripMenuItemDetectorOnline_Click");
                using (MainWindow.Answer("ChangeDetectorID", f => { f.Controls.Find("tbID", true)[0].Text = newID; ((Button)f.AcceptButton).PerformClick(); }))
                using (MainWindow.Answer("MessageBoxForm", f => { refused = Get<string>(f, "msgbox_text"); f.DialogResult = DialogResult.OK; }))
                {
                    // An ID in use, then one that is no number, are refused; the job is free again after each.
                    var locks = w.Port.GUIDialogPermissionManager;
                    foreach (var refusal in new[] { Tuple.Create("5", "Another detector on this port already has this ID."), Tuple.Create("300", "The ID must be a number from 1 to 250.") })
                    {
                        newID = refusal.Item1;
                        refused = null;
                        w.Click(Node(w, 3), "toolStripMenuItemDetectorChangeID_Click");
                        SimDetectors.Pump(() => refused != null, "refusal");
                        Assert.Equal(refusal.Item2, refused);
                        // The first dialog runs on the port's thread, which frees the job once the message is closed.
                        SimDetectors.Pump(() => locks.checkAndUse(GUIFunctionManager.Functions.EditDetectorID), "change ID free");
                        locks.Release(GUIFunctionManager.Functions.EditDetectorID);
                        Assert.Equal(DetectorOnlineStatus.ForcedOffline, det.OnlineStatus);
                    }
                    Assert.Equal(3, w.Sim.Buses[0].Detectors[0].Address);

                    newID = "9";
                    w.Click(Node(w, 3), "toolStripMenuItemDetectorChangeID_Click");
                    SimDetectors.Pump(() => w.Sim.Buses[0].Detectors[0].Address == 9, "detector at address 9");
                    SimDetectors.Pump(() => w.DetectorNodes.Any(n => n.Name == "9"), "node 9");
                    w.WaitIdle();
                }
            }
        }

        private static SimParam SimValue(MainWindow w, int id, int detector = 0)
        {
            return w.Sim.Buses[0].Detectors[detector].Data.pages.SelectMany(p => p.@params).Single(p => p.id == id);
        }

        [Fact]
        public void BackupOfOneDetector_RestoredOntoAnother_WritesWhatTheUserLevelMayWrite()
        {
            // The customer id (217) is only readable at the User level, the mounting height (600) writable.
            string input = SimSite.Input(SimSite.Detector(3, 182), SimSite.Detector(5, 182));
            // A folder of its own: Mono's file dialog makes thumbnails of the pictures in a folder it shows.
            string file = Path.Combine(Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"))).FullName, "backup.sysaza");
            File.Delete(SimSite.DescriptorFile(0, 182));
            try
            {
                using (var w = Scanned(input, 3, 5))
                {
                    Detector det = Reloaded(w, 3), other = Reloaded(w, 5);
                    // Both jobs are offered for detectors taken offline.
                    w.Click(Node(w, 3), "toolStripMenuItemDetectorOnline_Click");
                    w.Click(Node(w, 5), "toolStripMenuItemDetectorOnline_Click");
                    bool done = false;
                    det.BackupComplete += (s, ok) => done = true;
                    using (AnswerFile(file))
                        w.Click(Node(w, 3), "toolStripMenuItemDetectorBackup_Click");
                    SimDetectors.Pump(() => done, "backup");
                    Assert.True(File.Exists(file));

                    SimValue(w, 600, 1).value = 900;
                    SimValue(w, 217, 1).value = 99;
                    done = false;
                    other.RestoreComplete += (s, ok) => done = true;
                    using (AnswerFile(file))
                        w.Click(Node(w, 5), "toolStripMenuItemDetectorRestore_Click");
                    SimDetectors.Pump(() => done, "restore", 20000);
                    Assert.Equal(600, SimValue(w, 600, 1).value);
                    Assert.Equal(99, SimValue(w, 217, 1).value);
                    Assert.Equal(DetectorOnlineStatus.ForcedOffline, other.OnlineStatus);
                    // A file that holds no backup writes nothing, and the restore ends as well.
                    File.WriteAllText(file, "no backup");
                    using (AnswerFile(file))
                        w.Click(Node(w, 5), "toolStripMenuItemDetectorRestore_Click");
                    SimDetectors.Pump(() => !((ToolStripItem)w.Field("toolStripStatusLabel1")).Visible, "status bar cleared");
                    // Both jobs are free again.
                    Assert.True(w.Port.GUIDialogPermissionManager.checkAndUse(GUIFunctionManager.Functions.BackupIniFiles));
                    Assert.True(w.Port.GUIDialogPermissionManager.checkAndUse(GUIFunctionManager.Functions.LoadIniFiles));
                }
            }
            finally { Directory.Delete(Path.GetDirectoryName(file), true); }
        }

        [Fact]
        public void BackupOfADetectorThatAnswersAgain_AsksOnTheUIThread_WhileTheBackupGoesOn()
        {
            string input = SimSite.Input(SimSite.Detector(3, 184));
            // A folder of its own: Mono's file dialog makes thumbnails of the pictures in a folder it shows.
            string file = Path.Combine(Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"))).FullName, "backup.sysaza");
            File.Delete(SimSite.DescriptorFile(0, 184));
            try
            {
                using (var w = Scanned(input, 3, 3))
                {
                    Detector det = Reloaded(w, 3);
                    // The detector is silent for a ping, which takes it offline (no answer); then it answers again.
                    w.Sim.Buses[0].Detectors[0].Data.address = 200;
                    w.Port.PingDetector(det);
                    SimDetectors.Pump(() => det.OnlineStatus == DetectorOnlineStatus.Offline, "no answer");
                    w.Sim.Buses[0].Detectors[0].Data.address = 3;
                    var grace = System.Diagnostics.Stopwatch.StartNew();
                    SimDetectors.Pump(() => grace.ElapsedMilliseconds > Protocol.GracePeriod + 200, "grace period", Protocol.GracePeriod + 1000);

                    bool done = false;
                    Form box = null;
                    det.BackupComplete += (s, ok) => done = true;
                    using (AnswerFile(file))
                        w.Click(Node(w, 3), "toolStripMenuItemDetectorBackup_Click");
                    // The question is left open until the port's worker has finished the backup.
                    using (MainWindow.Answer("MessageBoxForm", f => box = f))
                    using (var closer = new Timer { Interval = 50 })
                    {
                        closer.Tick += (s, e) => { if (box != null && done) box.DialogResult = DialogResult.No; };
                        closer.Start();
                        SimDetectors.Pump(() => done && box != null && !box.Visible, "backup and question");
                    }
                    Assert.StartsWith("Detector " + det, Get<string>(box, "msgbox_text"));
                    Assert.Equal(DetectorOnlineStatus.Online, det.OnlineStatus);
                }
            }
            finally { Directory.Delete(Path.GetDirectoryName(file), true); }
        }

        [Fact]
        public void ReadWriteParameterById_ReadsAPageWithABitAndWritesAFormattedValue_AnOutOfRangeOneIsReported()
        {
            // Page 0 holds a bit of 28, and the mounting height is in metres (2 decimals).
            string input = SimSite.Input(SimSite.Detector(3, 185)).Replace("\"permissions\": 42", "\"permissions\": 63").Replace("\"decimals\": 2, \"permissions\": 63, \"min\": 100", "\"decimals\": 2, \"scale\": [1, 100, 0], \"permissions\": 63, \"min\": 100")
                .Replace("{ \"id\": 217,", "{ \"id\": 91, \"name\": \"flag X\", \"type\": \"bit\", \"permissions\": 63, \"bitSource\": 28, \"bitPosition\": 2 }, { \"id\": 217,");
            // A freshly scanned detector: its descriptors are read first.
            File.Delete(SimSite.DescriptorFile(0, 185));
            using (var w = Scanned(input, 3, 3))
            {
                w.Click(Node(w, 3), "toolStripMenuItemDetectorRWParam_Click");
                ReadWriteParamValueDlg rw = null;
                SimDetectors.Pump(() => (rw = Application.OpenForms.OfType<ReadWriteParamValueDlg>().FirstOrDefault()) != null, "read/write window", 30000);
                var cb = (ComboBox)rw.Controls.Find("cbParam", true)[0];
                var value = rw.Controls.Find("tbValue", true)[0];
                var status = rw.Controls.Find("lblStatus", true)[0];
                cb.SelectedItem = cb.Items.Cast<DetParam>().Single(p => p.paramID == 217);
                ((Button)rw.Controls.Find("btnRead", true)[0]).PerformClick();
                SimDetectors.Pump(() => value.Text == "7", "page 0 value read");
                cb.SelectedItem = cb.Items.Cast<DetParam>().Single(p => p.paramID == 600);
                value.Text = "1.15";
                ((Button)rw.Controls.Find("btnWrite", true)[0]).PerformClick();
                SimDetectors.Pump(() => SimValue(w, 600).value == 115, "1.15 written as 115, not one unit less");
                value.Text = "6.25";
                ((Button)rw.Controls.Find("btnWrite", true)[0]).PerformClick();
                SimDetectors.Pump(() => SimValue(w, 600).value == 625 && status.Text == "Written.", "value written");
                value.Text = "99";
                ((Button)rw.Controls.Find("btnWrite", true)[0]).PerformClick();
                SimDetectors.Pump(() => status.Text.Contains("between 1.00 and 15.00"), "out of range reported");
                Assert.Equal(625, SimValue(w, 600).value);
                rw.Close();
            }
        }

        [Fact]
        public void Graph_OnADetectorWhoseDescriptorsAreNotLoaded_ReadsThemFirstAndListsItsParameters()
        {
            File.Delete(SimSite.DescriptorFile(0, 186));
            using (var w = Scanned(SimSite.Input(SimSite.Detector(3, 186)), 3, 3))
            {
                w.Click(Node(w, 3), "toolStripMenuItemDetectorGraph_Click");
                GraphViewForm g = null;
                SimDetectors.Pump(() => (g = Application.OpenForms.OfType<GraphViewForm>().FirstOrDefault()) != null, "graph window", 30000);
                Assert.Contains(((CheckedListBox)g.Controls.Find("clbParams", true)[0]).Items.Cast<DetParam>(), p => p.paramID == 600);
                g.Close();
                g.Dispose();
            }
        }

        [Fact]
        public void VehicleProfile_ListsTheVehiclesThePortLoggerPolls()
        {
            string traffic = @", 'counter': 100, 'traffic': [ { 'speed': 88, 'class': 1, 'occupancy': 120, 'gap': 1500, 'length': 45 },
                                 { 'speed': 52, 'class': 3, 'occupancy': 410, 'gap': 800, 'length': 120 } ]";
            using (var folder = new LogView.Tests.LoggerFolder())
            using (var w = Scanned(SimSite.Input(SimSite.Detector(3, 181, traffic)), 3, 3))
            {
                w.Click(Node(w, 3), "toolStripMenuItemDetectorVehicleProfile_Click");
                var vp = Application.OpenForms.OfType<VehicleProfile>().Single();
                var list = (ListView)vp.Controls.Find("lvVehicles", true)[0];
                w.Click(w.PortNode, "toolStripMenuItemPortLogger_Click");
                var lg = Application.OpenForms.OfType<LogView.Logger>().Single();
                SimDetectors.Pump(() => list.Items.Count >= 2, "vehicles", 20000);
                Assert.Contains(list.Items.Cast<ListViewItem>(), i => i.SubItems[1].Text == "88");
                LogView.Tests.LoggerTests.PauseAndClose(lg);
                vp.Close();
            }
        }

        [Fact]
        public void IrProfile_OfASYSAZA1_ListsItsIRVoltages()
        {
            string ir = string.Join(", ", Enumerable.Range(739, 5).Select(id => "{ 'id': " + id + ", 'name': 'IR " + id + "', 'type': 'ushort', 'unit': 0, 'decimals': 3, 'permissions': 63, 'min': 0, 'max': 5000, 'value': " + (id * 2) + " }"));
            string input = SimSite.Input(SimSite.Detector(3, 183).Replace("SYSAZA3-3-F-B-45", "SYSAZA1-1-F")
                .Replace("] } ]", "] }, { 'number': 3, 'id': 4, 'name': 'IR', 'params': [ " + ir + " ] } ]").Replace('\'', '"'));
            File.Delete(SimSite.DescriptorFile(0, 183));
            using (var w = Scanned(input, 3, 3))
            {
                Reloaded(w, 3);
                w.Click(Node(w, 3), "toolStripMenuItemDetectorVehicleProfile_Click");
                var ip = Application.OpenForms.OfType<IrProfile>().Single();
                var list = (ListView)ip.Controls.Find("lvProfile", true)[0];
                SimDetectors.Pump(() => list.Items.Count > 0 && list.Items[0].SubItems[5].Text.StartsWith("1486"), "IR voltages");
                ip.Close();
            }
        }

        [Fact]
        public void UserLevel_HidesTheEngineersItems_AWrongKeyIsRefused()
        {
            using (var w = Scanned(TwoDetectors, 3, 3))
            {
                Assert.Equal(UserLevel.User, UserLevelManager.userLevel);
                w.Tree.SelectedNode = Node(w, 3);
                typeof(FormTree).GetMethod("UpdateMenuAvailability", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(w.Form, null);
                Assert.Equal("User", ((ToolStripMenuItem)w.Field("toolStripMenuItemViewUserLevel")).Text);
                foreach (string item in new[] { "toolStripMenuItemDetectorRWParam", "toolStripMenuItemDetectorVehicleProfile", "toolStripMenuItemDetectorW1", "toolStripMenuItemPortAddDetector", "toolStripMenuItemPortSetToID1" })
                    Assert.False(((ToolStripItem)w.Field(item)).Available, item);
                Assert.True(((ToolStripItem)w.Field("toolStripMenuItemDetectorProperties")).Available);
                // The engineer's keys for the SYSAZA1 and side-mount configuration open nothing.
                foreach (Keys key in new[] { Keys.F12, Keys.F11 })
                    typeof(FormTree).GetMethod("treeView1_KeyDown", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(w.Form, new object[] { w.Tree, new KeyEventArgs(key) });
                Assert.Empty(Application.OpenForms.Cast<Form>().Where(f => f is SYSAZA1Config || f is SideMountConfig));

                string refused = null;
                using (MainWindow.Answer("frmUsernamePassword", f => { Get<TextBox>(f, "tbUsername").Text = "0123456789ABCDEF"; f.DialogResult = DialogResult.OK; }))
                using (MainWindow.Answer("MessageBoxForm", f => { refused = Get<string>(f, "msgbox_text"); f.DialogResult = DialogResult.OK; }))
                    w.Click(null, "toolStripMenuItemViewUserlevelChange_Click");
                Assert.NotNull(refused);
                Assert.Equal(UserLevel.User, UserLevelManager.userLevel);
            }
        }
    }
}
