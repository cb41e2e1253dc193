using System;
using System.Net;
using LorbeTec;
using Newtonsoft.Json.Linq;

namespace TelmeTro
{
    /// <summary>
    /// One data source of a cloud device, known by its resource ID and its alias on the device.
    /// Base of CloudPOD and CloudSYSAZA.
    /// </summary>
    public class Dataport : IRawJson
    {
        protected internal string _name;
        protected internal string _alias;
        protected internal string _parentRID;
        /// <summary>Latest value of the data source parsed as JSON, or null.</summary>
        protected internal JObject _rawJDescriptor;
        protected CloudDevice _owner;
        string _rid;
        string _rawJson;

        public Dataport(CloudDevice dev, string name, string alias, string rid)
        {
            _owner = dev;
            _name = name;
            _alias = alias;
            _rid = rid;
            _parentRID = dev.ResourceID;
        }

        public string name { get { return _name; } }
        public string Alias { get { return _alias; } }
        public string ResourceID { get { return _rid; } }
        public string ParentCIK { get { return _owner.key; } }
        public CloudDevice owner { get { return _owner; } }
        public string ownerName { get { return _owner.name; } }

        /// <summary>
        /// The data source record of the Portals API; setting it also parses its latest value.
        /// </summary>
        public string RawJson
        {
            get { return _rawJson; }
            set
            {
                _rawJson = value;
                try { _rawJDescriptor = JObject.Parse((string)JToken.Parse(value).SelectToken("data[0][1]")); }
                catch (Exception) { _rawJDescriptor = null; }
            }
        }

        /// <summary>Latest value; setting it writes the new value to the cloud.</summary>
        public string Value
        {
            get
            {
                JArray latest = JArray.Parse(HttpHelper.GetResponseFromHttpGet((HttpWebRequest)WebRequest.Create(Properties.TelmeTroSettings.Default.PortalsApiUrl + "data-sources/" + _rid + "/data")));
                return latest.Count > 0 ? latest[0][1].ToString() : null;
            }
            set { _owner.WriteValueToDataport(this, value); }
        }

        /// <summary>
        /// Values stored between from and to, oldest first, at most limit of them; each element is
        /// [unix seconds, value].
        /// </summary>
        public JArray GetRecords(DateTime from, DateTime to, int limit)
        {
            string query = string.Format("?starttime={0}&endtime={1}&limit={2}&sort=asc", UnixTime.ToUnixTime(from), UnixTime.ToUnixTime(to), limit);
            return JArray.Parse(HttpHelper.GetResponseFromHttpGet((HttpWebRequest)WebRequest.Create(Properties.TelmeTroSettings.Default.PortalsApiUrl + "data-sources/" + _rid + "/data" + query)));
        }

        /// <summary>First and last time stored (UTC) and the number of values.</summary>
        public DataportStorageDetails GetDataportStorageDetails()
        {
            JToken storage = JToken.Parse(HttpHelper.GetResponseFromHttpGet((HttpWebRequest)WebRequest.Create(Properties.TelmeTroSettings.Default.PortalsApiUrl + "data-sources/" + _rid))).SelectToken("info.storage");
            DataportStorageDetails details = new DataportStorageDetails();
            details.numOfEntries = (long)storage["count"];
            details.begin = UnixTime.FromUnixTime((long)storage["first"]);
            details.end = UnixTime.FromUnixTime((long)storage["last"]);
            return details;
        }

        public override string ToString()
        {
            return _name;
        }
    }
}
