using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using TelmeTro.Properties;

/// <summary>
/// The cloud stand-in (stubs/CloudServer) seeded from cloud.json on a free port of 127.0.0.1,
/// with TelmeTro's Portals, Data and RPC addresses pointed at it.
/// </summary>
internal static class CloudStandIn
{
    public static CloudServer.Server Start()
    {
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        int port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        string root = "http://127.0.0.1:" + port;
        TelmeTroSettings.Default.PortalsApiUrl = root + "/api/portals/v1/";
        TelmeTroSettings.Default.DataApiUrl = root + "/api:v1/stack/alias";
        TelmeTroSettings.Default.RpcUrl = root + "/onep:v1/rpc/process";
        var server = new CloudServer.Server(File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "cloud.json")));
        server.Start(port);
        return server;
    }
}
