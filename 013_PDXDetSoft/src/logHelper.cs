using System;
using System.Text;
using System.Windows.Forms;

namespace PD_X_DetSoft
{
    /// <summary>
    /// A plain log window (the poller's "ComLogger" shows every telegram in it), and the byte
    /// formatting the log files share.
    /// </summary>
    internal class logHelper : Form
    {
        private TextBox box;

        public logHelper(string name)
        {
            box = new TextBox();
            box.Dock = DockStyle.Fill;
            box.Multiline = true;
            box.ReadOnly = true;
            box.ScrollBars = ScrollBars.Both;
            box.WordWrap = false;
            box.Font = new System.Drawing.Font(System.Drawing.FontFamily.GenericMonospace, 8F);
            Controls.Add(box);
            ClientSize = new System.Drawing.Size(700, 400);
            Text = name;
        }

        /// <summary>
        /// Called from the polling thread: the line is passed to the window's own thread.
        /// </summary>
        public void print(string message, byte[] data)
        {
            string line = DateTime.Now.ToString("HH:mm:ss.fff") + " " + message;
            if (data != null)
                line += " " + byteArr2Str(data, ' ');
            try
            {
                if (!IsDisposed && IsHandleCreated)
                    BeginInvoke(new MethodInvoker(delegate () { box.AppendText(line + Environment.NewLine); }));
            }
            catch (ObjectDisposedException) { }
            catch (InvalidOperationException) { }
        }

        /// <summary>
        /// Each byte as 0xHH followed by sep, e.g. {0x10, 0xE5} with ';' gives "0x10;0xE5;".
        /// </summary>
        public static string byteArr2Str(byte[] data, char sep)
        {
            StringBuilder sb = new StringBuilder();
            if (data != null)
                foreach (byte b in data)
                    sb.Append("0x").Append(b.ToString("X2")).Append(sep);
            return sb.ToString();
        }

        /// <summary>
        /// Each byte as a decimal number followed by sep, e.g. {16, 229} with ';' gives "16;229;".
        /// </summary>
        public static string byteArr2DecStr(byte[] data, char sep)
        {
            StringBuilder sb = new StringBuilder();
            if (data != null)
                foreach (byte b in data)
                    sb.Append(b).Append(sep);
            return sb.ToString();
        }
    }
}
