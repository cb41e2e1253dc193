namespace TelmeTro
{
    /// <summary>
    /// A parking detector as the tree and the map show it: its MAC and position, taken from the
    /// detector when created; the position can be replaced by one read from the cloud.
    /// </summary>
    public class GUIPod
    {
        private string _mac;

        public GUIPod(IParkingOccupancyDetector pod)
        {
            _mac = pod.mac;
            LatLongRot = pod.LatLongRot;
        }

        public string mac { get { return _mac; } }
        public GPSData LatLongRot { get; set; }
    }
}
