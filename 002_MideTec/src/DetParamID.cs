using IxviRen;

namespace MideTec
{
    /// <summary>
    /// Parameter IDs of the BS2 base station's modem page, under the names frmConfigureBS2Modem
    /// uses; the values are the protocol's unique IDs.
    /// </summary>
    public static class DetParamID
    {
        public enum BS2_ParamID : ushort
        {
            modem_gprs_apn = (ushort)Protocol.UniqueIDs.cBS2APN,
            modem_gprs_user = (ushort)Protocol.UniqueIDs.cBS2User,
            modem_gprs_passwd = (ushort)Protocol.UniqueIDs.cBS2Passwd,
            modem_gprs_optional = (ushort)Protocol.UniqueIDs.cBS2ATOption,
            modem_pin_code = (ushort)Protocol.UniqueIDs.cBS2SIMPIN,
            modem_pin_use = (ushort)Protocol.UniqueIDs.cSIMPINused
        }
    }
}
