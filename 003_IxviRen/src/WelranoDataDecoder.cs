using System;


namespace IxviRen
{
    class WelranoDataDecoder
    {
        Detector _det;
        EventLog _eventLogger;

        public WelranoDataDecoder(EventLog logger, Detector det)
        {
            _eventLogger = logger;
            _det = det;
        }

        /// <summary>
        /// A null message counts as a length error and gives an empty result. A short message
        /// throws IndexOutOfRangeException, is logged and is counted the same way. An unknown
        /// leading byte returns null.
        /// </summary>
        public WelranoDataDecoded DecodeWelranoTrafficData(byte[] msg)
        {
            byte ctrlByte = 0;
            WelranoDataDecoded wdd = null;

            if (msg == null)
            {
                if(_det != null)
                    _det.AddPaketLengthError();

                wdd = new WelranoDataDecoded();
                return wdd;
            }

            try
            {
                switch (msg[0]) //0x16/0x10, 0x68/0xE5
                {
                    case 0x10:
                        wdd = new WelranoDataDecoded(msg[0]);
                        wdd.ID = msg[2];
                        break;

                    case 0x68:
                        
                        wdd = new WelranoDataDecoded(msg[0]);
                        //
                        // determine whether this is this detector or some other...
                        //
                        ctrlByte = msg[4];
                        wdd.ID = msg[5];
                        wdd.GetOrigin(ctrlByte);

                        // The low nibble of the control byte selects the function. Only 0x08
                        // carries a vehicle record; 0x0B keeps the traffic-data content with no
                        // vehicles.
                        switch (ctrlByte & 0xF)
                        {
                            case 0x08:
                                byte A_LH = msg[7];
                                wdd.welranoFehlerbyte1.AsByteValue = msg[8];
                                wdd.welranoErgebnisbyte.AsByteValue = msg[10]; // 0x00 .. clear
                                                                             // 0x01 .. veh data follows!

                                if (wdd.welranoErgebnisbyte.TrafficDataFound)
                                {
                                    Vehicle veh = new Vehicle();
                                    veh.v_class = msg[11];                              // class
                                    // Speed and occupancy are little-endian 16-bit values, time
                                    // gap a 24-bit value; for example bytes 0x2C 0x01 give a speed
                                    // of 300.
                                    veh.v_speed = 1 * msg[12] + 256 * msg[13];           // speed
                                    veh.v_occupancy = (msg[14] + 256 * msg[15]);        // occupancy 
                                    veh.v_tgap = (msg[16] + 256 * msg[17] + 65536 * msg[18]);    // time gap
                                    veh.v_length = msg[19];                              // length...
                                    veh.v_distGap = msg[20];
                                    
                                    wdd.vehicles = new Vehicle[1];
                                    wdd.vehicles[0] = veh;
                                }
                                else
                                {
                                    wdd.content = WelranoDataDecoded.typeOfMessage.empty;
                                }
                                // The counter starts at zero for each new object, so after this it
                                // is always 1 for a 0x08 frame.
                                wdd.VehicleCounter++;
                                break;
                            
                            case 0x0B: // traffic data available, but unconfirmed...
                            break;
                            
                            default:
                                wdd.content = WelranoDataDecoded.typeOfMessage.empty; // just to be sure...
                            break;
                        }

                        // The frame count bit is toggled for every 0x68 frame, whatever its
                        // function code.
                        if (_det != null)
                            _det.ToggleFCB();

                        if (_det != null)
                            if ((wdd != null) && (wdd.vehicles.Length > 0))
                                _det.LastVehicleSet = wdd.vehicles[0];

                        break;

                    case 0xE5: 
                        wdd = new WelranoDataDecoded(msg[0]);

                        // While a TLS request is pending, 0xE5 counts as an acknowledgement with
                        // no fault, so both status bytes are cleared.
                        if (_det != null)
                            if (_det.tlsStateManager.state == TLSStateManager.State.SendTLSRequest)
                            {
                                wdd.welranoErgebnisbyte.AsByteValue = 0x00;

                                // because if TLS answerd with 0xE5, there is no fault...
                                wdd.welranoFehlerbyte1.AsByteValue = 0x00;
                            }

                        // only detectors send this kind of response...
                        if (_det != null)
                            _det.ToggleFCB();

                        wdd.origin = WelranoDataDecoded.Origin.Detector;
                        break;

                    default: {
                    } break;
                }

            }
            catch (IndexOutOfRangeException)
            {
                if(_eventLogger != null)
                    _eventLogger.Add(this, DateTime.Now.ToString("ss:fff ") + "Detector.DecodeTLSTrafficData: IndexOutOfRangeException with DetID " + ((_det == null) ? " unknown" : _det.IDOfDetector.ToString()));
                        
                if (wdd == null)
                {
                    wdd = new WelranoDataDecoded();
                    wdd.ID = 0; // just for debugging; id is never 0
                }

                if(_det != null)
                    _det.AddPaketLengthError();

            }

            return wdd;
        }

        /// <summary>
        /// Copies only traffic-data messages fully. A traffic-data message without a vehicle (function
        /// 0x0B) keeps an empty vehicle array.
        /// </summary>
        public static TLSDataDecoded ConvertToTDD(WelranoDataDecoded wdd)
        {
            TLSDataDecoded tdd = new TLSDataDecoded();

            // just copy "as is"...
            //
            tdd.content = (TLSDataDecoded.typeOfMessage)((byte)wdd.content);

            if (tdd.content == TLSDataDecoded.typeOfMessage.trafficData)
            {
                tdd.ID = wdd.ID;
                tdd.origin = (TLSDataDecoded.Origin)((byte)wdd.origin);
                tdd.SiTOS = false;

                tdd.TLSStatusByte.AsByteValue = wdd.welranoFehlerbyte1.AsByteValue;

                tdd.VehicleCounter = wdd.VehicleCounter;

                if (wdd.vehicles.Length > 0)
                {
                    tdd.vehicles = new Vehicle[1];
                    tdd.vehicles[0] = new Vehicle();
                    // This assigns the same Vehicle object, so the divisions below also change the
                    // source message's vehicle.
                    tdd.vehicles[0] = wdd.vehicles[0];
                    // Scales occupancy and time gap by ten; an occupancy of 1234 becomes 123.
                    tdd.vehicles[0].v_occupancy /= 10;
                    tdd.vehicles[0].v_tgap /= 10;
                }

                tdd.userData = null;

                tdd.HasLaneInfo = true;
            }

            return tdd;
        }
    }
}
