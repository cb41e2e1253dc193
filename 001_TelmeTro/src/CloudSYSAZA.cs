/*
 * Represents one traffic counter reached through a cloud device and turns its stored cloud records
 * into vehicle records. GetHistoricValues fetches records over a slightly widened window and has
 * ExtractVehicleRecords decode each one into rows read against a column-name list. It then fills
 * missing occupancy and time gaps, shifts rows that crossed midnight, and trims the result to the
 * requested window. Live data goes out through ProcessNewTrafficData and SYSAZAUpdate. Renaming
 * and location calls look up the parent device by _parentRID, using the same SetPODLocation and
 * GetPODLocation calls as CloudPOD.
 */
using LorbeTec;
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using IxviRen;


namespace TelmeTro
{
    /// <summary>
    /// Traffic counter reached through the cloud. Vehicle records come from stored cloud records
    /// and status changes are passed on through SYSAZAUpdate.
    /// </summary>
    public class CloudSYSAZA : Dataport, ITrafficDetector
    {
        /// <summary>
        /// These are the suffixes appended to the zero-padded alias by the three alias properties
        /// below.
        /// </summary>
        private const string cTrafficDataLabel = "_trafficData";
        private const string cTrafficParamLabel = "_param";
        private const string cTrafficDataDescriptorLabel = "_trafficDataDesc";

        private string _headerRow;
        private SYSAZAStatusByte _statusByte;
        private Location _location;
        private GPSData _latlongrot;
        private bool firstUpdate = true;
        /// <summary>
        /// Maps the P column's text to a lane position; the constructor fills it with exactly L, M
        /// and R.
        /// </summary>
        private Dictionary<string, VehiclePosition> VehiclePositionFromStringValue;

        public event SYSAZAUpdateDelegate SYSAZAUpdate;

        public Dictionary<string, string> properties { get; set; }
        public SYSAZAStatusByte SYSAZAStatus 
        {
            get { return _statusByte; }
        }
        public Location location
        {
            get { return _location; }
        }
        public GPSData LatLongRot
        {
            get { return _latlongrot; }
        }
        public string mac
        {
            get { return this._alias.ToLower(); } //SYSAZA alias is the MAC address of the device.
        }
        public string Name
        {
            get { return this._name; }
        }
        public string TrafficData_Alias
        {
            // The alias must be decimal digits, else this throws FormatException; alias 7 gives
            // "007__trafficData", where one underscore comes from the format and one from the
            // label.
            get { return string.Format("{0:D3}_{1}", Convert.ToInt32(_alias), cTrafficDataLabel); }
        }
        public string TrafficParam_Alias
        {
            // Same pattern, so alias 7 gives "007__param".
            get { return string.Format("{0:D3}_{1}", Convert.ToInt32(_alias), cTrafficParamLabel); }
        }
        public string TrafficDescriptor_Alias
        {
            // Same pattern, so alias 7 gives "007__trafficDataDesc".
            get { return string.Format("{0:D3}_{1}", Convert.ToInt32(_alias), cTrafficDataDescriptorLabel); }
        }
        public bool HasValidGPSData
        {
            get
            {
                return   (_latlongrot.Latitude != 0.0) || (_latlongrot.Longitude != 0.0);
            }
        }


        public CloudSYSAZA(CloudDevice dev, string name, string alias, string rid)
            : base(dev, name, alias, rid)
        {
            VehiclePositionFromStringValue = new Dictionary<string, VehiclePosition>();
            VehiclePositionFromStringValue.Add("L", VehiclePosition.Left);
            VehiclePositionFromStringValue.Add("M", VehiclePosition.Middle);
            VehiclePositionFromStringValue.Add("R", VehiclePosition.Right);

            _statusByte = new SYSAZAStatusByte();
            _location = Location.Cloud;
            _latlongrot = new GPSData();
        }


   
        /// <summary>
        /// The event receives the headerRow argument. Nothing is raised
        /// when no handler is attached, and firstUpdate then stays true.
        /// </summary>
        public void ProcessNewTrafficData(string headerRow, string[] data)
        {
            if (SYSAZAUpdate != null)
            {
                // The third event argument is always null here.
                SYSAZAUpdate(this, new CloudTrafficData(headerRow, data), null);
                firstUpdate = false;
            }
        }


        public void Rename(string newName)
        {
            CloudSingleton.GetCloudInterface().FindDeviceByRID(_parentRID).RenameSYSAZA1(this._alias, newName);
        }


        public void SaveLocation(double Lat, double Long, Int16 rot)
        {
            CloudSingleton.GetCloudInterface().FindDeviceByRID(_parentRID).SetPODLocation(this.mac, Lat.ToString(), Long.ToString(), rot.ToString());
        }

        public bool GetGPSData()
        {
            // Keeps the cached position unless the fetched one has a nonzero coordinate, and
            // reports which case happened.
            GPSData tempdata = CloudSingleton.GetCloudInterface().FindDeviceByRID(_parentRID).GetPODLocation(this.mac);
            if ((tempdata.Latitude != 0.0) || (tempdata.Longitude != 0.0))
            {
                this._latlongrot = tempdata;
                return true;
            }
            else
            {
                return false;
            }
        }

        public VehicleRecord[] GetHistoricValues(DateTime startTime, DateTime endTime)
        {
           
            List<VehicleRecord> vrs = new List<VehicleRecord>();
            List<int> removeIndexes = new List<int>();
            // The query end is widened by ten minutes so that records stored shortly after endTime
            // are fetched too; rows outside the window are dropped below by their own timestamps.
            JArray result = GetRecords(startTime, endTime + TimeSpan.FromMinutes(10), Int32.MaxValue);
            for (int n = 0; n < result.Count; n++)
            {
                vrs.AddRange(ExtractVehicleRecords(result[n]));
            }
            for (int n = 0; n < vrs.Count; n++)
            {
                // A value of -1 marks a missing field. Occupancy is then length over speed, so
                // length 4.5 (raw 45) at speed 30 gives 0.15; a zero speed is skipped, which
                // avoids a division by zero.
                if (vrs[n].occupancy == -1f && vrs[n].speed >0f) 
                {
                    vrs[n].occupancy = vrs[n].length / vrs[n].speed;
                }
                // A gap is derived only between consecutive counter values. If the previous row is
                // at 10:00:00 and this one at 10:00:05 with occupancy 0.5, the gap is 4.5 seconds;
                // it uses this row's occupancy, which may have just been derived.
                if (n >=1 && vrs[n].timegap == -1f && vrs[n].LifetimeVehicleCounter == (vrs[n - 1].LifetimeVehicleCounter + 1))
                {
                    vrs[n].timegap = Convert.ToSingle((vrs[n].timestamp - (vrs[n - 1].timestamp + TimeSpan.FromSeconds(vrs[n].occupancy))).TotalSeconds);
                }
                // A rising counter with a falling time is taken as a midnight crossing, since rows
                // of one record share one date, so 23:59:50 followed by 00:00:10 moves the second
                // row a day on. Because each previous row is already shifted, the following rows
                // of that batch move too.
                if (n >= 1 && vrs[n].LifetimeVehicleCounter > vrs[n - 1].LifetimeVehicleCounter && vrs[n].timestamp < vrs[n - 1].timestamp)
                {
                    vrs[n].timestamp = vrs[n].timestamp.AddDays(1);
                }
                // Checked after the day roll-over, by the full date and time.
                if (vrs[n].timestamp < startTime || vrs[n].timestamp > endTime)
                {
                    removeIndexes.Add(n);
                }
            }
            // Removes from the highest index down so earlier removals do not shift later indexes.
            // Each index is added at most once, so no extra record is dropped.
            for (int n = removeIndexes.Count-1; n >= 0; n--)
            {
                vrs.RemoveAt(removeIndexes[n]);
            }

            return vrs.ToArray();
            
        }

        public VehicleRecord[] ExtractVehicleRecords(JToken element)
        {
            var vrs = new List<VehicleRecord>();
          	// The element must be a two-item array: epoch seconds as text, then a JSON string
          	// holding the record body.
          	var args = (JArray)element;
          	//Convert the Epoch time into a normal time
            var timestamp = UnixTime.FromUnixTime(Convert.ToInt64(args[0].ToString()));
            timestamp = timestamp.ToLocalTime();
            JObject json = JObject.Parse(args[1].ToString());
            string m = ((string)json.SelectToken("date.m"));
            string y = ((string)json.SelectToken("date.y"));
            string d = ((string)json.SelectToken("date.d"));
            int Year = Convert.ToInt32(y);
            // Year values below 2000 have 2000 added before the record date is built from date.y,
            // date.m and date.d.
            if (Year < 2000) Year += 2000;
            var datestamp = new DateTime(Year, Convert.ToInt32(m), Convert.ToInt32(d));
            string dataVar = ((string)(json.SelectToken("trafficDataDesc") as JArray)[0]);
            // The second item of trafficDataDesc lists the column names; each trafficData row is
            // an array of strings matched to them by position.
            string[] varNames = (string[])((JContainer)json.SelectToken("trafficDataDesc") as JArray)[1].ToObject(typeof(string[]));
            var trafficData = json.SelectToken("trafficData") as JArray;
            for (var i = 0; i < trafficData.Count; i++)
            {
                var record = new VehicleRecord();
                // Every row starts at midnight of the record date with an Unknown position. H, M
                // and S add onto that time, so names H,M,S,V with values 13,5,20,42 give 13:05:20
                // and speed 42.
                record.timestamp = datestamp;
                record.position = VehiclePosition.Unknown;
                var row = (string[])(trafficData[i] as JArray).ToObject(typeof(string[]));
                // Columns beyond the shorter of the row and the name list are ignored, as are
                // names not listed below.
                for (var j = 0; j < row.Length && j < varNames.Length; j++)
                {
                    switch (varNames[j])
                    {
                        case "H": 
                            record.timestamp += TimeSpan.FromHours(Convert.ToInt32(row[j])); break;
                        case "M":
                            record.timestamp += TimeSpan.FromMinutes(Convert.ToInt32(row[j])); break;
                        case "S": 
                            record.timestamp += TimeSpan.FromSeconds(Convert.ToInt32(row[j])); break;
                        case "V": 
                            record.speed = Convert.ToInt32(row[j]); break;
                        case "L": 
                            // Length is scaled down by 10 and the G and O columns by 100, so "250"
                            // in G gives 2.5.
                            record.length = Convert.ToSingle(row[j]) / 10.0f; break;
                        case "C": 
                            // Both C and LTC fill the counter; if a row has both, the later column
                            // wins.
                            record.LifetimeVehicleCounter = Convert.ToUInt32(row[j]); break;
                        case "CL" : 
                            record.classID = Convert.ToInt32(row[j]); break;
                        case "G" : 
                            record.timegap = Convert.ToSingle(row[j])/100.0f; break;
                        case "O": 
                            record.occupancy = Convert.ToSingle(row[j]) / 100.0f; break;
                        case "P": 
                            // Any value other than L, M or R throws KeyNotFoundException.
                            record.position = VehiclePositionFromStringValue[row[j]]; break;
                        case "STAT": 
                            record.statByte = Convert.ToUInt32(row[j]); break;
                        case "LTC": 
                            record.LifetimeVehicleCounter = Convert.ToUInt32(row[j]); break;
                    }
                }
                vrs.Add(record);
            }
            return vrs.ToArray();
        }

        /// <summary>
        /// Orders counters by _name with the culture-sensitive String.Compare, the same way
        /// CloudPOD's comparer does.
        /// </summary>
        public class SYSAZAComparer : IComparer<CloudSYSAZA>
        {
            public int Compare(CloudSYSAZA x, CloudSYSAZA y)
            {
                var a = x;
                var b = y;
                return String.Compare(a._name, b._name);
            }
        }

    }
}
