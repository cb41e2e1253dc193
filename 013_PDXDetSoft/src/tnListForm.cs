using System;
using System.Drawing;
using System.Windows.Forms;
using IxviRen;

namespace PD_X_DetSoft
{
    /// <summary>
    /// The detector list window of a base station: one line per detector, the station's state,
    /// a log of what the poller reports, and the menus that hand the user's orders to the base
    /// station. The poller thread calls in, so every change is passed to the form's own thread.
    /// </summary>
    internal partial class tnListForm : Form
    {
        internal event Event_Bs bsEvent;
        internal event Event_OnSnifferModeChange onSnifferModeChange;
        internal event Event_OnShowHistory onShowHistory;
        internal event Event_OnTraceRfDataOnOff onTraceRfDataOnOff;
        internal event Event_OnLoadFirmware onLoadFirmware;
        internal event Event_OnAbort onAbort;
        internal event Event_OnSaveTnListToDisk onSaveTnListToDisk;

        private int _lineCount;
        private volatile bool _testOn;

        public tnListForm()
        {
            InitializeComponent();
        }

        public static string byteArr2Str(byte[] data)
        {
            return logHelper.byteArr2Str(data, ' ');
        }

        /// <summary>
        /// Runs m on the form's thread; calls after the form is gone are dropped.
        /// </summary>
        private void ui(MethodInvoker m)
        {
            try
            {
                if (IsDisposed || !IsHandleCreated)
                    return;
                if (InvokeRequired)
                    BeginInvoke(m);
                else
                    m();
            }
            catch (ObjectDisposedException) { }
            catch (InvalidOperationException) { }
        }

        private static bool levelShown(UserLevel level)
        {
            return UserLevelManager.userLevel >= level;
        }

        public void print(UserLevel level, string txt)
        {
            print(level, txt, false);
        }

        /// <summary>
        /// A line about a detector also shows how long it had been silent before.
        /// </summary>
        public void print(UserLevel level, string txt, TimeSpan spanLastContact)
        {
            if (spanLastContact != TimeSpan.MaxValue)
                txt += "; (" + String.Format("{0:0}", spanLastContact.TotalSeconds) + "s)";
            print(level, txt, false);
        }

        /// <summary>
        /// raw text (the station's shell output) is shown as it came, without a time stamp.
        /// </summary>
        public void print(UserLevel level, string txt, bool raw)
        {
            if (!levelShown(level))
                return;
            string line = raw ? txt : DateTime.Now.ToString("HH:mm:ss.fff") + txt;
            ui(delegate () { logBox.AppendText(line + Environment.NewLine); });
        }

        public void setInfoLable(UserLevel level, string txt)
        {
            if (levelShown(level))
                ui(delegate () { labelInfoLable.Text = txt; });
        }

        public void setBsGuiStatusInfo(string info, Color col)
        {
            ui(delegate () { labelBsStatus.Text = "BS: " + info; labelBsStatus.ForeColor = col; });
        }

        public void setProgress(string txt, double prozent)
        {
            ui(delegate ()
            {
                labelProgress.Text = txt;
                progressBar.Value = Math.Max(0, Math.Min(100, (int)prozent));
                labelProgress.Visible = progressBar.Visible = true;
            });
        }

        public void hideProgress()
        {
            ui(delegate () { labelProgress.Visible = progressBar.Visible = false; });
        }

        public void setInfo(string txt, Color col)
        {
            ui(delegate () { labelInfo.Text = txt; labelInfo.ForeColor = col; });
        }

        public void setCaptions(string[] captions)
        {
            ui(delegate ()
            {
                listView.Columns.Clear();
                foreach (string c in captions)
                    listView.Columns.Add(c, c == "info" ? 160 : 70);
            });
        }

        /// <summary>
        /// Adds a detector's line behind the others and returns its index, which is also the
        /// detector's index in the base station's list. The "Nr" column is filled here.
        /// </summary>
        public int addLine(string[] cells)
        {
            int pos;
            lock (this)
                pos = _lineCount++;
            ui(delegate ()
            {
                ListViewItem item = new ListViewItem((pos + 1).ToString());
                item.SubItems.AddRange(cells);
                listView.Items.Add(item);
            });
            return pos;
        }

        public void refreshLine(int pos, string[] cells)
        {
            ui(delegate ()
            {
                if (pos < 0 || pos >= listView.Items.Count)
                    return;
                ListViewItem item = listView.Items[pos];
                for (int i = 0; i < cells.Length; i++)
                {
                    if (i + 1 < item.SubItems.Count)
                        item.SubItems[i + 1].Text = cells[i];
                    else
                        item.SubItems.Add(cells[i]);
                }
            });
        }

        public void eraseAllTn()
        {
            lock (this)
                _lineCount = 0;
            ui(delegate () { listView.Items.Clear(); });
        }

        public bool getTestOn()
        {
            return _testOn;
        }

        public void setLocation(Point point)
        {
            ui(delegate () { this.Location = point; });
        }

        private int selectedIndex()
        {
            return listView.SelectedIndices.Count > 0 ? listView.SelectedIndices[0] : -1;
        }

        private void raise(TePdBsEvent e, params object[] data)
        {
            if (bsEvent != null)
                bsEvent(this, e, data.Length > 0 ? data : null, null);
        }

        private void raiseForSelected(TePdBsEvent e)
        {
            int i = selectedIndex();
            if (i > -1)
                raise(e, i);
        }

        private string askFile(FileDialog dialog, string filter)
        {
            dialog.Filter = filter;
            return dialog.ShowDialog(this) == DialogResult.OK ? dialog.FileName : null;
        }

        private void menuResetBs_Click(object sender, EventArgs e) { raise(TePdBsEvent.resetBs); }
        private void menuResetStatus_Click(object sender, EventArgs e) { raise(TePdBsEvent.resetStatus); }
        private void menuResetTlsQueue_Click(object sender, EventArgs e) { raise(TePdBsEvent.resetTlsQueue); }
        private void menuResetRfQueue_Click(object sender, EventArgs e) { raise(TePdBsEvent.resetRfQueue); }
        private void menuDumpRfQueue_Click(object sender, EventArgs e) { raise(TePdBsEvent.dumpRfQueue); }
        private void menuGetTime_Click(object sender, EventArgs e) { raise(TePdBsEvent.getNetWorkTime); }
        private void menuSetTime_Click(object sender, EventArgs e) { raise(TePdBsEvent.setNetWorkTime); }
        private void menuBsPages_Click(object sender, EventArgs e) { raise(TePdBsEvent.logBsPages); }
        private void menuLogger_Click(object sender, EventArgs e) { raise(TePdBsEvent.toggleLogger); }
        private void menuPicture_Click(object sender, EventArgs e) { raise(TePdBsEvent.makePicture, "MANUAL", DateTime.Now); }
        private void menuShellOff_Click(object sender, EventArgs e) { raise(TePdBsEvent.setShellInfo, menuShellOff.Checked); }
        private void menuRemoveAll_Click(object sender, EventArgs e) { raise(TePdBsEvent.removeAllTn); }
        private void menuTest_Click(object sender, EventArgs e) { _testOn = menuTest.Checked; }

        private void menuSniffer_Click(object sender, EventArgs e)
        {
            if (onSnifferModeChange != null)
                onSnifferModeChange(menuSniffer.Checked);
        }

        private void menuAdd_Click(object sender, EventArgs e)
        {
            macAdresse mac;
            try
            {
                mac = new macAdresse(textMac.Text.Trim());
            }
            catch (Exception)
            {
                MessageBox.Show("MAC address expected, e.g. 4F-E4-11", Text);
                return;
            }
            raise(TePdBsEvent.adTn, mac);
        }

        private void menuSave_Click(object sender, EventArgs e)
        {
            string path = askFile(new SaveFileDialog(), "Detector list (*.xml)|*.xml");
            if (path != null && onSaveTnListToDisk != null && !onSaveTnListToDisk(path))
                print(UserLevel.User, "; detector list not saved: " + path);
        }

        private void menuLoad_Click(object sender, EventArgs e)
        {
            string path = askFile(new OpenFileDialog(), "Detector list (*.xml)|*.xml");
            if (path != null)
                raise(TePdBsEvent.loadTnList, path);
        }

        private void menuFwAll_Click(object sender, EventArgs e)
        {
            string path = askFile(new OpenFileDialog(), "Firmware (*.txt)|*.txt|All files|*.*");
            if (path != null)
                raise(TePdBsEvent.loadFwToAll, path);
        }

        private void contextParameter_Click(object sender, EventArgs e) { raiseForSelected(TePdBsEvent.showParameterList); }
        private void contextProperties_Click(object sender, EventArgs e) { raiseForSelected(TePdBsEvent.TnEigenschaftenAnzeigen); }
        private void contextRemove_Click(object sender, EventArgs e) { raiseForSelected(TePdBsEvent.removeTnByListIndex); }

        private void contextHistory_Click(object sender, EventArgs e)
        {
            if (onShowHistory != null)
                onShowHistory(selectedIndex());
        }

        private void contextRfTrace_Click(object sender, EventArgs e)
        {
            if (onTraceRfDataOnOff != null)
                onTraceRfDataOnOff(selectedIndex(), !contextRfTrace.Checked);
        }

        private void contextFirmware_Click(object sender, EventArgs e)
        {
            int i = selectedIndex();
            if (i > -1 && onLoadFirmware != null)
                onLoadFirmware(i);
        }

        private void contextAbort_Click(object sender, EventArgs e)
        {
            int i = selectedIndex();
            if (i > -1 && onAbort != null)
                onAbort(i);
        }
    }
}
