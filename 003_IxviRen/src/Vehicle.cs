using System;

namespace IxviRen
{
    public class Vehicle
    {
        public int v_occupancy;     /* occupancy (100 bins per )        */
        public int v_tgap;          /* time occupied (100 bins per )    */
        public int v_length;        /* length      (100 bins per meter) */
        public int dummy1;
        public UInt32 v_timestamp;
        public Int16 v_distGap;
        public int v_dummy2;

        VehicleClass _vehicleClassEnumerator;
        int _vehicleClassNumber;
        public int v_class  //class of vehicle
        {
            get { return _vehicleClassNumber; }
            set
            {
                // Only the low 6 bits hold the class number, so a raw value of 0x41 becomes class
                // 1.
                _vehicleClassNumber = (byte)(value & 0x3f);

                if (_vehicleClassNumber == 32 || _vehicleClassNumber == 1 || _vehicleClassNumber == 7)
                    _vehicleClassEnumerator = VehicleClass.Car;
                else if (_vehicleClassNumber == 10)
                    _vehicleClassEnumerator = VehicleClass.Motorcycle;
                else if (_vehicleClassNumber == 11)
                    _vehicleClassEnumerator = VehicleClass.DeliverVan;
                else if (_vehicleClassNumber == 33 || _vehicleClassNumber == 3)
                    _vehicleClassEnumerator = VehicleClass.Truck;
                else if (_vehicleClassNumber == 4 || _vehicleClassNumber == 8)
                    _vehicleClassEnumerator = VehicleClass.TruckWithTrailer;
                else if (_vehicleClassNumber == 9)
                    _vehicleClassEnumerator = VehicleClass.Semitrailer;
                else if (_vehicleClassNumber == 5)
                    _vehicleClassEnumerator = VehicleClass.Bus;
                else if (_vehicleClassNumber == 2)
                    _vehicleClassEnumerator = VehicleClass.CarWithTrailer;
                else
                    _vehicleClassEnumerator = VehicleClass.Unidentified;
            }
        }

        int _speed;
        public int v_speed  //speed of vehicle (km/h)
        {
            get { return _speed; }
            set { _speed = value; }
        }

        /// <summary>
        /// The length is divided by 10, so a length of 45 prints as 4.5. The len parameter is not
        /// used.
        /// </summary>
        public String ToString(bool len = false, bool pos = false)
        {
            String fString = "";
            fString = string.Format("{0,3:D} ,{1,4:N1}, {2,4}  , {3,1} ,  {4,6:N2}   ,  {5,6:N2} , {6,6:F3}", v_speed, v_length / 10.0f, v_class & 0x3f, pos ? LanePositionString : "   ", v_occupancy / 100.0, v_tgap / 100.0, v_timestamp / 1000.0f);
            return fString;
        }

        public VehicleClass Class
        {
            get
            {
                return _vehicleClassEnumerator;
            }
        }


        int _lanePositionNumber;
        public int v_lanePos
        {
            get
            {
                return _lanePositionNumber;
            }
            set
            {
                // Only bits 6 and 7 are kept, matching the LanePosition values 0x00, 0x40 and
                // 0x80.
                _lanePositionNumber = (byte)(value & 0x0c0);
                _lanePosEnumerator = (LanePosition)(byte)_lanePositionNumber;
            }
        }

        LanePosition _lanePosEnumerator;
        public LanePosition LanePosition { get { return _lanePosEnumerator; } }
        public string LanePositionString
        {
            get
            {
                switch (_lanePositionNumber)
                {
                    case (int)LanePosition.Left: return "^--";
                    case (int)LanePosition.Middle: return "-^-";
                    case (int)LanePosition.Right: return "--^";
                    // 0xC0 has no named lane and is shown as the middle lane.
                    default: return "-^-";
                }
            }
        }

    }
}
