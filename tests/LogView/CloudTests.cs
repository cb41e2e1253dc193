using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using IxviRen;
using TelmeTro;
using TelmeTro.Properties;
using Xunit;

namespace LogView.Tests
{
    /// <summary>
    /// The logger's cloud jobs against the local cloud stand-in (stubs/CloudServer), which the
    /// cloud settings point at; in its seed "Main road" is an activated traffic device and "Car park
    /// north" a parking base station with two PODs.
    /// </summary>
    [Collection("IxviRenDevice")]
    public class CloudTests : IDisposable
    {
        static readonly string MainRoadKey = new string('2', 40);
        readonly CloudServer.Server _server;

        public CloudTests()
        {
            WindowsFormsSynchronizationContext.AutoInstall = false;
            _server = CloudStandIn.Start();
        }

        public void Dispose()
        {
            CloudSingleton.GetCloudInterface().SignOut();
            _server.Stop();
        }

        /// <summary>A vehicle as the logger queues it for the cloud (Logger.AddToCloudProcessor).</summary>
        static TrafficDataItem Vehicle(int detector, string time, int speed, int lengthDm, int vClass, uint counter)
        {
            return new TrafficDataItem(detector, CompleteVehicleRecord.Create(DateTime.Today, time,
                (speed / 10F).ToString(), (lengthDm / 10F).ToString(), vClass.ToString(), "---", "0.12", "1.5", "0x00", counter.ToString(), "0"));
        }

        static string LatestInput()
        {
            return new HttpDataAPI(TelmeTroSettings.Default.DataApiUrl, 1).read(MainRoadKey, "_input");
        }

        [Fact]
        public void EachVehicleGoesToTheDevicesInputAfterTheDescriptorOfItsDetector()
        {
            var history = new Dictionary<int, TrafficDataItem>
            {
                { 0, Vehicle(5, "08:15:30", 88, 45, 1, 501) },
                { 1, Vehicle(5, "08:15:31", 52, 120, 3, 502) }
            };
            var forwarder = new CloudForwarderDescriptor("0,V,L,CL,LTC");
            string message = forwarder.ComposeMessage(new Mutex(), history, DateTime.Now);
            Assert.Equal("{cmd:setTrafficData,5:[[8,15,30,88,45,1,501],[8,15,31,52,120,3,502]]}", message);

            forwarder.SendDescriptorToCloud(MainRoadKey);
            Assert.Equal("_input={cmd:setTrafficDataDesc, 5:[0,[H,M,S,V,L,CL,LTC]]}", LatestInput());
            forwarder.TrafficDataToCloud(MainRoadKey, message);
            Assert.Equal("_input=" + message, LatestInput());

            // sent vehicles are not sent again, nor is the descriptor
            Assert.Equal("{}", forwarder.ComposeMessage(new Mutex(), history, DateTime.Now));
            forwarder.SendDescriptorToCloud(MainRoadKey);
            Assert.Equal("_input=" + message, LatestInput());

            // the status goes on as the hex it was logged with
            var flagged = new TrafficDataItem(5, CompleteVehicleRecord.Create(DateTime.Today, "08:15:32", "5", "4.5", "1", "---", "0.12", "1.5", "0x1A", "503", "0"));
            Assert.Contains(",0x1A]", new CloudForwarderDescriptor("0,STAT").ComposeMessage(new Mutex(), new Dictionary<int, TrafficDataItem> { { 0, flagged } }, DateTime.Now));

            // the date goes out once a day, also when the last one went out late last year
            typeof(CloudForwarderDescriptor).GetField("_dateTimeOfLastCloudUpdate", BindingFlags.NonPublic | BindingFlags.Instance)
                .SetValue(forwarder, new DateTime(DateTime.Now.Year - 1, 12, 31, 23, 0, 0));
            forwarder.SendDateUpdateMessage(MainRoadKey);
            Assert.StartsWith("_input={cmd:setDate,y:", LatestInput());
        }

        [Fact]
        public void AnIntervalSendsAveragesAndCountsPerDetectorAndClass()
        {
            var history = new Dictionary<int, TrafficDataItem>
            {
                { 0, Vehicle(5, "08:15:30", 80, 40, 1, 501) },
                { 1, Vehicle(5, "08:15:31", 60, 60, 1, 502) },
                { 2, Vehicle(5, "08:15:32", 50, 120, 3, 503) },
                { 3, Vehicle(7, "08:15:33", 90, 45, 1, 9) }
            };
            var forwarder = new CloudForwarderDescriptor("15,V,C,CL");
            Assert.Equal(TimeSpan.FromMinutes(15), forwarder.Interval);
            string message = forwarder.ComposeMessage(new Mutex(), history, new DateTime(2024, 3, 5, 8, 30, 0));

            Assert.Equal("{cmd:setTrafficData,5:[[15,8,30,0,63,70,50,3,2,1]],7:[[15,8,30,0,90,90,1,1]]}", message);
            Assert.Equal("{cmd:setTrafficDataDesc, 5:[15,[H,M,S,V,V1,V3,C,CL1,CL3]]}", forwarder.descriptorsByDetID[5]);
            forwarder.SendDescriptorToCloud(MainRoadKey);
            Assert.Equal("_input={cmd:setTrafficDataDesc, 7:[15,[H,M,S,V,V1,C,CL1]]}", LatestInput());

            // the lifetime counter is the one of the detector's last vehicle
            Assert.Equal("{cmd:setTrafficData,5:[[15,8,30,0,       503]],7:[[15,8,30,0,         9]]}",
                new CloudForwarderDescriptor("15,LTC").ComposeMessage(new Mutex(), history, new DateTime(2024, 3, 5, 8, 30, 0)));
            Assert.Equal(TimeSpan.FromHours(2), new CloudForwarderDescriptor("2h,V").Interval);
        }

        [Fact]
        public void TheParkingBaseStationLoggerShowsAndLogsThePODsStatus()
        {
            using (var folder = new LoggerFolder())
            {
                Portal portal = CloudSingleton.GetCloudInterface().SignIn("user@example.com", "secret").Single();
                portal.getDevices();
                CloudDevice north = portal.DeviceList.Single(d => d.name == "Car park north");
                north.getDataports();
                var lg = new Logger(north, LoggerMode.PD3Map);
                try
                {
                    lg.Show();
                    north.GetAndUpdateStatus();
                }
                finally
                {
                    lg.Close();
                }

                string log = folder.Text("POD*");
                Assert.Contains("BaseStation: Car park north", log);
                Assert.Matches(@"Bay 1 +, 0x00000000000001a1, Cloud +, available", log);
                Assert.Matches(@"Bay 2 +, 0x00000000000001a2, Cloud +, occupied", log);
            }
        }
    }
}
