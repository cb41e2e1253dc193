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
    }
}
