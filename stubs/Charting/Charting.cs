// Stand-in for the System.Windows.Forms.DataVisualization.Charting members that HistoryView and
// 002's DetectionRange call (Mono's Chart throws NotImplementedException in ChartAreas.Add and
// Series.Add). Compiled into HistoryView.dll in place of the System.Windows.Forms.DataVisualization
// reference (002 sees it through HistoryView): a control that keeps its chart areas, legends and
// series of (x, y) points, draws each series as a line and converts x-axis pixels and values.
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace System.Windows.Forms.DataVisualization.Charting
{
    public class ChartArea
    {
        public string Name { get; set; }
        public Axis AxisX { get; } = new Axis();
    }

    /// <summary>The x axis as last drawn: the value range spread over the pixels from Left to Right.</summary>
    public class Axis
    {
        internal double Minimum, Maximum, Left, Right;

        public double PixelPositionToValue(double position)
        {
            return Right > Left ? Minimum + (position - Left) / (Right - Left) * (Maximum - Minimum) : Minimum;
        }

        public double ValueToPixelPosition(double value)
        {
            return Maximum > Minimum ? Left + (value - Minimum) / (Maximum - Minimum) * (Right - Left) : Left;
        }
    }

    public class Legend
    {
        public string Name { get; set; }
    }

    public class DataPoint
    {
        public double XValue { get; set; }
        public double[] YValues { get; set; }
    }

    public class DataPointCollection : Collection<DataPoint>
    {
        /// <summary>A DateTime x is kept as an OLE automation date.</summary>
        public void AddXY(object xValue, params object[] yValue)
        {
            double x = xValue is DateTime ? ((DateTime)xValue).ToOADate() : Convert.ToDouble(xValue);
            Add(new DataPoint { XValue = x, YValues = yValue.Select(Convert.ToDouble).ToArray() });
        }
    }

    public class Series
    {
        public string Name { get; set; }
        public string ChartArea { get; set; }
        public string Legend { get; set; }
        public Color Color { get; set; } = Color.Blue;
        public DataPointCollection Points { get; } = new DataPointCollection();

        public Series() { }

        public Series(string name)
        {
            Name = name;
        }
    }

    public class Chart : Control, ISupportInitialize
    {
        public Collection<ChartArea> ChartAreas { get; } = new Collection<ChartArea>();
        public Collection<Legend> Legends { get; } = new Collection<Legend>();
        public Collection<Series> Series { get; } = new Collection<Series>();

        public Chart()
        {
            BackColor = Color.White;
            DoubleBuffered = true;
        }

        public void BeginInit() { }

        public void EndInit() { }

        /// <summary>All series share one scale spanning their points; each is a polyline with its name.</summary>
        protected override void OnPaint(PaintEventArgs e)
        {
            var points = Series.SelectMany(s => s.Points).ToList();
            if (points.Count == 0)
                return;
            double x0 = points.Min(p => p.XValue), x1 = points.Max(p => p.XValue);
            double y1 = Math.Max(1, points.Max(p => p.YValues[0]));
            foreach (ChartArea area in ChartAreas)
            {
                area.AxisX.Minimum = x0;
                area.AxisX.Maximum = x1;
                area.AxisX.Left = 10;
                area.AxisX.Right = Width - 10;
            }
            Func<DataPoint, PointF> map = p => new PointF(
                (float)(10 + (x1 > x0 ? (p.XValue - x0) / (x1 - x0) : 0.5) * (Width - 20)),
                (float)(Height - 10 - p.YValues[0] / y1 * (Height - 30)));
            int row = 0;
            foreach (Series s in Series)
            {
                using (Pen pen = new Pen(s.Color))
                {
                    if (s.Points.Count > 1)
                        e.Graphics.DrawLines(pen, s.Points.Select(map).ToArray());
                    e.Graphics.DrawString(s.Name, Font, pen.Brush, Width - 120, 4 + 14 * row++);
                }
            }
        }
    }
}
