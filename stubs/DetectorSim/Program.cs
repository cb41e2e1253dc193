// Stand-in for road-traffic detectors, started beside the program:
//   mono DetectorSim.exe <input.json> [--tcp <port>|0] [--serial /dev/ttyUSB<N>] [--state <file>]
// --tcp serves the ports of the input as a remote site on 127.0.0.1 (0 = any free port; the chosen
// one is printed); --serial links a pseudo-terminal carrying the first port's detectors under the
// given name (creating it under /dev needs root); --state saves the detectors after each change
// (written values, uploaded firmware). Runs until SIGINT/SIGTERM.
using System;
using System.Reflection;
using System.Threading;

namespace DetectorSim
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length < 1)
            {
                Console.Error.WriteLine("usage: DetectorSim <input.json> [--tcp <port>] [--serial /dev/ttyUSB<N>] [--state <file>]");
                return 2;
            }
            int tcp = -1;
            string serial = null, state = null;
            for (int i = 1; i + 1 < args.Length; i += 2)
            {
                switch (args[i])
                {
                    case "--tcp": tcp = int.Parse(args[i + 1]); break;
                    case "--serial": serial = args[i + 1]; break;
                    case "--state": state = args[i + 1]; break;
                    default: Console.Error.WriteLine("unknown option " + args[i]); return 2;
                }
            }
            if (tcp < 0 && serial == null)
                tcp = 0;
            using (var sim = new Simulator(SimInput.Load(args[0]), tcp, serial, state))
            {
                if (sim.Relay != null)
                    Console.WriteLine("remote site on 127.0.0.1:" + sim.Relay.Port);
                if (sim.Serial != null)
                    Console.WriteLine("serial port " + sim.Serial.LinkPath + " -> " + sim.Serial.SlavePath);
                Console.Out.Flush();
                WaitForSignal();
            }
            return 0;
        }

        /// <summary>Waits for SIGINT or SIGTERM through Mono.Posix (loaded at run time, it is part of
        /// Mono); elsewhere for Ctrl+C.</summary>
        private static void WaitForSignal()
        {
            try
            {
                Assembly posix = Assembly.Load("Mono.Posix, Version=4.0.0.0, Culture=neutral, PublicKeyToken=0738eb9f132ed756");
                Type signal = posix.GetType("Mono.Unix.UnixSignal");
                Type signum = posix.GetType("Mono.Unix.Native.Signum");
                Array signals = Array.CreateInstance(signal, 2);
                signals.SetValue(Activator.CreateInstance(signal, Enum.Parse(signum, "SIGINT")), 0);
                signals.SetValue(Activator.CreateInstance(signal, Enum.Parse(signum, "SIGTERM")), 1);
                signal.GetMethod("WaitAny", new[] { signals.GetType() }).Invoke(null, new object[] { signals });
            }
            catch (Exception)
            {
                var stop = new ManualResetEvent(false);
                Console.CancelKeyPress += (s, e) => { e.Cancel = true; stop.Set(); };
                stop.WaitOne();
            }
        }
    }
}
