using System;
using System.Collections.Generic;
using System.Net;
using LorbeTec;
using Newtonsoft.Json.Linq;
using clronep;

namespace TelmeTro
{
    /// <summary>
    /// The one connection to the cloud: the portals of the signed-in user, the RPC client the
    /// devices read and wait through, and the connection status that long polling reports.
    /// </summary>
    public class CloudSingleton
    {
        public enum ConnectionStatus : byte { unknown, connected, notConnected }

        public delegate void ConnectionStatusChangedDelegate(object sender, ConnectionStatus newStatus);
        public event ConnectionStatusChangedDelegate ConnectionStatusChanged;

        static CloudSingleton _instance;
        static readonly object _lock = new object();

        OnepV1 _onePlatform;
        List<Portal> _portals = new List<Portal>();
        ConnectionStatus _connectionStatus = ConnectionStatus.unknown;

        private CloudSingleton()
        {
            _onePlatform = new OnepV1(Properties.TelmeTroSettings.Default.RpcUrl, 10000);
        }

        public static CloudSingleton GetCloudInterface()
        {
            lock (_lock)
            {
                if (_instance == null)
                    _instance = new CloudSingleton();
                return _instance;
            }
        }

        public OnepV1 OnePlatform { get { return _onePlatform; } }
        public List<Portal> Portals { get { return _portals; } }
        public ConnectionStatus connectionStatus { get { return _connectionStatus; } }

        /// <summary>
        /// Signs in with the user's name and password and reads the user's portals; the portals of
        /// an earlier sign-in are stopped. A refused sign-in throws the server's WebException.
        /// </summary>
        public List<Portal> SignIn(string userName, string password)
        {
            SignOut();
            HttpHelper.UserName = userName;
            HttpHelper.Password = password;
            _onePlatform = new OnepV1(Properties.TelmeTroSettings.Default.RpcUrl, 10000);
            List<Portal> portals = new List<Portal>();
            foreach (JToken p in GetPortalsOfUser())
                portals.Add(new Portal((string)p["PortalName"], (string)p["PortalRID"], (string)p["PortalID"], p.ToString()));
            _portals = portals;
            return portals;
        }

        /// <summary>Reads the user's portals again and adds those not yet held.</summary>
        public List<Portal> RefreshPortals()
        {
            foreach (JToken p in GetPortalsOfUser())
                if (!_portals.Exists(x => x.ResourceID == (string)p["PortalRID"]))
                    _portals.Add(new Portal((string)p["PortalName"], (string)p["PortalRID"], (string)p["PortalID"], p.ToString()));
            return _portals;
        }

        /// <summary>Stops the portals' status polling and long polling and forgets them.</summary>
        public void SignOut()
        {
            foreach (Portal p in _portals)
                p.Stop();
            _portals = new List<Portal>();
        }

        JArray GetPortalsOfUser()
        {
            return JArray.Parse(HttpHelper.GetResponseFromHttpGet((HttpWebRequest)WebRequest.Create(Properties.TelmeTroSettings.Default.PortalsApiUrl + "users/_this/portals")));
        }

        public string GetIDOfPortal()
        {
            return (string)GetPortalsOfUser()[0]["PortalID"];
        }

        /// <summary>Renames a portal in the cloud and returns the name the cloud then holds.</summary>
        public string RenamePortal(string portalID, string newName)
        {
            JObject body = new JObject(new JProperty("info", new JObject(new JProperty("description", new JObject(new JProperty("name", newName))))));
            string response = HttpHelper.GetResponseFromHttpPut((HttpWebRequest)WebRequest.Create(Properties.TelmeTroSettings.Default.PortalsApiUrl + "portals/" + portalID), body.ToString());
            return (string)JToken.Parse(response).SelectToken("info.description.name");
        }

        public CloudDevice FindDeviceByRID(string rid)
        {
            foreach (Portal p in _portals)
            {
                CloudDevice device = p.FindDeviceByRID(rid);
                if (device != null)
                    return device;
            }
            return null;
        }

        public CloudPOD FindPODByMAC(string mac)
        {
            foreach (Portal p in _portals)
                foreach (CloudDevice device in p.DeviceList)
                {
                    CloudPOD pod = device.FindPODbyMAC(mac);
                    if (pod != null)
                        return pod;
                }
            return null;
        }

        /// <summary>Raises ConnectionStatusChanged when the status differs from the last one.</summary>
        public void PropagateNewConnectionStatus(ConnectionStatus newStatus)
        {
            if (newStatus == _connectionStatus)
                return;
            _connectionStatus = newStatus;
            LogSystem.AddToLog(new LogEntry(Severity.Info, "CloudSingleton", "Connection status: " + newStatus));
            if (ConnectionStatusChanged != null)
                ConnectionStatusChanged(this, newStatus);
        }
    }
}
