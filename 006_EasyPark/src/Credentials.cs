using System;
using System.Windows.Forms;

namespace EasyPark
{
    /// <summary>
    /// Asks for the EasyPark sign-in. dirty tells whether the user changed the name or the
    /// password after the dialog opened; the values set before ShowDialog do not count.
    /// </summary>
    public partial class Credentials : Form
    {
        public bool dirty { get; private set; }

        public string Username
        {
            get { return textBoxUsername.Text; }
            set { textBoxUsername.Text = value; }
        }

        public string Password
        {
            get { return textBoxPassword.Text; }
            set { textBoxPassword.Text = value; }
        }

        public bool bPersistant
        {
            get { return checkBoxPersistant.Checked; }
            set { checkBoxPersistant.Checked = value; }
        }

        public Credentials()
        {
            InitializeComponent();
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            dirty = false;
        }

        private void textBox_TextChanged(object sender, EventArgs e)
        {
            dirty = true;
        }
    }
}
