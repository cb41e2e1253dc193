namespace PD_X_DetSoft
{
    internal partial class PodEigenschaften
    {
        private System.Windows.Forms.RichTextBox richTextBox1;

        private void InitializeComponent()
        {
            this.richTextBox1 = new System.Windows.Forms.RichTextBox();
            this.SuspendLayout();
            // 
            // richTextBox1
            // 
            this.richTextBox1.Location = new System.Drawing.Point(12, 12);
            this.richTextBox1.Name = "richTextBox1";
            this.richTextBox1.Size = new System.Drawing.Size(314, 296);
            this.richTextBox1.TabIndex = 0;
            this.richTextBox1.Text = "";
            // 
            // PodEigenschaften
            // 
            this.ClientSize = new System.Drawing.Size(338, 320);
            this.Controls.Add(this.richTextBox1);
            this.Name = "PodEigenschaften";
            this.Load += new System.EventHandler(this.PodEigenschaften_Load_1);
            this.ResumeLayout(false);
        }
    }
}
