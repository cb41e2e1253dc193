// Stand-in for a parking base station on a serial port (see Station.cs for what it answers):
//   mono BaseStationSim.exe <input file> /dev/ttyUSB<N>
// links a pseudo-terminal to that name and answers on it until SIGINT/SIGTERM.
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading;

namespace BaseStationSim
{
    public sealed class Simulator : IDisposable
    {
        public readonly Station Station;
        private readonly Pty _pty;
        private readonly Thread _thread;
        private volatile bool _run = true;

        public Simulator(Station station, string link)
        {
            Station = station;
            _pty = new Pty(link);
            _thread = new Thread(Serve) { IsBackground = true, Name = "BaseStationSim" };
            _thread.Start();
        }

        private void Serve()
        {
            List<byte> buf = new List<byte>();
            while (_run)
            {
                buf.AddRange(_pty.Read(50));
                int len;
                while ((len = Station.FrameLength(buf)) >= 0 && buf.Count >= len)
                {
                    if (len == 0)
                    {
                        buf.RemoveAt(0);
                        continue;
                    }
                    byte[] answer = Station.Handle(buf.GetRange(0, len).ToArray());
                    buf.RemoveRange(0, len);
                                        if (answer != null)
                        _pty.Write(answer);
                }
            }
        }

        public void Dispose()
        {
            _run = false;
            _thread.Join();
            _pty.Dispose();
        }

        public static void Main(string[] args)
        {
            if (args.Length != 2)
            {
                Console.Error.WriteLine("usage: BaseStationSim.exe <input file> /dev/ttyUSB<N>");
                Environment.Exit(2);
            }
            using (Simulator sim = new Simulator(Station.Load(args[0]), args[1]))
            {
                Console.WriteLine("base station " + sim.Station.Address + " on " + args[1]);
                // Waits for SIGINT or SIGTERM (Mono.Posix, part of Mono), then removes the link.
                Assembly posix = Assembly.Load("Mono.Posix, Version=4.0.0.0, Culture=neutral, PublicKeyToken=0738eb9f132ed756");
                Type signal = posix.GetType("Mono.Unix.UnixSignal"), signum = posix.GetType("Mono.Unix.Native.Signum");
                Array signals = Array.CreateInstance(signal, 2);
                signals.SetValue(Activator.CreateInstance(signal, Enum.Parse(signum, "SIGINT")), 0);
                signals.SetValue(Activator.CreateInstance(signal, Enum.Parse(signum, "SIGTERM")), 1);
                signal.GetMethod("WaitAny", new[] { signals.GetType() }).Invoke(null, new object[] { signals });
            }
        }
    }
}
