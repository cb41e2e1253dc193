namespace MideTec
{
    partial class frmConfigureBS2Modem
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
            this.btnOK = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.lblAPN = new System.Windows.Forms.Label();
            this.tbAPN = new System.Windows.Forms.TextBox();
            this.lblUser = new System.Windows.Forms.Label();
            this.tbUser = new System.Windows.Forms.TextBox();
            this.lblPassword = new System.Windows.Forms.Label();
            this.tbPassword = new System.Windows.Forms.TextBox();
            this.lblSIMPIN = new System.Windows.Forms.Label();
            this.tbSIMPIN = new System.Windows.Forms.TextBox();
            this.cbUsePin = new System.Windows.Forms.CheckBox();
            this.tbOpt = new System.Windows.Forms.TextBox();
            this.lblOpt = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // btnOK
            // 
            this.btnOK.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.btnOK.Location = new System.Drawing.Point(201, 165);
            this.btnOK.Name = "btnOK";
            this.btnOK.Size = new System.Drawing.Size(75, 23);
            this.btnOK.TabIndex = 6;
            this.btnOK.Text = "OK";
            this.btnOK.UseVisualStyleBackColor = true;
            this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
            // 
            // btnCancel
            // 
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Location = new System.Drawing.Point(120, 165);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(75, 23);
            this.btnCancel.TabIndex = 7;
            this.btnCancel.Text = "Cancel";
            this.btnCancel.UseVisualStyleBackColor = true;
            // 
            // lblAPN
            // 
            this.lblAPN.AutoSize = true;
            this.lblAPN.Location = new System.Drawing.Point(82, 15);
            this.lblAPN.Name = "lblAPN";
            this.lblAPN.Size = new System.Drawing.Size(35, 13);
            this.lblAPN.TabIndex = 2;
            this.lblAPN.Text = "label1";
            // 
            // tbAPN
            // 
            this.tbAPN.Location = new System.Drawing.Point(123, 12);
            this.tbAPN.MaxLength = 30;
            this.tbAPN.Name = "tbAPN";
            this.tbAPN.Size = new System.Drawing.Size(153, 20);
            this.tbAPN.TabIndex = 0;
            // 
            // lblUser
            // 
            this.lblUser.AutoSize = true;
            this.lblUser.Location = new System.Drawing.Point(82, 41);
            this.lblUser.Name = "lblUser";
            this.lblUser.Size = new System.Drawing.Size(35, 13);
            this.lblUser.TabIndex = 2;
            this.lblUser.Text = "label1";
            // 
            // tbUser
            // 
            this.tbUser.Location = new System.Drawing.Point(123, 38);
            this.tbUser.MaxLength = 10;
            this.tbUser.Name = "tbUser";
            this.tbUser.Size = new System.Drawing.Size(153, 20);
            this.tbUser.TabIndex = 1;
            // 
            // lblPassword
            // 
            this.lblPassword.AutoSize = true;
            this.lblPassword.Location = new System.Drawing.Point(82, 67);
            this.lblPassword.Name = "lblPassword";
            this.lblPassword.Size = new System.Drawing.Size(35, 13);
            this.lblPassword.TabIndex = 2;
            this.lblPassword.Text = "label1";
            // 
            // tbPassword
            // 
            this.tbPassword.Location = new System.Drawing.Point(123, 64);
            this.tbPassword.MaxLength = 10;
            this.tbPassword.Name = "tbPassword";
            this.tbPassword.Size = new System.Drawing.Size(153, 20);
            this.tbPassword.TabIndex = 2;
            // 
            // lblSIMPIN
            // 
            this.lblSIMPIN.AutoSize = true;
            this.lblSIMPIN.Location = new System.Drawing.Point(82, 142);
            this.lblSIMPIN.Name = "lblSIMPIN";
            this.lblSIMPIN.Size = new System.Drawing.Size(35, 13);
            this.lblSIMPIN.TabIndex = 2;
            this.lblSIMPIN.Text = "label1";
            // 
            // tbSIMPIN
            // 
            this.tbSIMPIN.Location = new System.Drawing.Point(123, 139);
            this.tbSIMPIN.Name = "tbSIMPIN";
            this.tbSIMPIN.Size = new System.Drawing.Size(153, 20);
            this.tbSIMPIN.TabIndex = 5;
            // 
            // cbUsePin
            // 
            this.cbUsePin.AutoSize = true;
            this.cbUsePin.Location = new System.Drawing.Point(123, 116);
            this.cbUsePin.Name = "cbUsePin";
            this.cbUsePin.Size = new System.Drawing.Size(80, 17);
            this.cbUsePin.TabIndex = 4;
            this.cbUsePin.Text = "checkBox1";
            this.cbUsePin.UseVisualStyleBackColor = true;
            this.cbUsePin.CheckedChanged += new System.EventHandler(this.cbUsePin_CheckedChanged);
            // 
            // tbOpt
            // 
            this.tbOpt.Location = new System.Drawing.Point(123, 90);
            this.tbOpt.MaxLength = 32;
            this.tbOpt.Name = "tbOpt";
            this.tbOpt.Size = new System.Drawing.Size(153, 20);
            this.tbOpt.TabIndex = 3;
            // 
            // lblOpt
            // 
            this.lblOpt.AutoSize = true;
            this.lblOpt.Location = new System.Drawing.Point(82, 93);
            this.lblOpt.Name = "lblOpt";
            this.lblOpt.Size = new System.Drawing.Size(35, 13);
            this.lblOpt.TabIndex = 2;
            this.lblOpt.Text = "label1";
            // 
            // frmConfigureBS2Modem
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(303, 207);
            this.Controls.Add(this.cbUsePin);
            this.Controls.Add(this.tbSIMPIN);
            this.Controls.Add(this.lblSIMPIN);
            this.Controls.Add(this.tbOpt);
            this.Controls.Add(this.tbPassword);
            this.Controls.Add(this.lblOpt);
            this.Controls.Add(this.lblPassword);
            this.Controls.Add(this.tbUser);
            this.Controls.Add(this.lblUser);
            this.Controls.Add(this.tbAPN);
            this.Controls.Add(this.lblAPN);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.btnOK);
            this.Name = "frmConfigureBS2Modem";
            this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
            this.Text = "frmConfigureBS2Modem";
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private System.Windows.Forms.Button btnOK;
        private System.Windows.Forms.Button btnCancel;
        private System.Windows.Forms.Label lblAPN;
        private System.Windows.Forms.TextBox tbAPN;
        private System.Windows.Forms.Label lblUser;
        private System.Windows.Forms.TextBox tbUser;
        private System.Windows.Forms.Label lblPassword;
        private System.Windows.Forms.TextBox tbPassword;
        private System.Windows.Forms.Label lblSIMPIN;
        private System.Windows.Forms.TextBox tbSIMPIN;
        private System.Windows.Forms.CheckBox cbUsePin;
        private System.Windows.Forms.TextBox tbOpt;
        private System.Windows.Forms.Label lblOpt;
    }
}
