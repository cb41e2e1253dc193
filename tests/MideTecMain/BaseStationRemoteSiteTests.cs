using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using IxviRen;
using IxviRenDevice;
using MideTec;
using MideTecTests;
using PD_X_DetSoft;
using Xunit;
using BsSim = BaseStationSim.Simulator;

namespace MideTecMain
{
    /// <summary>
    /// The main window's parking base station (beside stubs/BaseStationSim on a pseudo-terminal)
    /// and remote-site jobs (the relay of stubs/DetectorSim on 127.0.0.1), from the program's start.
    /// </summary>
    public class BaseStationRemoteSiteTests : UITest
    {
        private static readonly string NoDetectors = SimSite.Input();

        /// <summary>A base station on a link of its own, started before the window so it lists the port.</summary>
        private sealed class Station : IDisposable
        {
            public readonly BsSim Sim;
            public readonly string Link, Dir;

            public Station(string input)
            {
                Dir = Path.Combine(Path.GetTempPath(), "bsmain" + Guid.NewGuid().ToString("N"));
                Directory.CreateDirectory(Dir);
                File.WriteAllText(Path.Combine(Dir, "bs.txt"), input);
                settingsCamera.xmlFileName = Path.Combine(Dir, "cameraSettings.xml");
                Link = Enumerable.Range(4300, 100).Select(n => "/dev/ttyUSB" + n).First(p => !File.Exists(p));
                Sim = new BsSim(BaseStationSim.Station.Load(Path.Combine(Dir, "bs.txt")), Link);
            }

            public void Dispose()
            {
                Sim.Dispose();
                try { Directory.Delete(Dir, true); } catch (IOException) { }
            }
        }

        private static object Field(object o, string name)
        {
            return o.GetType().GetField(name, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(o);
        }

        private static TreeNode Node(MainWindow w, string link)
        {
            return w.Tree.Nodes[0].Nodes.Cast<TreeNode>().First(n => n.Text == link);
        }

        private static void OpenAndScan(MainWindow w, TreeNode port, int first, int last)
        {
            w.Click(port, "toolStripMenuItemPortOpen_Click");
            SimDetectors.Pump(() => ((COMPort)port.Tag).IsOpen, "open port");
            using (MainWindow.Answer("PortScanRangeDialog", f => { var d = (PortScanRangeDialog)f; d.RangeStart = first; d.RangeEnd = last; d.DialogResult = DialogResult.OK; }))
                w.Click(port, "toolStripMenuItemPortRange_Click");
            w.WaitIdle();
        }

        /// <summary>Closes the port and waits for the container's poller to end (it may still hand the tree an event).</summary>
        private static void ClosePort(MainWindow w, TreeNode port, pdContainer container)
        {
            var polling = (System.Threading.Thread)Field(Field(container, "_pdPoller"), "jobPolling");
            w.Click(port, "toolStripMenuItemPortClose_Click");
            SimDetectors.Pump(() => !polling.IsAlive, "poller stopped");
        }

        [Fact]
        public void BaseStation_ScanFindsIt_SettingsStartTheContainer_PodsComeAndGo_LoggerShowsThem_CloseStopsIt()
        {
            using (var bs = new Station("station address=2 family=7\n" +
                "detector mac=4F-E4-11 status=0x01\n" +
                "detector mac=4F-E4-12 status=0x01\n" +
                "at 1500 mac=4F-E4-11 status=0x11\n" +
                "at 3000 mac=4F-E4-12 remove\n" +
                "at 6000 mac=4F-E4-11 status=0x01\n"))
            using (var w = new MainWindow(NoDetectors))
            {
                TelmeTro.Properties.TelmeTroSettings.Default.DataApiUrl = "http://127.0.0.1:1/api:v1/stack/alias";
                TreeNode port = Node(w, bs.Link);
                OpenAndScan(w, port, 1, 3);
                TreeNode station = port.Nodes.Cast<TreeNode>().Single(n => n.Tag is Detector);
                var det = (Detector)station.Tag;
                Assert.Equal(7, det.BHFamily);

                w.Click(station, "toolStripMenuItemBaseStationSettings_Click");
                var container = Assert.IsType<pdContainer>(det.Tag);
                Form list = Application.OpenForms.Cast<Form>().Single(f => f.Text == "Parking Detection System Base Station settings");
                SimDetectors.Pump(() => station.Nodes.Count == 2, "PODs under the station");
                SimDetectors.Pump(() => station.Nodes["0x4FE411"].ImageIndex == 25, "occupied POD");
                Assert.Equal(24, station.Nodes["0x4FE412"].ImageIndex);
                SimDetectors.Pump(() => { var pods = container.GetBaseStation().PODs; return station.Nodes.Count == 1 && pods != null && pods.Count == 1; }, "removed POD gone");

                w.Click(station, "toolStripMenuItemPortalDeviceStartLogger_Click");
                var logger = Application.OpenForms.OfType<LogView.Logger>().Single();
                SimDetectors.Pump(() => logger.Visible, "base-station logger");
                Assert.Contains("POD", logger.Controls.Find("lblcolumnLabels", true)[0].Text);
                SimDetectors.Pump(() => logger.Controls.Find("rtbLoggerOutput", true)[0].Text.Contains("0x4FE411  , Local    , available"), "POD line in the logger");
                logger.Close();

                ClosePort(w, port, container);
                Assert.Null(container.GetBaseStation());
                Assert.True(list.IsDisposed);
            }
        }

        [Fact]
        public void BaseStation_CloudKeyPickedFromACloudDeviceNode()
        {
            var cloud = CloudStandIn.Start();
            // Family 9 keeps the station's cloud cycle off, which would otherwise replace a key it lacks.
            using (var bs = new Station("station address=1 family=9\ndetector mac=4F-E4-11 status=0x01\n"))
            using (var w = new MainWindow(NoDetectors))
            {
                try
                {
                    TreeNode port = Node(w, bs.Link);
                    OpenAndScan(w, port, 1, 1);
                    TreeNode station = port.Nodes.Cast<TreeNode>().Single(n => n.Tag is Detector);
                    w.Click(station, "toolStripMenuItemBaseStationSettings_Click");
                    var container = (pdContainer)((Detector)station.Tag).Tag;

                    using (MainWindow.Answer("frmUsernamePassword", f =>
                    {
                        ((TextBox)Field(f, "tbUsername")).Text = "user@example.com";
                        ((TextBox)Field(f, "tbPassword")).Text = "secret";
                        f.DialogResult = DialogResult.OK;
                    }))
                        w.Click(null, "toolStripMenuItemViewAddRemoteSiteCloud_Click");
                    TreeNode portal = w.Tree.Nodes["user@example.com"].Nodes[0];
                    w.Click(portal, "toolstripMenuItemPortalGetDevices_Click");
                    w.WaitIdle();
                    TreeNode device = portal.Nodes.Cast<TreeNode>().Single(n => ((TelmeTro.CloudDevice)n.Tag).name == "Car park north");

                    // The station's key, picked from the cloud device's node.
                    Action assignKey = () =>
                    {
                        w.Click(station, "toolStripMenuItemPortAssignCIK_Click");
                        var dlg = Application.OpenForms.OfType<DlgGetCIKCloudKey>().Single();
                        ((Button)dlg.Controls.Find("btnPickCloudDeviceFromTree", true)[0]).PerformClick();
                        Assert.Equal("PickCloudDevice", w.Field("_mainViewState").ToString());
                        typeof(FormTree).GetMethod("treeView1_NodeMouseClick", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)
                            .Invoke(w.Form, new object[] { w.Tree, new TreeNodeMouseClickEventArgs(device, MouseButtons.Left, 1, 0, 0) });
                        Assert.Equal(FormWindowState.Normal, dlg.WindowState);
                        // Xvfb has no window manager to minimize and restore the dialog: its restore's SizeChanged.
                        typeof(Control).GetMethod("OnSizeChanged", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).Invoke(dlg, new object[] { EventArgs.Empty });
                        ((Button)dlg.Controls.Find("btnAssign", true)[0]).PerformClick();
                        SimDetectors.Pump(() => dlg.IsDisposed, "key dialog closed");
                    };
                    assignKey();
                    Assert.Equal(new string('1', 40), container.GetBaseStation().key);
                    ClosePort(w, port, container);

                    // With the station's window closed, a key given later is kept on the detector.
                    assignKey();
                    Assert.Equal(new string('1', 40), ((Detector)station.Tag).Tag);
                }
                finally
                {
                    TelmeTro.CloudSingleton.GetCloudInterface().SignOut();
                    cloud.Stop();
                }
            }
        }

        /// <summary>View > Add remote site > Outstation: the site's address, then its password.</summary>
        private static TreeNode AddSite(MainWindow w, int port, string password)
        {
            using (MainWindow.Answer("IPEntry", f => { ((NumericUpDown)Field(f, "nudPort")).Value = port; f.DialogResult = DialogResult.OK; }))
            using (MainWindow.Answer("frmUsernamePassword", f => { ((TextBox)Field(f, "tbPassword")).Text = password; f.DialogResult = DialogResult.OK; }))
                w.Click(null, "toolStripMenuItemViewAddRemoteSite_Click");
            return w.Tree.Nodes.Cast<TreeNode>().Last();
        }

        [Fact]
        public void RemoteSite_LogsInListsItsPorts_ARemotePortOpensAndScans_Disconnect_AWrongPasswordRefused()
        {
            using (var relay = new DetectorSim.Simulator(DetectorSim.SimInput.Parse(SimSite.Input(SimSite.Detector(3, 177))), 0, null, null))
            using (var w = new MainWindow(NoDetectors))
            {
                TreeNode site = AddSite(w, relay.Relay.Port, "pw");
                Assert.IsType<IPPort>(site.Tag);
                SimDetectors.Pump(() => site.Nodes.Count == 1, "remote port listed");
                TreeNode remote = site.Nodes[0];
                Assert.Equal("COM1", remote.Text);
                OpenAndScan(w, remote, 1, 4);
                Assert.Equal(new[] { "3" }, remote.Nodes.Cast<TreeNode>().Where(n => n.Tag is Detector).Select(n => n.Name));

                w.Click(site, "toolStripMenuItemIPDisconnect_Click");
                Assert.Null(site.TreeView);
                Assert.False(((COMPort)remote.Tag).IsOpen);

                using (MainWindow.Answer("MessageBoxForm", f => f.DialogResult = DialogResult.OK))
                {
                    site = AddSite(w, relay.Relay.Port, "wrong");
                    SimDetectors.Pump(() => site.TreeView == null, "refused site gone");
                }
            }
        }

        /// <summary>A file dragged onto the window and dropped; the batch's feedback lines are collected.</summary>
        private static System.Collections.Generic.List<string> Drop(MainWindow w, string file)
        {
            var drop = new DragEventArgs(new DataObject(DataFormats.FileDrop, new[] { file }), 0, 0, 0, DragDropEffects.Copy, DragDropEffects.None);
            typeof(FormTree).GetMethod("tbDragTarget_DragEnter", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).Invoke(w.Form, new object[] { w.Tree, drop });
            Assert.Equal(DragDropEffects.Copy, drop.Effect);
            typeof(FormTree).GetMethod("tbDragTarget_DragDrop", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).Invoke(w.Form, new object[] { w.Tree, drop });
            var feedback = new System.Collections.Generic.List<string>();
            ((RemoteSiteBatchManager)w.Field("_remotesiteBatchManager")).FeedbackAvailable += (s, m) => { lock (feedback) feedback.Add(m); };
            return feedback;
        }

        [Fact]
        public void RemoteSiteBatch_DroppedCsv_UploadsTheFirmwareOverEachSiteInTurn()
        {
            string dir = Path.Combine(Path.GetTempPath(), "batch" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            string fw = Path.Combine(dir, "fw.txt"), csv = Path.Combine(dir, "sites.csv");
            File.WriteAllLines(fw, new[] { "<DetTyp><3>", "<Family><0;1>", "<HwId><258>", "<Customer><0>", "<Loader><2>", "<Noise><0>", "@8000", "01 02 03 04", "q" });
            string input = SimSite.Input(SimSite.Detector(3, 177));
            using (var a = new DetectorSim.Simulator(DetectorSim.SimInput.Parse(input), 0, null, null))
            using (var b = new DetectorSim.Simulator(DetectorSim.SimInput.Parse(input), 0, null, null))
            // A site between them lists no ports: the batch leaves it and goes on.
            using (var none = new DetectorSim.RelayServer(new DetectorSim.Bus[0], "pw", 0))
            using (var w = new MainWindow(NoDetectors))
            {
                File.WriteAllLines(csv, new[] { "127.0.0.1," + a.Relay.Port + ",pw,COM1," + fw + ",3", "127.0.0.1," + none.Port + ",pw,COM1," + fw + ",3", "127.0.0.1," + b.Relay.Port + ",pw,COM1," + fw + ",3" });
                Drop(w, csv);
                SimDetectors.Pump(() => a.Buses[0].Detectors[0].Data.firmware.Count == 1, "firmware at the first site", 30000);
                SimDetectors.Pump(() => b.Buses[0].Detectors[0].Data.firmware.Count == 1, "firmware at the second site", 30000);
                w.WaitIdle(30000);
                Application.OpenForms.OfType<frmLogWindow>().Single().Close();
            }
            Directory.Delete(dir, true);
        }

        [Fact]
        public void RemoteSiteBatch_WithoutFirmwareChecksTheSYSAZA1Voltages()
        {
            string csv = Path.Combine(Path.GetTempPath(), "volts" + Guid.NewGuid().ToString("N") + ".csv");
            string volts = string.Join(", ", Enumerable.Range(737, 7).Select(id =>
                "{ 'id': " + id + ", 'name': 'U" + id + "', 'type': 'ushort', 'permissions': 42, 'min': 0, 'max': 65000, 'value': " + (id * 3) + " }"));
            string sysaza1 = (@"{ 'address': 4, 'bhVersion': 2, 'hwid': 258, 'family': 4, 'type': 1, 'year': 21, 'week': 20, 'index': 7,
                'typeName': 'SYSAZA1-PIR', 'fwVersion': 315, 'fwRevision': 2, 'pdid': 178, 'minDetSoftVersion': 4, 'siteName': 'East',
                'pages': [ { 'number': 0, 'id': 1, 'name': 'Voltages', 'params': [ " + volts + " ] } ] }").Replace('\'', '"');
            using (var site = new DetectorSim.Simulator(DetectorSim.SimInput.Parse(SimSite.Input(sysaza1)), 0, null, null))
            using (var w = new MainWindow(NoDetectors))
            {
                // The batch checks only detectors whose parameter descriptors were read before (kept on disk).
                TreeNode node = AddSite(w, site.Relay.Port, "pw");
                SimDetectors.Pump(() => node.Nodes.Count == 1, "remote port listed");
                OpenAndScan(w, node.Nodes[0], 4, 4);
                TreeNode det = node.Nodes[0].Nodes.Cast<TreeNode>().Single(n => n.Tag is Detector);
                w.Click(det, "toolStripMenuItemDetectorReloadParameterDescriptor_Click");
                SimDetectors.Pump(() => { IniFile ini = ((Detector)det.Tag).IniFile; return ini != null && ini.IniFileStatus == IniFile.Status.IsFull; }, "descriptors read", 20000);
                w.WaitIdle();
                w.Click(node, "toolStripMenuItemIPDisconnect_Click");

                File.WriteAllLines(csv, new[] { "127.0.0.1," + site.Relay.Port + ",pw,COM1,-,4" });
                var feedback = Drop(w, csv);
                SimDetectors.Pump(() => { lock (feedback) return feedback.Any(m => m.Contains("FW 3V15R2;2211;2214;2217;2220;2223;2226;2229")); }, "voltages reported", 30000);
                w.WaitIdle(30000);
                // A detector coming online with no check running ends no task.
                typeof(FormTree).GetMethod("guiTask_det_OnlineStatusChanged", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)
                    .Invoke(w.Form, new object[] { det.Tag, DetectorOnlineStatus.Online });
                Application.OpenForms.OfType<frmLogWindow>().Single().Close();
            }
            File.Delete(csv);
        }

        [Fact]
        public void BaseStation_ActivationWithTheCloudOutOfReachGivesNoKey()
        {
            // The station's timer takes null as a failed attempt and tries again later.
            Assert.Null(new TelmeTro.HttpDataAPI("http://127.0.0.1:1/api:v1/stack/alias", 1).activate("traffic", "BS2-P", "a0b0c0e"));
        }
    }
}
