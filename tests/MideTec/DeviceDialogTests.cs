using System.Linq;
using System.Windows.Forms;
using DetectorSim;
using IxviRen;
using IxviRenDevice;
using MideTec;
using Xunit;

namespace MideTecTests
{
    /// <summary>Dialogs that read and write a simulated detector (stubs/DetectorSim).</summary>
    [Collection("IxviRenDevice")]
    public class DeviceDialogTests : UITest
    {
        private static string Detector(string pages, string extra = "")
        {
            return @"{ ""password"": ""pw"", ""ports"": [ { ""name"": ""COM1"", ""detectors"": [ { ""address"": 5, ""typeName"": ""SYSAZA3-3-F-B-45"", ""fwVersion"": 150, ""pdid"": 77, ""type"": 3, ""siteName"": ""North"" " + extra + @", ""pages"": [ " + pages + " ] } ] } ] }";
        }

        private static long Value(SimSite site, int id)
        {
            return site.SimDetector(0).pages.SelectMany(p => p.@params).Single(p => p.id == id).value;
        }

        private const string WWDPage = @"{ ""number"": 0, ""id"": 1, ""name"": ""WWD"", ""params"": [
            { ""id"": 19, ""name"": ""address"", ""type"": ""uchar"", ""min"": 1, ""max"": 250, ""value"": 5 },
            { ""id"": 87, ""name"": ""wwd test"", ""type"": ""uchar"", ""min"": 0, ""max"": 1, ""value"": 0 },
            { ""id"": 88, ""name"": ""wwd min speed"", ""type"": ""uchar"", ""min"": 0, ""max"": 250, ""value"": 20 },
            { ""id"": 89, ""name"": ""wwd min avg speed"", ""type"": ""uchar"", ""min"": 0, ""max"": 250, ""value"": 40 },
            { ""id"": 419, ""name"": ""wwd quiet time"", ""type"": ""ushort"", ""min"": 0, ""max"": 3600, ""value"": 30 } ] }";

        [Fact]
        public void WWDSettingsAreWrittenToTheDetector()
        {
            using (var site = new SimSite(Detector(WWDPage)))
            {
                Detector det = site.FindWithDescriptors(5);
                using (var dlg = new frmConfigureWWD { detector = det })
                {
                    dlg.Show();
                    var quiet = DialogTests.Find<TextBox>(dlg, "tbMinQuietTime");
                    var avg = DialogTests.Find<TextBox>(dlg, "tbMinSpeed");
                    var wwd = DialogTests.Find<TextBox>(dlg, "tbMinWWDSpeed");
                    var ok = DialogTests.Find<Button>(dlg, "btnOK");
                    SimDetectors.Pump(() => quiet.Text == "30" && avg.Text == "40" && wwd.Text == "20", "detector values in the dialog");
                    string clean = ok.Text;

                    quiet.Text = "45";
                    avg.Text = "50";
                    wwd.Text = "25";
                    Assert.NotEqual(clean, ok.Text);
                    ok.PerformClick();
                    SimDetectors.Pump(() => Value(site, 419) == 45 && Value(site, 89) == 50 && Value(site, 88) == 25, "values written");
                    // Once the detector confirmed all three, the dialog is clean again and closes.
                    SimDetectors.Pump(() => ok.Text == clean, "confirmation");
                }
            }
        }
    
        private static string SiteNamePage()
        {
            string chars = string.Join(", ", Enumerable.Range(228, 10).Select(id =>
                @"{ ""id"": " + id + @", ""name"": ""site name " + (id - 227) + @""", ""type"": ""uchar"", ""unit"": 16, ""min"": 0, ""max"": 255, ""value"": 32 }"));
            return @"{ ""number"": 0, ""id"": 1, ""name"": ""Site"", ""params"": [
                { ""id"": 19, ""name"": ""address"", ""type"": ""uchar"", ""min"": 1, ""max"": 250, ""value"": 5 },
                { ""id"": 227, ""name"": ""site name length"", ""type"": ""uchar"", ""min"": 0, ""max"": 10, ""value"": 0 }, " + chars + " ] }";
        }

        [Fact]
        public void PropertiesShowTheDetectorAndCommitANewSiteName()
        {
            using (var site = new SimSite(Detector(SiteNamePage())))
            {
                Detector det = site.FindWithDescriptors(5);
                using (var dlg = new propertiesDetector(site.Port, det))
                {
                    dlg.Show();
                    Assert.Equal("SYSAZA3-3-F-B-45", DialogTests.Find<TextBox>(dlg, "textBoxDetPropDetTyp").Text);
                    Assert.Equal(det.BHDeviceSNString, DialogTests.Find<TextBox>(dlg, "textBoxDetPropSN").Text);
                    Assert.Equal((1.5f).ToString("F2"), DialogTests.Find<TextBox>(dlg, "textBoxDetPropFWV").Text);

                    var name = DialogTests.Find<TextBox>(dlg, "textBoxDetPropSiteName");
                    name.Text = "South";
                    // The question is answered after the window's refresh (every 500 ms) has run.
                    var answer = new Timer { Interval = 1500 };
                    answer.Tick += (s, e) => { answer.Dispose(); SimDetectors.AnswerNextMessageBox(DialogResult.Yes); };
                    answer.Start();
                    SimDetectors.PressKey(name, Keys.Enter);
                    SimDetectors.Pump(() => Value(site, 227) == 5, "site name written");
                    Assert.Equal("South", new string(Enumerable.Range(228, 5).Select(id => (char)Value(site, id)).ToArray()));
                }
            }
        }
    
        private static string Text(string s, int length)
        {
            return string.Concat(s.PadRight(length, '\0').Reverse().Select(c => ((int)c).ToString("X2")));
        }

        private const string ModemPage = @"{ ""number"": 0, ""id"": 1, ""name"": ""Modem"", ""params"": [
            { ""id"": 19, ""name"": ""address"", ""type"": ""uchar"", ""min"": 1, ""max"": 250, ""value"": 5 },
            { ""id"": 100, ""name"": ""apn"", ""type"": ""uchar[]"", ""length"": 16, ""bytes"": ""APN"" },
            { ""id"": 101, ""name"": ""user"", ""type"": ""uchar[]"", ""length"": 16, ""bytes"": ""USER"" },
            { ""id"": 102, ""name"": ""password"", ""type"": ""uchar[]"", ""length"": 16, ""bytes"": ""PASS"" },
            { ""id"": 103, ""name"": ""at option"", ""type"": ""uchar[]"", ""length"": 16, ""bytes"": ""OPT"" },
            { ""id"": 104, ""name"": ""sim pin"", ""type"": ""ushort"", ""min"": 0, ""max"": 9999, ""value"": 0 },
            { ""id"": 105, ""name"": ""sim pin used"", ""type"": ""uchar"", ""min"": 0, ""max"": 1, ""value"": 0 } ] }";

        [Fact]
        public void ModemSettingsAreWrittenAndAcknowledgedBeforeTheDialogCloses()
        {
            string page = ModemPage.Replace("\"APN\"", '"' + Text("internet", 16) + '"').Replace("\"USER\"", '"' + Text("", 16) + '"')
                .Replace("\"PASS\"", '"' + Text("", 16) + '"').Replace("\"OPT\"", '"' + Text("", 16) + '"');
            using (var site = new SimSite(Detector(page)))
            {
                Detector det = site.FindWithDescriptors(5);
                var dlg = new frmConfigureBS2Modem(det);
                dlg.Show();
                var apn = DialogTests.Find<TextBox>(dlg, "tbAPN");
                SimDetectors.Pump(() => apn.Text.TrimEnd('\0') == "internet", "modem settings in the dialog");
                apn.Text = "m2m.net";
                DialogTests.Find<TextBox>(dlg, "tbUser").Text = "bs2";
                DialogTests.Find<CheckBox>(dlg, "cbUsePin").Checked = true;
                DialogTests.Find<TextBox>(dlg, "tbSIMPIN").Text = "1234";
                DialogTests.Find<Button>(dlg, "btnOK").PerformClick();
                dlg.Close();
                SimDetectors.Pump(() => dlg.IsDisposed, "the dialog closing once the detector answered");
                Assert.Equal(1234, Value(site, 104));
                Assert.Equal(1, Value(site, 105));
                SimParam user = site.SimDetector(0).pages[0].@params.Single(p => p.id == 101);
                Assert.Equal(Text("bs2", 16), user.bytes);
            }
        }
    
        private static string CameraPage()
        {
            return @"{ ""number"": 0, ""id"": 1, ""name"": ""Camera"", ""params"": [
                { ""id"": 19, ""name"": ""address"", ""type"": ""uchar"", ""min"": 1, ""max"": 250, ""value"": 5 }, " +
                string.Join(", ", Enumerable.Range(423, 10).Select(id =>
                    @"{ ""id"": " + id + @", ""name"": ""camera " + id + @""", ""type"": ""uchar"", ""min"": 0, ""max"": 255, ""value"": 0 }")) + " ] }";
        }

        [Fact]
        public void CameraSettingsAreWrittenToTheDetector()
        {
            using (var site = new SimSite(Detector(CameraPage(), @", ""family"": 3")))
            {
                Detector det = site.FindWithDescriptors(5);
                using (var dlg = new CameraDialog(det, SelbeFenLib.GetSelbeFenLib().GetUserLevelManager()))
                {
                    dlg.Show();
                    DialogTests.Find<TextBox>(dlg, "txtPath").Text = System.IO.Path.GetTempPath();
                    DialogTests.Find<RadioButton>(dlg, "rb640x480").Checked = true;
                    DialogTests.Find<RadioButton>(dlg, "rb128bytes").Checked = true;
                    DialogTests.Find<CheckBox>(dlg, "chkUseTrafficAlarmTrigger").Checked = true;
                    DialogTests.Find<CheckBox>(dlg, "chkUseQueueAsTrigger").Checked = true;
                    DialogTests.Find<Button>(dlg, "btnOK").PerformClick();
                    SimDetectors.Pump(() => Value(site, 423) == 2 && Value(site, 425) == 1 && Value(site, 429) == 1, "camera settings written");
                    Assert.Equal(0, Value(site, 428));
                }
            }
        }

        private static string UltrasonicDetector(int address)
        {
            string[] plain = { "28", "32", "90", "111", "123", "198", "248", "260" };
            string page = @"{ ""number"": 0, ""id"": 1, ""name"": ""Ultrasonic"", ""params"": [
                { ""id"": 19, ""name"": ""address"", ""type"": ""uchar"", ""min"": 1, ""max"": 250, ""value"": ADDR },
                { ""id"": 204, ""name"": ""us state"", ""type"": ""uchar"", ""min"": 0, ""max"": 255, ""value"": 3 },
                { ""id"": 167, ""name"": ""us background"", ""type"": ""ushort"", ""min"": 0, ""max"": 60000, ""value"": 4500 },
                { ""id"": 169, ""name"": ""bkg distance"", ""type"": ""ushort"", ""unit"": 5, ""decimals"": 2, ""min"": 0, ""max"": 60000, ""value"": 0 },
                { ""id"": 190, ""name"": ""blanking"", ""type"": ""ushort"", ""min"": 0, ""max"": 60000, ""value"": 50 },
                { ""id"": 172, ""name"": ""us period target"", ""type"": ""ushort"", ""min"": 0, ""max"": 65535, ""value"": 31250 },
                { ""id"": 173, ""name"": ""us period"", ""type"": ""ushort"", ""min"": 0, ""max"": 65535, ""value"": 31250 },
                { ""id"": 174, ""name"": ""us period actual"", ""type"": ""ushort"", ""min"": 0, ""max"": 65535, ""value"": 31250 }, " +
                string.Join(", ", plain.Select(id => @"{ ""id"": " + id + @", ""name"": ""p" + id + @""", ""type"": ""uchar"", ""min"": 0, ""max"": 255, ""value"": " + "0 }")) + " ] }";
            return (@"{ ""address"": ADDR, ""typeName"": ""SYSAZA3-3-F-B-45"", ""fwVersion"": 150, ""pdid"": 77, ""type"": 3, ""pages"": [ " + page + " ] }").Replace("ADDR", address.ToString());
        }

        [Fact]
        public void AutoConfigWritesTheDetectorsAndItsLog()
        {
            using (var site = new SimSite(SimSite.Input(UltrasonicDetector(5), UltrasonicDetector(6))))
            {
                site.FindWithDescriptors(5);
                site.Find(6);
                AutoConfigResult result = null;
                using (var dlg = new AutoConfig(site.Port.detectorList.First(), site.Port))
                {
                    dlg.AutoConfigCompleted += (s, r) => result = r;
                    dlg.Show();
                    string log = DialogTests.Find<TextBox>(dlg, "textBoxCommissionLogPath").Text;
                    var start = DialogTests.Find<Button>(dlg, "buttonAutoConfigStart");
                    string startText = start.Text;
                    start.PerformClick();
                    // The dialog's own timing: two 25 s synchronisation checks and 2 s steps.
                    SimDetectors.Pump(() => start.Enabled && start.Text != startText, "end of auto-configuration", 150000);
                    start.PerformClick();
                    Assert.True(result.Success, result.Reason);
                    Assert.Equal(new[] { 5, 6 }, result.ParticipatingDetectors.Select(d => (int)d.IDOfDetector).ToArray());
                    Assert.Equal(0, Value(site, 198));
                    Assert.Equal(1, site.Sim.Input.ports[0].detectors[1].pages[0].@params.Single(p => p.id == 198).value);
                    Assert.Contains("(ID:6)", System.IO.File.ReadAllText(log));
                    System.IO.File.Delete(log);
                }
            }
        }
    }
}
