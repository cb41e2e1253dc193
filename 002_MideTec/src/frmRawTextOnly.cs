using System.Drawing;
using System.Windows.Forms;

namespace MideTec
{
    /// <summary>
    /// Shows a text, such as raw JSON messages, read-only in one scrollable box.
    /// </summary>
    public class frmRawTextOnly : Form
    {
        public TextBox tbRawJson;

        public frmRawTextOnly()
        {
            InitializeComponent();
        }

        private void InitializeComponent()
        {
            this.tbRawJson = new TextBox();
            this.SuspendLayout();
            this.tbRawJson.Dock = DockStyle.Fill;
            this.tbRawJson.Multiline = true;
            this.tbRawJson.ReadOnly = true;
            this.tbRawJson.ScrollBars = ScrollBars.Both;
            this.tbRawJson.WordWrap = false;
            this.tbRawJson.Font = new Font(FontFamily.GenericMonospace, 9F);
            this.ClientSize = new Size(600, 400);
            this.Controls.Add(this.tbRawJson);
            this.Name = "frmRawTextOnly";
            this.ResumeLayout(false);
        }
    }
}
