/*
 * Manages firmware updates for the PODs of a cloud device. A Windows Forms dialog lists firmware
 * files on an FTP server and lets the user upload local files there. It then updates every checked
 * POD row in a grid, one row at a time. Loading asks for FTP credentials until a listing succeeds
 * or the user cancels, then fills the file list and the grid from the device. Start picks the
 * single selected server file and fires a timer. Each tick runs one step of a state machine kept
 * in _currentState, reading the latest JSON message that long polling of the "_log" dataport left
 * in _jObj. Those messages also reschedule the timer, so POD reports as well as timeouts drive the
 * steps, and each status shown is kept per POD for later viewing.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using MideTec.Properties;
using LorbeTec;
using TelmeTro;
using IxviRen;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace MideTec
{
    public partial class CDFWUpdate : Form
    {
        /// <summary>
        /// Steps of the per-POD update; TimerExpired switches on the current one and assigns the
        /// next one directly.
        /// </summary>
        [Flags]
        private enum PODFotaStates : byte
        {
            None                    = 0x00,
            writeUploadCommand      = 0x01,
            attachToLogDataport     = 0x02,
            ftpWaitGetOK            = 0x03,
            waitResetSwap           = 0x04,
            readFWStream            = 0x05,
            waitCompleteAndValid    = 0x06,
            resultOK                = 0x07,
            moveToNextPod           = 0x08,
            abort                   = 0x09,
            allDone                 = 0x0A,
            statusIdle              = 0x0B,
        }

        private enum NextFOTAPODReason : byte
        {
            NotSet      = 0x00,
            Complete    = 0x01,
            Abort       = 0x02,
        }

        /// <summary>
        /// A "podFota" JSON object held as text; ExtractFotaTokenContent leaves a field null when
        /// its key is absent, and CompileOutputString skips the null fields.
        /// </summary>
        private struct FotaTokenContent
        {
            public string target;
            public string state;
            public string result;
            public string missed;
            public string mCycl;
            public string total;
        }
        
        /// <summary>
        /// Locked only while ReceiveAndCopyLogDataportUpdate copies an incoming long-poll message.
        /// </summary>
        private readonly Object _padlock;

        private CloudDevice _dev;

        /// <summary>
        /// GetRemoteFiles replaces this on every credentials attempt; the last one serves all later
        /// listings and uploads.
        /// </summary>
        FTPClient _ftpClient;

        private List<Dataport> _dataportList;

        /// <summary>
        /// List entry meaning "go up one folder": double clicking it removes the last path segment
        /// instead of adding one.
        /// </summary>
        private string _directoryUp;

        /// <summary>
        /// Folder segments from the server root to the folder shown; GetPath joins them, e.g.
        /// ["fw", "v2"] gives "/fw/v2".
        /// </summary>
        private List<string> _remotePath;
        
        public MideTecSettings _dsAppSettings;

        /// <summary>
        /// Grid row of the POD being updated; UpdateColumn writes to this row, while
        /// BeginPODFWUpload and MoveToNextPOD move it to other checked rows.
        /// </summary>
        private int _nRowIndexOfCurrentFOTAPOD;

        /// <summary>
        /// Every expiry runs TimerExpired, so ExpireNow and ExpireIn are how the state machine
        /// schedules its next step.
        /// </summary>
        private SelbeFenTimer _timer;

        private bool _processUpload;
        
        private String _fwFileName;

        private DateTime _firstWaitCompleteAndValidMessage;

        private TimeSpan _timeout30Sec;
        private TimeSpan _timeout2Min;
        private TimeSpan _timeout5Min;
        private TimeSpan _timeout10Min;
        private TimeSpan _timeout11Min;
        private TimeSpan _timeout20Min;
        private TimeSpan _timeout30Min;

        private PODFotaStates _nextStateMustBe;

        /// <summary>
        /// State of the update run; None makes the switch do nothing, but such a tick still
        /// reschedules itself through the default expiry.
        /// </summary>
        private PODFotaStates _currentState;

        private NextFOTAPODReason _FOTAResult;

        /// <summary>
        /// Moment waitCompleteAndValid first saw the POD still streaming or waiting;
        /// DateTime.MaxValue means not stamped yet, and writeUploadCommand and abort reset it to
        /// that.
        /// </summary>
        private DateTime _timestamp;

        private string _copyOfCloudMessage;

        /// <summary>
        /// Value of the "time" key in the last log message that had one; device reports are shown
        /// with it in the TimeStamp column.
        /// </summary>
        private string _BS2TimeStamp;

        /// <summary>
        /// Set while a tick runs, so that a tick arriving meanwhile returns at once.
        /// </summary>
        private bool _inTimer;

        /// <summary>
        /// When true, an incoming log message does not reschedule the timer; every tick clears it
        /// again.
        /// </summary>
        private bool _muteLongPollTimerTrigger;

        /// <summary>
        /// Last parsed log message, written by the long-poll callback and read by each tick; it is
        /// not cleared after reading, so later ticks see the same content until a newer message
        /// parses.
        /// </summary>
        private JObject _jObj;

        /// <summary>
        /// Per-POD status lines, each a "MM/dd HH:mm:ss" time, a tab and the status text, shown by
        /// double clicking a row.
        /// </summary>
        private Dictionary<CloudPOD, List<string>> _messageHistory;


        public CDFWUpdate(CloudDevice dev, MideTecSettings settings)
        {
            InitializeComponent();

            _padlock = new Object();

            _jObj = null;

            // MaxValue marks the waitCompleteAndValid stamp as unset.
            _timestamp = DateTime.MaxValue;

            _dsAppSettings = settings;
            _dev = dev;

            _processUpload = false;
            _inTimer = false;
            _muteLongPollTimerTrigger = false;
            _messageHistory = new Dictionary<CloudPOD, List<string>>();
            _copyOfCloudMessage = string.Empty;
            _BS2TimeStamp = null;
            _FOTAResult = NextFOTAPODReason.NotSet;
            _nextStateMustBe = PODFotaStates.None;
            _currentState = PODFotaStates.None;
            _firstWaitCompleteAndValidMessage = DateTime.MaxValue;

            _timeout30Sec = new TimeSpan(0, 0, 30);

            _timeout2Min = new TimeSpan(0, 2, 0);

            _timeout5Min = new TimeSpan(0, 5, 0);

            _timeout10Min = new TimeSpan(0, 10, 0);
            _timeout11Min = new TimeSpan(0, 11, 0);
            _timeout20Min = new TimeSpan(0, 20, 0);

            _timeout30Min = new TimeSpan(0, 30, 0);

            listViewFTPServer.View = View.List;
            listViewFTPServer.DoubleClick += ListViewFTPServer_DoubleClick;
            this.Load += new EventHandler(CDFWUpdate_Load);

            _directoryUp = "[..]";

            _dataportList = new List<Dataport>();

            // The timer is tied to TimerExpired here; Start's ExpireNow and each message with a
            // "time" key make it fire.
            _timer = new SelbeFenTimer(TimerExpired);

            // BeginPODFWUpload and MoveToNextPOD read Cells[0] as this check box, so it must stay
            // the first column.
            var cb = new DataGridViewCheckBoxColumn(false);
            var idx = dgvPODList.Columns.Add(cb);
            dgvPODList.Columns[idx].Name = "CheckBox";
            dgvPODList.Columns[idx].Width = 20;
            
            // Column order must match the seven widths in DgvPODList_Resize; rows put the POD's
            // Alias in the UID column, which statusIdle compares with the reported target.
            dgvPODList.Columns.Add("Name", "Name");
            dgvPODList.Columns.Add("UID", "UID");
            dgvPODList.Columns.Add("FWVer", "Ver");
            dgvPODList.Columns.Add("FWRev", "Rev");
            dgvPODList.Columns.Add("DateTime", "TimeStamp");
            dgvPODList.Columns.Add("Status", "Status");
            dgvPODList.AllowUserToAddRows = false;
            dgvPODList.Resize += DgvPODList_Resize;
            dgvPODList.RowHeadersVisible = false;
        }

        private void CDFWUpdate_Load(object sender, EventArgs e)
        {
            // Only the Ok status leads to the FTP login and listing; any other status goes
            // straight on to filling the grid.
            var start = _dev.StartFWUploadManager();

            listViewFTPServer.Items.Clear();

            if (start == CloudDevice.FWUploadManagerStatus.Ok)
            {
                List<string> remoteFiles = null;
                var ret = CredentialsStatus.Cancel;
                // GetRemoteFiles returns Retry after a failed listing when the user chose Retry,
                // so the credentials dialog repeats until a listing works or the user cancels.
                do
                {
                    ret = GetRemoteFiles(ref remoteFiles);
                }
                while (ret == CredentialsStatus.Retry);
                if (remoteFiles != null && ret == CredentialsStatus.OK)
                {
                    // Browsing starts at the server root, with no path segments.
                    _remotePath = new List<string>();
                    foreach (var file in remoteFiles)
                    {
                        listViewFTPServer.Items.Add(file);
                    }
                }
                else
                {
                    MessageBox.Show("Unable to proceed", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    Close();
                    return;
                }
            }

            // PODs that the device adds after this point get rows through _dev_ResourceAdded.
            _dev.ResourceAdded += _dev_ResourceAdded;
            _dev.ResourceRemoved += _dev_ResourceRemoved;

            if((_dev.PODs != null) && (_dev.PODs.Count > 0))
            {
                foreach (var pod in _dev.PODs)
                {
                    var p = pod as CloudPOD;
                    // Each row's Tag carries its CloudPOD for the update steps; the check box
                    // starts unchecked, so nothing is updated until the user checks rows.
                    var n = dgvPODList.Rows.Add(false, p.name, p.Alias, p.FWVersion, p.FWRevision);
                    dgvPODList.Rows[n].Tag = p;
                }
            }

            _dev.getDataports();

            AdjustControlsSize();
        }

        /// <summary>
        /// Fills the dialog with the saved username and password; the result holds the username
        /// first and the password second, taken from the dialog on OK.
        /// </summary>
        private string[] GetUsernameAndPassword()
        {
            string s1 = Resources.String513, s2 = Resources.String514;
            using (frmUsernamePassword frm = new frmUsernamePassword(s1, s2, _dsAppSettings.FirmwareFTPServerUsername, _dsAppSettings.FirmwareFTPServerPassword, "OK", "Cancel"))
            {
                frm.Icon = Resources.key;
                frm.Text = "Enter FTP Server Credentials";
                if (frm.ShowDialog() == DialogResult.OK)
                {
                    return new string[] { frm.Username, frm.Password };
                }
                else
                    return new string[] { "", "" };
            }
        }

        /// <summary>
        /// Connect to the remote server
        /// </summary>
        /// <param name="remoteFiles">A list of files that exist on the remote server.</param>
        /// <returns>Retry(2) if invalid credentials, Cancel(1) if the user hit cancel, OK(0) when the password is correct.</returns>
        private CredentialsStatus GetRemoteFiles(ref List<string> remoteFiles)
        {
            var creds = GetUsernameAndPassword();
            if(creds == null)
            {
                return CredentialsStatus.Cancel;
            }
            {
                // A new client for each attempt, built from the configured server URL and the
                // entered credentials.
                _ftpClient = new FTPClient(_dsAppSettings.FirmwareFTPServerURL,
                    creds[0], creds[1], false);

                try
                {
                    // Any exception from the listing is treated as wrong credentials in the catch
                    // below.
                    remoteFiles = _ftpClient.DirectoryListing();

                    // Use these credentials again.
                    _dsAppSettings.FirmwareFTPServerUsername = string.Copy(creds[0]);
                    _dsAppSettings.FirmwareFTPServerPassword = string.Copy(creds[1]);
                    // Saving comes after the listing succeeds, so credentials that failed are not
                    // stored.
                    _dsAppSettings.Save();
                }
                catch
                {
                    // Retry makes CDFWUpdate_Load ask for credentials again; Cancel makes it close
                    // the dialog.
                    if (MessageBox.Show("Invalid Credentials", "Error", MessageBoxButtons.RetryCancel, MessageBoxIcon.Error) == DialogResult.Retry)
                    {
                        return CredentialsStatus.Retry;
                    }
                    else
                        return CredentialsStatus.Cancel;
                }
                return CredentialsStatus.OK;
            }
        }

        private enum CredentialsStatus : byte
        {
            OK      = 0x00,
            Cancel  = 0x01,
            Retry   = 0x02,
        }

        private void _dev_ResourceRemoved(object sender, Dataport rid)
        {
        }

        /// <summary>
        /// Adds a row for a POD the device reports, with the same cell layout and Tag as the rows
        /// added in CDFWUpdate_Load.
        /// </summary>
        private void _dev_ResourceAdded(object sender, Dataport rid)
        {
            var p = rid as CloudPOD;
            var n = dgvPODList.Rows.Add(false, p.name, p.Alias, p.FWVersion, p.FWRevision);
            dgvPODList.Rows[n].Tag = p;
        }


        /// <summary>
        /// Double clicking a name adds it as a folder segment, double clicking "[..]" removes the
        /// last segment, and the list is then reloaded for the new path.
        /// </summary>
        private void ListViewFTPServer_DoubleClick(object sender, EventArgs e)
        {
            ListView l = sender as ListView;
            ListViewItem sel = l.SelectedItems[0];

            if(string.Compare(sel.Text, _directoryUp) == 0)
            {
                // At the root there is nothing to remove, so "[..]" leaves the path unchanged.
                if (_remotePath.Count > 0)
                    _remotePath.RemoveAt(_remotePath.Count - 1);
            }
            else
            {
                _remotePath.Add(sel.Text);
            }

            UpateListBoxWithRemoteFiles(l);
        }

        /// <summary>
        /// Clears the list and fills it from the folder given by _remotePath; "[..]" appears only
        /// below the root, and each entry shows only the text after its last '/', e.g.
        /// "fw/v2/POD.txt" is shown as "POD.txt".
        /// </summary>
        private void UpateListBoxWithRemoteFiles(ListView lv)
        {
            List<string> fileList = _ftpClient.DirectoryListing(GetPath(_remotePath));
            lv.Clear();

            if (_remotePath.Count > 0)
                lv.Items.Add(_directoryUp);

            foreach (string file in fileList)
            {
                string[] ss = file.Split('/');

                lv.Items.Add(ss[ss.Length - 1]);
            }
        }

        /// <summary>
        /// Puts a '/' before each segment, so ["fw", "v2"] gives "/fw/v2"; with no segments the
        /// callers' own "/" + name yields "/POD.txt".
        /// </summary>
        private string GetPath(List<string> list)
        {
            StringBuilder sb = new StringBuilder();
            foreach(string s in list)
            {
                sb.Append("/");
                sb.Append(s);
            }
            return sb.ToString();
        }

        private void btnUploadFTP_Click(object sender, EventArgs e)
        {
            MideTecSettings _s = (MideTecSettings)MideTecSettings.Synchronized(_dsAppSettings);

            if (_dsAppSettings.FirmwarePath == string.Empty)
            {
                Assembly a = Assembly.GetExecutingAssembly();
                DirectoryInfo di = new DirectoryInfo(Path.Combine(Path.GetDirectoryName(a.Location), "Firmware"));
                if (!di.Exists)
                {
                    var p = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
                }
            }

            // The dialog's file filter comes from the application resources.
            var filters = Resources.String416;

            using (OpenFileDialog frm = new OpenFileDialog())
            {
                frm.Title = "Select Firmware File(s) to Upload to FTP Server";
                frm.Multiselect = true;
                frm.Filter = filters;

                if (frm.ShowDialog() == DialogResult.OK)
                {
                    // Keeps only the chosen paths that still exist on disk.
                    var nw = new List<String>();
                    foreach (var s in frm.FileNames)
                    {
                        if (File.Exists(s))
                        {
                            nw.Add(s);
                        }
                    }

                    foreach (var file in nw)
                    {
                        try
                        {
                            var newFileName = GetPath(_remotePath) + "/" + Path.GetFileName(file);

                            // Uploads into the folder now shown, under the local file name; a
                            // failed upload shows its message and the remaining files are still
                            // tried.
                            _ftpClient.UploadFile(file, GetPath(_remotePath) + "/" + Path.GetFileName(file));
                            
                            // The list gets the bare name, matching how
                            // UpateListBoxWithRemoteFiles shows entries.
                            listViewFTPServer.Items.Add(Path.GetFileName(file));
                        }
                        catch (Exception exc)
                        {
                            MessageBox.Show(exc.Message, "Error during FTP upload!");
                        }
                    }
                }
            }
        }

        private void btnStart_Click(object sender, EventArgs e)
        {
            // Row search starts at the top; BeginPODFWUpload then moves the index to the first
            // checked row.
            _nRowIndexOfCurrentFOTAPOD = 0;

            if(listViewFTPServer.SelectedItems.Count != 1)
            {
                MessageBox.Show("Please select ONE firmware file\n" +
                        "that you want to upload into the POD",
                        "Error", MessageBoxButtons.OK);
                return;
            }
            // The POD gets the path the file has on the server, without the leading "/", e.g.
            // "fw/v2/POD.txt".
            _fwFileName = (GetPath(_remotePath) + "/" + listViewFTPServer.SelectedItems[0].Text).Substring(1);
            // Starting at attachToLogDataport sets up long polling before the first upload
            // command, so replies to that command can be received.
            _currentState = PODFotaStates.attachToLogDataport;
            // Runs the first step at once instead of waiting for a scheduled expiry.
            _timer.ExpireNow();
        }

        /// <summary>
        /// Runs one step of the update per tick: it reads the "podFota" and "ftpGet" parts of the
        /// last log message, acts on _currentState and schedules the next tick. A state that sets
        /// no expiry of its own falls back to the short default at the end. A log message with a
        /// "time" key can bring the tick forward to 250 ms.
        /// </summary>
        private void TimerExpired(object state)
        {
            // prevent reentry
            if (_inTimer)
                return;

            // Cleared in the finally block, so an exception in a step cannot leave the guard set.
            _inTimer = true;

            // Either token stays null when no message has arrived yet or the last message lacks
            // that key.
            JToken cmdResult = null;
            JToken fotaObj = null;
            try
            {
                if (_jObj != null)
                {
                    _jObj.TryGetValue("podFota", out fotaObj);
                    _jObj.TryGetValue("ftpGet", out cmdResult);
                }
            }
            catch (Exception)
            {
            }
            // Allows message-driven ticks again at every step.
            _muteLongPollTimerTrigger = false;

            // Shows whether this step chose its own next expiry; when it did not, the default
            // expiry at the end applies.
            bool expiry_is_set = false;

            try
            {
                // A tick that races the dialog's closing finds no rows and ends here.
                var pod = (dgvPODList.Rows[_nRowIndexOfCurrentFOTAPOD].Tag as CloudPOD);
                switch (_currentState)
                {
                    case PODFotaStates.attachToLogDataport:
                        // Long polling is attached first so that replies to the upload command
                        // reach ReceiveAndCopyLogDataportUpdate; the default tick then runs
                        // writeUploadCommand.
                        CloudDevice.ReceiveAndDispatchLongPollInfoDelegate logdel = ReceiveAndCopyLogDataportUpdate;

                        _dev.BeginLongPolling("_log", logdel);

                        _currentState = PODFotaStates.writeUploadCommand;
                        break;

                    case PODFotaStates.writeUploadCommand:
                        // Sends the command to the first checked row at or after the current
                        // index; when no such row exists the run ends in allDone.
                        if (BeginPODFWUpload(_nRowIndexOfCurrentFOTAPOD))
                        {
                            UpdateColumn("Status", "Upload Command written to _input Dataport");
                            UpdateColumn("DateTime", DateTime.Now.ToString("dd.MM.yy HH:mm:ss"));

                            _currentState = PODFotaStates.ftpWaitGetOK;
                            _timestamp = DateTime.MaxValue;
                            // Waits up to 20 minutes for the ftpGet reply; a log message arriving
                            // sooner brings the check forward.
                            _timer.ExpireIn(_timeout20Min);
                            expiry_is_set = true;
                        }
                        else
                        {
                            _currentState = PODFotaStates.allDone;
                        }
                        break;

                    case PODFotaStates.ftpWaitGetOK:
                        // An ftpGet reply decides by its result: "ok" goes to waitResetSwap and
                        // "File Wrong Error" aborts in 30 seconds; any other result leaves the
                        // state and expiry unchanged, so the default tick checks again.
                        if (cmdResult != null)
                        {
                            JObject jObjCmdRes = JObject.Parse(cmdResult.ToString());
                            var r = "ftpGet: " + jObjCmdRes.SelectToken("result").ToString();
                            if (jObjCmdRes.SelectToken("result").ToString() == "ok")
                            {
                                UpdateColumn("Status", r);
                                UpdateColumn("DateTime", DateTime.Now.ToString("dd.MM.yy HH:mm:ss"));

                                _currentState = PODFotaStates.waitResetSwap;
                                _timer.ExpireIn(_timeout20Min);
                                expiry_is_set = true;
                            }
                            else if (jObjCmdRes.SelectToken("result").ToString() == "File Wrong Error")
                            {
                                UpdateColumn("Status", r);
                                UpdateColumn("DateTime", DateTime.Now.ToString("dd.MM.yy HH:mm:ss"));
                                _currentState = PODFotaStates.abort;
                                _timer.ExpireIn(_timeout30Sec);
                                expiry_is_set = true;
                            }
                        }
                        else if (fotaObj != null)
                        {
                            // With no ftpGet part but a podFota report of streaming or of the
                            // reset swap, the ftpGet reply was missed and the step jumps ahead to
                            // readFWStream; any other report keeps waiting here.
                            var fotaResult = ExtractFotaTokenContent(fotaObj);

                            if (fotaResult.state.Contains("read FW stream") || fotaResult.state.Contains("wait reset swap"))
                            {
                                _currentState = PODFotaStates.readFWStream;
                            }

                            UpdateColumn("Status", CompileOutputString(fotaResult) + " (missed ftpGet)");
                            UpdateColumn("DateTime", _BS2TimeStamp);

                            {
                                _timer.ExpireIn(_timeout20Min);
                                expiry_is_set = true;
                            }
                        }
                        else
                        {
                            // With neither part in the last message the wait has failed, and the
                            // abort runs on the default tick.
                            UpdateColumn("Status", "ftpGet 'ok' or swap not received, move on to next POD");
                            UpdateColumn("DateTime", DateTime.Now.ToString("dd.MM.yy HH:mm:ss"));
                            _currentState = PODFotaStates.abort;
                        }
                        break;

                    case PODFotaStates.waitResetSwap:
                        if (fotaObj != null)
                        {
                            // Any podFota report renews the 20-minute wait; a state naming
                            // streaming, idle or the reset swap moves on to readFWStream.
                            var fotaResult = ExtractFotaTokenContent(fotaObj);

                            if (fotaResult.state.Contains("read FW stream") || fotaResult.state.Contains("idle") || fotaResult.state.Contains("wait reset swap"))
                            {
                                _currentState = PODFotaStates.readFWStream;
                            }

                            UpdateColumn("Status", CompileOutputString(fotaResult));
                            UpdateColumn("DateTime", _BS2TimeStamp);
                            _timer.ExpireIn(_timeout20Min);
                            expiry_is_set = true;
                        }
                        else
                        {
                            // No podFota part means the reset swap was never reported, so the POD
                            // is aborted on the default tick.
                            UpdateColumn("Status", "Timeout, 'wait reset swap' not received, abort and move to next POD");
                            UpdateColumn("DateTime", DateTime.Now.ToString("dd.MM.yy HH:mm:ss"));

                            _currentState = PODFotaStates.abort;
                        }
                        break;

                    case PODFotaStates.readFWStream:
                        if (fotaObj != null)
                        {
                            // Shows each progress report; "wait complete and valid" or "idle"
                            // moves on, and with no podFota part nothing is set, so the default
                            // short tick checks again.
                            var fotaResult = ExtractFotaTokenContent(fotaObj);

                            UpdateColumn("Status", CompileOutputString(fotaResult));
                            UpdateColumn("DateTime", _BS2TimeStamp);

                            if (fotaResult.state.Contains("wait complete and valid") ||
                                fotaResult.state.Contains("idle"))
                            {
                                _currentState = PODFotaStates.waitCompleteAndValid;
                            }

                            _timer.ExpireIn(_timeout20Min);
                            expiry_is_set = true;
                        }
                        break;

                    case PODFotaStates.waitCompleteAndValid:
                        if (fotaObj != null)
                        {
                            var fotaResult = ExtractFotaTokenContent(fotaObj);

                            UpdateColumn("Status", CompileOutputString(fotaResult));
                            UpdateColumn("DateTime", _BS2TimeStamp);

                            // Still streaming or waiting: the first such report stamps _timestamp,
                            // and once more than 30 minutes have passed since the stamp the POD is
                            // aborted. For example, with a stamp at 10:00, a report at 10:31
                            // aborts and one at 10:29 keeps waiting. The abort itself runs on the
                            // next tick, at most 10 minutes later.
                            if (fotaResult.state.Contains("read FW stream") || fotaResult.state.Contains("wait complete and"))
                            {
                                if (_timestamp == DateTime.MaxValue)
                                {
                                    _timestamp = DateTime.Now;
                                }
                                else if (DateTime.Now - _timeout30Min > _timestamp)
                                {
                                    _currentState = PODFotaStates.abort;
                                }

                                _timer.ExpireIn(_timeout10Min);
                                expiry_is_set = true;
                            }
                            else if (fotaResult.state.Contains("idle") || fotaResult.state.Contains("successful"))
                            {
                                // We're done so move on
                                dgvPODList.Rows[_nRowIndexOfCurrentFOTAPOD].Cells["CheckBox"].Value = false;
                                // The row was just unchecked, so MoveToNextPOD will not pick it
                                // again; the next POD starts after 30 seconds.
                                _currentState = PODFotaStates.moveToNextPod;
                                _timer.ExpireIn(new TimeSpan(0, 0, 30));
                                expiry_is_set = true;
                            }
                            else
                            {
                                // Any other state keeps waiting, up to 20 minutes, for a deciding
                                // report.
                                _timer.ExpireIn(_timeout20Min);
                                expiry_is_set = true;
                            }
                        }
                        else
                        {
                            // Moves on without an abort command; the row stays checked and can be
                            // chosen again later.
                            UpdateColumn("Status", "Timeout, 'wait complete and valid', 'read FW stream' nor 'idle' not received -> abort and move on");
                            UpdateColumn("DateTime", DateTime.Now.ToString("dd.MM.yy HH:mm:ss"));

                            _currentState = PODFotaStates.moveToNextPod;
                        }
                        break;

                    // Reached after an abort: a target containing "000000" ends this POD, a POD
                    // still streaming or validating keeps the wait, and a target containing the
                    // row's UID cell unchecks the row and moves on.
                    case PODFotaStates.statusIdle:
                        if (fotaObj != null)
                        {
                            var fotaResult = ExtractFotaTokenContent(fotaObj);

                            if (fotaResult.target.Contains("000000"))
                            {
                                UpdateColumn("Status", CompileOutputString(fotaResult));
                                UpdateColumn("DateTime", _BS2TimeStamp);
                                _currentState = PODFotaStates.moveToNextPod;
                            }
                            else if (fotaResult.state.Contains("read FW stream") || fotaResult.state.Contains("wait complete and valid"))
                            {
                                _timer.ExpireIn(_timeout20Min);
                                expiry_is_set = true;
                            }
                            else if (fotaResult.target.Contains(dgvPODList.Rows[_nRowIndexOfCurrentFOTAPOD].Cells["UID"].Value.ToString()))
                            {
                                dgvPODList.Rows[_nRowIndexOfCurrentFOTAPOD].Cells["CheckBox"].Value = false;
                                _currentState = PODFotaStates.moveToNextPod;
                            }
                        }
                        else
                        {
                            // No report arrived, so the run moves to the next row while leaving
                            // this one checked.
                            UpdateColumn("Status", "Timeout, no idle (success) after wait and complete valid -> abort and move on");
                            UpdateColumn("DateTime", DateTime.Now.ToString("dd.MM.yy HH:mm:ss"));
                            _currentState = PODFotaStates.moveToNextPod;
                            _timer.ExpireIn(_timeout11Min);
                            expiry_is_set = true;
                        }
                        break;

                    case PODFotaStates.moveToNextPod:
                        // MoveToNextPOD searches the rows after the current one and then wraps to
                        // the rows before it, skipping the current row. Rows left checked after a
                        // failure can therefore come round again.
                        if(MoveToNextPOD())
                        {
                            _currentState = PODFotaStates.writeUploadCommand;
                        }
                        else
                        {
                            _currentState = PODFotaStates.allDone;
                        }
                        break;

                    case PODFotaStates.abort:
                        // Tells the POD to abort, resets the 30-minute stamp and gives the POD up
                        // to 11 minutes to report back in statusIdle.
                        pod.UploadFirmwareSendAbort();
                        _timestamp = DateTime.MaxValue;
                        _currentState = PODFotaStates.statusIdle;
                        _timer.ExpireIn(_timeout11Min);
                        expiry_is_set = true;
                        break;

                    case PODFotaStates.allDone:
                        // Back to None: long polling stops and later ticks fall through to the
                        // default case.
                        _currentState = PODFotaStates.None;
                        _dev.EndLongPolling("_log");
                        MessageBox.Show("No more PODs to update!", "Error");
                        break;
                    default:
                        break;
                }

                if (!expiry_is_set)
                {
                    // Some default timer to keep us looping
                    _timer.ExpireIn(987);
                }
                return;
            }
            catch (Exception)
            {
                return;
            }
            finally
            {
                _inTimer = false;
            }
        }

        /// <summary>
        /// Parses the token's text again as an object and copies six keys as strings, leaving
        /// absent ones null; e.g. {"state":"idle","target":"A1"} gives state "idle", target "A1"
        /// and nulls elsewhere. TimerExpired calls Contains on state and target, so a report
        /// without them throws and ends the tick in its catch.
        /// </summary>
        private FotaTokenContent ExtractFotaTokenContent(JToken token)
        {
            JObject jLocalObj = JObject.Parse(token.ToString());

            FotaTokenContent content;
            var tgt = jLocalObj.SelectToken("target");
            content.target = null;
            if (tgt != null)
                content.target = tgt.ToString();

            var state = jLocalObj.SelectToken("state");
            content.state = null;
            if (state != null)
                content.state = state.ToString();

            var res = jLocalObj.SelectToken("result");
            content.result = null;
            if (res != null)
                content.result = res.ToString();

            var miss = jLocalObj.SelectToken("nrOfMissingFrames");
            content.missed = null;
            if (miss != null)
                content.missed = miss.ToString();

            var mCycl = jLocalObj.SelectToken("missingFrameCycles");
            content.mCycl = null;
            if (mCycl != null)
                content.mCycl = mCycl.ToString();

            var tot = jLocalObj.SelectToken("totalNrOfFrames");
            content.total = null;
            if (tot != null)
                content.total = tot.ToString();

            return content;
        }

        /// <summary>
        /// Builds a one-line status from the non-null fields, showing missed and mCycl over total;
        /// e.g. target "A", state "read FW stream", missed "3", total "200" gives "target: A state:
        /// read FW stream  3/200".
        /// </summary>
        private string CompileOutputString(FotaTokenContent content)
        {
            var ret = "";
            if (content.target != null) ret = "target: " + content.target + " ";
            if (content.state != null) ret = ret + "state: " + content.state + " ";
            if (content.result != null) ret = ret + "result: " + content.result + " ";
            if (content.missed != null & content.total != null)
                ret = ret + " " + content.missed + "/" + content.total;
            if (content.mCycl != null & content.total != null)
                ret = ret + " " + content.mCycl + "/" + content.total;
            return ret;
        }

        /// <summary>
        /// Scans from rowIndex for the first checked row whose Tag is a CloudPOD, makes it current
        /// and sends it the upload of _fwFileName; it returns false when no such row remains.
        /// </summary>
        private bool BeginPODFWUpload(int rowIndex)
        {
            for (int i = rowIndex; i < dgvPODList.Rows.Count; i++)
            {
                DataGridViewRow row = dgvPODList.Rows[i];
                CloudPOD pod = (row.Tag as CloudPOD);

                if (((bool)row.Cells[0].Value) && pod != null)
                {
                    _nRowIndexOfCurrentFOTAPOD = i;

                    pod.UploadFirmwareThroughBS2Cloud(_fwFileName);
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Long polling calls this with each "_log" update; the text is copied under _padlock and
        /// then processed.
        /// </summary>
        private void ReceiveAndCopyLogDataportUpdate(object sender, string message)
        {
            string msgLocal = "";
            lock (_padlock)
            {
                msgLocal = string.Copy(message);
            }

            CopyAndProcessCloudMessage(msgLocal);
        }

        private void CopyAndProcessCloudMessage(string msg)
        {
            JToken prop = null;
            // C# can't always parse a string containing "}" too many, so:
            int indxCBrackOpen = msg.Count(x => x == '{');
            int indxCBrackClose = msg.Count(x => x == '}');
            // Removes one trailing character for each surplus '}', e.g. 3 '{' and 4 '}' remove the
            // last character.
            if (indxCBrackOpen < indxCBrackClose)
            {
                msg = msg.Substring(0, msg.Length - (indxCBrackClose - indxCBrackOpen));
            }
            try
            {
                // A failed parse is only written to the console, and _jObj then still holds the
                // previous message.
                _jObj = JObject.Parse(msg);
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
            }
            if (_jObj != null)
            {
                _jObj.TryGetValue("time", out prop);
            }
            // Only a message with a "time" key updates the shown timestamp and brings the next
            // tick forward to 250 ms, unless muted.
            if (prop != null)
            {
                _BS2TimeStamp = prop.ToString();
                if (!_muteLongPollTimerTrigger)
                {
                    _timer.ExpireIn(SelbeFenTimer.Delay.ExpireIn250ms);
                }
            }
        }

        /// <summary>
        /// Picks the next checked row with a CloudPOD after the current one, wrapping to the top
        /// and never choosing the current row itself; e.g. with rows 0, 2 and 3 checked, current 2
        /// gives 3 and current 3 gives 0. It returns false when no other row qualifies.
        /// </summary>
        private bool MoveToNextPOD()
        {
            for (int i = _nRowIndexOfCurrentFOTAPOD + 1; i < dgvPODList.Rows.Count; i++)
            {
                DataGridViewRow row = dgvPODList.Rows[i];
                CloudPOD pod = (row.Tag as CloudPOD);

                if (((bool)row.Cells[0].Value) && pod != null)
                {
                    _nRowIndexOfCurrentFOTAPOD = i;
                    return true;
                }
            }

            for (int i = 0; i < _nRowIndexOfCurrentFOTAPOD; i++)
            {
                DataGridViewRow row = dgvPODList.Rows[i];
                CloudPOD pod = (row.Tag as CloudPOD);

                if (((bool)row.Cells[0].Value) && pod != null)
                {
                    _nRowIndexOfCurrentFOTAPOD = i;
                    return true;
                }
            }

            return false;
        }

        private delegate void WriteToCellDelegate(string colname, int row, string s);

        /// <summary>
        /// Always writes to the current row; only Status writes enter the history. Calls from a
        /// thread other than the grid's go through Invoke.
        /// </summary>
        private void UpdateColumn(string colName, string content)
        {
            CloudPOD x = dgvPODList.Rows[_nRowIndexOfCurrentFOTAPOD].Tag as CloudPOD;
            if (!_messageHistory.ContainsKey(x))
            {
                _messageHistory.Add(x, new List<string>());
            }

            if (colName == "Status")
            {
                _messageHistory[x].Add(string.Format("{0}\t{1}", DateTime.Now.ToString("MM/dd HH:mm:ss"), content));
            }

            if (dgvPODList.InvokeRequired)
            {
                WriteToCellDelegate del = WriteValueToCell;
                dgvPODList.Invoke(del, colName, _nRowIndexOfCurrentFOTAPOD, content);
            }
            else
            {
                WriteValueToCell(colName, _nRowIndexOfCurrentFOTAPOD, content);
            }
        }

        /// <summary>
        /// Invoke target of UpdateColumn; it sets the named cell of the given row.
        /// </summary>
        private void WriteValueToCell(string colname, int row, string s)
        {
            dgvPODList.Rows[row].Cells[colname].Value = s;
        }

        /// <summary>
        /// Ends "_log" polling and stops and disposes the timer; an update in progress gets no
        /// abort command.
        /// </summary>
        protected override void OnClosing(CancelEventArgs e)
        {
            _dev.EndLongPolling("_log");
            _timer.Stop();
            _timer.Dispose();
            base.OnClosing(e);
        }

        //On resize event of the form
        private void AdjustControlsSize()
        {
            // Places the file list on the left, as wide as the three buttons below it plus 12, and
            // lets the grid fill the rest of the form.
            listViewFTPServer.Left = 12;
            listViewFTPServer.Top = 25;
            listViewFTPServer.Width = btnCancel.Width + btnStart.Width + btnUploadFTP.Width + 12;
            listViewFTPServer.Height = this.Height - 99;

            dgvPODList.Top = 25;
            dgvPODList.Left = listViewFTPServer.Left + listViewFTPServer.Width + 6;
            dgvPODList.Width = this.Width - listViewFTPServer.Width - 40;
            dgvPODList.Height = this.Height - 65;

            cbCheckUncheckAll.Left = dgvPODList.Left + 3;
            cbCheckUncheckAll.Top = dgvPODList.Top + 3;

            label1.Top = 9;
            label1.Left = dgvPODList.Left;

            btnUploadFTP.Left = listViewFTPServer.Left;
            btnStart.Left = btnUploadFTP.Left + btnUploadFTP.Width + 6;
            btnCancel.Left = btnStart.Left + btnStart.Width + 6;

            // Buttons sit 70 pixels above the form bottom but never above y=10; e.g. a height of
            // 400 gives 330 and a height of 75 gives 10.
            btnStart.Top = btnUploadFTP.Top = btnCancel.Top = this.Height - 70 > 9 ? this.Height - 70 : 10;
        }
        private void CDFWUpdate_Resize(object sender, EventArgs e)
        {
            AdjustControlsSize();
        }

        /// <summary>
        /// Maximize and restore do not raise ResizeEnd, so the layout is redone here after the base
        /// handler has applied them.
        /// </summary>
        protected override void WndProc(ref System.Windows.Forms.Message m)
        {
            base.WndProc(ref m);
            if (m.Msg == 0x112)             // WM_SYSCOMMAND
            {
                if (((m.WParam.ToInt32() & 0xFFF0) == 0xF030) ||    // Maximaze
                    ((m.WParam.ToInt32() & 0xFFF0) == 0xF120))      // Restore
                {
                    AdjustControlsSize();
                }
            }
        }

        private void DgvPODList_Resize(object sender, EventArgs e)
        {
            DataGridView dgv = sender as DataGridView;
            int sbw = 3;
            // Widths follow the column order CheckBox, Name, UID, Ver, Rev, TimeStamp, Status;
            // Status gets the grid width minus 308 and sbw, at least 10, e.g. a 600-pixel grid
            // gives 289.
            int[] colwidth = new int[7] { 28, 100, 70, 30, 30, 100, dgv.Width - 308 - sbw > 9 ? dgv.Width - 308 - sbw : 10 };
            for (int i = 0; i < dgv.Columns.Count; i++)
                dgv.Columns[i].Width = colwidth[i];
        }

        private void CDFWUpdate_ResizeEnd(object sender, EventArgs e)
        {
            // Lays out again after the user finishes dragging the form's size.
            AdjustControlsSize();
        }

        private void dgvPODList_CellContentDoubleClick(object sender, DataGridViewCellEventArgs e)
        {
            // Only rows whose Tag is a CloudPOD open the history dialog.
            var p = (dgvPODList.Rows[e.RowIndex].Tag as CloudPOD);
            if(p != null)
            {
                using (frmRawTextOnly frm = new frmRawTextOnly())
                {
                    Rectangle loc = dgvPODList.GetCellDisplayRectangle(e.ColumnIndex, e.RowIndex, true);

                    frm.StartPosition = FormStartPosition.Manual;
                    frm.Location = this.PointToScreen(new Point(loc.Bottom, loc.Left));

                    StringBuilder di = new StringBuilder(80000);
                    // A POD with no status yet shows an empty dialog.
                    if (_messageHistory.ContainsKey(p))
                    {
                        foreach(var m in _messageHistory[p])
                        {
                            di.AppendLine(m);
                        }
                    }

                    frm.tbRawJson.Text = di.ToString();
                    frm.ShowDialog();
                }
            }
        }
    }
}
