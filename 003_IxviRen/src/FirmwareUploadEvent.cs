/*
 * Carries the outcome of one firmware upload as public fields: a result code, a free-text reason
 * and an integer ID.
 */
namespace IxviRen
{
    public class FirmwareUploadEvent
    {
        public enum FirmwareUploadResult { SUCCESS, FAILED, CANCELLED, TIMEOUT };
        public FirmwareUploadResult Result;
        public string Reason;
        public int ID;

        public FirmwareUploadEvent(FirmwareUploadResult result, string reason, int id)
        {
            Result = result;
            Reason = reason;
            ID = id;
        }
    }
}
