using System;

using System.Configuration;
using System.Diagnostics;

namespace IxviRen.Properties {
    // This class allows you to handle specific events on the settings class:
    //  The SettingChanging event is raised before a setting's value is changed.
    //  The PropertyChanged event is raised after a setting's value is changed.
    //  The SettingsLoaded event is raised after the setting values are loaded.
    //  The SettingsSaving event is raised before the setting values are saved.
    public class IxviRenSettings : System.Configuration.ApplicationSettingsBase {

        /// <summary>
        /// User-scoped setting holding the stored technician key; both get and set copy the array,
        /// so callers never share the stored instance.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        public byte[] SelbeFenLibTechKey {
            get {
                // A missing value stays null rather than becoming an empty array.
                if ((this["SelbeFenLibTechKey"] == null)) {
                    return null;
                }
                byte[] returnValue = ((byte[])(this["SelbeFenLibTechKey"]));
                // clone array to prevent array changes on fetched settings value. This method has to be called settings framework.
                byte[] returnValueClone = new byte[returnValue.Length];
                Buffer.BlockCopy(returnValue, 0, returnValueClone, 0, returnValue.Length);
                return returnValueClone;
            }
            set {
                byte[] valueClone = value;
                // clone array to prevent array changes on assigned settings value. This method has to be called settings framework.
                byte[] valueCloneClone = null;
                if (null != valueClone) {
                    valueCloneClone = new byte[valueClone.Length];
                    Buffer.BlockCopy(valueClone, 0, valueCloneClone, 0, valueClone.Length);
                }
                this["SelbeFenLibTechKey"] = valueCloneClone;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        public byte[] SelbeFenLibEngKey {
            get {
                if ((this["SelbeFenLibEngKey"] == null)) {
                    return null;
                }
                byte[] returnValue = ((byte[])(this["SelbeFenLibEngKey"]));
                // clone array to prevent array changes on fetched settings value. This method has to be called settings framework.
                byte[] returnValueClone = new byte[returnValue.Length];
                Buffer.BlockCopy(returnValue, 0, returnValueClone, 0, returnValue.Length);
                return returnValueClone;
            }
            set {
                byte[] valueClone = value;
                // clone array to prevent array changes on assigned settings value. This method has to be called settings framework.
                byte[] valueCloneClone = null;
                if (null != valueClone) {
                    valueCloneClone = new byte[valueClone.Length];
                    Buffer.BlockCopy(valueClone, 0, valueCloneClone, 0, valueClone.Length);
                }
                this["SelbeFenLibEngKey"] = valueCloneClone;
            }
        }
        
        /// <summary>
        /// Standard key setting, with the same copy-on-get and copy-on-set rules as the other key
        /// settings.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        public byte[] DetSoftLibStdKey {
            get {
                if ((this["DetSoftLibStdKey"] == null)) {
                    return null;
                }
                byte[] returnValue = ((byte[])(this["DetSoftLibStdKey"]));
                // clone array to prevent array changes on fetched settings value. This method has to be called settings framework.
                byte[] returnValueClone = new byte[returnValue.Length];
                Buffer.BlockCopy(returnValue, 0, returnValueClone, 0, returnValue.Length);
                return returnValueClone;
            }
            set {
                byte[] valueClone = value;
                // clone array to prevent array changes on assigned settings value. This method has to be called settings framework.
                byte[] valueCloneClone = null;
                if (null != valueClone) {
                    valueCloneClone = new byte[valueClone.Length];
                    Buffer.BlockCopy(valueClone, 0, valueCloneClone, 0, valueClone.Length);
                }
                this["DetSoftLibStdKey"] = valueCloneClone;
            }
        }
        
        /// <summary>
        /// Defaults to 1 when no value is stored.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        public int Camera_PicDimension {
            get {
                if ((this["Camera_PicDimension"] == null)) {
                    return 1;
                }
                else {
                    return ((int)(this["Camera_PicDimension"]));
                }
            }
            set {
                this["Camera_PicDimension"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        public int Camera_PacketSize {
            get {
                if ((this["Camera_PacketSize"] == null)) {
                    return 0;
                }
                else {
                    return ((int)(this["Camera_PacketSize"]));
                }
            }
            set {
                this["Camera_PacketSize"] = value;
            }
        }
        
        /// <summary>
        /// Defaults to -1 when no value is stored.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        public int Camera_CaptureInterval {
            get {
                if ((this["Camera_CaptureInterval"] == null)) {
                    return -1;
                }
                else {
                    return ((int)(this["Camera_CaptureInterval"]));
                }
            }
            set {
                this["Camera_CaptureInterval"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        public string Camera_PathForCapturedImages {
            get {
                if (string.IsNullOrEmpty((string)this["Camera_PathForCapturedImages"])) {
                    // With no stored path (Mono reads a missing one as empty), captures default to the user's documents folder.
                    return Environment.GetFolderPath(Environment.SpecialFolder.Personal);
                }
                else {
                    return ((string)(this["Camera_PathForCapturedImages"]));
                }
            }
            set {
                this["Camera_PathForCapturedImages"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        public int Camera_WatermarkSettings {
            get {
                if ((this["Camera_WatermarkSettings"] == null)) {
                    return 0;
                }
                else {
                    return ((int)(this["Camera_WatermarkSettings"]));
                }
            }
            set {
                this["Camera_WatermarkSettings"] = value;
            }
        }
        
        /// <summary>
        /// Array copies are shallow: the elements are the same COMPortSettings objects, so changing
        /// an element changes the stored setting.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public COMPortSettings[] AllCOMPortSettings {
            get {
                if ((this["AllCOMPortSettings"] == null)) {
                    return null;
                }
                else {
                    int i=0;
                    COMPortSettings[] newArray;
                    COMPortSettings[] retArr = (COMPortSettings[])this["AllCOMPortSettings"];
                    
                    newArray = new COMPortSettings[retArr.Length];
                                        
                    foreach (COMPortSettings item in retArr)
                    {
                        newArray[i++] = item;
                    }

                    return newArray;
                }
            }
            set {
                COMPortSettings[] setArray;
                
                if (null != value)
                {
                    int i=0;
                    COMPortSettings[] arr = value;
                    
                    setArray = new COMPortSettings[arr.Length];
                                        
                    foreach (COMPortSettings item in arr)
                    {
                        setArray[i++] = item;
                    }

                    this["AllCOMPortSettings"] = setArray;
                }
                else
                {
                    this["AllCOMPortSettings"] = null;
                }
            }
        }
        
        /// <summary>
        /// Same shallow-copy rules as AllCOMPortSettings, here applied to templates.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        public COMPortSettingsTemplate[] COMPortSettingsTemplates {
            get {
                if ((this["COMPortSettingsTemplates"] == null)) {
                    return null;
                }
                else {
                    int i=0;
                    COMPortSettingsTemplate[] newArray;
                    COMPortSettingsTemplate[] retArr = (COMPortSettingsTemplate[])this["COMPortSettingsTemplates"];
                    
                    newArray = new COMPortSettingsTemplate[retArr.Length];
                                        
                    foreach (COMPortSettingsTemplate item in retArr)
                    {
                        newArray[i++] = item;
                    }

                    return newArray;
                }
            }
            set {
                COMPortSettingsTemplate[] setArray;
                
                if (null != value)
                {
                    int i=0;
                    COMPortSettingsTemplate[] arr = value;
                    
                    setArray = new COMPortSettingsTemplate[arr.Length];
                                        
                    foreach (COMPortSettingsTemplate item in arr)
                    {
                        setArray[i++] = item;
                    }

                    this["COMPortSettingsTemplates"] = setArray;
                }
                else
                {
                    this["COMPortSettingsTemplates"] = null;
                }
            }
        }

    }
}
