using System;
using System.Collections.Generic;
using System.Threading;

namespace VLCInt
{
    /// <summary>
    /// The class contains an item that the SnapshotQueue houses. It's used only there.
    /// </summary>
    public class SnapshotItem
    {
        /// <summary>
        /// This stores the time at which the picture should be taken.
        /// </summary>
        public DateTime SnapshotTime;
        /// <summary>
        /// This stores the vehicle count in the PIC_X.png filename.
        /// </summary>
        public uint SnapshotVehicleCounter;
        /// <summary>
        /// This stores the vehicle class in the PIC_1_X.png filename.
        /// </summary>
        public int SnapshotVehicleClass;
        /// <summary>
        /// Constructor that assigns the Time and the snapshotVehicleCounter
        /// </summary>
        /// <param name="dt"></param>
        /// <param name="n"></param>
        public SnapshotItem(DateTime dt, uint n) : this(dt, n, 0) { }

        /// <summary>
        /// Constructor that assigns the DateTime time, uint vehicle counter, and int vehicle class.
        /// </summary>
        /// <param name="dt"></param>
        /// <param name="n"></param>
        /// <param name="cl"></param>
        public SnapshotItem(DateTime dt, uint n, int cl)
        {
            SnapshotTime = dt;
            SnapshotVehicleCounter = n;
            SnapshotVehicleClass = cl;
        }
    }
    
    /// <summary>
    /// This class takes a timer and queues it so it takes pictures at the proper time.
    /// </summary>
    public class SnapshotQueue
    {
        /// <summary>
        /// This delegate is meant to be used with an integer parameter. Used in the TakeSnapshot event.
        /// </summary>
        /// <param name="number"></param>
        public delegate void TakeSnapshotDelegate(object sender, uint number,int vClass);

        /// <summary>
        /// Locked by Add, which runs on detector threads, and by timerCB, which runs on timer threads.
        /// </summary>
        private List<SnapshotItem> _snapshotList;       // Time, vehicle number
        private Timer _timer;

        /// <summary>
        /// This event is used to take a picture.
        /// </summary>
        public event TakeSnapshotDelegate TakeSnapshot;
        /// <summary>
        /// This is the constructor for the SnapshotQueue class.
        /// </summary>
        public SnapshotQueue() 
        {
            _snapshotList = new List<SnapshotItem>();
            // Created disabled; Add arms it.
            _timer = new Timer(new TimerCallback(timerCB), null, Timeout.Infinite, Timeout.Infinite);
        }
    
        /// <summary>
        /// This function is used to add to the snapshotQueue.
        /// </summary>
        /// <param name="delay"></param>
        /// <param name="vehicleCounter"></param>
        public void Add(int delay, uint vehicleCounter)
        { Add(delay, vehicleCounter, 0); }
        public void Add(int delay, uint vehicleCounter, int vehicleClass)
        {
            // A negative delay makes the time earlier than now and makes Timer.Change throw.
            DateTime dateAndTime = DateTime.Now + new TimeSpan(0, 0, 0, 0, delay);
            lock (_snapshotList)
            {
                _snapshotList.Add(new SnapshotItem(dateAndTime, vehicleCounter, vehicleClass));

                // If it's only item turn timer on with interval 'delay'
                if (_snapshotList.Count == 1)
                {
                    _timer.Change(delay, Timeout.Infinite);
                }
            }
        }

        /// <summary>
        /// This is the function that will be called back when the time has expired.
        /// All once callbacks are below.
        /// </summary>
        /// <param name="arg"></param>
        public void timerCB(Object arg)
        {
            SnapshotItem item;
            lock (_snapshotList)
            {
                // Get item, remove from list
                item = _snapshotList[0];
                _snapshotList.RemoveAt(0);

                // If there are other items
                if (_snapshotList.Count > 0)
                {
                    // Get the timer to go off at their time; an item that is already due fires at 0
                    // (a negative value would disable the timer or make Change throw).
                    int timeout = Math.Max(0, Convert.ToInt32((_snapshotList[0].SnapshotTime - DateTime.Now).TotalMilliseconds));
                    _timer.Change(timeout, Timeout.Infinite);
                }
            }

            // Peform delegate to take snapshot
            if (TakeSnapshot != null)
                TakeSnapshot(this, item.SnapshotVehicleCounter,item.SnapshotVehicleClass);
        }
    }

}
