namespace LogView
{
    /// <summary>
    /// Capture modes the tool can run in; code may depend on the order of these members, so add new
    /// ones at the end.
    /// </summary>
    public enum LoggerMode
    {
        LOGGER,
        SNIFFER,
        PASSIVE_LOGGER,
        CLOUD_BS2P,
        CLOUD_BS2T
    }
}
