using System;
using System.Drawing;
using System.Windows.Forms;

namespace PD_X_DetSoft
{
    /// <summary>
    /// Shows the last camera snapshot. The picture arrives on the camera's worker thread, so
    /// it and the show/hide requests are passed to the window's own thread.
    /// </summary>
    internal class picViewer : Form
    {
        private PictureBox picture;

        public picViewer()
        {
            picture = new PictureBox();
            picture.Dock = DockStyle.Fill;
            picture.SizeMode = PictureBoxSizeMode.Zoom;
            Controls.Add(picture);
            ClientSize = new Size(640, 480);
            Text = "Camera";
        }

        private void ui(MethodInvoker m)
        {
            try
            {
                if (IsDisposed || !IsHandleCreated)
                    return;
                if (InvokeRequired)
                    BeginInvoke(m);
                else
                    m();
            }
            catch (ObjectDisposedException) { }
            catch (InvalidOperationException) { }
        }

        public void Fkt_onPicture(Bitmap pic)
        {
            ui(delegate () { picture.Image = pic; });
        }

        public void ShowInvoked()
        {
            ui(delegate () { Show(); });
        }

        public void HideInvoked()
        {
            ui(delegate () { Hide(); });
        }
    }
}
