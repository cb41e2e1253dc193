using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using MideTec;
using IxviRenDevice;
using MideTecTests;
using Xunit;

namespace MideTecMain
{
    /// <summary>The main window's File, View and Help jobs and its keys, from the program's start.</summary>
    public class ApplicationTests : UITest
    {
        private static readonly string TwoDetectors = SimSite.Input(SimSite.Detector(3, 177), SimSite.Detector(5, 177));

        private readonly System.Collections.Generic.List<string> _boxes = new System.Collections.Generic.List<string>();
        private readonly Timer _boxAnswer;

        /// <summary>A message box that no test answers within a second is noted and closed.</summary>
        public ApplicationTests()
        {
            var seen = new System.Collections.Generic.Dictionary<Form, int>();
            _boxAnswer = new Timer { Interval = 50 };
            _boxAnswer.Tick += (s, e) =>
            {
                foreach (Form f in Application.OpenForms.Cast<Form>().Where(f => f.GetType().Name == "MessageBoxForm" && f.Visible).ToArray())
                    if ((seen[f] = seen.TryGetValue(f, out int n) ? n + 1 : 1) == 20)
                    {
                        _boxes.Add((string)f.GetType().GetField("msgbox_text", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(f));
                        f.DialogResult = DialogResult.OK;
                    }
            };
            _boxAnswer.Start();
        }

        public override void Dispose()
        {
            _boxAnswer.Dispose();
            base.Dispose();
        }

        private static void OpenAndScan(MainWindow w)
        {
            w.Click(w.PortNode, "toolStripMenuItemPortOpen_Click");
            SimDetectors.Pump(() => w.Port.IsOpen, "open port");
            using (MainWindow.Answer("PortScanRangeDialog", f => { var d = (PortScanRangeDialog)f; d.RangeStart = 1; d.RangeEnd = 6; d.DialogResult = DialogResult.OK; }))
                w.Click(w.PortNode, "toolStripMenuItemPortRange_Click");
            w.WaitIdle();
        }

        private static string[] Found(MainWindow w)
        {
            return w.DetectorNodes.Select(n => n.Name).OrderBy(n => n).ToArray();
        }

        /// <summary>Types the file name into Mono's file dialog and presses its Open/Save button.</summary>
        private static Timer AnswerFileDialog(string path)
        {
            return MainWindow.Answer("DialogForm", f =>
            {
                AllControls(f).OfType<ComboBox>().First(c => c.GetType() == typeof(ComboBox) && c.DropDownStyle == ComboBoxStyle.DropDown).Text = path;
                ((Button)f.AcceptButton).PerformClick();
            });
        }

        /// <summary>The control beside a label in a dialog laid out in rows.</summary>
        private static T Row<T>(Form f, string label) where T : Control
        {
            Label l = AllControls(f).OfType<Label>().First(x => x.Text == label);
            return l.Parent.Controls.OfType<T>().First(c => c.Top == l.Top - 3);
        }

        private static System.Collections.Generic.IEnumerable<Control> AllControls(Control c)
        {
            foreach (Control k in c.Controls)
            {
                yield return k;
                foreach (Control kk in AllControls(k))
                    yield return kk;
            }
        }


        /// <summary>Serves one file's bytes (whatever the path) on 127.0.0.1 and notes the paths asked for.</summary>
        internal sealed class FileServer : IDisposable
        {
            public readonly System.Net.HttpListener Listener = new System.Net.HttpListener();
            public readonly string Url;
            public volatile byte[] Content = new byte[0];
            public readonly System.Collections.Concurrent.ConcurrentQueue<string> Asked = new System.Collections.Concurrent.ConcurrentQueue<string>();

            public FileServer()
            {
                var probe = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
                probe.Start();
                Url = "http://127.0.0.1:" + ((System.Net.IPEndPoint)probe.LocalEndpoint).Port + "/";
                probe.Stop();
                Listener.Prefixes.Add(Url);
                Listener.Start();
                new System.Threading.Thread(() =>
                {
                    try
                    {
                        while (true)
                        {
                            var c = Listener.GetContext();
                            Asked.Enqueue(c.Request.Url.AbsolutePath);
                            if (c.User != null) Asked.Enqueue(c.User.Identity.Name + ":" + ((System.Net.HttpListenerBasicIdentity)c.User.Identity).Password);
                            byte[] body = Content;
                            c.Response.ContentLength64 = body.Length;
                            try { c.Response.OutputStream.Write(body, 0, body.Length); c.Response.Close(); } catch (System.Net.HttpListenerException) { }
                        }
                    }
                    catch (Exception) { }
                }) { IsBackground = true }.Start();
            }

            public void Dispose()
            {
                Listener.Close();
            }
        }

        private static string BoxText(Form box)
        {
            return (string)box.GetType().GetField("msgbox_text", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(box);
        }

        [Fact]
        public void SaveSession_ThenOpenIt_ReopensThePortItsDetectorsAndTheLogger()
        {
            string file = Path.Combine(Path.GetTempPath(), "h14session" + Guid.NewGuid().ToString("N") + ".ses");
            try
            {
                using (var w = new MainWindow(TwoDetectors))
                {
                    OpenAndScan(w);
                    w.Click(w.PortNode, "toolStripMenuItemPortLogger_Click");
                    Form logger = Application.OpenForms.OfType<LogView.Logger>().Single();
                    logger.Location = new Point(211, 133);
                    using (AnswerFileDialog(file))
                        w.Click(null, "toolStripMenuItemFileSave_Click");
                    Assert.True(File.Exists(file));

                    logger.Close();
                    w.Click(w.PortNode, "toolStripMenuItemPortClose_Click");
                    Assert.False(w.Port.IsOpen);

                    using (AnswerFileDialog(file))
                        w.Click(null, "toolStripMenuItemFileOpen_Click");
                    w.WaitIdle();
                    Assert.Empty(_boxes);
                    Assert.True(w.Port.IsOpen);
                    Assert.Equal(new[] { "3", "5" }, Found(w));
                    logger = Application.OpenForms.OfType<LogView.Logger>().Single();
                    Assert.Equal(new Point(211, 133), logger.Location);
                    logger.Close();
                }
            }
            finally
            {
                File.Delete(file);
            }
        }

        [Fact]
        public void Exit_SavesTheOpenPortsAndPlace_TheNextStartReopensThem()
        {
            string link;
            // An earlier exit had no port open: OpenPorts holds { "none" }.
            using (var w = new MainWindow(TwoDetectors, s => s.OpenPorts = new[] { "none" }))
            {
                link = w.Link;
                w.Click(w.PortNode, "toolStripMenuItemPortOpen_Click");
                SimDetectors.Pump(() => w.Port.IsOpen, "open port");
                w.Form.Location = new Point(97, 88);
                w.Form.Size = new Size(420, 510);
                using (MainWindow.Answer("MessageBoxForm", f => f.DialogResult = DialogResult.Cancel))
                    w.Click(null, "menuTreeFileExit_Click");
                Assert.Contains(link, w.Settings.OpenPorts);
            }
            // The next start reads what the exit saved.
            using (var w = new MainWindow(TwoDetectors, s => s.Reload(), link: link))
            {
                Assert.Equal(link, w.Link);
                SimDetectors.Pump(() => w.Port.IsOpen, "port reopened at the start");
                Assert.Equal(new Point(97, 88), w.Form.Location);
                Assert.Equal(new Size(420, 510), w.Form.Size);
            }
        }

        [Fact]
        public void Settings_AGraphBufferOutsideTheSettingsBoundsIsRefused()
        {
            using (var w = new MainWindow(TwoDetectors))
            {
                decimal shown = 0;
                using (MainWindow.Answer("SettingsDialog", f =>
                {
                    NumericUpDown n = Row<NumericUpDown>(f, "Graph buffer size:");
                    n.Text = "507";     // typed; the setting keeps 1000 … 65535
                    shown = n.Value;
                    f.DialogResult = DialogResult.Cancel;
                }))
                    w.Click(null, "toolStripMenuItemFileDetSoftSettings_Click");
                Assert.Equal(1000m, shown);
            }
        }

        [Fact]
        public void Properties_SavedAndAppliedToTheTreeAndTheOpenPorts()
        {
            var lv = new LogView.Properties.LogViewSettings();
            int pollingRate = lv.TLSPollingRate;
            using (var w = new MainWindow(TwoDetectors))
            {
                try
                {
                    w.Click(w.PortNode, "toolStripMenuItemPortOpen_Click");
                    SimDetectors.Pump(() => w.Port.IsOpen, "open port");
                    using (MainWindow.Answer("SettingsDialog", f =>
                    {
                        Row<ComboBox>(f, "Tree icon size:").SelectedItem = 24;
                        Row<NumericUpDown>(f, "TLS polling rate (ms):").Value = 750;
                        ((Button)f.AcceptButton).PerformClick();
                    }))
                        w.Click(null, "toolStripMenuItemFileDetSoftSettings_Click");
                    Assert.Equal(new Size(24, 24), w.Tree.ImageList.ImageSize);
                    Assert.Equal(750, w.Port.ExtendedSettings.TLSPollingInterval);
                    Assert.Equal(24, new MideTec.Properties.MideTecSettings().TreeViewIconSize);
                    Assert.Empty(_boxes);
                }
                finally
                {
                    w.Settings.TreeViewIconSize = 16;
                    w.Settings.Save();
                    lv.TLSPollingRate = pollingRate;
                    lv.Save();
                }
            }
        }

        [Fact]
        public void Language_TheChosenCultureIsAppliedAndTheOpenLoggerRelocalizes()
        {
            using (var w = new MainWindow(TwoDetectors))
            {
                try
                {
                    w.Click(w.PortNode, "toolStripMenuItemPortOpen_Click");
                    SimDetectors.Pump(() => w.Port.IsOpen, "open port");
                    w.Click(w.PortNode, "toolStripMenuItemPortLogger_Click");
                    var logger = Application.OpenForms.OfType<LogView.Logger>().Single();
                    var help = (HelpProvider)typeof(LogView.Logger).GetField("hp", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(logger);
                    Assert.NotEqual("Help\\DetSoftHP_de-DE.chm", help.HelpNamespace);
                    using (MainWindow.Answer("SettingsDialog", f =>
                    {
                        Row<ComboBox>(f, "Language:").SelectedItem = "de-DE";
                        ((Button)f.AcceptButton).PerformClick();
                    }))
                        w.Click(null, "menuTreeViewLanguageChange_Click");
                    Assert.Equal("de-DE", System.Threading.Thread.CurrentThread.CurrentUICulture.Name);
                    Assert.Contains("Deutsch", ((ToolStripMenuItem)w.Field("toolStripMenuItemViewLanguage")).Text);
                    Assert.Equal("Help\\DetSoftHP_de-DE.chm", help.HelpNamespace);
                    logger.Close();
                }
                finally
                {
                    System.Threading.Thread.CurrentThread.CurrentUICulture = new System.Globalization.CultureInfo("en-US");
                }
            }
        }

        [Fact]
        public void ArrangeWindows_PutsTheTreeLeftAndStacksTheLoggerAndSnifferRightOfIt()
        {
            using (var w = new MainWindow(TwoDetectors))
            {
                w.Click(w.PortNode, "toolStripMenuItemPortOpen_Click");
                SimDetectors.Pump(() => w.Port.IsOpen, "open port");
                w.Click(w.PortNode, "toolStripMenuItemPortLogger_Click");
                w.Click(w.PortNode, "toolStripMenuItemPortSniffer_Click");
                w.Click(null, "menuTreeViewArrange_Click");
                Rectangle area = Screen.FromControl(w.Form).WorkingArea;
                Assert.Equal(area.Location, w.Form.Location);
                var kids = Application.OpenForms.OfType<LogView.Logger>().OrderBy(f => f.Top).ToArray();
                Assert.Equal(2, kids.Length);
                Assert.All(kids, k => Assert.Equal(w.Form.Right, k.Left));
                Assert.Equal(area.Height / 2, kids[1].Top);
                foreach (var k in kids)
                    k.Close();
            }
        }

        [Fact]
        public void MapView_OpensOnce_ASecondClickKeepsTheSameWindow()
        {
            using (var w = new MainWindow(TwoDetectors))
            {
                w.Click(null, "toolStripMenuItemViewMapView_Click");
                w.Click(null, "toolStripMenuItemViewMapView_Click");
                var map = Application.OpenForms.OfType<MapView.MapViewFrm>().Single();
                Assert.True(map.Visible);
                map.Close();
                Assert.Empty((System.Collections.IList)w.Field("_kidforms"));
            }
        }

        [Fact]
        public void LogWindow_ShowsTheLogSystemsEntries()
        {
            using (var w = new MainWindow(TwoDetectors))
            {
                w.Click(null, "toolStripMenuItemViewLogView_Click");
                Form log = Application.OpenForms.OfType<frmLogWindow>().Single();
                var text = AllControls(log).OfType<TextBox>().Single();
                LorbeTec.LogSystem.AddToLog(new LorbeTec.LogEntry(LorbeTec.Severity.INFO_L1, "ApplicationTests", "entry for the log window"));
                SimDetectors.Pump(() => text.Text.Contains("entry for the log window"), "the entry in the log window");
                log.Close();
            }
        }

        [Fact]
        public void About_ShowsTheVersion()
        {
            using (var w = new MainWindow(TwoDetectors))
            {
                string shown = null;
                using (MainWindow.Answer("AboutBox", f => { shown = AllControls(f).OfType<Label>().Single().Text; f.DialogResult = DialogResult.OK; }))
                    w.Click(null, "toolStripMenuItemAbout_Click");
                Assert.Contains("Version " + typeof(FormTree).Assembly.GetName().Version, shown);
            }
        }

        [Fact]
        public void License_ShowsTheUserLevelAndThatNoKeyIsSet()
        {
            using (var w = new MainWindow(TwoDetectors))
            {
                w.Click(null, "menuTreeHelpLicense_Click");
                var f = Application.OpenForms.OfType<frmRawTextOnly>().Single();
                Assert.Contains("User", f.tbRawJson.Text);
                Assert.Contains("Technician key: no", f.tbRawJson.Text);
                f.Close();
            }
        }

        [Fact]
        public void CheckForUpdates_ANewerVersionIsOffered_TheSameIsReported_NoServerIsReported()
        {
            // The checker's worker reports its end through the window's context, as under Application.Run.
            System.Threading.SynchronizationContext.SetSynchronizationContext(new WindowsFormsSynchronizationContext());
            // The checker is made once per program: this start makes its own, as a new program would,
            // on the local version file.
            var instance = typeof(UpdateChecker).GetField("_updateCheckerInstance", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic);
            instance.SetValue(null, null);
            using (var server = new FileServer())
            using (var w = new MainWindow(TwoDetectors, s => UpdateChecker.CreateUpdateChecker(server.Url + "Version.txt")))
            {
                var checker = (UpdateChecker)w.Field("_detSoftUpdateChecker");
                Func<bool> idle = () => typeof(UpdateChecker).GetField("_worker", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(checker) == null;
                SimDetectors.Pump(idle, "the check at the start");
                try
                {
                    Version v = typeof(FormTree).Assembly.GetName().Version;
                    var said = new System.Collections.Generic.List<string>();
                    using (MainWindow.Answer("MessageBoxForm", f => { said.Add(BoxText(f)); f.DialogResult = DialogResult.No; }))
                    {
                        server.Content = System.Text.Encoding.ASCII.GetBytes("Other|1|9.9.9.9|x|" + server.Url + "|setup.exe\nDET-Soft|1|" + (v.Major + 1) + ".0.0.0|x|" + server.Url + "|setup.exe\n");
                        w.Click(null, "toolStripMenuItemHelpCheckForUpdates_Click");
                        SimDetectors.Pump(() => said.Count == 1 && idle(), "the offer of a newer version");
                        server.Content = System.Text.Encoding.ASCII.GetBytes("DET-Soft|1|" + v + "|x|" + server.Url + "|setup.exe\n");
                        w.Click(null, "toolStripMenuItemHelpCheckForUpdates_Click");
                        SimDetectors.Pump(() => said.Count == 2 && idle(), "the same version reported");
                        // An older major version with a higher build is not newer.
                        server.Content = System.Text.Encoding.ASCII.GetBytes("DET-Soft|1|" + (v.Major - 1) + "." + v.Minor + "." + (v.Build + 1) + "." + v.Revision + "|x|" + server.Url + "|setup.exe\n");
                        w.Click(null, "toolStripMenuItemHelpCheckForUpdates_Click");
                        SimDetectors.Pump(() => said.Count == 3 && idle(), "the older version reported as no new one");
                        server.Listener.Close();
                        w.Click(null, "toolStripMenuItemHelpCheckForUpdates_Click");
                        SimDetectors.Pump(() => said.Count == 4 && idle(), "no connection reported");
                    }
                    Assert.Equal(new[] { "NEW_VERSION", "NO_NEW_VERSION", "NO_NEW_VERSION", "NO_CONNECTIVITY" }, said);
                    Assert.DoesNotContain("/setup.exe", server.Asked);
                }
                finally
                {
                    instance.SetValue(null, null);
                }
            }
        }

        [Fact]
        public void HelpContents_OpensTheHelpFileInTheViewer_AMissingViewerIsReported()
        {
            string dir = Path.Combine(Path.GetTempPath(), "h14help" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            string viewer = Path.Combine(dir, "viewer"), asked = Path.Combine(dir, "asked");
            File.WriteAllText(viewer, "#!/bin/sh\necho \"$@\" > " + asked + "\n");
            System.Diagnostics.Process.Start("chmod", "+x " + viewer).WaitForExit();
            try
            {
                using (var w = new MainWindow(TwoDetectors))
                {
                    Environment.SetEnvironmentVariable("MONO_HELP_VIEWER", viewer);
                    w.Click(null, "toolStripMenuItemHelpContents_Click");
                    SimDetectors.Pump(() => File.Exists(asked) && new FileInfo(asked).Length > 0, "the viewer started");
                    Assert.Equal("Help/DetSoftHP_en-US.chm::/about_detsoft.htm", File.ReadAllText(asked).Trim());

                    Environment.SetEnvironmentVariable("MONO_HELP_VIEWER", Path.Combine(dir, "none"));
                    w.Click(null, "toolStripMenuItemHelpContents_Click");
                    Assert.Contains("help viewer could not load", Assert.Single(_boxes));
                }
            }
            finally
            {
                Environment.SetEnvironmentVariable("MONO_HELP_VIEWER", null);
                Directory.Delete(dir, true);
            }
        }

        [Fact]
        public void CheckVideo_PlaysTheConfiguredStreamOnce_ClosingStopsIt()
        {
            string config = Path.Combine(Path.GetDirectoryName(System.Reflection.Assembly.GetEntryAssembly().Location), "video_config.xml");
            using (var server = new FileServer())
            {
                var clip = new MemoryStream();
                byte[] head = System.Text.Encoding.ASCII.GetBytes("YUV4MPEG2 W64 H48 F25:1 Ip A1:1 C420jpeg\n");
                clip.Write(head, 0, head.Length);
                for (int f = 0; f < 50; f++)
                {
                    clip.Write(System.Text.Encoding.ASCII.GetBytes("FRAME\n"), 0, 6);
                    clip.Write(Enumerable.Range(0, 64 * 48 * 3 / 2).Select(k => (byte)(k < 64 * 48 ? f * 4 + k : 128)).ToArray(), 0, 64 * 48 * 3 / 2);
                }
                server.Content = clip.ToArray();
                using (var fs = File.Create(config))
                    new System.Xml.Serialization.XmlSerializer(typeof(VLCInt.Filter)).Serialize(fs, new VLCInt.Filter { VideoSource = server.Url + "clip.y4m" });
                try
                {
                    using (var w = new MainWindow(TwoDetectors))
                    {
                        w.Click(null, "toolStripMenuItemViewCheckVideo_Click");
                        w.Click(null, "toolStripMenuItemViewCheckVideo_Click");
                        var vs = Application.OpenForms.OfType<VideoStream.VideoStream>().Single();
                        var vlc = (VLCInt.VLCHelper)vs.Tag;
                        Assert.True(vlc.MediaOpen);
                        SimDetectors.Pump(() => server.Asked.Contains("/clip.y4m"), "the clip asked for");
                        vs.Close();
                        Assert.Null(((ToolStripMenuItem)w.Field("toolStripMenuItemViewCheckVideo")).Tag);
                        vs.Dispose();
                        vlc.Close();
                        Assert.Empty(_boxes);
                    }
                }
                finally
                {
                    File.Delete(config);
                }
            }
        }

        [Fact]
        public void Keys_OpenScanLoggerGraphPropertiesDeleteCancelClose_ServiceKeysDoNothingAtTheUserLevel()
        {
            using (var w = new MainWindow(TwoDetectors))
            {
                w.Tree.SelectedNode = w.PortNode;
                SimDetectors.PressKey(w.Tree, Keys.O);
                SimDetectors.Pump(() => w.Port.IsOpen, "open port");
                w.Port.ScanFrom = 1;
                w.Port.ScanTo = 6;
                SimDetectors.PressKey(w.Tree, Keys.S);
                w.WaitIdle();
                Assert.Equal(new[] { "3", "5" }, Found(w));

                int forms = Application.OpenForms.Count;
                SimDetectors.PressKey(w.Tree, Keys.L);
                Assert.Single(Application.OpenForms.OfType<LogView.Logger>());
                // A graph opens for a detector taken off line.
                w.Click(w.DetectorNodes[0], "toolStripMenuItemDetectorOnline_Click");
                w.Tree.SelectedNode = w.PortNode;
                w.Tree.SelectedNode = w.DetectorNodes[0];
                SimDetectors.PressKey(w.Tree, Keys.G);
                // It opens once the detector's descriptors are read.
                SimDetectors.Pump(() => Application.OpenForms.OfType<GraphViewForm>().Any(), "graph", 30000);
                SimDetectors.PressKey(w.Tree, Keys.Return | Keys.Shift);
                Assert.Single(Application.OpenForms.OfType<propertiesDetector>());
                Assert.Equal(forms + 3, Application.OpenForms.Count);
                foreach (Form f in Application.OpenForms.Cast<Form>().Where(f => f != w.Form && f.Visible).ToArray())
                    f.Close();
                w.WaitIdle();

                forms = Application.OpenForms.Count;
                foreach (Keys k in new[] { Keys.F7, Keys.F8, Keys.F9, Keys.F10, Keys.F11, Keys.F12 })
                    SimDetectors.PressKey(w.Tree, k);
                Assert.Equal(forms, Application.OpenForms.Count);
                Assert.Null(w.Field("_currentTask"));

                SimDetectors.PressKey(w.Tree, Keys.Delete);
                Assert.Equal(new[] { "5" }, Found(w));

                w.Tree.SelectedNode = w.PortNode;
                using (MainWindow.Answer("PortScanRangeDialog", f => { var d = (PortScanRangeDialog)f; d.RangeStart = 6; d.RangeEnd = 250; d.DialogResult = DialogResult.OK; }))
                    w.Click(w.PortNode, "toolStripMenuItemPortRange_Click");
                SimDetectors.Pump(() => ((ToolStripItem)w.Field("toolStripCancelButton")).Tag != null, "scan started");
                SimDetectors.PressKey(w.Tree, Keys.Escape);
                w.WaitIdle(3000);

                SimDetectors.PressKey(w.Tree, Keys.C);
                Assert.False(w.Port.IsOpen);
                Assert.Empty(_boxes);
            }
        }
    }
}
