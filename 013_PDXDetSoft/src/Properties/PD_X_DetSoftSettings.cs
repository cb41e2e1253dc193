/*
 * Persists user-scoped application settings through the .NET ApplicationSettingsBase store,
 * reached through the shared Default instance. Each property reads and writes the base indexer
 * under its own name, and values live in memory until the settings base is saved. Some properties
 * declare a DefaultSettingValueAttribute, others fall back to a literal in the getter when the
 * stored value is null. The two string setters with null checks ignore null, so those values
 * cannot be cleared.
 */
namespace PD_X_DetSoft.Properties
{
    /// <summary>
    /// Enthält Applicationsvariablen
    /// </summary>
    class PD_X_DetSoftSettings : global::System.Configuration.ApplicationSettingsBase
    {
        /// <summary>
        /// Synchronized flags the new instance for thread-safe access and returns the same object,
        /// so the cast back to PD_X_DetSoftSettings holds; the instance is created once when the
        /// type is initialized.
        /// </summary>
        public static PD_X_DetSoftSettings Default { get; } = (PD_X_DetSoftSettings)Synchronized(new PD_X_DetSoftSettings());

        [global::System.Configuration.UserScopedSettingAttribute()]
        public string camIp
        {
            get
            {
                // camIp has no DefaultSettingValueAttribute, so a never-set value reads as null
                // and the getter supplies a fixed default address instead.
                if (this["camIp"] == null)
                    return "192.168.100.12";
                else
                    return ((string)(this["camIp"]));
            }
            set
            {
                // A null assignment is dropped and the previous value stays, so camIp cannot be
                // reset to its fallback through this setter.
                if (value != null)
                    this["camIp"] = value;
            }
        }

        [global::System.Configuration.DefaultSettingValueAttribute("true"), global::System.Configuration.UserScopedSettingAttribute()]
        public bool observeBS1xStatusPage
        {
            get
            {
                // The "true" attribute gives the stored value a starting value; the null check
                // keeps the (bool) unboxing below from throwing if null is ever stored.
                if (this["observeBS1xStatusPage"] == null)
                    return true;
                else
                    return ((bool)(this["observeBS1xStatusPage"]));
            }
            set
            {
                this["observeBS1xStatusPage"] = value;
            }
        }

        [global::System.Configuration.DefaultSettingValueAttribute("true"), global::System.Configuration.UserScopedSettingAttribute()]
        public bool pictureOnTriggerOn
        {
            get
            {
                if (this["pictureOnTriggerOn"] == null)
                    return true;
                else
                    return ((bool)(this["pictureOnTriggerOn"]));
            }
            set
            {
                this["pictureOnTriggerOn"] = value;
            }
        }

        [global::System.Configuration.DefaultSettingValueAttribute("true"), global::System.Configuration.UserScopedSettingAttribute()]
        public bool pictureOnIntervallOn
        {
            get
            {
                if (this["pictureOnIntervallOn"] == null)
                    return true;
                else
                    return ((bool)(this["pictureOnIntervallOn"]));
            }
            set
            {
                this["pictureOnIntervallOn"] = value;
            }
        }

        [global::System.Configuration.DefaultSettingValueAttribute("true"), global::System.Configuration.UserScopedSettingAttribute()]
        public bool CameraIsAxis
        {
            get
            {
                if (this["CameraIsAxis"] == null)
                    return true;
                else
                    return ((bool)(this["CameraIsAxis"]));
            }
            set
            {
                this["CameraIsAxis"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        public string autoIntervallStr
        {
            get
            {
                // Returned as text; this class neither parses nor validates the interval format,
                // so any non-null string assigned here is kept.
                if (this["autoIntervallStr"] == null)
                    return "00:01:00";
                else
                    return ((string)(this["autoIntervallStr"]));
            }
            set
            {
                if (value != null)
                    this["autoIntervallStr"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute(), global::System.Configuration.DefaultSettingValueAttribute("COM1")]
        public string comport
        {
            get
            {
                // No getter fallback here: the value comes from the "COM1" default attribute until
                // another string, including null, is assigned.
                return ((string)(this["comport"]));
            }
            set
            {
                this["comport"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute(), global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool autoUpDateNetworkTime
        {
            get
            {
                // The unboxing cast relies on the "True" default attribute, which the settings
                // provider converts to bool true before the first assignment.
                return ((bool)(this["autoUpDateNetworkTime"]));
            }
            set
            {
                this["autoUpDateNetworkTime"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute(), global::System.Configuration.DefaultSettingValueAttribute("")]
        public string lastFwPfad
        {
            get
            {
                // Starts as an empty string until a path is assigned; null is accepted by the
                // setter and returned as is.
                return ((string)(this["lastFwPfad"]));
            }
            set
            {
                this["lastFwPfad"] = value;
            }
        }
    }
}
