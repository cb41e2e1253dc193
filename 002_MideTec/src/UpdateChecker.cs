/*
 * Checks a remote version list in the background and, when it names a newer build for this
 * customer, asks the host whether to fetch the installer and then downloads it.
 * CreateUpdateChecker hands out one shared instance, and CheckForUpdate starts a BackgroundWorker
 * whose DoWork runs CheckForUpdateOnce with the stored URL. That method downloads the version file
 * uncached into the local application-data folder, parses it, and compares each entry against the
 * executing assembly's version. downloadFromWeb serves both downloads, buffering the body in
 * memory, raising ProgUpdateEvent and recording connectivity in _connected. Every event is raised
 * on the worker thread.
 */
using System;
using System.Reflection;
using System.ComponentModel;
using System.Net;
using System.IO;
using System.Collections.Generic;
using System.Net.Cache;

namespace MideTec
{
    public class UpdateChecker
    {
        private BackgroundWorker _worker;

        private static UpdateChecker _updateCheckerInstance;
        private string _versionFileURL;

        /// <summary>
        /// Running byte count and the byte count at which the next progress event is due, both
        /// updated in downloadFromWeb.
        /// </summary>
        private int _feedbackPosition = 0;
        private int _guiNeedsUpdate = 0;

        /// <summary>
        /// When true the check is silent: NO_NEW_VERSION and NO_CONNECTIVITY feedback are not
        /// raised.
        /// </summary>
        bool _autostart = true;
        /// <summary>
        /// Becomes true once a response arrives and false on a WebException; it stays false until
        /// the first download.
        /// </summary>
        bool _connected = false;

        public bool Connected
        {
            get { return _connected; }
        }

        private bool _newDETSoftDownloaded = false;
        public bool NewDETSoftDownloaded
        {
            get { return _newDETSoftDownloaded; }
        }

        /// <summary>
        /// Compared with the second field of each version-file line, so only lines carrying this
        /// value are considered.
        /// </summary>
        const int CustomerID = 1;

        /// <summary>
        /// Returns the same instance on every call, so a URL passed after the first call is
        /// ignored.
        /// </summary>
        public static UpdateChecker CreateUpdateChecker(string versionFileURL)
        {
            if (_updateCheckerInstance == null)
            {
                _updateCheckerInstance = new UpdateChecker(versionFileURL);
            }
            return _updateCheckerInstance;
        }


        private UpdateChecker(string versionFileURL)
        {
            _versionFileURL = versionFileURL;
        }


        /// <summary>
        /// Clearing _worker here is what lets CheckForUpdate start a new run; the completion
        /// arguments, including any error thrown in DoWork, are not examined.
        /// </summary>
        void _worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            _worker.Dispose();
            // Mono raises no Disposed for a BackgroundWorker, so the next check could not start.
            _worker = null;
        }

        /// <summary>
        /// Records the mode and starts a run only if none is in progress; a call during a running
        /// check only changes _autostart for that check.
        /// </summary>
        public void CheckForUpdate(bool Autostart)
        {
            _autostart = Autostart;
            if (_worker == null)
            {
                LaunchThread();
            }
        }

        /// <summary>
        /// The URL travels as the worker argument and is read back from e.Argument in
        /// _UpdateThread.
        /// </summary>
        private void LaunchThread()
        {
            //start
            _worker = new BackgroundWorker();
            _worker.WorkerSupportsCancellation = true;
            _worker.DoWork += new DoWorkEventHandler(_UpdateThread);
            _worker.Disposed += new EventHandler(_worker_Disposed);
            _worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(_worker_RunWorkerCompleted);
            _worker.RunWorkerAsync(_versionFileURL);
        }

        void _worker_Disposed(object sender, EventArgs e)
        {
            _worker = null;
        }


        /// <summary>
        /// percentage runs from 5 to 95 while data arrives and is 100 at the end; remainder is an
        /// estimate of seconds left.
        /// </summary>
        public delegate void ProgressUpdateDelegate(object sender, int percentage, int remainder);
        public event ProgressUpdateDelegate ProgUpdateEvent;
        
        public delegate void NewDETSoftDownloadCompleteDelegate(object sender, string installerFilenameFullPath);
        public event NewDETSoftDownloadCompleteDelegate NewDETSoftDownloadComplete;


        void _UpdateThread(object sender, DoWorkEventArgs e)
        {
            string file = (string)e.Argument;
            CheckForUpdateOnce(file);
        }

        void CheckForUpdateOnce(string versionFile)
        {

            // Splits the URL into directory prefix and file name because downloadFromWeb takes
            // them separately, e.g. a/b/list.txt gives a/b/ and list.txt.
            string filename = Path.GetFileName(versionFile);
            string URL_pre = versionFile.Substring(0, versionFile.Length - filename.Length);

            // The version list bypasses caches so a stale copy isn't read; if it fails, nothing
            // more is reported here beyond what downloadFromWeb raised.
            if (downloadFromWeb(URL_pre, filename, Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + Path.DirectorySeparatorChar, false))
            {
                StreamReader sr = new StreamReader(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + Path.DirectorySeparatorChar + filename);
                List<String> lines = new List<String>();
                while (!sr.EndOfStream)
                {
                    lines.Add(sr.ReadLine());
                }
                sr.Close();
                sr.Dispose();
                // Expected '|' fields: 0 contains DET-Soft, 1 the customer number, 2 a dotted
                // four-part version, 4 the download base URL and 5 the installer file name; field
                // 3 isn't read.
                foreach (string line in lines)
                {
                    if (line.Contains("DET-Soft"))
                    {
                        string[] tokens = line.Split(new char[] { '|' });
                        string[] nums = tokens[2].Split(new char[] { '.' });
                        int CustomerNumber = Convert.ToInt32(tokens[1]);
                        if (CustomerID == CustomerNumber)
                        {
                            if (Assembly.GetExecutingAssembly().GetName().Version.Major < Convert.ToInt32(nums[0]) ||
                                (Assembly.GetExecutingAssembly().GetName().Version.Major == Convert.ToInt32(nums[0]) && (
                                Assembly.GetExecutingAssembly().GetName().Version.Minor < Convert.ToInt32(nums[1]) ||
                                (Assembly.GetExecutingAssembly().GetName().Version.Minor == Convert.ToInt32(nums[1]) && (
                                Assembly.GetExecutingAssembly().GetName().Version.Build < Convert.ToInt32(nums[2]) ||
                                (Assembly.GetExecutingAssembly().GetName().Version.Build == Convert.ToInt32(nums[2]) &&
                                Assembly.GetExecutingAssembly().GetName().Version.Revision < Convert.ToInt32(nums[3])))))))
                            {
                                if (UpdateAvailable != null)
                                {
                                    // The handler's return value is the consent to download; with
                                    // several handlers, Invoke yields only the last one's result.
                                    if (UpdateAvailable.Invoke(this, UpdateCheckResult.NEW_VERSION))
                                    {
                                        string tempFolder = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + Path.DirectorySeparatorChar;
                                        // The installer may come from cache and lands in the same
                                        // application-data folder as the version list.
                                        if (downloadFromWeb(tokens[4], tokens[5], tempFolder, true))
                                        {
                                            if (NewDETSoftDownloadComplete != null)
                                            {
                                                NewDETSoftDownloadComplete.Invoke(this, tempFolder + tokens[5]);
                                            }
                                            _newDETSoftDownloaded = true;
                                        }
                                    }
                                }
                                // Returns after the first newer matching entry whether or not it
                                // was downloaded, so no NO_NEW_VERSION feedback follows.
                                return;
                            }
                        }
                    }
                }
                
                // Reached only when no line offered a newer version for this customer.
                if (UpdateFeedback != null && !_autostart)
                {
                    UpdateFeedback.Invoke(this, UpdateCheckResult.NO_NEW_VERSION);
                }
            }
        }


        public enum UpdateCheckResult : byte { NO_CONNECTIVITY, NEW_VERSION, NO_NEW_VERSION };
        public delegate void UpdateFeedbackDelegate(object sender, UpdateCheckResult result);
        public event UpdateFeedbackDelegate UpdateFeedback;

        /// <summary>
        /// Unlike UpdateFeedback this returns bool; CheckForUpdateOnce downloads only when it
        /// returns true.
        /// </summary>
        public delegate bool UpdateAvailableDelegate(object sender, UpdateCheckResult result);
        public event UpdateAvailableDelegate UpdateAvailable;


        private bool downloadFromWeb(string URL, string File, string TargetFolder, bool allowCache)
        {
            try
            {
                // Resolves the target folder to an absolute path ending in a separator, using the
                // current directory when the folder is empty.
                string baseFolder = Path.GetFullPath(string.IsNullOrEmpty(TargetFolder) ? "." : TargetFolder);
                if (!baseFolder.EndsWith(Path.DirectorySeparatorChar.ToString()))
                {
                    baseFolder += Path.DirectorySeparatorChar;
                }
                // Rejects the request when the combined path resolves outside the base folder,
                // e.g. for a file name with parent-directory steps.
                string targetPath = Path.GetFullPath(Path.Combine(baseFolder, TargetFolder + File));
                if (!targetPath.StartsWith(baseFolder, StringComparison.OrdinalIgnoreCase))
                {
                    return false;
                }
                byte[] buf = new byte[0];
                // URL must end with a separator, since the file name is appended directly.
                WebRequest request = WebRequest.Create(URL + File);
                if (!allowCache)
                {
                    HttpRequestCachePolicy policy = new HttpRequestCachePolicy(HttpRequestCacheLevel.NoCacheNoStore);
                    request.CachePolicy = policy;
                }
                WebResponse reply = request.GetResponse();
                _connected = true;
                Stream stream = reply.GetResponseStream();
                byte[] temp = new byte[1024];
                // ContentLength is -1 when unknown; grade is then not positive and only the final
                // 100 % event fires.
                int grade = (int)reply.ContentLength;
                MemoryStream ms = new MemoryStream();
                DateTime tick = DateTime.Now;
                while (true)
                {
                    int actualDownloaded = stream.Read(temp, 0, temp.Length);
                    // no data left
                    if (actualDownloaded == 0)
                    {

                        if (ProgUpdateEvent != null)
                        {
                            ProgUpdateEvent.Invoke(this, 100, 0);                            
                        }
                        break;
                    }

                    ms.Write(temp, 0, actualDownloaded);

                    //while download is runnint, prepare feedback value
                    if (ProgUpdateEvent != null)
                    {
                        _feedbackPosition += actualDownloaded;
                        if (_feedbackPosition > _guiNeedsUpdate)
                        {
                            if (grade > 0)
                            {

                                // With a 400000-byte body, grade/40 is 10000, so events come about
                                // every 10000 bytes; at 200000 bytes the percentage is 5 +
                                // 90*200000/400000 = 50.
                                _guiNeedsUpdate = _feedbackPosition + grade/40;    //update the progress bar every 2.5 %
                                int progPercentage = 5 + 90 * _feedbackPosition/grade;      //goes from 5 to 95 - starting and ending with some void, so that the gui doesn't have to cope with borders
                                if (_feedbackPosition > 0)
                                {
                                    //do thit to secure we will not devide by 0 ever
                                    int progRemainder = (int)(DateTime.Now - tick).TotalSeconds * (grade - _feedbackPosition) / _feedbackPosition;
                                    // Remainder is elapsed whole seconds scaled by remaining over
                                    // received bytes: 10 s for 200000 of 400000 bytes gives 10 s
                                    // left.
                                    ProgUpdateEvent.Invoke(this, progPercentage, progRemainder);
                                }
                            }
                        }
                    }
                }
                // The whole body is held in memory and written to disk only after the stream ends,
                // so a transfer that fails midway writes no file.
                buf = ms.ToArray();
                stream.Close();
                ms.Close();
                // FileMode.Create overwrites any earlier file of the same name.
                FileStream fs = new FileStream(TargetFolder + File, FileMode.Create);
                fs.Write(buf, 0, buf.Length);
                fs.Close();
                return true;
            }
            catch (WebException)
            {
                // Lost connectivity is reported only on checks not flagged autostart; either way
                // _connected drops to false.
                if (UpdateFeedback != null && !_autostart)
                {
                    UpdateFeedback.Invoke(this, UpdateCheckResult.NO_CONNECTIVITY);
                }
                _connected = false;
                return false; // website absent
            }
            catch (Exception)
            {
                // Any other failure, such as a file-access error, returns false without feedback.
                return false; //problem (e.g. file open)
            }
        }


    }

}
