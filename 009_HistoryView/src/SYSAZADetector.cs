using System;
using System.Collections.Generic;
using System.Linq;
using LorbeTec;
using IxviRen;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace HistoryView
{
    /// <summary>
    /// datatype to represent a traffic detector and represent traffic counts
    /// </summary>
    class SYSAZADetector
    {
        /// <summary>
        /// Only stores the bounds; nothing shown reads them back.
        /// </summary>
        private struct Period
        {
            private DateTime begin;
            private DateTime end;
            
            public Period(DateTime start, DateTime finish)
            {
                begin = start;
                end = finish;
            }
        }

        private string _name;
        private string _id;
        /// <summary>
        /// Maps the time a descriptor took effect to the descriptor string.
        /// </summary>
        private Dictionary<DateTime, string> _descriptorHistory;
        private List<CompleteVehicleRecord> _listOfVehicles;
        private List<Period> _listOfPeriods;

        /// <summary>
        /// Name of the detector
        /// </summary>
        public string Name { get { return _name; } }

        /// <summary>
        /// unique ID of the detector
        /// </summary>
        public string ID { get { return _id; } }

        /// <summary>
        /// shows what descriptor string was valid at each time point
        /// </summary>
        public Dictionary<DateTime, string> DescriptorHistory
        {
            get { return _descriptorHistory; }
        }

        /// <summary>
        /// vehicles reconstructed by AddHistory
        /// </summary>
        internal List<CompleteVehicleRecord> Vehicles { get { return _listOfVehicles; } }

        /// <summary>
        /// default constructor, dummy values
        /// </summary>
        public SYSAZADetector()
        {
            _name = "detector";
            _id = "1";
            _descriptorHistory = new Dictionary<DateTime, string>();
            _listOfVehicles = new List<CompleteVehicleRecord>();
            _listOfPeriods = new List<Period>();
        }

        /// <summary>
        /// alternate constructor
        /// </summary>
        /// <param name="name"></param>
        /// <param name="ID"></param>
        public SYSAZADetector(string name, string ID) : this()
        {
            _name = name;
            _id = ID;
        }

        /// <summary>
        /// adds a valid time period from start to finish
        /// </summary>
        /// <param name="begin"></param>
        /// <param name="end"></param>
        public void AddPeriod(DateTime begin, DateTime end)
        {
            _listOfPeriods.Add(new Period(begin, end));
        }

        /// <summary>
        /// returns the descriptor valid at the date/time specified
        /// </summary>
        public string GetDescriptor(DateTime dt)
        {
            if (_descriptorHistory != null)
            {
                if (_descriptorHistory.Count > 0)
                {
                    // MinValue marks that no key has been passed yet; keys are walked in time order.
                    DateTime prevDT = DateTime.MinValue;
                    bool found = false;
                    foreach (DateTime dtPoint in _descriptorHistory.Keys.OrderBy(k => k))
                    {
                        // find the dtPoint in the history where our date falls
                        if (dt < dtPoint)
                        {
                            // The latest key not after dt has already been passed.
                            break;
                        }
                        else
                        {
                            prevDT = dtPoint;
                            found = true;
                        }
                    }
                    if (found)
                    {
                        return _descriptorHistory[prevDT];
                    }
                }
            }

            // default answer, if no history, or search fails
            return "{\"hh\",\"mm\",\"ss\",\"kmh\",\"len\",\"counter\"}";
        }

        /// <summary>
        /// for reconstructing lists of vehicles from history from the sysaza
        /// 
        /// Sample JSON:
        /// cloudTime: 2017-09-17T10:47:10Z.  
        /// dataPortValue:
        ///   "{\"trafficData\":[\"16\",\"47\",\"07\",\"242\",\"1050\",\"260\",\"0\",\"0\",\"0\",\"0\"],
        ///   \"siteSerial\":\"SYSAZA3-00242\",
        ///   \"siteName\":\"Test-242\",
        ///   \"timeStamp\":{\"day\":\"17\",\"month\":\"09\",\"year\":\"2017\",\"hr\":\"10\",\"min\":\"32\",\"sec\":\"14\"},
        ///   \"programName\":\"basic\",
        ///   \"deviceType\":\"sysaza3\"}",
        /// required:
        ///     cloudTime date/time w/seconds (with timezone)
        ///     id nr (to look up detector from name)
        ///     SYSAZADetectorManager must keep a real-time data dictionary of cleaned and validated data
        /// </summary>
        /// <param name="cloudTime">the date/time of the sample</param>
        /// <param name="dataPortValue">the string of JSON containing the data from the sysaza</param>
        internal void AddHistory(DateTime cloudTime, string dataPortValue)
        {
            int hr = 0;
            int min = 0;
            int sec = 0;
            int speed = 0;
            int length = 0;
            int counter = 0;
            bool isValid;

            // Wrapping the value in brackets lets one object, or several comma-separated objects,
            // parse as a single array.
            JArray j_sets;
            try
            {
                j_sets = JArray.Parse("[" + dataPortValue + "]");
            }
            catch (Exception e)
            {
                LogSystem.AddToLog(new LogEntry(Severity.ERROR, "HistoryView.SYSAZADetector.AddHistory()", "exception parsing dataport value: " + e.Message));
                return;
            }
            foreach (JToken x in j_sets)
            {
                if (x["trafficData"] != null)
                {
                    try {
                    // Only the first six fields are read; any trailing fields are ignored.
                    string[] strDataArray = JsonConvert.DeserializeObject<string[]>(x["trafficData"].ToString());
                        //Convert values to numeric.
                        isValid = int.TryParse(strDataArray[0], out hr);
                        if (isValid) { isValid = int.TryParse(strDataArray[1], out min); }
                        if (isValid) { isValid = int.TryParse(strDataArray[2], out sec); }
                        if (isValid) { isValid = int.TryParse(strDataArray[3], out speed); }
                        if (isValid) { isValid = int.TryParse(strDataArray[4], out length); }
                        if (isValid) { isValid = int.TryParse(strDataArray[5], out counter); }

                        // A zero length or zero speed drops the record. A trafficData array with
                        // fewer than six entries throws, and the catch below logs it.
                        if (isValid && (length != 0) && (speed != 0))
                        {
                            //Now put values together to form a DateTime object.
                            DateTime SYSAZA_TimeStamp = new DateTime(
                                cloudTime.Year,
                                cloudTime.Month, 
                                cloudTime.Day,
                                hr,
                                min,
                                sec);

                            //Post midnight Cloud Time	&   TOD from 11 pm night before.
                            if ((cloudTime.Hour == 0) && (hr == 23))
                            {
                                // A cloud time of 00:05 on the 18th with a device hour of 23 first
                                // builds 23:xx on the 18th; subtracting a day gives 23:xx on the
                                // 17th.
                                SYSAZA_TimeStamp = SYSAZA_TimeStamp.Subtract(new TimeSpan(24, 0, 0));
                            }

                            // PRODUCE Vehicle Record
                            CompleteVehicleRecord tmpDP = CompleteVehicleRecord.CreateManually(
                                SYSAZA_TimeStamp,                              // vehicle record timestamp
                                0,                                          // rs485 id
                                speed * 10,                                 // speed
                                0,
                                counter,                                    // SYSAZA specific field (can't use it as lane id)
                                length / 10.0f);   // meters 

                            // update data
                            _listOfVehicles.Add(tmpDP);
                        }
                    }
                    catch (Exception e)
                    {
                        // quick, dirty solution...a potential performance issue, but we
                        // know some users using shoddy data
                        LogSystem.AddToLog(new LogEntry(Severity.ERROR, "HistoryView.SYSAZADetector.AddHistory()", "exception parsing dataport value: " + e.Message));
                    }
                }
            }
        }
    }
}
