/*
 * Holds localized parameter names and enum value strings for one culture, each in its own
 * dictionary keyed by parameter ID. Entries come in through the indexer setter, SetEnumNamesByID
 * or the Add methods, are read back by ID with null for unknown IDs, and DeleteAll empties both
 * dictionaries.
 */
using System.Collections.Generic;
using System.Globalization;

namespace IxviRen
{
    /// <summary>
    /// for inifile
    /// </summary>
    class DetParamLocale
    {
        CultureInfo _culture;
        Dictionary<uint, string> _nameDict;
        Dictionary<uint,string[]> _nameValues;

        internal string this[uint paramID]
        {
            get
            {
                try
                {
                    // A missing ID throws KeyNotFoundException, which the empty catch swallows, so
                    // the getter falls through to return null.
                    return _nameDict[paramID];
                }
                catch
                {
                }
                return null;
            }
            set
            {
                try
                {
                    AddLocalizedParamName(paramID, value);
                }
                catch
                {
                }
            }
        }

        internal void SetEnumNamesByID(uint paramID, string[] names)
        {
            try
            {
                // Indexer assignment replaces an existing entry for the same ID instead of
                // throwing on duplicates.
                _nameValues[paramID] = names;
            }
            catch
            {
            }
        }


        internal string[] GetEnumNamesByID(uint paramID)
        {
            try
            {
                // An unknown ID throws KeyNotFoundException, which is caught and turned into null.
                return _nameValues[paramID];
            }
            catch
            {
                return null;
            }
        }


        internal DetParamLocale(CultureInfo ci,uint Family)
        {
            _culture = ci;
            _nameDict = new Dictionary<uint, string>();
            _nameValues = new Dictionary<uint, string[]>();
        }

        internal void AddLocalizedParamName( uint paramID, string name)
        {
            _nameDict[paramID] = name;
        }

        internal void AddLocalizedEnumValues(uint paramID, string[] names)
        {
            _nameValues[paramID] = names;
        }

        internal void DeleteAll()
        {
            _nameDict.Clear();
            _nameValues.Clear();
        }

        public override string ToString()
        {
            // Counts only localized names, not enum arrays, e.g. "de-DE: 12 Entries".
            return _culture.Name + ": " + _nameDict.Count.ToString() + " Entries";
        }
    }
}
