namespace IxviRen
{
    /// <summary>
    /// Byte codes of the record kinds in port traffic.
    /// </summary>
    public enum RecordType : byte
    {
        vehicleData = 0x00,
        detectorStatus = 0x01
    }
}
