namespace LorbeTec
{
    /// <summary>
    /// A point of doubles; for GPS positions X is the longitude and Y the latitude.
    /// </summary>
    public class PointD
    {
        public double X;
        public double Y;

        public PointD(double x, double y)
        {
            X = x;
            Y = y;
        }
    }
}
