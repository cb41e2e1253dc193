// Stand-in for a parking base station and the parking detectors it reaches by radio (no device
// is rebuilt): it answers the FT1.2 link that 013_PDXDetSoft speaks (pdTls.cs, PdPoller.cs,
// BaseStation.cs, Tn.cs), for the detectors, pages and events of a small input file.
//
// Input file, one item a line, '#' starts a comment:
//   station address=1 vendor=acme serial=0x00A1B2C3 cik=<40 characters> family=7
//   detector mac=4F-E4-11 family=8 device=0 pdid=300 customer=1 hwrev=1 status=0x01 lose=2,5
//   page mac=4F-E4-11 nr=50 data=01 02 03        (a detector's parameter page, hex bytes)
//   bspage nr=100 data=01 02                     (a page of the station itself)
//   at 1500 mac=4F-E4-11 status=0x11             (ms after the first reset: occupancy change)
//   at 4000 mac=4F-E4-11 remove                  (the station drops the detector)
// lose= lists firmware frame numbers a detector misses the first time they are sent.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

namespace BaseStationSim
{
    public class SimDetector
    {
        public int Mac;
        public byte[] NodeInfo = new byte[7];
        public byte Status;
        public bool Reported, Removed;
        public byte MsgCnt;
        public Dictionary<int, byte[]> Pages = new Dictionary<int, byte[]>();
        /// <summary>Values the program set by parameter id.</summary>
        public Dictionary<int, long> Params = new Dictionary<int, long>();
        /// <summary>Firmware frames received since the last reset-swap request.</summary>
        public SortedDictionary<int, byte[]> Firmware = new SortedDictionary<int, byte[]>();
        public HashSet<int> Lose = new HashSet<int>();
        public bool FirmwareLoaded;
    }

    public class Station
    {
        public int Address = 1;
        /// <summary>The boot-header family a detector scan of the port finds the station as.</summary>
        public int Family = 7;
        public string Vendor = "vendor", Serial = "0x00000001";
        public string Cik = new string('0', 40);
        public List<SimDetector> Detectors = new List<SimDetector>();
        public Dictionary<int, byte[]> StationPages = new Dictionary<int, byte[]>();
        /// <summary>RF frames waiting to go out by radio (the station's RF queue).</summary>
        public List<byte[]> RfQueue = new List<byte[]>();
        public const int RfQueueSize = 32;
        private readonly Queue<byte[]> _uplink = new Queue<byte[]>();
        private readonly List<Tuple<int, string[]>> _timeline = new List<Tuple<int, string[]>>();
        private DateTime? _start;
        private TimeSpan _clockOffset;
        private bool? _prevFcb;
        private byte[] _lastReply;

        public static Station Load(string path)
        {
            Station s = new Station();
            foreach (string raw in File.ReadAllLines(path))
            {
                string line = raw.Split('#')[0].Trim();
                if (line == "")
                    continue;
                string[] words = line.Split(new[] { ' ' }, 2);
                Dictionary<string, string> a = Args(line);
                switch (words[0])
                {
                    case "station":
                        s.Address = Num(Get(a, "address", "1"));
                        s.Vendor = Get(a, "vendor", s.Vendor);
                        s.Serial = Get(a, "serial", s.Serial);
                        s.Cik = Get(a, "cik", s.Cik);
                        s.Family = Num(Get(a, "family", "7"));
                        break;
                    case "detector":
                        SimDetector d = new SimDetector { Mac = Mac(a["mac"]), Status = (byte)Num(Get(a, "status", "0")) };
                        int pdid = Num(Get(a, "pdid", "0")), hw = Num(Get(a, "hwrev", "0"));
                        d.NodeInfo = new byte[] { (byte)Num(Get(a, "family", "8")), (byte)Num(Get(a, "device", "0")),
                            (byte)(pdid >> 8), (byte)pdid, (byte)Num(Get(a, "customer", "0")), (byte)(hw >> 8), (byte)hw };
                        foreach (string n in Get(a, "lose", "").Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
                            d.Lose.Add(Num(n));
                        s.Detectors.Add(d);
                        break;
                    case "page":
                        s.Find(Mac(a["mac"])).Pages[Num(a["nr"])] = Hex(a["data"]);
                        break;
                    case "bspage":
                        s.StationPages[Num(a["nr"])] = Hex(a["data"]);
                        break;
                    case "at":
                        string[] rest = words[1].Split(new[] { ' ' }, 2);
                        s._timeline.Add(Tuple.Create(Num(rest[0]), rest[1].Split(' ')));
                        break;
                }
            }
            return s;
        }

        /// <summary>key=value pairs of a line; data= takes the rest of the line.</summary>
        private static Dictionary<string, string> Args(string line)
        {
            Dictionary<string, string> a = new Dictionary<string, string>();
            int data = line.IndexOf("data=");
            if (data >= 0)
            {
                a["data"] = line.Substring(data + 5);
                line = line.Substring(0, data);
            }
            foreach (string w in line.Split(' '))
                if (w.Contains("="))
                    a[w.Substring(0, w.IndexOf('='))] = w.Substring(w.IndexOf('=') + 1);
            return a;
        }

        private static string Get(Dictionary<string, string> a, string key, string def)
        {
            return a.ContainsKey(key) ? a[key] : def;
        }

        public static int Num(string s)
        {
            return s.StartsWith("0x") ? int.Parse(s.Substring(2), NumberStyles.HexNumber) : int.Parse(s);
        }

        public static int Mac(string s)
        {
            return int.Parse(s.Replace("-", "").Replace("0x", ""), NumberStyles.HexNumber);
        }

        private static byte[] Hex(string s)
        {
            return s.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries).Select(b => Convert.ToByte(b, 16)).ToArray();
        }

        public SimDetector Find(int mac)
        {
            return Detectors.FirstOrDefault(d => d.Mac == mac);
        }

        // ---- frames -------------------------------------------------------------------------

        /// <summary>68 L L 68 C A data… checksum 16; the checksum sums control, address and data.</summary>
        private byte[] Long(byte control, byte[] data)
        {
            byte[] f = new byte[data.Length + 8];
            f[0] = f[3] = 0x68;
            f[1] = f[2] = (byte)(data.Length + 2);
            f[4] = control;
            f[5] = (byte)Address;
            Buffer.BlockCopy(data, 0, f, 6, data.Length);
            for (int i = 4; i < f.Length - 2; i++)
                f[f.Length - 2] += f[i];
            f[f.Length - 1] = 0x16;
            return f;
        }

        private static readonly byte[] Ack = { 0xE5 };

        /// <summary>
        /// Length of the frame at the start of buf: 0 if buf starts none (drop a byte), -1 if
        /// more bytes are needed.
        /// </summary>
        public static int FrameLength(List<byte> buf)
        {
            if (buf.Count == 0) return -1;
            switch (buf[0])
            {
                case 0x10: return 5;
                case 0x68: return buf.Count < 4 ? -1 : buf[1] + 6;
                case 0x5F:
                case 0xFF: return buf.Count < 4 ? -1 : buf[3] + 5;
                default: return 0;
            }
        }

        /// <summary>The answer to one frame from the program, or null when it gets none.</summary>
        public byte[] Handle(byte[] f)
        {
            lock (this)
            {
                RunTimeline();
                if (f[0] == 0x10 && f[2] == Address && f[3] == (byte)(f[1] + f[2]) && f[4] == 0x16)
                    return Short(f[1]);
                if (f[0] == 0x68 && f[5] == Address && f[f.Length - 1] == 0x16)
                {
                    byte cs = 0;
                    for (int i = 4; i < f.Length - 2; i++) cs += f[i];
                    if (cs == f[f.Length - 2] && (f[4] & 0x0F) == 0x03)
                        return UserData(f.Skip(6).Take(f.Length - 8).ToArray());
                }
                // A detector scan of the port (003 Scanner): ping, then the boot-header info.
                if (f[0] == 0xFF && f[1] == Address && f[2] == 0xAC)
                    return Ack;
                if (f[0] == 0x5F && f[1] == Address && f[2] == 0x21)
                    return BHInfo();
                if (f[0] == 0x5F && f[1] == Address && f[2] == 0x54)
                {
                    byte[] data;
                    if (!StationPages.TryGetValue(f[4], out data)) data = new byte[] { 0 };
                    byte[] r = new byte[data.Length + 5];
                    r[0] = 0x5F; r[1] = (byte)Address; r[2] = 0x54; r[3] = (byte)data.Length;
                    Buffer.BlockCopy(data, 0, r, 4, data.Length);
                    for (int i = 1; i < r.Length - 1; i++) r[r.Length - 1] += r[i];
                    return r;
                }
                return null;
            }
        }

        /// <summary>
        /// The station as a detector: boot header (version 2, hwid 1, family, week/index, year,
        /// type, customer), type name, firmware 100.0, pdid 1, DetSoft version 4, no pages,
        /// commissioned, site name.
        /// </summary>
        private byte[] BHInfo()
        {
            List<byte> d = new List<byte> { 2, 0, 0, 1, (byte)Family, 0x04, 0x01, 21, 0, 0, 5 };
            d.AddRange(Encoding.ASCII.GetBytes("PD-BS"));
            d.AddRange(new byte[] { 0, 100, 0, 0, 1, 4, 0, 1, 0 });
            byte[] r = new byte[d.Count + 5];
            r[0] = 0x5F; r[1] = (byte)Address; r[2] = 0x21; r[3] = (byte)d.Count;
            d.CopyTo(r, 4);
            for (int i = 1; i < r.Length - 1; i++) r[r.Length - 1] += r[i];
            return r;
        }

        private byte[] Short(byte control)
        {
            switch (control & 0x0F)
            {
                case 0x00: // reset of the link: the next data poll is a new one whatever its FCB
                    if (_start == null) _start = DateTime.Now;
                    _prevFcb = null;
                    return Ack;
                case 0x09: // link status
                    return Long(0x08, new byte[] { 0x00 });
                case 0x08:
                case 0x0C: // data poll: a repeated FCB asks for the last answer again
                    bool fcb = (control & 0x20) != 0;
                    if ((control & 0x10) != 0 && _prevFcb == fcb && _lastReply != null)
                        return _lastReply;
                    _prevFcb = fcb;
                    Radio();
                    _lastReply = NextData();
                    return _lastReply;
            }
            return Ack;
        }

        /// <summary>Pending radio data first, then the status of detectors not reported yet.</summary>
        private byte[] NextData()
        {
            if (_uplink.Count > 0)
                return _uplink.Dequeue();
            SimDetector d = Detectors.FirstOrDefault(x => !x.Removed && !x.Reported);
            if (d == null)
                return Ack;
            d.Reported = true;
            byte[] mac = MacBytes(d.Mac);
            return Long(0x08, new byte[] { (byte)(RfQueueSize - RfQueue.Count), 0, mac[0], mac[1], mac[2], d.Status, 0, d.MsgCnt++, 90, 100 });
        }

        private byte[] UserData(byte[] d)
        {
            if (d.Length >= 2 && d[0] == 2)
            {
                SimDetector det = d.Length >= 5 ? Find((d[2] << 16) | (d[3] << 8) | d[4]) : null;
                switch (d[1])
                {
                    case 0: _uplink.Clear(); return Ack;
                    case 1: RfQueue.Clear(); return Ack;
                    case 2: Detectors.ForEach(x => x.Reported = false); return Ack;
                    case 3: return Long(0x08, DumpRow(d[2]));
                    case 4: if (det != null) { det.Removed = false; det.Reported = false; } return Ack;
                    case 5: if (det != null) det.Removed = true; return Ack;
                    case 6: Detectors.ForEach(x => x.Removed = true); return Ack;
                    case 7: return Long(0x08, det != null ? det.NodeInfo : new byte[7]);
                    case 8: return Ack;
                }
            }
            else if (d.Length >= 11 && d[0] == 3)
            {
                // A radio frame for a detector: queued while the queue has room.
                byte[] rf = d.Skip(1).ToArray();
                if (RfQueue.Count >= RfQueueSize)
                    return Long(0x08, new byte[] { 1, 0 });
                RfQueue.Add(rf);
                return Long(0x08, new byte[] { 0, (byte)(RfQueueSize - RfQueue.Count) });
            }
            else if (d.Length >= 2 && d[0] == 4)
            {
                if (d[1] == 0 && d.Length >= 8)
                {
                    _clockOffset = new DateTime(2000 + d[2], d[3], d[4], d[5], d[6], d[7]) - DateTime.Now;
                    return Ack;
                }
                DateTime t = DateTime.Now + _clockOffset;
                return Long(0x08, new byte[] { (byte)(t.Year % 100), (byte)t.Month, (byte)t.Day, (byte)t.Hour, (byte)t.Minute, (byte)t.Second });
            }
            else if (d.Length >= 2 && d[0] == 5)
            {
                if (d[1] == 0)
                    return Long(0x08, Encoding.ASCII.GetBytes(Cik));
                if (d[1] == 1)
                {
                    Cik = Encoding.ASCII.GetString(d, 2, d.Length - 2);
                    return Ack;
                }
                return Long(0x08, Encoding.ASCII.GetBytes("vendor:\"" + Vendor + "\";model:\"BS2-P\";sn:\"" + Serial + "\""));
            }
            return Ack;
        }

        /// <summary>One row of the RF queue: index, frame length, busy flag, retries, rssi, frame.</summary>
        private byte[] DumpRow(int index)
        {
            byte[] rf = index < RfQueue.Count ? RfQueue[index] : new byte[10];
            return new byte[] { (byte)index, (byte)rf.Length, (byte)(index < RfQueue.Count ? 1 : 0), 0, 0 }.Concat(rf).ToArray();
        }

        private void RunTimeline()
        {
            if (_start == null)
                return;
            double ms = (DateTime.Now - _start.Value).TotalMilliseconds;
            foreach (Tuple<int, string[]> e in _timeline.Where(x => x.Item1 <= ms).ToList())
            {
                _timeline.Remove(e);
                Dictionary<string, string> a = Args(string.Join(" ", e.Item2));
                SimDetector d = Find(Mac(a["mac"]));
                if (e.Item2.Contains("remove"))
                {
                    d.Removed = true;
                    _uplink.Enqueue(Long(0x03, new byte[] { 2, 9 })); // tells the program to reset its list
                }
                if (a.ContainsKey("status"))
                {
                    d.Status = (byte)Num(a["status"]);
                    d.Reported = false;
                }
            }
        }

        // ---- radio --------------------------------------------------------------------------

        public static byte[] MacBytes(int mac)
        {
            return new[] { (byte)(mac >> 16), (byte)(mac >> 8), (byte)mac };
        }

        /// <summary>
        /// The CRC of the radio frames: CRC-16 with the reflected polynomial 0x8408 from 0xFFFF,
        /// the register bit-reversed at the end.
        /// </summary>
        public static ushort Crc(byte[] b, int start, int end)
        {
            ushort crc = 0xFFFF;
            for (int i = start; i < end; i++)
            {
                crc ^= b[i];
                for (int k = 0; k < 8; k++)
                    crc = (ushort)((crc & 1) != 0 ? (crc >> 1) ^ 0x8408 : crc >> 1);
            }
            ushort r = 0;
            for (int k = 0; k < 16; k++)
                if ((crc & (1 << k)) != 0) r |= (ushort)(0x8000 >> k);
            return r;
        }

        /// <summary>A long radio frame from a detector: info, MAC, count, length, CRCs, SRSSI, data.</summary>
        public static byte[] RfFrame(int typ, SimDetector d, byte[] data)
        {
            byte[] f = new byte[10 + data.Length];
            f[0] = (byte)(0x40 | typ);
            Buffer.BlockCopy(MacBytes(d.Mac), 0, f, 1, 3);
            f[4] = d.MsgCnt++;
            f[5] = (byte)data.Length;
            f[6] = (byte)Crc(f, 0, 6);
            f[9] = 90;
            Buffer.BlockCopy(data, 0, f, 10, data.Length);
            ushort c = Crc(f, 9, 10 + data.Length);
            f[7] = (byte)(c >> 8);
            f[8] = (byte)c;
            return f;
        }

        /// <summary>Sends up to four queued frames; the detectors' answers go up with the next polls.</summary>
        private void Radio()
        {
            for (int n = 0; n < 4 && RfQueue.Count > 0; n++)
            {
                byte[] rf = RfQueue[0];
                RfQueue.RemoveAt(0);
                if (rf.Length < 10 || (byte)Crc(rf, 0, 6) != rf[6])
                    continue;
                SimDetector d = Find((rf[1] << 16) | (rf[2] << 8) | rf[3]);
                if (d == null || d.Removed)
                    continue;
                byte[] data = rf.Skip(10).Take(rf[5]).ToArray();
                byte[] answer = Receive(d, rf[0] & 0x0F, data);
                if (answer != null)
                    _uplink.Enqueue(Long(0x0C, new byte[] { (byte)(RfQueueSize - RfQueue.Count) }.Concat(answer).Concat(new byte[] { 95 }).ToArray()));
            }
        }

        private const int GetPage = 2, SetParamByUid = 3, ServiceMsg = 1, Fw = 5;

        /// <summary>What a detector does with a radio frame, and its answer frame if any.</summary>
        private byte[] Receive(SimDetector d, int typ, byte[] data)
        {
            switch (typ)
            {
                case GetPage:
                    byte[] page;
                    if (data.Length > 0 && d.Pages.TryGetValue(data[0], out page))
                        return RfFrame(GetPage, d, new[] { data[0] }.Concat(page).ToArray());
                    break;
                case SetParamByUid:
                    if (data.Length >= 6)
                        d.Params[(data[0] << 8) | data[1]] = (data[2] << 24) | (data[3] << 16) | (data[4] << 8) | data[5];
                    break;
                case Fw:
                    int nr = (data[0] << 8) | data[1];
                    if (d.Lose.Remove(nr))
                        break;
                    d.Firmware[nr] = data.Skip(2).ToArray();
                    break;
                case ServiceMsg:
                    if (data.Length > 0 && data[0] == 5) // reset swap: ready for a new image
                    {
                        d.Firmware.Clear();
                        d.FirmwareLoaded = false;
                        return RfFrame(ServiceMsg, d, new byte[] { 5 });
                    }
                    if (data.Length > 0 && data[0] == 6) // load if complete: report the gaps, or take it
                    {
                        int last = d.Firmware.Count > 0 ? d.Firmware.Keys.Max() : -1;
                        List<int> missing = Enumerable.Range(0, last + 1).Where(i => !d.Firmware.ContainsKey(i)).ToList();
                        if (missing.Count == 0)
                        {
                            d.FirmwareLoaded = true;
                            return RfFrame(ServiceMsg, d, new byte[] { 6 });
                        }
                        List<byte> r = new List<byte> { 7, 0, 0, (byte)(missing.Count >> 8), (byte)missing.Count };
                        foreach (int m in missing)
                            r.AddRange(new[] { (byte)(m >> 8), (byte)m });
                        return RfFrame(ServiceMsg, d, r.ToArray());
                    }
                    break;
            }
            return null;
        }
    }
}
