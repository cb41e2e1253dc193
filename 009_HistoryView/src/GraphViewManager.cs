using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;
using System.Windows.Forms.DataVisualization.Charting;
using System.Windows.Forms;

namespace HistoryView
{
    /// <summary>
    /// Holds the two charts, counts on top and average speed below, with their title boxes, the
    /// shared detector data and the displayed time window.
    /// </summary>
    class GraphViewManager
    {
        Chart _chartTop;
        Chart _chartBottom;
        TextBox _tbChartTop;
        TextBox _tbChartBottom;
        /// <summary>
        /// The dictionary is kept by reference, not copied, so later changes to the detector data
        /// are seen here.
        /// </summary>
        Dictionary<int, SYSAZADetector> _DictionarySYSAZADetectorByRS485ID;
        /// <summary>
        /// Together with _dtEnd, this bounds the stretch of history to be charted.
        /// </summary>
        DateTime _dtBegin;
        DateTime _dtEnd;

        /// <summary>
        /// empty constructor
        /// </summary>
        public GraphViewManager()
        {
        }

        /// <summary>
        /// constructor: takes references to the underlying UI controls which actually render the chart, and
        /// a reference to the data which we'll use to populate the chart
        /// </summary>
        /// <param name="chartTop">holds the series for counts</param>
        /// <param name="chartBottom">holds the series for average speed</param>
        /// <param name="tbChartTop">title for the chart object containing counts</param>
        /// <param name="tbChartBottom">title for the chart object containing the speeds</param>
        /// <param name="SYSAZADetectorByRS485ID">reference to the data containing history for all sensors</param>
        /// <param name="dtBegin">the history from when start to display</param>
        /// <param name="dtEnd">the point in history to end display</param>
        public GraphViewManager(Chart chartTop, Chart chartBottom,
            TextBox tbChartTop, TextBox tbChartBottom,
            Dictionary<int, SYSAZADetector> SYSAZADetectorByRS485ID,
            DateTime dtBegin, DateTime dtEnd)
        {
            _chartTop = chartTop;
            _chartBottom = chartBottom;
            _tbChartTop = tbChartTop;
            _tbChartBottom = tbChartBottom;
            _DictionarySYSAZADetectorByRS485ID = SYSAZADetectorByRS485ID;
            _dtBegin = dtBegin;
            _dtEnd = dtEnd;
            FillCharts();
        }

        /// <summary>
        /// One series per detector in each chart: vehicles counted per quarter hour on top, and
        /// their average speed in km/h below, for the vehicles between _dtBegin and _dtEnd.
        /// </summary>
        private void FillCharts()
        {
            _chartTop.Series.Clear();
            _chartBottom.Series.Clear();
            Color[] colors = { Color.Blue, Color.Red, Color.Green, Color.Orange, Color.Purple };
            int n = 0;
            foreach (SYSAZADetector det in _DictionarySYSAZADetectorByRS485ID.Values)
            {
                Series counts = new Series(det.Name) { Color = colors[n % colors.Length] };
                Series speeds = new Series(det.Name) { Color = colors[n++ % colors.Length] };
                // A record loaded twice is counted once.
                var quarters = det.Vehicles.Where(v => v.timeStamp >= _dtBegin && v.timeStamp <= _dtEnd)
                    .GroupBy(v => new { v.timeStamp, v.lifetimeCounter }).Select(g => g.First())
                    .GroupBy(v => new DateTime(v.timeStamp.Ticks - v.timeStamp.Ticks % (TimeSpan.TicksPerMinute * 15)))
                    .OrderBy(g => g.Key);
                foreach (var q in quarters)
                {
                    counts.Points.AddXY(q.Key, q.Count());
                    // Speeds are kept in tenths of km/h.
                    speeds.Points.AddXY(q.Key, q.Average(v => v.speed) / 10.0);
                }
                _chartTop.Series.Add(counts);
                _chartBottom.Series.Add(speeds);
            }
            _tbChartTop.Text = string.Format("Vehicles per 15 minutes, {0} - {1}", _dtBegin, _dtEnd);
            _tbChartBottom.Text = string.Format("Average speed (km/h) per 15 minutes, {0} - {1}", _dtBegin, _dtEnd);
            _chartTop.Invalidate();
            _chartBottom.Invalidate();
        }

    }
}
