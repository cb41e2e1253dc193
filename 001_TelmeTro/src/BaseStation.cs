using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;




namespace TelmeTro
{
    /// <summary>
    /// Time span and entry count of the data stored in one dataport.
    /// </summary>
    public struct DataportStorageDetails
    {
        public DateTime begin;
        public DateTime end;
        public long numOfEntries;
    }

    public delegate void PODStatusUpdateDelegate(object sender, PODStatusByte newStatus);
    public delegate void SYSAZAUpdateDelegate(object sender, CloudTrafficData tradata, SYSAZAStatusByte newStatus);

    /// <summary>
    /// Where a detector or base station instance lives: local, cloud, or only in the GUI. Callers
    /// also spell them local, cloud and remote (a base station reached through the cloud).
    /// </summary>
    public enum Location : byte { Local, Cloud, GUIOnly, local = Local, cloud = Cloud, remote = Cloud };

    #region interfaces


    /// <summary>
    /// Common view of a parking occupancy detector; StatusUpdate fires with the new PODStatusByte.
    /// </summary>
    public interface IParkingOccupancyDetector
    {
        event PODStatusUpdateDelegate StatusUpdate;

        PODStatusByte PODStatus { get; }
        Location location { get; }
        GPSData LatLongRot { get; }
        bool HasValidGPSData { get; } 
        string name { get; }
        string mac { get; }

        string ParentCIK { get; }
        int BHFamily { get; }
    }

    /// <summary>
    /// Common view of a traffic detector; SYSAZAUpdate delivers the traffic data together with the new
    /// status byte.
    /// </summary>
    public interface ITrafficDetector
    {
        event SYSAZAUpdateDelegate SYSAZAUpdate;

        SYSAZAStatusByte SYSAZAStatus { get; }
        Location location { get; }
        GPSData LatLongRot { get; }
        bool HasValidGPSData { get; } 
        string name { get; }
        string mac { get; }
        string ParentCIK { get; }
    }

    public interface IBaseStation
    {
        Location location { get; }
        string SerialNumber { get; }
        string key { get; }
        System.Collections.Generic.ICollection<IParkingOccupancyDetector> PODs { get; }
        System.Collections.Generic.ICollection<ITrafficDetector> ElriVan { get; }
        string name { get; }
        string ownerName { get; }
        int BHFamily { get; }
    }

    /// <summary>
    /// Implemented by objects built from a server JSON record, which keep the raw text for
    /// inspection.
    /// </summary>
    public interface IRawJson
    {
        string RawJson { get; }
        string name { get; }
        string ResourceID { get; }
    }
    #endregion
}
