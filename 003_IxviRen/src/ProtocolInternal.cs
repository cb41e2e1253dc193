/*
 * Gathers the byte codes of the detector protocol: command identifiers, including those handled by
 * the boot handler, and the values that tell message frame types apart.
 */
namespace IxviRen
{
    class ProtocolInternal
    {
        public ProtocolInternal()
        {
        }
        //Protokol parameters
        public enum commands : byte
        {
            comReset = 0x10,
            getDetInfo = 0x21,
            getPageInfo = 0x32,
            getParamInfo = 0x43,
            getPage = 0x54,
            getParam = 0x55,
            setParam = 0x65,
            runInstruction = 0x76,

            /// <summary>
            /// Commands from here on are addressed to the boot handler rather than the running
            /// application.
            /// </summary>
            refreshBoothandler = 0xC2,
            eraseSection = 0xC3,
            writeFirmwarePage = 0xC4,
            checkFirmwarePage = 0xC5,
            releaseApplication = 0xC6,
            hangUp = 0xC7,
            boothandlerSendFlashOnAdr = 0xC8,
            killApplication = 0xC9,
        }
        /// <summary>
        /// Backed by byte, so each member equals one byte value; Unknown is the zero value.
        /// </summary>
        internal enum MessageType : byte
        {
            Unknown = 0x00,
            TLSSingleByte = 0xE5,
            TLSShortFrame = 0x10,
            TLSLongFrame = 0x68,
            OLDProp = 0xFF,
            RENVINEXProp = 0x5F
        }
    }
}
