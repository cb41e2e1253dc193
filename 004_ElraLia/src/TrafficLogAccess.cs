/*
 * Stores vehicle detections in a MariaDB table over ODBC. TrafficDataRowEntry holds one detection
 * as read-only values. TrafficLogTableAccess opens its connection and prepares a parameterized
 * INSERT in its constructor, so every later call works on that already-open connection. Callers
 * check TableExists, call CreateTable when it returns false, and then pass entries to
 * InsertToTrafficTable, which binds the eleven values into the prepared command and executes it.
 * After Disconnect closes the connection, commands on the instance throw.
 */
using System;
using System.Data.Odbc;
using ElraLia;


namespace ElraLia
{
    /// <summary>
    /// Every field is set once in the constructor and exposed only through getters, so an entry
    /// waiting in a buffer cannot change before it is written.
    /// </summary>
    internal class TrafficDataRowEntry
    {
        private Byte     _RS485ID;            //!< Index of the EdgeRadar that has initially detected this vehicle.
        private DateTime _TimeStamp;          //!< Time at which the vehicle was detected (must be Edge server clock)
        private float    _SpeedKMH;           //!< Speed in kilometers per hour
        private float    _VehicleLength;      //!< Estimated vehicle length in meters
        private Byte     _TLSClass;           //!< TLS-encoded vehicle length according to spectification
        private String   _LanePosition;       //!< encoded lane position: Possible values: "UNKNOWN","LEFT","MIDDLE","RIGHT"
        private float    _Occupancy;          //!< time of zero speed and stale detection field due to this vahicle.
        private float    _TimeGap;            //!< time since the end of the previous vehicle in the same lane.
        private UInt16   _Flags;              //!< Bit-field of flags indicating various error and hint conditions verifying the correct and optimal working of the radar.
        private UInt32   _VehicleCounter;     //!< counter since radar start of detected vehicle
        /// <summary>
        /// Stored as given and written to the `SyncTimer[s]` column.
        /// </summary>
        private float    _SyncTimer;

        public Byte RS485ID { get { return _RS485ID; } }
        public DateTime TimeStamp { get { return _TimeStamp;} }
        public float SpeedKMH { get { return _SpeedKMH;} }
        public float VehicleLength { get { return _VehicleLength; } }
        public Byte TLSClass { get { return _TLSClass; } }
        public String LanePosition { get { return _LanePosition; } }
        public float Occupancy { get { return _Occupancy; } }
        public float TimeGap { get { return _TimeGap; } }
        public UInt16 Flags { get { return _Flags; } }
        public UInt32 VehicleCounter { get { return _VehicleCounter; } }
        public float SyncTimer { get { return _SyncTimer; } }

        internal TrafficDataRowEntry(Byte RS485ID, DateTime TimeStamp, float SpeedKMH, float VehicleLength,
                                              Byte TLSClass, String LanePosition, float Occupancy, float TimeGap,
                                              UInt16 Flags, UInt32 VehicleCounter, float SyncTimer)
        {
            _RS485ID = RS485ID;
            _TimeStamp = TimeStamp;
            _SpeedKMH = SpeedKMH;
            _VehicleLength = VehicleLength;
            _TLSClass = TLSClass;
            // String.Copy throws on a null argument, so every entry needs a non-null lane string.
            // The value must also be one of the four enum values that CreateTable defines for the
            // column.
            _LanePosition = String.Copy(LanePosition);
            _Occupancy = Occupancy;
            _TimeGap = TimeGap;
            _Flags = Flags;
            _VehicleCounter = VehicleCounter;
            _SyncTimer = SyncTimer;
        }
    };
    

    /// <summary>
    /// Owns one ODBC connection and one prepared INSERT command, both tied to the table name fixed
    /// at construction.
    /// </summary>
    internal class TrafficLogTableAccess
    {
        //members
        private readonly OdbcConnection _connection;
        private readonly String         _tableName;
        private readonly OdbcCommand    _cmdAddTrafficData;
        

        //Accessors
        public String TableName { get { return _tableName; } }


    /// <summary>
    /// The connection opens right away, so a bad connection string, unknown database or rejected
    /// login throws from here. DBAccess.Connect catches that exception and classifies it by its
    /// message text.
    /// </summary>
    public TrafficLogTableAccess(String connectionString, String trafficDataTableName)
        {
            _tableName = String.Copy(trafficDataTableName);
            _connection = new OdbcConnection(connectionString);
            _connection.Open();

            //create all command, which are needed
            _cmdAddTrafficData = new OdbcCommand(String.Format("INSERT INTO `{0}` VALUE (0,?,?,?,?,?,?,?,?,?,?,?);", trafficDataTableName.Replace("`", "``")),_connection);
            // ODBC binds each ? by position, so the order parameters are added must match the
            // VALUE list and the column order in CreateTable. The leading literal 0 goes to `ID`,
            // which MariaDB turns into the next auto-increment value unless NO_AUTO_VALUE_ON_ZERO
            // is set.
            _cmdAddTrafficData.Parameters.Add("RS485ID", OdbcType.TinyInt);
            _cmdAddTrafficData.Parameters.Add("TimeStamp", OdbcType.DateTime);
            _cmdAddTrafficData.Parameters.Add("SpeedKMH",OdbcType.Real);
            _cmdAddTrafficData.Parameters.Add("VehicleLength",OdbcType.Real);
            _cmdAddTrafficData.Parameters.Add("TLSClass", OdbcType.TinyInt);
            _cmdAddTrafficData.Parameters.Add("LanePosition",OdbcType.Text);
            _cmdAddTrafficData.Parameters.Add("Occupancy",OdbcType.Real);
            _cmdAddTrafficData.Parameters.Add("TimeGap",OdbcType.Real);
            // Flags and VehicleCounter are passed as their bit patterns in the signed SmallInt and
            // Int columns.
            _cmdAddTrafficData.Parameters.Add("Flags",OdbcType.SmallInt);
            _cmdAddTrafficData.Parameters.Add("VehicleCounter",OdbcType.Int);
            _cmdAddTrafficData.Parameters.Add("SyncTimer",OdbcType.Real);
        }
        public void Disconnect()
        {
            // Close is called only for an open or connecting connection, so calling this again
            // after a close does nothing.
            if ((_connection.State == System.Data.ConnectionState.Open) || (_connection.State == System.Data.ConnectionState.Connecting))
                _connection.Close();
        }
        /// <summary>
        /// DBAccess.TimerExpired checks this before each batch and tries to reconnect when it is
        /// false.
        /// </summary>
        public Boolean Connected { get { return _connection.State == System.Data.ConnectionState.Open; } }

        /// <summary>
        /// Passing true drops the table first and erases all stored rows. Passing false keeps
        /// existing data, because the CREATE uses IF NOT EXISTS.
        /// </summary>
        public void CreateTable(Boolean DeleteExisting)
        {
            if (DeleteExisting == true) // delete the table, if it already exists!
            {
                // Backticks inside the name are doubled so it stays a single quoted identifier;
                // for example, a`b becomes `a``b`.
                using (OdbcCommand dropTable = new OdbcCommand(String.Format("DROP TABLE IF EXISTS `{0}`;", _tableName.Replace("`", "``"))))
                {
                    dropTable.Connection = _connection;
                    dropTable.ExecuteNonQuery();
                }
            }


            // The columns are ID followed by the eleven fields in constructor order, which is the
            // same order as the INSERT parameters. timestamp(2) keeps two fractional-second
            // digits, and the LanePosition enum accepts only the four listed strings.
            using (OdbcCommand createTable = new OdbcCommand(String.Format("CREATE TABLE IF NOT EXISTS `{0}` \r\n" +
                                           "                                           (`ID` bigint(20) NOT NULL AUTO_INCREMENT,\r\n" +                                             
                                           "                                            `RS485ID` tinyint DEFAULT NULL,\r\n" +
                                           "                                            `TimeStamp` timestamp(2) NULL DEFAULT NULL,\r\n" +
                                           "                                            `Speed[kmh]` float DEFAULT NULL,\r\n" +
                                           "                                            `VehicleLength[m]` float DEFAULT NULL,\r\n" +                                           
                                           "                                            `TLSClass` tinyint DEFAULT NULL,\r\n" +
                                           "                                            `LanePosition` enum('UNKNOWN','LEFT','MIDDLE','RIGHT') DEFAULT NULL,\r\n" +
                                           "                                            `Occupancy[s]` float DEFAULT NULL,\r\n" +
                                           "                                            `TimeGap[s]` float DEFAULT NULL,\r\n" +
                                           "                                            `Flags` smallint DEFAULT NULL,\r\n" +
                                           "                                            `VehicleCounter` int DEFAULT NULL,\r\n" +
                                           "                                            `SyncTimer[s]` float DEFAULT NULL,\r\n" +
                                           "                                            PRIMARY KEY (`ID`)) \r\n                                            ENGINE=MyISAM;",
                                           _tableName.Replace("`", "``"))))
            {
                // The connection is attached after construction because the command was created
                // without one.
                createTable.Connection = _connection;
                createTable.ExecuteNonQuery();
            }

        }

        /// <summary>
        /// Probes the table with a one-row SELECT on the name passed in, not on _tableName. It
        /// returns false only when the error message contains "Table", the name and "doesn't
        /// exist". It returns true on success and on any other error, such as a lost connection.
        /// </summary>
        public Boolean TableExists(String TableName)
        {
            using (OdbcCommand testTable = new OdbcCommand(String.Format("SELECT * FROM `{0}` LIMIT 1",TableName.Replace("`", "``"))))
            {
                try
                {                                        
                    testTable.Connection = _connection;
                    OdbcDataReader reader = testTable.ExecuteReader();
                }
                catch (Exception excp)
                {
                    if (excp.Message.Contains("Table") && excp.Message.Contains(TableName) && excp.Message.Contains("doesn't exist"))
                        return false;
                }
            }
            return true;
        }

        #region Methods to add Target data
        /// <summary>
        /// Reuses the single command built in the constructor and overwrites all eleven parameter
        /// values on each call. An exception from ExecuteNonQuery reaches the caller.
        /// </summary>
        public Boolean InsertToTrafficTable(Byte RS485ID, DateTime TimeStamp, float SpeedKMH, float VehicleLength,
                                              Byte TLSClass, String LanePosition, float Occupancy, float TimeGap,
                                              UInt16 Flags, UInt32 VehicleCounter, float SyncTimer)
        {
            _cmdAddTrafficData.Parameters["RS485ID"].Value = RS485ID;
            _cmdAddTrafficData.Parameters["TimeStamp"].Value = TimeStamp;
            _cmdAddTrafficData.Parameters["SpeedKMH"].Value = SpeedKMH;
            _cmdAddTrafficData.Parameters["VehicleLength"].Value = VehicleLength;
            _cmdAddTrafficData.Parameters["TLSClass"].Value = TLSClass;
            _cmdAddTrafficData.Parameters["LanePosition"].Value = LanePosition;
            _cmdAddTrafficData.Parameters["Occupancy"].Value = Occupancy;
            _cmdAddTrafficData.Parameters["TimeGap"].Value = TimeGap;
            // The unchecked casts keep the bit pattern. For example, Flags 0xFFFF is sent as -1,
            // and VehicleCounter 3000000000 is sent as -1294967296.
            _cmdAddTrafficData.Parameters["Flags"].Value = unchecked((Int16)Flags);
            _cmdAddTrafficData.Parameters["VehicleCounter"].Value = unchecked((Int32)VehicleCounter);
            _cmdAddTrafficData.Parameters["SyncTimer"].Value = SyncTimer;

            _cmdAddTrafficData.Connection = _connection;
            // Returns true when the row was inserted.
            return (_cmdAddTrafficData.ExecuteNonQuery() > 0);
        }

        /// <summary>
        /// Binds the same way as the overload above but reads from a buffered entry. DBAccess uses
        /// this overload: TimerExpired catches its exceptions and keeps the unwritten rows, while
        /// DBAccess.Disconnect calls it without a catch.
        /// </summary>
        public Boolean InsertToTrafficTable(TrafficDataRowEntry rowEntry)
        {
            _cmdAddTrafficData.Parameters["RS485ID"].Value = rowEntry.RS485ID;
            _cmdAddTrafficData.Parameters["TimeStamp"].Value = rowEntry.TimeStamp;
            _cmdAddTrafficData.Parameters["SpeedKMH"].Value = rowEntry.SpeedKMH;
            _cmdAddTrafficData.Parameters["VehicleLength"].Value = rowEntry.VehicleLength;
            _cmdAddTrafficData.Parameters["TLSClass"].Value = rowEntry.TLSClass;
            _cmdAddTrafficData.Parameters["LanePosition"].Value = rowEntry.LanePosition ;
            _cmdAddTrafficData.Parameters["Occupancy"].Value = rowEntry.Occupancy;
            _cmdAddTrafficData.Parameters["TimeGap"].Value = rowEntry.TimeGap;
            _cmdAddTrafficData.Parameters["Flags"].Value = unchecked((Int16)rowEntry.Flags);
            _cmdAddTrafficData.Parameters["VehicleCounter"].Value = unchecked((Int32)rowEntry.VehicleCounter);
            _cmdAddTrafficData.Parameters["SyncTimer"].Value = rowEntry.SyncTimer;
            
            _cmdAddTrafficData.Connection = _connection;
            // Same return rule as above: true means the row was inserted.
            return (_cmdAddTrafficData.ExecuteNonQuery() > 0);
        }

        #endregion

    }
}
