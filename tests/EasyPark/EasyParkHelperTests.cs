using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Windows.Forms;
using EasyPark;
using LorbeTec;
using Newtonsoft.Json.Linq;
using TelmeTro;
using Xunit;

namespace EasyParkTests
{
    /// <summary>
    /// The EasyPark link against the stand-in service (stubs/EasyParkServer) on 127.0.0.1.
    /// </summary>
    public class EasyParkHelperTests : IDisposable
    {
        const string User = "parker", Password = "s3cret";
        readonly EasyParkServer.Server _server = new EasyParkServer.Server(User, Password);
        readonly string _serviceUrl = global::EasyPark.Properties.Settings.Default.ServiceUrl;

        public EasyParkHelperTests()
        {
            LogSystem.CreateLogSystem();
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            _server.Start(port);
            global::EasyPark.Properties.Settings.Default.ServiceUrl = "http://127.0.0.1:" + port + "/sensor/";
        }

        public void Dispose()
        {
            _server.Stop();
            global::EasyPark.Properties.Settings.Default.ServiceUrl = _serviceUrl;
        }

        [Fact]
        public void RegisteringAParkingAreaSendsTheDialogValuesWithTheSignInTyped()
        {
            CultureInfo culture = Thread.CurrentThread.CurrentCulture;
            Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE"); // decimal comma
            string zoneShown = null, latShown = null;
            var answered = new HashSet<Form>();
            var timer = new System.Windows.Forms.Timer { Interval = 50 };
            timer.Tick += (s, e) =>
            {
                foreach (Form dialog in Application.OpenForms.Cast<Form>().Where(f => f.Visible && answered.Add(f)).ToList())
                {
                    if (dialog is Registration reg)
                    {
                        zoneShown = reg.ZoneID;
                        latShown = reg.Lat;
                        reg.Country = "CH";
                        reg.City = "Zürich";
                    }
                    else if (dialog is Credentials cred)
                    {
                        cred.Username = User;
                        cred.Password = Password;
                    }
                    dialog.DialogResult = DialogResult.OK;
                }
            };
            string rc;
            try
            {
                timer.Start();
                rc = EasyParkHelper.RegisterParkingArea("ab12", new PointD(8.5417, 47.3769));
            }
            finally
            {
                timer.Dispose();
                Thread.CurrentThread.CurrentCulture = culture;
            }

            Assert.Equal("200", rc);
            Assert.Equal("0xAB12", zoneShown);
            Assert.Equal("47,3769", latShown);
            JObject area = _server.ParkingAreas["0xAB12"];
            Assert.Equal("CH", (string)area["country"]);
            Assert.Equal("Zürich", (string)area["city"]);
            Assert.Equal(47.3769, (double)area["latitude"]);
            Assert.Equal(8.5417, (double)area["longitude"]);
        }

        [Fact]
        public void ASensorIsAddedAndUpdatedUnderItsHexId()
        {
            EasyParkHelper.Authorize(User, Password);
            Assert.Equal("200", EasyParkHelper.AddUpdateSensor("0xab12", "00a1b2", "FREE", "47,1", "8,2"));
            Assert.Equal("200", EasyParkHelper.AddUpdateSensor("ab12", "0x00A1B2", "OCCUPIED", "47.1", "8.2"));

            JObject sensor = _server.Sensors.Values.Single();
            Assert.Equal("0x00A1B2", (string)sensor["id"]);
            Assert.Equal("0xAB12", (string)sensor["zoneId"]);
            Assert.Equal("OCCUPIED", (string)sensor["status"]);
            Assert.Equal(47.1, (double)sensor["latitude"]);
        }

        [Fact]
        public void APODStatusChangeIsForwardedAsFreeOccupiedOrDisabled()
        {
            EasyParkHelper.Authorize(User, Password);
            var station = new CloudDevice(null, JToken.Parse(
                @"{""model"":""BS2-P"",""sn"":""5a01"",""rid"":""r1"",""info"":{""basic"":{""status"":""notactivated""},""description"":{""name"":""Station""},""aliases"":{}}}"));
            var pod = new CloudPOD(station, "Bay 1", "00C0FFEE", "r2");
            pod.StatusUpdate += EasyParkHelper.ForwardStatus;

            var sent = new List<string>();
            foreach (int status in new[] { 0x01, 0x02, 0x03 })
            {
                pod.ProcessNewStatus(status);
                JObject sensor = _server.Sensors["0x00C0FFEE"];
                Assert.Equal("0x5A01", (string)sensor["zoneId"]);
                sent.Add((string)sensor["status"]);
            }
            Assert.Equal(new[] { "FREE", "OCCUPIED", "DISABLED" }, sent);
        }

        [Fact]
        public void AWrongSignInIsRefused()
        {
            EasyParkHelper.Authorize(User, "wrong");
            string rc = EasyParkHelper.AddUpdateSensor("ab12", "01", "FREE", "0", "0");
            Assert.Contains("(401)", rc);
            Assert.Empty(_server.Sensors);
        }
    }
}
