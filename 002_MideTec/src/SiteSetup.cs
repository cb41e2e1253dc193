/*
 * Shows a grid with one column per online detector on the open ports of the SelbeFenLib instance,
 * and one row per detector or per kind of information (firmware, serial number, descriptor state,
 * PDID, lane width, selected parameters). The user can edit the lane width, reorder lanes and load
 * parameter descriptors. Slow detector work runs outside the UI thread: a one-shot
 * System.Threading.Timer reschedules itself after each tick and takes GUITask objects from a list
 * guarded by a Mutex. Loading descriptors starts as a queued task, reports progress and completion
 * through IniFileManager events, and ends by queuing a poll task that queues one parameter read
 * per parameter row. Detectors report values through ParamValueUpdate, whose handler writes them
 * into the grid through Invoke, and OnClosing detaches the detector and port handlers again.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using IxviRen;
using System.Threading;
using System.Globalization;

namespace MideTec
{
    /// <summary>
    /// Each column carries its Detector in Tag and each information row carries a string key in
    /// Tag, and lookups go through these tags (FindColumnIndex, FindRowIndex) rather than
    /// positions, since columns can change display order and rows are added on demand.
    /// </summary>
    public class SiteSetup : Form
    {
        private SelbeFenLib _dsl;
        private Color _gridColor;
        /// <summary>
        /// Read and replaced only inside timerCB, so it needs no lock; a task stays here until its
        /// state says it finished.
        /// </summary>
        private GUITask _currentTask;
        /// <summary>
        /// Filled from the UI thread and from event handlers, emptied only by the timer thread;
        /// every access goes through _mutex.
        /// </summary>
        private List<GUITask> _taskQueue;
        private TimerCallback timerCBType;
        /// <summary>
        /// Created disabled in Load and used as a one-shot timer: each callback sets the next due
        /// time itself at its end.
        /// </summary>
        private System.Threading.Timer timer;
        private Mutex _mutex;
        private int HeaderRowWidth
        {
            get { return 20; }
        }
        /// <summary>
        /// UI culture name of the thread that built the form; timerCB copies it onto the thread
        /// pool thread so work done there uses the same UI culture.
        /// </summary>
        private string _mainThreadCulture;
        private IContainer components;
        private DataGridView _dataGridView1;
        private HelpProvider hp;

        public SiteSetup(SelbeFenLib dsl)
        {
            // InitializeComponent must run first, because it creates _dataGridView1 and hp, which
            // Localize and the rest of the constructor use.
            InitializeComponent();
            Localize();

            _dsl = dsl;


            _gridColor = System.Drawing.Color.Gray;
            // Rows are only ever added by code, each keyed by its Tag.
            _dataGridView1.AllowUserToAddRows = false;
            _dataGridView1.BorderStyle = BorderStyle.FixedSingle;
            _dataGridView1.GridColor = _gridColor;
            _dataGridView1.CellPainting += new DataGridViewCellPaintingEventHandler(_dataGridView1_CellPainting);
            // CellEndEdit only acts on the lane width row, the one row created editable (by
            // AddGenericRow with readOnly false).
            _dataGridView1.CellEndEdit+=new DataGridViewCellEventHandler(_dataGridView1_CellEndEdit);
            // Double-clicking a cell that holds a detector name swaps two lanes; see
            // _dataGridView1_CellMouseDoubleClick.
            _dataGridView1.CellMouseDoubleClick+=new DataGridViewCellMouseEventHandler(_dataGridView1_CellMouseDoubleClick);

            _dataGridView1.AllowUserToResizeRows = false;

            _dataGridView1.RowHeadersVisible = true;
            _dataGridView1.RowHeadersWidthSizeMode = DataGridViewRowHeadersWidthSizeMode.AutoSizeToDisplayedHeaders;
            _dataGridView1.RowHeadersBorderStyle = DataGridViewHeaderBorderStyle.Single;
            _dataGridView1.RowHeadersDefaultCellStyle.Alignment= DataGridViewContentAlignment.MiddleCenter;
            _dataGridView1.RowHeadersDefaultCellStyle.BackColor = _dataGridView1.BackgroundColor;
            _dataGridView1.RowHeadersDefaultCellStyle.ForeColor = _dataGridView1.ForeColor;
            _dataGridView1.RowHeaderMouseClick += new DataGridViewCellMouseEventHandler(_dataGridView1_RowHeaderMouseClick);

            _dataGridView1.ColumnHeadersVisible = true;
            _dataGridView1.ColumnHeadersBorderStyle = DataGridViewHeaderBorderStyle.None;
            _dataGridView1.ColumnHeaderMouseClick += new DataGridViewCellMouseEventHandler(_dataGridView1_ColumnHeaderMouseClick);


            // The queue and its mutex exist before Load starts the timer that reads them.
            _taskQueue = new List<GUITask>();
            _currentTask = null;
            _mutex = new Mutex();
        }

        private void Localize()
        {
            // Only de-DE changes the help file; any other culture keeps whatever HelpNamespace hp
            // already has.
            _mainThreadCulture = Thread.CurrentThread.CurrentUICulture.Name;
            if (_mainThreadCulture == "de-DE")
            {
                hp.HelpNamespace = "Help\\DetSoftHP_de-DE.chm";
            }
        }

        private void InstallationSetup_Load(object sender, EventArgs e)
        {
            Icon = MideTec.Properties.Resources.tbicon;
            this.timerCBType = new TimerCallback(this.timerCB);
            // Due time and period -1 (Timeout.Infinite) keep the timer stopped, so no callback can
            // run while the columns and rows below are being built.
            this.timer = new System.Threading.Timer(timerCBType, null, -1, -1);

            int formWidth;

            // Columns and detector rows are added first for every open port; the information rows
            // below are added per column afterwards, so all of them end up beneath the detector
            // rows.
            foreach (COMPort port in _dsl)
            {
                if (port.IsOpen)
                {
                    if (port.detectorList != null)
                        AddDetectorsFromPort(port);
                }
            }

            foreach (DataGridViewColumn dgvc in _dataGridView1.Columns)
            {
                dgvc.AutoSizeMode = DataGridViewAutoSizeColumnMode.DisplayedCells;
                dgvc.DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleCenter;
                dgvc.HeaderCell.Style.Alignment = DataGridViewContentAlignment.MiddleCenter;

                Detector detector = dgvc.Tag as Detector;
                // Attached before AddParameterRow below asks the detector for values, so a value
                // reported for those requests reaches det_ParamValueUpdate.
                detector.ParamValueUpdate += new Detector.ParamValueUpdateHandler(det_ParamValueUpdate);

                AddFirmwareInfoRow(dgvc, _dataGridView1);
                AddSerialNumber(dgvc, _dataGridView1);
                AddParamDescriptorInfo(dgvc, _dataGridView1);
                AddPDIDRow(dgvc, _dataGridView1);
                // Its tag "Firmware_LaneWidth" is the key CellEndEdit checks.
                AddGenericRow(dgvc, _dataGridView1, detector.LaneWidth, "Lanewidth",  "Firmware_LaneWidth", false);

                // Parameters 169 and 190 get rows here only when the descriptor file is fully
                // loaded; for other columns IniFileManager_ProcessComplete adds them after
                // loading.
                if (detector.IniFile.IniFileStatus == IniFile.Status.IsFull) {
                    AddParameterRow(dgvc, _dataGridView1, detector.IniFile.GetParamByID(169));
                    AddParameterRow(dgvc, _dataGridView1, detector.IniFile.GetParamByID(190));
                }
            }

            // The form is widened to fit the grid: column widths plus row header width plus the
            // space the form uses outside the grid. For example, columns 80 and 80, row headers
            // 120, form 400 and grid 380 give 280 + (400 - 380) + 2 = 302.
            formWidth = 0;
            foreach (DataGridViewColumn dc in _dataGridView1.Columns)
                formWidth += dc.Width;

            formWidth += _dataGridView1.RowHeadersWidth;

            this.Width = formWidth + (this.Width - _dataGridView1.Width) + 2;
            // Due in 10 ms with period 0, which disables periodic signaling: one callback, after
            // which timerCB reschedules itself.
            timer.Change(10, 0);
        }


        /// <summary>
        /// this taskmanager is required because most task can be processed asynchronously
        /// </summary>
        /// <param name="arg"></param>
        private void timerCB(object arg)
        {
            // -1 would leave the timer stopped; every branch below replaces it, so the chain of
            // callbacks continues.
            int nextTaskTime = -1;


            // The callback runs on thread pool threads, which can differ between ticks and carry
            // their own UI culture, so the culture is checked and set on every tick.
            if (string.Compare(_mainThreadCulture, Thread.CurrentThread.CurrentUICulture.Name) != 0)
            {
                Thread.CurrentThread.CurrentUICulture = new CultureInfo(_mainThreadCulture);
            }

            // A task stays current until its state becomes State_CompleteSuccess or State_CompleteFailed. In any other state
            // it is run again on the next tick, after its WaitTime. NOT_ASSIGNED does
            // nothing, so it stays State_Running and repeats this way.
            if (_currentTask != null)
            {
                switch (_currentTask.State)
                {
                    // A finished task is replaced by its follow-up; when that is null, the next
                    // tick 10 ms later takes work from the queue.
                    case GUITaskState.State_CompleteSuccess: _currentTask = _currentTask.NextTaskOnSuccess; break;
                    case GUITaskState.State_CompleteFailed: _currentTask = _currentTask.NextTaskOnFail; break;
                }

                if (_currentTask != null)
                    nextTaskTime = _currentTask.WaitTime;
                else
                    nextTaskTime = 10;
            }
            else
            {
                // The count is read under the lock, which is released before dequeuing. Only this
                // callback removes tasks and callbacks never overlap, since the next one is
                // scheduled at the end of this one, so the count cannot drop to zero in between.
                _mutex.WaitOne();
                int countTasks = _taskQueue.Count;
                _mutex.ReleaseMutex();

                if (countTasks > 0)
                {
                    // A newly dequeued task is processed on this same tick; its WaitTime is the
                    // delay after it runs before its state is checked.
                    _currentTask = this.GetFirstTaskAndRemoveFromQueue();
                    nextTaskTime = _currentTask.WaitTime;
                }
                else
                    nextTaskTime = 10; // no Tasks in queue
            }

            // Runs a new task, a follow-up, or again a task that has not finished.
            if (_currentTask != null)
                ProcessTask(_currentTask);

            // Period -1 keeps the timer one-shot, so this is the only place the next callback is
            // scheduled.
            timer.Change(nextTaskTime, -1);

        }

        /// <summary>
        /// State changes here apply to the task passed in, the current one.
        /// </summary>
        private void ProcessTask(GUITask task)
        {
            // Set before the switch, so a task type this switch does not complete stays Running
            // and timerCB runs it again.
            task.State = GUITaskState.State_Running;

            GUITaskType taskType = task.TaskType;
            string RowTag;
            Detector detector;
            ushort paramID;

        

            switch (taskType)
            {
                // Queues one READ_PARAMVALUE_BY_UNIQUEID task per parameter row, all for the
                // detector in TaskArg. Rows are shared by all columns, so this also reads IDs
                // whose rows were added for other detectors.
                case GUITaskType.POLL_ALL_DESCRIPTOR_BASED_PARAMS:
                    
                    /* for all DataGridView Rows with Tag that contains "Parameter_" add Task to GetParamValue from Detector */
                    foreach (DataGridViewRow dgvr in _dataGridView1.Rows)
                    {
                        RowTag = dgvr.Tag as string;


                        if (RowTag != null && RowTag.Contains("Parameter_"))
                        {
                            detector = task.TaskArg as Detector;
                            // The tag must be "Parameter_" followed by a number: "Parameter_190"
                            // gives 190, while non-numeric text after the prefix makes
                            // Convert.ToUInt16 throw on the timer thread.
                            paramID = Convert.ToUInt16(RowTag.Substring("Parameter_".Length));
                            // The argument array is unboxed below with (ushort) and (int), so its
                            // items must be boxed as exactly those types: paramID is a ushort and
                            // 50 is an int literal.
                            GUITask nextTask = new GUITask(task, 30, null, null, GUITaskType.READ_PARAMVALUE_BY_UNIQUEID, new object[]{detector,paramID,50});
                            this.AddTaskToTaskQueue(nextTask);

                        }
                    }
                    // Completing at once lets timerCB move on while the queued reads wait their
                    // turn.
                    task.State = GUITaskState.State_CompleteSuccess;
                    break;

                case GUITaskType.READ_PARAMVALUE_BY_UNIQUEID:

                    object[] args = task.TaskArg as object[];
                    Detector det = args[0] as Detector;
                    ushort ParamID = (ushort)args[1];
                    int timeViolation = (int)args[2];
                    // The third item, 50 here, becomes GetValueByUniqueID's second argument;
                    // AddParameterRow passes 1 in the same place.
                    det.GetValueByUniqueID(ParamID,timeViolation);

                    // Marked successful without looking at the result; grid cells are filled only
                    // by det_ParamValueUpdate.
                    task.State = GUITaskState.State_CompleteSuccess;

                    break;



                case GUITaskType.NOT_ASSIGNED:
                    break;

                case GUITaskType.READ_INIFILE:
                    // TaskArg is {detector, cell}, as built in _dataGridView1_MouseClick.
                    object[] args2 = task.TaskArg as object[];
                    
                    Detector aDetector = args2[0] as Detector;
                    DataGridViewCell dgvCell = args2[1] as DataGridViewCell;

                    // Built on the UI thread through SetupProgressBar, because this code runs on
                    // the timer thread.
                    ProgressBar pb = SetupProgressBar();

                   
                    dgvCell.Tag = pb;

                    // With Bottom left out of the anchor, the grid keeps its height when the form
                    // grows to make room for the status bar.
                    this.Invoke((MethodInvoker)delegate { _dataGridView1.Anchor = AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Top; });
                    // Grows the form by the progress bar's height on top of the height the rows
                    // need.
                    UpdateHeight(this, pb.Height);
                    
                    
                    // Both handlers are removed again in IniFileManager_ProcessComplete and in
                    // OnClosing.
                    aDetector.Port.IniFileManager.ProcessComplete += new IniFileManager.ProcessCompleteDelegate(IniFileManager_ProcessComplete);
                    aDetector.Port.IniFileManager.ProgressUpdate  += new IniFileManager.ProgressUpdateDelegate(IniFileManager_ProgressUpdate);
                    aDetector.Port.IniFileManager.ReadIniFile(aDetector);
                    


                    // Success here means only that reading has started; the end of reading is
                    // handled by IniFileManager_ProcessComplete.
                    task.State = GUITaskState.State_CompleteSuccess;
                    break;
            }

        }
          
        private void _dataGridView1_ColumnHeaderMouseClick(object sender, DataGridViewCellMouseEventArgs e)
        {
            if (e.Button.Equals(MouseButtons.Right))
            {
                Detector det = _dataGridView1.Columns[e.ColumnIndex].Tag as Detector;

                
                // Sized from numOfParamsTotal and filled while enumerating the IniFile, so the
                // enumeration must not yield more parameters than that count.
                MenuItem[] ParamMenuItems = new MenuItem[det.IniFile.numOfParamsTotal];
                int n = 0;

                if (det != null)
                {
                    foreach (DetParam dp in det.IniFile)
                    {
                        ParamMenuItems[n] = new MenuItem(dp.ToString());
                        // Each menu item carries its parameter ID in Tag.
                        ParamMenuItems[n].Tag = dp.paramID;
                        ParamMenuItems[n++].Click += new EventHandler(InstallationSetup_Click);

                    }
                }
                ContextMenu cm = new ContextMenu(new MenuItem[] {
                                                                new MenuItem("Add Row",ParamMenuItems),
                                                                new MenuItem("Remove Row") });

                cm.Show(_dataGridView1, new Point(e.X, e.Y));
            }
        }

        private void _dataGridView1_MouseClick(object sender, MouseEventArgs e)
        {
            if (e.Button.Equals(MouseButtons.Left) )
            {
                // The row comes from CurrentRow, which the click has just moved, and the column
                // from CurrentCell. This handler is attached once, when AddParamDescriptorInfo
                // creates the row.
                if ((string)_dataGridView1.CurrentRow.Tag == "Bootloader_ParamDescriptorInfo")
                {
                    Detector det = _dataGridView1.Columns[_dataGridView1.CurrentCell.ColumnIndex].Tag as Detector;
                    if (det.IniFile.IniFileStatus != IniFile.Status.IsFull) // only require if not already loaded 
                    {
                        // Queued so the UI thread stays responsive; the cell travels with the task
                        // so the task can hang the progress bar on its Tag.
                        GUITask nextTask = new GUITask(null, 30, null, null, GUITaskType.READ_INIFILE, new object[] { det, _dataGridView1.CurrentCell });
                        AddTaskToTaskQueue(nextTask);
                    }
                }
            }
        }

        private ProgressBar SetupProgressBar()
        {
            // Controls must be created and added on the thread that owns the form; from the timer
            // thread, Invoke runs SetupProgressBarCB there and returns its result.
            if (this.InvokeRequired)
            {
                SetupProgressBarDelegate d = new SetupProgressBarDelegate(SetupProgressBarCB);
                return (ProgressBar)this.Invoke(d);
            }
            else
                return SetupProgressBarCB();
        }
        private ProgressBar SetupProgressBarCB()
        {
            // The bar fills a StatusBar docked at the bottom; other handlers find it again by the
            // type name "StatusBar" and take its first child.
            ProgressBar pb = new ProgressBar();
            pb.Dock = DockStyle.Fill;
            pb.Name = "ReadDescPB";
            StatusBar sb = new StatusBar();
            sb.Controls.Add(pb);
            sb.Dock = DockStyle.Bottom;
            this.Controls.Add(sb);

            return pb;
        }

        private void IniFileManager_ProgressUpdate(object sender, int percentage, int remainder)
        {
            // Takes the first control whose type name is "StatusBar" and treats its first child as
            // the bar; percentage must lie within the bar's Minimum and Maximum (0 to 100 by
            // default), or setting Value throws.
            foreach (Control c in this.Controls)
            {
                if (c.GetType().Name == "StatusBar")
                {
                    ProgressBar pb = c.Controls[0] as ProgressBar;
                    SetControlValue(pb, percentage);
                    return;
                }
            }
        }

        private void SetControlValue(ProgressBar pb, int percentage)
        {
            // The event can arrive on another thread; Invoke moves the Value change onto the
            // form's thread and waits for it.
            if (this.InvokeRequired)
            {
                SetControlValueDelegate d = new SetControlValueDelegate(SetControlValueCB);
                this.Invoke(d, new object[] { pb, percentage });
            }
            else
                SetControlValueCB(pb, percentage);
        }
        private void SetControlValueCB(ProgressBar pb, int value)
        {
            pb.Value = value;
        }

        private void IniFileManager_ProcessComplete(object sender, TaskType task)
        {
            // sender is used as the Detector whose file was read; only TASK_READINIFILE is
            // handled.
            Detector det = sender as Detector;

            if (task == TaskType.TASK_READINIFILE)
            {
                // Removing a new delegate instance works because delegates with the same target
                // and method compare equal. Without this, each later READ_INIFILE task would add
                // another subscription and the handlers would run several times.
                det.Port.IniFileManager.ProcessComplete -= new IniFileManager.ProcessCompleteDelegate(IniFileManager_ProcessComplete);
                det.Port.IniFileManager.ProgressUpdate -= new IniFileManager.ProgressUpdateDelegate(IniFileManager_ProgressUpdate);

                
 
                // Removes the progress bar and its status bar through the Invoke-aware helper,
                // then shrinks the form back to the height the rows need.
                foreach (Control c in this.Controls)
                {
                    if (c.GetType().Name == "StatusBar")
                    {
                        RemoveControl(c.Controls, c.Controls[0]);
                        RemoveControl(this.Controls, c);
                    }
                }

                UpdateHeight(this, 0);
                // -1 when the descriptor row does not exist, in which case the loop changes
                // nothing.
                int rowIndex = FindRowIndex("Bootloader_ParamDescriptorInfo");

                // Every column whose detector shares the loaded descriptors (same port, family and
                // PDID) gets them, not only the one clicked.
                foreach (DataGridViewColumn col in _dataGridView1.Columns)
                {
                    Detector d = (Detector)col.Tag;
                    if (rowIndex == -1 || d.IniFile != det.IniFile)
                        continue;
                    // Replaces the "load" button cell that AddParamDescriptorInfo put in this
                    // column.
                    DataGridViewTextBoxCell cell = new DataGridViewTextBoxCell();
                    cell.Value = "available";
                  
                    // Invoke runs synchronously on the UI thread, so col, cell and rowIndex still
                    // hold this iteration's values.
                    this.Invoke((MethodInvoker)delegate { this._dataGridView1.Rows[rowIndex].Cells[col.Index] = cell; });

                    // The column gets the parameter rows that Load gives to columns whose
                    // descriptors were already loaded.
                    this.Invoke((MethodInvoker)delegate { AddParameterRow(col, _dataGridView1, d.IniFile.GetParamByID(169)); AddParameterRow(col, _dataGridView1, d.IniFile.GetParamByID(190)); });

                    // Each matching detector gets its own poll task, which in turn queues the
                    // parameter reads.
                    GUITask nextTask = new GUITask(null, 50, null, null, GUITaskType.POLL_ALL_DESCRIPTOR_BASED_PARAMS, d);
                    this.AddTaskToTaskQueue(nextTask);

                }
            }


        }
        private void AddTaskToTaskQueue(GUITask gt)
        {
            // The lock is held only for the single list operation, because the UI thread and the
            // timer thread both reach this list.
            _mutex.WaitOne();
            _taskQueue.Add(gt);
            _mutex.ReleaseMutex();
        }
        private GUITask GetFirstTaskAndRemoveFromQueue()
        {

            _mutex.WaitOne();
            // Callers must know the queue is not empty: on an empty list _taskQueue[0] throws.
            GUITask tmpTask = _taskQueue[0];
            _taskQueue.RemoveAt(0);
            _mutex.ReleaseMutex();

            return tmpTask;
        }


        private void InstallationSetup_Click(object sender, EventArgs e)
        {

        }

        private void _dataGridView1_CellEndEdit(object sender, DataGridViewCellEventArgs e)
        {
            string rowTag = _dataGridView1.Rows[e.RowIndex].Tag as string;
            Detector det = _dataGridView1.Columns[e.ColumnIndex].Tag as Detector;
            DataGridViewCell dgvc = _dataGridView1.Rows[e.RowIndex].Cells[e.ColumnIndex]; 


            if (rowTag == "Firmware_LaneWidth")
            {
                double doubleValue;
                // double.TryParse uses the thread's current culture, so on a de-DE system "3,5"
                // parses to 3.5.
                bool parsed = double.TryParse(Convert.ToString(_dataGridView1.CurrentCell.Value), out doubleValue);

                // Values outside 3 to 6, or text that is not a number, are rejected by writing
                // back the detector's current LaneWidth: 7 or "abc" restore the old value, while
                // 4.5 is accepted.
                if (!parsed || (doubleValue < 3) || (doubleValue > 6))
                {
                    dgvc.Value = det.LaneWidth.ToString();
                    return;
                }
                det.LaneWidth = doubleValue;

                double minMountingHeight = 0;

                // Minimum mounting height is 2·tan(angle)·value of parameter 169, with 10° (π/18)
                // below 3 classes and 22° otherwise. For a value of 10 this gives 2·0.1763·10 ≈
                // 3.53 or 2·0.4040·10 ≈ 8.08.
                if (det.NumClasses < 3)
                    minMountingHeight = 2 * Math.Tan(Math.PI / 18) * (double)det.DetParamValues[169].ValueConditioned;  //169 is the ID for uiI_CLA_facMD whose unit is [min.] and type indicates whether the factory mounting height has been set or not
                else 
                    minMountingHeight = 2 * Math.Tan(Math.PI * 22 / 180) * (double)det.DetParamValues[169].ValueConditioned;

               // Compares against the new lane width in the cell: with 3.53 from above, a lane
               // width of 3.5 shows the message and 4 does not.
               if (minMountingHeight > Convert.ToDouble(dgvc.Value))
               {  MessageBox.Show("The detector is mounted too high to accomodate the specified lane width." + Environment.NewLine +
                 "To avoid unecessary status alarms, the following Status Flags are disabled: ");
               }



            }
        }

        private void _dataGridView1_RowHeaderMouseClick(object sender, DataGridViewCellMouseEventArgs e)
        {
          
        }

        private void _dataGridView1_CellMouseDoubleClick(object sender, DataGridViewCellMouseEventArgs e)
        {
            DataGridViewColumn dataGridViewColumn = null;
            // Clicks in the row header column have index -1 and are ignored.
            if (e.ColumnIndex < 0)
                return;
            Detector det = _dataGridView1.Columns[e.ColumnIndex].Tag as Detector;

            // Finds the column whose detector's ToString equals the clicked cell's text. Detector
            // rows hold those names (see AddDetectorsFromPort), so double-clicking detector B's
            // name in A's column finds B's column; if several match, the last one wins.
            foreach (DataGridViewColumn dgvc in _dataGridView1.Columns)
            {
                if (dgvc.Tag.ToString() == _dataGridView1.CurrentCell.Value.ToString())
                    dataGridViewColumn = dgvc;
 
            }



            if (dataGridViewColumn != null)
            {
   
                // The two columns swap display position and header cell, so the lane labels stay
                // in place on screen while the detectors under them trade places.
                DataGridViewHeaderCell tmpHeaderCell = _dataGridView1.Columns[e.ColumnIndex].HeaderCell;
                int tmpDisplayIndex = _dataGridView1.Columns[e.ColumnIndex].DisplayIndex;

                _dataGridView1.Columns[e.ColumnIndex].DisplayIndex = dataGridViewColumn.DisplayIndex;
                _dataGridView1.Columns[e.ColumnIndex].HeaderCell = dataGridViewColumn.HeaderCell;

                dataGridViewColumn.DisplayIndex = tmpDisplayIndex;
               dataGridViewColumn.HeaderCell = (DataGridViewColumnHeaderCell)tmpHeaderCell;

            }
        }

        private void _dataGridView1_CellPainting(object sender, DataGridViewCellPaintingEventArgs e)
        {
        }

        /// <summary>
        /// Reuses the row keyed by Tag, or creates it once with Label and readOnly; later calls
        /// only fill this column's cell. The value is stored as text in the current culture, so 3.5
        /// becomes "3,5" under de-DE, which matches how CellEndEdit parses it.
        /// </summary>
        private void AddGenericRow(DataGridViewColumn col, DataGridView dgv, double numericValue, string Label, string Tag, bool readOnly)
        {
            Detector det = col.Tag as Detector;
            int rowIndex = FindRowIndex(Tag);
            
            if (rowIndex == -1)
            {
                rowIndex = dgv.Rows.Add();
                _dataGridView1.Rows[rowIndex].ReadOnly = readOnly;
                UpdateHeight(this, 0);
                dgv.Rows[rowIndex].Tag = Tag;
                dgv.Rows[rowIndex].HeaderCell.Value = Label;

            }

            dgv.Rows[rowIndex].Cells[col.Index].Value = numericValue.ToString();
        }

        /// <summary>
        /// The row key is "Parameter_" plus the ID, e.g. "Parameter_169", and the header shows
        /// dp.ToString(). No cell is written here: the value is requested from the detector, and
        /// det_ParamValueUpdate writes it.
        /// </summary>
        private void AddParameterRow(DataGridViewColumn col, DataGridView dgv,DetParam dp)
        {
            Detector det = col.Tag as Detector;
            int rowIndex = FindRowIndex("Parameter_"+dp.paramID.ToString());
            if (rowIndex == -1)
            {
                rowIndex = dgv.Rows.Add();
                _dataGridView1.Rows[rowIndex].ReadOnly = true;
                UpdateHeight(this, 0);
                dgv.Rows[rowIndex].Tag = "Parameter_" + dp.paramID.ToString();
                dgv.Rows[rowIndex].HeaderCell.Value = dp.ToString();

            }
            det.GetValueByUniqueID(dp.paramID, 1);

        }

        /// <summary>
        /// The first call creates the row and attaches the grid's MouseClick handler, so that
        /// handler is attached once however many columns pass through here.
        /// </summary>
        private void AddParamDescriptorInfo(DataGridViewColumn col, DataGridView dgv)
        {

            Detector det = col.Tag as Detector;

            int rowIndex = FindRowIndex("Bootloader_ParamDescriptorInfo");
            if (rowIndex == -1)
            {
                rowIndex = dgv.Rows.Add();
                _dataGridView1.Rows[rowIndex].ReadOnly = true;
                UpdateHeight(this, 0);
                dgv.Rows[rowIndex].Tag = "Bootloader_ParamDescriptorInfo";
                dgv.Rows[rowIndex].HeaderCell.Value = "Parameter Descriptor Info";
                dgv.MouseClick+=new MouseEventHandler(_dataGridView1_MouseClick);

            }

            // A fully loaded file shows text; otherwise a button cell labelled "load" appears, and
            // the MouseClick handler reacts to it by queuing READ_INIFILE.
            if (det.IniFile.IniFileStatus == IniFile.Status.IsFull)
                dgv.Rows[rowIndex].Cells[col.Index].Value = "available" ;
            else 
            {
                DataGridViewButtonCell bc = new DataGridViewButtonCell();
                bc.Value = "load";
                dgv.Rows[rowIndex].Cells[col.Index] = bc;
            }

        }

        private void AddSerialNumber(DataGridViewColumn col, DataGridView dgv)
        {
            Detector det = col.Tag as Detector;
            int rowIndex = FindRowIndex("Bootloader_SerialNr");

            if (rowIndex == -1)
            {
                rowIndex = dgv.Rows.Add();
                _dataGridView1.Rows[rowIndex].ReadOnly = true;
                UpdateHeight(this, 0);
                dgv.Rows[rowIndex].HeaderCell.Value = "Serial Number";
                dgv.Rows[rowIndex].Tag = "Bootloader_SerialNr";
            }

            dgv.Rows[rowIndex].Cells[col.Index].Value = det.BHDeviceSNString;
        }

        private void AddFirmwareInfoRow(DataGridViewColumn col, DataGridView dgv)
        {
            Detector det = col.Tag as Detector;

            int rowIndex = FindRowIndex("Bootloader_FWInfo");
            if (rowIndex == -1)
            {
                rowIndex = dgv.Rows.Add();
                _dataGridView1.Rows[rowIndex].ReadOnly = true;
                UpdateHeight(this, 0);
                dgv.Rows[rowIndex].HeaderCell.Value = "Firmware";
                dgv.Rows[rowIndex].Tag = "Bootloader_FWInfo";
            }

            // FWVersion is divided by 100 and shown with two decimals, followed by the revision.
            dgv.Rows[rowIndex].Cells[col.Index].Value = string.Format("{0:F2} / {1}", det.FWVersion / 100, det.FWRevision);

        }

        private void AddPDIDRow(DataGridViewColumn col, DataGridView dgv)
        {
            Detector det = col.Tag as Detector;

            int rowIndex = FindRowIndex("Bootloader_PDID");
            if (rowIndex == -1)
            {
                rowIndex = dgv.Rows.Add();
                _dataGridView1.Rows[rowIndex].ReadOnly = true;
                UpdateHeight(this, 0);
                dgv.Rows[rowIndex].HeaderCell.Value = "Index / PDID";
                dgv.Rows[rowIndex].Tag = "Bootloader_PDID";
            }


            dgv.Rows[rowIndex].Cells[col.Index].Value = string.Format("{0} / {1}",det.BHFamily, det.FWPDID);

        }
        /// <summary>
        /// Reuses or creates the "Parameter_Lanewidth" row and puts an empty read-only text cell in
        /// this column.
        /// </summary>
        private void AddLaneWidth(DataGridViewColumn col, DataGridView dgv)
        {
            Detector det = col.Tag as Detector;

            int rowIndex = FindRowIndex("Parameter_Lanewidth");

            if (rowIndex == -1)
            {
                rowIndex = dgv.Rows.Add();
                _dataGridView1.Rows[rowIndex].ReadOnly = true;
                UpdateHeight(this, 0);
                dgv.Rows[rowIndex].HeaderCell.Value = "Lane Width";
                dgv.Rows[rowIndex].Tag = "Parameter_Lanewidth";
            }

            dgv.Rows[rowIndex].Cells[col.Index] = new DataGridViewTextBoxCell();
            dgv.Rows[rowIndex].Cells[col.Index].ReadOnly = true; 

        }

        /// <summary>
        /// May be called on another thread. Row and column are looked up by tag and by detector
        /// reference through the Invoke-aware helpers, and values with no matching row or column
        /// are dropped.
        /// </summary>
        private void det_ParamValueUpdate(object sender, DetParamValue dpv)
        {
            Detector det = sender as Detector;

            int colIndex = FindColumnIndex(det);

            int rowIndex = FindRowIndex("Parameter_" + dpv.detParam.paramID.ToString());

            if(rowIndex >=0 && colIndex >=0)
            this._dataGridView1.Invoke((MethodInvoker)delegate { this._dataGridView1.Rows[rowIndex].Cells[colIndex].Value = dpv.ToString(); });

        }


        private void AddDetectorsFromPort(COMPort port)
        {
            // Starts at 0 for each port, so headers read "Lane 0", "Lane 1" and so on per port;
            // each header cell's Tag gets the number after the increment, e.g. 1 for "Lane 0".
            int aislenr = 0;

            // The type name check admits only objects whose runtime type is exactly
            // IxviRen.COMPort.
            if (port != null &&
                    port.GetType().ToString() == "IxviRen.COMPort" &&
                    port.IsOpen &&
                    port.detectorList != null)
            {
                foreach (Detector detector in port.detectorList)
                {
                    if (detector.OnlineStatus == DetectorOnlineStatus.Online)
                    {

                        int newColIndex = _dataGridView1.Columns.Add(port.ToString() + "_" + detector.ToString(), "Lane " + aislenr++.ToString());
                        _dataGridView1.Columns[newColIndex].HeaderCell.Tag = aislenr;

                        // Each online detector adds one column and one untagged row; no other rows
                        // exist while Load runs this, so newRowIndex equals newColIndex.
                        int newRowIndex = _dataGridView1.Rows.Add();
                        _dataGridView1.Rows[newRowIndex].ReadOnly = true;
                        UpdateHeight(this, 0);

                        _dataGridView1.Columns[newColIndex].Tag = detector;

                        // Outer variable col walks rows and inner row walks columns. The pass
                        // copies each existing row's name into the new column and writes the new
                        // detector's name across the new row, so row k shows detector k's name in
                        // every column. For a third detector, cells [0][2] and [1][2] copy det0
                        // and det1 from their left neighbours, and row 2 becomes det2, det2, det2.
                        for (int col = 0; col <= newRowIndex; col++)
                        {
                            for (int row = 0; row <= newColIndex; row++)
                            {

                                if (row == newColIndex && col == newRowIndex)
                                    _dataGridView1.Rows[col].Cells[row].Value = detector.ToString();
                                else if (row > col)
                                    _dataGridView1.Rows[col].Cells[row].Value = _dataGridView1.Rows[col].Cells[row - 1].Value;
                                else if (row < col)
                                {
                                    if (col == newRowIndex)
                                        _dataGridView1.Rows[col].Cells[row].Value = detector.ToString();
                                    else
                                        _dataGridView1.Rows[col].Cells[row].Value = _dataGridView1.Rows[col].Cells[col].Value;
                                }
                            }
                        }

                        // Highlights the cell where a detector meets its own column.
                        _dataGridView1.Rows[newRowIndex].Cells[newColIndex].Style.BackColor = Color.LightBlue;
                    }
                }
            }

        }


        protected override void OnClosing(CancelEventArgs e)
        {

            // Every column's Tag is the Detector set by AddDetectorsFromPort.
            foreach (object col in _dataGridView1.Columns)
            {
                Detector det = (col as DataGridViewColumn).Tag as Detector;
                // The handler references this form. While it stays subscribed, a detector kept by
                // SelbeFenLib keeps the form reachable and keeps writing into its grid.
                det.ParamValueUpdate -= new Detector.ParamValueUpdateHandler(det_ParamValueUpdate);
                if (det.Port != null && det.Port.IniFileManager != null)
                {
                    det.Port.IniFileManager.ProcessComplete -= new IniFileManager.ProcessCompleteDelegate(IniFileManager_ProcessComplete);
                    det.Port.IniFileManager.ProgressUpdate -= new IniFileManager.ProgressUpdateDelegate(IniFileManager_ProgressUpdate);
                }
            }

            _dataGridView1.CellPainting -= new DataGridViewCellPaintingEventHandler(_dataGridView1_CellPainting);
            _dataGridView1.CellEndEdit -= new DataGridViewCellEventHandler(_dataGridView1_CellEndEdit);
            _dataGridView1.CellMouseDoubleClick -= new DataGridViewCellMouseEventHandler(_dataGridView1_CellMouseDoubleClick); 
            _dataGridView1.RowHeaderMouseClick -= new DataGridViewCellMouseEventHandler(_dataGridView1_RowHeaderMouseClick);

            base.OnClosing(e);

        }

        private void RemoveControl(Control.ControlCollection controlCollection, Control control)
        {
            // Control collections must be changed on the owning thread; Invoke waits until the
            // removal is done.
            if (this.InvokeRequired)
            {
                RemoveControlDelegate d = new RemoveControlDelegate(RemoveControlCB);
                this.Invoke(d, new object[] { controlCollection, control });
            }
            else
                RemoveControlCB(controlCollection, control);
        }

        private void RemoveControlCB(Control.ControlCollection controlCollection, Control control)
        {
            // An ArgumentException from Remove is ignored.
            try { controlCollection.Remove(control); }
            catch (ArgumentException) { }
        }

        /// <summary>
        /// f is this form in every call shown here.
        /// </summary>
        private int UpdateHeight(Form f, int p)
        {
            if (f.InvokeRequired)
            {
                UpdateHeightDelegate d = new UpdateHeightDelegate(UpdateHeightCB);
                return (int)this.Invoke(d, new object[] { f, p });
            }
            else
                return UpdateHeightCB(f, p);
        }

        private int UpdateHeightCB(Form f, int p)
        {
            // Height is the sum of row heights, plus column header height, plus p, plus 50. For 7
            // rows of 22 px, headers of 23 px and p = 0 this gives 154 + 23 + 50 = 227; each added
            // row calls this, so the form grows row by row.
            int gridHeight = 0;

            foreach (DataGridViewRow dgvr in _dataGridView1.Rows)
                gridHeight += dgvr.Height;

            gridHeight += _dataGridView1.ColumnHeadersHeight + p;
            f.Height = gridHeight + 50;

            return gridHeight + 50;
        }

        private int FindRowIndex(string descriptor)
        {
            // Callable from any thread; from the timer or detector threads the search runs on the
            // grid's thread through Invoke.
            if (_dataGridView1.InvokeRequired)
            {
                FindRowIndexDelegate d = new FindRowIndexDelegate(FindRowIndexCB);
                return (int)_dataGridView1.Invoke(d, new object[] { descriptor });
            }
            else
                return FindRowIndexCB(descriptor);
        }

        private int FindRowIndexCB(string descriptor)
        {
            foreach (DataGridViewRow dgvr in _dataGridView1.Rows)
            {
                // Returns the first row whose Tag equals descriptor; detector rows have a null Tag
                // and never match a non-null key.
                if ((string)dgvr.Tag == descriptor)
                    return dgvr.Index;
            }
            // not found
            return -1;
        }

        private int FindColumnIndex(Detector det)
        {
            if (_dataGridView1.InvokeRequired)
            {
                FindColumnIndexDelegate d = new FindColumnIndexDelegate(FindColumnIndexCB);
                return (int)_dataGridView1.Invoke(d, new object[] { det });
            }
            else
                return FindColumnIndexCB(det);
        }

        private int FindColumnIndexCB(Detector det)
        {
            foreach (DataGridViewColumn dgvc in _dataGridView1.Columns)
            {
                // Tag is typed object, so == compares references: the column must hold this very
                // Detector instance.
                if (det == dgvc.Tag)
                    return dgvc.Index;

            }

            // not found
            return -1;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SiteSetup));
            this._dataGridView1 = new System.Windows.Forms.DataGridView();
            this.hp = new System.Windows.Forms.HelpProvider();
            ((System.ComponentModel.ISupportInitialize)(this._dataGridView1)).BeginInit();
            this.SuspendLayout();
            // 
            // _dataGridView1
            // 
            resources.ApplyResources(this._dataGridView1, "_dataGridView1");
            this._dataGridView1.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this._dataGridView1.Name = "_dataGridView1";
            // 
            // SiteSetup
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this._dataGridView1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
            this.Name = "SiteSetup";
            this.Load += new System.EventHandler(this.InstallationSetup_Load);
            ((System.ComponentModel.ISupportInitialize)(this._dataGridView1)).EndInit();
            this.ResumeLayout(false);
        }

        /// <summary>
        /// Signatures used with Invoke to run the ...CB methods on the UI thread; the argument
        /// arrays passed with them must match these parameters in order and type.
        /// </summary>
        private delegate ProgressBar SetupProgressBarDelegate();
        private delegate int UpdateHeightDelegate(Form f, int p);
        private delegate void SetControlValueDelegate(ProgressBar bp, int value);
        private delegate void RemoveControlDelegate(Control.ControlCollection cc, Control c);
        private delegate int FindColumnIndexDelegate(Detector det);
        private delegate int FindRowIndexDelegate(string descriptor);
    }
}
