namespace MideTec
{
    partial class propertiesDetector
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(propertiesDetector));
            this.label1 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.label4 = new System.Windows.Forms.Label();
            this.label5 = new System.Windows.Forms.Label();
            this.label6 = new System.Windows.Forms.Label();
            this.label7 = new System.Windows.Forms.Label();
            this.label8 = new System.Windows.Forms.Label();
            this.label9 = new System.Windows.Forms.Label();
            this.label10 = new System.Windows.Forms.Label();
            this.label11 = new System.Windows.Forms.Label();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.textBoxDetPropNoise = new System.Windows.Forms.TextBox();
            this.label12 = new System.Windows.Forms.Label();
            this.textBoxDetPropSN = new System.Windows.Forms.TextBox();
            this.textBoxDetPropCusID = new System.Windows.Forms.TextBox();
            this.textBoxDetPropHWID = new System.Windows.Forms.TextBox();
            this.textBoxDetPropDevice = new System.Windows.Forms.TextBox();
            this.textBoxDetPropBHV = new System.Windows.Forms.TextBox();
            this.groupBox2 = new System.Windows.Forms.GroupBox();
            this.textBoxDetPropSiteName = new System.Windows.Forms.TextBox();
            this.textBoxDetPropFWRev = new System.Windows.Forms.TextBox();
            this.textBoxDetPropParamPages = new System.Windows.Forms.TextBox();
            this.textBoxDetPropFWV = new System.Windows.Forms.TextBox();
            this.textBoxDetPropPDID = new System.Windows.Forms.TextBox();
            this.textBoxDetPropDetTyp = new System.Windows.Forms.TextBox();
            this.helpProvider1 = new System.Windows.Forms.HelpProvider();
            this.label14 = new System.Windows.Forms.Label();
            this.label15 = new System.Windows.Forms.Label();
            this.label16 = new System.Windows.Forms.Label();
            this.label17 = new System.Windows.Forms.Label();
            this.label18 = new System.Windows.Forms.Label();
            this.tbPacketsSent = new System.Windows.Forms.TextBox();
            this.tbPacketsReceived = new System.Windows.Forms.TextBox();
            this.tbTimeOuts = new System.Windows.Forms.TextBox();
            this.tbChecksumErrors = new System.Windows.Forms.TextBox();
            this.tbCorruptPackets = new System.Windows.Forms.TextBox();
            this.groupBox3 = new System.Windows.Forms.GroupBox();
            this.tbCreateDate = new System.Windows.Forms.TextBox();
            this.label13 = new System.Windows.Forms.Label();
            this.groupBox1.SuspendLayout();
            this.groupBox2.SuspendLayout();
            this.groupBox3.SuspendLayout();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.AllowDrop = true;
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            // 
            // label2
            // 
            this.label2.AllowDrop = true;
            resources.ApplyResources(this.label2, "label2");
            this.label2.Name = "label2";
            // 
            // label3
            // 
            this.label3.AllowDrop = true;
            resources.ApplyResources(this.label3, "label3");
            this.label3.Name = "label3";
            // 
            // label4
            // 
            this.label4.AllowDrop = true;
            resources.ApplyResources(this.label4, "label4");
            this.label4.Name = "label4";
            // 
            // label5
            // 
            this.label5.AllowDrop = true;
            resources.ApplyResources(this.label5, "label5");
            this.label5.Name = "label5";
            // 
            // label6
            // 
            this.label6.AllowDrop = true;
            resources.ApplyResources(this.label6, "label6");
            this.label6.Name = "label6";
            // 
            // label7
            // 
            this.label7.AllowDrop = true;
            resources.ApplyResources(this.label7, "label7");
            this.label7.Name = "label7";
            // 
            // label8
            // 
            this.label8.AllowDrop = true;
            resources.ApplyResources(this.label8, "label8");
            this.label8.Name = "label8";
            // 
            // label9
            // 
            this.label9.AllowDrop = true;
            resources.ApplyResources(this.label9, "label9");
            this.label9.Name = "label9";
            // 
            // label10
            // 
            this.label10.AllowDrop = true;
            resources.ApplyResources(this.label10, "label10");
            this.label10.Name = "label10";
            // 
            // label11
            // 
            this.label11.AllowDrop = true;
            resources.ApplyResources(this.label11, "label11");
            this.label11.Name = "label11";
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.textBoxDetPropNoise);
            this.groupBox1.Controls.Add(this.label12);
            this.groupBox1.Controls.Add(this.textBoxDetPropSN);
            this.groupBox1.Controls.Add(this.textBoxDetPropCusID);
            this.groupBox1.Controls.Add(this.textBoxDetPropHWID);
            this.groupBox1.Controls.Add(this.textBoxDetPropDevice);
            this.groupBox1.Controls.Add(this.textBoxDetPropBHV);
            this.groupBox1.Controls.Add(this.label5);
            this.groupBox1.Controls.Add(this.label3);
            this.groupBox1.Controls.Add(this.label1);
            this.groupBox1.Controls.Add(this.label2);
            this.groupBox1.Controls.Add(this.label4);
            resources.ApplyResources(this.groupBox1, "groupBox1");
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.TabStop = false;
            // 
            // textBoxDetPropNoise
            // 
            this.textBoxDetPropNoise.AllowDrop = true;
            resources.ApplyResources(this.textBoxDetPropNoise, "textBoxDetPropNoise");
            this.textBoxDetPropNoise.Name = "textBoxDetPropNoise";
            this.textBoxDetPropNoise.ReadOnly = true;
            // 
            // label12
            // 
            this.label12.AllowDrop = true;
            resources.ApplyResources(this.label12, "label12");
            this.label12.Name = "label12";
            // 
            // textBoxDetPropSN
            // 
            this.textBoxDetPropSN.AllowDrop = true;
            resources.ApplyResources(this.textBoxDetPropSN, "textBoxDetPropSN");
            this.textBoxDetPropSN.Name = "textBoxDetPropSN";
            this.textBoxDetPropSN.ReadOnly = true;
            // 
            // textBoxDetPropCusID
            // 
            this.textBoxDetPropCusID.AllowDrop = true;
            resources.ApplyResources(this.textBoxDetPropCusID, "textBoxDetPropCusID");
            this.textBoxDetPropCusID.Name = "textBoxDetPropCusID";
            this.textBoxDetPropCusID.ReadOnly = true;
            // 
            // textBoxDetPropHWID
            // 
            this.textBoxDetPropHWID.AllowDrop = true;
            resources.ApplyResources(this.textBoxDetPropHWID, "textBoxDetPropHWID");
            this.textBoxDetPropHWID.Name = "textBoxDetPropHWID";
            this.textBoxDetPropHWID.ReadOnly = true;
            // 
            // textBoxDetPropDevice
            // 
            this.textBoxDetPropDevice.AllowDrop = true;
            resources.ApplyResources(this.textBoxDetPropDevice, "textBoxDetPropDevice");
            this.textBoxDetPropDevice.Name = "textBoxDetPropDevice";
            this.textBoxDetPropDevice.ReadOnly = true;
            // 
            // textBoxDetPropBHV
            // 
            this.textBoxDetPropBHV.AllowDrop = true;
            resources.ApplyResources(this.textBoxDetPropBHV, "textBoxDetPropBHV");
            this.textBoxDetPropBHV.Name = "textBoxDetPropBHV";
            this.textBoxDetPropBHV.ReadOnly = true;
            // 
            // groupBox2
            // 
            this.groupBox2.Controls.Add(this.textBoxDetPropSiteName);
            this.groupBox2.Controls.Add(this.textBoxDetPropFWRev);
            this.groupBox2.Controls.Add(this.label11);
            this.groupBox2.Controls.Add(this.textBoxDetPropParamPages);
            this.groupBox2.Controls.Add(this.textBoxDetPropFWV);
            this.groupBox2.Controls.Add(this.label9);
            this.groupBox2.Controls.Add(this.textBoxDetPropPDID);
            this.groupBox2.Controls.Add(this.label7);
            this.groupBox2.Controls.Add(this.textBoxDetPropDetTyp);
            this.groupBox2.Controls.Add(this.label10);
            this.groupBox2.Controls.Add(this.label8);
            this.groupBox2.Controls.Add(this.label6);
            resources.ApplyResources(this.groupBox2, "groupBox2");
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.TabStop = false;
            // 
            // textBoxDetPropSiteName
            // 
            this.textBoxDetPropSiteName.AllowDrop = true;
            resources.ApplyResources(this.textBoxDetPropSiteName, "textBoxDetPropSiteName");
            this.textBoxDetPropSiteName.Name = "textBoxDetPropSiteName";
            this.textBoxDetPropSiteName.KeyDown += new System.Windows.Forms.KeyEventHandler(this.textBoxDetPropSiteName_KeyDown);
            // 
            // textBoxDetPropFWRev
            // 
            this.textBoxDetPropFWRev.AllowDrop = true;
            resources.ApplyResources(this.textBoxDetPropFWRev, "textBoxDetPropFWRev");
            this.textBoxDetPropFWRev.Name = "textBoxDetPropFWRev";
            this.textBoxDetPropFWRev.ReadOnly = true;
            // 
            // textBoxDetPropParamPages
            // 
            this.textBoxDetPropParamPages.AllowDrop = true;
            resources.ApplyResources(this.textBoxDetPropParamPages, "textBoxDetPropParamPages");
            this.textBoxDetPropParamPages.Name = "textBoxDetPropParamPages";
            this.textBoxDetPropParamPages.ReadOnly = true;
            // 
            // textBoxDetPropFWV
            // 
            this.textBoxDetPropFWV.AllowDrop = true;
            resources.ApplyResources(this.textBoxDetPropFWV, "textBoxDetPropFWV");
            this.textBoxDetPropFWV.Name = "textBoxDetPropFWV";
            this.textBoxDetPropFWV.ReadOnly = true;
            // 
            // textBoxDetPropPDID
            // 
            this.textBoxDetPropPDID.AllowDrop = true;
            resources.ApplyResources(this.textBoxDetPropPDID, "textBoxDetPropPDID");
            this.textBoxDetPropPDID.Name = "textBoxDetPropPDID";
            this.textBoxDetPropPDID.ReadOnly = true;
            // 
            // textBoxDetPropDetTyp
            // 
            this.textBoxDetPropDetTyp.AllowDrop = true;
            resources.ApplyResources(this.textBoxDetPropDetTyp, "textBoxDetPropDetTyp");
            this.textBoxDetPropDetTyp.Name = "textBoxDetPropDetTyp";
            this.textBoxDetPropDetTyp.ReadOnly = true;
            // 
            // helpProvider1
            // 
            resources.ApplyResources(this.helpProvider1, "helpProvider1");
            // 
            // label14
            // 
            this.label14.AllowDrop = true;
            resources.ApplyResources(this.label14, "label14");
            this.label14.Name = "label14";
            this.helpProvider1.SetShowHelp(this.label14, ((bool)(resources.GetObject("label14.ShowHelp"))));
            // 
            // label15
            // 
            this.label15.AllowDrop = true;
            resources.ApplyResources(this.label15, "label15");
            this.label15.Name = "label15";
            this.helpProvider1.SetShowHelp(this.label15, ((bool)(resources.GetObject("label15.ShowHelp"))));
            // 
            // label16
            // 
            this.label16.AllowDrop = true;
            resources.ApplyResources(this.label16, "label16");
            this.label16.Name = "label16";
            this.helpProvider1.SetShowHelp(this.label16, ((bool)(resources.GetObject("label16.ShowHelp"))));
            // 
            // label17
            // 
            this.label17.AllowDrop = true;
            resources.ApplyResources(this.label17, "label17");
            this.label17.Name = "label17";
            this.helpProvider1.SetShowHelp(this.label17, ((bool)(resources.GetObject("label17.ShowHelp"))));
            // 
            // label18
            // 
            this.label18.AllowDrop = true;
            resources.ApplyResources(this.label18, "label18");
            this.label18.Name = "label18";
            this.helpProvider1.SetShowHelp(this.label18, ((bool)(resources.GetObject("label18.ShowHelp"))));
            // 
            // tbPacketsSent
            // 
            this.tbPacketsSent.AllowDrop = true;
            resources.ApplyResources(this.tbPacketsSent, "tbPacketsSent");
            this.tbPacketsSent.Name = "tbPacketsSent";
            this.tbPacketsSent.ReadOnly = true;
            this.helpProvider1.SetShowHelp(this.tbPacketsSent, ((bool)(resources.GetObject("tbPacketsSent.ShowHelp"))));
            // 
            // tbPacketsReceived
            // 
            this.tbPacketsReceived.AllowDrop = true;
            resources.ApplyResources(this.tbPacketsReceived, "tbPacketsReceived");
            this.tbPacketsReceived.Name = "tbPacketsReceived";
            this.tbPacketsReceived.ReadOnly = true;
            this.helpProvider1.SetShowHelp(this.tbPacketsReceived, ((bool)(resources.GetObject("tbPacketsReceived.ShowHelp"))));
            // 
            // tbTimeOuts
            // 
            this.tbTimeOuts.AllowDrop = true;
            resources.ApplyResources(this.tbTimeOuts, "tbTimeOuts");
            this.tbTimeOuts.Name = "tbTimeOuts";
            this.tbTimeOuts.ReadOnly = true;
            this.helpProvider1.SetShowHelp(this.tbTimeOuts, ((bool)(resources.GetObject("tbTimeOuts.ShowHelp"))));
            // 
            // tbChecksumErrors
            // 
            this.tbChecksumErrors.AllowDrop = true;
            resources.ApplyResources(this.tbChecksumErrors, "tbChecksumErrors");
            this.tbChecksumErrors.Name = "tbChecksumErrors";
            this.tbChecksumErrors.ReadOnly = true;
            this.helpProvider1.SetShowHelp(this.tbChecksumErrors, ((bool)(resources.GetObject("tbChecksumErrors.ShowHelp"))));
            // 
            // tbCorruptPackets
            // 
            this.tbCorruptPackets.AllowDrop = true;
            resources.ApplyResources(this.tbCorruptPackets, "tbCorruptPackets");
            this.tbCorruptPackets.Name = "tbCorruptPackets";
            this.tbCorruptPackets.ReadOnly = true;
            this.helpProvider1.SetShowHelp(this.tbCorruptPackets, ((bool)(resources.GetObject("tbCorruptPackets.ShowHelp"))));
            // 
            // groupBox3
            // 
            this.groupBox3.Controls.Add(this.tbCorruptPackets);
            this.groupBox3.Controls.Add(this.tbChecksumErrors);
            this.groupBox3.Controls.Add(this.tbTimeOuts);
            this.groupBox3.Controls.Add(this.tbPacketsReceived);
            this.groupBox3.Controls.Add(this.tbPacketsSent);
            this.groupBox3.Controls.Add(this.tbCreateDate);
            this.groupBox3.Controls.Add(this.label18);
            this.groupBox3.Controls.Add(this.label17);
            this.groupBox3.Controls.Add(this.label16);
            this.groupBox3.Controls.Add(this.label15);
            this.groupBox3.Controls.Add(this.label14);
            this.groupBox3.Controls.Add(this.label13);
            resources.ApplyResources(this.groupBox3, "groupBox3");
            this.groupBox3.Name = "groupBox3";
            this.helpProvider1.SetShowHelp(this.groupBox3, ((bool)(resources.GetObject("groupBox3.ShowHelp"))));
            this.groupBox3.TabStop = false;
            // 
            // tbCreateDate
            // 
            this.tbCreateDate.AllowDrop = true;
            resources.ApplyResources(this.tbCreateDate, "tbCreateDate");
            this.tbCreateDate.Name = "tbCreateDate";
            this.tbCreateDate.ReadOnly = true;
            // 
            // label13
            // 
            this.label13.AllowDrop = true;
            resources.ApplyResources(this.label13, "label13");
            this.label13.Name = "label13";
            // 
            // propertiesDetector
            // 
            this.AllowDrop = true;
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.groupBox3);
            this.Controls.Add(this.groupBox2);
            this.Controls.Add(this.groupBox1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
            this.helpProvider1.SetHelpKeyword(this, resources.GetString("$this.HelpKeyword"));
            this.helpProvider1.SetHelpNavigator(this, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("$this.HelpNavigator"))));
            this.KeyPreview = true;
            this.Name = "propertiesDetector";
            this.helpProvider1.SetShowHelp(this, ((bool)(resources.GetObject("$this.ShowHelp"))));
            this.Load += new System.EventHandler(this.propertiesDetector_Load);
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.groupBox2.ResumeLayout(false);
            this.groupBox2.PerformLayout();
            this.groupBox3.ResumeLayout(false);
            this.groupBox3.PerformLayout();
            this.ResumeLayout(false);
        }

        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.Label label6;
        private System.Windows.Forms.Label label7;
        private System.Windows.Forms.Label label8;
        private System.Windows.Forms.Label label9;
        private System.Windows.Forms.Label label10;
        private System.Windows.Forms.Label label11;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.GroupBox groupBox2;
        private System.Windows.Forms.TextBox textBoxDetPropSN;
        private System.Windows.Forms.TextBox textBoxDetPropCusID;
        private System.Windows.Forms.TextBox textBoxDetPropHWID;
        private System.Windows.Forms.TextBox textBoxDetPropDevice;
        private System.Windows.Forms.TextBox textBoxDetPropBHV;
        private System.Windows.Forms.TextBox textBoxDetPropSiteName;
        private System.Windows.Forms.TextBox textBoxDetPropFWRev;
        private System.Windows.Forms.TextBox textBoxDetPropParamPages;
        private System.Windows.Forms.TextBox textBoxDetPropFWV;
        private System.Windows.Forms.TextBox textBoxDetPropPDID;
        private System.Windows.Forms.TextBox textBoxDetPropDetTyp;
        private System.Windows.Forms.TextBox textBoxDetPropNoise;
        private System.Windows.Forms.Label label12;
        private System.Windows.Forms.HelpProvider helpProvider1;
        private System.Windows.Forms.GroupBox groupBox3;
        private System.Windows.Forms.Label label18;
        private System.Windows.Forms.Label label17;
        private System.Windows.Forms.Label label16;
        private System.Windows.Forms.Label label15;
        private System.Windows.Forms.Label label14;
        private System.Windows.Forms.Label label13;
        private System.Windows.Forms.TextBox tbCorruptPackets;
        private System.Windows.Forms.TextBox tbChecksumErrors;
        private System.Windows.Forms.TextBox tbTimeOuts;
        private System.Windows.Forms.TextBox tbPacketsReceived;
        private System.Windows.Forms.TextBox tbPacketsSent;
        private System.Windows.Forms.TextBox tbCreateDate;
    }
}
