namespace TelmeTro
{
    /// <summary>
    /// Firmware upload to the detectors of a cloud device; knows the folder the firmware files
    /// are taken from.
    /// </summary>
    public class FirmwareUploadManager
    {
        private string _firmwareFolder;

        public string FirmwareFolder { get { return _firmwareFolder; } }

        public static FirmwareUploadManager GetFirmwareUploadTools(string firmwareFolder)
        {
            FirmwareUploadManager manager = new FirmwareUploadManager();
            manager._firmwareFolder = firmwareFolder;
            return manager;
        }
    }
}
