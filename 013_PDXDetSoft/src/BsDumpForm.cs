using System;
using System.Windows.Forms;

namespace PD_X_DetSoft
{
    /// <summary>
    /// Shows the rows of a base station's RF-queue dump; Save hands them to the dump's log file.
    /// </summary>
    internal class BsDumpForm : Form
    {
        public event Event_OnSave onSave;
        private ListView list;
        private Label label;

        public BsDumpForm()
        {
            list = new ListView();
            list.Dock = DockStyle.Fill;
            list.View = View.Details;
            list.FullRowSelect = true;
            label = new Label();
            label.Dock = DockStyle.Fill;
            Button save = new Button();
            save.Text = "Save";
            save.Dock = DockStyle.Right;
            save.Click += delegate (object sender, EventArgs e) { if (onSave != null) onSave(); };
            Panel bottom = new Panel();
            bottom.Dock = DockStyle.Bottom;
            bottom.Height = 26;
            bottom.Controls.Add(label);
            bottom.Controls.Add(save);
            Controls.Add(list);
            Controls.Add(bottom);
            ClientSize = new System.Drawing.Size(800, 500);
            Text = "RF queue";
        }

        /// <summary>
        /// One column per caption up to the first empty one.
        /// </summary>
        public void setCaptions(string[] captions)
        {
            foreach (string c in captions)
            {
                if (c == null)
                    break;
                list.Columns.Add(c, 60);
            }
        }

        public void addLine(string[] cells)
        {
            list.Items.Add(new ListViewItem(cells));
        }

        public void setLable(string txt)
        {
            label.Text = txt;
        }
    }
}
