/*
 * Camera settings as public fields that XmlSerializer writes and reads, with defaults set in the
 * constructor; getAutoIntervall turns the stored interval string into a TimeSpan.
 */
using System;
using System.Windows.Forms;

namespace PD_X_DetSoft
{
    [Serializable]
    public class settingsCamera
        {
        #region public Member
        /// <summary>
        /// Static, so XmlSerializer does not write it to the file.
        /// </summary>
        public static String xmlFileName = "cameraSettings.xml";
        public String camIp;
        public Boolean pictureOnTriggerOn;
        public Boolean pictureOnIntervallOn;
        public String autoIntervallStr;
        public Boolean isAxis;
        public Boolean soundOn;
        public String camLogin;
        public String camPassword;
        #endregion

        #region Constructors
        public settingsCamera()
            {
            this.camIp = "192.168.100.12";
            this.pictureOnTriggerOn = true;
            this.pictureOnIntervallOn = true;
            this.autoIntervallStr = "00:01:00";
            // The camera's sign-in; a cameraSettings.xml without them gives these.
            this.camLogin = "admin";
            this.camPassword = "CAMERA_PASSWORD";
            }
        #endregion

        #region public Functions
        /// <summary>
        /// Parses with TimeSpan.Parse: 00:01:00 gives one minute, a bare 5 gives five days, and an
        /// unparsable string gives TimeSpan.Zero because the exception is swallowed.
        /// </summary>
        public TimeSpan getAutoIntervall()
            {
            TimeSpan ret = new TimeSpan();
            try
                {
                ret = TimeSpan.Parse(autoIntervallStr);
                }
            catch
                {}
            return ret;
            }
        #endregion
        }
}
