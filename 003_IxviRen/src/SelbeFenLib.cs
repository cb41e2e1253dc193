using System;
using System.Collections.Generic;
using System.Collections;
using System.IO.Ports;
using System.Resources;
using System.Net.Sockets;
using System.Configuration;
using System.Windows.Forms;
using IxviRen.Properties;


namespace IxviRen
{
    public sealed class SelbeFenLib :IEnumerable
    {
        /// <summary>
        /// Single library instance created on first request; double-checked locking keeps
        /// concurrent first calls from creating two.
        /// </summary>
        private static volatile SelbeFenLib _instance;
        private static volatile object _lock = new Object();

        public static SelbeFenLib GetSelbeFenLib()
        {

            if (_instance == null)
            {
                lock (_lock)
                {
                    if (_instance == null)
                    {
                        _instance = new SelbeFenLib();
                    }
                }
            }
            return _instance;
        }


        private IxviRenSettings _libSettings;


        /// <summary>
        /// This lists all local COM ports
        /// </summary>
        private PortList _portlist;

        /// <summary>
        /// remote IP ports, that get connected to the library.
        /// </summary>
        private List<IPPort> _remoteSiteList;

        /// <summary>
        /// user level access key handling
        /// </summary>
        internal UserLevelManager _userLevelManager;


        private EventLog _el;

        /// <summary>
        /// Default Constructor. Constructs the ports list, the event log and the user level manager.
        /// </summary>
        private SelbeFenLib()
        {
            _portlist = new PortList();
            _remoteSiteList = new List<IPPort>();
            _el = new EventLog();

            _libSettings = new IxviRenSettings();
            // Settings are wrapped for synchronized access because they are shared by all ports
            // and the key handler.
            IxviRenSettings ls = (IxviRenSettings)(SettingsBase.Synchronized(_libSettings));
            _userLevelManager = new UserLevelManager(ls.SelbeFenLibTechKey,
                                                     ls.SelbeFenLibEngKey);
            // Changed keys are written back to settings so they persist across runs.
            _userLevelManager.KeysChanged += new UserLevelManager.KeysChangedDelegate(_userLevelManager_KeysChanged);
        }


        private void _userLevelManager_KeysChanged(object o, byte[][] keys)
        {
            IxviRenSettings ls = (IxviRenSettings)(SettingsBase.Synchronized(_libSettings));
            try
            {
                // Expects exactly two keys, technician first then engineer; a shorter array or a
                // save error is swallowed and nothing is persisted.
                ls.SelbeFenLibTechKey = keys[0];
                ls.SelbeFenLibEngKey = keys[1];
                ls.Save();
            }
            catch (Exception)
            {
            }

        }


        /// <summary>
        /// this method helps construct the Detector dialog window. Returns a list of available COM Ports
        /// by name.
        /// </summary>
        /// <returns>List of available COM ports by name.</returns>
        public string[] GetPortNames()
        {
            List<String> list = new List<string>();

            foreach (COMPort p in _portlist)
            {
                list.Add(p.ToString());
            }
            return list.ToArray();
        }

        public IPPort AddRemoteSite(Socket socket, string password)
        {
            IPPort p = new IPPort(socket,_el);
            p.Password = password;
            _remoteSiteList.Add(p);
            return p;
        }

        public bool RemoveRemoteSite(IPPort remoteSite)
        {
            // Returns right after removing, so the list is not modified while the loop continues.
            foreach (IPPort s in _remoteSiteList)
            {
                if (s == remoteSite)
                {
                    if(s.Connected)
                        s.Disconnect();
                    _remoteSiteList.Remove(s);
                    return true;
                }
            }
            return false;
        }

        public string[] GetPortNames(IPPort remoteSite)
        {
            return remoteSite.GetPortNames();
        }

        /// <summary>
        /// Gets a reference to the library wide UserManager object.
        /// </summary>
        /// <param name="TechKey">A 24Byte array as received from a device by GetUserLevelInfo</param>
        /// <param name="EngKey">A 24Byte array as received from a device by GetUserLevelInfo</param>
        /// <returns>UserLevelManager</returns>
        public UserLevelManager GetUserLevelManager(byte[] TechKey, byte[] EngKey)
        {
            return _userLevelManager;
        }

        /// <summary>
        /// Gets a reference to the library wide UserManager object.
        /// </summary>
        /// <returns>UserLevelManager</returns>
        public UserLevelManager GetUserLevelManager()
        {
            return _userLevelManager;
        }

        /// <summary>
        /// 
        /// opens the spezified serial port with params from the settings file
        /// 
        /// </summary>
        /// <param name="port">SerialPort</param>
        /// <returns>true if open successful</returns>
        public bool OpenPort(COMPort port)
        {
            bool result = false;

            if (port != null)
            {
                try
                {
                    if (!port.IsOpen)
                    {
                        // Remote ports get their settings from the remote site, so only local
                        // ports load stored settings here.
                        if (port.IsLocal)
                        {
                            IxviRenSettings ls = (IxviRenSettings)(SettingsBase.Synchronized(_libSettings));

                            //Search for a specific parameter set for this port, defaults are used for automatic detection.
                            COMPortSettings portSettings = null;
                            try
                            {
                                // The first stored entry whose name matches exactly wins; without
                                // one the fixed defaults below are used.
                                for (int hit = 0; ((ls.AllCOMPortSettings != null) && (ls.AllCOMPortSettings.Length > 0))
                                                         && (hit < ls.AllCOMPortSettings.Length); hit++)
                                {
                                    if (string.Compare(ls.AllCOMPortSettings[hit].COMPortName, port.ToString()) == 0)
                                    {
                                        portSettings = ls.AllCOMPortSettings[hit];
                                        break;
                                    }
                                }

                                if (portSettings != null)
                                {
                                    //Load common scan interval (first spi can handle second spi)
                                    port.ScanFrom = Convert.ToByte(portSettings.ScanFrom);
                                    port.ScanTo = Convert.ToByte(portSettings.ScanTo);
                                    //Load defaults for automatic detection
                                    port.BaudRate = portSettings.baud;
                                    port.parity = portSettings.parity;
                                    port.Databits = 8;
                                    port.Stopbits = StopBits.One;
                                    port.DTO = portSettings.DefaultTimeout;
                                    port.DRT = portSettings.DefaultRetries;
                                    port.CIK = string.Copy(portSettings.CIK);
                                }
                                else
                                {
                                    port.ScanFrom = 1;
                                    port.ScanTo = 20;
                                    port.BaudRate = 9600;
                                    port.parity = Parity.Even;
                                    port.Databits = 8;
                                    port.Stopbits = StopBits.One;
                                    port.DTO = 400;
                                    port.DRT = 2;
                                    port.CIK = string.Empty;
                                }
                            }
                            catch (Exception ex)
                            {
                                string s = ex.Message;
                            }
                        }

                        //now pass a pointer to the log and this,
                        //thus the port can communicate wiith log and us
                        result = port.Open(_el,this);
                        if (result)
                        {
                            port.LibSettings = (IxviRenSettings)(SettingsBase.Synchronized(_libSettings));
   
                        }
                    }
                    else
                    {
                        // An already open port counts as success and is not reconfigured.
                        result = true;
                    }
                }
                catch (Exception ex)
                {
                    if ((port != null) && (port.EventLog != null))
                        port.EventLog.Add(this, ex.Message);
                    return false;
                }
            }
            return result;
        }

        public bool OpenTDA1Port(COMPort port)
        {
            bool result = false;

            if (port !=null)
            {
                if(port.IsLocal)
                {
                    if(!port.IsOpen)
                    {
                        try
                        {
                            // Fixed line settings are used for this port kind; success is the
                            // value returned by Open.
                            port.portIsTDA1 = true;
                            port.BaudRate = 115200;
                            port.parity = Parity.None;
                            port.Databits = 8;
                            port.Stopbits = StopBits.One;
                            result = port.Open(_el, this);
                        }

                        catch(Exception ex)
                        {
                            Console.WriteLine("Error = " + ex.Message);
                            result = false;
                        }
                    }

                }
            }
            return result;
        }


        /// <summary>
        /// returns reference to a COM port with specifiedname
        /// </summary>
        /// <param name="name">name of the Com port</param>
        /// <returns>COM port identifyed by name</returns>
        public COMPort GetPortByName(string name)
        {
            _portlist.RefreshPortList();
            // Accepts display names like "Device (COM3)"; the text inside the last parentheses is
            // used as the port name.
            if (name.Contains("("))
            {
                int left = name.LastIndexOf('(');
                int right = name.IndexOf(')', left);

                string n = name.Substring(left + 1, right - left - 1);
                return _portlist.GetPort(n);
            }
            else
                return _portlist.GetPort(name);
        }


        /// <summary>
        /// Gets a reference to the first remote port in the list of remote ports of remoteSite that is named "name".
        /// </summary>
        /// <param name="remoteSite">the remote serverhost</param>
        /// <param name="name">the portname which to get a ref on</param>
        /// <returns>null if port is not found, COMPort if Port is present</returns>
        public COMPort GetRemotePortByName(IPPort remoteSite, string name)
        {
            COMPort port = null;
            try
            {
                port = remoteSite.portList.GetPort(name);
            }
            catch (NullReferenceException)
            {
            }

            return port;
        }

        /// <summary>
        /// Removes a COMPort object from the list of open ports.
        /// </summary>
        /// <param name="p">reference to the COM Port which should be removed from the list</param>
        public void RemovePort(COMPort p)
        {
            _portlist.Remove(p);
        }

        /// <summary>
        /// This method scans all comports for ones that have been added since the last refresh or
        /// were previousely unavailable.
        /// </summary>
        /// <returns>a new list of available Ports</returns>
        public string[] RefreshPortList()
        {
            return _portlist.RefreshPortList();
        }

        /// <summary>
        /// Returns the list of all COM Ports that have gone missing since the last scan.
        /// </summary>
        /// <returns>an array of strings containing COM port names</returns>
        public string[] DeletedPorts()
        {
            return _portlist.DeletedPorts();
        }

        /// <summary>
        /// counts the ports in the port list
        /// </summary>
        public int NumberOfPorts
        {
            get { return _portlist.Count; }
        }


        /// <summary>
        /// Closes all COM Ports that are currently open
        /// </summary>
        public void CloseAllPorts()
        {
            _portlist.CloseAllPorts();
        }

        /// <summary>
        /// Required by Interface IEnumerable
        /// </summary>
        /// <returns>enumerator object</returns>
        IEnumerator IEnumerable.GetEnumerator()
        {
            return _portlist.GetEnumerator();
        }

        public COMPort[] AllOpenPorts
        {
            get
            {
                List<COMPort> openPortList = new List<COMPort>();
                //local COM ports
                foreach (COMPort p in _portlist)
                {
                    if (p.IsOpen)
                        openPortList.Add(p);
                }
                //remote COM ports
                try
                {
                    if ((_remoteSiteList != null) && (_remoteSiteList.Count > 0))
                    {
                        foreach (IPPort site in _remoteSiteList)
                        {
                            if (site.Connected)
                            {
                                // Remote ports are only listed for connected sites.
                                foreach (COMPort p in site.portList)
                                {   //some might be already open
                                    if (p.IsOpen)
                                        openPortList.Add(p);
                                }
                            }
                        }
                    }
                }
                catch (NullReferenceException)
                { 
                }
                return openPortList.ToArray();
            }
        }

        public IxviRenSettings GetSynchronizedSettings()
        {
            return ((IxviRenSettings)(SettingsBase.Synchronized(_libSettings)));
        }
    }
}
