/*
 * Draws a live histogram of float samples onto a WinForms Panel. The constructor builds one Matrix
 * that maps data coordinates (x across the bottom-to-top range, y in counts) to panel pixels,
 * leaving a label strip at the bottom. AddGrid renders a background bitmap through that matrix and
 * sets it as the panel's BackgroundImage. AddValue counts each sample in a 0.1-wide bucket and
 * paints that bucket's bar onto a separate drawing bitmap, which is then drawn straight over the
 * panel. Clear resets the counts and the bars, and Close disposes the bitmaps and matrix, after
 * which AddValue still counts but no longer draws.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;


namespace HistogramView
{
    public class HistogramView : UserControl
    {
        /// <summary>
        /// Surface everything is drawn on; its client size at construction fixes the size of every
        /// bitmap created later.
        /// </summary>
        Panel _panel = null;

        float _bottomOfRange;
        float _topOfRange;
        /// <summary>
        /// X value where bar colors switch; only values strictly greater than it use the
        /// right-of-threshold colors.
        /// </summary>
        float _Threshold;
        float _lowestValue;
        float _highestValue;
        float _labelYValue;

        bool _logarithmic;
        bool _detOnLeft;

        int _bmpWidth;
        int _bmpHeight;

        /// <summary>
        /// Pixel height of the strip kept free at the bottom for x-axis labels; the matrix maps the
        /// data area above it.
        /// </summary>
        private float _labelHeight = (float)20.0;
        private float LabelHeight { get { return _labelHeight; } }

        /// <summary>
        /// Holds only the bars drawn by AddValue; a new Bitmap starts fully transparent, so the
        /// grid behind it stays visible where no bar is drawn.
        /// </summary>
        private Bitmap _drawingBitmap = null;
        private Bitmap _gridBitmap = null;
        private Bitmap _scaleBitmap = null;
        /// <summary>
        /// Shared data-to-pixel transform used by both grid and bar drawing, so the two line up.
        /// </summary>
        private Matrix _matrix = null;

        private Color _colorGrid;
        private Color _colorGridBkg;
        private Color _colorLeftOfThreshold;
        private Color _colorRightOfThreshold;
        private Color _colorThresholdLine;
        private Color _colorLOTVehicle;
        private Color _colorROTVehicle;

        /// <summary>
        /// Keyed by the sample rounded to one decimal; normal and special samples are counted apart
        /// so special ones can be stacked on top.
        /// </summary>
        private Dictionary<float, uint> _occurrences;
        private Dictionary<float, uint> _specialOccurances;

        public bool LogarithmicScale
        {
            get { return _logarithmic; }
            set { _logarithmic = value; }
        }

        /// <summary>
        /// When false, the x axis is mirrored: the grid is drawn reflected and the bar bitmap is
        /// flipped horizontally before display.
        /// </summary>
        public bool DetectorOnLeft
        {
            get { return _detOnLeft; }
            set { _detOnLeft = value; }
        }

        /// <summary>
        /// min and max give the y range in count units; topRange must differ from bottomRange and
        /// max from min, since both differences are divisors of the scale.
        /// </summary>
        public HistogramView(Panel panel, float bottomRange, float topRange, float threshold, float min, float max)
        {
            _panel = panel;
            _bmpWidth = _panel.ClientSize.Width;
            _bmpHeight = _panel.ClientSize.Height;

            _bottomOfRange = bottomRange;
            _topOfRange = topRange;
            _Threshold = threshold;
            _highestValue = max;
            _lowestValue = min;
            _logarithmic = false;
            _detOnLeft = true;

            _occurrences = new Dictionary<float, uint>(); //dictionary of occurances at an instance
            _specialOccurances = new Dictionary<float, uint>(); //dictionary of occurance of a special case at an instance

            _drawingBitmap = new Bitmap(_bmpWidth, _bmpHeight);

            _colorGrid = Color.Gray;
            _colorGridBkg = Color.FromArgb(0xff, 0xe6, 0xe6, 0xff);
            _colorLeftOfThreshold = Color.IndianRed;
            _colorRightOfThreshold = Color.Green;
            _colorThresholdLine = Color.Red;
            _colorLOTVehicle = Color.Orange;
            _colorROTVehicle = Color.Green;

            _matrix = new Matrix();
           
            // Translate is prepended, so points are scaled first and then shifted; with width 400,
            // range 0..10, height 220, labels 20 and max 100 (min 0), picHeight is 200 and the
            // point (5, 50) becomes (200, -100) and then (200, 100); a count of 0 always lands on
            // row picHeight.
            int picHeight = (int)(_bmpHeight - LabelHeight);
            
             _matrix.Translate(-_bottomOfRange * _bmpWidth / (_topOfRange - _bottomOfRange), picHeight);
             _matrix.Scale(_bmpWidth / (_topOfRange - _bottomOfRange), -picHeight / (_highestValue - _lowestValue));

        }

        public HistogramView(Panel panel, float bottomRange, float topRange, float threshold, float min, float max, Color bkgColor)
            : this(panel, bottomRange, topRange, threshold, min, max)
        {
            // Runs after the chained constructor, so it overrides the default background color.
            _colorGridBkg = bkgColor;
        }

        /// <summary>
        /// Draws horizontal lines only; the x interval is ignored and no threshold line is drawn.
        /// </summary>
        public void AddHorizontalGrid(float intervalY)
        {
            AddGrid(0, intervalY, false, true);
        }

        public void AddGrid(float intervalX, float intervalY)
        {
            AddGrid(intervalX, intervalY, true, true);
        }

        /// <summary>
        /// Each call builds a new grid bitmap from scratch and replaces the panel's background
        /// image.
        /// </summary>
        private void AddGrid(float intervalX, float intervalY, bool drawX, bool drawY)
        {
            _gridBitmap = new Bitmap(_bmpWidth, _bmpHeight);
            Graphics gBmpSource = Graphics.FromImage(_gridBitmap);
            gBmpSource.Clear(_colorGridBkg);

            //the floats of the point objects.
            float ptx;
            float pty;

   
            PointF pt1;
            PointF pt2;
            PointF pt3;
            PointF[] ptList;

            // Lines at each multiple of intervalY above zero up to max, then in the next loop
            // below zero down to min; intervalY must be positive when drawY is set, or these loops
            // never finish.
            for (float i = intervalY; i < _highestValue && drawY; i += intervalY)
            {
                pt2 = new PointF(_bottomOfRange, i);
                pt3 = new PointF(_topOfRange, i);
                ptList = new PointF[2] { pt2, pt3 };

                _matrix.TransformPoints(ptList);
                gBmpSource.DrawLine(new Pen(_colorGrid), ptList[0], ptList[1]);
            }

            for (float i = -intervalY; i > _lowestValue && drawY; i -= intervalY)
            {
                pt2 = new PointF(_bottomOfRange, i);
                pt3 = new PointF(_topOfRange, i);
                ptList = new PointF[2] { pt2, pt3 };

                _matrix.TransformPoints(ptList);
                gBmpSource.DrawLine(new Pen(_colorGrid), ptList[0], ptList[1]);
            }

            //draw the white line separating positive and negative values.
            pt2 = new PointF(_bottomOfRange, (float)0.0);
            pt3 = new PointF(_topOfRange, (float)0.0);
            ptList = new PointF[2] { pt2, pt3 };
            _matrix.TransformPoints(ptList);
            gBmpSource.DrawLine(new Pen(Color.White, (float)3.0), ptList[0], ptList[1]);

            //the value at the lowest point of the _bmpHeight for the labels.
            float real_min = _highestValue - ((_bmpHeight) * (_highestValue - _lowestValue) / (_bmpHeight - LabelHeight));

            // real_min is the y value that maps to the bitmap's bottom row, so vertical lines run
            // through the label strip too; with the constructor example it is 100 - 220*100/200 =
            // -10, which maps to row 220.
            if (_detOnLeft)
            {
                // Starts at the ceiling of the range start, so with bottom 2.3 and interval 2
                // lines fall at 3, 5, 7; intervalX must be positive.
                for (float i = (float)Math.Ceiling(_bottomOfRange); i < _topOfRange && drawX; i += intervalX)
                {
                    
                        ptx = (float)i;
                        pty = real_min;
                        pt1 = new PointF(ptx, pty);

                        ptx = (float)i;
                        pty = _highestValue;
                        pt2 = new PointF(ptx, pty);

                        ptx = (float)i;
                        pty = _labelYValue;
                        pt3 = new PointF(ptx, pty);

                        ptList = new PointF[3] { pt1, pt2, pt3 };

                        _matrix.TransformPoints(ptList);
                        gBmpSource.DrawLine(new Pen(Color.Blue), ptList[0], ptList[1]);
                        // Only the transformed x is kept for the label; its y is fixed 4 pixels
                        // into the label strip, and the text has two decimals.
                        ptList[2].Y = _bmpHeight - _labelHeight + 4;
                        gBmpSource.DrawString((i).ToString("F2"), new Font("MS SansSerif", 8f), new SolidBrush(Color.Black), ptList[2]);
                   
                }
            }
            else
            {
                float j = 0;
                // Walks down from the range top and reflects each position about the range center,
                // while the label still shows i; with range 0..10 the line for 10 is drawn at x 0
                // and labelled 10.00.
                for (float i = _topOfRange; i > _bottomOfRange && drawX; i -= intervalX)
                {
                    j = _topOfRange + _bottomOfRange - i;
                    ptx = j;
                    pty = real_min;
                    pt1 = new PointF(ptx, pty);

                    ptx = j;
                    pty = _highestValue;
                    pt2 = new PointF(ptx, pty);

                    ptx = j;
                    pty = _labelYValue;
                    pt3 = new PointF(ptx, pty);

                    ptList = new PointF[3] { pt1, pt2, pt3 };

                    _matrix.TransformPoints(ptList);
                    gBmpSource.DrawLine(new Pen(Color.Blue), ptList[0], ptList[1]);
                    ptList[2].Y = _bmpHeight - _labelHeight + 4;
                    gBmpSource.DrawString((i).ToString("F2"), new Font("MS SansSerif", 8f), new SolidBrush(Color.Black), ptList[2]);
               
                }

            }

            //draws the threshold line
            if (_detOnLeft && drawX)
            {
                // The threshold line spans min to max in count units, mirrored by the same
                // reflection when the detector is on the right.
                pt2 = new PointF(_Threshold, _lowestValue);
                pt3 = new PointF(_Threshold, _highestValue);
            }
            else if (drawX)
            {
                pt2 = new PointF(_topOfRange + _bottomOfRange - _Threshold, _lowestValue);
                pt3 = new PointF(_topOfRange + _bottomOfRange - _Threshold, _highestValue);
            }

            if (drawX)
            {
                ptList = new PointF[2] { pt2, pt3 };
                _matrix.TransformPoints(ptList);
                gBmpSource.DrawLine(new Pen(Color.Red, 2), ptList[0], ptList[1]);
            }

            gBmpSource.Dispose();

            // None keeps the grid unscaled at the top-left so its pixels line up with the bar
            // bitmap drawn at (0, 0).
            _panel.BackgroundImageLayout = ImageLayout.None;
            _panel.BackgroundImage = _gridBitmap;
        }

        public void AddValue(float val)
        {
            AddValue(val, false);
        }

        /// <summary>
        /// Values outside the range are ignored and not counted; others are rounded to one decimal
        /// with midpoint-to-even, so 2.25 goes into bucket 2.2.
        /// </summary>
        public void AddValue(float val, bool special) //adds a value to the histogram view
        {
            Pen pen;
            Color colorA = _colorLeftOfThreshold; //color before the threshold(left)
            Color colorB = _colorLOTVehicle;

            if (val >= _bottomOfRange && val <= _topOfRange)
            {

                float value = (float)Math.Round(val, 1, MidpointRounding.ToEven);

                // Both dictionaries get the key so the stacked-bar lookups below never miss.
                if (!_occurrences.ContainsKey(value))
                {
                    _occurrences.Add(value, 0);
                }

                if (!_specialOccurances.ContainsKey(value))
                {
                    _specialOccurances.Add(value, 0);
                }

                if (!special)
                {
                    _occurrences[value] = _occurrences[(float)value] + 1;
                }
                else
                {
                    _specialOccurances[value] = _specialOccurances[(float)value] + 1;
                }

                PointF pt1 = new PointF(value, 0);
                PointF pt2 = new PointF(0, 0);  //overriden later by either log or normal scale point
                PointF pt3 = new PointF(0, 0);  //special occurances stacked on top at the same point.

                // In log mode heights are ln(count + 1), so an empty bucket stays at 0; with 3
                // normal and 1 special the bar reaches ln 4 ≈ 1.39 and then ln 5 ≈ 1.61, while the
                // linear mode gives 3 and 4.
                if (_logarithmic)
                {
                    pt2 = new PointF(value, (float)Convert.ToSingle(Math.Log((_occurrences[value] + 1.0), Math.E)));

                    pt3 = new PointF(value, (float)Convert.ToSingle(Math.Log((_specialOccurances[value] + _occurrences[value] + 1.0), Math.E)));
                }
                else
                {
                    pt2 = new PointF(value, _occurrences[value]);

                    pt3 = new PointF(value, _specialOccurances[value] + pt2.Y);
                }

                PointF[] ptList = new PointF[3] { pt1, pt2, pt3 };

                try
                {
                    // After Close the drawing bitmap is null, so the sample is counted but not
                    // drawn.
                    if (_drawingBitmap != null )                    
                    {
                        _matrix.TransformPoints(ptList);
                        Graphics g = Graphics.FromImage(_drawingBitmap);

                        // A value equal to the threshold keeps the left-of-threshold colors.
                        if (value > _Threshold)
                        {
                            colorA = _colorRightOfThreshold;
                            colorB = _colorROTVehicle;
                        }

                        // The whole bar for this bucket is redrawn from zero at 3 pixels wide;
                        // since counts only grow, the new line covers the old one.
                        pen = new Pen(colorA, (float)3.0);
                        g.DrawLine(pen, ptList[0], ptList[1]);
                        pen.Dispose();

                        pen = new Pen(colorB, (float)3.0);
                        g.DrawLine(pen, ptList[1], ptList[2]);
                        pen.Dispose();

                        g.Dispose();   
                        // Drawn straight to the screen rather than in a Paint handler; when
                        // mirrored the bitmap is flipped, shown and flipped back, so the stored
                        // bars stay unmirrored.
                        g = _panel.CreateGraphics();
                        if (_detOnLeft == false)
                        {
                            _drawingBitmap.RotateFlip(RotateFlipType.RotateNoneFlipX);
                            g.DrawImage(_drawingBitmap, new Point(0, 0));
                            _drawingBitmap.RotateFlip(RotateFlipType.RotateNoneFlipX);
                        }
                        else
                        {
                            g.DrawImage(_drawingBitmap, new Point(0, 0));
                        }
                            g.Dispose();
                    }
                }
                catch (ObjectDisposedException)
                {
                }
            }
        }

        /// <summary>
        /// Applies the same range check and rounding as AddValue, so it reads the same bucket;
        /// values out of range or never seen give 0.
        /// </summary>
        public uint ValueAt(float val, bool special)
        {
            uint occurances = 0;

            if (val >= _bottomOfRange && val <= _topOfRange)
            {
                float value = (float)Math.Round(val, 1, MidpointRounding.ToEven);
                if (!special)
                {
                    if (!_occurrences.ContainsKey(value))
                    {
                        occurances = 0;
                    }
                    else
                    {
                        occurances = _occurrences[value];
                    }
                }
                else
                {
                    if (!_specialOccurances.ContainsKey(value))
                    {
                        occurances = 0;
                    }
                    else
                    {
                        occurances = _specialOccurances[value];
                    }
                }
            }

            return occurances;

        }

        public float XRes
        {
            // Matches the one-decimal bucket width used when rounding samples.
            get { return 0.1f; }
        }

        /// <summary>
        /// Does nothing after Close, since the drawing bitmap is then null, and in that case the
        /// counts are also kept.
        /// </summary>
        public void Clear()
        {

            if (_drawingBitmap != null && _panel != null)
            {

                _drawingBitmap.Dispose();
                // The fresh bitmap is transparent, so the Invalidate below is what makes the panel
                // repaint its grid and drop the old bars.
                _drawingBitmap = new Bitmap(_bmpWidth, _bmpHeight);

                Graphics g = _panel.CreateGraphics();
                g.DrawImage(_drawingBitmap, new Point(0, 0));
                g.Dispose();
                _panel.Invalidate();

                _occurrences.Clear();
                _specialOccurances.Clear();
            }
        }

        /// <summary>
        /// Releases the drawing resources; the drawing bitmap is set to null so later AddValue and
        /// Clear calls skip their drawing.
        /// </summary>
        public void Close()
        {
            if (_drawingBitmap != null)
            {
                _drawingBitmap.Dispose();
                _drawingBitmap = null;
            }

            if (_gridBitmap != null)
            {
                _gridBitmap.Dispose();
            }

            if (_occurrences != null)
            {
                _occurrences.Clear();
            }

            if (_matrix != null)
            {
                _matrix.Dispose();
            }
        }

    }
}
