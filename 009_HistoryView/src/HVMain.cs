/*
 * Shows a device's dataports in a tree and loads their time-stamped records into a grid. Records
 * from several checked ports are merged in time order, each port with its own colour. tbBegin.Tag
 * and tbEnd.Tag hold the active local time window as DateTime values. _timeWindowByNode remembers,
 * per port, the window last fetched, so Refresh (by hand or from the timer) asks only for newer
 * records. A port must be checked, which fetches it and stores its window, before Refresh or the
 * date pickers touch it. The form can also delete stored records over HTTP, resend a grid value to
 * its port, and build charts from detectors filled while loading.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;
using System.Windows.Forms;
using System.DirectoryServices;
using System.IO;
using System.Net;
using TelmeTro;
using System.Xml.Linq;
using LorbeTec;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace HistoryView
{
    public partial class HVMain : Form
    {
        /// <summary>
        /// Lets PerformButtonClick call itself again through Control.Invoke when it runs on a
        /// thread other than the button's.
        /// </summary>
        private delegate void PerformButtonClickDelegate(Button btn);

        private CloudDevice _device;
        private DateTime _currentMinDateTime;
        private DateTime _currentMaxDateTime;
        /// <summary>
        /// The node that GetDataFromPort (when given no port) and btnDelete_Click act on. It is set
        /// by clicking a Dataport node, by checking a node, and by the node RemoveFromQueue returns
        /// when one is unchecked.
        /// </summary>
        private TreeNode _nodeUnderScrutiny;
        private List<Dataport> _dataportList;
        /// <summary>
        /// Detectors keyed by the number parsed from the first three characters of a port name.
        /// GetDataFromPort fills them and the chart tab hands them to GraphViewManager.
        /// </summary>
        private Dictionary<int, SYSAZADetector> _DictionarySYSAZADetectorByRS485ID;

        private ContextMenu _contextMenu;
        /// <summary>
        /// Its Length (3) is the capacity given to _dataPortSelectionManager, which hands out a
        /// colour per checked node through AddToQueue and GetColor.
        /// </summary>
        private Color[] _colorList;
        private List<TreeNode> _selectedNodes;
        private int _nNextIndexInSelectedNodes;
        private Dictionary<TreeNode, Color> _colorByNodeDict;
        private DPSelectionManager _dataPortSelectionManager;
        /// <summary>
        /// Drives auto refresh: each expiry clicks Refresh and rearms itself until abort is set.
        /// </summary>
        SelbeFenTimer _timer;

        /// <summary>
        /// Local start and end of the records last fetched for one port; btnRefresh resumes one
        /// second after localEndTime.
        /// </summary>
        private struct TimeWindow
        {
            public DateTime localStartTime;
            public DateTime localEndTime;
        }
        /// <summary>
        /// Every node in _selectedNodes needs an entry here before Refresh or either date picker
        /// runs, because those index the dictionary directly; GetDataFromPort creates the entry.
        /// </summary>
        private Dictionary<Dataport, TimeWindow> _timeWindowByNode;

        public CloudDevice device { get { return _device; } }

        /// <summary>
        /// Null Tags on the date boxes mean no window has been loaded yet. Everything that needs
        /// the device's ports waits for the Load event.
        /// </summary>
        public HVMain(CloudDevice dev)
        {
            InitializeComponent();
            tbBegin.Tag = null;
            tbEnd.Tag = null;
            _device = dev;
            _timer = new SelbeFenTimer(RefreshTimerExpired);
            _dataportList = new List<Dataport>();
            _DictionarySYSAZADetectorByRS485ID = new Dictionary<int, SYSAZADetector>();
            _colorByNodeDict = new Dictionary<TreeNode, Color>();
            _colorList = new Color[] { Color.LightGreen, Color.LightSalmon, Color.LightSkyBlue };
            _selectedNodes = new List<TreeNode>();
            _nNextIndexInSelectedNodes = 0;
            _dataPortSelectionManager = new DPSelectionManager(_colorList.Length);
            _dataPortSelectionManager.NodeRemovedEvent += new DPSelectionManager.RemoveNodeDelegate(_dataPortSelectionManager_NodeRemovedEvent);
            _timeWindowByNode = new Dictionary<Dataport, HVMain.TimeWindow>();

            this.Load += new EventHandler(HVMain_Load);
            tabControl1.SelectedIndexChanged += new EventHandler(tabControl1_SelectedIndexChanged);
            treeView1.NodeMouseClick += TreeView1_NodeMouseClick;
        }

        /// <summary>
        /// Setup runs only when the device has at least one dataport; otherwise the tree stays
        /// empty and the grid never gets its columns, which HVMain_SizeChanged guards against.
        /// </summary>
        private void HVMain_Load(object sender, EventArgs e)
        {
            if (_device != null && _device.ListOfDataports != null && _device.ListOfDataports.Count > 0)
            {
                _dataportList = _device.ListOfDataports;
                treeView1.Nodes.Clear();
                DispalyPortsInTree();

                _device.ResourceAdded += _device_ResourceAdded;
                _device.ResourceRemoved += _device_ResourceRemoved;

                _contextMenu = new ContextMenu();
                // All three handlers act on dataGridView1.CurrentCell, which
                // DataGridView1_MouseClick moves under the pointer before the menu opens.
                MenuItem mi1 = _contextMenu.MenuItems.Add("CopyToClipboard");
                MenuItem mi2 = _contextMenu.MenuItems.Add("Resend value to Dataport");
                MenuItem mi3 = _contextMenu.MenuItems.Add("Edit and resend to Dataport");
                mi1.Click += CopyToClipboard_Click;
                mi2.Click += ResendValueToDataport_Click;
                mi3.Click += EditAndResendToDataport_Click;

                dataGridView1.MouseClick += DataGridView1_MouseClick;
                dataGridView1.ContextMenu = _contextMenu;

                dataGridView1.AllowUserToAddRows = false;
                dataGridView1.AllowUserToDeleteRows = false;
                dataGridView1.RowHeadersVisible = false;
                dataGridView1.Columns.Add("Timestamp", "Local Time");
                dataGridView1.Columns.Add("Value", "Value");

                ArrangeControls();
            }

        }

        /// <summary>
        /// Refresh is clicked first; the timer is then rearmed for 2666 ms only while abort is
        /// false, so ticks repeat until btnAuto sets abort.
        /// </summary>
        private void RefreshTimerExpired(object state)
        {
            PerformButtonClick(btnRefresh);

            if (!_timer.abort)
                _timer.ExpireIn(2666);
        }

        private void PerformButtonClick(Button btn)
        {
            if (btn.InvokeRequired)
            {
                PerformButtonClickDelegate d = new PerformButtonClickDelegate(PerformButtonClick);
                btn.Invoke(d, new object[] { btn });
            }
            else
                btn.PerformClick();
        }

        /// <summary>
        /// Every backslash is removed before copying, so a value shown as {\"a\":1} lands on the
        /// clipboard as {"a":1}.
        /// </summary>
        private void CopyToClipboard_Click(object sender, EventArgs e)
        {
            Clipboard.SetText(dataGridView1.CurrentCell.Value.ToString().Replace("\\", string.Empty));
        }

        /// <summary>
        /// The row Tag is the Dataport that InsertDataIntoGrid stored, and assigning its Value
        /// sends the cell text, stripped of backslashes, back to that port.
        /// </summary>
        private void ResendValueToDataport_Click(object sender, EventArgs e)
        {
            (dataGridView1.Rows[dataGridView1.CurrentCell.RowIndex].Tag as Dataport).Value = dataGridView1.CurrentCell.Value.ToString().Replace("\\", string.Empty);
        }

        /// <summary>
        /// The input dialog is prefilled with the cell text minus backslashes and placed from the
        /// cell's display rectangle. On OK the edited text is written to the row's port, and any
        /// exception from that write is shown in a message box.
        /// </summary>
        private void EditAndResendToDataport_Click(object sender, EventArgs e)
        {
            using (var frm = new frmTextInput())
            {
                frm.StartPosition = FormStartPosition.Manual;
                frm.tbDataportValue.Text = dataGridView1.CurrentCell.Value.ToString().Replace("\\", string.Empty);
                Rectangle rect = dataGridView1.GetCellDisplayRectangle(dataGridView1.CurrentCell.ColumnIndex, dataGridView1.CurrentCell.RowIndex, true);
                frm.Location = new Point(rect.Left, rect.Bottom);
                if (frm.ShowDialog() == DialogResult.OK)
                {
                    this.Cursor = Cursors.WaitCursor;
                    try
                    {
                        Dataport dp = dataGridView1.Rows[dataGridView1.CurrentCell.RowIndex].Tag as Dataport;
                        if (dp != null)
                            dp.Value = frm.tbDataportValue.Text;
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show(ex.Message, "Error Updating Value");
                    }
                    this.Cursor = Cursors.Arrow;
                }
            }
        }

        /// <summary>
        /// Places each toolbar control to the right of the previous one, using the gap at the same
        /// index in offsets. For example, btnLoadDateRange goes to x = 10; if it is 80 px wide,
        /// label1 goes to 10 + 80 + 6 = 96. The second row keeps the X of its first control and
        /// spaces the rest 6 px apart.
        /// </summary>
        private void ArrangeControls()
        {
            Control[] controls = new Control[] { btnLoadDateRange, label1, tbBegin, btnPickStartDate, label2, tbEnd, btnPickEndDate, btnReload, btnRefresh, btnAuto, btnDelete };
            int[] offsets = new int[] { 0, 6, 6, 6, 12, 6, 6, 6, 12, 12, 12 };
            controls[0].Location = new Point(offsets[0] + 10, controls[0].Location.Y);
            for (int i = 1; i < controls.Length; i++)
                controls[i].Location = new Point(controls[i - 1].Location.X + controls[i - 1].Width + offsets[i], controls[i].Location.Y);
            Control[] c2 = new Control[] { btnLastMonth, btn1Week, btn2Days, btn1Day,btn12Hours, btn6Hours, label4, tbFilter };
            for (int i = 1; i < c2.Length; i++)
                c2[i].Location = new Point(c2[i - 1].Location.X + c2[i - 1].Width + 6, c2[i].Location.Y);
            
        }

        /// <summary>
        /// HitTest gives -1 for the row or the column outside the cells, so a click there opens no
        /// menu. Otherwise the clicked cell becomes current so that the menu handlers use it.
        /// </summary>
        private void DataGridView1_MouseClick(object sender, MouseEventArgs e)
        {
            if (e.Button == System.Windows.Forms.MouseButtons.Right)
            {
                if (dataGridView1.HitTest(e.X, e.Y).RowIndex < 0 || dataGridView1.HitTest(e.X, e.Y).ColumnIndex < 0)
                    return;
                dataGridView1.CurrentCell = dataGridView1.Rows[dataGridView1.HitTest(e.X, e.Y).RowIndex].Cells[dataGridView1.HitTest(e.X, e.Y).ColumnIndex];
                dataGridView1.ContextMenu.Show(dataGridView1, new Point(e.X, e.Y));
            }
        }

        private void tabControl1_SelectedIndexChanged(object sender, EventArgs e)
        {
            int indx = tabControl1.SelectedIndex;
            switch (indx)
            {
                case 0:
                    break;
                case 1:
                    // The charts are built only while the page's Tag is null and the begin/end
                    // Tags hold DateTimes.
                    if (tabControl1.TabPages[1].Tag == null && tbBegin.Tag != null && tbEnd.Tag != null)
                        new GraphViewManager(chartTop, chartBottom, tbChartTop, tbChartBottom, _DictionarySYSAZADetectorByRS485ID, (DateTime)tbBegin.Tag, (DateTime)tbEnd.Tag);
                    break;
                default:
                    break;
            }
        }

        private void btnLoadDateRange_Click(object sender, EventArgs e)
        {
            if (treeView1.SelectedNode != null && (treeView1.SelectedNode.Tag as Dataport) != null)
                LoadDateRangeFromDataPortAndEnterToTextBoxes(treeView1.SelectedNode.Tag as Dataport);
            else
                MessageBox.Show("No Dataport selected! Select dataport from tree first", "Error");
        }

        /// <summary>
        /// The default ticks give TimeSpan.MaxValue, so the window begins at the storage start. Any
        /// other value makes it begin that long before the storage end: with one hour and a storage
        /// end of 14:00 local time, the window is 13:00 to 14:00. _currentMinDateTime and
        /// _currentMaxDateTime become the limits for the date pickers.
        /// </summary>
        private void LoadDateRangeFromDataPortAndEnterToTextBoxes(Dataport dp, long ticks = long.MaxValue)
        {
            DataportStorageDetails dpsd = dp.GetDataportStorageDetails();
            TimeSpan ts = TimeSpan.FromTicks(ticks);
            if(ts == TimeSpan.MaxValue)
                tbBegin.Tag = _currentMinDateTime = dpsd.begin.ToLocalTime();
            else
                tbBegin.Tag = _currentMinDateTime = dpsd.end.ToLocalTime() - ts;
            tbBegin.Text = ((DateTime)tbBegin.Tag).ToString();
           
            tbEnd.Tag = _currentMaxDateTime = dpsd.end.ToLocalTime();
            tbEnd.Text = ((DateTime)tbEnd.Tag).ToString();
        }

        private void TreeView1_NodeMouseClick(object sender, TreeNodeMouseClickEventArgs e)
        {
            // The root device node has no Dataport Tag, so clicking it leaves the current node
            // unchanged.
            if (e.Node.Tag is Dataport)
                _nodeUnderScrutiny = e.Node;
        }

        private void DispalyPortsInTree()
        {
            // One root node named after the device, with one child per dataport keyed by
            // ResourceID and tagged with the Dataport. The sorter is applied once and then
            // cleared, so nodes added later keep their insertion order.
            TreeNode tn = new TreeNode(_device.name);
            treeView1.Nodes.Add(tn);
            for (int i = 0; i < _dataportList.Count; i++)
            {
                tn.Nodes.Add(_dataportList[i].ResourceID, _dataportList[i].name).Tag = _dataportList[i];
            }
            treeView1.Nodes[0].Expand();
            treeView1.TreeViewNodeSorter = new NodeSorter();
            treeView1.Sort();
            treeView1.TreeViewNodeSorter = null;
        }

        private void _device_ResourceAdded(object sender, Dataport rid)
        {
        }

        private void _device_ResourceRemoved(object sender, Dataport rid)
        {
        }

        private void btnPickStartDate_Click(object sender, EventArgs e)
        {
            // tbBegin.Tag and tbEnd.Tag must hold DateTimes, meaning a range was loaded or typed
            // first; otherwise the picker does nothing.
            if (tbBegin.Tag == null || tbEnd.Tag == null)
                return;
            // The picker is limited to the loaded storage bounds and also receives the current
            // end. Each selected port's window gets the new start and keeps its end.
            tbBegin.Tag = GetNewDateTime((DateTime)tbBegin.Tag, _currentMinDateTime, _currentMaxDateTime, tbBegin.Location, (DateTime)tbEnd.Tag);
            tbBegin.Text = ((DateTime)tbBegin.Tag).ToString();
            foreach (var node in _selectedNodes)
            {
                Dataport dp = node.Tag as Dataport;
                _timeWindowByNode[dp] = new TimeWindow()
                {
                    localStartTime = (DateTime)tbBegin.Tag,
                    localEndTime = _timeWindowByNode[dp].localEndTime
                };
            }
        }

        private void btnPickEndDate_Click(object sender, EventArgs e)
        {
            if (tbBegin.Tag == null || tbEnd.Tag == null)
                return;
            // Changing the end also moves the point where the next Refresh resumes for each
            // selected port, since Refresh starts one second after localEndTime.
            tbEnd.Tag = GetNewDateTime((DateTime)tbEnd.Tag, _currentMinDateTime, _currentMaxDateTime, tbEnd.Location, (DateTime)tbBegin.Tag);
            tbEnd.Text = ((DateTime)tbEnd.Tag).ToString();
            foreach (var node in _selectedNodes)
            {
                Dataport dp = node.Tag as Dataport;
                _timeWindowByNode[dp] = new TimeWindow()
                {
                    localStartTime = _timeWindowByNode[dp].localStartTime,
                    localEndTime = (DateTime)tbEnd.Tag
                };
            }
        }

        /// <summary>
        /// The dialog opens 50 px left of and 20 px below the text box position, converted to
        /// screen coordinates through toolStrip1. When the dialog is not confirmed, the input time
        /// is returned unchanged.
        /// </summary>
        private DateTime GetNewDateTime(DateTime varTime, DateTime min, DateTime max, Point location, DateTime oppositeEnd)
        {
            DateTimePicker dt = new DateTimePicker(varTime, min, max, oppositeEnd);
            Point scrPoint = toolStrip1.PointToScreen(location);
            dt.Location = new Point(scrPoint.X - 50, scrPoint.Y + 20);
            if (dt.ShowDialog() == DialogResult.OK)
                return dt.NewDateTime;
            return varTime;
        }


        /// <summary>
        /// Uses the given port, or else the node under scrutiny. The window comes from the date
        /// boxes, or falls back to the last stored hour. The window is stored for the port before
        /// records are fetched. Returns null when there is no port.
        /// </summary>
        private JArray GetDataFromPort(Dataport dataport = null)
        {
            Dataport dp = null;
            if (dataport == null)
                dp = _nodeUnderScrutiny.Tag as Dataport;
            else
                dp = dataport;

            SYSAZADetector sysaza = null;
            // CheckBeginEndDateboxes copies the parsed box texts into the Tags only when both
            // parse; otherwise the window is reloaded as the hour ending at the port's storage
            // end.
            if (!CheckBeginEndDateboxes(false))
                LoadDateRangeFromDataPortAndEnterToTextBoxes(dp,TimeSpan.FromHours(1).Ticks);
            // Both fields of tw are assigned before it is used, which satisfies definite
            // assignment for the struct.
            TimeWindow tw;
            {

                try
                {
                    // The first three characters of the name are read as the RS485 id. Detectors
                    // are cached per id and passed to GraphViewManager. A name that does not start
                    // with a number leaves sysaza null. A null dp also throws here, and the catch
                    // lets the check below return null.
                    Int32 rs485 = Convert.ToInt32(dp.name.Substring(0, 3));
                    if (!_DictionarySYSAZADetectorByRS485ID.ContainsKey(rs485))
                    {
                        sysaza = new SYSAZADetector(dp.name.Substring(0, 3), rs485.ToString());
                        _DictionarySYSAZADetectorByRS485ID.Add(rs485, sysaza);
                    }
                    else
                        sysaza = _DictionarySYSAZADetectorByRS485ID[rs485];
                }
                catch
                { }

                if (dp == null)
                    return null;

                // The window is read after the possible reload above, so it matches what
                // GetRecords is asked for.
                tw.localStartTime = (DateTime)tbBegin.Tag;
                tw.localEndTime = (DateTime)tbEnd.Tag;

                if (!_timeWindowByNode.ContainsKey(dp))
                    _timeWindowByNode.Add(dp, tw);
                else
                    _timeWindowByNode[dp] = tw;

                Cursor.Current = Cursors.WaitCursor;
                // Each record is an array whose element 0 is a Unix time and element 1 the value
                // text, as read below and in InsertDataIntoGrid.
                JArray ja = dp.GetRecords((DateTime)tbBegin.Tag, (DateTime)tbEnd.Tag, int.MaxValue);
                Cursor.Current = Cursors.Default;
                // The records holding a JSON object also feed the detector's vehicles that the
                // charts show.
                if (sysaza != null)
                    foreach (JToken record in ja.Where(r => r[1].ToString().StartsWith("{")))
                        sysaza.AddHistory(UnixTime.FromUnixTime(Convert.ToInt64(record[0])).ToLocalTime(), record[1].ToString());

                return ja;
            }
        }

        /// <summary>
        /// Merges records into the grid in time order. Row Cells[0].Tag holds the row's DateTime
        /// for comparison. rowIndex is not reset between records, so arr must be in ascending time.
        /// For example, with rows 10:00 and 10:05 and records 10:02 and 10:07, 10:02 goes in at
        /// index 1; the walk then passes 10:02 and 10:05, and 10:07 is appended at index 3. A
        /// record whose time equals an existing row's time goes before that row.
        /// </summary>
        private void InsertDataIntoGrid(TreeNode node, JArray arr)
        {
            Text = "Output for " + node.Text;
            // fill data grid
            bool useFilter = tbFilter.Text != "";
            int rowIndex = 0;
            Color c = Color.White;
            Dataport dp = node.Tag as Dataport;
            for (int i = 0; i < arr.Count; i++)
            {
                DateTime dtx = UnixTime.FromUnixTime(Convert.ToInt64(arr[i][0])).ToLocalTime();
                while (dataGridView1.Rows != null && rowIndex < dataGridView1.Rows.Count && (DateTime)dataGridView1.Rows[rowIndex].Cells[0].Tag < dtx)
                    rowIndex++;
                // The colour belongs to the node as assigned by the selection manager, so all of a
                // port's rows share it.
                c = _dataPortSelectionManager.GetColor(node);
                dataGridView1.Rows.Insert(rowIndex, new String[] { dtx.ToString(), arr[i][1].ToString() });
                dataGridView1.Rows[rowIndex].Cells[1].Style.BackColor = c;
                dataGridView1.Rows[rowIndex].Cells[0].Style.BackColor = c;
                // The row Tag links the row to its Dataport for the context menu actions and for
                // RemoveRowsWithTag.
                dataGridView1.Rows[rowIndex].Tag = dp;
                dataGridView1.Rows[rowIndex].Cells[0].Tag = dtx;
                // The filter is a case-sensitive substring test and here hides only the rows just
                // inserted; tbFilter_TextChanged re-applies it to every row.
                if (useFilter)
                    dataGridView1.Rows[rowIndex].Visible = dataGridView1.Rows[rowIndex].Cells["Value"].Value.ToString().Contains(tbFilter.Text);
            }
            // Scrolls to the newest row. When the filter has hidden the rows, setting the scroll
            // position throws and the catch reports it.
            try
            {
                if (dataGridView1.Rows.Count > 0)
                    dataGridView1.FirstDisplayedScrollingRowIndex = dataGridView1.Rows.Count - 1;
            }
            catch (Exception)
            {
                MessageBox.Show("no rows can be displayed, change your filter", "Error");
            }
            // The current cell moves to the last row only when that row is visible.
            if (dataGridView1.Rows.Count > 0 && dataGridView1.Rows[dataGridView1.Rows.Count - 1].Visible)
                dataGridView1.CurrentCell = dataGridView1.Rows[dataGridView1.Rows.Count - 1].Cells[0];
            // Timestamp stays at 140 px and Value takes the rest of the grid width minus a 20 px
            // margin.
            dataGridView1.Columns["Timestamp"].Width = 140;
            dataGridView1.Columns["Value"].Width = dataGridView1.Width - 140 - 20;
        }

        /// <summary>
        /// Both texts must parse. The end is tried only when the begin parsed, and the Tags change
        /// only when both succeed. For example, a begin text of "abc" returns false and leaves both
        /// Tags as they were. With showerror false, nothing is shown to the user.
        /// </summary>
        private Boolean CheckBeginEndDateboxes(bool showerror = false)
        {
            DateTime dtb = DateTime.Now;
            DateTime dte = DateTime.Now;
            bool parsed = false;
            if (!(parsed = DateTime.TryParse(tbBegin.Text, out dtb)) && showerror)
            {
                MessageBox.Show("Invalid date-Time format 'Start Date': use time followed by date", "Error");
                tbBegin.Focus();
                return false;
            }
            if (parsed && !(parsed = DateTime.TryParse(tbEnd.Text, out dte)) && showerror)
            {
                MessageBox.Show("Invalid date-Time format 'End Date': use time followed by date", "Error");
                tbEnd.Focus();
                return false;
            }
            if (parsed)
            {
                tbBegin.Tag = dtb;
                tbEnd.Tag = dte;
            }
            return parsed;
        }

        /// <summary>
        /// Needs a current node. A GET on the data source reads the stored first and last Unix
        /// times. The DeleteQuestion result picks the scope: Yes deletes everything, Cancel aborts,
        /// and any other result deletes the shown window.
        /// </summary>
        private void btnDelete_Click(object sender, EventArgs e)
        {
            bool deleteAllPoints = false;
            if (_nodeUnderScrutiny == null)
            {
                MessageBox.Show("Select a dataport first", "Error");
                return;
            }
            Dataport dataport = _nodeUnderScrutiny.Tag as Dataport;
            string resourceID = dataport.ResourceID;
            // Get dataport info
            JObject json = JObject.Parse(HttpHelper.GetResponseFromHttpGet(WebRequest.Create(TelmeTro.Properties.TelmeTroSettings.Default.PortalsApiUrl + "data-sources/" + resourceID) as HttpWebRequest));
            // get the storage min and max
            string dataBegin = json.SelectToken(@"info.storage.first").ToString();
            string dataEnd = json.SelectToken(@"info.storage.last").ToString();
            DateTime begin;
            // Without a loaded window, each end falls back to the stored first or last time,
            // converted to local time.
            if (tbBegin.Tag != null)
                begin = (DateTime)tbBegin.Tag;
            else
                begin = UnixTime.FromUnixTime(Convert.ToInt64(dataBegin)).ToLocalTime();
            DateTime end;
            if (tbEnd.Tag != null)
                end = (DateTime)tbEnd.Tag;
            else
                end = UnixTime.FromUnixTime(Convert.ToInt64(dataEnd)).ToLocalTime();
            using (var frm = new DeleteQuestion(begin, end))
            {
                DialogResult result = frm.ShowDialog();
                deleteAllPoints = (result == System.Windows.Forms.DialogResult.Yes);
                if (result == System.Windows.Forms.DialogResult.Cancel)
                    return;
            }
            string strUrl = TelmeTro.Properties.TelmeTroSettings.Default.PortalsApiUrl + "data-sources/" + resourceID + "/data";
            // Deleting everything reuses the stored first and last values exactly as returned, and
            // needs a second confirmation.
            if (deleteAllPoints)
            {
                if (MessageBox.Show("Are you SURE to delete ALL entries of " + dataport.name + "(" + dataport.Alias + ")?", "Security Question", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
                {
                    strUrl += @"?starttime=" + dataBegin;
                    strUrl += @"&endtime=" + dataEnd;
                    strUrl += @"&limit=infinity";
                }
                else return;
            }
            else
            {
                // The Tags hold local times, so they are converted to UTC before becoming Unix
                // times for the query.
                strUrl += @"?starttime=" + UnixTime.ToUnixTimeInt(begin.ToUniversalTime());
                strUrl += @"&endtime=" + UnixTime.ToUnixTime(end.ToUniversalTime());
                strUrl += @"&limit=infinity";
            }
            HttpWebResponse webResponse = (HttpHelper.GetResponseFromHttpDelete(WebRequest.Create(strUrl) as HttpWebRequest));
            LogSystem.AddToLog(new LogEntry(Severity.Info, this, "btnDelete_Click: webResponse.StatusCode = " + webResponse.StatusCode.ToString()));
            // Refresh only adds records newer than each port's stored end, so rows already in the
            // grid are not removed here; Reload rebuilds the grid.
            btnRefresh.PerformClick();
        }

        private void btnLastMonth_Click(object sender, EventArgs e)
        {
            // Seconds: 2592000 is 30 × 86400, so this means 30 days.
            SetBeginAndPullData(2592000);
        }

        private void btn1Week_Click(object sender, EventArgs e)
        {
            SetBeginAndPullData(604800);
        }

        private void btn2Days_Click(object sender, EventArgs e)
        {
            SetBeginAndPullData(172800);
        }

        private void btn1Day_Click(object sender, EventArgs e)
        {
            SetBeginAndPullData(86400);
        }
        private void btn12Hours_Click(object sender, EventArgs e)
        {
            SetBeginAndPullData(43200);
        }
        private void btn6Hours_Click(object sender, EventArgs e)
        {
            SetBeginAndPullData(21600);
        }

        /// <summary>
        /// Sets the end to now and the begin that many seconds earlier; for example, 86400 gives
        /// exactly 24 hours. It fetches nothing; the new window is used by the next fetch, which
        /// reparses the box texts.
        /// </summary>
        private void SetBeginAndPullData(int seconds)
        {
            tbEnd.Tag = DateTime.Now;
            tbEnd.Text = ((DateTime)tbEnd.Tag).ToString();
            tbBegin.Tag = ((DateTime)tbEnd.Tag) - new TimeSpan(0, 0, seconds);
            tbBegin.Text = ((DateTime)tbBegin.Tag).ToString();
        }

        /// <summary>
        /// Contains is case-sensitive, and an empty filter matches every value, so clearing the box
        /// shows all rows again.
        /// </summary>
        private void tbFilter_TextChanged(object sender, EventArgs e)
        {
            foreach (DataGridViewRow row in dataGridView1.Rows)
            {
                row.Visible = row.Cells["Value"].Value.ToString().Contains(tbFilter.Text);
            }
        }

        /// <summary>
        /// For each selected port, asks for records from one second after its stored end up to now.
        /// For example, a stored end of 12:00:00 asks for 12:00:01 to now. Only a non-empty result
        /// is merged and moves the window to end at now, so an empty fetch is retried from the same
        /// point next time.
        /// </summary>
        private void btnRefresh_Click(object sender, EventArgs e)
        {

            JArray ja = null;
            for (int i = 0; i < _selectedNodes.Count; i++)
            {
                if (_selectedNodes[i] != null && _selectedNodes[i].Tag != null)
                {
                    Dataport dp = _selectedNodes[i].Tag as Dataport;
                    DateTime dt1 = _timeWindowByNode[dp].localEndTime + new TimeSpan(0,0,1);
                    DateTime dt2 = DateTime.Now; 
                    ja = dp.GetRecords(dt1, dt2, int.MaxValue);
                    if (ja.Count > 0)
                    {
                        InsertDataIntoGrid(_selectedNodes[i], ja);
                        _timeWindowByNode[dp] = new TimeWindow()
                        {
                            localEndTime = dt2,
                            localStartTime = dt1
                        };

                    }
                }
            }
        }

        private void HVMain_SizeChanged(object sender, EventArgs e)
        {
            // The columns come with Load; Mono's autoscaling resizes the form before that.
            if (dataGridView1.Columns.Count == 0)
                return;
            dataGridView1.Columns["Timestamp"].Width = 140;
            dataGridView1.Columns["Value"].Width = dataGridView1.Width - 140 - 20;
        }

        private void treeView1_AfterCheck(object sender, TreeViewEventArgs e)
        {
            
            // Detached while this handler sets Checked itself, so the assignment does not re-enter
            // it; it is reattached at the end.
            treeView1.AfterCheck -= new TreeViewEventHandler(treeView1_AfterCheck);
            JArray ja = null;
            if (e.Node.Checked == true)
            {
                // The manager assigns the node's colour, then the node's data is fetched with the
                // current date boxes and merged into the grid.
                Color c = _dataPortSelectionManager.AddToQueue(e.Node);
                e.Node.BackColor = c;
                e.Node.Checked = true;
                _nodeUnderScrutiny = e.Node;
                _selectedNodes.Add(e.Node);
                ja = GetDataFromPort(null);
                if (ja != null)
                    InsertDataIntoGrid(_nodeUnderScrutiny, ja);
            }
            else
            {
                // RemoveFromQueue returns the node that becomes current. This branch itself leaves
                // the port's rows in the grid.
                _nodeUnderScrutiny = _dataPortSelectionManager.RemoveFromQueue(e.Node);
                _selectedNodes.Remove(e.Node);
                e.Node.BackColor = Color.White;
                e.Node.Checked = false;
            }
            treeView1.AfterCheck += new TreeViewEventHandler(treeView1_AfterCheck);
        }

        /// <summary>
        /// Clears the node's colour and check state, drops it from the selection, and removes its
        /// rows by matching each row Tag to the node's Dataport.
        /// </summary>
        private void _dataPortSelectionManager_NodeRemovedEvent(object sender, TreeNode treenode)
        {
            treenode.BackColor = Color.White;
            treenode.Checked = false;
            _selectedNodes.Remove(treenode);
            RemoveRowsWithTag(dataGridView1, treenode.Tag);
        }

        private JArray GetLastHourFromPort(Dataport dp)
        {
            DataportStorageDetails dsd = dp.GetDataportStorageDetails();
            // Covers the hour ending at the port's storage end, for example 13:00 to 14:00 when
            // storage ends at 14:00.
            return dp.GetRecords(dsd.end - TimeSpan.FromHours(1), dsd.end, int.MaxValue);
        }

        /// <summary>
        /// Linear search by object.Equals; returns -1 when the node is absent.
        /// </summary>
        private int GetIndexOfNode(TreeNode[] nodes, TreeNode node)
        {
            for (int i = 0; i < nodes.Length;i++ )
            {
                if (object.Equals(nodes[i], node))
                    return i;
            }
            return -1;
        }

        /// <summary>
        /// Walks backwards so that removing a row does not shift the indices still to be visited.
        /// </summary>
        private void RemoveRowsWithTag(DataGridView dataGridView, object tag)
        {
            int noRows = dataGridView.Rows.Count - 1;
            if (noRows >= 0)
            {
                for (int i = noRows; i >= 0; i--)
                {
                    if (object.Equals(dataGridView.Rows[i].Tag, tag))
                        dataGridView.Rows.RemoveAt(i);
                }
            }
        }

        /// <summary>
        /// Rebuilds the grid from scratch: each selected port is fetched again with the current
        /// date boxes and merged in time order. This also resets each port's stored window.
        /// </summary>
        private void btnReload_Click(object sender, EventArgs e)
        {
            dataGridView1.Rows.Clear();
            for (int i = 0; i < _selectedNodes.Count; i++)
            {
                if (_selectedNodes[i] != null)
                {
                    Dataport dp = _selectedNodes[i].Tag as Dataport;
                    if (dp != null)
                        InsertDataIntoGrid(_selectedNodes[i], GetDataFromPort(dp));
                }
            }
        }

        /// <summary>
        /// The button Tag stores the original back colour and also serves as the on flag. Turning
        /// on arms the timer for 100 ms; turning off restores the colour and sets abort.
        /// </summary>
        private void btnAuto_Click(object sender, EventArgs e)
        {
            
            if (btnAuto.Tag == null)
            {
                btnAuto.Tag = btnAuto.BackColor;
                btnAuto.BackColor = Color.Orange;
                _timer.ExpireIn(100);
            }
            else
            {
                btnAuto.BackColor = (Color)btnAuto.Tag;
                btnAuto.Tag = null;
                _timer.abort = true; 
            }
        }
        
    }
}
