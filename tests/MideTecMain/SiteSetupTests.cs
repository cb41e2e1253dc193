using System;
using System.Linq;
using System.Windows.Forms;
using IxviRen;
using IxviRenDevice;
using MideTec;
using MideTecTests;
using Xunit;

namespace MideTecMain
{
    /// <summary>View > Site setup from the main window: the grid over the detectors of the open ports.</summary>
    public class SiteSetupTests : UITest
    {
        /// <summary>Clicks the grid's current cell, as the left mouse button does.</summary>
        private static void ClickCell(DataGridView grid, DataGridViewCell cell)
        {
            grid.CurrentCell = cell;
            typeof(Control).GetMethod("OnMouseClick", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)
                .Invoke(grid, new object[] { new MouseEventArgs(MouseButtons.Left, 1, 5, 5, 0) });
        }

        private static void Edit(DataGridView grid, DataGridViewCell cell, string text)
        {
            grid.CurrentCell = cell;
            grid.BeginEdit(true);
            grid.EditingControl.Text = text;
            grid.EndEdit();
        }

        [Fact]
        public void SiteSetup_LoadsTheDescriptorsOfTheScannedDetectors_ALaneWidthFrom3To6IsKept()
        {
            // The grid shows the background distance (169) and blanking (190) of each detector.
            string siteParams = "{ \"id\": 169, \"name\": \"background distance\", \"type\": \"ushort\", \"permissions\": 42, \"min\": 0, \"max\": 1500, \"value\": 20 }, "
                + "{ \"id\": 190, \"name\": \"blanking\", \"type\": \"uchar\", \"permissions\": 42, \"min\": 0, \"max\": 8, \"value\": 2 }, { \"id\": 28,";
            string input = SimSite.Input(SimSite.Detector(3, 177), SimSite.Detector(5, 177)).Replace("{ \"id\": 28,", siteParams);
            System.IO.File.Delete(SimSite.DescriptorFile(0, 177));
            using (var w = new MainWindow(input))
            {
                w.Click(w.PortNode, "toolStripMenuItemPortOpen_Click");
                SimDetectors.Pump(() => w.Port.IsOpen, "open port");
                using (MainWindow.Answer("PortScanRangeDialog", f => { var d = (PortScanRangeDialog)f; d.RangeStart = 1; d.RangeEnd = 6; d.DialogResult = DialogResult.OK; }))
                    w.Click(w.PortNode, "toolStripMenuItemPortRange_Click");
                w.WaitIdle();
                // Site setup is the engineer's: at the User level the View menu hides it. Its handler is run here.
                w.Tree.SelectedNode = w.PortNode;
                SimDetectors.Pump(() => !((ToolStripMenuItem)w.Field("toolStripMenuItemViewSiteSetup")).Available, "Site setup hidden at the User level");

                w.Click(null, "menuTreeViewSiteSetup_Click");
                Form site = Application.OpenForms.OfType<SiteSetup>().Single();
                var grid = site.Controls.OfType<DataGridView>().Single();
                var dets = grid.Columns.Cast<DataGridViewColumn>().Select(c => (Detector)c.Tag).ToArray();
                Assert.Equal(new[] { 3, 5 }, dets.Select(d => (int)d.IDOfDetector));
                Func<string, DataGridViewRow> row = tag => grid.Rows.Cast<DataGridViewRow>().SingleOrDefault(r => (string)r.Tag == tag);
                Assert.Equal("load", row("Bootloader_ParamDescriptorInfo").Cells[0].Value);
                Assert.Null(row("Parameter_169"));

                // "load" reads the descriptors the two detectors share; the column then shows their values.
                ClickCell(grid, row("Bootloader_ParamDescriptorInfo").Cells[0]);
                SimDetectors.Pump(() => "available".Equals(grid[0, row("Bootloader_ParamDescriptorInfo").Index].Value), "descriptors loaded", 20000);
                SimDetectors.Pump(() => row("Parameter_169") != null && "20".Equals(grid[0, row("Parameter_169").Index].Value), "the background distance");
                Assert.Equal(IniFile.Status.IsFull, dets[1].IniFile.IniFileStatus);
                // The other detector shares the descriptors: its column gets them and its values too.
                SimDetectors.Pump(() => "available".Equals(grid[1, row("Bootloader_ParamDescriptorInfo").Index].Value) && "20".Equals(grid[1, row("Parameter_169").Index].Value), "the second column's values");

                DataGridViewRow lane = row("Firmware_LaneWidth");
                Assert.Equal("3.5", lane.Cells[0].Value);
                // 4.5 is kept; 2·tan(22°)·20 > 4.5, so the detector is reported as mounted too high.
                string box = null;
                using (MainWindow.Answer("MessageBoxForm", f => { box = (string)f.GetType().GetField("msgbox_text", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(f); f.DialogResult = DialogResult.OK; }))
                {
                    Edit(grid, lane.Cells[0], "4.5");
                    Assert.Equal(4.5, dets[0].LaneWidth);
                    Assert.StartsWith("The detector is mounted too high", box);
                    Edit(grid, lane.Cells[0], "9");
                    Edit(grid, lane.Cells[1], "5");
                    Assert.Equal(5, dets[1].LaneWidth);
                }
                Assert.Equal(4.5, dets[0].LaneWidth);
                Assert.Equal("4.5", lane.Cells[0].Value);
                site.Close();
            }
        }
    }
}
