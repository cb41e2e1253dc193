namespace MideTec
{
    partial class CDFWUpdate
    {
        /// <summary>
        /// Erforderliche Designervariable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Verwendete Ressourcen bereinigen.
        /// </summary>
        /// <param name="disposing">True, wenn verwaltete Ressourcen gelöscht werden sollen; andernfalls False.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Vom Windows Form-Designer generierter Code

        /// <summary>
        /// Erforderliche Methode für die Designerunterstützung.
        /// Der Inhalt der Methode darf nicht mit dem Code-Editor geändert werden.
        /// </summary>
        private void InitializeComponent()
        {
            this.listViewFTPServer = new System.Windows.Forms.ListView();
            this.dgvPODList = new System.Windows.Forms.DataGridView();
            this.label1 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.btnUploadFTP = new System.Windows.Forms.Button();
            this.btnStart = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.cbCheckUncheckAll = new System.Windows.Forms.CheckBox();
            ((System.ComponentModel.ISupportInitialize)(this.dgvPODList)).BeginInit();
            this.SuspendLayout();
            // 
            // listViewFTPServer
            // 
            this.listViewFTPServer.Location = new System.Drawing.Point(12, 25);
            this.listViewFTPServer.Name = "listViewFTPServer";
            this.listViewFTPServer.Size = new System.Drawing.Size(289, 441);
            this.listViewFTPServer.TabIndex = 0;
            this.listViewFTPServer.UseCompatibleStateImageBehavior = false;
            // 
            // dgvPODList
            // 
            this.dgvPODList.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.dgvPODList.Location = new System.Drawing.Point(389, 25);
            this.dgvPODList.Name = "dgvPODList";
            this.dgvPODList.Size = new System.Drawing.Size(678, 495);
            this.dgvPODList.TabIndex = 1;
            this.dgvPODList.CellContentDoubleClick += new System.Windows.Forms.DataGridViewCellEventHandler(this.dgvPODList_CellContentDoubleClick);
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(386, 9);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(119, 13);
            this.label1.TabIndex = 2;
            this.label1.Text = "Select PODs to update:";
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(12, 9);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(148, 13);
            this.label2.TabIndex = 3;
            this.label2.Text = "Firmware Files on FTP Server:";
            // 
            // btnUploadFTP
            // 
            this.btnUploadFTP.Location = new System.Drawing.Point(12, 500);
            this.btnUploadFTP.Name = "btnUploadFTP";
            this.btnUploadFTP.Size = new System.Drawing.Size(88, 23);
            this.btnUploadFTP.TabIndex = 4;
            this.btnUploadFTP.Text = "Upload to FTP";
            this.btnUploadFTP.UseVisualStyleBackColor = true;
            this.btnUploadFTP.Click += new System.EventHandler(this.btnUploadFTP_Click);
            // 
            // btnStart
            // 
            this.btnStart.Location = new System.Drawing.Point(106, 500);
            this.btnStart.Name = "btnStart";
            this.btnStart.Size = new System.Drawing.Size(96, 23);
            this.btnStart.TabIndex = 5;
            this.btnStart.Text = "Upload to PODs";
            this.btnStart.UseVisualStyleBackColor = true;
            this.btnStart.Click += new System.EventHandler(this.btnStart_Click);
            // 
            // btnCancel
            // 
            this.btnCancel.Location = new System.Drawing.Point(208, 500);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(75, 23);
            this.btnCancel.TabIndex = 6;
            this.btnCancel.Text = "Cancel";
            this.btnCancel.UseVisualStyleBackColor = true;
            // 
            // cbCheckUncheckAll
            // 
            this.cbCheckUncheckAll.AutoSize = true;
            this.cbCheckUncheckAll.Location = new System.Drawing.Point(413, 45);
            this.cbCheckUncheckAll.Name = "cbCheckUncheckAll";
            this.cbCheckUncheckAll.Size = new System.Drawing.Size(15, 14);
            this.cbCheckUncheckAll.TabIndex = 7;
            this.cbCheckUncheckAll.UseVisualStyleBackColor = true;
            // 
            // CDFWUpdate
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(1074, 535);
            this.Controls.Add(this.cbCheckUncheckAll);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.btnStart);
            this.Controls.Add(this.btnUploadFTP);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.dgvPODList);
            this.Controls.Add(this.listViewFTPServer);
            this.Name = "CDFWUpdate";
            this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
            this.Text = "CDFWUpdate";
            this.ResizeEnd += new System.EventHandler(this.CDFWUpdate_ResizeEnd);
            this.Resize += new System.EventHandler(this.CDFWUpdate_Resize);
            ((System.ComponentModel.ISupportInitialize)(this.dgvPODList)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.ListView listViewFTPServer;
        private System.Windows.Forms.DataGridView dgvPODList;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Button btnUploadFTP;
        private System.Windows.Forms.Button btnStart;
        private System.Windows.Forms.Button btnCancel;
        private System.Windows.Forms.CheckBox cbCheckUncheckAll;
    }
}
