namespace MideTec
{
    partial class AutoConfig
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

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(AutoConfig));
            this.checkedListBoxAutoConfigDetectors = new System.Windows.Forms.CheckedListBox();
            this.label1 = new System.Windows.Forms.Label();
            this.textBoxCommissionLogPath = new System.Windows.Forms.TextBox();
            this.buttonAutoConfigChosePath = new System.Windows.Forms.Button();
            this.label2 = new System.Windows.Forms.Label();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.cbIR7 = new System.Windows.Forms.CheckBox();
            this.cbIR6 = new System.Windows.Forms.CheckBox();
            this.cbIR5 = new System.Windows.Forms.CheckBox();
            this.cbIR4 = new System.Windows.Forms.CheckBox();
            this.cbIR3 = new System.Windows.Forms.CheckBox();
            this.cbIR2 = new System.Windows.Forms.CheckBox();
            this.cbIR1 = new System.Windows.Forms.CheckBox();
            this.label10 = new System.Windows.Forms.Label();
            this.panel6 = new System.Windows.Forms.Panel();
            this.rbTunnelOn = new System.Windows.Forms.RadioButton();
            this.rbTunnelOff = new System.Windows.Forms.RadioButton();
            this.panel5 = new System.Windows.Forms.Panel();
            this.rbLaneInfoOn = new System.Windows.Forms.RadioButton();
            this.rbLaneInfoOff = new System.Windows.Forms.RadioButton();
            this.label14 = new System.Windows.Forms.Label();
            this.label13 = new System.Windows.Forms.Label();
            this.label5 = new System.Windows.Forms.Label();
            this.label9 = new System.Windows.Forms.Label();
            this.panel4 = new System.Windows.Forms.Panel();
            this.rbTLSLengthOn = new System.Windows.Forms.RadioButton();
            this.rbTLSLengthOff = new System.Windows.Forms.RadioButton();
            this.panel3 = new System.Windows.Forms.Panel();
            this.rbTLSCode9On = new System.Windows.Forms.RadioButton();
            this.rbTLSCode9Off = new System.Windows.Forms.RadioButton();
            this.panel2 = new System.Windows.Forms.Panel();
            this.rbWWDAutoResetOn = new System.Windows.Forms.RadioButton();
            this.rbWWDAutoResetOff = new System.Windows.Forms.RadioButton();
            this.panel1 = new System.Windows.Forms.Panel();
            this.radioButtonMph = new System.Windows.Forms.RadioButton();
            this.radioButtonAutoconfigKph = new System.Windows.Forms.RadioButton();
            this.label7 = new System.Windows.Forms.Label();
            this.label6 = new System.Windows.Forms.Label();
            this.label4 = new System.Windows.Forms.Label();
            this.label8 = new System.Windows.Forms.Label();
            this.textBoxAutoConfigVCorrection = new System.Windows.Forms.TextBox();
            this.textBoxAutoConfigEventLog = new System.Windows.Forms.TextBox();
            this.label3 = new System.Windows.Forms.Label();
            this.statusStrip1 = new System.Windows.Forms.StatusStrip();
            this.buttonAutoConfigStart = new System.Windows.Forms.Button();
            this.buttonAutoConfigCancel = new System.Windows.Forms.Button();
            this.buttonAutoConfigDefault = new System.Windows.Forms.Button();
            this.progressBar1 = new System.Windows.Forms.ProgressBar();
            this.helpProvider1 = new System.Windows.Forms.HelpProvider();
            this.label11 = new System.Windows.Forms.Label();
            this.label12 = new System.Windows.Forms.Label();
            this.gbTooFastForCurve = new System.Windows.Forms.GroupBox();
            this.tbTriggerVMax = new System.Windows.Forms.TextBox();
            this.dgViewAutoConfig = new System.Windows.Forms.DataGridView();
            this.groupBox1.SuspendLayout();
            this.panel6.SuspendLayout();
            this.panel5.SuspendLayout();
            this.panel4.SuspendLayout();
            this.panel3.SuspendLayout();
            this.panel2.SuspendLayout();
            this.panel1.SuspendLayout();
            this.gbTooFastForCurve.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.dgViewAutoConfig)).BeginInit();
            this.SuspendLayout();
            // 
            // checkedListBoxAutoConfigDetectors
            // 
            this.checkedListBoxAutoConfigDetectors.FormattingEnabled = true;
            this.helpProvider1.SetHelpKeyword(this.checkedListBoxAutoConfigDetectors, resources.GetString("checkedListBoxAutoConfigDetectors.HelpKeyword"));
            this.helpProvider1.SetHelpNavigator(this.checkedListBoxAutoConfigDetectors, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("checkedListBoxAutoConfigDetectors.HelpNavigator"))));
            resources.ApplyResources(this.checkedListBoxAutoConfigDetectors, "checkedListBoxAutoConfigDetectors");
            this.checkedListBoxAutoConfigDetectors.Name = "checkedListBoxAutoConfigDetectors";
            this.helpProvider1.SetShowHelp(this.checkedListBoxAutoConfigDetectors, ((bool)(resources.GetObject("checkedListBoxAutoConfigDetectors.ShowHelp"))));
            this.checkedListBoxAutoConfigDetectors.ItemCheck += new System.Windows.Forms.ItemCheckEventHandler(this.checkedListBoxAutoConfigDetectors_ItemCheck);
            this.checkedListBoxAutoConfigDetectors.SelectedIndexChanged += new System.EventHandler(this.checkedListBoxAutoConfigDetectors_SelectedIndexChanged);
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.helpProvider1.SetHelpKeyword(this.label1, resources.GetString("label1.HelpKeyword"));
            this.helpProvider1.SetHelpNavigator(this.label1, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("label1.HelpNavigator"))));
            this.label1.Name = "label1";
            this.helpProvider1.SetShowHelp(this.label1, ((bool)(resources.GetObject("label1.ShowHelp"))));
            // 
            // textBoxCommissionLogPath
            // 
            this.helpProvider1.SetHelpKeyword(this.textBoxCommissionLogPath, resources.GetString("textBoxCommissionLogPath.HelpKeyword"));
            this.helpProvider1.SetHelpNavigator(this.textBoxCommissionLogPath, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("textBoxCommissionLogPath.HelpNavigator"))));
            resources.ApplyResources(this.textBoxCommissionLogPath, "textBoxCommissionLogPath");
            this.textBoxCommissionLogPath.Name = "textBoxCommissionLogPath";
            this.helpProvider1.SetShowHelp(this.textBoxCommissionLogPath, ((bool)(resources.GetObject("textBoxCommissionLogPath.ShowHelp"))));
            // 
            // buttonAutoConfigChosePath
            // 
            this.helpProvider1.SetHelpKeyword(this.buttonAutoConfigChosePath, resources.GetString("buttonAutoConfigChosePath.HelpKeyword"));
            this.helpProvider1.SetHelpNavigator(this.buttonAutoConfigChosePath, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("buttonAutoConfigChosePath.HelpNavigator"))));
            resources.ApplyResources(this.buttonAutoConfigChosePath, "buttonAutoConfigChosePath");
            this.buttonAutoConfigChosePath.Name = "buttonAutoConfigChosePath";
            this.helpProvider1.SetShowHelp(this.buttonAutoConfigChosePath, ((bool)(resources.GetObject("buttonAutoConfigChosePath.ShowHelp"))));
            this.buttonAutoConfigChosePath.UseVisualStyleBackColor = true;
            this.buttonAutoConfigChosePath.Click += new System.EventHandler(this.buttonSelectPath_Click);
            // 
            // label2
            // 
            resources.ApplyResources(this.label2, "label2");
            this.helpProvider1.SetHelpKeyword(this.label2, resources.GetString("label2.HelpKeyword"));
            this.helpProvider1.SetHelpNavigator(this.label2, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("label2.HelpNavigator"))));
            this.label2.Name = "label2";
            this.helpProvider1.SetShowHelp(this.label2, ((bool)(resources.GetObject("label2.ShowHelp"))));
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.cbIR7);
            this.groupBox1.Controls.Add(this.cbIR6);
            this.groupBox1.Controls.Add(this.cbIR5);
            this.groupBox1.Controls.Add(this.cbIR4);
            this.groupBox1.Controls.Add(this.cbIR3);
            this.groupBox1.Controls.Add(this.cbIR2);
            this.groupBox1.Controls.Add(this.cbIR1);
            this.groupBox1.Controls.Add(this.label10);
            this.groupBox1.Controls.Add(this.panel6);
            this.groupBox1.Controls.Add(this.panel5);
            this.groupBox1.Controls.Add(this.label14);
            this.groupBox1.Controls.Add(this.label13);
            this.groupBox1.Controls.Add(this.label5);
            this.groupBox1.Controls.Add(this.label9);
            this.groupBox1.Controls.Add(this.panel4);
            this.groupBox1.Controls.Add(this.panel3);
            this.groupBox1.Controls.Add(this.panel2);
            this.groupBox1.Controls.Add(this.panel1);
            this.groupBox1.Controls.Add(this.label7);
            this.groupBox1.Controls.Add(this.label6);
            this.groupBox1.Controls.Add(this.label4);
            this.helpProvider1.SetHelpKeyword(this.groupBox1, resources.GetString("groupBox1.HelpKeyword"));
            this.helpProvider1.SetHelpNavigator(this.groupBox1, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("groupBox1.HelpNavigator"))));
            resources.ApplyResources(this.groupBox1, "groupBox1");
            this.groupBox1.Name = "groupBox1";
            this.helpProvider1.SetShowHelp(this.groupBox1, ((bool)(resources.GetObject("groupBox1.ShowHelp"))));
            this.groupBox1.TabStop = false;
            // 
            // cbIR7
            // 
            resources.ApplyResources(this.cbIR7, "cbIR7");
            this.cbIR7.Name = "cbIR7";
            this.helpProvider1.SetShowHelp(this.cbIR7, ((bool)(resources.GetObject("cbIR7.ShowHelp"))));
            this.cbIR7.UseVisualStyleBackColor = true;
            this.cbIR7.CheckedChanged += new System.EventHandler(this.rbAnyRadioButtonChanged);
            // 
            // cbIR6
            // 
            resources.ApplyResources(this.cbIR6, "cbIR6");
            this.cbIR6.Name = "cbIR6";
            this.helpProvider1.SetShowHelp(this.cbIR6, ((bool)(resources.GetObject("cbIR6.ShowHelp"))));
            this.cbIR6.UseVisualStyleBackColor = true;
            this.cbIR6.CheckedChanged += new System.EventHandler(this.rbAnyRadioButtonChanged);
            // 
            // cbIR5
            // 
            resources.ApplyResources(this.cbIR5, "cbIR5");
            this.cbIR5.Name = "cbIR5";
            this.helpProvider1.SetShowHelp(this.cbIR5, ((bool)(resources.GetObject("cbIR5.ShowHelp"))));
            this.cbIR5.UseVisualStyleBackColor = true;
            this.cbIR5.CheckedChanged += new System.EventHandler(this.rbAnyRadioButtonChanged);
            // 
            // cbIR4
            // 
            resources.ApplyResources(this.cbIR4, "cbIR4");
            this.cbIR4.Name = "cbIR4";
            this.helpProvider1.SetShowHelp(this.cbIR4, ((bool)(resources.GetObject("cbIR4.ShowHelp"))));
            this.cbIR4.UseVisualStyleBackColor = true;
            this.cbIR4.CheckedChanged += new System.EventHandler(this.rbAnyRadioButtonChanged);
            // 
            // cbIR3
            // 
            resources.ApplyResources(this.cbIR3, "cbIR3");
            this.cbIR3.Name = "cbIR3";
            this.helpProvider1.SetShowHelp(this.cbIR3, ((bool)(resources.GetObject("cbIR3.ShowHelp"))));
            this.cbIR3.UseVisualStyleBackColor = true;
            this.cbIR3.CheckedChanged += new System.EventHandler(this.rbAnyRadioButtonChanged);
            // 
            // cbIR2
            // 
            resources.ApplyResources(this.cbIR2, "cbIR2");
            this.cbIR2.Name = "cbIR2";
            this.helpProvider1.SetShowHelp(this.cbIR2, ((bool)(resources.GetObject("cbIR2.ShowHelp"))));
            this.cbIR2.UseVisualStyleBackColor = true;
            this.cbIR2.CheckedChanged += new System.EventHandler(this.rbAnyRadioButtonChanged);
            // 
            // cbIR1
            // 
            resources.ApplyResources(this.cbIR1, "cbIR1");
            this.cbIR1.Name = "cbIR1";
            this.cbIR1.UseVisualStyleBackColor = true;
            this.cbIR1.CheckedChanged += new System.EventHandler(this.rbAnyRadioButtonChanged);
            // 
            // label10
            // 
            resources.ApplyResources(this.label10, "label10");
            this.label10.Name = "label10";
            // 
            // panel6
            // 
            this.panel6.Controls.Add(this.rbTunnelOn);
            this.panel6.Controls.Add(this.rbTunnelOff);
            resources.ApplyResources(this.panel6, "panel6");
            this.panel6.Name = "panel6";
            this.helpProvider1.SetShowHelp(this.panel6, ((bool)(resources.GetObject("panel6.ShowHelp"))));
            // 
            // rbTunnelOn
            // 
            resources.ApplyResources(this.rbTunnelOn, "rbTunnelOn");
            this.rbTunnelOn.Name = "rbTunnelOn";
            this.helpProvider1.SetShowHelp(this.rbTunnelOn, ((bool)(resources.GetObject("rbTunnelOn.ShowHelp"))));
            this.rbTunnelOn.TabStop = true;
            this.rbTunnelOn.UseVisualStyleBackColor = true;
            // 
            // rbTunnelOff
            // 
            resources.ApplyResources(this.rbTunnelOff, "rbTunnelOff");
            this.rbTunnelOff.Name = "rbTunnelOff";
            this.helpProvider1.SetShowHelp(this.rbTunnelOff, ((bool)(resources.GetObject("rbTunnelOff.ShowHelp"))));
            this.rbTunnelOff.TabStop = true;
            this.rbTunnelOff.UseVisualStyleBackColor = true;
            this.rbTunnelOff.CheckedChanged += new System.EventHandler(this.rbAnyRadioButtonChanged);
            // 
            // panel5
            // 
            this.panel5.Controls.Add(this.rbLaneInfoOn);
            this.panel5.Controls.Add(this.rbLaneInfoOff);
            resources.ApplyResources(this.panel5, "panel5");
            this.panel5.Name = "panel5";
            // 
            // rbLaneInfoOn
            // 
            resources.ApplyResources(this.rbLaneInfoOn, "rbLaneInfoOn");
            this.rbLaneInfoOn.Name = "rbLaneInfoOn";
            this.rbLaneInfoOn.TabStop = true;
            this.rbLaneInfoOn.UseVisualStyleBackColor = true;
            this.rbLaneInfoOn.CheckedChanged += new System.EventHandler(this.radioButtonLaneInfoOn_CheckedChanged);
            // 
            // rbLaneInfoOff
            // 
            resources.ApplyResources(this.rbLaneInfoOff, "rbLaneInfoOff");
            this.rbLaneInfoOff.Name = "rbLaneInfoOff";
            this.rbLaneInfoOff.TabStop = true;
            this.rbLaneInfoOff.UseVisualStyleBackColor = true;
            this.rbLaneInfoOff.CheckedChanged += new System.EventHandler(this.rbAnyRadioButtonChanged);
            // 
            // label14
            // 
            resources.ApplyResources(this.label14, "label14");
            this.label14.Name = "label14";
            this.helpProvider1.SetShowHelp(this.label14, ((bool)(resources.GetObject("label14.ShowHelp"))));
            // 
            // label13
            // 
            resources.ApplyResources(this.label13, "label13");
            this.label13.Name = "label13";
            this.helpProvider1.SetShowHelp(this.label13, ((bool)(resources.GetObject("label13.ShowHelp"))));
            // 
            // label5
            // 
            resources.ApplyResources(this.label5, "label5");
            this.label5.Name = "label5";
            this.helpProvider1.SetShowHelp(this.label5, ((bool)(resources.GetObject("label5.ShowHelp"))));
            // 
            // label9
            // 
            resources.ApplyResources(this.label9, "label9");
            this.label9.Name = "label9";
            // 
            // panel4
            // 
            this.panel4.Controls.Add(this.rbTLSLengthOn);
            this.panel4.Controls.Add(this.rbTLSLengthOff);
            resources.ApplyResources(this.panel4, "panel4");
            this.panel4.Name = "panel4";
            // 
            // rbTLSLengthOn
            // 
            resources.ApplyResources(this.rbTLSLengthOn, "rbTLSLengthOn");
            this.rbTLSLengthOn.Name = "rbTLSLengthOn";
            this.rbTLSLengthOn.TabStop = true;
            this.rbTLSLengthOn.UseVisualStyleBackColor = true;
            this.rbTLSLengthOn.CheckedChanged += new System.EventHandler(this.rbTLSLengthOn_CheckedChanged);
            // 
            // rbTLSLengthOff
            // 
            resources.ApplyResources(this.rbTLSLengthOff, "rbTLSLengthOff");
            this.rbTLSLengthOff.Name = "rbTLSLengthOff";
            this.rbTLSLengthOff.TabStop = true;
            this.rbTLSLengthOff.UseVisualStyleBackColor = true;
            this.rbTLSLengthOff.CheckedChanged += new System.EventHandler(this.rbAnyRadioButtonChanged);
            // 
            // panel3
            // 
            this.panel3.Controls.Add(this.rbTLSCode9On);
            this.panel3.Controls.Add(this.rbTLSCode9Off);
            resources.ApplyResources(this.panel3, "panel3");
            this.panel3.Name = "panel3";
            // 
            // rbTLSCode9On
            // 
            resources.ApplyResources(this.rbTLSCode9On, "rbTLSCode9On");
            this.rbTLSCode9On.Name = "rbTLSCode9On";
            this.rbTLSCode9On.TabStop = true;
            this.rbTLSCode9On.UseVisualStyleBackColor = true;
            // 
            // rbTLSCode9Off
            // 
            resources.ApplyResources(this.rbTLSCode9Off, "rbTLSCode9Off");
            this.rbTLSCode9Off.Name = "rbTLSCode9Off";
            this.rbTLSCode9Off.TabStop = true;
            this.rbTLSCode9Off.UseVisualStyleBackColor = true;
            this.rbTLSCode9Off.CheckedChanged += new System.EventHandler(this.rbAnyRadioButtonChanged);
            // 
            // panel2
            // 
            this.panel2.Controls.Add(this.rbWWDAutoResetOn);
            this.panel2.Controls.Add(this.rbWWDAutoResetOff);
            resources.ApplyResources(this.panel2, "panel2");
            this.panel2.Name = "panel2";
            // 
            // rbWWDAutoResetOn
            // 
            resources.ApplyResources(this.rbWWDAutoResetOn, "rbWWDAutoResetOn");
            this.rbWWDAutoResetOn.Name = "rbWWDAutoResetOn";
            this.rbWWDAutoResetOn.TabStop = true;
            this.rbWWDAutoResetOn.UseVisualStyleBackColor = true;
            // 
            // rbWWDAutoResetOff
            // 
            resources.ApplyResources(this.rbWWDAutoResetOff, "rbWWDAutoResetOff");
            this.rbWWDAutoResetOff.Name = "rbWWDAutoResetOff";
            this.rbWWDAutoResetOff.TabStop = true;
            this.rbWWDAutoResetOff.UseVisualStyleBackColor = true;
            this.rbWWDAutoResetOff.CheckedChanged += new System.EventHandler(this.rbAnyRadioButtonChanged);
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.radioButtonMph);
            this.panel1.Controls.Add(this.radioButtonAutoconfigKph);
            resources.ApplyResources(this.panel1, "panel1");
            this.panel1.Name = "panel1";
            // 
            // radioButtonMph
            // 
            resources.ApplyResources(this.radioButtonMph, "radioButtonMph");
            this.radioButtonMph.Name = "radioButtonMph";
            this.radioButtonMph.TabStop = true;
            this.radioButtonMph.UseVisualStyleBackColor = true;
            this.radioButtonMph.CheckedChanged += new System.EventHandler(this.rbAnyRadioButtonChanged);
            // 
            // radioButtonAutoconfigKph
            // 
            resources.ApplyResources(this.radioButtonAutoconfigKph, "radioButtonAutoconfigKph");
            this.radioButtonAutoconfigKph.Name = "radioButtonAutoconfigKph";
            this.radioButtonAutoconfigKph.TabStop = true;
            this.radioButtonAutoconfigKph.UseVisualStyleBackColor = true;
            this.radioButtonAutoconfigKph.CheckedChanged += new System.EventHandler(this.radioButtonAutoconfigKph_CheckedChanged);
            // 
            // label7
            // 
            resources.ApplyResources(this.label7, "label7");
            this.label7.Name = "label7";
            // 
            // label6
            // 
            resources.ApplyResources(this.label6, "label6");
            this.label6.Name = "label6";
            // 
            // label4
            // 
            resources.ApplyResources(this.label4, "label4");
            this.label4.Name = "label4";
            // 
            // label8
            // 
            resources.ApplyResources(this.label8, "label8");
            this.helpProvider1.SetHelpKeyword(this.label8, resources.GetString("label8.HelpKeyword"));
            this.helpProvider1.SetHelpNavigator(this.label8, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("label8.HelpNavigator"))));
            this.label8.Name = "label8";
            this.helpProvider1.SetShowHelp(this.label8, ((bool)(resources.GetObject("label8.ShowHelp"))));
            // 
            // textBoxAutoConfigVCorrection
            // 
            this.helpProvider1.SetHelpKeyword(this.textBoxAutoConfigVCorrection, resources.GetString("textBoxAutoConfigVCorrection.HelpKeyword"));
            this.helpProvider1.SetHelpNavigator(this.textBoxAutoConfigVCorrection, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("textBoxAutoConfigVCorrection.HelpNavigator"))));
            resources.ApplyResources(this.textBoxAutoConfigVCorrection, "textBoxAutoConfigVCorrection");
            this.textBoxAutoConfigVCorrection.Name = "textBoxAutoConfigVCorrection";
            this.helpProvider1.SetShowHelp(this.textBoxAutoConfigVCorrection, ((bool)(resources.GetObject("textBoxAutoConfigVCorrection.ShowHelp"))));
            // 
            // textBoxAutoConfigEventLog
            // 
            this.helpProvider1.SetHelpKeyword(this.textBoxAutoConfigEventLog, resources.GetString("textBoxAutoConfigEventLog.HelpKeyword"));
            this.helpProvider1.SetHelpNavigator(this.textBoxAutoConfigEventLog, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("textBoxAutoConfigEventLog.HelpNavigator"))));
            resources.ApplyResources(this.textBoxAutoConfigEventLog, "textBoxAutoConfigEventLog");
            this.textBoxAutoConfigEventLog.Name = "textBoxAutoConfigEventLog";
            this.textBoxAutoConfigEventLog.ReadOnly = true;
            this.helpProvider1.SetShowHelp(this.textBoxAutoConfigEventLog, ((bool)(resources.GetObject("textBoxAutoConfigEventLog.ShowHelp"))));
            // 
            // label3
            // 
            resources.ApplyResources(this.label3, "label3");
            this.helpProvider1.SetHelpKeyword(this.label3, resources.GetString("label3.HelpKeyword"));
            this.helpProvider1.SetHelpNavigator(this.label3, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("label3.HelpNavigator"))));
            this.label3.Name = "label3";
            this.helpProvider1.SetShowHelp(this.label3, ((bool)(resources.GetObject("label3.ShowHelp"))));
            // 
            // statusStrip1
            // 
            resources.ApplyResources(this.statusStrip1, "statusStrip1");
            this.statusStrip1.Name = "statusStrip1";
            // 
            // buttonAutoConfigStart
            // 
            this.buttonAutoConfigStart.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.helpProvider1.SetHelpKeyword(this.buttonAutoConfigStart, resources.GetString("buttonAutoConfigStart.HelpKeyword"));
            this.helpProvider1.SetHelpNavigator(this.buttonAutoConfigStart, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("buttonAutoConfigStart.HelpNavigator"))));
            resources.ApplyResources(this.buttonAutoConfigStart, "buttonAutoConfigStart");
            this.buttonAutoConfigStart.Name = "buttonAutoConfigStart";
            this.helpProvider1.SetShowHelp(this.buttonAutoConfigStart, ((bool)(resources.GetObject("buttonAutoConfigStart.ShowHelp"))));
            this.buttonAutoConfigStart.Text = global::MideTec.Properties.Resources.String562;
            this.buttonAutoConfigStart.UseVisualStyleBackColor = true;
            this.buttonAutoConfigStart.Click += new System.EventHandler(this.buttonRunAutoconfigProcess_Click);
            // 
            // buttonAutoConfigCancel
            // 
            this.buttonAutoConfigCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.helpProvider1.SetHelpKeyword(this.buttonAutoConfigCancel, resources.GetString("buttonAutoConfigCancel.HelpKeyword"));
            this.helpProvider1.SetHelpNavigator(this.buttonAutoConfigCancel, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("buttonAutoConfigCancel.HelpNavigator"))));
            resources.ApplyResources(this.buttonAutoConfigCancel, "buttonAutoConfigCancel");
            this.buttonAutoConfigCancel.Name = "buttonAutoConfigCancel";
            this.helpProvider1.SetShowHelp(this.buttonAutoConfigCancel, ((bool)(resources.GetObject("buttonAutoConfigCancel.ShowHelp"))));
            this.buttonAutoConfigCancel.Text = global::MideTec.Properties.Resources.String101;
            this.buttonAutoConfigCancel.UseVisualStyleBackColor = true;
            this.buttonAutoConfigCancel.Click += new System.EventHandler(this.buttonCancel_Click);
            // 
            // buttonAutoConfigDefault
            // 
            this.helpProvider1.SetHelpKeyword(this.buttonAutoConfigDefault, resources.GetString("buttonAutoConfigDefault.HelpKeyword"));
            this.helpProvider1.SetHelpNavigator(this.buttonAutoConfigDefault, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("buttonAutoConfigDefault.HelpNavigator"))));
            resources.ApplyResources(this.buttonAutoConfigDefault, "buttonAutoConfigDefault");
            this.buttonAutoConfigDefault.Name = "buttonAutoConfigDefault";
            this.helpProvider1.SetShowHelp(this.buttonAutoConfigDefault, ((bool)(resources.GetObject("buttonAutoConfigDefault.ShowHelp"))));
            this.buttonAutoConfigDefault.Text = global::MideTec.Properties.Resources.String710;
            this.buttonAutoConfigDefault.UseVisualStyleBackColor = true;
            // 
            // progressBar1
            // 
            resources.ApplyResources(this.progressBar1, "progressBar1");
            this.progressBar1.Name = "progressBar1";
            // 
            // helpProvider1
            // 
            resources.ApplyResources(this.helpProvider1, "helpProvider1");
            // 
            // label11
            // 
            resources.ApplyResources(this.label11, "label11");
            this.label11.Name = "label11";
            this.helpProvider1.SetShowHelp(this.label11, ((bool)(resources.GetObject("label11.ShowHelp"))));
            // 
            // label12
            // 
            resources.ApplyResources(this.label12, "label12");
            this.label12.Name = "label12";
            this.helpProvider1.SetShowHelp(this.label12, ((bool)(resources.GetObject("label12.ShowHelp"))));
            // 
            // gbTooFastForCurve
            // 
            this.gbTooFastForCurve.Controls.Add(this.label12);
            this.gbTooFastForCurve.Controls.Add(this.label11);
            this.gbTooFastForCurve.Controls.Add(this.tbTriggerVMax);
            resources.ApplyResources(this.gbTooFastForCurve, "gbTooFastForCurve");
            this.gbTooFastForCurve.Name = "gbTooFastForCurve";
            this.gbTooFastForCurve.TabStop = false;
            // 
            // tbTriggerVMax
            // 
            resources.ApplyResources(this.tbTriggerVMax, "tbTriggerVMax");
            this.tbTriggerVMax.Name = "tbTriggerVMax";
            // 
            // dgViewAutoConfig
            // 
            this.dgViewAutoConfig.AllowUserToAddRows = false;
            this.dgViewAutoConfig.AllowUserToDeleteRows = false;
            this.dgViewAutoConfig.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            resources.ApplyResources(this.dgViewAutoConfig, "dgViewAutoConfig");
            this.dgViewAutoConfig.Name = "dgViewAutoConfig";
            this.dgViewAutoConfig.ReadOnly = true;
            // 
            // AutoConfig
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.dgViewAutoConfig);
            this.Controls.Add(this.progressBar1);
            this.Controls.Add(this.buttonAutoConfigDefault);
            this.Controls.Add(this.buttonAutoConfigCancel);
            this.Controls.Add(this.buttonAutoConfigStart);
            this.Controls.Add(this.statusStrip1);
            this.Controls.Add(this.label8);
            this.Controls.Add(this.textBoxAutoConfigVCorrection);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.textBoxAutoConfigEventLog);
            this.Controls.Add(this.groupBox1);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.buttonAutoConfigChosePath);
            this.Controls.Add(this.textBoxCommissionLogPath);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.gbTooFastForCurve);
            this.Controls.Add(this.checkedListBoxAutoConfigDetectors);
            this.helpProvider1.SetHelpKeyword(this, resources.GetString("$this.HelpKeyword"));
            this.helpProvider1.SetHelpNavigator(this, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("$this.HelpNavigator"))));
            this.Name = "AutoConfig";
            this.helpProvider1.SetShowHelp(this, ((bool)(resources.GetObject("$this.ShowHelp"))));
            this.Load += new System.EventHandler(this.AutoConfig_Load);
            this.SizeChanged += new System.EventHandler(this.AutoConfig_SizeChanged);
            this.MouseClick += new System.Windows.Forms.MouseEventHandler(this.AutoConfig_MouseClick);
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.panel6.ResumeLayout(false);
            this.panel6.PerformLayout();
            this.panel5.ResumeLayout(false);
            this.panel5.PerformLayout();
            this.panel4.ResumeLayout(false);
            this.panel4.PerformLayout();
            this.panel3.ResumeLayout(false);
            this.panel3.PerformLayout();
            this.panel2.ResumeLayout(false);
            this.panel2.PerformLayout();
            this.panel1.ResumeLayout(false);
            this.panel1.PerformLayout();
            this.gbTooFastForCurve.ResumeLayout(false);
            this.gbTooFastForCurve.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.dgViewAutoConfig)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.CheckedListBox checkedListBoxAutoConfigDetectors;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.TextBox textBoxCommissionLogPath;
        private System.Windows.Forms.Button buttonAutoConfigChosePath;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.TextBox textBoxAutoConfigEventLog;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.StatusStrip statusStrip1;
        private System.Windows.Forms.RadioButton rbTLSLengthOn;
        private System.Windows.Forms.RadioButton rbTLSLengthOff;
        private System.Windows.Forms.RadioButton rbTLSCode9On;
        private System.Windows.Forms.RadioButton rbTLSCode9Off;
        private System.Windows.Forms.RadioButton rbWWDAutoResetOn;
        private System.Windows.Forms.RadioButton rbWWDAutoResetOff;
        private System.Windows.Forms.RadioButton radioButtonMph;
        private System.Windows.Forms.RadioButton radioButtonAutoconfigKph;
        private System.Windows.Forms.Label label7;
        private System.Windows.Forms.Label label6;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.Label label8;
        private System.Windows.Forms.TextBox textBoxAutoConfigVCorrection;
        private System.Windows.Forms.Button buttonAutoConfigStart;
        private System.Windows.Forms.Button buttonAutoConfigCancel;
        private System.Windows.Forms.Button buttonAutoConfigDefault;
        private System.Windows.Forms.Panel panel4;
        private System.Windows.Forms.Panel panel3;
        private System.Windows.Forms.Panel panel2;
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.Label label9;
        private System.Windows.Forms.Panel panel5;
        private System.Windows.Forms.RadioButton rbLaneInfoOn;
        private System.Windows.Forms.RadioButton rbLaneInfoOff;
        private System.Windows.Forms.Label label10;
        private System.Windows.Forms.ProgressBar progressBar1;
        private System.Windows.Forms.HelpProvider helpProvider1;
        private System.Windows.Forms.Panel panel6;
        private System.Windows.Forms.RadioButton rbTunnelOn;
        private System.Windows.Forms.RadioButton rbTunnelOff;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.GroupBox gbTooFastForCurve;
        private System.Windows.Forms.Label label12;
        private System.Windows.Forms.Label label11;
        private System.Windows.Forms.TextBox tbTriggerVMax;
        private System.Windows.Forms.DataGridView dgViewAutoConfig;
        private System.Windows.Forms.CheckBox cbIR7;
        private System.Windows.Forms.CheckBox cbIR6;
        private System.Windows.Forms.CheckBox cbIR5;
        private System.Windows.Forms.CheckBox cbIR4;
        private System.Windows.Forms.CheckBox cbIR3;
        private System.Windows.Forms.CheckBox cbIR2;
        private System.Windows.Forms.CheckBox cbIR1;
        private System.Windows.Forms.Label label14;
        private System.Windows.Forms.Label label13;
    }
}
