using System;
using System.Collections.Generic;
using System.Drawing;


namespace GraphView
{
    /// <summary>
    /// i made this because it makes it easier to access many variables which are related to eachother.
    /// </summary>
    [Serializable]
    public class PointSet {
        public int indexLeft;
        public int indexRight;
        public int timeoffset;
        private int _indexLeftLastDrawn;
        public int indexRightLastDrawn;
        public List<Point> points;
        [NonSerialized]
        private System.Collections.ObjectModel.ReadOnlyCollection<Point> _ROPoints;
        public bool empty; //indicates wether it has points or not...
        public int IndexAtLastRead;
        public int indexLeftLastDrawn
        {
            get { return _indexLeftLastDrawn; }
            set { _indexLeftLastDrawn = value; }
        }
        private int _oldTime;   //lets updateIndices(...) determine if it should denie running
        private int _oldWidth; //lets updateIndices(...) determine if it should denie running
        /// <summary>
        /// This constructor builds an empty PointSet but sets the index to zero.
        /// </summary>
        public PointSet()
        {
            indexLeft = 0;
            indexRight = 0;
            timeoffset = 0;
            IndexAtLastRead = 0;
            _indexLeftLastDrawn = 0;
            // A fresh set has no points, so UpdateIndices must not be called until points has been
            // filled.
            points = new List<Point>();
            empty = true;
        }

        // Labeling
        private string _label;
        public string Label
        {
            get { return _label; }
            set { _label = value; }
        }
        private int _labelYPos;
        public int LabelYPos
        {
            get { return _labelYPos; }
            set { _labelYPos = value; }
        }
        private bool _bold;
        public bool Binary
        {
            get { return _bold; }
            set { _bold = value; }
        }

        /// <summary>
        /// do index management here for performance reasons. 
        /// </summary>
        ///<param name="time">the x-coordinat for the left side</param>
        ///<param name="width">the amount of pixels shown</param>
        public void UpdateIndices(int time, int width) {
            //abort the update if the time havent changed
            if (time == _oldTime && width == _oldWidth) return;
            // The incremental walks below assume points is sorted by ascending X and holds at
            // least one point, with indexLeft and indexRight already valid indices, since both are
            // read before any bounds check.
            _ROPoints = points.AsReadOnly();
            // The cached values start at zero, so a first call with time 0 and width 0 is skipped
            // and leaves the indices at 0.
            _oldTime = time;
            _oldWidth = width;
            // Right edge of the visible window, e.g. time 100 and width 400 give 500.
            int tts = time + width;

            //do the left stuff
            if (_ROPoints[indexLeft].X < time) {
                //iterate forth
                while (indexLeft <= _ROPoints.Count - 1 && _ROPoints[indexLeft].X <= time) indexLeft++;
                //adjust to make the line stick out
                indexLeft = indexLeft > 0 ? indexLeft - 1 : 0;
            } else if (time < _ROPoints[indexLeft].X) {
                //iterate back
                while (indexLeft > 0 && time < _ROPoints[indexLeft].X) indexLeft--;
                //adjust to make the line stick out
                indexLeft = indexLeft > 0 ? indexLeft - 1 : 0;
            }

            //set the right one
            if (_ROPoints[indexRight].X < tts) {
                //iterate forth
                while (indexRight < _ROPoints.Count - 1 && _ROPoints[indexRight].X < tts) indexRight++;
            } else if (tts < _ROPoints[indexRight].X) {
                //iterate back
                while (indexRight > 0 && tts < _ROPoints[indexRight].X) indexRight--;
                //adjust to make the line stick out
                indexRight = Math.Min(indexRight + 1, _ROPoints.Count - 1);
            }
        }

        /// <summary>
        /// color is serialized but pen and sbrush are not, so after deserializing the drawing tools
        /// are null until they are created again.
        /// </summary>
        public Color color;
        //(wont be serialized)
        [NonSerialized]
        public Pen pen;
        //(wont be serialized)
        [NonSerialized]
        public SolidBrush sbrush;

        public ushort UniqueID;
    }
}
