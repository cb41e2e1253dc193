using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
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
            return (T)(o is FileDialog ? typeof(FileDialog) : o.GetType()).GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(o);
        }

        /// <summary>Answers a file dialog (Mono's DialogForm) with a path, through its own OK button.</summary>
        private static System.Windows.Forms.Timer AnswerFile(string path)
        {
            return MainWindow.Answer("DialogForm", f =>
            {
                var dlg = f.GetType().GetField("owner", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(f);
                Get<ComboBox>(dlg, "fileNameComboBox").Text = path;
                Get<Button>(dlg, "openSaveButton").PerformClick();
            });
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
                w.Click(n, "toolStripMenuItemDetectorOnline_Click");
                Assert.Equal(DetectorOnlineStatus.Offline, det.OnlineStatus);
                Assert.Equal(8, n.ImageIndex);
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
                    // Closing the dialog frees it for the next time.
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
            using (var w = Scanned(TwoDetectors.Replace("\"name\": \"mounting height\",", "\"name\": \"mounting height\", \"graph\": [1, 0, 100],"), 3, 3))
            {
                Reloaded(w, 3);
                Assert.True(File.Exists(SimSite.DescriptorFile(0, 181)));
                w.Click(Node(w, 3), "toolStripMenuItemDetectorGraph_Click");
                var g = Application.OpenForms.OfType<GraphViewForm>().Single();
                var list = (CheckedListBox)g.Controls.Find("clbParams", true)[0];
                list.SetItemChecked(list.Items.Cast<DetParam>().ToList().FindIndex(p => p.paramID == 600), true);
                ((Button)g.Controls.Find("btnStartStop", true)[0]).PerformClick();
                var graph = Get<GraphView.GraphView>(g, "_graph");
                SimDetectors.Pump(() => graph.AllData.DataSet[600].points.Count >= 2, "graph points");
                first = graph.AllData.DataSet[600].points[0].Y;
                w.Sim.Buses[0].Detectors[0].Data.pages[1].@params[0].value = 700;
                SimDetectors.Pump(() => graph.AllData.DataSet[600].points.Any(pt => pt.Y > first), "new value drawn");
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
                using (MainWindow.Answer("ChangeDetectorID", f => { f.Controls.Find("tbID", true)[0].Text = newID; ((Button)f.AcceptButton).PerformClick(); }))
                using (MainWindow.Answer("MessageBoxForm", f => { refused = f.Controls.OfType<Label>().Select(l => l.Text).FirstOrDefault() ?? f.Text; f.DialogResult = DialogResult.OK; }))
                {
                    w.Click(Node(w, 3), "toolStripMenuItemDetectorChangeID_Click");
                    SimDetectors.Pump(() => refused != null, "refusal");
                    Assert.Equal(3, w.Sim.Buses[0].Detectors[0].Address);

                    newID = "9";
                    w.Click(Node(w, 3), "toolStripMenuItemDetectorChangeID_Click");
                    SimDetectors.Pump(() => w.Sim.Buses[0].Detectors[0].Address == 9, "detector at address 9");
                    SimDetectors.Pump(() => w.DetectorNodes.Any(n => n.Name == "9"), "node 9");
                    w.WaitIdle();
                }
            }
        }
    }
}
