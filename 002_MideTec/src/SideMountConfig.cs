using System;
using System.Globalization;
using IxviRen;
using MideTec.Properties;

namespace MideTec
{
    /// <summary>
    /// Configures a side-mounted ultrasonic detector from the site's geometry: mounted mh metres
    /// high on a pole dtbl metres from the blacklane, which is bl metres wide, before a lane of
    /// lanew metres. The blanking distance is the slant distance to the near edge of the lane and
    /// the background distance the one to its far edge. Geometry changes are reported through
    /// SideMountParamUpdate so the next dialog starts from them.
    /// </summary>
    public class SideMountConfig : DetectorConfigForm
    {
        public delegate void UpdateParamValuesDelegate(object sender, float mh, float dtbl, float bl, float lanew);
        public event UpdateParamValuesDelegate SideMountParamUpdate;

        private readonly System.Windows.Forms.TextBox tbHeight, tbPole, tbBL, tbLane, tbBlanking, tbBackground;

        public SideMountConfig(Detector det, COMPort port) : this(det, port, 5.0f, 1.0f, 0.0f, 3.5f) { }

        public SideMountConfig(Detector det, COMPort port, float mh, float dtbl, float bl, float lanew)
            : base(det, port, Resources.String587)
        {
            tbHeight = AddInput("tbHeight", "Mounting height [m]:", mh.ToString("F2"));
            tbPole = AddInput("tbPole", "Pole to blacklane [m]:", dtbl.ToString("F2"));
            tbBL = AddInput("tbBL", "Blacklane width [m]:", bl.ToString("F2"));
            tbLane = AddInput("tbLane", "Lane width [m]:", lanew.ToString("F2"));
            tbBlanking = AddParam(Protocol.UniqueIDs.cBlanking, "Blanking distance [m]:");
            tbBackground = AddParam(Protocol.UniqueIDs.cBkgDistance, "Background distance [m]:");
            FinishLayout();

            // The detector's ultrasonic settings are collected first; Start waits for all of them.
            btnStart.Enabled = false;
            det.ParamValueUpdate += Det_ParamValueUpdate;
            FormClosed += (s, e) => det.ParamValueUpdate -= Det_ParamValueUpdate;
            foreach (Protocol.UniqueIDs id in UltrasonicSettings)
                det.GetValueByUniqueID((ushort)id, 0);
        }

        private static readonly Protocol.UniqueIDs[] UltrasonicSettings = {
            Protocol.UniqueIDs.cMasterSlave, Protocol.UniqueIDs.cBkgDistance, Protocol.UniqueIDs.cBlanking,
            Protocol.UniqueIDs.cUSFrequency, Protocol.UniqueIDs.cPermanentMeasurement, Protocol.UniqueIDs.cUSPotiGain,
            Protocol.UniqueIDs.cUSPotiPower, Protocol.UniqueIDs.cUSRingDuration, Protocol.UniqueIDs.cUSOffPulse };

        private readonly SideMountDetectorParams _detectorParams = new SideMountDetectorParams();

        private void Det_ParamValueUpdate(object sender, DetParamValue dpv)
        {
            float value;
            if (!float.TryParse(dpv.ToString(), NumberStyles.Float, CultureInfo.CurrentCulture, out value))
                return;
            switch ((Protocol.UniqueIDs)dpv.detParam.paramID)
            {
                case Protocol.UniqueIDs.cMasterSlave: _detectorParams.MasterSlave = (ushort)value; break;
                case Protocol.UniqueIDs.cBkgDistance: _detectorParams.BkgDistance = value; break;
                case Protocol.UniqueIDs.cBlanking: _detectorParams.CurrentBlanking = value; break;
                case Protocol.UniqueIDs.cUSFrequency: _detectorParams.USFrequency = value; break;
                case Protocol.UniqueIDs.cPermanentMeasurement: _detectorParams.PermanentMeasurementOn = value != 0; break;
                case Protocol.UniqueIDs.cUSPotiGain: _detectorParams.USPotiGain = value; break;
                case Protocol.UniqueIDs.cUSPotiPower: _detectorParams.USPotiPower = value; break;
                case Protocol.UniqueIDs.cUSRingDuration: _detectorParams.USRingDuration = value; break;
                case Protocol.UniqueIDs.cUSOffPulse: _detectorParams.USOffPUlse = (ushort)value; break;
                default: return;
            }
            if (_detectorParams.isComplete)
            {
                try { BeginInvoke((System.Windows.Forms.MethodInvoker)(() => btnStart.Enabled = true)); }
                catch (InvalidOperationException) { }
            }
        }

        protected override void BeforeWrite()
        {
            float mh, dtbl, bl, lanew;
            if (!Parse(tbHeight, out mh) || !Parse(tbPole, out dtbl) || !Parse(tbBL, out bl) || !Parse(tbLane, out lanew))
                return;
            float near = dtbl + bl;
            tbBlanking.Text = Math.Sqrt(mh * mh + near * near).ToString("F2");
            tbBackground.Text = Math.Sqrt(mh * mh + (near + lanew) * (near + lanew)).ToString("F2");
            if (SideMountParamUpdate != null)
                SideMountParamUpdate(this, mh, dtbl, bl, lanew);
        }

        private static bool Parse(System.Windows.Forms.TextBox tb, out float v)
        {
            return float.TryParse(tb.Text, NumberStyles.Float, CultureInfo.CurrentCulture, out v);
        }
    }
}
