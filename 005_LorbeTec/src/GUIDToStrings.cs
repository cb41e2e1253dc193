/*
 * Holds a Guid with labels keyed by lower-cased culture name, such as "en-us", so one id can carry
 * one label per language. Labels added without a language, and languages that CultureInfo rejects,
 * are filed under the current thread's UI culture. ToString(lang) lower-cases the key and returns
 * null when no label exists. AsStringArray flattens the labels into alternating language/label
 * pairs, which is the form they take when the object is XML-serialized.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Globalization;

namespace LorbeTec
{
    public class GUIDToStrings
    {

        private Guid _guid;
        private Dictionary<string, string> _valueByLanguage;

        public Guid guid
        {
            get { return _guid; }
            set { this._guid = value;}
        }

        public string[] AsStringArray
        {
            get
            {
                List<string> st = new List<string>();
                foreach (string s in _valueByLanguage.Keys)
                {
                    // Each key is followed by its label, e.g. {"en-us","Speed","de-de","Tempo"};
                    // the pairs follow the dictionary's enumeration order.
                    st.AddRange(new[] {s, _valueByLanguage[s]});
                }

                return st.ToArray();
            }
            set
            {
                // Setting the array replaces all labels, and null leaves the object with none.
                // Entries are read in pairs, so an odd length throws on the missing label and a
                // repeated language throws from Dictionary.Add. Keys are stored as given, not
                // lower-cased.
                _valueByLanguage.Clear();
                if (value != null)
                {
                    for (int i = 0; i < value.Length; i += 2)
                    {
                        _valueByLanguage.Add(value[i], value[i + 1]);
                    }
                }
            }
        }

        private string _currentUILanguage
        {
            get
            {
                // Lower-cased name of the UI culture, e.g. "en-US" becomes "en-us". It is read
                // fresh on each use, so it follows the calling thread.
                return Thread.CurrentThread.CurrentUICulture.ToString().ToLower();
            }
        }


        ////// CONSTRUCTORS ->
        public GUIDToStrings()
        {
            this._guid = new Guid();
            this._valueByLanguage = new Dictionary<string, string>();
        }

        public GUIDToStrings(Guid guid, string Label) : this()
        {
            this._guid = new Guid(guid.ToByteArray());

            this._valueByLanguage.Add(this._currentUILanguage, String.Copy(Label));
        }

        public GUIDToStrings(Guid guid, string Language, string Label) : this()
        {
            this._guid = new Guid(guid.ToByteArray());

            // The language is only lower-cased here; it is not normalized through CultureInfo as
            // Add does.
            this._valueByLanguage.Add(Language.ToLower(), String.Copy(Label));
        }
        // <- CONSTRUCTORS ///////////////////////////

        public void Add(string label)
        {
            this.Add(this._currentUILanguage, label);
        }

        public void Add(string language, string label)
        {
            string reallang;
            try
            {
                // CultureInfo normalizes the name. An unknown or null name throws and is caught,
                // so the label is filed under the current UI language instead.
                CultureInfo ci = new CultureInfo(language);
                reallang = ci.ToString().ToLower();
            }
            catch
            {
                reallang = this._currentUILanguage;
            }
            // An existing label for the language is overwritten, so each language holds at most
            // one label.
            if (this._valueByLanguage.ContainsKey(reallang))
            {
                this._valueByLanguage[reallang] = String.Copy(label);                
            }
            else
            {
                this._valueByLanguage.Add(reallang, label);
            }
        }
        

        
        public override string ToString()
        {
            // The text comes from the guid alone, via NewGuid; the labels play no part.
            return NewGuid.ToString(this._guid);
        }

        public string ToString(string lang)
        {
            // A null language falls back to the current UI language. Otherwise the key is
            // lower-cased to match how labels are stored, and null is returned when there is no
            // label for it.
            if (lang == null)
                return ToString(this._currentUILanguage);

            if (this._valueByLanguage.ContainsKey(lang.ToLower()))
            {
                return this._valueByLanguage[lang.ToLower()];
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Returns the normalized, lower-cased culture name, or null when CultureInfo rejects the
        /// code; it reads no instance state.
        /// </summary>
        public string VerifiedLanguageCode(string languageCode)
        {
            try
            {
                CultureInfo ci = new CultureInfo(languageCode);
                return ci.ToString().ToLower();
            }
            catch
            {
                return null;
            }
        }
    }
}
