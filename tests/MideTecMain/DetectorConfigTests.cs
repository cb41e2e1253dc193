using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using DetectorSim;
using IxviRen;
using IxviRenDevice;
using MideTec;
using MideTecTests;
using Xunit;

namespace MideTecMain
{
    /// <summary>
    /// The main window's detector configuration jobs (autoconfig by family, firmware upload, WWD,
    /// detector type, SIM, SYSAZA1 voltages, camera) from the program's start, against the
    /// detector simulator, at the User level.
    /// </summary>
    public class DetectorConfigTests : UITest
    {
        /// <summary>A detector of the given family with the given parameters on one page.</summary>
        private static string Det(int address, int family, int pdid, string paramsJson, string extra = "")
        {
            return (@"{ 'address': ADDR, 'family': FAM, 'type': 1, 'year': 22, 'week': 3, 'index': 12, 'typeName': 'DET-FAM',
                'fwVersion': 150, 'fwRevision': 0, 'pdid': PDID, 'minDetSoftVersion': 4,
                'pages': [ { 'number': 0, 'id': 1, 'name': 'General', 'params': [
                  { 'id': 19, 'name': 'address', 'type': 'uchar', 'permissions': 42, 'min': 1, 'max': 250, 'default': 1, 'value': ADDR } PARAMS ] } ] EXTRA }")
                .Replace("ADDR", address.ToString()).Replace("FAM", family.ToString()).Replace("PDID", pdid.ToString())
                .Replace("PARAMS", paramsJson).Replace("EXTRA", extra).Replace('\'', '"');
        }

        private static string P(int id, string name, long value, long min = 0, long max = 65535, string type = "ushort", bool scale = false)
        {
            return string.Format(", {{ 'id': {0}, 'name': '{1}', 'type': '{2}', 'permissions': 63, {3} 'min': {4}, 'max': {5}, 'value': {6} }}",
                id, name, type, scale ? "'decimals': 2, 'scale': [1, 100, 0]," : "", min, max, value);
        }

        private static void OpenAndScan(MainWindow w, int first, int last)
        {
            w.Click(w.PortNode, "toolStripMenuItemPortOpen_Click");
            SimDetectors.Pump(() => w.Port.IsOpen, "open port");
            using (MainWindow.Answer("PortScanRangeDialog", f => { var d = (PortScanRangeDialog)f; d.RangeStart = first; d.RangeEnd = last; d.DialogResult = DialogResult.OK; }))
                w.Click(w.PortNode, "toolStripMenuItemPortRange_Click");
            w.WaitIdle();
        }

        /// <summary>Loads the detector's parameter descriptors, as the configuration jobs need.</summary>
        private static Detector Descriptors(MainWindow w, int id)
        {
            w.Click(Node(w, id), "toolStripMenuItemDetectorReloadParameterDescriptor_Click");
            w.WaitIdle();
            var det = (Detector)Node(w, id).Tag;
            Assert.Equal(IniFile.Status.IsFull, det.IniFile.IniFileStatus);
            return det;
        }

        private static TreeNode Node(MainWindow w, int id)
        {
            return w.DetectorNodes.Single(n => ((Detector)n.Tag).IDOfDetector == id);
        }

        private static T Open<T>() where T : Form
        {
            T f = null;
            SimDetectors.Pump(() => (f = Application.OpenForms.OfType<T>().FirstOrDefault()) != null, typeof(T).Name);
            return f;
        }

        [Fact]
        public void Autoconfig_OpensTheFamilysDialog_SYSAZA1WritesTheSiteValues()
        {
            string sideMount = P(32, "application", 0x92, 0, 255, "uchar") + string.Concat(new[] { 198, 169, 190, 173, 267, 44, 194, 192, 203 }.Select(id => P(id, "us " + id, 100)));
            string sysaza2 = string.Concat(new[] { 154, 156, 150, 151, 139, 149, 117, 115, 182, 183 }.Select(id => P(id, "us " + id, 10)));
            string input = SimSite.Input(
                Det(1, 4, 241, P(600, "mounting height", 550, 100, 1500, scale: true) + P(601, "mounting offset", 100, 0, 1000, scale: true) + P(603, "speed limit", 80, 10, 250)),
                Det(2, 0, 242, sideMount), Det(3, 11, 243, sysaza2), Det(4, 2, 244, P(32, "application", 0x92, 0, 255, "uchar")));
            using (var w = new MainWindow(input))
            {
                OpenAndScan(w, 1, 4);
                Descriptors(w, 1);
                w.Click(Node(w, 1), "toolStripMenuItemDetectorAutoconfig_Click");
                var dlg = Open<SYSAZA1Config>();
                SimDetectors.Pump(() => dlg.Controls["tb600"].Text == "5.50", "mounting height read");
                dlg.Controls["tb600"].Text = "7.25";
                ((Button)dlg.Controls["btnStart"]).PerformClick();
                SimDetectors.Pump(() => dlg.Controls["lblStatus"].Text != "", "values written");
                Assert.True(dlg.Controls["btnStart"].Enabled);
                Assert.Equal(725, w.Sim.Buses[0].Detectors[0].Data.pages[0].@params.Single(p => p.id == 600).value);
                dlg.Close();
                // The detector is looked for again after its configuration.
                w.WaitIdle();
                Assert.Equal(4, w.DetectorNodes.Length);

                Descriptors(w, 2);
                w.Click(Node(w, 2), "toolStripMenuItemDetectorAutoconfig_Click");
                Open<SideMountConfig>().Close();
                Descriptors(w, 3);
                w.Click(Node(w, 3), "toolStripMenuItemDetectorAutoconfig_Click");
                Open<SYSAZA2Config>().Close();
                Descriptors(w, 4);
                w.Click(Node(w, 4), "toolStripMenuItemDetectorAutoconfig_Click");
                var ac = Open<AutoConfig>();
                // The family 0 and 2 detectors are configured together; the application byte read
                // from the first sets the dialog's options (bit 1: mph).
                SimDetectors.Pump(() => ((RadioButton)ac.Controls.Find("radioButtonMph", true)[0]).Checked, "application byte read");
                ac.Close();

                // The service keys for the configuration dialogs act only at the Engineer level.
                Assert.Equal(UserLevel.User, UserLevelManager.userLevel);
                int open = Application.OpenForms.Count;
                foreach (Keys key in new[] { Keys.F7, Keys.F9, Keys.F11, Keys.F12 })
                    typeof(FormTree).GetMethod("treeView1_KeyDown", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)
                        .Invoke(w.Form, new object[] { w.Tree, new KeyEventArgs(key) });
                Application.DoEvents();
                Assert.Equal(open, Application.OpenForms.Count);
            }
        }

        private static string MessageText(Form box)
        {
            return (string)box.GetType().GetField("msgbox_text", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(box);
        }

        /// <summary>Answers the next file dialog (Mono's CommonDialog form) with the given file.</summary>
        private static System.Windows.Forms.Timer AnswerFile(string path)
        {
            return MainWindow.Answer("DialogForm", f =>
            {
                var flags = System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic;
                object dialog = f.GetType().GetField("owner", flags).GetValue(f);
                ((ComboBox)typeof(FileDialog).GetField("fileNameComboBox", flags).GetValue(dialog)).Text = path;
                typeof(FileDialog).GetMethod("OnClickOpenSaveButton", flags).Invoke(dialog, new object[] { null, EventArgs.Empty });
            });
        }

        /// <summary>A firmware file in TI-TXT form with the header tags the upload checks.</summary>
        private static string FirmwareFile(string folder, string detType)
        {
            string file = Path.Combine(folder, "SYSAZA3_" + detType + "_ENC.txt");
            File.WriteAllLines(file, new[] {
                "<DetTyp><" + detType + ">", "<Family><0;1>", "<HwId><258>", "<Customer><0>", "<Loader><2>", "<Noise><0>",
                "@8000", "01 02 03 04 05 06 07 08", "09 0A", "@FFE0", "AA BB", "q" });
            return file;
        }

        [Fact]
        public void UploadFirmware_WritesTheFileThroughTheBootHandlerAndFindsTheDetectorAgain_AFileForAnotherTypeIsRefused()
        {
            string folder = Path.Combine(Path.GetTempPath(), "h12fw" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            try
            {
                using (var w = new MainWindow(SimSite.Input(SimSite.Detector(3, 251))))
                {
                    w.Port.ScanFrom = 1;
                    w.Port.ScanTo = 4;
                    OpenAndScan(w, 3, 3);
                    SimulatedDetector sim = w.Sim.Buses[0].Detectors[0];
                    object det = Node(w, 3).Tag;
                    string box = null;
                    using (MainWindow.Answer("MessageBoxForm", f => { box = MessageText(f); f.DialogResult = DialogResult.OK; }))
                    {
                        using (AnswerFile(FirmwareFile(folder, "4")))
                            w.Click(Node(w, 3), "toolStripMenuItemDetectorUploadFirmware_Click");
                        SimDetectors.Pump(() => box != null, "refusal", 20000);
                        Assert.Equal("The firmware upload failed.", box);
                        Assert.Empty(sim.Data.firmware);
                        Assert.False(sim.BootMode);

                        box = null;
                        using (AnswerFile(FirmwareFile(folder, "3")))
                            w.Click(Node(w, 3), "toolStripMenuItemDetectorUploadFirmware_Click");
                        SimDetectors.Pump(() => box != null, "end of upload", 30000);
                        Assert.Equal("The firmware was uploaded successfully.", box);
                        Assert.Equal("0102030405060708090A", sim.Data.firmware["8000"]);
                        // The detector is looked for again on its port after the upload.
                        SimDetectors.Pump(() => w.DetectorNodes.Length == 1 && w.DetectorNodes[0].Tag != det, "detector found again", 30000);
                    }
                }
            }
            finally
            {
                Directory.Delete(folder, true);
            }
        }
    }
}
