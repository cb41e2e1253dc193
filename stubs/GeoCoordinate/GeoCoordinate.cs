// Stand-in for System.Device.Location.GeoCoordinate (System.Device.dll), which Mono does not ship.
// Only the members that LorbeTec's GPSCenterPoint calls.
using System;

namespace System.Device.Location
{
    public class GeoCoordinate
    {
        public double Latitude { get; }
        public double Longitude { get; }

        public GeoCoordinate(double latitude, double longitude)
        {
            if (latitude < -90.0 || latitude > 90.0)
                throw new ArgumentOutOfRangeException(nameof(latitude));
            if (longitude < -180.0 || longitude > 180.0)
                throw new ArgumentOutOfRangeException(nameof(longitude));
            Latitude = latitude;
            Longitude = longitude;
        }
    }
}
