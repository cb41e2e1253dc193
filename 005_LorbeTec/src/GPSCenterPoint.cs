/*
 * Finds the geographic centre of a set of points, with X read as longitude and Y as latitude in
 * degrees. Each point becomes a unit vector on a sphere, the vectors are averaged, and the mean
 * vector is turned back into a longitude and latitude.
 */
using System;
using System.Collections.Generic;
using System.Device;
using System.Device.Location;

namespace LorbeTec
{
    public static class GPSCenterPoint
    {
        public static PointD GetGPSCenterPoint(IList<PointD> listWithPoints)
        {
            var geoCoordList = new List<GeoCoordinate>();

            if (listWithPoints == null || listWithPoints.Count == 0)
            {
                // A null or empty list yields (0, 0) rather than an error.
                return new PointD(0.0,0.0);
            }

            if (listWithPoints.Count == 1)
            {
                return new PointD(listWithPoints[0].X, listWithPoints[0].Y);
            }

            double x = 0.0;
            double y = 0.0;
            double z = 0.0;

            foreach (var pointD in listWithPoints)
            {
                // GeoCoordinate takes latitude first, so Y is passed before X.
                GeoCoordinate geoCoordinate = new GeoCoordinate(pointD.Y, pointD.X);
                geoCoordList.Add(geoCoordinate);
            }

            foreach (var geoCoordinate in geoCoordList)
            {
                var latitude = geoCoordinate.Latitude*Math.PI/180;
                var longitude = geoCoordinate.Longitude*Math.PI/180;

                x += Math.Cos(latitude)*Math.Cos(longitude);
                y += Math.Cos(latitude)*Math.Sin(longitude);
                z += Math.Sin(latitude);
            }

            var total = geoCoordList.Count;

            x = x/total;
            y = y/total;
            z = z/total;

            // Example: (0,0) and (90,0) become vectors (1,0,0) and (0,1,0). Their mean is
            // (0.5,0.5,0), so the longitude is atan2(0.5,0.5) = 45 and the latitude is 0.
            var centralLongitude = Math.Atan2(y, x);
            var hyp = Math.Sqrt(x*x + y*y);
            var centralLatitude = Math.Atan2(z, hyp);

            // The result keeps the input layout, with X as longitude and Y as latitude, both in
            // degrees.
            return new PointD(centralLongitude*180/Math.PI, centralLatitude*180/Math.PI);
        }

    }
}
