/*
 * Grabs a snapshot from a network camera over HTTP, stamps its file name on it, and saves it under
 * a dated folder in the user's documents directory. savePicture builds the target path on the
 * caller's thread, then runs the download, stamping and saving on a new background thread. If
 * saving succeeds, it raises onPicture with the bitmap. Camera login and password are read from
 * pdContainer settings at capture time. Failures at any step are swallowed, so the caller then
 * gets neither a picture nor an event.
 */
using System;
using System.Threading;
using System.Net;
using System.IO;
using System.Drawing;


namespace PD_X_DetSoft
{
    class httpPicture
    {
        /// <summary>
        /// Invoked on the worker thread, not the caller's.
        /// </summary>
        public Event_Picture onPicture;
        Thread picJob;
        private String _IPAddressOfCamera;
        private bool _CameraIsAxis;

        public httpPicture(string IPAddressOfCamera, bool isAxis)
        {
            _IPAddressOfCamera = IPAddressOfCamera;
            _CameraIsAxis = isAxis;
        }

        public void savePicture(String name, DateTime time)
        {
            try
            {
                String filename = buildFileName(time, name);
                picJob = new Thread(new ParameterizedThreadStart(jobMakeAPicture));
                picJob.Start(filename);
            }
            catch
            { 
            }
        }

        private void jobMakeAPicture(Object Name)
        {
            Bitmap bM = null;
            try
            {
                bM = getPicture(_IPAddressOfCamera, "640x480", pdContainer._settings._cam.camLogin, pdContainer._settings._cam.camPassword);
                try
                {
                    // Text box along the bottom 30 pixels of a 640x480 image.
                    RectangleF rF = new RectangleF(0, 450, 640, 30);
                    Graphics graphics;
                    graphics = Graphics.FromImage(bM);
                    String fileName = Path.GetFileNameWithoutExtension((String)Name);
                    graphics.DrawString(fileName, new Font("Tahoma", 14), Brushes.Red, rF);
                    graphics.Flush();
                }
                catch
                {
                }
                // If getPicture returned null, the stamping is skipped by its catch, and this Save
                // throws into the outer catch, so no file is written and no event is raised.
                bM.Save((String)Name);
                if (onPicture != null)
                    onPicture(bM);
            }
            catch
            {
            }
        }

        private String buildFileName(DateTime time, String PostName)
        {
            // The folder is named after the current day, while the file name uses the time passed
            // in, so the two can differ around midnight.
            String rv = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "LOGS_" + DateTime.Now.ToString("yyMMdd"), "PIC");

            DirectoryInfo dI = new DirectoryInfo(rv);
            if (!dI.Exists)
            {
                dI.Create();
            }
            
            String fileName = "PIC-";
            // The result looks like PIC-yyyyMMdd-HHmmssfff-name.jpg; the milliseconds keep
            // pictures taken within the same second apart.
            fileName += String.Format("{0:0000}", time.Year) + String.Format("{0:00}", time.Month) + String.Format("{0:00}", time.Day);
            fileName += "-";
            fileName += String.Format("{0:00}", time.Hour) + String.Format("{0:00}", time.Minute) + String.Format("{0:00}", time.Second) + String.Format("{0:000}", time.Millisecond);
            fileName += "-" + PostName; 
            fileName += ".jpg";

            return Path.Combine(rv, fileName);
        }

        /// <summary>
        /// The resolution parameter is not used, because the Axis URL fixes 640x480.
        /// </summary>
        private Bitmap getPicture(String ip, String resolution, String login, String pw)
        {
            Bitmap bM = null;

            try
            {
                String url = "http://";
                url += ip;
                // Axis cameras are queried through their CGI image path, others through
                // /snapshot.jpg.
                if (_CameraIsAxis)
                {
                    url += "/axis-cgi/jpg/image.cgi?resolution=640x480";
                }
                else
                {
                    url += "/snapshot.jpg";
                }

                HttpWebRequest request = (HttpWebRequest)HttpWebRequest.Create(url);
                // Both the connect and the read are limited to 4 seconds.
                request.Timeout = 4000;
                request.ReadWriteTimeout = 4000;
                request.Credentials = new NetworkCredential(login, pw);
                MemoryStream memory = new MemoryStream();
                using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
                using (Stream stream = response.GetResponseStream())
                {
                    stream.CopyTo(memory);
                }
                // Rewinds the copied response so Bitmap reads from its first byte.
                memory.Position = 0;

                bM = new Bitmap(memory);
            }
            catch (ArgumentException)
            { 
            }
            catch
            {
            }

            return bM;
        }

    }
}
