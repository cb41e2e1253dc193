namespace EasyPark.Properties {
    
    /// <summary>
    /// User settings of the EasyPark link: the stored sign-in and the address of the service.
    /// ServiceUrl defaults to the service's address; a run or test points it at the local
    /// stand-in (stubs/EasyParkServer).
    /// </summary>
    public sealed partial class Settings : global::System.Configuration.ApplicationSettingsBase {
        
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));
        
        public static Settings Default {
            get {
                return defaultInstance;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("<Username>")]
        public string Username {
            get {
                return ((string)(this["Username"]));
            }
            set {
                this["Username"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string Authorization {
            get {
                return ((string)(this["Authorization"]));
            }
            set {
                this["Authorization"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool Persistant {
            get {
                return ((bool)(this["Persistant"]));
            }
            set {
                this["Persistant"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("https://pgimport-staging.easyparksystem.net/sensor/")]
        public string ServiceUrl {
            get {
                return ((string)(this["ServiceUrl"]));
            }
            set {
                this["ServiceUrl"] = value;
            }
        }
    }
}
