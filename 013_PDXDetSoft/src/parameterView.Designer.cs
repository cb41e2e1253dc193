namespace PD_X_DetSoft
{
    internal partial class parameterView
    {
        private System.ComponentModel.IContainer components = null;

        private System.Windows.Forms.Panel parameterViewPanel;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.parameterViewPanel = new System.Windows.Forms.Panel();
            this.SuspendLayout();
            // 
            // parameterViewPanel
            // 
            this.parameterViewPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.parameterViewPanel.Location = new System.Drawing.Point(0, 0);
            this.parameterViewPanel.Name = "parameterViewPanel";
            this.parameterViewPanel.Size = new System.Drawing.Size(360, 571);
            this.parameterViewPanel.TabIndex = 0;
            // 
            // parameterView
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(360, 571);
            this.Controls.Add(this.parameterViewPanel);
            this.Name = "parameterView";
            this.Text = "parameterView";
            this.Load += new System.EventHandler(this.parameterView_Load);
            this.ResumeLayout(false);
        }
    }
}
