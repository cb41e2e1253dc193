/*
 * Averages the known pod positions to find a map centre.
 */
namespace MapView
{
  using System.Collections.Generic;
  using TelmeTro;

  class MapUtils
  {

    public MapUtils()
    {

    }

    

    public GPSData GetCenterPoint(ICollection<GUIPod> pods)
    {
      double lat = 0;
      double lon = 0;
      int num = 0;

      foreach(GUIPod pod in pods)
      {
        // Pods at exactly (0,0) are skipped as unset; pods at (10,20), (0,0) and (20,40) give
        // (15,30).
        if (pod.LatLongRot.Latitude != 0 || pod.LatLongRot.Longitude != 0)
        {
          lat += pod.LatLongRot.Latitude;
          lon += pod.LatLongRot.Longitude;
          num++;
        }
      }

      GPSData gps = new GPSData();

      if (num > 0)
      { 
        gps.Latitude = lat / num;
        gps.Longitude = lon / num;
        gps.rot = 0;

        return gps;
      }
      else
      {
        // Latitude -1 with longitude 0 marks that no pod had a position.
        gps.Latitude = -1;
        gps.Longitude = 0;
        gps.rot = 0;

        return gps;
      }

      

    }
  }
}
