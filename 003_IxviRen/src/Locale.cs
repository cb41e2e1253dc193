/*
 * Looks up display text in the assembly's "IxviRen" resources by a numeric family and ID. One kind
 * of resource string holds a name, then '#', then entries that each start with a number.
 * GetLocalizedName returns the name part, GetEnumValues returns the entries, and GetLocalizedValue
 * returns the text of the entry whose number matches a given value.
 */
using System;
using System.Resources;
using System.Reflection;

namespace IxviRen
{
    public static class Locale
    {
        public static ResourceManager resourceManager = new ResourceManager("IxviRen", Assembly.GetExecutingAssembly());

        public static string GetLocalizedName(UInt16 family, UInt16 UniqueID)
        {
            if (resourceManager != null)
            {
                string retVal = string.Empty;
                // Family is padded to three digits and the ID to six, so family 7 and ID 42 give
                // the key "string007000042".
                string value = "string" + family.ToString("D3") + UniqueID.ToString("D6");
                try
                {
                    retVal = resourceManager.GetString(value);
                    // If the key is absent, retVal is null and this call throws, so the catch
                    // below returns null. Otherwise everything from the first '#' on is dropped.
                    if (retVal.Contains("#"))
                    {
                        retVal = retVal.Remove(retVal.IndexOf('#'));
                    }
                }
                catch (Exception)
                {
                    retVal = null;
                }
                return retVal;
            }
            return null;
        }
        public static string GetLocalizedValue(UInt16 family, UInt16 uniqueID, Int64 value)
        {
            string resVal = string.Empty; 
            string retVal = string.Empty;
            // This key has underscores between its parts ("string_007_000042"), unlike the keys
            // built in the other two methods.
            string component = "string_" + family.ToString("D3") + "_" + uniqueID.ToString("D6");
            try
            {
                if (resourceManager != null)
                {
                    resVal = resourceManager.GetString(component);
                    if (resVal != null && resVal.Contains("#"))
                    {
                        // Each segment's leading digits form its number, and the text after them
                        // is its value. For "Mode#0Off#1On" with value 1: "Mode" has no digits,
                        // "0Off" gives 0, and "1On" matches, so "On" is returned.
                        string[] strings = resVal.Split(new char[] { '#' });
                        foreach (string s in strings)
                        {
                            string number = string.Empty;
                            bool endOfNumber = false;
                            for (int i = 0; i < s.Length; i++)
                            {
                                if (Char.IsDigit(s[i]) && !endOfNumber)
                                {
                                    number = number + s[i].ToString();
                                    continue;
                                }
                                else
                                {
                                    // The first non-digit ends the scan of a segment. A segment
                                    // made only of digits never reaches this comparison.
                                    if (number != string.Empty)
                                    {
                                        if (Convert.ToInt64(number) == value)
                                        {
                                            retVal = s.Substring(i);
                                            break;
                                        }
                                    }
                                    break;
                                }
                            }
                            // Stops at the first matching segment. If nothing matches, the method
                            // returns an empty string rather than null.
                            if (retVal != string.Empty)
                            {
                                break;
                            }
                        }
                    }
                }
                else
                {
                    retVal = null;
                }
            }
            catch (System.Resources.MissingManifestResourceException)
            {
                return null;
            }
            return retVal;
        }
        public static string[] GetEnumValues(UInt16 family, UInt16 uniqueID)
        {
            string resVal = string.Empty;
            string[] returner = null;
            string value = "string" + family.ToString("D3") + uniqueID.ToString("D6");
            if (resourceManager != null)
            {
                try
                {
                    resVal = resourceManager.GetString(value);
                    if (resVal != null && resVal.Contains("#"))
                    {
                        // Skips the name before the first '#'. "Mode#0Off#1On" yields ["0Off",
                        // "1On"], with the numeric prefixes kept.
                        int j = resVal.IndexOf('#') + 1;
                        string substr = resVal.Remove(0, j);
                        returner = substr.Split(new char[] { '#' });
                    }
                    else
                    {
                        returner = null;
                    }
                }
                catch (System.Resources.MissingManifestResourceException)
                {
                    returner = null;
                }

            }
            return returner;
        }
    }
}
