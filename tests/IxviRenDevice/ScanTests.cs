using System.Collections.Generic;
using System.Linq;
using IxviRen;
using Xunit;

namespace IxviRenDevice
{
    [Collection("IxviRenDevice")]
    public class ScanTests
    {
        private static List<string> Scan(SimSite site, int first, int last, out Scanner scanner)
        {
            var events = new List<string>();
            scanner = new Scanner(site.Port, first, last) { ScanMode = Scanner.ScanModeEnum.RENVINEX };
            site.Scanners.Add(scanner);
            bool done = false;
            scanner.DetectorFound += (s, d) => { lock (events) events.Add("found " + d.IDOfDetector); };
            scanner.NoDeviceFound += (s, d) => { lock (events) events.Add("none " + d.IDOfDetector); };
            scanner.AddressConflict += (s, d) => { lock (events) events.Add("conflict " + d.IDOfDetector); };
            scanner.ScanComplet += s => done = true;
            scanner.BeginScan();
            SimSite.Wait(() => done, "end of scan", 20000);
            return events;
        }

        [Fact]
        public void ScanFindsTheDetectorsOfTheRangeWithTheirBootHeader()
        {
            using (var site = new SimSite(SimSite.Input(SimSite.Detector(2, 901),
                @"{ ""address"": 4, ""typeName"": ""SYSAZA3-2-F-L"", ""fwVersion"": 151, ""pdid"": 902, ""family"": 1, ""type"": 9 }")))
            {
                Scanner scanner;
                List<string> events = Scan(site, 1, 4, out scanner);

                Assert.Equal(new[] { "none 1", "found 2", "none 3", "found 4" }, events);
                Detector d = scanner.DetectorList.Single(x => x.IDOfDetector == 2);
                Assert.Equal("SYSAZA3-3-F-B-45", d.FWDetectorTypeStr);
                Assert.Equal(150, d.FWVersion);
                Assert.Equal(901, d.FWPDID);
                Assert.Equal(3, d.FWNumOfPages);
                Assert.Equal("North", d.FWSiteName);
                Assert.Equal("258-00-03-21-20-519", d.BHDeviceSNString);
                Assert.Equal(1, scanner.DetectorList.Single(x => x.IDOfDetector == 4).BHFamily);
            }
        }

        [Fact]
        public void TwoDetectorsOnOneAddressAreReportedAsAnAddressConflict()
        {
            using (var site = new SimSite(SimSite.Input(SimSite.Detector(3, 903),
                @"{ ""address"": 3, ""typeName"": ""SYSAZA3-2-F-L"", ""pdid"": 904, ""year"": 22 }")))
            {
                Scanner scanner;
                List<string> events = Scan(site, 3, 3, out scanner);

                Assert.Equal(new[] { "conflict 3" }, events);
                Assert.True(scanner.DetectorList.Single().isUnknown);
            }
        }
    }
}
