/*
 * Represents one cloud base station and keeps local maps of its data sources, its parking
 * occupancy detectors (PODs) keyed by ID, and its traffic detectors keyed by RS485 ID. It is built
 * from a portal JSON entry. getDataports then fetches the station's data sources over HTTP and
 * reconciles the detector maps, raising ResourceAdded, ResourceChanged and ResourceRemoved.
 * BeginLongPolling starts one BackgroundWorker per data source alias; each worker long-polls its
 * source, routes "_status" values into POD states and "_output" values into traffic detectors and
 * the caller's callback, and re-reads "_status" after each round. Commands such as adding,
 * renaming or deleting PODs and firmware messages are posted as JSON to the "_input" data source,
 * so that alias must be loaded before they are used.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;

using LorbeTec;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using clronep;


namespace TelmeTro
{
    /// <summary>
    /// Implements IBaseStation and IRawJson; the raw JSON text of the portal entry it was built
    /// from is kept in _rawJson and returned by RawJson.
    /// </summary>
    public class CloudDevice : IBaseStation, IRawJson
    {
        //gibt es in der Cloud, Station wird von Exosite als DEVICE bezeichnet!
        public struct CloudJobListDetails
        {
            /// <summary>
            /// Entries are kept in the order the message queue metadata lists them; OptimizeJobList
            /// treats each one as "id:name".
            /// </summary>
            public List<string> JobList;
            /// <summary>
            /// GetJobListDetails sets this to -1 when the ID part of the current job can't be
            /// parsed; it stays 0 when no job list was read.
            /// </summary>
            public int currentJobID;
            public string currentJobName;
            /// <summary>
            /// Zero when JobList is null, so loops bounded by it run no times on a struct that was
            /// never filled.
            /// </summary>
            public int numberOfJobs
            {
                get
                {
                    if (JobList == null) return 0;
                    else return JobList.Count;
                }
            }

            /// <summary>
            /// Lists the current job and then each queued entry with a two-digit index; for
            /// example, current ID 3 and name park print "Current Job: 03, park", followed by one
            /// "Queue [00]" style line per entry.
            /// </summary>
            public override string ToString()
            {
                StringBuilder b = new StringBuilder(string.Format("Job List:{0}", System.Environment.NewLine));
                try
                {
                    b.Append(string.Format("Current Job: {0}, {1}{2}", currentJobID.ToString("D2"), currentJobName, System.Environment.NewLine));
                    for (int i = 0; i < numberOfJobs; i++)
                    {
                        b.Append("Queue [" + i.ToString("D2") + "]  " + JobList[i] + System.Environment.NewLine);
                    }
                }
                catch (Exception ex)
                {
                    // Any exception while formatting is caught and its message appended after the
                    // heading, so ToString itself does not throw.
                    b.Append("Joblist empty:" + System.Environment.NewLine + ex.Message);
                }
                return b.ToString();
            }
        }

        /// <summary>
        /// Used for long-poll callbacks, which receive the raw value read from a data source, and
        /// also for DeviceDataArrived, which receives "name;value" strings.
        /// </summary>
        public delegate void ReceiveAndDispatchLongPollInfoDelegate(object sender, string message);
        /// <summary>
        /// Also used for ResourceChanged and ResourceRemoved; the argument is the CloudPOD or
        /// CloudSYSAZA that the change concerns.
        /// </summary>
        public delegate void ResourceAddedDelegate(object sender, Dataport rid);
        public delegate void DeviceNameChangedDelegate(object sender, string newName);
        /// <summary>
        /// getDataports raises this with value -1 and remainder 0 when it finishes.
        /// </summary>
        public delegate void ProgressUpdateDelegate(object sender, int value, int remainder);
        public delegate void StatusUpdateDelegate(object sender, BS2StatusUpdate update);
        public delegate void InfoReceivedHandler(object sender, string value);


        /// <summary>
        /// Mirrors the portal's info.basic.status string. HandleNewStatus compares the lowercased
        /// member name against that string, so the names must lowercase to "activated",
        /// "notactivated" and "expired".
        /// </summary>
        public enum ActivationStatus : byte
        {
            unknown = 0x00,
            notActivated = 0x01,
            Activated = 0x02,
            Expired = 0x03
        }

        /// <summary>
        /// Ok is an alias of ready, so both have the value 0 and compare equal.
        /// </summary>
        public enum FWUploadManagerStatus : byte
        {
            ready = 0x00,
            Ok = ready,
            PODUpload = 0x01,
            SYSAZAUpload = 0x02,
            BS2Upload = 0x03,
            idle = 0x04
        }
    

        /// <summary>
        /// Passed as the BackgroundWorker argument. The worker reference lets the running DoWork
        /// check its own CancellationPending, and callback is copied from BeginLongPolling.
        /// </summary>
        public struct LongPollArgument
        {
            public string Dataport;
            public ReceiveAndDispatchLongPollInfoDelegate callback;
            public BackgroundWorker worker;
        }
        protected string _name;
        protected string _rid;
        protected string _cik;
        protected bool _activated;
        protected string _serialNumber;
        protected string _model;
        protected ActivationStatus _activationStatus;
        protected int _bhFamily;
        public StreamWriter streamwriter;
        protected string _rawJson;

        /// <summary>
        /// Long-poll workers keyed by the data source alias they poll, for example "_status" or
        /// "_output". The map is null until the first BeginLongPolling call, which the status
        /// properties and cancel methods check for.
        /// </summary>
        protected Dictionary<string, BackgroundWorker> _bkgworkerByString;

        public event ResourceAddedDelegate ResourceAdded;
        public event ResourceAddedDelegate ResourceChanged;
        public event ResourceAddedDelegate ResourceRemoved;
        public event DeviceNameChangedDelegate DeviceNameChanged;
        public event ProgressUpdateDelegate ProgressUpdate;
        public event StatusUpdateDelegate StatusUpdate;
        public event ReceiveAndDispatchLongPollInfoDelegate DeviceDataArrived;

        /// <summary>
        /// Owning portal. readWithTimeout and DeleteDevice are called on it, and ownerName falls
        /// back to "NoName" when it is null.
        /// </summary>
        protected Portal _portal;

        /// <summary>
        /// Data sources keyed by alias, filled from info.aliases in the JSON constructor;
        /// getDataports also adds POD data sources keyed by their ID. Most commands look up
        /// "_input" here and throw KeyNotFoundException if it is missing.
        /// </summary>
        protected Dictionary<string, Dataport> _dataportByAlias;
        /// <summary>
        /// PODs keyed by the ID strings exactly as they appear in the station's ID list.
        /// FindPODbyMAC lowercases its argument, so it only finds keys stored in lowercase.
        /// </summary>
        protected Dictionary<string, CloudPOD> _pd1ByMac;
        /// <summary>
        /// Traffic detectors keyed by RS485 ID as a decimal string, such as "3".
        /// </summary>
        protected Dictionary<string, CloudSYSAZA> _sysazaByRS485ID;


        /// <summary>
        /// Returns a new list on each call, so callers can iterate it while the dictionary changes.
        /// </summary>
        public List<Dataport> ListOfDataports { get { return _dataportByAlias.Values.ToList(); } }

        /// <summary>
        /// Read by the long-poll loop. True keeps the worker polling after HTTP request or response
        /// errors and after a failed status refresh; false ends the worker. Defaults to true.
        /// </summary>
        public bool ContinueLongPollOnException;

        protected FirmwareUploadManager _firmwareUploadManager;
        public FirmwareUploadManager FirmwareUploadManager { get { return _firmwareUploadManager; } set { ; } }
            


        //###################################
        private CloudDevice()
        {
            // Shared initialisation for both public constructors. The three maps start empty, the
            // status is unknown and not activated, and long polling continues after exceptions by
            // default.
            _dataportByAlias = new Dictionary<string, Dataport>();
            _pd1ByMac = new Dictionary<string, CloudPOD>();
            _sysazaByRS485ID = new Dictionary<string, CloudSYSAZA>();

            _name = "uninitialized";
            _activationStatus = ActivationStatus.unknown;
            _rid = null;
            _cik = null;
            // Derived from the status set just above, so it is always false here.
            _activated = _activationStatus == ActivationStatus.Activated;
            _serialNumber = null;
            _firmwareUploadManager = null;

            this.streamwriter = null;
            ContinueLongPollOnException = true;
        }

        /// <summary>
        /// Creates a device from known identifiers without any JSON. The maps stay empty and model
        /// and raw JSON stay null.
        /// </summary>
        public CloudDevice(Portal p, string name, string cik, string rid)
            : this()
        {
            _portal = p;
            _name = name;
            _cik = cik;
            _rid = rid;
            _activated = false;
            _serialNumber = null;
        }



        /// <summary>
        /// Builds the device from one portal device entry. The entry must contain model and
        /// info.aliases. A missing model makes the Contains checks throw, and an alias entry with
        /// an empty array or a repeated first alias makes the loop throw.
        /// </summary>
        public CloudDevice(Portal portal, JToken jToken)
            : this()
        {
            _rawJson = jToken.ToString();
            _portal = portal;

            // Any other status string, including a missing status, maps to unknown.
            string str = (string)jToken.SelectToken("info.basic.status");

            if (str == "activated")
            {
                _activationStatus = ActivationStatus.Activated;
            }
            else if (str == "notactivated")
            {
                _activationStatus = ActivationStatus.notActivated;
            }
            else if (str == "expired")
            {
                _activationStatus = ActivationStatus.Expired;
            }
            else
            {
                _activationStatus = ActivationStatus.unknown;
            }

            
            _model = (string)jToken.SelectToken("model");
            _name = (string)jToken.SelectToken("info.description.name");
            _serialNumber = (string)jToken.SelectToken("sn");

            // Family is 9 for models containing BS2-P and 10 for BS2-T; any other model leaves the
            // family at 0.
            if (_model.Contains("BS2-P"))
            {
                _bhFamily = 9;
            }
            else if (_model.Contains("BS2-T"))
            {
                BHFamily = 10;
            }


            // The key is only read for activated devices; otherwise _cik stays null, matching what
            // HandleNewStatus sets for the other states.
            if (_activationStatus == ActivationStatus.Activated)
            {
                _cik = (string)jToken.SelectToken("info.key");
            }

            _rid = (string)jToken.SelectToken("rid");

            // info.aliases maps each resource ID to its alias names. Only the first alias is used,
            // as both the Dataport name and the dictionary key, with the map's key as the resource
            // ID. For example, {"r1":["_status"]} adds Dataport(this,"_status","_status","r1")
            // under "_status".
            Dictionary<string, string[]> aliases = jToken.SelectToken("info.aliases").ToObject<Dictionary<string, string[]>>();
            foreach (string value in aliases.Keys)
            {
                Dataport res = new Dataport(this, aliases[value][0], aliases[value][0], value);
                _dataportByAlias.Add(aliases[value][0], res);
            }
        }

        /// <summary>
        /// True only if a "_status" or "_output" worker is running; when both exist, the "_output"
        /// worker decides.
        /// </summary>
        public bool AutoStatusUpdateIsActive
        {
            get
            {
                // && binds tighter than ||. With a non-null map, the check passes if there is no
                // "_info" worker, or if there is one plus at least one other worker, so an "_info"
                // worker alone never counts.
                if (_bkgworkerByString != null && (_bkgworkerByString.ContainsKey("_info") && _bkgworkerByString.Count >= 2 || !_bkgworkerByString.ContainsKey("_info")))
                {
                    BackgroundWorker worker = null;

                    if (_bkgworkerByString.ContainsKey("_status"))
                        worker = _bkgworkerByString["_status"];
                    if (_bkgworkerByString.ContainsKey("_output"))
                        worker = _bkgworkerByString["_output"];

                    if (worker != null)
                        return worker.IsBusy;
                }
                return false;
            }
        }

        /// <summary>
        /// Reports whether the "_info" long-poll worker is busy; false when no workers were ever
        /// started.
        /// </summary>
        public bool AutoInfoUpdateIsActive
        {
            get
            {
                if (_bkgworkerByString != null && _bkgworkerByString.ContainsKey("_info"))
                {
                    BackgroundWorker info = _bkgworkerByString["_info"];
                    if (info != null)
                        return info.IsBusy;
                }
                return false;
            }
        }

        /// <summary>
        /// Sends the new name by HTTP PUT to the portal's devices endpoint and takes the name from
        /// the response rather than the argument, so the local name only becomes what the portal
        /// returns.
        /// </summary>
        public void Rename(string name)
        {
            string str = name;
            string str2 = HttpHelper.GetResponseFromHttpPut((HttpWebRequest)WebRequest.Create(Properties.TelmeTroSettings.Default.PortalsApiUrl + "devices/" + ResourceID.ToString()), string.Format("{{\"info\":{{\"description\":{{\"name\":\"{0}\"}}}}}}", str));
            // A null response leaves the name unchanged and raises no event.
            if (str2 != null)
            {
                str = (string)((dynamic)JToken.Parse(str2)).info.description.name;
                // DeviceNameChanged fires only when the returned name is non-null and differs from
                // the current one.
                if ((str != null) && (string.Compare(str, this._name) != 0))
                {
                    this._name = string.Copy(str);
                    if (this.DeviceNameChanged != null)
                    {
                        this.DeviceNameChanged(this, this._name);
                    }
                }
            }
        }

        public override string ToString()
        {
            return _name;
        }




        /// <summary>
        /// Syncs PODs (BS2-P) or ElriVan (BS2-T) with the station's detector list data source. Known
        /// detectors are renamed, new ones are added with ResourceAdded, and those no longer listed
        /// are removed with ResourceRemoved.
        /// </summary>
        public void getDataports()
        {
            bool macListFound = false;
            List<string[]> newDeviceKeyAndName = new List<string[]>();
            Dictionary<string, string> macListMembers = null;
            // Fetches all of the station's data sources as one JSON array; each element carries
            // info.description.name, rid, unit and a data array.
            JArray dpArray = JArray.Parse(HttpHelper.GetResponseFromHttpGet((HttpWebRequest)WebRequest.Create(Properties.TelmeTroSettings.Default.PortalsApiUrl + "devices/" + this._rid.ToString() + "/data-sources")));
            for (int i = 0; i < dpArray.Count; i++)
            {
                string dataSourceName = dpArray[i].SelectToken("info.description.name").ToString();
                // The first data source named "_macList" or "UID list" is taken as the ID list,
                // and the loop stops there whether or not that source has data.
                if ((dataSourceName == "_macList") || (dataSourceName == "UID list"))
                {
                    macListFound = true;
                    // An empty data array leaves macListMembers null, so nothing is added or
                    // removed below, but macListFound is still true.
                    if (!dpArray[i].SelectToken("data").HasValues)
                    {
                        break;
                    }
                    // The list is the second element of the first data row: a JSON string mapping
                    // ID to display name, such as {"a1":"Bay 1"}.
                    string macListJson = dpArray[i].SelectToken("data")[0][1].ToString();
                    macListMembers = JsonConvert.DeserializeObject<Dictionary<string, string>>(macListJson);
                    LogSystem.AddToLog(new LogEntry(Severity.Info, "CloudDevice.getDataports", "macListMembers.Count = " + macListMembers.Count.ToString() + "(" + macListJson + ")"));
                    LogSystem.AddToLog(new LogEntry(Severity.Info, "CloudDevice.getDataports", "_pd1ByMac.Count = " + this._pd1ByMac.Count.ToString()));
                    // Known IDs only get their name refreshed, without an event; unknown IDs are
                    // collected with their names so they can be matched against data sources
                    // below.
                    foreach (string mac in macListMembers.Keys)
                    {
                        if (this._pd1ByMac.ContainsKey(mac))
                        {
                            this._pd1ByMac[mac]._name = macListMembers[mac];
                            continue;
                        }
                        newDeviceKeyAndName.Add(new string[] { mac, macListMembers[mac] });
                    }
                    break;
                }
            }
            // Only BS2-P stations add and remove PODs here. BS2-T stations are handed to
            // getBS2TDataports with the same array, which searches it for "UID list" again.
            if (this._model.Contains("BS2-P") & macListFound)
            {
                LogSystem.AddToLog(new LogEntry(Severity.Info, "CloudDevice.getDataports", "newDeviceKeyAndName.Count = " + newDeviceKeyAndName.Count.ToString()));
                LogSystem.AddToLog(new LogEntry(Severity.Info, "CloudDevice.getDataports", "dpArray.Count = " + dpArray.Count.ToString()));
                for (int j = 0; j < newDeviceKeyAndName.Count; j++)
                {
                    string mac = newDeviceKeyAndName[j][0];
                    string name = newDeviceKeyAndName[j][1];
                    // A new POD is linked to the first data source whose name equals the POD's
                    // name from the ID list. A POD with no such data source is not added and is
                    // collected again on the next call.
                    for (int k = 0; k < dpArray.Count; k++)
                    {
                        if (dpArray[k].SelectToken("info.description.name").ToString() == name)
                        {
                            Dataport port = new Dataport(this, name, mac, dpArray[k].SelectToken("rid").ToString());
                            // The data source may already be known under this ID; in that case
                            // only its name is updated, and a new CloudPOD is still created.
                            if (!this._dataportByAlias.ContainsKey(mac))
                            {
                                this._dataportByAlias.Add(mac, port);
                            }
                            else
                            {
                                this._dataportByAlias[mac]._name = name;
                            }
                            CloudPOD d = new CloudPOD(this, name, mac, dpArray[k].SelectToken("rid").ToString());
                            // Add throws if the ID is already present, but IDs only reach this
                            // point if they were absent from _pd1ByMac when the list was read.
                            this._pd1ByMac.Add(mac, d);
                            // The POD and its Dataport get the same raw JSON text of the matched
                            // data source.
                            this._pd1ByMac[mac].RawJson = this._dataportByAlias[mac].RawJson = dpArray[k].ToString();
                            LogSystem.AddToLog(new LogEntry(Severity.Info, "CloudDevice.getDataports", "_pd1ByMac.Count = " + this._pd1ByMac.Count.ToString()));
                            if (this.ResourceAdded != null)
                            {
                                this.ResourceAdded(this, d);
                            }
                            LogSystem.AddToLog(new LogEntry(Severity.Info, "CloudDevice.getDataports", "ResourceAdded-event raised"));
                            break;
                        }
                    }
                }
                List<string> removedMacs = new List<string>();
                // Removal needs a parsed list and at least one known POD. Stale IDs are collected
                // first because the dictionary can't be modified while it is enumerated, and
                // ResourceRemoved is raised before each POD leaves the map.
                if ((((macListMembers != null) && (this._pd1ByMac != null)) && (this._pd1ByMac.Count > 0)))
                {
                    foreach (string mac in this._pd1ByMac.Keys)
                    {
                        if (!macListMembers.ContainsKey(mac))
                        {
                            removedMacs.Add(mac);
                        }
                    }
                    foreach (string mac in removedMacs)
                    {
                        if (this.ResourceRemoved != null)
                        {
                            this.ResourceRemoved(this, this._pd1ByMac[mac]);
                        }
                        this._pd1ByMac.Remove(mac);
                    }
                }
            }
            else if (this._model.Contains("BS2-T"))
            {
                this.getBS2TDataports(dpArray);
            }
            // Signals completion with -1 for every model, even when no list was found.
            if (this.ProgressUpdate != null)
            {
                this.ProgressUpdate(this, -1, 0);
            }
        }

        /// <summary>
        /// BS2-T variant of the reconciliation: traffic detectors keyed by RS485 ID are matched to
        /// data sources by their unit string rather than by their name.
        /// </summary>
        private void getBS2TDataports(JArray dpArray)
        {
            int rs485ID;
            Dictionary<string, string> idList = null;
            List<string[]> newDeviceKeyAndName = new List<string[]>();
            for (int j = 0; j < dpArray.Count; j++)
            {
                // BS2-T stations keep their SYSAZA list only under "UID list".
                if (dpArray[j].SelectToken("info.description.name").ToString() == "UID list")
                {
                    // As in getDataports, an empty data array ends the search with idList still
                    // null, so nothing is added or removed.
                    if (!dpArray[j].SelectToken("data").HasValues)
                    {
                        break;
                    }
                    string idListJson = dpArray[j].SelectToken("data")[0][1].ToString();
                    idList = JsonConvert.DeserializeObject<Dictionary<string, string>>(idListJson);
                    LogSystem.AddToLog(new LogEntry(Severity.Info, "CloudDevice.getDataports", "idList.Count = " + idList.Count.ToString() + "(" + idListJson + ")"));
                    LogSystem.AddToLog(new LogEntry(Severity.Info, "CloudDevice.getDataports", "_sysazaByRS485ID.Count = " + this._sysazaByRS485ID.Count.ToString()));
                    foreach (string id in idList.Keys)
                    {
                        if (this._sysazaByRS485ID.ContainsKey(id))
                        {
                            this._sysazaByRS485ID[id]._name = idList[id];
                            continue;
                        }
                        newDeviceKeyAndName.Add(new string[] { id, idList[id] });
                    }
                    break;
                }
            }
            // Each new ID is compared against every data source in the array. The map keeps only
            // the first detector stored for an ID.
            for (int i = 0; i < newDeviceKeyAndName.Count; i++)
            {
                for (int k = 0; k < dpArray.Count; k++)
                {
                    string id = newDeviceKeyAndName[i][0];
                    string name = newDeviceKeyAndName[i][1];
                    // IDs that aren't integers never match. The expected unit is built from the
                    // parsed number, so "3" and "03" both look for "det / trafficData, (3)", and
                    // 12 gives "(12)"; D1 only sets a minimum of one digit.
                    if (int.TryParse(id, out rs485ID) && (dpArray[k].SelectToken("unit").ToString() == string.Format("det / trafficData, ({0:D1})", rs485ID)))
                    {
                        CloudSYSAZA sysaza = new CloudSYSAZA(this, name, id, dpArray[k].SelectToken("rid").ToString());
                        if (!this._sysazaByRS485ID.ContainsKey(id))
                        {
                            this._sysazaByRS485ID.Add(id, sysaza);
                        }
                        LogSystem.AddToLog(new LogEntry(Severity.Info, "CloudDevice.getDataports", "_sysazaByRS485ID.Count = " + this._sysazaByRS485ID.Count.ToString()));
                        if (this.ResourceAdded != null)
                        {
                            this.ResourceAdded(this, sysaza);
                        }
                        LogSystem.AddToLog(new LogEntry(Severity.Info, "CloudDevice.getDataports", "ResourceAdded-event raised"));
                    }
                }
            }
            List<string> removedIDs = new List<string>();
            // Removal runs only when a non-empty list was read and ElriVan are known.
            if ((((((idList != null) && (idList.Count > 0)) && (this._sysazaByRS485ID != null)) && (this._sysazaByRS485ID.Count > 0)) && (idList.Count > 0)))
            {
                // Stale IDs are gathered first and removed afterwards, since removing inside the
                // enumeration would throw; ResourceRemoved sees each detector before it is
                // dropped.
                foreach (string id in this._sysazaByRS485ID.Keys)
                {
                    if (!idList.ContainsKey(id))
                    {
                        removedIDs.Add(id);
                    }
                }
                foreach (string id in removedIDs)
                {
                    if (this.ResourceRemoved != null)
                    {
                        this.ResourceRemoved(this, this._sysazaByRS485ID[id]);
                    }
                    this._sysazaByRS485ID.Remove(id);
                }
            }
        }
       
        private string FormatSYSAZAAlias(string aliasType, string key)
        {
            return string.Format("{0:D3}_{1}", key.ToString(), aliasType);
        }


        public ICollection<IParkingOccupancyDetector> PODs
        {
            get 
            {                
                // Returns null rather than an empty collection when no PODs are loaded. ElriVan below
                // behaves the same way.
                if (_pd1ByMac == null || _pd1ByMac.Count == 0)
                    return null;

                // A new list is built on each call, so callers get a snapshot; GetCenter reads
                // this property several times and gets a fresh list each time.
                List<IParkingOccupancyDetector> pods = new List<IParkingOccupancyDetector>();

                foreach (IParkingOccupancyDetector pod in _pd1ByMac.Values)
                {
                    pods.Add(pod);
                }

                return pods;
            }
        }

        /// <summary>
        /// Same snapshot and null-when-empty behaviour as PODs, over the traffic detector map.
        /// </summary>
        public ICollection<ITrafficDetector> ElriVan
        {
            get
            {
                if (_sysazaByRS485ID == null || _sysazaByRS485ID.Count == 0)
                    return null;

                List<ITrafficDetector> elrivan = new List<ITrafficDetector>();

                foreach (ITrafficDetector sysaza in _sysazaByRS485ID.Values)
                {
                    elrivan.Add(sysaza);
                }

                return elrivan;
            }
        }

        /// <summary>
        /// Reads the latest value of one resource through the one platform interface and returns
        /// the second element of the first returned row. A failed status or an empty "[]" result
        /// returns the string "error", which ProcessPODStatusAndCallHandler treats as unparsable
        /// and ignores.
        /// </summary>
        public string read(string cik, string rid)
        {
            string str = "error";

            Result result = CloudSingleton.GetCloudInterface().OnePlatform.read(_cik, rid, EmptyOption.Instance);
            if ((result.status == Result.OK) & (result.message != "[]"))
            {
                str = JsonConvert.DeserializeObject<object[][]>(result.message)[0][1].ToString();
            }
            return str;
        }

        /// <summary>
        /// Starts or restarts long polling of one data source alias on its own BackgroundWorker.
        /// The alias must be in _dataportByAlias; otherwise the worker ends at once and reports
        /// that it stopped.
        /// </summary>
        public void BeginLongPolling(string Dataport, ReceiveAndDispatchLongPollInfoDelegate callback = null)
        {
            LogSystem.AddToLog(new LogEntry(Severity.Info, "CloudDevice.BeginLongPolling", "Installing LongPoll thread"));
            if (_bkgworkerByString == null)
                _bkgworkerByString = new Dictionary<string, BackgroundWorker>();

            BackgroundWorker worker;
            // An existing worker for the same alias is removed from the map and disposed before
            // the replacement is created, so the map holds one entry per alias.
            if (_bkgworkerByString.ContainsKey(Dataport))
            {
                worker = _bkgworkerByString[Dataport];
                try
                {
                    _bkgworkerByString.Remove(Dataport);
                    worker.Dispose();
                    worker = null;
                }
                catch (Exception ex)
                {
                    LogSystem.AddToLog(new LogEntry(Severity.Error, "CloudDevice.BeginLongPolling", ex.ToString()));
                }
            }
            worker = new BackgroundWorker();
            _bkgworkerByString.Add(Dataport, worker);
            // Required for the CancelAsync calls in EndLongPolling and CancelAllBackgroundWorkers,
            // which throw InvalidOperationException on workers that don't support cancellation.
            worker.WorkerSupportsCancellation = true;
            worker.DoWork += new DoWorkEventHandler(_workerthread_DoWork);
            worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(_workerthread_RunWorkerCompleted);
            LongPollArgument arg = new LongPollArgument();
            arg.Dataport = Dataport;
            arg.callback = callback;
            arg.worker = worker;

            // StatusUpdate is raised on the calling thread right after the worker is started, not
            // when polling actually begins.
            worker.RunWorkerAsync(arg);
            if (StatusUpdate != null)
                StatusUpdate(this, new BS2StatusUpdate(BS2StatusUpdate.StatusByte.pollingthreadStarted, Dataport));
            LogSystem.AddToLog(new LogEntry(Severity.Info, "CloudDevice.BeginLongPolling", "LongPoll Thread started, ID = " + worker.ToString()));
        }

        /// <summary>
        /// Runs when DoWork returns. e.Result holds the alias set by DoWork, or null if DoWork
        /// stopped before setting it. Reading it throws if the work faulted, and the catch then
        /// reports "_status" as the stopped alias.
        /// </summary>
        private void _workerthread_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            try
            {
                string arg = e.Result as string;
                if (StatusUpdate != null)
                {
                    StatusUpdate(this, new BS2StatusUpdate(BS2StatusUpdate.StatusByte.pollingThreadStopped, arg));
                }
            }
            catch (System.Exception ex)
            {
                LogSystem.AddToLog(new LogEntry(Severity.Info, "CloudDevice.RunWorkerCompleted", "Excpetion: " + ex.Message));
                if (StatusUpdate != null)
                {
                    StatusUpdate(this, new BS2StatusUpdate(BS2StatusUpdate.StatusByte.pollingThreadStopped, "_status"));
                }
            }
        }


        private void _workerthread_DoWork(object sender, DoWorkEventArgs e)
        {
            // The worker reads its alias, callback and own BackgroundWorker from the argument
            // rather than from instance fields, so several workers can run side by side.
            LongPollArgument arg = (LongPollArgument)e.Argument;
            string Dataport = arg.Dataport;
            BackgroundWorker worker = arg.worker;

            string statusResourceID;
            string ret;

            try
            {
                // A missing alias throws here; the outer handler logs it and ends the worker.
                statusResourceID = _dataportByAlias[arg.Dataport].ResourceID;         
                // An initial synchronous read returns the current value at once. Only "_status" is
                // dispatched from it; other aliases wait for the first long-poll result.
                ret = read(_cik, statusResourceID);  //first read synchronous                

                if (arg.Dataport == "_status")
                {
                    ProcessPODStatusAndCallHandler(ret);
                }

                // Set before the loop so the completed handler receives the alias for every exit
                // from here on.
                e.Result = Dataport;
                while (true)
                {
                    // Cancellation is only seen here, at the top of each round. After
                    // EndLongPolling, the worker first finishes the pending long poll, which can
                    // take up to the timeout.
                    if (worker.CancellationPending)
                    {
                        return;
                    }
                    
                    const int LP_TIMEOUT = 15000;

                    LogSystem.AddToLog(new LogEntry(Severity.Info, "CloudDevice.LPWorkerThread", "Before Longpoll call"));

                    try
                    {
                        // Blocks until the data source changes or the timeout passes; a successful
                        // call also marks the cloud connection as connected.
                        ret = _portal.readWithTimeout(statusResourceID, LP_TIMEOUT);
                        ConnectionStatusChanged(CloudSingleton.ConnectionStatus.connected);

                    }
                    catch (HttpRPCResponseException)
                    {
                        // Something wrong with the HTTP response.
                        ConnectionStatusChanged(CloudSingleton.ConnectionStatus.notConnected);
                        // Request and response failures mark the connection as not connected;
                        // ContinueLongPollOnException decides whether the loop retries or the
                        // worker ends.
                        if (ContinueLongPollOnException)
                            continue;
                        else
                            return;
                    }
                    catch (HttpRPCRequestException)
                    {
                        // Something wrong with the HTTP request.
                        // Failed to connect host.
                        // Check the Internet connection.
                        ConnectionStatusChanged(CloudSingleton.ConnectionStatus.notConnected);
                        if (ContinueLongPollOnException)
                            continue;
                        else
                            return;
                    }
                    catch (Exception ex)
                    {
                        // Any other exception is logged and always retried, whatever
                        // ContinueLongPollOnException says.
                        LogSystem.AddToLog(new LogEntry(Severity.Error, "CloudDevice.LPWorkerThread", "Exception in _portal.readWithTimeout" + ex.Message));
                        continue;
                    }

                    LogSystem.AddToLog(new LogEntry(Severity.Info, "CloudDevice.LPWorkerThread", "_portal.readWithTimeout ret = " + ret));

                    if (ret != "expire") //expire means timeout
                    {
                        // Routes the value by alias. A parse failure for "_status" is rethrown and
                        // reaches the outer handler, which ends the worker; a failing callback for
                        // any alias other than "_status" and "_output" is only logged.
                        switch (Dataport)
                        {
                            case "_status":
                                try { ProcessPODStatusAndCallHandler(ret); }
                                catch (Exception ex)
                                {
                                    LogSystem.AddToLog(new LogEntry(Severity.Error, "CloudDevice.LPWorkerThread", "Exception in ProcessStatusAndCallHandler" + ex.Message));
                                    throw new Exception("unable to parse" + ret + ", Exception Message ex: " + ex.Message);
                                }
                                break;

                            case "_output":
                                try
                                {
                                    // A throwing callback here ends the worker, because the catch
                                    // below rethrows. ProcessSYSAZAStatusAndCallHandler swallows
                                    // its own errors, so it does not take that path.
                                    ReceiveAndDispatchLongPollInfoDelegate callback = ((LongPollArgument)e.Argument).callback;
                                    if (callback != null)
                                    {
                                        callback(this, ret);
                                    }
                                    // For "_output", the caller's callback gets the raw value
                                    // before the ElriVan process it.
                                    ProcessSYSAZAStatusAndCallHandler(ret);
                                }
                                catch (Exception ex)
                                {
                                    LogSystem.AddToLog(new LogEntry(Severity.Error, "CloudDevice.LPWorkerThread", "Exception in ProcessSYSAZAStatusAndCallHandler" + ex.Message));
                                    throw new Exception("unable to parse" + ret + ", Exception Message ex: " + ex.Message);
                                }
                                break;

                            default:
                                try
                                {
                                    ReceiveAndDispatchLongPollInfoDelegate callback = ((LongPollArgument)e.Argument).callback;
                                    if (callback != null)
                                    {
                                        callback(this, ret);
                                    }
                                }
                                catch (Exception ex)
                                {
                                    LogSystem.AddToLog(new LogEntry(Severity.Error, "CloudDevice.LPWorkerThread", "Exception in callback" + ex.Message));
                                }
                                break;
                        }
                    }

                    try
                    {
                        // After each round, including timeouts, the "_status" data source is read
                        // again synchronously and fed to the POD handler, so POD states are
                        // refreshed even while another alias is being polled. This requires a
                        // "_status" alias.
                        GetAndUpdateStatus();
                    }
                    catch (Exception)
                    {
                        if (ContinueLongPollOnException)
                            continue;
                        else
                            return;
                    }
                    Thread.Sleep(0);    //enforce thread switching
                }
            }
            catch (System.Exception ex)
            {
                LogSystem.AddToLog(new LogEntry(Severity.Error, "CloudDevice.LPWorkerThread", "Exception: " + ex.Message));
            }
        }

        /// <summary>
        /// Expects a JSON object mapping POD name to a hexadecimal status string. Unparsable or
        /// null input is ignored, and names with no matching POD are skipped.
        /// </summary>
        private void ProcessPODStatusAndCallHandler(string ret)
        {
            CloudPOD Pod = null;
            Dictionary<string, string> dict;
            try
            {
                 dict = JsonConvert.DeserializeObject<Dictionary<string, string>>(ret);
            }
            catch
            {
                return;
            }

            if (dict == null)
                return;

            foreach (var key in dict.Keys)
            {
                try
                {
                    Pod = FindPODByName(key);
                    if (Pod != null)
                    {
                        // For example, "1A" is passed as 26. A value that isn't hexadecimal raises
                        // FormatException, and that POD's status is set to unknown instead.
                        Pod.ProcessNewStatus(Convert.ToInt32(dict[key], 16));  //BS2 sends hex-values, so convert from string to int
                    }
                }
                catch (FormatException)
                {                    
                    Pod.PODStatus.ChangeToUnknownStatus();
                }
                catch (Exception ex)
                {
                    // Other failures are logged and the loop moves on to the next name.
                    LogSystem.AddToLog(new LogEntry(Severity.Error, "CloudDevice.ProcessStatusAndCallHandler", "Exception occured: " + ex.Message));
                }
            }
        }

        //dictionary keys are rs485id
        private void ProcessSYSAZAStatusAndCallHandler(string CloudVarValue)
        {
            try 
            {
                // Keys are RS485 IDs. Each value is a list of rows whose fields come in the order
                // HH,mm,ss,length,speed,counter. Keys with no known SYSAZA are skipped.
                Dictionary<string, List<string[]>> dict = JsonConvert.DeserializeObject<Dictionary<string, List<string[]>>>(CloudVarValue);
                // Iterates the known detectors rather than the received keys, and passes each row
                // to its detector separately, in order.
                foreach (string rs485 in _sysazaByRS485ID.Keys)
                {
                    if (dict.ContainsKey(rs485))
                    {
                        for (int i = 0; i < dict[rs485].Count; i++)
                        {
                            _sysazaByRS485ID[rs485].ProcessNewTrafficData("HH,mm,ss,length,speed,counter", dict[rs485][i]);
                        }
                    }
                }
            }
            catch
            {
                // Any failure is logged at Info level and swallowed, so a bad value here does not
                // end the polling worker.
                LogSystem.AddToLog(new LogEntry(Severity.Info, this, "unable to parse"));
            }
        }

        /// <summary>
        /// One-shot synchronous refresh of POD states from the "_status" data source. Throws
        /// KeyNotFoundException if the device has no such alias, which the long-poll loop treats
        /// like a failed round.
        /// </summary>
        public void GetAndUpdateStatus()
        {
            string statusResourceID;
            string ret;

            statusResourceID = _dataportByAlias["_status"].ResourceID;
            ret = read(_cik, statusResourceID);    //synchronous status update
            ProcessPODStatusAndCallHandler(ret);
        }

        /// <summary>
        /// Reads the current value of the "_bs" data source, or of "_info" when there is no "_bs",
        /// and raises DeviceDataArrived once per top-level property as "name;value".
        /// </summary>
        public void GetPropertyValue(string Key)
        {
            string cmd = "{\"cmd\":\"getInfo\",\"key\":\"" + Key + "\"}";
            
            string resourceID = string.Empty;

            if ( _dataportByAlias.ContainsKey("_bs"))
            {
                resourceID = _dataportByAlias["_bs"].ResourceID;
            }
            else if (_dataportByAlias.ContainsKey("_info"))
            {
                resourceID = _dataportByAlias["_info"].ResourceID;
            }
            else
            {
                throw new Exception("neither '_bs' nor '_info' dataports on this device!");
            }

            // The value is the second element of the first row of the data source's data.
            string ret = JArray.Parse(HttpHelper.GetResponseFromHttpGet((HttpWebRequest)WebRequest.Create(Properties.TelmeTroSettings.Default.PortalsApiUrl + "data-sources/" + resourceID + "/data")))[0][1].ToString();
            MakeRealJson(ret);
            try
            {
                if (this.DeviceDataArrived != null)
                {
                    // For a property like {"fw":{"value":"1.2"}}, the nested value is sent as
                    // "fw;1.2". For a plain {"fw":"1.2"}, indexing the string throws and the
                    // fallback sends the whole value, also "fw;1.2".
                    foreach (JProperty info in JObject.Parse(ret).Properties())
                    {
                        try
                        {
                            this.DeviceDataArrived(this, string.Format("{0};{1}", info.Name.ToString(), info.Value["value"].ToString())); 
                        }
                        catch (Exception)
                        {
                            this.DeviceDataArrived(this, string.Format("{0};{1}", info.Name.ToString(), info.Value.ToString()));
                        }                        
                    }
                }
            }
            catch (Exception ex)
            {
                // Parse errors, such as a value that is not a JSON object, are only written to the
                // console.
                Console.WriteLine(ex.Message);
            }
        }

        /// <summary>
        /// Turns a compact, unquoted flat object into JSON by putting quotes around every brace,
        /// comma and colon; for example, {a:1,b:2} becomes {"a":"1","b":"2"}. Text with more than
        /// two double quotes is treated as real JSON and returned unchanged.
        /// </summary>
        private string MakeRealJson(string smallJson)
        {
            string s = string.Empty;

            int numberOfQms = smallJson.Where(f => f == '"').Count();
            if (numberOfQms > 2)    //means it's no small json anymore
                return smallJson;

            string JsonMaybe = smallJson;
            foreach (char c in JsonMaybe)
            {
                switch (c)
                {

                    case '{':
                        s += "{\"";
                        break;
                    case '}':
                        s += "\"}";
                        break;
                    case ',':
                        s += "\",\"";
                        break;
                    case ':':
                        s += "\":\"";
                        break;

                    default:
                        s += c;
                        break;
                }
            }
            return s;
        }

        /// <summary>
        /// Lowercases the argument before the lookup; returns null when the map is empty or the ID
        /// is unknown.
        /// </summary>
        public CloudPOD FindPODbyMAC(string macAdr)
        {
            string test = macAdr.ToLower();
            if (_pd1ByMac != null && _pd1ByMac.Count > 0)
            {
                if (_pd1ByMac.Keys.Contains(test))
                {
                    return _pd1ByMac[test];
                }
            }
            return null;
        }

        /// <summary>
        /// Linear search by exact, case-sensitive name. If names repeat, the first POD with that
        /// name wins; null means no match.
        /// </summary>
        public CloudPOD FindPODByName(string name)
        {
            foreach (CloudPOD testPOD in _pd1ByMac.Values)
            {
                if (String.Compare(testPOD.name, name) == 0)
                {
                    return testPOD;
                }
            }
            return null;
        }

        /// <summary>
        /// Refuses an ID that the cloud interface already knows, logging and throwing before
        /// anything is sent. Otherwise it posts a newPOD command to "_input" and logs and swallows
        /// post failures. This method doesn't add the POD to _pd1ByMac; getDataports does that once
        /// the ID shows up in the station's list.
        /// </summary>
        public void AddPOD1(string macAdr, string name)
        {
            string uid = macAdr.ToLower();
            // The ID is the JSON key and the name is its value, for example
            // {"cmd":"newPOD","a1":"Bay 1"}.
            string cloudCommand = string.Format("{{\"cmd\":\"newPOD\",\"{0}\":\"{1}\"}}", uid, name);
            string resourceID = _dataportByAlias["_input"].ResourceID;

            var tmp = CloudSingleton.GetCloudInterface().FindPODByMAC(uid);
            if (tmp != null)
            {
                LogSystem.AddToLog(new LogEntry(Severity.Error, "CloudDevice.AddPOD1", "Parking occupancy space detector with MAC / unique ID " + uid + " already exists!"));
                throw new Exception("Parking occupancy space detector with MAC / unique ID " + uid + " already exists!");
            }

            try
            {
                HttpHelper.GetResponseFromHttpPost((HttpWebRequest)WebRequest.Create(Properties.TelmeTroSettings.Default.PortalsApiUrl + "data-sources/" + resourceID + "/json"), cloudCommand);
            }
            catch (Exception ex)
            {
                LogSystem.AddToLog(new LogEntry(Severity.Error, "CloudDevice.AddPOD1", "CloudCommand = '" + cloudCommand + "', Exception occured: " + ex.Message));
            }

        }

        /// <summary>
        /// Posts a renPOD command to "_input"; unlike AddPOD1, failures are logged and rethrown.
        /// The local name is not changed here; getDataports or ReadMacListVariable pick up the new
        /// name from the ID list.
        /// </summary>
        public void RenamePOD1(string macAdr, string newName)
        {
            string uid = macAdr.ToLower();
            string cloudCommand = string.Format("{{\"cmd\":\"renPOD\",\"{0}\":\"{1}\"}}", uid, newName);
            string resourceID = _dataportByAlias["_input"].ResourceID;
            try
            {
                HttpHelper.GetResponseFromHttpPost((HttpWebRequest)WebRequest.Create(Properties.TelmeTroSettings.Default.PortalsApiUrl + "data-sources/" + resourceID + "/json"), cloudCommand);
            }
            catch (Exception ex)
            {
                LogSystem.AddToLog(new LogEntry(Severity.Error, "CloudDevice.RenamePOD1", cloudCommand + ", Exception occured: " + ex.Message));
                throw ex;
            }
        }

        /// <summary>
        /// Same pattern as RenamePOD1 with the renSYSAZA1 command; the ID is lowercased before it
        /// is sent.
        /// </summary>
        public void RenameSYSAZA1(string macAdr, string newName)
        {
            string uid = macAdr.ToLower();
            string cloudCommand = string.Format("{{\"cmd\":\"renSYSAZA1\",\"{0}\":\"{1}\"}}", uid, newName);
            string resourceID = _dataportByAlias["_input"].ResourceID;
            try
            {
                HttpHelper.GetResponseFromHttpPost((HttpWebRequest)WebRequest.Create(Properties.TelmeTroSettings.Default.PortalsApiUrl + "data-sources/" + resourceID + "/json"), cloudCommand);
            }
            catch (Exception ex)
            {
                LogSystem.AddToLog(new LogEntry(Severity.Error, "CloudDevice.RenameSYSAZA1", cloudCommand + ", Exception occured: " + ex.Message));
                throw ex;
            }
        }

        //set GPS-Location of POD with MAC macAdr
        //sample command: {cmd:setParam,ref:name,0x001308000000019f:{locLat:1,locLong:2,locRot:3}}
        internal void SetPODLocation(string macAdr, string latitude, string longitude, string rot)
        {
            string uid = macAdr.ToLower();
            // The command is assembled by concatenation, then string.Format with an empty argument
            // array turns each doubled brace into a single one. A brace inside any inserted value
            // would make Format throw FormatException.
            string cloudCommand = (string.Format("{{cmd:setParam,ref:name," + uid + ":{{locLat:"+latitude +",locLong:"+longitude+",locRot:"+rot+"}}}}", new object[0]));
            string resourceID = _dataportByAlias["_input"].ResourceID;
            // Exceptions from the post are not caught here and reach the caller.
            HttpHelper.GetResponseFromHttpPost((HttpWebRequest)WebRequest.Create(Properties.TelmeTroSettings.Default.PortalsApiUrl + "data-sources/" + resourceID + "/json"), cloudCommand);
        }

        /// <summary>
        /// With no alias, every worker is asked to stop; otherwise only the worker for that alias
        /// is. Workers stay in the map, and a later BeginLongPolling for the same alias replaces
        /// them.
        /// </summary>
        public void EndLongPolling(string dataport = null)
        {
            if (dataport == null)
            {
                //cancel all backgroundworkers                
                CancelAllBackgroundWorkers();
            }
            else
            {
                if ((_bkgworkerByString != null) && (_bkgworkerByString.ContainsKey(dataport)))
                {
                    BackgroundWorker worker = _bkgworkerByString[dataport];
                    if (worker != null)
                    {
                        worker.CancelAsync();
                        LogSystem.AddToLog(new LogEntry(Severity.Info, "CloudDevice.EndLongPolling", "Polling-Thread cancelled"));
                    }
                }
            }
        }

        /// <summary>
        /// CancelAsync only sets CancellationPending; each worker exits at its next check at the
        /// top of its loop.
        /// </summary>
        private void CancelAllBackgroundWorkers()
        {
            if (_bkgworkerByString != null && _bkgworkerByString.Count > 0)
            {                
                foreach (BackgroundWorker worker in _bkgworkerByString.Values)
                {
                    if (worker != null)
                    {
                        worker.CancelAsync();
                        LogSystem.AddToLog(new LogEntry(Severity.Info, "CloudDevice.CancelAllBackgroundWorkers", "Polling-Thread cancelled"));
                    }
                }
            }
        }

//###################################################################################

        public void DeletePOD1(string macAdr)
        {
            // Posts a delPOD command in which the ID is the value of a "uid" field, not a key as
            // in newPOD and renPOD. Errors propagate to the caller, and the local maps are not
            // changed.
            string uid = macAdr.ToLower();
            string cloudCommand = string.Format("{{\"cmd\":\"delPOD\",\"uid\":\"{0}\"}}", uid);
            string resourceID = _dataportByAlias["_input"].ResourceID;
            HttpHelper.GetResponseFromHttpPost((HttpWebRequest)WebRequest.Create(Properties.TelmeTroSettings.Default.PortalsApiUrl + "data-sources/" + resourceID + "/json"), cloudCommand);
        }

        /// <summary>
        /// Refreshes the names of known PODs from the "UID list" data source and raises
        /// ResourceChanged for each name that differs; IDs with no local POD are ignored. Errors
        /// are logged and rethrown wrapped, so an error inside the loop reaches the caller wrapped
        /// twice.
        /// </summary>
        public void ReadMacListVariable()
        {
            CloudPOD Pod = null;

            try
            {
                string resourceID = _dataportByAlias["UID list"].ResourceID;
                string ret = JArray.Parse(HttpHelper.GetResponseFromHttpGet((HttpWebRequest)WebRequest.Create(Properties.TelmeTroSettings.Default.PortalsApiUrl + "data-sources/" + resourceID + "/data")))[0][1].ToString();
                Dictionary<string, string> macListMembers = JsonConvert.DeserializeObject<Dictionary<string, string>>(ret);
                foreach (string key in macListMembers.Keys)
                {
                    try
                    {
                        
                        if (_pd1ByMac.ContainsKey(key))
                        {
                            Pod = _pd1ByMac[key];
                        }
                        else
                        {
                            Pod = null;
                        }
                        if (Pod != null && macListMembers[key] != Pod.name)
                        {
                            Pod._name = macListMembers[key];
                            if (ResourceChanged != null)
                                ResourceChanged(this, Pod);
                        }
                    }
                    catch (Exception ex)
                    {
                        LogSystem.AddToLog(new LogEntry(Severity.Error, "CloudDevice.ReadMacListVariable", "foreach, Exception occured: " + ex.Message));
                        throw new Exception("CloudDevice.ReadMacListVariable.ParseMacList: " + ex.Message);
                    }
                }
            }
            catch (Exception ex)
            {
                LogSystem.AddToLog(new LogEntry(Severity.Error, "CloudDevice.ReadMacListVariable", "Exception occured: " + ex.Message));
                throw new Exception("CloudDevice.ReadMacListVariables:" + ex.Message);
            }
        }

        //query GPS-Location of point-of-detector with MAC macAdr
        //sample response: {"fixType": {"value":"3"},"locFix": {"value":"1"}, "locLat": {"value":"48.123214"},"locLat": {"value":"48.123214"},"locLong": {"value":"16.265579"},"locRot": {"value":"15.000000"}}
        public GPSData GetPODLocation(string macAdr)
        {
            // Looks up the POD's location data source by its ID with a "0x" prefix added if
            // absent; for example, "00ab" becomes "0x00ab". The lookup throws KeyNotFoundException
            // when no such data source is known.
            string uid = macAdr.ToLower();
            if (!uid.StartsWith("0x")) uid = "0x" + uid;
            string resourceID = _dataportByAlias[uid].ResourceID;
            string ret = JArray.Parse(HttpHelper.GetResponseFromHttpGet((HttpWebRequest)WebRequest.Create(Properties.TelmeTroSettings.Default.PortalsApiUrl + "data-sources/" + resourceID + "/data")))[0][1].ToString();
            
            // The stored value may be in the compact unquoted form, so it goes through
            // MakeRealJson before parsing.
            JObject j = JObject.Parse(MakeRealJson(ret));
            GPSData data = new GPSData();
            // Fixed en-US number formatting makes "48.123214" parse with a dot as the decimal
            // separator, whatever the machine's culture.
            NumberFormatInfo provider = new CultureInfo("en-US", false).NumberFormat;
            try
            {
                data.Latitude = double.Parse(j.SelectToken("locLat.value").ToString(), provider);
                data.Longitude = double.Parse(j.SelectToken("locLong.value").ToString(), provider);
                data.rot = float.Parse(j.SelectToken("locRot.value").ToString(), provider);
            }
            catch (NullReferenceException)
            {
                // A missing field makes SelectToken return null and ToString throw, which resets
                // the result to a default GPSData. A malformed number still throws FormatException
                // to the caller.
                data = new GPSData();
            }
            return data;
        }

        /// <summary>
        /// Stops all polling workers before asking the portal to delete the device.
        /// </summary>
        public void Delete()
        {
            this.CancelAllBackgroundWorkers();
            this._portal.DeleteDevice(this);
        }
            
        private string OptimizeJobList()
        {
            List<int> jobIndices = new List<int>();
            string jobName;
            string resourceID = _dataportByAlias["_input"].ResourceID;

                
            CloudJobListDetails jobLdetails = GetJobListDetails();
            for (int i = 0; i < jobLdetails.numberOfJobs; i++)
            {
                jobName = jobLdetails.JobList[i].Split(':')[1];               
                for (int j = i + 1; j < jobLdetails.numberOfJobs; j++)
                {
                    if (jobLdetails.JobList[j].Split(':')[1] == jobName)
                    {
                        jobIndices.Add(Convert.ToInt32(jobLdetails.JobList[i].Split(':')[0]));
                        break;
                    }
                }
            }
            if (jobIndices != null && jobIndices.Count > 0)                
            {
                //delete multiple jobs
                StringBuilder b = new StringBuilder("{\"cmd\":\"delJob\"");
                foreach (int jobNr in jobIndices)
                {
                    b.Append(string.Format(",\"job\":\"{0}\"", jobNr.ToString("D2")));
                }
                b.Append("}");
                string cmd = b.ToString();
                HttpHelper.GetResponseFromHttpPost((HttpWebRequest)WebRequest.Create(Properties.TelmeTroSettings.Default.PortalsApiUrl + "data-sources/" + resourceID + "/json"), cmd);
            }
            return jobLdetails.currentJobName;
        }

        /// <summary>
        /// Reads the "_msgQueue" data source. Its description meta is itself a JSON string holding
        /// jobList. When jobList is present, the current job comes from the latest data value,
        /// whose second comma-separated part is split at the colon into ID and name.
        /// </summary>
        public CloudJobListDetails GetJobListDetails()
        {
            CloudJobListDetails details = new CloudJobListDetails();
            string resourceID = _dataportByAlias["_msgQueue"].ResourceID;
            // HTTP and parse errors for the data source itself occur outside the try and reach the
            // caller.
            JObject jMsgQueue = JObject.Parse(HttpHelper.GetResponseFromHttpGet((HttpWebRequest)WebRequest.Create(Properties.TelmeTroSettings.Default.PortalsApiUrl + "data-sources/" + resourceID)));
             
            try
            {                
                JToken jList = JObject.Parse(jMsgQueue.SelectToken("info.description.meta").ToString()).SelectToken("jobList", false);

                if (jList != null)
                {                    
                    string[] original = jList.ToObject<string[]>();
                    string jCurrJob = jMsgQueue.SelectToken("data").ToObject<JArray>()[0][1].ToString();
                    // For a value such as "{x,05:park}", the part after the comma is "05:park}",
                    // which gives the name "park" after the brace is trimmed, and the ID 5.
                    details.currentJobName = jCurrJob.Split(',')[1].Split(':')[1].TrimEnd(new char[] { '}' });
                    if (!int.TryParse(jCurrJob.Split(',')[1].Split(':')[0], out details.currentJobID))
                        details.currentJobID = -1;
                    details.JobList = original.ToList<string>();
                }
            }
            catch (Exception ex)
            {
                // Any parsing error is logged and the partly filled details are returned, so
                // callers may get a null JobList and an ID of 0.
                LogSystem.AddToLog(new LogEntry(Severity.Error, "CloudDevice.GetJobListDetails", "Exception occured, JSON response = " + jMsgQueue + System.Environment.NewLine + ex.Message));
            }

            return details;
        }

        private void UpdateJobList(List<string> uniqueJobs, int currentJobID)
        {
            string resourceID = _dataportByAlias["_jobList"].ResourceID;
            StringBuilder newMeta = new StringBuilder("{\"info\": {\"description\": {\"meta\": \"{\\\"alias\\\":\\\"_jobList\\\",\\\"jobList\\\":[\\\"");
            foreach (string pJob in uniqueJobs)
            {
                newMeta.Append(string.Format("\\\"{0}:{1}\\\",", (++currentJobID).ToString(), pJob));
            }
            newMeta.Remove(newMeta.Length - 1, 1);
            newMeta.Append("],\\\"jobId\\\"{0},\\\"datasource\\\":{\\\"description\\\":\\\"\\\",\\\"unit\\\":\\\"\\\"}}\"");
            HttpHelper.GetResponseFromHttpPut((HttpWebRequest)WebRequest.Create(Properties.TelmeTroSettings.Default.PortalsApiUrl + "data-sources/" + resourceID), newMeta.ToString());
        }                            

        /// <summary>
        /// Applies a status string and key reported for this device. Nothing happens when Status is
        /// null or equals the current state's lowercased name, for example "expired" while the
        /// state is Expired. StatusUpdate fires only after a real change.
        /// </summary>
        internal void HandleNewStatus(string Status, string key)
        {
            {
                if (Status != null && string.Compare(Status.ToLower(), this._activationStatus.ToString().ToLower()) != 0)
                {
                    // The switch is case-sensitive, so only lowercase "activated", "expired" and
                    // "notactivated" are recognised; any other value sets unknown. Only activation
                    // stores the key, and string.Copy then needs a non-null key.
                    switch (Status)
                    {
                        case "activated":
                            this._activationStatus = ActivationStatus.Activated;
                            this._cik = string.Copy(key);
                            break;

                        case "expired":
                            this._activationStatus = ActivationStatus.Expired;
                            this._cik = null;
                            break;

                        case "notactivated":
                            this._activationStatus = ActivationStatus.notActivated;
                            this._cik = null;
                            break;

                         default:
                            this._activationStatus = ActivationStatus.unknown;
                            this._cik = null;
                            break;
                    }

                    if (this.StatusUpdate != null)
                    {
                        StatusUpdate(this, new BS2StatusUpdate(BS2StatusUpdate.StatusByte.checkStatusString, null));
                    }
                }
            }
        }

        /// <summary>
        /// Counts PODs and traffic detectors together.
        /// </summary>
        public int NumberOfDevices { get { return _pd1ByMac.Count + _sysazaByRS485ID.Count; } }
        public ActivationStatus activationStatus { get { return _activationStatus; } }
        public Location location { get { return Location.Cloud; } }

        public string SerialNumber { get { return _serialNumber; } internal set { _serialNumber = value; } }
        //#######################################


        public string key { get { return _cik; } }
        /// <summary>
        /// Computes a center with GPSCenterPoint over the PODs that report valid GPS data, passing
        /// longitude as X and latitude as Y and mapping the result back. With no such POD, a
        /// default GPSData is returned.
        /// </summary>
        public GPSData GetCenter()
        {
            if (PODs != null && PODs.Count > 0)
            {
                List<PointD> pl = new List<PointD>();
                // The cast holds because every value in _pd1ByMac is a CloudPOD.
                foreach (CloudPOD _pod in PODs)
                {
                    if (_pod.HasValidGPSData)
                        pl.Add(new PointD(_pod.LatLongRot.Longitude, _pod.LatLongRot.Latitude));
                }
                if (pl.Count > 0)
                {
                    GPSData d = new GPSData();
                    PointD center = GPSCenterPoint.GetGPSCenterPoint(pl);
                    d.Longitude = center.X;
                    d.Latitude = center.Y;
                    return d;
                }
            }
            return new GPSData();
        }

        public string name { get { return _name; } }

        //### Eigenschaft von Station (Besitzer)
        public string ownerName
        {
            get
            {
                if (_portal != null) return _portal.name;
                return "NoName";
            }
        }

        public Portal owningPortal { get { return _portal; } }

        //###Allgemeines
        public string model { get { return _model; } } //BS2-P
        public int BHFamily { get { return _bhFamily; } set { _bhFamily = value; } }    //*bs2p#9 or bs2t#10

        public string RawJson { get { return _rawJson; } }
        public string ResourceID { get { return _rid; } }

        /// <summary>
        /// Forwards connection changes to the cloud interface, which propagates them further; the
        /// long-poll workers call this from their own threads.
        /// </summary>
        protected void ConnectionStatusChanged(CloudSingleton.ConnectionStatus newStatus)
        {
            CloudSingleton.GetCloudInterface().PropagateNewConnectionStatus(newStatus);
        }



        //#########################
        internal void SendUploadFirmwareCommand(string filename, int mac)
        {
            // Queues a fwUpdate message through the addMsg command on "_input", with the ID
            // written as a decimal number. For example, 42 and "fw.bin" give msg
            // "fwUpdate,id:42,path:fw.bin". Failures are logged and rethrown.
            string cloudCommand = string.Format("{{\"cmd\":\"addMsg\",\"msg\":\"fwUpdate,id:{0},path:{1}\"}}",mac.ToString(), filename);
            Console.WriteLine(cloudCommand);
            string resourceID = _dataportByAlias["_input"].ResourceID;
            try
            {
                HttpHelper.GetResponseFromHttpPost((HttpWebRequest)WebRequest.Create(Properties.TelmeTroSettings.Default.PortalsApiUrl + "data-sources/" + resourceID + "/json"), cloudCommand);
            }
            catch (Exception ex)
            {
                LogSystem.AddToLog(new LogEntry(Severity.Error, "CloudDevice.SendUploadFirmwareCommand", cloudCommand + ", Exception occured: " + ex.Message));
                throw ex;
            }
        }

        /// <summary>
        /// Posts the given text unchanged to the data source's json endpoint and returns the
        /// HttpHelper result of that post.
        /// </summary>
        internal string WriteValueToDataport(Dataport dp, string outputString)
        {
            return HttpHelper.GetResponseFromHttpPost((HttpWebRequest)WebRequest.Create(Properties.TelmeTroSettings.Default.PortalsApiUrl + "data-sources/" + dp.ResourceID + "/json"), outputString);
        }


        /// <summary>
        /// Queues the abortPodFota message on "_input"; failures are logged and rethrown.
        /// </summary>
        internal void SendUploadFirmwareAbortCommand()
        {
            string cloudCommand = "{\"cmd\":\"addMsg\",\"msg\":\"abortPodFota\"}";
            string resourceID = this._dataportByAlias["_input"].ResourceID;
            try
            {
                Console.WriteLine(cloudCommand);
                HttpHelper.GetResponseFromHttpPost((HttpWebRequest)WebRequest.Create(Properties.TelmeTroSettings.Default.PortalsApiUrl + "data-sources/" + resourceID + "/json"), cloudCommand);
            }
            catch (Exception ex)
            {
                LogSystem.AddToLog(new LogEntry(Severity.Error, "CloudDevice.SendUploadFirmwareAbortCommand", cloudCommand + ", Exception occured: " + ex.Message));
                throw ex;
            }
        }

        /// <summary>
        /// Creates the firmware upload manager with the drive root path and always reports ready;
        /// the FirmwareUploadManager property returns that manager afterwards.
        /// </summary>
        public FWUploadManagerStatus StartFWUploadManager()
        {
            _firmwareUploadManager = FirmwareUploadManager.GetFirmwareUploadTools(@"C:\");
            return FWUploadManagerStatus.ready;
        }
    }
}
