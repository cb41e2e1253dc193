using System.Windows.Forms;

namespace VideoStream
{
    /// <summary>
    /// Window that shows a logger's live video: the player draws into the panel whose handle
    /// panelHandle hands out. Closing it by the user only hides it, so the logger that owns the
    /// player can show it again.
    /// </summary>
    public class VideoStream : Form
    {
        private Panel _panel;

        public VideoStream()
        {
            _panel = new Panel();
            _panel.Dock = DockStyle.Fill;
            _panel.BackColor = System.Drawing.Color.Black;
            ClientSize = new System.Drawing.Size(640, 480);
            Controls.Add(_panel);
            Text = "Video";
            FormClosing += new FormClosingEventHandler(VideoStream_FormClosing);
        }

        /// <summary>
        /// Handle of the panel the video is drawn into (created on first use, also while hidden).
        /// </summary>
        public System.IntPtr panelHandle
        {
            get { return _panel.Handle; }
        }

        private void VideoStream_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (e.CloseReason == CloseReason.UserClosing)
            {
                e.Cancel = true;
                Hide();
            }
        }
    }
}
