using System.Collections.Generic;
using System.IO;
using System.Linq;
using DetectorSim;
using IxviRen;
using Xunit;

namespace IxviRenDevice
{
    [Collection("IxviRenDevice")]
    public class PassiveLoggerTests
    {
        /// <summary>
        /// The simulator's line is a pseudo-terminal linked as /dev/ttyUSB&lt;N&gt; (needs root), opened
        /// by Mono's SerialPort only with stubs/DetectorSim/ptymodem.c preloaded (see README).
        /// </summary>
        [Fact]
        public void TheLoggerReportsWhatAPrimaryPollsFromTheDetectorsOnTheLine()
        {
            string input = SimSite.Input(SimSite.Detector(6, 951, @", 'counter': 7, 'traffic': [
                { 'speed': 61, 'class': 1, 'occupancy': 100, 'gap': 900 }, { 'speed': 73, 'class': 1, 'occupancy': 90, 'gap': 700 } ]"));
            string link = Enumerable.Range(60, 40).Select(n => "/dev/ttyUSB" + n).First(p => !File.Exists(p));
            SelbeFenLib lib = SelbeFenLib.GetSelbeFenLib();
            using (var sim = new Simulator(SimInput.Parse(input), -1, link, null))
            {
                lib.RefreshPortList();
                COMPort port = lib.GetPortByName(link);
                Assert.True(lib.OpenPort(port), "the pseudo-terminal " + link + " did not open; is ptymodem preloaded?");
                var logger = new PassiveLogger(port);
                var found = new List<byte>();
                var speeds = new List<int>();
                int polls = 0;
                logger.NewDetectorFound += (s, d) => { lock (found) found.Add(d.IDOfDetector); };
                logger.NewMsgFromPrimary += (s, raw, id) => polls++;
                logger.NewTLSData += (s, t) => { lock (speeds) speeds.AddRange(t.vehicles.Select(v => (int)v.v_speed)); };
                sim.Input.ports[0].primaryPollMs = 50; // the primary starts polling the line
                try
                {
                    SimSite.Wait(() => { lock (speeds) return speeds.Count >= 2; }, "vehicles on the line");
                }
                finally
                {
                    logger.Dispose();
                    port.Close();
                }

                Assert.Equal(new byte[] { 6 }, found);
                Assert.Equal(new[] { 61, 73 }, speeds.Take(2));
                Assert.True(polls >= 2);
            }
            lib.RefreshPortList();
        }
    }
}
