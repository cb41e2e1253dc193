using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using LorbeTec;
using TelmeTro;
using TelmeTro.Properties;
using Xunit;

/// <summary>
/// The cloud jobs of TelmeTro against the local cloud stand-in (stubs/CloudServer), started on a
/// free port for each test from its seed file cloud.json.
/// </summary>
public class TelmeTroTests : IDisposable
{
    const string User = "user@example.com", Password = "secret";
    const string Bay1 = "0x00000000000001a1";
    readonly CloudServer.Server _server;
    readonly CloudSingleton _cloud;

    public TelmeTroTests()
    {
        LogSystem.CreateLogSystem();
        _server = CloudStandIn.Start();
        _cloud = CloudSingleton.GetCloudInterface();
    }

    public void Dispose()
    {
        _cloud.SignOut();
        _server.Stop();
    }

    Portal SignInAndGetDevices()
    {
        Portal portal = _cloud.SignIn(User, Password).Single();
        portal.getDevices();
        return portal;
    }

    static CloudDevice Device(Portal portal, string name)
    {
        return portal.DeviceList.Single(d => d.name == name);
    }

    static string LatestInput(CloudDevice device)
    {
        return device.ListOfDataports.Single(d => d.Alias == "_input").Value;
    }

    [Fact]
    public void SignInListsThePortalsDevicesWithTheirDataports()
    {
        Portal portal = SignInAndGetDevices();
        Assert.Equal("Demo portal", portal.name);
        Assert.Equal(new[] { "Car park north", "Car park south", "Main road" }, portal.DeviceList.Select(d => d.name).ToArray());

        CloudDevice parking = Device(portal, "Car park north");
        var added = new List<Dataport>();
        parking.ResourceAdded += (s, dp) => added.Add(dp);
        parking.getDataports();
        Assert.Equal(new[] { "Bay 1", "Bay 2" }, added.Select(d => d.name).ToArray());
        Assert.Equal(new[] { Bay1, "0x00000000000001a2" }, parking.PODs.Select(p => p.mac).ToArray());
        Assert.Equal(3, ((CloudPOD)parking.PODs.First()).FWVersion);

        CloudDevice road = Device(portal, "Main road");
        road.getDataports();
        Assert.Equal("Lane 3", road.ElriVan.Single().name);
        Assert.Equal(10, road.BHFamily);
    }

    [Fact]
    public void AWrongSignInIsRefusedAndReported()
    {
        var reports = new List<string>();
        LogSystem.AddSource("HttpHelper", m => { lock (reports) reports.Add(m); });

        var ex = Assert.Throws<WebException>(() => _cloud.SignIn(User, "wrong"));

        Assert.Equal(HttpStatusCode.Unauthorized, ((HttpWebResponse)ex.Response).StatusCode);
        Assert.Empty(_cloud.Portals);
        for (int i = 0; i < 50 && reports.Count == 0; i++)
            Thread.Sleep(100);
        lock (reports)
            Assert.Contains(reports, m => m.Contains("401"));
    }

    [Fact]
    public void ADeviceIsAddedRenamedAndDeletedAndAPODRenamed()
    {
        Portal portal = SignInAndGetDevices();

        CloudDevice added = portal.AddNewDevice("0x0f0f0f0f", "pw", "New station", "1.0", "2.0", "BS2-P");
        Assert.Equal("New station", added.name);
        Assert.Equal("0f0f0f0f", added.SerialNumber);
        Assert.Equal(CloudDevice.ActivationStatus.notActivated, added.activationStatus);
        Assert.Contains(added, portal.DeviceList);

        string announced = null;
        added.DeviceNameChanged += (s, n) => announced = n;
        added.Rename("Gate");
        Assert.Equal("Gate", announced);
        portal.getDevices();
        Assert.Contains(portal.DeviceList, d => d.name == "Gate");

        Device(portal, "Gate").Delete();
        Assert.DoesNotContain(portal.DeviceList, d => d.name == "Gate");
        portal.getDevices();
        Assert.Equal(3, portal.DeviceList.Count);

        CloudDevice parking = Device(portal, "Car park north");
        parking.getDataports();
        parking.FindPODbyMAC(Bay1).Rename("Bay One");
        Assert.Equal("{\"cmd\":\"renPOD\",\"" + Bay1 + "\":\"Bay One\"}", LatestInput(parking));
    }

    [Fact]
    public void StatusPollingSeesAnActivationAndGetAndUpdateStatusSetsThePODs()
    {
        Portal portal = SignInAndGetDevices();
        CloudDevice south = Device(portal, "Car park south");
        Assert.Equal(CloudDevice.ActivationStatus.notActivated, south.activationStatus);

        // The base station activates itself through the Data API; the portal's next poll sees it.
        string key = new HttpDataAPI(TelmeTroSettings.Default.DataApiUrl, 1).activate("traffic", "BS2-P", "0e0f1011");
        Assert.Equal(40, key.Length);
        MethodInfo tick = typeof(Portal).GetMethod("TimerExpired", BindingFlags.NonPublic | BindingFlags.Instance);
        for (int i = 0; i < portal.DeviceList.Count && south.activationStatus != CloudDevice.ActivationStatus.Activated; i++)
            tick.Invoke(portal, new object[] { null });
        Assert.Equal(CloudDevice.ActivationStatus.Activated, south.activationStatus);
        Assert.Equal(key, south.key);

        CloudDevice north = Device(portal, "Car park north");
        north.getDataports();
        var updates = new List<string>();
        foreach (CloudPOD pod in north.PODs)
            pod.StatusUpdate += (s, st) => updates.Add(((CloudPOD)s).name + "=" + st.AsHexString);
        north.GetAndUpdateStatus();
        Assert.True(north.FindPODByName("Bay 1").PODStatus.IsAvailable);
        Assert.True(north.FindPODByName("Bay 2").PODStatus.IsOccupied);
        Assert.Equal(new[] { "Bay 1=0x01", "Bay 2=0x02" }, updates.ToArray());
    }

    [Fact]
    public void TheMACListRenamesKnownPODsAndAPODsLocationIsReadAndSaved()
    {
        Portal portal = SignInAndGetDevices();
        CloudDevice north = Device(portal, "Car park north");
        north.getDataports();
        var changed = new List<Dataport>();
        north.ResourceChanged += (s, dp) => changed.Add(dp);

        var dataApi = new HttpDataAPI(TelmeTroSettings.Default.DataApiUrl, 1);
        Assert.Equal("", dataApi.write(north.key, "UID list", "{\"" + Bay1 + "\":\"Bay 1 east\",\"0x00000000000001a2\":\"Bay 2\"}"));
        north.ReadMacListVariable();
        Assert.Equal("Bay 1 east", changed.Single().name);

        CloudPOD bay1 = north.FindPODbyMAC(Bay1);
        Assert.True(bay1.GetGPSData());
        Assert.Equal(48.2082, bay1.LatLongRot.Latitude, 6);
        Assert.Equal(16.3738, bay1.LatLongRot.Longitude, 6);
        Assert.False(north.FindPODbyMAC("0x00000000000001a2").GetGPSData());

        bay1.SaveLocation(47.5, 9.25, 30);
        Assert.Equal("{cmd:setParam,ref:name," + Bay1 + ":{locLat:47.5,locLong:9.25,locRot:30}}", LatestInput(north));
    }

    [Fact]
    public void TheHistoryOfADataportIsReadBetweenTwoDates()
    {
        Portal portal = SignInAndGetDevices();
        CloudDevice road = Device(portal, "Main road");
        road.getDataports();
        CloudSYSAZA lane = (CloudSYSAZA)road.ElriVan.Single();

        VehicleRecord[] vehicles = lane.GetHistoricValues(new DateTime(2026, 12, 13), new DateTime(2026, 12, 14));
        Assert.Equal(new[] { 52, 61, 48 }, vehicles.Select(v => v.speed).ToArray());
        Assert.Equal(new DateTime(2026, 12, 13, 12, 0, 5), vehicles[0].timestamp);
        Assert.Equal(4.5f, vehicles[0].length);
        Assert.Equal(IxviRen.VehiclePosition.Right, vehicles[1].position);
        // Consecutive counters: the gap is the time between the vehicles less the second one's occupancy.
        Assert.Equal(4f - 12f / 61, vehicles[1].timegap, 3);

        // A record of the first fetched entry that lies before the start is left out.
        Assert.Equal(new[] { 61, 48 }, lane.GetHistoricValues(new DateTime(2026, 12, 13, 12, 0, 7), new DateTime(2026, 12, 14)).Select(v => v.speed).ToArray());
        Assert.Equal(2, lane.GetDataportStorageDetails().numOfEntries);
        Assert.Empty(lane.GetHistoricValues(new DateTime(2026, 12, 14), new DateTime(2026, 12, 15)));
    }

    [Fact]
    public void LongPollingOfADataportSeesANewValue()
    {
        Portal portal = SignInAndGetDevices();
        CloudDevice north = Device(portal, "Car park north");
        var received = new ManualResetEventSlim();
        string value = null;
        north.BeginLongPolling("_log", (s, m) => { value = m; received.Set(); });

        // The base station writes its log line until the poll, which only sees new values, has it.
        var dataApi = new HttpDataAPI(TelmeTroSettings.Default.DataApiUrl, 1);
        for (int i = 0; i < 40 && !received.IsSet; i++)
        {
            dataApi.write(north.key, "_log", "FOTA step " + i);
            received.Wait(250);
        }
        north.EndLongPolling("_log");
        Assert.True(received.IsSet);
        Assert.StartsWith("FOTA step ", value);
    }

    [Fact]
    public void FirmwareGoesToAPODThroughTheCloudAndCanBeAborted()
    {
        Portal portal = SignInAndGetDevices();
        CloudDevice north = Device(portal, "Car park north");
        Assert.Equal(CloudDevice.FWUploadManagerStatus.Ok, north.StartFWUploadManager());
        Assert.NotNull(north.FirmwareUploadManager);
        north.getDataports();

        CloudPOD bay1 = north.FindPODbyMAC(Bay1);
        bay1.UploadFirmwareThroughBS2Cloud("pod_fw.bin");
        Assert.Equal("{\"cmd\":\"addMsg\",\"msg\":\"fwUpdate,id:417,path:pod_fw.bin\"}", LatestInput(north));
        bay1.UploadFirmwareSendAbort();
        Assert.Equal("{\"cmd\":\"addMsg\",\"msg\":\"abortPodFota\"}", LatestInput(north));
    }
}
