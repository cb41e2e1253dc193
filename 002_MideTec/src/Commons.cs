/*
 * Keeps a serializable record of a session: which serial ports are open, the detectors on each
 * port by RS485 ID, and the placement records of forms. Ports are keyed by their Path string.
 * AddPort gives a port an empty detector list, and RemovePort drops both the path and that list.
 * AddDetectorToPort replaces any entry with the same ID. LocationVisibility pairs a point with a
 * visibility flag taken from its coordinates.
 */
using System;
using System.Collections.Generic;
using System.Drawing;

namespace MideTec
{
    internal class LocationVisibility
    {
        private Point _location;
        private bool _visible;

        public LocationVisibility(Point p)
        {
            Location = p; // automat setez si visibility
        }

        /// <summary>
        /// Visible is true only when both X and Y are zero or more, so (-1, 5) gives false and (0,
        /// 0) gives true.
        /// </summary>
        public Point Location { get => _location; set { _location = value; if (_location.X < 0 || _location.Y < 0) _visible = false; else _visible = true; } }

        public bool Visible => _visible;
    }

    [Serializable()]
    public class SessionInfo
    {
        public List<string> listOfOpenPorts;
        public Dictionary<string, List<DetectorSessionInfo>> listOfDetectorsbyPort;
        public List<IxviRen.FormTypePosNSize> listOfForms;

        public SessionInfo()
        {
            listOfOpenPorts = new List<string>();
            listOfDetectorsbyPort = new Dictionary<string, List<DetectorSessionInfo>>();
            listOfForms = new List<IxviRen.FormTypePosNSize>();
        }

        public void AddPort(IxviRen.COMPort p)
        {
            // Both checks use Path, so adding the same port twice creates no duplicate and keeps
            // its existing detector list.
            if (!listOfOpenPorts.Contains(p.Path))
                listOfOpenPorts.Add(p.Path);

            if (!listOfDetectorsbyPort.ContainsKey(p.Path))
                listOfDetectorsbyPort.Add(p.Path, new List<DetectorSessionInfo>());
        }

        public void RemovePort(IxviRen.COMPort p)
        {
            if (listOfOpenPorts.Contains(p.Path))
                listOfOpenPorts.Remove(p.Path);

            // The port's detector list goes with it, so a port added again later starts with no
            // detectors.
            if (listOfDetectorsbyPort.ContainsKey(p.Path))
            {
                listOfDetectorsbyPort[p.Path].Clear();
                listOfDetectorsbyPort.Remove(p.Path);
            }
        }

        public void AddDetectorToPort(IxviRen.COMPort p, int ID)
        {
            // Only the first entry with a matching ID is removed, and the new entry is appended at
            // the end. For a port never passed to AddPort, a list is created here, but the path is
            // not put into listOfOpenPorts.
            DetectorSessionInfo a = null;
            if (listOfDetectorsbyPort.ContainsKey(p.Path))
            {
                foreach (DetectorSessionInfo d in listOfDetectorsbyPort[p.Path])
                {
                    if (d.RS485ID == ID)
                    {
                        a = d; break;
                    }

                }
                if (a != null)
                {
                    listOfDetectorsbyPort[p.Path].Remove(a);
                }
            }
            else
            {
                listOfDetectorsbyPort.Add(p.Path, new List<DetectorSessionInfo>());
            }

            listOfDetectorsbyPort[p.Path].Add(new DetectorSessionInfo(ID));
        }

        /// <summary>
        /// Follows the same replace-then-append rule as the ID-only overload, but the new entry
        /// carries a name and is therefore marked custom.
        /// </summary>
        public void AddDetectorToPort(IxviRen.COMPort p, int ID, string name)
        {
            DetectorSessionInfo a = null;
            if (listOfDetectorsbyPort.ContainsKey(p.Path))
            {
                foreach (DetectorSessionInfo d in listOfDetectorsbyPort[p.Path])
                {
                    if (d.RS485ID == ID)
                    {
                        a = d; break;
                    }
                }
                if (a != null)
                {
                    listOfDetectorsbyPort[p.Path].Remove(a);
                }
            }
            else
            {
                listOfDetectorsbyPort.Add(p.Path, new List<DetectorSessionInfo>());
            }

            listOfDetectorsbyPort[p.Path].Add(new DetectorSessionInfo(ID, name));
        }

        public void AddForm(System.Windows.Forms.Form f)
        {
            // The Tag's type is matched by its full name, so subclasses are not stored. Forms
            // without a Tag are skipped, and adding the same form twice stores two entries.
            if(f.Tag != null && f.Tag.GetType().ToString() == "IxviRen.FormTypePosNSize")
            {
                listOfForms.Add((IxviRen.FormTypePosNSize)f.Tag);
            }
        }
    }

    [Serializable()]
    public class DetectorSessionInfo
    {
        int _RS485ID;
        DetType _dt;
        string _name;

        public int RS485ID => _RS485ID;

        public DetType DetectorType => _dt;

        public string DetName => _name;

        public DetectorSessionInfo()
        {
            _RS485ID = 0;
            // Defaults of ID 0, RENVINEX and an empty name, which the other constructors then
            // build on.
            _dt = DetType.RENVINEX;
            _name = string.Empty;   
        }

        /// <summary>
        /// Kind is always RENVINEX and the name empty when no name is given.
        /// </summary>
        public DetectorSessionInfo(int ID):this()
        {            
            _RS485ID = ID;
            _dt = DetType.RENVINEX;
            _name = string.Empty;
        }

        /// <summary>
        /// Giving a name marks the detector as custom, after the ID constructor has set RENVINEX.
        /// </summary>
        public DetectorSessionInfo(int ID, string name):this(ID)
        {            
            _name = name;
            _dt = DetType.custom;
        }

        /// <summary>
        /// Stored as a byte, with RENVINEX = 0 and custom = 1.
        /// </summary>
        public enum DetType:byte { RENVINEX, custom };
    }
}
