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
        CLOUD_BS2T,
        // The names the main window uses for the same modes: a port with detectors is logged, a
        // port with none yet is listened to passively, a parking base station (PD3) shows its PODs
        // and a traffic base station (PD2 TM) its traffic detectors.
        Port = LOGGER,
        PortSniffer = SNIFFER,
        Unknown = PASSIVE_LOGGER,
        PD3Map = CLOUD_BS2P,
        PD2TMMap = CLOUD_BS2T
    }
}
