/*
 * Keeps the camera settings and stores them as XML in cameraSettings.xml, a relative path resolved
 * against the current directory. Load replaces _cam with the file's contents or, when no file
 * exists, writes the current defaults so the next start finds one.
 */
using System;
using System.Xml.Serialization;
using System.Windows.Forms;
using System.IO;

namespace PD_X_DetSoft
{
    public class settings
        {
        #region Member
        public settingsCamera _cam;

        #endregion

        #region Constructors
        public settings()
            {
            this._cam = new settingsCamera();
            }
        #endregion

        #region public Functions
        public void Load()
            {
            if (File.Exists(settingsCamera.xmlFileName))
                {
                XmlSerializer S = new XmlSerializer(typeof(settingsCamera));
                FileStream Fs = new FileStream(settingsCamera.xmlFileName, FileMode.Open);
                this._cam = (settingsCamera)S.Deserialize(Fs);
                Fs.Dispose();
                }
            else
                {
                this.Save();
                }
            }
        /// <summary>
        /// A failure while writing shows the exception message in a message box and returns; the
        /// outer catch swallows any error from building the serializer.
        /// </summary>
        public void Save()
            {
            try
                {
                XmlSerializer S = new XmlSerializer(typeof(settingsCamera));
                TextWriter Tw = null;
                try
                    {
                    Tw = new StreamWriter(settingsCamera.xmlFileName);
                    S.Serialize(Tw, this._cam);
                    S = null;
                    Tw.Dispose();
                    }
                catch (Exception ex)
                    {
                    MessageBox.Show(ex.Message, "settingsCamera konnten nicht gespeichert werden!");
                
                    if (Tw != null)
                        Tw.Dispose();
                    return;
                    }
                }
            catch (Exception)
                {}
            }
        #endregion
        }
}
