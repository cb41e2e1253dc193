namespace TelmeTro
{
    /// <summary>
    /// Position of a detector: latitude and longitude in degrees and its rotation; 0,0 means no
    /// position is known.
    /// </summary>
    public class GPSData
    {
        public double Latitude;
        public double Longitude;
        public float rot;
    }
}
