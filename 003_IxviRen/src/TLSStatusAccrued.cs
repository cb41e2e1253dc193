/*
 * Counts how often each of the eight TLSStatus bits turns on. Each UpdateUsing call compares the
 * new status byte with the one kept from the previous call. It adds one to a bit's counter only
 * when that bit goes from 0 to 1, so a bit that stays on across many updates counts once. The
 * properties read the counters by bit position, from bit 7 (HWFault) down to bit 0
 * (RadarNotification).
 */
using System;

namespace IxviRen
{
    /// <summary>
    /// Class that keeps a count of times any status becomes active
    /// </summary>
    public class TLSStatusAccrued
    {
        public TLSStatusAccrued()
        {
            // Reset runs before _previousStatus exists; it only zeroes the counter array, which
            // the field initializer has already allocated.
            Reset();

            // A clear previous status means any bit already set in the first update counts as a
            // new activation.
            _previousStatus = new TLSStatus();
        }

        public void Reset()
        {
            for (int i = 0; i < 8; i++)
            {
                _status_accrued[i] = 0;
            }
        }

        public void UpdateUsing(TLSStatus newStatus)
        {
            int valueToLookup = 0;
            for (int i=0; i < 8; i++)
            {
                // 2^i is the mask for bit i, e.g. i=5 gives 32 (0x20), the Queue bit, whose count
                // lands in _status_accrued[5].
                valueToLookup = Convert.ToInt32(Math.Pow(2d, i));

                //increment if it WASN'T on before, and IS on now                
                if (((newStatus.AsByteValue & valueToLookup) > 0)
                    && ((_previousStatus.AsByteValue & valueToLookup) == 0))
                {                  
                    _status_accrued[i] = _status_accrued[i]+1;
                }
            }
            // The reference is stored, not copied, so a later change to that same TLSStatus
            // through AsByteValue alters the byte the next update compares against.
            _previousStatus = newStatus;
        }

        public int HWFaults
        {
            get
            {
                return _status_accrued[7];
            }
        }
        public int SyncFaults
        {
            get
            {
                return _status_accrued[6];
            }
        }
        public int Queues
        {
            get
            {
                return _status_accrued[5];
            }
        }
        public int WrongWayDrivers
        {
            get
            {
                return _status_accrued[4];
            }
        }
        public int USNotifications
        {
            get
            {
                return _status_accrued[3];
            }
        }
        public int IR2Notifications
        {
            get
            {
                return _status_accrued[2];
            }
        }
        public int IR1Notifications
        {
            get
            {
                return _status_accrued[1];
            }
        }
        public int RadarNotifications
        {
            get
            {
                return _status_accrued[0];
            }
        }
        private TLSStatus _previousStatus;
        private int[] _status_accrued = new int[8];
    }
}
