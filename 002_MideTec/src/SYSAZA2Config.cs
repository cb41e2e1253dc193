using IxviRen;
using MideTec.Properties;

namespace MideTec
{
    /// <summary>
    /// Configures a SYSAZA2 (ultrasonic, TDCxU family) detector: blanking and detection
    /// threshold distances, pulses, synchronisation, echo dump, permanent measurement, front LED
    /// and the mounting rotation, as the detector reports them in DetectorValues.
    /// </summary>
    public class SYSAZA2Config : DetectorConfigForm
    {
        public SYSAZA2Config(Detector det, COMPort port)
            : base(det, port, Resources.String587)
        {
            AddParam(Protocol.UniqueIDs.cSYSAZA2USBlanking, "Blanking distance:");
            AddParam(Protocol.UniqueIDs.cSYSAZA2usDetThreshold, "Detection threshold distance:");
            AddParam(Protocol.UniqueIDs.cSYSAZA2usOnPulses, "Pulses for detection:");
            AddParam(Protocol.UniqueIDs.cSYSAZA2usOffPulses, "Pulses for release:");
            AddParam(Protocol.UniqueIDs.cSYSAZA2syncTX, "Sync TX:");
            AddParam(Protocol.UniqueIDs.cSYSAZA2EchoDumpDownsampling, "Echo dump downsampling:");
            AddParam(Protocol.UniqueIDs.cSYSAZA2usPermanent, "Permanent measurement:");
            AddParam(Protocol.UniqueIDs.cSYSAZA2FrontLEDActive, "Front LED:");
            AddParam(Protocol.UniqueIDs.cSYSAZA2RotX, "Rotation X:");
            AddParam(Protocol.UniqueIDs.cSYSAZA2RotY, "Rotation Y:");
            FinishLayout();
        }
    }
}
