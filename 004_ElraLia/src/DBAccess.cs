using System;
using System.Timers;
using System.Threading;
using System.Collections.Generic;
using LorbeTec;
using ElraLia;

namespace ElraLia
{
    public class DBAccess
    {
        private ServerEntry _serverEntry = null;    //!< Connection details to the defined MariaDB server
        private String      _tableName   = String.Empty;
        private TrafficLogTableAccess _dbLink;
        private List<TrafficDataRowEntry> _trafficBuffer; //!< used for buffered writing of traffic data to the database
        private List<int>                 _indicesWritten; //!< Contains the indices of the elements of _trafficBuffer that have been written to the database table but not yet removed.
        private SelbeFenTimer              _timer;        //!< used for repetitive sending of traffic data to the defined database
        private Boolean                   _timerIsRunning;
        private Semaphore                 _semaphore; //!< used for accessing the _trafficBuffer.
        
        public enum DBConnectionError : byte
        { OK=0,
          DATABASE_DOES_NOT_EXIST=10,
          ACCESS_DENIED=11,
          UNABLE_TO_CONNECT=12
        }

        public DBAccess()
        {
        }
        /// <summary>
        /// Must be called before AddTrafficData or Disconnect, since it creates the buffer,
        /// semaphore and timer; calling it again discards any rows still buffered.
        /// </summary>
        public DBConnectionError Connect(ServerEntry se)
        {
            _indicesWritten = new List<int>();
            _semaphore = new Semaphore(1, 1);
            _trafficBuffer = new List<TrafficDataRowEntry>();
            _timer = new SelbeFenTimer(new TimerCallback(TimerExpired));
            _timer.Stop();
            _timerIsRunning = false;

            _serverEntry = se;
            // The default table name is used.
            return Connect(se, "trafficdata");
        }
        public DBConnectionError Connect(ServerEntry se, String TableName)
        {
            DBConnectionError result = DBConnectionError.OK;
            _serverEntry = se;
            _tableName = String.Copy(TableName);
            
            try
            {
                // A name containing "Dsn=" is taken as a complete ODBC connection string;
                // otherwise one is built from the entry's fields.
                if (se.Name.Contains("Dsn="))
                    _dbLink = new TrafficLogTableAccess(se.Name,TableName);
                else
                    _dbLink = new TrafficLogTableAccess(String.Format("driver={{{0}}}; Server={1}; Database={2}; User={3}; Password={4}; Options=3",
                                                                se.DriverName, se.ServerURL, se.DatabaseName, se.Username, se.Password),
                                        TableName);
            }
            catch (Exception e)
            {
                // Errors are classified by message text; any unrecognized failure is printed and
                // returns UNABLE_TO_CONNECT.
                if (e.Message.Contains("Unknown database"))
                    result = DBConnectionError.DATABASE_DOES_NOT_EXIST;
                else
                if (e.Message.Contains("Access denied"))
                    result = DBConnectionError.ACCESS_DENIED;
                else
                {
                    Console.WriteLine(e.Message);
                    result = DBConnectionError.UNABLE_TO_CONNECT;
                }
            }
            // Runs even when construction failed, using the link from a previous Connect if one
            // exists.
            if ((_dbLink != null) && (_dbLink.TableExists(TableName) == false))
                _dbLink.CreateTable(false); // create the Table!

            return result;
        }

        #region Methods to add Target data BUFFERED!        
        /**************************************************************************//**
        * @brief Buffering Version!!!
        *****************************************************************************/
        public void AddTrafficData(Byte RS485ID, DateTime TimeStamp, float SpeedKMH, float VehicleLength,
                                              Byte TLSClass, String LanePosition, float Occupancy, float TimeGap,
                                              UInt16 Flags, UInt32 VehicleCounter, float SyncTimer)
        {
            _semaphore.WaitOne();
                _trafficBuffer.Add(new TrafficDataRowEntry(RS485ID, TimeStamp, SpeedKMH, VehicleLength, TLSClass, LanePosition, Occupancy, TimeGap, Flags, VehicleCounter, SyncTimer));
            _semaphore.Release();

            // The first row after an idle period arms the timer for 1 s; later rows ride on the
            // already running cycle.
            if (_timerIsRunning == false)
            {
                _timerIsRunning = true;
                _timer.ExpireIn(SelbeFenTimer.Delay.ExpireIn1s);
            }
        }

        /// <summary>
        /// Runs on a timer thread, not the caller's: sends at most 10 buffered rows per tick, then
        /// removes only as many from the front of the buffer as were actually inserted, so rows
        /// left after a failed insert are retried on a later tick.
        /// </summary>
        private void TimerExpired(object arg)
        {
            if ((_dbLink != null) && _dbLink.Connected && (_trafficBuffer != null) && (_trafficBuffer.Count > 0))
            {
                Boolean startTimerAgainImmediately = false;
                TrafficDataRowEntry rowEntry = _trafficBuffer[0];

                // max write 10 elements per transaction!!!
                int bufferLength = _trafficBuffer.Count;
                // Batch limit, e.g. 25 buffered rows give 10 now and a 2 s re-arm; 7 rows give 7
                // and a 10 s re-arm.
                int numUpdates   = (bufferLength > 10) ? 10 : bufferLength;
                 // check if we need two iterations
                startTimerAgainImmediately = (numUpdates < bufferLength);                

                // insert all rows to database
                int numInserted = 0;
                try
                {
                    for (int i = 0; i < numUpdates; i++)
                    {
                        // Rows are read here without holding the semaphore; this stays consistent
                        // only because AddTrafficData appends to the end and removal happens from
                        // the front below.
                        _dbLink.InsertToTrafficTable(_trafficBuffer[i]);
                        numInserted++;
                    }
                }
                catch (Exception excp)
                {
                    // A missing table is printed; any other insert error is swallowed and the
                    // uninserted rows stay buffered.
                    if (excp.Message.Contains("ERROR [42S02]"))
                        Console.WriteLine("Table does not exist! " + excp.Message);
                }

                _semaphore.WaitOne();
                // Removes exactly numInserted rows from the front, matching the order in which
                // they were sent.
                for (int i = 0; i < numInserted; i++)
                {
                    _trafficBuffer.RemoveAt(0);
                }
                _semaphore.Release();

                // remove the buffer elements for which writing was successful!!!
                if (startTimerAgainImmediately == true)                  
                    _timer.ExpireIn(SelbeFenTimer.Delay.ExpireIn2s);
                else                
                    _timer.ExpireIn(SelbeFenTimer.Delay.ExpireIn10s);                
            }
            else
            {
                // Reached when the link is missing or closed (or the buffer is empty): with rows
                // pending it reconnects, re-arming for 500 ms on success or 60 s on failure.
                if (_trafficBuffer.Count > 0) // check if the dbLink is valid!
                {
                    if (Connect(_serverEntry, _tableName) == DBConnectionError.OK)
                        _timer.ExpireIn(SelbeFenTimer.Delay.ExpireIn500ms); // retry immediately
                    else
                        _timer.ExpireIn(60000);// retry in 60 seconds
                }
                else if (_trafficBuffer.Count == 0)
                {
                    // Clearing the flag lets the next AddTrafficData start the timer again.
                    _timer.Stop();
                    _timerIsRunning = false;
                }
            }
        }
        #endregion

        /// <summary>
        /// Stops the timer first so no tick competes with the final flush below; an insert failure
        /// here throws and skips closing the link.
        /// </summary>
        public void Disconnect()
        {
            _timerIsRunning = false;
            _timer.Stop();

            // write all data which remains in the buffer to the database table
            if (_dbLink != null)
                for (int i = 0; i < _trafficBuffer.Count; i++)                
                    _dbLink.InsertToTrafficTable(_trafficBuffer[i]);
                            
            if (_dbLink != null)
                _dbLink.Disconnect();
        }
    }

}
