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
            modem_gprs_apn = Protocol.UniqueIDs.cBS2APN,
            modem_gprs_user = Protocol.UniqueIDs.cBS2User,
            modem_gprs_passwd = Protocol.UniqueIDs.cBS2Passwd,
            modem_gprs_optional = Protocol.UniqueIDs.cBS2ATOption,
            modem_pin_code = Protocol.UniqueIDs.cBS2SIMPIN,
            modem_pin_use = Protocol.UniqueIDs.cSIMPINused
        }
    }
}
