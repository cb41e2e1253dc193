namespace TelmeTro
{
    /// <summary>
    /// One vehicle row of a traffic detector as the cloud delivers it, with the names of its
    /// columns (e.g. "HH,mm,ss,length,speed,counter").
    /// </summary>
    public class CloudTrafficData
    {
        public string HeaderRow;
        public string[] SYSAZATrafficData;

        public CloudTrafficData(string headerRow, string[] data)
        {
            HeaderRow = headerRow;
            SYSAZATrafficData = data;
        }
    }
}
