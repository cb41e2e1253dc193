/*
 * A window that shows a running text log in a rich text box, titled with a resource string
 * followed by the topic it was opened with. On load, the box is reset to a resource message.
 * Callers can append text, append a line, remove the last line or clear the box. Each of those
 * methods checks InvokeRequired and, off the UI thread, re-runs itself through Invoke before
 * touching the control.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace MideTec
{
    public partial class frmUserFeedback : Form
    {
        private string _topic;
        private bool _addTime;

        public bool AddTime
        {
            get
            {
                return _addTime;
            }
            set
            {
                _addTime = value;
            }
        }

        public frmUserFeedback(string topic)
        {
            InitializeComponent();

            Load += UserFeedback_Load;
            rtbOutput.KeyDown += rtbOutput_KeyDown;

            _topic = topic;
            Localize();
        }

        void rtbOutput_KeyDown(object sender, KeyEventArgs e)
        {
            // Ctrl+C puts the whole log on the clipboard as plain text, not just the current
            // selection.
            if (e.KeyCode == Keys.C && e.Modifiers == Keys.Control)
            {
                Clipboard.Clear();
                Clipboard.SetData(DataFormats.Text, rtbOutput.Text);
            }
        }

        private void Localize()
        {
            Icon = MideTec.Properties.Resources.tbicon;
            Text = MideTec.Properties.Resources.String457 + " " + _topic;
        }

        private void UserFeedback_Load(object sender, EventArgs e)
        {
            rtbOutput.Clear();
            rtbOutput.Text = MideTec.Properties.Resources.String458;
            // Moves the caret to the end of the text so that ScrollToCaret brings the newest text
            // into view.
            rtbOutput.Select(rtbOutput.Text.Length - 1, 0);
            rtbOutput.ScrollToCaret();
        }

        public void AddFeedback(string text)
        {
            // Invoke blocks until the UI thread has run the call, so appends from worker threads
            // land in the order they were made.
            if (rtbOutput.InvokeRequired)
            {
                var D = new AddFeedbackWithDelegate(AddFeedback);
                Invoke(D, new object[] { text });
            }
            else
            {
                rtbOutput.Text += text;
                rtbOutput.Select(rtbOutput.Text.Length, 0);
                rtbOutput.ScrollToCaret();
            }
        }

        public void AddFeedbackWithCRLF(string text)
        {
            AddFeedback(text + Environment.NewLine);
        }

        private delegate void AddFeedbackWithDelegate(string text);

        internal void DeleteMostRecentLine()
        {
            if (rtbOutput.InvokeRequired)
            {
                var D = new DeleteMostRecentLineDelegate(DeleteMostRecentLine);
                Invoke(D);
            }
            else
            {
                int lastLineIndex = rtbOutput.Lines.Length - 1;
                // Cuts the last line's length off the end of Text, keeping its line break, so for
                // "abc⏎de" the last line "de" is two characters and "abc⏎" remains.
                rtbOutput.Text = rtbOutput.Text.Remove(rtbOutput.Text.Length - rtbOutput.Lines[lastLineIndex].Length);
                // Math.Max keeps the selection start at zero or above when the remaining text is
                // empty.
                rtbOutput.Select(Math.Max(0, rtbOutput.Text.Length - 1), 0);
                rtbOutput.ScrollToCaret();
            }
        }

        private delegate void DeleteMostRecentLineDelegate();

        private string TextWithDate(string text)
        {
            if (_addTime)
            {
                return "[" + DateTime.Now.ToShortTimeString() + "] " + text;
            }
            else
            {
                return text;
            }
        }

        public void Clear()
        {
            if (rtbOutput.InvokeRequired)
            {
                var D = new ClearDelegate(Clear);
                Invoke(D);
            }
            else
            {
                rtbOutput.Clear();
            }
        }

        private delegate void ClearDelegate();
    }
}
