using System.Drawing;
using System.Windows.Forms;

namespace HistoryView
{
    /// <summary>
    /// Dialog to edit a dataport value before it is sent again.
    /// </summary>
    public class frmTextInput : Form
    {
        public TextBox tbDataportValue;

        public frmTextInput()
        {
            Text = "Edit Value";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MinimizeBox = MaximizeBox = ShowInTaskbar = false;
            ClientSize = new Size(420, 70);
            tbDataportValue = new TextBox { Location = new Point(10, 10), Width = 400 };
            Button ok = new Button { Text = "Send", DialogResult = DialogResult.OK, Location = new Point(250, 40) };
            Button cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Location = new Point(335, 40) };
            Controls.AddRange(new Control[] { tbDataportValue, ok, cancel });
            AcceptButton = ok;
            CancelButton = cancel;
        }
    }
}
