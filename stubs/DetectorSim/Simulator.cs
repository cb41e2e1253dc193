// Stand-in for road-traffic detectors: brings up the simulated detectors of an input file on a
// remote-site relay (TCP, 127.0.0.1) and/or a pseudo-terminal serial port. Used by Program and,
// in-process, by the device tests.
using System;
using System.Collections.Generic;
using System.Linq;

namespace DetectorSim
{
    public class Simulator : IDisposable
    {
        public readonly SimInput Input;
        public readonly List<Bus> Buses;
        public readonly RelayServer Relay;
        public readonly PtySerial Serial;
        private readonly string _statePath;

        /// <param name="tcpPort">relay port, 0 = any free one, -1 = no relay</param>
        /// <param name="serialLink">e.g. /dev/ttyUSB9 for the first port's line, null = none</param>
        /// <param name="statePath">file the detectors' state is saved to after each change, or null</param>
        public Simulator(SimInput input, int tcpPort, string serialLink, string statePath)
        {
            Input = input;
            if (Input.ports.Count == 0)
                throw new ArgumentException("the input lists no ports");
            Buses = Input.ports.Select(p => new Bus(p)).ToList();
            _statePath = statePath;
            foreach (Bus b in Buses)
                b.Changed += Save;
            if (tcpPort >= 0)
                Relay = new RelayServer(Buses, Input.password, tcpPort);
            if (serialLink != null)
                Serial = new PtySerial(Buses[0], serialLink, Input.turnaroundMs);
        }

        private void Save()
        {
            if (_statePath != null)
                Input.Save(_statePath);
        }

        public void Dispose()
        {
            if (Relay != null) Relay.Dispose();
            if (Serial != null) Serial.Dispose();
        }
    }
}
