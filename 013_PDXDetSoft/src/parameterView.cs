/*
 * Shows a detector's parameters in a paged, editable grid and turns user actions into tnEvent
 * requests for the owner. loadParameterView stores the shared iniFileHelp, builds one grid page
 * per visible ini page, then fills in any values already received. When a page is expanded, the
 * form requests the values it still lacks. Editing a value cell converts the text to a raw number
 * and raises setParam. Closing the window only hides it, so the same instance keeps its grid and
 * can be shown again.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows.Forms;

using IxviRen;
using ParamGridView;

namespace PD_X_DetSoft
{
    internal partial class parameterView : Form
    {
        /// <summary>
        /// Raised with getPage and a page number, setParam with a parameter id and raw value, or
        /// closeParamView with no arguments.
        /// </summary>
        public event Event_Tn tnEvent;

        /// <summary>
        /// Has the same signature as AddValueToCell, so that method can call itself again on the
        /// grid's UI thread.
        /// </summary>
        private delegate void AddValueToCellDelegate(int row, string value, string rawValue);

        private paramGridView _paramGrid;
        
        private iniFileHelp _iniFileHelp;

        /// <summary>
        /// Together with _CollapseTime, records the last collapsed page so that expanding the same
        /// page soon afterwards forces a reload.
        /// </summary>
        private int _CollapsePageNr;

        /// <summary>
        /// Starts at MinValue, so the first expand of page 0 (the default of _CollapsePageNr) is
        /// never forced.
        /// </summary>
        private DateTime _CollapseTime;

        public void resetPageHistory()
        {
            _iniFileHelp.resetPageHistory();
        }

        public parameterView(string name)
        {
            // tao form
            _CollapseTime = DateTime.MinValue;
            InitializeComponent();
            this.Text = "Parameter View " + name;


        }

        /// <summary>
        /// Must run before update, resetPageHistory or any grid event, because it sets _iniFileHelp
        /// and creates _paramGrid.
        /// </summary>
        public void loadParameterView(ref iniFileHelp iniFileHelp) // to load this class with our data
        {
            _iniFileHelp = iniFileHelp; // save our data in a local variable
            InitializeParamGridView(_iniFileHelp._iniFile); // create the view
            update(); // and update the view
        }

        private void AddValueToCell(int row, string value, string rawValue) // helper to add a value to a row in the view
        {
            // Invoke waits until the UI thread has written the cell, so update can run on a worker
            // thread and still fill the rows in order.
            if (_paramGrid.InvokeRequired)
            {
                AddValueToCellDelegate d = new AddValueToCellDelegate(AddValueToCell);
                _paramGrid.Invoke(d, new object[] { row, value, rawValue });
            }
            else
            {
                _paramGrid.UpdateValue(row, value, rawValue);
            }
        }

        public void setFocus()
        {
            this.Focus();
        }

        /// <summary>
        /// Only pages whose value list has arrived are written; pages with a null list keep their
        /// empty rows.
        /// </summary>
        public void update()
        {
            StringBuilder sb = new StringBuilder();

            foreach (var valuePage in _iniFileHelp._det.DetParamValuePages) // parse all pages
            {
                if (valuePage.Value.DetParamValueList != null) // if we have data for this page
                {
                    foreach (DetParamValue dpv in valuePage.Value) // parse all values for this page
                    {
                        // An exception on one value is caught here, so the remaining values on the
                        // page are still written.
                        try 
                        {
                            // parse the available data and update the view
                            sb.Append(String.Format("{0}:\t{1} [{2}]{3}",
                                Locale.GetLocalizedName(_iniFileHelp._det.BHFamily, dpv.detParam.paramID) ?? dpv.detParam.ToString(), dpv.ToString(), dpv.detParam.paramUnits, Environment.NewLine));

                            AddValueToCell(dpv.Row, dpv.ToString(), dpv.RawString());

                            // Bit destinations take their values from this parameter, so their
                            // rows, looked up by id in DetParamValues, are refreshed along with
                            // it.
                            if (dpv.detParam.bitDestinationList != null && dpv.detParam.bitDestinationList.Count > 0)
                            {
                                foreach (ushort id in dpv.detParam.bitDestinationList)
                                {
                                    AddValueToCell(_iniFileHelp._det.DetParamValues[id].Row, _iniFileHelp._det.DetParamValues[id].ToString(), _iniFileHelp._det.DetParamValues[id].RawString());
                                }
                            }
                        }
                        catch { }
                    }
                }
            }
        }

        private void parameterView_Load(object sender, EventArgs e)
        {
            // Attaches the closing handler below, which keeps the form alive.
            this.FormClosing += parameterView_FormClosing;
        }

        private void parameterView_FormClosing(object sender, FormClosingEventArgs e)
        {
            // do not close the form jut hide it
            e.Cancel = true;
            this.Hide();
        }

        private void AddParameterToParamGrid(DetParam dp)
        {
            try
            {
                // The read-only flag is the inverse of CanEditParameter. The display name falls
                // back to the parameter's ToString when Locale returns null.
                var row = _paramGrid.AddParameter(dp.pageNr, dp.paramNr, dp.paramID,
                    Locale.GetLocalizedName(_iniFileHelp._det.BHFamily, dp.paramID) ?? dp.ToString(),
                    dp.isVolatile, !_iniFileHelp._ulm.CanEditParameter(dp), dp,
                    Locale.GetEnumValues(_iniFileHelp._det.BHFamily, dp.paramID));
                
                // Stores the grid row index on the parameter.
                dp.Row = row.Index;
                _paramGrid.AddParameterUnits(dp.paramID, dp.paramUnits);
            }
            catch (Exception)
            {

            }
        }

        private void InitializeParamGridView(IniFile inifile)
        {
            _paramGrid = new paramGridView(this.parameterViewPanel);

            // Layout stays suspended while every page and row is added, then runs once at
            // ResumeLayout.
            _paramGrid.SuspendLayout();

            foreach (var page in inifile.ListOfPages)
            {
                // Debug-extension pages, and pages with no visible parameters, are left out of the
                // grid entirely.
                if (!page.PageIsDebugExtension && page.HasVisibleParameters)
                {
                    _paramGrid.AddPage(page.PageNumber, page.ToString(), page, page.PageIsExpanded);

                    foreach (DetParam dp in page)
                    {
                        AddParameterToParamGrid(dp);
                    }
                }
            }

            _paramGrid.ResumeLayout();

            _paramGrid.CellEndEdit += _paramGrid_CellEndEdit;
            _paramGrid.CollapsePage += _paramGrid_CollapsePage;
            _paramGrid.ExpandPage += _paramGrid_ExpandPage;// they are the event to send action

        }

        private void _paramGrid_ExpandPage(object sender, int pageNr)
        {
            List<int> pages = new List<int>();
            Boolean forcestatus = false;
            // Example: page 4 is collapsed at 10.0 s and expanded at 11.5 s. The 1.5 s gap is
            // under 3 s, so the pages are requested again even if their values are already loaded.
            if(pageNr == _CollapsePageNr && ((DateTime.Now - _CollapseTime) < TimeSpan.Parse("00:00:03")))
            { //sử dụng để update lệnh nếu người dùn cố tình đánh sập rồi đánh lại trong thơi gian ngắn => unexpected bug
                forcestatus = true;
            }
            try
            {
                var page = _iniFileHelp._iniFile.ListOfPages[_iniFileHelp._iniFile.GetPageIndexFromPageNumber(pageNr)];
                // Collects the page numbers to request without duplicates. A bit parameter's value
                // comes from its source parameter, so the source's page is added instead of this
                // one. For example, a bit on page 5 whose source is on page 2 adds page 2, while
                // ordinary parameters on page 5 add page 5 once.
                for (int col = 0; col < _iniFileHelp._iniFile.ParamsOnPage(pageNr); col++)
                {
                    var paramid = _iniFileHelp._iniFile.GetUniqueID(pageNr, col);
                    var detparam = _iniFileHelp._iniFile.GetParamByID(paramid);
                    if (detparam.isBit)
                    {
                        var actualPageNr = _iniFileHelp._iniFile.GetPageNumberByDetParamID(detparam.bitSourceID);

                        if (!pages.Contains(actualPageNr))
                        {
                            pages.Add(actualPageNr);
                        }
                    }
                    else
                    {
                        if (!pages.Contains(pageNr))
                        {
                            pages.Add(pageNr);
                        }
                    }
                }

                for (int i = 0; i < pages.Count; i++)
                {
                    // A page is requested only when its value list is still null, unless the
                    // expand was forced.
                    if ((_iniFileHelp._det.DetParamValuePages[pages[i]].DetParamValueList == null) | forcestatus)
                    {
                        tnEvent(this, TeTnEvent.getPage, new object[] { pages[i] }, null);
                    }
                }
            }
            catch { }
        }

        private void _paramGrid_CollapsePage(object sender, int pageNr)
        {
            _CollapsePageNr = pageNr;
            _CollapseTime = DateTime.Now;
        }

        private void _paramGrid_CellEndEdit(object sender, DataGridViewCellEventArgs args)
        {
            long raw = 0;

            // Only edits in column 2, the value column, are sent; edits in other columns are
            // ignored.
            if (args.ColumnIndex == 2) // value
            {
                DetParam dp; 
                // Compares the Tag's full type name, so only a DetParam Tag continues; any other
                // Tag returns without sending anything.
                if (_paramGrid.Tag.GetType().ToString() == "IxviRen.DetParam")
                {// cái này để cho chắc chắn hàm nhận đúng loại param cần nên mới đặt biến trong if
                    dp = ((DetParam)_paramGrid.Tag);
                }
                else
                {
                    return;
                }
                
                if (dp != null && _iniFileHelp._ulm.CanEditParameter(dp))
                {
                    // The edited text is converted to raw through the parameter's value object
                    // before any confirmation, so the value sent is exactly what was typed.
                    raw = _iniFileHelp._det.DetParamValues[dp.paramID].StringToRaw(_paramGrid.GetValueOfCurrentRow());
                    // For parameter 1198 the user must confirm. Answering No returns without
                    // sending anything. Answering Yes sends setParam first and closeParamView
                    // after it.
                    if (dp.paramID == 1198)
                    {
                        string message = "Do you want to change the MAC Adresse? If you press yes, this form will be closed.";
                        string caption = "Change MAC Adresse";
                        MessageBoxButtons buttons = MessageBoxButtons.YesNo;

                        if (MessageBox.Show(message, caption, buttons) == DialogResult.No)
                        {
                            return;
                        }

                        tnEvent(this, TeTnEvent.setParam, new object[] { dp.paramID, raw }, null);
                        tnEvent(this, TeTnEvent.closeParamView, null, null);
                    }
                    else
                    {
                        tnEvent(this, TeTnEvent.setParam, new object[] { dp.paramID, raw }, null);
                    }
                }
            }            
        }
    }
}
