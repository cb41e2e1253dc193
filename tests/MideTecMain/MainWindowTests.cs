using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using DetectorSim;
using IxviRenDevice;
using MideTec;
using MideTecTests;
using Xunit;

namespace MideTecMain
{
    /// <summary>The main window's serial-port jobs, from the program's start, against the detector simulator.</summary>
    public class MainWindowTests : UITest
    {
        private static readonly string TwoDetectors = SimSite.Input(SimSite.Detector(3, 177), SimSite.Detector(5, 177));

        private static void OpenPort(MainWindow w)
        {
            w.Click(w.PortNode, "toolStripMenuItemPortOpen_Click");
            SimDetectors.Pump(() => w.Port.IsOpen, "open port");
        }

        private static void ScanRange(MainWindow w, int first, int last)
        {
            using (MainWindow.Answer("PortScanRangeDialog", f => { var d = (PortScanRangeDialog)f; d.RangeStart = first; d.RangeEnd = last; d.DialogResult = DialogResult.OK; }))
                w.Click(w.PortNode, "toolStripMenuItemPortRange_Click");
            w.WaitIdle();
        }

        private static string[] Found(MainWindow w)
        {
            return w.DetectorNodes.Select(n => n.Name).OrderBy(n => n).ToArray();
        }

        [Fact]
        public void Start_ListsThePortsAppliesTheSettingsAndKeepsTheWindowsPlace()
        {
            using (var w = new MainWindow(TwoDetectors, s => s.Culture = "de-DE"))
            {
                Assert.NotNull(w.PortNode);
                Assert.Equal("de-DE", System.Threading.Thread.CurrentThread.CurrentUICulture.Name);
                Assert.Contains("Deutsch", ((ToolStripMenuItem)w.Field("toolStripMenuItemViewLanguage")).Text);
                w.Form.Location = new Point(123, 145);
            }
            using (var w = new MainWindow(TwoDetectors))
                Assert.Equal(new Point(123, 145), w.Form.Location);
        }

        [Fact]
        public void ScanForNewPorts_AddsAPortThatAppears_MarksOneThatGoes()
        {
            using (var w = new MainWindow(TwoDetectors))
            {
                string link = "/dev/ttyUSB" + (int.Parse(w.Link.Substring(11)) + 1);
                var second = new Simulator(SimInput.Parse(TwoDetectors), -1, link, null);
                // The port names are looked up again in WMI, which Mono lacks (a message box).
                using (MainWindow.Answer("MessageBoxForm", f => f.DialogResult = DialogResult.OK))
                {
                    w.Click(null, "toolStripMenuItemViewScanForNewPorts_Click");
                    TreeNode added = w.Tree.Nodes[0].Nodes.Cast<TreeNode>().Single(n => n.Text == link);
                    second.Dispose();
                    w.Click(null, "toolStripMenuItemViewScanForNewPorts_Click");
                    Assert.Equal(14, added.ImageIndex);
                }
            }
        }

        [Fact]
        public void OpenScansThePortWhenSetAndCloseEmptiesIt_OpenTDA1OpensIt()
        {
            using (var w = new MainWindow(TwoDetectors, s => { s.ScanPortOnOpen = true; }))
            {
                w.Port.ScanFrom = 1;
                w.Port.ScanTo = 6;
                OpenPort(w);
                SimDetectors.Pump(() => w.DetectorNodes.Length == 2, "detectors found on open");
                w.WaitIdle();
                w.Click(w.PortNode, "toolStripMenuItemPortClose_Click");
                Assert.False(w.Port.IsOpen);
                Assert.Empty(w.PortNode.Nodes);

                w.Click(w.PortNode, "toolStripMenuItemOpenTDA1_Click");
                SimDetectors.Pump(() => w.Port.IsOpen && w.Port.IsTDA1, "TDA1 port open");
            }
        }

        [Fact]
        public void ScanRange_FindsTheSimulatedDetectors_AnEmptyRangeFindsNone_CancelStops()
        {
            using (var w = new MainWindow(TwoDetectors))
            {
                OpenPort(w);
                ScanRange(w, 10, 12);
                Assert.Empty(Found(w));
                ScanRange(w, 1, 6);
                Assert.Equal(new[] { "3", "5" }, Found(w));

                using (MainWindow.Answer("PortScanRangeDialog", f => { var d = (PortScanRangeDialog)f; d.RangeStart = 6; d.RangeEnd = 250; d.DialogResult = DialogResult.OK; }))
                    w.Click(w.PortNode, "toolStripMenuItemPortRange_Click");
                SimDetectors.Pump(() => ((ToolStripItem)w.Field("toolStripCancelButton")).Tag != null, "scan started");
                var passed = System.Diagnostics.Stopwatch.StartNew();
                SimDetectors.Pump(() => passed.ElapsedMilliseconds > 2000, "empty addresses passed");
                w.Click(null, "toolStripCancelButton_Click");
                w.WaitIdle(3000);
                Assert.Equal(new[] { "3", "5" }, Found(w));
            }
        }

        [Fact]
        public void ResolveAddressConflict_MovesTwoDetectorsOnOneAddressIntoTheChosenRange()
        {
            using (var w = new MainWindow(SimSite.Input(SimSite.Detector(3, 177), SimSite.Detector(3, 177))))
            {
                OpenPort(w);
                ScanRange(w, 3, 3);
                Assert.Equal(new[] { "3" }, Found(w));
                // From 100, 8 addresses (the dialog's default range): the program's rescan covers 100 … 108.
                using (MainWindow.Answer("RAC", f =>
                {
                    ((NumericUpDown)f.Controls.Find("nudConflict", true)[0]).Value = 3;
                    ((NumericUpDown)f.Controls.Find("nudTarget", true)[0]).Value = 100;
                    f.DialogResult = DialogResult.OK;
                }))
                    w.Click(w.DetectorNodes[0], "toolStripMenuItemPortRAC_Click");
                w.WaitIdle();
                int[] found = Found(w).Select(int.Parse).ToArray();
                Assert.Equal(2, found.Length);
                Assert.All(found, id => Assert.InRange(id, 100, 107));
            }
        }

        [Fact]
        public void AddDetectorByHand_ThenSetToID1()
        {
            // The address parameter is writable at the User level here (permissions 63).
            using (var w = new MainWindow(SimSite.Input(SimSite.Detector(5, 178)).Replace("\"permissions\": 42", "\"permissions\": 63")))
            {
                OpenPort(w);
                using (MainWindow.Answer("AddDetector", f =>
                {
                    ((NumericUpDown)typeof(AddDetector).GetField("nudID", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(f)).Value = 5;
                    f.DialogResult = DialogResult.OK;
                }))
                    w.Click(w.PortNode, "toolStripMenuItemPortAddDetector_Click");
                w.WaitIdle();
                Assert.Equal(new[] { "5" }, Found(w));

                w.Click(w.PortNode, "toolStripMenuItemPortSetToID1_Click");
                SimDetectors.Pump(() => w.Sim.Buses[0].Detectors[0].Address == 1 && Found(w).SequenceEqual(new[] { "1" }), "detector at address 1");
                w.WaitIdle();
            }
        }

        [Fact]
        public void Sniffer_HearsTheBusWithoutRawMode_ItsFileHoldsTheFramesOnceClosed()
        {
            using (var folder = new LogView.Tests.LoggerFolder())
            using (var w = new MainWindow(TwoDetectors))
            {
                OpenPort(w);
                w.Click(w.PortNode, "toolStripMenuItemPortSniffer_Click");
                var sniffer = Application.OpenForms.OfType<LogView.Logger>().Single();
                w.Sim.Input.ports[0].primaryPollMs = 300;       // a primary polls the line
                var heard = System.Diagnostics.Stopwatch.StartNew();
                SimDetectors.Pump(() => heard.ElapsedMilliseconds > 3000, "the poller's frames");
                w.Sim.Input.ports[0].primaryPollMs = 0;
                // The program's own requests still get their answers while the sniffer listens.
                ScanRange(w, 3, 3);
                Assert.Equal(new[] { "3" }, Found(w));
                sniffer.Close();
                Assert.Matches(@"(?m)^\d\d:\d\d:\d\d:\d\d\d <- ([0-9A-F]{2} )+\r?$", folder.Text("CAPTURE*"));
            }
        }

        [Fact]
        public void Properties_OnAnUnopenedPort_SavesWithOK_AndShowsTheSavedValuesWhenReopened()
        {
            using (var w = new MainWindow(TwoDetectors))
            {
                try
                {
                    using (MainWindow.Answer("SettingsDialog", f =>
                    {
                        ((NumericUpDown)f.Controls.Find("nudScanTo", true)[0]).Value = 30;
                        ((ComboBox)f.Controls.Find("cbParity", true)[0]).SelectedItem = System.IO.Ports.Parity.Odd;
                        ((Button)f.AcceptButton).PerformClick();
                    }))
                        w.Click(w.PortNode, "toolStripMenuItemPortProperties_Click");
                    object[] shown = null;
                    using (MainWindow.Answer("SettingsDialog", f =>
                    {
                        shown = new[] { "cbBaud", "cbParity", "nudScanTo" }.Select(n => f.Controls.Find(n, true)[0])
                            .Select(c => c is ComboBox ? ((ComboBox)c).SelectedItem : ((NumericUpDown)c).Value).ToArray();
                        f.DialogResult = DialogResult.Cancel;
                    }))
                        w.Click(w.PortNode, "toolStripMenuItemPortProperties_Click");
                    Assert.Equal(new object[] { 9600, System.IO.Ports.Parity.Odd, 30m }, shown);
                }
                finally
                {
                    var saved = IxviRen.SelbeFenLib.GetSelbeFenLib().GetSynchronizedSettings();
                    saved.AllCOMPortSettings = null;
                    saved.Save();
                }
            }
        }

        [Fact]
        public void PortMenu_BaudRate_SyncTimerReset_Properties_LoggerAndSniffer_Delete()
        {
            using (var w = new MainWindow(TwoDetectors))
            {
                w.Click(w.PortNode, "toolStripMenuItemBaudRate2400_Click");
                Assert.Equal(2400, w.Port.BaudRate);
                w.Click(w.PortNode, "toolStripMenuItemBaudRate38400_Click");
                Assert.Equal(38400, w.Port.BaudRate);
                w.Click(w.PortNode, "toolStripMenuItemBaudRate9600_Click");

                using (MainWindow.Answer("SettingsDialog", f => f.DialogResult = DialogResult.Cancel))
                    w.Click(w.PortNode, "toolStripMenuItemPortProperties_Click");

                OpenPort(w);
                w.Click(w.PortNode, "toolStripMenuItemPortLogger_Click");
                w.Click(w.PortNode, "toolStripMenuItemPortSniffer_Click");
                var logger = Application.OpenForms.OfType<LogView.Logger>().ToArray();
                Assert.Equal(2, logger.Length);
                foreach (var f in logger)
                    f.Close();

                ScanRange(w, 3, 3);
                using (MainWindow.Answer("MessageBoxForm", f => f.DialogResult = f.Text == "Option" ? DialogResult.Yes : DialogResult.OK))
                {
                    w.Click(w.PortNode, "toolStripMenuItemPortResetSyncTimer_Click");
                    Assert.IsType<System.Threading.Timer>(w.Port.Tag);
                    w.Click(w.PortNode, "toolStripMenuItemPortResetSyncTimer_Click");
                    Assert.Null(w.Port.Tag);
                }

                TreeNode port = w.PortNode;
                w.Click(port, "toolStripMenuItemPortDelete_Click");
                Assert.Null(port.TreeView);
            }
        }
    }
}
