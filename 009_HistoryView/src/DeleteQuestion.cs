using System;
using System.Drawing;
using System.Windows.Forms;

namespace HistoryView
{
    /// <summary>
    /// Asks what to delete from a dataport: OK for the points from begin to end, Yes for all points,
    /// Cancel for nothing.
    /// </summary>
    public class DeleteQuestion : Form
    {
        public DeleteQuestion(DateTime begin, DateTime end)
        {
            Text = "Delete Points";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MinimizeBox = MaximizeBox = ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            ClientSize = new Size(360, 80);
            Label question = new Label { AutoSize = true, Location = new Point(10, 10), Text = string.Format("Delete the points from {0} to {1}?", begin, end) };
            Button range = new Button { Text = "Delete range", DialogResult = DialogResult.OK, Location = new Point(10, 45), Width = 100 };
            Button all = new Button { Text = "Delete all", DialogResult = DialogResult.Yes, Location = new Point(130, 45), Width = 100 };
            Button cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Location = new Point(250, 45), Width = 100 };
            Controls.AddRange(new Control[] { question, range, all, cancel });
            AcceptButton = range;
            CancelButton = cancel;
        }
    }
}
