using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using MideTec;
using Xunit;

namespace MideTecTests
{
    /// <summary>
    /// Firmware FTP server: a local one from Debian's python3-pyftpdlib, started by the test on a
    /// free port of 127.0.0.1 with a user and a folder of its own.
    /// </summary>
    public class FTPClientTests
    {
        [Fact]
        public void ListsFoldersAndUploadsIntoTheBrowsedOne()
        {
            string root = Path.Combine(Path.GetTempPath(), "ftp-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(root, "fw"));
            File.WriteAllText(Path.Combine(root, "fw", "SYSAZA3_ENC.txt"), "old");
            string local = Path.Combine(root, "..", Guid.NewGuid().ToString("N") + "_ENC.txt");
            File.WriteAllText(local, "new firmware");

            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            var server = Process.Start(new ProcessStartInfo("/usr/bin/python3",
                string.Format("-m pyftpdlib -i 127.0.0.1 -p {0} -u fwuser -P secret -w -d \"{1}\"", port, root))
                { UseShellExecute = false, RedirectStandardError = true, RedirectStandardOutput = true });
            try
            {
                WaitForPort(port);
                var client = new FTPClient("ftp://127.0.0.1:" + port, "fwuser", "secret", false);
                Assert.Equal(new[] { "fw" }, client.DirectoryListing().ToArray());
                Assert.Equal(new[] { "SYSAZA3_ENC.txt" }, client.DirectoryListing("/fw").ToArray());

                client.UploadFile(local, "/fw/" + Path.GetFileName(local));
                Assert.Equal("new firmware", File.ReadAllText(Path.Combine(root, "fw", Path.GetFileName(local))));

                var wrong = new FTPClient("ftp://127.0.0.1:" + port, "fwuser", "wrong", false);
                Assert.Throws<WebException>(() => wrong.DirectoryListing());
            }
            finally
            {
                server.Kill();
                server.WaitForExit();
                Directory.Delete(root, true);
                File.Delete(local);
            }
        }

        private static void WaitForPort(int port)
        {
            for (int i = 0; i < 100; i++)
            {
                try
                {
                    using (var c = new TcpClient())
                    {
                        c.Connect(IPAddress.Loopback, port);
                        return;
                    }
                }
                catch (SocketException) { Thread.Sleep(100); }
            }
            throw new TimeoutException("FTP server did not start");
        }
    }
}
