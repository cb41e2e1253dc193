/*
 * Periodically captures all parameter values of a set of online detectors into one CSV file per
 * detector, adding one column per capture. Start creates each file with a title line and a column
 * header, then arms a one-shot timer. Each tick (timeToPoll) takes the next detector in turn,
 * subscribes to its value, page and process-done events and requests its pages, either directly or
 * through PollAllEvent. Page updates advance an ordered list of expected pages and enable value
 * writing, and value updates copy the CSV into a .tmp file with the new value appended to each
 * row. det_ProcessDone then unsubscribes, closes the streams and replaces the CSV with the .tmp
 * file; the per-detector dictionaries carry this state between events, while _captureParamOK and
 * _lastPageReceived are shared by all detectors.
 */
using System;
using System.Globalization;
using System.Collections.Generic;
using System.Text;
using System.Threading;
using System.IO;
using System.Reflection;

using LorbeTec;

namespace IxviRen
{
    public class AllParamsLogger
    {
        // types and subtypes neede for the objet
        public enum Status : byte { Running = 0x00, Busy = 0x01, NotRunning = 0x02};
        private Status _logAllStatus;
        private bool _createNewFileEveryDay;
        /// <summary>
        /// Detectors that passed Start's checks and got a CSV file; timeToPoll walks this list
        /// round-robin.
        /// </summary>
        private List<Detector> _pollDetectorList;
        /// <summary>
        /// All detectors handed to the constructor; Start filters this list into _pollDetectorList
        /// on every call.
        /// </summary>
        private List<Detector> _detectorListGiven;
        /// <summary>
        /// Held in milliseconds; the public property and the constructor take minutes.
        /// </summary>
        private int _captureTimeInterval;
        /// <summary>
        /// Path of the CSV currently holding each detector's capture history; det_ProcessDone
        /// replaces it when the .tmp file is moved to a fresh unique name.
        /// </summary>
        private Dictionary<Detector, String> _captureAllParamsFilename;
        /// <summary>
        /// Drives what the next tick and the value handler do per detector: createFile makes a new
        /// CSV, fileCreatedSuccessfully writes the first value column, and reopenStream appends a
        /// further column to the existing rows.
        /// </summary>
        private Dictionary<Detector, CaptureAllParamsState> _captureParamState;
        /// <summary>
        /// Reader over the existing CSV and writer over its .tmp copy; a key mapped to null means
        /// the stream was closed and must be reopened on the next capture.
        /// </summary>
        private Dictionary<Detector, StreamReader> _streamReader;
        private Dictionary<Detector, StreamWriter> _streamWriter;

        SelbeFenTimer _pollAllTimer;
        private String _FolderForAllParamDump;
        private String _cultureName;
        private String _separator;
        /// <summary>
        /// Position in _pollDetectorList of the detector the next tick will poll.
        /// </summary>
        private int _pollAllCurrentIndex;
        private Dictionary<Detector, int> _lastPageNumberQueried;
        /// <summary>
        /// Page numbers still expected from the detector in the order they were requested; the page
        /// handler removes the head entry as each matching page arrives.
        /// </summary>
        private Dictionary<Detector, List<int>> _listOfPageNumbersToPoll;
        /// <summary>
        /// Set only when the final expected page arrives; det_ProcessDone uses it to decide between
        /// committing and discarding the capture, then clears it for every detector.
        /// </summary>
        Dictionary<Detector, bool> _lastPageReceived;
        /// <summary>
        /// Guards _listOfPageNumbersToPoll between PollAllFromDetector filling it and
        /// det_ParamValuePageUpdate trimming it.
        /// </summary>
        private readonly Object _padlock;

        private enum CaptureAllParamsState : byte {
            createFile = 0x00, fileCreatedSuccessfully = 0x01, fileCreationFailed = 0x02,
            writeHeaders = 0x03, reopenStream = 0x04, headersWritten = 0x05,
            lastPageReceived = 0x06, readyToClose  = 0x07, endCapture = 0x08};

        /// <summary>
        /// Raised by Start with the online detectors whose parameter description file is absent or
        /// not fully loaded.
        /// </summary>
        public delegate void ParamDescriptorsMissingDelegate(Object sender, List<Detector> detList);

        /// <summary>
        /// The subscriber receives SetFolderForAllParamDump and may call it to choose the output
        /// folder in place of the personal documents folder.
        /// </summary>
        public delegate void GetFolderDelegate(Object sender, SetFolderForAllParamDumpDelegate gfd);
        public delegate void SetFolderForAllParamDumpDelegate(String Path);
        public delegate void AllDataReceivedDelegate(Object sender);
        /// <summary>
        /// Lets a subscriber take over the page requests; it is given PollAllFromDetector to call
        /// for the detector when it chooses.
        /// </summary>
        public delegate void PollAllDelegate(Object sender, Detector det, PollAllFromDetectorDelegate defMethod);
        public delegate void PollAllFromDetectorDelegate(Detector det);
        public delegate void PollingProcessStartsDelegate(Object sender, Int32[] detIDList, TimeSpan interval);

        public event PollAllDelegate PollAllEvent;
        public event ParamDescriptorsMissingDelegate ParamDescriptorMissingEvent;
        public event PollingProcessStartsDelegate PollingStartsEvent;
        public event GetFolderDelegate GetFolderPathEvent;
        public event AllDataReceivedDelegate AllDataReceived;

        /// <summary>
        /// Single flag for all detectors: value updates are written only after a page update has
        /// matched the head of the expected page list, and each tick and each finished capture
        /// clear it.
        /// </summary>
        private bool _captureParamOK;

        public Status LogAllStatus
        {
            get { return _logAllStatus; }
        }

        public bool CreateNewFileEveryDay
        {
            get { return _createNewFileEveryDay; }
            set { _createNewFileEveryDay = value; }
        }
        /// <summary>
        /// Integer minutes over the millisecond field; setting 5 stores 300000, and reading back
        /// divides by 60000, so a sub-minute remainder is dropped.
        /// </summary>
        public int CaptureTimeIntervalMins
        {
            get { return _captureTimeInterval / 60000; }
            set {
                _captureTimeInterval = value * 60000;
                // While detectors are in the poll list, setting the interval also re-arms the timer
                // as a one-shot, so the next poll happens one full interval from now.
                if (_pollDetectorList.Count > 0)
                    _pollAllTimer.Change(_captureTimeInterval, -1);
            }
        }

        public AllParamsLogger()
        {
            _captureParamOK = false;
            _padlock = new Object();
            _logAllStatus = Status.NotRunning;
            _pollDetectorList = new List<Detector>();
            _detectorListGiven = new List<Detector>();
            _lastPageReceived = new Dictionary<Detector, bool>();
            _captureAllParamsFilename = new Dictionary<Detector, String>();
            _captureParamState = new Dictionary<Detector, CaptureAllParamsState>();
            _streamReader = new Dictionary<Detector, StreamReader>();
            _streamWriter = new Dictionary<Detector, StreamWriter>();
            _pollAllTimer = new SelbeFenTimer(new TimerCallback(timeToPoll));
            // Culture name captured once here; timeToPoll restores it on the timer thread and
            // _AllParamTimeStamp picks its date pattern from it.
            _cultureName = String.Copy(Thread.CurrentThread.CurrentUICulture.Name);
            // Column separator for every CSV line, taken from the current culture's list separator
            // (for example ";" under de-DE, "," under en-US).
            _separator = CultureInfo.CurrentCulture.TextInfo.ListSeparator;
            _lastPageNumberQueried = new Dictionary<Detector, int>();
            _listOfPageNumbersToPoll = new Dictionary<Detector, List<int>>();
            _pollAllCurrentIndex = 0;

            _createNewFileEveryDay = false;
            // 60*60*1000 = 3,600,000 ms, so one hour between captures of any one detector unless
            // changed.
            _captureTimeInterval = 60*60*1000;
        }

        public AllParamsLogger(Detector[] detectorList, bool cnfed, int captureInterval):
            this()
        {
            _createNewFileEveryDay = cnfed;
            // Minutes to milliseconds: captureInterval 15 gives 900000.
            _captureTimeInterval = captureInterval * 60000;
            foreach (Detector item in detectorList)
            {
                _detectorListGiven.Add(item);
            }
        }

        /// <summary>
        /// Rebuilds the poll list from the given detectors and returns false, with status
        /// NotRunning and no timer armed, if any online detector lacks a fully loaded description
        /// file; offline detectors are skipped without complaint.
        /// </summary>
        public bool Start()
        {
            _logAllStatus = Status.Running;

            List<Detector> defectorList = new List<Detector>();
            _pollDetectorList.Clear();
            foreach (Detector item in _detectorListGiven)
            {
                if (item.OnlineStatus == DetectorOnlineStatus.Online)
                {
                    if ((item.IniFile != null) && (item.IniFile.IniFileStatus == IniFile.Status.IsFull))
                    {
                        // Each accepted detector starts a new capture history, so a repeated Start
                        // also creates a fresh CSV.
                        if (_captureParamState.ContainsKey(item))
                            _captureParamState[item] = CaptureAllParamsState.createFile;
                        else _captureParamState.Add(item, CaptureAllParamsState.createFile);

                        if (PrepareCaptureAllParamValuesFiles(item))
                        {
                            _captureParamState[item] = CaptureAllParamsState.fileCreatedSuccessfully;
                            _pollDetectorList.Add(item);
                        }
                        else
                        {
                            _captureParamState[item] = CaptureAllParamsState.fileCreationFailed;
                        }
                    }
                    else if (item.OnlineStatus == DetectorOnlineStatus.Online)
                    {
                        if ((item.IniFile == null) || ((item.IniFile != null)
                              && (item.IniFile.IniFileStatus != IniFile.Status.IsFull)))
                            defectorList.Add(item);
                    }
                }
            }

            // Detectors accepted before a missing descriptor was found keep their new files and
            // poll-list entries even though Start then refuses.
            if (defectorList.Count > 0)
            {
                if (ParamDescriptorMissingEvent != null)
                    ParamDescriptorMissingEvent(this, defectorList);
                _logAllStatus = Status.NotRunning;
                return false;
            }

            if (_pollDetectorList.Count > 0)
            {
                // First poll is fixed 15 seconds after Start; later delays come from timeToPoll.
                _pollAllTimer.Change(15000, -1);
                if (PollingStartsEvent != null)
                    PollingStartsEvent(this, ArrayOfIDsFromDetectorList(_pollDetectorList), new TimeSpan(0, 0, 0, 0, _captureTimeInterval)); 
            }
            return true;
        }

        public void Stop()
        {
            _pollAllTimer.Stop();
        }

        /// <summary>
        /// Returns an empty array for a null or empty list rather than null.
        /// </summary>
        private Int32[] ArrayOfIDsFromDetectorList(List<Detector> detList)
        {
            List<Int32> list = new List<int>();
            if (detList != null)
            {
                if (detList.Count > 0)
                {
                    foreach (Detector det in detList)
                    {
                        list.Add(det.IDOfDetector);
                    }
                }
            }

            return list.ToArray();
        }

        /// <summary>
        /// Passed as a callback to GetFolderPathEvent subscribers; it stores a copy of the path
        /// they supply.
        /// </summary>
        public void SetFolderForAllParamDump(String path)
        {
            _FolderForAllParamDump = String.Copy(path);
        }

        /// <summary>
        /// Resets the folder to the personal documents folder, lets a GetFolderPathEvent subscriber
        /// replace it, then writes a new uniquely named CSV holding only the title line and the
        /// column header; any exception while writing returns false and the state is set by the
        /// caller.
        /// </summary>
        private bool PrepareCaptureAllParamValuesFiles(Detector det)
        {
            _FolderForAllParamDump = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            if (GetFolderPathEvent != null)
                GetFolderPathEvent(this, SetFolderForAllParamDump);

            String newFileName = det.CreateUniqueFilename("ALL_PARAMS", _FolderForAllParamDump, "csv");

            if (_captureAllParamsFilename.ContainsKey(det))
                _captureAllParamsFilename[det] = newFileName;
            else _captureAllParamsFilename.Add(det, newFileName);

            try
            {
                StreamWriter sw = new StreamWriter(newFileName);
                // Title line: label and value pairs for detector, port, firmware version and
                // revision, this assembly's version and the creation time, all joined by the
                // culture separator.
                sw.WriteLine(String.Format("Detector:{6}{0}{6}Port:{6}{1}{6}FWVersion:{6}{2}{6}FWRev:{6}{3}{6}DETSoftVersion:{6}{4}{6}Date:{6}{5}", det.ToString(), det.Port.ToString(), det.FWVersion.ToString(), det.FWRevision.ToString(), Assembly.GetExecutingAssembly().GetName().Version.ToString(), _AllParamTimeStamp, _separator));
                // Column header; each capture later appends its own timestamp column to this line.
                sw.WriteLine(String.Format("Page{0}Parameter{0}Name{0}[Units]", _separator));
                sw.Close();
            }
            catch (Exception) { return false;}

            return true;
        }

        /// <summary>
        /// Timer callback handling one detector per tick: it opens a new CSV if the detector is due
        /// for one, starts a capture when the file state allows, pings an offline detector, then
        /// re-arms the one-shot timer.
        /// </summary>
        private void timeToPoll(Object arg)
        {
            // Puts the thread's UI culture back to the one captured at construction when it
            // differs.
            if (String.Compare(Thread.CurrentThread.CurrentUICulture.Name, _cultureName) != 0)
                Thread.CurrentThread.CurrentUICulture = new CultureInfo(_cultureName);

            // Wraps the round-robin index, including when it ran past the end on the previous
            // tick.
            if (_pollAllCurrentIndex >= _pollDetectorList.Count)
                _pollAllCurrentIndex = 0;

            Detector det = _pollDetectorList[_pollAllCurrentIndex];

            if (det.OnlineStatus == DetectorOnlineStatus.Online)
            {
                if (_captureParamState[det] == CaptureAllParamsState.createFile)
                {
                    if (PrepareCaptureAllParamValuesFiles(det))
                    {
                        _captureParamState[det] = CaptureAllParamsState.fileCreatedSuccessfully;
                    }
                    else
                    {
                        _captureParamState[det] = CaptureAllParamsState.fileCreationFailed;
                    }
                }

                if (_captureParamState[det] == CaptureAllParamsState.fileCreatedSuccessfully ||
                    _captureParamState[det] == CaptureAllParamsState.reopenStream)
                {
                    // Starts each capture with an empty expected-page list for this detector.
                    if (!_listOfPageNumbersToPoll.ContainsKey(det))
                        _listOfPageNumbersToPoll.Add(det, new List<Int32>());
                    else
                        _listOfPageNumbersToPoll[det].Clear();
                    
                    // The three handlers are attached for the length of one capture;
                    // det_ProcessDone removes them again.
                    det.ParamValueUpdateAll += new Detector.ParamValueUpdateHandler(det_ParamValueUpdate);
                    det.ParamValuePageUpdate += new Detector.ParamValuePageUpdateEventHandler(det_ParamValuePageUpdate);
                    det.ProcessDone += new Detector.ProcessDoneEventHandler(det_ProcessDone);

                    if (PollAllEvent != null)
                    {
                        PollAllEvent(this, det, PollAllFromDetector);
                        // The expected page order is computed here without requesting pages, so it
                        // is in place even if the subscriber calls PollAllFromDetector later,
                        // which would clear and refill it.
                        _listOfPageNumbersToPoll[det] = GetListOfPageNumbersToPoll(det);
                    }
                    else
                        PollAllFromDetector(det);

                    _logAllStatus = Status.Busy;
                }
            }
            else if (det.OnlineStatus == DetectorOnlineStatus.Offline)
            {
                det.Port.PingDetector(det);
            }

            // Spreads the detectors over one interval: with 3600000 ms and 3 detectors the next
            // tick comes after 1200000 ms (20 minutes), so each detector is polled about once per
            // interval.
            _pollAllTimer.Change(_captureTimeInterval / _pollDetectorList.Count, -1);
            _pollAllCurrentIndex++;
            _captureParamOK = false;
        }

        /// <summary>
        /// Requests every page that is neither a debug extension nor made only of bit values,
        /// recording each page number in request order so the page handler can match replies
        /// against the head of the list.
        /// </summary>
        public void PollAllFromDetector(Detector det)
        {
            lock (_padlock)
            {
                try {
                    _listOfPageNumbersToPoll[det].Clear();
                }
                catch { _listOfPageNumbersToPoll.Add(det, new List<Int32>()); }
                foreach (DetParamValuePage dpvp in det.DetParamValuePages.Values)
                {
                    PageInfo pi = det.IniFile.ListOfPages[det.IniFile.GetPageIndexFromPageNumber(dpvp.PageNr)];
                    if ((!pi.PageIsDebugExtension) &&
                         (!det.IniFile.PagesWithBitValuesOnly.Contains(pi.PageNumber)))
                    {
                        det.GetParameterValuePage(dpvp.PageNr);
                        _listOfPageNumbersToPoll[det].Add(dpvp.PageNr);
                    }
                }
            }
        }

        /// <summary>
        /// Same page filter as PollAllFromDetector but without requesting anything; a missing
        /// description file surfaces as a NullReferenceException, which is rethrown as
        /// ELRIVANException.
        /// </summary>
        public List<Int32> GetListOfPageNumbersToPoll(Detector det)
        {
            List<Int32> list = new List<int>();
            try
            {
                foreach (DetParamValuePage dpvp in det.DetParamValuePages.Values)
                {
                    PageInfo pi = det.IniFile.ListOfPages[det.IniFile.GetPageIndexFromPageNumber(dpvp.PageNr)];
                    if ((!pi.PageIsDebugExtension) &&
                         (!det.IniFile.PagesWithBitValuesOnly.Contains(pi.PageNumber)))
                    {
                        list.Add(dpvp.PageNr);
                    }
                }
            }
            catch (NullReferenceException)
            { throw new ELRIVANException("missing or invalid parameter description file - can't retrieve List of pages from descriptor file"); }
            return list;
        }

        #region DetParamValue updates til all pages are updated
        /// <summary>
        /// Capture timestamp in a pattern chosen by the stored culture name: day first with 24-hour
        /// time for es-ES and de-DE, otherwise month first with 12-hour time and AM/PM.
        /// </summary>
        private String _AllParamTimeStamp
        {
            get
            {
                switch (_cultureName)
                {
                    case "es-ES":
                        return DateTime.Now.ToString("dd/MM/yyyy HH:mm");
                    case "de-DE":
                        return DateTime.Now.ToString("dd.MM.yyyy HH:mm");
                    default:
                        return DateTime.Now.ToString("MM/dd/yyyy h:mm tt");
                }
            }
        }

        /// <summary>
        /// Writes one parameter value to the .tmp copy. On the first capture a full row is written;
        /// on later captures the matching row from the existing CSV is read and the value is
        /// appended, so rows pair up only by position and both captures must deliver values in the
        /// same order.
        /// </summary>
        private void det_ParamValueUpdate(Object sender, DetParamValue dpv)
        {
            Detector det = sender as Detector;
            StreamReader sr=null;
            StreamWriter sw=null;

            if (!_captureParamOK)
                return;

            // States other than fileCreatedSuccessfully and reopenStream write nothing.
            switch (_captureParamState[det])
            {
                case CaptureAllParamsState.fileCreatedSuccessfully:
                    //create outputStream
                    if (!_streamWriter.ContainsKey(det))
                    {
                        // Output goes to a sibling file with ".tmp" added; the CSV itself is
                        // replaced only in det_ProcessDone.
                        sw = new StreamWriter(_captureAllParamsFilename[det] + ".tmp");
                        _streamWriter.Add(det, sw);
                    }
                    else if (_streamWriter[det] == null)
                    {
                        sw = new StreamWriter(_captureAllParamsFilename[det] + ".tmp");
                        _streamWriter[det] = sw;
                    }
                    else
                    {
                        sw = _streamWriter[det];
                    }

                    //create inputStream
                    if (!_streamReader.ContainsKey(det))
                    {
                        sr = new StreamReader(_captureAllParamsFilename[det]);
                        // Copying the first two CSV lines happens only when the reader is first
                        // opened, so the title is written once per capture; the header line gets
                        // this capture's timestamp as its new last column.
                        sw.WriteLine(sr.ReadLine()); //title lines
                        sw.WriteLine(String.Format("{0}{1}{2}", sr.ReadLine(), _separator, _AllParamTimeStamp)); //detector Name line
                        _streamReader.Add(det, sr);
                    }
                    else if (_streamReader[det] == null)
                    {
                        sr = new StreamReader(_captureAllParamsFilename[det]);
                        sw.WriteLine(sr.ReadLine()); //title lines
                        sw.WriteLine(String.Format("{0}{1}{2}", sr.ReadLine(), _separator, _AllParamTimeStamp)); //detector Name line
                        _streamReader[det] = sr;
                    }

                    if (dpv == null)
                        sw.WriteLine(String.Format("{0}{0}{0}[]{0}", _separator));
                    else
                        sw.WriteLine(String.Format("{0}{5}{1}{5}{2}{5}[{3}]{5}{4}",
                            dpv.detParam.pageNr,
                            dpv.detParam.paramNr,
                            dpv.detParam.ToString(),
                            dpv.detParam.paramUnits,
                            dpv.ToString(),
                            _separator));
                    break;
                // Later captures append a column: a row "3;7;name;[dB];12" read from the CSV is
                // written to .tmp as "3;7;name;[dB];12;13".
                case CaptureAllParamsState.reopenStream:
                    if (!_streamReader.ContainsKey(det))
                    {
                        try { sr = new StreamReader(_captureAllParamsFilename[det]); }
                        catch (IOException) { sr = null; }
                        _streamReader.Add(det, sr);
                    }
                    else if (_streamReader[det] == null)
                    {
                        try { sr = new StreamReader(_captureAllParamsFilename[det]); }
                        catch (IOException) { sr = null; }
                        _streamReader[det] = sr;
                    }
                    else
                    {
                        sr = _streamReader[det];
                    }

                    if (sr!=null)
                    {
                        if (!_streamWriter.ContainsKey(det))
                        {
                            sw = new StreamWriter(_captureAllParamsFilename[det] + ".tmp");
                            _streamWriter.Add(det, sw);
                            sw.WriteLine(sr.ReadLine()); //title lines
                            sw.WriteLine("{0}{1}{2}", sr.ReadLine(), _separator, _AllParamTimeStamp); //detector Name line
                        }
                        else if (_streamWriter[det] == null)
                        {
                            sw = new StreamWriter(_captureAllParamsFilename[det] + ".tmp");
                            _streamWriter[det] = sw;
                            sw.WriteLine(sr.ReadLine()); //title lines
                            sw.WriteLine("{0}{1}{2}", sr.ReadLine(), _separator, _AllParamTimeStamp); //detector Name line
                        }
                        else
                        {
                            sw = _streamWriter[det];
                        }
                    }

                    if ((sr != null) && (sw != null))
                    {
                        if (dpv != null)
                            sw.WriteLine(String.Format("{0}{1}{2}", sr.ReadLine(), _separator, dpv.ToString()));
                        else sw.WriteLine(String.Format("{0}{1}{2}", sr.ReadLine(), _separator, " "));
                    }
                    break;
            }
        }

        /// <summary>
        /// Advances the expected-page list when a page arrives; a page that is not at the head of
        /// the list leaves it unchanged.
        /// </summary>
        void det_ParamValuePageUpdate(Object sender, DetParamValuePage page)
        {
            Detector det = sender as Detector;
            StringBuilder sb = new StringBuilder();
            foreach (Int32 item in _listOfPageNumbersToPoll[det])
            {
                sb.Append(item);
                sb.Append(";");
            }
            //last page received
            if ((_listOfPageNumbersToPoll[det].Count == 1) && 
                (_listOfPageNumbersToPoll[det][0] == page.PageNr))
            {
                if (_lastPageReceived.ContainsKey(det))
                    _lastPageReceived[det] = true;
                else _lastPageReceived.Add(det, true);
            }
            else
            {
                lock (_padlock)
                {
                    if ((_listOfPageNumbersToPoll[det].Count > 0)
                        && (_listOfPageNumbersToPoll[det][0] == page.PageNr))
                    {
                        _listOfPageNumbersToPoll[det].RemoveAt(0);
                        // A matched page enables det_ParamValueUpdate for the values that follow.
                        _captureParamOK = true;
                    }
                }
            }
        }

        /// <summary>
        /// Ends a capture once the final page has arrived on a page task, or at once if the
        /// detector went offline; any other call returns without effect.
        /// </summary>
        private void det_ProcessDone(Object sender, TaskType task)
        {
            Detector det = sender as Detector;
            if (!_lastPageReceived.ContainsKey(det) && (det.OnlineStatus != DetectorOnlineStatus.Offline))
                return;

            if (((task == TaskType.TASK_GETPAGE) && _lastPageReceived.ContainsKey(det) && _lastPageReceived[det]) ||
                (det.OnlineStatus == DetectorOnlineStatus.Offline))
            {
                // Removing a new delegate instance works because delegates built from the same
                // target and method compare equal.
                det.ParamValueUpdateAll -= new Detector.ParamValueUpdateHandler(det_ParamValueUpdate);
                det.ParamValuePageUpdate -= new Detector.ParamValuePageUpdateEventHandler(det_ParamValuePageUpdate);
                det.ProcessDone -= new  Detector.ProcessDoneEventHandler(det_ProcessDone);
                // Registers a null reader so the indexer checks below cannot hit a missing key.
                if (!_streamReader.ContainsKey(det))
                    _streamReader.Add(det, null);
                // A run that ends without its last page keeps the CSV: with the reader closed, the
                // branch below discards the .tmp file.
                if (!(_lastPageReceived.ContainsKey(det) && _lastPageReceived[det]) && (_streamReader[det] != null))
                    CloseInputStream(det);

                // With the reader key always present, this passes when the reader is open or the
                // writer exists and is open; a capture that never opened either stream skips
                // straight to the notifications.
                if ((_streamReader.ContainsKey(det) || _streamWriter.ContainsKey(det))
                    && ((_streamReader[det] != null) || _streamWriter.ContainsKey(det))
                    && (_streamReader.ContainsKey(det) || (_streamWriter[det] != null))
                    && ((_streamReader[det] != null) || (_streamWriter[det] != null)))
                {
                    // Writer open but reader closed: the partial .tmp file is discarded and the
                    // CSV stays as it was.
                    if ((!_streamReader.ContainsKey(det) && (_streamWriter[det] != null))
                        || ((_streamReader[det] == null) && (_streamWriter[det] != null)))
                    {
                        CloseOutputStream(det);

                        FileInfo tmpFile = new FileInfo(_captureAllParamsFilename[det] + ".tmp");
                        if (tmpFile.Exists) tmpFile.Delete();
                    }
                    else if (((_streamReader[det] != null) && !_streamWriter.ContainsKey(det))
                              || ((_streamReader[det] != null) && (_streamWriter[det] == null)))
                    {
                        CloseInputStream(det);
                    }
                    else
                    {
                        // Both streams open: the capture is complete and the .tmp file replaces
                        // the CSV.
                        CloseInputStream(det);
                        CloseOutputStream(det);

                        FileInfo fi = new FileInfo(_captureAllParamsFilename[det]);
                        FileInfo tmpFile = new FileInfo(_captureAllParamsFilename[det] + ".tmp");

                        String fileName = _captureAllParamsFilename[det];

                        // If the old CSV cannot be deleted, the .tmp file is moved to a new unique
                        // name instead, which becomes the detector's file from then on.
                        try { if (tmpFile.Exists && fi.Exists) fi.Delete(); }
                        catch (Exception)
                        { fileName = det.CreateUniqueFilename("ALL_PARAMS", _FolderForAllParamDump, "csv"); }

                        if (tmpFile.Exists)
                        {
                            try {
                                tmpFile.MoveTo(fileName);
                                _captureAllParamsFilename[det] = fileName;
                            }
                            catch (Exception) { }
                        }

                        // After the first successful commit, later captures append columns to this
                        // file.
                        if (_captureParamState[det] == CaptureAllParamsState.fileCreatedSuccessfully)
                            _captureParamState[det] = CaptureAllParamsState.reopenStream;

                        DateTime dt = DateTime.Now;
                        dt = dt.AddMilliseconds(_captureTimeInterval);
                        // Starts a new file when the next capture would fall on another day: with
                        // a 60-minute interval, a commit at 23:30 looks ahead to 00:30, so the
                        // next tick creates a new CSV.
                        if ((dt.Day != DateTime.Now.Day) && (_createNewFileEveryDay))
                            _captureParamState[det] = CaptureAllParamsState.createFile;
                    }
                }

                if (AllDataReceived != null)
                    AllDataReceived(this);
                _logAllStatus = Status.Running;
                // Clears the last-page flags of all detectors, not only this one.
                _lastPageReceived.Clear();
                _captureParamOK = false;
            }
        }

        /// <summary>
        /// Closes the writer but keeps its key mapped to null so the next capture reopens the .tmp
        /// file.
        /// </summary>
        private void CloseOutputStream(Detector det)
        {
            _streamWriter[det].Close();
            _streamWriter[det].Dispose();
            _streamWriter[det] = null;
        }

        /// <summary>
        /// Closes the reader, keeping its key mapped to null so the next capture reopens the CSV.
        /// </summary>
        private void CloseInputStream(Detector det)
        {
            _streamReader[det].Close();
            _streamReader[det].Dispose();
            _streamReader[det] = null;
        }

        #endregion
    }
}
