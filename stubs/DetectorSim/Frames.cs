// Stand-in for road-traffic detectors: the frame formats of the detector protocol as the program
// (003_IxviRen: NetworkLayerPacketAssembler, Detector.AddChecksum) builds and checks them.
using System;
using System.Collections.Generic;

namespace DetectorSim
{
    public static class Frames
    {
        public static readonly byte[] E5 = { 0xE5 };

        /// <summary>5F addr cmd len data… checksum; the checksum is the 8-bit sum of bytes 1 to len+3.</summary>
        public static byte[] Renvinex(int address, byte command, byte[] data)
        {
            var msg = new byte[data.Length + 5];
            msg[0] = 0x5F;
            msg[1] = (byte)address;
            msg[2] = command;
            msg[3] = (byte)data.Length;
            Buffer.BlockCopy(data, 0, msg, 4, data.Length);
            msg[msg.Length - 1] = Sum(msg, 1, data.Length + 3);
            return msg;
        }

        /// <summary>10 ctrl addr checksum 16</summary>
        public static byte[] Short(byte control, int address)
        {
            return new byte[] { 0x10, control, (byte)address, (byte)(control + address), 0x16 };
        }

        /// <summary>68 L L 68 ctrl addr data… checksum 16; L counts control, address and data.</summary>
        public static byte[] Long(byte control, int address, byte[] data)
        {
            var msg = new byte[data.Length + 8];
            msg[0] = 0x68;
            msg[1] = msg[2] = (byte)(data.Length + 2);
            msg[3] = 0x68;
            msg[4] = control;
            msg[5] = (byte)address;
            Buffer.BlockCopy(data, 0, msg, 6, data.Length);
            msg[msg.Length - 2] = Sum(msg, 4, data.Length + 2);
            msg[msg.Length - 1] = 0x16;
            return msg;
        }

        public static byte Sum(byte[] buf, int offset, int count)
        {
            byte cs = 0;
            for (int i = offset; i < offset + count; i++)
                cs += buf[i];
            return cs;
        }

        /// <summary>Whole length of the frame that starts buf, 0 if buf[0] starts no frame, -1 if
        /// more bytes are needed to know.</summary>
        public static int Length(List<byte> buf)
        {
            switch (buf[0])
            {
                case 0xE5: return 1;
                case 0x10: return 5;
                case 0x68: return buf.Count > 1 ? buf[1] + 6 : -1;
                case 0x5F:
                case 0xFF: return buf.Count > 3 ? buf[3] + 5 : -1;
                default: return 0;
            }
        }

        public static bool ChecksumOk(byte[] f)
        {
            try
            {
                switch (f[0])
                {
                    case 0xE5: return true;
                    case 0x10: return f[3] == (byte)(f[1] + f[2]);
                    case 0x68: return f[1] == f[2] && f[3] == 0x68 && f[f[1] + 4] == Sum(f, 4, f[1]) && f[f[1] + 5] == 0x16;
                    case 0x5F: return f[f[3] + 4] == Sum(f, 1, f[3] + 3);
                    case 0xFF: return f[f[3] + 4] == Sum(f, 0, f[3] + 4);
                    default: return false;
                }
            }
            catch (IndexOutOfRangeException)
            {
                return false;
            }
        }

        /// <summary>The address a request is meant for, -1 if it has none.</summary>
        public static int Address(byte[] f)
        {
            switch (f[0])
            {
                case 0x5F: case 0xFF: return f[1];
                case 0x10: return f[2];
                case 0x68: return f[5];
                default: return -1;
            }
        }

        /// <summary>Splits a byte stream into frames; bytes that start no frame are dropped.</summary>
        public class Splitter
        {
            private readonly List<byte> _buf = new List<byte>();

            public List<byte[]> Add(byte[] data, int count)
            {
                var frames = new List<byte[]>();
                for (int i = 0; i < count; i++)
                    _buf.Add(data[i]);
                while (_buf.Count > 0)
                {
                    int len = Length(_buf);
                    if (len == 0) { _buf.RemoveAt(0); continue; }
                    if (len < 0 || _buf.Count < len) break;
                    frames.Add(_buf.GetRange(0, len).ToArray());
                    _buf.RemoveRange(0, len);
                }
                return frames;
            }
        }
    }
}
