namespace ElraLia.Properties {
    
    
    internal sealed partial class Settings : global::System.Configuration.ApplicationSettingsBase {
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public global::LorbeTec.ServerEntry[] ServerEntries {
            get {
                global::LorbeTec.ServerEntry[] stored = ((global::LorbeTec.ServerEntry[])(this["ServerEntries"]));
                return (stored != null) ? ((global::LorbeTec.ServerEntry[])(stored.Clone())) : null;
            }
            set {
                this["ServerEntries"] = (value != null) ? ((global::LorbeTec.ServerEntry[])(value.Clone())) : null;
            }
        }
    }
}
