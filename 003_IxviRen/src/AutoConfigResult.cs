/*
 * Holds the outcome of an auto-configuration attempt on a COM port: the port, the detectors that
 * took part, a success flag and a reason, all exposed through read-only properties.
 */
using System;
using System.Collections.Generic;

namespace IxviRen
{
    public class AutoConfigResult
    {
        private COMPort _port;
        private List<Detector> _participatingDetectors;
        private bool _success;
        private String _reason;

        public COMPort port
        { get { return _port; } }
        public List<Detector> ParticipatingDetectors
        { get { return _participatingDetectors; } }
        public bool Success
        { get { return _success; } }
        public String Reason
        { get { return _reason; } }

        /// <summary>
        /// Defaults are a null port, an empty detector list, false and an empty reason; each
        /// chained constructor overwrites only what it adds.
        /// </summary>
        public AutoConfigResult()
        {
            _port = null;
            _participatingDetectors = new List<Detector>();
            _success = false;
            _reason = String.Empty;
        }

        public AutoConfigResult(COMPort port)
            : this()
        {
            _port = port;
        }

        public AutoConfigResult(COMPort port, List<Detector> ld, bool success)
            : this(port)
        {
            // The given list reference is stored as is, so a null argument leaves the property
            // null.
            _participatingDetectors = ld;
            _success = success;
        }

        public AutoConfigResult(COMPort port, List<Detector> ld, bool success, String reason)
            : this(port, ld, success)
        {
            _reason = reason;
        }
    }
}
