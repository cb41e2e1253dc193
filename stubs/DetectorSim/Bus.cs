// Stand-in for the RS485 line of road-traffic detectors: the detectors of one port, which all hear
// every request; two detectors answering at once garble each other's answer.
using System;
using System.Collections.Generic;
using System.Linq;

namespace DetectorSim
{
    public class Bus
    {
        public readonly SimPort Port;
        public readonly List<SimulatedDetector> Detectors;
        private readonly Random _random = new Random();

        /// <summary>Raised after a request that may have changed a detector (writes, firmware).</summary>
        public event Action Changed;

        public Bus(SimPort port)
        {
            Port = port;
            Detectors = port.detectors.Select(d => new SimulatedDetector(d)).ToList();
        }

        /// <summary>What the line carries back after the request f; null when nobody answers.</summary>
        public byte[] Process(byte[] f)
        {
            if (!Frames.ChecksumOk(f))
                return null;
            int address = Frames.Address(f);
            var replies = new List<byte[]>();
            lock (this)
            {
                foreach (SimulatedDetector d in Detectors.Where(x => x.Address == address).ToList())
                {
                    byte[] r;
                    try { r = d.Handle(f, _random, a => Detectors.Any(x => x.Address == a)); }
                    catch (IndexOutOfRangeException) { r = null; } // a request too short for its command gets no answer
                    if (r != null)
                        replies.Add(r);
                }
            }
            if (f[0] == 0x5F && (f[2] == 0x65 || f[2] == 0x76 || f[2] >= 0xC2) && Changed != null)
                Changed();
            if (replies.Count == 0)
                return null;
            if (replies.All(r => r.SequenceEqual(replies[0])))
                return replies[0];
            // Collision: the bytes of all answers overlap; the result never passes its checksum.
            var merged = new byte[replies.Max(r => r.Length)];
            foreach (byte[] r in replies)
                for (int i = 0; i < r.Length; i++)
                    merged[i] |= r[i];
            if (Frames.ChecksumOk(merged))
                merged[merged.Length - 1] ^= 0xFF;
            return merged;
        }

        /// <summary>One round of a primary polling each detector for traffic: the bytes of each
        /// request followed by its answer, as a listener on the line receives them.</summary>
        public List<byte[]> PrimaryRound()
        {
            var frames = new List<byte[]>();
            foreach (SimulatedDetector d in Detectors.ToList())
            {
                byte[] request = d.PrimaryTrafficRequest();
                frames.Add(request);
                byte[] reply = Process(request);
                if (reply != null)
                    frames.Add(reply);
            }
            return frames;
        }
    }
}
