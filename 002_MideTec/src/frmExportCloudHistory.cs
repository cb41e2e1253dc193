/*
 * Lets the user pick dataports of one cloud device, a time range and a destination folder, then
 * writes each chosen port's history into CSV files, one per port and per day-sized piece of the
 * range. On Load, Localize sets texts and builds the log header, the saved folder is read from
 * settings, and FillCheckedListBox fetches the ports, caches each port's storage details in
 * _StorageDetailsByPort and seeds the date boxes with the earliest begin and latest end over all
 * ports. The preset radio buttons, the partial-period checkbox and the "..." pickers rewrite the
 * begin and end boxes, keeping the chosen DateTime in each box's Tag. Export parses the boxes
 * again, saves the folder and passes the checked ports to the writer matching the device model.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;

using System.Configuration;
using MideTec.Properties;

// Cloud Classes
using TelmeTro;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using LorbeTec;

using System.Globalization;
using System.Threading;

using System.Net;

namespace MideTec
{
    /// <summary>
    /// form that allows for the export of history of chosen dataports in chosen timeframe 
    /// </summary>
    public partial class frmExportCloudHistory : Form
    {
        /// <summary>
        /// Device whose dataports are listed; FillCheckedListBox may call getDataports on it before
        /// reading its port lists.
        /// </summary>
        private CloudDevice _dev;
        /// <summary>
        /// UI culture name read in Localize; only "de-DE" switches the help file.
        /// </summary>
        private String _mainThreadCulture;

        // for Settings
        MideTecSettings _dsAppSettings;

        /// <summary>
        /// Reentrancy counter for ItemCheck: SetItemChecked and SetItemCheckState called from the
        /// handler raise ItemCheck again, and only the outermost call (depth 1) updates the other
        /// items.
        /// </summary>
        int _checkedListBoxCheckEventDepth;

        /// <summary>
        /// Storage details fetched once per port at load; GetMinMaxOfSelectedPorts and
        /// GetMaxNumberOfEntriesOfSelectedPorts index it by each list item's port, so every listed
        /// port needs an entry here.
        /// </summary>
        Dictionary<Dataport, DataportStorageDetails> _StorageDetailsByPort;

        // column descriptors for BS2-T logfile
        string _logfileColumnDescriptor;

        /// <summary>
        /// Set to "|" in Localize and used both in the column descriptor and in every export header
        /// line; Localize runs on Load, before any export can start.
        /// </summary>
        string _separator;

        /// <summary>
        /// p is an optional owner form; only when its runtime type name is exactly
        /// "MideTec.FormTree" does this form subscribe to language changes so Localize reruns on a
        /// switch.
        /// </summary>
        public frmExportCloudHistory(CloudDevice dev, Form p = null)
        {
            InitializeComponent();

            this._dev = dev;
            _dsAppSettings = new MideTecSettings();

            this._checkedListBoxCheckEventDepth = 0;
            this._StorageDetailsByPort = new Dictionary<Dataport, DataportStorageDetails>();

            // Port fetching waits for Load, so the dialog can close itself there if no ports come
            // back.
            this.Load += new EventHandler(FrmExportCloudHistory_Load);

            if (p != null)
            {
                if (p.GetType().ToString() == "MideTec.FormTree")
                {
                    ((FormTree)p).LanguageHasChanged += new FormTree.LanguageChangedDelegate(Parent_LanguageHasChanged);
                }
            }
        }

        /// <summary>
        /// Order matters: Localize sets _separator and the column descriptor, settings then fill
        /// the path, and FillCheckedListBox runs last because it may close the form.
        /// </summary>
        void FrmExportCloudHistory_Load(object sender, EventArgs e)
        {
            //Multi Language Support
            Localize();

            GetDefaultValuesFromSettings();
            FillCheckedListBox();
        }

        /// <summary>
        /// Builds the list as a checked "all" entry at index 0 followed by one checked entry per
        /// port, then fills the date boxes from the storage range of all ports.
        /// </summary>
        private void FillCheckedListBox()
        {
            Cursor.Current = Cursors.WaitCursor;
            try
            {
                // Dataports are fetched from the device only when the SYSAZA or POD list is still
                // null.
                if (_dev.ElriVan == null || _dev.PODs == null)
                    _dev.getDataports();
                // With no dataport list the form unhooks its Load handler and closes; the return
                // leaves the method after the finally block, so the date boxes are not filled.
                if (_dev.ListOfDataports == null)
                {
                    MessageBox.Show("unable to retrieve list of dataports of this device. Either this device has no dataports installed, device has been removed or Internet connection has been lost", "Error");
                    this.Load -= new EventHandler(FrmExportCloudHistory_Load);
                    Close();
                    return;
                }
                // add "Select all" name
                this.clbDetectorList.Items.Add(Resources.String626, true);

                // Ports are added from index 1 in this order; every loop over the list starts at 1
                // to skip the "all" entry.
                List<Dataport> lsDataports = new List<Dataport>();

                // The model string picks the source list; a model matching neither leaves the list
                // with only the "all" entry.
                if (_dev.model.Contains("BS2-P"))
                    foreach (CloudPOD port in _dev.PODs)
                        lsDataports.Add(port);
                else if (_dev.model.Contains("BS2-T"))
                    foreach (CloudSYSAZA port in _dev.ElriVan)
                        lsDataports.Add(port);

                for (int i = 0; i < lsDataports.Count; i++)
                {
                    Dataport port = lsDataports[i];
                    // Storage details are fetched per port; the ContainsKey check keeps a port
                    // listed twice from throwing on Add, with the later details kept.
                    DataportStorageDetails details = port.GetDataportStorageDetails();
                    if (_StorageDetailsByPort.ContainsKey(port))
                        _StorageDetailsByPort[port] = details;
                    else
                        _StorageDetailsByPort.Add(port, details);
                    // Each port starts checked, matching the checked "all" entry.
                    this.clbDetectorList.Items.Add(new CheckedListObject(port), true);
                }
            }
            catch (Exception ex)
            {
                // A failure partway through leaves the ports added so far in the list and still
                // fills the date boxes below.
                MessageBox.Show("unable to retrieve list of ElriVan or PODs of this device, " + ex.Message, "Error");
            }
            finally
            {
                Cursor.Current = Cursors.Default;
            }

            // fill begin and end date boxes with values of selected box from which we previousely 
            // retrieved the LastDatapointTimestamp and the LaststorageTimestamp
            DateTime[] minMax = GetMinMaxOfSelectedPorts(true);
            // With no ports, min stays DateTime.MaxValue and max DateTime.MinValue, so the boxes
            // show those extremes.
            InsertValues(minMax[0], minMax[1]);
        }

        /// <summary>
        /// Reads only the download destination path, through the synchronized settings wrapper.
        /// </summary>
        private void GetDefaultValuesFromSettings()
        {
            MideTecSettings s = (MideTecSettings)(SettingsBase.Synchronized(_dsAppSettings));
            tbFullPath.Text = s.cloudDownloadDestinationPath;
        }

        /// <summary>
        /// Reruns Localize, which reads the current thread's UI culture again.
        /// </summary>
        void Parent_LanguageHasChanged(object sender, CultureInfo newCulture)
        {
            Localize();
        }

        /// <summary>
        /// Translated texts change label widths, so labels are right-aligned to their text boxes
        /// with a 7 px gap: tbBeginDate at X 54 and a 33 px wide lblFrom give X = 54 - 7 - 33 = 14.
        /// </summary>
        private void Localize()
        {
            int xMargin = 7;

            //multilanguage support
            this._mainThreadCulture = Thread.CurrentThread.CurrentUICulture.Name;
            if (this._mainThreadCulture == "de-DE")
            {
                hpCloudExport.HelpNamespace = "Help\\DetSoftHP_de-DE.chm";
            }

            // groupe boxes
            gbSelectDetector.Text = Resources.String614;
            gbSelectPeriod.Text = Resources.String615;

            // rbs
            rbLastDay.Text = Resources.String616;
            rbLastWeek.Text = Resources.String617;
            rbLastMonth.Text = Resources.String618;
            rbCustom.Text = Resources.String619;

            // labels
            lblFrom.Text = Resources.String620;
            lblFrom.Location = new Point(tbBeginDate.Location.X - xMargin - lblFrom.Width, lblFrom.Location.Y);

            lblTo.Text = Resources.String621;
            lblTo.Location = new Point(tbEndDate.Location.X - xMargin - lblTo.Width, lblTo.Location.Y);

            gbSelectDest.Text = Resources.String622;
            lblFullPath.Text = Resources.String623;
            // fill new point
            Point p = new Point(lblFullPath.Location.X + lblFullPath.Width + xMargin, tbFullPath.Location.Y);
            // The path box starts 7 px right of its label and its width is cut so it ends 7 px
            // before the folder button: button X 537, label X 7 width 50 gives start 64 and width
            // 537 - 14 - 7 - 50 = 466, ending at 530.
            tbFullPath.Location = p;
            // fill textboc with new size
            tbFullPath.Size = new System.Drawing.Size(btnChangeDirectory.Location.X - 2 * xMargin - lblFullPath.Location.X - lblFullPath.Width, tbFullPath.Height);

            btnExport.Text = Resources.String624;

            cbFractionalPeriodsAllowed.Text = Resources.String628;

            // The descriptor is two lines, column names then units, each column closed by the
            // separator; it is written as the third line of every SYSAZA log file.
            _separator = "|";
            this._logfileColumnDescriptor = string.Format(
                    "Adr{0}" +
                    "   Time     {0}" +
                    "  v   {0}" +
                    "  L {0}" +
                    " Class {0}" +
                    " Pos {0}" +
                    " occupancy {0}" +
                    " timegap {0}" +
                    " Stat {0}" +
                    "  Counter  {0}" +
                    " Sync\r\n   " +
                    "{0}" +
                    "hh:mm:ss.fff" +
                    "{0}" +
                    "[km/h]" +
                    "{0}" +
                    " [m]" +
                    "{0}" +
                    " [TLS] " +
                    "{0}" +
                    " LMR " +
                    "{0}" +
                    "    [s]    " +
                    "{0}" +
                    "   [s]   " +
                    "{0}" +
                    "      " +
                    "{0}" +
                    "           " +
                    "{0}" +
                    " timer",
                    _separator);
        }

        /// <summary>
        /// ItemCheck fires before the state changes, so e.NewValue holds the new state while
        /// GetItemChecked(e.Index) still holds the old one, which is why the scan skips e.Index.
        /// Checking three ports with two already checked: no other is unchecked and NewValue is
        /// Checked, so set stays false and "all" becomes checked.
        /// </summary>
        private void clbDetectorList_ItemCheck(object sender, ItemCheckEventArgs e)
        {
            _checkedListBoxCheckEventDepth++;

            // Nested calls raised by the SetItem calls below see depth 2 and do nothing, so "all"
            // and the ports do not keep updating each other.
            if (_checkedListBoxCheckEventDepth == 1)
            {
                if (e.Index == 0)
                {// first Item "Alll"
                    //set all checkboxes accordingly
                    for (int i = 1; i < this.clbDetectorList.Items.Count; i++)
                        this.clbDetectorList.SetItemCheckState(i, e.NewValue);
                }
                else
                {// items following, the specified one is not yet checked
                    bool set = false;
                    // is a detector unchecked?
                    for (int i = 1; i < this.clbDetectorList.Items.Count; i++)
                        if (!this.clbDetectorList.GetItemChecked(i) && e.Index != i)
                            set = true;

                    if (!set && e.NewValue == CheckState.Unchecked)
                        set = true;
                    // set "All" checkbox accordingly
                    this.clbDetectorList.SetItemChecked(0, !set);
                }
            }
            // Must be reached to re-arm the handler; an exception above would leave the depth
            // above 0 and stop all later syncing.
            _checkedListBoxCheckEventDepth--;
        }

        /// <summary>
        /// CheckedChanged fires for both the newly checked and the unchecked button, so only the
        /// checked one acts. Without partial periods the end snaps to midnight today: at 14:30 on
        /// the 10th the range is the 9th 00:00 to the 10th 00:00.
        /// </summary>
        private void rbLastDay_CheckedChanged(object sender, EventArgs e)
        {
            if (!(sender as RadioButton).Checked)
                return;

            DateTime last = DateTime.Now;
            if (!this.cbFractionalPeriodsAllowed.Checked)
                last = last - TimeSpan.FromHours(last.Hour) - TimeSpan.FromMinutes(last.Minute) - TimeSpan.FromSeconds(last.Second) - TimeSpan.FromMilliseconds(last.Millisecond);

            DateTime last24Hours = last.AddDays(-1);

            InsertValues(last24Hours, last);
        }

        /// <summary>
        /// Without partial periods the end snaps to midnight of the latest Sunday, as DayOfWeek
        /// counts Sunday as 0: Wednesday the 10th at 09:00 minus 3 days and the clock gives Sunday
        /// the 7th 00:00, and the start is 7 days earlier.
        /// </summary>
        private void rbLastWeek_CheckedChanged(object sender, EventArgs e)
        {
            if (!(sender as RadioButton).Checked)
                return;

            DateTime last = DateTime.Now;
            if (!this.cbFractionalPeriodsAllowed.Checked)
                last = last - TimeSpan.FromDays((int)last.DayOfWeek) - TimeSpan.FromHours(last.Hour) - TimeSpan.FromMinutes(last.Minute) - TimeSpan.FromSeconds(last.Second) - TimeSpan.FromMilliseconds(last.Millisecond);

            DateTime lastweek = last.AddDays(-7);

            InsertValues(lastweek, last);
        }

        /// <summary>
        /// Without partial periods Day - 1 snaps the end to midnight on the 1st of this month, and
        /// AddMonths(-1) makes the start the 1st of the previous month, covering one whole calendar
        /// month.
        /// </summary>
        private void rbLastMonth_CheckedChanged(object sender, EventArgs e)
        {
            if (!(sender as RadioButton).Checked)
                return;

            DateTime last = DateTime.Now; 
            if (!this.cbFractionalPeriodsAllowed.Checked)
                last = last - TimeSpan.FromDays(last.Day - 1) - TimeSpan.FromHours(last.Hour) - TimeSpan.FromMinutes(last.Minute) - TimeSpan.FromSeconds(last.Second) - TimeSpan.FromMilliseconds(last.Millisecond);

            DateTime lastmnth = last.AddMonths(-1);

            InsertValues(lastmnth, last);
        }

        /// <summary>
        /// The Tag keeps the DateTime that the "..." handlers cast back; ToLocalTime leaves Local
        /// values as they are and treats Unspecified ones as UTC, shifting them.
        /// </summary>
        private void InsertValues(DateTime start, DateTime end)
        {
            this.tbBeginDate.Text = start.ToLocalTime().ToString();
            this.tbBeginDate.Tag = start.ToLocalTime();

            this.tbEndDate.Text = end.ToLocalTime().ToString();
            this.tbEndDate.Tag = end.ToLocalTime();
        }

        /// <summary>
        /// Calls all three preset handlers; each returns unless its own button is checked, so only
        /// the active preset is recomputed and a custom range stays as it is.
        /// </summary>
        private void cbFractionalPeriodsAllowed_CheckedChanged(object sender, EventArgs e)
        {
            this.rbLastDay_CheckedChanged(this.rbLastDay, null);
            this.rbLastWeek_CheckedChanged(this.rbLastWeek, null);
            this.rbLastMonth_CheckedChanged(this.rbLastMonth, null);
        }

        /// <summary>
        /// The picker is limited to the storage range of the checked ports and also receives the
        /// end box's value; both Tags must already hold DateTime values, which InsertValues sets at
        /// load.
        /// </summary>
        private void btnCustomizeFrom_Click(object sender, EventArgs e)
        {
            DateTime[] border = GetMinMaxOfSelectedPorts();

            tbBeginDate.Tag = GetNewDateTime((DateTime)tbBeginDate.Tag, border[0], border[1], tbBeginDate.Location, (DateTime)tbEndDate.Tag);
            tbBeginDate.Text = ((DateTime)tbBeginDate.Tag).ToString();
        }

        private void btnCustomizeTo_Click(object sender, EventArgs e)
        {
            DateTime[] border = GetMinMaxOfSelectedPorts();

            tbEndDate.Tag = GetNewDateTime((DateTime)tbEndDate.Tag, border[0], border[1], tbEndDate.Location, (DateTime)tbBeginDate.Tag);
            tbEndDate.Text = ((DateTime)tbEndDate.Tag).ToString();
        }

        /// <summary>
        /// Opens the picker 50 px left of and 20 px below the box, in screen coordinates; on cancel
        /// the old value is returned unchanged.
        /// </summary>
        private DateTime GetNewDateTime(DateTime varTime, DateTime min, DateTime max, Point location, DateTime Opposite)
        {
            HistoryView.DateTimePicker dtp = new HistoryView.DateTimePicker(varTime, min, max, Opposite);

            Point p = gbSelectPeriod.PointToScreen(location);
            dtp.Location = new Point(p.X - 50, p.Y + 20);
            if (dtp.ShowDialog() == DialogResult.OK)
                return dtp.NewDateTime;

            return varTime;
        }

        /// <summary>
        /// The dialog starts at the saved path, not the box's current text; the choice goes only
        /// into the box and is saved when exporting.
        /// </summary>
        private void btnChangeDirectory_Click(object sender, EventArgs e)
        {
            MideTecSettings s = (MideTecSettings)(SettingsBase.Synchronized(_dsAppSettings));
            FolderBrowserDialog dlg = new FolderBrowserDialog();
            dlg.ShowNewFolderButton = true;
            dlg.SelectedPath = s.cloudDownloadDestinationPath;  
            if (dlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                tbFullPath.Text = dlg.SelectedPath;
        }

        /// <summary>
        /// The typed texts are parsed again, so hand edits count, and the Tags are overwritten with
        /// the parsed values; parsing uses the current culture, as does the ToString that filled
        /// the boxes.
        /// </summary>
        private void btnExport_Click(object sender, EventArgs e)
        {
            DateTime startDate, endDate;
            if (!DateTime.TryParse(tbBeginDate.Text, out startDate))
            {
                MessageBox.Show("Invalid date-Time format 'Start Date': use time followed by date", "Error");
                tbBeginDate.Focus();
                return;
            }
            if (!DateTime.TryParse(tbEndDate.Text, out endDate))
            {
                MessageBox.Show("Invalid date-Time format 'End Date': use time followed by date", "Error");
                tbEndDate.Focus();
                return;
            }
            if (!Directory.Exists(tbFullPath.Text))
            {
                if (MessageBox.Show("Invalid directory. Use Default?", "Error", MessageBoxButtons.YesNo) == DialogResult.Yes)
                    tbFullPath.Text = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
                else
                {
                    tbFullPath.Focus();
                    return;
                }
            }
            // set curr time zone
            tbBeginDate.Tag = startDate;
            tbEndDate.Tag = endDate;

            // save new path
            SaveSettings();

            // The "all" entry is skipped by comparing references with item 0; every other checked
            // item is cast to CheckedListObject.
            List<Dataport> lsDP = new List<Dataport>();
            for (int i = 0; i < this.clbDetectorList.CheckedItems.Count; i++)
                if (this.clbDetectorList.Items[0] != this.clbDetectorList.CheckedItems[i])
                    lsDP.Add(((CheckedListObject)this.clbDetectorList.CheckedItems[i]).dp);

            // Largest stored entry count among the checked ports, passed to the POD writer as the
            // record limit of each request.
            int limit = GetMaxNumberOfEntriesOfSelectedPorts();

            // The model string picks the writer, and each writer handles only ports of its own
            // class, skipping the rest through the "as" cast.
            if (_dev.model.Contains("BS2-T"))
                ExportToCSV(lsDP.ToArray(), tbFullPath.Text, (DateTime)this.tbBeginDate.Tag, (DateTime)this.tbEndDate.Tag, limit);
            if (_dev.model.Contains("BS2-P"))
                ExportToCSVPODData(lsDP.ToArray(), tbFullPath.Text, (DateTime)this.tbBeginDate.Tag, (DateTime)this.tbEndDate.Tag, limit);
        }

        /// <summary>
        /// BreakPeriodIntoDays yields a flat array read in pairs, start at i and end at i + 1, and
        /// each pair of each port gets its own file. Each file holds a resource line with machine
        /// name and current time, a line of portal owner, base station, assembly version and date,
        /// then the column descriptor and the records.
        /// </summary>
        private void ExportToCSV(Dataport[] dataports, string Path, DateTime start, DateTime end, long limit)
        {
            // calc start and end Date
            DateTime[] dates = PeriodsToDays.BreakPeriodIntoDays(start, end);
            foreach (Dataport port in dataports)
            {
                CloudSYSAZA t = port as CloudSYSAZA;
                if (t != null)
                    for (int i = 0; i < dates.Length; i += 2)
                    {
                        DateTime date = dates[i];
                        DateTime endDate = dates[i + 1];
                        VehicleRecord[] values = t.GetHistoricValues(date, endDate);
                        // CreateUniqueFilename throws when the folder does not exist, which stops
                        // the export of all remaining ports.
                        StreamWriter sw = new StreamWriter(CreateUniqueFilename(t.Alias, date, "BS2_T_LOG_" + port.ownerName + "_", Path, "csv"));
                        sw.AutoFlush = true;
                        sw.WriteLine(string.Format(Resources.String629, Environment.MachineName, DateTime.Now.ToString()));
                        sw.WriteLine(string.Format("Portal{4}{0}{4}BaseStation{4}{1}{4}DETSoftVersion{4}{2}{4}Date{4}{3}", port.owner.ownerName, port.ownerName, System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString(), System.DateTime.Now.ToShortDateString(), _separator));
                        sw.WriteLine(this._logfileColumnDescriptor);
                        for (int j = 0; j < values.Length; j++)
                            sw.Write(String.Format("{0,3:D2},{1}", t.Alias, values[j].ToLogFileLine()));
                        sw.Flush();
                        sw.Close();
                        sw.Dispose();
                    }
            }
        }

        /// <summary>
        /// Same file layout and day pairs as ExportToCSV, but each record is written as POD alias,
        /// local time in yyyy-MM-dd HH:mm:ss and status, split by the separator.
        /// </summary>
        private void ExportToCSVPODData(Dataport[] dataports, string Path, DateTime start, DateTime end, long limit)
        {
            // calc start and end Date
            DateTime[] dates = PeriodsToDays.BreakPeriodIntoDays(start, end);
            foreach (Dataport port in dataports)
            {
                CloudPOD t = port as CloudPOD;
                if (t != null)
                    for (int i = 0; i < dates.Length; i += 2)
                    {
                        DateTime date = dates[i];
                        DateTime endDate = dates[i + 1];
                        // Each stored value of the POD is [unix time, status].
                        JArray values = t.GetRecords(date, endDate, (int)limit);
                        StreamWriter sw = new StreamWriter(CreateUniqueFilename(t.Alias, date, "BS2_P_LOG_" + port.ownerName + "_", Path, "csv"));
                        sw.AutoFlush = true;
                        sw.WriteLine(string.Format(Resources.String629, Environment.MachineName, DateTime.Now.ToString()));
                        sw.WriteLine(string.Format("Portal{4}{0}{4}BaseStation{4}{1}{4}DETSoftVersion{4}{2}{4}Date{4}{3}", port.owner.ownerName, port.ownerName, System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString(), System.DateTime.Now.ToShortDateString(), _separator));
                        sw.WriteLine(string.Format("POD{0}Time{0}Status", _separator));
                        // values[j][0] is read as Unix seconds and converted to local time before
                        // formatting.
                        for (int j = 0; j < values.Count; j++)
                            sw.WriteLine(string.Format("{0}{3}{1:yyyy-MM-dd HH:mm:ss}{3}{2}", t.Alias, UnixTime.FromUnixTime((long)values[j][0]).ToLocalTime(), values[j][1], _separator));
                        sw.Flush();
                        sw.Close();
                        sw.Dispose();
                    }
            }
        }


        /// <summary>
        /// Builds path\preamble + yyMMdd + "_" + deviceID + "_" + a three-digit counter + "." +
        /// extension, counting up from 000 until no file has that name; if 000 and 001 exist, 002
        /// is used. An empty deviceID drops the second underscore.
        /// </summary>
        public string CreateUniqueFilename(string deviceID, DateTime date, string preamble, string path, string extension)
        {
            int i = 0;
            // check whether dir exists
            DirectoryInfo info = new DirectoryInfo(path);
            if (!info.Exists)
                throw new Exception("invalid directory - does not exist");

            FileInfo fInfo;
            do
            {
                string d = date.ToString("yyMMdd");
                string s = "_";
                if (deviceID == String.Empty)
                    s = String.Empty;
                fInfo = new FileInfo(path + @"\" + preamble + d + "_" + deviceID + s + i.ToString("D3") + "." + extension);
                i++;
            } while (fInfo.Exists);

            return fInfo.ToString();
        }

        /// <summary>
        /// Returns the largest numOfEntries among checked ports, or 0 when none is checked;
        /// Convert.ToInt32 throws OverflowException for a value above int.MaxValue.
        /// </summary>
        private int GetMaxNumberOfEntriesOfSelectedPorts()
        {
            long l = 0;
            for (int i = 1; i < this.clbDetectorList.Items.Count; i++)
                if (this.clbDetectorList.GetItemChecked(i))
                {
                    CheckedListObject item = (CheckedListObject)this.clbDetectorList.Items[i];
                    if (l < this._StorageDetailsByPort[item.dp].numOfEntries)
                        l = this._StorageDetailsByPort[item.dp].numOfEntries;
                }

            return System.Convert.ToInt32(l);
        }

        /// <summary>
        /// Returns the earliest begin and latest end over the checked ports, or over all ports when
        /// ofAllPorts is true; with no port it returns { MaxValue, MinValue }, so min is after max.
        /// </summary>
        private DateTime[] GetMinMaxOfSelectedPorts(bool ofAllPorts = false)
        {
            DateTime min = DateTime.MaxValue, max = DateTime.MinValue;
            DateTime time;

            List<CheckedListObject> lsPortsToCheck = new List<CheckedListObject>();

            for (int i = 1; i < this.clbDetectorList.Items.Count; i++)
                if (ofAllPorts || this.clbDetectorList.GetItemChecked(i))
                    lsPortsToCheck.Add((CheckedListObject)this.clbDetectorList.Items[i]);

            foreach (CheckedListObject item in lsPortsToCheck)
            {
                {
                    if ((time = this._StorageDetailsByPort[item.dp].begin) < min)
                        min = time;

                    if ((time = this._StorageDetailsByPort[item.dp].end) > max)
                        max = time;
                }
            }

            return new DateTime[2] { min, max };
        }

        /// <summary>
        /// Persists the destination path; export calls it only after the directory check has passed
        /// or fallen back to the Documents folder.
        /// </summary>
        private void SaveSettings()
        {
            MideTecSettings s = (MideTecSettings)(SettingsBase.Synchronized(_dsAppSettings));
            s.cloudDownloadDestinationPath = tbFullPath.Text;
            s.Save();
        }

        /// <summary>
        /// Builds a GET query for the port's resource ID with start and end as Unix seconds, the
        /// given limit and ascending order, and parses the reply as a JSON array.
        /// </summary>
        private Newtonsoft.Json.Linq.JArray GetRecords(Dataport dp, DateTime start, DateTime end, int limit)
        {
            string resID = dp.ResourceID;

            string _hostPortal = "https://traffic.exosite.com";
            string uri = _hostPortal + "/api/portals/v1/data-sources/" + resID + "/data";

            // set parameters
            uri = uri + "?starttime=" + LorbeTec.UnixTime.ToUnixTimeInt(start).ToString();
            uri = uri + "&endtime=" + LorbeTec.UnixTime.ToUnixTimeInt(end).ToString();
            uri = uri + "&limit=" + limit + "&sort=asc";

            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(uri);
            string jsonResponse = HttpHelper.GetResponseFromHttpGet(request);
            return JArray.Parse(jsonResponse);
        }

        /// <summary>
        /// Collects one array per port in list order; any exception stops the loop and is
        /// swallowed, so the result may hold fewer arrays than ports, and finally restores the
        /// cursor in every case.
        /// </summary>
        private List<Newtonsoft.Json.Linq.JArray> GetHistory(Dataport[] dataports, DateTime start, DateTime end, long limit)
        {
            // back value first - JArray ->  datapoint.time
            List<Newtonsoft.Json.Linq.JArray> ax = new List<JArray>();

            try
            {
                this.Cursor = Cursors.WaitCursor;
                foreach (Dataport port in dataports)
                {
                    ax.Add(port.GetRecords(start, end, (int)limit));
                }
            }
            catch (Exception)
            {
            }
            finally
            {
                this.Cursor = Cursors.Default;
            }
            return ax;
        }
    }
}
