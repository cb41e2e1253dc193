using System;
using System.Collections.Generic;
using LorbeTec;

namespace IxviRen
{
    /// <summary>
    /// Queries detectors in a connected port, giving everyone a turn.
    /// 
    /// Implements multiple TLS requests so detectors report fast. 
    /// </summary>
    public class TLSPoller
    {
        public delegate void DetectorAddEventHandler(object sender, Detector det);

        public delegate void DetectorRemovedEventHandler(object sender, Detector det);

        public delegate void TimerSetSuccessDelegate(object sender, bool success);

        public enum state : byte { Stopped, Running };

        #region constructor/destructor/init

        private TLSPoller()
        {
            _port = null;
            _detectorList = new List<Detector>();            
            _timer = new SelbeFenTimer(timerExpired);                
            _IndexOfCurrentDetector = 0;
            _state = state.Stopped;
            //following are just so they get initialized to something
            _sendRequestTimeInterval = 333;
            _dateTimeRequestSent = DateTime.Today;
        }

        public TLSPoller(COMPort port) : this()
        {
            _port = port;
            _port.PortStatusUpdate += _port_PortStatusUpdate;
        }
        #endregion

        #region public methods

        /// <summary>
        /// Event that indicates to external methods that a detector was added to the polling list
        /// </summary>
        public event DetectorAddEventHandler DetectorAdded;

        /// <summary>
        /// Event to indicate that a detector was removed from the controllers list
        /// </summary>
        public event DetectorRemovedEventHandler DetectorRemoved;

        /// <summary>
        /// Event that reports whether the timer was set again after a request was sent
        /// </summary>
        public event TimerSetSuccessDelegate TimerSetSuccess;

        /// <summary>
        /// Returns the port that this TLSPoller instance uses
        /// </summary>
        /// <returns></returns>
        public COMPort GetPort()
        {
            return _port;
        }


        /// <summary>
        /// Returns the detector with the specified ID
        /// </summary>
        /// <param name="detID"></param>
        /// <returns></returns>
        public Detector GetDetectorByDetID(int detID)
        {
            for (int i = 0; i < _detectorList.Count; i++ )
            {
                if (_detectorList[i].IDOfDetector == detID)
                {
                    return _detectorList[i];
                }
            }
            return null;
        }

        private void _port_PortStatusUpdate(object sender, PortStatusChangeEvent e)
        {
            if (e.newStatus == PortStatusChangeEvent.NewStatus.Closed)
            {
                Stop();
            }
        }

        /// <summary>
        /// Adds the specified detector to the list to poll
        /// </summary>
        /// <param name="det"></param>
        public void AddDetector(Detector det)
        {
            //subscribe to events
            if (_detectorList.Contains(det))
            {
                return;
            }

            _detectorList.Add(det);
            if (DetectorAdded != null)
            {
                DetectorAdded(this, det);
            }

            det.NewTLSData += new Detector.NewTLSDataEventHandler(det_NewTLSData);
            det.OnlineStatusChanged += new Detector.OnlineStatusChangedEventHandler(det_OnlineStatusChanged);

            _sendRequestTimeInterval = CalculateSendRequestInterval((uint) _port.ExtendedSettings.TLSPollingInterval, _detectorList.Count);

        }

        /// <summary>
        /// given a total polling interval and a number of detectors, returns the number of milliseconds between consecutive request messages
        /// </summary>
        /// <param name="pi">polling interval</param>
        /// <param name="numberOfDetectors"></param>
        /// <returns></returns>
        private int CalculateSendRequestInterval(uint pi, int numberOfDetectors)
        {
            float val = 0f;
            if (numberOfDetectors > 0)
            {                
                val = ((float)pi) / numberOfDetectors;
            }
            else
            {
                val = pi;
            }
            if (val < 60)
            {
                return 60;
            }

            return Convert.ToInt32(val + 1d);
        }

        /// <summary>
        /// Given a COMPort, returns the polling interval. The default ok the port is null
        /// </summary>
        /// <param name="p"></param>
        /// <returns></returns>
        private TimeSpan GetPollingIntervalFromPortSettings(COMPort p)
        {
            TimeSpan rval;
            if (p != null)
            {
                rval = TimeSpan.FromMilliseconds(p.ExtendedSettings.TLSPollingInterval);
            }
            else
            {
                rval = TimeSpan.FromMilliseconds(2000);
            }
            return rval;
        }

        /// <summary>
        /// Takes out a detector from the polling list
        /// </summary>
        /// <param name="det"></param>
        public void RemoveDetector(Detector det)
        {
            if (!_detectorList.Contains(det) || !_detectorList.Remove(det))
            {
                return;//it was either not in the list, or was not removed
            }

            //remove event subscriptions
            det.NewTLSData -= new Detector.NewTLSDataEventHandler(det_NewTLSData);
            det.OnlineStatusChanged -= new Detector.OnlineStatusChangedEventHandler(det_OnlineStatusChanged);

            if (DetectorRemoved != null)
            {
                DetectorRemoved(this, det);
            }

            _sendRequestTimeInterval = CalculateSendRequestInterval((uint) _port.ExtendedSettings.TLSPollingInterval, _detectorList.Count);

        }

        /// <summary>
        /// Removes the detector with the given ID from the list
        /// </summary>
        /// <param name="detID"></param>
        public Detector RemoveDetector(int detID)
        {
            Detector rval = null;
            
            for(int i=0; _detectorList!=null && i<_detectorList.Count; i++)
            {
                if (detID == _detectorList[i].IDOfDetector)
                {
                    rval = _detectorList[i];
                    break;
                }
            }
                    
            if (rval != null)
            {
                RemoveDetector(rval);
            }
            return rval;
        }

        /// <summary>
        /// returns the number of detectors in the polling list
        /// </summary>
        /// <returns></returns>
        public int GetNumberOfDetectorsInPollingList()
        {
            return _detectorList.Count;
        }

        /// <summary>
        /// provides access to the first detector as poller jaunts through the list
        /// </summary>
        /// <returns></returns>
        public Detector GetFirstDetector()
        {
            if (_detectorList!=null && _detectorList.Count>0)
            {
                return _detectorList[0];
            }
            return null;
        }
        /// <summary>
        /// gets the next detector in the list of detectors being polled
        /// </summary>
        /// <returns></returns>
        public Detector GetNextDetector(Detector d)
        {
            Detector rval = null;
            if (_detectorList != null && _detectorList.Count > 0)
            {
                for (int i = 0; i < _detectorList.Count; i++)
                {
                    if (_detectorList[i] == d)
                    {
                        if (_detectorList.Count <= i + 1)
                        {
                            break;
                        }
                        rval = _detectorList[i + 1];
                        break;
                    }
                }
            }
            return rval;
        }
        #endregion
        #region private methods       

        private void det_OnlineStatusChanged(object sender, DetectorOnlineStatus newStatus)
        {
            Detector det = sender as Detector;
            if (newStatus == DetectorOnlineStatus.Offline)
            {
                //detector went offline. Get back in comm op
                if (det.tlsStateManager.state == TLSStateManager.State.InitializeCommunication)
                {                   
                    //we were already initiating... so get the det status
                    det.tlsStateManager.state = TLSStateManager.State.GetDetectorStatus;
                }
                else
                {
                    //we weren't initiating, start      
                    det.tlsStateManager.state = TLSStateManager.State.InitializeCommunication;
                }
            }
                
            else if (newStatus == DetectorOnlineStatus.ForcedOffline)
            {
                RemoveDetector(det);
            }
        }

        private void det_NewTLSData(object sender, TLSDataDecoded tdd)
        {
            Detector det = sender as Detector;
            switch (det.tlsStateManager.state)
            {
                case TLSStateManager.State.GetDetectorStatus:
                {
                    //if there is no customer ID assigned (BH), move on to send tls requests)
                    if (det.BHCustomerID == 1)
                    {
                        det.tlsStateManager.state = TLSStateManager.State.SendTLSRequest;
                    }
                    //can't do anything with detector status right now anyway...
                    else
                    {
                        //this will have to change if we ever do track it
                        det.tlsStateManager.state = TLSStateManager.State.SendTLSRequest;
                    }
                    return;
                }
                case TLSStateManager.State.Idle:
                {
                    if (det.BHCustomerID == 1)
                    {
                        det.tlsStateManager.state = TLSStateManager.State.GetDetectorStatus;
                    }
                    else
                    {
                        det.tlsStateManager.state = TLSStateManager.State.InitializeCommunication;
                    }
                    return;
                }
                case TLSStateManager.State.InitializeCommunication:
                {
                    if (det.BHCustomerID == 1)
                    {
                        det.tlsStateManager.state = TLSStateManager.State.GetDetectorStatus;
                    }
                    else
                    {   //if this was a response to a detector in reset communication,
                        //move on to getting det status now (only the first connection is an actual manual reset)
                        //else, simply get its status
                        if (tdd.content == TLSDataDecoded.typeOfMessage.E5)
                        {
                            det.tlsStateManager.state = TLSStateManager.State.SendTLSRequest;
                        }
                        else
                        {
                            det.tlsStateManager.state = TLSStateManager.State.GetDetectorStatus;
                        }
                    }
                    return;
                }
                case TLSStateManager.State.SendTLSRequest:
                {
                    if (RequestTickValue)
                    {
                        det.tlsStateManager.state = TLSStateManager.State.GetTick;
                    }
                    break;
                }
                case TLSStateManager.State.GetTick:
                {
                    det.tlsStateManager.state = TLSStateManager.State.SendTLSRequest;
                    return;
                }
                default:
                {
                    //received notification while idle. handle as reset occurred
                    det.tlsStateManager.state = TLSStateManager.State.InitializeCommunication;
                    break;
                }
            }

            


        }

        /// <summary>
        /// Begins the polling process. OK to call just to change polling interval
        /// </summary>
        public void Run()
        {
            //state machine plans to request a tls status every pollingInterval. 
            //process all detectors each time, so to avoid flooding the port, req times between each will be pollingInterval/<num detectors>
            //so dataComing will show up in about pollingInterval time. 
            //this also avoids sampling bias wherein one detector was always talking in its slice of time...
            Run(TimeSpan.FromMilliseconds(_sendRequestTimeInterval));           
        }

        public void Run(TimeSpan ts)
        {
            if (_detectorList.Count>0)
            {
                _timer.ExpireIn(_port.ExtendedSettings.TLSPollingInterval);
                _state = state.Running;
            }
            
        }

        public void Stop()
        {
            try
            {
                _timer.Stop();
            }
            catch (ObjectDisposedException)
            {
            }
            _state = state.Stopped;
        }

        DateTime _dateTimeRequestSent;

        Detector _detLastSent;

        private void timerExpired(Object arg)
        {
            if (_state== state.Stopped)
            {
                return;
            }

            //roll through the list rather than itterate over it so we can poll detectors in real time as they are added
            if (_IndexOfCurrentDetector >= _detectorList.Count)
            {
                _IndexOfCurrentDetector = 0;//count went to 1 after last one, and 0 after that
            }

            try
            {
                Detector det = _detectorList[_IndexOfCurrentDetector];
	            TLSStateManager tsm = det.tlsStateManager;

                switch (tsm.state)
                {
                    case TLSStateManager.State.InitializeCommunication:
                    case TLSStateManager.State.Idle:
                    {
                        if (det.BHCustomerID == 1)
                        {
                            det.SendRawMsgASync(det.TLSGetDetStatus());
                        }
                        else
                        {
                            det.SendRawMsgASync(det.TLSResetCommunication());
                        }
                        break;
                    }
                    case TLSStateManager.State.GetDetectorStatus:
                    {
                        if (det.BHCustomerID == 1)
                        {
                            det.SendRawMsgASync(det.TLSResetCommunication());
                        }
                        else
                        {
                            det.SendRawMsgASync(det.TLSGetDetStatus());
                        }
                        break;
                    }
                    case TLSStateManager.State.SendTLSRequest:
                    {
                        if (det.BHCustomerID != 1)
                        {
                            det.SendRawMsgASync(det.TLSQueryTrafficData());
                        }
                        else
                        {
                            det.SendRawMsgASync(det.WelranoQueryTrafficData());
                        }
                        break;
                    }
                    case TLSStateManager.State.GetTick:
                    {
                        det.SendRawMsgASync(det.ComposeTickRequest());
                        break;
                    }
                }
                _dateTimeRequestSent = DateTime.Now;
                _detLastSent = det;
            }
            catch (ArgumentOutOfRangeException)
            {
                //no detectors; keep checking so detectors added later get polled
                try
                {
                    _timer.ExpireIn(_port.ExtendedSettings.TLSPollingInterval);
                }
                catch (ObjectDisposedException)
                {
                }
                return;//no detectors
            }

            try
            {
                _IndexOfCurrentDetector++;
                _sendRequestTimeInterval = CalculateSendRequestInterval((uint) _port.ExtendedSettings.TLSPollingInterval, _detectorList.Count);

                _timer.ExpireIn(_sendRequestTimeInterval);
                if (TimerSetSuccess != null)
                {
                    TimerSetSuccess(this, true);
                }
            }
            catch (ObjectDisposedException)
            {
                //tell people we didn't reset for some reason. Port closed, disposed, or simply device closed
                if (TimerSetSuccess != null)
                {
                    TimerSetSuccess(this, false);
                }
            }
        }
      
        public void Close()
        {
            bool disposed = false;
            try
            {
                _timer.Change(-1, -1);                
            }
            catch (ObjectDisposedException)
            {
                disposed = true;//when timer hits expiration it deletes itself. no problemo ;)
            }
            if (_detectorList != null && _detectorList.Count > 0)
            {
                while (_detectorList.Count > 0)
                {
                    Detector det = _detectorList[0];
                    if (det != null)
                    {
                        //remove event subscriptions
                        det.NewTLSData -= new Detector.NewTLSDataEventHandler(det_NewTLSData);
                        det.OnlineStatusChanged -= new Detector.OnlineStatusChangedEventHandler(det_OnlineStatusChanged);
                    }
                    _detectorList.RemoveAt(0);
                }                
            }
            try
            {
                if (!disposed)
                {
                    _timer.Dispose();
                }
            }
            catch (Exception ) { }//not big deal; was single threaded...
        }
       
        #endregion
        #region properties

        /// <summary>
        /// The polling interval taken from the port settings
        /// </summary>
        public TimeSpan pollingInterval
        {
            get
            {
                return new TimeSpan(0,0,0,0,_port.ExtendedSettings.TLSPollingInterval);
            }
        }


        /// <summary>
        /// queries the state: running/stopped
        /// </summary>
        public state State
        {
            get
            {
                return _state;
            }
        }

        /// <summary>
        /// set to true to request tick count from each detector
        /// </summary>
        public bool RequestTickValue { get; set; }

        #endregion

        #region member variables
        /// <summary>
        /// State of the detectorController
        /// </summary>        
        private state _state;

        private List<Detector> _detectorList;       

        private COMPort _port;
        private int _sendRequestTimeInterval;

        /// <summary>
        /// Used to time each notification of TimerSetSuccess
        /// </summary>
        private SelbeFenTimer _timer;

        /// <summary>
        /// keep track of which detector to be next serviced
        /// </summary>
        private int _IndexOfCurrentDetector;

        #endregion
    }
}
