// Stand-in for one road-traffic detector (a device is not rebuilt): answers the requests of the
// detector protocol that 003_IxviRen sends (Detector.Compose*, TLS requests, boot-handler steps)
// from the values in its SimDetector input, and keeps what is written to it.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;

namespace DetectorSim
{
    public class SimulatedDetector
    {
        private static readonly string[] TypeNames = { "uchar", "char", "ushort", "short", "ulong", "long", "bit", "uchar[]" };
        private static readonly int[] TypeSizes = { 1, 1, 2, 2, 4, 4, 2 };

        public readonly SimDetector Data;
        public bool BootMode;
        private readonly SortedDictionary<uint, byte[]> _newFirmware = new SortedDictionary<uint, byte[]>();
        private int _nextVehicle;
        private DateTime _lastVehicleAt = DateTime.Now;
        private int _lastControl = -1;
        private byte[] _lastReply;

        public SimulatedDetector(SimDetector data)
        {
            Data = data;
            // The program reads a bit parameter from its source's value, described and read before
            // (DetParamValuePage): bits that stand among other parameters go to a last page of their own.
            List<SimParam> bits = data.pages.SelectMany(pg => pg.@params.Where(p => p.type == "bit" && pg.@params.Any(q => q.type != "bit"))).ToList();
            data.pages.ForEach(pg => pg.@params.RemoveAll(bits.Contains));
            if (bits.Count > 0)
                data.pages.Add(new SimPage { number = data.pages.Max(pg => pg.number) + 1, id = data.pages.Max(pg => pg.id) + 1, name = "Bits", @params = bits });
        }

        public int Address { get { return Data.address; } }

        /// <summary>Answer to a request addressed to this detector, null for none.</summary>
        public byte[] Handle(byte[] f, Random random, Func<int, bool> addressInUse)
        {
            switch (f[0])
            {
                case 0x5F: return HandleRenvinex(f, random, addressInUse);
                case 0xFF: return (f[2] == 0xAC && !BootMode) ? Frames.E5 : null;
                case 0x10: return BootMode ? null : HandleShort(f);
                case 0x68: return BootMode ? null : HandleLong(f);
                default: return null;
            }
        }

        #region detector protocol (0x5F)
        private byte[] HandleRenvinex(byte[] f, Random random, Func<int, bool> addressInUse)
        {
            byte cmd = f[2];
            byte[] data = new byte[f[3]];
            Buffer.BlockCopy(f, 4, data, 0, data.Length);
            if (cmd >= 0xC2)
                return HandleBoot(cmd, data);
            if (BootMode && cmd != 0x21)
                return null;
            switch (cmd)
            {
                case 0x21: return BHInfo();
                case 0x32: return PageInfo(data[0]);
                case 0x43: return ParamInfo(data[0], data[1]);
                case 0x54: return PageValues(data[0]);
                case 0x65: return SetParam(f, data);
                case 0x76: return RunInstruction(f, data, random, addressInUse);
                case 0x55: return PicturePacket(data);
                default: return null;
            }
        }

        private byte[] BHInfo()
        {
            var d = new List<byte>();
            d.Add((byte)Data.bhVersion);
            d.Add((byte)Data.noise);
            AddBE(d, Data.hwid, 2);
            d.Add((byte)Data.family);
            AddBE(d, (Data.week << 10) | (Data.index & 0x3FF), 2);
            d.Add((byte)Data.year);
            d.Add((byte)Data.type);
            d.Add((byte)Data.customer);
            if (!BootMode)
            {
                AddString(d, Data.typeName);
                AddBE(d, Data.fwVersion, 2);
                d.Add((byte)Data.fwRevision);
                AddBE(d, Data.pdid, 2);
                d.Add((byte)Data.minDetSoftVersion);
                d.Add((byte)Data.pages.Count);
                if (Data.minDetSoftVersion >= 2 || (Data.fwVersion == 110 && Data.fwRevision == 99 && Data.family == 0))
                    d.Add((byte)ValueOf(420, Data.commissioned));
                AddString(d, SiteName());
            }
            return Frames.Renvinex(Data.address, 0x21, d.ToArray());
        }

        /// <summary>The site name lives in parameters 227 (length) and 228–237 (characters) when the
        /// detector has them.</summary>
        private string SiteName()
        {
            SimParam len = Find(227);
            if (len == null)
                return Data.siteName;
            var sb = new StringBuilder();
            for (int i = 0; i < Math.Min(10, len.value); i++)
                sb.Append((char)ValueOf(228 + i, ' '));
            return sb.ToString();
        }

        private byte[] PageInfo(int index)
        {
            if (index >= Data.pages.Count)
                return null;
            SimPage p = Data.pages[index];
            var d = new List<byte> { (byte)p.number, (byte)p.@params.Count };
            AddBE(d, p.id, 2);
            d.Add((byte)p.attribute);
            byte[] name = NameBytes(p.name);
            d.Add((byte)name.Length);
            d.AddRange(name);
            return Frames.Renvinex(Data.address, 0x32, d.ToArray());
        }

        private byte[] ParamInfo(int pageNr, int paramNr)
        {
            SimPage page = Page(pageNr);
            if (page == null || paramNr >= page.@params.Count)
                return null;
            SimParam p = page.@params[paramNr];
            int t = TypeIndex(p);
            int dataType = t | (p.graph != null ? 0x10 : 0) | (p.edit != null ? 0x20 : 0) | ((p.decimals & 3) << 6)
                | (p.scale != null ? 0x100 : 0) | ((p.unit & 0x1F) << 9) | (p.isVolatile ? 0x4000 : 0);
            var d = new List<byte> { (byte)pageNr, (byte)paramNr };
            AddBE(d, p.id, 2);
            AddBE(d, dataType, 2);
            d.Add((byte)p.permissions);
            byte[] name = NameBytes(p.name);
            d.Add((byte)name.Length);
            if (p.scale != null)
            {
                AddBE(d, p.scale[0], 2);
                AddBE(d, p.scale[1], 2);
                AddBE(d, p.scale[2], 2);
            }
            if (t == 6)
            {
                AddBE(d, p.bitSource, 2);
                d.Add((byte)p.bitPosition);
            }
            else if (t == 7)
                d.Add((byte)p.length);
            else
            {
                AddBE(d, p.min, TypeSizes[t]);
                AddBE(d, p.max, TypeSizes[t]);
                AddBE(d, p.@default, TypeSizes[t]);
            }
            if (p.graph != null)
            {
                d.Add((byte)p.graph[0]);
                AddBE(d, p.graph[1], 2);
                AddBE(d, p.graph[2], 2);
            }
            if (p.edit != null)
            {
                AddBE(d, p.edit[0], 2);
                d.Add((byte)p.edit[1]);
                AddBE(d, p.edit[2], p.edit[1] < TypeSizes.Length ? TypeSizes[p.edit[1]] : 0);
            }
            d.AddRange(name);
            return Frames.Renvinex(Data.address, 0x43, d.ToArray());
        }

        private byte[] PageValues(int pageNr)
        {
            SimPage page = Page(pageNr);
            if (page == null)
                return null;
            var d = new List<byte> { (byte)pageNr };
            foreach (SimParam p in page.@params)
                d.AddRange(Encode(p));
            return Frames.Renvinex(Data.address, 0x54, d.ToArray());
        }

        /// <summary>A value within its limits on a writable parameter is stored and the request is
        /// echoed; otherwise the answer carries the value the detector keeps.</summary>
        private byte[] SetParam(byte[] f, byte[] data)
        {
            SimPage page = Page(data[0]);
            if (page == null || data[1] >= page.@params.Count)
                return null;
            SimParam p = page.@params[data[1]];
            int t = TypeIndex(p);
            bool ok = (p.permissions & 0x15) != 0 && t != 6 && data.Length == 2 + Size(p);
            if (ok && t == 7)
                p.bytes = BitConverter.ToString(data, 2).Replace("-", "");
            else if (ok)
            {
                long v = 0;
                for (int i = 2; i < data.Length; i++)
                    v = (v << 8) | data[i];
                if (t == 1) v = (sbyte)v;
                else if (t == 3) v = (short)v;
                else if (t == 5) v = (int)v;
                ok = v >= p.min && v <= p.max;
                if (ok)
                    p.value = v;
            }
            if (!ok)
            {
                var d = new List<byte> { data[0], data[1] };
                d.AddRange(Encode(p));
                return Frames.Renvinex(Data.address, 0x65, d.ToArray());
            }
            byte[] echo = (byte[])f.Clone();
            if (p.id == 19 || p.name.Contains("address") || p.name.Contains("adress"))
                Data.address = (int)p.value;
            return echo;
        }

        /// <summary>Packet data[0..1] (little endian) of data[2] bytes of the camera's picture, after its
        /// total length (little endian).</summary>
        private byte[] PicturePacket(byte[] data)
        {
            byte[] picture = Convert.FromBase64String(Data.picture ?? "");
            if (data.Length < 3 || picture.Length == 0)
                return null;
            int offset = (data[0] | (data[1] << 8)) * data[2];
            var d = new List<byte> { (byte)picture.Length, (byte)(picture.Length >> 8) };
            d.AddRange(picture.Skip(offset).Take(data[2]));
            return Frames.Renvinex(Data.address, 0x55, d.ToArray());
        }

        private byte[] RunInstruction(byte[] f, byte[] data, Random random, Func<int, bool> addressInUse)
        {
            switch (data[0])
            {
                case 1: // boot handler
                    BootMode = true;
                    return Frames.E5;
                case 4: // random address from data[1] within 2^data[2] addresses, no answer
                    int lo = data[1], hi = Math.Min(250, lo + (1 << Math.Min((int)data[2], 8)) - 1);
                    var free = Enumerable.Range(lo, hi - lo + 1).Where(a => !addressInUse(a)).ToList();
                    Data.address = free.Count > 0 ? free[random.Next(free.Count)] : random.Next(lo, hi + 1);
                    return null;
                default:
                    return (byte[])f.Clone();
            }
        }
        #endregion

        #region boot handler
        private byte[] HandleBoot(byte cmd, byte[] data)
        {
            if (cmd == 0xC9)
            {
                BootMode = true;
                return Frames.E5;
            }
            if (!BootMode)
                return null;
            switch (cmd)
            {
                case 0xC3: // erase
                    _newFirmware.Clear();
                    return Frames.E5;
                case 0xC4: // write segment: address (4), checksum (2), data
                    if (data.Length < 6)
                        return null;
                    ushort sum = 0;
                    for (int i = 0; i < data.Length; i++)
                        if (i != 4 && i != 5)
                            sum += data[i];
                    if (sum != (ushort)((data[4] << 8) | data[5]))
                        return null;
                    uint address = (uint)((data[0] << 24) | (data[1] << 16) | (data[2] << 8) | data[3]);
                    _newFirmware[address] = data.Skip(6).ToArray();
                    return Frames.E5;
                case 0xC6: // release: the written firmware becomes the application
                    Data.firmware = _newFirmware.ToDictionary(k => k.Key.ToString("X4"), k => BitConverter.ToString(k.Value).Replace("-", ""));
                    return Frames.E5;
                case 0xC7: // launch
                    BootMode = false;
                    return Frames.E5;
                default:
                    return Frames.E5;
            }
        }
        #endregion

        #region TLS (FT1.2 frames)
        private byte[] HandleShort(byte[] f)
        {
            byte ctrl = f[1];
            int function = ctrl & 0x0F;
            // A request repeated with the same control byte (FCB not toggled) gets the same answer.
            if ((ctrl & 0x10) != 0 && ctrl == _lastControl && _lastReply != null)
                return _lastReply;
            byte[] reply;
            switch (function)
            {
                case 0: // reset communication
                    _lastControl = -1;
                    _lastReply = null;
                    return Frames.E5;
                case 9: // status of the link; customer 1 answers with the plain short frame
                    return Data.customer == 1 ? Frames.Short(0x0B, Data.address)
                        : Frames.Long(0x0B, Data.address, new[] { (byte)Data.status });
                case 8: // traffic data
                    reply = Traffic();
                    break;
                case 4: // ticks of 100 ms without traffic
                    int ticks = (int)Math.Min(0xFFFFFF, (DateTime.Now - _lastVehicleAt).TotalMilliseconds / 100);
                    reply = Frames.Long(0x04, Data.address, new[] { (byte)(ticks >> 16), (byte)(ticks >> 8), (byte)ticks });
                    break;
                default:
                    return null;
            }
            if ((ctrl & 0x10) != 0)
            {
                _lastControl = ctrl;
                _lastReply = reply;
            }
            return reply;
        }

        private List<SimVehicle> NextVehicles(int max)
        {
            var list = new List<SimVehicle>();
            while (list.Count < max && _nextVehicle < Data.traffic.Count)
                list.Add(Data.traffic[_nextVehicle++]);
            if (list.Count > 0)
            {
                Data.counter += list.Count;
                _lastVehicleAt = DateTime.Now;
            }
            return list;
        }

        private byte[] Traffic()
        {
            List<SimVehicle> vehicles = NextVehicles(Math.Max(1, Math.Min(4, Data.vehiclesPerFrame)));
            if (vehicles.Count == 0)
                return Frames.E5;
            var d = new List<byte> { (byte)Data.status };
            if (Data.customer == 16 || Data.type == 255)
            {
                d.Add((byte)vehicles.Count);
                foreach (SimVehicle v in vehicles)
                {
                    d.Add((byte)v.speed);
                    d.Add((byte)Math.Max(0, v.length));
                }
            }
            else
            {
                AddBE(d, Data.counter, 4);
                bool withLength = Data.traffic.Any(v => v.length >= 0);
                foreach (SimVehicle v in vehicles)
                {
                    d.Add((byte)v.speed);
                    d.Add((byte)v.@class);
                    AddBE(d, v.occupancy, 2);
                    AddBE(d, v.gap, 2);
                    if (withLength)
                        d.Add((byte)Math.Max(0, v.length));
                }
            }
            return Frames.Long(0x08, Data.address, d.ToArray());
        }

        /// <summary>Long-frame requests: the traffic query of customer 1 (function 0x0B, data 22 5C)
        /// is answered with one vehicle record in that customer's layout.</summary>
        private byte[] HandleLong(byte[] f)
        {
            if ((f[4] & 0x0F) != 0x0B || Data.customer != 1)
                return null;
            if ((f[4] & 0x10) != 0 && f[4] == _lastControl && _lastReply != null)
                return _lastReply;
            List<SimVehicle> vehicles = NextVehicles(1);
            var d = new byte[15];
            d[0] = f.Length > 6 ? f[6] : (byte)0;
            d[2] = (byte)Data.status;
            if (vehicles.Count > 0)
            {
                SimVehicle v = vehicles[0];
                d[4] = 0x01;
                d[5] = (byte)v.@class;
                d[6] = (byte)v.speed; d[7] = (byte)(v.speed >> 8);
                d[8] = (byte)v.occupancy; d[9] = (byte)(v.occupancy >> 8);
                d[10] = (byte)v.gap; d[11] = (byte)(v.gap >> 8); d[12] = (byte)(v.gap >> 16);
                d[13] = (byte)Math.Max(0, v.length);
                d[14] = (byte)v.distGap;
            }
            _lastControl = f[4];
            _lastReply = Frames.Long(0x08, Data.address, d);
            return _lastReply;
        }

        private bool _primaryFcb;

        /// <summary>What a primary polling the bus sends for traffic, its FCB toggled each time.</summary>
        public byte[] PrimaryTrafficRequest()
        {
            _primaryFcb = !_primaryFcb;
            var msg = new byte[] { 0x10, (byte)(0x58 | (_primaryFcb ? 0x20 : 0)), (byte)Data.address, 0, 0x16 };
            msg[3] = (byte)(msg[1] + msg[2]);
            return msg;
        }
        #endregion

        #region values
        private SimPage Page(int number)
        {
            return Data.pages.FirstOrDefault(p => p.number == number);
        }

        private SimParam Find(int id)
        {
            return Data.pages.SelectMany(p => p.@params).FirstOrDefault(p => p.id == id);
        }

        private long ValueOf(int id, long fallback)
        {
            SimParam p = Find(id);
            return p == null ? fallback : p.value;
        }

        private static int TypeIndex(SimParam p)
        {
            int t = Array.IndexOf(TypeNames, p.type);
            if (t < 0)
                throw new FormatException("unknown parameter type " + p.type);
            return t;
        }

        private static int Size(SimParam p)
        {
            int t = TypeIndex(p);
            return t == 7 ? p.length : TypeSizes[t];
        }

        private byte[] Encode(SimParam p)
        {
            int t = TypeIndex(p);
            var d = new List<byte>();
            if (t == 7)
            {
                var b = new byte[p.length];
                for (int i = 0; i < b.Length && 2 * i + 1 < p.bytes.Length; i++)
                    b[i] = byte.Parse(p.bytes.Substring(2 * i, 2), NumberStyles.HexNumber);
                d.AddRange(b);
            }
            else if (t == 6)
                AddBE(d, (ValueOf(p.bitSource, 0) >> p.bitPosition) & 1, 2);
            else
                AddBE(d, p.value, TypeSizes[t]);
            return d.ToArray();
        }

        /// <summary>Page and parameter names go out XORed with the low three bytes of the boot-header
        /// serial (year, then the week/index bytes), except on the oldest firmware, as the program
        /// reads them (Detector.ExtractString).</summary>
        private byte[] NameBytes(string name)
        {
            byte[] b = Encoding.UTF8.GetBytes(name ?? "");
            if (Data.fwVersion <= 100 && Data.fwRevision < 82 && Data.family != 4)
                return b;
            int weekIndex = (Data.week << 10) | (Data.index & 0x3FF);
            byte[] key = { (byte)Data.year, (byte)weekIndex, (byte)(weekIndex >> 8) };
            for (int i = 0; i < b.Length; i++)
                b[i] ^= key[i % 3];
            return b;
        }

        private static void AddBE(List<byte> d, long value, int size)
        {
            for (int i = size - 1; i >= 0; i--)
                d.Add((byte)(value >> (8 * i)));
        }

        private static void AddString(List<byte> d, string s)
        {
            byte[] b = Encoding.UTF8.GetBytes(s ?? "");
            d.Add((byte)b.Length);
            d.AddRange(b);
        }
        #endregion
    }
}
