using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Windows.Forms;
using LorbeTec;
using MideTec;
using TelmeTro;
using TelmeTro.Properties;
using Xunit;

namespace MideTecTests
{
    /// <summary>
    /// Export of a base station's cloud history to CSV files, against the local cloud stand-in
    /// (stubs/CloudServer) seeded from its cloud.json.
    /// </summary>
    public class CloudExportTests : UITest
    {
        private readonly CloudServer.Server _server;
        private readonly CloudSingleton _cloud;
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "export-" + Guid.NewGuid().ToString("N"));

        public CloudExportTests()
        {
            LogSystem.CreateLogSystem();
            _server = CloudStandIn.Start();
            _cloud = CloudSingleton.GetCloudInterface();
            Directory.CreateDirectory(_folder);
        }

        public override void Dispose()
        {
            _cloud.SignOut();
            _server.Stop();
            Directory.Delete(_folder, true);
            base.Dispose();
        }

        /// <summary>Exports the device's dataports for 13 December 2026 and returns the files written.</summary>
        private string[] Export(string deviceName)
        {
            Portal portal = _cloud.SignIn("user@example.com", "secret").Single();
            portal.getDevices();
            CloudDevice device = portal.DeviceList.Single(d => d.name == deviceName);
            using (var dlg = new frmExportCloudHistory(device))
            {
                dlg.Show();
                DialogTests.Find<TextBox>(dlg, "tbFullPath").Text = _folder;
                DialogTests.Find<TextBox>(dlg, "tbBeginDate").Text = new DateTime(2026, 12, 13).ToString();
                DialogTests.Find<TextBox>(dlg, "tbEndDate").Text = new DateTime(2026, 12, 14).ToString();
                DialogTests.Find<Button>(dlg, "btnExport").PerformClick();
            }
            return Directory.GetFiles(_folder).Select(Path.GetFileName).OrderBy(f => f).ToArray();
        }

        [Fact]
        public void TrafficHistoryIsExportedOneFilePerLaneAndDay()
        {
            string[] files = Export("Main road");
            var lane = (CloudSYSAZA)_cloud.Portals.Single().DeviceList.Single(d => d.name == "Main road").ElriVan.Single();
            Assert.Equal(new[] { "BS2_T_LOG_Main road_261213_" + lane.Alias + "_000.csv" }, files);
            string text = File.ReadAllText(Path.Combine(_folder, files[0]));
            foreach (VehicleRecord v in lane.GetHistoricValues(new DateTime(2026, 12, 13), new DateTime(2026, 12, 14)))
                Assert.Contains(v.ToLogFileLine(), text);
        }

        [Fact]
        public void PODHistoryIsExportedOneFilePerPODAndDay()
        {
            string[] files = Export("Car park north");
            Assert.Equal(new[] { "BS2_P_LOG_Car park north_261213_0x00000000000001a1_000.csv", "BS2_P_LOG_Car park north_261213_0x00000000000001a2_000.csv" }, files);
            string[] lines = File.ReadAllLines(Path.Combine(_folder, files[0]));
            string stored = new DateTime(2026, 12, 13, 12, 0, 0, DateTimeKind.Utc).ToLocalTime().ToString("yyyy-MM-dd HH:mm:ss");
            Assert.StartsWith("0x00000000000001a1|" + stored + "|", lines.Last());
            Assert.Contains("fwVer", lines.Last());
        }
    }
}
