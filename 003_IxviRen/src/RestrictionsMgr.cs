/*
 * Limits the raw value range of parameters on detectors whose serial numbers appear in restriction
 * files. On the first GetRestrictionManager call, every SNBR*.xml file beside the entry assembly
 * is deserialised into a static list of RestrictionSet objects that all managers share. For each
 * detector, AssignRestrictions copies every set listing its BHDeviceSNUL into a Restriction, and
 * the manager is returned only when at least one set matched. SafeRestictions writes the static
 * list back to SNBR files.
 */
using System;
using System.Collections.Generic;
using IxviRen;

namespace IxviRen
{
    /// <summary>
    /// XmlSerializer reads and writes the public fields; the internal properties only expose them
    /// within this assembly.
    /// </summary>
    public class RestrictionSet
    {
        // Description of restriction: this will be shown in Dialoags ...
        public string _description;

        // UniqueID of the parameter this restriction is for
        public int _uniqueID;

        // If set the value of the parameter must not fall below this value. Otherwise detector will send back a error message
        public long _minValueRaw;

        // If set the value of the parameter must not rise above this value. Otherwise detector will send back a error message
        public long _maxValueRaw;

        // Detectors with this serial number must comply to this restriction set
        public ulong[] _serialNumbers;


        internal string Description
        {
            get { return _description; }
        }

        internal int UniqueID
        {
            get { return _uniqueID; }
        }

        internal long MinValueRaw
        {
            get { return _minValueRaw; }
        }

        internal long MaxValueRaw
        {
            get { return _maxValueRaw; }
        }

        internal ulong[] SerialNumberArray
        {
            get { return _serialNumbers; }
        }

        /// <summary>
        /// Template values. A set left with serial number 0 applies to a detector whose
        /// BHDeviceSNUL is 0.
        /// </summary>
        internal RestrictionSet()
        {
            _description = "Description of restriction: Template";
            _uniqueID = 0;
            _minValueRaw = 1;
            _maxValueRaw = 1;
            _serialNumbers = new UInt64[1];
            _serialNumbers[0]= 0;

        }
    }

    /// <summary>
    /// A read-only, per-detector copy of one matching RestrictionSet, without its serial list.
    /// </summary>
    class Restriction
    {
        private string _description;
        private int _uniqueID;
        private long _minValueRaw;
        private long _maxValueRaw;

        public string Description
        {
            get { return _description;}
        }
 
        public int UniqueID
        {
            get { return _uniqueID; }
        }

        public Int64 MinValueRaw
        {
            get { return _minValueRaw; }
        }

        public Int64 MaxValueRaw
        {
            get { return _maxValueRaw; }
        }

        public Restriction(int uniqueID, Int64 minRaw, Int64 maxRaw, string description)
        {
            _description = description;
            _uniqueID = uniqueID;
            _minValueRaw = minRaw;
            _maxValueRaw = maxRaw;
        }
    }

    public class RestrictionsMgr
    {
        /// <summary>
        /// Static, so one list is shared by every manager and filled only once. _ListOfRestrictions
        /// holds only this detector's matches and stays null when none match.
        /// </summary>
        private static List<RestrictionSet> _listOfRestrictionSets;
        private List<Restriction> _ListOfRestrictions;

        private Detector _owner;

        internal List<Restriction> ListOfRestrictions
        {
            get { return _ListOfRestrictions; }
        }

        internal static RestrictionsMgr GetRestrictionManager(Detector owner)
        {
            RestrictionsMgr rm = new RestrictionsMgr(owner);

            // Only the first call loads files. Later calls reuse the list, so files added
            // afterwards are not picked up by later managers.
            if (_listOfRestrictionSets == null)
            {
                _listOfRestrictionSets = new List<RestrictionSet>();
                rm.LoadRestrictions();
            }

            // This also checks if the is an restriction
            if (!rm.AssignRestrictions())
            {
                // A detector with no matching set gets null instead of an empty manager, so null
                // means that no restrictions apply.
                rm = null;
            }

            return (rm);            
        }

        /// <summary>
        /// Checks every set against every serial it lists and adds one Restriction per match. A set
        /// listing [0, 1234] adds one entry for detector 1234, and a set listing the same serial
        /// twice adds two.
        /// </summary>
        private bool AssignRestrictions()
        {
            bool ret = false;
            for (int i = 0; i < _listOfRestrictionSets.Count; i++)
            {
                for (int j = 0; j < _listOfRestrictionSets[i].SerialNumberArray.Length; j++)
                {
                    // For customers that require loading of a restriction set for a certain detector serial number
                    if (_listOfRestrictionSets[i].SerialNumberArray[j] == _owner.BHDeviceSNUL)
                    {
                        if (_ListOfRestrictions == null)
                        {
                            _ListOfRestrictions = new List<Restriction>();
                        }

                        Restriction r = new Restriction(_listOfRestrictionSets[i].UniqueID, _listOfRestrictionSets[i].MinValueRaw, _listOfRestrictionSets[i].MaxValueRaw, _listOfRestrictionSets[i].Description);
                        _ListOfRestrictions.Add(r);
                        ret = true;
                    }
                }
            }

            return (ret);
        }

        private RestrictionsMgr(Detector owner)
        {
            _owner = owner;
        }

        private void LoadRestrictions()
        {
            // The search folder is the entry assembly's directory, cut at the last slash or
            // backslash so that either path style works.
            string detsoftfolder = System.Reflection.Assembly.GetEntryAssembly().Location;
            string currdir = detsoftfolder.Substring(0, detsoftfolder.LastIndexOfAny(new [] {'\\', '/'}));

            System.Xml.Serialization.XmlSerializer ser = new System.Xml.Serialization.XmlSerializer(typeof(RestrictionSet));

            ser.UnknownNode += new System.Xml.Serialization.XmlNodeEventHandler(serializer_UnknownNode);
            ser.UnknownAttribute += new System.Xml.Serialization.XmlAttributeEventHandler(serializer_UnknownAttribute);
            
            System.IO.DirectoryInfo di = new System.IO.DirectoryInfo(currdir);

            if (di.Exists)
            {
                // Only the top folder is searched, and each matching file must hold a single
                // RestrictionSet as its root.
                System.IO.FileInfo[] fi = di.GetFiles("SNBR*.xml", System.IO.SearchOption.TopDirectoryOnly);

                if (fi.Length > 0)
                {
                    foreach (System.IO.FileInfo fii in fi)
                    {
                        try
                        {
                            System.IO.FileStream fs = new System.IO.FileStream(fii.FullName, System.IO.FileMode.Open);
                            System.Xml.XmlReaderSettings settings = new System.Xml.XmlReaderSettings();
                            // DTDs are prohibited and external resolution is turned off for every
                            // file read.
                            settings.DtdProcessing = System.Xml.DtdProcessing.Prohibit;
                            settings.XmlResolver = null;
                            RestrictionSet rs = (RestrictionSet)ser.Deserialize(System.Xml.XmlReader.Create(fs, settings));
                            _listOfRestrictionSets.Add(rs);
                            fs.Close();
                            fs.Dispose();
                        }
                        catch (System.IO.FileNotFoundException)
                        {
                            // silent
                        }
                        catch (System.Security.SecurityException se)
                        {
                            // A file that disappears between listing and opening is ignored.
                            // Access failures are rethrown as SecurityException carrying the file
                            // path. Other errors, such as malformed XML, go straight to the caller
                            // and stop the remaining files from loading.
                            throw new System.Security.SecurityException(fii.FullName, se);
                        }
                        catch (UnauthorizedAccessException uae)
                        {
                            throw (new System.Security.SecurityException(fii.FullName, uae));
                        }
                    }
                    
                }
                
            }

            // Unregister event handlers
            ser.UnknownNode -= new System.Xml.Serialization.XmlNodeEventHandler(serializer_UnknownNode);
            ser.UnknownAttribute -= new System.Xml.Serialization.XmlAttributeEventHandler(serializer_UnknownAttribute);
        }

        /// <summary>
        /// Unknown attributes and elements only log the object being filled; deserialisation
        /// continues and the unknown data is dropped.
        /// </summary>
        void serializer_UnknownAttribute(object sender, System.Xml.Serialization.XmlAttributeEventArgs e)
        {
            System.Console.WriteLine(e.ObjectBeingDeserialized.ToString());
        }

        void serializer_UnknownNode(object sender, System.Xml.Serialization.XmlNodeEventArgs e)
        {
            System.Console.WriteLine(e.ObjectBeingDeserialized.ToString());
        }

        /// <summary>
        /// Writes each set in the static list to its own file, numbered down from SNBR9999.xml:
        /// three sets give SNBR9999, SNBR9998 and SNBR9997, names that the SNBR*.xml search in
        /// LoadRestrictions finds again. The static list must already exist, which needs an earlier
        /// GetRestrictionManager call, and existing files with these names are overwritten.
        /// </summary>
        public void SafeRestictions()
        {
            string cdsfolder = Environment.GetFolderPath(Environment.SpecialFolder.Personal);

            string detsoftfolder = System.Reflection.Assembly.GetEntryAssembly().Location;
            // Unlike LoadRestrictions, only a backslash is used here to cut the path.
            string currdir = detsoftfolder.Substring(0, detsoftfolder.LastIndexOfAny(new[] { '\\' }));

            System.Xml.Serialization.XmlSerializer ser = new System.Xml.Serialization.XmlSerializer(typeof(RestrictionSet));

            // LoadRestrictions reads one RestrictionSet per SNBR*.xml file.
            for (int i = 0; i < _listOfRestrictionSets.Count; i++)
            {
                // The D4 format keeps four digits, so with i up to 9999 the names run from 9999
                // down to 0000.
                System.IO.TextWriter fs = new System.IO.StreamWriter(currdir + "\\SNBR" + (9999 - i).ToString("D4") + ".xml");
                ser.Serialize(fs, _listOfRestrictionSets[i]);
                fs.Dispose();
            }
            ser = null;
        }
    }
}
