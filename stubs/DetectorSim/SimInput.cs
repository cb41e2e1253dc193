// Stand-in for road-traffic detectors (no device is rebuilt): the input file that describes the
// simulated detectors, their parameter pages and the traffic they report. Values written by the
// program and uploaded firmware are kept in these objects and saved back with Save().
using System.Collections.Generic;
using System.IO;
using System.Web.Script.Serialization;

namespace DetectorSim
{
    public class SimInput
    {
        /// <summary>Password of the remote site (TCP relay) login.</summary>
        public string password = "";
        /// <summary>Milliseconds a detector waits before it answers on the serial line.</summary>
        public int turnaroundMs = 20;
        /// <summary>Ports of the remote site; the serial pseudo-terminal carries the first one.</summary>
        public List<SimPort> ports = new List<SimPort>();

        public static SimInput Load(string path)
        {
            return Parse(File.ReadAllText(path));
        }

        public static SimInput Parse(string json)
        {
            var ser = new JavaScriptSerializer();
            ser.MaxJsonLength = int.MaxValue;
            return ser.Deserialize<SimInput>(json);
        }

        public void Save(string path)
        {
            var ser = new JavaScriptSerializer();
            ser.MaxJsonLength = int.MaxValue;
            lock (this)
                File.WriteAllText(path, ser.Serialize(this));
        }
    }

    public class SimPort
    {
        public string name = "COM1";
        /// <summary>Milliseconds between the TLS traffic polls of a simulated primary (outstation)
        /// on the serial line; 0 = no primary. Its requests and the answers are what a passive
        /// listener on the bus sees. It may be changed while the simulator runs.</summary>
        public int primaryPollMs = 0;
        public List<SimDetector> detectors = new List<SimDetector>();
    }

    public class SimDetector
    {
        public int address = 1;
        // boot header
        public int bhVersion = 2;
        public int noise = 0;
        public int hwid = 1;
        public int family = 0;
        public int type = 0;
        public int customer = 0;
        public int year = 20;
        public int week = 1;
        public int index = 1;
        // application (firmware) information
        public string typeName = "DET";
        public int fwVersion = 100;
        public int fwRevision = 0;
        public int pdid = 1;
        public int minDetSoftVersion = 4;
        public int commissioned = 0;
        public string siteName = "";
        public List<SimPage> pages = new List<SimPage>();
        // TLS
        public int status = 0;
        public long counter = 0;
        public int vehiclesPerFrame = 1;
        public List<SimVehicle> traffic = new List<SimVehicle>();
        /// <summary>Firmware written by the boot handler: address (hex) → data (hex).</summary>
        public Dictionary<string, string> firmware = new Dictionary<string, string>();
        /// <summary>The camera's picture (an image file, base64) that the picture request (0x55) sends in packets.</summary>
        public string picture = "";
    }

    public class SimPage
    {
        public int number;
        public int id;
        public int attribute;
        public string name = "";
        public List<SimParam> @params = new List<SimParam>();
    }

    public class SimParam
    {
        public int id;
        public string name = "";
        /// <summary>uchar, char, ushort, short, ulong, long, bit or uchar[]</summary>
        public string type = "uchar";
        /// <summary>bit 0 customer write, 1 customer read, 2 tech write, 3 tech read, 4 dev write, 5 dev read</summary>
        public int permissions = 0x3F;
        public int unit;
        public int decimals;
        public bool isVolatile;
        public long min;
        public long max = 255;
        public long @default;
        public long value;
        /// <summary>Array parameters: length in bytes and the bytes as hex.</summary>
        public int length;
        public string bytes = "";
        /// <summary>Bit parameters: the host parameter and the bit position.</summary>
        public int bitSource;
        public int bitPosition;
        /// <summary>Optional scaling (multiplier, divisor, offset).</summary>
        public int[] scale;
        /// <summary>Optional graph info (attribute, position, scale).</summary>
        public int[] graph;
        /// <summary>Optional edit interface (id, type, value).</summary>
        public int[] edit;
    }

    public class SimVehicle
    {
        public int speed;
        public int @class;
        public int occupancy;
        public int gap;
        public int length = -1;
        public int distGap;
    }
}
