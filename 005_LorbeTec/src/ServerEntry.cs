using System;

namespace LorbeTec
{
    /// <summary>
    /// Connection details of one database server, kept as an array in the user settings
    /// (XML-serialized, so it needs a public parameterless constructor and read/write properties).
    /// A Name containing "Dsn=" is taken as the whole ODBC connection string.
    /// </summary>
    [Serializable]
    public class ServerEntry
    {
        public String Name { get; set; } = String.Empty;
        public String DriverName { get; set; } = String.Empty;
        public String ServerURL { get; set; } = String.Empty;
        public String DatabaseName { get; set; } = String.Empty;
        public String Username { get; set; } = String.Empty;
        public String Password { get; set; } = String.Empty;
    }
}
