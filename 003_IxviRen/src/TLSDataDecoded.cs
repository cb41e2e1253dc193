namespace IxviRen
{
    /// <summary>
    /// Result of decoding one TLS frame; the defaults mean an empty message and TickValue -1 means
    /// no tick value was received.
    /// </summary>
    public class TLSDataDecoded
    {
        public enum Origin : byte
        {
            Undefined = 0,
            Outstation = 1,
            Detector = 2
        }

        public enum typeOfMessage : byte
        {
            empty = 0,
            E5 = 1,
            trafficData = 2,
            userData = 3,
            statusByteOnly = 4,
            tickValue = 5
        }

        public Origin origin;
        public byte ID;
        public Vehicle[] vehicles;
        public TLSStatus TLSStatusByte;
        public typeOfMessage content;
        public byte[] userData;
        public bool SiTOS;
        public uint VehicleCounter;
        public bool HasLaneInfo;
        public int TickValue;

        public TLSDataDecoded()
        {
            ID = 0;
            // An empty array rather than null, so callers can enumerate vehicles without a null
            // check.
            vehicles = new Vehicle[0];
            TLSStatusByte = new TLSStatus();
            content = typeOfMessage.empty;
            userData = null;
            SiTOS = false;
            VehicleCounter = 0;
            HasLaneInfo = false;
            TickValue = -1;
            origin = Origin.Undefined;
        }

        public TLSDataDecoded(byte messageTypeByte) : this()
        {
            // Unknown first bytes leave content as empty.
            if (messageTypeByte == (byte)Protocol.TLSMessageType.TLSSingleByte)
            {
                content = typeOfMessage.E5;
            }
            else if (messageTypeByte == (byte)Protocol.TLSMessageType.TLSShortFrame)
            {
                content = typeOfMessage.statusByteOnly;
            }
            if (messageTypeByte == (byte)Protocol.TLSMessageType.TLSLongFrame)
            {
                content = typeOfMessage.trafficData;
            }
        }

        /// <summary>
        /// PRM bit set (0x40) means the frame is a request from the outstation; clear means a reply
        /// from the detector.
        /// </summary>
        public void GetOrigin(byte ctrlByte)
        {
            if ((ctrlByte & (byte)Protocol.TLSControlByteReq.PRMBit) > 0)
            {
                origin = Origin.Outstation;
                return;
            }
            origin = Origin.Detector;
        }
    }
}
