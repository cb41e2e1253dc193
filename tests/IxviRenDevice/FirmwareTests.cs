using System.Collections.Generic;
using System.IO;
using IxviRen;
using Xunit;

namespace IxviRenDevice
{
    [Collection("IxviRenDevice")]
    public class FirmwareTests
    {
        private static FirmwareUploadEvent Upload(Detector det, string detType)
        {
            string file = Path.Combine(Path.GetTempPath(), "fw" + det.FWPDID + ".txt");
            File.WriteAllLines(file, new[] {
                "<DetTyp><" + detType + ">", "<Family><0;1>", "<HwId><258>", "<Customer><0>", "<Loader><2>", "<Noise><0>",
                "@8000", "01 02 03 04 05 06 07 08", "09 0A", "@FFE0", "AA BB", "q" });
            FirmwareUploadEvent result = null;
            det.FirmwareUploadDone += (s, r) => result = r;
            try
            {
                det.UploadFirmware(file);
                SimSite.Wait(() => result != null, "end of upload", 20000);
            }
            finally
            {
                File.Delete(file);
            }
            return result;
        }

        [Fact]
        public void AFirmwareFileForTheDetectorIsUploadedThroughTheBootHandler()
        {
            using (var site = new SimSite(SimSite.Input(SimSite.Detector(8, 931))))
            {
                FirmwareUploadEvent result = Upload(site.Find(8), "3");

                Assert.Equal(FirmwareUploadEvent.FirmwareUploadResult.SUCCESS, result.Result);
                Assert.Equal(new Dictionary<string, string> { { "8000", "0102030405060708090A" }, { "FFE0", "AABB" } },
                    site.SimDetector(0).firmware);
            }
        }

        [Fact]
        public void AFirmwareFileForAnotherDetectorTypeIsRefusedBeforeTheDetectorIsTouched()
        {
            using (var site = new SimSite(SimSite.Input(SimSite.Detector(8, 932))))
            {
                FirmwareUploadEvent result = Upload(site.Find(8), "4");

                Assert.Equal(FirmwareUploadEvent.FirmwareUploadResult.FAILED, result.Result);
                Assert.Empty(site.SimDetector(0).firmware);
                Assert.False(site.Sim.Buses[0].Detectors[0].BootMode);
            }
        }
    }
}
