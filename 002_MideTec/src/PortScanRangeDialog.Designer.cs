namespace MideTec
{
    partial class PortScanRangeDialog
    {
        private System.ComponentModel.IContainer components = null;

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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(PortScanRangeDialog));
            this.buttonOK = new System.Windows.Forms.Button();
            this.buttonCancel = new System.Windows.Forms.Button();
            this.label1 = new System.Windows.Forms.Label();
            this.tbFirstID = new System.Windows.Forms.TextBox();
            this.tbIDRange = new System.Windows.Forms.TextBox();
            this.tbLastID = new System.Windows.Forms.TextBox();
            this.label3 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.buttonDefault = new System.Windows.Forms.Button();
            this.tbInstructions = new System.Windows.Forms.TextBox();
            this.SuspendLayout();
            // 
            // buttonOK
            // 
            this.buttonOK.DialogResult = System.Windows.Forms.DialogResult.OK;
            resources.ApplyResources(this.buttonOK, "buttonOK");
            this.buttonOK.Name = "buttonOK";
            this.buttonOK.Text = global::MideTec.Properties.Resources.String102;
            this.buttonOK.UseVisualStyleBackColor = true;
            this.buttonOK.Click += new System.EventHandler(this.buttonOK_Click);
            // 
            // buttonCancel
            // 
            this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            resources.ApplyResources(this.buttonCancel, "buttonCancel");
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.Text = global::MideTec.Properties.Resources.String101;
            this.buttonCancel.UseVisualStyleBackColor = true;
            this.buttonCancel.Click += new System.EventHandler(this.buttonCancel_Click);
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            // 
            // tbFirstID
            // 
            resources.ApplyResources(this.tbFirstID, "tbFirstID");
            this.tbFirstID.Name = "tbFirstID";
            // 
            // tbIDRange
            // 
            resources.ApplyResources(this.tbIDRange, "tbIDRange");
            this.tbIDRange.Name = "tbIDRange";
            // 
            // tbLastID
            // 
            resources.ApplyResources(this.tbLastID, "tbLastID");
            this.tbLastID.Name = "tbLastID";
            // 
            // label3
            // 
            resources.ApplyResources(this.label3, "label3");
            this.label3.Name = "label3";
            // 
            // label2
            // 
            resources.ApplyResources(this.label2, "label2");
            this.label2.Name = "label2";
            // 
            // buttonDefault
            // 
            resources.ApplyResources(this.buttonDefault, "buttonDefault");
            this.buttonDefault.Name = "buttonDefault";
            this.buttonDefault.Text = global::MideTec.Properties.Resources.String710;
            this.buttonDefault.UseVisualStyleBackColor = true;
            this.buttonDefault.Click += new System.EventHandler(this.buttonDefault_Click);
            // 
            // tbInstructions
            // 
            this.tbInstructions.BorderStyle = System.Windows.Forms.BorderStyle.None;
            resources.ApplyResources(this.tbInstructions, "tbInstructions");
            this.tbInstructions.Name = "tbInstructions";
            this.tbInstructions.ReadOnly = true;
            // 
            // PortScanRangeDialog
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.tbInstructions);
            this.Controls.Add(this.tbLastID);
            this.Controls.Add(this.tbIDRange);
            this.Controls.Add(this.tbFirstID);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.buttonDefault);
            this.Controls.Add(this.buttonCancel);
            this.Controls.Add(this.buttonOK);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
            this.Name = "PortScanRangeDialog";
            this.Load += new System.EventHandler(this.PortScanRangeDialog_Load);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private System.Windows.Forms.Button buttonOK;
        private System.Windows.Forms.Button buttonCancel;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.TextBox tbFirstID;
        private System.Windows.Forms.TextBox tbIDRange;
        private System.Windows.Forms.TextBox tbLastID;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Button buttonDefault;
        private System.Windows.Forms.TextBox tbInstructions;
    }
}
