/*
 * Holds one cloud portal and the CloudDevice objects under it, talking to the portals API whose
 * base URL comes from settings. getDevices swaps in a freshly fetched device list and raises
 * DeviceRemovedFromPortal for each old entry and DeviceAddedToPortal for each new one, while
 * AddDevice, AddNewDevice and DeleteDevice change the list one device at a time and raise the
 * matching event. A timer wakes repeatedly and checks one device per tick in turn, passing its
 * status and key to HandleNewStatus. Stop disables that timer and ends long polling on every
 * listed device.
 */
using System.Net;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using LorbeTec;

namespace TelmeTro
{
    /// <summary>
    /// Also exposes its raw JSON, name and resource ID through IRawJson.
    /// </summary>
    public class Portal : IRawJson
    {
        public delegate void DeviceAddedToPortalDelegate(object sender, CloudDevice device);
        public delegate void DeviceRemovedFromPortalDelegate(object sender, CloudDevice device);

        public event DeviceAddedToPortalDelegate DeviceAddedToPortal;
        public event DeviceRemovedFromPortalDelegate DeviceRemovedFromPortal;

        string _name, _rid, _cik, _role, _domain;
        string _id, _rawJson;
        List<CloudDevice> _deviceList;
        /// <summary>
        /// Drives the round-robin status check in TimerExpired; it is armed in the constructor and
        /// re-armed at the end of every tick.
        /// </summary>
        SelbeFenTimer _timer;
        /// <summary>
        /// Position of the device last checked; it is advanced before use, so the first tick checks
        /// index 1 (or 0 when the list holds one device).
        /// </summary>
        int _activationStatusCheckIndex;

        public string name { get { return _name; } }
        public string ResourceID { get { return _rid; } }
        public string portalID { get { return _id; } }  
        /// <summary>
        /// The key is fetched on first read and cached; if the fetch yields null, the next read
        /// fetches again.
        /// </summary>
        public string CIK
        {
            get
            {
                if (_cik == null)
                {
                    // try and obtain the API key
                    _cik = getKeyOfPortal();
                }
                return _cik;
            }
        }
        public string Role { get { return _role; } }
        public string Domain { get { return _domain; } }
        public string ID { get { return _id; } }
        public string RawJson { get { return _rawJson; } }
        public List<CloudDevice> DeviceList { get { return _deviceList; } }

        public Portal(string pName, string pRid, string pID, string Json)
        {
            _deviceList = new List<CloudDevice>();
            _name = pName;
            _rid = pRid;
            _id = pID;
            _rawJson = Json;
            _cik = null;
            _role = null;
            _domain = null;


            // The first tick comes 20 units after construction; later ticks use the longer delay
            // set in TimerExpired.
            _timer = new SelbeFenTimer(this.TimerExpired);
            _timer.ExpireIn(20);
        }

        void TimerExpired(object state)
        {
            // With no devices nothing is requested, but the timer is still re-armed below so
            // polling resumes once devices appear.
            if ((_deviceList != null) && (_deviceList.Count > 0))
            {
                _activationStatusCheckIndex++;
                // Wraps to 0 at the end, and also covers a list that has shrunk since the last
                // tick; with three devices the order runs 1, 2, 0, 1, ...
                if (_activationStatusCheckIndex >= _deviceList.Count) { _activationStatusCheckIndex = 0; }
                CloudDevice device = _deviceList[_activationStatusCheckIndex];
               
                // A failed request or a missing token is logged and skipped, so one bad device
                // does not stop the cycle.
                try
                {
                    string json = HttpHelper.GetResponseFromHttpGet((HttpWebRequest)WebRequest.Create(Properties.TelmeTroSettings.Default.PortalsApiUrl + "devices/" + _deviceList[_activationStatusCheckIndex].ResourceID));
                    JObject jit = JObject.Parse(json);
                    string statustr = jit.SelectToken("info.basic.status").ToObject<string>();
                    string cik = jit.SelectToken("info.key").ToObject<string>();
                    device.HandleNewStatus(statustr, cik);
                }
                catch (Exception ex)
                {
                    LogSystem.AddToLog(new LogEntry(Severity.FAIL, "Portals.TimerExpired", "Exception occured: " + ex.Message));
                }

            }
            // The delay varies between 20000 and 39980 with the clock's millisecond; for example,
            // millisecond 500 gives 20000 + 10000 = 30000.
            _timer.ExpireIn(20000 + (DateTime.Now.Millisecond * 20));
        }

        public void getDevices()
        {
            // Removal events go out for every current device before the new list is fetched.
            foreach (var CD in _deviceList)
            {
                if (DeviceRemovedFromPortal != null)
                {
                    DeviceRemovedFromPortal(this, CD);
                }
            }

            List<CloudDevice> cdlist = new List<CloudDevice>();
            foreach (JToken jsondevice in JArray.Parse(HttpHelper.GetResponseFromHttpGet((HttpWebRequest)WebRequest.Create(Properties.TelmeTroSettings.Default.PortalsApiUrl + "portals/" + _id.ToString() + "/devices"))))
            {
                CloudDevice cd = new CloudDevice(this, jsondevice);
                cdlist.Add(cd);         
            }

            foreach (var CD in cdlist)
            {
                if (DeviceAddedToPortal != null)
                {
                    DeviceAddedToPortal(this, CD);
                }
            }

            // Assigned only after the added events, so while those handlers run, DeviceList still
            // returns the previous list.
            _deviceList = cdlist;

        }


        internal  JArray GetMultipleDevicesDetails(List<string> deviceIDList)
        {
            // The IDs become a compact JSON array with the quotes stripped, so ["a","b"] becomes
            // [a,b], which is appended to the URL path.
            JArray jar = new JArray(deviceIDList.ToArray());
            string id_list = jar.ToString(Newtonsoft.Json.Formatting.None).Replace("\"", "");
            string JsonString = HttpHelper.GetResponseFromHttpGet((HttpWebRequest)WebRequest.Create(Properties.TelmeTroSettings.Default.PortalsApiUrl + "users/_this/devices/" + id_list));
            return JArray.Parse(JsonString);

        }

        /// <summary>
        /// Reads info.key from the portal's own record; CIK uses this for its lazy fetch.
        /// </summary>
        internal string getKeyOfPortal()
        {
            string response = HttpHelper.GetResponseFromHttpGet((HttpWebRequest)WebRequest.Create(Properties.TelmeTroSettings.Default.PortalsApiUrl + "portals/" + _id));
            dynamic item = JToken.Parse(response);                 
            return (string)item.info.key;       
        }

        /// <summary>
        /// Ordinal string comparison; returns the first match, or null when none matches.
        /// </summary>
        public CloudDevice FindDeviceByRID(string rid)
        {
            for (int i = 0; i < _deviceList.Count; i++ )
            {
                if (string.Compare(_deviceList[i].ResourceID, rid) == 0)
                {
                    return _deviceList[i];
                }
            }
            return null;
        }

        internal void AddDevice(CloudDevice cdev)
        {
            // A device whose ResourceID is already listed is ignored and raises no event.
            if (FindDeviceByRID(cdev.ResourceID) == null)
            {
                _deviceList.Add(cdev);
                if (DeviceAddedToPortal != null)
                {
                    DeviceAddedToPortal(this, cdev);
                }
            }
        }

            public CloudDevice AddNewDevice(string sn, string password, string name, string hardwareVersion, string firmwareVersion, string model)
            {
                // A leading "0x" is dropped, so "0x1A2B" is registered as "1A2B".
                if (sn.StartsWith("0x")) { sn = sn.Substring(2); };
                string content = HttpHelper.GetResponseFromHttpPost((HttpWebRequest)WebRequest.Create(Properties.TelmeTroSettings.Default.PortalsApiUrl + "portals/" + _id + "/devices"), "{\"type\":\"vendor\", \"model\":\"" + model + "\", \"sn\":\"" + sn + "\", \"vendor\":\"traffic\"}");
                // A null response returns null without creating or listing a device.
                if(content != null)// all went well
                {
                    var o2 = Newtonsoft.Json.Linq.JToken.Parse(content);
                    CloudDevice cdev = new CloudDevice(this, o2);
                        
                        cdev.SerialNumber = sn;
                        cdev.Rename(name);
                        // AddDevice raises DeviceAddedToPortal, so the device is named and given
                        // its serial before handlers see it.
                        this.AddDevice(cdev);
                        return cdev;
                    
                }
                return null;


        }

            /// <summary>
            /// Blocks on the platform's wait call for the resource, using the portal's CIK and the
            /// given timeout.
            /// </summary>
            internal string  readWithTimeout(string ResourceID, int timeout_ms)
        {    
            string retmsg = "error";
             CloudSingleton cs = CloudSingleton.GetCloudInterface();

            Dictionary<string, Object> param = new Dictionary<string, object>();
            param.Add("timeout", timeout_ms);

            var result = cs.OnePlatform.wait(this.CIK, ResourceID, param);

            if (result.status == clronep.Result.OK)
                {
                    // On OK the message is read as a JSON array and its second element is returned
                    // as text.
                    retmsg = Newtonsoft.Json.JsonConvert.DeserializeObject<Object[]>(result.message)[1].ToString();
                }
                else if (result.status == clronep.Result.FAIL)
                {
                    // On FAIL the raw message is returned; any other status leaves the "error"
                    // default.
                    retmsg = result.message;
                }
            
                return retmsg;
        }

            public string Rename(string newName)
        {
            return CloudSingleton.GetCloudInterface().RenamePortal(this.ID, newName);
        }

            string GetPortalID()
            {
                CloudSingleton cs = CloudSingleton.GetCloudInterface();

                try
                {
                    return cs.GetIDOfPortal();
                }
                catch (Exception ex)
                {
                    // On an exception the exception's message text is returned in place of an ID.
                    return ex.Message;
                }
            }
                   


        internal bool DeleteDevice(CloudDevice device)
        {
            bool rv = false;
            var resp = HttpHelper.GetResponseFromHttpDelete((HttpWebRequest)WebRequest.Create(Properties.TelmeTroSettings.Default.PortalsApiUrl + "devices/" + device.ResourceID.ToString()));
           
            // Only OK or NoContent counts as deleted; any other status leaves the list untouched
            // and returns false.
            if ((resp.StatusCode == HttpStatusCode.OK) || (resp.StatusCode == HttpStatusCode.NoContent))
            {
                // The event fires and true is returned only if the device was actually in the
                // list.
                bool success = _deviceList.Remove(device);
                if ((success) && (DeviceRemovedFromPortal != null)) 
                {
                    DeviceRemovedFromPortal(this, device);
                }
                rv = success;
            }
            return rv;      
        }

        internal void Stop()
        {
           
            // Disabled before disposing, so the timer is stopped when it is released.
            _timer.Change(-1, -1);
            _timer.Dispose();

            for (int i = 0; i < _deviceList.Count; i++)
            {
                // Ends long polling on each listed device, passing null as its argument.
                _deviceList[i].EndLongPolling(null);
            }
        }

        public override string ToString()
        {
            return name;
        }

    }
}
