/*
 * Holds serializable graph state: point sets keyed by a 16-bit id, the millisecond range of
 * points, the time of the first entry, and text labels.
 */
using System;
using System.Collections.Generic;
using System.Drawing;

namespace GraphView
{
    [Serializable]
    public class GraphData
    {
        private Dictionary<UInt16, PointSet> _dataSet;
        private GraphLabel _graphlabel;

        public int FirstPointMS;
        public int LastPointMS;
        public DateTime TimeOfFirstEntry;

        public Dictionary<UInt16, PointSet> DataSet { get { return _dataSet; } }
        public GraphLabel GfxLabels { get { return _graphlabel; } }

        public GraphData()
        {
            FirstPointMS = -1; // Init to -1 (means nothing)
            LastPointMS = -1;
            _dataSet = new Dictionary<UInt16, PointSet>();
            _graphlabel = new GraphLabel();
        }
    }

    [Serializable]
    public class GraphLabel
    {
        /// <summary>
        /// Paired by index with ListName, so entry i of each list describes one label and both
        /// lists must change together.
        /// </summary>
        public List<Point> ListPos; // Position where the text is displayed
        public List<string> ListName; // Text

        public GraphLabel()
        {
            ListPos = new List<Point>();
            ListName = new List<string>();
        }
    }
}
