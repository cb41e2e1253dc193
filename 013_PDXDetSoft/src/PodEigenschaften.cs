/*
 * A small window that shows a caption and a growing block of text. setCaption sets the window
 * title, and addData appends text to the rich text box without clearing what is already there.
 */
using System;
using System.Windows.Forms;

namespace PD_X_DetSoft
{
    internal partial class PodEigenschaften : Form
    {
        public PodEigenschaften()
        {
            InitializeComponent();
        }

        private void PodEigenschaften_Load(object sender, EventArgs e)
        {
        }

        public void setCaption(string txt)
        {
            this.Text = txt;
        }

        public void addData(string txt)
        {
            this.richTextBox1.AppendText(txt);
        }

        private void PodEigenschaften_Load_1(object sender, EventArgs e)
        {

        }
    }
}
