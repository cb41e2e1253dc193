namespace MideTec
{
    /// <summary>
    /// Wait times in milliseconds of the GUI tasks that follow a firmware upload: the detector
    /// restarts with the new firmware before its port is scanned again and it is polled.
    /// </summary>
    public enum GUITaskPriorities
    {
        COM_auto_detect_after_FirmwareUpdateOK = 5000,
        COM_poll_dev_afterFWUpload = 1000,
        COM_poll_current_dev_afterFWUpload = 500
    }
}
