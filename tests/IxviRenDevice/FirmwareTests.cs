using System.Collections.Generic;
using System.IO;
using DetectorSim;
using IxviRen;
using Xunit;

namespace IxviRenDevice
{
    [Collection("IxviRenDevice")]
    public class FirmwareTests
    {
        private static FirmwareUploadEvent Upload(Detector det, string detType, int ms = 20000)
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
                SimSite.Wait(() => result != null, "end of upload", ms);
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
        public void AnEraseTheDetectorDoesNotConfirmFailsTheUpload()
        {
            using (var site = new SimSite(SimSite.Input(SimSite.Detector(8, 933))))
            {
                Detector det = site.Find(8);
                // The detector falls silent after the boot-handler run instruction and the kill:
                // each of the three erase requests goes unanswered.
                var bus = site.Sim.Buses[0];
                int requests = 0;
                bus.Changed += () => { if (++requests == 2) lock (bus) bus.Detectors.Clear(); };

                FirmwareUploadEvent result = Upload(det, "3", 30000);

                Assert.Equal(FirmwareUploadEvent.FirmwareUploadResult.FAILED, result.Result);
                Assert.Equal(903, result.ID);
                Assert.Empty(site.SimDetector(0).firmware);
            }
        }

        [Fact]
        public void AnUploadAfterOneThatTimedOutGetsItsOwnReplies()
        {
            using (var site = new SimSite(SimSite.Input(SimSite.Detector(8, 934))))
            {
                Detector det = site.Find(8);
                // Silent after the erase, back once both segments have gone unanswered: the first
                // one ends the upload, the relay's time-out notice for the second comes 5 s later,
                // while the next upload waits for its own replies.
                var bus = site.Sim.Buses[0];
                SimulatedDetector sim = bus.Detectors[0];
                int requests = 0;
                bus.Changed += () =>
                {
                    if (++requests == 3) lock (bus) bus.Detectors.Clear();
                    else if (requests == 5) lock (bus) bus.Detectors.Add(sim);
                };

                Assert.Equal(FirmwareUploadEvent.FirmwareUploadResult.TIMEOUT, Upload(det, "3").Result);
                FirmwareUploadEvent result = Upload(det, "3");

                Assert.Equal(FirmwareUploadEvent.FirmwareUploadResult.SUCCESS, result.Result);
                Assert.Equal(new Dictionary<string, string> { { "8000", "0102030405060708090A" }, { "FFE0", "AABB" } },
                    sim.Data.firmware);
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
