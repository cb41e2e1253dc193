using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Windows.Forms;
using DetectorSim;
using IxviRenDevice;
using MideTec;
using MideTecTests;
using TelmeTro;
using TelmeTro.Properties;
using Xunit;

namespace MideTecMain
{
    /// <summary>
    /// The main window's cloud jobs, from the program's start, against the cloud stand-in
    /// (stubs/CloudServer) seeded from its cloud.json and started on a free port for each test.
    /// </summary>
    public class CloudJobsTests : UITest
    {
        private const string User = "user@example.com";
        private readonly CloudServer.Server _server;
        private readonly MainWindow _w;

        public CloudJobsTests()
        {
            _server = CloudStandIn.Start();
            _w = new MainWindow(SimSite.Input(SimSite.Detector(3, 177)));
        }

        public override void Dispose()
        {
            foreach (Form f in Application.OpenForms.Cast<Form>().Where(f => f != _w.Form).ToArray())
                f.Close();
            _w.Dispose();
            CloudSingleton.GetCloudInterface().SignOut();
            _server.Stop();
            base.Dispose();
        }

        internal static int FreePort()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        /// <summary>Fills frmUsernamePassword's two boxes and presses OK.</summary>
        private static Action<Form> Enter(string first, string second)
        {
            return f =>
            {
                Field<TextBox>(f, "tbUsername").Text = first;
                Field<TextBox>(f, "tbPassword").Text = second;
                f.DialogResult = DialogResult.OK;
            };
        }

        private static T Field<T>(object o, string name)
        {
            return (T)o.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).GetValue(o);
        }

        private TreeNode SignIn(string password = "secret")
        {
            using (MainWindow.Answer("frmUsernamePassword", Enter(User, password)))
                _w.Click(null, "toolStripMenuItemViewAddRemoteSiteCloud_Click");
            return _w.Tree.Nodes.Cast<TreeNode>().SingleOrDefault(n => n.Name == User);
        }

        /// <summary>Signs in, lists the portal's devices and the named device's dataports; returns the device's node.</summary>
        private TreeNode Device(string name)
        {
            TreeNode portal = SignIn().Nodes[0];
            _w.Click(portal, "toolstripMenuItemPortalGetDevices_Click");
            _w.WaitIdle();
            SimDetectors.Pump(() => portal.Nodes.Cast<TreeNode>().Any(n => n.Text == name), "device " + name);
            TreeNode device = portal.Nodes.Cast<TreeNode>().Single(n => n.Text == name);
            _w.Click(device, "toolStripMenuItemPortalDeviceGetDataports_Click");
            _w.WaitIdle();
            return device;
        }

        private static string[] Texts(TreeNode node)
        {
            return node.Nodes.Cast<TreeNode>().Select(n => n.Text).ToArray();
        }

        [Fact]
        public void SignIn_AWrongPasswordIsRefused_TheTreeFillsWithPortalDevicesAndPODs_OneNodePerUser()
        {
            string refused = null;
            using (MainWindow.Answer("MessageBoxForm", f => { refused = f.Text; f.DialogResult = DialogResult.OK; }))
                Assert.Null(SignIn("wrong"));
            Assert.NotNull(refused);

            TreeNode device = Device("Car park north");
            Assert.Equal(new[] { "Demo portal" }, Texts(device.Parent.Parent));
            Assert.Equal(new[] { "Car park north", "Car park south", "Main road" }, Texts(device.Parent).OrderBy(t => t).ToArray());
            Assert.Equal(new[] { "0x00000000000001a1", "0x00000000000001a2" }, Texts(device));
            // Each cloud node's right-click menu.
            foreach (var menu in new[] { Tuple.Create(device.Parent.Parent, "contextMenuCloud"), Tuple.Create(device.Parent, "contextMenuPortal"), Tuple.Create(device, "contextMenuBaseStation"), Tuple.Create(device.Nodes[0], "contextMenuPOD1") })
            {
                _w.Tree.SelectedNode = menu.Item1;
                Assert.Same(_w.Field(menu.Item2), _w.Tree.ContextMenuStrip);
            }

            TreeNode road = device.Parent.Nodes.Cast<TreeNode>().Single(n => n.Text == "Main road");
            _w.Click(road, "toolStripMenuItemPortalDeviceGetDataports_Click");
            _w.WaitIdle();
            Assert.Equal(new[] { "Lane 3" }, Texts(road));

            // The base station drops Bay 2 from its list: getting the dataports again removes its node.
            Post("e000000000000000000000000000000000000013", "{\"0x00000000000001a1\": \"Bay 1\"}");
            _w.Click(device, "toolStripMenuItemPortalDeviceGetDataports_Click");
            _w.WaitIdle();
            Assert.Equal(new[] { "0x00000000000001a1" }, Texts(device));

            // Bay 2 is listed again, and the cloud goes out of reach once the list is read: its
            // location lookup fails and says so.
            var failed = new System.Collections.Concurrent.ConcurrentQueue<string>();
            LorbeTec.LogSystem.AddSource("MainForm.ProcessTask_CLOUD_GET_GPS_LOCATION_OF_POD", failed.Enqueue);
            Post("e000000000000000000000000000000000000013", "{\"0x00000000000001a1\": \"Bay 1\", \"0x00000000000001a2\": \"Bay 2\"}");
            string api = TelmeTroSettings.Default.PortalsApiUrl;
            CloudDevice.ResourceAddedDelegate outOfReach = (s, d) => TelmeTroSettings.Default.PortalsApiUrl = "http://127.0.0.1:1/api/portals/v1/";
            ((CloudDevice)device.Tag).ResourceAdded += outOfReach;
            _w.Click(device, "toolStripMenuItemPortalDeviceGetDataports_Click");
            _w.WaitIdle();
            ((CloudDevice)device.Tag).ResourceAdded -= outOfReach;
            TelmeTroSettings.Default.PortalsApiUrl = api;
            Assert.Equal(2, Texts(device).Length);
            SimDetectors.Pump(() => failed.Count == 1, "failed location lookup logged");

            SignIn();
            Assert.Single(_w.Tree.Nodes.Cast<TreeNode>(), n => n.Name == User);
        }

        private T Opened<T>() where T : Form
        {
            T f = null;
            SimDetectors.Pump(() => (f = Application.OpenForms.OfType<T>().LastOrDefault()) != null, typeof(T).Name);
            return f;
        }

        private string ShownText(TreeNode node, string handler)
        {
            foreach (frmRawTextOnly old in Application.OpenForms.OfType<frmRawTextOnly>().ToArray())
                old.Close();
            _w.Click(node, handler);
            return Opened<frmRawTextOnly>().tbRawJson.Text;
        }

        [Fact]
        public void RefreshAddPortalUserPropertiesDisconnectAndDeleteAccount()
        {
            TreeNode cloud = SignIn();
            _w.Click(cloud.Nodes[0], "toolstripMenuItemPortalDelete_Click");
            Assert.Empty(cloud.Nodes);
            _w.Click(cloud, "toolStripMenuItemCloudAddPortal_Click");
            Assert.Equal(new[] { "Demo portal" }, Texts(cloud));
            _w.Click(cloud, "toolStripMenuItemCloudRefreshPortalList_Click");
            Assert.Equal(new[] { "Demo portal" }, Texts(cloud));
            Assert.Contains("Demo portal  1000000001", ShownText(cloud, "toolStripMenuItemCloudUserProperties_Click"));

            _w.Click(cloud, "toolStripMenuItemCloudDisconnect_Click");
            Assert.DoesNotContain(_w.Tree.Nodes.Cast<TreeNode>(), n => n.Name == User);
            Assert.Empty(CloudSingleton.GetCloudInterface().Portals);
            Assert.Equal(User, new MideTec.Properties.MideTecSettings().CloudUsername);

            _w.Click(SignIn(), "toolStripMenuItemCloudDeleteAccount_Click");
            Assert.Equal("", new MideTec.Properties.MideTecSettings().CloudUsername);
        }

        [Fact]
        public void AddDevicesRenameAndDeleteThem_RenameAndDeleteThePortal()
        {
            TreeNode portal = Device("Car park north").Parent;
            using (MainWindow.Answer("frmUsernamePassword", Enter("0x0f0e0d0c", "")))
                _w.Click(portal, "toolstripMenuItemPortalAddDeviceBS2P_Click");
            _w.WaitIdle();
            using (MainWindow.Answer("frmUsernamePassword", Enter("2a2b2c2d", "")))
                _w.Click(portal, "toolstripMenuItemPortalAddDeviceBS2T_Click");
            _w.WaitIdle();
            TreeNode added = portal.Nodes.Cast<TreeNode>().Single(n => n.Text == "BS2-P 0x0f0e0d0c");
            Assert.Equal("BS2-T", ((CloudDevice)portal.Nodes.Cast<TreeNode>().Single(n => n.Text == "BS2-T 2a2b2c2d").Tag).model);

            using (MainWindow.Answer("frmUsernamePassword", Enter("Car park east", "")))
                _w.Click(added, "toolStripMenuItemPortalDeviceRename_Click");
            Assert.Equal("Car park east", added.Text);
            // Each deleted device's node goes once, its neighbours stay.
            using (MainWindow.Answer("MessageBoxForm", f => f.DialogResult = DialogResult.Yes))
                foreach (string name in new[] { "Car park east", "BS2-T 2a2b2c2d" })
                    _w.Click(portal.Nodes.Cast<TreeNode>().Single(n => n.Text == name), "toolStripMenuItemPortalDeviceDelete_Click");
            Assert.Equal(new[] { "Car park north", "Car park south", "Main road" }, Texts(portal).OrderBy(t => t).ToArray());
            Portal p = (Portal)portal.Tag;
            p.getDevices();
            Assert.Equal(3, p.DeviceList.Count);

            using (MainWindow.Answer("frmUsernamePassword", Enter("Demo portal 2", "")))
                _w.Click(portal, "toolstripMenuItemPortalRename_Click");
            Assert.Equal("Demo portal 2", portal.Text);
        }

        private static string LatestInput(CloudDevice device)
        {
            return device.ListOfDataports.Single(d => d.Alias == "_input").Value;
        }

        [Fact]
        public void PODJobs_AddRenameDeleteSortCopyRIDAndCIK()
        {
            TreeNode device = Device("Car park north");
            var cd = (CloudDevice)device.Tag;
            using (MainWindow.Answer("frmUsernamePassword", Enter("0x00000000000001A3", "Bay 3")))
                _w.Click(device, "toolStripMenuItemPortalDeviceAddDetector_Click");
            Assert.Contains("newPOD", LatestInput(cd));
            Assert.Contains("0x00000000000001a3", LatestInput(cd));

            TreeNode bay2 = device.Nodes[1];
            using (MainWindow.Answer("frmUsernamePassword", Enter("Bay two", "")))
                _w.Click(bay2, "toolStripMenuItemPortalDevicePOD1Rename_Click");
            _w.WaitIdle();
            Assert.Contains("renPOD", LatestInput(cd));
            Assert.Contains("Bay two", LatestInput(cd));

            _w.Click(bay2, "toolStripMenuItemCloudPODCopyRIDToClipboard_Click");
            Assert.Equal("e000000000000000000000000000000000000015", Clipboard.GetText());
            _w.Click(bay2, "toolStripMenuItemCloudObjectCopyCIKToClipboard_Click");
            Assert.Equal("1111111111111111111111111111111111111111", Clipboard.GetText());

            device.Nodes.Insert(0, (TreeNode)bay2.Clone());
            bay2.Remove();
            _w.Click(device, "toolStripMenuItemPortalDeviceSortPODs_Click");
            Assert.Equal(new[] { "0x00000000000001a1", "0x00000000000001a2" }, Texts(device));

            _w.Click(device.Nodes[1], "toolStripMenuItemPortalDevicePOD1Delete_Click");
            Assert.Contains("delPOD", LatestInput(cd));
            Assert.Equal(new[] { "0x00000000000001a1" }, Texts(device));
        }

        /// <summary>Stores a value in a dataport as the base station would.</summary>
        private static void Post(string rid, string value)
        {
            using (var c = new WebClient { Credentials = new NetworkCredential(User, "secret") })
                c.UploadString(TelmeTroSettings.Default.PortalsApiUrl + "data-sources/" + rid + "/json", value);
        }

        [Fact]
        public void PropertiesRawJsonJobListAndLongPollInfo()
        {
            TreeNode device = Device("Car park north");
            Assert.Contains("RID: d000000000000000000000000000000000000001", ShownText(device, "toolStripMenuItemPortalDeviceProperties_Click"));
            Assert.Contains("\"sn\": \"0a0b0c0d\"", ShownText(device, "toolStripMenuItemCloudObjectRawJson_Click"));
            Assert.Contains("Demo portal", ShownText(device.Parent, "toolStripMenuItemCloudObjectRawJson_Click"));
            Assert.Contains("\"PortalRID\": \"a000000000000000000000000000000000000001\"", ShownText(device.Parent.Parent, "toolStripMenuItemCloudObjectRawJson_Click"));
            Assert.Contains("e000000000000000000000000000000000000014", ShownText(device.Nodes[0], "toolStripMenuItemCloudObjectRawJson_Click"));
            string jobs = ShownText(device, "toolStripMenuItemCloudObjectViewJobList_Click");
            Assert.Contains("Current Job: 01, getInfo", jobs);
            Assert.Contains("Queue [01]  02:fwUpdate", jobs);

            frmRawTextOnly info = null;
            Application.OpenForms.OfType<frmRawTextOnly>().Single().Close();
            var cd = (CloudDevice)device.Tag;
            _w.Click(device, "toolStripMenuItemCloudObjectLongPollInfo_Click");
            info = Opened<frmRawTextOnly>();
            SimDetectors.Pump(() => cd.AutoInfoUpdateIsActive, "long polling of _info");
            System.Threading.Thread.Sleep(300);
            Post("e000000000000000000000000000000000000018", "{\"fwVer\":\"5\"}");
            SimDetectors.Pump(() => info.tbRawJson.Text.Contains("fwVer"), "long-poll message");
            _w.Click(device, "toolStripMenuItemCloudObjectLongPollInfo_Click");
            Post("e000000000000000000000000000000000000018", "{}");
            SimDetectors.Pump(() => !cd.AutoInfoUpdateIsActive, "long polling of _info ended");
        }

        [Fact]
        public void UpdateStatusAndAutoUpdateShowThePODsStatus()
        {
            TreeNode device = Device("Car park north");
            var cd = (CloudDevice)device.Tag;
            _w.Click(device, "toolStripMenuItemPortalDeviceUpdateStatus_Click");
            SimDetectors.Pump(() => device.Nodes[0].ImageIndex == 24 && device.Nodes[1].ImageIndex == 25, "status shown");

            _w.Click(device, "toolStripMenuItemPortalDeviceAutoupdate_Click");
            SimDetectors.Pump(() => cd.AutoStatusUpdateIsActive && _server.Waiting > 0, "long polling");
            Post("e000000000000000000000000000000000000011", "{\"Bay 1\": \"02\", \"Bay 2\": \"01\"}");
            SimDetectors.Pump(() => device.Nodes[0].ImageIndex == 25 && device.Nodes[1].ImageIndex == 24, "new status shown");
            _w.Click(device, "toolStripMenuItemPortalDeviceAutoupdate_Click");
            Post("e000000000000000000000000000000000000011", "{}");
            SimDetectors.Pump(() => !cd.AutoStatusUpdateIsActive, "long polling ended");
        }

        [Fact]
        public void ViewHistoryAndViewOnMap()
        {
            TreeNode device = Device("Car park north");
            _w.Click(device, "toolStripMenuItemCloudObjectViewHistory_Click");
            Assert.Contains("_status", Texts(Field<TreeView>(Opened<HistoryView.HVMain>(), "treeView1").Nodes[0]));

            _w.Click(device, "toolStripMenuItemPortalDeviceViewOnMap_Click");
            var map = (GMap.NET.WindowsForms.GMapControl)Opened<MapView.MapViewFrm>().Controls.Find("gMapControl", true).Single();
            Assert.Equal(2, map.Overlays.Sum(o => o.Markers.Count));
            map.Position = new GMap.NET.PointLatLng(0, 0);
            _w.Click(device.Nodes[0], "toolStripMenuItemCloudPODViewOnMap_Click");
            Assert.Equal(48.2082, map.Position.Lat, 6);
            Assert.Equal(16.3738, map.Position.Lng, 6);
        }

        [Fact]
        public void ExportHistoryWritesTheTrafficAndPODFiles()
        {
            string folder = Path.Combine(Path.GetTempPath(), "export-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            try
            {
                TreeNode parking = Device("Car park north");
                TreeNode road = parking.Parent.Nodes.Cast<TreeNode>().Single(n => n.Text == "Main road");
                _w.Click(road, "toolStripMenuItemPortalDeviceGetDataports_Click");
                _w.WaitIdle();
                foreach (TreeNode device in new[] { parking, road })
                {
                    _w.Click(device, "toolStripMenuItemCloudObjectExportHistory_Click");
                    using (frmExportCloudHistory dlg = Opened<frmExportCloudHistory>())
                    {
                        DialogTests.Find<TextBox>(dlg, "tbFullPath").Text = folder;
                        DialogTests.Find<TextBox>(dlg, "tbBeginDate").Text = new DateTime(2026, 12, 13).ToString();
                        DialogTests.Find<TextBox>(dlg, "tbEndDate").Text = new DateTime(2026, 12, 14).ToString();
                        DialogTests.Find<Button>(dlg, "btnExport").PerformClick();
                    }
                }
                Assert.Equal(new[] { "BS2_P_LOG_Car park north_261213_0x00000000000001a1_000.csv", "BS2_P_LOG_Car park north_261213_0x00000000000001a2_000.csv", "BS2_T_LOG_Main road_261213_3_000.csv" },
                    Directory.GetFiles(folder).Select(Path.GetFileName).OrderBy(f => f).ToArray());
            }
            finally
            {
                Directory.Delete(folder, true);
            }
        }

        [Fact]
        public void ForwardToEasyParkRegistersTheAreaAndSendsThePODsStatus()
        {
            var easyPark = new EasyParkServer.Server("parker", "s3cret");
            int port = FreePort();
            easyPark.Start(port);
            // The job reloads EasyPark's settings from the user's file.
            string serviceUrl = EasyPark.Properties.Settings.Default.ServiceUrl;
            EasyPark.Properties.Settings.Default.ServiceUrl = "http://127.0.0.1:" + port + "/sensor/";
            EasyPark.Properties.Settings.Default.Save();
            try
            {
                TreeNode device = Device("Car park north");
                using (MainWindow.Answer("Credentials", f => { ((EasyPark.Credentials)f).Username = "parker"; ((EasyPark.Credentials)f).Password = "s3cret"; f.DialogResult = DialogResult.OK; }))
                using (MainWindow.Answer("MessageBoxForm", f => f.DialogResult = DialogResult.Cancel))
                using (MainWindow.Answer("Registration", f => { ((EasyPark.Registration)f).Country = "AT"; ((EasyPark.Registration)f).City = "Wien"; f.DialogResult = DialogResult.OK; }))
                    _w.Click(device, "toolStripMenuItemPortalDeviceAutoUpdateToEasyPark_Click");
                Assert.Equal(48.2082, (double)easyPark.ParkingAreas["0x0A0B0C0D"]["latitude"], 6);
                SimDetectors.Pump(() => easyPark.Sensors.Count == 2, "PODs forwarded");
                Assert.Equal("FREE", (string)easyPark.Sensors["0x00000000000001A1"]["status"]);
                Assert.Equal("OCCUPIED", (string)easyPark.Sensors["0x00000000000001A2"]["status"]);
            }
            finally
            {
                EasyPark.Properties.Settings.Default.ServiceUrl = serviceUrl;
                EasyPark.Properties.Settings.Default.Save();
                // The status long polling ends with its next answer.
                CloudSingleton.GetCloudInterface().SignOut();
                Post("e000000000000000000000000000000000000011", "{}");
                easyPark.Stop();
            }
        }

        [Fact]
        public void StartLoggerOpensTheParkingLoggerOfTheCloudDevice()
        {
            using (var folder = new LogView.Tests.LoggerFolder())
            {
                TreeNode device = Device("Car park north");
                _w.Click(device, "toolStripMenuItemPortalDeviceStartLogger_Click");
                LogView.Logger lg = Opened<LogView.Logger>();
                Assert.Contains("Car park north", lg.Text);
                Assert.Contains("Demo portal", lg.Text);
                lg.Close();
            }
        }

        private static System.Collections.Generic.IEnumerable<Control> AllControls(Control c)
        {
            return c.Controls.Cast<Control>().SelectMany(x => new[] { x }.Concat(AllControls(x)));
        }

        private string FotaStatus(CDFWUpdate dlg)
        {
            return Convert.ToString(Field<DataGridView>(dlg, "dgvPODList").Rows[0].Cells["Status"].Value);
        }

        /// <summary>The base station's answer on the _log dataport, as the update dialog reads it.</summary>
        private void Log(CDFWUpdate dlg, string message, string shown)
        {
            Post("e000000000000000000000000000000000000016", "{\"time\":\"12:00:00\"," + message + "}");
            SimDetectors.Pump(() => FotaStatus(dlg).Contains(shown), shown);
        }

        [Fact]
        public void FirmwareGoesToACheckedPODThroughTheCloudFromAFileOnTheFTPServer()
        {
            string root = Path.Combine(Path.GetTempPath(), "ftp-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(root);
            Directory.CreateDirectory(Path.Combine(root, "fw"));
            File.WriteAllText(Path.Combine(root, "fw", "POD_0301_ENC.txt"), "firmware");
            // Picked from the temporary folder itself: Mono's file dialog remembers the folder for the next one.
            string local = Path.Combine(Path.GetTempPath(), "POD_" + Guid.NewGuid().ToString("N") + "_ENC.txt");
            File.WriteAllText(local, "new firmware");
            int port = FreePort();
            var ftp = System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo("/usr/bin/python3",
                string.Format("-m pyftpdlib -i 127.0.0.1 -p {0} -u fwuser -P secret -w -d \"{1}\"", port, root)) { UseShellExecute = false, RedirectStandardError = true, RedirectStandardOutput = true });
            try
            {
                TreeNode device = Device("Car park north");
                ((MideTec.Properties.MideTecSettings)_w.Field("_dsAppSettings")).FirmwareFTPServerURL = "ftp://127.0.0.1:" + port;
                SimDetectors.Pump(() => { try { new TcpClient("127.0.0.1", port).Close(); return true; } catch (SocketException) { return false; } }, "FTP server");
                string input = null, done = null;
                var cd = (CloudDevice)device.Tag;
                using (MainWindow.Answer("frmUsernamePassword", Enter("fwuser", "secret")))
                using (MainWindow.Answer("MessageBoxForm", f => { done = Field<string>(f, "msgbox_text"); f.DialogResult = DialogResult.OK; }))
                using (var t = new System.Windows.Forms.Timer { Interval = 50 })
                {
                    t.Tick += (s, e) =>
                    {
                        // Once the dialog has listed the server's files.
                        var dlg = Application.OpenForms.OfType<CDFWUpdate>().FirstOrDefault();
                        ListView files = dlg == null ? null : Field<ListView>(dlg, "listViewFTPServer");
                        if (files == null || files.Items.Count == 0 || !t.Enabled)
                            return;
                        t.Stop();
                        // A firmware file goes from this machine to the FTP server first.
                        using (var pick = new System.Windows.Forms.Timer { Interval = 50 })
                        {
                            pick.Tick += (s2, e2) =>
                            {
                                Form fd = Application.OpenForms.Cast<Form>().FirstOrDefault(x => x.Visible && x.Text.StartsWith("Select Firmware File"));
                                if (fd == null)
                                    return;
                                pick.Stop();
                                AllControls(fd).OfType<ComboBox>().First(c => c.DropDownStyle == ComboBoxStyle.DropDown).Text = local;
                                AllControls(fd).OfType<Button>().First(b => b.Text == "Open").PerformClick();
                            };
                            pick.Start();
                            Field<Button>(dlg, "btnUploadFTP").PerformClick();
                        }
                        Assert.Equal(new[] { "fw", Path.GetFileName(local) }, files.Items.Cast<ListViewItem>().Select(i => i.Text).ToArray());
                        Assert.Equal("new firmware", File.ReadAllText(Path.Combine(root, Path.GetFileName(local))));
                        // The firmware is picked in a folder of the server.
                        files.Items[0].Selected = true;
                        typeof(CDFWUpdate).GetMethod("ListViewFTPServer_DoubleClick", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).Invoke(dlg, new object[] { files, EventArgs.Empty });
                        Assert.Equal(new[] { "[..]", "POD_0301_ENC.txt" }, files.Items.Cast<ListViewItem>().Select(i => i.Text).ToArray());
                        files.Items[1].Selected = true;
                        Field<DataGridView>(dlg, "dgvPODList").Rows[0].Cells["CheckBox"].Value = true;
                        Field<Button>(dlg, "btnStart").PerformClick();
                        SimDetectors.Pump(() => FotaStatus(dlg).StartsWith("Upload Command"), "upload command");
                        input = LatestInput(cd);
                        Log(dlg, "\"ftpGet\":{\"result\":\"ok\"}", "ftpGet: ok");
                        Log(dlg, "\"podFota\":{\"target\":\"0x01a1\",\"state\":\"read FW stream\"}", "read FW stream");
                        Log(dlg, "\"podFota\":{\"target\":\"0x01a1\",\"state\":\"wait complete and valid\",\"totalNrOfFrames\":\"9\",\"nrOfMissingFrames\":\"0\"}", "0/9");
                        Log(dlg, "\"podFota\":{\"target\":\"0x01a1\",\"state\":\"successful\"}", "successful");
                        Post("e000000000000000000000000000000000000016", "{\"time\":\"12:00:05\"}");
                        SimDetectors.Pump(() => done != null, "all PODs done", 15000);
                        dlg.DialogResult = DialogResult.OK;
                    };
                    t.Start();
                    _w.Click(device, "toolStripMenuItemPortalDeviceUploadFirmware_Click");
                }
                Assert.Equal("{\"cmd\":\"addMsg\",\"msg\":\"fwUpdate,id:417,path:fw/POD_0301_ENC.txt\"}", input);
                Assert.Equal("No more PODs to update!", done);
            }
            finally
            {
                ftp.Kill();
                ftp.WaitForExit();
                Directory.Delete(root, true);
                File.Delete(local);
            }
        }
    }
}
