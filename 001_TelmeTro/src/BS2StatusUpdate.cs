/*
 * Holds a status code, optionally tied to a named data port, plus a status text that starts empty
 * and has no setter.
 */
namespace TelmeTro
{
    public class BS2StatusUpdate
    {
        public enum StatusByte:byte
        {
            /// <summary>
            /// Zero is the enum's default, so an unset StatusByte value reads as no update.
            /// </summary>
            NoStatusUpdate = 0x00,
            pollingthreadStarted = 0x01,
            pollingThreadStopped = 0x02,
            checkStatusString = 0x03
        }
        public StatusByte enumStatusByte;

        private string _status;
        public string Status
        {
            get { return _status; }
        }
        private string _dataportName;
        public string DataportName
        {
            get { return _dataportName; }
        }
        //Constructors
        public BS2StatusUpdate(StatusByte statusByte, string dataportname = null)
        {
            this.enumStatusByte = statusByte;
            this._status = string.Empty;
            // When the caller omits the port name it stays null, so DataportName may return null.
            this._dataportName = dataportname;
        }
    }
}
