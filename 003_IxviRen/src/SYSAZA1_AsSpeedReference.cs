using System;
using System.Collections.Generic;
using System.Linq;



namespace IxviRen
{
    /// <summary>
    /// Calculation is done by using the link-time between two SYSAZA1
    /// </summary>
    public class SYSAZA1_AsSpeedReference
    {
        /// <summary>
        /// Timestamps from the detectors count in sync timer ticks, and each tick is one
        /// millisecond, so multiplying a raw stamp by this gives seconds.
        /// </summary>
        const float cfTimeWindow = 0.250f; //250ms
        const float SyncTimerResolution = 1e-3f;

        private struct SpeedAndTime
        {
            public float SyncTimeStamp;
            public float Speed;
            public DateTime TimeOfDay;
        }

        private float _recentSpeed;
        private List<SpeedAndTime> _speedTimeList;
        private int _idofFirstSYSAZA1;
        private int _idofSecondSYSAZA1;
        private float _fDistance;

        public object Tag;

        public SYSAZA1_AsSpeedReference(int ID1 ,int ID2, float distance, float InitialSpeed)
        {
            _idofFirstSYSAZA1 = ID1;
            _idofSecondSYSAZA1 = ID2;
            _fDistance = distance;
            // The initial speed is given in km/h and is kept internally in m/s, so 72 km/h starts
            // the estimate at 20 m/s.
            _recentSpeed = InitialSpeed / 3.6f;
            _speedTimeList = new List<SpeedAndTime>();
        }



        /// <summary>
        /// When a new TD5 packet arrives call this function
        /// </summary>
        /// <param name="trafficData">data of one detector that has arrived</param>
        /// <returns>true if different speed has been calculated</returns>
        public bool SpeedAdjusted(ref TLSDataDecoded trafficData)
        {
            bool result = false;
            if ((trafficData.content == TLSDataDecoded.typeOfMessage.trafficData)&&(trafficData.vehicles != null)&&(trafficData.vehicles.Length > 0))
            {
                // Vehicles seen by the first detector are only queued for later matching. Vehicles
                // seen by any other ID are treated as arrivals at the second detector.
                if (trafficData.ID == _idofFirstSYSAZA1)// to be measured, calculated from time
                {
                    for (int i = 0; i < trafficData.vehicles.Length; i++) //multiple vehicle detection possible by single counter
                    {
                        SpeedAndTime ns;
                        ns.Speed = Convert.ToSingle(trafficData.vehicles[i].v_speed) / 3.6f;//convert to m/s
                        ns.SyncTimeStamp = Convert.ToSingle(trafficData.vehicles[i].v_timestamp) * SyncTimerResolution;
                        ns.TimeOfDay = DateTime.Now;
                        _speedTimeList.Add(ns);
                    }

                    // Entries older than ten seconds by wall clock are dropped so that stale
                    // passages cannot be paired with new arrivals.
                    for (int i = 0; i < _speedTimeList.Count; i++)
                    {
                        if ((DateTime.Now - _speedTimeList[i].TimeOfDay) > TimeSpan.FromSeconds(10))
                            _speedTimeList.RemoveAt(i);
                    }
                }
                else // reference speed
                {
                    for (int i = 0; i < trafficData.vehicles.Length; i++)//multiple vehicle detection possible by single counter, so when two arrive at the same time, both speeds should be adjusted
                    {
                        SpeedAndTime ns;
                        ns.Speed = Convert.ToSingle(trafficData.vehicles[i].v_speed) / 3.6f;//convert to m/s
                        ns.SyncTimeStamp = Convert.ToSingle(trafficData.vehicles[i].v_timestamp) * SyncTimerResolution;
                        ns.TimeOfDay = DateTime.Now;
                        float fSpeedCalculatedFromLinktime = GetSpeedFromMatchingEntry(ns);

                        // A zero or negative result means no queued passage from the first
                        // detector could be paired with this vehicle, so the vehicle is left
                        // unchanged.
                        if (fSpeedCalculatedFromLinktime > 0)
                        {
                            // The speed in m/s times 36 gives tenths of km/h. For example, 20 m/s
                            // is stored as 720, which means 72.0 km/h.
                            trafficData.vehicles[i].dummy1 = Convert.ToInt32(fSpeedCalculatedFromLinktime * 36);
                            result = true;
                        }
                    }
                }
            }
            return result;
        }


        /// <summary>
        /// Walks the queued passages from newest to oldest, turns each time gap into a speed of
        /// distance over time, and picks the speed nearest the running estimate. The matched entry
        /// is consumed and the estimate is moved halfway toward the pick. The method returns -1
        /// when nothing is eligible.
        /// </summary>
        private float GetSpeedFromMatchingEntry(SpeedAndTime sysaza2SpeedAndTime)
        {
            List<float> speeds = new List<float>();
            float fClosest = 255f;
            int speedIndex = -1;
            for (int i = _speedTimeList.Count - 1; i >= 0; i--)
            {
                // A queued stamp later than the arrival cannot belong to it. It is kept as a
                // placeholder that is never selected, and the walk goes on to older entries.
                if (sysaza2SpeedAndTime.SyncTimeStamp < _speedTimeList[i].SyncTimeStamp)
                {// placeholder keeps candidate i aligned with list index Count-1-i
                    speeds.Add(float.PositiveInfinity);
                    continue;
                }
                float fDiff = sysaza2SpeedAndTime.SyncTimeStamp- _speedTimeList[i].SyncTimeStamp;

                speeds.Add(Math.Abs(_fDistance / fDiff));
            }
            for (int i = 0; i < speeds.Count; i++)
            {
                // Candidates whose speed differs from the running estimate by 255 m/s or more are
                // never selected, because that is the starting value of fClosest.
                if (fClosest > Math.Abs(speeds[i] - _recentSpeed))//to be calculated speed is selected
                {
                    fClosest = Math.Abs(speeds[i] - _recentSpeed);
                    speedIndex = i;
                }
            }
            if (speedIndex >= 0)
            {
                // Speeds were collected in reverse order, so candidate i corresponds to list index
                // Count-1-i.
                _speedTimeList.RemoveAt(_speedTimeList.Count - 1 - speedIndex);
                // Averaging rather than replacing smooths the estimate. With an estimate of 20 m/s
                // and a match of 24 m/s, the new estimate becomes 22 m/s.
                _recentSpeed = (_recentSpeed + speeds[speedIndex]) / 2;
                return speeds[speedIndex];
            }
            return -1;
        }

        public void Dispose()
        {
            if (_speedTimeList != null)
            {
                _speedTimeList.Clear();
                _speedTimeList = null;
            }
        }

        public bool Display(int ID)
        {
            // Traffic from the first detector serves only as the time reference and is reported as
            // not to be displayed.
            return ID != _idofFirstSYSAZA1;
        }
    }//END class SYSAZA1_AsSpeedReference
}
