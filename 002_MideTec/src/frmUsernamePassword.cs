using System;
using System.Drawing;
using System.Windows.Forms;

namespace MideTec
{
    /// <summary>
    /// Asks for a user name and a password. The two labels, the preset values and the button
    /// captions come from the caller; Username and Password hold the entries after OK.
    /// </summary>
    public class frmUsernamePassword : Form
    {
        private Label lblUsername;
        private Label lblPassword;
        private TextBox tbUsername;
        private TextBox tbPassword;
        private Button btnOK;
        private Button btnCancel;

        public string Username { get { return tbUsername.Text; } }
        public string Password { get { return tbPassword.Text; } }

        public frmUsernamePassword(string usernameLabel, string passwordLabel, string username, string password,
                                   string okText, string cancelText)
        {
            InitializeComponent();
            lblUsername.Text = usernameLabel;
            lblPassword.Text = passwordLabel;
            tbUsername.Text = username;
            tbPassword.Text = password;
            btnOK.Text = okText;
            btnCancel.Text = cancelText;
        }

        private void InitializeComponent()
        {
            this.lblUsername = new Label();
            this.lblPassword = new Label();
            this.tbUsername = new TextBox();
            this.tbPassword = new TextBox();
            this.btnOK = new Button();
            this.btnCancel = new Button();
            this.SuspendLayout();
            this.lblUsername.Location = new Point(12, 12);
            this.lblUsername.AutoSize = true;
            this.lblPassword.Location = new Point(12, 38);
            this.lblPassword.AutoSize = true;
            this.tbUsername.Location = new Point(108, 12);
            this.tbUsername.Size = new Size(180, 20);
            this.tbUsername.TabIndex = 0;
            this.tbPassword.Location = new Point(108, 38);
            this.tbPassword.Size = new Size(180, 20);
            this.tbPassword.TabIndex = 1;
            this.tbPassword.UseSystemPasswordChar = true;
            this.btnOK.DialogResult = DialogResult.OK;
            this.btnOK.Location = new Point(132, 70);
            this.btnOK.Size = new Size(75, 23);
            this.btnOK.TabIndex = 2;
            this.btnCancel.DialogResult = DialogResult.Cancel;
            this.btnCancel.Location = new Point(213, 70);
            this.btnCancel.Size = new Size(75, 23);
            this.btnCancel.TabIndex = 3;
            this.AcceptButton = this.btnOK;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new Size(300, 105);
            this.Controls.Add(this.lblUsername);
            this.Controls.Add(this.lblPassword);
            this.Controls.Add(this.tbUsername);
            this.Controls.Add(this.tbPassword);
            this.Controls.Add(this.btnOK);
            this.Controls.Add(this.btnCancel);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "frmUsernamePassword";
            this.StartPosition = FormStartPosition.CenterParent;
            this.ResumeLayout(false);
        }
    }
}
