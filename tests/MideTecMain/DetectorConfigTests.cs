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
        private static string Det(int address, int family, int pdid, string paramsJson, string extra = "", string bits = null)
        {
            return (@"{ 'address': ADDR, 'family': FAM, 'type': 1, 'year': 22, 'week': 3, 'index': 12, 'typeName': 'DET-FAM',
                'fwVersion': 150, 'fwRevision': 0, 'pdid': PDID, 'minDetSoftVersion': 4,
                'pages': [ { 'number': 0, 'id': 1, 'name': 'General', 'params': [
                  { 'id': 19, 'name': 'address', 'type': 'uchar', 'permissions': 42, 'min': 1, 'max': 250, 'default': 1, 'value': ADDR } PARAMS ] } BITS ] EXTRA }")
                .Replace("ADDR", address.ToString()).Replace("FAM", family.ToString()).Replace("PDID", pdid.ToString())
                .Replace("PARAMS", paramsJson).Replace("EXTRA", extra)
                .Replace("BITS", bits == null ? "" : ", { 'number': 1, 'id': 2, 'name': 'Flags', 'params': [ " + bits + " ] }").Replace('\'', '"');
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
            // The first request after the port opens can go unanswered on the pseudo-terminal: the scan is repeated then.
            for (int i = 0; i < 3 && w.DetectorNodes.Length < w.Sim.Buses[0].Detectors.Count; i++)
            {
                using (MainWindow.Answer("PortScanRangeDialog", f => { var d = (PortScanRangeDialog)f; d.RangeStart = first; d.RangeEnd = last; d.DialogResult = DialogResult.OK; }))
                    w.Click(w.PortNode, "toolStripMenuItemPortRange_Click");
                w.WaitIdle();
            }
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
            // What the auto-configuration reads: sync flag, state manager (3: background measured), launch, periods, background.
            string us = P(248, "sync", 0) + P(204, "us state", 3, 0, 255, "uchar") + P(260, "us launch", 0) + P(172, "us target", 20000) + P(174, "us actual", 20000) + P(167, "us bkg", 5230);
            string input = SimSite.Input(
                Det(1, 4, 241, P(600, "mounting height", 550, 100, 1500, scale: true) + P(601, "mounting offset", 100, 0, 1000, scale: true) + P(603, "speed limit", 80, 10, 250)),
                Det(2, 0, 242, sideMount + us).Replace("\"fwRevision\": 0", "\"fwRevision\": 8"), Det(3, 11, 243, sysaza2), Det(4, 2, 244, P(32, "application", 0x92, 0, 255, "uchar") + P(28, "flags", 4, 0, 255, "uchar")
                    + string.Concat(new[] { 198, 169, 190, 173 }.Select(id => P(id, "us " + id, 100))) + us
                    + ", { 'id': 90, 'name': 'IR mask', 'type': 'bit', 'permissions': 63, 'bitSource': 28, 'bitPosition': 2 }").Replace("\"type\": 1,", "\"type\": 3,").Replace("\"fwRevision\": 0", "\"fwRevision\": 8"));
            using (var w = new MainWindow(input))
            {
                OpenAndScan(w, 1, 4);
                // The descriptors are read first.
                w.Click(Node(w, 1), "toolStripMenuItemDetectorAutoconfig_Click");
                var dlg = Open<SYSAZA1Config>();
                SimDetectors.Pump(() => dlg.Controls["tb600"].Text == "5.50", "mounting height read");
                // A value out of the parameter's range is reported, and the user goes on.
                dlg.Controls["tb600"].Text = "25";
                ((Button)dlg.Controls["btnStart"]).PerformClick();
                SimDetectors.Pump(() => dlg.Controls["lblStatus"].Text == "mounting height: The value must lie between 1.00 and 15.00. (DET-Soft)", "out of range reported");
                Assert.True(dlg.Controls["btnStart"].Enabled);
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
                // Offered for a detector taken offline, the dialog lists that detector.
                Detector family2 = Descriptors(w, 4);
                w.Click(Node(w, 4), "toolStripMenuItemDetectorOnline_Click");
                w.Click(Node(w, 4), "toolStripMenuItemDetectorAutoconfig_Click");
                var ac = Open<AutoConfig>();
                Assert.Contains(family2, ((CheckedListBox)ac.Controls.Find("checkedListBoxAutoConfigDetectors", true)[0]).Items.Cast<Detector>());
                // The family 0 and 2 detectors are configured together; the application byte read
                // from the first sets the dialog's options (bit 1: mph).
                SimDetectors.Pump(() => ((RadioButton)ac.Controls.Find("radioButtonMph", true)[0]).Checked, "application byte read");
                // The IR mask (bit 90 of 28, on its page) is read from the SYSAZA4.
                var irMask = (System.Collections.Generic.Dictionary<Detector, byte>)typeof(AutoConfig).GetField("_irChannelMask", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(ac);
                SimDetectors.Pump(() => irMask.ContainsKey((Detector)Node(w, 4).Tag), "IR mask read");
                // The user makes the SYSAZA4 the master: the other detector's tick goes.
                var list = (CheckedListBox)ac.Controls.Find("checkedListBoxAutoConfigDetectors", true)[0];
                list.SetItemChecked(list.Items.IndexOf(Node(w, 4).Tag), true);
                Assert.Equal(new object[] { Node(w, 4).Tag }, list.CheckedItems.Cast<object>());
                // Start runs the configuration of both detectors to its end.
                var start = (Button)ac.Controls.Find("buttonAutoConfigStart", true)[0];
                start.PerformClick();
                SimDetectors.Pump(() => start.Enabled, "auto-configuration ended", 240000);
                Assert.Equal("Restart", start.Text);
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

        /// <summary>
        /// Answers the file dialogs (Mono's CommonDialog form) that open while the returned timer
        /// lives with the given file, as a user typing it does; a dialog that still will not take
        /// it after 5 s is cancelled, so the test fails instead of waiting forever.
        /// </summary>
        private static System.Windows.Forms.Timer AnswerFile(string path)
        {
            var flags = System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic;
            var t = new System.Windows.Forms.Timer { Interval = 200 };
            int ticks = 0;
            t.Tick += (s, e) =>
            {
                foreach (Form f in Application.OpenForms.Cast<Form>().Where(f => f.GetType().Name == "DialogForm" && f.Visible).ToArray())
                {
                    if (++ticks > 25)
                    {
                        f.DialogResult = DialogResult.Cancel;
                        continue;
                    }
                    object dialog = f.GetType().GetField("owner", flags).GetValue(f);
                    // A folder selected in the dialog's list would be opened instead of the file.
                    ((ListView)typeof(FileDialog).GetField("mwfFileView", flags).GetValue(dialog)).SelectedItems.Clear();
                    ((ComboBox)typeof(FileDialog).GetField("fileNameComboBox", flags).GetValue(dialog)).Text = path;
                    typeof(FileDialog).GetMethod("OnClickOpenSaveButton", flags).Invoke(dialog, new object[] { null, EventArgs.Empty });
                }
            };
            t.Start();
            return t;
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
                // The file dialog opens in the firmware folder of the settings.
                using (var w = new MainWindow(SimSite.Input(SimSite.Detector(3, 251)), s => s.FirmwarePath = folder))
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

        /// <summary>
        /// Runs the menu handler, which shows T modally; steps act on the dialog and close it. A
        /// failing step hides the dialog so the handler returns, then fails the test.
        /// </summary>
        private static void Modal<T>(MainWindow w, TreeNode node, string handler, Action<T> steps) where T : Form
        {
            Exception failure = null;
            bool shown = false;
            using (MainWindow.Answer(typeof(T).Name, f =>
            {
                shown = true;
                try { steps((T)f); }
                catch (Exception e) { failure = e; f.Hide(); }
            }))
            {
                w.Click(node, handler);
                // A dialog whose descriptors are read first opens once they are there.
                SimDetectors.Pump(() => shown, typeof(T).Name, 30000);
            }
            if (failure != null)
                throw new Exception(typeof(T).Name + ": " + failure.Message, failure);
        }

        private static Control Find(Form f, string name)
        {
            return f.Controls.Find(name, true)[0];
        }

        private static SimParam SimValue(MainWindow w, int detector, int id)
        {
            return w.Sim.Buses[0].Detectors[detector].Data.pages.SelectMany(p => p.@params).Single(p => p.id == id);
        }

        private static bool MenuShown(MainWindow w, TreeNode node, string item)
        {
            w.Tree.SelectedNode = node;
            typeof(FormTree).GetMethod("UpdateMenuAvailability", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).Invoke(w.Form, null);
            var mi = (ToolStripMenuItem)w.Field(item);
            return mi.Available && mi.Enabled;
        }

        [Fact]
        public void ConfigureWWD_ReadsAndWritesTheWrongWaySettings_AndTriggersATestAlarm()
        {
            // Bit parameters stand on a page of their own.
            string trigger = "{ 'id': 87, 'name': 'wwd trigger', 'type': 'bit', 'permissions': 63, 'bitSource': 86, 'bitPosition': 0 }";
            string wwd = P(86, "wwd flags", 0, 0, 255, "uchar") + P(88, "wwd min speed", 20, 5, 120, "uchar") + P(89, "avg speed", 40, 5, 200, "uchar") + P(419, "quiet time", 60, 0, 600);
            using (var w = new MainWindow(SimSite.Input(Det(5, 0, 252, wwd, ", 'customer': 32", trigger))))
            {
                OpenAndScan(w, 5, 5);
                // Shown at the User level for the customer that has it; its descriptors are read first.
                Assert.True(MenuShown(w, Node(w, 5), "toolStripMenuItemDetectorConfigureWWD"));
                Modal<frmConfigureWWD>(w, Node(w, 5), "toolStripMenuItemDetectorConfigureWWD_Click", f =>
                {
                    SimDetectors.Pump(() => Find(f, "tbMinWWDSpeed").Text == "20" && Find(f, "tbMinSpeed").Text == "40" && Find(f, "tbMinQuietTime").Text == "60", "WWD settings read");
                    Find(f, "tbMinWWDSpeed").Text = "30";
                    ((Button)Find(f, "btnOK")).PerformClick();
                    SimDetectors.Pump(() => SimValue(w, 0, 88).value == 30 && !(bool)typeof(frmConfigureWWD).GetField("_dirtyFlag", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(f), "minimum WWD speed written");
                    ((Button)Find(f, "btnActivateWWD")).PerformClick();
                    SimDetectors.Pump(() => SimValue(w, 0, 86).value == 1, "test alarm triggered");
                    ((Button)Find(f, "btnOK")).PerformClick();
                });
            }
        }

        [Fact]
        public void ChangeType_AtTheUserLevelOffersW0AndTheFamilysType_WritesItAndReadsTheDescriptorsAgain()
        {
            using (var w = new MainWindow(SimSite.Input(Det(6, 0, 253, P(32, "application", 0x90, 0, 255, "uchar")))))
            {
                OpenAndScan(w, 6, 6);
                TreeNode node = Node(w, 6);
                Assert.True(MenuShown(w, node, "toolStripMenuItemDetectorW0"));
                Assert.True(MenuShown(w, node, "toolStripMenuItemDetectorS1"));
                Assert.False(MenuShown(w, node, "toolStripMenuItemDetectorW1"));
                Assert.False(MenuShown(w, node, "toolStripMenuItemDetectorS2"));
                w.Click(node, "toolStripMenuItemDetectorS1_Click");
                w.WaitIdle();
                Assert.Equal(6, SimValue(w, 0, 32).value);
                Assert.Equal(IniFile.Status.IsFull, ((Detector)Node(w, 6).Tag).IniFile.IniFileStatus);
            }
        }

        [Fact]
        public void ChangeSIM_ShowsTheBaseStationsModemSettingsAndWritesThem()
        {
            string modem = ", { 'id': 100, 'name': 'apn', 'type': 'uchar[]', 'permissions': 63, 'length': 8, 'bytes': '0000000074656E72' }"
                + ", { 'id': 101, 'name': 'user', 'type': 'uchar[]', 'permissions': 63, 'length': 4, 'bytes': '00000000' }"
                + ", { 'id': 102, 'name': 'passwd', 'type': 'uchar[]', 'permissions': 63, 'length': 4, 'bytes': '00000000' }"
                + ", { 'id': 103, 'name': 'at option', 'type': 'uchar[]', 'permissions': 63, 'length': 4, 'bytes': '00000000' }"
                + P(104, "sim pin", 0, 0, 9999) + P(105, "pin used", 0, 0, 1, "uchar");
            using (var w = new MainWindow(SimSite.Input(Det(9, 10, 254, modem))))
            {
                OpenAndScan(w, 9, 9);
                Descriptors(w, 9);
                Assert.True(MenuShown(w, Node(w, 9), "toolStripMenuItemDetectorChangeSIM"));
                Modal<frmConfigureBS2Modem>(w, Node(w, 9), "toolStripMenuItemDetectorChangeSIM_Click", f =>
                {
                    SimDetectors.Pump(() => Find(f, "tbAPN").Text.StartsWith("rnet"), "modem settings read");
                    Find(f, "tbAPN").Text = "web";
                    ((CheckBox)Find(f, "cbUsePin")).Checked = true;
                    Find(f, "tbSIMPIN").Text = "1234";
                    ((Button)Find(f, "btnOK")).PerformClick();
                    f.Close();
                });
                // The writes were queued on the port; the dialog closes once it has heard back.
                SimDetectors.Pump(() => SimValue(w, 0, 104).value == 1234 && SimValue(w, 0, 105).value == 1, "SIM PIN written");
                Assert.Equal("0000000000626577", SimValue(w, 0, 100).bytes);
            }
        }

        [Fact]
        public void CheckSYSAZA1Voltages_HiddenAtTheUserLevel_TheCheckRatesTheVoltagesAgainstTheLimitsFile()
        {
            string voltages = P(737, "supply", 24000, 0, 65535) + P(738, "sys", 4600, 0, 65535) + P(739, "ir", 4000, 0, 65535)
                + P(740, "ir1", 1800, 0, 65535) + P(741, "ir2", 1800, 0, 65535) + P(742, "ir3", 1800, 0, 65535) + P(743, "ir4", 1700, 0, 65535);
            string typeName = ", 'typeName': 'SYSAZA1-PIR'";
            // The limits file beside the program: here the IR4 offset of 1700 mV is below its degraded limit.
            string limits = Path.Combine(Path.GetDirectoryName(System.Reflection.Assembly.GetEntryAssembly().Location), "SYSAZA1voltagelimits.xml");
            var l = new SYSAZA1VoltageLimits { nVoltageIRnBottom_degraded = 1750 };
            using (var sw = new StreamWriter(limits))
                new System.Xml.Serialization.XmlSerializer(typeof(SYSAZA1VoltageLimits)).Serialize(sw, l);
            using (var w = new MainWindow(SimSite.Input(Det(4, 4, 255, voltages, typeName).Replace("\"typeName\": \"DET-4\",", ""))))
            {
                OpenAndScan(w, 4, 4);
                Descriptors(w, 4);
                Assert.False(MenuShown(w, Node(w, 4), "toolStripMenuItemDetectorCheckSYSAZA1Voltages"));
                string box = null;
                using (MainWindow.Answer("MessageBoxForm", f => { box = MessageText(f); f.DialogResult = DialogResult.OK; }))
                {
                    w.Click(Node(w, 4), "toolStripMenuItemDetectorCheckSYSAZA1Voltages_Click");
                    SimDetectors.Pump(() => box != null, "voltage status");
                }
                Assert.StartsWith("degraded", box);
                Assert.Contains("Supply 24000 mV", box);
            }
        }

        [Fact]
        public void CameraDialog_ShowsAndWritesTheCameraSettings_TakesAndLoadsAPicture()
        {
            string picture;
            using (var bmp = new System.Drawing.Bitmap(40, 30))
            using (var ms = new MemoryStream())
            {
                using (var g = System.Drawing.Graphics.FromImage(bmp))
                    g.Clear(System.Drawing.Color.SteelBlue);
                bmp.Save(ms, System.Drawing.Imaging.ImageFormat.Png);
                picture = Convert.ToBase64String(ms.ToArray());
            }
            // Picture dimension 640x480, an image ready in the camera's memory.
            string camera = P(423, "pic dimension", 2, 0, 2, "uchar") + P(425, "transfer size", 0, 0, 1, "uchar") + P(426, "cam status", 0, 0, 255, "uchar")
                + P(427, "cam trigger", 0, 0, 1, "uchar") + P(428, "flag wwd", 0, 0, 1, "uchar") + P(429, "flag queue", 0, 0, 1, "uchar")
                + P(430, "image rdy", 1, 0, 1, "uchar") + P(431, "cam busy", 0, 0, 1, "uchar") + P(432, "cam offline", 0, 0, 1, "uchar");
            string input = SimSite.Input(Det(8, 2, 256, camera, ", 'picture': '" + picture + "'")).Replace("DET-2", "SYSAZA4-3-F-B-45");
            using (var w = new MainWindow(input))
            {
                OpenAndScan(w, 8, 8);
                Descriptors(w, 8);
                Assert.True(MenuShown(w, Node(w, 8), "toolStripMenuItemDetectorVideo"));
                w.Click(Node(w, 8), "toolStripMenuItemDetectorVideo_click");
                var dlg = Open<CameraDialog>();
                try
                {
                    SimDetectors.Pump(() => ((RadioButton)Find(dlg, "rb640x480")).Checked, "camera settings read");
                    ((RadioButton)Find(dlg, "rb160x120")).Checked = true;
                    Find(dlg, "txtPath").Text = Path.GetTempPath();
                    ((Button)Find(dlg, "btnOK")).PerformClick();
                    SimDetectors.Pump(() => SimValue(w, 0, 423).value == 0, "picture dimension written");

                    ((Button)Find(dlg, "btnTakePicAndLoadIt")).PerformClick();
                    SimDetectors.Pump(() => ((Detector)Node(w, 8).Tag).Camera.MostRecentPicture != null, "picture loaded", 20000);
                    Assert.Equal(1, SimValue(w, 0, 427).value);
                    Assert.Equal(new System.Drawing.Size(40, 30), ((Detector)Node(w, 8).Tag).Camera.MostRecentPicture.Size);
                }
                finally
                {
                    dlg.Close();
                }
            }
        }

        [Fact]
        public void RemoteSiteBatch_UploadsTheFirmwareToEachListedDetector_ThenDisconnects()
        {
            string folder = Path.Combine(Path.GetTempPath(), "h12batch" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            string voltages = P(737, "supply", 24000) + P(738, "sys", 4600) + P(739, "ir", 4000) + P(740, "ir1", 1800) + P(741, "ir2", 1800) + P(742, "ir3", 1800) + P(743, "ir4", 1700);
            var site = new Simulator(SimInput.Parse(SimSite.Input(SimSite.Detector(3, 257), SimSite.Detector(4, 258), Det(5, 4, 260, voltages))), 0, null, null);
            try
            {
                string csv = Path.Combine(folder, "batch.csv");
                File.WriteAllLines(csv, new[] { string.Join(",", "127.0.0.1", site.Relay.Port.ToString(), "pw", "COM1", FirmwareFile(folder, "3"), "3", "4") });
                using (var w = new MainWindow(SimSite.Input(SimSite.Detector(9, 259)), null, csv))
                {
                    SimDetectors.Pump(() => site.Buses[0].Detectors.Take(2).All(d => d.Data.firmware.ContainsKey("8000")), "firmware uploaded to both", 30000);
                    var log = Application.OpenForms.OfType<frmLogWindow>().Single();
                    SimDetectors.Pump(() => Find(log, "tbLog").Text.Contains("finished"), "end of the batch", 30000);
                    Assert.Equal("0102030405060708090A", site.Buses[0].Detectors[1].Data.firmware["8000"]);
                    Assert.Equal(2, System.Text.RegularExpressions.Regex.Matches(Find(log, "tbLog").Text, "SUCCESS").Count);
                    Assert.Contains("Disconnected from 127.0.0.1", Find(log, "tbLog").Text);
                    log.Close();
                }
                // A batch without a firmware file reads the SYSAZA1 voltages of the listed detectors.
                File.WriteAllLines(csv, new[] { string.Join(",", "127.0.0.1", site.Relay.Port.ToString(), "pw", "COM1", "-", "5") });
                using (var w = new MainWindow(SimSite.Input(SimSite.Detector(9, 259)), null, csv))
                {
                    var log = Open<frmLogWindow>();
                    SimDetectors.Pump(() => Find(log, "tbLog").Text.Contains("finished"), "end of the voltage batch", 30000);
                    Assert.Contains(";5;FW 1V50R0;24000;4600;4000;1800;1800;1800;1700", Find(log, "tbLog").Text);
                    log.Close();
                }
            }
            finally
            {
                site.Dispose();
                Directory.Delete(folder, true);
            }
        }
    }
}
