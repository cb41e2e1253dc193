namespace TelmeTro.Properties {
    using System.Configuration;

    /// <summary>
    /// Addresses of the cloud: the Portals REST API, the device Data API and the RPC endpoint.
    /// A run points them at the local cloud stand-in (stubs/CloudServer) in the program's .config
    /// (applicationSettings section TelmeTro.Properties.TelmeTroSettings); a test sets them.
    /// </summary>
    public class TelmeTroSettings : global::System.Configuration.ApplicationSettingsBase {

        private static TelmeTroSettings defaultInstance = ((TelmeTroSettings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new TelmeTroSettings())));

        public static TelmeTroSettings Default {
            get { return defaultInstance; }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("https://traffic.exosite.com/api/portals/v1/")]
        public string PortalsApiUrl {
            get { return ((string)(this["PortalsApiUrl"])); }
            set { this["PortalsApiUrl"] = value; }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("https://m2.exosite.com/api:v1/stack/alias")]
        public string DataApiUrl {
            get { return ((string)(this["DataApiUrl"])); }
            set { this["DataApiUrl"] = value; }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("https://m2.exosite.com/onep:v1/rpc/process")]
        public string RpcUrl {
            get { return ((string)(this["RpcUrl"])); }
            set { this["RpcUrl"] = value; }
        }
    }
}
