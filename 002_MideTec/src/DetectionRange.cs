/*
 * Keeps a start/end range on a chart's horizontal axis in two forms at once: pixel positions and
 * axis values. Setting either pixel property converts both stored pixels into axis values through
 * the first chart area's X axis. Setting either value property converts both values back to
 * pixels. The chart must have at least one chart area for the conversions to take effect; if a
 * conversion fails, the other pair keeps its previous numbers.
 */
using System;
using System.Windows.Forms.DataVisualization.Charting;

namespace MideTec
{

    public class DetectionRange
    {
        public enum Side : byte { leftside = 0, rightside = 1 };

        private Chart _chart;

        private int _beginPixel;
        private float _begin;
        private int _endPixel;
        private float _end;

        public Side side { get; set; }

        /// <summary>
        /// Each setter rewrites both distance fields from both pixel fields, not just the matching
        /// one.
        /// </summary>
        public int BeginOfRangeDistancePixel
        {
            get{return this._beginPixel;}
            set { this._beginPixel = value; ConvertToDistance();}
        }
        public int EndOfRangeDistancePixel
        {
            get { return this._endPixel; }
            set { this._endPixel = value; ConvertToDistance();}
        }

        /// <summary>
        /// Each setter rewrites both pixel fields from both distances, so the pixels follow the
        /// axis as it is scaled at that moment.
        /// </summary>
        public float BeginOfRangeDistance
        {
            get { return this._begin; }
            set { this._begin = value; ConvertToPixel(); }
        }
        public float EndOfRangeDistance
        {
            get { return this._end; }
            set { this._end = value; ConvertToPixel(); }
        }

        /// <summary>
        /// Requires both ends to be positive pixels and the end to lie to the right of the begin;
        /// begin 300 with end 120 is invalid.
        /// </summary>
        public bool Valid
        {
            get
            {
                return (BeginOfRangeDistancePixel > 0 &&
                    EndOfRangeDistancePixel > 0 &&
                    EndOfRangeDistancePixel > BeginOfRangeDistancePixel);
            }
        }

        /// <summary>
        /// For begin 120 and end 300 this gives 180; any invalid range gives 0.
        /// </summary>
        public int WidthPixel
        {
            get
            {
                if (Valid)
                {
                    return EndOfRangeDistancePixel - BeginOfRangeDistancePixel;
                }
                return 0;
            }
        }

        /// <summary>
        /// All four positions start at 0, which leaves the range invalid until it is set.
        /// </summary>
        public DetectionRange(Chart chart)
        {
            this._begin = 0;
            this._end = 0;
            this._beginPixel = 0;
            this._endPixel = 0;
            this._chart = chart;
        }

        /// <summary>
        /// Any exception, such as the chart having no chart area, is swallowed and leaves the
        /// distances unchanged.
        /// </summary>
        private void ConvertToDistance()
        {
            //convert to distance
            try
            {
                this._begin = Convert.ToSingle(_chart.ChartAreas[0].AxisX.PixelPositionToValue(_beginPixel));
                this._end = Convert.ToSingle(_chart.ChartAreas[0].AxisX.PixelPositionToValue(_endPixel));
            }
            catch { }
        }

        /// <summary>
        /// Pixels are rounded with Convert.ToInt32, which rounds halves to even, so 120.5 becomes
        /// 120. Calling this again recomputes the pixels from the stored distances against the
        /// current axis.
        /// </summary>
        internal void ConvertToPixel()
        {
            //convert to pixels
            try
            {
                this._beginPixel = Convert.ToInt32(_chart.ChartAreas[0].AxisX.ValueToPixelPosition(_begin));
                this._endPixel = Convert.ToInt32(_chart.ChartAreas[0].AxisX.ValueToPixelPosition(_end));
            }
            catch {}
        }


    }
}
