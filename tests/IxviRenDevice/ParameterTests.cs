using System.Collections.Generic;
using System.IO;
using System.Linq;
using IxviRen;
using Xunit;

namespace IxviRenDevice
{
    [Collection("IxviRenDevice")]
    public class ParameterTests
    {
        [Fact]
        public void DescriptorsAreReadFromTheDetectorCachedOnDiskAndLoadedBackOnTheNextOpen()
        {
            // Detector 6's last two pages report the same page ID, so fewer pages are kept than it has.
            using (var site = new SimSite(SimSite.Input(SimSite.Detector(5, 911), SimSite.Detector(6, 912).Replace("\"id\": 3,", "\"id\": 2,"))))
            {
                site.FindWithDescriptors(6);
                Assert.NotEqual(IniFile.Status.IsFull, site.Port.IniFileManager.IniFileStatus(912, 0));
                Assert.False(File.Exists(SimSite.DescriptorFile(0, 912)));

                Detector det = site.FindWithDescriptors(5);

                DetParam height = det.IniFile.GetParamByID(600);
                Assert.Equal("mounting height", height.ToString());
                Assert.Equal(typeof(ushort), height.dataType);
                Assert.Equal(100u, height.minValue);
                Assert.Equal(1500u, height.maxValue);
                Assert.Equal("m", height.paramUnits);
                Assert.Equal(100, height.floatFactor);
                Assert.Equal(1, height.pageNr);
                DetParam bit = det.IniFile.GetParamByID(90);
                Assert.True(bit.isBit);
                Assert.Equal(28, bit.bitSourceID);
                Assert.Equal(new ushort[] { 90 }, det.IniFile.GetParamByID(28).bitDestinationList);
                Assert.True(File.Exists(SimSite.DescriptorFile(0, 911)));

                site.Port.Close();
                SimSite.WaitClosed(site.Port);
                SelbeFenLib.GetSelbeFenLib().OpenPort(site.Port);
                SimSite.Wait(() => site.Port.IsOpen, "remote site's confirmation of the open");
                IniFile loaded = site.Port.IniFileManager.IniFileFor(911, 0);
                Assert.Equal(IniFile.Status.IsFull, loaded.IniFileStatus);
                Assert.Equal("lane offset", loaded.GetParamByID(601).ToString());
            }
        }

        [Fact]
        public void APageReadShowsTheDetectorsValues()
        {
            using (var site = new SimSite(SimSite.Input(SimSite.Detector(5, 912))))
            {
                Detector det = site.FindWithDescriptors(5);
                DetParamValuePage page = null;
                det.ParamValuePageUpdate += (s, p) => page = p;

                det.GetParameterValuePage(1);
                SimSite.Wait(() => page != null, "page 1");

                Assert.Equal((ushort)600, det.DetParamValues[600].RawValue);
                Assert.Equal((short)-20, det.DetParamValues[601].RawValue);
                Assert.Equal((byte)5, det.DetParamValues[28].RawValue);
                Assert.Equal(1, det.DetParamValues[90].RawValue);

                // The bit-only page reads bit 2 of parameter 28 (5), not 5 & 2.
                page = null;
                det.GetParameterValuePage(2);
                SimSite.Wait(() => page != null, "page 2");
                Assert.Equal(1, det.DetParamValues[90].RawValue);
            }
        }

        [Fact]
        public void AWrittenValueIsEchoedAndKeptByTheDetector()
        {
            using (var site = new SimSite(SimSite.Input(SimSite.Detector(5, 913))))
            {
                Detector det = site.FindWithDescriptors(5);
                var succeeded = new List<ushort>();
                det.WriteParamSucceeded += (s, id) => succeeded.Add(id);

                Assert.True(det.SetRawParamAsync(600, 1234));
                SimSite.Wait(() => succeeded.Count > 0, "write confirmation");

                Assert.Equal(new ushort[] { 600 }, succeeded);
                Assert.Equal((ushort)1234, det.DetParamValues[600].RawValue);
                Assert.Equal(1234, site.SimDetector(0).pages[1].@params[0].value);
            }
        }

        [Fact]
        public void AWriteTheDetectorDoesNotEchoFailsAndAnOutOfRangeValueIsNotSent()
        {
            using (var site = new SimSite(SimSite.Input(SimSite.Detector(5, 914))))
            {
                Detector det = site.FindWithDescriptors(5);
                var failed = new List<ushort>();
                var outOfRange = new List<ushort>();
                det.WriteParamFailed += (s, id, raw) => failed.Add(id);
                det.ParamValueOutOfRange += (s, e) => outOfRange.Add(e.ParamDescriptor.paramID);

                // parameter 217 is read-only on the detector, so it answers with the value it keeps
                Assert.True(det.SetRawParamAsync(217, 9));
                SimSite.Wait(() => failed.Count > 0, "write failure");
                Assert.False(det.SetRawParamAsync(600, 1501));

                Assert.Equal(new ushort[] { 217 }, failed);
                Assert.Equal(new ushort[] { 600 }, outOfRange);
                Assert.Equal(7, site.SimDetector(0).pages[0].@params[1].value);
                Assert.Equal(600, site.SimDetector(0).pages[1].@params[0].value);
            }
        }
    }
}
