/*
 * Holds the map view's user-scoped settings: recent addresses, the last ground plan folder and the
 * stored per-image transforms, each read and written through the base class's indexer.
 */
namespace MapView
{
    using System.Collections.Generic;
    using System.Configuration;
    using System.IO;

    internal class MapViewFrmSettings : ApplicationSettingsBase
    {
        [UserScopedSetting]
        public string[] AddressHistory
        {
            get
            {
                if (this["AddressHistory"] == null)
                    return null;

                // Returns a copy, so callers changing the array do not alter the stored setting.
                int i = 0;
                string[] tmp = (string[])this["AddressHistory"];
                string[] array = new string[tmp.Length];

                foreach (string s in tmp)
                    array[i++] = s;

                return array;
            }
            set
            {
                string[] array = value;

                if (array == null)
                    this["AddressHistory"] = null;
                else
                {
                    // Stores a copy for the same reason; null clears the setting.
                    int i = 0;
                    string[] tmp = new string[array.Length];

                    foreach (string s in array)
                        tmp[i++] = s;

                    this["AddressHistory"] = tmp;
                }
            }
        }

        [UserScopedSetting]
        public string GroundPlanPath
        {
            get
            {
                if (this["GroundPlanPath"] == null)
                    return string.Empty;
                return (string)this["GroundPlanPath"]; 
            }
            set 
            {
                // Null, empty and non-existent directories are ignored, keeping the previous path.
                if (value != null && value != "" && (new DirectoryInfo(value)).Exists)
                    this["GroundPlanPath"] = value;
            }
        }

        [UserScopedSetting]
        public List<TransRotScale> ListOfHashTransRotScale
        {
            get 
            { 
                // An unset value yields a new empty list that is not stored, so callers never see
                // null but must assign the list back to keep additions.
                if (this["ListOfHashTransRotScale"] == null)
                    return new List<TransRotScale>();
                return (List<TransRotScale>)this["ListOfHashTransRotScale"]; 
            }
            set
            {
                // Null is ignored rather than clearing the list.
                if (value != null)
                    this["ListOfHashTransRotScale"] = value;
            }
        }

        public MapViewFrmSettings()
        {
        }
    }
}
