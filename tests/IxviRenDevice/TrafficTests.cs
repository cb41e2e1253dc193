using System.Collections.Generic;
using System.Linq;
using IxviRen;
using Xunit;

namespace IxviRenDevice
{
    [Collection("IxviRenDevice")]
    public class TrafficTests
    {
        private const string Traffic = @", 'status': 16, 'counter': 100, 'traffic': [
            { 'speed': 88, 'class': 1, 'occupancy': 120, 'gap': 1500, 'length': 45 },
            { 'speed': 52, 'class': 2, 'occupancy': 410, 'gap': 800, 'length': 120 } ]";

        /// <summary>Polls the detector until condition holds for what it reported.</summary>
        private static List<TLSDataDecoded> Poll(SimSite site, Detector det, bool ticks, System.Func<List<TLSDataDecoded>, bool> condition)
        {
            var data = new List<TLSDataDecoded>();
            det.NewTLSData += (s, t) => { lock (data) data.Add(t); };
            site.Port.ExtendedSettings = new COMPortExtendedSettings { TLSPollingInterval = 60 };
            var poller = new TLSPoller(site.Port) { RequestTickValue = ticks };
            poller.AddDetector(det);
            poller.Run();
            try
            {
                SimSite.Wait(() => { lock (data) return condition(data); }, "polled data");
            }
            finally
            {
                poller.Stop();
                poller.Close();
            }
            lock (data) return data.ToList();
        }

        [Fact]
        public void PollingReportsTheDetectorsVehiclesStatusAndTicks()
        {
            using (var site = new SimSite(SimSite.Input(SimSite.Detector(6, 921, Traffic))))
            {
                Detector det = site.Find(6);
                bool wrongWay = false;
                det.WrongWayDriverStatusChanged += (s, on) => wrongWay = on;
                List<TLSDataDecoded> data = Poll(site, det, true,
                    d => d.Count(t => t.content == TLSDataDecoded.typeOfMessage.tickValue) >= 2);

                List<TLSDataDecoded> traffic = data.Where(t => t.content == TLSDataDecoded.typeOfMessage.trafficData).ToList();
                Assert.Equal(new[] { 88, 52 }, traffic.Select(t => (int)t.vehicles.Single().v_speed));
                Assert.Equal(new[] { 45, 120 }, traffic.Select(t => (int)t.vehicles.Single().v_length));
                Assert.Equal(new uint[] { 101, 102 }, traffic.Select(t => t.VehicleCounter));
                Assert.Equal(102u, det.LifetimeVehicleCounter);
                Assert.True(wrongWay);
                Assert.True(data.Where(t => t.content == TLSDataDecoded.typeOfMessage.tickValue).All(t => t.TickValue >= 0));
            }
        }

        [Fact]
        public void ADetectorOfCustomerOneIsPolledWithItsOwnLongFrameQuery()
        {
            string vehicle = @", 'customer': 1, 'traffic': [ { 'speed': 300, 'class': 2, 'occupancy': 1234, 'gap': 70000, 'length': 44 } ]";
            using (var site = new SimSite(SimSite.Input(SimSite.Detector(6, 922, vehicle))))
            {
                Detector det = site.Find(6);
                List<TLSDataDecoded> data = Poll(site, det, false,
                    d => d.Any(t => t.content == TLSDataDecoded.typeOfMessage.trafficData));

                Vehicle v = data.Single(t => t.content == TLSDataDecoded.typeOfMessage.trafficData).vehicles.Single();
                Assert.Equal(300, (int)v.v_speed);
                Assert.Equal(123, (int)v.v_occupancy);
                Assert.Equal(7000, (int)v.v_tgap);
                Assert.Equal(44, (int)v.v_length);
            }
        }
    }
}
