/*
 * Holds the user's saved LogView settings for the logger, the sniffer, periodic parameter saving,
 * the database switch and the server list. Each property reads and writes
 * ApplicationSettingsBase's indexer under a key equal to its own name. Every getter turns a null
 * stored value into a fixed fallback instead of casting null. Several setters clamp numbers or
 * ignore invalid paths before storing, so a read-back can differ from what was assigned. Changes
 * stay in memory until ApplicationSettingsBase.Save is called on the instance.
 */
namespace LogView.Properties {
    using System.Configuration;
    using LorbeTec;
    
    public class LogViewSettings : global::System.Configuration.ApplicationSettingsBase {
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        public string LoggerPath {
            get {
                if (string.IsNullOrEmpty((string)this["LoggerPath"])) {
                    // With no saved value (Mono saves and reads a missing one as empty), the user's Personal (Documents) folder is used.
                    return global::System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal);
                }
                return ((string)(this["LoggerPath"]));
            }
            set {
                // A null value or a path to a folder that does not exist is ignored without an
                // error, so the previous value stays. For example, assigning a folder that was
                // deleted leaves the getter returning the old folder, or Documents if nothing was
                // saved.
                if (value != null && new System.IO.DirectoryInfo(value).Exists) {
                    this["LoggerPath"] = value;
                }
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("50")]
        public int LoggerBufferSize {
            get {
                // The fallback of 50 equals both the declared default and the setter's minimum, so
                // the getter never yields less than 50 unless a smaller number was saved by other
                // means.
                if ((this["LoggerBufferSize"] == null)) {
                    return 50;
                }
                return ((int)(this["LoggerBufferSize"]));
            }
            set {
                // Values below 50 are raised rather than rejected: assigning 20 stores 50, while
                // 80 is stored as 80. There is no upper bound.
                if (value < 50) {
                    this["LoggerBufferSize"] = 50;
                } else {
                    this["LoggerBufferSize"] = value;
                }
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("10")]
        public int MaximumTimeoutsForOffline {
            get {
                if ((this["MaximumTimeoutsForOffline"] == null)) {
                    return 10;
                }
                return ((int)(this["MaximumTimeoutsForOffline"]));
            }
            set {
                // Negative counts are raised to 0, so -3 is stored as 0. Zero itself is accepted,
                // and there is no upper bound.
                if (value < 0) {
                    this["MaximumTimeoutsForOffline"] = 0;
                } else {
                    this["MaximumTimeoutsForOffline"] = value;
                }
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("500")]
        public int TLSPollingRate {
            get {
                if ((this["TLSPollingRate"] == null)) {
                    return 2500;
                }
                return ((int)(this["TLSPollingRate"]));
            }
            set {
                // Any int is stored as given, including zero or a negative number; nothing here
                // checks the range.
                this["TLSPollingRate"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("true")]
        public bool LoggerAutoSave {
            get {
                if ((this["LoggerAutoSave"] == null)) {
                    return true;
                }
                return ((bool)(this["LoggerAutoSave"]));
            }
            set {
                this["LoggerAutoSave"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("true")]
        public bool LoggerDayFolder {
            get {
                if ((this["LoggerDayFolder"] == null)) {
                    return true;
                }
                return ((bool)(this["LoggerDayFolder"]));
            }
            set {
                this["LoggerDayFolder"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        public bool SaveAllParamsCreateNewFileEveryDay {
            get {
                // This property has no DefaultSettingValue attribute, so the fallback of true in
                // this getter is the only default the code supplies.
                if ((this["SaveAllParamsCreateNewFileEveryDay"] == null)) {
                    return true;
                }
				return ((bool)(this["SaveAllParamsCreateNewFileEveryDay"]));
            }
            set {
                this["SaveAllParamsCreateNewFileEveryDay"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("60")]
        public int SaveAllParamsPerDetectorInterval {
            get {
                if ((this["SaveAllParamsPerDetectorInterval"] == null))
                {
                    return 60;
                }
                return ((int)(this["SaveAllParamsPerDetectorInterval"]));
            }
            set {
                // Stored without a range check, unlike the buffer sizes, so 0 or a negative
                // interval is kept as given.
                this["SaveAllParamsPerDetectorInterval"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        public string SnifferPath {
            get {
                // Uses the same Documents fallback as LoggerPath when the saved value is null or
                // empty.
                if (string.IsNullOrEmpty((string)this["SnifferPath"])) {
                    return global::System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal);
                }
                return ((string)(this["SnifferPath"]));
            }
            set {
                // Same rule as the LoggerPath setter: only a path to an existing folder replaces
                // the stored one.
                if (value != null && new System.IO.DirectoryInfo(value).Exists) {
                    this["SnifferPath"] = value;
                }
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("500")]
        public int SnifferBufferSize {
            get {
                if ((this["SnifferBufferSize"] == null)) {
                    return 500;
                }
                return ((int)(this["SnifferBufferSize"]));
            }
            set {
                // Clamped to the range 10 to 65535: assigning 5 stores 10, assigning 70000 stores
                // 65535, and 500 is kept as 500.
                if (value < 10) {
                    this["SnifferBufferSize"] = 10;
                } else if (value > 65535) {
                    this["SnifferBufferSize"] = 65535;
                } else {
                    this["SnifferBufferSize"] = value;
                }
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("true")]
        public bool SnifferAutoSave {
            get {
                if ((this["SnifferAutoSave"] == null)) {
                    return true;
                }
                return ((bool)(this["SnifferAutoSave"]));
            }
            set {
                this["SnifferAutoSave"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("true")]
        public bool SnifferDayFolder {
            get {
                if ((this["SnifferDayFolder"] == null)) {
                    return true;
                }
                return ((bool)(this["SnifferDayFolder"]));
            }
            set {
                this["SnifferDayFolder"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("false")]
        public bool UseODBCDatabase {
            get {
                if ((this["UseODBCDatabase"] == null)) {
                    return false;
                }
                return ((bool)(this["UseODBCDatabase"]));
            }
            set {
                this["UseODBCDatabase"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        public ServerEntry[] ServerEntries
        {
            get
            {
                // Unlike the scalar properties, a missing list has no fallback: callers get null
                // and must check for it.
                if ((this["ServerEntries"] == null)) {
                    return null;
                }
                // The stored array is copied into a new array of the same length and order, so
                // replacing a slot in the returned array does not change the stored setting.
                int i = 0;
                ServerEntry[] test1 = (ServerEntry[])(this["ServerEntries"]);
                ServerEntry[] test2 = new ServerEntry[test1.Length];
                foreach (ServerEntry k in test1)
                {
                    test2[i++] = k;
                }
                return test2;
            }
            set
            {
                ServerEntry[] test1 = value;
                if (test1 != null)
                {
                    // The incoming array is copied the same way before storing, so later changes
                    // to slots of the caller's array do not reach the setting. An empty array is
                    // stored as an empty array, not as null.
                    int i = 0;
                    ServerEntry[] test2 = new ServerEntry[test1.Length];
                    foreach (ServerEntry k in test1)
                    {
                        test2[i++] = k;
                    }
                    this["ServerEntries"] = test2;
                }
                else
                {
                    // Assigning null clears the stored list, and the getter then returns null.
                    this["ServerEntries"] = null;
                }
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        public int PreferredServerIndex
        {
            get
            {
                if ((this["PreferredServerIndex"] == null))
                {
                    return 0;
                }
                return ((int)(this["PreferredServerIndex"]));
            }
            set
            {
                // The value is stored as given, with no check against ServerEntries, so it can be
                // negative or past the end of the list.
                this["PreferredServerIndex"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        public string TrafficDataServerListPath
        {
            get
            {
                // Only null triggers the Documents fallback here; an empty saved string is
                // returned as is, unlike LoggerPath and SnifferPath, which also fall back on
                // empty.
                if ((this["TrafficDataServerListPath"] == null))
                {
                    return global::System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal);
                }
                return ((string)(this["TrafficDataServerListPath"]));
            }
            set
            {
                // As with the other path setters, a null value or a folder that does not exist
                // leaves the stored path unchanged.
                if (value != null && new System.IO.DirectoryInfo(value).Exists)
                {
                    this["TrafficDataServerListPath"] = value;
                }
            }
        }
    }
}
