using System.Linq;
using System.Windows.Forms;
using IxviRen;
using IxviRen.Properties;
using IxviRenDevice;
using MideTec;
using Xunit;

namespace MideTecTests
{
    /// <summary>Dialogs whose own logic decides what is accepted or saved.</summary>
    [Collection("IxviRenDevice")]
    public class DialogTests : UITest
    {
        internal static T Find<T>(Control form, string name) where T : Control
        {
            return (T)form.Controls.Find(name, true).Single();
        }

        [Fact]
        public void CIKDialogAssignsOnlyAKeyOfFortyCharacters()
        {
            using (var dlg = new DlgGetCIKCloudKey(null))
            {
                dlg.Show();
                var tb = Find<TextBox>(dlg, "tbCIK");
                var assign = Find<Button>(dlg, "btnAssign");
                tb.Text = new string('a', 39);
                Assert.False(assign.Enabled);
                tb.Text = new string('a', 41);
                Assert.False(assign.Enabled);
                tb.Text = new string('b', 40);
                Assert.True(assign.Enabled);
                assign.PerformClick();
                Assert.Equal(new string('b', 40), dlg.CIK);
            }
        }

        private const string OneDetector = @"{ ""password"": ""pw"", ""ports"": [ { ""name"": ""COM1"", ""detectors"": [
            { ""address"": 2, ""typeName"": ""SYSAZA3-3-F-B-45"", ""fwVersion"": 150, ""pdid"": 77, ""type"": 3 } ] } ] }";

        [Fact]
        public void ScanRangeIsSavedForThePortOnly()
        {
            IxviRenSettings settings = SelbeFenLib.GetSelbeFenLib().GetSynchronizedSettings();
            COMPortSettings[] saved = settings.AllCOMPortSettings;
            using (var site = new SimSite(OneDetector))
            {
                var other = new COMPortSettings { COMPortName = "COM9", ScanFrom = 1, ScanTo = 20, CIK = "" };
                var mine = new COMPortSettings { COMPortName = site.Port.ToString(), ScanFrom = 1, ScanTo = 20, CIK = "" };
                settings.AllCOMPortSettings = new[] { other, mine };
                try
                {
                    using (var dlg = new PortScanRangeDialog(System.Drawing.Point.Empty))
                    {
                        dlg.Port = site.Port;
                        dlg.RangeStart = site.Port.ScanFrom;
                        dlg.RangeEnd = site.Port.ScanTo;
                        dlg.Show();
                        var first = Find<TextBox>(dlg, "tbFirstID");
                        var last = Find<TextBox>(dlg, "tbLastID");
                        last.Focus();
                        last.Text = "40";
                        first.Focus();
                        first.Text = "30";
                        Assert.Equal("11", Find<TextBox>(dlg, "tbIDRange").Text);
                        Find<Button>(dlg, "buttonOK").PerformClick();
                    }
                    Assert.Equal(30, site.Port.ScanFrom);
                    Assert.Equal(40, site.Port.ScanTo);
                    settings.Reload();
                    COMPortSettings[] after = settings.AllCOMPortSettings;
                    Assert.Equal(new[] { 1, 20, 30, 40 }, new[] { after[0].ScanFrom, after[0].ScanTo, after[1].ScanFrom, after[1].ScanTo });
                }
                finally
                {
                    settings.AllCOMPortSettings = saved;
                    settings.Save();
                }
            }
        }
    }
}
