namespace MideTec.Properties {

    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "9.0.0.0")]
    public class MideTecSettings : global::System.Configuration.ApplicationSettingsBase {
        
        private static MideTecSettings defaultInstance = ((MideTecSettings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new MideTecSettings())));
        
        public static MideTecSettings Default {
            get {
                return defaultInstance;
            }
        }
        
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("false")]
        public bool ScanPortOnOpen {
            get {
                if (this["ScanPortOnOpen"] == null)
                {
                    return false;
                }
                return ((bool)(this["ScanPortOnOpen"]));
            }
            set {
                this["ScanPortOnOpen"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("false")]
        public bool AutoLoadMissingParameterDescriptors {
            get {
                if (this["AutoLoadMissingParameterDescriptors"] == null)
                {
                    return false;
                }
                return ((bool)(this["AutoLoadMissingParameterDescriptors"]));
            }
            set {
                this["AutoLoadMissingParameterDescriptors"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("true")]
        public bool AutoLoadNewDETSoftFromRENVINEXServer {
            get {
                if (this["AutoLoadNewDETSoftFromRENVINEXServer"] == null)
                {
                    return true;
                }
                return ((bool)(this["AutoLoadNewDETSoftFromRENVINEXServer"]));
            }
            set {
                this["AutoLoadNewDETSoftFromRENVINEXServer"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("true")]
        public bool CheckFirmware {
            get {
                if (this["CheckFirmware"] == null)
                {
                    return true;
                }
                return ((bool)(this["CheckFirmware"]));
            }
            set {
                this["CheckFirmware"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("1")]
        public int ScanPortStartID {
            get {
                if (this["ScanPortStartID"] == null)
                {
                    return 1;
                }
                return ((int)(this["ScanPortStartID"]));
            }
            set {
                if ((value > 250)) {
                    this["ScanPortStartID"] = 250;
                } else if ((value < 1)) {
                    this["ScanPortStartID"] = 1;
                }else
                    this["ScanPortStartID"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("20")]
        public int ScanPortEndID {
            get {
                if (this["ScanPortEndID"] == null)
                {
                    return 20;
                }
                return ((int)(this["ScanPortEndID"]));
            }
            set {
                if ((value > 250)) {
                    this["ScanPortEndID"] = 250;
                } else if ((value < 1)) {
                    this["ScanPortEndID"] = 1;
                }else
                    this["ScanPortEndID"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("1")]
        public int RegularReadTimeout {
            get {
                if (this["RegularReadTimeout"] == null)
                {
                    return 1;
                }
                return ((int)(this["RegularReadTimeout"]));
            }
            set {
                if ((value < 0)) {
                    this["RegularReadTimeout"] = 1;
                }else
                    this["RegularReadTimeout"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("false")]
        public bool UseTLSScanRequest {
            get {
                return ((bool)(this["UseTLSScanRequest"]));
            }
            set {
                this["UseTLSScanRequest"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        public string FirmwarePath {
            get {
                if (this["FirmwarePath"] == null)
                {
                    return "";
                }
                return ((string)(this["FirmwarePath"]));
            }
            set {
                if ((((value != null) 
                            && (value != "")) 
                            && (new System.IO.DirectoryInfo(value).Exists))) {
                    this["FirmwarePath"] = value;
                }
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        public string Culture {
            get {
                return ((string)(this["Culture"]));
            }
            set {
                this["Culture"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public uint PropertiesSettingsPage {
            get {
                if (this["PropertiesSettingsPage"] == null)
                {
                    return 0U;
                }
                return ((uint)(this["PropertiesSettingsPage"]));
            }
            set {
                this["PropertiesSettingsPage"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        public byte[] SaveAllParamsPollOnlyTheseIDs {
            get {
                if (this["SaveAllParamsPollOnlyTheseIDs"] == null)
                {
                    return new byte[] {
                            ((byte)(255))};
                }
                byte[] ba = ((byte[])(this["SaveAllParamsPollOnlyTheseIDs"]));
                byte[] baRet = new byte[ba.Length];
                System.Buffer.BlockCopy(ba, 0, baRet, 0, ba.Length);
                return baRet;
            }
            set {
                // It's "only-touch-any-reference-type-by-value" -rule. never by reference.
                // This gurantees that the original data inside the settigns object cannot be accessd by normal means and changed

                // That's why the get member always returns a new created reference, which has been copied from the inside object ba
                // That's why the set member always copies the data from sba into a new created object, without copying the value ibn by reference

                byte[] sba = value;
                if (sba != null)
                {
                    byte[] baCpy = new byte[sba.Length];
                    System.Buffer.BlockCopy(sba, 0, baCpy, 0, baCpy.Length);
                    this["SaveAllParamsPollOnlyTheseIDs"] = baCpy;
                }
                else
                    this["SaveAllParamsPollOnlyTheseIDs"] = new byte[] { 255 };
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        public string GraphLogPath {
            get {
                if (this["GraphLogPath"] == null)
                {
                    return System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal);
                }
                return ((string)(this["GraphLogPath"]));
            }
            set {
                if (((value != null) 
                            && (new System.IO.DirectoryInfo(value).Exists))) {
                    this["GraphLogPath"] = value;
                }
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("500")]
        public uint GraphBufferSize {
            get {
                if (this["GraphBufferSize"] == null)
                {
                    return 500U;
                }
                return ((uint)(this["GraphBufferSize"]));
            }
            set {
                if ((value < 1000)) {
                    this["GraphBufferSize"] = 1000U;
                } else if ((value > 65535)) {
                    this["GraphBufferSize"] = 65535U;
                }else
                    this["GraphBufferSize"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("30")]
        public int GraphViewPollingRate {
            get {
                if (this["GraphViewPollingRate"] == null)
                {
                    return 30;
                }
                return ((int)(this["GraphViewPollingRate"]));
            }
            set {
                if ((value < 5)) {
                    this["GraphViewPollingRate"] = 5;
                }else
                    this["GraphViewPollingRate"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("100, 100")]
        public global::System.Drawing.Point TreeWindowLocation {
            get {
                return ((global::System.Drawing.Point)(this["TreeWindowLocation"]));
            }
            set {
                this["TreeWindowLocation"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("400, 332")]
        public global::System.Drawing.Size TreeWindowSize {
            get {
                return ((global::System.Drawing.Size)(this["TreeWindowSize"]));
            }
            set {
                this["TreeWindowSize"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0, 0")]
        public global::System.Drawing.Point LoggerWindowLocation {
            get {
                return ((global::System.Drawing.Point)(this["LoggerWindowLocation"]));
            }
            set {
                this["LoggerWindowLocation"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("722, 332")]
        public global::System.Drawing.Size LoggerWindowSize {
            get {
                return ((global::System.Drawing.Size)(this["LoggerWindowSize"]));
            }
            set {
                this["LoggerWindowSize"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0, 0")]
        public global::System.Drawing.Point SnifferWindowLocation {
            get {
                return ((global::System.Drawing.Point)(this["SnifferWindowLocation"]));
            }
            set {
                this["SnifferWindowLocation"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("722, 332")]
        public global::System.Drawing.Size SnifferWindowSize {
            get {
                return ((global::System.Drawing.Size)(this["SnifferWindowSize"]));
            }
            set {
                this["SnifferWindowSize"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("510, 100")]
        public global::System.Drawing.Point GraphWindowLocation {
            get {
                return ((global::System.Drawing.Point)(this["GraphWindowLocation"]));
            }
            set {
                this["GraphWindowLocation"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("722, 332")]
        public global::System.Drawing.Size GraphWindowSize {
            get {
                return ((global::System.Drawing.Size)(this["GraphWindowSize"]));
            }
            set {
                this["GraphWindowSize"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("510, 100")]
        public global::System.Drawing.Point PDBaseSettingsWindowLocation {
            get {
                return ((global::System.Drawing.Point)(this["PDBaseSettingsWindowLocation"]));
            }
            set {
                this["PDBaseSettingsWindowLocation"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("722, 332")]
        public global::System.Drawing.Size PDBaseSettingsWindowSize {
            get {
                return ((global::System.Drawing.Size)(this["PDBaseSettingsWindowSize"]));
            }
            set {
                this["PDBaseSettingsWindowSize"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("510, 100")]
        public global::System.Drawing.Point AddPODDialogWindowLocation {
            get {
                return ((global::System.Drawing.Point)(this["AddPODDialogWindowLocation"]));
            }
            set {
                this["AddPODDialogWindowLocation"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("722, 332")]
        public global::System.Drawing.Size AddPODDialogWindowSize {
            get {
                return ((global::System.Drawing.Size)(this["AddPODDialogWindowSize"]));
            }
            set {
                this["AddPODDialogWindowSize"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("<?xml version=\"1.0\" encoding=\"utf-16\"?>\r\n<ArrayOfString xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\">\r\n  <string>OpenPorts</string>\r\n</ArrayOfString>")]
        public string[] OpenPorts {
            get {
                if (this["OpenPorts"] == null)
                {
                    return null;
                }
                // It's "only-touch-any-reference-type-by-value" -rule. never by reference.
                // This gurantees that the original data inside the settigns object cannot be accessd by normal means and changed
                int i = 0;
                string[] sa = ((string[])(this["OpenPorts"]));
                string[] saRet = new string[sa.Length];
                foreach (string s in sa)
                    saRet[i++] = s;
                return saRet;
            }
            set {
                // It's "only-touch-any-reference-type-by-value" -rule. never by reference.
                // This gurantees that the original data inside the settigns object cannot be accessd by normal means and changed

                // That's why the get member always returns a new created reference, which has been copied from the inside object
                // That's why the set member always copies the data from sa into a new created object, without copying the value ibn by reference
                int i=0;
                string[] sa = value;
                if(sa!=null)
                {
                    string[] saCpy = new string[sa.Length];
                    foreach (string s in sa)
                        saCpy[i++] = s;
                    this["OpenPorts"] = saCpy;
                }
                else
                    this["OpenPorts"] = null;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        public float SideMount_PoleFromBL {
            get {
                if (this["SideMount_PoleFromBL"] == null)
                {
                    return ((float)(1F));
                }
                return ((float)(this["SideMount_PoleFromBL"]));
            }
            set {
                this["SideMount_PoleFromBL"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        public float SideMount_BLWidth {
            get {
                if (this["SideMount_BLWidth"] == null)
                {
                    return ((float)(3F));
                }
                return ((float)(this["SideMount_BLWidth"]));
            }
            set {
                this["SideMount_BLWidth"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        public float SideMount_LaneWidth {
            get {
                if (this["SideMount_LaneWidth"] == null)
                {
                    return ((float)(3.5F));
                }
                return ((float)(this["SideMount_LaneWidth"]));
            }
            set {
                this["SideMount_LaneWidth"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        public float SideMount_MountingHeight {
            get {
                if (this["SideMount_MountingHeight"] == null)
                {
                    return ((float)(1.8F));
                }
                return ((float)(this["SideMount_MountingHeight"]));
            }
            set {
                this["SideMount_MountingHeight"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        public byte SYSAZA1PIR_SetupType {
            get {
                if (this["SYSAZA1PIR_SetupType"] == null)
                {
                    return ((byte)(2));
                }
                return ((byte)(this["SYSAZA1PIR_SetupType"]));
            }
            set {
                this["SYSAZA1PIR_SetupType"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        public float SYSAZA1PIR_MountingHeight {
            get {
                if (this["SYSAZA1PIR_MountingHeight"] == null)
                {
                    return ((float)(6F));
                }
                return ((float)(this["SYSAZA1PIR_MountingHeight"]));
            }
            set {
                this["SYSAZA1PIR_MountingHeight"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        public float SYSAZA1PIR_LaneToPole {
            get {
                if (this["SYSAZA1PIR_LaneToPole"] == null)
                {
                    return ((float)(1.5F));
                }
                return ((float)(this["SYSAZA1PIR_LaneToPole"]));
            }
            set {
                this["SYSAZA1PIR_LaneToPole"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        public float SYSAZA1PIR_NearLaneWidth {
            get {
                if (this["SYSAZA1PIR_NearLaneWidth"] == null)
                {
                    return ((float)(3.5F));
                }
                return ((float)(this["SYSAZA1PIR_NearLaneWidth"]));
            }
            set {
                this["SYSAZA1PIR_NearLaneWidth"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        public float SYSAZA1PIR_FarLaneWidth {
            get {
                if (this["SYSAZA1PIR_FarLaneWidth"] == null)
                {
                    return ((float)(3.5F));
                }
                return ((float)(this["SYSAZA1PIR_FarLaneWidth"]));
            }
            set {
                this["SYSAZA1PIR_FarLaneWidth"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        public float SYSAZA1PIR_ExtBeamLength {
            get {
                if (this["SYSAZA1PIR_ExtBeamLength"] == null)
                {
                    return ((float)(0F));
                }
                return ((float)(this["SYSAZA1PIR_ExtBeamLength"]));
            }
            set {
                this["SYSAZA1PIR_ExtBeamLength"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        public float SYSAZA1PIR_SiteSpeed {
            get {
                if (this["SYSAZA1PIR_SiteSpeed"] == null)
                {
                    return ((float)(120F));
                }
                return ((float)(this["SYSAZA1PIR_SiteSpeed"]));
            }
            set {
                this["SYSAZA1PIR_SiteSpeed"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        public int SYSAZA1PIR_Application {
            get {
                if (this["SYSAZA1PIR_Application"] == null)
                {
                    return ((int)(0));
                }
                return ((int)(this["SYSAZA1PIR_Application"]));
            }
            set {
                this["SYSAZA1PIR_Application"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        public float SYSAZA1PIR_MinLaneWidth {
            get {
                if (this["SYSAZA1PIR_MinLaneWidth"] == null)
                {
                    return ((float)(3.5F));
                }
                return ((float)(this["SYSAZA1PIR_MinLaneWidth"]));
            }
            set {
                this["SYSAZA1PIR_MinLaneWidth"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        public float SYSAZA1PIR_MaxTruckHeight {
            get {
                if (this["SYSAZA1PIR_MaxTruckHeight"] == null)
                {
                    return ((float)(4F));
                }
                return ((float)(this["SYSAZA1PIR_MaxTruckHeight"]));
            }
            set {
                this["SYSAZA1PIR_MaxTruckHeight"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        public float SYSAZA1PIR_MaxTruckWidth {
            get {
                if (this["SYSAZA1PIR_MaxTruckWidth"] == null)
                {
                    return ((float)(2.5F));
                }
                return ((float)(this["SYSAZA1PIR_MaxTruckWidth"]));
            }
            set {
                this["SYSAZA1PIR_MaxTruckWidth"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        public float SYSAZA1PIR_CenterOffset {
            get {
                if (this["SYSAZA1PIR_CenterOffset"] == null)
                {
                    return ((float)(0.5F));
                }
                return ((float)(this["SYSAZA1PIR_CenterOffset"]));
            }
            set {
                this["SYSAZA1PIR_CenterOffset"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        public float SYSAZA1PIR_DetZoneHalfOpeningAngle {
            get {
                return ((float)(global::System.Math.Atan(0.011811023622047244)));
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        public byte[] RemoteSiteDefaultIP {
            get {
                if (this["RemoteSiteDefaultIP"] == null)
                {
                    return new byte[] {
                            ((byte)(127)),
                            ((byte)(0)),
                            ((byte)(0)),
                            ((byte)(1))};
                }
                byte[] ba = ((byte[])(this["RemoteSiteDefaultIP"]));
                byte[] baRet = new byte[ba.Length];
                System.Buffer.BlockCopy(ba, 0, baRet, 0, ba.Length);
                return baRet;
            }
            set {
                byte[] sba = value;
                if (sba != null)
                {
                    byte[] baCpy = new byte[sba.Length];
                    System.Buffer.BlockCopy(sba, 0, baCpy, 0, baCpy.Length);
                    this["RemoteSiteDefaultIP"] = baCpy;
                }
                else
                    this["RemoteSiteDefaultIP"] = new byte[] {127, 0, 0, 1};
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("8000")]
        public ushort RemoteSiteDefaultPort {
            get {
                if (this["RemoteSiteDefaultPort"] == null)
                {
                    return ((ushort)(8000));
                }
                return ((ushort)(this["RemoteSiteDefaultPort"]));
            }
            set {
                this["RemoteSiteDefaultPort"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        public ushort DefaultBaudRate {
            get {
                if (this["DefaultBaudRate"] == null)
                {
                    return ((ushort)(9600));
                }
                return ((ushort)(this["DefaultBaudRate"]));
            }
            set {
                this["DefaultBaudRate"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("false")]
        public bool SendToTrafficDatabaseActive {
            get {
                if (this["SendToTrafficDatabaseActive"] == null)
                {
                    return false;
                }
                return ((bool)(this["SendToTrafficDatabaseActive"]));
            }
            set {
                this["SendToTrafficDatabaseActive"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        public string TrafficDatabaseURL {
            get {
                if (this["TrafficDatabaseURL"] == null)
                {
                    return "";
                }
                return ((string)(this["TrafficDatabaseURL"]));
            }
            set {
                this["TrafficDatabaseURL"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        public int DefaultAveragingTimeInterval {
            get {
                if (this["DefaultAveragingTimeInterval"] == null)
                {
                    return ((int)(9600));
                }
                return ((int)(this["DefaultAveragingTimeInterval"]));
            }
            set {
                this["DefaultAveragingTimeInterval"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        public int TreeViewIconSize {
            get {
                if (this["TreeViewIconSize"] == null)
                {
                    return ((int)(16));
                }
                return ((int)(this["TreeViewIconSize"]));
            }
            set {
                this["TreeViewIconSize"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        public string PathToNewDETSoftInstaller {
            get {
                if (this["PathToNewDETSoftInstaller"] == null)
                {
                    return "";
                }
                return ((string)(this["PathToNewDETSoftInstaller"]));
            }
            set {
                this["PathToNewDETSoftInstaller"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        public string BackupPath {
            get {
                if (this["BackupPath"] == null)
                {
                    return System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal);
                }
                return ((string)(this["BackupPath"]));
            }
            set {
                if (((value != null) 
                            && (new System.IO.DirectoryInfo(value).Exists))) {
                    this["BackupPath"] = value;
                }
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        public bool writeProfilStrength {
            get {
                if (this["writeProfilStrength"] == null)
                {
                    return false;
                }
                return ((bool)(this["writeProfilStrength"]));
            }
            set {
                this["writeProfilStrength"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        public bool getWwd {
            get {
                if (this["getWwd"] == null)
                {
                    return false;
                }
                return ((bool)(this["getWwd"]));
            }
            set {
                this["getWwd"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        public bool getMwProfile {
            get {
                if (this["getMwProfile"] == null)
                {
                    return false;
                }
                return ((bool)(this["getMwProfile"]));
            }
            set {
                this["getMwProfile"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        public string CloudUsername {
            get {
                if (this["CloudUsername"] == null)
                {
                    return string.Empty;
                }
                return ((string)(this["CloudUsername"]));
            }
            set {
                if (value != null) {
                    this["CloudUsername"] = value;
                }
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        public global::System.TimeSpan exportPeriod {
            get {
                if (this["exportPeriod"] == null)
                {
                    return global::System.TimeSpan.FromHours(24);
                }
                return ((global::System.TimeSpan)(this["exportPeriod"]));
            }
            set {
                this["exportPeriod"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        public bool cloudExportTopOfPeriod {
            get {
                if (this["cloudExportTopOfPeriod"] == null)
                {
                    return false;
                }
                return ((bool)(this["cloudExportTopOfPeriod"]));
            }
            set {
                this["cloudExportTopOfPeriod"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        public string cloudDownloadDestinationPath {
            get {
                if (this["cloudDownloadDestinationPath"] == null)
                {
                    return System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal);
                }
                return ((string)(this["cloudDownloadDestinationPath"]));
            }
            set {
                if (((value != null) 
                            && (new System.IO.DirectoryInfo(value).Exists))) {
                    this["cloudDownloadDestinationPath"] = value;
                }
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        public string FirmwareFTPServerUsername {
            get {
                if (this["FirmwareFTPServerUsername"] == null) {
                    return "<Username>";
                }
                return ((string)(this["FirmwareFTPServerUsername"]));
            }
            set {
                if (value != null) {
                    this["FirmwareFTPServerUsername"] = value;
                }
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        public string FirmwareFTPServerPassword {
            get {
                if (this["FirmwareFTPServerPassword"] == null) {
                    return "<Password>";
                }
                return ((string)(this["FirmwareFTPServerPassword"]));
            }
            set {
                if (value != null) {
                    this["FirmwareFTPServerPassword"] = value;
                }
            }
        }
        
        /// <summary>The update server's version file; empty means IxviRen's Protocol.DETSoftUpdateCheck.</summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        public string UpdateCheckURL {
            get {
                string url = (string)this["UpdateCheckURL"];
                return string.IsNullOrEmpty(url) ? global::IxviRen.Protocol.DETSoftUpdateCheck : url;
            }
            set {
                this["UpdateCheckURL"] = value;
            }
        }

        /// <summary>The firmware FTP server; empty means IxviRen's Protocol.FTPServerRootPath.</summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        public string FirmwareFTPServerURL {
            get {
                string url = (string)this["FirmwareFTPServerURL"];
                return string.IsNullOrEmpty(url) ? global::IxviRen.Protocol.FTPServerRootPath : url;
            }
            set {
                this["FirmwareFTPServerURL"] = value;
            }
        }
    }
}
