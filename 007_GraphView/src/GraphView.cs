/*
 * Plots timestamped integer samples from several numbered series onto a Windows Forms panel, with
 * a horizontal scroll bar for browsing back in time. AddSet defines a series with its pen, fill
 * brush, Y offset and optional label. AddValue and AddBinaryValue append points whose X is
 * milliseconds since Start and whose Y is the value plus that offset, merging repeated levels. A
 * threading timer runs timerCB, which, depending on the display mode, either redraws the whole
 * visible window through ComposeGraphicsWithMarker or draws only new segments into an off-screen
 * bitmap, then adds time markers and labels and copies the bitmap to the panel. Start or Restart
 * should run before samples arrive, since they set the time origin; Load swaps in saved data and
 * switches to review.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using System.Threading;
using System.Drawing.Drawing2D;


namespace GraphView
{
    //**************************************************************
    //This class represents the graphview and provides methods to add datagraphs and values
    //**************************************************************
    public class GraphView
    {
        TimerCallback timerCBType;
        /// <summary>
        /// Drives every redraw: created disarmed, armed by Start, Restart, Load, AutoRepeat and
        /// scroll events, and re-armed as a one-shot by ExitTimer when AutoRepeat is off.
        /// </summary>
        System.Threading.Timer _timer;

        /// <summary>
        /// _autoRepeat makes the timer periodic; _priority keeps each tick inside a thread critical
        /// region until ExitTimer.
        /// </summary>
        bool _autoRepeat, _priority;

        /// <summary>
        /// All series and labels; AllData returns the current instance, which Restart and Load
        /// replace with a new one.
        /// </summary>
        GraphData _graphdata;

        /// <summary>
        /// Scratch fields shared by AddValue and AddBinaryValue for the series being appended to
        /// and its last point; nothing carries over between calls.
        /// </summary>
        PointSet _pointSetHelper;
        Point _lastPointInSet;

        delegate void AddTextToTextBoxCBType(String text, Color c);
        AddTextToTextBoxCBType addTextCB;
        /// <summary>
        /// Target of AddTextToTextBox; while null, that method does nothing.
        /// </summary>
        RichTextBox _richTextBox1;

        /// <summary>
        /// World time in ms at the left edge of _bmpBuffer in NewScroll mode; it moves forward when
        /// the clock passes two window widths beyond it.
        /// </summary>
        int _bmpTimeOnLeft;
        /// <summary>
        /// Right end of the scrollable range in ms, used as the scroll bar Maximum; live modes set
        /// it to the current elapsed time, Review to the last sample time.
        /// </summary>
        uint _RightPointOnDisplayMS;

        /// <summary>
        /// Tick count taken at Start or Restart; every sample X and every window position is
        /// measured in ms from here.
        /// </summary>
        long _firstDrawing = 0;

        Mutex _mutex;
        /// <summary>
        /// _bmpBuffer is the drawing surface copied to the panel by FlushGraphics; it is wider than
        /// the panel (twice its width after a resize).
        /// </summary>
        Bitmap _bmpBuffer, _labelsOverlayBitmap;
        Graphics _graphics;
        Matrix _matrix;
        SolidBrush _opaqBrush, _blackBrush;
        Pen _blackPen;
        SolidBrush _solidBkgBrush;


        /// <summary>
        /// Horizontal scale: one pixel covers this many ms, so the window spans _panel.Width *
        /// _msPerPixel ms; e.g. 500 px at 30 ms/px shows 15000 ms.
        /// </summary>
        int _msPerPixel;
        int _timerPeriod;
        /// <summary>
        /// Set while timerCB draws, so an overlapping tick returns without drawing; cleared in
        /// ExitTimer.
        /// </summary>
        bool _inTimer;

        int _helperX;
        int _sbHeight;

        /// <summary>
        /// Marker times already drawn into the buffer, so incremental Draw ticks skip them; cleared
        /// whenever the buffer is recomposed or a new page starts.
        /// </summary>
        Dictionary<int, bool> _markerDrawn;
        /// <summary>
        /// World ms of the Draw-mode sweep position on the previous tick; the next tick erases from
        /// here to the new position.
        /// </summary>
        int _LastLeft;
        /// <summary>
        /// Spacing of time markers in ms; markers fall on multiples of it counted from Start.
        /// </summary>
        int _markerInterval;

        /// <summary>
        /// Forces a full recompose on the next Draw or OldDraw tick; set by scale, mode and size
        /// changes.
        /// </summary>
        bool _msPerPixelChanged;

        /// <summary>
        /// Left world time of the current Draw-mode page; the page covers one window width from
        /// here.
        /// </summary>
        private int _LeftTimeOnDrawnScreen;

        /// <summary>
        /// Requested left edge in ms: live modes set it to elapsed time minus one window, so it is
        /// negative during the first window; History and Review take it from the scroll bar or
        /// Load.
        /// </summary>
        int _VirtualScreenTimeOnLeftMS;
        /// <summary>
        /// _VirtualScreenTimeOnLeftMS clamped to 0, used by NewScroll and FlushGraphics.
        /// </summary>
        int _RealScreenTimeOnLeftMS;

        Font _labelFont;

        /// <summary>
        /// _mustRedrawLabel makes the next tick draw series labels onto the buffer;
        /// _updateScrollBar makes the scroll handler ignore changes the code makes itself.
        /// </summary>
        bool _mustRedrawLabel, _updateScrollBar;

        /// <summary>
        /// Label positions in buffer pixels, filled by TransformLabelCoordinates and paired by
        /// index with GfxLabels.ListName.
        /// </summary>
        Point[] _labelCoordArray;

        System.Windows.Forms.Panel _panel;

        Color _backColor;

        StringFormat _drawFormat;

        /// <summary>
        /// Docked to the panel bottom; its value is a left-edge time in ms.
        /// </summary>
        HScrollBar _hScrollBar;

        delegate void CloseCBType();
        delegate void UpdateScrollBarDelegate(int newVal);

        //**********************************
        //PUBLIC
        //**********************************

        /// <summary>
        /// enable/disable auto update of graph (if not true, then UpdateGraph() must be called manually)
        /// </summary>
        public bool AutoRepeat
        {
            get { return _autoRepeat; }
            set
            {
                _autoRepeat = value;
                // Arms a periodic timer starting now. Turning the flag off changes nothing here;
                // the next ExitTimer re-arms the timer as a one-shot.
                if (value) _timer.Change(0, _timerPeriod);
            }
        }

        public bool Priority
        {
            get
            {
                return _priority;
            }
            set
            {
                // Read at each tick start and in ExitTimer to decide whether the critical region
                // spans the whole tick.
                _priority = value;
            }
        }

        //get GraphData from GraphView
        public GraphData AllData{ get { return _graphdata; } }

        /// <summary>
        /// delegate to access eventhandler when new data-object is needed from other object
        /// </summary>
        public delegate void WriteGraphDataRequestDelegate(object sender, GraphData data);

        /// <summary>
        /// event when new data-object is needed from other object
        /// </summary>
        public event WriteGraphDataRequestDelegate WriteGraphDataRequest;

        /// <summary>
        /// get and set the richttextbobject to write debug messages to
        /// </summary>
        public RichTextBox DebugTextBox
        {
            get { return _richTextBox1; }
            set { _richTextBox1 = value; }
        }

        uint _RightPointOnCurrentDisplayMS
        {
            // Elapsed ms since _firstDrawing, truncated from ticks; e.g. 2.5 s after Start gives
            // 2500.
            get{return (uint)((System.DateTime.Now.Ticks - _firstDrawing) / TimeSpan.TicksPerMillisecond);}
        }

        int _UpToDateScreenTimeOnLeftMS
        {
            get
            {
                // Elapsed ms minus one window: with a 500 px panel at 30 ms/px, 20000 ms elapsed
                // gives 5000, and 10000 ms elapsed gives -5000.
                return (int)((System.DateTime.Now.Ticks - _firstDrawing) / TimeSpan.TicksPerMillisecond - _panel.Width * _msPerPixel);
            }
        }


        /// <summary>
        /// gets/sets factor between real milliseconds and ms on graph x-axis
        /// </summary>
        public int MillisecondsPerPixel
        {
            get{return _msPerPixel;}
            set
            {
                // Any different value, even one clamped below, forces a full recompose on the next
                // tick.
                if (value != _msPerPixel) _msPerPixelChanged = true;

                // Values of 1 or less become 1, so the 1f / _msPerPixel scale and the division in
                // FlushGraphics stay defined.
                if (value <= 1)
                    _msPerPixel = 1;
                else
                    _msPerPixel = value;
            }
        }

        /// <summary>
        /// Gets/Sets the time the timer waits between calls. Set to at least 50ms (preferably 33ms).
        /// </summary>
        public int TimerPeriod
        {
            get{return _timerPeriod;}

            set
            {
                // Zero or negative becomes 1; the new period takes effect the next time the timer
                // is armed.
                if (value > 0)
                    _timerPeriod = value;
                else
                    _timerPeriod = 1;
            }
        }

        /// <summary>
        /// enable/disable scrolling mode (graph automatically scrolls to right)
        /// </summary>
        public bool ScrollMode
        {
            get{return _displayMode == DisplayMode.RealTimeScroll;}

            set
            {
                // Off selects the Draw sweep, not History; the flag forces a recompose in the new
                // mode.
                if (value)
                    _displayMode = DisplayMode.RealTimeScroll;
                else
                    _displayMode = DisplayMode.Draw;

                _msPerPixelChanged = true;
            }
        }

        /// <summary>
        /// Selects the branch timerCB takes; scrolling moves it to History, Load to Review, and the
        /// End key or ScrollMode back to a live mode.
        /// </summary>
        DisplayMode _displayMode;

        private enum DisplayMode
        {
            RealTimeScroll = 0,
            NewScroll = 1,
            Draw = 2,
            OldDraw = 3,
            History = 4,
            Review = 5
        }

        private enum ValueType
        {
            Maximum = 0,
            Minimum = 1,
            Left = 2,
            Right = 3
        }

        //******************************
        //CONSTRUCTOR
        //******************************

        /// <param name="panel">panel to which to draw the graph</param>
        /// <param name="backgroundColor">background color</param>
        public GraphView(Panel panel, Color backgroundColor)
        {
            _updateScrollBar = false;
            _panel = panel;
            _backColor = backgroundColor;
            _graphdata = new GraphData();

            _hScrollBar = new HScrollBar();
            _hScrollBar.Dock = DockStyle.Bottom;
            _hScrollBar.ValueChanged += _hScrollBar_ValueChanged;
            _panel.Controls.Add(_hScrollBar);

            _displayMode = DisplayMode.Draw;
            _sbHeight = SystemInformation.HorizontalScrollBarHeight;
            _markerInterval = 2000;
            _msPerPixel = 30;

            // Buffer height is the panel height less the scroll bar; width starts at twice the
            // panel width and the bitmap below doubles it again.
            int h = _panel.Height - _hScrollBar.Height;
            int w = _panel.Width * 2;
            Rectangle bounds = Screen.FromControl(panel).Bounds;

            // A panel not yet laid out, or larger than its screen, falls back to half the screen;
            // e.g. a height of 5 on a 1080-pixel screen becomes 540.
            if (h < 10 || h > bounds.Height)
            {
                h = bounds.Height / 2;
            }
            
            if (w < 50 || w > bounds.Width)
            {
                w = bounds.Width / 2;
            }

            // A 600 px wide panel gives w = 1200 and a 2400 px wide buffer.
            _bmpBuffer = new Bitmap(w * 2, h);

            _solidBkgBrush = new SolidBrush(_backColor);

            _opaqBrush = new SolidBrush(Color.FromArgb(64, _backColor.R, _backColor.G, _backColor.B));
            // Translucent black for the band drawn just ahead of the Draw-mode sweep.
            _blackBrush = new SolidBrush(Color.FromArgb(64, 0, 0, 0));
            _blackPen = new Pen(Color.Black);

            // Makes the first Draw tick compose the whole window.
            _msPerPixelChanged = true;

            _labelFont = new Font("Lucida Console", 8);

            _timerPeriod = 30;

            timerCBType = timerCB;
            // Infinite due time and period: nothing draws until Start, Restart, Load or a scroll
            // event arms it.
            _timer = new System.Threading.Timer(timerCB, null, Timeout.Infinite, Timeout.Infinite);

            _inTimer = false;
            _mutex = new Mutex();

            Graphics helpergraphics;

            // Fills the buffer with the background so the first flush shows that colour.
            helpergraphics = Graphics.FromImage(_bmpBuffer);
            helpergraphics.Clear(_backColor);
            helpergraphics.Dispose();

            _LeftTimeOnDrawnScreen = 0;
            _bmpTimeOnLeft = 0;

            _labelsOverlayBitmap = CreateLabelBitmap();

            _markerDrawn = new Dictionary<int, bool>();

            addTextCB = new AddTextToTextBoxCBType(AddTextToTextBox);

            _LastLeft = 0;

            _autoRepeat = false;
            _priority = false;
            
            // Marker time texts are drawn with vertical text direction.
            _drawFormat = new StringFormat(StringFormatFlags.DirectionVertical);

            _mustRedrawLabel = true;
        }

        /// <summary>
        /// Rebuilds the buffer and label overlay for the panel's current size and recomputes label
        /// pixel positions, which depend on buffer height; ResizeComplet and Restart call it.
        /// </summary>
        private void _panel_Resize(object sender, EventArgs eva)
        {
            try
            {
               _mustRedrawLabel = true;

                _msPerPixelChanged = true;

                // The flags are set before this check, so a zero-size panel still gets a full
                // recompose once it has area again.
                if (_panel.Width <= 0 || _panel.Height - _hScrollBar.Height <= 0)
                    return;

                try
                {
                    _bmpBuffer = new Bitmap(_panel.Width * 2, _panel.Height - _hScrollBar.Height);
                }
                catch (SystemException)
                {
                    // If creating the bitmap throws a SystemException, waits 100 ms and calls this
                    // method again; each further failure repeats the wait and the call.
                    System.Threading.Thread.Sleep(100);
                    _panel_Resize(null, null);
                }

                _labelsOverlayBitmap = CreateLabelBitmap();

                // Label positions are buffer pixels, so they must follow the new height.
                TransformLabelCoordinates(_bmpBuffer);
            }
            catch (System.InvalidOperationException)
            {
            }
        }

        public void ResizeComplet()
        {
            _panel_Resize(null, null);
        }

        public void Start()
        {
            // Labels added by AddSet before Start get their pixel positions here.
            if (_graphdata.GfxLabels.ListPos.Count > 0)
            {
                TransformLabelCoordinates(_bmpBuffer);
                _mustRedrawLabel = true;
            }

            // Sets the origin for all sample X values and, through TimeOfFirstEntry, for marker
            // clock texts; the tick fired next draws at once.
            _firstDrawing = System.DateTime.Now.Ticks;

            _graphdata.TimeOfFirstEntry = System.DateTime.Now;

            _timer.Change(0, Timeout.Infinite);
        }

        /// <summary>
        /// Starts a fresh recording with the same series and labels: each series is copied without
        /// its points and with a new pen and brush, the time origin is reset, and the buffer is
        /// rebuilt through _panel_Resize.
        /// </summary>
        public void Restart()
        {
            if (_graphdata != null && _graphdata.DataSet == null)
                throw new Exception("Can't restart graph without first adding setup graphview by adding points and uniqueIDs etc.");
           
            GraphData graphData = new GraphData();
            PointSet pointSetHelper;

            foreach (PointSet p in _graphdata.DataSet.Values)
            {
                pointSetHelper = new PointSet();
                pointSetHelper.color = p.color;
                pointSetHelper.pen = new Pen(p.color);
                // Fill colour moves each channel two thirds of the way to white and keeps alpha:
                // (c + 510) / 3, so 0 becomes 170 and 255 stays 255.
                pointSetHelper.sbrush = new SolidBrush(Color.FromArgb(p.pen.Color.A, (p.pen.Color.R + 2 * 255) / 3, (p.pen.Color.G + 2 * 255) / 3, (p.pen.Color.B + 2 * 255) / 3));
                pointSetHelper.Label = p.Label == null ? null : String.Copy(p.Label);
                pointSetHelper.LabelYPos = p.LabelYPos;
                pointSetHelper.Binary = p.Binary;
                pointSetHelper.UniqueID = p.UniqueID;

                graphData.DataSet.Add(pointSetHelper.UniqueID, pointSetHelper);
            }

            foreach (Point point in _graphdata.GfxLabels.ListPos)
            {
                graphData.GfxLabels.ListPos.Add(point);
            }

            foreach (String label in _graphdata.GfxLabels.ListName)
            {
                graphData.GfxLabels.ListName.Add(label);
            }

            // Uses the current buffer height; _panel_Resize at the end computes the positions
            // again for the new buffer.
            if (graphData.GfxLabels.ListPos.Count > 0)
            {
                TransformLabelCoordinates(_bmpBuffer);
                _mustRedrawLabel = true;
            }

            _graphdata = graphData;

            _firstDrawing = System.DateTime.Now.Ticks;

            _graphdata.TimeOfFirstEntry = System.DateTime.Now;

            _timer.Change(0, Timeout.Infinite);

            _panel_Resize(null, null);
        }

        /// <summary>
        /// User scrolling: the bar's value becomes the left edge, the view leaves live mode for
        /// History (Review stays Review), and a tick fires at once.
        /// </summary>
        void _hScrollBar_ValueChanged(object sender, EventArgs e)
        {
            // Skips changes made by UpdateScrollBarCB, which would otherwise push the view out of
            // live mode on every tick.
            if (_updateScrollBar)
                return;

            _VirtualScreenTimeOnLeftMS = (sender as HScrollBar).Value;

            if (_displayMode != DisplayMode.Review)
                _displayMode = DisplayMode.History;

            if (!_autoRepeat)
                _timer.Change(0, Timeout.Infinite);
            else
                _timer.Change(0, _timerPeriod);
        }

        /// <summary>
        /// dispose all components and stop timer
        /// </summary>
        public void Close()
        {
            // Disposal runs on the panel's UI thread; from another thread Invoke blocks until
            // CloseCB finishes.
            if (_panel.InvokeRequired)
            {
                CloseCBType cb = new CloseCBType(CloseCB);
                _panel.Invoke(cb);
            }
            else
                CloseCB();
        }

        private void CloseCB()
        {
            try
            {
                // The scroll bar is detached from the panel before it is disposed; the panel
                // itself is left alone.
                _panel.Controls.Remove(_hScrollBar);

                if (_hScrollBar != null)
                    _hScrollBar.Dispose();

                if (_timer != null)
                    _timer.Dispose();


                if (_opaqBrush != null)
                    _opaqBrush.Dispose();
                if (_blackBrush != null)
                    _blackBrush.Dispose();
                if (_blackPen != null)
                    _blackPen.Dispose();
                if (_solidBkgBrush != null)
                    _solidBkgBrush.Dispose();
                if (_graphdata.DataSet != null)
                    _graphdata.DataSet.Clear();
                if (_bmpBuffer != null)
                    _bmpBuffer.Dispose();
                if (_labelFont != null)
                    _labelFont.Dispose();

                _mutex = null;

                if (_graphdata.GfxLabels != null)
                {
                    if (_graphdata.GfxLabels.ListName != null)
                        _graphdata.GfxLabels.ListName.Clear();
                    if (_graphdata.GfxLabels.ListPos != null)
                        _graphdata.GfxLabels.ListPos.Clear();
                }
            }
            catch (NullReferenceException)
            {
            }
        }

        /// <summary>
        /// default keyDown event
        /// <param name="sender">object that called event</param>
        /// <param name="key">which key was pressed</param>
        /// </summary>
        public void HandleKeyDown(object sender, Keys key)
        {
            if (key == Keys.End)
            {
                // Setting Value raises ValueChanged, whose handler switches to History; the Draw
                // assignment after it overrides that and returns to the live sweep with a full
                // recompose.
                _hScrollBar.Value = _hScrollBar.Maximum;
                _displayMode = DisplayMode.Draw;
                _msPerPixelChanged = true;
            }
                
        }

        /// <summary>
        /// add graph
        /// <param name="uniqueID">ID the items are added with</param>
        /// <param name="color">line color</param>
        /// <param name="label">name of graph</param>
        /// <param name="PosY">Y-Offset to zero value of graph (e.g. Y-value = value + offset)</param>
        /// <param name="binary">binary state diagram or normal</param>
        ///</summary>
        public void AddSet(ushort uniqueID, Color color, string label, int PosY, bool Binary)
        {
            // A repeated uniqueID is ignored and the first definition kept.
            if (!_graphdata.DataSet.ContainsKey(uniqueID))
            {
                PointSet ps = new PointSet();
                ps.color = color;
                ps.pen = new Pen(color);
                ps.sbrush = new SolidBrush(Color.FromArgb(ps.pen.Color.A, (ps.pen.Color.R + 2 * 255) / 3, (ps.pen.Color.G + 2 * 255) / 3, (ps.pen.Color.B + 2 * 255) / 3));

                ps.Label = label;
                ps.LabelYPos = PosY;
                ps.Binary = Binary;
                ps.UniqueID = uniqueID;

                _graphdata.DataSet.Add(uniqueID, ps);

                // Only non-empty labels are listed, at x 3 and world Y equal to the offset;
                // TransformLabelCoordinates turns them into pixels later.
                if (ps.Label != null && ps.Label != "")
                {
                    _graphdata.GfxLabels.ListName.Add(ps.Label);
                    _graphdata.GfxLabels.ListPos.Add(new Point(3, PosY));
                }
            }
        }


        /// <summary>
        /// Add value to graph (use adequat uniqueID!)
        /// <param name="uniqueID">uniqueID of graph to add value</param>
        /// <param name="value">value to add</param>
        /// </summary>
        public void AddValue(ushort uniqueID, int value)
        {
           // Unknown IDs throw; all timestamps below are elapsed ms masked to the low 28 bits.
           if(_graphdata.DataSet != null && !_graphdata.DataSet.ContainsKey(uniqueID))
               throw new Exception("ID " + uniqueID.ToString() + " of value set not found");

            // A later sample at the same level as the last two points moves the last point's X to
            // now instead of adding one: with (700,5),(800,5) and a 5 at 900, (800,5) becomes
            // (900,5), so a flat run stays at two points; other samples are appended.
            _pointSetHelper = _graphdata.DataSet[uniqueID];

           // Latest sample time across all series, one ms before now; Review uses it as the scroll
           // range end.
           _graphdata.LastPointMS = ((int)_RightPointOnCurrentDisplayMS & 268435455) - 1;

            // A new series gets two points, at now - 1 and now, so the drawing code, which starts
            // at IndexAtLastRead = 1 and reads points[i - 1], has a whole segment at once.
            if (_pointSetHelper.empty)
            {
                _pointSetHelper.points.Add(new Point(((int)_RightPointOnCurrentDisplayMS & 268435455) - 1, value + _pointSetHelper.LabelYPos));

                _pointSetHelper.empty = false;
                _pointSetHelper.IndexAtLastRead = 1;

                // -1 means unset; a first sample at elapsed 0 computes -1 itself, so it is stored
                // as 0 to keep the marker distinct.
                if (_graphdata.FirstPointMS == -1)
                {
                    _graphdata.FirstPointMS = ((int)_RightPointOnCurrentDisplayMS & 268435455) - 1;
                    
                    if (_graphdata.FirstPointMS == -1)
                        _graphdata.FirstPointMS = 0;
                }

                _pointSetHelper.points.Add(new Point((int)_RightPointOnCurrentDisplayMS & 268435455, value + _pointSetHelper.LabelYPos));
            }
            else
                if (_pointSetHelper.points[_pointSetHelper.points.Count-1].Y == value + _pointSetHelper.LabelYPos)
                    if (_pointSetHelper.points[_pointSetHelper.points.Count - 2].Y == value + _pointSetHelper.LabelYPos)
                        _pointSetHelper.points[_pointSetHelper.points.Count - 1] = new Point((int)_RightPointOnCurrentDisplayMS & 268435455, value + _pointSetHelper.LabelYPos);
                    else
                        _pointSetHelper.points.Add(new Point((int)_RightPointOnCurrentDisplayMS & 268435455, value + _pointSetHelper.LabelYPos));
                else
                    _pointSetHelper.points.Add(new Point((int)_RightPointOnCurrentDisplayMS & 268435455, value + _pointSetHelper.LabelYPos));
        }

        /// <summary>
        /// Add binary sample to graph (use adequat uniqueID!)
        /// <param name="uniqueID">uniqueID of graph to add value</param>
        /// <param name="value">value to add</param>
        /// </summary>
        public void AddBinaryValue(ushort uniqueID, int value)
        {
            // Builds a square-wave trace; when the last two points already have the new level,
            // only the last point moves to now - 1.
            if (_graphdata.DataSet != null && !_graphdata.DataSet.ContainsKey(uniqueID))
                throw new Exception("ID " + uniqueID.ToString() + " of value set not found");

            try
            {
                _pointSetHelper = _graphdata.DataSet[uniqueID];
            }
            catch (KeyNotFoundException)
            {
                return;
            }

            // A new series gets three identical points and IndexAtLastRead = 2, because the binary
            // drawing reads points[i - 2].
            if (_pointSetHelper.empty)
            {
                Point pnt = new Point(((int)_RightPointOnCurrentDisplayMS & 268435455) - 1, value + _pointSetHelper.LabelYPos);

                _pointSetHelper.points.Add(pnt);
                _pointSetHelper.points.Add(pnt);
                _pointSetHelper.points.Add(pnt);

                _pointSetHelper.empty = false;
                _pointSetHelper.IndexAtLastRead = 2;
            }
            else
                if (_pointSetHelper.points[_pointSetHelper.points.Count - 1].Y == value + _pointSetHelper.LabelYPos)
                    if (_pointSetHelper.points[_pointSetHelper.points.Count - 2].Y == value + _pointSetHelper.LabelYPos)
                        _pointSetHelper.points[_pointSetHelper.points.Count - 1] = new Point(((int)_RightPointOnCurrentDisplayMS & 268435455) - 1, value + _pointSetHelper.LabelYPos);
                    else
                    {
                        // The last point has this level but the one before does not (it ends a
                        // step), so three points at this same level are appended instead of moving
                        // the step's end.
                        _lastPointInSet = _pointSetHelper.points[_pointSetHelper.points.Count - 1];
                        _helperX = _lastPointInSet.X + (((int)_RightPointOnCurrentDisplayMS & 268435455) - _lastPointInSet.X) / 2;

                        _pointSetHelper.points.Add(new Point(_helperX, _lastPointInSet.Y));
                        _pointSetHelper.points.Add(new Point(_helperX, value + _pointSetHelper.LabelYPos)); 
                        _pointSetHelper.points.Add(new Point(((int)_RightPointOnCurrentDisplayMS & 268435455) - 1, value + _pointSetHelper.LabelYPos));
                    }
                else
                {
                    // Level change: from last point (1000, 10) at now 1200 with new level 25,
                    // helperX = 1000 + 200 / 2 = 1100, so (1100, 10), (1100, 25) and (1199, 25)
                    // are added: a flat run, a vertical edge and the new level.
                    _lastPointInSet = _pointSetHelper.points[_pointSetHelper.points.Count - 1];
                    _helperX = _lastPointInSet.X + (((int)_RightPointOnCurrentDisplayMS & 268435455) - _lastPointInSet.X) / 2;

                    _pointSetHelper.points.Add(new Point(_helperX, _lastPointInSet.Y) );
                    _pointSetHelper.points.Add(new Point(_helperX, value + _pointSetHelper.LabelYPos));
                    _pointSetHelper.points.Add(new Point(((int)_RightPointOnCurrentDisplayMS & 268435455) - 1, value + _pointSetHelper.LabelYPos));
                }

            }

        //Add multiple values for same _RightPointOnDisplayMS
        public void AddValues(ushort[] uniqueIDs, int[] values)
        {
            // Each value is added as AddValue, or AddBinaryValue for a binary set, adds it: with
            // the label offset, and an empty set seeded. An unknown ID throws
            // KeyNotFoundException.
            for (int i = 0; i < uniqueIDs.Length; i++)
                if (_graphdata.DataSet[uniqueIDs[i]].Binary)
                    AddBinaryValue(uniqueIDs[i], values[i]);
                else
                    AddValue(uniqueIDs[i], values[i]);
        }


        //**********************************
        //PRIVATE
        //**********************************

        //timer CB
        private void timerCB(object arg)
        {
            // Each tick, on a pool thread: updates the window position, refreshes each series'
            // window indices, draws by _displayMode, overlays labels, copies to the panel, then
            // re-arms through ExitTimer.
            Thread.CurrentThread.Priority = System.Threading.ThreadPriority.AboveNormal;
            // With Priority on, this region stays open until ExitTimer; otherwise it closes just
            // after the guard below.
            System.Threading.Thread.BeginCriticalRegion();

            // No series yet, or a tick still drawing: skip. Without AutoRepeat the one-shot is
            // re-armed with zero delay, so it retries at once.
            if (_graphdata.DataSet.Count == 0 || _inTimer)
            {
                System.Threading.Thread.EndCriticalRegion();

                try
                {
                    if (!_autoRepeat)
                        _timer.Change(0, Timeout.Infinite);
                }
                catch (ObjectDisposedException)
                {}

                return;
            }
            _inTimer = true;

            if (!_priority)
                System.Threading.Thread.EndCriticalRegion();


            // Live modes follow the clock; History and Review keep the left edge set by scrolling
            // or Load.
            if (_displayMode != DisplayMode.History && _displayMode != DisplayMode.Review)
                _VirtualScreenTimeOnLeftMS = _UpToDateScreenTimeOnLeftMS;

            _RealScreenTimeOnLeftMS = _VirtualScreenTimeOnLeftMS < 0 ? 0 : _VirtualScreenTimeOnLeftMS;

            foreach (PointSet i in _graphdata.DataSet.Values)
            {
                if (i.points.Count <= 1)
                    continue;

                // Each series with two or more points is passed the left edge and the window width
                // in ms; the compose and NewScroll drawing then read its indexLeft and indexRight.
                i.UpdateIndices(_VirtualScreenTimeOnLeftMS, _panel.Width * _msPerPixel);
            }
            try
            {
                switch (_displayMode)
                {              

                    // Paged drawing: when the left edge passes the page start or the scale
                    // changed, a new page starting four fifths of a window past the left edge is
                    // composed; otherwise only points after IndexAtLastRead are added.
                    case DisplayMode.OldDraw:

                        _graphics = Graphics.FromImage(_bmpBuffer);
                        _matrix = new Matrix();

                        // World-to-pixel mapping for all draws: with the translate by (-left,
                        // -1000) prepended, (x, y) lands at ((x - left) / mpp, (1000 - y) * height
                        // / 1000); e.g. y = 250 on a 400 px buffer is 300 px from the top.
                        _matrix.Scale( (1f / _msPerPixel), -_bmpBuffer.Height / (float)1000.0, MatrixOrder.Append);

                        _graphics.Transform = _matrix;

                        if (_VirtualScreenTimeOnLeftMS > _LeftTimeOnDrawnScreen || _msPerPixelChanged)
                        {
                            _LeftTimeOnDrawnScreen = _VirtualScreenTimeOnLeftMS + _panel.Width * _msPerPixel * 4 / 5;
                            _RightPointOnDisplayMS = (uint)(_LeftTimeOnDrawnScreen + _panel.Width * _msPerPixel);

                            ComposeGraphicsWithMarker(_LeftTimeOnDrawnScreen);

                            DrawMarker(_graphics, _LeftTimeOnDrawnScreen, _matrix);  

                            UpdateScrollBar(_LeftTimeOnDrawnScreen);

                            _graphics.TranslateTransform(-_LeftTimeOnDrawnScreen, (-1000), MatrixOrder.Prepend);

                            _msPerPixelChanged = false;
                        }
                        else
                            _graphics.TranslateTransform(-_LeftTimeOnDrawnScreen, (-1000), MatrixOrder.Prepend);

                        foreach (PointSet s in _graphdata.DataSet.Values)
                        {
                            if (s.points.Count > 1)
                            {
                                for (int i = s.IndexAtLastRead + 1; i < s.points.Count; i++)
                                    _graphics.DrawLine(s.pen, s.points[i - 1], s.points[i]);
                            }

                            s.IndexAtLastRead = s.points.Count - 1;
                        }

                        _graphics.ResetTransform();
                        UpdateScrollBar(_LeftTimeOnDrawnScreen);

                        _graphics.Dispose();

                        break;

                    // Sweep mode: the image stays put while drawing moves left to right across a
                    // page one window wide; each tick erases the strip covered since the last tick
                    // and adds only new segments.
                    case DisplayMode.Draw:

                        _graphics = Graphics.FromImage(_bmpBuffer);
                        _matrix = new Matrix();

                        _matrix.Scale( (1f / _msPerPixel), -_bmpBuffer.Height / (float)1000.0, MatrixOrder.Append);

                        _graphics.Transform = _matrix;

                        // The live left edge is now minus one window, so this fires when now
                        // passes page start plus one window: with a 15000 ms window and page start
                        // 30000, a new page starts at 45000.
                        if (_VirtualScreenTimeOnLeftMS > _LeftTimeOnDrawnScreen || _msPerPixelChanged)
                        {
                            // After a scale or size change, the last full window is recomposed,
                            // its left edge clamped to 0 during the first window.
                            if (_msPerPixelChanged)
                            {
                                int x = (int)(_RightPointOnCurrentDisplayMS - _panel.Width * _msPerPixel);
                                if (x < 0)
                                    x = 0;

                                _markerDrawn.Clear();
                                ComposeGraphicsWithMarker(x);
                            }

                            _LeftTimeOnDrawnScreen = _VirtualScreenTimeOnLeftMS + _panel.Width * _msPerPixel;
                            _msPerPixelChanged = false;
                            // New page: markers must be drawn again as the sweep reaches them.
                            if (_markerDrawn.Count > 0)
                                _markerDrawn.Clear();

                        }

                        _graphics.TranslateTransform(-_LeftTimeOnDrawnScreen, (-1000), MatrixOrder.Prepend);

                        // Lays a translucent dark band 10 px wide just right of the sweep at world
                        // x = now, then fills from the previous sweep position to now with
                        // background, wiping the old page there before new lines go on top.
                        _graphics.FillRectangle(_blackBrush, _VirtualScreenTimeOnLeftMS + _panel.Width * _msPerPixel, 0, 10 * _msPerPixel, 1000);
                        _graphics.FillRectangle(_solidBkgBrush, _LastLeft, 0, _VirtualScreenTimeOnLeftMS + _panel.Width * _msPerPixel - _LastLeft, 1000);
                        _LastLeft = _VirtualScreenTimeOnLeftMS + _panel.Width * _msPerPixel;

                        // Markers only up to the sweep position; ones already drawn are skipped
                        // via _markerDrawn.
                        DrawMarker(_graphics, _LeftTimeOnDrawnScreen, _VirtualScreenTimeOnLeftMS + _panel.Width * _msPerPixel, _matrix);

                        foreach (PointSet s in _graphdata.DataSet.Values)
                        {
                            if (s.points.Count > 1)
                            {
                                // Starts at IndexAtLastRead rather than after it, so the last
                                // segment is redrawn in case merging moved its end point.
                                for (int i = s.IndexAtLastRead; i < s.points.Count; i++)
                                {
                                    // A binary level above the offset gets a filled rectangle from
                                    // the previous X to this X, and the preceding segment is drawn
                                    // again over the fill.
                                    if (s.Binary)
                                        if (s.points[i].Y - s.LabelYPos > 0)
                                        {
                                            _graphics.FillRectangle(s.sbrush, s.points[i - 1].X, s.LabelYPos, s.points[i].X - s.points[i - 1].X, s.points[i].Y - s.LabelYPos);
                                            _graphics.DrawLine(s.pen, s.points[i - 2], s.points[i - 1]);
                                        }

                                    _graphics.DrawLine(s.pen, s.points[i - 1], s.points[i]);
                                }
                            }

                            s.IndexAtLastRead = s.points.Count - 1;
                        }

                        _graphics.Dispose();

                        _RightPointOnDisplayMS = _RightPointOnCurrentDisplayMS;

                        UpdateScrollBar(_VirtualScreenTimeOnLeftMS);

                        break;

                    // Redraws the whole visible window each tick, so the graph scrolls left as
                    // time passes.
                    case DisplayMode.RealTimeScroll:

                        _markerDrawn.Clear();
                        _mustRedrawLabel = true;

                        _RightPointOnDisplayMS = _RightPointOnCurrentDisplayMS;

                        ComposeGraphicsWithMarker(_VirtualScreenTimeOnLeftMS);

                        UpdateScrollBar(_VirtualScreenTimeOnLeftMS);

                        break;

                    // Same full redraw, but at the scroll bar's left edge, which this tick left
                    // untouched; the range end still follows the clock.
                    case DisplayMode.History:
                        _markerDrawn.Clear();

                        _RightPointOnDisplayMS = _RightPointOnCurrentDisplayMS;
                        ComposeGraphicsWithMarker(_VirtualScreenTimeOnLeftMS);
                        UpdateScrollBar(_VirtualScreenTimeOnLeftMS);
                        break;

                    // Draws incrementally into a buffer two windows wide whose left edge is
                    // _bmpTimeOnLeft; FlushGraphics shifts it by how far the view has moved. With
                    // a 15000 ms window and buffer left 30000, it is cleared and restarted at the
                    // view's left edge once now reaches 60000.
                    case DisplayMode.NewScroll:

                        try
                        {
                            _graphics = Graphics.FromImage(_bmpBuffer);
                        }
                        catch (ArgumentException)
                        {
                            ExitTimer();
                        }

                        if (_RightPointOnCurrentDisplayMS >= _bmpTimeOnLeft + 2 * (_panel.Width * _msPerPixel))
                        {
                            _bmpTimeOnLeft = _RealScreenTimeOnLeftMS;

                            foreach (PointSet s in _graphdata.DataSet.Values)
                            {
                                if (s.points.Count > 1)
                                    s.UpdateIndices(_RealScreenTimeOnLeftMS, _panel.Width * _msPerPixel);
                            }

                            _graphics.Clear(_backColor);
                        }

                        _matrix = new Matrix();

                        _matrix.Scale((1f / _msPerPixel), -_bmpBuffer.Height / (float)1000.0, MatrixOrder.Append);

                        _graphics.Transform = _matrix;

                        _graphics.TranslateTransform(-_bmpTimeOnLeft, -1000, MatrixOrder.Prepend);

                        foreach (PointSet s in _graphdata.DataSet.Values)
                        {
                            if (s.points.Count > 1)
                            {
                                // Only segments not yet drawn: after indexLeftLastDrawn up to
                                // indexRight.
                                for (int i = s.indexLeftLastDrawn + 1; i <= s.indexRight; i++)
                                    _graphics.DrawLine(s.pen, s.points[i - 1], s.points[i]);

                                s.indexLeftLastDrawn = s.indexRight;
                            }
                        }

                        _graphics.Dispose();

                        UpdateScrollBar(_VirtualScreenTimeOnLeftMS);
                        break;
                    // Full redraw for loaded data; the scroll range ends at the last sample time
                    // instead of the clock.
                    case DisplayMode.Review:
                        _markerDrawn.Clear();

                        _RightPointOnDisplayMS = (uint)_graphdata.LastPointMS;

                        ComposeGraphicsWithMarker(_VirtualScreenTimeOnLeftMS);
                        UpdateScrollBar(_VirtualScreenTimeOnLeftMS);


                        break;
                }

                // Labels go onto the buffer after lines and markers, so those never cover them.
                if (_mustRedrawLabel)
                {
                    AddLabelsToLabelBitmap(_bmpBuffer);
                    _mustRedrawLabel = false;
                }

                FlushGraphics();
            }
            catch (ArgumentException)
            {
                // Drawing errors end the tick and re-arm the timer; a null reference or abandoned
                // mutex closes the view instead.
                ExitTimer();
            }
            catch (InvalidOperationException)
            {
                ExitTimer();
            }
            catch (NullReferenceException)
            {
                Close();
            }
            catch (AbandonedMutexException)
            {
                Close();
            }

            ExitTimer();
        }

        /// <summary>
        /// Without AutoRepeat, arms the one-shot for the next tick after _timerPeriod, so updates
        /// continue in both settings; closes the Priority critical region; clears _inTimer last so
        /// no other tick can draw before this point.
        /// </summary>
        private void ExitTimer()
        {
            try
            {
                if (!_autoRepeat)
                    _timer.Change(_timerPeriod, Timeout.Infinite);
            }
            catch (ObjectDisposedException)
            {
            }

            if (_priority)
                System.Threading.Thread.EndCriticalRegion();

            _inTimer = false;
        }

        /// <summary>
        /// Copies the buffer to the panel at its origin, so only its leftmost panel width shows;
        /// NewScroll shifts it by (buffer left - view left) / mpp, e.g. (60000 - 63000) / 30 = -100
        /// px.
        /// </summary>
        private void FlushGraphics()
        {
            if (!_panel.IsDisposed)
            {
                Graphics g = _panel.CreateGraphics();

                if (_displayMode == DisplayMode.NewScroll)
                    g.DrawImage(_bmpBuffer, (_bmpTimeOnLeft - _RealScreenTimeOnLeftMS) / _msPerPixel, 0);
                else
                    g.DrawImage(_bmpBuffer, 0, 0);
                g.Dispose();
            }
        }

        /// <summary>
        /// Sets the bar on the UI thread, through a blocking Invoke from the timer thread, with
        /// _updateScrollBar raised so ValueChanged ignores the change.
        /// </summary>
        private void UpdateScrollBar(int LeftEdge)
        {
            _updateScrollBar = true;

            if (_panel.InvokeRequired)
            {
                UpdateScrollBarDelegate cb = new UpdateScrollBarDelegate(UpdateScrollBarCB);
                _panel.Invoke(cb, LeftEdge);
            }
            else
                UpdateScrollBarCB(LeftEdge);

            _updateScrollBar = false;
        }

        private void UpdateScrollBarCB(int val)
        {
            // Range is 0 to the right end, page size one window capped at the range, and the value
            // clamped into range; e.g. right end 10000 with a 15000 ms window gives LargeChange
            // 10000.
            int _max = (int)_RightPointOnDisplayMS & 268435455;
            int _larg = _panel.Width * _msPerPixel;

            if (_larg > _max)
                _larg = _max;

            _hScrollBar.Maximum = _max;
            _hScrollBar.LargeChange = _larg;
            if (val > _max)
                val = _max;
            if (val < 0)
                val = 0;
            _hScrollBar.Value = val;
        }

        /// <summary>
        /// Clears the buffer and redraws the window starting at StartingTime: markers, then every
        /// segment between each series' indexLeft and indexRight, filling binary high levels as
        /// Draw mode does.
        /// </summary>
        private void ComposeGraphicsWithMarker(int StartingTime)
        {
            Matrix matrix = new Matrix();
            Graphics graphics;

            try
            {
                graphics = Graphics.FromImage(_bmpBuffer);
            }
            catch (ArgumentException)
            {
                return;
            }

            matrix.Scale((1f / _msPerPixel), -_bmpBuffer.Height / (float)1000.0, MatrixOrder.Append);

            graphics.Clear(_backColor);

            graphics.Transform = matrix;

            graphics.TranslateTransform((-StartingTime), (-1000), MatrixOrder.Prepend);

            DrawMarker(graphics, StartingTime, matrix);
            try
            {
                // Enumerating DataSet while another thread adds a series throws
                // InvalidOperationException, which ends this pass with what is drawn so far.
                foreach (PointSet ps in _graphdata.DataSet.Values)
                {
                    if (ps.points.Count <= 1)
                        continue;

                    for (int i = ps.indexLeft + 1; i <= ps.indexRight; i++)
                    {
                        if (ps.Binary)
                            if (ps.points[i].Y - ps.LabelYPos > 0)
                            {
                                graphics.FillRectangle(ps.sbrush, ps.points[i - 1].X, ps.LabelYPos, ps.points[i].X - ps.points[i - 1].X, ps.points[i].Y - ps.LabelYPos);

                                // The i > 1 check matters here because indexLeft can be 0, unlike
                                // the incremental paths, whose start index is at least 2 for
                                // binary series.
                                if (i > 1)
                                    graphics.DrawLine(ps.pen, ps.points[i - 2], ps.points[i - 1]);
                            }

                        graphics.DrawLine(ps.pen, ps.points[i - 1], ps.points[i]);
                    }

                }
            }
            catch (InvalidOperationException)
            {
                // the dictionary collapsed
            }
            catch (NullReferenceException)
            {
                // dict was null?
            }

            graphics.Dispose();
        }

        private void DrawMarker(Graphics g, int StartingTime, Matrix matrix)
        {
            // Markers across one window width from StartingTime.
            DrawMarker(g, StartingTime, StartingTime + _panel.Width * _msPerPixel, matrix);
        }

        /// <summary>
        /// Draws a gray vertical line and a vertical time text at each multiple of _markerInterval
        /// from the first one in [StartingTime, EndTime) up to EndTime, skipping any in
        /// _markerDrawn; e.g. 4500 to 13500 with 2000 ms spacing gives 6000, 8000, 10000 and 12000.
        /// </summary>
        private void DrawMarker(Graphics g, int StartingTime, int EndTime, Matrix matrix)
        {
            int MarkerToDraw = 0;

            // Linear search for the first multiple; if none lies in the range, MarkerToDraw stays
            // 0 and the loop below starts from 0.
            for(int i = StartingTime; i < EndTime; i++)
                if (i % _markerInterval == 0) 
                {
                    MarkerToDraw = i;
                    break;
                }

            // Markers may draw over labels, so they are drawn again at the end of the tick.
            _mustRedrawLabel = true;
            while (MarkerToDraw < EndTime)
            {
                // check if already drawn
                if (!_markerDrawn.ContainsKey(MarkerToDraw)) 
                {
                    // add to already drawns
                    _markerDrawn.Add(MarkerToDraw, true);

                    // draw the line
                    using (Pen markerPen = new Pen(Color.Gray))
                        g.DrawLine(markerPen, MarkerToDraw, 0, MarkerToDraw, 1000);

                    // The text is the wall-clock time of the marker: TimeOfFirstEntry plus the
                    // marker's ms, in the long time pattern.
                    Font drawFontMarker = new Font("Microsoft Sans Serif", 8.25f);

                    // build text
                    string timeMarkerText = (_graphdata.TimeOfFirstEntry + TimeSpan.FromMilliseconds(MarkerToDraw)).ToString("T");

                    // measure text width
                    Size textSize = TextRenderer.MeasureText(
                        timeMarkerText,
                        drawFontMarker);

                    // Anchored at world y 999 near the top and moved left by the text's pixel
                    // width in ms, then turned into pixels so the text can be drawn free of the
                    // world scaling.
                    Point[] markerPoint = new Point[]{ new Point(
                        MarkerToDraw - textSize.Width * _msPerPixel, 999)};

                    g.TransformPoints(CoordinateSpace.Device, CoordinateSpace.World, markerPoint);

                    // The transform is saved, reset for the text and restored afterwards, so later
                    // lines still use world coordinates.
                    matrix = g.Transform;

                    g.ResetTransform();

                    using (SolidBrush markerBrush = new SolidBrush(Color.Black))
                        g.DrawString(timeMarkerText, drawFontMarker, markerBrush, markerPoint[0], _drawFormat);
                    drawFontMarker.Dispose();

                    g.Transform = matrix;

                }

                // advance one interval
                MarkerToDraw += _markerInterval;
                
            }
        }

        /// <summary>
        /// A 200 px wide overlay of buffer height, filled with the background colour at zero alpha.
        /// </summary>
        private Bitmap CreateLabelBitmap()
        {
            Bitmap labelsOverlayBitmap = new Bitmap(200, _bmpBuffer.Height);

            Color _transparency = Color.FromArgb(0, _backColor.R, _backColor.G, _backColor.B);

            SolidBrush brush = new SolidBrush(_transparency);

            Graphics graph = Graphics.FromImage(labelsOverlayBitmap);

            graph.FillRectangle(brush, new Rectangle(new Point(0, 0), labelsOverlayBitmap.Size));

            brush.Dispose();
            graph.Dispose();

            return labelsOverlayBitmap;
        }

        /// <summary>
        /// Draws the labels into bmp, or into the overlay when bmp is null; a bitmap that cannot
        /// supply a Graphics is skipped.
        /// </summary>
        private void AddLabelsToLabelBitmap(Bitmap bmp)
        {
            Graphics graphics;

            if (bmp == null)
                graphics = Graphics.FromImage(_labelsOverlayBitmap);
            else
            {
                try
                {
                    graphics = Graphics.FromImage(bmp);
                }
                catch (ArgumentException)
                {
                    return;
                }
            }

            AddLabelsToGraph(graphics);

            graphics.Dispose();
        }

        /// <summary>
        /// Converts label world positions to buffer pixels using only the Y flip and scale; the X
        /// scale is 1, so x stays 3.
        /// </summary>
        private void TransformLabelCoordinates(Bitmap bmp)
        {
            try
            {
                Graphics graphics = Graphics.FromImage(bmp);

                Matrix matrix = new Matrix();

                _labelCoordArray = _graphdata.GfxLabels.ListPos.ToArray();

                matrix.Scale(1, -bmp.Height / (float)1000.0, MatrixOrder.Append);
                graphics.Transform = matrix;
                graphics.TranslateTransform(0, (-1000), MatrixOrder.Prepend);

                // Labels below world Y 15 are lifted by one and a half font heights counted in
                // world units; e.g. a 12 px font adds 18.
                for (int i = 0; i < _labelCoordArray.Length; i++)
                    if (_labelCoordArray[i].Y < 15)
                        _labelCoordArray[i].Y += (3 * _labelFont.Height / 2);

                // E.g. world y 100 on a 400 px buffer maps to (1000 - 100) * 0.4 = 360 px from the
                // top.
                if (_labelCoordArray != null && _labelCoordArray.Length != 0)
                    graphics.TransformPoints(CoordinateSpace.Device, CoordinateSpace.World, _labelCoordArray);

                graphics.Dispose();
            }
            catch
            { }
        }

        /// <summary>
        /// Names are paired with positions by index; when there are fewer positions than names,
        /// drawing stops at the first name without one.
        /// </summary>
        private void AddLabelsToGraph(Graphics g)
        {

                  int i = 0;

                  try
                  {
                      foreach (String name in _graphdata.GfxLabels.ListName) 
                          g.DrawString(name, _labelFont, Brushes.Black, _labelCoordArray[i++]);
                  }
                  catch (IndexOutOfRangeException) { }
        }

        private void SetTexttoControl(string text, Control ctrl)
        {
            ctrl.Text = text;
        }

        //------------------------------------
        //richtextbox - functions
        //------------------------------------
        private void AddTextToTextBox(String txt, Color c)
        {
            // Appends a line, colours everything from the old end onward with c, and scrolls to
            // it.
            int i = 0;

            if (_richTextBox1 == null)
                return;

            //append text and scroll to bottom
            i = _richTextBox1.TextLength;
            _richTextBox1.AppendText(txt + "\n");	//append text and string "\n" to string

            _richTextBox1.Select(i, _richTextBox1.TextLength);
            _richTextBox1.SelectionColor = c;

            _richTextBox1.ScrollToCaret();
        }

        /// <summary>
        /// write data to file
        /// </summary>
        public void SaveData()
        {
            try
            {
                // Hands the live GraphData to the subscribed handler, which does the writing; with
                // no subscriber nothing happens.
                if (WriteGraphDataRequest != null)
                    WriteGraphDataRequest.Invoke(this, _graphdata);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// load data from file as new graphdata-object
        /// </summary>
        /// <param name="graphdata">object to laod graph data from</param>
        public void Load(GraphData graphdata)
        {
            // Stops the timer, adopts the given data, rebuilds each series' pen and fill brush
            // from its stored colour, draws the window starting at the first sample, then switches
            // to Review, redraws labels and fires a tick.
            try
            {
                _timer.Change(-1, Timeout.Infinite);

                _graphdata = graphdata;

                foreach (PointSet ps in _graphdata.DataSet.Values)
                {
                    ps.pen = new Pen(ps.color);
                    ps.sbrush = new SolidBrush(Color.FromArgb(ps.pen.Color.A, (ps.pen.Color.R + 2 * 255) / 3, (ps.pen.Color.G + 2 * 255) / 3, (ps.pen.Color.B + 2 * 255) / 3));
                }

                // History holds only for the first compose; after that, Review makes each tick
                // take the range end from LastPointMS.
                _displayMode = DisplayMode.History;
                _markerDrawn.Clear();
                _VirtualScreenTimeOnLeftMS = _graphdata.FirstPointMS;
                // The right end is one window past the first sample, so the scroll bar covers that
                // window until the first Review tick sets it from LastPointMS.
                _RightPointOnDisplayMS = (uint)(_VirtualScreenTimeOnLeftMS + _panel.Width * _msPerPixel);

                ComposeGraphicsWithMarker(_VirtualScreenTimeOnLeftMS);
                UpdateScrollBar(_VirtualScreenTimeOnLeftMS);

                _displayMode = DisplayMode.Review;

                _labelsOverlayBitmap = CreateLabelBitmap();
                TransformLabelCoordinates(_bmpBuffer);
                AddLabelsToLabelBitmap(_bmpBuffer);
                _mustRedrawLabel = true;

                _timer.Change(0, Timeout.Infinite);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
    }
}
