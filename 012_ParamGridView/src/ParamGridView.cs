/*
 * Shows paged parameters in a four-column DataGridView with columns for number, name, value and
 * units. Each page row can be collapsed to hide the parameter rows that follow it up to the next
 * page row. Callers add pages first and then parameters, and can later push new values in,
 * possibly from worker threads. Each public mutator checks InvokeRequired and marshals onto the
 * grid's UI thread through a private *CB method. Every grid row carries a RowDescriptor in its
 * Tag, which painting, key, click and update handlers read to tell page rows from parameter rows
 * and to track collapse state. Edits and expand or collapse actions are reported through the
 * ExpandPage, CollapsePage and CellEndEdit events.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace ParamGridView
{
    public class paramGridView : UserControl
    {
        /// <summary>
        /// The grid is parented to the panel passed to the constructor, not to this UserControl,
        /// and is set to null by CloseCB, so later calls guard against null.
        /// </summary>
        private DataGridView _dgv;
        /// <summary>
        /// Host panel: it receives the grid, and its width drives the column layout in
        /// AdjustColumnsCB.
        /// </summary>
        private Panel _panel;
        /// <summary>
        /// Plus and minus are drawn in page row headers; chip or disk marks a volatile or
        /// non-volatile parameter in the name cell.
        /// </summary>
        private Icon _iconPlus, _iconMinus, _iconChip, _iconDisk;
        /// <summary>
        /// Drawn at x+22 in a parameter's name cell: empty for read-only rows, pencil for editable
        /// ones.
        /// </summary>
        private Icon _iconEmpty, _iconPencil;
        private Icon _iconDrop, _iconDropActive;
        /// <summary>
        /// Grid color also fills row header cells; the page name color is the back color of all
        /// four cells of a page row.
        /// </summary>
        private Color _gridColor, _readOnlyColor, _pageNameColor;
        private Font _drawFont;
        /// <summary>
        /// Attached to the header cell of every page row, so right-clicking a page header offers
        /// the collapse-all and expand-all actions.
        /// </summary>
        private ContextMenuStrip _contextMenuExpandCollapseAll;
        private ToolStripMenuItem _menuItemExpandAll, _menuItemCollapseAll;
        private ComboBox _comboSelector;

        /// <summary>
        /// Text of the cell when editing began, or null if the cell was empty; _dgv_CellEndEdit
        /// compares against it to decide whether the value changed.
        /// </summary>
        private string _beginEditValue;

        /// <summary>
        /// Cell currently being edited, or null; UpdateValueCB skips its row so an incoming value
        /// does not overwrite what the user is typing.
        /// </summary>
        DataGridViewCell _CellInEditMode;
        /// <summary>
        /// X is the column and Y is the row of the last edited cell, used by _dgv_SelectionChanged
        /// to put the current cell back there.
        /// </summary>
        private Point _currentCellRowCol;

        /// <summary>
        /// The int is the page number stored in the page row's RowDescriptor.
        /// </summary>
        public delegate void ParamGridViewEventHandler(object sender, int pageNr);
        /// <summary>
        /// Passes on the grid's own cell event arguments, so RowIndex and ColumnIndex refer to grid
        /// rows and columns.
        /// </summary>
        public delegate void ParamGridViewCellUpdate(object sender, DataGridViewCellEventArgs args);

        public event ParamGridViewEventHandler ExpandPage;
        public event ParamGridViewEventHandler CollapsePage;
        public event ParamGridViewCellUpdate CellEndEdit;

        #region Properties

        /// <summary>
        /// Width of the row header column in pixels; also subtracted when column widths are shared
        /// out.
        /// </summary>
        private int HeaderRowWidth { get { return 20; } }
        /// <summary>
        /// Pixel height given to every page and parameter row.
        /// </summary>
        private int RowHeight { get { return 17; } }

        #endregion

        #region initialisation
        
        /// <summary>
        /// Builds and wires the grid into the given panel; the context menu is created before any
        /// page row can reference it.
        /// </summary>
        public paramGridView(Panel panel)
        {
            _panel = panel;

            _gridColor = Color.FromArgb(255, 220, 220, 220);
            _readOnlyColor = Color.FromArgb(255, 242, 242, 242);
            _pageNameColor = Color.FromArgb(255, 220, 220, 255);

            // No cell is in edit mode until CellBeginEdit fires.
            _CellInEditMode = null;
            SetupContextMenu();

            _dgv = new DataGridView();

            _dgv.Dock = DockStyle.Fill;
            _dgv.AllowUserToAddRows = false;
            _dgv.BorderStyle = BorderStyle.FixedSingle;
            _dgv.GridColor = _gridColor;
            _dgv.AllowUserToResizeRows = false;

            // KeyPress and CellBeginEdit are hooked here; Close unhooks the painting, end-edit and
            // mouse handlers.
            _dgv.CellPainting += new DataGridViewCellPaintingEventHandler(_dgv_CellPainting);
            _dgv.CellBeginEdit += new DataGridViewCellCancelEventHandler(_dgv_CellBeginEdit);
            _dgv.CellEndEdit += new DataGridViewCellEventHandler(_dgv_CellEndEdit);
            _dgv.KeyPress += new KeyPressEventHandler(_dgv_KeyPress);
            _dgv.CellMouseDoubleClick += new DataGridViewCellMouseEventHandler(_dgv_CellMouseDoubleClick);
            _dgv.RowHeaderMouseClick += new DataGridViewCellMouseEventHandler(_dgv_RowHeaderMouseClick);
            _dgv.CellMouseClick += new DataGridViewCellMouseEventHandler(_dgv_CellMouseClick);

            _dgv.RowHeadersVisible = true;
            _dgv.RowHeadersWidth = HeaderRowWidth;
            _dgv.RowHeadersWidthSizeMode = DataGridViewRowHeadersWidthSizeMode.DisableResizing;
            _dgv.RowHeadersBorderStyle = DataGridViewHeaderBorderStyle.Single;
            _dgv.RowHeadersDefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleCenter;
            // Row headers take the grid's background and fore colors, although _dgv_CellPainting
            // fills header cells itself.
            _dgv.RowHeadersDefaultCellStyle.BackColor = _dgv.BackgroundColor;
            _dgv.RowHeadersDefaultCellStyle.ForeColor = _dgv.ForeColor;

            // Column headers are hidden, so the "not set" header texts below are never shown.
            _dgv.ColumnHeadersVisible = false;
            _dgv.ColumnHeadersBorderStyle = DataGridViewHeaderBorderStyle.None;

            // Column order matters: the rest of the code addresses cells by index, with 0 for
            // number, 1 for name, 2 for value and 3 for units.
            _dgv.Columns.Add("propertyID", "not set");
            _dgv.Columns.Add("propertyName", "not set");
            _dgv.Columns.Add("propertyValue", "not set");
            _dgv.Columns.Add("propertyUnits", "not set");
            _currentCellRowCol = new Point(0, 0);

            // Runs after the four columns exist, since AdjustColumnsCB sets their widths by index.
            AdjustColumns();

            // The grid lives in the caller's panel; this control itself only gets Dock = Fill.
            _panel.Controls.Add(_dgv);

            _iconPlus = Resource1.plus;
            _iconMinus = Resource1.minus;
            _iconChip = Resource1.ram;
            _iconDisk = Resource1.flash16x16;

            _iconEmpty = Resource1.empty;
            _iconPencil = Resource1.pencil;

            _iconDrop = Resource1.drop;
            _iconDropActive = Resource1.dropactive;

            _drawFont = new Font("Microsoft Sans Serif", 8);

            _comboSelector = new ComboBox();
            _comboSelector.DropDownStyle = ComboBoxStyle.DropDownList;
            _comboSelector.IntegralHeight = false;

            this.Dock = System.Windows.Forms.DockStyle.Fill;
        }

        /// <summary>
        /// Records the cell and its starting text before the user edits, so end-edit can detect a
        /// real change and value updates can avoid this row.
        /// </summary>
        private void _dgv_CellBeginEdit(object sender, DataGridViewCellCancelEventArgs e)
        {
            _beginEditValue = null;
            // A null value leaves _beginEditValue null, which _dgv_CellEndEdit treats as always
            // changed.
            if (_dgv.Rows[e.RowIndex].Cells[e.ColumnIndex].Value != null)
            {
                _beginEditValue = _dgv.Rows[e.RowIndex].Cells[e.ColumnIndex].Value.ToString();
            }
            _CellInEditMode = _dgv.Rows[e.RowIndex].Cells[e.ColumnIndex];
        }

        /// <summary>
        /// Lets '+' or '-' toggle the page that owns the current row; other keys pass through to
        /// the grid.
        /// </summary>
        void _dgv_KeyPress(object sender, KeyPressEventArgs e)
        {
            // A key pressed with no cell selected is ignored.
            if (_dgv.CurrentCell == null)
                return;
            // Every grid row is expected to carry a RowDescriptor in its Tag, set by AddPageCB or
            // AddParameterCB.
            RowDescriptor rd = _dgv.Rows[_dgv.CurrentCell.RowIndex].Tag as RowDescriptor;
            // capture key-pressed +- events
            if (e.KeyChar == '-' || e.KeyChar == '+')
            {
                if (rd.Type == RowDescriptor.RowType.Page)
                {
                    TogglePageCollapseState(_dgv.Rows[_dgv.CurrentCell.RowIndex]);
                }
                else
                {
                    // The current cell must move to the parent page first, because
                    // TogglePageCollapseState walks the rows that follow the current cell's row.
                    _dgv.CurrentCell = rd.ParentRow.Cells[0];
                    TogglePageCollapseState(rd.ParentRow);
                }
                // Marks the key handled so the '+' or '-' is not passed on to the grid.
                e.Handled = true;
            }
        }

        /// <summary>
        /// A single click on the value column starts editing straight away for writable parameters;
        /// clicks on other columns get default grid behavior.
        /// </summary>
        void _dgv_CellMouseClick(object sender, DataGridViewCellMouseEventArgs e)
        {
            // focus on value cell and start edit
            if (e.ColumnIndex == 2)
            {
                _dgv.CurrentCell = _dgv.Rows[e.RowIndex].Cells[e.ColumnIndex];
                RowDescriptor rd = _dgv.Rows[e.RowIndex].Tag as RowDescriptor;
                // Only the RowDescriptor's ReadOnly flag is checked here; the cell's own ReadOnly
                // is set separately in AddParameterCB.
                if (rd.ReadOnly == false)
                {
                    // false means the existing cell text is not selected when the editor opens.
                    _dgv.BeginEdit(false);
                }
            }
        }

        /// <summary>
        /// Detaches handlers, empties and disposes the grid, then disposes the font and icons. A
        /// NullReferenceException anywhere stops the remaining steps and is swallowed.
        /// </summary>
        public void Close()
        {
            try
            {
                // unregister event handlers
                if (_dgv != null)
                {
                    _dgv.CellPainting -= new DataGridViewCellPaintingEventHandler(_dgv_CellPainting);
                    _dgv.CellEndEdit -= new DataGridViewCellEventHandler(_dgv_CellEndEdit);
                    _dgv.CellMouseDoubleClick -= new DataGridViewCellMouseEventHandler(_dgv_CellMouseDoubleClick);
                    _dgv.RowHeaderMouseClick -= new DataGridViewCellMouseEventHandler(_dgv_RowHeaderMouseClick);
                    _dgv.CellMouseClick -= new DataGridViewCellMouseEventHandler(_dgv_CellMouseClick);
                    _dgv.Rows.Clear();

                    _dgv.Columns.Clear();
                    _panel.Controls.Remove(_dgv);
                    _dgv.Dispose();
                }

                // dispose resources
                if (_drawFont != null) _drawFont.Dispose();

                if (_iconPlus != null) _iconPlus.Dispose();
                if (_iconMinus != null) _iconMinus.Dispose();
                if (_iconChip != null) _iconChip.Dispose();
                if (_iconDisk != null) _iconDisk.Dispose();

                if (_iconEmpty != null) _iconEmpty.Dispose();
                if (_iconPencil != null) _iconPencil.Dispose();

                if (_iconDrop != null) _iconDrop.Dispose();
                if (_iconDropActive != null) _iconDropActive.Dispose();
            }
            catch (NullReferenceException)
            {
            }
        }

        /// <summary>
        /// Builds the page-header context menu; the two item texts come from the resource strings.
        /// </summary>
        private void SetupContextMenu()
        {
            _contextMenuExpandCollapseAll = new ContextMenuStrip();
            _menuItemCollapseAll = new ToolStripMenuItem(ParamGridView.Resource1.String2);
            _menuItemExpandAll = new ToolStripMenuItem(ParamGridView.Resource1.String1);

            _menuItemCollapseAll.Click += new EventHandler(_menuItemCollapseAll_Click);
            _menuItemExpandAll.Click += new EventHandler(_menuItemExpandAll_Click);

            _contextMenuExpandCollapseAll.Items.Add(_menuItemCollapseAll);
            _contextMenuExpandCollapseAll.Items.Add(_menuItemExpandAll);
        }

        /// <summary>
        /// Shows every row and marks each collapsed page as expanded, raising ExpandPage once per
        /// page whose state actually changes.
        /// </summary>
        private void _menuItemExpandAll_Click(object sender, System.EventArgs e)
        {
            RowDescriptor rd;
            foreach (DataGridViewRow row in _dgv.Rows)
            {
                // show all the rows
                row.Visible = true;

                rd = row.Tag as RowDescriptor;
                if (rd.Type == RowDescriptor.RowType.Page)
                {
                    // Pages already expanded raise no event, so listeners see only real state
                    // changes.
                    if (rd.Collapsed == true)
                    {
                        rd.Collapsed = false;
                        if (ExpandPage != null)
                            ExpandPage(this, rd.Number);
                    }
                }
            }
        }

        /// <summary>
        /// Hides every parameter row and marks each expanded page as collapsed, raising
        /// CollapsePage once per page that changes; page rows keep their visibility.
        /// </summary>
        private void _menuItemCollapseAll_Click(object sender, System.EventArgs e)
        {
            RowDescriptor rd;
            foreach (DataGridViewRow row in _dgv.Rows)
            {
                // hide all the parameters
                rd = row.Tag as RowDescriptor;
                if (rd.Type == RowDescriptor.RowType.Parameter)
                {
                    row.Visible = false;
                }
                else
                {
                    // all the pages are visible
                    if (rd.Collapsed == false)
                    {
                        rd.Collapsed = true;
                        if (CollapsePage != null)
                            CollapsePage(this, rd.Number);
                    }
                }
            }
        }

        #endregion

        #region VISUAL EVENTS

        /// <summary>
        /// Delegate type used to marshal AdjustColumnsCB onto the UI thread.
        /// </summary>
        private delegate void AdjustColumnsCBType();
        /// <summary>
        /// Can be called from any thread; Invoke blocks until the layout has run on the grid's
        /// thread.
        /// </summary>
        public void AdjustColumns()
        {
            if (_dgv.InvokeRequired)
            {
                AdjustColumnsCBType ac = new AdjustColumnsCBType(AdjustColumnsCB);
                _dgv.Invoke(ac);
                return;
            }
            AdjustColumnsCB();
        }

        /// <summary>
        /// Column 0 gets a fixed 35 pixels; the rest of the panel width, minus header, column 0 and
        /// one pixel, is split 3:2:1. For a 500-pixel panel the rest is 444, giving 222, 148 and
        /// 74.
        /// </summary>
        private void AdjustColumnsCB()
        {
            int first = 35;
            _dgv.Columns[0].Width = first;
            _dgv.Columns[1].Width = 3 * (_panel.Width - HeaderRowWidth - first - 1) / 6;
            _dgv.Columns[2].Width = 2 * (_panel.Width - HeaderRowWidth - first - 1) / 6;
            _dgv.Columns[3].Width = (_panel.Width - HeaderRowWidth - first - 1) / 6;
        }

        /// <summary>
        /// Raises CellEndEdit only when the committed text differs from the text captured at begin
        /// edit, or the cell started empty. From "5" to "5" raises nothing; from "5" to "7" raises
        /// it.
        /// </summary>
        private void _dgv_CellEndEdit(object sender, DataGridViewCellEventArgs e)
        {
            if (_dgv.Rows[e.RowIndex].Cells[e.ColumnIndex].Value != null)
            {
                // String.Compare here is ordinal-insensitive culture comparison with case
                // sensitivity, so only an exact text match counts as unchanged.
                if (_beginEditValue == null || String.Compare(_beginEditValue, _dgv.Rows[e.RowIndex].Cells[e.ColumnIndex].Value.ToString()) != 0)
                {
                    if (CellEndEdit != null)
                        CellEndEdit(this, e);

                    // A one-shot SelectionChanged handler is added after a real change; it removes
                    // itself and moves the current cell back to the edited cell.
                    _dgv.SelectionChanged += new EventHandler(_dgv_SelectionChanged);
                }
            }
            // Stored for _dgv_SelectionChanged; this runs whether or not the value changed.
            _currentCellRowCol.Y = e.RowIndex;
            _currentCellRowCol.X = e.ColumnIndex;
            // Clearing this lets UpdateValueCB write to the row again.
            _CellInEditMode = null;
        }

        #region page handling

        /// <summary>
        /// Double-clicking any cell toggles its row; TogglePageCollapseState does nothing for
        /// parameter rows.
        /// </summary>
        void _dgv_CellMouseDoubleClick(object sender, DataGridViewCellMouseEventArgs e)
        {
            TogglePageCollapseState(_dgv.Rows[e.RowIndex]);
        }

        /// <summary>
        /// Uses the current cell's row, not the row whose header was clicked.
        /// </summary>
        void _dgv_RowHeaderMouseClick(object sender, System.EventArgs e)
        {
            TogglePageCollapseState(_dgv.Rows[_dgv.CurrentCell.RowIndex]);
        }

        /// <summary>
        /// For a page row, flips Collapsed, raises ExpandPage or CollapsePage, and shows or hides
        /// the parameter rows that follow. Rows of other types are ignored.
        /// </summary>
        private void TogglePageCollapseState(DataGridViewRow dgvr)
        {
            // show ends up true when a collapsed page is being expanded and false when an expanded
            // page is being collapsed.
            bool show = true;
            RowDescriptor rd = dgvr.Tag as RowDescriptor;
            if (rd.Type == RowDescriptor.RowType.Page)
            {
                // expand/collapse view
                if (rd.Collapsed == true)
                {
                    show = true;
                    if (ExpandPage != null)
                        ExpandPage(this, rd.Number);
                }
                else
                {
                    show = false;
                    if (CollapsePage != null)
                        CollapsePage(this, rd.Number);
                }

                // The flip happens after the event is raised, so handlers still see the old
                // Collapsed value on the descriptor.
                rd.Collapsed = !rd.Collapsed;

                // start at next row
                for (int i2 = _dgv.CurrentCell.RowIndex + 1; i2 < _dgv.Rows.Count; i2++)
                {
                    rd = _dgv.Rows[i2].Tag as RowDescriptor;
                    if (rd.Type != RowDescriptor.RowType.Parameter)
                        break;

                    _dgv.Rows[i2].Visible = show;
                }
            }
        }

        #endregion

        /// <summary>
        /// Custom-paints row headers, parameter name cells and page cells; everything else falls
        /// through to default grid painting.
        /// </summary>
        private void _dgv_CellPainting(object sender, DataGridViewCellPaintingEventArgs e)
        {
            RowDescriptor rd = _dgv.Rows[e.RowIndex].Tag as RowDescriptor;

            // if page then draw expand/collapse icon
            if (e.ColumnIndex == -1)
            {
                e.Graphics.FillRectangle(new SolidBrush(_gridColor), e.CellBounds);

                // The plus or minus icon appears only once a page has received at least one
                // parameter, since AddParameterCB sets HasChildren.
                if (rd.Type == RowDescriptor.RowType.Page && rd.HasChildren == true)
                {
                    if (rd.Collapsed == true)
                    {
                        // Centers the icon in the header cell: for a 20-pixel-wide header and a
                        // 16-pixel icon the x offset is (20 - 16) / 2 = 2.
                        e.Graphics.DrawIcon(_iconPlus,
                            e.CellBounds.X + (e.CellBounds.Width - _iconPlus.Width) / 2,
                            e.CellBounds.Y + (e.CellBounds.Height - _iconPlus.Height) / 2);
                    }
                    else
                    {
                        e.Graphics.DrawIcon(_iconMinus,
                            e.CellBounds.X + (e.CellBounds.Width - _iconMinus.Width) / 2,
                            e.CellBounds.Y + (e.CellBounds.Height - _iconMinus.Height) / 2);
                    }
                }
                e.AdvancedBorderStyle.All = DataGridViewAdvancedCellBorderStyle.None;
                // Handled stops the grid from painting the header over the custom drawing.
                e.Handled = true;
            }

            // left column cell
            if (e.ColumnIndex == 0)
            {
                e.AdvancedBorderStyle.Left = DataGridViewAdvancedCellBorderStyle.Single;
            }
            // parameter name
            if (e.ColumnIndex == 1 && rd.Type == RowDescriptor.RowType.Parameter)
            {
                // Paints the background one pixel inside the cell, so the grid lines at the edges
                // stay visible.
                e.PaintBackground(new Rectangle(e.CellBounds.X + 1, e.CellBounds.Y + 1, e.CellBounds.Width - 2, e.CellBounds.Height - 2), false);

                if (rd.IsVolatile == true)
                {
                    e.Graphics.DrawIcon(_iconChip, e.CellBounds.X + 3, e.CellBounds.Y);
                }
                else
                {
                    e.Graphics.DrawIcon(_iconDisk, e.CellBounds.X + 3, e.CellBounds.Y);
                }

                if (rd.ReadOnly == true)
                {
                    e.Graphics.DrawIcon(_iconEmpty, e.CellBounds.X + 22, e.CellBounds.Y);
                }
                else
                {
                    e.Graphics.DrawIcon(_iconPencil, e.CellBounds.X + 22, e.CellBounds.Y);
                }

                // Text starts at x+40 to clear the two icons drawn at x+3 and x+22.
                e.Graphics.DrawString(e.Value.ToString(), _drawFont, new SolidBrush(Color.Black),
                    e.CellBounds.X + 40, e.CellBounds.Y + 2);
                // Handled keeps the grid from drawing the name text a second time over the icons.
                e.Handled = true;
            }

            // second+ column cell
            if (rd.Type == RowDescriptor.RowType.Page && e.ColumnIndex > 0)
            {
                // Page cells past column 0 lose their left and right borders, so no vertical grid
                // lines appear between them.
                e.AdvancedBorderStyle.Left = DataGridViewAdvancedCellBorderStyle.None;
                e.AdvancedBorderStyle.Right = DataGridViewAdvancedCellBorderStyle.None;
                e.Graphics.FillRectangle(new SolidBrush(Color.AliceBlue), e.CellBounds);
            }
        }

        #endregion


        /// <summary>
        /// Adds to the combo box the part after the first underscore of each entry, e.g. "3_Fast"
        /// adds "Fast"; entries must be a string array.
        /// </summary>
        private void FillItems(ComboBox cb, Object p)
        {
            string[] retval = p as string[];
            foreach (string s in retval)
            {
                // splits into value and name
                string[] sp = s.Split('_');
                cb.Items.Add(sp[1]);
            }
        }


        #region CODE FOR UPDATE VIA THREAD CALLS

        /// <summary>
        /// Delegate type matching AddPageCB, used when AddPage is called off the UI thread.
        /// </summary>
        private delegate DataGridViewRow AddPageCBType(int pageNr, string pageName, Object Tag, bool InitiallyExpanded);
        /// <summary>
        /// Returns the page row, new or reused; Invoke returns the callback's result as object, so
        /// it is cast back.
        /// </summary>
        public DataGridViewRow AddPage(int pageNr, string pageName, Object Tag, bool initallyExpanded)
        {
            if (_dgv.InvokeRequired)
            {
                AddPageCBType ac = new AddPageCBType(AddPageCB);
                Object retval = _dgv.Invoke(ac, pageNr, pageName, Tag, initallyExpanded);
                return retval as DataGridViewRow;
            }
            return AddPageCB(pageNr, pageName, Tag, initallyExpanded);
        }

        /// <summary>
        /// Delegate type matching AddParameterCB for cross-thread calls.
        /// </summary>
        private delegate DataGridViewRow AddParameterCBType(int pageNr, int parNr, int parameterID, string parameterName, bool isVolatile, bool ReadOnly, Object Tag, string[] enumValues);
        /// <summary>
        /// Returns the inserted parameter row, or null once the grid has been closed.
        /// </summary>
        public DataGridViewRow AddParameter(int pageNr, int parNr, int parameterID, string parameterName, bool isVolatile, bool ReadOnly, Object Tag, string[] enumValues)
        {
            if (_dgv != null)
            {
                if (_dgv.InvokeRequired)
                {
                    Object retval;
                    AddParameterCBType ac = new AddParameterCBType(AddParameterCB);
                    retval = _dgv.Invoke(ac, pageNr, parNr, parameterID, parameterName, isVolatile, ReadOnly, Tag, enumValues);
                    return retval as DataGridViewRow;
                }
                else
                {
                    return AddParameterCB(pageNr, parNr, parameterID, parameterName, isVolatile, ReadOnly, Tag, enumValues);
                }
            }
            return null;
        }

        /// <summary>
        /// Same as the other overload, then writes the units text into column 3 with a null
        /// tooltip, marshalled to the UI thread when needed.
        /// </summary>
        public DataGridViewRow AddParameter(int pageNr, int parNr, int parameterID, string parameterName, bool isVolatile, string units, bool ReadOnly, Object Tag, string[] enumValues)
        {

            DataGridViewRow retval = AddParameter(pageNr, parNr, parameterID, parameterName, isVolatile, ReadOnly, Tag, enumValues);

            if (retval != null)
            {
                if (_dgv != null)
                {
                    if (_dgv.InvokeRequired)
                    {
                        SetCellValueCBType b = new SetCellValueCBType(SetCellValueCB);
                        _dgv.Invoke(b, retval.Cells[3], units, null);
                    }
                    else
                    {
                        SetCellValueCB(retval.Cells[3], units, null);
                    }
                }
            }
            return retval;
        }

        /// <summary>
        /// Looks the row up by parameter ID, which is the Number stored in its RowDescriptor, not
        /// by row index. It returns null and changes nothing if no parameter row has that ID.
        /// </summary>
        public DataGridViewRow AddParameterUnits(int uniqueID, string units)
        {
            DataGridViewRow retval = FindRowFromParID(uniqueID);
            if (retval != null)
            {
                // Checks this control's thread rather than the grid's, then invokes the same
                // SetCellValueCB used elsewhere.
                if (this.InvokeRequired)
                {
                    SetCellValueCBType b = new SetCellValueCBType(SetCellValueCB);
                    Object[] parameters = { retval.Cells[3], units, null };
                    this.Invoke(b, parameters);
                }
                else
                {
                    // Unlike the invoked path, this path leaves the cell's tooltip as it was.
                    retval.Cells[3].Value = units;
                }
            }
            return retval;
        }

        private delegate void UpdateValueCBType(int rowIndex, string value, string valueRaw);
        /// <summary>
        /// Takes a grid row index, not a parameter ID; value is shown in the value cell and
        /// valueRaw becomes its tooltip.
        /// </summary>
        public void UpdateValue(int rowIndex, string value, string valueRaw)
        {
            if (_dgv != null)
            {
                if (_dgv.InvokeRequired)
                {
                    UpdateValueCBType ac = new UpdateValueCBType(UpdateValueCB);
                    _dgv.Invoke(ac, rowIndex, value, valueRaw);
                    return;
                }
                UpdateValueCB(rowIndex, value, valueRaw);
            }
        }
        /// <summary>
        /// Writes a new value into a parameter row's value cell, skipping the row being edited,
        /// out-of-range indices and page rows.
        /// </summary>
        private void UpdateValueCB(int rowIndex, string value, string rawString)
        {
            if (_dgv != null)
            {
                // don't update while editing
                if (_CellInEditMode == null || _CellInEditMode.RowIndex != rowIndex)
                {
                    if (rowIndex < _dgv.Rows.Count && rowIndex >= 0)
                    {
                        try
                        {
                            DataGridViewRow row = _dgv.Rows[rowIndex];
                            if (row != null)
                            {
                                RowDescriptor rd = row.Tag as RowDescriptor;
                                if (rd.Type == RowDescriptor.RowType.Parameter)
                                {
                                    // Only combo box value cells have a Tag, which holds the
                                    // numeric enum values in the same order as the cell's Items.
                                    if (row.Cells[2].Tag != null)  // combobox style cell
                                    {
                                        DataGridViewComboBoxCell cell = row.Cells[2] as DataGridViewComboBoxCell;
                                        int[] vals = cell.Tag as int[];
                                        int valued = -1;
                                        int valueind = -1;
                                        bool success = false;

                                        try {
                                            // Numeric strings map directly; e.g. "2" gives 2.
                                            valued = Convert.ToInt32(value);
                                            success = true;
                                        }
                                        catch( System.FormatException) // boolean values are strings "True" or "False"
                                        {
                                            try
                                            {
                                                valued = Convert.ToInt32(Convert.ToBoolean(value)); // "True" -> 1, "False" -> 0
                                                success = true;
                                            }
                                            catch( System.FormatException)
                                            {
                                                success = false;
                                            }
                                        }
                                     
                                        // Finds the position of the numeric value in the Tag array
                                        // and shows the item at that position. With entries
                                        // {"0_Off", "1_On"}, value "True" becomes 1, index 1, and
                                        // the cell shows "On".
                                        if( success) 
                                        {  
                                            success = false;
                                            for (int j = 0; j < vals.Length; j++)
                                            {
                                                if (vals[j] == valued)
                                                {
                                                    valueind = j;
                                                    success = true;
                                                    break;
                                                }
                                            }

                                            if (success)
                                            {
                                                try
                                                {
                                                    cell.Value = cell.Items[valueind];
                                                    cell.ToolTipText = rawString;
                                                }
                                                catch (IndexOutOfRangeException)
                                                {
                                                    // On an index error the first item is shown, with a
                                                    // tooltip saying the value is out of range.
                                                    cell.Value = cell.Items[0];
                                                    cell.ToolTipText = "value out of range";
                                                }
                                            }
                                        }
                                        // Reached when the text is neither a number nor a boolean,
                                        // or the number is not among the enum values; the first
                                        // item is shown.
                                        if(!success)
                                        {
                                            cell.Value = cell.Items[0];
                                            cell.ToolTipText = "enum value not found in list";
                                        }
                                    }
                                    else
                                    {
                                        // Plain text cells take the value as given, with the raw
                                        // string as tooltip.
                                        row.Cells[2].Value = value;
                                        row.Cells[2].ToolTipText = rawString;
                                    }
                                }
                            }
                        }
                        catch (IndexOutOfRangeException)
                        {
                        }
                        catch (ArgumentOutOfRangeException)  
                        {
                        }
                    }
                }
            }
        }

        private delegate void CloseCBType();
        /// <summary>
        /// Empties the grid on its own thread, then runs Close for the remaining cleanup.
        /// </summary>
        public void CloseGrid()
        {
            if (_dgv != null)
            {
                if (_dgv.InvokeRequired)
                {
                    CloseCBType ac = new CloseCBType(CloseCB);
                    _dgv.Invoke(ac);
                }
                else
                {
                    CloseCB();
                }
            }
            Close();
        }

        /// <summary>
        /// After this, _dgv is null, so the public methods that check it return early.
        /// </summary>
        private void CloseCB()
        {
            _dgv.Rows.Clear();
            _dgv.Columns.Clear();
            _dgv = null;
        }

        /// <summary>
        /// Returns the existing page row if one already has this page number; otherwise appends a
        /// new page row at the end of the grid.
        /// </summary>
        private DataGridViewRow AddPageCB(int pageNr, string pageName, Object Tag, bool initiallyExpanded)
        {
            int rowIndex = -1;

            // reuse an existing page with the same number
            if (_dgv.Rows.Count > 0)
            {
                // Duplicate page numbers are not added: the first matching page row is returned
                // unchanged, and its name and expanded state are not updated.
                foreach (DataGridViewRow row in _dgv.Rows)
                {
                    RowDescriptor rd = row.Tag as RowDescriptor;
                    if (rd.Type == RowDescriptor.RowType.Page && rd.Number == pageNr)
                    {
                        rowIndex = row.Index;
                        break;
                    }
                }
            }

            if (rowIndex == -1)
            {
                rowIndex = _dgv.Rows.Add(1);
                // DataGridView here is the grid itself, so this removes the outer border of the
                // whole grid, not of one row.
                _dgv.Rows[rowIndex].DataGridView.BorderStyle = BorderStyle.None;

                _dgv.Rows[rowIndex].Height = RowHeight;
                _dgv.Rows[rowIndex].Cells[0].Value = pageNr;
                _dgv.Rows[rowIndex].HeaderCell.ContextMenuStrip = _contextMenuExpandCollapseAll;
                _dgv.Rows[rowIndex].Cells[1].Value = pageName;
                _dgv.Rows[rowIndex].Cells[0].Style.BackColor = _pageNameColor;
                _dgv.Rows[rowIndex].Cells[1].Style.BackColor = _pageNameColor;
                _dgv.Rows[rowIndex].Cells[2].Style.BackColor = _pageNameColor;
                _dgv.Rows[rowIndex].Cells[3].Style.BackColor = _pageNameColor;
                // Page rows are read-only as a whole; only parameter value cells can be edited.
                _dgv.Rows[rowIndex].ReadOnly = true;
                _dgv.Rows[rowIndex].Visible = false; // page stays hidden until a parameter is added

                RowDescriptor rd = new RowDescriptor(RowDescriptor.RowType.Page, pageNr, Tag);
                // A page added with initiallyExpanded false starts collapsed, so parameters added
                // later to it are created hidden.
                rd.Collapsed = !initiallyExpanded;
                _dgv.Rows[rowIndex].Tag = rd;
            }

            return _dgv.Rows[rowIndex];
        }

        /// <summary>
        /// Builds a parameter row and inserts it after the last parameter of page pageNr, before
        /// the next page row or at the end. The page must be added first, because its descriptor
        /// supplies the parent row and collapse state.
        /// </summary>
        private DataGridViewRow AddParameterCB(int pageNr, int parNr, int parameterID, string parameterName, bool isVolatile, bool ReadOnly, Object Tag, string[] enumValues)
        {
            RowDescriptor rd = null;
            DataGridViewRow parent_page_row = null;
            int addindex = 0;

            // locate appropriate page
            for (int i = _dgv.Rows.Count - 1; i >= 0; i--)
            {
                DataGridViewRow r = _dgv.Rows[i];
                rd = r.Tag as RowDescriptor;
                if (rd.Type == RowDescriptor.RowType.Page && rd.Number == pageNr)
                {
                    parent_page_row = r;
                    (parent_page_row.Tag as RowDescriptor).HasChildren = true;
                    addindex = r.Index + 1;
                    // place parameter after last existing parameter
                    for (int i2 = r.Index + 1; i2 <= _dgv.Rows.Count; i2++)
                    {
                        addindex = i2;
                        try
                        {
                            if ((_dgv.Rows[i2].Tag as RowDescriptor).Type == RowDescriptor.RowType.Page)
                                break;
                        }
                        catch (ArgumentOutOfRangeException)
                        {
                            // end of table
                            addindex = _dgv.Rows.Count;
                        }
                    }
                    break;
                }
            }

            DataGridViewTextBoxCell cell;
            DataGridViewRow row = new DataGridViewRow();

            row.Height = RowHeight;
            row.Resizable = DataGridViewTriState.False;

            cell = new DataGridViewTextBoxCell();
            cell.Value = parNr;
            row.Cells.Add(cell);

            cell = new DataGridViewTextBoxCell();
            cell.Value = parameterName;
            cell.Style.ForeColor = Color.Black;
            cell.Style.BackColor = Color.White;
            cell.ToolTipText = parameterID.ToString();
            row.Cells.Add(cell);

            // A null enumValues gives a free-text value cell; otherwise a combo box is built from
            // "value_name" entries.
            if (enumValues == null)// string style cell
            {
                cell = new DataGridViewTextBoxCell();
                cell.Style.ForeColor = Color.Black;
                cell.Style.BackColor = Color.White;
                row.Cells.Add(cell);
            }
            else // combobox style cell
            {
                DataGridViewComboBoxCell cbCell = new DataGridViewComboBoxCell();
                cbCell.Style.ForeColor = Color.Black;
                cbCell.Style.BackColor = Color.White;

                int[] vals = new int[enumValues.Length];
                int i = 0;
                foreach (string s in enumValues)
                {
                    // splits into value and name
                    string[] sp = s.Split('_');
                    try
                    {
                        cbCell.Items.Add(sp[1]);
                        cbCell.DisplayStyle = ReadOnly == true ? DataGridViewComboBoxDisplayStyle.Nothing : DataGridViewComboBoxDisplayStyle.DropDownButton;
                        vals[i++] = Convert.ToInt32(sp[0]);
                    }
                    catch (System.IndexOutOfRangeException)
                    {
                        // mark as invalid
                        cbCell.Items.Add("<missing>");
                        vals[i++] = 0;
                    }
                }
                // The int array in Tag keeps each item's numeric value at the same index, and
                // UpdateValueCB and GetValueOfCurrentRow translate through it.
                cbCell.Tag = vals;
                // Starts on the first item, which needs enumValues to hold at least one entry.
                cbCell.Value = cbCell.Items[0];
                row.Cells.Add(cbCell);
            }

            cell = new DataGridViewTextBoxCell();
            cell.Style.ForeColor = Color.Black;
            cell.Style.BackColor = Color.White;
            row.Cells.Add(cell);

            // rd is the descriptor the page search stopped on, so a parameter for a collapsed page
            // is created hidden.
            if (rd.Collapsed == true)
                row.Visible = false;

            // Number on a parameter descriptor is the parameter ID, which FindRowFromParID
            // matches.
            RowDescriptor child = new RowDescriptor(RowDescriptor.RowType.Parameter, parameterID, Tag);
            child.ParentRow = parent_page_row;
            child.ReadOnly = ReadOnly;
            child.IsVolatile = isVolatile;
            row.Tag = child;

            // Rows.Add is used when appending at the end and Rows.Insert otherwise; both leave the
            // row at addindex.
            if (addindex == _dgv.Rows.Count)
            {
                addindex = _dgv.Rows.Add(row);
            }
            else
            {
                _dgv.Rows.Insert(addindex, row);
            }
            // Only the value cell can be writable, and only when the parameter is not read-only.
            _dgv.Rows[addindex].Cells[0].ReadOnly = true;
            _dgv.Rows[addindex].Cells[1].ReadOnly = true;
            _dgv.Rows[addindex].Cells[2].ReadOnly = ReadOnly;
            _dgv.Rows[addindex].Cells[3].ReadOnly = true;

            // Reveals the page row, which AddPageCB creates hidden until its first parameter
            // arrives.
            parent_page_row.Visible = true;
            return _dgv.Rows[addindex];
        }


        private delegate void SetCellValueCBType(DataGridViewCell cell, string value, string tt);
        /// <summary>
        /// Sets text and tooltip together; used as the UI-thread target when units are written.
        /// </summary>
        private void SetCellValueCB(DataGridViewCell cell, string p, string tt)
        {
            cell.Value = p;
            cell.ToolTipText = tt;
        }


        #endregion


        #region PUBLIC METHODS

        /// <summary>
        /// Returns the caller's object stored in the descriptor of the row with the current cell,
        /// or null when that row has no RowDescriptor.
        /// </summary>
        public object Tag
        {
            get { RowDescriptor rd = _dgv.CurrentCell.OwningRow.Tag as RowDescriptor; if (rd != null) { return rd.Tag; } else { return null; } }
        }

        /// <summary>
        /// Linear scan for the first parameter row whose descriptor Number equals the given ID;
        /// page rows are skipped even if their number matches.
        /// </summary>
        private DataGridViewRow FindRowFromParID(int uniqueID)
        {
            foreach (DataGridViewRow row in _dgv.Rows)
            {
                if ((row.Tag as RowDescriptor).Type == RowDescriptor.RowType.Parameter && (row.Tag as RowDescriptor).Number == uniqueID)
                {
                    return row;
                }
            }
            return null;
        }
        #endregion

        /// <summary>
        /// Fires once after an edit that changed a value: it unhooks itself first, then moves the
        /// current cell back to the stored row and column.
        /// </summary>
        private void _dgv_SelectionChanged(object sender, EventArgs e)
        {
            _dgv.SelectionChanged -= new EventHandler(_dgv_SelectionChanged);
            try
            {
                _dgv.CurrentCell = _dgv.Rows[_currentCellRowCol.Y].Cells[_currentCellRowCol.X];
            }
            catch (Exception ex)
            {
                // If the stored position no longer exists, the exception message is written to the
                // console and the current cell stays where it is.
                Console.WriteLine(ex.Message);
            }
        }

        /// <summary>
        /// Returns the current row's value as text, or an empty string for page rows.
        /// </summary>
        public string GetValueOfCurrentRow()
        {
            DataGridViewRow row = _dgv.CurrentCell.OwningRow;
            RowDescriptor rd = row.Tag as RowDescriptor;
            if (rd != null && rd.Type == RowDescriptor.RowType.Parameter)
            {
                // Compares by type name, so only an exact DataGridViewComboBoxCell counts as an
                // enum cell.
                if (row.Cells[2].GetType().Name == "DataGridViewComboBoxCell") // its an enum type
                {
                    DataGridViewComboBoxCell cell = row.Cells[2] as DataGridViewComboBoxCell;
                    int[] vals = cell.Tag as int[];
                    string ret;
                    try
                    {
                        // Turns the shown item back into its number: with items {"Off", "On"} and
                        // Tag {0, 1}, "On" gives "1". If the value is not in Items, IndexOf gives
                        // -1 and the lookup fails, so an empty string is returned.
                        ret = vals[cell.Items.IndexOf(cell.Value)].ToString();
                    }
                    catch (IndexOutOfRangeException)
                    {
                        ret = String.Empty;
                    }
                    return ret;
                }
                else
                {
                    return row.Cells[2].Value.ToString();
                }
            }
            return String.Empty;
        }
    }
}
