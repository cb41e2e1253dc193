using IxviRen;
using Xunit;

namespace IxviRenDevice
{
    [Collection("IxviRenDevice")]
    public class RemoteSiteTests
    {
        [Fact]
        public void TheRemoteSiteListsItsPortsAfterTheLoginAndRefusesAWrongPassword()
        {
            string input = "{ \"password\": \"pw\", \"ports\": [ { \"name\": \"COM1\" }, { \"name\": \"COM7\" } ] }";
            using (var site = new SimSite(input))
            {
                Assert.True(site.LoginOk);
                SimSite.Wait(() => site.Site.GetPortNames() != null && site.Site.GetPortNames().Length == 2, "port list");
                Assert.Equal(new[] { "COM1", "COM7" }, site.Site.GetPortNames());
                Assert.True(site.Port.IsOpen);
            }
            using (var site = new SimSite(input, "wrong"))
            {
                Assert.False(site.LoginOk);
                Assert.Null(site.Site.GetPortNames());
            }
        }
    }
}
