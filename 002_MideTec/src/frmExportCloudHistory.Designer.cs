namespace MideTec
{
    /// <summary>
    /// Exports history from chosen dataports in chosen timeframe
    /// </summary>
    partial class frmExportCloudHistory
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.gbSelectDetector = new System.Windows.Forms.GroupBox();
            this.clbDetectorList = new System.Windows.Forms.CheckedListBox();
            this.gbSelectPeriod = new System.Windows.Forms.GroupBox();
            this.cbFractionalPeriodsAllowed = new System.Windows.Forms.CheckBox();
            this.lblTo = new System.Windows.Forms.Label();
            this.lblFrom = new System.Windows.Forms.Label();
            this.btnCustomizeTo = new System.Windows.Forms.Button();
            this.btnCustomizeFrom = new System.Windows.Forms.Button();
            this.tbEndDate = new System.Windows.Forms.TextBox();
            this.tbBeginDate = new System.Windows.Forms.TextBox();
            this.rbCustom = new System.Windows.Forms.RadioButton();
            this.rbLastMonth = new System.Windows.Forms.RadioButton();
            this.rbLastWeek = new System.Windows.Forms.RadioButton();
            this.rbLastDay = new System.Windows.Forms.RadioButton();
            this.gbSelectDest = new System.Windows.Forms.GroupBox();
            this.lblFullPath = new System.Windows.Forms.Label();
            this.btnChangeDirectory = new System.Windows.Forms.Button();
            this.tbFullPath = new System.Windows.Forms.TextBox();
            this.btnExport = new System.Windows.Forms.Button();
            this.button2 = new System.Windows.Forms.Button();
            this.hpCloudExport = new System.Windows.Forms.HelpProvider();
            this.gbSelectDetector.SuspendLayout();
            this.gbSelectPeriod.SuspendLayout();
            this.gbSelectDest.SuspendLayout();
            this.SuspendLayout();
            // 
            // gbSelectDetector
            // 
            this.gbSelectDetector.Controls.Add(this.clbDetectorList);
            this.gbSelectDetector.Location = new System.Drawing.Point(13, 13);
            this.gbSelectDetector.Name = "gbSelectDetector";
            this.gbSelectDetector.Size = new System.Drawing.Size(273, 189);
            this.gbSelectDetector.TabIndex = 0;
            this.gbSelectDetector.TabStop = false;
            this.gbSelectDetector.Text = "Select detector";
            // 
            // clbDetectorList
            // 
            this.clbDetectorList.CheckOnClick = true;
            this.clbDetectorList.FormattingEnabled = true;
            this.clbDetectorList.Location = new System.Drawing.Point(6, 19);
            this.clbDetectorList.Name = "clbDetectorList";
            this.clbDetectorList.Size = new System.Drawing.Size(261, 154);
            this.clbDetectorList.TabIndex = 0;
            this.clbDetectorList.ItemCheck += new System.Windows.Forms.ItemCheckEventHandler(this.clbDetectorList_ItemCheck);
            //
            // gbSelectPeriod
            //
            this.gbSelectPeriod.Controls.Add(this.cbFractionalPeriodsAllowed);
            this.gbSelectPeriod.Controls.Add(this.lblTo);
            this.gbSelectPeriod.Controls.Add(this.lblFrom);
            this.gbSelectPeriod.Controls.Add(this.btnCustomizeTo);
            this.gbSelectPeriod.Controls.Add(this.btnCustomizeFrom);
            this.gbSelectPeriod.Controls.Add(this.tbEndDate);
            this.gbSelectPeriod.Controls.Add(this.tbBeginDate);
            this.gbSelectPeriod.Controls.Add(this.rbCustom);
            this.gbSelectPeriod.Controls.Add(this.rbLastMonth);
            this.gbSelectPeriod.Controls.Add(this.rbLastWeek);
            this.gbSelectPeriod.Controls.Add(this.rbLastDay);
            this.gbSelectPeriod.Location = new System.Drawing.Point(293, 13);
            this.gbSelectPeriod.Name = "gbSelectPeriod";
            this.gbSelectPeriod.Size = new System.Drawing.Size(302, 189);
            this.gbSelectPeriod.TabIndex = 1;
            this.gbSelectPeriod.TabStop = false;
            this.gbSelectPeriod.Text = "Select period";
            // 
            // cbFractionalPeriodsAllowed
            // 
            this.cbFractionalPeriodsAllowed.AutoSize = true;
            this.cbFractionalPeriodsAllowed.Location = new System.Drawing.Point(177, 20);
            this.cbFractionalPeriodsAllowed.Name = "cbFractionalPeriodsAllowed";
            this.cbFractionalPeriodsAllowed.Size = new System.Drawing.Size(118, 17);
            this.cbFractionalPeriodsAllowed.TabIndex = 8;
            this.cbFractionalPeriodsAllowed.Text = "allow partial periods";
            this.cbFractionalPeriodsAllowed.UseVisualStyleBackColor = true;
            this.cbFractionalPeriodsAllowed.CheckedChanged += new System.EventHandler(this.cbFractionalPeriodsAllowed_CheckedChanged);
            // 
            // lblTo
            // 
            this.lblTo.AutoSize = true;
            this.lblTo.Location = new System.Drawing.Point(25, 139);
            this.lblTo.Name = "lblTo";
            this.lblTo.Size = new System.Drawing.Size(23, 13);
            this.lblTo.TabIndex = 4;
            this.lblTo.Text = "To:";
            // 
            // lblFrom
            // 
            this.lblFrom.AutoSize = true;
            this.lblFrom.Location = new System.Drawing.Point(15, 114);
            this.lblFrom.Name = "lblFrom";
            this.lblFrom.Size = new System.Drawing.Size(33, 13);
            this.lblFrom.TabIndex = 3;
            this.lblFrom.Text = "From:";
            // 
            // btnCustomizeTo
            // 
            this.btnCustomizeTo.Location = new System.Drawing.Point(227, 135);
            this.btnCustomizeTo.Name = "btnCustomizeTo";
            this.btnCustomizeTo.Size = new System.Drawing.Size(30, 20);
            this.btnCustomizeTo.TabIndex = 7;
            this.btnCustomizeTo.Text = "...";
            this.btnCustomizeTo.UseVisualStyleBackColor = true;
            this.btnCustomizeTo.Click += new System.EventHandler(this.btnCustomizeTo_Click);
            // 
            // btnCustomizeFrom
            // 
            this.btnCustomizeFrom.Location = new System.Drawing.Point(227, 109);
            this.btnCustomizeFrom.Name = "btnCustomizeFrom";
            this.btnCustomizeFrom.Size = new System.Drawing.Size(30, 20);
            this.btnCustomizeFrom.TabIndex = 5;
            this.btnCustomizeFrom.Text = "...";
            this.btnCustomizeFrom.UseVisualStyleBackColor = true;
            this.btnCustomizeFrom.Click += new System.EventHandler(this.btnCustomizeFrom_Click);
            // 
            // tbEndDate
            // 
            this.tbEndDate.Location = new System.Drawing.Point(54, 137);
            this.tbEndDate.Name = "tbEndDate";
            this.tbEndDate.Size = new System.Drawing.Size(167, 20);
            this.tbEndDate.TabIndex = 6;
            // 
            // tbBeginDate
            // 
            this.tbBeginDate.Location = new System.Drawing.Point(54, 111);
            this.tbBeginDate.Name = "tbBeginDate";
            this.tbBeginDate.Size = new System.Drawing.Size(167, 20);
            this.tbBeginDate.TabIndex = 4;
            //
            // rbCustom
            //
            this.rbCustom.AutoSize = true;
            this.rbCustom.Location = new System.Drawing.Point(16, 88);
            this.rbCustom.Name = "rbCustom";
            this.rbCustom.Size = new System.Drawing.Size(60, 17);
            this.rbCustom.TabIndex = 3;
            this.rbCustom.TabStop = true;
            this.rbCustom.Text = "Custom";
            this.rbCustom.UseVisualStyleBackColor = true;
            //
            // rbLastMonth
            //
            this.rbLastMonth.AutoSize = true;
            this.rbLastMonth.Location = new System.Drawing.Point(16, 65);
            this.rbLastMonth.Name = "rbLastMonth";
            this.rbLastMonth.Size = new System.Drawing.Size(77, 17);
            this.rbLastMonth.TabIndex = 2;
            this.rbLastMonth.TabStop = true;
            this.rbLastMonth.Text = "Last month";
            this.rbLastMonth.UseVisualStyleBackColor = true;
            this.rbLastMonth.CheckedChanged += new System.EventHandler(this.rbLastMonth_CheckedChanged);
            //
            // rbLastWeek
            //
            this.rbLastWeek.AutoSize = true;
            this.rbLastWeek.Location = new System.Drawing.Point(16, 42);
            this.rbLastWeek.Name = "rbLastWeek";
            this.rbLastWeek.Size = new System.Drawing.Size(79, 17);
            this.rbLastWeek.TabIndex = 1;
            this.rbLastWeek.TabStop = true;
            this.rbLastWeek.Text = "Last 7 days";
            this.rbLastWeek.UseVisualStyleBackColor = true;
            this.rbLastWeek.CheckedChanged += new System.EventHandler(this.rbLastWeek_CheckedChanged);
            //
            // rbLastDay
            //
            this.rbLastDay.AutoSize = true;
            this.rbLastDay.Location = new System.Drawing.Point(16, 19);
            this.rbLastDay.Name = "rbLastDay";
            this.rbLastDay.Size = new System.Drawing.Size(89, 17);
            this.rbLastDay.TabIndex = 0;
            this.rbLastDay.TabStop = true;
            this.rbLastDay.Text = "Last 24 hours";
            this.rbLastDay.UseVisualStyleBackColor = true;
            this.rbLastDay.CheckedChanged += new System.EventHandler(this.rbLastDay_CheckedChanged);
            // 
            // gbSelectDest
            // 
            this.gbSelectDest.Controls.Add(this.lblFullPath);
            this.gbSelectDest.Controls.Add(this.btnChangeDirectory);
            this.gbSelectDest.Controls.Add(this.tbFullPath);
            this.gbSelectDest.Location = new System.Drawing.Point(19, 208);
            this.gbSelectDest.Name = "gbSelectDest";
            this.gbSelectDest.Size = new System.Drawing.Size(576, 62);
            this.gbSelectDest.TabIndex = 2;
            this.gbSelectDest.TabStop = false;
            this.gbSelectDest.Text = "Select destination";
            // 
            // lblFullPath
            // 
            this.lblFullPath.AutoSize = true;
            this.lblFullPath.Location = new System.Drawing.Point(7, 24);
            this.lblFullPath.Name = "lblFullPath";
            this.lblFullPath.Size = new System.Drawing.Size(50, 13);
            this.lblFullPath.TabIndex = 2;
            this.lblFullPath.Text = "Full path:";
            // 
            // btnChangeDirectory
            // 
            this.btnChangeDirectory.Location = new System.Drawing.Point(537, 19);
            this.btnChangeDirectory.Name = "btnChangeDirectory";
            this.btnChangeDirectory.Size = new System.Drawing.Size(33, 23);
            this.btnChangeDirectory.TabIndex = 1;
            this.btnChangeDirectory.Text = "...";
            this.btnChangeDirectory.UseVisualStyleBackColor = true;
            this.btnChangeDirectory.Click += new System.EventHandler(this.btnChangeDirectory_Click);
            // 
            // tbFullPath
            // 
            this.tbFullPath.Location = new System.Drawing.Point(63, 21);
            this.tbFullPath.Name = "tbFullPath";
            this.tbFullPath.Size = new System.Drawing.Size(468, 20);
            this.tbFullPath.TabIndex = 0;
            // 
            // btnExport
            // 
            this.btnExport.Location = new System.Drawing.Point(439, 276);
            this.btnExport.Name = "btnExport";
            this.btnExport.Size = new System.Drawing.Size(75, 23);
            this.btnExport.TabIndex = 3;
            this.btnExport.Text = "Export";
            this.btnExport.UseVisualStyleBackColor = true;
            this.btnExport.Click += new System.EventHandler(this.btnExport_Click);
            // 
            // button2
            // 
            this.button2.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.button2.Location = new System.Drawing.Point(520, 276);
            this.button2.Name = "button2";
            this.button2.Size = new System.Drawing.Size(75, 23);
            this.button2.TabIndex = 4;
            this.button2.Text = "Cancel";
            this.button2.UseVisualStyleBackColor = true;
            // 
            // hpCloudExport
            // 
            this.hpCloudExport.HelpNamespace = "Help\\DetSoftHP_en-US.chm";
            // 
            // frmExportCloudHistory
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(612, 313);
            this.Controls.Add(this.button2);
            this.Controls.Add(this.btnExport);
            this.Controls.Add(this.gbSelectDest);
            this.Controls.Add(this.gbSelectPeriod);
            this.Controls.Add(this.gbSelectDetector);
            this.Name = "frmExportCloudHistory";
            this.Text = "ExportCloudHistory";
            this.gbSelectDetector.ResumeLayout(false);
            this.gbSelectPeriod.ResumeLayout(false);
            this.gbSelectPeriod.PerformLayout();
            this.gbSelectDest.ResumeLayout(false);
            this.gbSelectDest.PerformLayout();
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.GroupBox gbSelectDetector;
        private System.Windows.Forms.CheckedListBox clbDetectorList;
        private System.Windows.Forms.GroupBox gbSelectPeriod;
        private System.Windows.Forms.Label lblTo;
        private System.Windows.Forms.Label lblFrom;
        private System.Windows.Forms.Button btnCustomizeTo;
        private System.Windows.Forms.Button btnCustomizeFrom;
        private System.Windows.Forms.TextBox tbEndDate;
        private System.Windows.Forms.TextBox tbBeginDate;
        private System.Windows.Forms.RadioButton rbCustom;
        private System.Windows.Forms.RadioButton rbLastMonth;
        private System.Windows.Forms.RadioButton rbLastWeek;
        private System.Windows.Forms.RadioButton rbLastDay;
        private System.Windows.Forms.GroupBox gbSelectDest;
        private System.Windows.Forms.Label lblFullPath;
        private System.Windows.Forms.Button btnChangeDirectory;
        private System.Windows.Forms.TextBox tbFullPath;
        private System.Windows.Forms.Button btnExport;
        private System.Windows.Forms.Button button2;
        private System.Windows.Forms.HelpProvider hpCloudExport;
        private System.Windows.Forms.CheckBox cbFractionalPeriodsAllowed;
    }
}
