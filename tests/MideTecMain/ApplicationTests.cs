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
            // A first start: OpenPorts holds its default value.
            using (var w = new MainWindow(TwoDetectors, s => s.OpenPorts = new[] { "OpenPorts" }))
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
            using (var w = new MainWindow(TwoDetectors, s => s.Reload()))
            {
                Assert.Equal(link, w.Link);
                SimDetectors.Pump(() => w.Port.IsOpen, "port reopened at the start");
                Assert.Equal(new Point(97, 88), w.Form.Location);
                Assert.Equal(new Size(420, 510), w.Form.Size);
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
    }
}
