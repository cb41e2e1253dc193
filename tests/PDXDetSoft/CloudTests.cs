using System.Linq;
using System.Net;
using System.Net.Sockets;
using CloudServer;
using Xunit;
using static PDXDetSoftTests.BaseStationRun;

namespace PDXDetSoftTests
{
    [Collection("PDXDetSoft")]
    public class CloudTests
    {
        const string Key = "c0ffee0000c0ffee0000c0ffee0000c0ffee0000";

        [Fact]
        public void CloudKeyIsTakenOnlyWithFortyCharactersAndOnlyOnce()
        {
            Test("detector mac=30-00-01\n", run =>
            {
                run.Bs.key = Key.Substring(1);
                Assert.Null(run.Bs.key);
                run.Bs.key = Key;
                run.Bs.key = Key.Replace('c', 'd');
                Assert.Equal(Key, run.Bs.key);
            });
        }

        [Fact]
        public void UplinkWritesEachDetectorsStatusAndItsChangesToTheCloud()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            var cloud = new Server("{devices:[{rid:'d1',sn:'00a1b2c3',model:'BS2-P',vendor:'acme',status:'activated',key:'" + Key +
                "',dataports:[{rid:'p1',alias:'_input'},{rid:'p2',alias:'_msgQueue'}]}]}");
            cloud.Start(port);
            string dataApi = TelmeTro.Properties.TelmeTroSettings.Default.DataApiUrl;
            TelmeTro.Properties.TelmeTroSettings.Default.DataApiUrl = "http://127.0.0.1:" + port + "/api:v1/stack/alias";
            try
            {
                Test("station serial=0x00A1B2C3 vendor=acme cik=" + Key + "\n" +
                    "detector mac=30-00-02 status=0x01\n" +
                    "at 3000 mac=30-00-02 status=0x11\n", run =>
                {
                    bool up = false;
                    run.Container.HttpUplinkStatusChanged += (s, ok) => up = ok;
                    var input = ((Store)Field(cloud, "_store")).devices[0].dataports[0].values;
                    Assert.True(WaitFor(() => input.Any(v => v[1].ToString().Contains("0x300002:{status:0x02}")), 20000));
                    Assert.Contains(input, v => v[1].ToString() == "{cmd:setParam,ref:name,0x300002:{status:0x01}}");
                    Assert.True(up);
                    Assert.Equal(Key, run.Bs.key);
                    Assert.Equal("0x00A1B2C3", run.Bs.SerialNumber);
                }, family: 7);
            }
            finally
            {
                TelmeTro.Properties.TelmeTroSettings.Default.DataApiUrl = dataApi;
                cloud.Stop();
            }
        }
    }
}
