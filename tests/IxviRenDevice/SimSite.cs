using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using DetectorSim;
using IxviRen;

namespace IxviRenDevice
{
    /// <summary>
    /// Starts the detector simulator (stubs/DetectorSim) in this process with the given input, and
    /// joins its remote site through the library as the program does: a socket to 127.0.0.1,
    /// SelbeFenLib.AddRemoteSite, challenge login, port list, OpenPort("COM1").
    /// </summary>
    internal sealed class SimSite : IDisposable
    {
        public readonly Simulator Sim;
        public readonly IPPort Site;
        public readonly COMPort Port;
        public bool? LoginOk;
        public readonly System.Collections.Generic.List<Scanner> Scanners = new System.Collections.Generic.List<Scanner>();
        private readonly SelbeFenLib _lib = SelbeFenLib.GetSelbeFenLib();

        /// <summary>A detector with two parameter pages, as the tests' input files list it.</summary>
        public static string Detector(int address, int pdid, string extra = "")
        {
            return (@"{ 'address': ADDR, 'bhVersion': 2, 'hwid': 258, 'family': 0, 'type': 3, 'year': 21, 'week': 20, 'index': 519,
                'typeName': 'SYSAZA3-3-F-B-45', 'fwVersion': 150, 'fwRevision': 3, 'pdid': PDID, 'minDetSoftVersion': 4, 'siteName': 'North',
                'pages': [
                  { 'number': 0, 'id': 1, 'name': 'General', 'params': [
                    { 'id': 19, 'name': 'address', 'type': 'uchar', 'permissions': 42, 'min': 1, 'max': 250, 'default': 1, 'value': ADDR },
                    { 'id': 217, 'name': 'customer id', 'type': 'uchar', 'permissions': 42, 'min': 0, 'max': 255, 'value': 7 } ] },
                  { 'number': 1, 'id': 2, 'name': 'Detection', 'params': [
                    { 'id': 600, 'name': 'mounting height', 'type': 'ushort', 'unit': 5, 'decimals': 2, 'permissions': 63, 'min': 100, 'max': 1500, 'default': 550, 'value': 600 },
                    { 'id': 601, 'name': 'lane offset', 'type': 'short', 'unit': 5, 'decimals': 2, 'permissions': 63, 'min': -500, 'max': 500, 'value': -20 },
                    { 'id': 28, 'name': 'flags', 'type': 'uchar', 'permissions': 63, 'min': 0, 'max': 255, 'value': 5 } ] },
                  { 'number': 2, 'id': 3, 'name': 'Flags', 'params': [
                    { 'id': 90, 'name': 'flag IR', 'type': 'bit', 'permissions': 63, 'bitSource': 28, 'bitPosition': 2 } ] } ]"
                + extra + " }").Replace("ADDR", address.ToString()).Replace("PDID", pdid.ToString()).Replace('\'', '"');
        }

        public static string Input(params string[] detectors)
        {
            return "{ \"password\": \"pw\", \"ports\": [ { \"name\": \"COM1\", \"detectors\": [ " + string.Join(", ", detectors) + " ] } ] }";
        }

        public SimSite(string json, string password = "pw")
        {
            Sim = new Simulator(SimInput.Parse(json), 0, null, null);
            foreach (SimDetector d in Sim.Input.ports[0].detectors)
                File.Delete(DescriptorFile(d.family, d.pdid));
            var socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            socket.Connect(new IPEndPoint(IPAddress.Loopback, Sim.Relay.Port));
            Site = _lib.AddRemoteSite(socket, password);
            Site.LoginResult += (s, ok) => LoginOk = ok;
            Site.SendQueryChallange();
            Wait(() => LoginOk != null, "login result");
            if (LoginOk != true)
                return;
            Wait(() => _lib.GetRemotePortByName(Site, "COM1") != null, "remote port list");
            Port = _lib.GetRemotePortByName(Site, "COM1");
            if (!_lib.OpenPort(Port))
                throw new InvalidOperationException("remote port did not open");
        }

        public SimDetector SimDetector(int index)
        {
            return Sim.Input.ports[0].detectors[index];
        }

        public static string DescriptorFile(int family, int pdid)
        {
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                string.Format("ParamDescriptorFile_{0:D3}.{1:D3}.param", family, pdid));
        }

        /// <summary>Finds the detector at one address with a scan, and adds it to the port as the
        /// program does with a found detector.</summary>
        public Detector Find(int address)
        {
            var scanner = new Scanner(Port, address, address) { ScanMode = Scanner.ScanModeEnum.RENVINEX };
            Scanners.Add(scanner);
            bool done = false;
            scanner.ScanComplet += s => done = true;
            scanner.BeginScan();
            Wait(() => done, "end of scan");
            Detector det = scanner.DetectorList[0];
            Port.detectorList.AddLast(det);
            det.AddEventHandler();
            return det;
        }

        /// <summary>Reads the detector's parameter descriptors, as the program's READ_FILE task does.</summary>
        public Detector FindWithDescriptors(int address)
        {
            Detector det = Find(address);
            bool done = false;
            Port.IniFileManager.ProcessComplete += (s, task) => done |= s == det;
            Port.IniFileManager.ReadIniFile(det);
            Wait(() => done, "parameter descriptors", 20000);
            return det;
        }

        public static void Wait(Func<bool> condition, string what, int ms = 10000)
        {
            var sw = Stopwatch.StartNew();
            while (!condition())
            {
                if (sw.ElapsedMilliseconds > ms)
                    throw new TimeoutException("no " + what + " within " + ms + " ms");
                Thread.Sleep(10);
            }
        }

        // The port is closed once the remote site confirms it: its descriptors and detectors are dropped then.
        public static void WaitClosed(COMPort port)
        {
            Wait(() => port.IniFileManager == null && (port.detectorList == null || port.detectorList.Count == 0), "port closed");
        }

        public void Dispose()
        {
            if (Port != null && Port.IsOpen)
            {
                Port.Close();
                WaitClosed(Port);
            }
            _lib.RemoveRemoteSite(Site);
            Sim.Dispose();
            foreach (SimDetector d in Sim.Input.ports[0].detectors)
                File.Delete(DescriptorFile(d.family, d.pdid));
            // Scanner's finalizer writes to the console, which the test runner has closed by the
            // time the test domain unloads, and that stops the run.
            foreach (Scanner s in Scanners)
                GC.SuppressFinalize(s);
        }
    }
}
