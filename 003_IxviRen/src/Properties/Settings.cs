namespace IxviRen.Properties {
    /// <summary>
    /// Empty stub; the handler methods are not attached to any event here.
    /// </summary>
    internal sealed class Settings {
        
        public Settings() {
        }
        
        private void SettingChangingEventHandler(object sender, System.Configuration.SettingChangingEventArgs e) {
        }
        
        private void SettingsSavingEventHandler(object sender, System.ComponentModel.CancelEventArgs e) {
        }
    }
}
