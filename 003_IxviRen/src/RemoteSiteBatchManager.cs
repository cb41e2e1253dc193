/*
 * Loads a list of remote sites from a CSV file whose columns are split by the current culture's
 * list separator, then steps through them one at a time for a batch job. CreateInstance only
 * checks that the file exists. The job type must be set through OurJob before OpenAndParseCSVFile,
 * because the firmware column is checked only for firmwareUpload. Parsing fills a list of
 * RemoteSiteEntry records and skips each bad line after raising ParsingErrorOccured. Callers then
 * read Site and the Current properties for the entry at currentIndex and advance with
 * GoToNextSite, while the AddFeedback methods pass progress text to listeners through the feedback
 * events.
 */
using System;
using System.Net;
using System.Collections.Generic;
using System.IO;

namespace IxviRen
{
    public class RemoteSiteBatchManager
    {
        /// <summary>
        /// OurJob accepts a new value only while it is not_assigned; the other members decide what
        /// OpenAndParseCSVFile requires on each line.
        /// </summary>
        public enum JobType : byte { not_assigned = 0x00, firmwareUpload = 0x01, sysaza1VoltageCheck = 0x02 }

        /// <summary>
        /// One accepted CSV line. Columns 0 to 3 fill ipadr, port, password and comportname. Column
        /// 4 fills firmwarefilepath only for firmwareUpload and otherwise leaves it null. Columns 5
        /// onward fill detIDs.
        /// </summary>
        internal class RemoteSiteEntry
        {
            internal IPAddress ipadr;
            internal int port;
            internal string password;
            internal string comportname;
            internal string firmwarefilepath;
            internal int[] detIDs;
        }

        private JobType _ourJob;
        private List<RemoteSiteEntry> _listOfRemoteSiteDetails;
        private string _filename;
        private int _currentIndex;
        
        /// <summary>
        /// A free slot for the caller's own object; nothing in this class reads it.
        /// </summary>
        public object Tag;

        /// <summary>
        /// Write-once: the setter only takes effect while the job is still not_assigned. Setting
        /// firmwareUpload and then sysaza1VoltageCheck leaves firmwareUpload, while setting
        /// not_assigned keeps the property open for a later value.
        /// </summary>
        public JobType OurJob
        {
            set
            {
                if (_ourJob == JobType.not_assigned)
                {
                    _ourJob = value;
                }
            }
            get
            {
                return (_ourJob);
            }
        }

        public int currentIndex
        {
            get { return _currentIndex; }
        }

        /// <summary>
        /// Returns the current entry as three strings (address, port and password) for callers that
        /// take an object array.
        /// </summary>
        public object[] Site
        {
            get
            {
                try
                {
                    return new object[] 
                    {this._listOfRemoteSiteDetails[currentIndex].ipadr.ToString(),
                    this._listOfRemoteSiteDetails[currentIndex].port.ToString(),
                    this._listOfRemoteSiteDetails[currentIndex].password};
                }
                catch (NullReferenceException)
                {
                    // Reached when Dispose has set the list to null, so callers get null here
                    // instead of an exception after disposal.
                    return (null);
                }
            }
        }

        /// <summary>
        /// Like the other Current properties, this indexes the list at currentIndex directly. It
        /// needs a parsed, non-empty list and throws after Dispose.
        /// </summary>
        public string CurrentCOMPortName
        {
            get { return (this._listOfRemoteSiteDetails[currentIndex].comportname); }
        }

        public string CurrentFirmwareFile
        {
            get { return (this._listOfRemoteSiteDetails[currentIndex].firmwarefilepath); }
        }

        public int[] CurrentSetOfDetectorIDs
        {
            get { return (this._listOfRemoteSiteDetails[currentIndex].detIDs); }
        }

        /// <summary>
        /// Gives 0 both before parsing and after Dispose has set the list to null.
        /// </summary>
        public int NumberOfEntries
        {
            get
            {
                if (_listOfRemoteSiteDetails == null || _listOfRemoteSiteDetails.Count == 0)
                {
                    return (0);
                }
                return (_listOfRemoteSiteDetails.Count);
            }
        }

        /// <summary>
        /// Private, so instances come only from CreateInstance, which checks the file first.
        /// </summary>
        private RemoteSiteBatchManager()
        {
            _currentIndex = 0;
            _listOfRemoteSiteDetails = new List<RemoteSiteEntry>();
        }

        /// <summary>
        /// Returns null instead of throwing when the file is missing or the path cannot be turned
        /// into a FileInfo. The file is not read here; OpenAndParseCSVFile reads it later, once
        /// OurJob is set.
        /// </summary>
        public static RemoteSiteBatchManager CreateInstance(string filename)
        {
            try
            {
                FileInfo fi = new FileInfo(filename);
                if (!fi.Exists)
                {
                    throw (new FileNotFoundException());
                }

                RemoteSiteBatchManager rsbm = new RemoteSiteBatchManager();
                rsbm._filename = filename;
                return (rsbm);
            }
            catch (Exception)
            {
                return (null);
            }
        }

        /// <summary>
        /// ParsingErrorOccured passes a resource ID, a message with a {0} placeholder and the
        /// 1-based file line number as separate values, and the handler does the formatting.
        /// </summary>
        public delegate void ParsingErrorOccuredDelegate(object sender, int resourceID, string errorMsg, int lineNumber);
        public event ParsingErrorOccuredDelegate ParsingErrorOccured;
        public delegate void FeedbackAvailableDelegate(object sender, string message);
        public event FeedbackAvailableDelegate FeedbackAvailable;
        public delegate void FeedbackDeleteLastLineDelegate(object sender);
        public event FeedbackDeleteLastLineDelegate FeedbackDeleteLastLine;

        /// <summary>
        /// After this, NumberOfEntries returns 0 and Site returns null, while the other Current
        /// properties throw.
        /// </summary>
        public void Dispose()
        {
            _listOfRemoteSiteDetails.Clear();
            _listOfRemoteSiteDetails = null;
            GC.Collect();
        }

        /// <summary>
        /// Rebuilds the site list from the file and replaces any entries from an earlier call. Each
        /// line must pass every column check in order. The first check that fails raises
        /// ParsingErrorOccured and moves on to the next line, so a line adds either one complete
        /// entry or nothing.
        /// </summary>
        public void OpenAndParseCSVFile()
        {
            string line = string.Empty;
            int lineNumber = 0;
            StreamReader sw = null;
            RemoteSiteEntry rse = null;

            this._listOfRemoteSiteDetails.Clear();
            try
            {
                sw = new StreamReader(this._filename, true);

                while ((line = sw.ReadLine()) != null)
                {
                    // Counted before any check, so reported numbers match the physical line in the
                    // file, with rejected and blank lines included.
                    lineNumber++;
                    // Line by line from csv file separated by the list separator of the current culture
                    try
                    {
                        // Empty cells are kept so every column stays in its place, and the
                        // empty-column checks below catch a blank cell.
                        string[] values = line.Split(new string[] { System.Globalization.CultureInfo.CurrentCulture.TextInfo.ListSeparator }, StringSplitOptions.None);

                        // Six columns are needed even when the firmware column is unused. Column 4
                        // must therefore be present as a placeholder, and a line with only
                        // address, port, password, COM port and one ID is rejected.
                        if (values.Length < 6)
                        {
                            // Error. The IP address, port and password is not optional information.
                            if (this.ParsingErrorOccured != null)
                            {
                                this.ParsingErrorOccured.Invoke(this, 453, "File line {0}: Line has too few columns for all necessary information", lineNumber);
                            }
                            continue;
                        }

                        // Parse the IP address
                        if (values[0] != null && values[0] != string.Empty)
                        {
                            // TryParse overwrites this starting value. A new entry is created only
                            // after the address parses, so every later step fills a fresh object
                            // for this line.
                            IPAddress adr = new IPAddress(new byte[] { 0, 0, 0, 0 });

                            if (!IPAddress.TryParse(values[0], out adr))
                            {
                                // Error. The IP address could not have been parsed. Exit!
                                if (this.ParsingErrorOccured != null)
                                {
                                    this.ParsingErrorOccured.Invoke(this, 443, "File line {0}: IPAddress format error", lineNumber);
                                }
                                continue;
                            }
                            rse = new RemoteSiteEntry();
                            rse.ipadr = adr;

                        }
                        else
                        {
                            // Error: IP address was empty or missing. Exit
                            if (this.ParsingErrorOccured != null)
                            {
                                this.ParsingErrorOccured.Invoke(this, 444, "File line {0}: IPAddress empty or missing", lineNumber);
                            }
                            continue;
                        }

                        // Parse the IP port
                        if (values[1] != null && values[1] != string.Empty)
                        {
                            int port = 0;
                            if (!int.TryParse(values[1], out port))
                            {
                                // Error. The IP port could not have been parsed. Exit!
                                if (this.ParsingErrorOccured != null)
                                {
                                    this.ParsingErrorOccured.Invoke(this, 445, "File line {0}: Port format error", lineNumber);
                                }
                                continue;
                            }
                            rse.port = port;
                        }
                        else
                        {
                            // Error: IP port address was empty or missing. Exit
                            if (this.ParsingErrorOccured != null)
                            {
                                this.ParsingErrorOccured.Invoke(this, 446, "File line {0}: Port empty or missing", lineNumber);
                            }
                            continue;
                        }

                        // Parse the IP password
                        if (values[2] != null && values[2] != string.Empty)
                        {
                            rse.password = values[2];
                        }
                        else
                        {
                            // Error: password address was empty or missing. Exit
                            if (this.ParsingErrorOccured != null)
                            {
                                this.ParsingErrorOccured.Invoke(this, 447, "File line {0}: Password empty or missing", lineNumber);
                            }
                            continue;
                        }

                        //Parse the comportname
                        if (values[3] != null && values[3] != string.Empty)
                        {
                            rse.comportname = values[3];
                        }
                        else
                        {
                            // Error: COMPort name was empty or missing. Exit
                            if (this.ParsingErrorOccured != null)
                            {
                                this.ParsingErrorOccured.Invoke(this, 448, "File line {0}: COMPort name empty or missing", lineNumber);
                            }
                            continue;
                        }

                        // The firmware column is checked only in firmwareUpload mode; with any
                        // other job its text is ignored, even when it is empty.
                        if (this._ourJob == JobType.firmwareUpload)
                        {
                            // Parse the file / firmware location  if we are in firmware upload mode
                            if (values[4] != null && values[4] != string.Empty)
                            {
                                FileInfo fi = null;
                                try
                                {
                                    // An invalid path makes the constructor throw. That exception
                                    // is swallowed, fi stays null, and the line is reported as
                                    // file not found.
                                    fi = new FileInfo(values[4]);
                                }
                                catch (Exception)
                                {
                                }
                                if (fi == null || !fi.Exists)
                                {
                                    // Error: firmware file not found. Exit
                                    if (this.ParsingErrorOccured != null)
                                    {
                                        this.ParsingErrorOccured.Invoke(this, 449, "File line {0}: File not found!", lineNumber);
                                    }
                                    continue;

                                }
                                rse.firmwarefilepath = values[4];
                            }
                            else
                            {
                                // Error: firmware file name / path was empty or missing. Exit
                                if (this.ParsingErrorOccured != null)
                                {
                                    this.ParsingErrorOccured.Invoke(this, 450, "File line {0}: Firmware file / path must be supplied!", lineNumber);
                                }
                                continue;
                            }
                        }

                        // Parse the detector ids
                        List<int> lint = new List<int>();
                        // IDs are read from column 5 to the end of the line. A bad ID is reported
                        // but does not drop the line: with ';' as the separator, the tail
                        // '12;x;14' gives IDs 12 and 14 plus one format error for 'x'. An empty
                        // trailing cell also counts as a format error.
                        for (int i = 5; i < values.Length; i++)
                        {
                            int ret = 0;
                            if (!int.TryParse(values[i], out ret))
                            {
                                // Error. The ID could not have been parsed. Print Error message.
                                if (this.ParsingErrorOccured != null)
                                {
                                    this.ParsingErrorOccured.Invoke(this, 451, "File line {0}: RS 485 ID format error", lineNumber);
                                }
                            }
                            else
                            {
                                // Add the 485 ID to the list only when it could have been parsed
                                lint.Add(ret);
                            }
                        }

                        // Add the list of 485 id  to the class only if 485 ids have been found
                        if (lint.Count == 0)
                        {
                            // The line is kept only if at least one ID parsed; otherwise it is
                            // reported and skipped.
                            if (this.ParsingErrorOccured != null)
                            {
                                this.ParsingErrorOccured.Invoke(this, 452, "File line {0}: no valid Detector IDs found!", lineNumber);
                            }
                            continue;
                        }
                        rse.detIDs = lint.ToArray();
                        this._listOfRemoteSiteDetails.Add(rse);
                    }
                    catch (Exception e)
                    {
                        throw (e);
                    }
                }
            }
            catch (Exception e1)
            {
                // Any exception from opening or reading the file ends parsing and reaches the
                // caller. Entries added before it stay in the list.
                throw (e1);
            }
            // Runs after the whole file has been read; closing and disposing each swallow their
            // own exceptions.
            try
            {
                if (sw != null)
                {
                    sw.Close();    
                }
            }
            catch { }
            try
            {
                if (sw != null)
                {
                    sw.Dispose();    
                }
            }
            catch { }
        }

        /// <summary>
        /// Advances currentIndex and returns true while the index still points to an entry. Past
        /// the last entry it wraps to 0 and returns false, which ends a pass. With 3 entries, index
        /// 1 becomes 2 and returns true, while index 2 becomes 3, is reset to 0 and returns false.
        /// An empty list also returns false.
        /// </summary>
        public bool GoToNextSite()
        {
            bool ret = false;

            this._currentIndex++;

            if (this._currentIndex >= _listOfRemoteSiteDetails.Count)
            {
                this._currentIndex = 0;
            }
            else
            {
                ret = true;
            }

            return (ret);
        }

        public void AddFeedback(string feedback)
        {
            if (this.FeedbackAvailable != null)
            {
                this.FeedbackAvailable(this, feedback);
            }
        }

        /// <summary>
        /// With sameLine true, listeners are first told to drop their last line, so the new text
        /// replaces it, as for a progress message; the two events must be raised in this order.
        /// </summary>
        public void AddFeedback(string feedback, bool sameLine)
        {
            if (sameLine)
            {
                if (this.FeedbackDeleteLastLine != null)
                {
                    this.FeedbackDeleteLastLine(this);
                }
            }
            if (this.FeedbackAvailable != null)
            {
                this.FeedbackAvailable(this, feedback);
            }
        }

        /// <summary>
        /// Starts the message on a new line and puts the site address in front of it, so the
        /// failure can be traced to its entry.
        /// </summary>
        public void AddExceptionInformation(string stIPAddress, Exception ex)
        {
            if (this.FeedbackAvailable != null)
            {
                this.FeedbackAvailable(this, Environment.NewLine + stIPAddress + ", Exception: " + ex.Message);
            }
        }
    }
}
