using System.Linq;

namespace IxviRen
{
    #region DetectorOnlineStatus
    public enum DetectorOnlineStatus
    {
        Online,
        Offline,
        ForcedOffline
    }
    #endregion DetectorOnlineStatus

    #region GUITaskType
    public enum GUITaskType : byte
    {
        // asynch from the main thread...
        NOT_ASSIGNED = 0x00,
        READ_INIFILE = 0x01,
        READ_INIFILE_BY_PORT_AND_DETECTORID = 0x02,
        POLL_ALL_DESCRIPTOR_BASED_PARAMS = 0x03,
        POLL_DESCRIPTOR_BASED_PARAMETER = 0x04,
        SCAN_PORT = 0x05,
        SCAN_PORT_CUSTOMRANGE = 0x06,
        REMOVE_TREENODE = 0x07,
        SET_PARAMVALUE = 0x08,
        SET_PARAMVALUE_BY_PORT_AND_DETECTORID = 0x09,
        // synchronous with main...
        CLOSE_GUI = 0x0A,
        CLEAR_QUEUE = 0x0B,
        CAMERA_QUERY_SETTINGS = 0x0C,
        CAMERA_INITIALIZE = 0x0D,
        UPLOAD_FIRMWARE = 0x0E,
        OPEN_PORT = 0x0F,
        CLOSE_PORT = 0x10,
        RESTORE_FORMS = 0x11,
        SHOW_DIALOG_YES_NO = 0x12,
        READ_PARAMPAGE = 0x13,
        READ_PARAMVALUE_BY_UNIQUEID = 0x14,
        SHOW_DIALOG_OK = 0x15,
        CHANDE_ID = 0x16,
        BACKUP_DETECTOR_PARAMETERS = 0x17,
        OPEN_REMOTE_SITE = 0x18,
        DISCONNECT_FROM_REMOTE_SITE = 0x19,
        OPEN_REMOTE_SITE_FAILED_REASON = 0x1A,
        GOTO_NEXT_REMOTE_SITE = 0x1B,
        UPLOAD_FIRMWARE_BATCH = 0x1C,
        SHOW_DELAY_DIALOG = 0x1D,
        RELEASE_FUNCTION = 0x1E,
        CHECK_SYSAZA1_VOLTAGE_BATCH = 0x1F,

        TDA1_CONFIGDLG = 0x20,

        CLOUD_GETDATAPORTS = 0x21,
        CLOUD_GETDEVICES = 0x22,
        CLOUD_RENAMEPOD1 = 0x23,
        CLOUD_READMACLIST = 0x24,
        CLOUD_ADDNEWDEVICETOPORTAL = 0x25,
        CLOUD_UPDATEOCCUPANCYSTATUS = 0x26,
        CLOUD_GET_GPS_LOCATION_OF_POD = 0x27,
    };
    #endregion GUITaskType

    #region GUITaskState
    public enum GUITaskState : byte
    {
        State_NotQueued = 0x00,
        State_Queued = 0x01,
        State_Waiting = 0x02,
        State_Running = 0x03,
        State_AwaitingResponse = 0x04,
        State_CompleteSuccess = 0x05,
        State_CompleteFailed = 0x06
    }
    #endregion GUITaskState

    #region VehiclePosition
    /// <summary>
    /// Lane of a vehicle record; Unknown where the record carries no lane.
    /// </summary>
    public enum VehiclePosition
    {
        Unknown,
        Left,
        Middle,
        Right
    }
    #endregion VehiclePosition

    #region LanePosition
    /// <summary>
    /// These values match the raw lane bits 6 and 7 that Vehicle.v_lanePos keeps; Middle is 0, so a
    /// frame with no lane bits reads as middle.
    /// </summary>
    public enum LanePosition : byte
    {
        Left = 0x40,
        Middle = 0x00,
        Right = 0x80
    }
    #endregion LanePosition
}
