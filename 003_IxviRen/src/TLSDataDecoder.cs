using System;

namespace IxviRen
{
    /// <summary>
    /// Decodes raw TLS frames from one detector and updates that detector's FCB and error counters
    /// as a side effect.
    /// </summary>
    public class TLSDataDecoder
    {
        private Detector _det;
        private EventLog _eventLogger;

        public TLSDataDecoder(EventLog logger, Detector det)
        {
            _eventLogger = logger;
            _det = det;
        }

        public TLSDataDecoded DecodeTLSTrafficData(byte[] msg)
        {
            byte ctrlByte = 0;
            int i = 0;
            int offset = 0;
            bool hasLength = false;
            bool hasTimestamp = false;
            int vehicleCount = 0;
            int recordSize = 0;
            TLSDataDecoded decoded = null;

            // A null frame counts as a packet length error and gives an empty result rather than
            // an exception.
            if (msg == null)
            {
                if (_det != null)
                {
                    _det.AddPaketLengthError();
                }
                decoded = new TLSDataDecoded();
                return decoded;
            }

            // Short or truncated frames are not length-checked up front; an out-of-range index is
            // caught below and counted as a length error.
            try
            {
                switch (msg[0])
                {
                    case (byte)Protocol.TLSMessageType.TLSShortFrame:
                        decoded = new TLSDataDecoded(msg[0]);
                        // Short frame layout: start byte, control byte, address.
                        decoded.ID = msg[2];
                        if (_det != null)
                        {
                            _det.ToggleFCB();
                        }
                        ctrlByte = msg[1];
                        decoded.GetOrigin(ctrlByte);
                        break;

                    case (byte)Protocol.TLSMessageType.TLSSingleByte:
                        decoded = new TLSDataDecoded(msg[0]);
                        // A single E5 while a request is outstanding is taken as an acknowledge
                        // with a cleared status.
                        if (_det != null && _det.tlsStateManager.state == TLSStateManager.State.SendTLSRequest)
                        {
                            decoded.TLSStatusByte.AsByteValue = 0;
                        }
                        if (_det != null)
                        {
                            _det.ToggleFCB();
                        }
                        decoded.origin = TLSDataDecoded.Origin.Detector;
                        break;

                    case (byte)Protocol.TLSMessageType.TLSLongFrame:
                        decoded = new TLSDataDecoded(msg[0]);
                        // Long frame layout: 0x68, length, length, 0x68, control, address, then
                        // user data from index 6.
                        ctrlByte = msg[4];
                        decoded.ID = msg[5];
                        decoded.GetOrigin(ctrlByte);
                        // The low nibble of the control byte selects the function; 1 and 2 are
                        // accepted with no decoding.
                        switch (ctrlByte & 0x0F)
                        {
                            case 3:
                                decoded.content = TLSDataDecoded.typeOfMessage.userData;
                                decoded.userData = new byte[msg.Length];
                                Buffer.BlockCopy(msg, 0, decoded.userData, 0, msg.Length);
                                break;

                            case 4:
                                decoded.content = TLSDataDecoded.typeOfMessage.tickValue;
                                // Tick value is a 24-bit big-endian number, e.g. 01 02 03 gives
                                // 65536 + 512 + 3 = 66051.
                                decoded.TickValue = msg[6] * 65536 + msg[7] * 256 + msg[8];
                                break;

                            case 0:
                            case 8:
                                // Function 0 marks the frame as SiTOS, while 8 is plain traffic
                                // data; both are laid out the same way.
                                decoded.SiTOS = (ctrlByte & 0x0F) == 0;
                                decoded.TLSStatusByte.AsByteValue = msg[6];
                                // A length byte of 3 means only control, address and status, so
                                // there are no vehicles.
                                if (msg[1] == 3)
                                {
                                    decoded.content = TLSDataDecoded.typeOfMessage.statusByteOnly;
                                }
                                else if (_det != null && (_det.BHCustomerID == (byte)Protocol.BHCustomer.Siemens2 || _det.BHDetType == 255))
                                {
                                    // Short record format: a count at index 7, then two bytes per
                                    // vehicle (speed, length), so 3 vehicles take bytes 8..13.
                                    vehicleCount = msg[7];
                                    Vehicle[] shortVehicles = new Vehicle[vehicleCount];
                                    decoded.content = vehicleCount > 0 ? TLSDataDecoded.typeOfMessage.trafficData : TLSDataDecoded.typeOfMessage.statusByteOnly;
                                    for (i = 0; i < vehicleCount; i++)
                                    {
                                        shortVehicles[i] = new Vehicle();
                                        offset = i * 2;
                                        shortVehicles[i].v_speed = msg[offset + 8];
                                        shortVehicles[i].v_class = 0;
                                        shortVehicles[i].v_lanePos = 0;
                                        shortVehicles[i].v_occupancy = 0;
                                        shortVehicles[i].v_tgap = 0;
                                        shortVehicles[i].v_length = msg[offset + 9];
                                    }
                                    decoded.vehicles = shortVehicles;
                                    decoded.HasLaneInfo = false;
                                }
                                else
                                {
                                    // 32-bit big-endian counter at bytes 7..10.
                                    decoded.VehicleCounter = msg[7] * 16777216u + msg[8] * 65536u + msg[9] * 256u + msg[10];
                                    // The vehicle record size is inferred from the length left
                                    // after 13 fixed bytes: 6 plain, 7 with length, 10 with
                                    // timestamp, 11 with both. Sizes are tried in that order, so a
                                    // remainder of 42 fits both 6 and 7 and is read as 7 records
                                    // of 6 bytes; one that fits both 6 and 10 (30: 3 records with
                                    // timestamp) is read as records of 10 bytes.
                                    if ((msg.Length - 13) % 6 == 0 && (msg.Length - 13) % 10 != 0)
                                    {
                                        hasLength = false;
                                        hasTimestamp = false;
                                        vehicleCount = (msg.Length - 13) / 6;
                                        recordSize = 6;
                                    }
                                    else if ((msg.Length - 13) % 7 == 0)
                                    {
                                        hasLength = true;
                                        hasTimestamp = false;
                                        vehicleCount = (msg.Length - 13) / 7;
                                        recordSize = 7;
                                    }
                                    else if ((msg.Length - 13) % 10 == 0)
                                    {
                                        hasLength = false;
                                        hasTimestamp = true;
                                        vehicleCount = (msg.Length - 13) / 10;
                                        recordSize = 10;
                                    }
                                    else if ((msg.Length - 13) % 11 == 0)
                                    {
                                        hasLength = true;
                                        hasTimestamp = true;
                                        vehicleCount = (msg.Length - 13) / 11;
                                        recordSize = 11;
                                    }
                                    else
                                    {
                                        decoded.content = TLSDataDecoded.typeOfMessage.empty;
                                    }

                                    // Only 1 to 4 vehicles are decoded; anything else leaves
                                    // vehicles empty, even though vehicleCount is still set.
                                    if (decoded.content != TLSDataDecoded.typeOfMessage.empty && vehicleCount > 0 && vehicleCount < 5)
                                    {
                                        Vehicle[] vehicles = new Vehicle[vehicleCount];
                                        for (i = 0; i < vehicleCount; i++)
                                        {
                                            vehicles[i] = new Vehicle();
                                            offset = i * recordSize;
                                            vehicles[i].v_speed = msg[offset + 11];
                                            vehicles[i].v_class = msg[offset + 12];
                                            vehicles[i].v_lanePos = msg[offset + 12];
                                            vehicles[i].v_occupancy = (ushort)(msg[offset + 13] * 256 + msg[offset + 14]);
                                            vehicles[i].v_tgap = (ushort)(msg[offset + 15] * 256 + msg[offset + 16]);
                                            if (hasLength)
                                            {
                                                vehicles[i].v_length = msg[offset + 17];
                                            }
                                            if (hasTimestamp)
                                            {
                                                // The timestamp's low 16 bits are the record's last two bytes.
                                                vehicles[i].v_timestamp = msg[offset + recordSize + 9] * 256u + msg[offset + recordSize + 10];
                                            }
                                        }
                                        decoded.vehicles = vehicles;
                                        decoded.HasLaneInfo = hasTimestamp;
                                    }
                                }

                                if (_det != null)
                                {
                                    _det.ToggleFCB();
                                }
                                if (_det != null && vehicleCount > 0)
                                {
                                    // vehicleCount may be larger than the decoded array (5 or more
                                    // records), in which case this index throws and is counted as
                                    // a length error.
                                    _det.LastVehicleSet = decoded.vehicles[vehicleCount - 1];
                                }
                                break;

                            case 11:
                                decoded.content = TLSDataDecoded.typeOfMessage.statusByteOnly;
                                decoded.TLSStatusByte.AsByteValue = msg[6];
                                break;

                            case 1:
                                break;

                            case 2:
                                break;
                        }
                        break;
                }
            }
            catch (IndexOutOfRangeException)
            {
                if (_eventLogger != null)
                {
                    _eventLogger.Add(this, DateTime.Now.ToString("ss:fff ") + "Detector.DecodeTLSTrafficData: IndexOutOfRangeException with DetID " + (_det == null ? " unknown" : _det.IDOfDetector.ToString()));
                }
                if (decoded == null)
                {
                    decoded = new TLSDataDecoded();
                    decoded.ID = 0;
                }
                if (_det != null)
                {
                    _det.AddPaketLengthError();
                }
            }
            return decoded;
        }
    }
}
