using System;
using System.Linq;
using LorbeTec;

namespace IxviRen
{
    /// <summary>
    /// The <see cref="CompleteVehicleRecord"/> class contains vehicle and detector event information in fields of heterogeneous, native data types and methods
    /// with which to build instances of the class.  
    /// </summary>
    /// <remarks>
    /// Both <see cref="VDS"/> and <see cref="TLS"/> classes have a property of type <see cref="RecordType"/> that specifies the implementation and requirements of a particular manufacturer. 
    /// The actual collection of vehicle and just detector status events is done by the manufacturer-specific implementation 
    /// in the RecordVehicle method.  Use the main GUI to create single instances of this class or, if
    /// data collection is desired, as shown in the ConsoleApplication example.
    /// </remarks>
    public class CompleteVehicleRecord
    {

        private string _separator = System.Globalization.CultureInfo.CurrentCulture.TextInfo.ListSeparator;
        /// <summary>
        /// The data type of a record in the log file as determined by the manufacturer implementation
        /// </summary>
        public RecordType recordType;
        /// <summary>
        /// The time when the data was received
        /// </summary>
        public DateTime timeStamp;
        /// <summary>
        /// The measured speed in tenths of km/hr
        /// </summary>
        public int speed;       
        /// <summary>
        /// The measured length in hundredths of a meter.  If not measured, this property will have value -1.
        /// </summary>
        public int length;
        
        /// <summary>
        /// The classification of the vehicle
        /// </summary>
        public int classID;
        /// <summary>
        /// The lane position of the vehicle detection
        /// </summary>
        public VehiclePosition position;
        /// <summary>
        /// The occupancy in thousandths (XYZ.VWX)
        /// </summary>
        public int occupancy;
        /// <summary>
        /// The time gap in thousandths of a second
        /// </summary>
        public int timegap;
        /// <summary>
        /// The detector status flag as described in <see cref="TLS.GetReadableStatusFlag"/>
        /// </summary>
        public int status;        
        /// <summary>
        /// The count of vehicles since the detector was restarted, stored internally as an unsigned integer which will roll over at a value of 255.
        /// For certain historical data file formats, this information was not recorded, and this field will have a value of 0.
        /// </summary>
        public int lifetimeCounter;        
        /// <summary>
        /// The non-zero values of the timer in thousandths of a second.
        /// </summary>
        public int syncTimer;        


        /// <summary>
        /// Returns the lane position read from the CompleteVehicleRecord as a string
        /// </summary>
        public string VehiclePositionString
        {
            get { return this.GetPositionString(); }
        }

        /// <summary>
        /// Returns a string representing a data log file line item
        /// </summary>
        public string LogFileLineItem
        {
            // Index 0 is a string, so the D format is ignored and it pads to three places; index
            // 11 is always empty. The status is written as "0x" plus its hex digits, e.g. 26
            // gives "0x1A".
            get { return String.Format("{0,3:D}{15}{1,2:D2}:{12,2:D2}:{13,2:D2}.{14,3:D3}{15}  {2,3:D} {15}{3,4:N1}{15} {4,4}  {15} {9,1} {15}  {5,6:N2}   {15}  {6,7:N2} {15} {7,4} {15}{8,9:G} {15} {10,6:F3}{11}",
                        "0",
                        timeStamp.Hour,
                        Convert.ToInt32(Math.Round((double)speed)/10),
                        length == -1 ? 0 : (float)length / 100,
                        classID,
                        (float)occupancy / 1000,
                        (float)timegap / 1000,
                        "0x" + status.ToString("X"),
                        lifetimeCounter,
                        VehiclePositionString,
                        syncTimer,
                        "",
                        timeStamp.Minute,
                        timeStamp.Second,
                        timeStamp.Millisecond,
                        this._separator);

            }
        }

        /// <summary>
        /// Same layout as LogFileLineItem with a date before the time. Year prints in full, so
        /// 2024-03-05 gives "20240305", not a six-digit YYMMDD.
        /// </summary>
        public string LogFileLineItemWithDateYYMMDD
        {
            get
            {
                // Unlike LogFileLineItem, the timegap column here is six wide and index 0 is empty
                // rather than "0".
                return String.Format("{0,3:D}{15}{16,2:D2}{17,2:D2}{18,2:D2} {1,2:D2}:{12,2:D2}:{13,2:D2}.{14,3:D3}{15}  {2,3:D} {15}{3,4:N1}{15} {4,4}  {15} {9,1} {15}  {5,6:N2}   {15}  {6,6:N2}  {15} {7,4} {15}{8,9:G} {15} {10,6:F3}{11}",
                    "",
                    timeStamp.Hour,
                    Convert.ToInt32(Math.Round((double)speed) / 10),
                    length == -1 ? 0 : (float)length / 100,
                    classID,
                    (float)occupancy / 1000,
                    (float)timegap / 1000,
                    "0x" + status.ToString("X"),
                    lifetimeCounter,
                    VehiclePositionString,
                    syncTimer,
                    "",
                    timeStamp.Minute,
                    timeStamp.Second,
                    timeStamp.Millisecond,
                    this._separator,
                    timeStamp.Year,
                    timeStamp.Month,
                    timeStamp.Day);
            }
        }
        /// <summary>
        /// Time of day comes from the general "G" format of the current culture, so this line's
        /// layout changes with the machine's locale; indexes 12 to 19 are unused.
        /// </summary>
        public string LogFileLineItemWithDateLocale
        {
            get
            {
                return String.Format("{0,3:D}{15} {11} {15}  {2,3:D} {15}{3,4:N1}{15} {4,4}  {15} {9,1} {15}  {5,6:N2}   {15}  {6,6:N2}  {15} {7,4} {15}{8,9:G} {15} {10,6:F3}",
                            "",
                            "",
                            Convert.ToInt32(Math.Round((double)speed) / 10),
                            length == -1 ? 0 : (float)length / 100,
                            classID,
                            (float)occupancy / 1000,
                            (float)timegap / 1000,
                            "0x" + status.ToString("X"),
                            lifetimeCounter,
                            VehiclePositionString,
                            syncTimer,
                            this.timeStamp.ToString("G"),
                            "",
                            "",
                            "",
                            this._separator,
                            "",
                            "",
                            "",
                            "");

            }
        }
        /// <summary>
        /// A private class constructor, used by the Create() static class methods
        /// </summary>
        private CompleteVehicleRecord()
        {
            // Defaults mark unset values: length -1 means not measured and syncTimer -1 means no
            // timer value. Class 6 is the default classification.
            timeStamp = DateTime.Now;
            speed = 0;
            length = -1;
            classID = 6;
            position = VehiclePosition.Unknown;
            occupancy = 0;
            timegap = 0;
            status = 0;
            lifetimeCounter = 0;
            syncTimer = -1;
        }

        /// <summary>
        /// Produces a new instance of CompleteVehicleRecord with field values set from arguments
        /// </summary>
        /// <param name="date">Current date, used to set timeStamp property</param>
        /// <param name="logEntryTime">Time of vehicle or detector status, will set timeStamp property</param>
        /// <param name="Speed">Reported speed in km/hr</param>
        /// <param name="Length">Reported length in meters</param>
        /// <param name="ClassID">Reported classification</param>
        /// <param name="Position">Vehicle lane position</param>
        /// <param name="Occupancy">Reported occupancy</param>
        /// <param name="TimeGap">Calculated time gap in seconds</param>
        /// <param name="Status">Detector status flag, see <see cref="TLS.GetReadableStatusFlag"/></param>
        /// <param name="LifetimeCounter">Lifetime count of vehicles since detector reset</param>
        /// <param name="SyncTimer">Detector sync timer value in seconds</param>
        /// <returns></returns>
        public static CompleteVehicleRecord Create(DateTime date, string logEntryTime, string Speed, string Length, string ClassID, string Position, string Occupancy, string TimeGap, string Status, string LifetimeCounter, string SyncTimer)
        {
            CompleteVehicleRecord vehicleRecord = new CompleteVehicleRecord();

            bool parseResult = false;
            DateTime parsedTime;
            // Only the time of day is taken from the log entry; the date always comes from the
            // date argument.
            parseResult = DateTime.TryParse(logEntryTime, out parsedTime);
            if (!parseResult)
                throw new FormatException("Unable to parse time: " + logEntryTime);

            vehicleRecord.timeStamp = new DateTime(date.Year,
                                date.Month,
                                date.Day,
                                parsedTime.Hour,
                                parsedTime.Minute,
                                parsedTime.Second,
                                parsedTime.Millisecond);

            float tempSpeed = 0;
            parseResult = float.TryParse(Speed, out tempSpeed);
            if (!parseResult)
                throw new FormatException("Unable to parse speed: " + Speed);
            // Speed in km/h becomes tenths, e.g. "87.6" gives 876. Convert.ToInt32 rounds half to
            // even.
            vehicleRecord.speed = Convert.ToInt32(tempSpeed * 10);

            float tempLength = 0;
            parseResult = float.TryParse(Length, out tempLength);
            if (!parseResult)
                throw new FormatException("Unable to parse length:  " + Length);
            // Metres become hundredths, e.g. "4.35" gives 435. A log value of 0 stays 0 and is not
            // turned into the -1 "not measured" marker.
            vehicleRecord.length = Convert.ToInt32(tempLength * 100);

            // ClassID is parsed straight into the field, so on failure it is overwritten with 0
            // before the exception.
            parseResult = int.TryParse(ClassID, out vehicleRecord.classID);
            if (!parseResult)
                throw new FormatException("Unable to parse ClassID:  " + ClassID);

            // A null position, or one without '-' or '^', keeps the constructor's unknown value.
            if (Position != null)
            {
                if (Position.Contains("-") || Position.Contains("^"))
                {
                    switch (Position.Trim())
                    {
                        case "^--":
                            vehicleRecord.position = VehiclePosition.Left;
                            break;
                        case "-^-":
                            vehicleRecord.position = VehiclePosition.Middle;
                            break;
                        case "--^":
                            vehicleRecord.position = VehiclePosition.Right;
                            break;
                        default:
                            vehicleRecord.position = VehiclePosition.Unknown;
                            break;
                    }
                }
            }

            float tempOccupancy = 0;
            parseResult = float.TryParse(Occupancy, out tempOccupancy);
            if (!parseResult)
                throw new FormatException("Unable to parse Occupancy: " + Occupancy);
            // Occupancy becomes thousandths, e.g. "0.125" gives 125.
            vehicleRecord.occupancy = Convert.ToInt32(tempOccupancy * 1000);
            
            float tempTimeGap = 0;
            parseResult = float.TryParse(TimeGap, out tempTimeGap);
            if (!parseResult)
                throw new FormatException("Unable to parse Time Gap: " + TimeGap);
            vehicleRecord.timegap = Convert.ToInt32(tempTimeGap * 1000);
            
            vehicleRecord.status = 0;
            if (Status != null)
            {
                // Skips the two characters of "0x", as in the status-only overload. Text without
                // "0x" leaves status at 0 without an error.
                if (Status.Contains("0x"))
                {
                    try
                    {
                        vehicleRecord.status = int.Parse(Status.Substring(2), System.Globalization.NumberStyles.HexNumber);
                    }
                    catch (Exception e)
                    {
                        throw new FormatException("Unable to parse Status: " + e.Message);
                    }
                }
            }

            // lifetimeCounter is parsed straight into the field, so it becomes 0 on failure before
            // the exception.
            parseResult = int.TryParse(LifetimeCounter, out vehicleRecord.lifetimeCounter);
            if (!parseResult)
                throw new FormatException("Unable to parse LifetimeCounter: " + LifetimeCounter);

            float tempSyncTimer = 0;
            parseResult = float.TryParse(SyncTimer, out tempSyncTimer);
            if (!parseResult)
                throw new FormatException("Unable to parse Sync Timer: " + SyncTimer);
            // Seconds become thousandths, e.g. "1.5" gives 1500.
            vehicleRecord.syncTimer = Convert.ToInt32(tempSyncTimer * 1000);

            return vehicleRecord;

        }

        /// <summary>
        /// Produces a new instance of CompleteVehicleRecord with field values set from arguments
        /// </summary>
        /// <param name="date">Current date, used to set timeStamp property</param>
        /// <param name="logEntryTime">Time of vehicle or detector status, will set timeStamp property</param>
        /// <param name="Status">Detector status flag, see <see cref="TLS.GetReadableStatusFlag"/></param>
        /// <returns></returns>
        public static CompleteVehicleRecord Create(DateTime date, string logEntryTime, string Status)
        {
            CompleteVehicleRecord vehicleRecord = new CompleteVehicleRecord();
            bool parseResult = false;

            // Only this overload sets recordType; the full overload leaves it at the enum's
            // default.
            vehicleRecord.recordType = RecordType.detectorStatus;

            DateTime parsedTime;
            parseResult = DateTime.TryParse(logEntryTime, out parsedTime);
            if (!parseResult)
                throw new FormatException("Unable to parse time: " + logEntryTime);
            vehicleRecord.timeStamp = new DateTime(date.Year,
                                        date.Month,
                                        date.Day,
                                        parsedTime.Hour,
                                        parsedTime.Minute,
                                        parsedTime.Second,
                                        parsedTime.Millisecond);
            vehicleRecord.status = 0;
            if (Status != null)
            {
                if (Status.Contains("0x"))
                {
                    try
                    {
                        // Skips only the two characters of "0x", so "0x1F" gives 31; the text must
                        // start with the prefix.
                        vehicleRecord.status = int.Parse(Status.Substring(2), System.Globalization.NumberStyles.HexNumber);
                    }
                    catch (Exception e)
                    {
                        throw new FormatException("Unable to parse Status: " + e.Message);
                    }
                }
            }

            return vehicleRecord;
        }

        /// <summary>
        /// Helper method for dumping a vehicle trajectory. 
        /// </summary>
        /// <param name="timeStamp">Date and time</param>
        /// <param name="classID">Class</param>
        /// <param name="Speed">Speed in tenths of km/hr</param>
        /// <param name="TimeGap">Time gap before this vehicle in thousandths of a second</param>
        /// <param name="Count">Lifetime count of vehicles</param>
        /// <param name="Length">Measured vehicle length in meters</param>
        /// <returns>New instance of CompleteVehicleRecord, appropriate for dump of a sample vehicle trace</returns>
        public static CompleteVehicleRecord CreateManually(DateTime timeStamp, int classID, int Speed, int TimeGap, int Count, float Length)
        {
            CompleteVehicleRecord rec = new CompleteVehicleRecord();

            rec.timeStamp = timeStamp;
            rec.lifetimeCounter = Count;
            rec.speed = Speed;
            rec.classID = classID;
            try
            {
                // Despite its name this is the time in seconds the vehicle occupies the point:
                // length over speed in m/s. Speed in tenths of km/h divided by 36 gives m/s, so 4
                // m at 720 (72 km/h, 20 m/s) gives 0.2 s and occupancy 200.
                float speedMPS = (float)Length / (Speed / (3.6f * 10.0f));
                rec.occupancy = Convert.ToInt32(speedMPS * 1000);
            }
            catch
            {
                rec.occupancy = 0;
            }
            rec.timegap = TimeGap;
            // The cast truncates rather than rounds, so a float just below a whole value such as
            // 4.35 can give 434.
            rec.length = (int)(Length * 100);
            rec.position = VehiclePosition.Unknown;
            rec.status = 0;
            rec.syncTimer = 0;
            return rec;
        }

        /// <summary>
        /// Returns a string representing Vehicle Lane Position
        /// </summary>
        /// <returns>A string of length three with character '^' in the position indicated</returns>
        private string GetPositionString()
        {
            switch (this.position)
            {
                case VehiclePosition.Left:
                    return "^--";
                case VehiclePosition.Middle:
                    return "-^-";
                case VehiclePosition.Right:
                    return "--^";
                default:
                    // Three spaces keep the column width the same as the marked positions.
                    return "   ";
            }
        }
        /// <summary>
        /// Returns a string with a subset of the CompleteVehicleRecord fields
        /// </summary>
        /// <returns>A formatted string with timestamp, speed, length and lifetime count</returns>
        public override string ToString()
        {
            // Speed and length are turned back into km/h and metres; an unmeasured length shows as
            // -0.01.
            return String.Format("{0}: v={1} km/h, l={2} m, {3}",
                this.timeStamp.TimeOfDay.ToString(),
                ((float)this.speed / 10).ToString(),
                ((float)this.length / 100).ToString(),
                this.lifetimeCounter.ToString());
        }
    }

}
