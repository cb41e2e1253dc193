/*
 * Represents one detector reached through a cloud device. It holds the detector's status byte, a
 * GPS position, and firmware numbers read from the base class's raw JSON descriptor. Status
 * arrives in one of two ways: as a raw integer through ProcessNewStatus, which raises StatusUpdate
 * on relevant changes, or as a JSON map through ExtractStatus, which only stores it. Renaming,
 * location, GPS lookup and firmware calls each look up the parent device by _parentRID through the
 * cloud singleton and pass it this detector's alias.
 */
using LorbeTec;
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using IxviRen;

namespace TelmeTro
{
    public class CloudPOD : Dataport, IParkingOccupancyDetector
    {
        /// <summary>
        /// Raised only by ProcessNewStatus, with this object and the stored status byte.
        /// </summary>
        public event PODStatusUpdateDelegate StatusUpdate;

        private int _bhFamily;
        private PODStatusByte _statusByte;
        private Location _location;
        private GPSData _latlongrot;
        
        public Dictionary<string, string> properties { get; set; }
        public int BHFamily
        {
            get { return _bhFamily; }
        }
        public PODStatusByte PODStatus 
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
            get { return this._alias.ToLower(); } //POD alias is the MAC address of the device.
        }
        public string serialNumber
        {
            get { return this._alias.ToLower(); }
        }

        public bool HasValidGPSData 
        { 
        	get 
        	{
                // A position of exactly (0,0) counts as no data; a nonzero value in either
                // coordinate makes it valid.
                return   (_latlongrot.Latitude != 0.0) || (_latlongrot.Longitude != 0.0);
        	} 
        }

        public UInt16 FWVersion
        {
            get
            {
                UInt16 val;
                // Reads fwVer.value from the base class's raw JSON descriptor; a null descriptor,
                // a missing token or text that does not fit 0–65535 all give 0.
                if (_rawJDescriptor != null)
                {
                    try
                    {
                        val = Convert.ToUInt16(Convert.ToString(_rawJDescriptor.SelectToken("fwVer.value")));
                    }
                    catch
                    {
                        val = 0;
                    }
                }
                else
                {
                    return 0;
                }
                return val;
            }
        }

        public Byte FWRevision
        {
            get
            {
                Byte val;
                // Works like FWVersion but reads fwRev.value and is limited to 0–255, so "300"
                // overflows and gives 0.
                if (_rawJDescriptor != null)
                {
                    try
                    {
                        val = Convert.ToByte(Convert.ToString(_rawJDescriptor.SelectToken("fwRev.value")));
                    }
                    catch
                    {
                        val = 0;
                    }
                }
                else
                {
                    return 0;
                }
                return val;
            }
        }


        /// <summary>
        /// Makes the next ProcessNewStatus raise StatusUpdate even when no bits changed; it is
        /// cleared only once the event has actually been raised.
        /// </summary>
        private bool firstUpdate = true;

        /// <summary>
        /// This must be initialised after the Datport base is created.
        /// </summary>
        public CloudPOD(CloudDevice dev, string name, string alias, string rid)
            : base(dev,name, alias, rid)
        {
            _statusByte = new PODStatusByte();
            _location = Location.Cloud;
            _latlongrot = new GPSData();
            _bhFamily = 8;
        }

        public void ProcessNewStatus(int value)
        {
            // 0xE3 masks out bits 2 to 4, so for users below manager, changes in only those bits
            // store the new byte without notifying.
            byte userFilter = (UserLevelManager.userLevel < Privilege.manager) ? Convert.ToByte(0xE3): Convert.ToByte(0xFF);
            byte statusByte = Convert.ToByte(value);
            //Isolate the bits that are different
            Byte diffBits = (byte)((statusByte) ^ (_statusByte.AsByteValue));

            // Example: stored 0x01 and new 0x05 give diffBits 0x04; since 0x04 & 0xE3 is 0, a
            // lower user gets no event, while with 0xFF the event fires.
            if (diffBits > 0 || _statusByte.IsUnknown  || firstUpdate)
            {
                _statusByte.AsByteValue = statusByte;
                // With no handler attached the byte is still stored, but firstUpdate stays true.
                if (StatusUpdate != null)
                {
                    if ((diffBits & userFilter) > 0 || firstUpdate)
                    {
                        StatusUpdate(this, _statusByte);
                        firstUpdate = false;
                    }
                }
            }
        }

        internal void ExtractStatus(string statusString)
        {
            // Expects a JSON object mapping names to hex strings; only the entry whose key equals
            // _name is used, and no event is raised.
            Dictionary<string, string> PodStatus = JsonConvert.DeserializeObject<Dictionary<string, string>>(statusString);
            foreach (var key in PodStatus.Keys)
            {
                if (this._name == key)
                {
                    try
                    {
                        // Parses base 16, so "1A" gives 26; text that is not hex or exceeds FF
                        // marks the status unknown.
                        this._statusByte.AsByteValue = Convert.ToByte(PodStatus[key],16);
                    }
                    catch
                    {
                        this._statusByte.ChangeToUnknownStatus();
                    }
                }
            }
        }

        public void Rename(string newName)
        {
            CloudSingleton.GetCloudInterface().FindDeviceByRID(_parentRID).RenamePOD1(this._alias, newName);
        }


        public void SaveLocation(double Lat, double Long, Int16 rot)
        {
            CloudSingleton.GetCloudInterface().FindDeviceByRID(_parentRID).SetPODLocation(this.mac, Lat.ToString(), Long.ToString(), rot.ToString());
        }

        public bool GetGPSData()
        {
            // The fetched position replaces the cached one only when a coordinate is nonzero;
            // otherwise the old value stays and false is returned.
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

        public PODStatusByte[] GetHistoricValues(DateTime startTime, DateTime endTime)
        {
            var dd = CloudSingleton.GetCloudInterface().FindDeviceByRID(_parentRID);
            return null;
        }

        public void UploadFirmwareThroughBS2Cloud(string filename)
        {
            // The lowercased alias is parsed as hexadecimal, so "00a1" gives 161; non-hex text or
            // more than eight hex digits throws before anything is sent.
            CloudSingleton.GetCloudInterface().FindDeviceByRID(_parentRID).SendUploadFirmwareCommand(filename, Convert.ToInt32(mac, 16));
        }

        public void UploadFirmwareSendAbort()
        {
            CloudSingleton.GetCloudInterface().FindDeviceByRID(_parentRID).SendUploadFirmwareAbortCommand();
        }
       
        /// <summary>
        /// Orders detectors by _name with String.Compare, which is culture-sensitive and places a
        /// null name first.
        /// </summary>
        public class PD1Comparer : IComparer<CloudPOD>
        {
            public int Compare(CloudPOD x, CloudPOD y)
            {
                var a = x;
                var b = y;
                return String.Compare(a._name, b._name);
            }
        }
    }
}
