/*
 * Backs up a detector's readable parameter values and restores saved values to it, driven by
 * detector events rather than by blocking calls. A backup builds a list of parameter IDs and the
 * pages that hold them, then requests each page and collects values as update events arrive. When
 * that list is empty, it either writes a file or raises DetectorSettingsRetrieved, then raises
 * BackupRestoreComplete with true. A restore deserializes a BackupData file and issues
 * asynchronous writes for the values the current user level may write. It counts success, failure
 * and out-of-range replies; after the last reply it waits for ProcessDone before sending a final
 * write and raising BackupRestoreComplete with false. The _busy flag keeps a second operation from
 * starting while one runs, and handlers are subscribed for an operation and removed when it ends.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.Globalization;

namespace IxviRen
{
    /// <summary>
    /// The ID lists and the value dictionary are created once in the constructor and are shared by
    /// both operations; Restore replaces the dictionary with the one read from the file.
    /// </summary>
    internal class DetBackupRestore
    {

        /// <summary>
        /// Set when an operation starts and cleared when it completes or aborts; volatile so that a
        /// read on another thread sees the latest value.
        /// </summary>
        private volatile bool _busy;
        /// <summary>
        /// Target of the current backup. When null, the collected values go to
        /// DetectorSettingsRetrieved instead of to disk.
        /// </summary>
        private string _backupFilename;
        private Detector _det;
        /// <summary>
        /// During a backup it counts down with the remaining IDs; during a restore it counts up in
        /// steps of five toward the confirmed count. It only throttles progress events.
        /// </summary>
        private volatile int _progress;
        private volatile int _totalNumOfParameters;
        /// <summary>
        /// IDs still waiting for a value during a backup; entries are removed as values arrive, so
        /// an empty list marks the end.
        /// </summary>
        private List<UInt16> _listOfParamIDsToSave;
        /// <summary>
        /// Pages to request; values are fetched one page at a time.
        /// </summary>
        private List<UInt16> _listOfPageIDs;
        /// <summary>
        /// Replies received during a restore (success, failure or out of range); reaching
        /// _totalNumOfParameters ends the write phase.
        /// </summary>
        private int _numberOfConfirmedParameters;
        /// <summary>
        /// Maps ID to formatted value string: filled by update events during a backup, or replaced
        /// by the deserialized file during a restore.
        /// </summary>
        private Dictionary<UInt16, string> _dictionaryOfParamValues;
        /// <summary>
        /// Optional log target; when null, no per-parameter log lines are written.
        /// </summary>
        private Stream _logstream;

        /// <summary>
        /// backup is true when a backup finished, and false for a restore, including one that ended
        /// without writing.
        /// </summary>
        internal delegate void OpeartionCompleteDelegate(object sender, bool backup);
        internal delegate void DetectorSettingsRetrievedDelegate(object sender, BackupData backupdata);
        internal delegate void ProgressUpdateDelegate(object sender, int percentage);
        internal event OpeartionCompleteDelegate BackupRestoreComplete;
        internal event ProgressUpdateDelegate ProgressUpdateEvent;
        internal event DetectorSettingsRetrievedDelegate DetectorSettingsRetrieved;

        internal bool Busy { get { return _busy; } }

        internal DetBackupRestore(Detector det)
        {
            _busy = false;
            _det = det;
            _dictionaryOfParamValues = new Dictionary<ushort, string>();
            _listOfParamIDsToSave = new List<ushort>();
            _listOfPageIDs = new List<ushort>();
            _numberOfConfirmedParameters = 0;
            _logstream = null;
            _progress = 0;
            _totalNumOfParameters = 0;
        }

        /// <summary>
        /// Same as the other constructor, but write results and the final step are logged as ASCII
        /// lines to s; this class writes to it but never closes it.
        /// </summary>
        internal DetBackupRestore(Detector det, Stream s)
            : this(det)
        {
            _logstream = s;
        }

        /// <summary>
        /// Starts a backup and returns at once; the values arrive through _det_ParamValueUpdate. It
        /// resets the progress counters before the busy check, then does nothing more while another
        /// operation runs.
        /// </summary>
        internal void RetrieveAllParameterValues()
        {
            _progress = 0;
            _totalNumOfParameters = 0;
            if (_busy) return;
            _busy = true;
            foreach (DetParam p in _det.IniFile.AllParams)
            {
                if (p.paramID == 0x24) _busy = true;
                // A plain readable parameter is queued once, together with its page; continue
                // skips the bit branch below.
                if ((p.isArray == false) && (p.isBit == false) && 
                    (p.AccessCustomerR || p.AccessDevR || p.AccessTechR))
                {
                    if (!_listOfParamIDsToSave.Contains(p.paramID))
                    {
                        _listOfParamIDsToSave.Add(p.paramID);
                        if (!_listOfPageIDs.Contains(p.pageNr))
                            _listOfPageIDs.Add(p.pageNr);
                        continue;
                    }
                }
                // For a readable bit parameter, the source parameter it comes from is queued with
                // that parameter's page, so the page request covers it. The bit's own ID is queued
                // as well and is removed when its own update arrives.
                if (p.isBit)
                    if (p.AccessCustomerR || p.AccessDevR || p.AccessTechR)
                    {
                        if (!_listOfParamIDsToSave.Contains(p.bitSourceID))
                        {
                            _listOfParamIDsToSave.Add(p.bitSourceID);
                            DetParam dp = _det.IniFile.GetParamByID(p.bitSourceID);
                            // If the source ID is unknown to the ini file, no page is added for
                            // it.
                            if (dp != null)
                                if (!_listOfPageIDs.Contains(dp.pageNr))
                                    _listOfPageIDs.Add(dp.pageNr);                           
                        }
                        _listOfParamIDsToSave.Add(p.paramID);
                    }
            }            
            // Progress starts at the full count and is lowered as values come in.
            _progress = _listOfParamIDsToSave.Count;
            _totalNumOfParameters = _listOfParamIDsToSave.Count;
            // Subscribed before any page is requested so that no reply is missed; removed in
            // _det_ParamValueUpdate once every ID has a value.
            _det.ParamValueUpdateAll += new Detector.ParamValueUpdateHandler(_det_ParamValueUpdate);
            foreach (UInt16 pid in _listOfPageIDs)
            {
                _det.GetParameterValuePage(pid);
            }
        }

        /// <summary>
        /// Checks only that the target's directory exists, then starts the backup. The file itself
        /// is written by WriteData when the last value arrives, and its extension picks the format.
        /// For example, a path in a missing folder throws FileNotFoundException before anything is
        /// requested.
        /// </summary>
        internal void StartBackup(String fullname)
        {
            _backupFilename = fullname;
            FileInfo f = new FileInfo(_backupFilename);
            if (!f.Directory.Exists)            
                throw new FileNotFoundException("Specified path does not exist");
            RetrieveAllParameterValues();           
        }

        /// <summary>
        /// Reads a BackupData file and queues writes of its values to the detector. The file check
        /// comes before the busy check, so a missing file throws even while another operation runs;
        /// otherwise a busy instance returns silently. Writes are asynchronous, and completion
        /// comes through the reply handlers and _det_ProcessDone.
        /// </summary>
        internal void Restore(String fullname, UserLevelManager ulm)
        {
            int count = 0;
            DetParam dp = null;
            _numberOfConfirmedParameters = 0;
            _totalNumOfParameters = 0;
            _progress = 0;
            FileInfo f = new FileInfo(fullname);
            if (!f.Exists)            
                throw new FileNotFoundException("file not found");
            
            if (_busy) return;
            _busy = true;            
            BackupData bu = null;
            try
            {
                FileStream fs = new FileStream(fullname, FileMode.Open);
                // SavedDataBinder is set as the binder, so type resolution during deserialization
                // goes through it.
                System.Runtime.Serialization.Formatters.Binary.BinaryFormatter bf = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter { Binder = new SavedDataBinder() };
                bu = (BackupData)bf.Deserialize(fs);
                _dictionaryOfParamValues = bu.Data;
                fs.Dispose();

            }
            catch (Exception e)
            {
                // A read error is only logged; with bu still null, the caller then gets
                // BackupRestoreComplete with false and no writes are made.
                _det.Port.EventLog.Add(this, e.Message);
                _busy = false;
            }
            if (bu == null)
            {
                _busy = false;
                if (BackupRestoreComplete != null) BackupRestoreComplete(this, false);
                return;
            }
            // Files with a format version above 2 are rejected; _busy is cleared first so that
            // later operations can still start.
            if (bu.BackupRestoreFileVersion > 2)
            {
                _busy = false;
                throw new ELRIVANException("352#This SelbeFen cannot properly read this Backup File");
            }
            // Written to a detector that answers, also one the user took offline (ForcedOffline).
            if (_det.OnlineStatus != DetectorOnlineStatus.Offline)
            {
                _det.WriteParamFailed += new Detector.WriteParamFailedEventHandler(_det_WriteParamFailed);
                _det.WriteParamSucceeded += new Detector.WriteParamSucceededEventHandler(_det_WriteParamSucceeded);
                _det.ParamValueOutOfRange += new Detector.ParamOutOfRangeEventHandler(_det_ParamValueOutOfRange);
                foreach (UInt16 item in _dictionaryOfParamValues.Keys)
                {
                    dp = _det.IniFile.GetParamByID(item);
                    // Skipped entries are unknown IDs, parameter 0x13, volatile parameters,
                    // parameters on debug-extension pages, bits and arrays.
                    if (dp != null && dp.paramID != 0x13 &&
                        !dp.isVolatile &&
                        !_det.IniFile.ListOfPages[_det.IniFile.GetPageIndexFromPageNumber(dp.pageNr)].PageIsDebugExtension &&
                        !dp.isBit && !dp.isArray)
                        switch (UserLevelManager.userLevel)
                        {
                            // Technician and Engineer check their own write flags, and any other
                            // level uses the customer flag. A parameter also qualifies when one of
                            // its dependent bits is writable at that level.
                            case UserLevel.Technician:
                                if (dp.AccessTechW || DependentHasWriteAccess(dp, UserLevel.Technician))
                                {
                                    // Each queued write adds one to count, which is the number of
                                    // replies the handlers must see before the restore can finish.
                                    _det.SetFormattedParamAsync(item, _dictionaryOfParamValues[item]);
                                    count++;
                                }
                                break;
                            case UserLevel.Engineer:
                                if (dp.AccessDevW || DependentHasWriteAccess(dp, UserLevel.Engineer))
                                {
                                    _det.SetFormattedParamAsync(item, _dictionaryOfParamValues[item]);
                                    count++;
                                }
                                break;
                            default:
                                if (dp.AccessCustomerW || DependentHasWriteAccess(dp, UserLevel.User))
                                {
                                    _det.SetFormattedParamAsync(item, _dictionaryOfParamValues[item]);
                                    count++;
                                }
                                break;
                        }
                }                
                // The expected reply count; each reply handler compares its running tally with
                // this value.
                _totalNumOfParameters += count;
            }
            // Nothing to write: the restore ends here, as it does once all writes are confirmed.
            if (count == 0)
            {
                // These handlers were added only when the detector was not offline. Removing a
                // handler that was never added does nothing, and -= with a new delegate instance
                // matches the earlier one because delegates compare by target and method.
                _det.WriteParamFailed -= new Detector.WriteParamFailedEventHandler(_det_WriteParamFailed);
                _det.WriteParamSucceeded -= new Detector.WriteParamSucceededEventHandler(_det_WriteParamSucceeded);
                _det.ParamValueOutOfRange -= new Detector.ParamOutOfRangeEventHandler(_det_ParamValueOutOfRange);
                _busy = false;
                if (BackupRestoreComplete != null) BackupRestoreComplete(this, false);
            }
        }

        /// <summary>
        /// Returns true as soon as any parameter in dp.bitDestinationList is writable at the given
        /// level. Returns false when the list is null or empty, or when none of its parameters is
        /// writable. Any exception, such as a lookup that returns null, is rethrown as
        /// ELRIVANException with the method name as a prefix.
        /// </summary>
        private bool DependentHasWriteAccess(DetParam dp, UserLevel userLevel)
        {
            try
            {
                if (dp.bitDestinationList != null && dp.bitDestinationList.Count > 0)
                {                    
                    foreach (UInt16 item in dp.bitDestinationList)
                    {
                        switch (userLevel)
                        {
                            case UserLevel.Technician:
                                if (dp.IniFile.GetParamByID(item).AccessTechW)
                                    return true;
                                break;
                            case UserLevel.Engineer:
                                if (dp.IniFile.GetParamByID(item).AccessDevW)
                                    return true;
                                break;
                            default:
                                if (dp.IniFile.GetParamByID(item).AccessCustomerW)
                                    return true;
                                break;
                        }
                    }
                }
                return false;
            }
            catch (Exception e)
            {
                throw new ELRIVANException("DetBackupRestore.DependentHasWriteAccess: " + e.Message);
            }

        }

        /// <summary>
        /// Receives every value update while a backup runs and ignores IDs that are not in the
        /// list. Each matching value is stored as its string form, and its ID is removed.
        /// </summary>
        void _det_ParamValueUpdate(object sender, DetParamValue dpv)
        {
            if (_listOfParamIDsToSave.Contains(dpv.detParam.paramID))
            {                
                _dictionaryOfParamValues.Add(dpv.detParam.paramID, dpv.ToString());
                _listOfParamIDsToSave.Remove(dpv.detParam.paramID);
                // Progress is only ever lowered, and is kept five below the remaining count.
                // Example with 40 IDs and 30 remaining: _progress becomes 25 and the event reports
                // 100 - 2500/40 = 100 - 62 = 38 percent. With five or fewer left it becomes 1,
                // which reports 98 percent.
                if (_progress > _listOfParamIDsToSave.Count)
                {
                    if (_listOfParamIDsToSave.Count > 5)
                        _progress = _listOfParamIDsToSave.Count - 5;
                    else _progress = 1;
                    if (ProgressUpdateEvent != null)
                                            ProgressUpdateEvent(this, 100 - (100 * _progress / _totalNumOfParameters));
                }
            }
            // Once the list is empty, the handler unsubscribes and then writes the file or hands
            // the values to DetectorSettingsRetrieved. In that event the sender is the detector,
            // not this object. Completion is then reported with true.
            if (_listOfParamIDsToSave.Count == 0)
            {            
                _det.ParamValueUpdateAll -= new Detector.ParamValueUpdateHandler(_det_ParamValueUpdate);              
                if (_backupFilename != null)
                    WriteData(_backupFilename);
                else if (DetectorSettingsRetrieved != null)
                    DetectorSettingsRetrieved(_det,
                        new BackupData(_dictionaryOfParamValues, _det));
                // Cleared so that a later call to RetrieveAllParameterValues without StartBackup
                // goes to DetectorSettingsRetrieved instead of overwriting this file.
                _backupFilename = null;
                _busy = false;
                if (BackupRestoreComplete != null) BackupRestoreComplete(this, true);
            }
        }

        /// <summary>
        /// A confirmed write counts as one reply. The three reply handlers share this logic and
        /// differ only in their log text.
        /// </summary>
        void _det_WriteParamSucceeded(object sender, UInt16 paramID)
        {
            if (_logstream != null) AddToLogStream(paramID, "Written, success");
            _numberOfConfirmedParameters++;
            try
            {
                // On the last expected reply, the write handlers are removed and ProcessDone is
                // subscribed; the final write and the completion event wait for that event.
                if (_numberOfConfirmedParameters == _totalNumOfParameters)
                {
                    _det.WriteParamFailed -= new Detector.WriteParamFailedEventHandler(_det_WriteParamFailed);
                    _det.WriteParamSucceeded -= new Detector.WriteParamSucceededEventHandler(_det_WriteParamSucceeded);
                    _det.ParamValueOutOfRange -= new Detector.ParamOutOfRangeEventHandler(_det_ParamValueOutOfRange);
                    _det.ProcessDone += new Detector.ProcessDoneEventHandler(_det_ProcessDone);
                }
            }
            catch (Exception e)
            {
                _det.Port.EventLog.Add(this, e.Message);
            }
            ReportProgress();
        }

        void _det_ParamValueOutOfRange(object sender, DetParamValueOutOfRange e)
        {
            // A value rejected as out of range still counts as a reply, so the restore can finish.
            if (_logstream != null) AddToLogStream(e.ParamDescriptor.paramID, "not written, value out of range");
            _numberOfConfirmedParameters++;
            try
            {
                if (_numberOfConfirmedParameters == _totalNumOfParameters)
                {
                    _det.WriteParamFailed -= new Detector.WriteParamFailedEventHandler(_det_WriteParamFailed);
                    _det.WriteParamSucceeded -= new Detector.WriteParamSucceededEventHandler(_det_WriteParamSucceeded);
                    _det.ParamValueOutOfRange -= new Detector.ParamOutOfRangeEventHandler(_det_ParamValueOutOfRange);
                    _det.ProcessDone += new Detector.ProcessDoneEventHandler(_det_ProcessDone);
                }
            }
            catch (Exception ex)
            {
                _det.Port.EventLog.Add(this, ex.Message);
            }
            ReportProgress();
        }

        void _det_WriteParamFailed(object sender, ushort paramID, byte[] rawMessage)
        {
            // A failed write also counts toward completion; rawMessage is not used here.
            if (_logstream != null) AddToLogStream(paramID, "Written, *failed*");
            _numberOfConfirmedParameters++;
            try
            {
                if (_numberOfConfirmedParameters == _totalNumOfParameters)
                {
                    _det.WriteParamFailed -= new Detector.WriteParamFailedEventHandler(_det_WriteParamFailed);
                    _det.WriteParamSucceeded -= new Detector.WriteParamSucceededEventHandler(_det_WriteParamSucceeded);
                    _det.ParamValueOutOfRange -= new Detector.ParamOutOfRangeEventHandler(_det_ParamValueOutOfRange);
                    _det.ProcessDone += new Detector.ProcessDoneEventHandler(_det_ProcessDone);
                }
            }
            catch (Exception e)
            {
                _det.Port.EventLog.Add(this, e.Message);
            }
            ReportProgress();
        }

        /// <summary>
        /// Raises progress in steps of five, and only when it lags the confirmed count, so at most
        /// one event fires per reply. Example: with 100 expected, 12 confirmed and progress at 10,
        /// progress moves to 15 and 15 percent is reported. While the total is still zero, it
        /// divides by 5*_progress, which gives 20 percent.
        /// </summary>
        private void ReportProgress()
        {
            if (_progress < _numberOfConfirmedParameters)
            {
                _progress += 5;
                if (ProgressUpdateEvent != null)
                    ProgressUpdateEvent(this, 100 * _progress / ((_totalNumOfParameters == 0) ? 5 * _progress : _totalNumOfParameters));
            }
        }
        /// <summary>
        /// Subscribed only after the last write reply, so the next ProcessDone ends the restore. It
        /// unsubscribes itself first so that it runs once, then sends its write, clears _busy and
        /// raises completion with false.
        /// </summary>
        private void _det_ProcessDone(object sender, TaskType task)
        {
            if (_logstream != null) AddToLogStream(0, "Complete, reseting detector");
            _det.ProcessDone -= new Detector.ProcessDoneEventHandler(_det_ProcessDone);
            _det.SetFormattedParamAsync(263, "1");//RESET Detector
            _busy = false;
            if (BackupRestoreComplete != null) BackupRestoreComplete(this, false);
        }
          
        /// <summary>
        /// ID 0 writes the message alone. Any other ID is prefixed with the parameter's text form,
        /// and nothing is written when the ID is unknown. Encoding is ASCII, so non-ASCII
        /// characters become '?'.
        /// </summary>
        void AddToLogStream(ushort paramID, string p)
        {
            byte[] b;
            if (paramID == 0 && _logstream != null)
            {
                b = Encoding.ASCII.GetBytes(p + Environment.NewLine);
                _logstream.Write(b, 0, b.Length);
                return;
            }
            DetParam dp = _det.IniFile.GetParamByID(paramID);
            if (dp != null && _logstream != null)
            {
                b = Encoding.ASCII.GetBytes(dp.ToString() + ": " + p + Environment.NewLine);
                _logstream.Write(b, 0, b.Length);               
            }
        }

        /// <summary>
        /// The extension picks the format. A name ending in .SYSAZA in any case gets a
        /// binary-serialized BackupData; a name whose last four characters contain .CSV gets a text
        /// report; any other name writes nothing. A name shorter than four characters throws in
        /// Substring. All errors are logged to the detector's event log rather than thrown.
        /// </summary>
        void WriteData(String targetFileName)
        {
            try
            {
                if (targetFileName.ToUpper().EndsWith(".SYSAZA"))
                {
                    FileStream fs = new FileStream(targetFileName, FileMode.Create);
                    System.Runtime.Serialization.Formatters.Binary.BinaryFormatter bf = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
                    BackupData bu = new BackupData(_dictionaryOfParamValues, _det);
                    bf.Serialize(fs, bu);
                    fs.Dispose();
                }
                else if (targetFileName.Substring(targetFileName.Length - 4, 4).ToUpper().Contains(".CSV"))
                {
                    // Fields are separated by the current culture's list separator, for example
                    // ';' in cultures that use a decimal comma. The title line still uses a
                    // literal comma.
                    string listSep = CultureInfo.CurrentCulture.TextInfo.ListSeparator;
                    StreamWriter sw = new StreamWriter(targetFileName);
                    sw.WriteLine(String.Format("{0}, (ID:{1})", _det.FWDetectorTypeStr, _det.IDOfDetector.ToString()));
                    // The version is divided by 100 and printed with two decimals, so 215 prints
                    // as 2.15. A null provider means the current culture, so the decimal mark may
                    // be a comma.
                    sw.WriteLine(String.Format("FW Version{0}{1}", listSep, (Convert.ToSingle(_det.FWVersion) / 100.0).ToString("F2", null)));
                    sw.WriteLine(String.Format("FW Revision{0}{1}", listSep, _det.FWRevision.ToString()));
                    sw.WriteLine(String.Format("Detector Model{0}{1}", listSep, _det.FWDetectorTypeStr));
                    sw.WriteLine(String.Format("SNR Detector{0}{1}", listSep, _det.BHDeviceSNString));
                    // Reading 0x12 or 0x40 can throw; the exception message is written in place of
                    // the value so that the report continues.
                    try
                    {
                        sw.WriteLine(String.Format("SNR Print{0}{1}", listSep, _det.DetParamValues[0x12]));
                    }
                    catch (Exception e)
                    {
                        sw.WriteLine(String.Format("SNR Print{0}{1}", listSep, e.Message));
                    }
                    try
                    {
                        sw.WriteLine(String.Format("SNR Radar{0}{1}", listSep, _det.DetParamValues[0x40]));
                    }
                    catch (Exception e)
                    {
                        sw.WriteLine(String.Format("SNR Radar{0}{1}", listSep, e.Message));
                    }

                    // Only pages that are not debug extensions and that have visible parameters
                    // get a section: a blank line, a page header and a column header.
                    foreach (PageInfo page in _det.IniFile.ListOfPages)
                    {
                        if(!page.PageIsDebugExtension && page.HasVisibleParameters)
                        {
                            sw.WriteLine();
                            sw.WriteLine(String.Format("Page{0}Number {1}{0}{2}", listSep, page.PageNumber.ToString(), page.ToString()));
                            sw.WriteLine("{0}{1}{2}{1}{3}{1}{4}{1}{5}", "RAM/Flash", listSep, "ParamName", "UniqueID", "Value", "Unit");
                            try
                            {
                                // With a value list, the list's entries are written; without one,
                                // the page's parameter definitions are walked and their values are
                                // looked up in DetParamValues. Each row prefers the backup string
                                // from the dictionary and falls back to the live value's ToString.
                                // If that also throws, an error row is written.
                                if (_det.DetParamValuePages[page.PageNumber].DetParamValueList != null)
                                {
                                    foreach (DetParamValue item in _det.DetParamValuePages[page.PageNumber])
                                    {
                                        try
                                        {
                                            sw.WriteLine(String.Format("{0}{1}{2}{1}{3}{1}{4}{1}{5}",
                                                                            item.detParam.isVolatile ? "R" : "F",listSep, 
                                                                            item.detParam.ToString(), 
                                                                            item.detParam.paramID.ToString(),
                                                                            _dictionaryOfParamValues[item.detParam.paramID],
                                                                            item.detParam.paramUnits)); 
                                        }
                                        catch
                                        {                                           
                                            try
                                            {
                                                sw.WriteLine(String.Format("{0}{1}{2}{1}{3}{1}{4}{1}{5}",
                                                                            item.detParam.isVolatile ? "R" : "F", listSep,
                                                                            item.detParam.ToString(),
                                                                            item.detParam.paramID.ToString(),
                                                                            item.ToString(),
                                                                            item.detParam.paramUnits));
                                                                            
                                            }
                                            catch
                                            {
                                                sw.WriteLine(String.Format("Error getting value of param with unique ID{0}{1}{2}", item.detParam.paramID, listSep, "parameter value not accessible"));
                                            }
                                        }
                                    }
                                }
                                else
                                {
                                    foreach (DetParam item in page)
                                    {
                                        // This lookup sits outside the row's try, so an error here
                                        // goes to the page-level handler and ends the page with
                                        // its error row.
                                        DetParamValue paramValue = _det.DetParamValues[item.paramID];
                                        try
                                        {
                                            sw.WriteLine(String.Format("{0}{1}{2}{1}{3}{1}{4}{1}{5}",
                                                paramValue.detParam.isVolatile ? "R" : "F", listSep, 
                                                paramValue.detParam.ToString(), 
                                                paramValue.detParam.paramID.ToString(),
                                                _dictionaryOfParamValues[paramValue.detParam.paramID], 
                                                paramValue.detParam.paramUnits));
                                        }
                                        catch 
                                        {
                                            try
                                            {
                                                sw.WriteLine(String.Format("{0}{1}{2}{1}{3}{1}{4}{1}{5}",
                                                    paramValue.detParam.isVolatile ? "R" : "F", listSep,
                                                    paramValue.detParam.ToString(),
                                                    paramValue.detParam.paramID.ToString(),
                                                    paramValue.ToString(),
                                                    paramValue.detParam.paramUnits));
                                            }
                                            catch
                                            {
                                                sw.WriteLine(String.Format("Error getting value of param with unique ID{0}{1}{2}", paramValue.detParam.paramID, listSep, "parameter value not accessible"));
                                            }
                                        }
                                    }
                                }
                            }
                            catch (Exception e)
                            {
                                // A failure anywhere in a page writes one error row for that page
                                // and moves on to the next page; rows already written stay.
                                Console.WriteLine(e.Message);
                                sw.WriteLine(String.Format("Error on Page with Page ID {0}: {1}{2}", page.PageUniqueID.ToString(), listSep, "no independent parameter values on this page"));
                            }
                        }
                    }
                    sw.Close();
                    sw.Dispose();
                }
            }
            catch (Exception e)
            {
                _det.Port.EventLog.Add(this, e.Message);
            }
        }
    }
}
