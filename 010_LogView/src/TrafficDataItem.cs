namespace LogView
{
    using IxviRen;
    
    
    /// <summary>
    /// Holds a traffic data item that's decoded/assigned from incoming traffic data.
    /// </summary>
    public class TrafficDataItem
    {
        
        /// <summary>
        /// Stores the detector ID.
        /// </summary>
        public int DetID;
        
        /// <summary>
        /// Stores the vehicle record.
        /// </summary>
        public CompleteVehicleRecord cvr;

        /// <summary>
        /// Pairs a decoded vehicle record with the detector that produced it; both are stored as
        /// given, and a null record is not rejected.
        /// </summary>
        public TrafficDataItem(int id, CompleteVehicleRecord record)
        {
            DetID = id;
            cvr = record;
        }
    }
}
