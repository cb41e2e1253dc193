using System;

namespace IxviRen
{
    public interface IMessageFromChildForm
    {
        void GetMessage(object sender, String message);
    }

    #region MessageType Enum
    /// <summary>
    /// Explicit byte values; keep them unique and stable when adding message types.
    /// </summary>
    public enum MessageType : byte
    {
        DET_NOMSG = 0x00,
        DET_INCOMPLETE_MSG = 0x01,
        DET_NAME = 0x02,
        DET_CONFIG = 0x03,
        DET_OK = 0x04,
        DET_ONLINESTATUS_UPDATE = 0x05,
        DET_TRAFFICDATA = 0x06,
        DET_PROGRESS_UPDATE = 0x07,
        DET_UPLOADFIRMWARE_CANCELED = 0x08,
        DET_UPLOADFIRMWARE_SUCCESS = 0x09,
        DET_UPLOADFIRMWARE_ERROR = 0x0A,
        DET_PARAMVALUE = 0x0B,
        DET_PARAMVALUESPAGE = 0x0C,
        DET_INIFILEDATA = 0x0D,
        DET_NEWPAGEINFO = 0x0E,
        DET_WRITEPARAM_SUCCESS = 0x0F,
        DET_WRITEPARAM_FAILED = 0x10,
        DET_RAWDATA = 0x11,
        PORT_SNIFFERDATA_TX = 0x012,
        PORT_SNIFFERDATA_RX = 0x013,
        PORT_EXCEPTION = 0x14,
        DET_DONE = 0x15
    }
    #endregion MessageTypes
}
