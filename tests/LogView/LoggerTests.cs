using System;
using System.Data.Odbc;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using DetectorSim;
using IxviRen;
using IxviRenDevice;
using LorbeTec;
using LogView;
using LogView.Properties;
using Xunit;

namespace LogView.Tests
{
    /// <summary>
    /// Points the logger's folders at a fresh temporary folder for one test and restores the
    /// saved settings afterwards.
    /// </summary>
    internal sealed class LoggerFolder : IDisposable
    {
        public readonly string Root = Path.Combine(Path.GetTempPath(), "logview-" + Guid.NewGuid().ToString("N"));
        private readonly string _logger, _sniffer;

        public LoggerFolder()
        {
            Directory.CreateDirectory(Root);
            var s = new LogViewSettings();
            _logger = s.LoggerPath;
            _sniffer = s.SnifferPath;
            s.LoggerPath = Root;
            s.SnifferPath = Root;
            s.Save();
        }

        /// <summary>Switches the logger's database option on, with one server.</summary>
        public void UseDatabase(ServerEntry server)
        {
            var s = new LogViewSettings();
            s.ServerEntries = new[] { server };
            s.PreferredServerIndex = 0;
            s.UseODBCDatabase = true;
            s.Save();
        }

        public string Day { get { return Path.Combine(Root, "LOGS_" + DateTime.Now.ToString("yyMMdd")); } }

        public string[] Files(string pattern)
        {
            return Directory.Exists(Day) ? Directory.GetFiles(Day, pattern) : new string[0];
        }

        /// <summary>Text of the files written so far (shared read, the logger keeps them open).</summary>
        public string Text(string pattern)
        {
            return string.Concat(Files(pattern).Select(f =>
            {
                using (var r = new StreamReader(new FileStream(f, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
                    return r.ReadToEnd();
            }));
        }

        public void Dispose()
        {
            var s = new LogViewSettings();
            s.LoggerPath = _logger;
            s.SnifferPath = _sniffer;
            s.UseODBCDatabase = false;
            s.ServerEntries = null;
            s.Save();
            try { Directory.Delete(Root, true); } catch (IOException) { }
        }
    }

    [Collection("IxviRenDevice")]
    public class LoggerTests
    {
        public LoggerTests()
        {
            // A window would install its synchronization context on the runner's thread, which
            // nothing pumps once the test is over, so the runner's own continuations would hang.
            WindowsFormsSynchronizationContext.AutoInstall = false;
        }

        internal static void Pump(Func<bool> condition, string what, int ms = 15000)
        {
            for (var end = DateTime.Now.AddMilliseconds(ms); !condition(); Thread.Sleep(20))
            {
                if (DateTime.Now > end)
                    throw new TimeoutException("no " + what + " within " + ms + " ms");
                Application.DoEvents();
            }
        }

        /// <summary>Opens the logger window on a port as the main window does, which first gives
        /// the opened port its extended settings.</summary>
        internal static Logger OpenLogger(COMPort port, LoggerMode mode)
        {
            port.ExtendedSettings = new COMPortExtendedSettings();
            port.ExtendedSettings.TLSPollingInterval = new LogViewSettings().TLSPollingRate;
            var lg = new Logger(port, mode);
            lg.Show();
            return lg;
        }

        /// <summary>Pauses the logger with its Pause button and lets what is already on its way reach
        /// the window before closing it; a call into a window that is gone would wait for ever.</summary>
        internal static void PauseAndClose(Logger lg)
        {
            ((ToolStrip)lg.Controls["toolStrip1"]).Items["loggerToolStripButtonPause"].PerformClick();
            DateTime settled = DateTime.Now.AddMilliseconds(500);
            Pump(() => DateTime.Now > settled, "pause");
            lg.Close();
        }

        const string Traffic = @", 'traffic': [ { 'speed': 88, 'class': 1, 'occupancy': 120, 'gap': 1500, 'length': 45 },
                                                 { 'speed': 52, 'class': 3, 'occupancy': 410, 'gap': 800, 'length': 120 } ]";

        [Fact]
        public void LoggerPollsItsPortsDetectorsIntoTheGridAndTheLogFile()
        {
            using (var folder = new LoggerFolder())
            using (var site = new SimSite(SimSite.Input(SimSite.Detector(5, 931, Traffic + ", 'counter': 500"))))
            {
                Detector det = site.Find(5);
                var lg = OpenLogger(site.Port, LoggerMode.Port);
                try
                {
                    Pump(() => folder.Text("LOG*").Contains("  52 "), "second vehicle in the log file");

                    string log = folder.Text("LOG*");
                    Assert.Contains("Detector: " + det, log);
                    Assert.Contains("  5,", log);
                    Assert.Contains("  88 , 4.5,    1", log);
                    Assert.Contains("  52 ,12.0,    3", log);
                    Assert.Contains("      502", log);     // the detector's counter after two vehicles
                    var grid = lg.Controls.OfType<DataGridView>().Single();
                    Assert.Equal(det.ToString(), grid.Rows[0].HeaderCell.Value);
                    Assert.Equal("2", grid.Rows[0].Cells[1].Value.ToString());
                }
                finally
                {
                    PauseAndClose(lg);
                }
            }
        }

        [Fact]
        public void SnifferWritesTheFramesSentAndReceivedOnThePortToTheCaptureFile()
        {
            using (var folder = new LoggerFolder())
            using (var site = new SimSite(SimSite.Input(SimSite.Detector(5, 932))))
            {
                var lg = OpenLogger(site.Port, LoggerMode.PortSniffer);
                try
                {
                    // the scan's requests and the detector's answers pass the port while the window pumps
                    Task<Detector> find = Task.Run(() => site.Find(5));
                    Pump(() => find.IsCompleted, "end of the scan");
                }
                finally
                {
                    PauseAndClose(lg);    // closing the window closes the capture file
                }

                string capture = folder.Text("CAPTURE*");
                Assert.Matches(@"(?m)^\d\d:\d\d:\d\d:\d\d\d -> ([0-9A-F]{2} )+\r?$", capture);
                Assert.Matches(@"(?m)^\d\d:\d\d:\d\d:\d\d\d <- ([0-9A-F]{2} )+\r?$", capture);
                Assert.Contains(" -> 5F ", capture);
            }
        }

        /// <summary>
        /// The simulator's line is a pseudo-terminal linked as /dev/ttyUSB&lt;N&gt; (needs root), which
        /// Mono's SerialPort opens only with stubs/DetectorSim/ptymodem.c preloaded (see README).
        /// </summary>
        [Fact]
        public void PassiveLoggerFindsTheDetectorsAPrimaryPollsAndLogsTheirVehicles()
        {
            string input = SimSite.Input(SimSite.Detector(6, 933, @", 'counter': 7, 'traffic': [
                { 'speed': 61, 'class': 1, 'occupancy': 100, 'gap': 900 }, { 'speed': 73, 'class': 3, 'occupancy': 90, 'gap': 700 } ]"));
            string link = Enumerable.Range(60, 40).Select(n => "/dev/ttyUSB" + n).First(p => !File.Exists(p));
            SelbeFenLib lib = SelbeFenLib.GetSelbeFenLib();
            using (var folder = new LoggerFolder())
            using (var sim = new Simulator(SimInput.Parse(input), -1, link, null))
            {
                lib.RefreshPortList();
                COMPort port = lib.GetPortByName(link);
                Assert.True(lib.OpenPort(port), "the pseudo-terminal " + link + " did not open; is ptymodem preloaded?");
                var lg = OpenLogger(port, LoggerMode.Unknown);    // a port without detectors is only listened to
                try
                {
                    sim.Input.ports[0].primaryPollMs = 50;          // the primary starts polling the line
                    Pump(() => folder.Text("LISTEN_LOG*").Contains("  73 "), "the second vehicle in the passive log");

                    string log = folder.Text("LISTEN_LOG*");
                    Assert.Contains("  6,", log);
                    Assert.Contains("  61 ,", log);
                    var grid = lg.Controls.OfType<DataGridView>().Single();
                    Assert.Equal(1, grid.Rows.Count);
                    Assert.Contains("ID:6", grid.Rows[0].HeaderCell.Value.ToString());
                    Assert.Equal("2", grid.Rows[0].Cells[1].Value.ToString());
                }
                finally
                {
                    PauseAndClose(lg);
                    port.Close();
                }
            }
            lib.RefreshPortList();
        }

        /// <summary>
        /// Runs against the local MariaDB server that .ci/run starts, with the test database and user
        /// it creates (see tests/ElraLia).
        /// </summary>
        [Fact]
        public void WithTheDatabaseOnTheLoggerWritesEachVehicleIntoTheTrafficTable()
        {
            int counter = new Random().Next(1000, int.MaxValue / 2);
            using (var folder = new LoggerFolder())
            using (var site = new SimSite(SimSite.Input(SimSite.Detector(5, 934, Traffic + ", 'counter': " + counter))))
            {
                folder.UseDatabase(new ServerEntry { Name = "test", DriverName = "MariaDB Unicode", ServerURL = "127.0.0.1",
                                                     DatabaseName = "elralia_test", Username = "elralia", Password = "elralia" });
                site.Find(5);
                var lg = OpenLogger(site.Port, LoggerMode.Port);
                try
                {
                    Pump(() => Row(counter + 2) != null, "the second vehicle in the table", 20000);
                    Assert.Equal("5, 88, 1", Row(counter + 1));
                    Assert.Equal("5, 52, 3", Row(counter + 2));
                }
                finally
                {
                    PauseAndClose(lg);
                }
            }
        }

        /// <summary>Detector, speed and class of the table's row with that vehicle counter, or null.</summary>
        static string Row(int counter)
        {
            try
            {
                using (var c = new OdbcConnection("driver={MariaDB Unicode}; Server=127.0.0.1; Database=elralia_test; User=elralia; Password=elralia"))
                using (var cmd = new OdbcCommand("SELECT `RS485ID`, `Speed[kmh]`, `TLSClass` FROM `trafficdata` WHERE `VehicleCounter` = ?", c))
                {
                    cmd.Parameters.Add("VehicleCounter", OdbcType.Int).Value = counter;
                    c.Open();
                    using (OdbcDataReader r = cmd.ExecuteReader())
                        return r.Read() ? string.Format("{0}, {1}, {2}", r[0], r[1], r[2]) : null;
                }
            }
            catch (OdbcException)
            {
                return null;    // the table may not exist yet
            }
        }
    }
}
