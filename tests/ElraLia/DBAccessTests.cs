using System;
using System.Data.Odbc;
using System.Diagnostics;
using System.Threading;
using ElraLia;
using LorbeTec;
using Xunit;

namespace ElraLiaTests
{
    /// <summary>
    /// Runs against the local MariaDB server that .ci/run starts, with the test database and user it creates.
    /// </summary>
    public class DBAccessTests
    {
        const string Driver = "MariaDB Unicode";

        static ServerEntry Entry(string database = "elralia_test", string password = "elralia")
        {
            return new ServerEntry { Name = "test", DriverName = Driver, ServerURL = "127.0.0.1", DatabaseName = database, Username = "elralia", Password = password };
        }

        static long RowsWithCounter(uint counter)
        {
            using (var c = new OdbcConnection("driver={" + Driver + "}; Server=127.0.0.1; Database=elralia_test; User=elralia; Password=elralia"))
            using (var cmd = new OdbcCommand("SELECT COUNT(*) FROM `trafficdata` WHERE `VehicleCounter` = ?", c))
            {
                c.Open();
                cmd.Parameters.Add("VehicleCounter", OdbcType.Int).Value = (int)counter;
                return Convert.ToInt64(cmd.ExecuteScalar());
            }
        }

        static bool WaitForRows(uint counter, long expected, int milliseconds)
        {
            var sw = Stopwatch.StartNew();
            while (sw.ElapsedMilliseconds < milliseconds)
            {
                try
                {
                    if (RowsWithCounter(counter) == expected)
                        return true;
                }
                catch (OdbcException) { } // the table may not be created yet
                Thread.Sleep(100);
            }
            return false;
        }

        static uint NewCounter()
        {
            return (uint)new Random().Next(1, int.MaxValue);
        }

        [Fact]
        public void AddedRowsAreInTheTableAfterTheTimerWritesThem()
        {
            var db = new DBAccess();
            Assert.Equal(DBAccess.DBConnectionError.OK, db.Connect(Entry()));
            uint counter = NewCounter();
            try
            {
                db.AddTrafficData(3, DateTime.Now, 88.5f, 4.2f, 1, "LEFT", 0.3f, 1.5f, 0, counter, 0f);
                db.AddTrafficData(3, DateTime.Now, 51.0f, 12.0f, 8, "RIGHT", 0.6f, 0.9f, 0, counter, 0f);
                Assert.Equal(0, RowsWithCounter(counter)); // buffered until the timer runs
                Assert.True(WaitForRows(counter, 2, 5000));
            }
            finally
            {
                db.Disconnect();
            }
            Assert.Equal(2, RowsWithCounter(counter)); // Disconnect wrote nothing twice
        }

        [Fact]
        public void ConnectErrorsAreReportedAndBufferedRowsAreRetried()
        {
            Assert.Equal(DBAccess.DBConnectionError.DATABASE_DOES_NOT_EXIST, new DBAccess().Connect(Entry(database: "elralia_missing")));

            var se = Entry(password: "wrong");
            var db = new DBAccess();
            Assert.Equal(DBAccess.DBConnectionError.ACCESS_DENIED, db.Connect(se));
            uint counter = NewCounter();
            try
            {
                db.AddTrafficData(1, DateTime.Now, 30f, 5f, 2, "MIDDLE", 0.2f, 3f, 0, counter, 0f);
                se.Password = "elralia"; // the timer reconnects with the entry it was given
                Assert.True(WaitForRows(counter, 1, 5000));
            }
            finally
            {
                db.Disconnect();
            }
        }
    }

    public class ODBCWrapperTests
    {
        [Fact]
        public void ListODBCsourcesWalksTheDataSourcesOfUnixOdbc()
        {
            new ODBCWrapper().ListODBCsources(); // goes through libodbc; a wrong handle type crashes here
        }
    }
}
