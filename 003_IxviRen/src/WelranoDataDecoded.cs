using System;

namespace IxviRen
{
    /// <summary>
    /// Holds the content of a decoded Welrano detector message.
    /// </summary>
    class WelranoDataDecoded
    {
        /// <summary>
        /// ConvertToTDD casts these values directly to TLSDataDecoded.typeOfMessage, so the numbers
        /// must stay in step with that enum.
        /// </summary>
        public enum typeOfMessage : byte
        {
            empty       = 0x00,
                 
            E5          = 0x01,
            trafficData = 0x02,
            userData    = 0x03,
            statusByteOnly = 0x04,
            
            unknown = 0x05
        };

        public enum Origin : byte { Undefined, Outstation, Detector };

        public Origin origin;
        public typeOfMessage content;
        public byte ID;
        public Vehicle[] vehicles;

        public WelranoFehlerbyte1 welranoFehlerbyte1;
        public WelranoErgebnisbyte welranoErgebnisbyte;

        public byte[] userData;
        public UInt32 VehicleCounter;

        public bool HasLaneInfo = false;

        public WelranoDataDecoded()
        {
            ID = 0;
            vehicles = new Vehicle[0];

            welranoFehlerbyte1 = new WelranoFehlerbyte1();
            welranoErgebnisbyte = new WelranoErgebnisbyte();

            content = typeOfMessage.empty;

            userData = null;
            HasLaneInfo = false;
            origin = Origin.Undefined;
        }

        /// <summary>
        /// Any leading byte other than 0xE5, 0x10 or 0x68 leaves the content as empty.
        /// </summary>
        public WelranoDataDecoded(byte messageTypeByte)
            : this()
        {
            if (messageTypeByte == 0xE5)
                content = typeOfMessage.E5;
            
            else if (messageTypeByte == 0x10)
                content = typeOfMessage.statusByteOnly;

            if (messageTypeByte == 0x68)
                content = typeOfMessage.trafficData;
        }

        /// <summary>
        /// Bit 6 of the control byte set means the frame came from the outstation; clear means it
        /// came from the detector.
        /// </summary>
        public void GetOrigin(byte ctrlByte)
        {
            if ((ctrlByte & 0x40) > 0)
                origin = Origin.Outstation;
            else
                origin = Origin.Detector;
        }

    }
}
