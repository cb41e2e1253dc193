using System;
using System.Globalization;
using IxviRen;

namespace TelmeTro
{
    /// <summary>
    /// One vehicle from the stored traffic data of a cloud traffic detector. Occupancy and time
    /// gap stay -1 when the data holds none.
    /// </summary>
    public class VehicleRecord
    {
        public DateTime timestamp;
        public VehiclePosition position;
        public int speed;
        public float length;
        public int classID;
        public float occupancy = -1f;
        public float timegap = -1f;
        public uint statByte;
        public uint LifetimeVehicleCounter;

        /// <summary>
        /// The record as one line of a traffic log file (with line end), in the column order of
        /// the log header: time, speed, length, class, lane, occupancy, time gap, status, counter.
        /// </summary>
        public string ToLogFileLine()
        {
            string lane = position == VehiclePosition.Unknown ? "-" : position.ToString().Substring(0, 1);
            return string.Format(CultureInfo.InvariantCulture, "{0:HH:mm:ss.fff}|  {1,3} |{2,4:N1}| {3,4}  | {4,1} |  {5,6:N2}   |  {6,7:N2} | 0x{7:X2} |{8,9} |{9}",
                timestamp, speed, length, classID, lane, occupancy, timegap, statByte, LifetimeVehicleCounter, Environment.NewLine);
        }
    }
}
