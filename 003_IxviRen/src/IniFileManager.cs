/*
 * Manages the descriptor sets, one IniFile per PDID and family, loading and saving them as
 * encrypted binary files in the local application data folder. When no complete set exists,
 * ReadIniFile starts a read from the detector with a fresh empty file and subscribes to the port's
 * data event. The handler feeds parameter and page messages into that file, records completion,
 * saves complete files and builds the detector's value structures. On DET_DONE it unsubscribes and
 * raises ProcessComplete. Only IsFull files are saved or kept after loading, and file errors go to
 * the port's event log when a port is set.
 */
using System;
using System.IO;
using System.Reflection;
using System.Security.Cryptography;
using System.Runtime.Serialization.Formatters.Binary;
using System.Resources;

namespace IxviRen
{
    public class IniFileManager
    {
        /// <summary>
        /// All managed files; IniFileFor returns the first one matching both PDID and family.
        /// </summary>
        System.Collections.Generic.List<IniFile> _inifileList;
        IniFile _current;
        COMPort _comPort;

        /// <summary>
        /// Key for the Rijndael transform used for both writing and reading descriptor files;
        /// saving and loading must use the same bytes or stored files fail to decrypt.
        /// </summary>
        private byte[] baLong
        {
            get
            {
                return new byte[] {0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00,
				                    0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00,
				                    0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00,
				                    0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00};
            }
        }

        /// <summary>
        /// Initialization vector paired with baLong for the same transform.
        /// </summary>
        private byte[] baShort
        {
            get
            {
                return new byte[] {0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00,
				0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00};
            }
        }

        /// <summary>
        /// Remove the specified inifile from the list of files handled. Will
        /// default to FALSE if checked against similar objects. 
        /// </summary>
        /// <param name="inifile">The IniFile to be removed. </param>
        /// <returns>TRUE if the file was removed, FALSE otherwise. </returns>
        public bool RemoveIniFile(IniFile inifile)
        {
            try { return _inifileList.Remove(inifile); }
            catch (Exception) { return false; }
        }

        /// <summary>
        /// Installs the assembly's "IxviRen" resources as Locale's shared resource manager, so
        /// creating a manager affects every Locale lookup.
        /// </summary>
        public IniFileManager(COMPort p)
            : base()
        {
            _inifileList = new System.Collections.Generic.List<IniFile>();

            Assembly thisExe = System.Reflection.Assembly.GetExecutingAssembly();
            Locale.resourceManager = new ResourceManager("IxviRen", thisExe);

            _comPort = p;
        }

        public bool IniFileExistsFor(UInt16 PDID)
        {
            foreach (IniFile ini in _inifileList)
            {
                if (ini.PDID == PDID)
                    return true;
            }
            return false;
        }

        public bool IniFileExistsFor(UInt16 PDID, UInt16 Family)
        {
            foreach (IniFile ini in _inifileList)
            {
                if (ini.PDID == PDID && ini.Family == Family)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Writes each IsFull file only when UpdateNeeded reports it differs from the stored copy.
        /// A write error is logged and the loop moves on to the next file.
        /// </summary>
        public void SaveParameterDescriptors()
        {
            RijndaelManaged dsRjndl = new RijndaelManaged();
            dsRjndl.Key = baLong;
            dsRjndl.IV = baShort;
            ICryptoTransform encryptor = dsRjndl.CreateEncryptor(dsRjndl.Key, dsRjndl.IV);
            ICryptoTransform decryptor = dsRjndl.CreateDecryptor(dsRjndl.Key, dsRjndl.IV);

            DirectoryInfo di = new DirectoryInfo(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData));

            foreach (IniFile ini in _inifileList)
            {
                if (ini.IniFileStatus == IniFile.Status.IsFull)
                {
                    // Names use three-digit padding with backslash separators, so family 2 and
                    // PDID 15 give ParamDescriptorFile_002.015.param; FileMode.Create overwrites
                    // any existing file.
                    string fn = string.Format("{0}\\ParamDescriptorFile_{1:D3}.{2:D3}.param", di != null ? di.FullName : ".", ini.Family, ini.PDID);
                    if (true == UpdateNeeded(ini, fn, decryptor))
                    {
                        try
                        {
                            FileStream f = new FileStream(fn, FileMode.Create);
                            CryptoStream s = new CryptoStream(f, encryptor, CryptoStreamMode.Write);
                            BinaryFormatter bf = new BinaryFormatter();
                            bf.Serialize(s, ini);
                            // The CryptoStream is disposed first so its final block is flushed
                            // before the file stream closes.
                            s.Dispose();
                            f.Dispose();
                        }
                        catch (Exception e)
                        {
                            if (_comPort != null)
                                _comPort.EventLog.Add(this, e.Message);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns true when no file exists or reading it fails. Otherwise it compares the hash
        /// codes of the live and stored files and returns false only when they are equal.
        /// </summary>
        private bool UpdateNeeded(IniFile iniFile, string fileName, ICryptoTransform decryptor)
        {
            bool retVal = true;
            FileInfo fi = new FileInfo(fileName);
            if (fi.Exists == true)
            {
                FileStream f = null;
                CryptoStream s = null;
                BinaryFormatter bf = null;
                try
                {
                    f = new FileStream(fi.FullName, FileMode.Open);
                    s = new CryptoStream(f, decryptor, CryptoStreamMode.Read);
                    bf = new BinaryFormatter { Binder = new SavedDataBinder() };
                    IniFile refFile = (IniFile)bf.Deserialize(s);
                    s.Dispose();
                    f.Dispose();

                    if (iniFile.GetHashCode() != refFile.GetHashCode())
                        retVal = true;
                    else
                        retVal = false;
                }
                catch (Exception exc)
                {
                    if (_comPort != null)
                        _comPort.EventLog.Add(this, exc.Message);

                    try
                    {
                        if (s != null) s.Dispose();
                    }
                    catch { }
                    try
                    {
                        if (f != null) f.Dispose();
                    }
                    catch { }
                }
            }
            else
                retVal = true;

            return retVal;
        }

        /// <summary>
        /// Loads every file whose name contains ".param", prepares it and keeps it only if it is
        /// IsFull. A failing file is logged and skipped, and nothing checks whether a file for the
        /// same PDID and family is already held.
        /// </summary>
        public void LoadParameterDescriptors()
        {
            DirectoryInfo di = new DirectoryInfo(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData));
            // A user who never ran a program here may have no such folder yet (Mono): it is made,
            // so the port still opens and the descriptors read later are kept there.
            di.Create();

            FileInfo[] files = di.GetFiles();

            Rijndael dsRjndl = new RijndaelManaged();
            dsRjndl.Key = baLong;
            dsRjndl.IV = baShort;
            ICryptoTransform decryptor = dsRjndl.CreateDecryptor(dsRjndl.Key, dsRjndl.IV);

            foreach (FileInfo fi in files)
            {
                if (fi.Name.Contains(@".param"))
                {
                    FileStream f = null;
                    CryptoStream s = null;
                    BinaryFormatter bf = null;
                    try
                    {
                        f = new FileStream(fi.FullName, FileMode.Open);
                        s = new CryptoStream(f, decryptor, CryptoStreamMode.Read);
                        bf = new BinaryFormatter { Binder = new SavedDataBinder() };
                        IniFile retVal = (IniFile)bf.Deserialize(s);
                        s.Dispose();
                        f.Dispose();
                        // Must run before the status check, because it restores the nonserialized
                        // level handler and locale data.
                        retVal.PrepareFileFromDisk();
                        if (retVal.IniFileStatus == IniFile.Status.IsFull)
                            _inifileList.Add(retVal);
                    }
                    catch (Exception e)
                    {
                        if (_comPort != null)
                            _comPort.EventLog.Add(this, e.Message);
                        if (s != null) try { s.Dispose(); }
                            catch { }
                        if (f != null) try { f.Dispose(); }
                            catch { }
                    }
                }
            }
        }

        public bool LoadParameterDescriptors(int PDID)
        {
            return LoadParameterDescriptors(PDID, 0);
        }

        /// <summary>
        /// Loads only the file named for this PDID and family and, on success, replaces any file
        /// already held for that pair. Returns true only when the loaded file is IsFull.
        /// </summary>
        public bool LoadParameterDescriptors(int PDID, int Family)
        {
            bool success = false;

            Assembly assem = Assembly.GetEntryAssembly();
            DirectoryInfo di = new DirectoryInfo(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData));
            // A user who never ran a program here may have no such folder yet (Mono): it is made,
            // so the port still opens and the descriptors read later are kept there.
            di.Create();

            FileInfo[] files = di.GetFiles();

            Rijndael dsRjndl = new RijndaelManaged();
            dsRjndl.Key = baLong;
            dsRjndl.IV = baShort;
            ICryptoTransform decryptor = dsRjndl.CreateDecryptor(dsRjndl.Key, dsRjndl.IV);

            foreach (FileInfo fi in files)
            {
                string PDName = string.Format("ParamDescriptorFile_{0:D3}.{1:D3}.param", Family, PDID);
                if (fi.Name == PDName)
                {
                    FileStream f = null;
                    CryptoStream s = null;
                    BinaryFormatter bf = null;
                    try
                    {
                        f = new FileStream(fi.FullName, FileMode.Open);
                        s = new CryptoStream(f, decryptor, CryptoStreamMode.Read);
                        bf = new BinaryFormatter { Binder = new SavedDataBinder() };
                        IniFile retVal = (IniFile)bf.Deserialize(s);
                        s.Dispose();
                        f.Dispose();
                        // When no file is held for the pair, IniFileFor gives null and the removal
                        // just returns false.
                        RemoveIniFile(IniFileFor((UInt16)PDID, (UInt16)Family));
                        retVal.PrepareFileFromDisk();
                        if (retVal.IniFileStatus == IniFile.Status.IsFull)
                        {
                            _inifileList.Add(retVal);
                            success = true;
                        }
                    }
                    catch (Exception e)
                    {
                        if (_comPort != null)
                            _comPort.EventLog.Add(this, e.Message);
                        if (s != null) s.Dispose();
                        if (f != null) f.Dispose();
                    }
                }
            }
            return success;
        }

        public IniFile.Status IniFileStatus(UInt16 PDID)
        {
            return IniFileStatus(PDID, 0);
        }

        /// <summary>
        /// A pair with no file held reports IsEmpty.
        /// </summary>
        public IniFile.Status IniFileStatus(UInt16 PDID, UInt16 family)
        {
            IniFile _ini = IniFileFor(PDID, family);
            if (_ini != null)
                return _ini.IniFileStatus;

            return IniFile.Status.IsEmpty;
        }

        public IniFile IniFileFor(UInt16 PDID)
        {
            return IniFileFor(PDID, 0);
        }

        public IniFile IniFileFor(UInt16 PDID, UInt16 Family)
        {
            foreach (IniFile ini in _inifileList)
            {
                if (ini.Family == Family && ini.PDID == PDID)
                {
                    return ini;
                }
            }
            return null;
        }

        /// <summary>
        /// The new file becomes current and is appended even when one with the same PDID already
        /// exists.
        /// </summary>
        public IniFile MakeNewIniFile(UInt16 PDID)
        {
            IniFile ini = new IniFile(PDID);
            _inifileList.Add(ini);
            _current = ini;
            return ini;
        }

        public IniFile MakeNewIniFile(UInt16 PDID, UInt16 Family)
        {
            IniFile ini = new IniFile(PDID, Family);
            _inifileList.Add(ini);
            _current = ini;
            return ini;
        }

        /// <summary>
        /// Returns true when a read was started and false when a complete file is already held. An
        /// incomplete file is discarded and replaced by an empty one, and the data handler is
        /// attached before the detector read begins.
        /// </summary>
        public bool ReadIniFile(Detector det)
        {
            IniFile ini = IniFileFor(det.FWPDID, det.BHFamily);
            if (ini == null)
                ini = MakeNewIniFile(det.FWPDID, det.BHFamily);
            if (ini.IniFileStatus != IniFile.Status.IsFull)
            {
                _inifileList.Remove(ini);
                ini = MakeNewIniFile(det.FWPDID, det.BHFamily);
                _current = ini;
                _comPort.COMPortDataHasArrived += new COMPort.COMPortEventHandler(comPort_COMPortDataHasArrived);
                det.ReadParameterDescriptorData();
                return true;
            }

            return false;
        }

        /// <summary>
        /// Dispatches detector replies during a descriptor read. A DET_INIFILEDATA message with a
        /// body adds one parameter. One without a body and with progress -1 marks parameter info
        /// complete, saves all files, and builds value structures for every detector on the port.
        /// </summary>
        void comPort_COMPortDataHasArrived(object sender, COMPortEventArgs e)
        {
            COMPort p = sender as COMPort;
            IniFile _ini = null;
            Detector det = e.Detector;
            switch (e.MsgType)
            {
                case MessageType.DET_INIFILEDATA:
                    if (e.RawMessage != null)
                    {
                        _ini = IniFileFor(e.Detector.FWPDID, e.Detector.BHFamily);
                        _ini.AddParametersFromMsg(e.RawMessage, det);
                    }
                    else if (e.Detector.progress == -1)
                    {
                        _ini = IniFileFor(e.Detector.FWPDID, e.Detector.BHFamily);
                        _ini.UpdateStatus(IniFile.Status.HasParamInfo);
                        SaveParameterDescriptors();
                        _ini.InstantiateParamValueStructures(p);
                    }
                    break;
                case MessageType.DET_NEWPAGEINFO:
                    DecodeGetPageInfoMsg(e.RawMessage, e.Detector);
                    break;
                case MessageType.DET_PROGRESS_UPDATE:
                    if (ProgressUpdate != null)
                        ProgressUpdate(det, det.progress, -1);
                    break;
                // Only the end of TASK_READINIFILE closes the session: the handler is detached and
                // the file is prepared as if just loaded from disk.
                case MessageType.DET_DONE:
                    if (e.LastTask == TaskType.TASK_READINIFILE)
                    {
                        // Removing a freshly created delegate works because delegate equality
                        // compares target and method.
                        p.COMPortDataHasArrived -= new COMPort.COMPortEventHandler(comPort_COMPortDataHasArrived);
                        _ini = IniFileFor(e.Detector.FWPDID, e.Detector.BHFamily);
                        _ini.PrepareFileFromDisk();
                        if (ProcessComplete != null)
                            ProcessComplete(det, TaskType.TASK_READINIFILE);
                    }
                    break;
                case MessageType.DET_ONLINESTATUS_UPDATE:
                    // A detector going offline also detaches the handler.
                    if (det.OnlineStatus == DetectorOnlineStatus.Offline)
                        p.COMPortDataHasArrived -= new COMPort.COMPortEventHandler(comPort_COMPortDataHasArrived);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Progress -1 marks page info complete. Otherwise the page number comes from byte 4 and
        /// the parameter count from byte 5. For qualifying firmware, the big-endian unique ID comes
        /// from bytes 6 and 7, where 0x01 and 0x02 give 258. The attribute is byte 8, and the
        /// name's length is byte 9 with the text starting at byte 10.
        /// </summary>
        private void DecodeGetPageInfoMsg(byte[] msg, Detector det)
        {
            IniFile _ini = IniFileFor(det.FWPDID, det.BHFamily);
            if (_ini == null)
                return;

            if (det.progress == -1)
            {
                _ini.UpdateStatus(IniFile.Status.HasPageInfo);
            }
            else
            {
                try
                {
                    PageInfo pi = new PageInfo(msg[4]);
                    pi.NumOfParamsOnPage = msg[5];

                    // True when FWVersion is at least 120, BHDetType is at least 14, BHFamily is
                    // above 3, or the version is at least 100 with revision above 70. Version 110
                    // revision 71 qualifies; version 110 revision 70 with type 10 and family 2
                    // does not, leaving the extended fields unset.
                    if ((det.FWVersion >= 100 && det.FWRevision > 70) ||
                            (det.FWVersion >= 120 || det.BHDetType >= 14 || det.BHFamily > 3))
                    {
                        pi.PageUniqueID = (UInt16)((msg[6] * 256) + msg[7]);
                        pi.Attribute = msg[8];
                        pi.NameOfPage = det.ExtractString(msg, 10, msg[9]);
                    }
                    _ini.UpdatePageInfo(pi);
                }
                catch (ArgumentOutOfRangeException) { }
            }
        }

        /// <summary>
        /// Raised for DET_PROGRESS_UPDATE with the detector's progress; this class always passes -1
        /// as the remainder.
        /// </summary>
        public delegate void ProgressUpdateDelegate(object sender, int percentage, int remainder);
        public event ProgressUpdateDelegate ProgressUpdate;

        /// <summary>
        /// Raised once the descriptor read task reports DET_DONE, after the file has been prepared.
        /// </summary>
        public delegate void ProcessCompleteDelegate(object sender, TaskType task);
        public event ProcessCompleteDelegate ProcessComplete;


    }
}
