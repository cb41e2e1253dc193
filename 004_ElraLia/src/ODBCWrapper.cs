/*
 * Lists the user ODBC data sources by calling odbc32.dll directly. SQLAllocEnv allocates an
 * environment handle, and that handle is passed to SQLDataSources. The first SQLDataSources call
 * uses the fetch-first-user direction, and later calls use fetch-next until the return code is
 * anything other than zero.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;

namespace ElraLia
{
    public class ODBCWrapper
    {
        /// <summary>
        /// Each call fills ServerName and Driver with one data source. The In lengths pass the
        /// buffer capacities, and the ref Out lengths receive the lengths the driver manager
        /// reports.
        /// </summary>
        [DllImport("odbc32.dll")]
        public static extern int SQLDataSources(IntPtr EnvHandle, int Direction, 
                                                StringBuilder ServerName, 
                                                int ServerNameBufferLenIn,
                                                ref int ServerNameBufferLenOut,
                                                StringBuilder Driver, int DriverBufferLenIn,
                                                ref int DriverBufferLenOut);                                                

        [DllImport("odbc32.dll")]
        public static extern int SQLAllocEnv(ref IntPtr EnvHandle);
               public void ListODBCsources()
        {
            IntPtr henv = IntPtr.Zero; // a handle is pointer-sized; an int truncates it on 64-bit
            int result = SQLAllocEnv(ref henv);
            if (result != -1) // SQL_ERROR
            {
                const int SQL_SUCCEEDED = 0;
                // Direction 31 starts at the first user data source, and direction 1 continues
                // after the one last returned.
                const int SQL_FETCH_FIRST_USER = 31;
                const int SQL_FETCH_NEXT = 1;

                StringBuilder ServerName = new StringBuilder(1024);
                StringBuilder DriverDescription = new StringBuilder(1024);
                int ServerNameBufferLenOut = 0;
                int DriverDescriptionBufferLenOut = 0;
                int returncode = SQLDataSources(henv, SQL_FETCH_FIRST_USER,
                                                ServerName, ServerName.Capacity,
                                                ref ServerNameBufferLenOut,
                                                DriverDescription, DriverDescription.Capacity,
                                                ref DriverDescriptionBufferLenOut);                
                // Only a return of exactly 0 keeps the loop going. SQL_NO_DATA (100) after the
                // last source, SQL_SUCCESS_WITH_INFO (1) or an error all end it. Each pass reuses
                // and refills the same two buffers.
                while ((returncode == SQL_SUCCEEDED))
                {
                    returncode = SQLDataSources(henv, SQL_FETCH_NEXT,
                                                ServerName, ServerName.Capacity,
                                                ref ServerNameBufferLenOut,
                                                DriverDescription, DriverDescription.Capacity,
                                                ref DriverDescriptionBufferLenOut);                    
                }
            }
        }
    }

}
