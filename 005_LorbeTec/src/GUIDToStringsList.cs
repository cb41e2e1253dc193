/*
 * Keeps an ordered list of GUIDToStrings entries that can be looked up by position or by guid, and
 * persists the list with XmlSerializer as an array of GUIDToStrings. The file constructor loads at
 * construction when the file exists; otherwise the list starts empty. The Add overloads taking a
 * guid either create an entry or add a label to the one already held for that guid, while
 * Add(GUIDToStrings) appends without checking. GetCounterLabel resolves a guid and language to a
 * label, and falls back to a NewGuid rendering of the id when there is none.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Xml;
using System.Xml.Serialization;
using System.IO;
using System.Threading;


namespace LorbeTec
{
    public class GUIDToStringsList : IEnumerable
    {
        private System.Collections.Generic.List<LorbeTec.GUIDToStrings> _GUIDToStringsList;

        public LorbeTec.GUIDToStrings[] GuidStringEntries
        {
            get
            {
                if (_GUIDToStringsList != null)
                    return _GUIDToStringsList.ToArray();

                return null;
            }
        }

        /// <summary>
        /// Returns the live inner list, so changes made through it alter this collection directly,
        /// whereas GuidStringEntries returns a new array.
        /// </summary>
        public List<GUIDToStrings> ServerEntriesList
        {
            get
            {
                return this._GUIDToStringsList;
            }
        }

        public Int32 Count
        {
            get
            {
                if (_GUIDToStringsList == null)
                    return 0;

                return _GUIDToStringsList.Count;
            }
        }

        public GUIDToStrings this[int index]
        {
            get
            {
                if (this._GUIDToStringsList == null)
                {
                    this._GUIDToStringsList = new List<GUIDToStrings>();
                }

                // Only the upper bound is checked: an index past the end returns null, while a
                // negative index throws from List.
                if (index >= this._GUIDToStringsList.Count)
                {
                    return null;
                }

                return this._GUIDToStringsList[index];
            }
        }

        public GUIDToStrings this[Guid guid]
        {
                get 
                {
                    int i;

                    // A linear search where the first entry with a matching guid wins. If none
                    // matches, i ends equal to Count, and the next test turns that into null.
                    for (i = 0; i < this._GUIDToStringsList.Count; i++)
                    {
                        if (this._GUIDToStringsList[i].guid == guid)
                        {
                            break;
                        }
                    }
                    if (i == this._GUIDToStringsList.Count)
                    {
                        return null;
                    }

                    return this._GUIDToStringsList[i];
                }
        }


        ////// CONSTRUCTORS ->>
        public GUIDToStringsList()
            : base()
        {
            _GUIDToStringsList = new List<GUIDToStrings>();
        }
        public GUIDToStringsList(String XMLFilename)
            : this()
        {
            // A missing file is not an error and leaves the list empty.
            if (System.IO.File.Exists(XMLFilename))
            {
                try
                {
                    LoadFromFile(XMLFilename);
                    
                }
                catch (Exception)
                {
                    // LoadFromFile already catches and prints its own errors, so a bad file
                    // normally leaves the list empty without reaching this handler.
                    _GUIDToStringsList = new List<GUIDToStrings>();
                }
            }
            
        }
        //////<<- CONSTRUCTORS ///////////////



        public void LoadFromFile(String XMLFilename)
        {
            // Reads the whole file as a GUIDToStrings[]. Each entry's guid and AsStringArray are
            // its public read/write properties, so labels come back as language/label pairs.
            XmlSerializer ser = new XmlSerializer(typeof(GUIDToStrings[]));

            try
            {
                using (FileStream filestream = new FileStream(XMLFilename, FileMode.Open))
                {
                    XmlReaderSettings settings = new XmlReaderSettings();
                    // DTDs are refused and no resolver is set, so the reader neither expands a DTD
                    // nor fetches external content.
                    settings.DtdProcessing = DtdProcessing.Prohibit;
                    settings.XmlResolver = null;

                    GUIDToStrings[] arraySEntries = (GUIDToStrings[])ser.Deserialize(XmlReader.Create(filestream, settings));
                    filestream.Dispose();
                    //test to see if anything meaningful in the file
                    if (arraySEntries.Length > 0)
                    {
                        //reinitialise the collection of entries and add them from the file
                        _GUIDToStringsList.Clear();
                        foreach (GUIDToStrings se in arraySEntries)
                        {
                            _GUIDToStringsList.Add(se);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Any read or parse failure is only written to the console. The caller is not
                // told, and the existing entries remain as they were.
                Console.WriteLine(e.Message);
            }

        }
        
        public bool SaveToXMLFile(String XMLFilename)
        {
            bool retval = false;
            //most likely a file exists, so delete it and make a new one
            if (System.IO.File.Exists(XMLFilename))
            {
                // The file is deleted first, so a write that fails afterwards leaves no file at
                // all, and the method returns false.
                System.IO.File.Delete(XMLFilename);
            }
            XmlSerializer s = new XmlSerializer(typeof(GUIDToStrings[]));
            TextWriter w = null;
            try
            {
                StreamWriter writer = new StreamWriter(XMLFilename);
                w = writer;
                using (writer)
                {
                    s.Serialize(w, this._GUIDToStringsList.ToArray());
                    s = null;
                    // True is set only after Serialize has finished without throwing.
                    retval = true;
                }
            }
            catch (Exception)
            {
                if(w != null) w.Dispose();
            }

            return retval;

        }
        

        /// <summary>
        /// Appends without checking for an existing entry with the same guid, so duplicates are
        /// possible; this[Guid] and Contains then see only the first.
        /// </summary>
        public void Add(GUIDToStrings se)
        {
            if (this._GUIDToStringsList == null)
            {
                this._GUIDToStringsList = new List<GUIDToStrings>();
            }
            this._GUIDToStringsList.Add(se);
            
        }

        public void Add(Guid guid, string label)
        {
            // Resolving through this[guid] makes a second label for a known guid merge into that
            // entry instead of adding another.
            GUIDToStrings gts = this[guid];
            if (gts == null)
            {
                this._GUIDToStringsList.Add(new GUIDToStrings(guid, label));
            }
            else
            {
                // The label goes under the current UI language and replaces any label already
                // stored there.
                gts.Add(label);
            }
        }

        public void Add(Guid guid, string language, string label)
        {
            GUIDToStrings gts = this[guid];
            if (gts == null)
            {
                this._GUIDToStringsList.Add(new GUIDToStrings(guid, language, label));
            }
            else
            {
                // Add normalizes the language through CultureInfo and falls back to the UI
                // language for names it rejects.
                gts.Add(language, label);
            }
        }

        public bool Contains(Guid guid)
        {
            bool b = false;

            // A linear scan comparing with Guid.Equals; an empty list gives false.
            for (int i = 0; this._GUIDToStringsList.Count > 0 && i < this._GUIDToStringsList.Count; i++)
            {
                if (this._GUIDToStringsList[i].guid.Equals(guid))
                {
                    b = true;
                    break;
                }
            }

            return b;
        }

        public void RemoveAt(Int32 index)
        {
            if (this._GUIDToStringsList == null)
            {
                this._GUIDToStringsList = new List<GUIDToStrings>();
            }

            // An index at or beyond Count is ignored; a negative index throws from List.RemoveAt.
            if (index < this._GUIDToStringsList.Count)
            {
                this._GUIDToStringsList.RemoveAt(index);
            }

        }


        IEnumerator IEnumerable.GetEnumerator()
        {
            if (this._GUIDToStringsList != null)
            {
                return this._GUIDToStringsList.GetEnumerator();
            }
            return null;
        }

        public GUIDToStrings[] ToArray()
        {
            if (this._GUIDToStringsList == null)
                this._GUIDToStringsList = new List<GUIDToStrings>();

            return this._GUIDToStringsList.ToArray();
        }
        
        
        public string GetCounterLabel(Guid ID)
        {
            string guidnotused = String.Empty;
            
            // The lower-cased current UI culture name selects the label. The placeholder string is
            // non-null, so it is filled with the id when a label is found, and then discarded.
            return GetCounterLabel(ID, Thread.CurrentThread.CurrentUICulture.ToString().ToLower(), ref guidnotused);
            
        }
        public string GetCounterLabel(Guid ID, string language, ref string guidString)
        {

            GUIDToStrings gts = this[ID];
            if (gts != null)
            {

                // ToString(language) lower-cases the key and returns null when no label exists for
                // it.
                if (gts.ToString(language) != null)
                {
                    // guidString is an opt-in output. It receives ID.ToString() only when a label
                    // is found and the caller passed a non-null string; passing null opts out.
                    if (guidString != null)
                    {
                        guidString = ID.ToString();
                    }
                    return gts.ToString(language);
                }
                else
                {
                    // With no label for this language, the id rendered by NewGuid with "N" is
                    // returned, and guidString is left as it was passed.
                    return new NewGuid(ID).ToString("N");
                }
                
            }
            else
            {
                // An unknown guid takes the same fallback.
                return new NewGuid(ID).ToString("N");
            }
            
        }

        public string GetCounterLabel(Guid ID, ref string guidstring)
        {
            return GetCounterLabel(ID, Thread.CurrentThread.CurrentUICulture.ToString().ToLower(), ref guidstring);
        }
        


    }
}
