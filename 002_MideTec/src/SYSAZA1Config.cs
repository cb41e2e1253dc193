using IxviRen;
using MideTec.Properties;

namespace MideTec
{
    /// <summary>
    /// Configures a SYSAZA1 (PIR) detector for its site: mounting height, mounting offset and
    /// speed limit. With the program's settings, it starts from the values last used there and
    /// stores the written ones back.
    /// </summary>
    public class SYSAZA1Config : DetectorConfigForm
    {
        private readonly MideTecSettings _settings;
        private readonly System.Windows.Forms.TextBox tbHeight, tbOffset, tbSpeed;

        public SYSAZA1Config(Detector det, COMPort port) : this(det, port, null) { }

        public SYSAZA1Config(Detector det, COMPort port, MideTecSettings settings)
            : base(det, port, Resources.String587)
        {
            _settings = settings;
            tbHeight = AddParam(Protocol.UniqueIDs.cSYSAZA1PIRMountingHeight, "Mounting height [m]:");
            tbOffset = AddParam(Protocol.UniqueIDs.cSYSAZA1PIRMountingOffset, "Mounting offset [m]:");
            tbSpeed = AddParam(Protocol.UniqueIDs.cSYSAZA1PIRSiteSpeedLimit, "Site speed limit [km/h]:");
            FinishLayout();
            if (settings != null)
            {
                tbHeight.Text = settings.SYSAZA1PIR_MountingHeight.ToString("F2");
                tbOffset.Text = settings.SYSAZA1PIR_LaneToPole.ToString("F2");
                tbSpeed.Text = settings.SYSAZA1PIR_SiteSpeed.ToString("F0");
            }
        }

        protected override void Written()
        {
            float v;
            if (_settings == null)
                return;
            if (float.TryParse(tbHeight.Text, out v)) _settings.SYSAZA1PIR_MountingHeight = v;
            if (float.TryParse(tbOffset.Text, out v)) _settings.SYSAZA1PIR_LaneToPole = v;
            if (float.TryParse(tbSpeed.Text, out v)) _settings.SYSAZA1PIR_SiteSpeed = v;
            _settings.Save();
        }
    }
}
