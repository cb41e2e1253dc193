using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using PD_X_DetSoft;
using TelmeTro;
using Xunit;
using static PDXDetSoftTests.BaseStationRun;

namespace PDXDetSoftTests
{
    [Collection("PDXDetSoft")]
    public class ContainerTests
    {
        [Fact]
        public void StartedContainerListsTheStationsDetectorsAndDropsOneTheStationRemoves()
        {
            Test("station address=3\n" +
                "detector mac=4F-E4-11 status=0x01\n" +
                "detector mac=00-00-2A status=0x11\n" +
                "at 2500 mac=00-00-2A remove\n", run =>
            {
                Assert.Same(Field(run.Bs, "tnListForm"), run.Placed);
                Assert.True(WaitFor(() => run.Found.Count == 2));
                Assert.Contains("0x4FE411", run.Found);
                Assert.Equal(2, run.Lines().Count);
                Assert.True(WaitFor(() => run.Removed.Contains("0x00002A") && run.Tns.Count == 1));
                Assert.Equal("0x4FE411", run.Tns.Single().mac);
            });
        }

        [Fact]
        public void OccupancyChangeReachesTheLineThePodStatusAndTheDaysLog()
        {
            Test("detector mac=4F-E4-12 status=0x01\n" +
                "at 2000 mac=4F-E4-12 status=0x11\n", run =>
            {
                PODStatusByte update = null;
                run.Container.NewPODFound += (s, pod) => pod.StatusUpdate += (o, b) => update = b;
                Assert.True(WaitFor(() => run.Tn("0x4FE412") != null && run.Lines().Count == 1));
                tn pod = run.Tn("0x4FE412");
                Assert.True(pod.PODStatus.IsAvailable);
                Assert.True(WaitFor(() => run.Lines()[0][3] == "occ (0x11)"));
                Assert.True(pod.PODStatus.IsOccupied);
                Assert.True(WaitFor(() => update != null && update.IsOccupied));
                run.Container.Stop(); // closes the detector's log file
                string log = Directory.GetFiles(TodaysLogs, "PD-X_*_4F-E4-12_*.csv").OrderBy(f => f).Last();
                Assert.Contains("Status Information; occupied", File.ReadAllText(log));
            });
        }

        [Fact]
        public void DetectorListIsSavedAndLoadedBackAfterRemovingAll()
        {
            Test("detector mac=10-00-01\ndetector mac=10-00-02\n", run =>
            {
                Assert.True(WaitFor(() => run.Tns.Count == 2));
                string file = Path.Combine(run.Dir, "list.xml");
                Assert.True((bool)run.FormEvent("onSaveTnListToDisk").DynamicInvoke(file));
                run.BsEvent("removeAllTn");
                Assert.True(WaitFor(() => run.Removed.Count == 2 && run.Tns.Count == 0 && run.Sim.Station.Detectors.All(d => d.Removed)));
                run.BsEvent("loadTnList", file);
                Assert.True(WaitFor(() => run.Tns.Count == 2));
                Assert.Contains("0x100002", run.Tns.Select(t => t.mac));
            });
        }

        [Fact]
        public void CamerasPictureIsSavedInTheDaysPicFolder()
        {
            using (var camera = new MideTecMain.ApplicationTests.FileServer())
            using (var jpeg = new MemoryStream())
            {
                using (var bitmap = new System.Drawing.Bitmap(640, 480))
                    bitmap.Save(jpeg, System.Drawing.Imaging.ImageFormat.Jpeg);
                camera.Content = jpeg.ToArray();
                camera.Listener.AuthenticationSchemes = System.Net.AuthenticationSchemes.Basic;
                Test("detector mac=10-00-04\n", run =>
                {
                    pdContainer._settings._cam.camIp = camera.Url.Substring(7).TrimEnd('/');
                    pdContainer._settings._cam.camLogin = "viewer";
                    pdContainer._settings._cam.camPassword = "station7";
                    Invoke(Field(run.Bs, "tnListForm"), "menuPicture_Click", null, EventArgs.Empty);
                    string pics = Path.Combine(TodaysLogs, "PIC");
                    Assert.True(WaitFor(() => Directory.Exists(pics) && Directory.GetFiles(pics, "PIC-*-MANUAL.jpg").Any(f => new FileInfo(f).Length > 0)));
                    Assert.Contains("/snapshot.jpg", camera.Asked);
                    Assert.Contains("viewer:station7", camera.Asked); // the sign-in of the camera settings
                });
            }
        }

        [Fact]
        public void DetectorsLogFileHistoryOpensFromACopyInTheDaysFolder()
        {
            Test("detector mac=4F-E4-13\n", run =>
            {
                Assert.True(WaitFor(() => run.Lines().Count == 1));
                // Mono here starts no viewer for a document: its "can't open" box is answered.
                using (MideTecMain.MainWindow.Answer("MessageBoxForm", f => f.DialogResult = DialogResult.OK))
                    run.FormEvent("onShowHistory").DynamicInvoke(0);
                Assert.Single(Directory.GetFiles(TodaysLogs, "PD-X_*_4F-E4-13_*.temp.csv"));
            });
        }

        [Fact]
        public void RfQueueDumpIsReadShownAndSaved()
        {
            Test("detector mac=10-00-03\n", run =>
            {
                Assert.True(WaitFor(() => run.Tns.Count == 1));
                run.BsEvent("dumpRfQueue");
                Form dump = null;
                Assert.True(WaitFor(() => (dump = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Text == "RF queue")) != null));
                var rows = (ListView)dump.Controls.OfType<ListView>().Single();
                dump.Invoke(new MethodInvoker(() =>
                {
                    Assert.Equal(32, rows.Items.Count);
                    dump.Controls.OfType<Panel>().Single().Controls.OfType<Button>().Single().PerformClick();
                    dump.Close();
                }));
                string saved = File.ReadAllText(Directory.GetFiles(TodaysLogs, "DUMP_*.csv").OrderBy(f => File.GetLastWriteTime(f)).Last());
                Assert.Contains("msgQue;31;0x68;", saved);
            });
        }
    }
}
